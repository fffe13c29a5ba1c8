/*
 * Lists five recurrence periods, hour through year, numbered 0 to 4.
 */
namespace AlveLix
{
    /// <summary>
    /// 任务启动周期
    /// </summary>
    public enum TaskStartupType
    {
        Hour,
        Day,
        Week,
        Month,
        Year
    }
}
