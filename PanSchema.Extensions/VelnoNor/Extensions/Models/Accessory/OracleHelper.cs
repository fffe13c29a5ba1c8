/*
 * Static helpers that run raw SQL against Oracle through the managed ODP.NET driver, using the
 * AttacheManager connection string from the app config. Each call opens a connection inside a
 * using block and closes it in finally. Failures are written to the "SqlAccessory" text log and
 * returned as a value rather than thrown: null from GetScalar, false from the two write methods,
 * and whatever rows were read from GetDataTable. The write methods use a transaction that is
 * committed on success and rolled back on OracleException. Three formatters build to_date(...)
 * fragments from a DateTime for splicing into such SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using AlveLix;
using LogHelper = AlveLix.LogHelper;

namespace VelnoNor.Extensions.Models.Accessory
{
    /// <summary>
    /// 数据库操作类
    /// </summary>
    public class OracleHelper
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns>返回统一结果集DataTable</returns>
        private static string _conn = Utils.AppConfigUtil.appConfigXML.AttacheManager.ConnectionString;
        /// <summary>
        /// No rows, a SQL NULL and a caught error all come back as null, so callers cannot tell
        /// them apart by the result.
        /// </summary>
        public static object GetScalar(string sql)
        {
            using (OracleConnection conn = new OracleConnection(_conn))
            {
                object result;
                try
                {
                    conn.Open();
                    OracleCommand objCmd = new OracleCommand(sql, conn);
                    result = objCmd.ExecuteScalar();
                    if (object.Equals(result, null) || object.Equals(result, DBNull.Value))
                    {
                        return null;
                    }
                    return result;
                }
                catch (OracleException ex)
                {
                    LogHelper.TextLogger.WriteLog("SqlAccessory", ex.Message);
                    result = null;
                }
                catch (Exception ex)
                {
                    result = null;
                    LogHelper.TextLogger.WriteLog("SqlAccessory", ex.Message);
                }
                finally
                {
                    conn.Close();
                }
                return result;
            }
        }


        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="sql">删除数据sql</param>
        /// <returns></returns>
        /// 
        public static bool ExecuteNonQuery(string sql)
        {
            // Returns true once the commit succeeds; the affected-row count is discarded, so an
            // update that matched nothing still returns true.
            bool result = false;
            using (OracleConnection conn = new OracleConnection(_conn))
            {
                OracleTransaction trans = null;
                try
                {
                    conn.Open();
                    trans = conn.BeginTransaction();
                    OracleCommand oraComm = new OracleCommand(sql, conn);
                    oraComm.Transaction = trans;
                    object o = oraComm.ExecuteNonQuery();
                    trans.Commit();
                    result = true;
                }
                catch (OracleException ex)
                {
                    // trans is still null if Open or BeginTransaction threw, and then there is
                    // nothing to roll back.
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                    LogHelper.TextLogger.WriteLog("SqlAccessory", ex.Message);
                    result = false;
                }
                catch (Exception ex)
                {
                    result = false;
                    LogHelper.TextLogger.WriteLog("SqlAccessory", ex.Message);

                }
                finally
                {
                    conn.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// 实现插入blob数据的方法
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="blobValues"></param>
        /// <returns></returns>
        public static bool InsertDataWithBlobField(string sql, Dictionary<string, object> blobValues)
        {
            // Each key becomes an OracleDbType.Blob input parameter. Because OracleCommand binds
            // by position unless BindByName is set, the placeholders in sql are matched in the
            // order the keys are enumerated.
            bool result = false;

            using (OracleConnection conn = new OracleConnection(_conn))
            {
                OracleTransaction trans = null;
                try
                {
                    conn.Open();
                    trans = conn.BeginTransaction();
                    OracleCommand oraComm = new OracleCommand(sql, conn);
                    foreach (string key in blobValues.Keys)
                    {
                        oraComm.Parameters.Add(key, OracleDbType.Blob);
                        oraComm.Parameters[key].Value = blobValues[key];
                        oraComm.Parameters[key].Direction = ParameterDirection.Input;
                    }
                    oraComm.Transaction = trans;
                    object o = oraComm.ExecuteNonQuery();
                    trans.Commit();
                    result = true;
                }
                catch (OracleException ex)
                {
                    if (trans != null)
                    {
                        trans.Rollback();
                    }
                    LogHelper.TextLogger.WriteLog("SqlAccessory", ex.Message);
                    result = false;
                }
                catch (Exception ex)
                {
                    result = false;
                    LogHelper.TextLogger.WriteLog("SqlAccessory", ex.Message);
                }
                finally
                {
                    conn.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// 查询数据表
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataTable GetDataTable(string sql)
        {
            // Builds the table by hand from a data reader. The columns take the field names of the
            // first result set with the default string type, and every value is stored through
            // ToString, so DBNull becomes an empty string and numbers and dates become text.
            using (OracleConnection conn = new OracleConnection(_conn))
            {
                DataTable tbl = new DataTable();
                tbl.TableName = "Table1";
                try
                {
                    conn.Open();
                    OracleCommand cmd = new OracleCommand(sql, conn);
                    string sTmp = string.Empty;

                    // CloseConnection closes the connection when the reader is closed; the finally
                    // block closes it again either way.
                    OracleDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        tbl.Columns.Add(reader.GetName(i));
                    }
                    // Rows from each further result set are appended to the same table by position
                    // under the first set's columns, so a later set with more fields fails on the
                    // extra index.
                    do
                    {
                        while (reader.Read())
                        {
                            DataRow tblRow = tbl.NewRow();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                sTmp = reader[i].ToString();
                                tblRow[i] = sTmp;
                            }
                            tbl.Rows.Add(tblRow);
                        }
                    } while (reader.NextResult());
                    return tbl;
                }
                catch (OracleException ex)
                {
                    LogHelper.TextLogger.WriteLog("SqlAccessory", ex.Message);
                }
                catch (Exception ex)
                {
                    LogHelper.TextLogger.WriteLog("SqlAccessory", ex.Message);
                }
                finally
                {
                    conn.Close();
                }
                // Reached only after an error; the table may hold some rows read before the
                // failure, or none, and is still named "Table1".
                return tbl;
            }
        }




        #region 操作实用转换方法
        /// <summary>
        /// C#的日期格式转换成Oracle能够识别的格式
        /// </summary>
        public static string ToOracleDateTime(DateTime t)
        {
            string value = "";
            // Uses a four-digit year and 24-hour time, matched by the HH24 mask, so afternoon
            // hours survive the conversion.
            value = "to_date('" + t.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS')";
            return value;
        }
        /// <summary>
        /// C#的日期格式转换成Oracle能够识别的格式
        /// </summary>
        public static string ToOracleDate(DateTime t)
        {
            string value = "";
            // The time of day is dropped; Oracle gives the resulting value a time of midnight.
            value = "to_date('" + t.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD')";
            return value;
        }
        /// <summary>
        /// C#的日期格式转换成Oracle能够识别的格式
        /// </summary>
        public static string ToOracleTime(DateTime t)
        {
            string value = "";
            // With only a time mask, Oracle fills in the date part itself, using the current year
            // and month and day 1, so the result is not a bare time.
            value = "to_date('" + t.ToString("HH:mm:ss") + "', 'HH24:MI:SS')";
            return value;
        }
        #endregion
    }
}
