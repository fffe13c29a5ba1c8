/*
 * Decides which requests reach the base authorization step. GET requests pass straight through,
 * and non-GET URLs containing "VerificationCode" return at once. All other requests have a token
 * looked up. When no usable token is found and the action carries AllowAnonymous, the request is
 * flagged in HttpContext.Items under "anon" for later code to read.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace VelnoNor.Config
{
    public class WebApiAuthorizationFilterAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (actionContext.Request.Method == HttpMethod.Get)
            {
                base.OnAuthorization(actionContext);
            }
            else
            {
                if (actionContext.Request.RequestUri.OriginalString.IndexOf("VerificationCode") > -1)
                {
                    return;
                }
                else
                {
                    string Token = "";
                    // The lower-case header is checked first, then the capitalised header, then
                    // the "token" query value; the first one present wins.
                    if (HttpContext.Current.Request.Headers.AllKeys.Contains("token"))
                    {
                        Token = HttpContext.Current.Request.Headers["token"].ToString();
                    }
                    else if (HttpContext.Current.Request.Headers.AllKeys.Contains("Token"))
                    {
                        Token = HttpContext.Current.Request.Headers["Token"].ToString();
                    }
                    else if (HttpContext.Current.Request.QueryString.AllKeys.Contains("token"))
                    {
                        Token = HttpContext.Current.Request.QueryString["token"].ToString();
                    }
                    // The literal string "null" is treated the same as an empty or whitespace
                    // token.
                    if (!string.IsNullOrWhiteSpace(Token) && Token != "null")//有Token
                    {
                    }
                    else
                    {

                        string absoluteUri = HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath;
                        if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any())
                        {
                            // Items belongs to the current request, and Add throws if an "anon"
                            // entry is already present.
                            HttpContext.Current.Items.Add("anon", true);
                        }
                    }
                    base.OnAuthorization(actionContext);
                }
            }
        }



    }




}
