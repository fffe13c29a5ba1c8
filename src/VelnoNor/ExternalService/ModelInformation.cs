/*
 * Looks up a named detail of the current user, passing the server function object's user session
 * and that name to Utils.ParameterHelper.GetCurrentUserInfo.
 */
using AlveLix;
using SelvaNo.Base;
using VelnoNor.Service;

namespace VelnoNor.ExternalService
{
    public class ModelInformation : ExternalServiceBase, VelnoNor.ExternalServiceInterface.ModelInformationInterface
    {
        public ModelInformation(RunServerFunctionClass serverFunctionObject)
            : base(serverFunctionObject)
        {
            
        }

        public string GetCurrentUserInfo(string Name)
        {
            return Utils.ParameterHelper.GetCurrentUserInfo(ServerFunctionObject.UserSession, Name);
        }
    }
    

}
