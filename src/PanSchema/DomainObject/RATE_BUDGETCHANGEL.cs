/*
 * Holds one RATE_BUDGETCHANGEL row. It matches RATE_BUDGETCHANGEORGL except that this class has
 * ApplyType_xID where that one has BudgetOrg_xID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETCHANGEL 的实体(表 RATE_BUDGETCHANGEL)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETCHANGEL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Amount { get; set; }
        public NullableDecimal ApplyType_xID { get; set; }
        public NullableDecimal BillCode_xID { get; set; }
        /// <summary>
        /// CBill_xid ends in a lower-case xid, unlike the other _xID properties, and is used
        /// exactly as spelled.
        /// </summary>
        public NullableDecimal CBill_xid { get; set; }
        public NullableDecimal ChangeType_xID { get; set; }
        public string Invalid { get; set; }
    }
}
