/*
 * Plain get/set row holder with no logic. It holds BillCode, creator, line number, pay date,
 * amount and SheetPointer_xID, keyed by a decimal ID that defaults to 0.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_FUNDAGEHISTORY 的实体(表 RATE_FUNDAGEHISTORY)
    /// </summary>
    [Serializable]
    public class RATE_FUNDAGEHISTORY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BillCode { get; set; }
        public NullableDecimal CreateMan_xID { get; set; }
        /// <summary>
        /// LineNumber is a nullable decimal, not an int, so it can also be absent.
        /// </summary>
        public NullableDecimal LineNumber { get; set; }
        public NullableDateTime PayDate { get; set; }
        public NullableDecimal PaymentAmount { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
