/*
 * Tracks repayment against a borrow document linked through BorrowDocID_xID, with the repaid
 * amount, an IsRepayment flag, and insert and update times.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 BEFORE_BORROWMONEYTZ 的实体(表 BEFORE_BORROWMONEYTZ)
    /// </summary>
    [Serializable]
    public class BEFORE_BORROWMONEYTZ : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BorrowDocID_xID { get; set; }
        public NullableDateTime InsertTime { get; set; }
        /// <summary>
        /// IsRepayment is a string, not a bool, so any text can be stored in it.
        /// </summary>
        public string IsRepayment { get; set; }
        public NullableDecimal RePaymentAmount { get; set; }
        public NullableDateTime UpdateTime { get; set; }
    }
}
