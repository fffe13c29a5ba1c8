using System.Web;

namespace VelnoNor.Models.WorkFlow
{
    /// <summary>
    /// 审批流流程节点
    /// </summary>
    public class WorkFlowNote
    {
        /// <summary>
        /// DBID
        /// </summary>
        public string DBID { get; set; }

        /// <summary>
        /// 环节名称
        /// </summary>
        public string NoteName { get; set; }

        /// <summary>
        /// 环节名称INDEX
        /// </summary>
        public string NoteName_Xid { get; set; }

        /// <summary>
        /// 水平位置
        /// </summary>
        public string DispX { get; set; }

        /// <summary>
        /// 垂直位置
        /// </summary>
        public string DispY { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Des { get; set; }
    }
}
