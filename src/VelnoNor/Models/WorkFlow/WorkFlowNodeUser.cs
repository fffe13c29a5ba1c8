using System.Web;

namespace VelnoNor.Models.WorkFlow
{
    /// <summary>
    /// 审批环节人员
    /// </summary>
    public class WorkFlowNodeUser
    {
        /// <summary>
        /// DBID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 人员编号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 人员姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 人员编号xid
        /// </summary>
        public string UserName_xID { get; set; }

        /// <summary>
        /// PSM条件
        /// </summary>
        public string ConPSM { get; set; }

        /// <summary>
        /// PIM条件
        /// </summary>
        public string ConPIM { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        public string ConPara { get; set; }

        /// <summary>
        /// 是否本单位
        /// </summary>
        public string DoesOwnCompany { get; set; }

        /// <summary>
        /// 人员所属单位
        /// </summary>
        public string ComName { get; set; }

        /// <summary>
        /// 人员所属单位ID
        /// </summary>
        public string OrgName { get; set; }

        /// <summary>
        /// 环节ID
        /// </summary>
        public string NodeID { get; set; }
    }
}
