/*
 * Holds one RATE_BUDGETTOPICPTPF row: a bill code, a PF code, a create date and four nullable
 * decimal ids, all settable with no checks.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETTOPICPTPF 的实体(表 RATE_BUDGETTOPICPTPF)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETTOPICPTPF : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BillCode { get; set; }
        public NullableDecimal ComCode_xID { get; set; }
        public NullableDecimal CreateCode_xID { get; set; }
        public NullableDateTime CreateDate { get; set; }
        public NullableDecimal FundsNature_xID { get; set; }
        public string PFCode { get; set; }
        public NullableDecimal TopicCode_xID { get; set; }
    }
}
