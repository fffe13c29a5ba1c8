/*
 * Base class for the external services. It keeps the RunServerFunctionClass passed at construction
 * and exposes it, together with its user session, to subclasses such as Accessory and
 * Organization, which reach the database and stubs through it.
 */
using AlveLix;
using VelnoNor.Service;

namespace VelnoNor.ExternalService
{
    /// <summary>
    /// 外部函数服务类的基类，持有服务器端服务入口及当前用户会话
    /// </summary>
    public abstract class ExternalServiceBase
    {
        private RunServerFunctionClass _ServerFunctionObject;

        public ExternalServiceBase(RunServerFunctionClass serverFunctionObject)
        {
            _ServerFunctionObject = serverFunctionObject;
        }

        public RunServerFunctionClass ServerFunctionObject
        {
            get { return _ServerFunctionObject; }
        }

        public PanSession UserSession
        {
            // The session is read through on every access, so it reflects whatever session the
            // server object holds at that moment.
            get { return _ServerFunctionObject.UserSession; }
        }
    }
}
