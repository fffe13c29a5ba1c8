/*
 * Holds a work-meal application: applied amount, reason, bill code, and the CreateCode_xID and
 * OrgCode_xID links, each a NullableDecimal that may hold no value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 BEFORE_WORKMEAL 的实体(表 BEFORE_WORKMEAL)
    /// </summary>
    [Serializable]
    public class BEFORE_WORKMEAL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal ApplyAmount { get; set; }
        public string ApplyReason { get; set; }
        public string BillCode { get; set; }
        public NullableDecimal CreateCode_xID { get; set; }
        public NullableDecimal OrgCode_xID { get; set; }
    }
}
