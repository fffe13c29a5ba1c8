/*
 * Wraps common database calls for workflow extensions: running a stored procedure with the current
 * record's context, and reading one scalar from a SQL query in one of several typed forms.
 * RunWorkflowProcedure reports its outcome both through its bool result and through the inherited
 * Message property. The five ExecuteSqlReturn methods all go through ExecuteSqlReturnSingle, which
 * returns null when there are no rows and throws when there is more than one column. Each of them
 * then maps null or DBNull to a null result before converting the value.
 */
using System;
using System.Data;
using PanServerExternalFunction;
using AlveLix;
using AlveLix.DBOperation;

namespace VelnoNor.Server.Common
{
    /// <summary>
    /// 数据库操作
    /// </summary>
    public class DBProcess : PanServerExternalFunction.SyviVo
    {
        /// <summary>
        /// 执行存储过程
        /// 存储过程参数：单据id,用户编码，单据类型或卡片名称
        /// </summary>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        public  bool RunWorkflowProcedure(string procedureName)
        {
            // The procedure receives four inputs (record ID, user code, document type, card name)
            // followed by two outputs; the outputs must stay last because they are read back by
            // position.
            IPanExternalDbParameters paramsters = RunServerFunction.DBFunction.CreateParameters();
            paramsters.AddWithValue("id",  this.CurrentRecordID);
            paramsters.AddWithValue("usercode",  RunServerFunction.CurrentUserCode);
            paramsters.AddWithValue("doctype",  this.DocType);
            paramsters.AddWithValue("cardname",  this.CardName);
            // flag holds one character and message up to 255.
            paramsters.AddOut("flag", DbType.String, 1);
            paramsters.AddOut("message", DbType.String, 255);
            string message = "";
            try
            {
                RunServerFunction.DBFunction.ExecTx(
                    delegate(object[] array)
                    {
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.StoredProcedure, procedureName, paramsters);
                        // Count - 2 and Count - 1 address flag and message, the last two
                        // parameters added above.
                        string flag = paramsters[paramsters.Count - 2].Value as string;
                        message = paramsters[paramsters.Count - 1].Value as string;
                        // Any flag other than exactly "Y", including null, counts as failure, and
                        // the procedure's own message becomes the exception text.
                        if (flag != "Y")
                        {
                            throw new Exception(message);
                        }
                        return true;
                    }, null);
                // On success the procedure's message is still passed on through Message.
                this.Message = message;
            }
            catch (Exception err)
            {
                // Any exception that reaches here, including the one thrown for a bad flag, sets
                // Message to its text and makes the method return false.
                this.Message = err.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 执行sql语句并返回指定数据格式，
        /// </summary>
        /// <param name="sql">执行sql语句</param>
        /// <returns>返回第一行第一列值(字符串类型)，dbnull值也将返回null</returns>
        public string ExecuteSqlReturnString(string sql)
        {
            object value = ExecuteSqlReturnSingle(sql);
            return Check.IsNullOrDBNull(value) ? null : Convert.ToString(value);
        }

        /// <summary>
        /// 执行sql语句并返回指定数据格式，
        /// </summary>
        /// <param name="sql">执行sql语句</param>
        /// <returns>返回第一行第一列值(整型数值类型)，dbnull值也将返回null</returns>
        public decimal? ExecuteSqlReturnNumber(string sql)
        {
            object value = ExecuteSqlReturnSingle(sql);
            // A value of 3 returns 3m; text that is not numeric makes Convert.ToDecimal throw.
            return Check.IsNullOrDBNull(value) ? null : (decimal?)Convert.ToDecimal(value);
        }
        /// <summary>
        ///  执行sql语句并返回指定数据格式，
        /// </summary>
        /// <param name="sql">执行sql语句</param>
        /// <returns>返回第一行第一列值(日期类型)，dbnull值也将返回null</returns>
        public DateTime? ExecuteSqlReturnDate(string sql)
        {
            object value = ExecuteSqlReturnSingle(sql);
            // .Date drops the time part, so a value with a time of day comes back at midnight of
            // the same day; ExecuteSqlReturnTime below keeps the full value.
            return Check.IsNullOrDBNull(value) ? null : (DateTime?)Convert.ToDateTime(value).Date;
        }

        /// <summary>
        /// 执行sql语句并返回指定数据格式，
        /// </summary>
        /// <param name="sql">执行sql语句</param>
        /// <returns>返回第一行第一列值(时间类型)，dbnull值也将返回null</returns>
        public DateTime? ExecuteSqlReturnTime(string sql)
        {
            object value = ExecuteSqlReturnSingle(sql);
            return Check.IsNullOrDBNull(value) ? null : (DateTime?)Convert.ToDateTime(value);
        }

        /// <summary>
        ///  执行sql语句并返回指定数据格式，
        /// </summary>
        /// <param name="sql">执行sql语句</param>
        /// <returns>返回第一行第一列值(布尔类型)，dbnull值也将返回null</returns>
        public bool? ExecuteSqlReturnBool(string sql)
        {
            object value = ExecuteSqlReturnSingle(sql);
            // The text is compared to "Y", so any non-null value that does not match gives false
            // rather than null.
            return Check.IsNullOrDBNull(value) ? null : (bool?)StringProecss.IsSame(Convert.ToString(value), "Y", true);
        }

        /// <summary>
        /// With zero rows it returns null before the column check, so a multi-column query that
        /// finds no rows does not throw; when there are rows, only the first row's first column is
        /// used.
        /// </summary>
        private  object ExecuteSqlReturnSingle(string sql)
        {
            DataSet ds= RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql);
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            if (ds.Tables[0].Columns.Count > 1)
            {
                throw new Exception("不允许返回多列数据，此Sql执行返回多列数据.");
            }
            return ds.Tables[0].Rows[0][0];
        }
    }
}
