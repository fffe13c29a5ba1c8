/*
 * Static helpers that run raw SQL text against SQL Server, all using one connection string read
 * from application configuration when the class is first used. Each call creates and opens its own
 * connection, runs the statement and releases the connection in finally or using. The first four
 * methods set a 600-second command timeout. Error handling differs by method: ExecuteNonQuery
 * returns 0, ExecuteScalar and the two fill methods rethrow a plain Exception carrying only the
 * original message, and InsertDataWithBlobField logs and returns false.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
namespace VelnoNor.Models.Accessory
{
    using VelnoNor.Utils;
    public class MSSQLHelper
    {
        /// <summary>
        /// A static initializer runs once per application domain. If reading the configuration
        /// throws, the type fails with TypeInitializationException and every method becomes
        /// unusable.
        /// </summary>
        private static string _connStr = AppConfigUtil.appConfigXML.AttacheManager.ConnectionString;

        /// <summary>
        /// Returns the affected-row count. Because any exception also yields 0, a result of 0 can
        /// mean either that no rows changed or that the call failed.
        /// </summary>
        public static int ExecuteNonQuery(string strSQL)
        {
            int result = 0;
            SqlConnection objcon;
            SqlCommand objcmd;
            objcon = new SqlConnection(_connStr);
            objcmd = new SqlCommand(strSQL, objcon);
            try
            {
                objcon.Open();
                // 600 seconds, i.e. ten minutes, in place of the ADO.NET default of 30 seconds.
                objcmd.CommandTimeout = 600;
                result = objcmd.ExecuteNonQuery();
                return result;
            }
            catch (Exception ex)
            {
                return 0;
            }
            finally
            {
                objcmd.Dispose();
                objcon.Close();
                objcon.Dispose();
            }
        }

        public static object ExecuteScalar(string strSQL)
        {
            object result = 0;
            SqlConnection objcon;
            SqlCommand objcmd;
            objcon = new SqlConnection(_connStr);
            objcmd = new SqlCommand(strSQL, objcon);
            try
            {
                objcon.Open();
                objcmd.CommandTimeout = 600;
                // ExecuteScalar returns the first column of the first row, null when there are no
                // rows, and DBNull.Value for a SQL NULL, so callers must check for both.
                result = objcmd.ExecuteScalar();
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                objcmd.Dispose();
                objcon.Close();
                objcon.Dispose();
            }
        }

        public static DataSet ExecuteGetDataSet(string strSQL)
        {
            SqlConnection objcon = new SqlConnection(_connStr);
            SqlDataAdapter myCommand = new SqlDataAdapter(strSQL, _connStr);
            DataSet ds = new DataSet();
            try
            {
                objcon.Open();
                myCommand.SelectCommand.CommandTimeout = 600;
                // Fill adds one DataTable to the DataSet for each result set the SQL returns.
                myCommand.Fill(ds);
                return ds;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                myCommand.Dispose();
                objcon.Close();
                objcon.Dispose();
            }
        }

        public static DataTable ExecuteGetDataTable(string strSQL)
        {
            SqlConnection objcon = new SqlConnection(_connStr);
            SqlDataAdapter myCommand = new SqlDataAdapter(strSQL, _connStr);
            DataTable dt = new DataTable();
            try
            {
                objcon.Open();
                myCommand.SelectCommand.CommandTimeout = 600;
                // Fill loads only the first result set into dt.
                myCommand.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                myCommand.Dispose();
                objcon.Close();
                objcon.Dispose();
            }
        }


        /// <summary>
        /// Runs one statement whose parameters are all binary. Each dictionary key is used as a
        /// parameter name and must match a placeholder in sql, and each value is bound as
        /// SqlDbType.Binary input. Returns true only after the commit succeeds.
        /// </summary>
        public static bool InsertDataWithBlobField(string sql, Dictionary<string, object> blobValues)
        {
            bool bRet = false;
            using (SqlConnection conn = new SqlConnection(_connStr))
            {
                SqlTransaction myTrans = null;
                try
                {
                    conn.Open();
                    myTrans = conn.BeginTransaction();
                    SqlCommand command = new SqlCommand(sql, conn);

                    foreach (string key in blobValues.Keys)
                    {
                        command.Parameters.Add(key, SqlDbType.Binary);
                        command.Parameters[key].Value = blobValues[key]; //'t.BLOB变量_保存档案大对象 
                        command.Parameters[key].Direction = ParameterDirection.Input;
                    }

                    // Required once a transaction is active on the connection; ADO.NET throws
                    // InvalidOperationException if a command on that connection runs without its
                    // transaction set.
                    command.Transaction = myTrans;

                    object result = command.ExecuteNonQuery();
                    myTrans.Commit();
                    bRet = true;
                }
                catch (Oracle.ManagedDataAccess.Client.OracleException ex)
                {
                    AlveLix.LogHelper.TextLogger.WriteLog("InsertDataWithBlobField:执行sql失败 "+ex.Message);
                    myTrans.Rollback();
                    bRet = false;
                }
                catch (Exception ex)
                {
                    AlveLix.LogHelper.TextLogger.WriteLog("InsertDataWithBlobField:执行sql失败 " + ex.Message);
                    bRet = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return bRet;
        }
    }
}
