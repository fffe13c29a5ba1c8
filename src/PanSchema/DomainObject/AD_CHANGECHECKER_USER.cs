/*
 * Serializable AbstractDomainObject holding two ID and name pairs, UserID with UserName and
 * NewUserID with NewUserName; the IDs are NullableDecimal, so either can be unset while its name
 * is filled.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHANGECHECKER_USER 的实体(表 AD_CHANGECHECKER_USER)
    /// </summary>
    [Serializable]
    public class AD_CHANGECHECKER_USER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal NewUserID { get; set; }
        public string NewUserName { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal UserID { get; set; }
        public string UserName { get; set; }
    }
}
