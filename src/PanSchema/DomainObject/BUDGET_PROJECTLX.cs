/*
 * Holds a budget line for a year and organization, tied to a cost item, a finance account and
 * GkOrg_xID, with Num, UnitPrice, InitialAmount and free-text notes.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 BUDGET_PROJECTLX 的实体(表 BUDGET_PROJECTLX)
    /// </summary>
    [Serializable]
    public class BUDGET_PROJECTLX : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Annual_xID { get; set; }
        public NullableDecimal FCostsItem_xID { get; set; }
        public string FCostsItemL { get; set; }
        public NullableDecimal FinanceAccount_xID { get; set; }
        public NullableDecimal GkOrg_xID { get; set; }
        /// <summary>
        /// InitialAmount is stored on its own and is not computed from Num times UnitPrice, so 3
        /// units at 100 need not give 300.
        /// </summary>
        public NullableDecimal InitialAmount { get; set; }
        public string Notes { get; set; }
        public NullableDecimal Num { get; set; }
        public NullableDecimal OrgCode_xID { get; set; }
        public NullableDecimal UnitPrice { get; set; }
    }
}
