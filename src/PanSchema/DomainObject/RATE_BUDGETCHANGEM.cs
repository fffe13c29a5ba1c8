/*
 * Holds one RATE_BUDGETCHANGEM row, with properties matching RATE_BUDGETCHANGEA except for the
 * casing of Type_xID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETCHANGEM 的实体(表 RATE_BUDGETCHANGEM)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETCHANGEM : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BudgetCode_xID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal Type_xID { get; set; }
        public NullableDecimal FCostsItem_xID { get; set; }
        /// <summary>
        /// FCostsItemL is text beside the decimal FCostsItem_xID. Neither is derived from the
        /// other.
        /// </summary>
        public string FCostsItemL { get; set; }
        public NullableDecimal Amount { get; set; }
        public string IsModify { get; set; }
    }
}
