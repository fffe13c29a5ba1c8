/*
 * Marks BudgetService as a Spring service named "BudgetService" implementing IBudgetService, with
 * only an empty parameterless constructor.
 */
using Spring.Stereotype;
using System.Transactions;

using VelnoNor.ExternalServiceInterface;

namespace VelnoNor.Server
{
    /// <summary>
    /// 预算服务处理类
    /// </summary>
    [Spring.Stereotype.Service("BudgetService")]
    public class BudgetService : IBudgetService
    {
        public BudgetService()
        {
        }
    }
}
