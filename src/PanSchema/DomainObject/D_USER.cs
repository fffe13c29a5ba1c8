/*
 * User row with code, name, mobile phone, password text, CA and IsCancelCA values, and links to
 * company, organization, duty, post, rank and sex, plus a last-modified time.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_USER 的实体(表 D_USER)
    /// </summary>
    [Serializable]
    public class D_USER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string CA { get; set; }
        public string Code { get; set; }
        public NullableDecimal Company_xID { get; set; }
        public NullableDecimal DutyName_xID { get; set; }
        /// <summary>
        /// IDs is one string property, not a collection.
        /// </summary>
        public string IDs { get; set; }
        public string IsCancelCA { get; set; }
        public string IsVisiable { get; set; }
        /// <summary>
        /// LastModifiedTime is not updated when other properties are set, because each of them is a
        /// plain auto-property.
        /// </summary>
        public NullableDateTime LastModifiedTime { get; set; }
        public string MobilePhone { get; set; }
        public string Name { get; set; }
        public NullableDecimal OrgName_xID { get; set; }
        public string Password { get; set; }
        public NullableDecimal Post_xID { get; set; }
        public string PublicCode { get; set; }
        public NullableDecimal RankName_xID { get; set; }
        public NullableDecimal Sex_xID { get; set; }
    }
}
