/*
 * Captures a change to an existing contract linked through OldContractCode_xID: the altered
 * content, the amount in numeric and text form, start and end dates, and counterparty bank and
 * contact details.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 C_CONTRACTALTER 的实体(表 C_CONTRACTALTER)
    /// </summary>
    [Serializable]
    public class C_CONTRACTALTER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string AlterContent { get; set; }
        public NullableDecimal ComCode_xID { get; set; }
        /// <summary>
        /// ContractAmount and ContractAmountPNY are separate properties; the text form is not
        /// derived from the number, and this class does not keep them in step.
        /// </summary>
        public NullableDecimal ContractAmount { get; set; }
        public string ContractAmountPNY { get; set; }
        public NullableDateTime EndDate { get; set; }
        public NullableDecimal OldContractCode_xID { get; set; }
        public string OppositeComAddress { get; set; }
        public string OppositeComBank { get; set; }
        public string OppositeComBankNo { get; set; }
        public string OppositeComName { get; set; }
        public string OppositeMan { get; set; }
        public string OppositeTele { get; set; }
        public NullableDateTime StartDate { get; set; }
        public string BillCode { get; set; }
        public NullableDateTime CreateDate { get; set; }
    }
}
