/*
 * Serializable AbstractDomainObject that repeats most AD_NODE settings under the same names. It
 * adds CheckFactorList, CheckWindowFactorList, NodeUserList, DBID, NoteCode and NoteName, and it
 * drops AD_NODE's NodeCode, SheetPointer_xID and other _xID references in favour of AppointUserID
 * and SubWorkFlowID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_WORKFLOWNOTE 的实体(表 AD_WORKFLOWNOTE)
    /// </summary>
    [Serializable]
    public class AD_WORKFLOWNOTE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string AllowEditDocument { get; set; }
        public string AllowPrintDocument { get; set; }
        public string AllowUnCheck { get; set; }
        public string AppointCheckerExpression { get; set; }
        public NullableDecimal AppointUserID { get; set; }
        public string AutoCheckOwnDoc { get; set; }
        public string CanAutoCheck { get; set; }
        public string CanBackIn { get; set; }
        public string CanEditBudgetInfo { get; set; }
        public string CanReverse { get; set; }
        public string CanSelectBackToNode { get; set; }
        /// <summary>
        /// CheckFactorList, CheckWindowFactorList and NodeUserList are single strings, so any
        /// collection of rows has to be encoded into them by callers.
        /// </summary>
        public string CheckFactorList { get; set; }
        public string CheckWindowFactorList { get; set; }
        /// <summary>
        /// DBID is a string here although ID is a decimal.
        /// </summary>
        public string DBID { get; set; }
        public string DocStatus { get; set; }
        public string DutyDes { get; set; }
        public string EditAttacher { get; set; }
        public string ExecutiveAfter { get; set; }
        /// <summary>
        /// GroupIndex, MaxStayTime, NodeX and NodeY are strings here but NullableDecimal in
        /// AD_NODE. Moving values between the two needs parsing or formatting, and an empty or
        /// non-numeric string cannot be carried over as a number.
        /// </summary>
        public string GroupIndex { get; set; }
        public string IsAssign { get; set; }
        public string IsAutoNode { get; set; }
        public string IsNeedCA { get; set; }
        public string MaxStayTime { get; set; }
        public string MustHaveAttachment { get; set; }
        public string NodeName { get; set; }
        public string NodeType { get; set; }
        public string NodeUserList { get; set; }
        public string NodeX { get; set; }
        public string NodeY { get; set; }
        public string NoteCode { get; set; }
        public string NoteName { get; set; }
        public string OnlyDepartmentManager { get; set; }
        public string ProcedureAfter { get; set; }
        public string ProcedureAfterBack { get; set; }
        public string ProcedureAfterReject { get; set; }
        public string ProcedureBackIn { get; set; }
        public string ProcedureBeforeBack { get; set; }
        public string ProcedureBeforeReject { get; set; }
        public string ProcedureInNode { get; set; }
        public string ProcedureName { get; set; }
        public string ProcessName { get; set; }
        public string ProcessVoucher { get; set; }
        public NullableDecimal SubWorkFlowID { get; set; }
        public NullableDecimal TicketQty { get; set; }
        public string TitleDescription { get; set; }
    }
}
