/*
 * Plain get/set row holder with no logic. ID is a non-nullable decimal that starts at 0. The
 * Nullables wrappers keep a missing date or number distinct from zero.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_DOCBUDGETAPPLYACCOUNT 的实体(表 RATE_DOCBUDGETAPPLYACCOUNT)
    /// </summary>
    [Serializable]
    public class RATE_DOCBUDGETAPPLYACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime CreateTime { get; set; }
        public NullableDecimal DocBudgetApplyID_xID { get; set; }
        /// <summary>
        /// This flag is a string, not a bool, as are IsInvalid and IsPaidAll.
        /// </summary>
        public string IsCancelled { get; set; }
        public string IsInvalid { get; set; }
        public string IsPaidAll { get; set; }
    }
}
