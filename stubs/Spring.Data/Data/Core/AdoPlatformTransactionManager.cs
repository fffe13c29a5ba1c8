// Stand-in for Spring.NET (Spring.Data): Spring.Data.Core.AdoPlatformTransactionManager — ADO.NET transactions of one
// IDbProvider. A new transaction opens a connection, begins the transaction and binds it to the thread (ConnectionUtils);
// an inner Required transaction joins it, RequiresNew suspends it. Rolling back a joined transaction makes the outer
// one roll back instead of committing.
using System;
using System.Data;
using Spring.Data.Common;
using Spring.Data.Support;
using Spring.Transaction;

namespace Spring.Data.Core
{
    public class AdoPlatformTransactionManager : IPlatformTransactionManager
    {
        public AdoPlatformTransactionManager(IDbProvider dbProvider)
        {
            DbProvider = dbProvider;
        }

        public IDbProvider DbProvider { get; set; }

        public ITransactionStatus GetTransaction(ITransactionDefinition definition)
        {
            ConnectionTxPair current = ConnectionUtils.CurrentConnectionTxPair(DbProvider);
            // Only RequiresNew is told apart: any other propagation joins an existing transaction
            // or starts a new one. Spring.NET instead throws for Mandatory without a transaction,
            // runs Supports, NotSupported and Never without one, and nests for Nested.
            if (current != null && definition.PropagationBehavior != TransactionPropagation.RequiresNew)
            {
                return new Status(current, false, null);
            }
            IDbConnection conn = DbProvider.CreateConnection();
            conn.Open();
            IDbTransaction tx = definition.TransactionIsolationLevel == IsolationLevel.Unspecified
                ? conn.BeginTransaction() : conn.BeginTransaction(definition.TransactionIsolationLevel);
            ConnectionTxPair pair = new ConnectionTxPair(conn, tx);
            return new Status(pair, true, ConnectionUtils.Bind(DbProvider, pair));
        }

        public void Commit(ITransactionStatus status)
        {
            Status s = (Status)status;
            if (!s.IsNewTransaction) return;
            if (s.Pair.RollbackOnly)
            {
                Rollback(status);
                // Spring.NET throws UnexpectedRollbackException here, not
                // InvalidOperationException.
                throw new InvalidOperationException("Transaction rolled back because it has been marked as rollback-only");
            }
            try
            {
                s.Pair.Transaction.Commit();
            }
            finally
            {
                Release(s);
            }
        }

        public void Rollback(ITransactionStatus status)
        {
            Status s = (Status)status;
            if (!s.IsNewTransaction)
            {
                s.Pair.RollbackOnly = true;
                return;
            }
            try
            {
                s.Pair.Transaction.Rollback();
            }
            finally
            {
                Release(s);
            }
        }

        private void Release(Status s)
        {
            ConnectionUtils.Bind(DbProvider, s.Suspended);
            s.Pair.Connection.Dispose();
        }

        private class Status : ITransactionStatus
        {
            public Status(ConnectionTxPair pair, bool isNew, ConnectionTxPair suspended)
            {
                Pair = pair;
                IsNewTransaction = isNew;
                Suspended = suspended;
            }

            public ConnectionTxPair Pair { get; private set; }
            public bool IsNewTransaction { get; private set; }
            public ConnectionTxPair Suspended { get; private set; }
        }
    }
}
