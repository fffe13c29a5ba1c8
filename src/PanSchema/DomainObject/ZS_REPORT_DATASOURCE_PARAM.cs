/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, a nullable
 * ReportID, string Attribute, DataType and ParamName, and a nullable UpdateTime.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 ZS_REPORT_DATASOURCE_PARAM 的实体(表 ZS_REPORT_DATASOURCE_PARAM)
    /// </summary>
    [Serializable]
    public class ZS_REPORT_DATASOURCE_PARAM : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string Attribute { get; set; }
        public string DataType { get; set; }
        public string ParamName { get; set; }
        public NullableDecimal ReportID { get; set; }
        /// <summary>
        /// Type is a nullable decimal, while DataType is a string.
        /// </summary>
        public NullableDecimal Type { get; set; }
        public NullableDateTime UpdateTime { get; set; }
    }
}
