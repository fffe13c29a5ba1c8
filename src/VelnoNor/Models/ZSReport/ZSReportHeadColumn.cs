/*
 * One header cell of a report. Cells link into a tree through ParentID and point to a data column
 * through ColumnID. HeadText has no setter and mirrors ReportColumnName, so setting
 * ReportColumnName is the only way to change it, and a serializer writes the same value under both
 * names.
 */
namespace VelnoNor.Models.ZSReport
{
    /// <summary>
    /// 报表表头（ZS_Report_Header）
    /// </summary>
    public class ZSReportHeadColumn
    {
        public string ID { get; set; }

        /// <summary>
        /// 上级表头ID，顶层为0
        /// </summary>
        public string ParentID { get; set; }

        /// <summary>
        /// 对应数据列ID
        /// </summary>
        public string ColumnID { get; set; }

        public string HeadName { get; set; }

        /// <summary>
        /// 表头对应的数据列名（底层表头按此取数据）
        /// </summary>
        public string HeadText { get { return ReportColumnName; } }

        public string HeadDesc { get; set; }

        public string HeadWidth { get; set; }

        public string AlignType { get; set; }

        public string BgColor { get; set; }

        public string CssConfig { get; set; }

        public string FormatParam { get; set; }

        public string FormatType { get; set; }

        public string NeedDecrypt { get; set; }

        /// <summary>
        /// 数据列名
        /// </summary>
        public string ReportColumnName { get; set; }

        /// <summary>
        /// This is the only numeric member, so sorting on it compares numbers, placing 10 after 9
        /// rather than before.
        /// </summary>
        public decimal SortOrder { get; set; }

        public string WidthType { get; set; }

        public string sortAble { get; set; }
    }
}
