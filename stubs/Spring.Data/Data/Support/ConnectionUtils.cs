// Stand-in for Spring.NET (Spring.Data): Spring.Data.Support.ConnectionUtils / ConnectionTxPair — the connection and
// transaction that AdoPlatformTransactionManager opened on this thread for a provider (keyed by its DbMetadata, which a
// wrapping provider such as VelnoNor.DAL.AdoDbProviderImpl passes through from the provider it wraps);
// AdoTemplate runs its commands on it. Other data access code (e.g. an NHibernate session) can join it the same way.
using System;
using System.Collections.Generic;
using System.Data;
using Spring.Data.Common;

namespace Spring.Data.Support
{
    public class ConnectionTxPair
    {
        public ConnectionTxPair(IDbConnection connection, IDbTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public IDbConnection Connection { get; private set; }

        public IDbTransaction Transaction { get; private set; }

        /// <summary>内层事务回滚过，外层不可再提交</summary>
        public bool RollbackOnly { get; set; }
    }

    public static class ConnectionUtils
    {
        [ThreadStatic]
        private static Dictionary<object, ConnectionTxPair> bound;

        /// <summary>本线程在该提供程序上进行中的事务；无事务时为 null</summary>
        public static ConnectionTxPair CurrentConnectionTxPair(IDbProvider dbProvider)
        {
            ConnectionTxPair pair;
            return bound != null && bound.TryGetValue(Key(dbProvider), out pair) ? pair : null;
        }

        /// <summary>绑定(pair 为 null 时解除)，返回原先绑定的</summary>
        public static ConnectionTxPair Bind(IDbProvider dbProvider, ConnectionTxPair pair)
        {
            if (bound == null) bound = new Dictionary<object, ConnectionTxPair>();
            ConnectionTxPair previous = CurrentConnectionTxPair(dbProvider);
            if (pair == null) bound.Remove(Key(dbProvider));
            else bound[Key(dbProvider)] = pair;
            return previous;
        }

        private static object Key(IDbProvider dbProvider)
        {
            return (object)dbProvider.DbMetadata ?? dbProvider;
        }
    }
}
