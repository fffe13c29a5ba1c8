/*
 * Each txExecute overload builds a new TransactionTemplate over TransactionManager, so a
 * propagation or isolation setting applies to that one call only. Settings that are not passed
 * keep the template's defaults, and the delegate's return value is passed back unchanged.
 */
using System.Data;
using Spring.Transaction;
using Spring.Transaction.Support;

namespace VelnoNor.DAL
{
    /// <summary>
    /// 事务封装：用Spring事务模板在事务管理器上执行委托，委托抛出异常时回滚
    /// </summary>
    public class TransactionDaoImpl : ITransactionDao
    {
        /// <summary>
        /// This must be set before any txExecute call.
        /// </summary>
        public IPlatformTransactionManager TransactionManager { get; set; }

        public object txExecute(TransactionDelegate txDelegate)
        {
            return new TransactionTemplate(TransactionManager).Execute(txDelegate);
        }

        public object txExecute(TransactionDelegate txDelegate, TransactionPropagation propagation)
        {
            TransactionTemplate template = new TransactionTemplate(TransactionManager);
            template.PropagationBehavior = propagation;
            return template.Execute(txDelegate);
        }

        public object txExecute(TransactionDelegate txDelegate, IsolationLevel isolationLevel)
        {
            TransactionTemplate template = new TransactionTemplate(TransactionManager);
            template.TransactionIsolationLevel = isolationLevel;
            return template.Execute(txDelegate);
        }
    }
}
