/*
 * Serializable row with a required decimal ID and an ApplyAmount that has no value until one is
 * assigned.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 BEFORE_BORROWMONEY 的实体(表 BEFORE_BORROWMONEY)
    /// </summary>
    [Serializable]
    public class BEFORE_BORROWMONEY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal ApplyAmount { get; set; }
    }
}
