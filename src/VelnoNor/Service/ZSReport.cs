/*
 * Loads a report's stored configuration and its data from the report tables, and turns both into
 * lists and dictionaries. GetReportConfig finds the report id from an id or a name. It then fills
 * the caller's lists with data columns, header rows, query restrictions, drill-down links,
 * calculated-column rows and chart rows. CalcZSReportHeadCellInfo takes header rows such as those
 * and lays them out as a multi-row header grid, using the recursive helper and the SortOrder
 * comparison. GetReportDataTable runs the report's data source, which is either SQL text with
 * substituted parameters or a stored procedure. It filters the rows and applies per-column
 * decryption and formatting.
 */
using VelnoNor.Controllers;
using VelnoNor.Models.ZSReport;
using PanServerExternalFunction;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using Oracle.ManagedDataAccess.Client;
using Newtonsoft.Json;
using VelnoNor.Framework;
using System.Text;

namespace VelnoNor.Service
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state beyond the database reached
    /// through the server-function object each method receives.
    /// </summary>
    public class ZSReport
    {
        /// <summary>
        /// Orders header columns by ascending SortOrder and is used to sort sibling headers.
        /// List.Sort is not stable, so siblings with equal SortOrder may come out in any order.
        /// </summary>
        public static Comparison<ZSReportHeadColumn> GetZSReportHeadColumnComparison()
        {
             return (a, b) =>
               {
                   if (a.SortOrder < b.SortOrder)
                       return -1;
                   else if (a.SortOrder == b.SortOrder)
                       return 0;
                   else
                       return 1;
               };
             
        }
        /// <summary>
        /// 计算表头合并单元格信息
        /// </summary>
        /// <param name="heads"></param>
        public static List<ZSReportHeadCellInfo> CalcZSReportHeadCellInfo(List<ZSReportHeadColumn> heads,out List<string> leafHeads, out int maxLevel)
        {
            //存放单元格信息
            leafHeads = new List<string>();
            // Cells are collected here across the whole recursion, and every level adds to this
            // one list.
            List<ZSReportHeadCellInfo> list = new List<ZSReportHeadCellInfo>();

            // The synthetic root has ID "0", so only headers whose ParentID is exactly "0" become
            // top-row cells. If none match, the root itself is treated as a leaf: the cell list
            // stays empty and leafHeads returns just "root".
            ZSReportHeadColumn pColumn = new ZSReportHeadColumn() { ID = "0", ReportColumnName = "root" };
            // Starts at 1, so a header with only one row still reports a depth of one.
            maxLevel = 1;
            bool isLeafHead = false;
            List<string> allLeafHeads = new List<string>();
            // Replaces the empty leafHeads list created above with the ordered leaf column names
            // of the whole tree. The root's own leaf flag is not used afterwards.
            leafHeads = RecsiveCalcZSReportHeadCellInfo(heads, 1,ref maxLevel, pColumn, ref list, ref allLeafHeads, out isLeafHead);
            // The depth is known only after the full tree has been walked, so it is stamped onto
            // every cell in this second pass. Every cell therefore carries the same MaxLevel.
            foreach (ZSReportHeadCellInfo c in list)
            {
                c.MaxLevel = maxLevel;
            }
            return list;
        }

        /// <summary>
        /// Visits the children of pHead, which sit at row "level", in SortOrder. It returns the
        /// leaf column names beneath pHead in left-to-right order. allLeafHeads is shared across
        /// all calls and grows by one entry per leaf, in the order the leaves are reached. That
        /// order is what makes ColIdx a column position. isLeafHead tells the caller whether pHead
        /// had no children.
        /// </summary>
        public static List<string> RecsiveCalcZSReportHeadCellInfo(List<ZSReportHeadColumn> allHeads,int level, ref int maxLevel,ZSReportHeadColumn pHead, ref List<ZSReportHeadCellInfo> list,ref List<string> allLeafHeads, out bool isLeafHead)
        {
            isLeafHead = false;
            //存放叶子结点
            List<string> leafHeads = new List<string>();

            // Children are matched by exact string equality of ParentID to the parent's ID. The
            // links must form a tree: a header whose ParentID leads back to itself or to an
            // ancestor would recurse without end.
            List<ZSReportHeadColumn> childs = allHeads.FindAll(h => h.ParentID == pHead.ID);
            childs.Sort(GetZSReportHeadColumnComparison());

            // A node with children is a spanning header. Its cells are built here, and its leaves
            // come from the recursive calls.
            if (childs.Count> 0)//是父级头
            {
                for (int i = 0; i < childs.Count; i++)
                {
                    ZSReportHeadColumn c = childs[i];
                    ZSReportHeadCellInfo bean = new ZSReportHeadCellInfo();
                    bean.ID = c.ID;
                    bean.HeadName = c.HeadName;
                    bean.ColumnName = c.ReportColumnName;
                    bean.HeadInfo = c;
                    bean.Level = level;

                    // maxLevel only rises when a node actually has children at this level. Leaves
                    // at depth 2 under top-level parents therefore give a depth of 2, not 3.
                    if (maxLevel < level)
                        maxLevel = level;

                    // The subtree is walked before this cell is stored. Any leaves below this
                    // child are appended to allLeafHeads first, and the ColIdx arithmetic that
                    // follows relies on that.
                    List<string> rs = RecsiveCalcZSReportHeadCellInfo(allHeads,level + 1,ref maxLevel, c, ref list, ref allLeafHeads, out isLeafHead);



                    //判断该节点是不是叶子结点
                    bean.isLeafHead = isLeafHead;
                    if (isLeafHead)
                    {
                        leafHeads.AddRange(rs);
                        // For a leaf, the recursive call has just appended its column name, so the
                        // last index is its own column. Example: with leaves a1 and a2 already
                        // added, the next leaf b gets ColIdx 3 - 1 = 2.
                        bean.ColIdx = allLeafHeads.Count-1;//记录列索引
                    }
                    else//非叶子结点
                    {
                        bean.LeafChild.AddRange(rs);
                        leafHeads.AddRange(bean.LeafChild);
                        // A parent spans its own leaves, which were the most recently appended, so
                        // its first column is the count minus its leaf count. Example: top header
                        // A with leaves a1 and a2, placed first: allLeafHeads holds 2 entries, so
                        // A.ColIdx = 2 - 2 = 0 and it spans columns 0 and 1.
                        bean.ColIdx = allLeafHeads.Count - bean.LeafChild.Count;//记录列索引
                    }
                    // Cells are added after their subtrees, so descendants appear in the list
                    // before their parent. Consumers should use Level and ColIdx rather than list
                    // position.
                    list.Add(bean);

                    
                }
                // The out flag last held the final child's status. It is reset because pHead
                // itself has children and so is not a leaf.
                isLeafHead = false;
            }
            else {
                // A node without children contributes its data column name as one leaf. It is
                // recorded in the shared list so later ColIdx values count it. The name is empty
                // when the header has no matching data column.
                leafHeads.Add(pHead.ReportColumnName);
                allLeafHeads.AddRange(leafHeads);
                isLeafHead = true;
            }
            return leafHeads;
        }

        /// <summary>
        /// Fills the caller's lists from the report tables. The lists are appended to and never
        /// cleared, so they should arrive empty. ReportId may arrive empty, in which case
        /// ReportName is used to look it up, and it is returned filled in. IsPreview is set to
        /// false only when an id is supplied; on the name path it keeps the caller's value. Any
        /// lookup or configuration gap throws an Exception.
        /// </summary>
        public static void GetReportConfig(ref string ReportId, string ReportName, InterfaceRunServerFunction RunServerFunctionObject, ref bool IsPreview, ref List<ZSReportDataColumn> columns, ref List<ZSReportHeadColumn> heads, ref List<ZSReportRestriction> query,ref List<ZSReportDrillingParams> drillingParams, ref ArrayList list_Statistical, ref List<HybridDictionary> ChartJsonR)
        {
            // A null ReportId is not equal to "", so it goes to the else branch, where long.Parse
            // throws on it.
            if (ReportId == "")
            {
                if (ReportName != "")
                {
                    // Single quotes are doubled so the name can sit inside a SQL string literal. A
                    // null name passes the check above and is searched as an empty name.
                    string safeReportName = (ReportName ?? "").Replace("'", "''");
                    string sql = string.Format("select TOP 1 * FROM ZS_Report WHERE Name = '{0}' ", safeReportName);
                    // Oracle has no TOP, so a rownum filter on a subquery limits the result to one
                    // id instead.
                    if (RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                    {
                        sql = string.Format("select id from (select id FROM ZS_Report WHERE Name = '{0}' ) where rownum <= 1", safeReportName);
                    }
                    object result = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql);
                    // A name with no matching report throws here. If several reports share the
                    // name, the first row returned is used.
                    if (result != null)
                    {
                        ReportId = result.ToString();
                    }
                    else
                    {
                        throw new Exception(ReportName + " 报表不存在");
                    }
                }
                else
                {
                    throw new Exception("请传入报表名称或是报表ID");
                }
            }
            else
            {
                // The id path also turns preview off, while the name path leaves it as passed in.
                IsPreview = false;
                // Normalizes the id through a 64-bit integer, for example "007" becomes "7".
                // Non-numeric text throws FormatException, and values beyond the long range throw
                // OverflowException. On the name path the id comes from the database as is.
                ReportId = long.Parse(ReportId).ToString();
            }

            // A report with no data columns is rejected before headers and restrictions are read.
            DataTable dtColumns = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select ColumnName,DataType from ZS_Report_DataColumn where ReportID=" + ReportId).Tables[0];
            if (dtColumns.Rows.Count == 0) throw new Exception("报表未配置数据列");
            foreach (DataRow dr in dtColumns.Rows)
            {
                ZSReportDataColumn c = new ZSReportDataColumn();
                c.ColumnName = dr["ColumnName"].ToString();
                c.ColumnType = dr["DataType"].ToString();
                columns.Add(c);
            }

            ZSReportDataColumn bean = null;
            // The left join supplies the data column name for each header. Headers not linked to a
            // data column get an empty ReportColumnName, which CalcZSReportHeadCellInfo then uses
            // as their leaf name.
            DataTable dtHeads = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select a.ID,a.AlignType,a.BgColor,a.CssConfig,a.FormatParam,a.FormatType,a.HeadDesc,a.HeadName,a.HeadWidth,a.NeedDecrypt,a.ParentID,a.SortOrder,a.WidthType,a.ColumnID,a.sortAble,b.ColumnName from ZS_Report_Header a left join ZS_REPORT_DATACOLUMN b\r\non a.ColumnID = b.ID where a.ReportID=" + ReportId).Tables[0];
            if (dtHeads.Rows.Count == 0) throw new Exception("报表未配置表头");
            foreach (DataRow dr in dtHeads.Rows)
            {
                ZSReportHeadColumn c = new ZSReportHeadColumn();
                c.ID = dr["ID"].ToString();
                c.AlignType = dr["AlignType"].ToString();
                c.BgColor = dr["BgColor"].ToString();
                c.CssConfig = dr["CssConfig"].ToString();
                c.FormatType = dr["FormatType"].ToString();
                c.FormatParam = dr["FormatParam"].ToString();
                c.HeadName = dr["HeadName"].ToString();
                c.HeadDesc = dr["HeadDesc"].ToString();
                c.HeadWidth = dr["HeadWidth"].ToString(); 
                c.NeedDecrypt = dr["NeedDecrypt"].ToString();
                c.sortAble = dr["sortAble"].ToString();
                // A database NULL arrives as DBNull, whose text is empty. Such a header then
                // matches no parent, not even the "0" root.
                c.ParentID = dr["ParentID"] == null ? "" : dr["ParentID"].ToString(); 
                // SortOrder must hold a number parseable in the current culture. An empty or NULL
                // value throws here and stops the whole load.
                c.SortOrder = decimal.Parse(dr["SortOrder"].ToString());
                c.WidthType = dr["WidthType"].ToString(); 
                c.ColumnID = dr["ColumnID"].ToString();
                c.ReportColumnName = dr["ColumnName"].ToString();
                heads.Add(c);
            }

            ZSReportHeadColumn bean1 = null;
            ZSReportRestriction rest = new ZSReportRestriction();
            // Type 1 restrictions map to data-source parameters and take their label and name from
            // the parameter row, ordered by SortOrder and then by parameter id. They are added to
            // the query list before every type 0 restriction.
            DataTable dtParam = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select  b.DESCRIPTION,a.DATASOURCESISVALID,a.SQLSTRING,a.TYPE,a.REPORTPARAMID,a.ISMULTIPLESELECTION,a.ISALLOWNULL,a.ISTIMEINTERVAL,b.PARAMNAME,b.DATATYPE \r\nfrom ZS_Report_Restriction a left join ZS_Report_DataSource_Param b on a.REPORTPARAMID = b.ID where a.TYPE=1 and a.REPORTID=" + ReportId + " order by a.SORTORDER,a.reportparamid").Tables[0];
            foreach (DataRow dr in dtParam.Rows)
            {
                rest = new ZSReportRestriction();
                rest.Label = dr["DESCRIPTION"].ToString();
                rest.ParamName = dr["ParamName"].ToString();
                rest.DataType = dr["DATATYPE"].ToString();
                rest.Type = "1";
                // Each flag is true only for the exact text "1". Any other value, including NULL,
                // reads as false.
                rest.IsAllowNull = (dr["ISALLOWNULL"].ToString() == "1");
                rest.IsMultipleSelection = (dr["ISMULTIPLESELECTION"].ToString() == "1");
                rest.IsTimeInterval =dr["ISTIMEINTERVAL"].ToString()== "1";
                
                // When a restriction has a valid option source, its stored SQL is run as is to
                // build a selectable list. An empty SQL string leaves DataSource unset.
                if (dr["DATASOURCESISVALID"].ToString() == "1")
                {
                    string sql = dr["SQLSTRING"].ToString();
                    if (sql != "")
                    {
                        DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                        List<Object> rs = new List<Object>();
                        foreach (DataRow r in dt.Rows)
                        {
                            HybridDictionary resultObject = new HybridDictionary();
                            // The option query must return columns named id and text. A missing
                            // column makes the DataRow indexer throw and aborts the load.
                            resultObject.Add("id", r["id"].ToString());
                            resultObject.Add("text", r["text"].ToString());
                            rs.Add(resultObject);
                        }
                        rest.DataSource = rs;
                    }
                }

                query.Add(rest);
            }

            // Type 0 restrictions filter on a report data column. Their ParamName is that column's
            // name, and their label comes from the restriction itself.
            DataTable dtN = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select  a.RESTRICTIONNAME,a.DATASOURCESISVALID,a.SQLSTRING,a.TYPE,a.REPORTPARAMID,a.ISMULTIPLESELECTION,a.ISALLOWNULL,a.ISTIMEINTERVAL,b.COLUMNNAME,b.DATATYPE \r\nfrom ZS_Report_Restriction a left join ZS_REPORT_DATACOLUMN b on a.ColumnID = b.ID where a.TYPE=0 and a.REPORTID=" + ReportId + " order by a.SORTORDER").Tables[0];
            foreach (DataRow dr in dtN.Rows)
            {
                rest = new ZSReportRestriction();
                rest.Label = dr["RESTRICTIONNAME"].ToString();
                rest.ParamName = dr["COLUMNNAME"].ToString();
                rest.DataType = dr["DATATYPE"].ToString();
                rest.Type = "0";
                rest.IsAllowNull = (dr["ISALLOWNULL"].ToString() == "1");
                rest.IsMultipleSelection = (dr["ISMULTIPLESELECTION"].ToString() == "1");
                rest.IsTimeInterval = dr["ISTIMEINTERVAL"].ToString() == "1";
                if (dr["DATASOURCESISVALID"].ToString() == "1")
                {
                    string sql = dr["SQLSTRING"].ToString();
                    if (sql != "")
                    {
                        DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                        List<Object> rs = new List<Object>();
                        foreach (DataRow r in dt.Rows)
                        {
                            HybridDictionary resultObject = new HybridDictionary();
                            resultObject.Add("id", r["id"].ToString());
                            resultObject.Add("text", r["text"].ToString());
                            rs.Add(resultObject);
                        }
                        rest.DataSource = rs;
                    }
                }
                query.Add(rest);
            }
            rest = null;
           
            //根据主报表ID获取联动参数
            DataTable dtone = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format("select ParentReportId, ChildReportId, DrillingColumn, ChildParamName, ParentColumn,JumpFunName\r\n                from ZS_Report_DrillingParams where ParentReportId = {0} ", ReportId)).Tables[0];
            // Drill-down links are the rows where this report is the parent. Each keeps the child
            // report, the column that triggers the drill, the parameter passed and the jump
            // function name, all as text.
            ZSReportDrillingParams bn = null;
            foreach (DataRow dr in dtone.Rows)
            {
                bn = new ZSReportDrillingParams();
                bn.ParentReportId = dr["ParentReportId"].ToString();
                bn.ChildReportId = dr["ChildReportId"].ToString();
                bn.DrillingColumn = dr["DrillingColumn"].ToString();
                bn.ChildParamName = dr["ChildParamName"].ToString();
                bn.ParentColumn = dr["ParentColumn"].ToString();
                bn.JumpFunName = dr["JumpFunName"].ToString();
                drillingParams.Add(bn);
            }

            // Calculated-column rows are read in SortOrder and stored as dictionaries with
            // lowercase keys "type" and "columnlist".
            string SQL20150917 = string.Format("select Type,ColumnList from ZS_Report_CalcColumns where ReportId={0} order by SortOrder asc", ReportId);
            DataTable dt20150917 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, SQL20150917).Tables[0];
            for (int i = 0; i < dt20150917.Rows.Count; i++)
            {
                HybridDictionary row20150917 = new HybridDictionary();
                DataRow dr20150917 = dt20150917.Rows[i];
                row20150917.Add("type", dr20150917["Type"].ToString());
                row20150917.Add("columnlist", dr20150917["ColumnList"].ToString());
                list_Statistical.Add(row20150917);
            }


            StringBuilder stringBuilder = new StringBuilder();

            string str = string.Empty;

            // Reads every chart of the report. For the X column and each of the fifteen numbered
            // columns, scalar subqueries resolve the data column name and this report's header
            // name. Oracle uses rownum=1 to keep each subquery to one row.
            if (RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
            {
                str = "select ID, ChartName, ChartType, ReportID, ChartColumnY, ChartHeight, \r\n"
                    + "                            ChartColumnX,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumnX and rownum=1) AS ColumnXName,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumnX and ReportID={0} and rownum=1) AS ColumnXHeadName,\r\n"
                    + "                            ChartColumn1,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn1 and rownum=1) AS Column1Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn1 and ReportID={0} and rownum=1) AS Column1HeadName,\r\n"
                    + "                            ChartColumn2,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn2 and rownum=1) AS Column2Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn2 and ReportID={0} and rownum=1) AS Column2HeadName,\r\n"
                    + "                            ChartColumn3,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn3 and rownum=1) AS Column3Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn3 and ReportID={0} and rownum=1) AS Column3HeadName,\r\n"
                    + "                            ChartColumn4,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn4 and rownum=1) AS Column4Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn4 and ReportID={0} and rownum=1) AS Column4HeadName,\r\n"
                    + "                            ChartColumn5,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn5 and rownum=1) AS Column5Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn5 and ReportID={0} and rownum=1) AS Column5HeadName,\r\n"
                    + "                            ChartColumn6,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn6 and rownum=1) AS Column6Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn6 and ReportID={0} and rownum=1) AS Column6HeadName,\r\n"
                    + "                            ChartColumn7,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn7 and rownum=1) AS Column7Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn7 and ReportID={0} and rownum=1) AS Column7HeadName,\r\n"
                    + "                            ChartColumn8,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn8 and rownum=1) AS Column8Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn8 and ReportID={0} and rownum=1) AS Column8HeadName,\r\n"
                    + "                            ChartColumn9,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn9 and rownum=1) AS Column9Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn9 and ReportID={0} and rownum=1) AS Column9HeadName,\r\n"
                    + "                            ChartColumn10,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn10 and rownum=1) AS Column10Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn10 and ReportID={0} and rownum=1) AS Column10HeadName,\r\n"
                    + "                            ChartColumn11,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn11 and rownum=1) AS Column11Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn11 and ReportID={0} and rownum=1) AS Column11HeadName,\r\n"
                    + "                            ChartColumn12,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn12 and rownum=1) AS Column12Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn12 and ReportID={0} and rownum=1) AS Column12HeadName,\r\n"
                    + "                            ChartColumn13,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn13 and rownum=1) AS Column13Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn13 and ReportID={0} and rownum=1) AS Column13HeadName,\r\n"
                    + "                            ChartColumn14,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn14 and rownum=1) AS Column14Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn14 and ReportID={0} and rownum=1) AS Column14HeadName,\r\n"
                    + "                            ChartColumn15,(SELECT  nvl(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn15 and rownum=1) AS Column15Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn15 and ReportID={0} and rownum=1) AS Column15HeadName,\r\n"
                    + "                            SortOrder  from ZS_Report_Chart  where ReportID= '{0}'  order by SortOrder,ID";
            }
            else
            {
                // In this form only the column-name subquery carries TOP 1. The header-name
                // subquery needs at most one header per data column in the report to stay scalar.
                str = "select ID, ChartName, ChartType, ReportID, ChartColumnY, ChartHeight, \r\n"
                    + "                            ChartColumnX,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumnX) AS ColumnXName,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumnX and ReportID={0}) AS ColumnXHeadName,\r\n"
                    + "                            ChartColumn1,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn1) AS Column1Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn1 and ReportID={0}) AS Column1HeadName,\r\n"
                    + "                            ChartColumn2,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn2) AS Column2Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn2 and ReportID={0}) AS Column2HeadName,\r\n"
                    + "                            ChartColumn3,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn3) AS Column3Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn3 and ReportID={0}) AS Column3HeadName,\r\n"
                    + "                            ChartColumn4,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn4) AS Column4Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn4 and ReportID={0}) AS Column4HeadName,\r\n"
                    + "                            ChartColumn5,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn5) AS Column5Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn5 and ReportID={0}) AS Column5HeadName,\r\n"
                    + "                            ChartColumn6,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn6) AS Column6Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn6 and ReportID={0}) AS Column6HeadName,\r\n"
                    + "                            ChartColumn7,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn7) AS Column7Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn7 and ReportID={0}) AS Column7HeadName,\r\n"
                    + "                            ChartColumn8,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn8) AS Column8Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn8 and ReportID={0}) AS Column8HeadName,\r\n"
                    + "                            ChartColumn9,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn9) AS Column9Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn9 and ReportID={0}) AS Column9HeadName,\r\n"
                    + "                            ChartColumn10,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn10) AS Column10Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn10 and ReportID={0}) AS Column10HeadName,\r\n"
                    + "                            ChartColumn11,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn11) AS Column11Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn11 and ReportID={0}) AS Column11HeadName,\r\n"
                    + "                            ChartColumn12,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn12) AS Column12Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn12 and ReportID={0}) AS Column12HeadName,\r\n"
                    + "                            ChartColumn13,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn13) AS Column13Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn13 and ReportID={0}) AS Column13HeadName,\r\n"
                    + "                            ChartColumn14,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn14) AS Column14Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn14 and ReportID={0}) AS Column14HeadName,\r\n"
                    + "                            ChartColumn15,(SELECT top 1 isnull(ColumnName,'')  FROM ZS_Report_DataColumn WHERE ID = ChartColumn15) AS Column15Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn15 and ReportID={0}) AS Column15HeadName,\r\n"
                    + "                            SortOrder  from ZS_Report_Chart  where ReportID= '{0}'  order by SortOrder,ID";

            }
            // Every {0} in the chosen text is replaced with the same report id, both in the
            // subqueries and in the quoted ReportID filter.
            stringBuilder.AppendFormat(str,ReportId);

            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, stringBuilder.ToString());
            DataTable dtTwo = ds.Tables[0];

            foreach (DataRow dr in dtTwo.Rows)
            {
                HybridDictionary re = new HybridDictionary();
                foreach (DataColumn dc in dtTwo.Columns)
                {
                    // Keys are lowercased column names, for example "column1headname". Values are
                    // copied raw, so NULL columns arrive as DBNull.
                    re.Add(dc.ColumnName.ToLower(), dr[dc]);
                }
                ChartJsonR.Add(
                    re
                    );
            }

        }

        /// <summary>
        /// Runs the report's data source, applies the DataView filter in condition, and then adds
        /// one dictionary per remaining row to dataJsonR. Dictionary keys keep the result's
        /// column-name casing. Parameter values come from dataSourceParams, keyed by parameter
        /// name.
        /// </summary>
        public static void GetReportDataTable(InterfaceRunServerFunction RunServerFunctionObject,string ReportId, string condition, HybridDictionary dataSourceParams, ref List<HybridDictionary> dataJsonR)
        {
            ZSReportDataSource dataSourceConfig = new ZSReportDataSource();
            // Normalizes the id as GetReportConfig does. It throws on non-numeric text before any
            // SQL is built.
            ReportId = long.Parse(ReportId).ToString();
            DataTable dtDataSource = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select DataSourceType,SQLString from ZS_Report_DataSource where ReportID=" + ReportId).Tables[0];
            if (dtDataSource.Rows.Count == 0) throw new Exception("报表未配置数据源");
            // Only the first data source row is used, even if several are configured.
            string DataSourceType = dtDataSource.Rows[0]["DataSourceType"].ToString();
            string SqlString = dtDataSource.Rows[0]["SQLString"].ToString();
            DataSet ds;
            // Type "1" is SQL text with placeholders. Any other type treats SqlString as a stored
            // procedure name.
            if (DataSourceType == "1")
            {
                DataTable dtDParams = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from ZS_Report_DataSource_Param where REPORTID=" + ReportId).Tables[0];
                foreach (DataRow r in dtDParams.Rows)
                {
                    string paramname = r["ParamName"].ToString();
                    string paramAttri = r["Attribute"].ToString();
                    string paramType = r["Type"].ToString();
                    // Types 1 and 3 substitute the same way. Every occurrence of the parameter
                    // name in the SQL is replaced by the caller's value, with single quotes
                    // doubled. It is plain text replacement, so with parameters "@id" and "@id2",
                    // replacing "@id" first also rewrites the start of "@id2". A name missing from
                    // dataSourceParams yields null, and calling ToString on it throws.
                    if (paramType == "1")
                    {
                        SqlString = SqlString.Replace(paramname.ToString(), dataSourceParams[paramname].ToString().Replace("'", "''"));
                    }
                    // Type 2 parameters are left in the SQL text unchanged.
                    if (paramType == "2")
                    {
                    }
                    if (paramType == "3")
                    {
                        SqlString = SqlString.Replace(paramname.ToString(), dataSourceParams[paramname].ToString().Replace("'", "''"));
                    }
                }
                ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, SqlString);
            }
            else
            {
                // Procedure parameters are added in SortOrder, and their names and types come from
                // the procedure configuration table.
                AlveLix.DBOperation.IPanExternalDbParameters dbSqlparams = RunServerFunctionObject.DBFunction.CreateParameters();
                DataTable procs = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format("select * from zs_report_datasource_proc where reportid={0} order by sortorder asc", ReportId)).Tables[0];
                foreach (DataRow r in procs.Rows)
                {
                    switch (r["TYPE"].ToString().ToLower())
                    {
                        case "number":
                            dbSqlparams.Add(r["NAME"].ToString(), DbType.Double).Value = dataSourceParams[r["NAME"].ToString()] == null ? 0 : Convert.ToDouble(dataSourceParams[r["NAME"].ToString()]);
                            break;
                        case "string":
                            // String parameters default to an empty string when absent.
                            dbSqlparams.Add(r["NAME"].ToString(), DbType.String).Value = dataSourceParams[r["NAME"].ToString()] == null ? "" : dataSourceParams[r["NAME"].ToString()].ToString();
                            break;
                        // Any other configured type is skipped, and no parameter is added for it.
                        default: continue;
                    }
                }
                if (RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                {
                    // On Oracle the procedure returns its rows through this output ref cursor, so
                    // the procedure must declare an out cursor with this name.
                    dbSqlparams.AddOut("outCursor", OracleDbType.RefCursor);
                }
                else
                { 
                
                }

                ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.StoredProcedure, SqlString, dbSqlparams);
            }

            DataTable dt = ds.Tables[0];
            DataView dv = dt.DefaultView;
            // condition uses DataView filter syntax. A null or empty value leaves all rows
            // visible, and a malformed expression throws when it is assigned.
            dv.RowFilter = condition;

            // Reads the display rules of each header so they can be applied per data column.
            DataTable dt2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select a.FormatParam,a.FormatType, a.NeedDecrypt,b.ColumnName from ZS_Report_Header a left join ZS_REPORT_DATACOLUMN b\r\non a.ColumnID = b.ID where a.ReportID=" + ReportId).Tables[0];
            HybridDictionary format = new HybridDictionary();
            List<string> needDecryptCol = new List<string>();
            foreach (DataRow r in dt2.Rows)
            {
                // A format is kept only when both type and parameter are non-blank.
                if (!string.IsNullOrWhiteSpace(r["FormatType"].ToString()) && !string.IsNullOrWhiteSpace(r["FormatParam"].ToString()))
                {
                    HybridDictionary fs = new HybridDictionary();
                    fs.Add("FormatType", r["FormatType"].ToString());
                    fs.Add("FormatParam", r["FormatParam"].ToString());
                    // Keys are lowercased column names. Two formatted headers on the same data
                    // column would make Add throw on the duplicate key.
                    format.Add(r["ColumnName"].ToString().ToLower(), fs);
                }
                // Only an exact uppercase "Y" marks a column for decryption. The later lookup
                // compares column names case-sensitively, unlike the lowercased format lookup.
                if (r["NeedDecrypt"].ToString().Equals("Y"))
                {
                    needDecryptCol.Add(r["ColumnName"].ToString());
                }
            }
            foreach (DataRowView drv in dv)
            {
                HybridDictionary res = new HybridDictionary();

                foreach (DataColumn dc in dt.Columns)
                {
                    object value = drv[dc.ColumnName];
                    if (needDecryptCol.IndexOf(dc.ColumnName.ToString()) > -1)
                    {
                        try
                        {
                            // If decryption throws, for example on text that is not valid cipher
                            // text, the cell keeps its stored value.
                            value = VelnoNor.FileManipuLation.StringDesEncryptDecrypt.DesDecrypt(drv[dc.ColumnName].ToString());
                        }
                        catch
                        {
                            value = drv[dc.ColumnName];
                        }
                    }

                    // Formatting reads the cell from the view again. Any conversion failure, such
                    // as a DBNull cell, a non-numeric cell or a bad format parameter, falls back
                    // to the stored value in the catch below.
                    if (format.Contains(dc.ColumnName.ToLower()))
                    {
                        try
                        {
                            HybridDictionary formatString = format[dc.ColumnName.ToLower()] as HybridDictionary;
                            switch (formatString["FormatType"] as string)
                            {
                                case "decimal":
                                    // FormatParam gives the number of decimal places.
                                    int numeric = Convert.ToInt32(formatString["FormatParam"]);

                                    // Rounds half away from zero, then pads to a fixed number of
                                    // places. With FormatParam 2, 2.345 becomes "2.35" and 3
                                    // becomes "3.00".
                                    value = (Math.Round(Convert.ToDecimal(drv[dc.ColumnName]), numeric, MidpointRounding.AwayFromZero)).ToString("f" + numeric.ToString());
                                    break;
                                case "time":
                                    // FormatParam is a .NET date format string, for example
                                    // "yyyy-MM-dd". A format type other than decimal or time
                                    // leaves the value unchanged.
                                    value = Convert.ToDateTime(drv[dc.ColumnName]).ToString(formatString["FormatParam"].ToString());
                                    break;
                            }
                        }
                        catch
                        {
                            value = drv[dc.ColumnName];
                        }
                    }

                    // Output keys keep the result set's own column-name casing, while format keys
                    // are lowercase.
                    res.Add(dc.ColumnName, value);
                }
                dataJsonR.Add(res);
            }
        }
    }
}
