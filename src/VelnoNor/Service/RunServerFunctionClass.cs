/*
 * Wraps one caller's session and the backend service stubs behind a single object that feature
 * classes share. Every constructor first calls InitService to resolve the stubs from
 * ServiceObjectFactory. The HttpContext and string constructors then decode a JWT into
 * UserSession, rejecting a token whose LoginTime is more than a day old. Feature objects such as
 * Card, Sheet or WorkFlow are created on first read and given this instance. The Current*
 * properties read UserSession directly and fail with a null reference when no session was set.
 */
using AlveLix;         
using PanServerExternalFunction;
using System;
using System.Collections.Generic;
using System.Web;

namespace VelnoNor.Service
{
    public class RunServerFunctionClass : PanServerExternalFunction.InterfaceRunServerFunction
    {
        /// <summary>
        /// Backing fields for the lazily created feature objects; they are public, so assigning
        /// null makes the matching property build a fresh one on its next read.
        /// </summary>
        public VelnoNor.ExternalService.Organization _OrganizationFunction;
        public VelnoNor.ExternalService.Accessory _AccessoryFunction;
        public VelnoNor.ExternalService.Card _CardFunction;
        public VelnoNor.ExternalService.DBOperation _DBFunction;
        public VelnoNor.ExternalService.ModelInformation _ModelInformation;
        public VelnoNor.ExternalService.Sheet _SheetFunction;
        public VelnoNor.ExternalService.SystemFunctionClass _SystemFunction;
        public VelnoNor.ExternalService.Tree _TreeFunction;
        private AlveLix.PanSession _UserSession;
        public VelnoNor.ExternalService.WorkFlow _WorkFlowFunction;
        /// <summary>
        /// The stub fields are filled by InitService in every constructor and are not resolved
        /// again later.
        /// </summary>
        public IAttacherServiceStub attacherStub;
        public IAuthorityServiceStub authorityStub;
        public IReportServiceStub reportStub;
        public IMetaServiceStub serviceStub;
        public ISysFuncServiceStub sysFuncStub;
        public IPanServiceStub panserviceStub;
        public IWorkFlowService workFlowService;

        /// <summary>
        /// Leaves UserSession null; callers such as ServerTaskInfo.ProcessTask assign it
        /// afterwards, and CreateAnonymousSession is another way to set it.
        /// </summary>
        public RunServerFunctionClass()
        {
            InitService();
        }

        public RunServerFunctionClass(HttpContext httpContext)
        {
            InitService();
            // Null when the request has no token header, the token does not decode, or it is older
            // than one day; the instance is still usable, but CheckOnLine then returns false.
            _UserSession = CreateNewPanSession2(httpContext);
        }

        public RunServerFunctionClass(string token)
        {
            InitService();
            _UserSession = CreateNewPanSession2(token);
        }

        /// <summary>
        /// Checks the request's own token header rather than the stored UserSession, so on the same
        /// instance it can disagree with CheckOnLine.
        /// </summary>
        public bool CheckOnline(HttpContext httpContext)
        {
            return CreateNewPanSession2(httpContext) != null;
        }

        public void CreateAnonymousSession()
        {
            // Overwrites any decoded session with one built from fixed literal values and a
            // LoginTime of now.
            _UserSession = new AlveLix.PanSession("admin", "0", "admin", "admin", "0", "admin", "127.0.0.1", DateTime.Now);
        }
        
        private AlveLix.PanSession CreateNewPanSession2(HttpContext httpContext)
        {
            // The header indexer yields null for a missing header, which is handled the same way
            // as a missing context.
            if (httpContext == null || (httpContext.Request.Headers["token"] == null))
            {
                return null;
            }
            else
            {
                string message;
                // The decode error text in message is discarded, so a failed decode shows only as
                // a null session.
                AlveLix.PanSession session = AlveLix.Encryption.JWTMethod.Decode<AlveLix.PanSession>(httpContext.Request.Headers["token"], out message);
                if (session != null)
                {
                    // Sessions expire 1 * 24 * 60 * 60 = 86400 seconds after LoginTime, measured
                    // against local DateTime.Now; a login 25 hours ago gives 90000 seconds and is
                    // rejected.
                    if (DateTime.Now.Subtract(session.LoginTime).TotalSeconds > 1 * 24 * 60 * 60)
                    {
                        return null;
                    }
                    return session;
                }
                return null;
            }
        }

        /// <summary>
        /// 创建新的session
        /// </summary>
        /// <returns></returns>
        private AlveLix.PanSession CreateNewPanSession2(string token)
        {
                // Applies the same decoding and one-day expiry as the HttpContext overload to a
                // token passed in directly.
                string message;
                AlveLix.PanSession session = AlveLix.Encryption.JWTMethod.Decode<AlveLix.PanSession>(token, out message);
                if (session != null)
                {
                    if (DateTime.Now.Subtract(session.LoginTime).TotalSeconds > 1 * 24 * 60 * 60)
                    {
                        return null;
                    }
                    return session;
                }
                return null;
        }
        private void InitService()
        {
            serviceStub = ServiceObjectFactory.GetMetaService();    //获取定义元余数据取得的业务接口
            reportStub = ServiceObjectFactory.GetReportService(); //报表对应的业务接口
            authorityStub = ServiceObjectFactory.GetAuthorityService(); //权限管理对应的业务接口
            attacherStub = ServiceObjectFactory.GetAttacherService(); //附件对应的业务接口
            sysFuncStub = ServiceObjectFactory.GetsysFuncService(); //系统功能对应的业务接口
            panserviceStub = ServiceObjectFactory.GetpanService(); //登录或退出业务对应的业务接口
            workFlowService = ServiceObjectFactory.GetWorkFlowService(); //工作流service
        }


        /// <summary>
        /// 登录验证
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Login(string userCode, string password)
        {
            // Resolves a fresh authority stub instead of using authorityStub. On success the
            // session is stored in ASP.NET session state under the key PanSession, and UserSession
            // on this instance stays unchanged. A current HTTP request with session state is
            // needed, or the call fails with a null reference.
            IAuthorityServiceStub authorityService = ServiceObjectFactory.GetAuthorityService();
            AlveLix.PanSession session = null;
            bool result = authorityService.Login(userCode, password, out session); //调用登陆登陆验证           
            if (result)
            {
                HttpContext.Current.Session.Add("PanSession", session);
            }          
            return result;
        }

        /// <summary>
        /// 登录验证2
        /// </summary>
        /// <param name="userCode"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool Login2(string userCode, string password , out string token)
        {
            // token stays empty on failure. On success it is the JWT form of the session, which
            // the token constructor decodes, so it expires one day after the session's LoginTime.
            token = "";
            IAuthorityServiceStub authorityService = ServiceObjectFactory.GetAuthorityService();
            AlveLix.PanSession session = null;
            bool result = authorityService.Login(userCode, password, out session); //调用登陆登陆验证           
            if (result)
            {
                token = AlveLix.Encryption.JWTMethod.Encode<AlveLix.PanSession>(session);
            }
            return result;
        }

        /// <summary>
        /// 退出，清空Session
        /// </summary>
        public void Logout(HttpContext httpContext)
        {
            // Clears and abandons only ASP.NET session state, which is where Login stores the
            // session; a token from Login2 stays decodable until its one-day age runs out.
            httpContext.Session.Clear();
            httpContext.Session.Abandon();
        }


        /// <summary>
        /// 获取Session参数
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> GetSessionValue()
        {
            // UserSession is passed as it is, so without a session the stub receives null.
            return authorityStub.GetSessionValue(UserSession);
        }

        /// <summary>
        /// 获取对应服务
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetServiceObject(string name)
        { 
            // Returns null for any name not defined in the application context.
            return ServiceObjectFactory.GetObject(name);
        }
        

        /// <summary>
        /// 检查当前session是否为联机
        /// </summary>
        /// <returns></returns>
        public bool CheckOnLine()
        {
            // Tests only the stored session; the expiry check ran once, when the token was
            // decoded.
            return (UserSession != null);
        }


        /// <summary>
        /// Each feature property follows the same pattern: on the first read it builds the object
        /// with this instance, then it returns the cached field.
        /// </summary>
        public VelnoNor.ExternalServiceInterface.AccessoryInterface AccessoryFunction
        {
            get
            {
                if (_AccessoryFunction == null)
                {
                    _AccessoryFunction = new VelnoNor.ExternalService.Accessory(this);
                }
                return _AccessoryFunction;
            }
        }

        public VelnoNor.ExternalServiceInterface.OrganizationInterface OrganizationFunction
        {
            get
            {
                if (_OrganizationFunction == null)
                {
                    _OrganizationFunction = new VelnoNor.ExternalService.Organization(this);
                }
                return _OrganizationFunction;
            }
        }

        public VelnoNor.ExternalServiceInterface.CardInterface CardFunction
        {
            get
            {
                if (_CardFunction == null)
                {
                    _CardFunction = new VelnoNor.ExternalService.Card(this);
                }
                return _CardFunction;
            }
        }

        public string CurrentRoleCode
        {
            get { return UserSession.RoleCode; }
        }

        public decimal CurrentRoleID
        {
            // RoleID goes through Convert.ToDecimal, so a non-numeric value makes the getter
            // throw; CurrentUserID below works the same way.
            get { return Convert.ToDecimal(UserSession.RoleID); }
        }

        public string CurrentRoleName
        {
            get { return UserSession.RoleName; }
        }

        public decimal CurrentUserID
        {
            get { return Convert.ToDecimal(UserSession.UserID); }
        }

        public string CurrentUserCode
        {
            get { return UserSession.User; }
        }

        public string CurrentUserName
        {
            get { return UserSession.UserName; }
        }

        public VelnoNor.ExternalServiceInterface.DBOperationInterface DBFunction
        {
            get
            {
                if (_DBFunction == null)
                {
                    _DBFunction = new VelnoNor.ExternalService.DBOperation(this);
                }
                return _DBFunction;
            }
        }

        public VelnoNor.ExternalServiceInterface.ModelInformationInterface ModelInformation
        {
            get
            {
                if (_ModelInformation == null)
                {
                    _ModelInformation = new VelnoNor.ExternalService.ModelInformation(this);
                }
                return _ModelInformation;
            }
        }

        public VelnoNor.ExternalServiceInterface.SheetInterface SheetFunction
        {
            get
            {
                if (_SheetFunction == null)
                {
                    _SheetFunction = new VelnoNor.ExternalService.Sheet(this);
                }
                return _SheetFunction;
            }
        }

        public VelnoNor.ExternalServiceInterface.SystemFunctionInterface SystemFunction
        {
            get
            {
                if (_SystemFunction == null)
                {
                    _SystemFunction = new VelnoNor.ExternalService.SystemFunctionClass(this);
                }
                return _SystemFunction;
            }
        }

        public VelnoNor.ExternalServiceInterface.TreeInterface TreeFunction
        {
            get
            {
                if (_TreeFunction == null)
                {
                    _TreeFunction = new VelnoNor.ExternalService.Tree(this);
                }
                return _TreeFunction;
            }
        }

        /// <summary>
        /// The public setter lets callers replace the session after construction; the Current*
        /// properties and GetSessionValue always read the latest value.
        /// </summary>
        public AlveLix.PanSession UserSession
        {
            get { return _UserSession; }
            set { _UserSession = value; }
        }

        public VelnoNor.ExternalServiceInterface.WorkFlowInterface WorkFlowFunction
        {
            get
            {
                if (_WorkFlowFunction == null)
                {
                    _WorkFlowFunction = new VelnoNor.ExternalService.WorkFlow(this);
                }
                return _WorkFlowFunction;
            }
        }
    }
}
