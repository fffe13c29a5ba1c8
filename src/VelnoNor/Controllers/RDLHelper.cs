/*
 * Holds data for report building: RDLDataSource groups a report's procedure name, its parameters
 * and attached datasets, and ZSReportHeadCellInfo describes one cell of a layered header, deriving
 * its row and spans from its level and its collected leaf IDs.
 */
using System.Collections.Generic;
using Microsoft.Reporting.WinForms;


namespace VelnoNor.Controllers
{
    public class RDLDataSource
    {
        public int reportId = -1;
        public string procedureName = "";
        public List<PanRDLParameter> dataSoruceParameters = new List<PanRDLParameter>();//该数据源中存在的参数

        public List<ReportDataSource> allDataSets = new List<ReportDataSource>();//该数据源下面连接的dataset

    }

    public class ZSReportHeadCellInfo
    {
        #region 属性

        public string ID { get; set; }

        // 列名

        public string HeadName { get; set; }

        public string ColumnName { get; set; }

        public VelnoNor.Models.ZSReport.ZSReportHeadColumn HeadInfo { get; set; }

        // 行号
        public int RowIdx
        {
            // The row index is Level made zero-based; the setter discards assigned values.
            get { return Level - 1; }
            set { }
        }

        // 列号
        public int ColIdx { get; set; }

        int _colSpan = 1;
        public int ColSpan
        {
            // Spans one column per collected leaf ID, so three leaves give ColSpan 3; the value
            // stored in _colSpan is never read.
            get { return leafChild.Count > 0 ? leafChild.Count : 1; }
            set { _colSpan = value; }
        }

        int _rowSpan = 1;
        public int RowSpan
        {
            get
            {
                // Leaf headers and headers without leaves reach the bottom row, so Level 2 of
                // MaxLevel 3 gives 3 - 2 + 1 = 2 rows; headers with leaves take one row.
                if (isLeafHead)
                    return MaxLevel - Level + 1;
                else
                {
                    if (leafChild.Count > 0)
                        return 1;
                    else
                        return MaxLevel - Level + 1;
                }
            }
            set { _rowSpan = value; }
        }

        // 所在的层数(由上往下)

        public int Level { get; set; }

        // 总层数

        public int MaxLevel { get; set; }

        // 是否作底层表头

        public bool isLeafHead { get; set; }

        // 子节点

        List<ZSReportHeadCellInfo> child = new List<ZSReportHeadCellInfo>();

        // 底层子节点ID

        List<string> leafChild = new List<string>();
        /// <summary>
        /// Returns the live list, so IDs added through it change ColSpan and RowSpan.
        /// </summary>
        public List<string> LeafChild { get { return leafChild; } }
        #endregion
    }

}
