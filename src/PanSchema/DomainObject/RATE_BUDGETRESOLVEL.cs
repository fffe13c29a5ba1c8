/*
 * Carries one resolve-line row of budget figures, flags and target ids as settable properties. No
 * relation between the amounts is enforced, so callers must keep remainders and totals consistent
 * themselves.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETRESOLVEL 的实体(表 RATE_BUDGETRESOLVEL)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETRESOLVEL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal AjustAmount { get; set; }
        /// <summary>
        /// RemainAmount is not computed from BudgetAmount, AjustAmount or IsUsedAmount. For
        /// example, 500 budgeted and 200 used leaves RemainAmount at whatever was assigned.
        /// </summary>
        public NullableDecimal BudgetAmount { get; set; }
        public NullableDecimal BudgetThreshold { get; set; }
        /// <summary>
        /// ChildCanUse, ForwardType and IsForward are free strings.
        /// </summary>
        public string ChildCanUse { get; set; }
        public string ForwardType { get; set; }
        public NullableDecimal FrozenAmount { get; set; }
        public NullableDecimal FrozenRemain { get; set; }
        public string IsForward { get; set; }
        public NullableDecimal IsUsedAmount { get; set; }
        public NullableDecimal IsUsedRemain { get; set; }
        public NullableDecimal OrgCode_xID { get; set; }
        public NullableDecimal RemainAmount { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        /// <summary>
        /// ToBudgetID and ToBudgetOrgID are independent nullable decimals and may be set one
        /// without the other.
        /// </summary>
        public NullableDecimal ToBudgetID { get; set; }
        public NullableDecimal ToBudgetOrgID { get; set; }
    }
}
