/*
 * Plain get/set row holder with no logic, made up mostly of code and name string pairs. Besides
 * the decimal ID, which defaults to 0, only Amount, NoPayAmount, PayAmount and SheetPointer_xID
 * are not strings, and all four are nullable decimals.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_PORTUPL 的实体(表 RATE_PORTUPL)
    /// </summary>
    [Serializable]
    public class RATE_PORTUPL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string AccountsCode { get; set; }
        public string AccountsName { get; set; }
        public NullableDecimal Amount { get; set; }
        /// <summary>
        /// The Budge properties are spelled without a final t, and callers must use these names
        /// exactly.
        /// </summary>
        public string BudgeCode { get; set; }
        public string BudgeProjectCode { get; set; }
        public string BudgeProjectName { get; set; }
        /// <summary>
        /// BudgeYear is a string, not a number, so any year arithmetic has to parse it first.
        /// </summary>
        public string BudgeYear { get; set; }
        public string Businesscard { get; set; }
        public string BusinessID { get; set; }
        public string CompanyCode { get; set; }
        public string CompanyName { get; set; }
        public string DepartCode { get; set; }
        public string DepartName { get; set; }
        public string DepartType { get; set; }
        public string DetailCode { get; set; }
        public string DetailID { get; set; }
        public string DetailType { get; set; }
        public string EsubjectCode { get; set; }
        public string EsubjectName { get; set; }
        public string FCostsItemCode { get; set; }
        public string FCostsItemName { get; set; }
        public string FsubjectCode { get; set; }
        public string FsubjectName { get; set; }
        public string FundFromCode { get; set; }
        public string FundFromName { get; set; }
        public string FundUseCode { get; set; }
        public string FundUseName { get; set; }
        /// <summary>
        /// IsPayBack is a string flag rather than a bool.
        /// </summary>
        public string IsPayBack { get; set; }
        /// <summary>
        /// NoPayAmount, PayAmount and Amount are separate nullable columns, and nothing here
        /// computes one from the others.
        /// </summary>
        public NullableDecimal NoPayAmount { get; set; }
        public NullableDecimal PayAmount { get; set; }
        public string PersonalCode { get; set; }
        public string PersonalName { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
