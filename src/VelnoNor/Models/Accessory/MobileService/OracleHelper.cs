/*
 * Static helpers that run raw SQL text against Oracle through the managed ODP.NET client, sharing
 * one connection string read from application configuration. Each method opens a fresh connection
 * inside a using block and catches every exception. GetScalar and GetDataTable report failure as
 * null, while ExecuteNonQuery and InsertDataWithBlobField report it as false. The two write
 * methods wrap their single statement in a transaction that is committed on success and rolled
 * back on an OracleException. The ToOracle methods build to_date SQL text from a DateTime for
 * splicing into statements.
 */
using System;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using Nullables;

namespace VelnoNor.Models.Accessory
{
    public class OracleHelper
    {
        private static string _conn = VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.ConnectionString;

        public static object GetScalar(string sql)
        {
            using (OracleConnection conn = new OracleConnection(_conn))
            {
                object result;
                try
                {
                    conn.Open();
                    OracleCommand command = new OracleCommand(sql, conn);
                    result = command.ExecuteScalar();

                    // No row (null) and a SQL NULL (DBNull) both come back as null, as does any
                    // failure, so a null result does not tell these cases apart.
                    if (object.Equals(result, null) || object.Equals(result, DBNull.Value))
                    {
                        return null;
                    }
                    else
                    {
                        return result;
                    }
                }
                catch (OracleException ex)
                {
                    result = null;
                }
                catch (Exception ex)
                {
                    result = null;
                }
                finally
                {
                    conn.Close();
                }
                return result;
            }
        }

        public static bool ExecuteNonQuery(string sql)
        {
            bool bRet = false;
            using (OracleConnection conn = new OracleConnection(_conn))
            {
                OracleTransaction myTrans = null;
                try
                {
                    conn.Open();
                    myTrans = conn.BeginTransaction();
                    OracleCommand command = new OracleCommand(sql, conn);
                    command.Transaction = myTrans;
                    object result = command.ExecuteNonQuery();
                    myTrans.Commit();
                    bRet = true;
                }
                catch (OracleException ex)
                {
                    // myTrans is still null when Open or BeginTransaction failed, so there is
                    // nothing to roll back.
                    if (myTrans != null)
                        myTrans.Rollback();
                    bRet = false;
                }
                catch (Exception ex)
                {
                    bRet = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return bRet;
        }
        public static bool InsertDataWithBlobField(string sql, Dictionary<string, object> blobValues)
        {
            bool bRet = false;
            using (OracleConnection conn = new OracleConnection(_conn))
            {
                OracleTransaction myTrans = null;
                try
                {
                    conn.Open();
                    myTrans = conn.BeginTransaction();
                    OracleCommand command = new OracleCommand(sql, conn);

                    // ODP.NET binds parameters by position unless BindByName is set, so the
                    // dictionary's enumeration order decides which value fills which placeholder
                    // in sql.
                    foreach (string key in blobValues.Keys)
                    {
                        command.Parameters.Add(key, OracleDbType.Blob);
                        command.Parameters[key].Value = blobValues[key]; //'t.BLOB变量_保存档案大对象 
                        command.Parameters[key].Direction = ParameterDirection.Input;
                    }

                    command.Transaction = myTrans;

                    object result = command.ExecuteNonQuery();
                    myTrans.Commit();
                    bRet = true;
                }
                catch (OracleException ex)
                {
                    if (myTrans != null)
                        myTrans.Rollback();
                    bRet = false;
                }
                catch (Exception ex)
                {
                    bRet = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return bRet;
        }
        public static System.Data.DataTable GetDataTable(string sql)
        {
            using (OracleConnection conn = new OracleConnection(_conn))
            {
                DataTable dt = new DataTable();
                dt.TableName = "Table1";
                try
                {
                    conn.Open();
                    OracleCommand Command = new OracleCommand(sql, conn);
                    string strValue = string.Empty;

                    // CloseConnection closes conn when the reader is closed; the finally block
                    // closes conn as well.
                    OracleDataReader reader = Command.ExecuteReader(CommandBehavior.CloseConnection);

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns come only from the first result set, and because they are added
                        // by name alone they are string-typed.
                        dt.Columns.Add(reader.GetName(i));
                    }
                    // Rows from every result set go into the same table by position. A later set
                    // with fewer fields leaves the remaining columns DBNull. If the first set has
                    // 3 fields and a later one has 4, row[3] throws and the method returns null.
                    do
                    {
                        while (reader.Read())
                        {
                            DataRow row = dt.NewRow();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // Every value is stored as its ToString text: DBNull becomes an
                                // empty string, and dates and numbers use the current culture's
                                // formatting.
                                strValue = reader[i].ToString();
                                row[i] = strValue;
                            }
                            dt.Rows.Add(row);
                        }
                    }
                    while (reader.NextResult());

                    return dt;
                }
                catch (OracleException ex)
                {
                    return null;
                }
                catch (Exception ex)
                {
                    return null;
                }
                finally
                {
                    conn.Close();
                }
                return dt;
            }
        }
        public static string ToOracleDateTime(DateTime t)
        {
            string dt = "";
            // HH is the 24-hour clock, matching the HH24 mask, so 2 pm appears as 14. In a .NET
            // format string ':' is the current culture's time separator, so the text matches the
            // Oracle mask only where that separator is a colon.
            dt = "to_date('" + t.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS')";
            return dt;
        }

        public static string ToOracleDate(DateTime t)
        {
            string dt = "";
            // Date-only literal; Oracle sets the time part to midnight.
            dt = "to_date('" + t.ToString("yyyy-MM-dd") + "', 'YYYY-MM-DD')";
            return dt;
        }

        public static string ToOracleTime(DateTime t)
        {
            string dt = "";
            // Time-only literal: 14:05:09 gives to_date('14:05:09', 'HH24:MI:SS'), and Oracle
            // fills the date part with the first day of the current month.
            dt = "to_date('" + t.ToString("HH:mm:ss") + "', 'HH24:MI:SS')";
            return dt;
        }

    }
}
