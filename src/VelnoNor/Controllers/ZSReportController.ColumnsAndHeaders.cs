/*
 * Serves report-configuration requests by reading the report tables (data columns, data source,
 * restrictions, headers, drilling links) and returning dictionaries that carry success and message
 * keys. GetReportDataColumnList fills the report's own data-source query with restriction values
 * and runs it, then marks which configured columns match a returned column by name and type.
 * GenerateHeader_ByDataColumns inserts default top-level header rows for chosen data columns that
 * have none yet. The header and category readers turn flat rows linked by ParentID, with 0 marking
 * a root, into nested "nodes" or "children" lists, or into a flat list with a depth "level". Each
 * endpoint catches its exceptions and reports them as a failure message prefixed with funName
 * instead of throwing.
 */
using System;
using System.Web;
using System.Web.Http;
using VelnoNor;
using VelnoNor.Controllers;
using VelnoNor.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Specialized;
using AlveLix;
using PanSchemaSimpleExpression;
using System.Data;
using System.Text;
using VelnoNor.Config;
using VelnoNor.FileManipuLation;
using System.Collections.Generic;
using System.Web.Http.Controllers;
using System.Linq;
using System.Net.Http;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace VelnoNor.Controllers
{
    public partial class ZSReportController : BaseApiController
    {
        #region 用户设置表头列显示需求
        /// <summary>
        /// 用户设置表头列显示需求(http post)
        /// </summary>
        /// <returns>返回json</returns>
        [DecryptoParam]
        [HttpPost]
        public HybridDictionary GetReportDataColumnList(JObject param)
        {
            // Every early exit below adds success=false plus a message to this dictionary and
            // returns it, so callers test the success key rather than catching errors.
            HybridDictionary returnParams = new HybridDictionary();
            string funName = "ZSReport/GetReportDataColumnList";
            try
            {
                // A missing or non-numeric reportID throws here, and the catch at the end turns
                // that into a failure result.
                int reportID = int.Parse(param.GetValue("reportID").ToString());
                // Zero and negative IDs are rejected before any query is run.
                if (reportID <= 0) { 
                    returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":报表不存在 ID:" + reportID.ToString());
                    return returnParams;

                }
                // Configured columns in ascending ID order; this order is the order of the
                // returned "rows".
                string sql_colList = @"select ID,ColumnName,DataType,Formatter
                                    from ZS_Report_DataColumn
                                    where ReportID={0}
                                    order by ID asc";
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql_colList, reportID));
                DataTable dtColList = ds.Tables[0];


                // Only the first data-source row is used; if the report has none, Rows[0] below
                // throws and the catch reports it.
                string sql = "select * from ZS_Report_DataSource where ReportID=" + reportID.ToString();
                DataSet ds_source = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt = ds_source.Tables[0];


                string runSQLString = dt.Rows[0]["SQLString"].ToString();
                // A type of "1" means the SQL text is run directly after placeholder substitution;
                // any other value sends the same text to getDataSetForProc.
                string dstype = dt.Rows[0]["DATASOURCETYPE"].ToString();
                DataSet runDS = null;

                
                
                if (dstype.Equals("1"))
                {
                    // Type 1 restrictions for this report, each with its own lookup SQL; the left
                    // join leaves DATATYPE null when no parameter row matches, and a null then
                    // reads as "" so it is not treated as Number.
                    string sqlPar = string.Format(@"select r.RestrictionName, r.Sqlstring,p.DATATYPE
                                      from ZS_Report_Restriction r
                                      left join ZS_Report_DataSource_Param p on p.ID=r.REPORTPARAMID  
                                      where r.Type = 1 and r.ReportID={0}
                                      order by r.Type desc", reportID);
                    DataSet dspar = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlPar);
                    DataTable dtpar = dspar.Tables[0];
                    if (dtpar.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtpar.Rows.Count; i++)
                        {
                            string paramname = dtpar.Rows[i]["RestrictionName"].ToString();
                             // Each restriction's name is the literal text replaced in
                             // runSQLString, so substitutions pile up on the same string in row
                             // order.
                             string paramvalue = "";
                             //获得类型为1的报表条件的sql语句
                             string sqlstring = dtpar.Rows[i]["Sqlstring"].ToString();
                             //如果等于空 就替换为空
                             if (string.IsNullOrWhiteSpace(sqlstring))
                             {
                                 // With no lookup SQL the placeholder becomes "0" for Number and
                                 // "" otherwise, but only when the query contains a "{"; e.g. a
                                 // Number restriction named "{amt}" turns "Amount > {amt}" into
                                 // "Amount > 0".
                                 if (runSQLString.Contains("{"))
                                 {
                                     if (dtpar.Rows[i]["DATATYPE"].ToString().Equals("Number"))
                                     {
                                         paramvalue = "0";
                                     }
                                     else
                                     {
                                         paramvalue = "";
                                     }
                                     runSQLString = runSQLString.Replace(paramname, paramvalue);
                                 }
                             }
                             else
                             {
                                 // The restriction's lookup SQL is run and only the first cell of
                                 // its first row is used as the value.
                                 DataSet dsRuncheck = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlstring);
                                 //判断参数中是否包含既有这个参数的报表数据源
                                 if (dsRuncheck.Tables.Count < 1)
                                 {
                                     returnParams.Add(JSONResultKeyName_success, false);
                                     returnParams.Add(JSONResultKeyName_message, "报表:'" + reportID.ToString() + "请检查用户录入参数数据源配置");
                                     return returnParams;
                                 }
                                 DataTable dttable = dsRuncheck.Tables[0];
                                 //如果返回的数据集大于0则替换
                                 if (dttable.Rows.Count > 0)
                                 {

                                     // Quoting depends on the query text: a placeholder already in
                                     // quotes keeps them, e.g. "c = '@p'" with value A1 gives "c =
                                     // 'A1'"; if the query contains "%" anywhere the raw value is
                                     // inserted, e.g. "like '%@p%'" gives "%A1%"; otherwise quotes
                                     // are added, "c = @p" gives "c = 'A1'".
                                     paramvalue = dttable.Rows[0][0].ToString();
                                     if (runSQLString.IndexOf("'" + paramname + "'") > -1)
                                     {
                                         runSQLString = runSQLString.Replace("'" + paramname + "'", "'" + paramvalue + "'");
                                     }
                                     else if (runSQLString.IndexOf("%") > -1)
                                     {
                                         runSQLString = runSQLString.Replace(paramname, paramvalue);
                                     }
                                     else
                                     {
                                         runSQLString = runSQLString.Replace(paramname, "'" + paramvalue + "'");
                                     }
                                 }
                                 else
                                 {
                                     // A lookup that returns no rows fails the whole request; no
                                     // partial substitution is run.
                                     returnParams.Add(JSONResultKeyName_success, false);
                                     returnParams.Add(JSONResultKeyName_message, "报表:'" + reportID.ToString() + "请检查用户录入参数数据源配置");
                                     return returnParams;
                                 }
                                 
                             }
                            
                        }
                    }
                    // The query is run only to learn the result's column schema; its row count
                    // does not matter below.
                    runDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, runSQLString);
                }
                else {
                    //数据源类型为存储过程
                    runDS = getDataSetForProc(reportID,runSQLString);
                }
                // Only the first result table is compared against the configured columns.
                DataTable dtRunRes = runDS.Tables[0];

                List<HybridDictionary> rowsData_r = new List<HybridDictionary>();

                foreach (DataRow dr in dtColList.Rows) {
                    // Each output row holds the configured column's fields under lowercase keys
                    // (id, columnname, datatype, formatter) plus "check".
                    HybridDictionary row_r = new HybridDictionary();
                    foreach (DataColumn dc in dtColList.Columns)
                    {
                        row_r.Add(dc.ColumnName.ToLower(), dr[dc]);
                    }

                    bool check = false;
                    foreach (DataColumn dcRun in dtRunRes.Columns) {
                        // Both tests are exact, case-sensitive string comparisons: the stored
                        // ColumnName against the result column name, and the stored DataType
                        // against GetDataTypeNameString of the result column's .NET type.
                        if (dr["ColumnName"].ToString() == dcRun.ColumnName
                            && dr["DataType"].ToString() == GetDataTypeNameString(dcRun.DataType)
                            ) {
                            check = true;
                            break;
                        }
                    }
                    // check stays false when no result column matches on both name and type, which
                    // flags a configured column that the current query no longer returns.
                    row_r.Add("check", check);
                    rowsData_r.Add(row_r);
                }

                // total counts configured columns, not rows of the report data.
                int recordCount = rowsData_r.Count;
                returnParams.Add("total", recordCount);
                returnParams.Add("rows", rowsData_r.ToList());
                returnParams.Add(JSONResultKeyName_success, true);
                return returnParams; 
            }
            catch (Exception err)
            {
                // Any exception, including a parse failure or a failed query, ends here as a
                // failure message.
                returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":" + err.Message);
                return returnParams;
            }
        }
        #endregion

        
        /// <summary>
        ///  查看报表数据列
        /// </summary>
        [HttpPost]
        public HybridDictionary GetReportColumnList_ForEdit(JObject p)
        {
            HybridDictionary returnParams = new HybridDictionary();
            string funName = "ZSReport/GetReportColumnList_ForEdit";
            try
            {
                // Unlike GetReportDataColumnList, which carries the attribute, this endpoint
                // decrypts its parameters explicitly before reading them.
                p = DecryptoParam(p, false);

                // A missing reportID leaves 0, so the query filters on ReportID=0.
                int reportID = 0;
                JToken tk;
                if (p.TryGetValue("reportID", out tk))
                {
                    reportID = tk.ToObject<int>();
                }
                // Builds a display name such as "Amount(AMT)" when a header points at the column,
                // or just "AMT" when none does; TrueColumnName keeps the raw name, and columns
                // with a null DataType are left out.
                string sql = @"SELECT CASE when B.HeadName  is NULL THEN A.ColumnName ELSE   B.HeadName
                            +'(' +   A.ColumnName +')' END  AS ColumnName, A.ID,A.DataType,A.Formatter,A.ColumnName as TrueColumnName
	                        FROM  ZS_Report_DataColumn A
	                        LEFT JOIN ZS_Report_Header B ON B.ColumnID = A.ID
                            where  A.DataType IS NOT NULL AND  A.ReportID={0}  order by A.ID asc ";

                // Oracle joins strings with ||, not +, so it gets its own copy of the same query.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                     sql = @"SELECT CASE when B.HeadName  is NULL THEN A.ColumnName ELSE B.HeadName
                            || '(' || A.ColumnName || ')' END  AS ColumnName, A.ID,A.DataType,A.Formatter,A.ColumnName as TrueColumnName
	                        FROM  ZS_Report_DataColumn A
	                        LEFT JOIN ZS_Report_Header B ON B.ColumnID = A.ID
                            where  A.DataType IS NOT NULL AND  A.ReportID={0}  order by A.ID asc ";


                // A column referenced by several header rows comes back once per header because of
                // the left join.
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, reportID));
                DataTable dt = ds.Tables[0];

                List<HybridDictionary> rowsData = new List<HybridDictionary>();

                foreach (DataRow dr in dt.Rows)
                {
                    HybridDictionary row_r = new HybridDictionary();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Keys are lowercased column aliases, e.g. "truecolumnname" and
                        // "columnname".
                        row_r.Add(dc.ColumnName.ToLower(), dr[dc]);
                    }
                    rowsData.Add(row_r);
                }


                returnParams.Add(JSONResultKeyName_data, rowsData);
                returnParams.Add(JSONResultKeyName_success, true);
                returnParams.Add(JSONResultKeyName_message, "");
                return returnParams;

            }
            catch (Exception err)
            {
                returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":" + err.Message);
                return returnParams;
            }
        }

        #region 获得ZS报表列表 负责生成JSON
        /// <summary>
        /// 获得ZS报表列表 负责生成JSON
        /// </summary>
        [HttpPost]
        public HybridDictionary GetZS_Report_List(JObject p)
        {
            HybridDictionary returnParams = new HybridDictionary();
            string funName = "ZSReport/GetZS_Report_List";
            try
            {
                p = DecryptoParam(p, false);

                // With no reportID the filter becomes ID <> 0 and the drilling query looks for
                // ParentReportId = 0.
                int reportID = 0;
                JToken tk;
                if (p.TryGetValue("reportID", out tk))
                {
                    reportID = tk.ToObject<int>();
                }

                //不包括报表ID 为 reportID的报表
                string sql = @"select ID, GUID, Name, Title, IsValid, CreatedTime, LastModifiedTime, CategoryID, Description
                                from ZS_Report  where ID <> {0} order by ID desc";

                // The report list is ordered newest ID first and excludes the report being edited.
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, reportID));
                DataTable dt = ds.Tables[0];

                List<HybridDictionary> rowsData = new List<HybridDictionary>();
                foreach (DataRow dr in dt.Rows)
                {
                    HybridDictionary row_r = new HybridDictionary();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        row_r.Add(dc.ColumnName.ToLower(), dr[dc]);
                    }
                    rowsData.Add(row_r);
                }

                //获取当前报表下的下钻报表数据
                string getReportDrillingSql = @"SELECT id, ParentReportId, ChildReportId, DrillingColumn, ChildParamName, ParentColumn, UpdateTime,
                                DrillingColumnId,ParentColumnId,JumpFunName
                                FROM ZS_Report_DrillingParams where ParentReportId = {0}";

                // Drilling links are returned in a separate list alongside the report list, not
                // merged into its rows.
                DataSet ds_result = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(getReportDrillingSql, reportID));
                DataTable dt_result = ds_result.Tables[0];

                List<HybridDictionary> drillingdataList = new List<HybridDictionary>();
                foreach (DataRow dr_result in dt_result.Rows)
                {
                    HybridDictionary row_r_result = new HybridDictionary();
                    foreach (DataColumn dc_result in dt_result.Columns)
                    {
                        row_r_result.Add(dc_result.ColumnName.ToLower(), dr_result[dc_result]);
                    }
                    drillingdataList.Add(row_r_result);
                }
                returnParams.Add(JSONResultKeyName_data, rowsData);
                // Both lists use lowercased column names as keys.
                returnParams.Add("drillingdataList", drillingdataList);
                returnParams.Add(JSONResultKeyName_success, true);
                returnParams.Add(JSONResultKeyName_message, "");
                return returnParams;

            }
            catch (Exception err)
            {
                returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":" + err.Message);
                return returnParams;
            }
        }
        #endregion
        #region 根据数据列表 生成默认表头结构
        /// <summary>
        ///  根据数据列表 生成默认表头结构
        /// </summary>
        [HttpPost]
        public HybridDictionary GenerateHeader_ByDataColumns(JObject p)
        {
            HybridDictionary returnParams = new HybridDictionary();
            string funName = "ZSReport/GenerateHeader_ByDataColumns";
            try
            {
                p = DecryptoParam(p, false);

                int count = 0;
                int reportid = 0;
                JToken tkReport;
                JToken tkIDs;
                // Both reportID and colIDs must be present; colIDs has to deserialize as a list of
                // integers or ToObject throws into the catch.
                if (!p.TryGetValue("reportID", out tkReport) || !p.TryGetValue("colIDs", out tkIDs))
                {
                    returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":传递参数不正确。" + p.ToString());
                    return returnParams;
                }
                reportid = tkReport.ToObject<int>();
                List<int> coluids = tkIDs.ToObject<List<int>>();

                StringBuilder sbInsert = new StringBuilder();
                // Columns and existing headers are read once, and the loop below filters them in
                // memory with DataTable.Select.
                string sqlcol = @"select ID,ColumnName,DataType,Formatter
                                from ZS_Report_DataColumn
                                where ReportID={0}
                                order by ID asc";
                DataSet dscol = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sqlcol, reportid));
                DataTable dtcol = dscol.Tables[0];

                string sqlheader = @"select ID,ColumnID
                                from ZS_Report_Header
                                where ReportID={0}
                                order by ID asc";
                DataSet dshead = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sqlheader, reportid));
                DataTable dthead = dshead.Tables[0];

                // On Oracle an empty string literal is stored as NULL, so this space is what gives
                // the four text fields quoted as '{7}' a non-null value there; other databases get
                // ''.
                string greenQuotes = "";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                { 
                    greenQuotes = " ";
                }

                // Numbers only the headers inserted by this call, so names and SortOrder restart
                // at 1 on each request.
                int count_4exist = 0;
                foreach (int id in coluids)
                {
                    // IDs that are not columns of this report are skipped, as are columns that
                    // already have a header row.
                    DataRow[] drcolarr = dtcol.Select("ID=" + id.ToString());
                    if (drcolarr.Length > 0)
                    {
                        // dthead is not refreshed inside the loop, so an ID listed twice in colIDs
                        // produces two insert statements.
                        DataRow[] drheaderarr = dthead.Select("ColumnID=" + id.ToString());
                        if (drheaderarr.Length == 0)
                        {
                            DataRow drcol = drcolarr[0];
                            string colname = drcol["ColumnName"].ToString();
                            // One sequence value is taken per inserted header and used as its ID.
                            decimal seq = RunServerFunctionObject.DBFunction.GetSequence("ZS_Report_Header");
                            // Inserts a top-level header (Parentid 0) of width 80 with CssConfig 1
                            // and NeedDecrypt and sortAble 'N'; e.g. colIDs [5,6,7] where 6
                            // already has a header gives "字段1" with SortOrder 1 for column 5 and
                            // "字段2" with SortOrder 2 for column 7.
                            sbInsert.AppendFormat("Insert into ZS_Report_Header (HeadName,HeadDesc,"
                                 + "ColumnID,CssConfig,SortOrder,ReportID,ID,Parentid,headwidth,ALIGNTYPE,BGCOLOR,WIDTHTYPE,FORMATTYPE,FORMATPARAM,NeedDecrypt,sortAble) "
                                 + "values('{0}','{1}',{2},{3},{4},{5},{6},0,80,'{7}','{7}','{7}','{7}','{7}','N','N');"
                                 , "字段" + (count_4exist + 1).ToString("d1"), colname, id, 1, count_4exist + 1, reportid, seq, greenQuotes);
                            count_4exist++;
                            count++;

                        }
                    }

                }

                // All inserts go out as one batch shaped for the current database by
                // FormatBatchSQLByDBType; nothing runs when no header was needed.
                if (sbInsert.Length > 0) {
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(sbInsert));
                }
                // Success is reported even when every requested column was skipped.
                returnParams.Add(JSONResultKeyName_success, true);
                
                returnParams.Add(JSONResultKeyName_message, "");
                return returnParams;


            }
            catch (Exception err)
            {
                returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":" + err.Message);
                return returnParams;
            }

        }
        #endregion
        #region 查看报表头 / 以树方式返回 表头 Header -----保留 目前未使用
        /// <summary>
        /// 查看报表头
        /// </summary>
        [HttpPost]
        public HybridDictionary GetReporHeaders(JObject p)
        {
            HybridDictionary returnParams = new HybridDictionary();
            string funName = "ZSReport/GetReporHeaders";
            try
            {
                p = DecryptoParam(p,false);

                int reportID = 0;
                int selectedNodeID = 0;
                JToken tk;
                JToken tk2;
                // Both reportID and selectedNodeID are required; selectedNodeID picks the node
                // that gets a selected state.
                if (!p.TryGetValue("reportID", out tk) || !p.TryGetValue("selectedNodeID",out tk2))
                {
                    returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":传递参数不正确。" + p.ToString());
                    return returnParams;
                }
                reportID = tk.ToObject<int>();
                selectedNodeID = tk2.ToObject<int>();

               

                #region sql2
                // Headers with no matching data column get a null ColumnName from the outer join.
                string sql2 = @"select h.ID,h.HeadName,h.HeadDesc,h.ColumnID,h.CssConfig,h.SortOrder,h.ParentID,c.ColumnName,
                                h.AlignType,h.BgColor,h.WidthType,h.FormatType,h.FormatParam,h.NeedDecrypt,h.sortAble
                                from ZS_Report_Header h
                                left outer join ZS_Report_DataColumn c on h.ColumnID=c.ID ";
                sql2 += " where h.ReportID=" + reportID.ToString();
                sql2 += " order by SortOrder,ID";
                #endregion

                DataSet ds2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2);
                DataTable dt2 = ds2.Tables[0];
                // Roots are the headers with ParentID 0; every other row is reached only through
                // its chain of parents.
                DataRow[] drsTop = dt2.Select("ParentID=0");

                #region 根据查询 生成JSON格式
                ArrayList arrayRoot = new ArrayList();
                foreach (DataRow drRoot in drsTop)
                {

                    HybridDictionary row_r = new HybridDictionary();
                    foreach (DataColumn dc in dt2.Columns)
                    {
                        // Root nodes use lowercased keys, while GetHederChildNodes_Recursive keeps
                        // the original case, so roots and children name the same fields
                        // differently.
                        row_r.Add(dc.ColumnName.ToLower(), drRoot[dc]);
                    }

                    int columnid = Convert.ToInt32(drRoot["ColumnID"]);
                    int nodeid = Convert.ToInt32(drRoot["ID"]);

                    // A header bound to a column shows "HeadName - ColumnName", e.g. "Total -
                    // AMT", and gets the list icon; a grouping header with ColumnID 0 shows only
                    // its name and a folder icon.
                    row_r.Add("text", drRoot["HeadName"].ToString() + (columnid > 0 ? " - " + drRoot["ColumnName"].ToString() : ""));
                    row_r.Add("icon", columnid > 0 ? "glyphicon glyphicon-list-alt" : "glyphicon glyphicon-folder-open");

                    #region 设置选中的 节点
                    // Only the node whose ID equals selectedNodeID is marked selected and
                    // expanded; its ancestors are not expanded by this code.
                    if (selectedNodeID == nodeid)
                    {
                        HybridDictionary row_r_selected = new HybridDictionary();
                        row_r_selected.Add("selected", true);
                        row_r_selected.Add("expanded", true);
                        row_r.Add("state", row_r_selected);
                    }
                    #endregion

                    // Attaches the descendants of this root under its "nodes" key before the root
                    // is added to the result.
                    GetHederChildNodes_Recursive(ref row_r, ref dt2, nodeid, selectedNodeID);
                    arrayRoot.Add(row_r);
                }
                #endregion
                
                returnParams.Add(JSONResultKeyName_data, arrayRoot);
                returnParams.Add(JSONResultKeyName_success, true);
                returnParams.Add(JSONResultKeyName_message, "");
                return returnParams;
            }
            catch (Exception err)
            {
                returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":" + err.Message);
                return returnParams;
            }
        }
        #endregion
        #region 查看报表头 / 以树方式返回 表头 Header -新的格式返回 直接返回R  只用于  store
        /// <summary>
        /// 查看报表头
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public AlveLix.R GetReporHeadersNew(JObject p)
        {
            // Shares funName with GetReporHeaders, so its messages name that endpoint.
            string funName = "ZSReport/GetReporHeaders";
            try
            {
                int reportID = 0;
                JToken tk;
                // Only reportID is required here; no selected node is used.
                if (!p.TryGetValue("reportID", out tk))
                {
                    return AlveLix.R.Error(funName + ":传递参数不正确。" + p.ToString());
                }
                reportID = tk.ToObject<int>();

                #region sql2
                // Same query as GetReporHeaders plus the column's DataType.
                string sql2 = @"select h.ID,h.HeadName,h.HeadDesc,h.ColumnID,h.CssConfig,h.SortOrder,h.ParentID,c.ColumnName,c.DataType,
                                h.AlignType,h.BgColor,h.WidthType,h.FormatType,h.FormatParam,h.NeedDecrypt,h.sortAble
                                from ZS_Report_Header h
                                left outer join ZS_Report_DataColumn c on h.ColumnID=c.ID ";
                sql2 += " where h.ReportID=" + reportID.ToString();
                sql2 += " order by SortOrder,ID";
                #endregion

                DataSet ds2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2);
                DataTable dt = ds2.Tables[0];

                // Returns the flat header rows through DataTableToClient; no tree is built on this
                // path.
                return AlveLix.R.Success(DataTableToClient(dt));
            }
            catch (Exception err)
            {
                return AlveLix.R.Error(err.Message, null);
            }
        }
        #endregion
        #region 递归处理节点的子孙树节点
        /// <summary>
        /// 递归处理节点的子孙树节点
        /// </summary>
        /// <param name="pNode">父节点</param>
        /// <param name="dt">数据集</param>
        /// <param name="parentID">父节点ID</param>
        private void GetHederChildNodes_Recursive(ref HybridDictionary pNode, ref DataTable dt, int parentID, int selectedNodeID)
        {
            // Children are taken in SortOrder order; recursion stops at nodes without children, so
            // ParentID links must form a tree, since a row that is its own ancestor would recurse
            // without end.
            DataRow[] drs = dt.Select("ParentID=" + parentID.ToString(), "SortOrder asc");
            //递归退出条件 没有查询到chid
            if (drs.Length <= 0)
            {
                return;
            }
            ArrayList childArrayNodes = new ArrayList();
            foreach (DataRow dr in drs)
            {
                HybridDictionary row_r = new HybridDictionary();

                foreach (DataColumn dc in dt.Columns)
                {
                    // Keys here keep the database column case, unlike the lowercased keys on the
                    // root level.
                    row_r.Add(dc.ColumnName.ToString(), dr[dc]);
                }

                int nodeid = Convert.ToInt32(dr["ID"]);
                int columnid = Convert.ToInt32(dr["ColumnID"]);
                row_r.Add("text", dr["HeadName"].ToString() + (columnid > 0 ? " - " + dr["ColumnName"].ToString() : ""));
                row_r.Add("icon", columnid > 0 ? "glyphicon glyphicon-list-alt" : "glyphicon glyphicon-folder-open");

                #region 设置选中的 节点
                // Same selection rule as for roots, so the selected node is found at any depth.
                if (selectedNodeID == nodeid)
                {
                    HybridDictionary row_r_selected = new HybridDictionary();
                    row_r_selected.Add("selected", true);
                    row_r_selected.Add("expanded", true);
                    row_r.Add("state", row_r_selected);
                }
                #endregion


                GetHederChildNodes_Recursive(ref row_r, ref dt, nodeid, selectedNodeID);
                childArrayNodes.Add(row_r);
            }
            // The "nodes" key is added only when children exist; leaf nodes have no such key.
            pNode.Add("nodes", childArrayNodes);

        }

        /// <summary>
        /// 递归处理节点的子孙树节点 -- 新的返回格式
        /// </summary>
        /// <param name="pNode">父节点</param>
        /// <param name="dt">数据集</param>
        /// <param name="parentID">父节点ID</param>
        private void GetHederChildNodes_RecursiveNew(ref HybridDictionary pNode, ref DataTable dt, int parentID)
        {
            // Same walk as GetHederChildNodes_Recursive, but with lowercased keys, no icon or
            // selection state, and children under "children".
            DataRow[] drs = dt.Select("ParentID=" + parentID.ToString(), "SortOrder asc");
            //递归退出条件 没有查询到chid
            if (drs.Length <= 0)
            {
                return;
            }
            ArrayList childArrayNodes = new ArrayList();
            foreach (DataRow dr in drs)
            {
                HybridDictionary row_r = new HybridDictionary();

                foreach (DataColumn dc in dt.Columns)
                {
                    row_r.Add(dc.ColumnName.ToLower().ToString(), dr[dc]);
                }

                int nodeid = Convert.ToInt32(dr["ID"]);
                int columnid = Convert.ToInt32(dr["ColumnID"]);
                row_r.Add("text", dr["HeadName"].ToString() + (columnid > 0 ? " - " + dr["ColumnName"].ToString() : ""));

                
                GetHederChildNodes_RecursiveNew(ref row_r, ref dt, nodeid);
                childArrayNodes.Add(row_r);
            }
            // Leaves get no "children" key because the early return skips this line.
            pNode.Add("children", childArrayNodes);
        }

        /// <summary>
        /// 递归处理报表分类的子孙树节点
        /// </summary>
        /// <param name="pNode">父节点</param>
        /// <param name="dt">数据集</param>
        /// <param name="parentID">父节点ID</param>
        /// <param name="selectedNodeID">选中的节点ID</param>
        private void GetReportCatagories_Recursive(ref HybridDictionary pNode, ref DataTable dt, int parentID, int selectedNodeID)
        {
            // Walks category rows by ParentID in SortOrder order; rows must have a CategoryName
            // column, which becomes the node text.
            DataRow[] drs = dt.Select("ParentID=" + parentID.ToString(), "SortOrder asc");
            //递归退出条件 没有查询到chid
            if (drs.Length <= 0)
            {
                return;
            }
            ArrayList childArrayNodes = new ArrayList();
            foreach (DataRow dr in drs)
            {
                HybridDictionary row_r = new HybridDictionary();

                foreach (DataColumn dc in dt.Columns)
                {
                    row_r.Add(dc.ColumnName.ToLower(), dr[dc]);
                }

                int nodeid = Convert.ToInt32(dr["ID"]);
                row_r.Add("text", dr["CategoryName"].ToString());
                // Every category node gets the folder icon whether or not it has children.
                row_r.Add("icon","glyphicon glyphicon-folder-open");

                #region 设置选中的 节点
                if (selectedNodeID == nodeid)
                {
                    HybridDictionary row_r_selected = new HybridDictionary();
                    row_r_selected.Add("selected", true);
                    row_r_selected.Add("expanded", true);
                    row_r.Add("state", row_r_selected);
                }
                #endregion


                GetReportCatagories_Recursive(ref row_r, ref dt, nodeid, selectedNodeID);
                childArrayNodes.Add(row_r);
            }
            // As with headers, "nodes" appears only on categories that have children.
            pNode.Add("nodes", childArrayNodes);

        }
        #endregion
        #region 查询报表所有带子节点的表头
        [HttpPost]
        public HybridDictionary GetReportHeaders_NotLeaf(JObject p)
        {
            HybridDictionary returnParams = new HybridDictionary();
            string funName = "ZSReport/GetReportHeaders_NotLeaf";
            try
            {
                p = DecryptoParam(p, false);

                int reportID = 0;
                JToken tk;
                if (!p.TryGetValue("reportID", out tk))
                {
                    returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":传递参数不正确。" + p.ToString());
                    return returnParams;
                }
                reportID = tk.ToObject<int>();

                #region sql2
                string sql2 = @"select ID,HeadName,HeadDesc,ColumnID,CssConfig,SortOrder,ParentID
                                from ZS_Report_Header ";
                // Only grouping headers (ColumnID 0) are loaded, so a grouping header whose parent
                // is bound to a column is never reached from the roots.
                sql2 += " where ColumnID=0 and ReportID=" + reportID.ToString();
                sql2 += " order by SortOrder,ID";
                #endregion

                DataSet ds2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2);
                DataTable dt2 = ds2.Tables[0];
                DataRow[] drsTop = dt2.Select("ParentID=0");

                #region 根据查询 生成JSON格式
                // Unlike the tree endpoints, the result is a flat list in depth-first order, with
                // each row's depth in "level".
                List<HybridDictionary> arrayRoot = new List<HybridDictionary>();
                int level = 0;
                foreach (DataRow drRoot in drsTop)
                {

                    HybridDictionary row_r = new HybridDictionary();
                    foreach (DataColumn dc in dt2.Columns)
                    {
                        row_r.Add(dc.ColumnName.ToLower(), drRoot[dc]);
                    }
                    // Roots are level 0; e.g. root A with child B and grandchild C yields A(0),
                    // B(1), C(2), then the next root.
                    row_r.Add("level", level);
                    int nodeid = Convert.ToInt32(drRoot["ID"]);
                    arrayRoot.Add(row_r);
                    // Descendants are appended right after their root, which keeps each subtree
                    // contiguous in the list.
                    GetHederChildNodes_NoLeaf_Recursive(ref arrayRoot, ref dt2, nodeid, level);
                }
                #endregion

                returnParams.Add(JSONResultKeyName_data, arrayRoot);
                returnParams.Add(JSONResultKeyName_success, true);
                returnParams.Add(JSONResultKeyName_message, "");
                return returnParams;
            }
            catch (Exception err)
            {
                returnParams.Add(JSONResultKeyName_success, false); returnParams.Add(JSONResultKeyName_message, funName + ":" + err.Message);
                return returnParams;
            }
        }

        /// <summary>
        /// 递归处理节点的子孙树节点
        /// </summary>
        /// <param name="dataListR">结果列表</param>
        /// <param name="dt">数据集</param>
        /// <param name="parentID">父节点ID</param>
        /// <param name="level">父节点层级</param>
        private void GetHederChildNodes_NoLeaf_Recursive(ref List<HybridDictionary> dataListR, ref DataTable dt, int parentID, int level)
        {
            DataRow[] drs = dt.Select("ParentID=" + parentID.ToString(), "SortOrder asc");
            //递归退出条件 没有查询到chid
            if (drs.Length <= 0)
            {
                return;
            }
            
            // The level is raised once per call, so all siblings share the same value, one more
            // than their parent.
            level = level + 1;
            foreach (DataRow dr in drs)
            {
                HybridDictionary row_r = new HybridDictionary();

                foreach (DataColumn dc in dt.Columns)
                {
                    row_r.Add(dc.ColumnName.ToLower(), dr[dc]);
                }

                row_r.Add("level", level);
                // The row is added before its own children are walked, giving parent-before-child
                // order.
                dataListR.Add(row_r);
                GetHederChildNodes_NoLeaf_Recursive(ref dataListR, ref dt, Convert.ToInt32(dr["ID"]), level);
            }
        }
        #endregion

        

        
    }
}
