/*
 * Static helpers that run raw SQL text against SQL Server, using a connection string read from the
 * AttacheManager section of the app config. Each call opens its own connection and releases it in
 * finally, and all but the blob insert set a 600-second command timeout. Failures are handled
 * differently: ExecuteNonQuery returns 0, ExecuteScalar and the two Get methods throw a new
 * Exception with only the message, and InsertDataWithBlobField returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AlveLix;

using Oracle.ManagedDataAccess.Client;

namespace VelnoNor.Extensions.Models.Accessory {
    public class MSSQLHelper
    {
        /// <summary>
        /// A static initializer reads the string once, when the class is first used, so later
        /// config changes are not seen until the process restarts.
        /// </summary>
        private static string _connStr = Utils.AppConfigUtil.appConfigXML.AttacheManager.ConnectionString;

        /// <summary>
        /// 执行一次Sql写入操作,Delete,Update
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string strSQL)
        {
            int r = 0;
            SqlConnection conn = new SqlConnection(_connStr);
            SqlCommand com = new SqlCommand(strSQL, conn);
            try
            {
                conn.Open();
                com.CommandTimeout = 600;
                r = com.ExecuteNonQuery();
                return r;
            }
            catch (Exception e)
            {
                // A returned 0 looks the same for a failure as for a statement that matched no
                // rows.
                return 0;
            }
            finally
            {
                com.Dispose();
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 执行Sql查询。
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string strSQL)
        {
            object r = 0;
            SqlConnection conn = new SqlConnection(_connStr);
            SqlCommand com = new SqlCommand(strSQL, conn);

            try
            {
                conn.Open();
                com.CommandTimeout = 600;
                // Per ADO.NET, this gives the first column of the first row, null when there are
                // no rows, and DBNull for a SQL NULL.
                r = com.ExecuteScalar();
                return r;
            }
            catch (Exception e)
            {
                // Callers get a plain Exception carrying only the text; the original exception
                // type and stack are not passed on.
                throw new Exception(e.Message);
            }
            finally
            {
                com.Dispose();
                conn.Close();
                conn.Dispose();
            }

        }

        public static DataSet ExecuteGetDataSet(string strSQL)
        {
            SqlConnection conn = new SqlConnection(_connStr);
            // Built from the connection string, the adapter makes its own connection, which Fill
            // opens and closes around the query.
            SqlDataAdapter da = new SqlDataAdapter(strSQL, _connStr);
            DataSet r = new DataSet();
            try
            {
                conn.Open();
                da.SelectCommand.CommandTimeout = 600;
                // Filling a DataSet adds one table for each result set the SQL returns.
                da.Fill(r);
                return r;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                da.Dispose();
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 执行Sql查询。
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public static DataTable ExecuteGetDataTable(string strSQL)
        {
            SqlConnection conn = new SqlConnection(_connStr);
            SqlDataAdapter da = new SqlDataAdapter(strSQL, _connStr);
            DataTable r = new DataTable();

            try
            {
                conn.Open();
                da.SelectCommand.CommandTimeout = 600;
                // Filling a DataTable takes only the first result set.
                da.Fill(r);
                return r;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                da.Dispose();
                conn.Close();
                conn.Dispose();
            }

        }

        /// <summary>
        /// 实现插入blob数据的方法
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="blobValues"></param>
        /// <returns></returns>
        public static bool InsertDataWithBlobField(string sql, Dictionary<string, object> blobValues)
        {
            // Each dictionary key becomes a SqlDbType.Binary input parameter, so the keys must
            // match the parameter names in sql. The statement runs in a transaction, and true is
            // returned only after the commit.
            bool r = false;

            using (SqlConnection conn = new SqlConnection(_connStr))
            {
                SqlTransaction trans = null;
                try
                {
                    conn.Open();
                    trans = conn.BeginTransaction();
                    SqlCommand s = new SqlCommand(sql, conn);
                    foreach (string key in blobValues.Keys)
                    {
                        s.Parameters.Add(key, System.Data.SqlDbType.Binary);
                        s.Parameters[key].Value = blobValues[key];
                        s.Parameters[key].Direction = ParameterDirection.Input;
                    }
                    s.Transaction = trans;
                    object o = s.ExecuteNonQuery();
                    trans.Commit();
                    r = true;
                }
                catch (Exception e)
                {
                    r = false;
                }
                finally
                {
                    conn.Close();
                }
                return r;
            }
        }
    }
}
