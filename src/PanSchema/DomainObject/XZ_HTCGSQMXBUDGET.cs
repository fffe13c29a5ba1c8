/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, nullable budget,
 * amount and _xID columns, and two strings.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 XZ_HTCGSQMXBUDGET 的实体(表 XZ_HTCGSQMXBUDGET)
    /// </summary>
    [Serializable]
    public class XZ_HTCGSQMXBUDGET : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BudgetID { get; set; }
        public NullableDecimal BudgetOrgID { get; set; }
        public NullableDecimal ContractAmount { get; set; }
        public NullableDecimal PurBuyApplyLID_xID { get; set; }
        public NullableDecimal RemainContractAmount { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        /// <summary>
        /// This string property shares its name with the XZ_HTCGSQMX type, so inside this class the
        /// simple name means the property and the type has to be namespace-qualified.
        /// </summary>
        public string XZ_HTCGSQMX { get; set; }
        public string IsSJWC { get; set; }
    }
}
