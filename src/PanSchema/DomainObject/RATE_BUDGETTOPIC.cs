/*
 * Holds one topic row with a bill code, text names, a nullable amount and several nullable dates,
 * all settable.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETTOPIC 的实体(表 RATE_BUDGETTOPIC)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETTOPIC : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BillCode { get; set; }
        public NullableDateTime CreateDate { get; set; }
        public string FinanceCode { get; set; }
        public NullableDateTime PayDate { get; set; }
        public NullableDecimal TopicAmount { get; set; }
        public NullableDecimal TopicChargerName_xID { get; set; }
        public NullableDateTime TopicDate { get; set; }
        /// <summary>
        /// Nothing here checks that TopicSDate comes before TopicEDate, or that PayDate lies
        /// between them.
        /// </summary>
        public NullableDateTime TopicEDate { get; set; }
        public string TopicName { get; set; }
        public NullableDateTime TopicSDate { get; set; }
    }
}
