/*
 * Serves Web API endpoints that manage two per-report lists: statistical columns in
 * ZS_Report_CalcColumns and extended data source entries in ZS_REPORT_DATASOURCE_PROC. A third
 * part reads drilling parameters. Each list has a read endpoint, an add-or-update endpoint, a sort
 * endpoint that swaps SortOrder with a neighbour, and a delete endpoint. The read endpoints turn
 * rows into dictionaries keyed by lower-cased column names, and some of them add the tree fields
 * text, icon and state. Data source entries are kept paired with ZS_REPORT_DATASOURCE_PARAM rows
 * by ParamName and reportId, so adding, renaming or deleting an entry touches both tables.
 * Endpoints that call DecryptoParam(p,false) themselves return a HybridDictionary with success,
 * message and data keys, while those marked with the DecryptoParam attribute read p directly and
 * return AlveLix.R.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelnoNor.Core;
using PanSchema.DomainObject;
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
        #region 
        /// <summary>
        /// 报表统计列表
        /// </summary>
        [System.Web.Http.HttpPost]
        public HybridDictionary GetReport_StatisticalColumnList(JObject p)
        {
            // The same dictionary is filled and returned on every path, including the catch block,
            // so callers always get the success and message keys and only a successful call adds
            // data.
            HybridDictionary jsonResult = new HybridDictionary();
            // pubParam is the prefix of every error message, so a failure names the endpoint it
            // came from.
            string pubParam = "ZSReport/GetReport_StatisticalColumnList";
            try
            {
                // p is replaced with what DecryptoParam returns before any key is read, so every
                // lookup below works on that returned object.
                p = DecryptoParam(p,false);
                int reportId = 0;
                int selectedNodeId = 0;
                JToken t_reportId;
                // TryGetValue leaves the token null when the key is absent. reportID is required,
                // but selectedNodeID is optional and stays 0 when missing.
                p.TryGetValue("reportID", out t_reportId);
                JToken t_selectedNodeId;
                p.TryGetValue("selectedNodeID", out t_selectedNodeId);
                if (t_reportId == null)
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, pubParam + ":传递参数不正确。" + p.ToString());
                    return jsonResult;
                }
                // ToObject<int> throws if the token cannot convert. That exception lands in the
                // catch block and its message is returned with the pubParam prefix.
                reportId = t_reportId.ToObject<int>();
                if (t_selectedNodeId != null)
                {
                    selectedNodeId = t_selectedNodeId.ToObject<int>();
                }

                //1、获取报表统计列表
                string sql = @"select  Id, ReportId, Type, ColumnList, UpdateTime, SortOrder
                                from ZS_Report_CalcColumns";
                // reportId is an int, so the text appended to the filter is only digits with an
                // optional minus sign.
                sql += " where ReportID=" + reportId;
                // Sorting by ID after SortOrder keeps rows that share a SortOrder in a fixed
                // order.
                sql += " order by SortOrder,ID";
                // The result rows are read from the first table of the returned DataSet.
                DataSet ds = DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt = ds.Tables[0];
                ArrayList data = new ArrayList();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    HybridDictionary row = new HybridDictionary();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Every column is copied under its lower-cased name, so the client sees
                        // the keys id, reportid, type, columnlist, updatetime and sortorder.
                        row.Add(dc.ColumnName.ToLower(), dt.Rows[i][dc]);
                    }

                    // The indexer "ID" finds the selected column Id because DataColumnCollection
                    // falls back to a case-insensitive match when no exact match exists.
                    int id = Convert.ToInt32(dt.Rows[i]["ID"]);
                    //显示文本 合计(统计)
                    string s_text = "";
                    // Maps the Type code to a display label: all is sum, then max, min, avg
                    // (average) and cnt (count). An unknown code leaves s_text empty, so the text
                    // is just the bracketed column list.
                    if (dt.Rows[i]["Type"].ToString() == "all")
                    {
                        s_text = "求和";
                    }
                    if (dt.Rows[i]["Type"].ToString() == "max")
                    {
                        s_text = "最大值";
                    }
                    if (dt.Rows[i]["Type"].ToString() == "min")
                    {
                        s_text = "最小值";
                    }
                    if (dt.Rows[i]["Type"].ToString() == "avg")
                    {
                        s_text = "平均值";
                    }
                    if (dt.Rows[i]["Type"].ToString() == "cnt")
                    {
                        s_text = "计数";
                    }
                    // ColumnList "-1" is shown as the word for "all". For example, Type "max" with
                    // ColumnList "3,5" gives 最大值(3,5), and Type "all" with "-1" gives 求和(全部).
                    row.Add("text", s_text + "(" + (dt.Rows[i]["ColumnList"].ToString().Equals("-1")?"全部": dt.Rows[i]["ColumnList"].ToString()) + ")");
                    // Every row gets the same fixed icon class string.
                    row.Add("icon", "glyphicon glyphicon-folder-open");

                    // Only the row whose ID equals selectedNodeId gets a state of selected and
                    // expanded. With the default of 0, no row matches unless a row has ID 0.
                    if (selectedNodeId == id)
                    {
                        HybridDictionary state = new HybridDictionary();
                        state.Add("selected", true);
                        state.Add("expanded", true);
                        row.Add("state", state);
                    }
                    data.Add(row);
                }

                // The rows go under the data key, in the order the query returned them.
                jsonResult.Add(JSONResultKeyName_data, data);
                jsonResult.Add(JSONResultKeyName_success, true);
                jsonResult.Add(JSONResultKeyName_message, "");
                return jsonResult;
            }
            catch (Exception e)
            {
                // Any exception, including a failed conversion or a database error, becomes
                // success false with the exception message.
                jsonResult.Add(JSONResultKeyName_success, false);
                jsonResult.Add(JSONResultKeyName_message, pubParam + ":" + e.Message);
                return jsonResult;
            }
        }
        /// <summary>
        /// Runs the same query and builds the same text labels as GetReport_StatisticalColumnList,
        /// but adds no icon or selection state. Parameters arrive through the DecryptoParam
        /// attribute instead of an explicit call.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public AlveLix.R GetReport_StatisticalColumnListNew(JObject p)
        {
            try
            {
                int reportId = 0;
                JToken t_reportId;
                // reportID is not checked here. If the key is missing, t_reportId is null, the
                // ToObject call below throws, and the catch block returns R.Error with that
                // message.
                p.TryGetValue("reportID", out t_reportId);

                reportId = t_reportId.ToObject<int>();

                //1、获取报表统计列表
                string sql = @"select  Id, ReportId, Type, ColumnList, UpdateTime, SortOrder
                                from ZS_Report_CalcColumns";
                sql += " where ReportID=" + reportId;
                sql += " order by SortOrder,ID";
                DataSet ds = DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt = ds.Tables[0];
                ArrayList data = new ArrayList();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    HybridDictionary row = new HybridDictionary();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        row.Add(dc.ColumnName.ToLower(), dt.Rows[i][dc]);
                    }

                    int id = Convert.ToInt32(dt.Rows[i]["ID"]);
                    //显示文本 合计(统计)
                    string s_text = "";
                    if (dt.Rows[i]["Type"].ToString() == "all")
                    {
                        s_text = "求和";
                    }
                    if (dt.Rows[i]["Type"].ToString() == "max")
                    {
                        s_text = "最大值";
                    }
                    if (dt.Rows[i]["Type"].ToString() == "min")
                    {
                        s_text = "最小值";
                    }
                    if (dt.Rows[i]["Type"].ToString() == "avg")
                    {
                        s_text = "平均值";
                    }
                    if (dt.Rows[i]["Type"].ToString() == "cnt")
                    {
                        s_text = "计数";
                    }
                    row.Add("text", s_text + "(" + (dt.Rows[i]["ColumnList"].ToString().Equals("-1") ? "全部" : dt.Rows[i]["ColumnList"].ToString()) + ")");

                    data.Add(row);
                }
                // The row list is put under the key "list" of the success result.
                return AlveLix.R.Success().Put("list", data);
            }
            catch (Exception e)
            {
                // Only the exception message is passed to R.Error; no endpoint prefix is added
                // here.
                return AlveLix.R.Error(e.Message);
            }
        }

        /// <summary>
        /// 新增统计列
        /// </summary>
        [System.Web.Http.HttpPost]
        public HybridDictionary AddOrUpdateReport_StatisticalColumnLis(JObject p)
        {
            // Inserts a statistical column when id is 0 or less, or updates the row with that ID
            // when id is positive.
            HybridDictionary jsonResult = new HybridDictionary();
            string pubParam = "ZSReport/AddOrUpdateReport_StatisticalColumnLis";
            try
            {
                p = DecryptoParam(p,false);

                JToken t_Type;
                p.TryGetValue("Type", out t_Type);

                JToken t_reportID;
                p.TryGetValue("reportID", out t_reportID);

                JToken t_id;
                p.TryGetValue("id", out t_id);

                JToken t_ColumnList;
                p.TryGetValue("ColumnList", out t_ColumnList);
                // Type is not among the checked keys. If it is missing, t_Type.ToObject throws
                // below and the catch block reports the failure.
                if (t_reportID == null || t_id == null || t_ColumnList == null)
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, pubParam + ":传递参数不正确。" + p.ToString());
                    return jsonResult;
                }
                int reportID = t_reportID.ToObject<int>();
                int id = t_id.ToObject<int>();
                string type = t_Type.ToObject<string>();
                string columnList = t_ColumnList.ToObject<string>();

                // The timestamp is SQL function text placed into the statement rather than a value
                // from the app server: sysdate on Oracle, GETDATE() otherwise.
                string sql_date_time = "GETDATE()";
                if (SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                {
                    sql_date_time = "sysdate";
                }

                StringBuilder _sqlexp = new StringBuilder();
                if (id <= 0)
                {
                    // The new ID is taken from DBFunction.GetSequence for this table before the
                    // insert and is written to the ID column explicitly.
                    decimal iid = DBFunction.GetSequence("ZS_Report_CalcColumns");
                    int sortorder = 0;
                    //2、获取查询的SQL

                    string sql_sel_order = "select coalesce(max(SortOrder),0)+1 from ZS_Report_CalcColumns where ReportID={0}";
                    object o_sel = DBFunction.ExecuteScalar(CommandType.Text, string.Format(sql_sel_order, reportID));
                    sortorder = Convert.ToInt32(o_sel);

                    // Type and ColumnList go through EscapeSqlLiteral, so O'Brien is written as
                    // O''Brien. Title is set to a single space, and reportID is quoted even though
                    // it is an int.
                    _sqlexp.AppendFormat(@"Insert into ZS_Report_CalcColumns ( ReportId, Type, ColumnList, UpdateTime, SortOrder,ID,Title)
                          values('{0}','{1}','{2}',{3},{4},{5},' ');", reportID, EscapeSqlLiteral(type), EscapeSqlLiteral(columnList), sql_date_time, sortorder, iid);
                }
                else
                {
                    // The update matches on ID alone and leaves SortOrder and ReportId unchanged.
                    // Note the placeholder order: {2} is id and {3} is the date function.
                    _sqlexp.AppendFormat(@"Update ZS_Report_CalcColumns
                        set Type='{0}', ColumnList ='{1}',UpdateTime = {3}  where ID='{2}';", EscapeSqlLiteral(type), EscapeSqlLiteral(columnList), id, sql_date_time);
                }

                // Both branches above append a statement, so the batch always runs.
                if (_sqlexp.Length > 0)
                {
                    // The statements end with ';' and are passed through FormatBatchSQLByDBType as
                    // a batch before execution.
                    DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(_sqlexp));
                }
                jsonResult.Add(JSONResultKeyName_success, true);
                jsonResult.Add(JSONResultKeyName_message, "");
                return jsonResult;
            }
            catch (Exception e)
            {
                jsonResult.Add(JSONResultKeyName_success, false);
                jsonResult.Add(JSONResultKeyName_message, pubParam + ":" + e.Message);
                return jsonResult;
            }
        }

        /// <summary>
        /// 统计列排序
        /// </summary>
        [System.Web.Http.HttpPost]
        public HybridDictionary SortZS_Report_StatisticalColumnLis(JObject p)
        {
            // Moves one statistical column up or down by swapping its SortOrder with its neighbour
            // in the chosen direction.
            HybridDictionary jsonResult = new HybridDictionary();
            string pubParam = "ZSReport/SortZS_Report_StatisticalColumnLis";
            try
            {
                p = DecryptoParam(p,false);

                JToken t_reportID;
                p.TryGetValue("reportID", out t_reportID);

                JToken t_headID;
                p.TryGetValue("headID", out t_headID);

                JToken t_doUp;
                p.TryGetValue("doUp", out t_doUp);
                if (t_reportID == null || t_headID == null || t_doUp == null)
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, pubParam + ":传递参数不正确。" + p.ToString());
                    return jsonResult;
                }
                int reportID = t_reportID.ToObject<int>();
                int headID = t_headID.ToObject<int>();
                bool doUp = t_doUp.ToObject<bool>();

                StringBuilder _sqlexp = new StringBuilder();
                bool isok = false;
                //2、获取查询的SQL
                string sql_sel = @"select ID,SortOrder from ZS_Report_CalcColumns where ReportID={0}  order by SortOrder " + (doUp ? "desc" : "asc");
                DataSet ds = DBFunction.DataSetCreate(CommandType.Text, string.Format(sql_sel, reportID));
                int cur_id = headID;
                int cur_order = 1;
                int rel_id = -1;
                int rel_order = 1;
                // An empty result skips the loop, leaves isok false and returns the message for
                // "already first" or "already last".
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = ds.Tables[0].Rows[i];
                        int id = Convert.ToInt32(dr["ID"]);
                        // Only the row matching headID triggers a swap, and only with the row that
                        // follows it in the ordered result.
                        if (id == headID)
                        {
                            cur_order = Convert.ToInt32(dr["SortOrder"]);
                            // When the head is the final row in this order, meaning the top when
                            // moving up or the bottom when moving down, no swap happens.
                            if ((i + 1) < ds.Tables[0].Rows.Count)
                            {
                                DataRow dr_new = ds.Tables[0].Rows[i + 1];
                                rel_id = Convert.ToInt32(dr_new["ID"]);
                                rel_order = Convert.ToInt32(dr_new["SortOrder"]);
                                StringBuilder _sqlexp_new = new StringBuilder();
                                // The two SortOrders are exchanged. Moving A (2) down past B (3)
                                // runs "A=3" then "B=2". Moving up with rows read as 3, 2, 1, the
                                // head at 2 swaps with the row at 1.
                                _sqlexp_new.AppendFormat(@"Update ZS_Report_CalcColumns set SortOrder={0} where ID={1};", rel_order, cur_id);
                                _sqlexp_new.AppendFormat(@"Update ZS_Report_CalcColumns set SortOrder={0} where ID={1};", cur_order, rel_id);

                                if (_sqlexp_new.Length > 0)
                                {
                                    DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(_sqlexp_new));
                                    isok = true;
                                }
                            }
                        }
                    }
                }

                // isok is also false when headID is not in this report, and that case gets the
                // same first/last message.
                if (isok)
                {
                    jsonResult.Add(JSONResultKeyName_success, true);
                    jsonResult.Add(JSONResultKeyName_message, "已调整排序！");
                }
                else
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, "已经是 " + (doUp ? "第一个" : "最后一个") + "节点，未进行排序调整！");
                }
                return jsonResult;
            }
            catch (Exception e)
            {
                jsonResult.Add(JSONResultKeyName_success, false);
                jsonResult.Add(JSONResultKeyName_message, pubParam + ":" + e.Message);
                return jsonResult;
            }
        }

        /// <summary>
        /// 删除统计列
        /// </summary>
        [System.Web.Http.HttpPost]
        public HybridDictionary DeleteReportStatisticalColumnList(JObject p)
        {
            // Deletes the statistical columns whose IDs are listed in headIDs, limited to the
            // given report.
            HybridDictionary jsonResult = new HybridDictionary();
            string pubParam = "ZSReport/DeleteReportStatisticalColumnList";
            try
            {
                p = DecryptoParam(p,false);

                int reportId = 0;
                JToken t_reportId;
                p.TryGetValue("reportID", out t_reportId);

                JToken t_headIDs;
                p.TryGetValue("headIDs", out t_headIDs);

                if (t_reportId == null || t_headIDs == null)
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, pubParam + ":传递参数不正确。" + p.ToString());
                    return jsonResult;
                }
                reportId = t_reportId.ToObject<int>();
                // headIDs must be a JSON array of integers. [4,7] becomes "ID in(4,7)", while an
                // empty array produces "in()", which the database rejects, and that error comes
                // back through the catch block.
                List<int> headIds = t_headIDs.ToObject<List<int>>();

                StringBuilder _sqlexp = new StringBuilder();
                // ReportID in the WHERE clause limits the delete to rows of this report, even if
                // other IDs are listed.
                _sqlexp.AppendFormat(@"delete from ZS_Report_CalcColumns where ID in({0}) and ReportID={1};", string.Join(",", headIds), reportId);

                if (_sqlexp.Length > 0)
                {
                    DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(_sqlexp));
                }

                jsonResult.Add(JSONResultKeyName_success, true);
                jsonResult.Add(JSONResultKeyName_message, "");
                return jsonResult;
            }
            catch (Exception e)
            {
                jsonResult.Add(JSONResultKeyName_success, false);
                jsonResult.Add(JSONResultKeyName_message, pubParam + ":" + e.Message);
                return jsonResult;
            }
        }


        /// <summary>
        /// 新增扩展数据源列表
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public AlveLix.R AddOrUpdateReport_DataSourceProjObjList(JObject p)
        {
            // Adds or renames an extended data source entry and keeps its paired
            // ZS_REPORT_DATASOURCE_PARAM row in step by name.
            string pubParam = "ZSReport/AddOrUpdateReport_DataSourceProjObjList";
            try
            {
                // The keys here are upper-case (TYPE, REPORTID, ID, NAME), unlike the camel-case
                // keys the other endpoints read.
                _ = p.TryGetValue("TYPE", out JToken t_Type);
                _ = p.TryGetValue("REPORTID", out JToken t_reportId);
                _ = p.TryGetValue("ID", out JToken t_id);
                _ = p.TryGetValue("NAME", out JToken t_name);
                if (t_Type == null || t_reportId == null || t_id == null || t_name == null)
                {
                    // A missing parameter still returns R.Success(). Failure is signalled only by
                    // the success key put into it as false, so callers must read that key.
                    return AlveLix.R.Success()
                        .Put(JSONResultKeyName_success, false)
                        .Put(JSONResultKeyName_message, pubParam + ":传递参数不正确。" + p.ToString());
                }
                string type = t_Type.ToString();
                int reportId = Convert.ToInt32(t_reportId);
                int id = Convert.ToInt32(t_id);
                string name = t_name.ToString();

                string sql_date_time = "GETDATE()";
                if (SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                {
                    sql_date_time = "sysdate";
                }

                // A name must be unique within the report, but the row being edited is excluded by
                // "id <>". On insert, id is 0 or less, so every existing row counts, while
                // renaming row 5 to its own name passes.
                object ocount = DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from ZS_REPORT_DATASOURCE_PROC where ReportID=" + reportId + " and name='" + EscapeSqlLiteral(name) + "' and id <>" + id);
                if (ocount.ToString() != "0")
                {
                    return AlveLix.R.Success().Put(JSONResultKeyName_success, false)
                        .Put(JSONResultKeyName_message, "已存在参数名称");
                }

                StringBuilder _sqlexp = new StringBuilder();
                if (id <= 0)
                {
                    // The new ID comes from the sequence for ZS_REPORT_DATASOURCE_PROC and is
                    // written explicitly in the insert.
                    decimal iid = DBFunction.GetSequence("ZS_REPORT_DATASOURCE_PROC");
                    int sortorder = 0;
                    //2、获取查询的SQL
                    string sql_sel_order = "select coalesce(max(SortOrder),0)+1 from ZS_REPORT_DATASOURCE_PROC where ReportID={0}";
                    object o_sel = DBFunction.ExecuteScalar(CommandType.Text, string.Format(sql_sel_order, reportId));
                    sortorder = Convert.ToInt32(o_sel);
                    _sqlexp.AppendFormat(@"Insert into ZS_REPORT_DATASOURCE_PROC ( ID, NAME, TYPE, SORTORDER,UPDATETIME,REPORTID)
                          values({0},'{1}','{2}',{3},{4},{5});", iid, EscapeSqlLiteral(name), EscapeSqlLiteral(type), sortorder, sql_date_time, reportId);
                    // Each new entry gets a parameter row with the same name, Type 1, DataType set
                    // to the entry type and Attribute "UserId". It is inserted right away, in a
                    // separate call, before the PROC insert batch at the end runs.
                    ZS_REPORT_DATASOURCE_PARAM zS_REPORT_DATASOURCE_PARAM = new ZS_REPORT_DATASOURCE_PARAM
                    {
                        ParamName = name,
                        ReportID = reportId,
                        UpdateTime = DateTime.Now,
                        Type = 1,
                        DataType = type,
                        Attribute = "UserId"
                    };
                    DBFunction.Insert(zS_REPORT_DATASOURCE_PARAM);
                }
                else
                {
                    // The stored name is read first because the param rows are matched by the old
                    // name. This must happen before the batch below writes the new name into the
                    // PROC row.
                    object oOld = DBFunction.ExecuteScalar(CommandType.Text, "select name from ZS_REPORT_DATASOURCE_PROC where id=" + id);
                    // If no param row has the old name, a new one is inserted under the new name.
                    // Otherwise every matching row of this report is renamed and retyped.
                    object oOlds = DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from ZS_REPORT_DATASOURCE_PARAM where ParamName='" + EscapeSqlLiteral(oOld.ToString()) + "' and reportId=" + reportId);
                    if (oOlds.ToString() == "0")
                    {
                        ZS_REPORT_DATASOURCE_PARAM zS_REPORT_DATASOURCE_PARAM = new ZS_REPORT_DATASOURCE_PARAM
                        {
                            ParamName = name,
                            ReportID = reportId,
                            UpdateTime = DateTime.Now,
                            Type = 1,
                            DataType = type,
                            Attribute = "UserId"
                        };
                        DBFunction.Insert(zS_REPORT_DATASOURCE_PARAM);
                    }
                    else
                    {
                        DBFunction.ExecuteNonQuery(CommandType.Text, "update ZS_REPORT_DATASOURCE_PARAM set ParamName='" + EscapeSqlLiteral(name) + "',DataType='" + EscapeSqlLiteral(type) + "' where ParamName='" + EscapeSqlLiteral(oOld.ToString()) + "' and reportId=" + reportId);
                    }
                    // The update matches on ID and rewrites Type, NAME and UpdateTime. SortOrder
                    // is untouched.
                    _sqlexp.AppendFormat(@"Update ZS_REPORT_DATASOURCE_PROC
                        set Type='{0}', NAME ='{1}',UpdateTime = {3} where ID={2};", EscapeSqlLiteral(type), EscapeSqlLiteral(name), id, sql_date_time);
                }

                if (_sqlexp.Length > 0)
                {
                    DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(_sqlexp));
                }
                return AlveLix.R.Success().Put(JSONResultKeyName_success, true);
            }
            catch (Exception e)
            {
                // Exceptions also return R.Success() with the success key set to false and the
                // prefixed message.
                return AlveLix.R.Success()
                    .Put(JSONResultKeyName_success, false)
                    .Put(JSONResultKeyName_message, pubParam + ":" + e.Message);
            }
        }
        /// <summary>
        /// 扩展数据源列表
        /// </summary>
        [System.Web.Http.HttpPost]
        public HybridDictionary GetReport_DatasourceProcList(JObject p)
        {
            // Returns a report's extended data source entries as tree-node rows, in the same way
            // as the statistical column list.
            HybridDictionary jsonResult = new HybridDictionary();
            string pubParam = "ZSReport/GetReport_DatasourceProcList";
            try
            {
                p = DecryptoParam(p,false);
                int reportId = 0;
                int selectedNodeId = 0;
                JToken t_reportId;
                p.TryGetValue("reportID", out t_reportId);
                JToken t_selectedNodeId;
                p.TryGetValue("selectedNodeID", out t_selectedNodeId);
                // reportID is required. selectedNodeID only decides which row gets a selection
                // state.
                if (t_reportId == null)
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, pubParam + ":传递参数不正确。" + p.ToString());
                    return jsonResult;
                }
                reportId = t_reportId.ToObject<int>();
                if (t_selectedNodeId != null)
                {
                    selectedNodeId = t_selectedNodeId.ToObject<int>();
                }

                //1、获取扩展数据源列表
                string sql = @"select ID, NAME, TYPE, SORTORDER,UPDATETIME,REPORTID from ZS_REPORT_DATASOURCE_PROC";
                sql += " where REPORTID=" + reportId;
                sql += " order by SORTORDER,ID";
                DataSet ds = DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt = ds.Tables[0];
                ArrayList data = new ArrayList();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    HybridDictionary row = new HybridDictionary();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        row.Add(dc.ColumnName.ToLower(), dt.Rows[i][dc]);
                        // The name column is also copied under "text", so each row carries both
                        // name and text with the same value.
                        if (dc.ColumnName.ToLower().Equals("name"))
                        {
                            row.Add("text", dt.Rows[i][dc]);
                        }
                    }
                    int id = Convert.ToInt32(dt.Rows[i]["ID"]);

                    row.Add("icon", "glyphicon glyphicon-folder-open");

                    // The row whose ID matches selectedNodeId is marked selected and expanded.
                    // With the default 0, normally no row is marked.
                    if (selectedNodeId == id)
                    {
                        HybridDictionary state = new HybridDictionary();
                        state.Add("selected", true);
                        state.Add("expanded", true);
                        row.Add("state", state);
                    }
                    data.Add(row);
                }

                jsonResult.Add(JSONResultKeyName_data, data);
                jsonResult.Add(JSONResultKeyName_success, true);
                jsonResult.Add(JSONResultKeyName_message, "");
                return jsonResult;
            }
            catch (Exception e)
            {
                jsonResult.Add(JSONResultKeyName_success, false);
                jsonResult.Add(JSONResultKeyName_message, pubParam + ":" + e.Message);
                return jsonResult;
            }
        }
        /// <summary>
        /// Runs the same query as GetReport_DatasourceProcList but returns the raw table converted
        /// by DataTableToClient, with no text, icon or state fields.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public AlveLix.R GetReport_DatasourceProcListNew(JObject p)
        {
            HybridDictionary jsonResult = new HybridDictionary();
            // pubParam reuses the older endpoint's path, so error messages from here name
            // GetReport_DatasourceProcList.
            string pubParam = "ZSReport/GetReport_DatasourceProcList";
            try
            {
                int reportId = 0;
                _ = p.TryGetValue("reportID", out JToken t_reportId);
                if (t_reportId == null)
                {
                    // A missing reportID returns R.Error, not a Success result with success false
                    // as the add and delete endpoints do.
                    return AlveLix.R.Error(pubParam + ":传递参数不正确。" + p.ToString());
                }

                reportId = t_reportId.ToObject<int>();

                //1、获取扩展数据源列表
                string sql = @"select ID, NAME, TYPE, SORTORDER,UPDATETIME,REPORTID from ZS_REPORT_DATASOURCE_PROC";
                sql += " where REPORTID=" + reportId;
                sql += " order by SORTORDER,ID";
                DataSet ds = DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt = ds.Tables[0];

                // The table is passed through DataTableToClient, and that result becomes the
                // payload of R.Success.
                return AlveLix.R.Success(DataTableToClient(dt));
            }
            catch (Exception e)
            {
                return AlveLix.R.Error(pubParam + ":" + e.Message);
            }
        }

        /// <summary>
        /// 删除扩展数据源
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public AlveLix.R DeleteReportDataSourceProcObjList(JObject p)
        {
            // Deletes one extended data source entry and the parameter rows that share its name in
            // the same report.
            string pubParam = "ZSReport/DeleteReportDataSourceProcObjList";
            try
            {
                // GetValue returns null for an absent key, so ToString throws. reportID, id and
                // name are therefore all required, and a missing one is reported through the catch
                // block.
                string reportId = p.GetValue("reportID").ToString();

                string id = p.GetValue("id").ToString();
                string name = p.GetValue("name").ToString();

                // id is parsed with Convert.ToInt64 before it is concatenated, so a non-numeric
                // value throws a FormatException before this delete runs.
                DBFunction.ExecuteNonQuery(CommandType.Text, "delete from ZS_REPORT_DATASOURCE_PROC where ID =" + Convert.ToInt64(id));
                // The paired parameter rows are found by the name the caller sends, not by reading
                // the stored name of the deleted entry.
                DBFunction.ExecuteNonQuery(CommandType.Text, "delete from ZS_REPORT_DATASOURCE_PARAM where ParamName ='" + EscapeSqlLiteral(name) + "' and reportId=" + Convert.ToInt64(reportId));

                return AlveLix.R.Success().Put(JSONResultKeyName_success, true);
            }
            catch (Exception e)
            {
                // Failures return R.Success() with the success key set to false, the same as in
                // AddOrUpdateReport_DataSourceProjObjList.
                return AlveLix.R.Success().Put(JSONResultKeyName_success, false).Put(JSONResultKeyName_message, pubParam + ":" + e.Message);
            }
        }

        /// <summary>
        /// 扩展数据源排序
        /// </summary>
        [System.Web.Http.HttpPost]
        public HybridDictionary SortZS_Report_DataSourceProjObjLis(JObject p)
        {
            // Uses the same neighbour-swap algorithm as SortZS_Report_StatisticalColumnLis,
            // applied to ZS_REPORT_DATASOURCE_PROC.
            HybridDictionary jsonResult = new HybridDictionary();
            string pubParam = "ZSReport/SortZS_Report_DataSourceProjObjLis";
            try
            {
                p = DecryptoParam(p,false);

                JToken t_reportId;
                p.TryGetValue("reportID", out t_reportId);

                JToken t_headID;
                p.TryGetValue("headID", out t_headID);

                JToken t_doUp;
                p.TryGetValue("doUp", out t_doUp);
                if (t_reportId == null || t_headID == null || t_doUp == null)
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, pubParam + ":传递参数不正确。" + p.ToString());
                    return jsonResult;
                }
                int reportId = t_reportId.ToObject<int>();
                int headID = t_headID.ToObject<int>();
                bool doUp = t_doUp.ToObject<bool>();

                StringBuilder _sqlexp = new StringBuilder();
                bool isok = false;
                //2、获取查询的SQL
                string sql_sel = @"select ID,SortOrder from ZS_REPORT_DATASOURCE_PROC where ReportID={0}  order by SortOrder " + (doUp ? "desc" : "asc");
                DataSet ds = DBFunction.DataSetCreate(CommandType.Text, string.Format(sql_sel, reportId));
                int cur_id = headID;
                int cur_order = 1;
                int rel_id = -1;
                int rel_order = 1;
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        DataRow dr = ds.Tables[0].Rows[i];
                        int id = Convert.ToInt32(dr["ID"]);
                        if (id == headID)
                        {
                            cur_order = Convert.ToInt32(dr["SortOrder"]);
                            // When the head is the last row in this order, nothing is swapped, and
                            // the reply says it is already the first or last node.
                            if ((i + 1) < ds.Tables[0].Rows.Count)
                            {
                                DataRow dr_new = ds.Tables[0].Rows[i + 1];
                                rel_id = Convert.ToInt32(dr_new["ID"]);
                                rel_order = Convert.ToInt32(dr_new["SortOrder"]);
                                StringBuilder _sqlexp_new = new StringBuilder();
                                // Swapping SortOrders 4 and 6 runs "head=6" then "neighbour=4". If
                                // both rows share a SortOrder, the swap leaves the order
                                // unchanged.
                                _sqlexp_new.AppendFormat(@"Update ZS_REPORT_DATASOURCE_PROC set SortOrder={0} where ID={1};", rel_order, cur_id);
                                _sqlexp_new.AppendFormat(@"Update ZS_REPORT_DATASOURCE_PROC set SortOrder={0} where ID={1};", cur_order, rel_id);

                                if (_sqlexp_new.Length > 0)
                                {
                                    DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(_sqlexp_new));
                                    isok = true;
                                }
                            }
                        }
                    }
                }

                if (isok)
                {
                    jsonResult.Add(JSONResultKeyName_success, true);
                    jsonResult.Add(JSONResultKeyName_message, "已调整排序！");
                }
                else
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, "已经是 " + (doUp ? "第一个" : "最后一个") + "节点，未进行排序调整！");
                }
                return jsonResult;
            }
            catch (Exception e)
            {
                jsonResult.Add(JSONResultKeyName_success, false);
                jsonResult.Add(JSONResultKeyName_message, pubParam + ":" + e.Message);
                return jsonResult;
            }
        }
        #endregion
        /// <summary>
        /// 扩展式数据源设置参数-反向联动
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public HybridDictionary GetReport_Drilling_Param(JObject p)
        {
            // Lists the child report's drilling parameters together with any mapping already saved
            // for one parent report and drilling column.
            HybridDictionary jsonResult = new HybridDictionary();
            string pubParam = "ZSReport/GetReport_Drilling_Param";
            try
            {
                p = DecryptoParam(p,false);
                int reportId = 0;
                string col = "";
                JToken t_reportId;
                p.TryGetValue("ChildReportId", out t_reportId);
                JToken t_DrillingColumn;
                p.TryGetValue("DrillingColumn", out t_DrillingColumn);
                JToken t_ParentReportId;
                p.TryGetValue("ParentReportId", out t_ParentReportId);
                // ChildReportId, DrillingColumn and ParentReportId are all required. ChildReportId
                // is read into reportId.
                if (t_reportId == null || t_DrillingColumn == null || t_ParentReportId == null)
                {
                    jsonResult.Add(JSONResultKeyName_success, false);
                    jsonResult.Add(JSONResultKeyName_message, pubParam + ":传递参数不正确。" + p.ToString());
                    return jsonResult;
                }
                reportId = t_reportId.ToObject<int>();
                col = t_DrillingColumn.ToObject<string>();

                int parentreportId = t_ParentReportId.ToObject<int>();

                //1、获取钻取参数列表
                string sql = @"SELECT B.Id, A.ReportId,A.DataType, A.ParamName,A.description,B.DrillingColumn,B.ChildParamName,B.ParentColumn
                                FROM ZS_Report_DataSource_Param A
                                LEFT JOIN  ZS_Report_DrillingParams B
                                ON A.ParamName = B.ChildParamName AND B.ChildReportId = A.ReportId AND B.ParentReportId = {0} AND B.DrillingColumn = '{2}'
                            WHERE  A.Type = 3 AND A.ReportId = {1} ";
                // Placeholder {0} is the parent report, {1} the child report, and {2} the drilling
                // column, escaped because it sits inside quotes.
                DataSet ds = DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, parentreportId, reportId, EscapeSqlLiteral(col)));
                DataTable dt = ds.Tables[0];
                ArrayList data = new ArrayList();
                // Each row is copied under lower-cased column names only. No text, icon or state
                // fields are added here.
                foreach (DataRow dr in dt.Rows)
                {
                    HybridDictionary row = new HybridDictionary();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        row.Add(dc.ColumnName.ToLower(), dr[dc]);
                    }
                    data.Add(row);
                }

                jsonResult.Add(JSONResultKeyName_data, data);
                jsonResult.Add(JSONResultKeyName_success, true);
                jsonResult.Add(JSONResultKeyName_message, "");
                return jsonResult;
            }
            catch (Exception e)
            {
                jsonResult.Add(JSONResultKeyName_success, false);
                jsonResult.Add(JSONResultKeyName_message, pubParam + ":" + e.Message);
                return jsonResult;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: it's becomes
        /// it''s. Null returns null, which string concatenation and AppendFormat write as empty
        /// text.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
