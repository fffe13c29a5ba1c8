/*
 * Holds one RATE_BUDGETREPORT header row with a year id, a bill code and an org id. Its properties
 * match those of RATE_BUDGETREPORTAGAIN.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETREPORT 的实体(表 RATE_BUDGETREPORT)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETREPORT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Annual_xID { get; set; }
        public string BillCode { get; set; }
        public NullableDecimal GKOrg_xID { get; set; }
    }
}
