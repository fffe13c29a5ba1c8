/*
 * Plain get/set row holder with no logic. It holds parent and child report IDs, column names
 * paired with nullable numeric column IDs, a JumpFunName string and an UpdateTime; ID starts at 0.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 ZS_REPORT_DRILLINGPARAMS 的实体(表 ZS_REPORT_DRILLINGPARAMS)
    /// </summary>
    [Serializable]
    public class ZS_REPORT_DRILLINGPARAMS : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string ChildParamName { get; set; }
        public NullableDecimal ChildReportID { get; set; }
        /// <summary>
        /// DrillingColumn and ParentColumn are names held beside the separate DrillingColumnID and
        /// ParentColumnID numbers, and nothing here keeps each pair in step.
        /// </summary>
        public string DrillingColumn { get; set; }
        public NullableDecimal DrillingColumnID { get; set; }
        public string JumpFunName { get; set; }
        public string ParentColumn { get; set; }
        public NullableDecimal ParentColumnID { get; set; }
        public NullableDecimal ParentReportID { get; set; }
        public NullableDateTime UpdateTime { get; set; }
    }
}
