/*
 * Describes one payment settlement line for a document given by DocTableName plus DocID: amount,
 * payee, payment way, finance code and two sets of bank name and number.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AFTER_SETTLEMENTINFO 的实体(表 AFTER_SETTLEMENTINFO)
    /// </summary>
    [Serializable]
    public class AFTER_SETTLEMENTINFO : AbstractDomainObject
    {
        public decimal ID { get; set; }
        /// <summary>
        /// Amount is a NullableDecimal, so a line can carry no amount at all rather than zero.
        /// </summary>
        public NullableDecimal Amount { get; set; }
        public string BankAccount { get; set; }
        public string BankName { get; set; }
        public string BankNo { get; set; }
        public NullableDecimal DocID { get; set; }
        public string DocTableName { get; set; }
        public NullableDecimal FinanceCode_xID { get; set; }
        public string Payee { get; set; }
        public NullableDecimal PayeeCode_xID { get; set; }
        public NullableDecimal PayWay_xID { get; set; }
        public string UserBankName { get; set; }
        public string UserBankNo { get; set; }
    }
}
