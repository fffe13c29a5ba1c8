/*
 * Holds one settlement payment line referenced by SheetPointer_xID: applied, audited and remaining
 * amounts, pay date, reason, and the string flags IsPaid and IsRationPay.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 C_CONTRACTSETTLEMONEY 的实体(表 C_CONTRACTSETTLEMONEY)
    /// </summary>
    [Serializable]
    public class C_CONTRACTSETTLEMONEY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal ApplyAmount { get; set; }
        public NullableDecimal AuditAmount { get; set; }
        public NullableDecimal AuditRemainMoney { get; set; }
        public string IsPaid { get; set; }
        public string IsRationPay { get; set; }
        public NullableDateTime PayDate { get; set; }
        public string PerformReason { get; set; }
        /// <summary>
        /// RemainAmount and AuditRemainMoney are stored values and are not derived from ApplyAmount
        /// or AuditAmount.
        /// </summary>
        public NullableDecimal RemainAmount { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
