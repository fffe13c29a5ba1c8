/*
 * Lists scheduled-task log states; the members take implicit values from 0 upward in declaration
 * order, so reordering them changes their numbers.
 */
namespace AlveLix
{
    /// <summary>
    /// 定时任务日志标记（名称写入 AD_SERVERTASKLOG.LogStatus）
    /// </summary>
    public enum TaskLogFlag
    {
        N,
        S,
        D,
        Error,
        CheckToRun,
        CheckToRunTrue,
        CheckToRunFalse,
        InstanceRuning,
        ReRunAfterBegin,
        Succeed,
        Succeed2,
        Failure,
        RunException,
        TaskInstanceBegin,
        TaskInstanceDispose
    }
}
