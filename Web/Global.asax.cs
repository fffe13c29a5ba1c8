using System;
using System.Web;
using System.Web.Http;

namespace VelnoNor.WebApplication
{
    /// <summary>
    /// 应用程序启动：环境参数、Spring上下文、数据库方言、卡片元数据、Web API路由
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
        }
    }
}
