/*
 * Serializable AbstractDomainObject with a nullable BillId, CreateTime and FlowCode_xID and an
 * Operate string; unlike AD_ORGLOG it holds FlowCode_xID in place of FlowID and FlowName.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_WORKFLOWDISABLELOG 的实体(表 AD_WORKFLOWDISABLELOG)
    /// </summary>
    [Serializable]
    public class AD_WORKFLOWDISABLELOG : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BillId { get; set; }
        public NullableDateTime CreateTime { get; set; }
        public NullableDecimal FlowCode_xID { get; set; }
        public string Operate { get; set; }
    }
}
