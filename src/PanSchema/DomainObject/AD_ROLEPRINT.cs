/*
 * Serializable AbstractDomainObject with a PrintName string, like AD_PRINT, and a NullableDecimal
 * SheetPointer_xID that may stay unset.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_ROLEPRINT 的实体(表 AD_ROLEPRINT)
    /// </summary>
    [Serializable]
    public class AD_ROLEPRINT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string PrintName { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
