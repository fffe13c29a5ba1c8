/*
 * Serializable AbstractDomainObject whose ID, SheetPointer_xID and WorkFlowID are all plain
 * decimals, unlike the NullableDecimal SheetPointer_xID of its sibling classes, so each reads 0
 * until assigned.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHANGECHECKER_WORKFLOW 的实体(表 AD_CHANGECHECKER_WORKFLOW)
    /// </summary>
    [Serializable]
    public class AD_CHANGECHECKER_WORKFLOW : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public decimal SheetPointer_xID { get; set; }
        public decimal WorkFlowID { get; set; }
        public string WorkFlowName { get; set; }
    }
}
