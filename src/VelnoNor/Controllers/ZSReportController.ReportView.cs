/*
 * Assembles a configured report for display from its metadata tables: the report's own row, a tree
 * of header cells, the data rows and the chart definitions. A second endpoint looks a report row
 * up by name. GetReportView loads all header rows once and walks the top level itself, handing
 * each node to GetReportView_Recursive. Both share, by reference, a flat header list, a per-column
 * CSS class list, a column format map and a list of columns to decrypt, and the format map and
 * decrypt list are applied while data rows are copied, so the header walk must finish before the
 * data loop. Data come from either a text query with placeholders substituted or a stored
 * procedure with typed parameters, and outcomes are reported through success and message keys in
 * the returned HybridDictionary.
 */
using Newtonsoft.Json.Linq;
using VelnoNor.Server;
using AlveLix.DBOperation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    public partial class ZSReportController : BaseApiController
    {
        /// <summary>
        /// 获取报表列数据
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetReportView(JObject p)
        {
            // Single response object for the whole call: each early exit adds success false and a
            // message and returns it at once, and the catch block fills the list keys with empty
            // lists so callers get a predictable shape.
            var returnM = new HybridDictionary();

            // Prepended to the parameter error and to exception messages so a failure text shows
            // which endpoint produced it; the "not found" and "no data source" messages do not
            // carry it.
            var prefixM = "ZSReport/GetReportView:";

            try
            {
                // Every key below is read from the object DecryptoParam returns, not from the raw
                // request body.
                p = DecryptoParam(p, false);
                //input param
                JToken reportIDT; p.TryGetValue("reportID", out reportIDT);
                // Only reportID is checked for presence below; condition, dataSourceParams and
                // inputParams are converted without a null check, so a request lacking any of them
                // throws and ends in the catch block as a failure response with the exception
                // text.
                JToken conditionT; p.TryGetValue("condition", out conditionT);
                JToken dataSourceParamsT; p.TryGetValue("dataSourceParams", out dataSourceParamsT);
                JToken inputParamT; p.TryGetValue("inputParams", out inputParamT);

                if (reportIDT == null)
                {
                    returnM.Add(JSONResultKeyName_success, false); returnM.Add(JSONResultKeyName_message, prefixM + "传递参数不正确。" + p.ToString()); return returnM;
                }
                //确认入参
                string condition = conditionT.ToObject<string>();//查询条件
                // ToObject<int> throws for a value that cannot be read as an integer, which also
                // ends in the catch block.
                int reportID = reportIDT.ToObject<int>();//报表ID
                // Both dictionaries map placeholder or parameter names to values; an entry whose
                // value is null is resolved later through a configured lookup query instead of by
                // a supplied value.
                HybridDictionary dataSourceParam = dataSourceParamsT.ToObject<HybridDictionary>();//dataSoruceParams
                HybridDictionary inputParams = inputParamT.ToObject<HybridDictionary>();//inputparams

                var reportGuid = "";
                var reportName = "";
                var reportTitle = "";
                var Description = "";
                //执行sql--准备： 报表显示信息
                var sqlStr = @"select h.* from ZS_Report h 
                 where h.ID=" + reportID.ToString();
                // Runs a text command and uses the first result table; reportID is an int here, so
                // the concatenated condition contains only digits.
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlStr);
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0) //如果取到多条，取第一个
                {
                    DataRow dr = dt.Rows[0];
                    reportGuid = dr["GUID"].ToString();
                    reportName = dr["Name"].ToString();
                    reportTitle = dr["Title"].ToString();
                    Description = dr["Description"].ToString();
                }
                else
                {
                    // Returns before any header, data or chart query runs, so a missing report
                    // costs a single query.
                    returnM.Add(JSONResultKeyName_success, false); returnM.Add(JSONResultKeyName_message, "报表:'" + reportID.ToString() + "' 不存在或已停用。"); return returnM;
                }

                #region "执行sql--准备：表头html数据源"

                // Loads every header row of the report in one query; the left outer join keeps
                // group headers that have no data column, whose joined column fields then come
                // back null, and both this method and the recursion filter this one table in
                // memory.
                var sqlHead = @"select h.ID,h.HeadName,h.HeadDesc,h.ColumnID,h.CssConfig,h.SortOrder,h.ParentID,h.HeadWidth,c.ColumnName,c.DataType,AlignType,BgColor,WidthType,FormatType,FormatParam,h.NeedDecrypt,h.sortAble
                from ZS_Report_Header h
                left outer join ZS_Report_DataColumn c on h.ColumnID=c.ID ";
                sqlHead += " where h.ReportID=" + reportID.ToString();
                sqlHead += " order by SortOrder,ID";
                DataSet dsHead = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlHead);
                DataTable dtHead = dsHead.Tables[0];
                // ParentID 0 marks top-level header cells; their children are found by the
                // recursion with the same in-memory Select.
                DataRow[] drs = dtHead.Select(@"ParentID=0", "SortOrder asc");
                // Flat list of every header cell in pre-order: each parent is added immediately
                // before its own subtree, and this is returned as "head".
                List<HybridDictionary> rowDataClassList = new List<HybridDictionary>();
                // One entry per leaf column that ended up with a non-blank CSS class string,
                // returned as "columntr".
                List<HybridDictionary> rowDataColumnDownClass = new List<HybridDictionary>();
                // Keyed by lower-cased column name, holding FormatType and FormatParam; used only
                // on the server while data rows are copied.
                HybridDictionary rowDataColumnDownFormat = new HybridDictionary();
                // Column names kept in their original case, because they are matched
                // case-sensitively against the data table's column names in the row loop.
                List<string> needDecryptColumnNames = new List<string>();
                // Depth of the top-level cells; the recursion raises it for children, and maxLebel
                // records the deepest level reached, returned as "level".
                var level = 1;
                var i = 1;
                int maxLebel = 1;
                foreach (DataRow dr in drs)
                {
                    var id = Convert.ToInt32(dr["ID"]);
                    // Three-digit, zero-padded position among top-level siblings: the first is
                    // "001" and the tenth "010"; children append their own three digits, so the
                    // second child of "001" gets "001002". A 1000th sibling would get "1000" and
                    // the codes would no longer be fixed width.
                    string domId = i.ToString("000");
                    var columnId = Convert.ToInt32(dr["ColumnID"]);
                    var name = dr["HeadName"].ToString();
                    var headDesc = dr["HeadDesc"].ToString();
                    var width = Convert.ToInt32(dr["HeadWidth"]);
                    if (width < 0) width = 80;
                    // A header is a leaf only when it is bound to a data column with a positive
                    // ID; zero or a negative ID makes it a group header.
                    var isLeaf = columnId > 0;
                    HybridDictionary rowData = new HybridDictionary();
                    rowData.Add("id", domId);
                    rowData.Add("isleaf", isLeaf ? "Y" : "N");
                    rowData.Add("level", 1);
                    rowData.Add("name", name);
                    rowData.Add("headDesc", headDesc);
                    rowData.Add("cssstyle", "");
                    // Only leaves carry column details; group headers get none of the column keys,
                    // the class entry, the format entry or the decrypt flag.
                    if (isLeaf)
                    {
                        // Lower-cased so it matches the lower-cased keys written for every data
                        // row further down.
                        rowData.Add("reportColumnName", dr["ColumnName"].ToString().ToLower());
                        rowData.Add("reportColumnType", dr["DataType"].ToString());
                        HybridDictionary dic = new HybridDictionary();
                        dic.Add("column", dr["ColumnName"].ToString().ToLower());
                        // Each non-blank class value of AlignType, BgColor and WidthType is
                        // appended with a leading space: AlignType "a", BgColor blank and
                        // WidthType "w" give " a w".
                        var classString = new StringBuilder();
                        if (!string.IsNullOrWhiteSpace(dr["AlignType"].ToString()))
                        {
                            classString.Append(" " + dr["AlignType"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(dr["BgColor"].ToString()))
                        {
                            classString.Append(" " + dr["BgColor"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(dr["WidthType"].ToString()))
                        {
                            classString.Append(" " + dr["WidthType"].ToString());
                        }
                        dic.Add("class", classString.ToString());
                        // A leaf whose three class fields are all blank produces only spaces or
                        // nothing, and is left out of the columntr list.
                        if (!string.IsNullOrWhiteSpace(dic["class"].ToString()))
                        {
                            rowDataColumnDownClass.Add(dic);
                        }
                        // A format is recorded only when both FormatType and FormatParam are
                        // non-blank; HybridDictionary.Add throws on an existing key, so two leaves
                        // bound to the same column name abort the request through the catch block.
                        if (!string.IsNullOrWhiteSpace(dr["FormatType"].ToString()) && !string.IsNullOrWhiteSpace(dr["FormatParam"].ToString()))
                        {
                            HybridDictionary obj = new HybridDictionary();
                            obj.Add("FormatType", dr["FormatType"].ToString());
                            obj.Add("FormatParam", dr["FormatParam"].ToString());
                            rowDataColumnDownFormat.Add(dr["ColumnName"].ToString().ToLower(), obj);
                        }
                        // Exact, case-sensitive comparison with "Y"; any other value, including
                        // "y", leaves the column undecrypted.
                        if (dr["NeedDecrypt"].ToString().Equals("Y"))
                        {
                            needDecryptColumnNames.Add(dr["ColumnName"].ToString());
                        }
                    }
                    // treeCode equals id; a client can rebuild the tree by splitting it into
                    // three-character groups, one per level.
                    rowData.Add("treeCode", domId);
                    rowDataClassList.Add(rowData);
                    // Called right after the node is added, which gives the pre-order in
                    // rowDataClassList; maxLebel is passed by reference so the deepest level found
                    // in any subtree flows back here.
                    GetReportView_Recursive(ref rowDataClassList, ref dtHead, id, level, ref maxLebel, domId, ref rowDataColumnDownClass, ref rowDataColumnDownFormat, ref needDecryptColumnNames);
                    ++i;
                }
                #endregion
                #region "执行sql--准备：报表数据集"
                // Only the first data source row of the report is used; its DataSourceType selects
                // text SQL (1) or a stored procedure (any other value), with the command text or
                // procedure name taken from SQLString in both cases.
                var sqlDataSet = @"select * from ZS_Report_DataSource where ReportID=" + reportID.ToString();
                DataSet dsDataSet = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlDataSet);
                DataTable dtDataSet = dsDataSet.Tables[0];
                int dataSourceType = 1;
                string dataSourcesql = "";
                if (dtDataSet.Rows.Count > 0) //如果取到多条，取第一个
                {
                    DataRow dr = dtDataSet.Rows[0];
                    dataSourceType = Convert.ToInt32(dr["DataSourceType"]);
                    dataSourcesql = dr["SQLString"].ToString();
                }
                else
                {
                    returnM.Add(JSONResultKeyName_success, false); returnM.Add(JSONResultKeyName_message, "报表:'" + reportID.ToString() + "' 未配置数据源，请检查配置。"); return returnM;
                }
                #region "判断sql语句还是存储过程执行"
                // param is assigned only in the stored-procedure branch.
                IPanExternalDbParameters param;
                DataTable stockTable;
                // Text-SQL branch: parameter values are spliced into the query text by string
                // replacement before it runs.
                if (dataSourceType == 1)
                {
                    //dataSourcesql:sql,dataSourceParam:参数（key）
                    //将参数实际值赋到sql里
                    if (inputParams.Count > 0)
                    {
                        // Each key is a literal substring of the SQL; String.Replace substitutes
                        // every occurrence of it, not just the first.
                        foreach (var key in inputParams.Keys)
                        {
                            // A null value means the value comes from a Type 1 restriction row of
                            // this report whose RestrictionName equals the key.
                            if (inputParams[key.ToString()] == null)
                            {
                                //从传入的动态参数语句，赋值
                                string getDynamicParaQry = @"select Sqlstring from ZS_Report_Restriction where Type = 1 and ReportID = {0} and RestrictionName = '{1}' ";
                                //执行SQL取值
                                DataSet paraDs = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(getDynamicParaQry, reportID, key.ToString().Replace("'", "''")));
                                // With no restriction configured for the key the whole request
                                // fails, rather than leaving the placeholder in the SQL.
                                DataTable paraDt = paraDs.Tables[0];
                                if (paraDt.Rows.Count < 1 || paraDt == null)
                                {
                                    returnM.Add(JSONResultKeyName_success, false);
                                    returnM.Add(JSONResultKeyName_message, "报表:'" + reportID.ToString() + " 请检查用传入参数数据源配置!");
                                    return returnM;
                                }
                                else
                                {
                                    // The restriction's own SQL runs and the first cell of its
                                    // first row becomes the replacement; if that query returns no
                                    // rows, Rows[0] throws and the catch block reports the error.
                                    DataSet paraDs2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, paraDt.Rows[0][0].ToString());
                                    DataTable paraDt2 = paraDs2.Tables[0];
                                    dataSourcesql = dataSourcesql.Replace(key.ToString(), paraDt2.Rows[0][0].ToString());
                                }
                            }
                            else
                            {
                                // Single quotes in a supplied value are doubled before
                                // substitution, so it's becomes it''s, which reads back as one
                                // quote inside a quoted SQL literal.
                                dataSourcesql = dataSourcesql.Replace(key.ToString(), inputParams[key.ToString()].ToString().Replace("'", "''"));
                            }
                        }
                    }
                    else
                    {
                        //替换规则
                        foreach (var key in dataSourceParam.Keys)
                        {
                            // Same rule as for inputParams, but the restriction lookup below also
                            // joins the parameter definition to learn whether the parameter may be
                            // empty and what its data type is.
                            if (dataSourceParam[key.ToString()] == null)
                            {
                                //从传入的动态参数语句，赋值
                                string getDynamicParaQry = @"select r.Sqlstring,r.Isallownull,p.datatype from ZS_Report_Restriction r left join ZS_Report_DataSource_Param p on p.id=r.reportparamid 
                                                           where r.Type = 1 and r.ReportID = {0} and r.RestrictionName = '{1}' ";
                                //执行SQL取值
                                DataSet paraDs = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(getDynamicParaQry, reportID, key.ToString().Replace("'", "''")));
                                DataTable paraDt = paraDs.Tables[0];
                                // No restriction row for the key ends the request with a
                                // configuration error.
                                if (paraDt == null || paraDt.Rows.Count == 0)
                                {
                                    returnM.Add(JSONResultKeyName_success, false);
                                    returnM.Add(JSONResultKeyName_message, "报表:'" + reportID.ToString() + " 请检查用传入参数数据源配置!");
                                    return returnM;
                                }
                                // When the parameter may be empty (Isallownull "1") or its
                                // restriction SQL is blank, no lookup query runs and a neutral
                                // value is substituted instead.
                                if (paraDt.Rows[0]["Isallownull"].ToString() == "1" || string.IsNullOrWhiteSpace(paraDt.Rows[0]["Sqlstring"].ToString()))
                                {
                                    var datatype = paraDt.Rows[0]["datatype"].ToString();
                                    // NUMBER, compared case-insensitively, gets -1 and any other
                                    // type an empty string; a parameter with no joined definition
                                    // has a blank datatype and so gets the empty string.
                                    if (datatype.ToUpper() == "NUMBER") dataSourcesql = dataSourcesql.Replace(key.ToString(), "-1");
                                    else
                                        dataSourcesql = dataSourcesql.Replace(key.ToString(), "");
                                }
                                else
                                {
                                    // Otherwise the restriction SQL runs and its first cell
                                    // replaces the key, as in the inputParams branch.
                                    DataSet paraDs2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, paraDt.Rows[0]["Sqlstring"].ToString());
                                    DataTable paraDt2 = paraDs2.Tables[0];
                                    dataSourcesql = dataSourcesql.Replace(key.ToString(), paraDt2.Rows[0][0].ToString());
                                }
                            }
                            else
                                dataSourcesql = dataSourcesql.Replace(key.ToString(), dataSourceParam[key.ToString()].ToString().Replace("'", "''"));
                        }
                    }
                    //执行sql--报表数据集
                    dsDataSet = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, dataSourcesql);
                }
                else
                {
                    //proc中的参数都从入参的param获取
                    param = RunServerFunctionObject.DBFunction.CreateParameters();
                    //执行sql--报表数据集--参数
                    DataTable dtParam = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format("select * from zs_report_datasource_proc where reportid={0} order by sortorder asc", reportID)).Tables[0];
                    // Procedure parameters are defined per report and added in sortorder; each
                    // value is looked up by the parameter's NAME in the request dictionaries.
                    foreach (DataRow dr in dtParam.Rows)
                    {
                        // The type is compared lower-cased; only number and string are handled,
                        // and a row of any other type adds no parameter.
                        switch (dr["TYPE"].ToString().ToLower())
                        {
                            case "number":
                                Double val;
                                if (inputParams[dr["NAME"].ToString()] != null)
                                    val = Convert.ToDouble(inputParams[dr["NAME"].ToString()]);
                                else
                                    val = Convert.ToDouble(dataSourceParam[dr["NAME"].ToString()]);
                                param.Add(dr["NAME"].ToString(), System.Data.DbType.Double).Value = val;
                                break;
                            case "string":
                                // Same precedence as for numbers, with an empty string when
                                // neither dictionary has a value; the value is bound as a
                                // parameter, not spliced into SQL text, so no quote doubling is
                                // applied.
                                string val2 = inputParams[dr["NAME"].ToString()] != null ? inputParams[dr["NAME"].ToString()].ToString() : (dataSourceParam[dr["NAME"].ToString()] != null ? dataSourceParam[dr["NAME"].ToString()].ToString() : "");
                                param.Add(dr["NAME"].ToString(), System.Data.DbType.String).Value = val2;
                                break;
                        }
                    }
                    // With Oracle the procedure's result set arrives through a ref-cursor output
                    // parameter named outCursor, which is added after the input parameters.
                    if (SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                    {
                        param.AddOut("outCursor", Oracle.ManagedDataAccess.Client.OracleDbType.RefCursor);
                    }
                    //执行sql--报表数据集
                    dsDataSet = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.StoredProcedure, dataSourcesql, param);
                }
                #endregion
                // Whichever branch ran, only the first result table feeds the report body.
                stockTable = dsDataSet.Tables[0];
                DataView dataview = stockTable.DefaultView;
                // The condition applies only to text-SQL sources and is ignored for procedures; it
                // uses DataColumn expression syntax such as amount > 100, an empty string shows
                // all rows, and an invalid expression throws and ends in the catch block.
                if (dataSourceType == 1)
                {
                    dataview.RowFilter = condition;//根据条件查询
                }
                List<HybridDictionary> list_dtBody = new List<HybridDictionary>();
                // Iterating the view rather than the table yields only the rows that pass the
                // filter.
                foreach (DataRowView rowView in dataview)
                {
                    HybridDictionary htObj = new HybridDictionary();
                    foreach (DataColumn column in stockTable.Columns)
                    {
                        object colvalue = rowView[column.ColumnName];
                        // Matches the header's ColumnName against the data column name
                        // case-sensitively, since this list was filled without lower-casing.
                        if (needDecryptColumnNames.IndexOf(column.ColumnName.ToString()) > -1)
                        {
                            try
                            {
                                // A value that cannot be decrypted is kept unchanged instead of
                                // failing the report.
                                colvalue = FileManipuLation.StringDesEncryptDecrypt.DesDecrypt(rowView[column.ColumnName].ToString());
                            }
                            catch
                            {
                                colvalue = rowView[column.ColumnName];
                            }
                        }
                        // Looked up with the lower-cased name, matching how the format map was
                        // keyed.
                        if (rowDataColumnDownFormat.Contains(column.ColumnName.ToLower()))
                        {
                            try
                            {
                                var format = rowDataColumnDownFormat[column.ColumnName.ToLower()] as HybridDictionary;
                                int decimalLength;
                                // Only "decimal" and "time" are handled; any other FormatType
                                // leaves the value as it is.
                                switch (format["FormatType"] as string)
                                {
                                    case "decimal":
                                        decimalLength = Convert.ToInt32(format["FormatParam"]);
                                        // Rounds half away from zero, then pads with the f format:
                                        // 2.345 with FormatParam 2 gives "2.35", and 3 gives
                                        // "3.00", using the current culture's decimal separator.
                                        colvalue = Math.Round(Convert.ToDecimal(rowView[column.ColumnName]), decimalLength, MidpointRounding.AwayFromZero).ToString("f" + decimalLength);
                                        break;
                                    case "time":
                                        // FormatParam is used as a .NET date format string, for
                                        // example yyyy-MM-dd.
                                        colvalue = Convert.ToDateTime(rowView[column.ColumnName]).ToString(format["FormatParam"].ToString());
                                        break;
                                }
                            }
                            catch
                            {
                                // A conversion failure, such as a DBNull or text in a decimal
                                // column, falls back to the raw value rather than failing the
                                // report.
                                colvalue = rowView[column.ColumnName];
                            }
                        }
                        // Keys are lower-cased to match reportColumnName in the header list; two
                        // result columns differing only in case would make Add throw.
                        htObj.Add(column.ColumnName.ToLower(), colvalue);
                    }
                    list_dtBody.Add(htObj);
                }
                #endregion
                #region "执行sql--准备：报表图表"
                // The chart query needs database-specific syntax: Oracle uses nvl and rownum = 1,
                // other databases isnull and TOP 1.
                StringBuilder sbChart = new StringBuilder();
                var sqlChart = string.Empty;
                // For the X column and for columns 1 to 15, each chart row resolves the
                // lower-cased data column name and the header text of this report's header bound
                // to that column.
                if (SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                {
                    sqlChart = @"select ID, ChartName, ChartType, ReportID, ChartColumnY, ChartHeight, 
                            ChartColumnX,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumnX and rownum=1) AS ColumnXName,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumnX and ReportID={0} and rownum=1) AS ColumnXHeadName,
                            ChartColumn1,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn1 and rownum=1) AS Column1Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn1 and ReportID={0} and rownum=1) AS Column1HeadName,
                            ChartColumn2,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn2 and rownum=1) AS Column2Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn2 and ReportID={0} and rownum=1) AS Column2HeadName,
                            ChartColumn3,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn3 and rownum=1) AS Column3Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn3 and ReportID={0} and rownum=1) AS Column3HeadName,
                            ChartColumn4,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn4 and rownum=1) AS Column4Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn4 and ReportID={0} and rownum=1) AS Column4HeadName,
                            ChartColumn5,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn5 and rownum=1) AS Column5Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn5 and ReportID={0} and rownum=1) AS Column5HeadName,
                            ChartColumn6,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn6 and rownum=1) AS Column6Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn6 and ReportID={0} and rownum=1) AS Column6HeadName,
                            ChartColumn7,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn7 and rownum=1) AS Column7Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn7 and ReportID={0} and rownum=1) AS Column7HeadName,
                            ChartColumn8,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn8 and rownum=1) AS Column8Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn8 and ReportID={0} and rownum=1) AS Column8HeadName,
                            ChartColumn9,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn9 and rownum=1) AS Column9Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn9 and ReportID={0} and rownum=1) AS Column9HeadName,
                            ChartColumn10,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn10 and rownum=1) AS Column10Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn10 and ReportID={0} and rownum=1) AS Column10HeadName,
                            ChartColumn11,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn11 and rownum=1) AS Column11Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn11 and ReportID={0} and rownum=1) AS Column11HeadName,
                            ChartColumn12,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn12 and rownum=1) AS Column12Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn12 and ReportID={0} and rownum=1) AS Column12HeadName,
                            ChartColumn13,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn13 and rownum=1) AS Column13Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn13 and ReportID={0} and rownum=1) AS Column13HeadName,
                            ChartColumn14,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn14 and rownum=1) AS Column14Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn14 and ReportID={0} and rownum=1) AS Column14HeadName,
                            ChartColumn15,(SELECT  lower(nvl(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn15 and rownum=1) AS Column15Name,(SELECT  nvl(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn15 and ReportID={0} and rownum=1) AS Column15HeadName,
                            SortOrder  from ZS_Report_Chart  where ReportID= '{0}'  order by SortOrder,ID";
                }
                else
                {
                    sqlChart = @"select ID, ChartName, ChartType, ReportID, ChartColumnY, ChartHeight, 
                            ChartColumnX,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumnX) AS ColumnXName,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumnX and ReportID={0}) AS ColumnXHeadName,
                            ChartColumn1,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn1) AS Column1Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn1 and ReportID={0}) AS Column1HeadName,
                            ChartColumn2,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn2) AS Column2Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn2 and ReportID={0}) AS Column2HeadName,
                            ChartColumn3,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn3) AS Column3Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn3 and ReportID={0}) AS Column3HeadName,
                            ChartColumn4,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn4) AS Column4Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn4 and ReportID={0}) AS Column4HeadName,
                            ChartColumn5,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn5) AS Column5Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn5 and ReportID={0}) AS Column5HeadName,
                            ChartColumn6,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn6) AS Column6Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn6 and ReportID={0}) AS Column6HeadName,
                            ChartColumn7,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn7) AS Column7Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn7 and ReportID={0}) AS Column7HeadName,
                            ChartColumn8,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn8) AS Column8Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn8 and ReportID={0}) AS Column8HeadName,
                            ChartColumn9,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn9) AS Column9Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn9 and ReportID={0}) AS Column9HeadName,
                            ChartColumn10,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn10) AS Column10Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn10 and ReportID={0}) AS Column10HeadName,
                            ChartColumn11,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn11) AS Column11Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn11 and ReportID={0}) AS Column11HeadName,
                            ChartColumn12,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn12) AS Column12Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn12 and ReportID={0}) AS Column12HeadName,
                            ChartColumn13,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn13) AS Column13Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn13 and ReportID={0}) AS Column13HeadName,
                            ChartColumn14,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn14) AS Column14Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn14 and ReportID={0}) AS Column14HeadName,
                            ChartColumn15,(SELECT top 1 lower(isnull(ColumnName,''))  FROM ZS_Report_DataColumn WHERE ID = ChartColumn15) AS Column15Name,(SELECT  isnull(HeadName,'')  FROM ZS_Report_Header WHERE ColumnID = ChartColumn15 and ReportID={0}) AS Column15HeadName,
                            SortOrder  from ZS_Report_Chart  where ReportID= '{0}'  order by SortOrder,ID";
                }
                // Every {0}, including the quoted ReportID = '{0}' filter, is replaced by the
                // numeric report ID.
                sbChart.AppendFormat(sqlChart, reportID);
                DataSet dsChart = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sbChart.ToString());
                DataTable dtChart = dsChart.Tables[0];
                List<HybridDictionary> list_dtChart = new List<HybridDictionary>();
                // Each chart row becomes a dictionary with lower-cased keys, so Column1Name
                // arrives as column1name; DBNull values are copied unchanged.
                foreach (DataRow dataRow in dtChart.Rows)
                {
                    HybridDictionary rows = new HybridDictionary();
                    foreach (DataColumn column in dtChart.Columns)
                    {
                        rows.Add(column.ColumnName.ToLower(), dataRow[column]);
                    }
                    list_dtChart.Add(rows);
                }
                #endregion
                #region "执行sql--准备：报表清单"
                // The success response carries report identity fields, data rows, charts, the flat
                // header list, the leaf class list and the header depth; the format map and the
                // decrypt list stay on the server.
                returnM.Add(JSONResultKeyName_success, true);
                returnM.Add(JSONResultKeyName_message, "");
                returnM.Add("reportid", reportID);
                returnM.Add("reportguid", reportGuid);
                returnM.Add("reportname", reportName);
                returnM.Add("reporttitle", reportTitle);
                returnM.Add("description", Description);
                returnM.Add(JSONResultKeyName_data, list_dtBody);
                returnM.Add("chart", list_dtChart);
                returnM.Add("head", rowDataClassList);
                returnM.Add("columntr", rowDataColumnDownClass);
                returnM.Add("level", maxLebel);
                #endregion
            }
            catch (Exception ex)
            {
                // The failure response has empty data, chart and head lists and level 1, but no
                // report fields and no columntr.
                returnM.Add(JSONResultKeyName_success, false);
                returnM.Add(JSONResultKeyName_message, prefixM + ex.Message);
                returnM.Add(JSONResultKeyName_data, new ArrayList());
                returnM.Add("chart", new ArrayList());
                returnM.Add("head", new ArrayList());
                returnM.Add("level", 1);

            }
            return returnM;

        }

        /// <summary>
        /// Finds a report row by exact Name and returns it as a list holding at most one dictionary
        /// with lower-cased column keys; an unknown name gives success true with an empty list, and
        /// errors are reported under "error" instead of the message key.
        /// </summary>
        [HttpPost]
        public HybridDictionary GetZSReportByReportName(JObject p)
        {
            var returnM = new HybridDictionary();

            var prefixM = "ZSReport/GetZSReportByReportName:";

            try
            {
                // The ReportName key is read from the object DecryptoParam returns.
                p = DecryptoParam(p, false);
                //input param
                JToken ReportNameT; p.TryGetValue("ReportName", out ReportNameT);
                if (ReportNameT == null)
                {
                    returnM.Add(JSONResultKeyName_success, false); returnM.Add(JSONResultKeyName_message, prefixM + "传递参数不正确。" + p.ToString()); return returnM;
                }
                //确认入参
                string reportname = ReportNameT.ToObject<string>();//报表名称
                // A JSON null name becomes an empty string, and single quotes are doubled so it's
                // is matched as it''s inside the quoted literal.
                string safeReportName = (reportname ?? "").Replace("'", "''");

                // TOP 1 fits databases other than Oracle; with duplicate names and no ORDER BY,
                // the database decides which row comes back.
                string sqlStr = string.Format(@"select TOP 1 * FROM ZS_Report WHERE Name = '{0}' ", safeReportName);
                if (SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                {
                    // Oracle has no TOP, so the row limit is applied through rownum on a subquery.
                    sqlStr = string.Format(@"select * from (select * FROM ZS_Report WHERE Name = '{0}' ) where rownum <= 1", safeReportName);
                }

                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlStr).Tables[0];
                ArrayList alist = new ArrayList();
                // Copies every column generically, so columns added to ZS_Report later appear in
                // the result with lower-cased keys and no code change.
                foreach (DataRow dr in dt.Rows)
                {
                    HybridDictionary rows = new HybridDictionary();
                    foreach (DataColumn col in dt.Columns)
                    {
                        rows.Add(col.ColumnName.ToLower(), dr[col]);
                    }
                    alist.Add(rows);
                }


                returnM.Add(JSONResultKeyName_success, true);
                returnM.Add(JSONResultKeyName_data, alist);
                return returnM;
            }
            catch (Exception e)
            {
                // Unlike GetReportView, the exception text is placed under "error" and no message
                // or data key is added.
                returnM.Add(JSONResultKeyName_success, false);
                returnM.Add("error", e.Message);
                return returnM;
            }

        }

        /// <summary>
        /// 递归生成下级表头（与GetReportView中的顶层表头相同，层级加一，treeCode为上级treeCode加本级序号）
        /// </summary>
        private void GetReportView_Recursive(ref List<HybridDictionary> rowDataClassList, ref DataTable dtHead, int parentId, int level, ref int maxLevel, string parentDomId, ref List<HybridDictionary> rowDataColumnDownClass, ref HybridDictionary rowDataColumnDownFormat, ref List<string> needDecryptColumnNames)
        {
            // Children of parentId come from the header table loaded once by GetReportView, sorted
            // by SortOrder, so no query runs per level.
            DataRow[] drs = dtHead.Select("ParentID=" + parentId, "SortOrder asc");
            // A leaf header returns before level is raised, so maxLevel grows only when a node
            // actually has children.
            if (drs.Length == 0) return;
            // level is a value parameter, so the increment is local to this call and all siblings
            // share the same level: a top header passes 1 and its children get 2.
            level++;
            // Example: a top header with a child that has its own child drives maxLevel from 1 to
            // 3.
            if (level > maxLevel) maxLevel = level;
            // Positions restart at 1 for each parent, so siblings are numbered 001, 002 under
            // their parent's code.
            var i = 1;
            foreach (DataRow dr in drs)
            {
                var id = Convert.ToInt32(dr["ID"]);
                // Under parent code "001" the third child becomes "001003".
                string domId = parentDomId + i.ToString("000");
                var columnId = Convert.ToInt32(dr["ColumnID"]);
                var isLeaf = columnId > 0;
                HybridDictionary rowData = new HybridDictionary();
                rowData.Add("id", domId);
                rowData.Add("isleaf", isLeaf ? "Y" : "N");
                rowData.Add("level", level);
                rowData.Add("name", dr["HeadName"].ToString());
                rowData.Add("headDesc", dr["HeadDesc"].ToString());
                rowData.Add("cssstyle", "");
                if (isLeaf)
                {
                    rowData.Add("reportColumnName", dr["ColumnName"].ToString().ToLower());
                    rowData.Add("reportColumnType", dr["DataType"].ToString());
                    var classString = new StringBuilder();
                    // Same three class columns in the same order as at the top level, so a column
                    // gets the same class string at any depth.
                    foreach (string cssColumn in new string[] { "AlignType", "BgColor", "WidthType" })
                    {
                        if (!string.IsNullOrWhiteSpace(dr[cssColumn].ToString()))
                        {
                            classString.Append(" " + dr[cssColumn].ToString());
                        }
                    }
                    // The entry is built only for a non-blank class string, giving the same
                    // columntr content as the top-level code.
                    if (!string.IsNullOrWhiteSpace(classString.ToString()))
                    {
                        HybridDictionary dic = new HybridDictionary();
                        dic.Add("column", dr["ColumnName"].ToString().ToLower());
                        dic.Add("class", classString.ToString());
                        rowDataColumnDownClass.Add(dic);
                    }
                    if (!string.IsNullOrWhiteSpace(dr["FormatType"].ToString()) && !string.IsNullOrWhiteSpace(dr["FormatParam"].ToString()))
                    {
                        HybridDictionary obj = new HybridDictionary();
                        obj.Add("FormatType", dr["FormatType"].ToString());
                        obj.Add("FormatParam", dr["FormatParam"].ToString());
                        // The format map is shared with the top level, so a column name already
                        // recorded at any depth makes Add throw and ends the whole request in the
                        // catch block.
                        rowDataColumnDownFormat.Add(dr["ColumnName"].ToString().ToLower(), obj);
                    }
                    // Exact "Y" match, with the column name added in its original case as at the
                    // top level.
                    if (dr["NeedDecrypt"].ToString().Equals("Y"))
                    {
                        needDecryptColumnNames.Add(dr["ColumnName"].ToString());
                    }
                }
                // treeCode repeats id, giving the full path from the root in three-character
                // steps.
                rowData.Add("treeCode", domId);
                rowDataClassList.Add(rowData);
                // Depth-first: a child's whole subtree is appended before its next sibling;
                // ParentID links must form a tree, since a cycle would make this recursion never
                // end.
                GetReportView_Recursive(ref rowDataClassList, ref dtHead, id, level, ref maxLevel, domId, ref rowDataColumnDownClass, ref rowDataColumnDownFormat, ref needDecryptColumnNames);
                ++i;
            }
        }
    }
}
