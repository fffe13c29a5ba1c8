/*
 * Serializable AbstractDomainObject with a WindowName string and AddAble, DeleteAble, EditAble and
 * MustHaveData kept as strings rather than booleans, so their accepted values are not fixed by
 * this class.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHECKWINDOWFACTOR 的实体(表 AD_CHECKWINDOWFACTOR)
    /// </summary>
    [Serializable]
    public class AD_CHECKWINDOWFACTOR : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string AddAble { get; set; }
        public string DeleteAble { get; set; }
        public string EditAble { get; set; }
        public string MustHaveData { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public string WindowName { get; set; }
    }
}
