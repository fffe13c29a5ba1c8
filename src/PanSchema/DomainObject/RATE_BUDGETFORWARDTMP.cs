/*
 * Holds one row of budget figures plus nullable ids, with no logic. Its properties largely overlap
 * those of RATE_BUDGETTMP, which adds Doctype and UserName_xID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 Rate_BudgetForwardTmp 的实体(表 RATE_BUDGETFORWARDTMP，预算结转临时表)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETFORWARDTMP : AbstractDomainObject
    {
        public decimal ID { get; set; }
        /// <summary>
        /// BudgetAmount, BudgetFrozen, BudgetUsed and the two Remain values are independent. For
        /// example, 1000 budgeted and 300 used does not set IsUsedRemain to 700.
        /// </summary>
        public NullableDecimal BudgetAmount { get; set; }
        public NullableDecimal BudgetFrozen { get; set; }
        public NullableDecimal IsUsedRemain { get; set; }
        public NullableDecimal FrozenRemain { get; set; }
        public NullableDecimal BudgetUsed { get; set; }
        /// <summary>
        /// Budget_xID and OrgBudgetID are separate nullable decimals, both left unset on a new
        /// instance.
        /// </summary>
        public NullableDecimal Budget_xID { get; set; }
        public NullableDecimal OrgBudgetID { get; set; }
        public NullableDecimal OrgName_xID { get; set; }
        public NullableDecimal FCostsItemL_xID { get; set; }
        public NullableDecimal FinanceAccount_xID { get; set; }
        public NullableDecimal UpOrgName_xID { get; set; }
    }
}
