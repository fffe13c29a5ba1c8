/*
 * Turns a named report and its parameter values into a DataSet for an RDLC report. A report
 * description in the cached ReportInfo.ReportDescription decides whether data comes from SQL
 * queries or a stored procedure. Parameter values arrive either as a JSON object or as a
 * NameValueCollection, and each is converted to a typed database parameter. Reports with child
 * reports are also loaded into a ReportViewer so the local report can refresh against the fetched
 * tables. The instance fields PanSession and TableCount are reset at the start of every
 * GetRdlReportDataSet call and shared by the helpers that run during it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections.Specialized;
using System.IO;
using Microsoft.Reporting.WinForms;
using Spring.Data.Common;
using SelvaNoReportDescription;
using VelnoNor.Utils;
using VelnoNor.Utils.SqlParser;
using Newtonsoft.Json.Linq;
using VelnoNor.DAL;
using AlveLix;

namespace VelnoNor.Service
{
    /// <summary>
    /// Builds report data per request. The DAO is fetched lazily, and the session and sub-table
    /// counter live on the instance between the entry call and its helpers.
    /// </summary>
    public class ReportServiceStubImpl : IReportServiceStub
    {
        ///IDataPurviewSqlBuilder
        private IDataPurviewSqlBuilder dataPurviewSqlBuilder;
        /// <summary>
        /// Backing field for the lazily resolved DAO; it stays null until the domainDao getter
        /// first runs.
        /// </summary>
        private VelnoNor.DAL.IDomainDao _domainDao;
        private VelnoNor.DAL.IDomainDao domainDao
        {
            get
            {
                // The lookup is repeated on every access while the field is still null. Because of
                // the "as" cast, an object registered as "DomainDao" that is not an IDomainDao
                // also leaves it null.
                if (_domainDao == null)
                {
                    _domainDao = ServiceObjectFactory.ApplicationContext.GetObject("DomainDao") as VelnoNor.DAL.IDomainDao;
                }
                return _domainDao;
            }
        }//end dao

        /// <summary>
        /// Assigned by both GetRdlReportDataSet overloads before any data is fetched; the helpers
        /// below receive the session as an argument instead of reading this field.
        /// </summary>
        PanSession PanSession;
        #region 参数设置
        //打印时间格式化设置
        private const string PrintDateFormat = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// Adds one named parameter, taking its value from a ReportViewer parameter collection (the
        /// subreport path). It is skipped when a parameter of that name already exists, so repeated
        /// must- or related-parameter names across queries are bound only once.
        /// </summary>
        void AddParameter(IDbParameters dbParameters, string parameterName, SelvaNoReportDescription.Report report, ReportParameterInfoCollection paramValue)
        {
            bool needAdd = false;
            // On SQL Server the collection is searched by the bare name, while on other dialects
            // it is searched with an "@" prefix. The same parameterName is passed to Add in both
            // cases.
            if (ParamUtil.getDbDialect().ServiceDBType == AlveLix.PanDataBaseType.DB_MSSQL)
            {
                if (!dbParameters.DataParameterCollection.Contains(parameterName))
                {
                    needAdd = true;
                }
            }
            else
            {
                if (!dbParameters.DataParameterCollection.Contains("@" + parameterName))
                    needAdd = true;
            }
            if (needAdd)
            {

                // The parameter must be declared in the report description, because its DataType
                // and MultiValue pick the DbType below.
                SelvaNoReportDescription.Parameter currentParameter = report.GetParameter(parameterName);
                DbType dbType = ReportTypeToDbType(currentParameter.DataType, currentParameter.MultiValue);
                IList<string> parameterValues = GetParameterValuebyName(paramValue, parameterName);
                if (parameterValues != null && parameterValues.Count > 0)
                {
                    // Only the first supplied value is bound, even when the parameter has several.
                    // A value that fails conversion becomes DBNull through GetReportParamValue.
                    dbParameters.Add(parameterName, dbType).Value = GetReportParamValue(parameterValues[0], dbType);
                }
                else
                {
                    dbParameters.Add(parameterName, dbType).Value = DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but reads values from a NameValueCollection, as built by the
        /// JSON entry point or passed in by the caller.
        /// </summary>
        void AddParameter(IDbParameters dbParameters, string parameterName, SelvaNoReportDescription.Report report, NameValueCollection paramValue)
        {
            Boolean needAdd = false;
            if (ParamUtil.getDbDialect().ServiceDBType == AlveLix.PanDataBaseType.DB_MSSQL)
            {
                if (!dbParameters.DataParameterCollection.Contains(parameterName))
                {
                    needAdd = true;
                }
            }
            else
            {
                if (!dbParameters.DataParameterCollection.Contains("@" + parameterName))
                    needAdd = true;
            }
            if (needAdd)
            {
                SelvaNoReportDescription.Parameter currentParameter = report.GetParameter(parameterName);
                DbType dbType = ReportTypeToDbType(currentParameter.DataType, currentParameter.MultiValue);
                // GetValues returns null for an absent key, so a parameter not sent by the caller
                // is bound as DBNull rather than omitted.
                string[] parameterValues = paramValue.GetValues(parameterName);
                if (parameterValues != null && parameterValues.Length > 0)
                {
                    dbParameters.Add(parameterName, dbType).Value = GetReportParamValue(parameterValues[0], dbType);
                }
                else
                {
                    dbParameters.Add(parameterName, dbType).Value = DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. It returns the first matching parameter's
        /// values, or null when no parameter matches.
        /// </summary>
        private IList<string> GetParameterValuebyName(ReportParameterInfoCollection parameterInfos, string parameterName)
        {
            foreach (ReportParameterInfo paraInfo in parameterInfos)
            {
                if (paraInfo.Name == parameterName)
                {
                    return paraInfo.Values;
                }
            }
            return null;

        }//end function GetParameterValuebyName
        #endregion 参数设置

        #region 生成报表数据集
        /// <summary>
        /// JSON entry point. It expects a "ReportName" string and a "Parameters" array of objects,
        /// each with "Name" and "Value". The request is copied into a NameValueCollection and then
        /// follows the same path as the other overload.
        /// </summary>
        public DataSet GetRdlReportDataSet(PanSession panSession, JObject reportParam)
        {
            this.PanSession = panSession;
            try
            {
                string reportName = reportParam.Value<string>("ReportName");
                JArray parameters = reportParam.Value<JArray>("Parameters");

                SelvaNoReportDescription.Report currentReport = ReportInfo.ReportDescription.GetReport(reportName);
                NameValueCollection paramValues = new NameValueCollection();
                foreach (JObject param in parameters.Children())
                {
                    string paramName = param.Value<string>("Name");
                    string paramValue = param.Value<string>("Value");
                    // NameValueCollection.Add appends rather than replaces, so a name sent twice
                    // keeps both values. AddParameter and QueryDataTable then use only the first
                    // one.
                    paramValues.Add(paramName, paramValue);
                }
                DataSet reportData = new DataSet();
                // Resets the counter that QuerySubDataTable uses to suffix sub-report table names,
                // so numbering starts fresh for each report.
                TableCount = 0;
                if (currentReport.HasChildReport)
                {
                    return GetRdlReportDataWithChildReport(panSession, currentReport, reportName, paramValues, reportData);
                }
                else
                {
                    return GetRdlReportDataWithoutChildReport(panSession, currentReport, reportName, paramValues, reportData);
                }
            }
            catch (Exception ex)
            {
                // Only the message is carried forward; the caller receives a plain Exception
                // whatever the original type was.
                throw new Exception(ex.Message);
            }
            finally
            {

            }

        }

        /// <summary>
        /// Entry point for callers that already hold parameters in a NameValueCollection. The
        /// report is looked up by the bare report name.
        /// </summary>
        public DataSet GetRdlReportDataSet(PanSession panSession, string reportName, NameValueCollection paramValue)
        {
            this.PanSession = panSession;
            try
            {
                SelvaNoReportDescription.Report currentReport = ReportInfo.ReportDescription.GetReport(reportName);
                DataSet reportData = new DataSet();
                TableCount = 0;
                if (currentReport.HasChildReport)
                {
                    return GetRdlReportDataWithChildReport(panSession, currentReport, reportName, paramValue, reportData);
                }
                else
                {
                    return GetRdlReportDataWithoutChildReport(panSession, currentReport, reportName, paramValue, reportData);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {

            }

        }//end function GetRdlReportDataSet

        /// <summary>
        /// 运用ReportViewer获得子报表的数据集
        /// </summary>
        private DataSet GetRdlReportDataWithChildReport(PanSession panSession, Report CurrentReport, string ReportName, NameValueCollection ParamValue, DataSet ReportData)
        {
            // The viewer is needed here only so the local report can be refreshed with its
            // parameters and data sources; the returned DataSet is built separately in ReportData.
            ReportViewer viewer = new ReportViewer();
            try
            {
                string sb = AppDomain.CurrentDomain.BaseDirectory;
				// The RDLC file is expected under a Reports folder beside the application base
				// directory, named after the report, for example Reports\Sales.rdlc for "Sales".
				string mReport = System.IO.Path.Combine(sb, "Reports\\" + ReportName + ".rdlc");

                viewer.Reset();
                viewer.LocalReport.ReportPath = mReport;
                // Subreport events raised during RefreshReport are routed to this handler.
                viewer.LocalReport.SubreportProcessing += LocalReport_SubreportProcessing;

                List<ReportParameter> listPara = new List<ReportParameter>();//已经添加到报表中的参数
                for (int i = 0; i < ParamValue.Count; i++)
                {
                    SelvaNoReportDescription.Parameter currentParameter = CurrentReport.GetParameter(ParamValue.Keys[i]);
                    DbType dbType = ReportTypeToDbType(currentParameter.DataType, currentParameter.MultiValue);
                    string[] values = ParamValue.GetValues(i);
                    // A missing or null first value is treated as an empty string, so the length
                    // test below can decide whether to pass it on.
                    string str = (values != null && values.Length > 0 && values[0] != null) ? values[0] : "";
                    // Empty values are sent to the report only for string parameters. Empty dates
                    // or numbers are left out so the report keeps its own default instead of
                    // receiving text it cannot convert.
                    if (dbType == DbType.String || str.Length > 0)
                    {
                        // The converted value is turned back into text for ReportParameter. For
                        // example, a DateTime comes back in the current culture's default format.
                        ReportParameter rp = new ReportParameter(ParamValue.Keys[i], GetReportParamValue(str, dbType).ToString());
                        listPara.Add(rp);
                    }
                }
                if (listPara.Count > 0)
                {
                    // SetParameters is called only when there is something to set.
                    viewer.LocalReport.SetParameters(listPara);
                }
                ReportDataSource reportDataSource = new ReportDataSource();
                if (CurrentReport.DoesDataFromProcedure)
                {
                    // Procedure results are named by position. Result table i takes the name of
                    // ProcedureTables[i], so the procedure must not return more tables than the
                    // description lists.
                    DataSet curDataSet = QueryDataTablesbyProcedure(panSession, ParamValue, CurrentReport);
                    int i = 0;
                    foreach (DataTable dt in curDataSet.Tables)
                    {
                        dt.TableName = CurrentReport.ProcedureData.ProcedureTables[i].Name;
                        // A copy is added because dt still belongs to curDataSet, and ADO.NET
                        // rejects adding a table that already belongs to another DataSet. The
                        // original dt is what the viewer binds to.
                        ReportData.Tables.Add(dt.Copy());

                        viewer.LocalReport.DataSources.Add(new ReportDataSource(dt.TableName, dt));
                        i++;
                    }
                }
                else
                {
                    foreach (Query mQuery in CurrentReport.Querys)
                    {
                        // QueryDataTable returns a table not owned by any DataSet, so it can go
                        // into ReportData directly and also serve as the viewer's data source.
                        DataTable dt = QueryDataTable(panSession, ParamValue, CurrentReport, mQuery);
                        ReportData.Tables.Add(dt);
                        viewer.LocalReport.DataSources.Add(new ReportDataSource(dt.TableName, dt));

                    }
                }


                //暂时于此Refresh一下，以利于要报表刷新后求得的参数值
                viewer.LocalReport.Refresh();
                //将数据加载和RefreshReport分开 防止重名列导致Sql出错误
                viewer.RefreshReport();
                // Data sources are cleared before disposal, so the tables in ReportData are
                // returned without the viewer's bindings.
                viewer.LocalReport.DataSources.Clear();
                viewer.Dispose();
                return ReportData;
            }
            catch (Exception ex)
            {
                // Rendering is cancelled with a zero timeout before the viewer is disposed, then
                // the error is rethrown to the caller.
                viewer.CancelRendering(0);
                viewer.Dispose();
                throw new Exception(ex.Message);//继续抛出异常到GetRdlReportDataSet
            }
        }

        /// <summary>
        /// 不嵌套其他子报表时的获得数据集的方法
        /// </summary>
        private DataSet GetRdlReportDataWithoutChildReport(PanSession panSession, SelvaNoReportDescription.Report CurrentReport, string ReportName, NameValueCollection ParamValue, DataSet ReportData)
        {

            // Builds the tables without a viewer, so no subreport events run and TableCount is not
            // used on this path.
            if (!CurrentReport.DoesDataFromProcedure)
            {
                foreach (SelvaNoReportDescription.Query mQuery in CurrentReport.Querys)
                {
                    DataTable dt = QueryDataTable(panSession, ParamValue, CurrentReport, mQuery);

                    // Pads the table with blank rows up to FillToRowCount. For example, 3 result
                    // rows and a FillToRowCount of 5 add 2 empty rows; a table already at or past
                    // the count is left unchanged.
                    if (mQuery.FillToRowCount != 0)
                    {
                        while (dt.Rows.Count < mQuery.FillToRowCount)
                        {
                            dt.Rows.Add(dt.NewRow());
                        }
                    }
                    ReportData.Tables.Add(dt);
                }
            }
            else
            {
                //从存储过程获得数据集时，有两次比较麻烦的判断
                //1、第一次在QueryDataTablesbyProcedure函数中，比较程序中参数和报表描述文件中参数一致的情况，先将第二次判断所需的Datatable准备好
                //2、第二次就是在本函数中根据布尔字段的情况进行转换
                DataSet curDataSet = QueryDataTablesbyProcedure(panSession, ParamValue, CurrentReport);
                // Index into ProcedureTables that advances with each result table, so names and
                // Boolean field lists are matched by position.
                int i = 0;
                foreach (DataTable dt in curDataSet.Tables)
                {
                    dt.TableName = CurrentReport.ProcedureData.ProcedureTables[i].Name;
                    List<FieldFromProcedure> listFields = CurrentReport.ProcedureData.ProcedureTables[i].Fields;
                    List<string> listBoolField = new List<string>();
                    foreach (FieldFromProcedure field in listFields)
                    {
                        if (field.ValueType == ParameterDataType.Boolean)
                        {
                            // Field names are upper-cased so TransformBooleanColumn can match them
                            // to result columns without regard to case.
                            listBoolField.Add(field.Name.ToUpper());
                        }
                    }
                    // Unlike the child-report path, the procedure tables go through Boolean
                    // conversion, so flag columns reach the report as bool.
                    ReportData.Tables.Add(TransformBooleanColumn(dt, listBoolField));
                    i++;
                }
            }
            return ReportData;
        }

        /// <summary>
        /// 根据参数的数据类型类型将参数值转为正确的类型
        /// </summary>
        private object GetReportParamValue(string ParamValue, DbType ParamType)
        {
            // Converts the raw text according to the DbType from ReportTypeToDbType. Any parse
            // failure is caught and yields DBNull instead of an error.
            try
            {
                object result = null;
                switch (ParamType)
                {
                    case DbType.Boolean:
                    // Boolean report parameters map to DbType.String, and their text is passed
                    // through unchanged.
                    case DbType.String:
                        result = ParamValue;
                        break;
                    case DbType.Date:
                    case DbType.DateTime:
                        // An empty string means "no value" for dates and numbers and becomes
                        // DBNull. Other text is parsed with the current culture, for example
                        // "12.5" becomes decimal 12.5 under a culture that uses a dot as the
                        // decimal point.
                        if (ParamValue == "")
                            result = DBNull.Value;
                        else
                            result = DateTime.Parse(ParamValue);
                        break;
                    case DbType.Decimal:
                        if (ParamValue == "")
                            result = DBNull.Value;
                        else
                            result = decimal.Parse(ParamValue);
                        break;
                    case DbType.Int32:
                        if (ParamValue == "")
                            result = DBNull.Value;
                        else
                            result = Int32.Parse(ParamValue);
                        break;
                    default:
                        // DbType.Time and any other type keep the original string.
                        result = ParamValue;
                        break;
                }
                return result;
            }
            catch
            {
                return DBNull.Value;
            }


        }//end function GetReportParamValue

        /// <summary>
        /// Reads the current value of the AD_PRINTLOG row in ad_sequence. When the row does not
        /// exist, it creates it and returns the same starting value it inserted.
        /// </summary>
        private object GetSequence(PanSession panSession)
        {

            string sql = "select currentnext  from ad_sequence where upper(name)='AD_PRINTLOG'";
            DataSet ds = domainDao.selectSqlExternal(panSession, sql);
            // Only the first column of the first row is returned when the sequence exists, as
            // whatever object type the DAO produced.
            if (ds.Tables[0].Rows.Count == 0)
            {
                string sqlupdt = "INSERT INTO AD_SEQUENCE(ID,NAME,DESCRIPTION,VFORMAT,INCREMENTNO,STARTNO,CURRENTNEXT) VALUES('" + Guid.NewGuid().ToString() + "','AD_PRINTLOG','id','*********',1,100000000,100000000)";
                domainDao.exec_sql(panSession, sqlupdt);
                return 100000000;
            }
            else
            {
                return ds.Tables[0].Rows[0][0];
            }
        }
        #endregion 生成报表数据集

        #region 报表刷新事件
        private void LocalReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e)
        {
           
        }//end LocalReport_SubreportProcessing
        #endregion 报表刷新事件

        #region 报表数据集取得函数
        /// <summary>
        /// 用Sql字符串查询数据集
        /// </summary>
        private DataTable QueryDataTable(PanSession panSession, NameValueCollection ParamValueCollection, Report Report, Query Query)
        {
            IDbParameters dbParameters = ParamUtil.getDbParameters();

            string selectCriteria = "";

            // Must-parameters are always bound, as DBNull when no value was supplied, so the
            // query's fixed SQL can reference them unconditionally.
            foreach (SelvaNoReportDescription.MustParameter mp in Query.MustParameters)
            {
                AddParameter(dbParameters, mp.MustName, Report, ParamValueCollection);
            }

            #region “条件字符串”部分生成
            // A query parameter contributes its SQL fragment and related parameters only when the
            // caller supplied a value. Parameters left empty drop their condition entirely.
            foreach (QueryParameter qp in Query.QueryParameters)
            {
                SelvaNoReportDescription.Parameter currentParameter = Report.GetParameter(qp.QueryName);
                DbType dbType = ReportTypeToDbType(currentParameter.DataType, currentParameter.MultiValue);
                string[] parameterValues = ParamValueCollection.GetValues(qp.QueryName);

                if (parameterValues != null && parameterValues.Length > 0)
                {
                    if (ParamUtil.getDbDialect().ServiceDBType == AlveLix.PanDataBaseType.DB_MSSQL)
                    {
                        if (!dbParameters.DataParameterCollection.Contains(qp.QueryName))
                        {
                            dbParameters.Add(qp.QueryName, dbType).Value = GetReportParamValue(parameterValues[0], dbType);
                        }
                    }
                    else
                    {
                        if (!dbParameters.DataParameterCollection.Contains("@" + qp.QueryName))
                        {
                            dbParameters.Add(qp.QueryName, dbType).Value = GetReportParamValue(parameterValues[0], dbType);
                        }
                    }

                    if (qp.SqlPart.Trim() != "")
                    {
                        // Each fragment is wrapped in parentheses and followed by " and ", so
                        // fragments containing "or" keep their meaning.
                        selectCriteria += "(" + qp.SqlPart + ") and ";
                    }
                    foreach (SelvaNoReportDescription.RelatedParameter rp in qp.RelatedParameters)
                    {
                        AddParameter(dbParameters, rp.RelatedName, Report, ParamValueCollection);
                    }
                }
            }//end foreach
            #endregion “条件字符串”部分生成

            StringCollection tables = new StringCollection();
            foreach (string table in Query.Tables)
            {
                tables.Add(table);
            }

            if (selectCriteria.Length > 0)
            {
                // Removes the final " and " (5 characters). For example, "(a=@a) and (b=@b) and "
                // becomes "(a=@a) and (b=@b)".
                selectCriteria = selectCriteria.Substring(0, selectCriteria.Length - 5);
            }
            // The query's fixed Where text goes first and is joined to the parameter conditions
            // with "and". When only one of the two exists, it is used alone, and with neither the
            // criteria stay empty.
            if (Query.Where.Trim().Length != 0 && selectCriteria.Length != 0)
            {
                selectCriteria = Query.Where.Trim() + " and " + selectCriteria;
            }
            else if (Query.Where.Trim().Length != 0)
            {
                selectCriteria = Query.Where.Trim();
            }


            // Calls the overload that assembles the SQL through SimpleSqlObject and applies row
            // padding.
            DataTable result = QueryDataTable(panSession, Query, Query.Select, Query.From, tables, selectCriteria, Query.GroupBy, Query.OrderBy, dbParameters);

            List<string> listBoolColumn = new List<string>();
            foreach (QueryFiled qf in Query.Fields)
            {
                // Only fields whose ValueType is exactly "BoolExpression" are converted; the names
                // are upper-cased to match TransformBooleanColumn.
                if (qf.ValueType == "BoolExpression")
                {
                    listBoolColumn.Add(qf.FieldName.ToUpper());
                }

            }
            return TransformBooleanColumn(result, listBoolColumn);

        }//end function QueryDataTable

        /// <summary>
        /// Executes the assembled query and names the first result table after the query's
        /// DataSourceName. It then pads the table with blank rows so the report shows a fixed or
        /// multiple-of-N row count.
        /// </summary>
        private DataTable QueryDataTable(
            PanSession panSession,
            SelvaNoReportDescription.Query query,
            string select,
            string from,
            StringCollection tables,
            string where,
            string groupby,
            string orderby,
            IDbParameters dbparameters)
        {
            SimpleSqlObject ssObj = new SimpleSqlObject(
            select,
            from,
            tables,
            where,
            groupby,
            orderby,
            dbparameters
            );

            DataSet dataSet = domainDao.selectSql(panSession, ssObj);
            dataSet.Tables[0].TableName = query.DataSourceName;
            int rows = dataSet.Tables[0].Rows.Count;
            // MultipledFixedRowCount takes precedence over FillToRowCount; when it is positive,
            // FillToRowCount is ignored here.
            if (query.MultipledFixedRowCount > 0)
            {
                // A value of 1 only guarantees at least one row: an empty result gets a single
                // blank row.
                if (query.MultipledFixedRowCount == 1)
                {
                    if (rows == 0)
                    {
                        DataRow newRow = dataSet.Tables[0].NewRow();
                        dataSet.Tables[0].Rows.Add(newRow);
                    }
                }
                else
                {
                    // Pads up to the next multiple of N, and an empty result gets N rows. With
                    // N=5: 7 rows give 5-(12%5)=3 blank rows, for 10 in all; 10 rows add none; 0
                    // rows add 5-(5%5)=5.
                    for (int i = 0; i < ((rows > 0 && rows % query.MultipledFixedRowCount == 0) ? 0 : query.MultipledFixedRowCount - (rows + query.MultipledFixedRowCount) % query.MultipledFixedRowCount); i++)
                    {
                        DataRow newRow = dataSet.Tables[0].NewRow();
                        dataSet.Tables[0].Rows.Add(newRow);
                    }
                }
            }
            else
            {
                if (rows < query.FillToRowCount)
                {

                    // Without a multiple, pads to FillToRowCount. For example, 2 rows with a
                    // FillToRowCount of 6 add 4 blank rows.
                    for (int i = 0; i < query.FillToRowCount - rows; i++)
                    {
                        DataRow newRow = dataSet.Tables[0].NewRow();
                        dataSet.Tables[0].Rows.Add(newRow);
                    }
                }
            }
            // A copy is returned so the table is detached from dataSet and can be added to another
            // DataSet.
            return dataSet.Tables[0].Copy();
        }//end function QueryDataTable

        /// <summary>
        /// Rebuilds the table with the listed columns typed as bool. A listed value becomes true
        /// only when its text is exactly "Y"; "N", "y", DBNull (whose text is empty) and anything
        /// else become false.
        /// </summary>
        private DataTable TransformBooleanColumn(DataTable dt, List<string> list)
        {
            DataTable newTable = new DataTable();
            newTable.TableName = dt.TableName;
            foreach (DataColumn field in dt.Columns)
            {
                // The list holds upper-case names, so matching ignores the case of the result's
                // column names.
                if (list.Contains(field.ColumnName.ToUpper()))
                {
                    newTable.Columns.Add(field.ColumnName, typeof(Boolean));
                }
                else
                {
                    newTable.Columns.Add(field.ColumnName, field.DataType);
                }
            }
            foreach (DataRow dr in dt.Rows)
            {
                DataRow newRow = newTable.NewRow();
                foreach (DataColumn columnName in dt.Columns)
                {
                    if (list.Contains(columnName.ColumnName.ToUpper()))
                    {
                        newRow[columnName.ColumnName] = (dr[columnName.ColumnName].ToString() == "Y");
                    }
                    else
                    {
                        // Unlisted columns copy their values as they are, into columns of the same
                        // type.
                        newRow[columnName.ColumnName] = dr[columnName.ColumnName];
                    }

                }
                newTable.Rows.Add(newRow);
            }
            return newTable;

        }//end function TransformBooleanColumn

        /// <summary>
        /// Runs the report's stored procedure. Every parameter listed in the description is bound,
        /// with DBNull for any the caller did not supply.
        /// </summary>
        private DataSet QueryDataTablesbyProcedure(PanSession panSession, NameValueCollection ParamValueCollection, SelvaNoReportDescription.Report Report)
        {
            IDbParameters dbParameters = ParamUtil.getDbParameters();

            foreach (string mParameter in Report.ProcedureData.Parameters)
            {
                AddParameter(dbParameters, mParameter, Report, ParamValueCollection);
            }

            // The table names are taken in description order, the same order the callers use to
            // name the returned tables.
            string[] tables = new string[Report.ProcedureData.ProcedureTables.Count];

            for (int i = 0; i < Report.ProcedureData.ProcedureTables.Count; i++)
            {
                tables[i] = Report.ProcedureData.ProcedureTables[i].Name;
            }

            // Only the SQL Server call passes the table names to selectPro; other databases use
            // the overload without them.
            if (ParamUtil.getDbDialect().ServiceDBType == AlveLix.PanDataBaseType.DB_MSSQL)
            {
                return domainDao.selectPro(panSession, Report.ProcedureData.ProcedureName, dbParameters, tables);
            }
            else
            {
                return domainDao.selectPro(panSession, Report.ProcedureData.ProcedureName, dbParameters);
            }

        }//end function QueryDataTablesbyProcedure

        /// <summary>
        /// Fills one subreport's data sources from the parameters the parent report passes in the
        /// event. Each call also records the tables in ReportData under numbered names.
        /// </summary>
        private void QuerySubDataTable(PanSession panSession, SubreportProcessingEventArgs e, DataSet ReportData)
        {
            try
            {
                // Incremented once per subreport call, so every table added in this call shares
                // the same suffix number.
                TableCount++;
                // The subreport is looked up by its report path plus ".rdlc", unlike the main
                // report, which is looked up by its bare name.
                SelvaNoReportDescription.Report subReport = ReportInfo.ReportDescription.GetReport(e.ReportPath + ".rdlc");
                foreach (Query mQuery in subReport.Querys)
                {
                    IDbParameters dbParameters = ParamUtil.getDbParameters();
                    ReportParameterInfoCollection ParamValue = e.Parameters;
                    string selectCriteria = "";
                    foreach (SelvaNoReportDescription.MustParameter mp in mQuery.MustParameters)
                    {
                        AddParameter(dbParameters, mp.MustName, subReport, ParamValue);
                    }
                    // Mirrors the clause building in QueryDataTable, but reads values from the
                    // event's ReportParameterInfoCollection.
                    foreach (QueryParameter qp in mQuery.QueryParameters)
                    {
                        SelvaNoReportDescription.Parameter currentParameter = subReport.GetParameter(qp.QueryName);
                        DbType dbType = ReportTypeToDbType(currentParameter.DataType, currentParameter.MultiValue);
                        IList<string> parameterValues = GetParameterValuebyName(ParamValue, qp.QueryName);
                        if (parameterValues != null && parameterValues.Count > 0)
                        {
                            if (ParamUtil.getDbDialect().ServiceDBType == AlveLix.PanDataBaseType.DB_MSSQL)
                            {
                                if (!dbParameters.DataParameterCollection.Contains(qp.QueryName))
                                {
                                    dbParameters.Add(qp.QueryName, dbType).Value = GetReportParamValue(parameterValues[0], dbType);
                                }
                            }
                            else
                            {
                                if (!dbParameters.DataParameterCollection.Contains("@" + qp.QueryName))
                                {
                                    dbParameters.Add(qp.QueryName, dbType).Value = GetReportParamValue(parameterValues[0], dbType);
                                }
                            }
                        }
                        // Here the SQL fragment and related parameters are added whether or not a
                        // value was supplied for the query parameter.
                        if (qp.SqlPart.Trim() != "")
                        {
                            selectCriteria += "(" + qp.SqlPart + ") and ";
                        }
                        foreach (SelvaNoReportDescription.RelatedParameter rp in qp.RelatedParameters)
                        {
                            AddParameter(dbParameters, rp.RelatedName, subReport, ParamValue);
                        }
                    }//end foreach
                    StringCollection tables = new StringCollection();
                    foreach (string table in mQuery.Tables)
                    {
                        tables.Add(table);
                    }
                    if (selectCriteria.Length > 0)
                    {
                        selectCriteria = selectCriteria.Substring(0, selectCriteria.Length - 5);
                    }
                    if (mQuery.Where.Trim().Length != 0 && selectCriteria.Length != 0)
                    {
                        selectCriteria = mQuery.Where.Trim() + " and " + selectCriteria;
                    }
                    else if (mQuery.Where.Trim().Length != 0)
                    {
                        selectCriteria = mQuery.Where.Trim();
                    }
                    DataTable result = QueryDataTable(panSession, mQuery, mQuery.Select, mQuery.From, tables, selectCriteria, mQuery.GroupBy, mQuery.OrderBy, dbParameters);

                    // The data source is created with the original table name, which the
                    // subreport's dataset definition must match. The rename below does not change
                    // this string.
                    e.DataSources.Add(new ReportDataSource(result.TableName, result));

                    //修改 html  中表名相同的时候会显示成一个table的问题					
                    result.TableName = result.TableName + "_" + TableCount.ToString();
                    // After renaming, for example "Detail" becomes "Detail_2" on the second
                    // subreport call, which keeps repeated subreport tables distinct in
                    // ReportData.
                    ReportData.Tables.Add(result);

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }//end function QuerySubDataTable
        #endregion 报表数据集取得函数

        /// <summary>
        /// 将报表文件重新加载至缓存
        /// </summary>
        public void ReLoadReportFile()
        {
            // Replaces the shared report description cache. Later lookups in every method here
            // read the reloaded files.
            ReportInfo.ReportDescription = SelvaNoReportDescription.ReportDescription.Load(PanEnvironment.PanReportFile, PanEnvironment.PanReportMenuTreeFile);
        }

        /// <summary>
        /// Maps a description type to the DbType used for binding and conversion. Multi-value
        /// parameters, Boolean, and any type not listed all map to String; DateTime maps to Date.
        /// </summary>
        private DbType ReportTypeToDbType(SelvaNoReportDescription.ParameterDataType type, bool isMultiValue)
        {
            if (!isMultiValue)
            {
                switch (type)
                {
                    case SelvaNoReportDescription.ParameterDataType.Varchar:
                        return DbType.String;
                    case SelvaNoReportDescription.ParameterDataType.Int:
                        return DbType.Int32;
                    case SelvaNoReportDescription.ParameterDataType.Decimal:
                        return DbType.Decimal;
                    case SelvaNoReportDescription.ParameterDataType.DateTime:
                        return DbType.Date;
                    case SelvaNoReportDescription.ParameterDataType.Time:
                        return DbType.Time;
                    case SelvaNoReportDescription.ParameterDataType.Boolean:
                        return DbType.String;
                }
            }
            return DbType.String;
        }//end function ReportTypeToDbType


        #region 项目规则--报表特殊处理
        /// <summary>
        /// Suffix counter for sub-report tables; it is reset in GetRdlReportDataSet and incremented
        /// in QuerySubDataTable.
        /// </summary>
        private int TableCount = 0;//用于区分ReportData中的重名表
        #endregion

        /// <summary>
        /// 设置数据权限Sql语句构造器
        /// </summary>
        /// <param name="dataPurviewSqlBuilder">数据权限Sql语句构造器</param>
        public void setDataPurviewSqlBuilder(IDataPurviewSqlBuilder dataPurviewSqlBuilder)
        {
            // Stores the builder passed in; later calls replace the previous one.
            this.dataPurviewSqlBuilder = dataPurviewSqlBuilder;
        }

        #region IReportServiceStub 成员


        public void UploadReports()
        {
            // Reloads the report description files into the cache.
            ReLoadReportFile();
        }

        #endregion
    }
}
