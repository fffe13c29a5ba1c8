/*
 * Wraps another Spring IDbProvider held in the public dBProvider field and forwards each member to
 * it. The one change is in CreateCommand, which also sets CommandTimeout from
 * DatabaseCommandTimeout. dBProvider must be assigned before any member is used.
 */
using System;
using System.Data;
using Spring.Data.Common;
using Common.Logging;
using AlveLix;

namespace VelnoNor.DAL
{
    /// <summary>
    /// 数据库访问实体适配器
    /// </summary>
    public class AdoDbProviderImpl:IDbProvider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AdoDbProviderImpl));
        /// <summary>
        /// Spring数据库供应者接口实体
        /// </summary>
        public IDbProvider dBProvider;
        /// <summary>
        /// 数据库执行超时时间
        /// </summary>
        public int DatabaseCommandTimeout = 30;
        /// <summary>
        /// 创建命令
        /// </summary>
        /// <returns>命令</returns>
        public IDbCommand CreateCommand()
        {
            // The wrapped provider creates the command, and then the timeout is applied.
            IDbCommand command = dBProvider.CreateCommand();
            // IDbCommand.CommandTimeout is in seconds, so the default field value gives 30
            // seconds. A change to the field affects only commands created after it.
            command.CommandTimeout = this.DatabaseCommandTimeout;
            return command;
        }
        /// <summary>
        /// 创建命令行生成器
        /// </summary>
        /// <returns></returns>
        public object CreateCommandBuilder()
        {
            return dBProvider.CreateCommandBuilder();
        }
        /// <summary>
        /// 创建连接对象
        /// </summary>
        /// <returns></returns>
        public IDbConnection CreateConnection()
        {
            return dBProvider.CreateConnection();
        }
        /// <summary>
        /// 数据库适配器
        /// </summary>
        /// <returns></returns>
        public IDbDataAdapter CreateDataAdapter()
        {
            return dBProvider.CreateDataAdapter();
        }
        /// <summary>
        /// 查询参数
        /// </summary>
        /// <returns></returns>
        public System.Data.IDbDataParameter CreateParameter()
        {
            return dBProvider.CreateParameter();
        }
        /// <summary>
        /// 创建查询参数名
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string CreateParameterName(string name)
        {
            return dBProvider.CreateParameterName(name);
        }

        public string CreateParameterNameForCollection(string name)
        {
            return dBProvider.CreateParameterNameForCollection(name);
        }

        public string ExtractError(Exception e)
        {
            return dBProvider.ExtractError(e);
        }

        public bool IsDataAccessException(Exception e)
        {
            return this.dBProvider.IsDataAccessException(e);
        }
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // No copy is kept here: both get and set go straight to the wrapped provider's own
                // ConnectionString.
                return dBProvider.ConnectionString;
            }
            set
            {
                dBProvider.ConnectionString = value;
            }
        }
        /// <summary>
        /// 数据库执行上下文
        /// </summary>
        public IDbMetadata DbMetadata
        {
            get
            {
                return dBProvider.DbMetadata;
            }
        }
    }
}
