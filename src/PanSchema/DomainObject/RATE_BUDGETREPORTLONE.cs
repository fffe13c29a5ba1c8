/*
 * Carries one line row of budget figures and codes, much like RATE_BUDGETREPORTAGAINLTWO, but with
 * BillCodeList_xID and Notes and without Amount or UnitPrice. All properties are plain and
 * settable.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETREPORTLONE 的实体(表 RATE_BUDGETREPORTLONE)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETREPORTLONE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BillCodeList_xID { get; set; }
        /// <summary>
        /// SHEETPOINTER_XID is written in upper case here, unlike the SheetPointer_xID used in most
        /// other classes.
        /// </summary>
        public NullableDecimal SHEETPOINTER_XID { get; set; }
        public string YSDM { get; set; }
        public NullableDecimal FCostsItem_xID { get; set; }
        public NullableDecimal FCostsItemL_xID { get; set; }
        public string FCostsItemL { get; set; }
        public NullableDecimal EconomicsAn_xID { get; set; }
        public NullableDecimal BudgetSource_xID { get; set; }
        public string FinanceAccount { get; set; }
        /// <summary>
        /// BudgetAmount, AgoAmount, BNCGAmount and BNCGYHAmount are stored separately, and no total
        /// is kept.
        /// </summary>
        public NullableDecimal BudgetAmount { get; set; }
        public NullableDecimal AgoAmount { get; set; }
        public NullableDecimal BNCGAmount { get; set; }
        public NullableDecimal BNCGYHAmount { get; set; }
        public string IsZFCG { get; set; }
        public NullableDecimal ZFCGAmount { get; set; }
        public string Notes { get; set; }
    }
}
