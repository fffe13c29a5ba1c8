// Stand-in for Spring.NET (Spring.Data): Spring.Transaction.Support.TransactionDelegate / TransactionTemplate — runs a
// delegate inside a transaction of the manager: commit when it returns, roll back (and rethrow) when it throws.
using System.Data;

namespace Spring.Transaction.Support
{
    public delegate object TransactionDelegate(ITransactionStatus status);

    public class TransactionTemplate : ITransactionDefinition
    {
        private readonly IPlatformTransactionManager transactionManager;

        public TransactionTemplate(IPlatformTransactionManager transactionManager)
        {
            this.transactionManager = transactionManager;
            PropagationBehavior = TransactionPropagation.Required;
            TransactionIsolationLevel = IsolationLevel.Unspecified;
        }

        public TransactionPropagation PropagationBehavior { get; set; }

        public IsolationLevel TransactionIsolationLevel { get; set; }

        public object Execute(TransactionDelegate action)
        {
            ITransactionStatus status = transactionManager.GetTransaction(this);
            object result;
            try
            {
                result = action(status);
            }
            catch
            {
                transactionManager.Rollback(status);
                throw;
            }
            transactionManager.Commit(status);
            return result;
        }
    }
}
