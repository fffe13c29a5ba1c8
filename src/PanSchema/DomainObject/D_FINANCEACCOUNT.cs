/*
 * Finance account row with a code, a name, Amount, CZAmount and FCZAmount, an IsOneOff string flag
 * and a SheetPointer_xID link.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_FINANCEACCOUNT 的实体(表 D_FINANCEACCOUNT)
    /// </summary>
    [Serializable]
    public class D_FINANCEACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        /// <summary>
        /// The three amounts are independent properties; Amount is not computed from CZAmount plus
        /// FCZAmount.
        /// </summary>
        public NullableDecimal Amount { get; set; }
        public string Code { get; set; }
        public NullableDecimal CZAmount { get; set; }
        public NullableDecimal FCZAmount { get; set; }
        public string IsOneOff { get; set; }
        public string Name { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
