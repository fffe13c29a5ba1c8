/*
 * Cost item row with FCostsItemC and FCostsItemN text and an IsUsing string flag, alongside
 * Annual_xID and ComName_xID links that may hold no value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_FINANCECOSTSITEM 的实体(表 D_FINANCECOSTSITEM)
    /// </summary>
    [Serializable]
    public class D_FINANCECOSTSITEM : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Annual_xID { get; set; }
        public string FCostsItemC { get; set; }
        public string FCostsItemN { get; set; }
        public NullableDecimal ComName_xID { get; set; }
        public string IsUsing { get; set; }
    }
}
