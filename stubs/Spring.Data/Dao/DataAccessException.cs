// Stand-in for Spring.NET (Spring.Data): Spring.Dao.DataAccessException and the subclasses callers test for. AdoTemplate
// throws them in place of the provider's exception (kept as InnerException, same message).
using System;

namespace Spring.Dao
{
    public class DataAccessException : Exception
    {
        public DataAccessException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>违反唯一/外键/非空/检查约束</summary>
    public class DataIntegrityViolationException : DataAccessException
    {
        public DataIntegrityViolationException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>死锁、串行化失败</summary>
    public class ConcurrencyFailureException : DataAccessException
    {
        public ConcurrencyFailureException(string message, Exception inner) : base(message, inner) { }
    }
}
