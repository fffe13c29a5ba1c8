/*
 * Serializable AbstractDomainObject with LogContent, a NullableDecimal LogLevel, a LogStatus
 * string, nullable LogTime and CheckTime, and both a ServerTask_xID reference and a TaskName
 * string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_SERVERTASKLOG 的实体(表 AD_SERVERTASKLOG)
    /// </summary>
    [Serializable]
    public class AD_SERVERTASKLOG : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime CheckTime { get; set; }
        public string LogContent { get; set; }
        public NullableDecimal LogLevel { get; set; }
        public string LogStatus { get; set; }
        public NullableDateTime LogTime { get; set; }
        public NullableDecimal ServerTask_xID { get; set; }
        public string TaskName { get; set; }
    }
}
