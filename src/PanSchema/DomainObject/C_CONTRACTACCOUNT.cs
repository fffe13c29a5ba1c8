/*
 * Records a contract account: name, bank and counterparty contact details, a bill code held both
 * as text and as BillCode_xID, a project link, an IsEnd flag, and creation and insert times.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 C_CONTRACTACCOUNT 的实体(表 C_CONTRACTACCOUNT)
    /// </summary>
    [Serializable]
    public class C_CONTRACTACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BankName { get; set; }
        public string BankNo { get; set; }
        public string BillCode { get; set; }
        /// <summary>
        /// BillCode and BillCode_xID are independent properties; setting one leaves the other
        /// unchanged.
        /// </summary>
        public NullableDecimal BillCode_xID { get; set; }
        public NullableDateTime CreateDate { get; set; }
        public NullableDateTime InsertTime { get; set; }
        public string IsEnd { get; set; }
        public string Name { get; set; }
        public string OppositeComAddress { get; set; }
        public string OppositeMan { get; set; }
        public string OppositeTele { get; set; }
        public NullableDecimal ProjectName_xID { get; set; }
    }
}
