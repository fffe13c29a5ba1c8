// Stand-in for Spring.NET (Spring.Data): Spring.Transaction — transaction status, propagation, definition and the
// transaction manager interface (Spring.Data.Core.AdoPlatformTransactionManager implements it).
using System.Data;

namespace Spring.Transaction
{
    /// <summary>进行中的事务(传给 TransactionDelegate)</summary>
    public interface ITransactionStatus
    {
    }

    public enum TransactionPropagation
    {
        Required,
        Supports,
        Mandatory,
        RequiresNew,
        NotSupported,
        Never,
        Nested
    }

    public interface ITransactionDefinition
    {
        TransactionPropagation PropagationBehavior { get; }
        IsolationLevel TransactionIsolationLevel { get; }
    }

    public interface IPlatformTransactionManager
    {
        ITransactionStatus GetTransaction(ITransactionDefinition definition);
        void Commit(ITransactionStatus status);
        void Rollback(ITransactionStatus status);
    }
}
