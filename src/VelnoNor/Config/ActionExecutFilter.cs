/*
 * Writes an operation log entry after certain Web API actions finish, choosing a fixed label by
 * matching fragments of the request path. WebApiConfig adds one instance globally, so every action
 * passes through OnActionExecuted and this single NkController serves all requests.
 */
using VelnoNor.Controllers;
using AlveLix.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http.Filters;

namespace VelnoNor.Config
{
    public class ActionExecutFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Only InsertLog is called on this controller, and it is created once with the filter, not
        /// once per request.
        /// </summary>
        NkController nKController = new NkController();//记录日志只调用Controller里的save方法
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            try
            {
                string url = actionExecutedContext.Request.RequestUri.AbsolutePath;

                Dictionary<string, object> actionDic = actionExecutedContext.ActionContext.ActionArguments;

                // The checks are separate ifs and case-sensitive. A path holding two of these
                // fragments is logged twice, and "uploadattachment" matches only in lower case.
                if (url.Contains("InsertDocumentRecord"))
                {
                    nKController.InsertLog("新建单据",actionExecutedContext.ActionContext);
                }
                if (url.Contains("UpdateDocumentRecord"))
                {
                    nKController.InsertLog("更新单据", actionExecutedContext.ActionContext);
                }
                if (url.Contains("uploadattachment"))
                {
                    nKController.InsertLog("上传附件", actionExecutedContext.ActionContext);
                }
                if (url.Contains("DeleteAttachment"))
                {
                    nKController.InsertLog("删除附件", actionExecutedContext.ActionContext);
                }
                if (url.Contains("SubmitDocument"))
                {
                    nKController.InsertLog("提交单据",actionExecutedContext.ActionContext);
                }
                if (url.Contains("BringBackDocument"))
                {
                    nKController.InsertLog("取回单据", actionExecutedContext.ActionContext);
                }
                if (url.Contains("DriveDocument"))
                {
                    nKController.InsertLog("审批通过单据", actionExecutedContext.ActionContext);
                }
                if (url.Contains("RejectDocument"))
                {
                    nKController.InsertLog("审批退回单据", actionExecutedContext.ActionContext);
                }
            }
            catch (Exception ex)
            {
                // Any failure while logging goes to the text log and is swallowed, so a logging
                // error does not surface as an exception from the action.
                TextLogger.WriteLog("ActionFilter:"+ex.Message);
            }
            base.OnActionExecuted(actionExecutedContext);
        }
        
    }
}
