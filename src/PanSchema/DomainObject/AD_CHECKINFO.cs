/*
 * Serializable AbstractDomainObject mixing reference fields ending in _xID, all NullableDecimal,
 * with approval details: a nullable ApprovedTime, title, result and type strings, and IsApproved
 * and IsUsing held as strings.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHECKINFO 的实体(表 AD_CHECKINFO)
    /// </summary>
    [Serializable]
    public class AD_CHECKINFO : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime ApprovedTime { get; set; }
        public string ApprovedTitle { get; set; }
        public NullableDecimal ApprovedUser_xID { get; set; }
        /// <summary>
        /// AssignUsers is a single string, so any list of users has to be encoded into it by
        /// callers.
        /// </summary>
        public string AssignUsers { get; set; }
        public string CAInfo { get; set; }
        public string CheckResult { get; set; }
        public string CheckType { get; set; }
        public string IsApproved { get; set; }
        public string IsUsing { get; set; }
        public NullableDecimal Node_xID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal SubCheckDocID { get; set; }
        public NullableDecimal Substitute_xID { get; set; }
        public NullableDecimal ToNodeCode_xID { get; set; }
    }
}
