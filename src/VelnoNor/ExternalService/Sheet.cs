/*
 * A sheet service that passes the server function object to its base and adds no members.
 */
using AlveLix;
using SelvaNo.Base;

using VelnoNor.Service;

namespace VelnoNor.ExternalService
{
    public class Sheet : ExternalServiceBase, VelnoNor.ExternalServiceInterface.SheetInterface
    {

        public Sheet(RunServerFunctionClass serverFunctionObject)
            : base(serverFunctionObject)
        {

        }
    }
}
