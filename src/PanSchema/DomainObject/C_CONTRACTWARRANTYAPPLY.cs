/*
 * Serializable row with a required decimal ID and a ContractCode_xID link that may be left without
 * a value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 C_CONTRACTWARRANTYAPPLY 的实体(表 C_CONTRACTWARRANTYAPPLY)
    /// </summary>
    [Serializable]
    public class C_CONTRACTWARRANTYAPPLY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal ContractCode_xID { get; set; }
    }
}
