/*
 * Organization row with codes, names, a short name, a Manager_xID link, notes and the string flags
 * Invalid, IsCompany and IsGK; nothing here checks that Code or InnerCode is unique.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_ORGANIZATION 的实体(表 D_ORGANIZATION)
    /// </summary>
    [Serializable]
    public class D_ORGANIZATION : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string Code { get; set; }
        public string InnerCode { get; set; }
        public string Invalid { get; set; }
        public string IsCompany { get; set; }
        public string IsGK { get; set; }
        public NullableDecimal Manager_xID { get; set; }
        public string Name { get; set; }
        public string Notes { get; set; }
        public string PlatformCode { get; set; }
        public string ShotName { get; set; }
    }
}
