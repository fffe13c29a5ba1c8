/*
 * Plain get/set row holder with no logic. It covers the Apply, Budget, Attach, CheckInfo,
 * CurrentNode and NextNode columns, keyed by a decimal ID that starts at 0. Several list-like
 * values are kept as single strings.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 ZS_EXT_DOCDATA 的实体(表 ZS_EXT_DOCDATA)
    /// </summary>
    [Serializable]
    public class ZS_EXT_DOCDATA : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal ApplyAmount { get; set; }
        public NullableDecimal ApplyOrgID { get; set; }
        public string ApplyOrgName { get; set; }
        public NullableDecimal ApplyUserID { get; set; }
        public string ApplyUserName { get; set; }
        /// <summary>
        /// AttachIDList and AttachNameList, like the other List-suffixed properties, each hold a
        /// whole list in one string, and nothing in this class splits or joins them.
        /// </summary>
        public string AttachIDList { get; set; }
        public string AttachNameList { get; set; }
        public string BillCode { get; set; }
        public string BudgetCode { get; set; }
        /// <summary>
        /// BudgetID and BudgetOrgID are strings here, whereas ApplyOrgID and ApplyUserID are
        /// nullable decimals, so comparing the two kinds needs a conversion.
        /// </summary>
        public string BudgetID { get; set; }
        public string BudgetOrgID { get; set; }
        public string Cause { get; set; }
        public NullableDecimal CheckDocID { get; set; }
        public string CheckInfoSuggestList { get; set; }
        public string CheckInfoUserIDList { get; set; }
        public string CheckInfoUserNameList { get; set; }
        public string CheckState { get; set; }
        public string CurrentNodeName { get; set; }
        public string CurrentNodeType { get; set; }
        public string DocContentList { get; set; }
        public NullableDecimal DocID { get; set; }
        /// <summary>
        /// ErrorMessage is text, and IsAppointCheckUser, IsReturnedStart and IsSubmit are string
        /// flags rather than bools.
        /// </summary>
        public string ErrorMessage { get; set; }
        public string IsAppointCheckUser { get; set; }
        public string IsReturnedStart { get; set; }
        public string IsSubmit { get; set; }
        public NullableDateTime LastOperDate { get; set; }
        public string NextNodeCheckUserIDList { get; set; }
        public string NextNodeCheckUserNameList { get; set; }
        public NullableDecimal NextNodeID { get; set; }
        public string NextNodeName { get; set; }
        public string NextNodeType { get; set; }
        public string Notes { get; set; }
        public NullableDecimal PayAmount { get; set; }
    }
}
