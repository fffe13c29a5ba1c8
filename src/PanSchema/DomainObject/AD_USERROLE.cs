/*
 * Serializable AbstractDomainObject with NullableDecimal SheetPointer_xID and UserName_xID, which
 * can be left unset, and an IsMainRole flag stored as a string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_USERROLE 的实体(表 AD_USERROLE)
    /// </summary>
    [Serializable]
    public class AD_USERROLE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string IsMainRole { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal UserName_xID { get; set; }
    }
}
