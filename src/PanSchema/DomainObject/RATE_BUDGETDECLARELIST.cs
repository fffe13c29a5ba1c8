/*
 * Carries one declare-list row of amounts, nullable decimal ids, dates and text codes as plain
 * properties. Its key is named id in lower case, unlike the ID used by the other classes here, so
 * code that reaches it by name must use this spelling. Nothing is computed from the amounts.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETDECLARELIST 的实体(表 RATE_BUDGETDECLARELIST)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETDECLARELIST : AbstractDomainObject
    {
        public decimal id { get; set; }
        public NullableDateTime AddDate { get; set; }
        /// <summary>
        /// AgoAmount, Amount, BNCGAmount, BNCGYHAmount and InitialAmount are stored separately and
        /// never combined here.
        /// </summary>
        public NullableDecimal AgoAmount { get; set; }
        public NullableDecimal Amount { get; set; }
        public NullableDecimal ApplyOrg_xID { get; set; }
        public string Billcode { get; set; }
        public NullableDecimal BNCGAmount { get; set; }
        public NullableDecimal BNCGYHAmount { get; set; }
        public NullableDateTime DateTime { get; set; }
        public NullableDecimal EconomicsAC_xID { get; set; }
        public NullableDecimal FCostsItem_xID { get; set; }
        public NullableDecimal FCostsItemL_xID { get; set; }
        /// <summary>
        /// FinanceAccount is text, while the other account-like properties such as EconomicsAC_xID
        /// and FunctionAN_xID are nullable decimals.
        /// </summary>
        public string FinanceAccount { get; set; }
        public NullableDecimal FL_xID { get; set; }
        public NullableDecimal FunctionAN_xID { get; set; }
        public string Gain { get; set; }
        public NullableDecimal InitialAmount { get; set; }
        public NullableDecimal Name_xID { get; set; }
        public NullableDecimal Orgname_xID { get; set; }
        public NullableDecimal Projectid { get; set; }
        /// <summary>
        /// UnitPrice is not multiplied into Amount here. For example, setting UnitPrice to 50
        /// leaves Amount unchanged.
        /// </summary>
        public NullableDecimal UnitPrice { get; set; }
        public string XMLY { get; set; }
        public NullableDecimal Year_xID { get; set; }
        public string YSDM { get; set; }
    }
}
