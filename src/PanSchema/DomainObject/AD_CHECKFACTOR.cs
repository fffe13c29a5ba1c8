/*
 * Serializable AbstractDomainObject with CanEdit, IsHidden and NotNullable kept as strings, a
 * DispUnit string, and a NullableDecimal SheetPointer_xID that may stay unset while ID defaults to
 * 0.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHECKFACTOR 的实体(表 AD_CHECKFACTOR)
    /// </summary>
    [Serializable]
    public class AD_CHECKFACTOR : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string CanEdit { get; set; }
        public string DispUnit { get; set; }
        public string IsHidden { get; set; }
        public string NotNullable { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
