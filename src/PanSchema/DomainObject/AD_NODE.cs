/*
 * Serializable AbstractDomainObject holding a large set of settings: option flags stored as
 * strings, several Procedure strings, position and limit numbers, and reference fields ending in
 * _xID. Numeric values other than ID use NullableDecimal and may stay unset. AD_WORKFLOWNOTE
 * carries most of the same names, some with different types.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_NODE 的实体(表 AD_NODE)
    /// </summary>
    [Serializable]
    public class AD_NODE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string AllowEditDocument { get; set; }
        public string AllowPrintDocument { get; set; }
        public string AllowUnCheck { get; set; }
        public string AppointCheckerExpression { get; set; }
        /// <summary>
        /// AD_WORKFLOWNOTE has no AppointUser_xID and holds a NullableDecimal AppointUserID
        /// instead.
        /// </summary>
        public NullableDecimal AppointUser_xID { get; set; }
        public string AutoCheckOwnDoc { get; set; }
        public string CanAutoCheck { get; set; }
        public string CanBackIn { get; set; }
        public string CanEditBudgetInfo { get; set; }
        public string CanReverse { get; set; }
        public string CanSelectBackToNode { get; set; }
        public string DocStatus { get; set; }
        public string DutyDes { get; set; }
        public string EditAttacher { get; set; }
        public string ExecutiveAfter { get; set; }
        /// <summary>
        /// GroupIndex, MaxStayTime, NodeX, NodeY and TicketQty are NullableDecimal here, while
        /// AD_WORKFLOWNOTE types the first four as strings, so copying between the two needs a
        /// conversion step.
        /// </summary>
        public NullableDecimal GroupIndex { get; set; }
        public string IsAssign { get; set; }
        public string IsAutoNode { get; set; }
        public string IsNeedCA { get; set; }
        public NullableDecimal MaxStayTime { get; set; }
        public string MustHaveAttachment { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }
        public string NodeType { get; set; }
        public NullableDecimal NodeX { get; set; }
        public NullableDecimal NodeY { get; set; }
        public string OnlyDepartmentManager { get; set; }
        /// <summary>
        /// The Procedure properties are plain strings; this class neither checks nor runs them.
        /// </summary>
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
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal SubWorkFlowCode_xID { get; set; }
        public NullableDecimal TicketQty { get; set; }
        public string TitleDescription { get; set; }
    }
}
