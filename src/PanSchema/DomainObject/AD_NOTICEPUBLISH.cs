/*
 * Serializable AbstractDomainObject with ToAllUser and ConfirmSign strings and NullableDecimal
 * SheetPointer_xID, To_RoleName_xID and To_UserCode_xID, each of which may be left unset
 * independently.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_NOTICEPUBLISH 的实体(表 AD_NOTICEPUBLISH)
    /// </summary>
    [Serializable]
    public class AD_NOTICEPUBLISH : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string ConfirmSign { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal To_RoleName_xID { get; set; }
        public NullableDecimal To_UserCode_xID { get; set; }
        public string ToAllUser { get; set; }
    }
}
