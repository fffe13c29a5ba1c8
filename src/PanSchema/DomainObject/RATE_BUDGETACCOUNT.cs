/*
 * Carries one budget account row with many nullable amounts, nullable decimal ids and string
 * flags, and no methods. Every value is set and read directly. The class keeps no relation between
 * totals and remainders, so whatever code updates one amount must update the amounts tied to it.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETACCOUNT 的实体(表 RATE_BUDGETACCOUNT)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string Abstract { get; set; }
        /// <summary>
        /// AjustAmount, AllocateAmount and BudgetAmount are stored as given. BudgetRemain below is
        /// not computed from them here.
        /// </summary>
        public NullableDecimal AjustAmount { get; set; }
        public NullableDecimal AllocateAmount { get; set; }
        public NullableDecimal Annual_xID { get; set; }
        public NullableDecimal BudgetAmount { get; set; }
        public string BudgetCode { get; set; }
        /// <summary>
        /// BudgetRemain is not derived here. For example, with BudgetAmount 1000 and IsUsedAmount
        /// 400, it holds whatever value was assigned, not 600.
        /// </summary>
        public NullableDecimal BudgetRemain { get; set; }
        public NullableDecimal BudgetSource_xID { get; set; }
        public NullableDecimal BudgetThreshold { get; set; }
        public NullableDecimal BudgeType_xID { get; set; }
        /// <summary>
        /// CapBudgetAmount is text rather than a decimal, so arithmetic with it needs parsing
        /// first.
        /// </summary>
        public string CapBudgetAmount { get; set; }
        public NullableDecimal ComCode_xID { get; set; }
        public NullableDateTime CreateDate { get; set; }
        public NullableDecimal Creator_xID { get; set; }
        public NullableDecimal EconomicsAccount_xID { get; set; }
        public NullableDecimal FCostsItem_xID { get; set; }
        public NullableDecimal FCostsItemL_xID { get; set; }
        public NullableDecimal FinanceAccount_xID { get; set; }
        public string FiscalBudgetID { get; set; }
        /// <summary>
        /// Each amount and its Remain partner, such as ForwardAmount with ForwardAmountRemain and
        /// FrozenAmount with FrozenRemain, are independent properties with no check that the
        /// remainder stays within the amount.
        /// </summary>
        public NullableDecimal ForwardAmount { get; set; }
        public NullableDecimal ForwardAmountRemain { get; set; }
        public NullableDecimal FrozenAmount { get; set; }
        public NullableDecimal FrozenRemain { get; set; }
        public NullableDecimal FunctionAccount_xID { get; set; }
        public NullableDecimal FundsType_xID { get; set; }
        public NullableDecimal FundsTypeL_xID { get; set; }
        public string IndexCode { get; set; }
        public string IndexName { get; set; }
        public NullableDecimal InitialAmount { get; set; }
        public NullableDecimal InitialAmountRemain { get; set; }
        /// <summary>
        /// The Is… flags from here through IsTopicMating are unchecked strings.
        /// </summary>
        public string IsAlert { get; set; }
        public string IsCenter { get; set; }
        public string IsCZZJ { get; set; }
        public string IsForward { get; set; }
        public string IsProvince { get; set; }
        public string IsResolve { get; set; }
        public string IsTopicMating { get; set; }
        /// <summary>
        /// Despite the Is prefix, IsUsedAmount and IsUsedRemain hold nullable decimal amounts, not
        /// string flags.
        /// </summary>
        public NullableDecimal IsUsedAmount { get; set; }
        public NullableDecimal IsUsedRemain { get; set; }
        public NullableDecimal ToNextAmount { get; set; }
        public NullableDecimal UpOrgName_xID { get; set; }
    }
}
