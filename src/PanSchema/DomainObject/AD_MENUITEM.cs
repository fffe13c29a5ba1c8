/*
 * Serializable AbstractDomainObject with an ItemName and a NullableDecimal ParentItemName_xID,
 * which can be left unset while ID defaults to 0.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_MENUITEM 的实体(表 AD_MENUITEM)
    /// </summary>
    [Serializable]
    public class AD_MENUITEM : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string ItemName { get; set; }
        public NullableDecimal ParentItemName_xID { get; set; }
    }
}
