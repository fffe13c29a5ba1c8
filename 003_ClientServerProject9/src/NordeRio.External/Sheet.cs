using AlveLix;
using AlveLix.Data.BLL;
using SelvaNo.Base;

using AlveLix.CA;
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
