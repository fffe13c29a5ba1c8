/*
 * Serializable AbstractDomainObject with Code and Name, CreatedBy_xID, CreatedDate, UpdatedBy_xID
 * and UpdatedDate, an Organization_xID, and IsActive, IsStandard, IsSubWorkFlow and NotUsing flags
 * kept as strings.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_WORKFLOW 的实体(表 AD_WORKFLOW)
    /// </summary>
    [Serializable]
    public class AD_WORKFLOW : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// The created and updated references and dates all use Nullables types and start unset.
        /// </summary>
        public NullableDecimal CreatedBy_xID { get; set; }
        public NullableDateTime CreatedDate { get; set; }
        public string DocTypeName { get; set; }
        public string IsActive { get; set; }
        public string IsStandard { get; set; }
        public string IsSubWorkFlow { get; set; }
        public string Name { get; set; }
        public string NotUsing { get; set; }
        public NullableDecimal Organization_xID { get; set; }
        public NullableDecimal UpdatedBy_xID { get; set; }
        public NullableDateTime UpdatedDate { get; set; }
    }
}
