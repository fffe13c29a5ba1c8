/*
 * Holds one PUR_BUYAPPLYL row as settable properties. The amounts and ids can be left without a
 * value, unlike ID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 PUR_BUYAPPLYL 的实体(表 PUR_BUYAPPLYL)
    /// </summary>
    [Serializable]
    public class PUR_BUYAPPLYL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        /// <summary>
        /// ApplyAmount, PaymentAmount and RemainAmount are stored side by side and none is derived
        /// from the others. For example, with 100 applied and 30 paid, RemainAmount holds whatever
        /// the caller set, not 70.
        /// </summary>
        public NullableDecimal ApplyAmount { get; set; }
        public NullableDecimal PaymentAmount { get; set; }
        public NullableDecimal RemainAmount { get; set; }
        public NullableDecimal BudgetID { get; set; }
        public NullableDecimal BudgetOrgID { get; set; }
        public string IsOneTime { get; set; }
        public string IsPreBuy { get; set; }
        /// <summary>
        /// SupplierID is a string, unlike the decimal BudgetID and BudgetOrgID.
        /// </summary>
        public string SupplierID { get; set; }
    }
}
