/*
 * Runs SQL text and stored procedures through the Spring AdoTemplate inherited from AdoDaoSupport,
 * adapting the SQL to the configured database dialect first. The select methods pass SQL through
 * the dialect's ConvertJoinClause. The selectSql and exec_sql methods instead rewrite it with
 * SqlHelper.convertToOracleSql, and only when the service database is Oracle. Every select
 * overload returns a DataSet tagged with the ExtendedProperties ThisCount, ThisStart and
 * TotalCount, where the total comes from a count query built by SqlHelper.getCountSql.
 * getNextIdByADO reads a counter row in ad_sequence and then calls InitSequence when the row is
 * missing or UpdateSequence when it exists.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;
using Spring.Data.Common;
using Spring.Data.Core;
using AlveLix;
using VelnoNor.Utils;
using Common.Logging;

namespace VelnoNor.DAL
{
    /// <summary>
    /// Keeps no state of its own beyond the logger; every command goes through the AdoTemplate that
    /// AdoDaoSupport supplies.
    /// </summary>
    public class AdoDaoImpl : AdoDaoSupport, IAdoDao
    {

        private static readonly ILog LOG = LogManager.GetLogger("AdoDaoImpl");

        public object selectScalar(string sql)
        {
            // The dialect conversion runs before execution, so callers may pass join syntax that
            // the current database would not accept as written.
            sql = ParamUtil.getDbDialect().ConvertJoinClause(sql);
            return AdoTemplate.ExecuteScalar(CommandType.Text, sql);
        }

        public object selectScalar(string sqlWithParam, IDbParameters dbParameters)
        {
            sqlWithParam = ParamUtil.getDbDialect().ConvertJoinClause(sqlWithParam);
            return AdoTemplate.ExecuteScalar(CommandType.Text, sqlWithParam, dbParameters);
        }

        public DataSet select(string sql)
        {
            sql = ParamUtil.getDbDialect().ConvertJoinClause(sql);
            // The count query is derived from the already converted text, so the count and the
            // data query run the same statement.
            string countSql = SqlHelper.getCountSql(sql);
            string totalcount = AdoTemplate.ExecuteScalar(CommandType.Text, countSql).ToString();
            DataSet ds = AdoTemplate.DataSetCreate(CommandType.Text, sql);
            // When more than one table comes back, the first is dropped so Tables[0] is the table
            // that gets counted; with two tables, the second becomes index 0.
            if (ds.Tables != null && ds.Tables.Count > 1)
            {
                ds.Tables.RemoveAt(0);
            }
            int thiscount = 0;
            if (ds.Tables.Count > 0)
            {
                thiscount = ds.Tables[0].Rows.Count;
            }

            // ThisStart is fixed at "1" here because the whole result is returned unpaged; all
            // three values are stored as strings.
            ds.ExtendedProperties.Add("ThisCount", thiscount.ToString());
            ds.ExtendedProperties.Add("ThisStart", "1");
            ds.ExtendedProperties.Add("TotalCount", totalcount);
            return ds;
        }

        /// <summary>
        /// Same as the unparameterised select, except that dbParameters are bound to both the count
        /// query and the data query.
        /// </summary>
        public DataSet select(string sqlWithParam, IDbParameters dbParameters)
        {
            sqlWithParam = ParamUtil.getDbDialect().ConvertJoinClause(sqlWithParam);
            string countSql = SqlHelper.getCountSql(sqlWithParam);
            string totalcount = AdoTemplate.ExecuteScalar(CommandType.Text, countSql, dbParameters).ToString();
            DataSet ds = AdoTemplate.DataSetCreateWithParams(CommandType.Text, sqlWithParam, dbParameters);
            if (ds.Tables != null && ds.Tables.Count > 1)
            {
                ds.Tables.RemoveAt(0);
            }
            int thiscount = 0;
            if (ds.Tables.Count > 0)
            {
                thiscount = ds.Tables[0].Rows.Count;
            }

            ds.ExtendedProperties.Add("ThisCount", thiscount.ToString());
            ds.ExtendedProperties.Add("ThisStart", "1");
            ds.ExtendedProperties.Add("TotalCount", totalcount);
            return ds;
        }

        /// <summary>
        /// 带分页参数的查询
        /// </summary>
        /// <param name="sql"></param>
        public DataSet select(string sql, decimal start, decimal last)
        {
            sql = ParamUtil.getDbDialect().ConvertJoinClause(sql);
            string countSql = SqlHelper.getCountSql(sql);
            long totalcount = 0;
            DataSet ds = null;

            // The dialect's LimitQuery executes the paged query itself, receiving start and last
            // unchanged.
            ds = ParamUtil.getDbDialect().LimitQuery(AdoTemplate, sql, start, last); //分页查询

            if (ds.Tables != null && ds.Tables.Count > 1)
            {
                ds.Tables.RemoveAt(0);
            }

            int thiscount = 0;
            int thisstart = 1;
            if (ds.Tables.Count > 0)
            {
                thiscount = ds.Tables[0].Rows.Count;

                // The decimal start is cast to int, which truncates it, and is then raised to at
                // least 1: start 0 gives 1, 21.7 gives 21.
                thisstart = (int)start;
                thisstart = thisstart > 0 ? thisstart : 1;

                // The count query runs only when the page has rows, so a start past the last row
                // leaves ThisCount and TotalCount both at 0.
                if (thiscount > 0)
                {
                    totalcount = Convert.ToInt64(AdoTemplate.ExecuteScalar(CommandType.Text, countSql));
                }
            }

            ds.ExtendedProperties.Add("ThisCount", thiscount.ToString());
            ds.ExtendedProperties.Add("ThisStart", thisstart.ToString());
            ds.ExtendedProperties.Add("TotalCount", totalcount.ToString());
            return ds;
        }

        /// <summary>
        /// 带分页参数的查询
        /// </summary>
        /// <param name="sqlWithParam"></param>
        /// <param name="dbParameters"></param>
        /// <param name="start"></param>
        /// <param name="last"></param>
        /// <returns></returns>
        public DataSet select(string sqlWithParam, IDbParameters dbParameters,
            decimal start, decimal last)
        {
            // Both bounds at zero mean no paging: the unpaged overload runs the count
            // unconditionally and reports ThisStart as "1".
            if (start == 0 && last == 0)
            {
                return select(sqlWithParam, dbParameters);
            }
            sqlWithParam = ParamUtil.getDbDialect().ConvertJoinClause(sqlWithParam);
            string countSql = SqlHelper.getCountSql(sqlWithParam);

            long totalcount = 0;
            DataSet ds = null;
            int thiscount = 0;
            int thisstart = 1;
            // For SQL Server, the caller's SQL is wrapped in a derived table and filtered on
            // tempRowNumber, so that SQL must already expose a column of that name. With start 11
            // and last 20, rows 11 to 20 are kept, both ends inclusive. This branch does not drop
            // a leading extra table.
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.SQLServer)
            {
                string selectSql = string.Format("select  * from ({0})t where tempRowNumber >={1} and  tempRowNumber <={2}", sqlWithParam, start, last);
                ds = AdoTemplate.DataSetCreateWithParams(CommandType.Text, selectSql, dbParameters);
            }
            else
            {
                // Other dialects page through LimitQuery with the parameters bound, and then drop
                // a leading extra table as the unpaged selects do.
                ds = ParamUtil.getDbDialect().LimitQuery(AdoTemplate, sqlWithParam, dbParameters, start, last); //分页查询
                if (ds.Tables != null && ds.Tables.Count > 1)
                {
                    ds.Tables.RemoveAt(0);
                }
            }
            if (ds.Tables.Count > 0)
            {
                thiscount = ds.Tables[0].Rows.Count;

                thisstart = (int)start;
                thisstart = thisstart > 0 ? thisstart : 1;

                if (thiscount > 0)
                {
                    totalcount = Convert.ToInt64(AdoTemplate.ExecuteScalar(CommandType.Text, countSql, dbParameters));
                }
            }

            ds.ExtendedProperties.Add("ThisCount", thiscount.ToString());
            ds.ExtendedProperties.Add("ThisStart", thisstart.ToString());
            ds.ExtendedProperties.Add("TotalCount", totalcount.ToString());

            return ds;
        }





        /// <summary>
        /// 带分页参数的查询
        /// </summary>
        /// <param name="sqlWithParam"></param>
        /// <param name="dbParameters"></param>
        /// <param name="start"></param>
        /// <param name="last"></param>
        /// <returns></returns>
        public DataSet selectWorkFlow(string sqlWithParam, IDbParameters dbParameters,
            decimal start, decimal last)
        {
            // Delegates unchanged, so it inherits the zero-bounds fallback and the per-dialect
            // paging of select.
            return select(sqlWithParam, dbParameters, start, last);
        }

        public DataSet selectSql(string sqlWithParam, IDbParameters dbParameters)
        {
            // Unlike select, there is no ConvertJoinClause step and no count metadata; only the
            // Oracle rewrite is applied.
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                sqlWithParam = SqlHelper.convertToOracleSql(sqlWithParam); //转换成oracle可以识别的sql
            }
            DataSet ds = AdoTemplate.DataSetCreateWithParams(CommandType.Text, sqlWithParam, dbParameters);
            return ds;
        }


        public DataSet selectSql(string sql)
        {
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                sql = SqlHelper.convertToOracleSql(sql); //转换成oracle可以识别的sql
            }
            DataSet ds = AdoTemplate.DataSetCreate(CommandType.Text, sql);
            return ds;
        }



        /// <summary>
        /// Runs the stored procedure with the parameters exactly as the caller built them.
        /// </summary>
        public DataSet selectPro(string ProName, IDbParameters dbParameters)
        {
            DataSet ds = AdoTemplate.DataSetCreateWithParams(CommandType.StoredProcedure, ProName, dbParameters);
            return ds;
        }

        public DataSet selectPro(string ProName, IDbParameters dbParameters, string[] CursorCollection)
        {
            DataSet ds;
            // Each cursor name is appended to the caller's dbParameters as an output RefCursor, so
            // reusing the same collection would add those parameters a second time.
            foreach (string s in CursorCollection)
            {
                dbParameters.AddOut(s, OracleDbType.RefCursor);
            }
            ds = AdoTemplate.DataSetCreateWithParams(CommandType.StoredProcedure, ProName, dbParameters);
            return ds;
        }

        public DataSet DataSetCreateByProcedure(string procedureName)
        {
            DataSet ds = AdoTemplate.DataSetCreate(CommandType.StoredProcedure, procedureName);
            return ds;
        }

        /// <summary>
        /// 调用存储过程,该存储过程返回flag和message
        /// </summary>
        /// <param name="spName"></param>
        /// <param name="dbParameters"></param>
        /// <returns></returns>
        public string exec_sp(string spName, IDbParameters dbParameters)
        {
            // The two output parameters are appended last, which is why their values can be read
            // back by position at Count-2 and Count-1.
            dbParameters.AddOut("flag", DbType.String, 1);
            dbParameters.AddOut("message", DbType.String, 255);
            object obj = AdoTemplate.ExecuteScalar(CommandType.StoredProcedure, spName, dbParameters);
            string flag = dbParameters[dbParameters.Count - 2].Value as string;
            string message = dbParameters[dbParameters.Count - 1].Value as string;
            // Any flag other than "Y" or "y", null included, becomes "N". A flag "y" with message
            // "ok" yields "Y&ok", and a null message yields "Y&" because string concatenation
            // treats null as empty.
            flag = flag == "Y" || flag == "y" ? "Y" : "N";
            return flag + "&" + message;
        }

        public int RunProcedure(string proName, IDbParameters dbParameters)
        {
            // Returns the affected-row count reported by ExecuteNonQuery.
            return AdoTemplate.ExecuteNonQuery(CommandType.StoredProcedure, proName, dbParameters);
        }
        /// <summary>
        /// 调用存储过程
        /// </summary>
        /// <param name="proName">存储过程名</param>
        /// <returns></returns>
        public int RunProcedure(string proName)
        {
            return AdoTemplate.ExecuteNonQuery(CommandType.StoredProcedure, proName);
        }

        /// <summary>
        /// 执行Sql
        /// </summary>
        /// <param name="sql">sql字符串</param>
        /// <returns></returns>
        public int exec_sql(string sql)
        {
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                sql = SqlHelper.convertToOracleSql(sql); //转换成oracle可以识别的sql
            }

            return AdoTemplate.ExecuteNonQuery(CommandType.Text, sql);
        }

        public int exec_sqlwithParam(string sql, IDbParameters dbParameters)
        {
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                sql = SqlHelper.convertToOracleSql(sql); //转换成oracle可以识别的sql
            }

            return AdoTemplate.ExecuteNonQuery(CommandType.Text, sql, dbParameters);
        }

        public object selectScalarByProcedure(string procedureName)
        {
            return AdoTemplate.ExecuteScalar(CommandType.StoredProcedure, procedureName);
        }

        public object selectScalarByProcedure(string procedureName, IDbParameters dbParameters)
        {
            return AdoTemplate.ExecuteScalar(CommandType.StoredProcedure, procedureName, dbParameters);
        }

        /// <summary>
        /// 通过ADO获取新序列
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public decimal getNextIdByADO(string name)
        {
            // The name is upper-cased and has its single quotes doubled before it goes into the
            // literal. SQL Server text uses the rowlock,xlock table hint, and Oracle text uses for
            // update.
            string sql = "select CURRENTNEXT from ad_sequence with(rowlock,xlock) where name='" + name.ToUpper().Replace("'", "''") + "'";

            if (ParamUtil.getDbDialect().ServiceDBType == AlveLix.PanDataBaseType.Oracle)
            {
                sql = @"select CURRENTNEXT from ad_sequence where name='" + name.ToUpper().Replace("'", "''") + @"' for update ";
            }

            object result = AdoTemplate.ExecuteScalar(CommandType.Text, sql);
            // A missing row creates the counter and hands out 100000000. Otherwise the value read
            // is returned and the row is then incremented, so a read of 100000005 returns
            // 100000005 and leaves 100000006 stored.
            if (result == null)
            {
                InitSequence(name);
                return 100000000m;
            }
            else
            {
                UpdateSequence(name);
                return Convert.ToDecimal(result);
            }
        }

        /// <summary>
        /// 通过ＡＤＯ来更新序列表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int UpdateSequence(string tableName)
        {
            // The name is upper-cased the same way as in the lookup, so the update hits the row
            // that getNextIdByADO read.
            string sql = @"Update ad_sequence set currentnext=currentnext+1 where name='" + tableName.ToUpper().Replace("'", "''") + "'";

            return AdoTemplate.ExecuteNonQuery(CommandType.Text, sql);
        }

        /// <summary>
        /// 通过ADO初始化序列表
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int InitSequence(string tableName)
        {
            // Inserts a new counter row with a GUID id, STARTNO 100000000 and CURRENTNEXT
            // 100000001, because getNextIdByADO has already handed out 100000000 for this name.
            string sql = @"INSERT INTO AD_SEQUENCE(ID,NAME,DESCRIPTION,VFORMAT,INCREMENTNO,STARTNO,CURRENTNEXT) VALUES('"
                + Guid.NewGuid().ToString() + "','" + tableName.ToUpper().Replace("'", "''") + "','id','*********',1,"
                + "100000000,100000001)";
            return AdoTemplate.ExecuteNonQuery(CommandType.Text, sql);
        }
    }
}
