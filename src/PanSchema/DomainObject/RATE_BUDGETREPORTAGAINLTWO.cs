/*
 * Carries one line row of budget figures, codes and ids. It shares most of its properties with
 * RATE_BUDGETREPORTLONE, differing in Note, Amount and UnitPrice here against Notes and
 * BillCodeList_xID there. Nothing is computed between fields.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETREPORTAGAINLTWO 的实体(表 RATE_BUDGETREPORTAGAINLTWO)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETREPORTAGAINLTWO : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public string YSDM { get; set; }
        public NullableDecimal FCostsItem_xID { get; set; }
        public NullableDecimal FCostsItemL_xID { get; set; }
        /// <summary>
        /// FCostsItemL text and FCostsItemL_xID are both kept and are not synchronized.
        /// </summary>
        public string FCostsItemL { get; set; }
        public NullableDecimal EconomicsAn_xID { get; set; }
        public NullableDecimal BudgetSource_xID { get; set; }
        public string FinanceAccount { get; set; }
        public NullableDecimal BudgetAmount { get; set; }
        public NullableDecimal AgoAmount { get; set; }
        public NullableDecimal BNCGAmount { get; set; }
        public NullableDecimal BNCGYHAmount { get; set; }
        /// <summary>
        /// IsZFCG is an unchecked string, and ZFCGAmount is not cleared or required by it.
        /// </summary>
        public string IsZFCG { get; set; }
        public NullableDecimal ZFCGAmount { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Amount is not derived from UnitPrice or from any other amount in this class.
        /// </summary>
        public NullableDecimal Amount { get; set; }
        public NullableDecimal UnitPrice { get; set; }
    }
}
