/*
 * Holds one commodity row. Its lower-case amount, num and tax are independent nullable decimals,
 * so amount is not computed from num or tax.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_COMMODIT 的实体(表 RATE_COMMODIT)
    /// </summary>
    [Serializable]
    public class RATE_COMMODIT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal amount { get; set; }
        public NullableDecimal num { get; set; }
        public NullableDecimal product_name_xID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal tax { get; set; }
    }
}
