/*
 * Holds one row with the same property names and types as RATE_BUDGETACCOUNTL. Edits to either
 * class must be repeated in the other by hand if both are meant to stay alike.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETACCOUNTORGL 的实体(表 RATE_BUDGETACCOUNTORGL)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETACCOUNTORGL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal AjustAmount { get; set; }
        public NullableDecimal Amount { get; set; }
        public NullableDecimal BudgetId { get; set; }
        public NullableDateTime CancelTime { get; set; }
        public NullableDecimal DocID { get; set; }
        public string DocType { get; set; }
        /// <summary>
        /// FrozenRemain is stored as given and is not computed from Amount or AjustAmount.
        /// </summary>
        public NullableDecimal FrozenRemain { get; set; }
        public NullableDateTime InsertTime { get; set; }
        /// <summary>
        /// Invalid and IsCancel are free strings. CancelTime stays unset unless it is assigned.
        /// </summary>
        public string Invalid { get; set; }
        public string IsCancel { get; set; }
        public string Notes { get; set; }
        public string OpCategory { get; set; }
        public NullableDecimal ParentDocId { get; set; }
        public string ParentDoctype { get; set; }
    }
}
