/*
 * Holds one RATE_BUDGETREPORTAGAIN row with the same property names and types as
 * RATE_BUDGETREPORT. The two classes share no code.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETREPORTAGAIN 的实体(表 RATE_BUDGETREPORTAGAIN)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETREPORTAGAIN : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Annual_xID { get; set; }
        public string BillCode { get; set; }
        public NullableDecimal GKOrg_xID { get; set; }
    }
}
