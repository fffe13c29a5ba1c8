/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, eight nullable
 * _xID columns and nullable PurAmount and PurPaidAmount; PurPolicy and PurProjectName are its only
 * two strings.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_GOVBUYINFO 的实体(表 RATE_GOVBUYINFO)
    /// </summary>
    [Serializable]
    public class RATE_GOVBUYINFO : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Annual_xID { get; set; }
        public NullableDecimal BudgetID_xID { get; set; }
        public NullableDecimal PurAgentOrgCode_xID { get; set; }
        public NullableDecimal PurAmount { get; set; }
        public NullableDecimal PurForm_xID { get; set; }
        public NullableDecimal PurMode_xID { get; set; }
        /// <summary>
        /// PurPaidAmount and PurAmount are independent nullable values, and nothing here keeps the
        /// paid figure at or below the total.
        /// </summary>
        public NullableDecimal PurPaidAmount { get; set; }
        public NullableDecimal PurPlace_xID { get; set; }
        public NullableDecimal PurPMCode_xID { get; set; }
        public string PurPolicy { get; set; }
        public string PurProjectName { get; set; }
        public NullableDecimal PurSupplierNature_xID { get; set; }
    }
}
