/*
 * Static helpers that run raw SQL text against SQL Server, using a connection string read from
 * application configuration when the class is first used. Each method opens its own connection,
 * runs one command and closes it in finally, so no connection or transaction is shared between
 * calls. Every failure is logged under "SqlAccessory" through TextLogger. ExecuteNonQuery and
 * InsertDataWithBlobField then return 0 or false, while ExecuteScalar and the two fill methods
 * rethrow a new Exception carrying only the message. InsertDataWithBlobField binds each dictionary
 * entry as a binary parameter and commits the statement inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlveLix;
using AlveLix.LogHelper;
using VelnoNor.Utils;

namespace VelnoNor.Models.Accessory
{
    /// <summary>
    /// SQL Server的数据库访问操作类
    /// </summary>
    public class MSSQLHelper
    {
        //数据库访问字符串
        private static string _connStr = AppConfigUtil.appConfigXML.AttacheManager.ConnectionString;

        #region 进行DML操作
        /// <summary>
        /// 执行数据更新
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string strSQL)
        {
            int ret = 0;
            // The connection is created outside try but opened inside it, so a failed Open is also
            // logged and turned into the 0 result.
            SqlConnection conn = new SqlConnection(_connStr);
            SqlCommand cmd = new SqlCommand(strSQL, conn);
            try
            {
                conn.Open();
                // 600 seconds gives a statement ten minutes instead of the SqlCommand default of
                // 30 seconds; the query methods below set the same limit.
                cmd.CommandTimeout = 600;
                // Returns the affected row count, e.g. 3 for an UPDATE matching three rows, and -1
                // for statements such as DDL that report no count.
                ret = cmd.ExecuteNonQuery();

                return ret;
            }
            catch (Exception ex)
            {
                TextLogger.WriteLog("SqlAccessory", ex.Message);
                // Callers see 0 both for a statement that changed no rows and for one that failed;
                // only the log tells them apart.
                return 0;
            }
            finally
            {
                cmd.Dispose();

                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 执行数据查询
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string strSQL)
        {
            object resultValue = 0;

            SqlConnection conn = new SqlConnection(_connStr);
            SqlCommand cmd = new SqlCommand(strSQL, conn);
            try
            {
                conn.Open();
                cmd.CommandTimeout = 600;
                // The driver result is passed through unchanged: null when the query returns no
                // rows, DBNull.Value when the first cell is NULL.
                resultValue = cmd.ExecuteScalar();

                return resultValue;
            }
            catch (Exception ex)
            {
                TextLogger.WriteLog("SqlAccessory", ex.Message);
                // Callers get a plain Exception holding only the message, so they cannot catch
                // SqlException by type here.
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Dispose();

                conn.Close();
                conn.Dispose();
            }
        }
        #endregion


        #region 进行查询操作

        /// <summary>
        /// 获取指定sql的数据集
        /// </summary>
        /// <param name="strSQL">sql语句</param>
        /// <returns>表格数据集</returns>
        public static DataSet ExecuteGetDataSet(string strSQL)
        {
            SqlConnection conn = new SqlConnection(_connStr);
            SqlDataAdapter adapter = new SqlDataAdapter(strSQL, _connStr);
            DataSet ds = new DataSet();
            try
            {
                conn.Open();
                adapter.SelectCommand.CommandTimeout = 600;
                // Fill adds one DataTable per result set the SQL returns, named Table, Table1 and
                // so on.
                adapter.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                TextLogger.WriteLog("SqlAccessory", ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                adapter.Dispose();
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 获取指定sql的数据集
        /// </summary>
        /// <param name="strSQL">sql语句</param>
        /// <returns>表格数据集</returns>
        public static DataTable ExecuteGetDataTable(string strSQL)
        {
            SqlConnection conn = new SqlConnection(_connStr);
            SqlDataAdapter adapter = new SqlDataAdapter(strSQL, _connStr);
            DataTable dt = new DataTable();
            try
            {
                conn.Open();
                adapter.SelectCommand.CommandTimeout = 600;
                // Only the first result set is loaded into dt; column types come from the reader's
                // schema.
                adapter.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                TextLogger.WriteLog("SqlAccessory", ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                adapter.Dispose();
                conn.Close();
                conn.Dispose();
            }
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
            using (SqlConnection cnn = new SqlConnection(_connStr))
            {
                // Declared before try so the SqlException handler can roll back; it stays null if
                // Open or BeginTransaction throws.
                SqlTransaction trans = null;

                try
                {
                    cnn.Open();
                    trans = cnn.BeginTransaction();

                    SqlCommand cmd = new SqlCommand(sql, cnn);
                    // Each key names a parameter that must match a placeholder in sql, such as
                    // @Photo; an empty dictionary adds no parameters.
                    foreach (string name in blobValues.Keys)
                    {
                        cmd.Parameters.Add(name, SqlDbType.Binary);
                        cmd.Parameters[name].Value = blobValues[name];
                        cmd.Parameters[name].Direction = ParameterDirection.Input;
                    }
                    // SqlClient rejects a command on a connection with a pending local transaction
                    // unless the command carries that transaction.
                    cmd.Transaction = trans;

                    // The affected row count is not checked, so success means only that no
                    // exception was thrown.
                    object a = cmd.ExecuteNonQuery();
                    trans.Commit();
                    flagSql = true;
                }
                catch (SqlException err)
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
    }
}
