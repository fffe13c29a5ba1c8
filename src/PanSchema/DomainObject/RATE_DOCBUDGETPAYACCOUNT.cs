/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, a nullable
 * CreateTime, DocBudgetPayID_xID and PayAmount, and four string flags.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_DOCBUDGETPAYACCOUNT 的实体(表 RATE_DOCBUDGETPAYACCOUNT)
    /// </summary>
    [Serializable]
    public class RATE_DOCBUDGETPAYACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime CreateTime { get; set; }
        public NullableDecimal DocBudgetPayID_xID { get; set; }
        public string IsCancelled { get; set; }
        public string IsInvalid { get; set; }
        public string IsPaid { get; set; }
        /// <summary>
        /// IsPaid and IsTheLastPaid are separate string flags, and nothing here ties one to the
        /// other.
        /// </summary>
        public string IsTheLastPaid { get; set; }
        public NullableDecimal PayAmount { get; set; }
    }
}
