/*
 * Holds one RATE_BUDGETCHANGEACCOUNT row: a bill code, two nullable budget ids, an amount and a
 * time, with no logic.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETCHANGEACCOUNT 的实体(表 RATE_BUDGETCHANGEACCOUNT)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETCHANGEACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BillCode { get; set; }
        public NullableDecimal BudgetID { get; set; }
        public NullableDecimal BudgetOrgID { get; set; }
        /// <summary>
        /// ChangeAmount may be left without a value. Nothing here restricts its sign.
        /// </summary>
        public NullableDecimal ChangeAmount { get; set; }
        public NullableDateTime ChangeTime { get; set; }
    }
}
