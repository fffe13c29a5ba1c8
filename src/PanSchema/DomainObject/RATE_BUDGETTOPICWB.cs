/*
 * Holds one RATE_BUDGETTOPICWB row with the same properties as RATE_BUDGETTOPICPT. An edit to one
 * class is not carried into the other.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETTOPICWB 的实体(表 RATE_BUDGETTOPICWB)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETTOPICWB : AbstractDomainObject
    {
        public decimal ID { get; set; }
        /// <summary>
        /// Amount, CZAmount and FCZAmount are independent. None of them sums the others.
        /// </summary>
        public NullableDecimal Amount { get; set; }
        public string Code { get; set; }
        public NullableDecimal CZAmount { get; set; }
        public NullableDecimal FCZAmount { get; set; }
        public string Name { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal XMCode_xID { get; set; }
    }
}
