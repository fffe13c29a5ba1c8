/*
 * Carries a contract approval form as a flat set of auto-properties: bill codes, amounts,
 * counterparty details, budget and remaining-budget figures, master-contract and clinical
 * references, and many yes/no settings. The class adds no behaviour beyond AbstractDomainObject
 * and enforces no rule between these values, so any combination can be assigned, including leaving
 * every nullable field without a value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 C_CONTRACTAPPROVAL 的实体(表 C_CONTRACTAPPROVAL)
    /// </summary>
    [Serializable]
    public class C_CONTRACTAPPROVAL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal AuditMoney { get; set; }
        /// <summary>
        /// BillCode here and BILLCODE_XID further down are two separate properties; C# names are
        /// case-sensitive, so they do not clash, and nothing keeps them consistent.
        /// </summary>
        public string BillCode { get; set; }
        public string BillPrefix { get; set; }
        /// <summary>
        /// CapAuditMoney and CapitalAmount are text properties that sit beside the numeric
        /// AuditMoney and ContractAmount; setting ContractAmount to 1500.00 leaves CapitalAmount
        /// unchanged until it is assigned separately.
        /// </summary>
        public string CapAuditMoney { get; set; }
        public string CapitalAmount { get; set; }
        public NullableDecimal ContractAmount { get; set; }
        public string ContractCode { get; set; }
        public NullableDecimal ContractComCode_xID { get; set; }
        public string ContractContent { get; set; }
        public NullableDecimal ContractDepartCode_xID { get; set; }
        public NullableDecimal ContractGrouping_xID { get; set; }
        public string ContractName { get; set; }
        public NullableDecimal ContractSource_xID { get; set; }
        public NullableDecimal ContractType_xID { get; set; }
        public NullableDecimal CreateCode_xID { get; set; }
        public NullableDateTime CreateDate { get; set; }
        public NullableDateTime EndDate { get; set; }
        /// <summary>
        /// The Is* columns from here on are strings rather than booleans, so their type does not
        /// fix which values they accept.
        /// </summary>
        public string IsAddNewBudget { get; set; }
        public string IsAudit { get; set; }
        public string IsDeadline { get; set; }
        public string IsGuarantee { get; set; }
        public string IsLSDRHT { get; set; }
        public string IsNewLCProject { get; set; }
        public string IsNewSupplier { get; set; }
        public string IsNoBudgetControl { get; set; }
        public string IsOldContract { get; set; }
        public string IsOutline { get; set; }
        /// <summary>
        /// IsPayDate holds a date or no value, unlike the string Is* columns around it.
        /// </summary>
        public NullableDateTime IsPayDate { get; set; }
        public string IsPerform { get; set; }
        public string IsRenewContract { get; set; }
        public string IsScienceClass { get; set; }
        public string IsSign { get; set; }
        public string NewSupplier { get; set; }
        public string OppositeComAddress { get; set; }
        public string OppositeComBank { get; set; }
        public string OppositeComBankNo { get; set; }
        public NullableDecimal OppositeComName_xID { get; set; }
        public string OppositeMan { get; set; }
        public string OppositeTele { get; set; }
        public NullableDecimal SingleQuantity { get; set; }
        public NullableDateTime StartDate { get; set; }
        public string APPLYCODE { get; set; }
        public NullableDecimal APPLYID { get; set; }
        public NullableDecimal BILLCODE_XID { get; set; }
        /// <summary>
        /// BudgetAmount, BUDGETFROREMAIN and BUDGETUSEDREMAIN are stored independently of the
        /// string columns BUDGETFROZEN and BUDGETUSED, and no remaining amount is computed here.
        /// </summary>
        public NullableDecimal BudgetAmount { get; set; }
        public string BudgetCode { get; set; }
        public NullableDecimal BUDGETFROREMAIN { get; set; }
        public string BUDGETFROZEN { get; set; }
        public NullableDecimal BudgetOrgID { get; set; }
        public string BUDGETUSED { get; set; }
        public NullableDecimal BUDGETUSEDREMAIN { get; set; }
        public NullableDecimal Budget_xID { get; set; }
        public NullableDecimal CAPPAYMONEY { get; set; }
        public string CGZBJE { get; set; }
        public NullableDecimal CLINICALCODE_XID { get; set; }
        /// <summary>
        /// This property has the same name as the C_CONTRACTACCOUNT class in the same namespace. In
        /// expressions inside this class, the simple name binds to this string property, so static
        /// members of that class need a qualified name.
        /// </summary>
        public string C_CONTRACTACCOUNT { get; set; }
        public string GUARANTEETHING { get; set; }
        public string ISBACKAUDIT { get; set; }
        public string ISHORIZONTAL { get; set; }
        public NullableDecimal MANAGER_XID { get; set; }
        public string MASTERCONTRACTBILL { get; set; }
        public string MASTERCONTRACTCODE { get; set; }
        public NullableDecimal MASTERCONTRACTID_XID { get; set; }
        public string MASTERCONTRACTNAME { get; set; }
        public NullableDecimal OPPOSITECOMID { get; set; }
        public NullableDecimal PAYMONEY { get; set; }
        public NullableDecimal PERFORMANCEALLAMOUNT { get; set; }
        public string PROJECTNAME { get; set; }
        public NullableDecimal PURBUYALLAMOUNT { get; set; }
        public string PURGOVCONTRACTCODE { get; set; }
        public string TELEPHONE { get; set; }
        public NullableDecimal TOPICNAME_XID { get; set; }
        /// <summary>
        /// USEORG, USEORGID and USEORG_XID are three distinct properties, one text and two
        /// decimals, and none is synchronised with the others.
        /// </summary>
        public string USEORG { get; set; }
        public NullableDecimal USEORGID { get; set; }
        public NullableDecimal USEORG_XID { get; set; }
        public string XD { get; set; }
        public string ClinicalName { get; set; }
        public string ClinicalCode_insert { get; set; }
        public NullableDecimal ClinicalChargerCode_xID { get; set; }
        public string IsTranche { get; set; }
    }
}
