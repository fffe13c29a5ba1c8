/*
 * Plain get/set row holder with no logic. ID is a decimal that defaults to 0, and every other
 * column is either nullable or a string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_FUNDAGEACCOUNT 的实体(表 RATE_FUNDAGEACCOUNT)
    /// </summary>
    [Serializable]
    public class RATE_FUNDAGEACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BillCode { get; set; }
        public string BudgetCode { get; set; }
        /// <summary>
        /// This is spelled BudgetDocType here but BudgetDoctype in RATE_FUNDACCOUNT; the case
        /// differs, so each name must be used as written.
        /// </summary>
        public string BudgetDocType { get; set; }
        public NullableDecimal CreateMan_xID { get; set; }
        public NullableDateTime InsertDate { get; set; }
        public NullableDateTime PayDate { get; set; }
        public NullableDecimal PaymentAmount { get; set; }
        public string Status { get; set; }
    }
}
