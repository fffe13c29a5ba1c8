/*
 * Plain data holders for report layout and data-set metadata, with no behaviour of their own. A
 * data set lists its typed fields; a region holds grids, and each grid keeps its rows, columns and
 * cells in three flat lists, so a cell is tied to its row and column only through its index
 * numbers. A cell's DataGridView has no initializer and stays null until set.
 */
using System.Collections.Generic;
using PanSchemaSimpleExpression;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// RDL数据源参数（ZS_Report_DataSource_Param）
    /// </summary>
    public class PanRDLParameter
    {
        public int ID;
        public string ParamName = "";
        /// <summary>
        /// 数据类型
        /// </summary>
        public string ValueType = "";
        /// <summary>
        /// 参数类型
        /// </summary>
        public int ParameterType;
    }

    /// <summary>
    /// RDL数据集（ZS_Report_DataSource）
    /// </summary>
    public class PanRDLDataSet
    {
        public int ID;
        public string Name = "";
        public string SQLString = "";
        public string DataSourceType = "";
        /// <summary>
        /// Fields is created empty, so a new data set can be filled without a null check.
        /// </summary>
        public List<PanRDLField> Fields = new List<PanRDLField>();
    }

    /// <summary>
    /// RDL数据集字段
    /// </summary>
    public class PanRDLField
    {
        public string Name = "";
        public PanExpressionValueType ValueType;
    }

    /// <summary>
    /// RDL报表区域
    /// </summary>
    public class PanRDLRegionPattern
    {
        public int Height;
        public List<PanRDLDataGridView> AllGridViews = new List<PanRDLDataGridView>();
    }

    /// <summary>
    /// RDL区域中的表格
    /// </summary>
    public class PanRDLDataGridView
    {
        /// <summary>
        /// 明细数据源名称，空为非明细表格
        /// </summary>
        public string dataSourceName = "";
        /// <summary>
        /// 隐藏表达式
        /// </summary>
        public string GridHidden = "";
        public string showType = "";
        public List<PanRDLDataGridViewRow> Rows = new List<PanRDLDataGridViewRow>();
        public List<PanRDLDataGridViewColumn> Columns = new List<PanRDLDataGridViewColumn>();
        /// <summary>
        /// Cells sit beside Rows and Columns rather than inside them, and carry their own row and
        /// column indexes.
        /// </summary>
        public List<PanRDLDataGridViewCell> Cells = new List<PanRDLDataGridViewCell>();
    }

    /// <summary>
    /// 表格行，Type为Detail的是明细行
    /// </summary>
    public class PanRDLDataGridViewRow
    {
        public int RowIndex;
        public string Type = "";
    }

    public class PanRDLDataGridViewColumn
    {
        public int ColumnIndex;
    }

    /// <summary>
    /// 表格单元格，Text为单元格表达式
    /// </summary>
    public class PanRDLDataGridViewCell
    {
        public int RowIndex;
        public int ColumnIndex;
        public int StartCellRowIndex;
        public int MaxRowIndex;
        /// <summary>
        /// 所在表格
        /// </summary>
        public string DataGridView;
        public string Text = "";
    }
}
