using System.Web;


namespace VelnoNor.Models.WorkFlow
{
    /// <summary>
    /// 审批环节窗口要素
    /// </summary>
    public class CheckWindowFactor
    {
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 窗口名称
        /// </summary>
        public string WindowName { get; set; }

        /// <summary>
        /// 是否允许新增
        /// </summary>
        public string AddAble { get; set; }

        /// <summary>
        /// 是否允许删除
        /// </summary>
        public string DeleteAble { get; set; }

        /// <summary>
        /// 是否允许编辑
        /// </summary>
        public string EditAble { get; set; }

        /// <summary>
        /// 是否必须有数据
        /// </summary>
        public string MustHaveData { get; set; }
    }

    /// <summary>
    /// 审批环节职责要素
    /// </summary>
    public class WorkFlowCheckFactor
    {
        /// <summary>
        /// 域ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 窗口保留架构域描述
        /// </summary>
        public string DispUnit { get; set; }

        /// <summary>
        /// 是否允许编辑
        /// </summary>
        public string CanEdit { get; set; }

        /// <summary>
        /// 是否允许为空
        /// </summary>
        public string NotNullable { get; set; }

        /// <summary>
        /// 是否隐藏；
        /// </summary>
        public string IsHidden { get; set; }
    }
}
