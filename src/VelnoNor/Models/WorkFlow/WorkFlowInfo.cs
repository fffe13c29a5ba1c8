namespace VelnoNor.Models.WorkFlow
{
    /// <summary>
    /// 审批流选择界面展示所需信息类
    /// </summary>
    public class WorkFlowInfo
    {
        /// <summary>
        /// 审批流ID
        /// </summary>
        public string DBID { get; set; }

        /// <summary>
        /// 审批流编码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 审批流名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 所属公司xid
        /// </summary>
        public string Organization_xID { get; set; }

        /// <summary>
        /// 所属公司
        /// </summary>
        public string Organization { get; set; }

        /// <summary>
        /// 单据类型名称
        /// </summary>
        public string DocTypeName { get; set; }

        /// <summary>
        /// 是否是子流程
        /// </summary>
        public string IsSubWorkFlow { get; set; }

        /// <summary>
        /// 是否是标准流程
        /// </summary>
        public string IsStandard { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public string IsActive { get; set; }
    }

    /// <summary>
    /// 审批流用户信息
    /// </summary>
    public class WorkFlowUserInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 用户所属公司名称
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// 用户所属公司ID
        /// </summary>
        public string OrgName { get; set; }
    }
}
