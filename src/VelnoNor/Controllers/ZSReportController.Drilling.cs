/*
 * Manages drilling links between reports, stored as rows of ZS_Report_DrillingParams, and passes
 * report configuration and data requests through to ZSReport. Each link ties a parent report and
 * one of its columns to a child report parameter and a jump function. Most endpoints first decrypt
 * the incoming JObject, either by calling DecryptoParam or through the DecryptoParam attribute.
 * They then read the required tokens, resolve column ids to names in ZS_Report_DataColumn, and
 * build SQL text by string formatting, picking Oracle or SQL Server syntax from
 * SystemFunction.DBType. The HybridDictionary endpoints return success and message keys (plus data
 * on reads) and turn any exception into that shape, while several of the R endpoints have no
 * try/catch and let exceptions propagate. Private helpers wrap batches in an Oracle block, render
 * dates as SQL literals and call cursor-returning stored procedures.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;
using PanSchema.DomainObject;
using AlveLix;
using AlveLix.DBOperation;
using VelnoNor.Service;
using Oracle.ManagedDataAccess.Client;

namespace VelnoNor.Controllers
{
    public partial class ZSReportController : BaseApiController
    {
        #region 钻取功能方法

        /// <summary>
        /// 钻取到对象单据报表
        /// </summary>
        /// <param name="p"></param>
        [HttpPost]
        public HybridDictionary Drilling_To_Document(JObject p)
        {
            // Replaces the drilling link of one parent report column with two placeholder rows
            // that point to no child report (ChildReportId 0) and use the jumpLink function, one
            // for the {docId} parameter and one for {docType}. GetReport_Drilling_Param_ForEdit
            // returns these same two parameter names when it is asked for child report 0.
            HybridDictionary RESResult = new HybridDictionary();
            string _Context = "ZSReport/Drilling_To_Document";
            try
            {
                // p is reassigned with the decrypted result, so all lookups below read that object
                // rather than the raw request body.
                p = DecryptoParam(p, false);
                int ParentReportId = 0;
                int DrillingColumnId = 0;
                JToken ParentReportId2;
                p.TryGetValue("ParentReportId", out ParentReportId2);
                JToken DrillingColumnId2;
                p.TryGetValue("DrillingColumnId", out DrillingColumnId2);

                // Only absence is checked here; a token that is present but not an integer makes
                // ToObject<int> throw, and the catch turns that into a failure response.
                if (ParentReportId2 == null || DrillingColumnId2 == null)
                {
                    RESResult.Add(JSONResultKeyName_success, false);
                    RESResult.Add(JSONResultKeyName_message, _Context + ":传递参数不正确。" + p.ToString());
                    return RESResult;
                }
                ParentReportId = ParentReportId2.ToObject<int>();
                DrillingColumnId = DrillingColumnId2.ToObject<int>();

                //存在钻取参数 直接更新关系就好
                string DrillingColumn = "";
                // The id is an int, so it is formatted in as a plain number. If no column row
                // matches, DrillingColumn stays empty and both rows are still written with an
                // empty column name.
                string ColumnSQL = string.Format(" select ColumnName from ZS_Report_DataColumn where id = {0} ", DrillingColumnId);
                DataSet ColumnSet = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, ColumnSQL);
                DataTable colummDT = ColumnSet.Tables[0];
                if (colummDT.Rows.Count > 0)
                {
                    DrillingColumn = colummDT.Rows[0][0].ToString();

                }
                // Two ids are drawn from the same sequence because the batch inserts two rows, and
                // each row needs its own ID value ({5} and {6} in the template).
                decimal ID = RunServerFunctionObject.DBFunction.GetSequence("ZS_Report_DrillingParams");
                decimal ID2 = RunServerFunctionObject.DBFunction.GetSequence("ZS_Report_DrillingParams");
                string updateTimeSql = "";
                // Only the current-time function differs between the databases here; it is
                // concatenated into the template before formatting, so it is never a placeholder.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    updateTimeSql = "sysdate";
                }
                else
                {
                    updateTimeSql = "getdate()";
                }
                // The delete runs first so that repeating this call for the same parent report and
                // column replaces the pair instead of adding duplicates. Placeholders: {0} parent
                // report, {1} drilling column id, {2} column name, {3} and {4} child parameter
                // names, {5} and {6} row ids.
                string deleteSql = @" 
                        DELETE FROM  ZS_Report_DrillingParams
                        WHERE  ParentReportId = '{0}' AND DrillingColumnId = '{1}';
                        INSERT INTO ZS_Report_DrillingParams(ParentReportId, ChildReportId, DrillingColumnId, DrillingColumn, ChildParamName, ParentColumnId, ParentColumn, JumpFunName,ID,UPDATETIME)
                        VALUES('{0}',0,'{1}','{2}','{3}',0,' ','jumpLink',{5}," + updateTimeSql + @");
                        INSERT INTO ZS_Report_DrillingParams(ParentReportId, ChildReportId, DrillingColumnId, DrillingColumn, ChildParamName, ParentColumnId, ParentColumn, JumpFunName,ID,UPDATETIME)
                        VALUES('{0}',0,'{1}','{2}','{4}',0,' ','jumpLink',{6}," + updateTimeSql + ");";
                StringBuilder sbSql = new StringBuilder();
                // The texts {docId} and {docType} are passed as format arguments rather than
                // written into the template, because braces written in the template would be read
                // as placeholders; as arguments they come out verbatim. Example: ParentReportId 12
                // and DrillingColumnId 40 yield a delete for 12/40 and two inserts whose
                // ChildParamName values are {docId} and {docType}.
                sbSql.AppendFormat(deleteSql, ParentReportId, DrillingColumnId, DrillingColumn, "{docId}", "{docType}",ID,ID2);
                // On Oracle, FormatBatchSQLByDBType wraps the three statements in begin/end so
                // they run as one block; the returned DataSet is not read.
                DataSet dsResult = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, FormatBatchSQLByDBType(sbSql));
                
                RESResult.Add(JSONResultKeyName_success, true);
                RESResult.Add(JSONResultKeyName_message, "");
                return RESResult;

            }
            catch (Exception exs)
            {
                RESResult.Add(JSONResultKeyName_success, false);
                RESResult.Add(JSONResultKeyName_message, _Context + ":" + exs.Message);
                return RESResult;
            }
        }

        /// <summary>
        /// 获取报表参数详情 包含报表
        /// </summary>
        /// <param name="p"></param>
        [HttpPost]
        public HybridDictionary GetReport_Drilling_Param_ForEdit(JObject p)
        {
            // Builds an editable list of the child report's parameters, each merged with the link
            // row that already binds it for this parent report and drilling column, if there is
            // one. When ChildReportId is 0 the parameters are the two fixed placeholders that
            // Drilling_To_Document writes.
            HybridDictionary RESResult = new HybridDictionary();
            string _Context = "ZSReport/GetReport_Drilling_Param_ForEdit";
            try
            {
                p = DecryptoParam(p, false);

                int ChildReportId = 0;
                int ParentReportId = 0;
                // Despite its name, DrillingColumn holds a column id; the matching column name is
                // looked up below and kept in ParentColumn.
                int DrillingColumn = 0;
                JToken ChildReportId2;
                p.TryGetValue("ChildReportId", out ChildReportId2);
                JToken ParentReportId2;
                p.TryGetValue("ParentReportId", out ParentReportId2);
                JToken DrillingColumn2;
                p.TryGetValue("DrillingColumn", out DrillingColumn2);

                if (ChildReportId2 == null || ParentReportId2 == null || DrillingColumn2 == null)
                {
                    RESResult.Add(JSONResultKeyName_success, false);
                    RESResult.Add(JSONResultKeyName_message, _Context + ":传递参数不正确。" + p.ToString());
                    return RESResult;
                }
                ChildReportId = ChildReportId2.ToObject<int>();
                ParentReportId = ParentReportId2.ToObject<int>();
                DrillingColumn = DrillingColumn2.ToObject<int>();
                //连接父报表
                string ParentColumn = "";
                string ColumnSQL = string.Format(" select ColumnName from ZS_Report_DataColumn where id = {0} ", DrillingColumn);
                DataSet ColumnSet = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(ColumnSQL, ParentReportId, ChildReportId, DrillingColumn));
                DataTable colummDT = ColumnSet.Tables[0];
                // If no column matches, ParentColumn stays empty, and the link query below then
                // matches only rows whose DrillingColumn is empty.
                if (colummDT.Rows.Count > 0)
                {
                    ParentColumn = colummDT.Rows[0][0].ToString();
                }

                string sql = "";
                DataTable ParamDT;
                // Child report 0 stands for a document link, so the parameter rows are synthesized
                // with the same columns that ZS_Report_DataSource_Param returns, and the merge
                // loop below treats both cases the same way.
                if (ChildReportId == 0)
                {
                    // Oracle needs FROM dual and sysdate; SQL Server accepts a SELECT without FROM
                    // and uses GETDATE(). Both forms produce two rows with ids 1 and 2.
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        sql = @"select 1 AS Id, 0 AS ReportId, 'String' AS DataType,3 AS Type, '{docId}' AS ParamName,'' AS  ClassName, '' AS Attribute,sysdate AS   UpdateTime,'' AS  description from dual
                                UNION ALL 
                                select 2 AS  Id, 0 AS ReportId, 'String' AS DataType,3 AS Type, '{docType}' AS ParamName,'' AS  ClassName, '' AS Attribute,sysdate AS   UpdateTime,'' AS  description from dual";
                    }
                    else
                    {
                        sql = @"select 1 AS   Id , 0 AS  ReportId ,'String' AS  DataType ,3 AS  Type , '{docId}' AS  ParamName ,'' AS   ClassName , '' AS  Attribute ,GETDATE() AS    UpdateTime ,'' AS   description
                                UNION ALL 
                                select 2 AS   Id , 0 AS  ReportId , 'String' AS  DataType ,3 AS  Type , '{docType}' AS  ParamName ,'' AS   ClassName , '' AS  Attribute ,GETDATE() AS    UpdateTime ,'' AS   description";
                    }
                    DataSet firDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
                    ParamDT = firDS.Tables[0];
                }
                else
                {
                    // Only parameters of Type 3 are offered as drilling targets, the same Type the
                    // synthesized placeholder rows carry.
                    sql = @"select Id, ReportId,  DataType, Type, ParamName, ClassName, Attribute,UpdateTime, description from ZS_Report_DataSource_Param where Type = 3 AND ReportId ='{0}'";
                    DataSet firDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, ChildReportId));
                    ParamDT = firDS.Tables[0];
                }


                // Existing links are matched on the column name stored in DrillingColumn, not on
                // DrillingColumnId, together with the parent and child report ids.
                string sql2 = string.Format("select id, ParentReportId, ChildReportId, DrillingColumn, ChildParamName, ParentColumn, UpdateTime,DrillingColumnId,ParentColumnId from ZS_Report_DrillingParams where ParentReportId = '{0}' and ChildReportId = '{1}' and DrillingColumn = '{2}'", ParentReportId, ChildReportId, ParentColumn);
                DataSet setreportDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2);
                DataTable reportDT = setreportDS.Tables[0];

                ArrayList listParamDT = new ArrayList();
                // For each parameter, the first link row whose ChildParamName equals the parameter
                // name supplies the parent column and both ids. A parameter with no link keeps an
                // empty parent column, ids of 0 and its own Id.
                for (var i = 0; i < ParamDT.Rows.Count; i++)
                {
                    HybridDictionary hybridDic = new HybridDictionary();
                    string isParentColumnStr = "";
                    int ParentColumnId = 0;
                    int drillingColumnId = 0;
                    // recID starts as the parameter's Id and is replaced by the link row's ID when
                    // a link exists. Example: parameter Id 5 named deptId, linked by row ID 88 to
                    // parent column 31, comes out with id 88 and parentcolumnid 31.
                    int recID = Convert.ToInt32(ParamDT.Rows[i]["Id"]);
                    for (var j = 0; j < reportDT.Rows.Count; j++)
                    {
                        if (ParamDT.Rows[i]["ParamName"].ToString().Equals(reportDT.Rows[j]["ChildParamName"].ToString()))
                        {
                            isParentColumnStr = reportDT.Rows[j]["ParentColumn"].ToString();
                            // The ids are parsed from their text form; a null stored value becomes
                            // an empty string, int.Parse throws on it, and the catch reports a
                            // failure.
                            ParentColumnId = int.Parse(reportDT.Rows[j]["ParentColumnId"].ToString());
                            drillingColumnId = int.Parse(reportDT.Rows[j]["DrillingColumnId"].ToString());
                            recID = Convert.ToInt32(reportDT.Rows[j]["ID"]);
                            break;
                        }
                    }
                    // Keys are fixed lowercase names, so the output is the same whatever casing
                    // the database gives the column names.
                    hybridDic.Add("id", recID);
                    hybridDic.Add("reportid", ParamDT.Rows[i]["ReportId"]);
                    hybridDic.Add("datatype", ParamDT.Rows[i]["DataType"]);
                    hybridDic.Add("type", ParamDT.Rows[i]["Type"]);
                    hybridDic.Add("paramname", ParamDT.Rows[i]["ParamName"]);
                    hybridDic.Add("classname", ParamDT.Rows[i]["ClassName"]);
                    hybridDic.Add("attribute", ParamDT.Rows[i]["Attribute"]);
                    hybridDic.Add("updatetime", ParamDT.Rows[i]["UpdateTime"]);
                    hybridDic.Add("description", ParamDT.Rows[i]["description"]);
                    hybridDic.Add("parentcolumn", isParentColumnStr);
                    hybridDic.Add("drillingcolumnid", drillingColumnId);
                    hybridDic.Add("parentcolumnid", ParentColumnId);
                    listParamDT.Add(hybridDic);
                }

                RESResult.Add(JSONResultKeyName_data, listParamDT);
                RESResult.Add(JSONResultKeyName_success, true);
                RESResult.Add(JSONResultKeyName_message, "");
                return RESResult;

            }
            catch (Exception exs)
            {
                RESResult.Add(JSONResultKeyName_success, false);
                RESResult.Add(JSONResultKeyName_message, _Context + ":" + exs.Message);
                return RESResult;
            }
        }

        /// <summary>
        /// 获取报表钻取参数列表
        /// </summary>
        /// <param name="p"></param>
        [DecryptoParam]
        [HttpPost]
        public R GetReport_Drilling_ParamList(JObject p)
        {
            // The DecryptoParam attribute handles decryption, so p is used directly. JObject
            // lookups are case-sensitive, so this key must be spelled reportID exactly, unlike the
            // ReportId key used by the endpoint below.
            string _Context = "ZSReport/GetReport_Drilling_ParamList";
            try
            {
                int ReportId = 0;
                JToken ReportId2;
                p.TryGetValue("reportID", out ReportId2);

                if (ReportId2 == null)
                {
                    return R.Error(_Context + ":传递参数不正确。" + p.ToString(), null);
                }
                ReportId = ReportId2.ToObject<int>();

                // Both column names are resolved by left joins on ZS_REPORT_DATACOLUMN, so a link
                // whose drilling or parent column id has no matching column is still listed, with
                // a null name.
                string sql = @"select  a.id, a.ChildReportId, a.DrillingColumnID,a.JumpFunName, a.ChildParamName,  a.ParentColumnID,
b.COLUMNNAME as DrillingColumnName,c.COLUMNNAME as ParentColumnName
    from ZS_Report_DrillingParams a 
		left join ZS_REPORT_DATACOLUMN b on a.DRILLINGCOLUMNID=b.id
    left join ZS_REPORT_DATACOLUMN c on a.ParentColumnID=c.id
		where ParentReportId  = {0} ";
                DataSet reportDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, ReportId));
                DataTable reportDT = reportDS.Tables[0];
                return R.Success(DataTableToClient(reportDT));
            }
            catch (Exception ex)
            {
                return R.Error(_Context + ":" + ex.Message, null);
            }
        }

        /// <summary>
        /// 获取报表钻取参数列表
        /// </summary>
        /// <param name="p"></param>
        [HttpPost]
        public HybridDictionary GetReport_Drilling_ParamList_byParentreportIdOnly(JObject p)
        {
            // Returns every link row of one parent report as stored, without resolving column ids
            // to names or filtering by child report.
            HybridDictionary RESResult = new HybridDictionary();
            string _Context = "ZSReport/GetReport_Drilling_ParamList_byParentreportIdOnly";
            try
            {
                p = DecryptoParam(p, false);
                int ReportId = 0;
                JToken ReportId2;
                p.TryGetValue("ReportId", out ReportId2);

                if (ReportId2 == null)
                {
                    RESResult.Add(JSONResultKeyName_success, false);
                    RESResult.Add(JSONResultKeyName_message, _Context + ":传递参数不正确。" + p.ToString());
                    return RESResult;
                }
                ReportId = ReportId2.ToObject<int>();

                string sql = @"select id, ParentReportId, ChildReportId, DrillingColumn, ChildParamName, ParentColumn,JumpFunName, UpdateTime
                from ZS_Report_DrillingParams where ParentReportId = {0} ";
                DataSet reportDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, ReportId));
                DataTable reportDT = reportDS.Tables[0];

                ArrayList reportDTList = new ArrayList();
                foreach (DataRow row in reportDT.Rows)
                {
                    HybridDictionary hybridDic = new HybridDictionary();
                    // Each row becomes a dictionary keyed by the lowercased column name, so
                    // Oracle's uppercase names and SQL Server's as-written names give the same
                    // keys.
                    foreach (DataColumn column in reportDT.Columns)
                    {
                        hybridDic.Add(column.ColumnName.ToLower(), row[column]);
                    }
                    reportDTList.Add(hybridDic);
                }
                RESResult.Add(JSONResultKeyName_data, reportDTList);
                RESResult.Add(JSONResultKeyName_success, true);
                RESResult.Add(JSONResultKeyName_message, "");
                return RESResult;

            }
            catch (Exception exs)
            {
                RESResult.Add(JSONResultKeyName_success, false);
                RESResult.Add(JSONResultKeyName_message, _Context + ":" + exs.Message);
                return RESResult;
            }
        }


        /// <summary>
        /// 更新报表钻取参数
        /// </summary>
        /// <param name="p"></param>
        [HttpPost]
        public HybridDictionary AddOrUpdateDrillingReportParams(JObject p)
        {
            // Upserts the link for one child parameter. It first removes links of the same parent
            // report and drilling column that point to a different child report. It then inserts
            // the row if it is missing and always runs the update afterwards, so an existing row
            // takes the new parent column, ids and jump function.
            HybridDictionary RESResult = new HybridDictionary();
            string _Context = "ZSReport/AddOrUpdateDrillingReportParams";
            try
            {
                p = DecryptoParam(p, false);

                //从JObject对象中获取属性值
                JToken iid;
                p.TryGetValue("id", out iid);
                JToken ChildParamName_;
                p.TryGetValue("ChildParamName", out ChildParamName_);
                JToken ParentColumnId_;
                // The token named ParentColumn carries a column id, and so does DrillingColumn;
                // both are resolved to names below because the SQL keys on the drilling column
                // name.
                p.TryGetValue("ParentColumn", out ParentColumnId_);
                JToken DrillingColumnId_;
                p.TryGetValue("DrillingColumn", out DrillingColumnId_);
                JToken ParentReportId_;
                p.TryGetValue("ParentReportId", out ParentReportId_);
                JToken ChildReportId_;
                p.TryGetValue("ChildReportId", out ChildReportId_);
                JToken jumpFunName_;
                p.TryGetValue("jumpFunName", out jumpFunName_);
                // ChildReportId is the only value left out of this check; when it is absent it
                // becomes 0, the document-link case.
                if (iid == null || ChildParamName_ == null || ParentColumnId_ == null || DrillingColumnId_ == null || ParentReportId_ == null || jumpFunName_ == null)
                {
                    RESResult.Add(JSONResultKeyName_success, false);
                    RESResult.Add(JSONResultKeyName_message, _Context + ":传递参数不正确。" + p.ToString());
                    return RESResult;
                }
                int id = iid.ToObject<int>();
                string ChildParamName = ChildParamName_.ToObject<string>();
                int ParentColumnId = ParentColumnId_.ToObject<int>();
                string ParentColumn = "";
                int DrillingColumn_Id = DrillingColumnId_.ToObject<int>();
                string DrillingColumn = "";
                int ParentReportId = ParentReportId_.ToObject<int>();
                int ChildReportId = ChildReportId_ == null ? 0 : ChildReportId_.ToObject<int>();
                string jumpFunNameStr = jumpFunName_.ToString();
                //--连接父列名
                string parentSql = string.Format("select ColumnName from ZS_Report_DataColumn where ID = {0}", ParentColumnId);
                DataSet parentColumnDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, parentSql);
                DataTable parentColumnDT = parentColumnDS.Tables[0];
                if (parentColumnDT.Rows.Count > 0)
                {
                    ParentColumn = parentColumnDT.Rows[0][0].ToString();
                }
                //--连接钻取列名
                string drillingSql = string.Format("select ColumnName from ZS_Report_DataColumn where ID = {0}", DrillingColumn_Id);
                DataSet setDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, drillingSql);
                DataTable drillingColumnDT = setDS.Tables[0];
                if (drillingColumnDT.Rows.Count > 0)
                {
                    DrillingColumn = drillingColumnDT.Rows[0][0].ToString();
                }

                // An id is drawn even when the row already exists; in that case the insert is
                // skipped and the value goes unused.
                decimal ID = RunServerFunctionObject.DBFunction.GetSequence("ZS_Report_DrillingParams");
                //重复值判断再更新
                string sql = "";
                // Oracle gets a PL/SQL block with a conditional INSERT WHEN ... SELECT FROM dual,
                // and SQL Server gets IF NOT EXISTS / IF EXISTS batches. In both, the update runs
                // after the insert and also matches a row just inserted, rewriting it with the
                // same values.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // Placeholders: {0} parent report, {1} child report, {2} drilling column name,
                    // {3} child parameter, {4} parent column name, {5} drilling column id, {6}
                    // parent column id, {7} new ID, {8} jump function.
                    sql = @"
                        BEGIN
                        DELETE FROM ZS_Report_DrillingParams WHERE ParentReportId ={0} AND DrillingColumn ='{2}' AND ChildReportId <>{1}; 
                        Insert when (not exists(SELECT 1 FROM  ZS_Report_DrillingParams WHERE ParentReportId ={0} AND ChildReportId ={1} AND DrillingColumn = '{2}' AND ChildParamName ='{3}')) then into ZS_Report_DrillingParams (ParentReportId, ChildReportId, DrillingColumn, ChildParamName, ParentColumn, UpdateTime,DrillingColumnId,ParentColumnId,ID,JUMPFUNNAME) select '{0}' ParentReportId,'{1}' ChildReportId,'{2}' DrillingColumn,'{3}' ChildParamName,'{4}' ParentColumn,sysdate UpdateTime,'{5}' DrillingColumnId,'{6}' ParentColumnId,{7} ID,'{8}' JUMPFUNNAME from dual; 
                        Update ZS_Report_DrillingParams SET ParentColumn = '{4}',DrillingColumnId ={5},ParentColumnId ={6},JUMPFUNNAME='{8}' WHERE ParentReportId ={0} AND ChildReportId ={1} AND DrillingColumn = '{2}' AND ChildParamName ='{3}';
                        END;";
                }
                else
                {
                    sql =
                        @" DELETE FROM ZS_Report_DrillingParams WHERE ParentReportId ='{0}' AND DrillingColumn ='{2}' AND ChildReportId <>'{1}' 
                            IF NOT EXISTS (SELECT 1 FROM  ZS_Report_DrillingParams WHERE ParentReportId = '{0}' AND ChildReportId = '{1}' AND DrillingColumn = '{2}' AND ChildParamName ='{3}')  BEGIN
                            Insert into ZS_Report_DrillingParams (ParentReportId, ChildReportId, DrillingColumn, ChildParamName, ParentColumn, UpdateTime,DrillingColumnId,ParentColumnId,ID,JUMPFUNNAME) 
                            values('{0}','{1}','{2}','{3}','{4}',GETDATE(),'{5}','{6}',{7},'{8}'); END
                            IF EXISTS  (SELECT 1 FROM  ZS_Report_DrillingParams WHERE ParentReportId = '{0}' AND ChildReportId = '{1}' AND DrillingColumn = '{2}' AND ChildParamName ='{3}') BEGIN
                            Update ZS_Report_DrillingParams SET ParentColumn = '{4}',DrillingColumnId ='{5}',ParentColumnId ='{6}',JUMPFUNNAME='{8}' WHERE ParentReportId = '{0}' AND ChildReportId = '{1}' AND DrillingColumn = '{2}' AND ChildParamName ='{3}' END ";
                }
                if (sql.Length > 0)
                {
                    // Single quotes are doubled so the two caller-supplied names stay inside their
                    // quoted SQL literals; for example O'Brien becomes O''Brien. The column names
                    // come from the database and are formatted in as read.
                    string safeChildParamName = ChildParamName == null ? null : ChildParamName.Replace("'", "''");
                    string safeJumpFunName = jumpFunNameStr.Replace("'", "''");
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(sql, ParentReportId, ChildReportId, DrillingColumn, safeChildParamName, ParentColumn, DrillingColumn_Id, ParentColumnId, ID, safeJumpFunName));
                }
                RESResult.Add(JSONResultKeyName_success, true);
                RESResult.Add(JSONResultKeyName_message, "");
                return RESResult;

            }
            catch (Exception exs)
            {
                RESResult.Add(JSONResultKeyName_success, false);
                RESResult.Add(JSONResultKeyName_message, _Context + ":" + exs.Message);
                return RESResult;
            }
        }

        /// <summary>
        /// 保存钻取参数
        /// </summary>
        /// <param name="p"></param>
        [HttpPost]
        [DecryptoParam]
        public R SaveDrillingReportParams(JObject p)
        {
            // The attribute handles decryption. GetValue returns null for a missing key, so
            // ToString throws, and with no try/catch here that exception leaves the action.
            var JumpFunName= p.GetValue("JumpFunName").ToString();
            var ChildReportID = p.GetValue("ChildReportID").ToString();
            var DrillingColumnID = p.GetValue("DrillingColumnID").ToString();
            var DrillingColumn = p.GetValue("DrillingColumn").ToString();
            var ParentReportID = p.GetValue("ParentReportID").ToString();
            //从列表中获取列列表
            JToken alist = p.GetValue("list");

            // list is expected to be an array of objects, each with ChildParamName and
            // ParentColumnID; an empty array leaves only the delete to run.
            List<JToken> tokens = alist.ToList();
            // The delete and all inserts run in the one callback handed to ExecTx, which returns
            // true after the last row is inserted.
            RunServerFunctionObject.DBFunction.ExecTx(((objArgs) =>
            {
                // Removing every existing row for this parent report and drilling column first
                // makes the list the complete new set of links. Example: a save with three
                // parameters followed by a save with two leaves two rows.
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format("delete FROM ZS_Report_DrillingParams  WHERE ParentReportID ={0} AND DrillingColumnID ={1}", decimal.Parse(ParentReportID), decimal.Parse(DrillingColumnID)));
                foreach (var param in tokens)
                {
                    var ChildParamName = param["ChildParamName"].ToString();
                    var ParentColumnID = param["ParentColumnID"].ToString();
                    string ParentColumn = "";
                    // decimal.Parse makes the id numeric before it is formatted in; non-numeric
                    // text throws inside the callback before any query runs for that entry.
                    string ColumnSQL = string.Format("select ColumnName from ZS_Report_DataColumn where ID = {0}", decimal.Parse(ParentColumnID));
                    DataSet ColumnSet = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, ColumnSQL);
                    DataTable colummDT = ColumnSet.Tables[0];
                    if (colummDT.Rows.Count > 0)
                    {
                        ParentColumn = colummDT.Rows[0][0].ToString();
                    }

                    ZS_REPORT_DRILLINGPARAMS cDO = new ZS_REPORT_DRILLINGPARAMS();
                    cDO.DrillingColumnID = decimal.Parse(DrillingColumnID);
                    // The drilling column name is taken from the request as sent, while
                    // ParentColumn comes from the lookup above.
                    cDO.DrillingColumn = DrillingColumn;
                    cDO.ParentColumn = ParentColumn;
                    cDO.ParentColumnID = decimal.Parse(ParentColumnID);
                    cDO.ChildParamName = ChildParamName;
                    cDO.ChildReportID = decimal.Parse(ChildReportID);
                    cDO.ParentReportID = decimal.Parse(ParentReportID);
                    cDO.JumpFunName = JumpFunName;
                    // UpdateTime uses the web server's clock, whereas the text-SQL methods use the
                    // database's sysdate or GETDATE().
                    cDO.UpdateTime = DateTime.Now;
                    RunServerFunctionObject.DBFunction.Insert(cDO);
                }

                return true;
            }), null);
            return R.Success(true);
        }

        /// <summary>
        /// 删除钻取参数
        /// </summary>
        /// <param name="p"></param>
        [DecryptoParam]
        [HttpPost]
        public R DeleteDrillingReportParams(JObject p)
        {
            // Deletes every link of one parent report and drilling column, matched by
            // DrillingColumnID. Report_DataSourceColumn_Drilling_delete runs the same delete but
            // answers with a HybridDictionary.
            var DrillingColumnID = p.GetValue("DrillingColumnID").ToString();
            var ParentReportID = p.GetValue("ParentReportID").ToString();

            // Both values go through decimal.Parse before formatting; a missing key or non-numeric
            // text throws, and nothing here catches it.
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format("delete FROM ZS_Report_DrillingParams  WHERE ParentReportID ={0} AND DrillingColumnID ={1}", decimal.Parse(ParentReportID), decimal.Parse(DrillingColumnID)));

            return R.Success(true);
        }

        /// <summary>
        /// 取消钻取链接功能
        /// </summary>
        /// <param name="p"></param>
        [HttpPost]
        public HybridDictionary Report_DataSourceColumn_Drilling_delete(JObject p)
        {
            // Removes all links of one report column. This covers both the placeholder rows
            // written by Drilling_To_Document and child-report links, since every such row carries
            // DrillingColumnId.
            HybridDictionary RESResult = new HybridDictionary();
            string _Context = "ZSReport/Report_DataSourceColumn_Drilling_delete";
            try
            {
                p = DecryptoParam(p, false);
                int ParentReportId = 0;
                int DrillingColumnId = 0;
                JToken ParentReportId2;
                p.TryGetValue("ParentReportId", out ParentReportId2);
                JToken DrillingColumnId2;
                p.TryGetValue("DrillingColumnId", out DrillingColumnId2);

                if (ParentReportId2 == null || DrillingColumnId2 == null)
                {
                    RESResult.Add(JSONResultKeyName_success, false);
                    RESResult.Add(JSONResultKeyName_message, _Context + ":传递参数不正确。" + p.ToString());
                    return RESResult;
                }
                ParentReportId = ParentReportId2.ToObject<int>();
                DrillingColumnId = DrillingColumnId2.ToObject<int>();

                string sql =
                    @" DELETE FROM ZS_Report_DrillingParams WHERE ParentReportId ='{0}' AND DrillingColumnId ='{1}' ";
                if (sql.Length > 0)
                {
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(sql, ParentReportId, DrillingColumnId));
                }

                RESResult.Add(JSONResultKeyName_success, true);
                RESResult.Add(JSONResultKeyName_message, "");
                return RESResult;
            }
            catch (Exception exs)
            {
                RESResult.Add(JSONResultKeyName_success, false);
                RESResult.Add(JSONResultKeyName_message, _Context + ":" + exs.Message);
                return RESResult;
            }
        }

        #endregion 钻取功能方法

        #region 兼容

        /// <summary>
        /// On Oracle, puts begin before the builder's text and end; after it, so several
        /// semicolon-terminated statements run as one anonymous PL/SQL block; other databases get
        /// the text unchanged. The caller's StringBuilder is itself modified.
        /// </summary>
        private string FormatBatchSQLByDBType(StringBuilder b)
        {
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                b.Insert(0, "begin \r\n");
                b.AppendLine(" end;");
            }
            return b.ToString();
        }

        /// <summary>
        /// Renders a DateTime as a SQL literal at second precision: on Oracle as a to_date call,
        /// elsewhere as a quoted string. Fractions of a second are dropped, and HH gives a 24-hour
        /// hour, so 9 PM is written as 21.
        /// </summary>
        private string FormatDateTimeSQLByDBType(DateTime t)
        {
            string sql = "";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // The .NET pattern yyyy-MM-dd HH:mm:ss and the Oracle mask YYYY-MM-DD HH24:MI:SS
                // describe the same layout, so to_date reads back the fields ToString wrote.
                sql = "to_date('" + t.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS')";
            }
            else
            {
                sql = "'" + t.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            return sql;
        }

        /// <summary>
        /// 获取带有游标的存储过程，组成游标的sql
        /// </summary>
        /// <param name="reportID"></param>
        /// <returns></returns>
        private DataSet getDataSetForProc(int reportID, string procName)
        {
            // Calls the stored procedure with one parameter per row of zs_report_datasource_proc
            // for the report, in sortorder. Each parameter gets a fixed default (0, an empty
            // string or the current time) rather than a caller value, and the method returns the
            // DataSet the call yields.
            IPanExternalDbParameters parameters = RunServerFunctionObject.DBFunction.CreateParameters();
            DataTable dataSourceProcParams = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format("select * from zs_report_datasource_proc where reportid={0} order by sortorder asc", reportID)).Tables[0];

            foreach (DataRow row in dataSourceProcParams.Rows)
            {
                // TYPE is compared in lowercase, so Number and NUMBER also match. A row whose type
                // is none of number, string or datetime adds no parameter.
                switch (row["TYPE"].ToString().ToLower())
                {
                    case "number":
                        {
                            parameters.Add(row["NAME"].ToString(), DbType.Int32).Value = 0;
                            break;
                        }
                    case "string":
                        {
                            parameters.Add(row["NAME"].ToString(), DbType.String).Value = "";
                            break;
                        }
                    case "datetime":
                        {
                            parameters.Add(row["NAME"].ToString(), DbType.DateTime).Value = DateTime.Now;
                            break;
                        }
                }
            }

            // On Oracle, a RefCursor output parameter named outCursor is appended after the
            // ordered inputs so the procedure's cursor can be read into the DataSet; no extra
            // parameter is added for other databases.
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                parameters.AddOut("outCursor", OracleDbType.RefCursor);
            }
            else
            {

            }
            var reportDS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.StoredProcedure, procName, parameters);
            return reportDS;
        }

        #endregion 兼容



        #region 报表结果

        /// <summary>
        /// 获取报表配置
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        [DecryptoParam]
        public R GetReportConfig(JObject p)
        {
            // A missing ReportId or ReportName makes GetValue return null and ToString throw,
            // which is not caught here.
            string ReportId = p.GetValue("ReportId").ToString();
            string reportName = p.GetValue("ReportName").ToString();
            HybridDictionary result = new HybridDictionary();

            // isPreview starts true and, like ReportId, is passed by ref, so the values returned
            // are the ones left after ZSReport.GetReportConfig, not necessarily the ones sent.
            bool isPreview = true;
            List<VelnoNor.Models.ZSReport.ZSReportDataColumn> columnsList = new List<VelnoNor.Models.ZSReport.ZSReportDataColumn>();
            List<VelnoNor.Models.ZSReport.ZSReportHeadColumn> headsList = new List<VelnoNor.Models.ZSReport.ZSReportHeadColumn>();
            List<VelnoNor.Models.ZSReport.ZSReportRestriction> queryList = new List<VelnoNor.Models.ZSReport.ZSReportRestriction>();
            List<VelnoNor.Models.ZSReport.ZSReportDrillingParams> drillingList = new List<VelnoNor.Models.ZSReport.ZSReportDrillingParams>();
            ArrayList statisticalList = new ArrayList();
            List<HybridDictionary> chartList = new List<HybridDictionary>();
            ZSReport.GetReportConfig(ref ReportId, reportName, RunServerFunctionObject, ref isPreview, ref columnsList, ref headsList, ref queryList, ref drillingList, ref statisticalList, ref chartList);

            // The response keys are fixed camel-case names; each list is returned as filled by the
            // call above.
            result.Add("reportId", ReportId);
            result.Add("isPreview", isPreview);
            result.Add("columns", columnsList);
            result.Add("heads", headsList);
            result.Add("query", queryList);
            result.Add("drilling", drillingList);
            result.Add("statistical", statisticalList);
            result.Add("chart", chartList);
            return R.Success(result);
        }

        /// <summary>
        /// 构建报表数据定义对象
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        [DecryptoParam]
        public R GetReportDataTable(JObject p)
        {
            // condition is passed on as text, and dataSourceParams must be a JSON object so
            // ToObject<HybridDictionary> can map its properties to keys.
            // ZSReport.GetReportDataTable fills result by ref, and the list is returned as filled.
            string ReportId = p.GetValue("ReportId").ToString();
            string condition = p.GetValue("condition").ToString();
            HybridDictionary dataSourceParams = p.GetValue("dataSourceParams").ToObject<HybridDictionary>();

            List<HybridDictionary> result = new List<HybridDictionary>();
            ZSReport.GetReportDataTable(RunServerFunctionObject, ReportId, condition, dataSourceParams, ref result);
            return R.Success(result);
        }
        #endregion
    }
}
