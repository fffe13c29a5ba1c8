using Spring.Stereotype;
using Spring.Transaction.Interceptor;
using System.Transactions;

using VelnoNor.ExternalServiceInterface;

namespace VelnoNor.Server
{
    /// <summary>
    /// 预算服务处理类
    /// </summary>
    [Service("BudgetService")]
    public class BudgetService : IBudgetService
    {
        public BudgetService()
        {
        }
    }
}
