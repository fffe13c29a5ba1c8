/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, a nullable
 * CategoryID, created and modified times, and descriptive strings, including a GUID kept as text.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 ZS_REPORT 的实体(表 ZS_REPORT)
    /// </summary>
    [Serializable]
    public class ZS_REPORT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal CategoryID { get; set; }
        public NullableDateTime CreatedTime { get; set; }
        public string Description { get; set; }
        public string GUID { get; set; }
        public string IsValid { get; set; }
        public NullableDateTime LastModifiedTime { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// reportType and windows begin in lower case, unlike the other properties, so they must be
        /// used as written.
        /// </summary>
        public string reportType { get; set; }
        public string Title { get; set; }
        public string windows { get; set; }
    }
}
