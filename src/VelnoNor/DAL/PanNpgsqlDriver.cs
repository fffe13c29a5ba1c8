/*
 * Swaps the connections and commands that NHibernate's Npgsql driver creates for ones made by the
 * static DbProvider when it is set, and otherwise falls back to the base driver.
 */
using System.Data.Common;
using NHibernate.Driver;
using Spring.Data.Common;

namespace VelnoNor.DAL
{
    /// <summary>
    /// NHibernate 的Npgsql驱动，连接和命令取自DAO共用的Spring数据库供应者(DbProvider)，
    /// 这样NHibernate会话可以加入AdoTemplate所在的事务连接
    /// </summary>
    public class PanNpgsqlDriver : NpgsqlDriver
    {
        /// <summary>
        /// Because this is static, it is shared by every driver instance and must be assigned
        /// before sessions open a connection.
        /// </summary>
        public static IDbProvider DbProvider;

        public override DbConnection CreateConnection()
        {
            return DbProvider == null ? base.CreateConnection() : (DbConnection)DbProvider.CreateConnection();
        }

        public override DbCommand CreateCommand()
        {
            return DbProvider == null ? base.CreateCommand() : (DbCommand)DbProvider.CreateCommand();
        }
    }
}
