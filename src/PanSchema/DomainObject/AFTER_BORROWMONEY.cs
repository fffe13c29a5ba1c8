/*
 * Serializable record of an AFTER_BORROWMONEY row whose decimal ID always has a value, while
 * BorrowDocID_xID and PaymentAmount may hold none.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AFTER_BORROWMONEY 的实体(表 AFTER_BORROWMONEY)
    /// </summary>
    [Serializable]
    public class AFTER_BORROWMONEY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BorrowDocID_xID { get; set; }
        public NullableDecimal PaymentAmount { get; set; }
    }
}
