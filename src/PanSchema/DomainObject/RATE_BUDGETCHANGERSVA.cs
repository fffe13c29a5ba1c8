/*
 * Holds one RATE_BUDGETCHANGERSVA row. It has the same property names and types as
 * RATE_BUDGETCHANGERSVM, with no shared code between the two.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETCHANGERSVA 的实体(表 RATE_BUDGETCHANGERSVA)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETCHANGERSVA : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string IsModify { get; set; }
        public NullableDecimal Sheet_xID { get; set; }
        public NullableDecimal Amount { get; set; }
        /// <summary>
        /// BudgetOrgId and BudgetOrg_xID are two independent nullable decimals. Setting one leaves
        /// the other unchanged.
        /// </summary>
        public NullableDecimal BudgetOrgId { get; set; }
        public NullableDecimal BudgetOrg_xID { get; set; }
        public string ChildCanUse { get; set; }
    }
}
