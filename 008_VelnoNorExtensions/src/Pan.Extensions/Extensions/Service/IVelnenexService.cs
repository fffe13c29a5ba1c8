using PanSchema.DomainObject;
using Newtonsoft.Json.Linq;
using PanSchema.ServiceInterface;
using PanSchema.ServiceImplements;

using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;
using PanSchema.HSLServiceInterface;

namespace VelnoNor.Extensions.Service
{
   public interface IVelnenexService
    {
         bool BudgetChageCheck_IsCheck(string budgetChangeType);
       
    }
}
