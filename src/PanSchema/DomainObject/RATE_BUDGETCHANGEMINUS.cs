/*
 * Holds one RATE_BUDGETCHANGEMINUS row: an amount, two budget ids, a sheet pointer and a string
 * flag, all settable with no checks.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETCHANGEMINUS 的实体(表 RATE_BUDGETCHANGEMINUS)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETCHANGEMINUS : AbstractDomainObject
    {
        public decimal ID { get; set; }
        /// <summary>
        /// Amount is stored as given. Nothing here forces it to be positive or negative.
        /// </summary>
        public NullableDecimal Amount { get; set; }
        public NullableDecimal BudgetID { get; set; }
        public NullableDecimal BudgetOrgID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public string ISGOVBUY { get; set; }
    }
}
