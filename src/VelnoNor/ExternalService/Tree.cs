/*
 * Fetches the child nodes of a tree node in a named tree window, passing the user session, parent
 * id and window name to the service stub and returning its dictionary.
 */
using System.Collections.Generic;
using AlveLix;
using SelvaNo.Base;
using VelnoNor.Service;

namespace VelnoNor.ExternalService
{
    public class Tree : ExternalServiceBase, VelnoNor.ExternalServiceInterface.TreeInterface
    {

        public Tree(RunServerFunctionClass serverFunctionObject)
            : base(serverFunctionObject)
        {

        }

        #region ITree 成员

        public Dictionary<string, object> GetTreeChildNodes(string ParentNodeId, string TreeWindowName)
        {
            return ServerFunctionObject.serviceStub.GetTreeChildNodes(ServerFunctionObject.UserSession, ParentNodeId, TreeWindowName);
        }

        #endregion ITree 成员
    }
}
