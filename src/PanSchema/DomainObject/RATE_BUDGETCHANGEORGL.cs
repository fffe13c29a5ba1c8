/*
 * Holds one RATE_BUDGETCHANGEORGL row, matching RATE_BUDGETCHANGEL except that this class has
 * BudgetOrg_xID in place of ApplyType_xID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETCHANGEORGL 的实体(表 RATE_BUDGETCHANGEORGL)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETCHANGEORGL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Amount { get; set; }
        public NullableDecimal BillCode_xID { get; set; }
        public NullableDecimal BudgetOrg_xID { get; set; }
        /// <summary>
        /// CBill_xid keeps its lower-case suffix. Invalid below is an unchecked string.
        /// </summary>
        public NullableDecimal CBill_xid { get; set; }
        public NullableDecimal ChangeType_xID { get; set; }
        public string Invalid { get; set; }
    }
}
