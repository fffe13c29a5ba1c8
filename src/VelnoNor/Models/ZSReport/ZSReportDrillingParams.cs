/*
 * All six members are string properties with no logic. Report ids are kept as strings, so any
 * numeric conversion happens in the code that reads them.
 */
namespace VelnoNor.Models.ZSReport
{
    /// <summary>
    /// 报表联动（钻取）参数（ZS_Report_DrillingParams）
    /// </summary>
    public class ZSReportDrillingParams
    {
        public string ParentReportId { get; set; }

        public string ChildReportId { get; set; }

        public string DrillingColumn { get; set; }

        public string ChildParamName { get; set; }

        public string ParentColumn { get; set; }

        public string JumpFunName { get; set; }
    }
}
