/*
 * Maps a checking user to an organization under SheetPointer_xID and stores each side as an ID, a
 * code and a name; the three values on each side are independent properties.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 EXT_NODEUSERTODPT 的实体(表 EXT_NODEUSERTODPT)
    /// </summary>
    [Serializable]
    public class EXT_NODEUSERTODPT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string CheckUserCode { get; set; }
        public NullableDecimal CheckUserID { get; set; }
        public string CheckUserName { get; set; }
        public string OrgCode { get; set; }
        public NullableDecimal OrgID { get; set; }
        public string OrgName { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
