/*
 * Registers Web API routing, JSON-only response formatting and the three global filters at
 * application start.
 */
using AlveLix.LogHelper;
using System.Net.Http.Headers;
using System.Web.Http;

namespace VelnoNor.Config
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API 配置和服务

            // Web API 路由
            config.MapHttpAttributeRoutes();

            // Conventional routes carry the action name, so api/Orders/Submit selects action
            // Submit on controller Orders. Attribute routes mapped above are matched as well.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}",
                defaults: new { id = RouteParameter.Optional }
            );



            // With no XML media types left, content negotiation falls back to JSON, and
            // "?datatype=json" forces application/json.
            config.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
            config.Formatters.JsonFormatter.MediaTypeMappings.Add(new System.Net.Http.Formatting.QueryStringMapping("datatype", "json", "application/json"));
            config.Formatters.JsonFormatter.SerializerSettings = new Newtonsoft.Json.JsonSerializerSettings()//设置json解析器
            {
                 DateFormatString = "yyyy-MM-dd HH:mm:ss",
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,//设置序列化空值忽略//指定(结果集为空)不反回


            };

            // Web API orders filters by kind, not by this add order: authorization runs before
            // action filters, and exception filters run only when an exception occurs.
            config.Filters.Add(new WebApiExceptionFilterAttribute());
            config.Filters.Add(new WebApiAuthorizationFilterAttribute());
            config.Filters.Add(new ActionExecutFilter());
        }
    }

}
