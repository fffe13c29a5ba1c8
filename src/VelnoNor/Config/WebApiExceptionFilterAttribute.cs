/*
 * Turns any unhandled action exception into an HTTP 500 JSON body with a Code field. Login-timeout
 * and missing-token messages get Code "T" alone. Every other exception gets Code "E" plus its
 * message and the inner-exception chain.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http.Filters;

namespace VelnoNor.Config
{
    public class WebApiExceptionFilterAttribute : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {        

            HybridDictionary result = new HybridDictionary();
            // This is an exact text match, so any change to either thrown message sends the
            // exception to the "E" branch.
            if (actionExecutedContext.Exception.Message == "登录超时" || actionExecutedContext.Exception.Message == "缺少授权的令牌信息，不能访问资源！")
            {
                result.Add("Code", "T");
            }
            else
            {
                result.Add("Code", "E");
                result.Add("Message", actionExecutedContext.Exception.Message);
                result.Add("DetailMessage", initInnerExcepion(actionExecutedContext.Exception.InnerException).ToString());
            }


            HttpResponseMessage response = actionExecutedContext.Request.CreateResponse(HttpStatusCode.InternalServerError, result);
            actionExecutedContext.Response = response;
        }

        /// <summary>
        /// Recurses down InnerException with one line per level. A wrapping B, which wraps nothing,
        /// gives A and B each followed by a newline; a null start gives an empty builder.
        /// </summary>
        private StringBuilder initInnerExcepion(Exception exception)
        {
            StringBuilder resultMessage = new StringBuilder();
            if (exception != null)
            {
                resultMessage.AppendLine(exception.Message);
                resultMessage.Append(initInnerExcepion(exception.InnerException));
            }
            return resultMessage;
        }
    }
}
