/*
 * Holds a three-property row: a decimal ID, a nullable SheetPointer_xID and a single nullable
 * amount. There is no logic.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETREPORTAGAINLTWODOWN 的实体(表 RATE_BUDGETREPORTAGAINLTWODOWN)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETREPORTAGAINLTWODOWN : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal TwoDownAmonut { get; set; }
    }
}
