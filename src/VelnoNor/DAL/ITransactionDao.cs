/*
 * Declares running a TransactionDelegate in a transaction, optionally with a Spring propagation
 * setting or a System.Data isolation level.
 */
using Spring.Transaction.Support;
using Spring.Transaction;

namespace VelnoNor.DAL
{
	public interface ITransactionDao
	{
		object txExecute(TransactionDelegate txDelegate);
		object txExecute(TransactionDelegate txDelegate,TransactionPropagation propagation);
		object txExecute(TransactionDelegate txDelegate,System.Data.IsolationLevel isolationLevel);
	}
}
