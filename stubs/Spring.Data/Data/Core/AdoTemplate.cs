// Stand-in for Spring.NET (Spring.Data): Spring.Data.Core.AdoTemplate — runs SQL text or stored procedures through the
// IDbProvider with IDbParameters: on the thread's transaction when AdoPlatformTransactionManager has one open, else on a
// connection of its own. Provider errors come out as Spring.Dao.DataAccessException (provider exception inside).
using System;
using System.Data;
using System.Reflection;
using Spring.Dao;
using Spring.Data.Common;
using Spring.Data.Support;

namespace Spring.Data.Core
{
    public class AdoTemplate
    {
        public AdoTemplate(IDbProvider dbProvider)
        {
            DbProvider = dbProvider;
        }

        public IDbProvider DbProvider { get; set; }

        public object ExecuteScalar(CommandType commandType, string sql)
        {
            return Execute(commandType, sql, null, cmd => cmd.ExecuteScalar());
        }

        public object ExecuteScalar(CommandType commandType, string sql, IDbParameters parameters)
        {
            return Execute(commandType, sql, parameters, cmd => cmd.ExecuteScalar());
        }

        public int ExecuteNonQuery(CommandType commandType, string sql)
        {
            return Execute(commandType, sql, null, cmd => cmd.ExecuteNonQuery());
        }

        public int ExecuteNonQuery(CommandType commandType, string sql, IDbParameters parameters)
        {
            return Execute(commandType, sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        public DataSet DataSetCreate(CommandType commandType, string sql)
        {
            return Execute(commandType, sql, null, Fill);
        }

        public DataSet DataSetCreateWithParams(CommandType commandType, string sql, IDbParameters parameters)
        {
            return Execute(commandType, sql, parameters, Fill);
        }

        private DataSet Fill(IDbCommand cmd)
        {
            IDbDataAdapter adapter = DbProvider.CreateDataAdapter();
            adapter.SelectCommand = cmd;
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            return ds;
        }

        private T Execute<T>(CommandType commandType, string sql, IDbParameters parameters, Func<IDbCommand, T> action)
        {
            ConnectionTxPair pair = ConnectionUtils.CurrentConnectionTxPair(DbProvider);
            IDbConnection conn = pair != null ? pair.Connection : DbProvider.CreateConnection();
            try
            {
                if (pair == null) conn.Open();
                IDbCommand cmd = DbProvider.CreateCommand();
                cmd.Connection = conn;
                if (pair != null) cmd.Transaction = pair.Transaction;
                cmd.CommandType = commandType;
                cmd.CommandText = sql;
                if (parameters != null)
                {
                    foreach (IDataParameter p in parameters.DataParameterCollection) cmd.Parameters.Add(p);
                }
                try
                {
                    return action(cmd);
                }
                finally
                {
                    cmd.Parameters.Clear();
                    cmd.Dispose();
                }
            }
            catch (Exception e) when (DbProvider.IsDataAccessException(e))
            {
                throw Translate(e);
            }
            finally
            {
                if (pair == null) conn.Dispose();
            }
        }

        /// <summary>按 SQLSTATE(PostgreSQL)或错误号(Oracle ORA-n)归类</summary>
        private DataAccessException Translate(Exception e)
        {
            // This stub sorts errors by fixed SQLSTATE prefixes and Oracle error numbers, which it
            // reads by reflection along the inner-exception chain. Spring.NET instead matches
            // codes from the provider's error-code metadata. When no code matches, this stub gives
            // a plain DataAccessException, where Spring.NET gives an UncategorizedAdoException.
            string message = DbProvider.ExtractError(e);
            for (Exception x = e; x != null; x = x.InnerException)
            {
                string state = Property(x, "SqlState") as string;
                object number = Property(x, "Number");
                int code = number is int ? (int)number : 0;
                if ((state != null && state.StartsWith("23")) || code == 1 || code == 1400 || code == 2290 || code == 2291 || code == 2292)
                {
                    return new DataIntegrityViolationException(message, e);
                }
                if (state == "40001" || state == "40P01" || code == 60 || code == 8177)
                {
                    return new ConcurrencyFailureException(message, e);
                }
            }
            return new DataAccessException(message, e);
        }

        private static object Property(Exception e, string name)
        {
            PropertyInfo p = e.GetType().GetProperty(name);
            return p != null ? p.GetValue(e, null) : null;
        }
    }
}
