/*
 * Adds data-permission filters to a SQL text. SqlHelper parses the text, and for each alias in
 * Alias2Table the role's filter from DataPurviewHelper.checkDataPurview is appended to the where
 * clause; the rebuilt Sql is then returned.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using AlveLix;

namespace VelnoNor.Utils.SqlParser
{
    public class SimpleDataPurviewSqlBuilder : IDataPurviewSqlBuilder
    {
        /// <summary>
        /// 简单实现，将sql含有的所有表,替换为当前登陆用户看到的表，暂时只支持sql
        /// 比较粗糙的方法，如果表进入表单号操作，那么将会非常混乱
        /// </summary>
        /// <param name="role"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetPurviewSql(string role, string sql)
        {
            SqlHelper sh = new SqlHelper(sql);
            StringBuilder whereClause = new StringBuilder("");
            foreach (String tbname in sh.Alias2Table.Keys)
            {
                string filter =DataPurviewHelper.checkDataPurview(role, sh.Alias2Table[tbname], tbname);
                // A null filter for any table throws, so one denied table fails the whole query.
                if (filter == null)
                {
                    throw new Exception("授权限制");
                }
                whereClause.Append(filter);
            }
            // A where shorter than five characters is replaced by " where 1=1 ", and the filter
            // texts are appended as returned, with nothing inserted between them.
            if (sh.Where.Length < 5)
            {
                sh.Where = " where 1=1 ";
            }
            sh.Where = sh.Where + whereClause.ToString();

            return sh.Sql;
        }
    }
}
