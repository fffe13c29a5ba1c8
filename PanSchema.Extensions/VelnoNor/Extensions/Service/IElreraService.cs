/*
 * Declares one service method that takes a name-value collection by reference along with a gkOrgID
 * string.
 */
using PanSchema.DomainObject;
using System.Xml.Linq;

using VelnoNor;

using VelnoNor.ExternalServiceInterface;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Specialized;

namespace VelnoNor.Extensions.Service
{
    public interface IElreraService
    {
        void BudgetFunction_BudgetChage_SZLTrue(ref NameValueCollection coll, string gkOrgID);
    }
}
