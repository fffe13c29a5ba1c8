/*
 * Holds one RATE_BUDGETTOPICWBDZ row: a bill code, three nullable ids, a create date and a
 * FundNature string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETTOPICWBDZ 的实体(表 RATE_BUDGETTOPICWBDZ)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETTOPICWBDZ : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BillCode { get; set; }
        public NullableDecimal ComCode_xID { get; set; }
        public NullableDecimal CreateCode_xID { get; set; }
        public NullableDateTime CreateDate { get; set; }
        /// <summary>
        /// SPLITCODE_XID is in upper case, unlike the mixed-case ComCode_xID and CreateCode_xID.
        /// </summary>
        public NullableDecimal SPLITCODE_XID { get; set; }
        public string FundNature { get; set; }
    }
}
