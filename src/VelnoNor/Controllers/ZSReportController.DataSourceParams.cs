/*
 * Serves the report endpoints for chart preview data, data source parameters and data column
 * deletion. Each method reads keys from a JObject, builds SQL text, runs it through DBFunction and
 * returns rows as lowercased-key dictionaries or as a result object. Parameters live in
 * ZS_Report_DataSource_Param and are linked to ZS_Report_Restriction rows through ReportParamId,
 * so the save and delete methods act on both tables. The preview endpoint chains the tables:
 * restriction queries produce values that are substituted into the report's data source SQL before
 * it runs. Every public method catches exceptions and returns a failure result with the method
 * name or message text.
 */
using Nullables;
using Oracle.ManagedDataAccess.Client;
using VelnoNor.Core;
using PanSchema.DomainObject;
using AlveLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aspose.Cells;
using BaseHelper;

namespace VelnoNor.Controllers
{
    public partial class ZSReportController : BaseApiController
    {
        /// <summary>
        /// 获取报表图表预览数据
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetReportChart_PreviewData(JObject p)
        {
            // The missing-reportID, success and exception exits fill success, message, data and
            // chart. The missing-data-source and empty-restriction-result exits add only success
            // and message.
            HybridDictionary resultDic = new HybridDictionary();
            string funName = "ZSReport/GetReportChart_PreviewData:";
            try
            {
                // Keys are read only after p has been replaced by DecryptoParam's return value, so
                // every lookup below runs against that object.
                p = DecryptoParam(p, false);
                JToken objectValue_paramName;
                // TryGetValue leaves the token null when reportID is absent, and that is the only
                // input check. A present but non-numeric value makes ToObject<int> throw, which
                // the catch reports as a failure.
                p.TryGetValue("reportID", out objectValue_paramName);
                if (null == objectValue_paramName)
                {
                    resultDic.Add(JSONResultKeyName_success, false);
                    resultDic.Add(JSONResultKeyName_message, funName + "传递参数不正确。" + p.ToString());
                    resultDic.Add(JSONResultKeyName_data, new ArrayList());
                    resultDic.Add("chart", new ArrayList());
                    return resultDic;
                }
                int reportId = objectValue_paramName.ToObject<int>();
                // Only Type = 1 restrictions are loaded. Each row's RestrictionName is a
                // placeholder, and its Sqlstring yields the value substituted for it further down.
                // Because Type is fixed to 1, the descending sort on Type leaves the row order to
                // the database, and that order decides the order of replacement.
                string sql = "select * from ZS_Report_Restriction  ";
                sql = sql + " where Type = 1 and ReportID=" + reportId;
                sql = sql + " order by  Type desc";
                DataSet ds = DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt1 = ds.Tables[0];

                //查询报表图表配置
                StringBuilder sqlchart = new StringBuilder();
                // Each ChartColumnN slot (X and 1 to 15) holds a ZS_Report_DataColumn ID. Two
                // scalar subqueries per slot resolve it to the lowercased column name and to this
                // report's header name, and rownum=1 limits each subquery to one row. An unset or
                // unmatched slot yields NULL names. rownum and nvl are Oracle constructs, so this
                // statement needs an Oracle database.
                sqlchart.AppendFormat(@"select ID, ChartName, ChartType, ReportID, ChartColumnY, ChartHeight, 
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
                        SortOrder from ZS_Report_Chart  where ReportID= '{0}'  order by SortOrder,ID", reportId);
                // Chart rows come back ordered by SortOrder, then ID, and that order is kept in
                // listchart.
                DataSet dschart = DBFunction.DataSetCreate(CommandType.Text, sqlchart.ToString());
                DataTable dsdt2 = dschart.Tables[0];
                List<HybridDictionary> listchart = new List<HybridDictionary>();
                //将数据表转换为字典
                foreach (DataRow drr in dsdt2.Rows)
                {
                    // Keys are lowercased column names, so COLUMNXNAME becomes columnxname.
                    // HybridDictionary.Add throws on a repeated key, so two result columns that
                    // differ only in case would end in the catch.
                    HybridDictionary hhh = new HybridDictionary();
                    foreach (DataColumn dcl in dsdt2.Columns)
                    {
                        hhh.Add(dcl.ColumnName.ToLower(), drr[dcl]);
                    }
                    listchart.Add(hhh);
                }



                //查询报表数据源参数
                //查询数据源sql
                string sqlstr = "select * from ZS_Report_DataSource where ReportID=" + reportId;
                // Only the first ZS_Report_DataSource row for the report is used, and any further
                // rows for the same report are ignored.
                DataSet dsource = DBFunction.DataSetCreate(CommandType.Text, sqlstr);
                DataTable dtsource = dsource.Tables[0];
                string dbSqlstring = "";
                if (dtsource.Rows.Count > 0)
                {
                    DataRow drs = dtsource.Rows[0];
                    dbSqlstring = drs["SQLString"].ToString();
                }
                else
                {
                    // With no data source there is nothing to run, so the method stops before any
                    // restriction query executes.
                    resultDic.Add(JSONResultKeyName_success, false);
                    resultDic.Add(JSONResultKeyName_message, "报表:'" + reportId + "' 未配置数据源，请检查配置。");
                    return resultDic;
                }

                //检查运行报表的参数数数是否有效
                if (dt1.Rows.Count > 0)
                {
                    // Restrictions are applied in row order, and each one rewrites the SQL
                    // produced by the earlier ones. For example, placeholder @dept with a query
                    // returning 42 turns "where d=@dept" into "where d=42". string.Replace hits
                    // every occurrence, including inside longer names, so replacing @p before @p1
                    // also changes @p1.
                    for (int rs = 0; rs < dt1.Rows.Count; rs++)
                    {
                        string replaceParamName = dt1.Rows[rs]["RestrictionName"].ToString();
                        string replaceParamValue = "";
                        string dataSourceSQL = dt1.Rows[rs]["Sqlstring"].ToString();
                        DataSet dsource1 = DBFunction.DataSetCreate(CommandType.Text, dataSourceSQL);
                        DataTable dtsource1 = dsource1.Tables[0];
                        if (dtsource1.Rows.Count > 0)
                        {

                            // Only the first column of the first row counts. The value goes in as
                            // its ToString text, so DBNull becomes an empty string, and any
                            // quoting must already be in the configured data source SQL.
                            replaceParamValue = dtsource1.Rows[0][0].ToString();
                            dbSqlstring = dbSqlstring.Replace(replaceParamName, replaceParamValue);

                        }
                        else
                        {
                            // A restriction query with no rows stops the whole preview, because
                            // its placeholder would otherwise stay unreplaced in the data source
                            // SQL.
                            resultDic.Add(JSONResultKeyName_success, false);
                            resultDic.Add(JSONResultKeyName_message, "报表:'" + reportId + "请检查用户录入参数数据源配置");
                            return resultDic;
                        }
                    }
                }

                // The fully substituted data source SQL runs here. Select with an empty filter
                // returns every row of dt2 in table order.
                DataSet ds2 = DBFunction.DataSetCreate(CommandType.Text, dbSqlstring);
                DataTable dt2 = ds2.Tables[0];
                DataRow[] dr = dt2.Select("");
                List<HybridDictionary> list = new List<HybridDictionary>();
                //将数据表转换为字典
                foreach (DataRow drr in dr)
                {
                    HybridDictionary hhh = new HybridDictionary();
                    foreach (DataColumn dcl in dt2.Columns)
                    {
                        hhh.Add(dcl.ColumnName.ToLower(), drr[dcl]);
                    }
                    list.Add(hhh);
                }
                // data holds the report rows and chart holds the chart configurations, each as a
                // list of lowercased-key dictionaries.
                resultDic.Add(JSONResultKeyName_success, true);
                resultDic.Add(JSONResultKeyName_message, "");
                resultDic.Add(JSONResultKeyName_data, list);
                resultDic.Add("chart", listchart);

                return resultDic;
            }
            catch (Exception ex)
            {
                // The exception path also adds empty data and chart lists, so clients of this exit
                // see the same four keys as the success path.
                resultDic.Add(JSONResultKeyName_success, false);
                resultDic.Add(JSONResultKeyName_message, funName + ex.Message);
                resultDic.Add(JSONResultKeyName_data, new ArrayList());
                resultDic.Add("chart", new ArrayList());
                return resultDic;
            }

        }


        /// <summary>
        /// 获取报表指定的数据源参数
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetReport_DataSource_Param(JObject p)
        {
            // Failures add only success and message, and data is added only on success.
            HybridDictionary resultDic = new HybridDictionary();
            string funName = "ZSReport/GetReport_DataSource_Param";
            try
            {
                p = DecryptoParam(p, false);
                int reportId = 0;
                int dataSourceId = 0;
                JToken objectValue_paramName;
                p.TryGetValue("reportID", out objectValue_paramName);
                if (null == objectValue_paramName)
                {
                    resultDic.Add(JSONResultKeyName_success, false);
                    resultDic.Add(JSONResultKeyName_message, funName + ":传递参数不正确。" + p.ToString());
                    return resultDic;
                }
                // Same parsing rule as the preview endpoint: an absent key fails early, and a
                // non-numeric value throws into the catch.
                reportId = objectValue_paramName.ToObject<int>();
                //首先检查报表是否存在
                DataSet reportDs = DBFunction.DataSetCreate(CommandType.Text, string.Format("SELECT COUNT(1) as rs FROM ZS_Report where ID={0}", reportId));
                if (Convert.ToInt32(reportDs.Tables[0].Rows[0]["rs"]) == 0)
                {
                    resultDic.Add(JSONResultKeyName_success, false);
                    resultDic.Add(JSONResultKeyName_message, string.Format("{0},报表(id={1})不存在！", funName, reportId));
                    return resultDic;
                }

                //执行筛选
                string sql =
@"select h.Id, h.ReportId, h.DataType, h.Type, B.Isallownull,B.IsMultipleselection,B.IsTimeinterval,
                                h.ParamName, h.ClassName, h.Attribute, h.UpdateTime, h.description, B.Sqlstring AS ReportParamSql
                                from ZS_Report_DataSource_Param h
                                LEFT JOIN ZS_Report_Restriction B ON h.Id = B.ReportParamId
                                ";
                // The LEFT JOIN keeps parameters that have no restriction row, and for them the B
                // columns (Isallownull, IsMultipleselection, IsTimeinterval, ReportParamSql) come
                // back as DBNull. A parameter matched by several restriction rows appears once per
                // match.
                sql = sql + " where h.ReportID=" + reportId;
                sql = sql + " order by ID";
                reportDs = DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt1 = reportDs.Tables[0]; // 过滤后的记录 
                ArrayList list = new ArrayList();
                foreach (DataRow dr in dt1.Rows)
                {
                    // Keys are lowercased, so clients read names such as reportparamsql and
                    // isallownull.
                    HybridDictionary hhh = new HybridDictionary();
                    foreach (DataColumn dc in dt1.Columns)
                    {
                        hhh.Add(dc.ColumnName.ToLower(), dr[dc]);
                    }
                    list.Add(hhh);
                }
                resultDic.Add(JSONResultKeyName_data, list);
                resultDic.Add(JSONResultKeyName_success, true);
                resultDic.Add(JSONResultKeyName_message, "");
                return resultDic;
            }
            catch (Exception ex)
            {
                resultDic.Add(JSONResultKeyName_success, false);
                resultDic.Add(JSONResultKeyName_message, funName + ":" + ex.Message);
                return resultDic;
            }

        }

        /// <summary>
        /// 获取报表指定的数据源参数
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetReport_DataSource_ParamNew(JObject p)
        {
            string funName = "ZSReport/GetReport_DataSource_Param";
            try
            {
                // Unlike GetReport_DataSource_Param, this method makes no DecryptoParam call
                // inside and carries the [DecryptoParam] attribute instead.
                int reportId = 0;
                JToken objectValue_paramName;
                p.TryGetValue("reportID", out objectValue_paramName);
                if (null == objectValue_paramName)
                {
                    return R.Error(funName + ":传递参数不正确。" + p.ToString());
                }
                // An absent reportID fails early, and a non-numeric value throws into the catch,
                // as in the older variant.
                reportId = objectValue_paramName.ToObject<int>();
                //首先检查报表是否存在
                DataSet reportDs = DBFunction.DataSetCreate(CommandType.Text, string.Format("SELECT COUNT(1) as rs FROM ZS_Report where ID={0}", reportId));
                if (Convert.ToInt32(reportDs.Tables[0].Rows[0]["rs"]) == 0)
                {
                    return R.Error(string.Format("{0},报表(id={1})不存在！", funName, reportId));
                }

                //执行筛选
                string sql =
                @"select h.Id, h.ReportId, h.DataSourceId, h.DataType, h.Type, B.Isallownull,B.IsMultipleselection,B.IsTimeinterval,
                                h.ParamName, h.ClassName, h.Attribute, h.UpdateTime, h.description, B.Sqlstring AS ReportParamSql
                                from ZS_Report_DataSource_Param h
                                LEFT JOIN ZS_Report_Restriction B ON h.Id = B.ReportParamId
                                ";
                // Same join and ordering as GetReport_DataSource_Param, with h.DataSourceId added
                // to the selected columns.
                sql = sql + " where h.ReportID=" + reportId;
                sql = sql + " order by ID";
                reportDs = DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt1 = reportDs.Tables[0]; // 过滤后的记录             
                // The filtered table goes to DataTableToClient instead of being turned into
                // lowercased dictionaries here.
                return R.Success(DataTableToClient(dt1));
            }
            catch (Exception ex)
            {
                return R.Error(funName + ":" + ex.Message);
            }

        }

        /// <summary>
        /// 保存数据源参数至服务器
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public HybridDictionary AddOrUpdateReporDataSource_Param(JObject p)
        {
            HybridDictionary resultDic = new HybridDictionary();
            string funName = "ZSReport/AddOrUpdateReporDataSource_Param";
            try
            {
                // Saves one parameter row and, when its type is 3, inserts or updates the
                // restriction row linked to it through ReportParamId.
                int reportId = 0;
                int id = 0;
                int type = 0;
                string className = "";
                string attribute = "";
                string description = "";
                string paramName = "";
                string SqlString = "";
                bool Isallownull = false;
                bool IsMultipleselection = false;
                string dataType = "";
                JToken objectValue_paramName;
                // JObject lookups are case-sensitive, so clients must send exactly reportID, id,
                // Type, ClassName, Attribute, description, ParamName, ReportParamSql, Isallownull,
                // IsMultipleselection and dataType.
                p.TryGetValue("reportID", out objectValue_paramName);
                JToken objectValue_id;
                p.TryGetValue("id", out objectValue_id);
                JToken objectValue_type;
                p.TryGetValue("Type", out objectValue_type);
                JToken objectValue_className;
                p.TryGetValue("ClassName", out objectValue_className);
                JToken objectValue_attribute;
                p.TryGetValue("Attribute", out objectValue_attribute);
                JToken objectValue_description;
                p.TryGetValue("description", out objectValue_description);
                JToken objectValue_paramName2;
                p.TryGetValue("ParamName", out objectValue_paramName2);
                JToken objectValue_paramName3;
                p.TryGetValue("ReportParamSql", out objectValue_paramName3);
                JToken objectValue_paramName4;
                p.TryGetValue("Isallownull", out objectValue_paramName4);
                JToken objectValue_paramName5;
                p.TryGetValue("IsMultipleselection", out objectValue_paramName5);
                JToken objectValue_dataSource;
                p.TryGetValue("dataType", out objectValue_dataSource);
                // Only reportID and id are checked here. Any other absent key leaves its token
                // null, and the ToObject call on it throws, which the catch turns into a failure
                // result.
                if ((null == objectValue_paramName || null == objectValue_id))
                {

                    resultDic.Add(JSONResultKeyName_success, false);
                    resultDic.Add(JSONResultKeyName_message, funName + ":传递参数不正确。" + p.ToString());
                    return resultDic;
                }
                reportId = objectValue_paramName.ToObject<int>();
                id = objectValue_id.ToObject<int>();
                type = objectValue_type.ToObject<int>();
                className = objectValue_className.ToObject<string>();
                attribute = objectValue_attribute.ToObject<string>();
                description = objectValue_description.ToObject<string>();
                paramName = objectValue_paramName2.ToObject<string>();
                SqlString = objectValue_paramName3.ToObject<string>();
                Isallownull = objectValue_paramName4.ToObject<bool>();
                IsMultipleselection = objectValue_paramName5.ToObject<bool>();
                dataType = objectValue_dataSource.ToObject<string>();
                StringBuilder sql = new StringBuilder();
                // The timestamp function is spliced into the SQL unquoted: sysdate on Oracle and
                // getdate() on other databases, so UpdateTime comes from the database clock.
                string DBfun = "getdate()";
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    DBfun = "sysdate";
                }
                decimal decimalParamId;
                decimalParamId = 0;
                // An id greater than zero updates an existing row. Zero or a negative id inserts a
                // new row.
                if (id > 0)
                {
                    // decimalParamId ends as the saved parameter's ID in both branches, and the
                    // restriction upsert below uses it as ReportParamId.
                    decimalParamId = id;
                    // Text values go through EscapeSqlText so embedded quotes are doubled, while
                    // type and id are formatted directly. ReportId is not part of the SET list, so
                    // an update never moves a parameter to another report.
                    sql.AppendFormat(@"UPDATE ZS_Report_DataSource_Param SET DataType = '{0}',Type = '{1}',ParamName = '{2}',ClassName = '{3}',Attribute = '{4}',UpdateTime = {7},
                    description = '{5}' WHERE ID = '{6}';", EscapeSqlText(dataType), type, EscapeSqlText(paramName), EscapeSqlText(className), EscapeSqlText(attribute), EscapeSqlText(description), id, DBfun);
                }
                else
                {
                    //插入数据
                    decimal rs = DBFunction.GetSequence("ZS_Report_DataSource_Param");
                    // The new ID comes from GetSequence and is written explicitly into the ID
                    // column, so its value is known before the insert runs.
                    decimalParamId = rs;
                    sql.AppendFormat(@"Insert into ZS_Report_DataSource_Param (ReportId,DataType,Type,ParamName,ClassName,Attribute,UpdateTime,description,ID)
                    values('{0}','{1}',{2},'{3}','{4}','{5}', {7},'{6}',{8});", reportId, EscapeSqlText(dataType), type, EscapeSqlText(paramName), EscapeSqlText(className), EscapeSqlText(attribute), EscapeSqlText(description), DBfun, rs);

                }

                // Either statement runs here, before the restriction step, so the parameter row
                // exists by the time its ID is written as ReportParamId.
                DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(sql));



                //如果是条件，则同时添加查询条件数据
                if (type == 3)
                {
                    // Only type 3 parameters get a restriction row. A parameter saved with another
                    // type keeps any restriction row it already has, because nothing here touches
                    // that table for it. A sequence value is drawn on every type 3 save, but only
                    // the insert branches use it.
                    decimal rs2 = DBFunction.GetSequence("ZS_Report_Restriction");
                    StringBuilder sql2 = new StringBuilder();
                    string update_sql = "";
                    if (SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        // The MERGE matches on ReportParamId, so this path creates at most one
                        // restriction row per parameter. On a match it rewrites name, report, SQL,
                        // flags and validity and forces Type to 1. With no match it inserts with
                        // ColumnID 0 and SORTORDER 1.
                        update_sql = @"MERGE INTO ZS_Report_Restriction T1
                            USING (SELECT '{0}' AS RestrictionName,'{1}' as ReportID,'{2}' as Sqlstring,{3} as Type,'{4}' AS ReportParamId,{5} as Isallownull,{6} as IsMultipleselection,{7} as ID, {8} as DATASOURCESISVALID FROM dual) T2
                            ON ( T1.ReportParamId=T2.ReportParamId)
                            WHEN MATCHED THEN
                              UPDATE SET T1.RestrictionName = T2.RestrictionName,T1.ReportID = T2.ReportID,T1.Sqlstring = T2.Sqlstring,T1.Type = 1,T1.Isallownull = T2.Isallownull,T1.IsMultipleselection = T2.IsMultipleselection,T1.DATASOURCESISVALID = T2.DATASOURCESISVALID
                            WHEN NOT MATCHED THEN
                              INSERT (RestrictionName,ReportID,Sqlstring,Type,ReportParamId,Isallownull,IsMultipleselection,ID,ColumnID,SORTORDER,DATASOURCESISVALID,ISTIMEINTERVAL) 
                                VALUES(T2.RestrictionName,T2.ReportID,T2.Sqlstring,T2.Type,T2.ReportParamId,T2.Isallownull,T2.IsMultipleselection,T2.ID,0,1,{8},1)";
                    }
                    else
                    {
                        // The non-Oracle branch reaches the same outcome with IF NOT EXISTS,
                        // inserting the row when none has this ReportParamId and updating it
                        // otherwise.
                        update_sql = @"if not  exists (select 1 from ZS_Report_Restriction where ReportParamId = '{4}')
                            begin
                                Insert into ZS_Report_Restriction ([RestrictionName], [ReportID],   [Sqlstring], [Type], [ReportParamId],Isallownull,IsMultipleselection,ID,ColumnID,SORTORDER,DATASOURCESISVALID,ISTIMEINTERVAL)
                                values('{0}','{1}','{2}','{3}','{4}',{5},{6},{7},0,1,{8},0);
                            end
                            else
                            begin
                                update ZS_Report_Restriction set RestrictionName = '{0}',ReportID = '{1}',Sqlstring = '{2}',[Type] = 1,Isallownull = {5},IsMultipleselection = {6},DATASOURCESISVALID={8} where ReportParamId ='{4}'
                            end";

                    }


                    // Placeholder mapping: {0} escaped name, {1} report ID, {2} SQL passed through
                    // ReplaceSQLChar, {3} fixed type 1, {4} parameter ID, {5} and {6} flags as 1
                    // or 0, {7} new sequence ID, {8} validity. For example, a non-empty
                    // ReportParamSql gives DATASOURCESISVALID 1, and an empty one gives 0.
                    sql2.Append(string.Format(update_sql, EscapeSqlText(paramName), reportId, ReplaceSQLChar(SqlString), 1, decimalParamId, Isallownull ? 1 : 0, IsMultipleselection ? 1 : 0, rs2, SqlString.Length > 0 ? "1" : "0"));

                    // The upsert runs through DataSetCreate, and the returned DataSet is not read
                    // afterwards.
                    DataSet reportDs = DBFunction.DataSetCreate(CommandType.Text, sql2.ToString());



                }
                resultDic.Add(JSONResultKeyName_success, true);
                resultDic.Add(JSONResultKeyName_message, "");
                return resultDic;
            }
            catch (Exception ex)
            {
                resultDic.Add(JSONResultKeyName_success, false);
                resultDic.Add(JSONResultKeyName_message, funName + ":" + ex.Message);
                return resultDic;
            }

        }


        [DecryptoParam]
        [HttpPost]
        public R AddOrUpdateReporDataSource_Param2(JObject p)
        {
            HybridDictionary resultDic = new HybridDictionary();
            string funName = "ZSReport/AddOrUpdateReporDataSource_Param2";
            try
            {
                // This variant saves only ParamName, DataType and Type through entity calls and
                // leaves ZS_Report_Restriction untouched. Its keys are cased differently from
                // AddOrUpdateReporDataSource_Param: type and paramName.
                int reportId = 0;
                int id = 0;
                int type = 0;
                string paramName = "";
                string dataType = "";
                JToken objectValue_paramName;
                p.TryGetValue("reportID", out objectValue_paramName);
                JToken objectValue_id;
                p.TryGetValue("id", out objectValue_id);
                JToken objectValue_type;
                p.TryGetValue("type", out objectValue_type);
                JToken objectValue_paramName2;
                p.TryGetValue("paramName", out objectValue_paramName2);
                JToken objectValue_dataSource;
                p.TryGetValue("dataType", out objectValue_dataSource);
                if ((null == objectValue_paramName || null == objectValue_id))
                {
                    return R.Error("传递参数不正确" + p.ToString());
                }
                // type, paramName and dataType are not checked. A missing one leaves a null token,
                // and ToObject throws into the catch.
                reportId = objectValue_paramName.ToObject<int>();
                id = objectValue_id.ToObject<int>();
                type = objectValue_type.ToObject<int>();
                paramName = objectValue_paramName2.ToObject<string>();
                dataType = objectValue_dataSource.ToObject<string>();
                StringBuilder sql = new StringBuilder();


                if (id > 0)
                {
                    // The stored entity is loaded by id, and only DataType, Type, ParamName and
                    // UpdateTime are overwritten. ReportID and the other columns keep their loaded
                    // values.
                    var model = DBFunction.SelectEntity<ZS_REPORT_DATASOURCE_PARAM>(id);
                    model.DataType = dataType;
                    model.Type = Convert.ToDecimal(type);
                    model.ParamName = paramName;
                    // UpdateTime takes the web server's clock here, whereas
                    // AddOrUpdateReporDataSource_Param uses the database clock through sysdate or
                    // getdate().
                    model.UpdateTime = DateTime.Now;
                    DBFunction.Update(model);
                    return R.Success(true);
                }
                else
                {
                    //插入数据
                    var model = new ZS_REPORT_DATASOURCE_PARAM();

                    model.DataType = dataType;
                    model.Type = Convert.ToDecimal(type);
                    model.ParamName = paramName;
                    model.UpdateTime = DateTime.Now;
                    // The new entity gets no ID here, because the insert call supplies it.
                    model.ReportID = Convert.ToDecimal(reportId);

                    // InsertEntity's returned model is kept so its ID can be sent back under the
                    // id key.
                    model = DBFunction.InsertEntity<ZS_REPORT_DATASOURCE_PARAM>(model);

                    return R.Success().Put("id", model.ID);
                }


            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }

        }


        /// <summary>
        /// 关闭指定的数据源参数/删除参数
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary deleteDataSource_Param(JObject p)
        {
            HybridDictionary resultDic = new HybridDictionary();
            string funName = "ZSReport/deleteDataSource_Param";
            try
            {
                p = DecryptoParam(p, false);
                int id = 0;
                JToken objectValue_id;
                p.TryGetValue("id", out objectValue_id);
                if ((null == objectValue_id))
                {
                    resultDic.Add(JSONResultKeyName_success, false);
                    resultDic.Add(JSONResultKeyName_message, funName + ":传递参数不正确。" + p.ToString());
                    return resultDic;
                }
                // id is parsed as an integer, so only numeric text reaches the SQL, and any other
                // text throws into the catch.
                id = objectValue_id.ToObject<int>();
                StringBuilder sql = new StringBuilder();
                // Both deletes go into one batch: the parameter row by ID and its restriction rows
                // by ReportParamId, which is compared as quoted text. An ID that matches no rows
                // still reports success.
                sql.AppendFormat("DELETE FROM ZS_Report_DataSource_Param WHERE ID = {0};", id);
                sql.AppendFormat("DELETE  FROM ZS_Report_Restriction where ReportParamId = '{0}';", id);

                if (sql.Length > 0)
                {
                    // The two-statement batch passes through FormatBatchSQLByDBType before the
                    // single ExecuteNonQuery call.
                    DBFunction.ExecuteNonQuery(CommandType.Text, FormatBatchSQLByDBType(sql));
                }

                resultDic.Add(JSONResultKeyName_success, true);
                resultDic.Add(JSONResultKeyName_message, "");
                return resultDic;
            }
            catch (Exception ex)
            {
                resultDic.Add(JSONResultKeyName_success, false);
                resultDic.Add(JSONResultKeyName_message, funName + ":" + ex.Message);
                return resultDic;
            }

        }

        /// <summary>
        /// 关闭指定的数据源参数/删除参数
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        [DecryptoParam]
        public R deleteDataSource_Param2(JObject p)
        {
            string funName = "ZSReport/deleteDataSource_Param";
            try
            {
                int id = 0;
                JToken objectValue_id;
                p.TryGetValue("id", out objectValue_id);
                if ((null == objectValue_id))
                {
                    return R.Error("传递参数不正确" + p.ToString());
                }
                // Same integer parsing as deleteDataSource_Param, so non-numeric text throws into
                // the catch.
                id = objectValue_id.ToObject<int>();

                string sql = string.Format("DELETE FROM ZS_Report_DataSource_Param WHERE ID = {0};", id);


                // The same two deletes as deleteDataSource_Param run here as separate calls. The
                // restriction delete runs only if the first call returns without throwing.
                DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                DBFunction.ExecuteNonQuery(CommandType.Text, string.Format("DELETE FROM ZS_Report_Restriction where ReportParamId = '{0}'", id));


                return R.Success(true);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }

        }


        /// <summary>
        /// 删除指定数据列
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary deleteDataColumn(JObject p)
        {
            HybridDictionary resultDic = new HybridDictionary();
            string funName = "ZSReport/deleteDataColumn";
            try
            {
                p = DecryptoParam(p, false);
                string id = "";
                JToken objectValue_id;
                p.TryGetValue("id", out objectValue_id);
                if ((null == objectValue_id))
                {
                    resultDic.Add(JSONResultKeyName_success, false);
                    resultDic.Add(JSONResultKeyName_message, funName + ":传递参数不正确。" + p.ToString());
                    return resultDic;
                }
                // id arrives as one comma-separated string, so a single call can remove several
                // columns.
                id = objectValue_id.ToObject<string>();
                // Tokens are trimmed and kept only if they are whole integers, optionally
                // negative. For example, "12, abc, -3 ,4.5" becomes "12,-3". If no token passes,
                // the IN list is left empty.
                id = string.Join(",", (id ?? "").Split(',').Select(x => x.Trim()).Where(x => Regex.IsMatch(x, @"^-?\d+$")));
                string sql = string.Format("DELETE FROM ZS_Report_DataColumn WHERE ID in ({0})", id);

                if (sql.Length > 0)
                {
                    DBFunction.ExecuteNonQuery(CommandType.Text, sql.ToString());
                }

                resultDic.Add(JSONResultKeyName_success, true);
                resultDic.Add(JSONResultKeyName_message, "");
                return resultDic;
            }
            catch (Exception ex)
            {
                resultDic.Add(JSONResultKeyName_success, false);
                resultDic.Add(JSONResultKeyName_message, funName + ":" + ex.Message);
                return resultDic;
            }

        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal, so it's
        /// becomes it''s. null stays null, which string.Format renders as empty text.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
