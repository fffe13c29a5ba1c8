/*
 * Fund expenditure application with Amount, BillCode and three links, BudgetOrgID, OrgCode_xID and
 * Budget_xID, each a NullableDecimal that may hold no value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 FUND_EXPENDAPPLY 的实体(表 FUND_EXPENDAPPLY)
    /// </summary>
    [Serializable]
    public class FUND_EXPENDAPPLY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BudgetOrgID { get; set; }
        public NullableDecimal OrgCode_xID { get; set; }
        public NullableDecimal Budget_xID { get; set; }
        public NullableDecimal Amount { get; set; }
        public string BillCode { get; set; }
    }
}
