namespace VelnoNor.Models.WorkFlow
{
    /// <summary>
    /// 审批流基础信息
    /// </summary>
    public class WorkFlowBasic
    {
    }

    /// <summary>
    /// 单据和单据对应窗口
    /// </summary>
    public class DocTypeAndWindow
    {
        /// <summary>
        /// Starts empty so an unset doctype reads as an empty string, not null.
        /// </summary>
        private string _doctype = "";
        /// <summary>
        /// 单据类型
        /// </summary>
        public string doctype { set { _doctype = value; } get { return _doctype; } }

        /// <summary>
        /// Same default as doctype: empty until sheetname is set.
        /// </summary>
        private string _sheetname = "";
        /// <summary>
        /// 窗口组ID
        /// </summary>
        public string sheetname { set { _sheetname = value; } get { return _sheetname; } }
    }
}
