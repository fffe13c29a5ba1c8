namespace AlveLix
{
    /// <summary>
    /// 定时任务
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// Read-only; each task supplies its own TaskInfo.
        /// </summary>
        TaskInfo TaskInfo { get; }
    }
}
