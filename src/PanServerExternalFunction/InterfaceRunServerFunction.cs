/*
 * Exposes to external functions the server's service objects (organization, attachments, workflow,
 * card, sheet, tree, database and system), the current user and role identity, and the session. It
 * also offers calls to create an anonymous session, read session values, check the online state
 * and fetch a service object by name.
 */
using System.Collections.Generic;
using AlveLix;
using VelnoNor.ExternalServiceInterface;

namespace PanServerExternalFunction
{
    /// <summary>
    /// 提供给外部函数的服务器端服务入口
    /// </summary>
    public interface InterfaceRunServerFunction
    {
        OrganizationInterface OrganizationFunction { get; }

        AccessoryInterface AccessoryFunction { get; }

        WorkFlowInterface WorkFlowFunction { get; }

        ModelInformationInterface ModelInformation { get; }

        CardInterface CardFunction { get; }

        SheetInterface SheetFunction { get; }

        TreeInterface TreeFunction { get; }

        DBOperationInterface DBFunction { get; }

        SystemFunctionInterface SystemFunction { get; }

        string CurrentUserCode { get; }

        decimal CurrentUserID { get; }

        string CurrentUserName { get; }

        string CurrentRoleCode { get; }

        decimal CurrentRoleID { get; }

        string CurrentRoleName { get; }

        PanSession UserSession { get; }

        void CreateAnonymousSession();

        Dictionary<string, object> GetSessionValue();

        bool CheckOnLine();

        object GetServiceObject(string name);
    }
}
