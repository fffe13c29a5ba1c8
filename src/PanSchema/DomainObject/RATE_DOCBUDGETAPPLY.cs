/*
 * Carries one row linking a budget to a main document and a detail document. It holds many
 * nullable amounts and string flags as plain properties. No amount is derived from another, so
 * code that pays or unfreezes funds must update each related figure itself.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_DOCBUDGETAPPLY 的实体(表 RATE_DOCBUDGETAPPLY)
    /// </summary>
    [Serializable]
    public class RATE_DOCBUDGETAPPLY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal ApplyAmount { get; set; }
        public NullableDecimal BudgetAmount { get; set; }
        public NullableDecimal BudgetID_xID { get; set; }
        public NullableDecimal BudgetOrgID_xID { get; set; }
        /// <summary>
        /// Each document id sits beside a separate text table name, such as DetailDocID with
        /// DetailDocTableName. Nothing checks that the two agree.
        /// </summary>
        public NullableDecimal CheckDocID { get; set; }
        public NullableDecimal DetailDocID { get; set; }
        public string DetailDocTableName { get; set; }
        public NullableDecimal FrozenAmount { get; set; }
        public NullableDecimal FrozenRemain { get; set; }
        /// <summary>
        /// The Is… properties here are unchecked strings, except IsUsedAmount and IsUsedRemain,
        /// which are nullable decimals.
        /// </summary>
        public string IsApplyApprovalled { get; set; }
        public string IsDeductedFrozen { get; set; }
        public string IsPaidAll { get; set; }
        public string IsPriorApply { get; set; }
        public NullableDecimal IsUsedAmount { get; set; }
        public NullableDecimal IsUsedRemain { get; set; }
        public NullableDecimal MainDocID { get; set; }
        public string MainDocTableName { get; set; }
        /// <summary>
        /// PaidRemainAmount is not computed from ApplyAmount and PaidAmount. For example, 100
        /// applied and 40 paid leaves it at whatever was assigned, not 60.
        /// </summary>
        public NullableDecimal PaidAmount { get; set; }
        public NullableDecimal PaidRemainAmount { get; set; }
    }
}
