/*
 * Static helpers for Oracle through the managed ODP.NET driver, reading the connection string from
 * configuration once when the type is initialized. Each method opens its own OracleConnection in a
 * using block, runs one statement and closes it in finally. No method rethrows: errors are logged
 * under "SqlAccessory" and turned into null, false, or a DataTable holding whatever was read
 * before the error. ExecuteNonQuery and InsertDataWithBlobField run their statement in a local
 * transaction that is committed on success and rolled back on an OracleException. The ToOracle
 * methods build to_date fragments from a DateTime, for splicing into the SQL text that the other
 * methods accept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using AlveLix;
using AlveLix.LogHelper;
using System.Web;
using Oracle.ManagedDataAccess.Client;
using VelnoNor.Utils;

namespace VelnoNor.Models.Accessory
{
    public class OracleHelper
    {
        #region Database connection string
        /// <summary>
        /// Reads the same configuration entry as MSSQLHelper._connStr, so the string must suit the
        /// driver of whichever helper is called.
        /// </summary>
        private static String _conn = AppConfigUtil.appConfigXML.AttacheManager.ConnectionString;
        #endregion

        #region static object GetScalar(string sql)方法
        /// <summary>
        /// 返回指定的SQL第一行第一列的值,如果无则null
        /// </summary>
        /// <param name="sql">指定的SQL</param>
        /// <returns>返回指定的SQL第一行第一列的值,如果无则null</returns>
        public static object GetScalar(string sql)
        {
            object o;

            using (OracleConnection cnn = new OracleConnection(_conn))
            {
                try
                {
                    cnn.Open();
                    OracleCommand cmd = new OracleCommand(sql, cnn);
                    // A DBNull result is mapped to null below, so callers test only for null; e.g.
                    // SELECT MAX(ID) over an empty table yields DBNull and the method returns
                    // null.
                    o = cmd.ExecuteScalar();

                    //判断返回rows value
                    if (object.Equals(o, null) || object.Equals(o, DBNull.Value))
                        return null;
                    else
                        return o;
                }
                catch (OracleException err)
                {
                    TextLogger.WriteLog("SqlAccessory", err.Message);
                    // After a logged error o is null, so the caller gets the same value as for an
                    // empty result.
                    o = null;
                }
                catch (Exception exp)
                {
                    o = null;
                    TextLogger.WriteLog("SqlAccessory", exp.Message);
                }
                finally
                {
                    // Close runs before the using block disposes cnn; closing twice is harmless.
                    cnn.Close();
                }

                return o;
            }
        }
        #endregion

        #region bool ExecuteNonQuery(string sql)方法
        /// <summary>
        /// 如果成功返回true,否则返回false
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool ExecuteNonQuery
            (string sql)
        {
            bool flagSql = false;
            OracleTransaction trans = null;
            using (OracleConnection cnn = new OracleConnection(_conn))
            {

                try
                {
                    cnn.Open();
                    // The transaction starts before the command exists; Commit below makes the
                    // change permanent only after ExecuteNonQuery has returned.
                    trans = cnn.BeginTransaction();

                    OracleCommand cmd = new OracleCommand(sql, cnn);
                    cmd.Transaction = trans;

                    // The row count is ignored, so an UPDATE matching no rows still returns true.
                    object a = cmd.ExecuteNonQuery();
                    trans.Commit();
                    flagSql = true;
                }
                catch (OracleException err)
                {
                    // trans is null when Open or BeginTransaction threw, and then there is nothing
                    // to roll back.
                    if (trans != null)
                        trans.Rollback();
                    TextLogger.WriteLog("SqlAccessory", err.Message);
                    flagSql = false;
                }
                catch (Exception exp)
                {
                    flagSql = false;
                    TextLogger.WriteLog("SqlAccessory", exp.Message);
                }
                finally
                {
                    cnn.Close();
                }
            }
            return flagSql;
        }
        #endregion

        #region InsertDataWithBlobField(string sql, Dictionary blobValues)方法

        /// <summary>
        /// 如果成功返回true,否则返回false
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool InsertDataWithBlobField(string sql, Dictionary<string, object> blobValues)
        {
            bool flagSql = false;
            using (OracleConnection cnn = new OracleConnection(_conn))
            {
                OracleTransaction trans = null;

                try
                {
                    cnn.Open();
                    trans = cnn.BeginTransaction();

                    OracleCommand cmd = new OracleCommand(sql, cnn);

                    foreach (string name in blobValues.Keys)
                    {
                        // ODP.NET binds by position unless BindByName is set, so the order in
                        // which the keys are enumerated, not their names, decides which
                        // placeholder each value fills.
                        cmd.Parameters.Add(name, OracleDbType.Blob);
                        cmd.Parameters[name].Value = blobValues[name];
                        cmd.Parameters[name].Direction = ParameterDirection.Input;
                    }
                    cmd.Transaction = trans;
                    
                    object a = cmd.ExecuteNonQuery();
                    trans.Commit();
                    flagSql = true;
                }
                catch (OracleException err)
                {
                    if (trans != null)
                        trans.Rollback();
                    TextLogger.WriteLog("SqlAccessory", err.Message);
                    flagSql = false;
                }
                catch (Exception exp)
                {
                    flagSql = false;
                    TextLogger.WriteLog("SqlAccessory", exp.Message);
                }
                finally
                {
                    cnn.Close();
                }
            }
            return flagSql;
        }
        #endregion

        #region DataTable GetDataTable(string sql)
        /// <summary>
        /// 返回一个DataTable
        /// </summary>
        /// <param name="sql">执行SQL表达式</param>
        /// <returns>返回一个DataTable</returns>
        public static DataTable GetDataTable(string sql)
        {
            using (OracleConnection cnn = new OracleConnection(_conn))
            {
                // Created outside try so that the final return still hands back a table, empty or
                // partly filled, after an error.
                DataTable dt = new DataTable();
                dt.TableName = "Table1";
                try
                {
                    cnn.Open();

                    OracleCommand cmd = new OracleCommand(sql, cnn);
                    String temp = string.Empty;
                    OracleDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    //循环添加列名 引用int
                    for (int j = 0; j < reader.FieldCount; j++)
                    {
                        // Columns get only a name and therefore the default string type; a
                        // repeated name, as in SELECT a.ID, b.ID, throws DuplicateNameException,
                        // which is logged, and the table is returned without rows.
                        dt.Columns.Add(reader.GetName(j));
                    }
                    //最简单的读取方法
                    do
                    {
                        // The do/while appends rows from every further result set to the same
                        // table, matching the columns of the first set by position.
                        while (reader.Read())
                        {
                            DataRow dr = dt.NewRow();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // Every value is stored as text: a NUMBER 12.5 becomes "12.5", and
                                // a NULL becomes an empty string rather than DBNull.
                                temp = reader[i].ToString();
                                dr[i] = temp;
                            }
                            dt.Rows.Add(dr);
                        }
                    } while (reader.NextResult());
                    return dt;
                }
                catch (OracleException err)
                {
                    TextLogger.WriteLog("SqlAccessory", err.Message);
                }
                catch (Exception exp)
                {
                    TextLogger.WriteLog("SqlAccessory", exp.Message);
                }
                finally
                {
                    cnn.Close();
                }
                // Reached only after a logged error; the rows and columns added before it stay in
                // dt.
                return dt;
            }
        }
        #endregion


        public static string ToOracleDateTime(DateTime t)
        {
            string s = "";
            // The 24-hour HH matches HH24 in the Oracle mask; fractions of a second are dropped.
            s = ("to_date('" + t.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS')");
            return s;
        }

        public static string ToOracleDate(DateTime t)
        {
            string s = "";
            // The time part of t is dropped, so Oracle receives midnight of that day.
            s = ("to_date('" + t.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD')");
            return s;
        }

        public static string ToOracleTime(DateTime t)
        {
            string s = "";
            // With only a time in the mask, Oracle fills in the date as the first day of the
            // current month.
            s =  ("to_date('" + t.ToString("HH:mm:ss") + "', 'HH24:MI:SS')");
            return s;
        }





    }
}
