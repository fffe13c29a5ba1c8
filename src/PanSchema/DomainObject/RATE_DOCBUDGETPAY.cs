/*
 * Plain get/set row holder with no logic. It carries PayAmount together with PayMainDocID and
 * PayMainDocTableName, keyed by a decimal ID that starts at 0.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_DOCBUDGETPAY 的实体(表 RATE_DOCBUDGETPAY)
    /// </summary>
    [Serializable]
    public class RATE_DOCBUDGETPAY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string IsPayAll { get; set; }
        public NullableDecimal PayAmount { get; set; }
        public NullableDecimal PayMainDocID { get; set; }
        public string PayMainDocTableName { get; set; }
        /// <summary>
        /// This name is spelled in upper case here, unlike DocBudgetApplyID_xID in
        /// RATE_DOCBUDGETAPPLYACCOUNT, so it must be used exactly as written.
        /// </summary>
        public NullableDecimal DOCBUDGETAPPLYID_XID { get; set; }
    }
}
