/*
 * Serializable AbstractDomainObject in which every number except ID is a NullableDecimal, so
 * LineNumber, NodeID and SheetPointer_xID can stay unset while ID reads 0 until assigned.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHANGECHECKER_NODE 的实体(表 AD_CHANGECHECKER_NODE)
    /// </summary>
    [Serializable]
    public class AD_CHANGECHECKER_NODE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal LineNumber { get; set; }
        public string NodeCode { get; set; }
        public NullableDecimal NodeID { get; set; }
        public string NodeName { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
