using System.Data.SqlClient;
using AlveLix;

namespace VelnoNor.Utils.SqlParser
{
    /// <summary>
    /// Applies no purview restriction: the SQL is returned unchanged for any role.
    /// </summary>
    public class NoOpDataPurviewSqlBuilder : IDataPurviewSqlBuilder
    {

        /// <summary>
        /// 简单返回输入
        /// </summary>
        /// <param name="role"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public string GetPurviewSql(string role,string sql)
        {
            return sql;
        }
    }
}
