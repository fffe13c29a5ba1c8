/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, BillCode and
 * Cause text, and nullable decimal Amount and Attacher.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_FLOWAPPLY 的实体(表 RATE_FLOWAPPLY)
    /// </summary>
    [Serializable]
    public class RATE_FLOWAPPLY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BillCode { get; set; }
        public string Cause { get; set; }
        public NullableDecimal Amount { get; set; }
        /// <summary>
        /// Held as a nullable decimal rather than a string.
        /// </summary>
        public NullableDecimal Attacher { get; set; }
    }
}
