/*
 * Serializable AbstractDomainObject with CheckType and Description strings and three
 * NullableDecimal references, CheckDocID_xID, FromNodeID_xID and ToUser_xID, each of which may be
 * left unset.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHECKUSER 的实体(表 AD_CHECKUSER)
    /// </summary>
    [Serializable]
    public class AD_CHECKUSER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal CheckDocID_xID { get; set; }
        public string CheckType { get; set; }
        public string Description { get; set; }
        public NullableDecimal FromNodeID_xID { get; set; }
        public NullableDecimal ToUser_xID { get; set; }
    }
}
