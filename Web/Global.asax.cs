/*
 * Starts the web application: Application_Start hands Server.MapPath to Start, which copies
 * appSettings into the static PanEnvironment, loads card, window, menu and role metadata from XML
 * under PanEnvironment.ProjectPath, then builds, refreshes and registers the Spring context and
 * points PanEnvironment.GetObjectDef at it. With the context ready, Application_Start runs the
 * TaskManager's tasks, registers the Web API routes and gives each route a SessionRouteHandler,
 * whose SessionControllerHandler carries the IRequiresSessionState marker so controllers get
 * session state.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;
using AlveLix;
using SelvaNo;
using Spring.Context;
using Spring.Context.Support;
using VelnoNor;
using VelnoNor.Config;
using VelnoNor.Context;
using VelnoNor.Service;

namespace VelnoNor.WebApplication
{
    /// <summary>
    /// 应用程序启动：环境参数、卡片元数据、Spring上下文（数据库方言、服务、插件、卡片触发器）、Web API路由
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // This has to run first, because the TaskManager fetched on the next line comes from
            // the context that Start returns.
            IApplicationContext context = Start(Server.MapPath);
            // 服务器计划任务（AppConfig.xml ProjectInfo/TaskEnable）
            ((ITaskManager)context.GetObject("TaskManager")).ExectueTasks();

            // Only routes already in RouteTable.Routes get the session handler in the loop below,
            // so route registration has to come before it.
            GlobalConfiguration.Configure(WebApiConfig.Register);
            // Web API 使用Session（登录验证码等）
            foreach (Route route in RouteTable.Routes.OfType<Route>())
            {
                route.RouteHandler = new SessionRouteHandler();
            }
        }

        /// <summary>
        /// 环境参数、卡片元数据与Spring上下文（测试进程也由此启动程序）
        /// </summary>
        public static IApplicationContext Start(Func<string, string> mapPath)
        {
            // 环境参数（appSettings）
            var settings = ConfigurationManager.AppSettings;
            // A missing key keeps the value PanEnvironment already holds, but GrpCorpName and
            // CompanyName fall back to an empty string and DefaultPassword to null.
            PanEnvironment.SystemName = settings["SystemName"] ?? PanEnvironment.SystemName;
            PanEnvironment.GrpCorpName = settings["GrpCorpName"] ?? "";
            PanEnvironment.CompanyName = settings["CompanyName"] ?? "";
            PanEnvironment.LogStyle = settings["LogStyle"] ?? PanEnvironment.LogStyle;
            PanEnvironment.DefaultPassword = settings["DefaultPassword"];
            PanEnvironment.UploadsPath = mapPath(settings["UploadsPath"] ?? "~/Uploads");
            // The setting and the fallback both use the current culture, so a missing key
            // round-trips the existing TaskTime. Text that is not a number throws FormatException
            // and aborts startup.
            PanEnvironment.TaskTime = Convert.ToDecimal(settings["TaskTime"] ?? PanEnvironment.TaskTime.ToString());

            // 卡片、窗口、菜单、角色元数据
            string project = PanEnvironment.ProjectPath;
            PanCardStructure.LoadAllPanCardFromFile(Path.Combine(project, "PanCard.xml"));
            PanCardWindowStructure.LoadAllPanCardWindowFromFile(Path.Combine(project, "PanCardWindow.xml"));
            PanOtherWindowStructure.LoadAllPanOtherWindowFromFile(Path.Combine(project, "PanOtherWindow.xml"));
            PanMenuStructure.LoadAllPanMenuFromFile(Path.Combine(project, "PanMenu.xml"));
            PanRoleStructure.LoadAllPanRoleFromFile(Path.Combine(project, "PanRole.xml"));
            PanEnvironment.PanReportFile = Path.Combine(project, "ReportDescription.xml");

            // Spring上下文：各[Configuration]类（DAL、服务、插件、卡片触发器）
            var context = new CodeConfigApplicationContext();
            context.ScanAllAssemblies(new AppExcludeTypeFilter());
            context.Refresh();
            ContextRegistry.RegisterContext(context);
            // An unknown name gives null here instead of the exception that Spring's GetObject
            // raises for it.
            PanEnvironment.GetObjectDef = name => context.ContainsObject(name) ? context.GetObject(name) : null;
            return context;
        }
    }

    /// <summary>
    /// 带Session的Web API处理程序
    /// </summary>
    public class SessionRouteHandler : IRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new SessionControllerHandler(requestContext.RouteData);
        }
    }

    /// <summary>
    /// ASP.NET holds the session lock for each request to a handler with this marker, so concurrent
    /// calls from one session run one after another.
    /// </summary>
    public class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
    {
        public SessionControllerHandler(RouteData routeData) : base(routeData)
        {
        }
    }
}
