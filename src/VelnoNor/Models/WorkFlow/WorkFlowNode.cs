using System.Collections.Generic;
using System.Web;

namespace VelnoNor.Models.WorkFlow
{
    /// <summary>
    /// 审批流环节
    /// </summary>
    public class WorkFlowNode
    {
        /// <summary>
        /// DBID
        /// </summary>
        public string DBID { get; set; }

        /// <summary>
        /// 环节
        /// </summary>
        public string NodeName { get; set; }

        /// <summary>
        /// 水平位置
        /// </summary>
        public string NodeX { get; set; }

        /// <summary>
        /// 垂直位置
        /// </summary>
        public string NodeY { get; set; }

        /// <summary>
        /// 环节编码
        /// </summary>
        public string NodeCode { get; set; }

        /// <summary>
        /// 超时未办理短信提示
        /// </summary>
        public string MaxStayTime { get; set; }

        /// <summary>
        /// 在规则等办理超时时是否允许自动办理
        /// </summary>
        public string IsAutoNode { get; set; }

        /// <summary>
        /// 是否强制要求CA认证
        /// </summary>
        public string IsNeedCA { get; set; }

        /// <summary>
        /// 额定票据量
        /// </summary>
        public string TicketQty { get; set; }

        /// <summary>
        /// 职责描述
        /// </summary>
        public string DutyDes { get; set; }

        /// <summary>
        /// 允许编辑环节
        /// </summary>
        public string DocStatus { get; set; }

        /// <summary>
        /// 过程名称
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// 是否允许办理环节上传附件
        /// </summary>
        public string EditAttacher { get; set; }

        /// <summary>
        /// 是否允许环节退回上一步
        /// </summary>

        public string CanReverse { get; set; }

        /// <summary>
        /// 允许过程终止此环节
        /// </summary>
        public string CanAutoCheck { get; set; }

        /// <summary>
        /// 允许打印
        /// </summary>
        public string AllowPrintDocument { get; set; }

        /// <summary>
        /// 允许编辑
        /// </summary>
        public string AllowEditDocument { get; set; }

        /// <summary>
        /// 允许取消审核
        /// </summary>
        public string AllowUnCheck { get; set; }

        /// <summary>
        /// 允许审核自己的单据
        /// </summary>
        public string AutoCheckOwnDoc { get; set; }

        /// <summary>
        /// 环节类型
        /// </summary>
        public string NodeType { get; set; }

        /// <summary>
        /// 领导审批
        /// </summary>
        public string OnlyDepartmentManager { get; set; }

        /// <summary>
        /// 允许分配
        /// </summary>
        public string IsAssign { get; set; }

        /// <summary>
        /// 强制有附件
        /// </summary>
        public string MustHaveAttachment { get; set; }

        /// <summary>
        /// 表达式指定审核人
        /// </summary>
        public string AppointCheckerExpression { get; set; }

        /// <summary>
        /// 建议标题
        /// </summary>
        public string TitleDescription { get; set; }

        /// <summary>
        /// 可选回退环节
        /// </summary>
        public string CanSelectBackToNode { get; set; }

        /// <summary>
        /// 组序号
        /// </summary>
        public string GroupIndex { get; set; }

        /// <summary>
        /// 退回后过程
        /// </summary>
        public string CanBackIn { get; set; }

        /// <summary>
        /// 指定审核人
        /// </summary>
        public string AppointUser { get; set; }

        /// <summary>
        /// 指定审核人ID
        /// </summary>
        public string AppointUserID { get; set; }

        /// <summary>
        /// 过账类型
        /// </summary>
        public string ProcessVoucher { get; set; }

        /// <summary>
        /// 后续过程
        /// </summary>
        public string ExecutiveAfter { get; set; }

        /// <summary>
        /// 审批过程
        /// </summary>
        public string ProcedureName { get; set; }

        /// <summary>
        /// 后续过程
        /// </summary>
        public string ProcedureAfter { get; set; }

        /// <summary>
        /// 驳回前过程
        /// </summary>
        public string ProcedureBeforeReject { get; set; }

        /// <summary>
        /// 驳回后过程
        /// </summary>
        public string ProcedureAfterReject { get; set; }

        /// <summary>
        /// 退回前过程
        /// </summary>
        public string ProcedureBeforeBack { get; set; }

        /// <summary>
        /// 退回后过程
        /// </summary>
        public string ProcedureAfterBack { get; set; }

        /// <summary>
        /// 环节中的过程
        /// </summary>
        public string ProcedureInNode { get; set; }

        /// <summary>
        /// 环节退回的过程
        /// </summary>
        public string ProcedureBackIn { get; set; }

        /// <summary>
        /// 子流程名称
        /// </summary>
        public string SubWorkFlowName { get; set; }

        /// <summary>
        /// 子流程ID
        /// </summary>
        public string SubWorkFlowID { get; set; }

        /// <summary>
        /// 允许修改预算描述
        /// </summary>
        public string CanEditBudgetInfo { get; set; }

        /// <summary>
        /// 能办理此环节的人员
        /// </summary>
        public List<WorkFlowNodeUser> NodeUserList { get; set; }

        /// <summary>
        /// 域的信息
        /// </summary>
        public List<WorkFlowCheckFactor> CheckFactorList { get; set; }

        /// <summary>
        /// 窗口域的动作
        /// </summary>
        public List<CheckWindowFactor> CheckWindowFactorList { get; set; }
    }
}
