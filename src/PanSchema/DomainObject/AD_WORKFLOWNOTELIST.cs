/*
 * Serializable AbstractDomainObject with exactly the property names and types of AD_CONDITION, so
 * the two can be copied member by member; none of the Nullables fields require a value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_WORKFLOWNOTELIST 的实体(表 AD_WORKFLOWNOTELIST)
    /// </summary>
    [Serializable]
    public class AD_WORKFLOWNOTELIST : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string ConditionParameters { get; set; }
        public string ConditionPIM { get; set; }
        public string ConditionPSM { get; set; }
        public string Des { get; set; }
        public string Description { get; set; }
        public string DispX { get; set; }
        public string DispY { get; set; }
        public NullableDecimal NodeFrom_xID { get; set; }
        public NullableDecimal NodeTo_xID { get; set; }
        /// <summary>
        /// NoteName_xID is a NullableDecimal reference, while AD_WORKFLOWNOTE keeps NoteName as a
        /// string.
        /// </summary>
        public NullableDecimal NoteName_xID { get; set; }
        public string PointList { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
