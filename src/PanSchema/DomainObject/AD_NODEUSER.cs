/*
 * Serializable AbstractDomainObject with ConPara, ConPIM and ConPSM strings, a DoesOwnCompany
 * string flag and two NullableDecimal references, SheetPointer_xID and UserName_xID, each of which
 * may be unset.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_NODEUSER 的实体(表 AD_NODEUSER)
    /// </summary>
    [Serializable]
    public class AD_NODEUSER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string ConPara { get; set; }
        public string ConPIM { get; set; }
        public string ConPSM { get; set; }
        public string DoesOwnCompany { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal UserName_xID { get; set; }
    }
}
