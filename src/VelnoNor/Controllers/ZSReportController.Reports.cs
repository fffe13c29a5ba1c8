/*
 * Manages report definitions: switching a report's validity flag, deleting a report with its child
 * rows, saving the report header and its data-source SQL, loading a report for editing, and
 * listing reports with filtering, sorting and paging. GetReportData sits alongside these and
 * returns the user list with a generated column header. Each action reads the posted JObject,
 * builds SQL text or entity objects and runs them through RunServerFunctionObject.DBFunction.
 * Where Oracle syntax differs, the code branches on SystemFunction.DBType. All actions except
 * GetReportList catch exceptions and return success false with a message. Saving a report of type
 * Print also adds AD_PRINT and AD_ROLEPRINT rows through checkPrint.
 */
using Newtonsoft.Json.Linq;
using VelnoNor;
using PanSchema.DomainObject;
using AlveLix;
using PanSchemaSimpleExpression;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using System.ComponentModel;
using static VelnoNor.Controllers.ZSReportController;
using Spring.Context;
using Spring.Context.Support;
using PanServerExternalFunction;
using Nullables;

namespace VelnoNor.Controllers
{
    public partial class ZSReportController : BaseApiController
    {
        /// <summary>
        /// 修改判断是否有效
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary UpdateReportState(JObject p)
        {
            // hd collects the keys that make up the JSON reply. The service path is put in front
            // of every message, so the client can tell which endpoint failed.
            HybridDictionary hd = new HybridDictionary();
            string service = "ZSReport/UpdateReportState";
            try
            {
                bool isValid = true;
                int reportID = 0;

                // JObject.TryGetValue matches the key exactly, so the keys must be spelled
                // "reportID" and "IsValid". A missing key leaves its token null, and the check
                // below then returns success false with the posted JSON added to the message.
                JToken jtReportID; p.TryGetValue("reportID", out jtReportID);
                JToken jtIsValid; p.TryGetValue("IsValid", out jtIsValid);

                if (jtReportID == null || jtIsValid == null)
                {
                    hd.Add(JSONResultKeyName_success, false);
                    hd.Add(JSONResultKeyName_message, service + ":传递参数不正确。" + p.ToString());
                    return hd;
                }
                // ToObject throws when the token cannot be converted, for example the text "abc"
                // into a bool or an int. The catch below reports that exception.
                isValid = jtIsValid.ToObject<bool>();
                reportID = jtReportID.ToObject<int>();

                // getdate() is the SQL Server current-time function and sysdate is Oracle's.
                // Swapping one for the other lets LastModifiedTime come from the database clock on
                // either engine.
                string strGetdate = "getdate()";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    strGetdate = "sysdate";
                }
                // In the format string, {0} is the stored flag, {1} is the ID and {2} is the time
                // expression. reportID has already been parsed to an int, so only digits reach the
                // WHERE clause.
                string str_sql = string.Format(" UPDATE ZS_Report SET IsValid = '{0}',LastModifiedTime = {2} WHERE ID = {1}", isValid ? 0 : 1, reportID, strGetdate);
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, str_sql.ToString());
                hd.Add(JSONResultKeyName_success, true);
                hd.Add(JSONResultKeyName_data, "");
                return hd;
            }
            catch (Exception ex)
            {
                hd.Add(JSONResultKeyName_success, false);
                hd.Add(JSONResultKeyName_message, service + ":" + ex.Message);
                return hd;
            }
        }


        /// <summary>
        /// 删除报表
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary DeleteReport(JObject p)
        {
            HybridDictionary hd = new HybridDictionary();
            string service = "ZSReport/DeleteReport";
            try
            {
                // reportIDList is read as a single comma-separated string, not as a JSON array.
                JToken jtReportIDList; p.TryGetValue("reportIDList", out jtReportIDList);

                if (jtReportIDList == null)
                {
                    hd.Add(JSONResultKeyName_success, false);
                    hd.Add(JSONResultKeyName_message, service + ":传递参数不正确。" + p.ToString());
                    return hd;
                }
                // Each item is trimmed of spaces and single quotes, then kept only if every
                // character is an ASCII digit. For example, "3, '7',x" becomes "3,7". This cleaned
                // list feeds every IN clause below, and a null string is treated as empty.
                string reportIDList = string.Join(",", (jtReportIDList.ToObject<string>() ?? "").Split(',')
                    .Select(id => id.Trim().Trim('\''))
                    .Where(id => id.Length > 0 && id.All(ch => ch >= '0' && ch <= '9')));

                // The batch deletes the report row and then its rows in each child table keyed by
                // ReportID. The whole text goes to one ExecuteNonQuery call after passing through
                // FormatBatchSQLByDBType.
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(" delete from  ZS_Report  WHERE ID in ({0});", reportIDList);
                sb.AppendFormat(" delete from  ZS_Report_CalcColumns  WHERE ReportID in ({0});", reportIDList);
                sb.AppendFormat(" delete from  ZS_Report_Chart  WHERE ReportID in ({0});", reportIDList);
                sb.AppendFormat(" delete from  ZS_Report_DataColumn  WHERE ReportID in ({0});", reportIDList);
                sb.AppendFormat(" delete from  ZS_Report_DataSource  WHERE ReportID in ({0});", reportIDList);
                sb.AppendFormat(" delete from  ZS_Report_DataSource_Param  WHERE ReportID in ({0});", reportIDList);
                sb.AppendFormat(" delete from  ZS_Report_Header  WHERE ReportID in ({0});", reportIDList);
                sb.AppendFormat(" delete from  ZS_Report_Restriction  WHERE ReportID in ({0});", reportIDList);
                sb.AppendFormat(" delete from  ZS_Report_StatColumn  WHERE ReportID in ({0});", reportIDList);

                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(sb));

                hd.Add(JSONResultKeyName_success, true);
                hd.Add(JSONResultKeyName_data, "");
                return hd;
            }
            catch (Exception ex)
            {
                hd.Add(JSONResultKeyName_success, false);
                hd.Add(JSONResultKeyName_message, service + ":" + ex.Message);
                return hd;
            }
        }


        /// <summary>
        /// 保存ZS_Report
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public R Save_ZS_Report(JObject p)
        {
            string service = "ZSReport/Save_ZS_Report";
            try
            {
                string guid = "";
                string reportName = "";
                string reportDesc = "";
                string reportType = "";
                string windows = "";
                int categoryid = 0;
                int IsValid = 1;
                // None of these eight tokens is checked for null, so each key must be present. A
                // missing key makes its ToObject call throw, and the catch returns that message
                // with success false.
                JToken jtId; p.TryGetValue("ID", out jtId);
                JToken jtGUID; p.TryGetValue("GUID", out jtGUID);
                JToken jtName; p.TryGetValue("Name", out jtName);
                JToken jtDesc; p.TryGetValue("Description", out jtDesc);
                JToken jtIsValid; p.TryGetValue("IsValid", out jtIsValid);
                JToken jtCategoryID; p.TryGetValue("CategoryID", out jtCategoryID);
                JToken jtReportType; p.TryGetValue("reportType", out jtReportType);
                JToken jtWindows; p.TryGetValue("windows", out jtWindows);

                guid = jtGUID.ToObject<string>();
                reportName = jtName.ToObject<string>();
                reportDesc = jtDesc.ToObject<string>();
                // Only an empty string is replaced with "无"; a null description is left as it is.
                if (reportDesc == "")
                {
                    reportDesc = "无";
                }
                IsValid = jtIsValid.ToObject<int>();
                categoryid = jtCategoryID.ToObject<int>();

                reportType = jtReportType.ToObject<string>();
                windows = jtWindows.ToObject<string>();


                // The uniqueness check skips the row whose ID is being saved, so keeping a
                // report's current name passes. A new report sent with ID 0 is compared against
                // every other report.
                string str_sql = string.Format("select 1 from ZS_Report where id <> {0} and Name = '{1}'", jtId.ToObject<int>(), SqlHelper.getSafeParam(reportName));
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, str_sql);
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    return R.Error("已存在相同的报表名称!");
                }
                // A positive ID loads the existing entity with SelectEntity and updates it; the
                // update does not set GUID or CreatedTime. Zero or a negative ID inserts a new
                // entity, which gets a fresh GUID and CreatedTime.
                if (jtId.ToObject<int>() > 0)
                {
                    guid = System.Guid.NewGuid().ToString();
                    reportDesc = SqlHelper.getSafeParam(reportDesc);
                    PanSchema.DomainObject.ZS_REPORT objZS_REPORT = RunServerFunctionObject.DBFunction.SelectEntity<PanSchema.DomainObject.ZS_REPORT>(jtId.ToObject<decimal>());
                    objZS_REPORT.Name = ReplaceSQLChar(reportName);
                    objZS_REPORT.Description = reportDesc;
                    objZS_REPORT.IsValid = IsValid.ToString();
                    objZS_REPORT.LastModifiedTime = DateTime.Now;
                    objZS_REPORT.CategoryID = categoryid;
                    objZS_REPORT.Title = ReplaceSQLChar(reportName);

                    objZS_REPORT.reportType = reportType;
                    objZS_REPORT.windows = windows;
                    RunServerFunctionObject.DBFunction.UpdateEntity<PanSchema.DomainObject.ZS_REPORT>(objZS_REPORT);
                }
                else
                {
                    guid = System.Guid.NewGuid().ToString();
                    PanSchema.DomainObject.ZS_REPORT objZS_REPORT = new PanSchema.DomainObject.ZS_REPORT();
                    objZS_REPORT.Name = ReplaceSQLChar(reportName);
                    objZS_REPORT.Description = reportDesc;
                    objZS_REPORT.IsValid = IsValid.ToString();
                    objZS_REPORT.LastModifiedTime = DateTime.Now;
                    objZS_REPORT.CategoryID = categoryid;

                    objZS_REPORT.reportType = reportType;
                    objZS_REPORT.windows = windows;


                    objZS_REPORT.Title = ReplaceSQLChar(reportName);
                    objZS_REPORT.GUID = guid;
                    objZS_REPORT.CreatedTime = DateTime.Now;
                    RunServerFunctionObject.DBFunction.InsertEntity<PanSchema.DomainObject.ZS_REPORT>(objZS_REPORT);
                }

                // The name passed to checkPrint is quote-doubled, because checkPrint places it
                // inside a quoted SQL literal.
                if (reportType == "Print")
                {
                    checkPrint(ReplaceSQLChar(reportName));
                }

                return R.Success().Put(JSONResultKeyName_success, true);
            }
            catch (Exception ex)
            {
                return R.Success().Put(JSONResultKeyName_success, false).Put(JSONResultKeyName_message, service + ":" + ex.Message);
            }
        }

        /// <summary>
        /// Creates the print entry for a report name, but only when AD_PRINT has no row with that
        /// PrintName yet. If a row exists, nothing is inserted and the cleanup below does not run
        /// either. The caller must pass the name with its quotes already doubled.
        /// </summary>
        private void checkPrint(string reportName)
        {
            object jres = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from ad_print where     PrintName='" + reportName + "'");
            // ExecuteScalar returns the count as an object. Comparing its text with "0" means no
            // matching print entry exists.
            if (jres.ToString() == "0")
            {
                AD_PRINT objAD_PRINT = new AD_PRINT();
                objAD_PRINT.PrintName = reportName;
                objAD_PRINT.IsNew = "Y";

                RunServerFunctionObject.DBFunction.InsertEntity<PanSchema.DomainObject.AD_PRINT>(objAD_PRINT);

                AD_ROLEPRINT objAD_ROLEPRINT = new AD_ROLEPRINT();
                objAD_ROLEPRINT.PrintName = reportName;
                objAD_ROLEPRINT.SheetPointer_xID = 0;
                RunServerFunctionObject.DBFunction.InsertEntity<PanSchema.DomainObject.AD_ROLEPRINT>(objAD_ROLEPRINT);

                //自动清理已经被删除的报表打印菜单
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_PRINT  where AD_PRINT.isnew='Y' and not exists(select 1 from zs_report b where AD_PRINT.PrintName=b.Name )");
                // This runs after the AD_PRINT purge, so role rows whose print entry was just
                // removed are deleted as well.
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_ROLEPRINT  where   not exists(select 1 from AD_PRINT b where AD_ROLEPRINT.PrintName=b.PrintName )");
            }
        }

        /// <summary>
        /// 报表编辑
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary GetReportInfoForEdit(JObject p)
        {
            HybridDictionary hd = new HybridDictionary();
            string service = "ZSReport/GetReportInfoForEdit";
            try
            {
                JToken jtReportID; p.TryGetValue("reportID", out jtReportID);

                if (jtReportID == null)
                {
                    hd.Add(JSONResultKeyName_success, false);
                    hd.Add(JSONResultKeyName_message, service + ":传递参数不正确。" + p.ToString());
                    return hd;
                }
                // The ID is parsed to an int before it is formatted into both queries.
                int reportID = jtReportID.ToObject<int>();

                string strSQL_report = string.Format(" select ID, GUID, Name, Title, IsValid, CreatedTime, LastModifiedTime, CategoryID, Description from ZS_Report where id = {0}", reportID);
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, HttpUtility.UrlDecode(strSQL_report));
                DataTable dt = ds.Tables[0];
                HybridDictionary hdReport = new HybridDictionary();
                // Only the first row is copied, keyed by lower-cased column name such as
                // "categoryid". If no report matches, hdReport stays empty and the call still
                // returns success true.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataColumn dc in dt.Columns)
                    {
                        hdReport.Add(dc.ColumnName.ToLower(), dt.Rows[0][dc]);
                    }
                }

                string strSQL_datasource = string.Format("select ID, ReportID, DataSourceType, SQLString FROM ZS_Report_DataSource where ReportID = {0}", reportID);
                DataSet ds_datasource = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, HttpUtility.UrlDecode(strSQL_datasource));
                DataTable dt_datasource = ds_datasource.Tables[0];
                HybridDictionary hdDataSource = new HybridDictionary();
                // Only the first data-source row of the report is returned, even when several rows
                // share the ReportID.
                if (dt_datasource.Rows.Count > 0)
                {
                    foreach (DataColumn dc in dt_datasource.Columns)
                    {
                        hdDataSource.Add(dc.ColumnName.ToLower(), dt_datasource.Rows[0][dc]);
                    }
                }

                hd.Add(JSONResultKeyName_success, true);
                hd.Add("report", hdReport);
                hd.Add("datasource", hdDataSource);

                return hd;
            }
            catch (Exception ex)
            {
                hd.Add(JSONResultKeyName_success, false);
                hd.Add(JSONResultKeyName_message, service + ":" + ex.Message);
                return hd;
            }
        }

        public static string ReplaceSQLChar(string str)
        {
            // Null, empty or whitespace-only input returns an empty string, so "   " becomes "".
            // Otherwise each single quote is doubled, so "O'Neil" becomes "O''Neil", ready to sit
            // inside a quoted SQL literal.
            if (String.IsNullOrWhiteSpace(str))
                return String.Empty;
            String tempStr = str;
            tempStr = tempStr.Replace("'", "''");
            return tempStr;
        }

        /// <summary>
        /// 保存存储信息
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary SaveDataSource(JObject p)
        {
            HybridDictionary hd = new HybridDictionary();
            string service = "ZSReport/SaveDataSource";
            try
            {

                int DataSourceType = 1;
                string SQLString = "";
                int ReportID = 0;

                JToken jtDataSourceType; p.TryGetValue("DataSourceType", out jtDataSourceType);
                JToken jtSQLString; p.TryGetValue("SQLString", out jtSQLString);
                JToken jtReportID; p.TryGetValue("ReportID", out jtReportID);

                // These tokens are also not checked for null, so a missing key throws and ends in
                // the catch.
                DataSourceType = jtDataSourceType.ToObject<int>();
                SQLString = jtSQLString.ToObject<string>();
                ReportID = jtReportID.ToObject<int>();


                // The row lookup by ReportID turns the save into an upsert. If rows exist, the
                // UPDATE changes every row with that ReportID; otherwise a new row is inserted.
                string str_sql = string.Format("select ID, ReportID, DataSourceType, SQLString from ZS_Report_DataSource where ReportID = '{0}'", ReportID);
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, str_sql);
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    //保存修改
                    string s_sql = "";
                    // On Oracle, the statement runs inside an anonymous PL/SQL block. The block
                    // first assigns the SQL text to a variable declared with the column's %TYPE,
                    // uses that variable in the UPDATE, and commits inside the block.
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        s_sql += "DECLARE    clobValue ZS_Report_DataSource.SQLString%TYPE;   BEGIN   clobValue:='" + ReplaceSQLChar(SQLString) + "';";
                        s_sql += string.Format(" UPDATE ZS_Report_DataSource SET DataSourceType ='{0}', SQLString = clobValue WHERE ReportID = '{1}';", DataSourceType, ReportID);
                        s_sql += "COMMIT;  END; ";
                    }
                    else
                    {
                        // On other engines, a single UPDATE statement carries the quote-doubled
                        // SQL text as a quoted literal.
                        s_sql = string.Format(" UPDATE ZS_Report_DataSource SET DataSourceType ='{0}', SQLString = '{1}' WHERE ReportID = '{2}'", DataSourceType, ReplaceSQLChar(SQLString), ReportID);
                    }
                    RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, s_sql.ToString());
                }
                else
                {
                    string s_sql = "";
                    // The new ID comes from GetSequence, keyed by the table name, and is written
                    // explicitly into the ID column on both engines.
                    decimal v_id = RunServerFunctionObject.DBFunction.GetSequence("ZS_Report_DataSource");

                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        s_sql += "DECLARE    clobValue ZS_Report_DataSource.SQLString%TYPE;   BEGIN   clobValue:='" + ReplaceSQLChar(SQLString) + "';";
                        s_sql += string.Format("INSERT INTO ZS_Report_DataSource(ReportID, DataSourceType, SQLString,ID) values('{0}','{1}',clobValue,{2});", ReportID, DataSourceType, v_id);
                        s_sql += "COMMIT;  END; ";
                    }
                    else
                    {
                        s_sql = string.Format("INSERT INTO ZS_Report_DataSource([ReportID], [DataSourceType], [SQLString],ID) values('{0}','{1}','{2}',{3}) ;select @@IDENTITY", ReportID, DataSourceType, ReplaceSQLChar(SQLString), v_id);
                    }
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, s_sql.ToString());
                }

                // For DataSourceType 2, the report's parameter rows are pruned to those whose
                // paramname still appears among the names in zs_report_datasource_proc for the
                // same report. For example, params A, B and C with proc names A and C leave A and
                // C.
                if (DataSourceType == 2)
                {
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(@"delete from zs_report_datasource_param  where reportid={0} and paramname not in(
                               select distinct name from zs_report_datasource_proc where  reportid={0} 
                        )", ReportID));
                }

                hd.Add(JSONResultKeyName_success, true);
                return hd;
            }
            catch (Exception ex)
            {
                hd.Add(JSONResultKeyName_success, false);
                hd.Add(JSONResultKeyName_message, service + ":" + ex.Message);
                return hd;
            }
        }

        /// <summary>
        /// 获取类型名称
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private string GetDataTypeNameString(System.Type dataType)
        {
            // Only Type.Name is compared, so the namespace is ignored. A nullable such as int? has
            // the Name "Nullable`1" and falls to the default "String". Every branch overwrites the
            // initial "string", and all integer and floating types listed give "Number".
            string vReturn = "string";
            switch (dataType.Name)
            {
                case "Int16":
                case "Int32":
                case "Int64":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                    vReturn = "Number";
                    break;
                case "DateTime":
                    vReturn = "DateTime";
                    break;
                case "Double":
                case "Decimal":
                case "Single":
                    vReturn = "Number";
                    break;
                case "Boolean":
                    vReturn = "Bool";
                    break;
                case "Char":
                case "Byte":
                case "SByte":
                case "String":
                    vReturn = "String";
                    break;
                default:
                    vReturn = "String";
                    break;
            }
            return vReturn;
        }

        private string GetExpDataTypeNameString(System.Type dataType)
        {
            // This uses the same Type.Name matching but returns expression kinds. The listed
            // integer types, Double and Decimal give "NumberExpression", DateTime gives
            // "DateExpression" and Boolean gives "BoolExpression". Any other name gives
            // "StringExpression".
            string vReturn = "string";
            switch (dataType.Name)
            {
                case "Int16":
                case "Int32":
                case "Int64":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                    vReturn = "NumberExpression";
                    break;
                case "DateTime":
                    vReturn = "DateExpression";
                    break;
                case "Double":
                case "Decimal":
                    vReturn = "NumberExpression";
                    break;
                case "Boolean":
                    vReturn = "BoolExpression";
                    break;
                case "Char":
                case "Byte":
                case "SByte":
                case "String":
                    vReturn = "StringExpression";
                    break;
                default:
                    vReturn = "StringExpression";
                    break;
            }
            return vReturn;
        }

        private string GetExpDataTypeNameString(string dataType)
        {
            // The match is exact and case-sensitive. For example, "number" or any name not listed
            // returns "StringExpression".
            string vReturn = "string";
            switch (dataType)
            {
                case "Number":
                    vReturn = "NumberExpression";
                    break;
                case "DateTime":
                    vReturn = "DateExpression";
                    break;
                case "Boolean":
                    vReturn = "BoolExpression";
                    break;
                case "String":
                    vReturn = "StringExpression";
                    break;
                default:
                    vReturn = "StringExpression";
                    break;
            }
            return vReturn;
        }


        /// <summary>
        /// 报表列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary GetReportList(JObject param)
        {
            // Each parameter is read with GetValue and ToString, and this action has no try/catch.
            // A missing key, or a limit or offset that is not a number, therefore throws out of
            // the action instead of returning a result. A value of "_" in any text parameter means
            // "not supplied".
            int limit = int.Parse(param.GetValue("limit").ToString());
            int offset = int.Parse(param.GetValue("offset").ToString());
            string order = param.GetValue("order").ToString();
            string sort = param.GetValue("sort").ToString();
            string search = param.GetValue("search").ToString();
            string catagories = param.GetValue("catagories").ToString();
            HybridDictionary result = new HybridDictionary();
            List<HybridDictionary> listrow = new List<HybridDictionary>();
            string strSQL_Base = string.Format(@"select A.ID, A.GUID,A.Name, A.Title, A.IsValid, 
                    A.LastModifiedTime,A.CategoryID, A.Description,B.CategoryName,A.reportType,A.windows
                    from ZS_Report A
                    LEFT JOIN ZS_Report_Category B ON A.CategoryID = B.ID  
                    WHERE 1=1");
            if (search != "_")
            {
                // Single quotes in the search text are doubled before it goes inside the quoted
                // LIKE pattern.
                strSQL_Base += string.Format(" AND A.Name LIKE '%{0}%'", search.Replace("'", "''"));
            }
            if (catagories != "_")
            {
                // long.Parse lets only a number reach the category filter; any other text throws.
                strSQL_Base += string.Format(" AND A.CategoryID = {0}", long.Parse(catagories));
            }
            // The sort column is used only when it looks like an identifier, optionally dotted:
            // "A.Name" passes, while "Name desc" falls back to ID desc. An order of "_" gives ASC,
            // "desc" in any letter case gives desc, and anything else gives asc.
            if (sort != "_" && Regex.IsMatch(sort, @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
            {
                strSQL_Base += string.Format("  order by {0} {1}", sort, order == "_" ? " ASC" : (string.Equals(order, "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc"));
            }
            else
            {
                strSQL_Base += string.Format(" order by ID desc");
            }

            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL_Base);
            DataTable dt = ds.Tables[0];
            for (int iIndex = 0; iIndex < dt.Rows.Count; iIndex++)
            {
                // Each value goes through ToString, so a DBNull becomes an empty string. All keys
                // are lower case except reportType and windows, which keep the column spelling.
                HybridDictionary row = new HybridDictionary();
                row.Add("id", dt.Rows[iIndex]["ID"].ToString());
                row.Add("guid", dt.Rows[iIndex]["GUID"].ToString());
                row.Add("name", dt.Rows[iIndex]["Name"].ToString());
                row.Add("isvalid", dt.Rows[iIndex]["IsValid"].ToString());
                row.Add("lastmodifiedtime", dt.Rows[iIndex]["LastModifiedTime"].ToString());
                row.Add("categoryname", dt.Rows[iIndex]["CategoryName"].ToString());
                row.Add("categoryid", dt.Rows[iIndex]["CategoryID"].ToString());
                row.Add("description", dt.Rows[iIndex]["Description"].ToString());

                row.Add("reportType", dt.Rows[iIndex]["reportType"].ToString());
                row.Add("windows", dt.Rows[iIndex]["windows"].ToString());
              
                listrow.Add(row);
            }

            // Paging happens in memory after every matching row is loaded. total counts all rows,
            // then Skip and Take cut out the page. For example, 45 rows with offset 20 and limit
            // 10 return rows 21 to 30, with total 45.
            int total = listrow.Count;
            List<HybridDictionary> rows = listrow.Skip(offset).Take(limit).ToList();

            result.Add("total", total);
            result.Add("rows", rows);

            return result;
        }

        /// <summary>
        /// 获取报表数据
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary GetReportData(JObject p)
        {
            HybridDictionary hd = new HybridDictionary();
            try
            {
                //传入报表的定义表的ID
                JToken jtID;
                p.TryGetValue("id", out jtID);

                // A missing id returns success false, with the posted JSON in the message.
                if (jtID == null)
                {
                    hd.Add(JSONResultKeyName_success, false);
                    hd.Add(JSONResultKeyName_message, "api/Asset/GetReportData ，GetZSReportRowData 传递参数不正确。" + p.ToString());
                    return hd;
                }
                string s_reportid = ((JToken)jtID).ToString();

                // The query lists every user's code, name and organisation name, ordered by user
                // name. The left outer join keeps users who have no organisation; their orgname is
                // DBNull.
                string str = @"select u.Code,u.Name,o.NAME as OrgName
                                from D_USER u
								left outer join D_Organization o on u.ORGNAME_XID=o.ID
                                order by u.Name";

                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, str);
                DataTable dt = ds.Tables[0];
                ArrayList rowlist = new ArrayList();
                foreach (DataRow row in dt.Rows)
                {
                    HybridDictionary rowx = new HybridDictionary();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Column names are lower-cased, so every row dictionary uses the keys
                        // code, name and orgname.
                        rowx.Add(dc.ColumnName.ToLower(), row[dc]);
                    }
                    rowlist.Add(rowx);
                }

                ArrayList head = new ArrayList();
                int iIndex = 1;
                // One header entry is built per result column, numbered from 1. treeCode pads the
                // number to three digits, so the third column, orgname, gets "003". Every column
                // is a flat leaf at level 1, typed "String".
                foreach (DataColumn dc in dt.Columns)
                {
                    HybridDictionary hdg = new HybridDictionary();
                    hdg.Add("id", iIndex);
                    hdg.Add("isleaf", "Y");
                    hdg.Add("level", 1);
                    hdg.Add("name", dc.ColumnName.ToLower());
                    hdg.Add("reportcolumnname", dc.ColumnName.ToLower());
                    hdg.Add("reportcolumntype", "String");
                    hdg.Add("treeCode", (iIndex).ToString("000"));
                    iIndex++;
                    head.Add(hdg);
                }
                hd.Add(JSONResultKeyName_success, true);
                hd.Add(JSONResultKeyName_message, "");
                hd.Add(JSONResultKeyName_data, rowlist);
                hd.Add("head", head);

                return hd;
            }
            catch (Exception ex)
            {
                // On failure, data is still set, to an empty list, so the client always receives
                // an array under that key.
                hd.Add(JSONResultKeyName_success, false);
                hd.Add(JSONResultKeyName_message, ex.Message);
                hd.Add(JSONResultKeyName_data, new ArrayList());
                return hd;
            }
        }

        /// <summary>
        /// 通过报表ID获取报表名称
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>

        [DecryptoParamAttribute]
        [System.Web.Http.HttpPost]
        public HybridDictionary GetReportNameById(JObject p)
        {
            HybridDictionary hd = new HybridDictionary();
            try
            {
                JToken jtID;
                p.TryGetValue("id", out jtID);

                // Throwing here sends a missing id through the same catch, so the reply is success
                // false with the message.
                if (jtID == null)
                {
                    throw new Exception("传递参数不正确");
                }
                string s_reportid = ((JToken)jtID).ToString();

                // long.Parse lets only a number into the query. A non-numeric id throws and is
                // reported through the catch.
                string str = "select Name from ZS_Report where ID=" + long.Parse(((JToken)jtID).ToString());
                string reportName = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, str).ToString();

                hd.Add(JSONResultKeyName_success, true);
                hd.Add(JSONResultKeyName_data, reportName);
                return hd;
            }
            catch (Exception ex)
            {
                hd.Add(JSONResultKeyName_success, false);
                hd.Add(JSONResultKeyName_message, "/GetReportNameById" + ex.Message);
                return hd;
            }
        }

    }
}
