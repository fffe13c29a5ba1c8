/*
 * Lists the event kinds a PanExecutive can carry in ExecutiveEvent.
 */
namespace SelvaNo.Base
{
    /// <summary>
    /// 执行程序的事件类型
    /// </summary>
    public enum PanExecutiveEventType
    {
        /// <summary>
        /// Value 0, shared with the alias ExecuteApplicationProcesses.
        /// </summary>
        AppProcesses,
        CardWindow,
        SheetWindow,
        TreeWindow,
        Receipt,
        Report,

        // 调用方使用的其它写法（同值）
        ExecuteApplicationProcesses = AppProcesses
    }
}
