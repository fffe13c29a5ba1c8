using System.Web;

namespace VelnoNor.Models.WorkFlow
{
    /// <summary>
    /// 审批流运行条件
    /// </summary>
    public class WorkFlowCondition
    {
        /// <summary>
        /// 发起节点DBID
        /// </summary>
        public string DBID { get; set; }

        /// <summary>
        /// PIM条件
        /// </summary>
        public string ConditionPIM { get; set; }

        /// <summary>
        /// PSM条件
        /// </summary>
        public string ConditionPSM { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        public string Parameter { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 发起节点XID
        /// </summary>
        public string NodeFrom_XID { get; set; }

        /// <summary>
        /// 目的节点XID
        /// </summary>
        public string NodeTo_XID { get; set; }

        /// <summary>
        /// 轨迹坐标串
        /// </summary>
        public string PointList { get; set; }
    }
}
