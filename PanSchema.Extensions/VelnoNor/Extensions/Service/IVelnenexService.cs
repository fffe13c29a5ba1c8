/*
 * Declares one service check that returns true or false for a given budget change type string.
 */
using PanSchema.DomainObject;
using Newtonsoft.Json.Linq;

using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;

namespace VelnoNor.Extensions.Service
{
   public interface IVelnenexService
    {
         bool BudgetChageCheck_IsCheck(string budgetChangeType);
       
    }
}
