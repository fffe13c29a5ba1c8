/*
 * Captures a contract renewal that points to the previous contract through OldContractCode_xID. It
 * carries the new code and name, amounts, classification links, start and end dates, counterparty
 * details, and string flags such as IsAudit, IsBudgetControl and ISBATCH.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 C_CONTRACTRENEW 的实体(表 C_CONTRACTRENEW)
    /// </summary>
    [Serializable]
    public class C_CONTRACTRENEW : AbstractDomainObject
    {
        public decimal ID { get; set; }
        /// <summary>
        /// AuditAmount and ContractAmount each have a text twin ending in PNY; each pair is two
        /// independent properties.
        /// </summary>
        public NullableDecimal AuditAmount { get; set; }
        public string AuditAmountPNY { get; set; }
        public NullableDecimal ComCode_xID { get; set; }
        public NullableDecimal ContractAmount { get; set; }
        public string ContractAmountPNY { get; set; }
        public string ContractContent { get; set; }
        public NullableDecimal ContractGrouping_xID { get; set; }
        public NullableDecimal ContractSource_xID { get; set; }
        public NullableDecimal ContractType_xID { get; set; }
        public NullableDateTime EndDate { get; set; }
        public string IsAudit { get; set; }
        public string IsBudgetControl { get; set; }
        public string IsDeadline { get; set; }
        public string IsGuarantee { get; set; }
        public string IsOutline { get; set; }
        /// <summary>
        /// IsPayDate stores a date or no value, not a string flag.
        /// </summary>
        public NullableDateTime IsPayDate { get; set; }
        public string IsPerform { get; set; }
        public string IsSign { get; set; }
        /// <summary>
        /// NewContractCode and NewContractName are free strings, unlike OldContractCode_xID, which
        /// is a NullableDecimal link.
        /// </summary>
        public string NewContractCode { get; set; }
        public string NewContractName { get; set; }
        public NullableDecimal OldContractCode_xID { get; set; }
        public string OppositeComAddress { get; set; }
        public string OppositeComBank { get; set; }
        public string OppositeComBankNo { get; set; }
        public string OppositeComName { get; set; }
        public string OppositeMan { get; set; }
        public string OppositeTele { get; set; }
        public NullableDecimal OrgCode_xID { get; set; }
        public NullableDateTime StartDate { get; set; }
        public string BillCode { get; set; }
        public string ISBATCH { get; set; }
    }
}
