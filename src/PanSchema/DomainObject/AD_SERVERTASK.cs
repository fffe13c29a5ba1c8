/*
 * Serializable AbstractDomainObject holding a Name, an EnableRun flag, a RunExpression, schedule
 * strings from OnYear to OnSecond, and ReRun settings. All flags and schedule parts are strings.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_SERVERTASK 的实体(表 AD_SERVERTASK)
    /// </summary>
    [Serializable]
    public class AD_SERVERTASK : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime EditTime { get; set; }
        public string EnableRun { get; set; }
        public string Name { get; set; }
        public string RunExpression { get; set; }
        /// <summary>
        /// The On schedule parts accept any text, so callers must parse them before use.
        /// </summary>
        public string OnYear { get; set; }
        public string OnMonth { get; set; }
        public string OnWeekDay { get; set; }
        public string OnMonthDay { get; set; }
        public string OnHour { get; set; }
        public string OnMinute { get; set; }
        public string OnSecond { get; set; }
        public string ReRunOnError { get; set; }
        public string ReRunNoStop { get; set; }
        /// <summary>
        /// ReRunTimeSpan is NullableDecimal and may stay unset, unlike the other ReRun settings,
        /// which are strings.
        /// </summary>
        public NullableDecimal ReRunTimeSpan { get; set; }
        public string ReRunType { get; set; }
        public string TaskSource { get; set; }
        public string TaskSourceIDMark { get; set; }
    }
}
