/*
 * Maps a user to a checking user under SheetPointer_xID, each given by ID, code and name; the
 * class does not require the two users to differ.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 EXT_NODEUSERTOUSER 的实体(表 EXT_NODEUSERTOUSER)
    /// </summary>
    [Serializable]
    public class EXT_NODEUSERTOUSER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string CheckUserCode { get; set; }
        public NullableDecimal CheckUserID { get; set; }
        public string CheckUserName { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public string UserCode { get; set; }
        public NullableDecimal UserID { get; set; }
        public string UserName { get; set; }
    }
}
