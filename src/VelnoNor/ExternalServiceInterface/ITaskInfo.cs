/*
 * Describes a server task: id, name, a schedule kept as strings from year down to second plus the
 * weekday, rerun settings, the expression it runs, and its source. Every member is read-write, and
 * SystemFunctionInterface.GetTask returns this type.
 */
namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 服务器任务信息
    /// </summary>
    public interface ITaskInfo
    {
        decimal ID { get; set; }

        string Name { get; set; }

        string Year { get; set; }

        string Month { get; set; }

        string MonthDay { get; set; }

        string WeekDay { get; set; }

        string Hour { get; set; }

        string Minute { get; set; }

        string Second { get; set; }

        bool ReRunNoStop { get; set; }

        bool ReRunOnError { get; set; }

        decimal ReRunTimeSpan { get; set; }

        string ReRunType { get; set; }

        string RunExpression { get; set; }

        string TaskSource { get; set; }

        string TaskSourceIdMark { get; set; }
    }
}
