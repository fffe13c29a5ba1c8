/*
 * Serves the mobile app's POST actions. Each one reads fields from the posted JObject, creates its
 * own MobileServiceAccess, calls one service method and returns an R built from the outcome. The
 * controller has no fields, so actions share no state and each request builds its own service
 * object. Most failures are caught and returned through R.Error, many after a line in the mobile
 * text log that gives the client address and a bracketed action name. LoginApp builds its XML
 * reply inline, while the document-processing and attachment actions go through
 * ServiceWrapper.WrapCommon2, whose Common/Response envelope signals success with Code 00 and
 * failure with Code 01.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Web.Http;
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using System.Xml;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;



namespace VelnoNor.WeChatWork.Controllers
{
    public class MobileController:ApiController
    {
      
        /// <summary>
        /// Returns the HybridDictionary from GetAppLastVersion inside R.Success; any exception
        /// becomes R.Error carrying only its message, with no log entry.
        /// </summary>
        [HttpPost]
        public R GetAppVersion()
        {
            try
            {
                // Built with false, as in LoginApp, whereas the other actions use the
                // parameterless MobileServiceAccess constructor.
                MobileServiceAccess mobileService = new MobileServiceAccess(false);
                HybridDictionary ret = mobileService.GetAppLastVersion();
                return R.Success(ret);
            }
            catch (Exception e)
            {
                return R.Error(e.Message, null);
            }
        }

  
        /// <summary>
        /// Every handled case answers with an XML string inside R.Success, so the app learns the
        /// outcome from the CheckCode attribute, not from R.Success versus R.Error: 00 success, 01
        /// bad credentials, 02 and 03 device registration states, 11 exception.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R LoginApp(JObject o)
        {
            // Value<string> yields null for a missing key rather than throwing, so absent fields
            // reach getSafeParam as null.
            string userCode = o.Value<string>("UserCode");        //      登录人账号
            string passWord = o.Value<string>("PassWord");        //     登录密码
            string emNo = o.Value<string>("EmNo");
            string emType = o.Value<string>("EmType");
            userCode = SqlHelper.getSafeParam(userCode);
            passWord = SqlHelper.getSafeParam(passWord);
            emNo = SqlHelper.getSafeParam(emNo);
            emType = SqlHelper.getSafeParam(emType);

            // Read before the try block, so a failure while getting the client address does not
            // become a CheckCode 11 reply; the address is used only in log lines.
            string remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();

            try
            {
                MobileServiceAccess webServiceAccess = new MobileServiceAccess(false);
                string result = "";
                string token = "";
                // Login2 checks the credentials first and supplies the token placed in the success
                // XML; LoginCheck runs only after it returns true.
                if (webServiceAccess.Login2(userCode, passWord, out token))
                {
                    Dictionary<string, string> loginRes = webServiceAccess.LoginCheck(userCode, passWord, emNo, emType);
                    // The indexer throws KeyNotFoundException if LoginCheck returns no code entry,
                    // which lands in the catch and yields CheckCode 11. A code other than 1, 2 or
                    // 3 matches no case, leaves result as the empty string, and that empty string
                    // is still returned through R.Success.
                    switch (loginRes["code"])
                    {
                        case "1":
                            // Every key read here (cainfo, CAType, caEquipNo, iscancelca) must
                            // exist in loginRes; a missing one throws, and the caller gets
                            // CheckCode 11 instead of a success reply.
                            result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Response CheckCode=\"00\" IsLogin=\"Y\" Message=\"登录成功\" CAinfo=\"" +
                            loginRes["cainfo"] + "\" CAType=\"" + loginRes["CAType"] + "\" CAEquipNo=\"" + loginRes["caEquipNo"] + "\" Iscancelca=\"" + loginRes["iscancelca"] + "\" Token=\"" +
                                       token + "\"> ";
                            // When push settings are present, the whole string is rebuilt rather
                            // than extended, adding Alias, IsPushMsg and PushMsgType from
                            // pusysname, ispushmsg and pushtype; those keys must then exist as
                            // well.
                            if (loginRes.ContainsKey("pushtype"))
                            {
                                result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Response CheckCode=\"00\" IsLogin=\"Y\" Message=\"登录成功\" CAinfo=\"" +
                                     loginRes["cainfo"] + "\"  CAType=\"" + loginRes["CAType"] + "\"  CAEquipNo=\"" + loginRes["caEquipNo"] + "\" Iscancelca=\"" +
                                     loginRes["iscancelca"] + "\" Alias=\"" + loginRes["pusysname"] + "\" IsPushMsg=\"" + loginRes["ispushmsg"] + "\"  PushMsgType=\"" +
                                     loginRes["pushtype"] + "\" Token=\"" + token + "\"> ";//增加推送内容  
                            }
                            // Only this success path and the bad-credential path write a login log
                            // line; codes 2 and 3 return without logging.
                            LogHelper.TextLogger.WriteLog("mobile", "Code：" + userCode + "，IP：" + remoteAddress + "，EmNo:" + emNo +
                                "  LoginSystemSuccess");
                            break;
                        case "2":
                            result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Response CheckCode=\"02\" IsLogin=\"N\" Message=\"设备注册申请失败，请联系管理员\" CAinfo=\"\" CAEquipNo=\"\" Iscancelca=\"\">";
                            break;
                        case "3":
                            result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Response CheckCode=\"03\" IsLogin=\"N\" Message=\"设备注册已申请，请联系管理员设置权限。\"  CAinfo=\"\" CAEquipNo=\"\" Iscancelca=\"\">";
                            break;

                    }
                }
                else
                {
                    LogHelper.TextLogger.WriteLog("mobile", "Code：" + userCode + "，IP：" + remoteAddress +
                        "  LoginSystemError" + " 用户名或密码错误");
                    // Reached only when Login2 returns false; LoginCheck is not called in this
                    // case.
                    result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Response CheckCode=\"01\" IsLogin=\"N\" Message=\"登录失败，用户名或密码错误\">";
                }
                return R.Success(result);
            }
            catch (Exception e)
            {
                // The catch still returns R.Success, so an exception reaches the app only as
                // CheckCode 11 in the XML.
                LogHelper.TextLogger.WriteLog("mobile", "Code：" + userCode + "，IP：" + remoteAddress + "  LoginSystemError " + e.Message);
                var result = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Response CheckCode=\"11\" IsLogin=\"N\" Message=\"存在异常，登录失败\">";
                return R.Success(result);
            }
        }
		 
        /// <summary>
        /// Returns the pending count string from GetToDoListCount, called with -1; exceptions
        /// become R.Error without a log entry.
        /// </summary>
        [HttpPost]
        public R GetToDoListCount()
        {
            try
            {
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string count = mobileService.GetToDoListCount(-1);
                return R.Success(count);
            }
            catch (Exception e)
            {
                return R.Error(e.Message, null);
            }
        }
        

        /// <summary>
        /// Fields are read with the JObject indexer, so a missing PageIndex, PageSize or DocType
        /// gives null and the ToString call throws NullReferenceException. That exception, or a
        /// FormatException from int.Parse, is logged with the caller's address and returned as
        /// R.Error.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetToDoList(JObject param)
        {
            try
            {
                // int.Parse accepts the page number whether the JSON holds 2 or "2", since both
                // print as 2 through ToString.
                int pageIndex = int.Parse(param["PageIndex"].ToString());
                int pageSize = int.Parse(param["PageSize"].ToString());
                string docType = param["DocType"].ToString();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetToDoList(pageIndex, pageSize, docType);
                return R.Success(result);
            }
            catch (Exception e)
            {
                // The remote address is fetched only on failure, for the log line; the same
                // pattern recurs in the other logging actions.
                var remoteAddress = HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetToDoList]  " + e.Message);
                return R.Error(e.Message, null);
            }
        }

        /// <summary>
        /// Carries DecryptoParam like its neighbours even though it reads no request body; it
        /// returns the document-type string from GetAllToDoListDocType.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetAllToDoListDocType()
        {
            try
            {
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetAllToDoListDocType();
                return R.Success(result);
            }
            catch (Exception e)
            {
                var remoteAddress = HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetAllToDoListDocType]  " + e.Message);
                return R.Error(e.Message, null);
            }
        }
 
		
        /// <summary>
        /// Unlike the indexer-based actions, Value&lt;string&gt; lets a missing FromTime reach the
        /// service as null instead of throwing here.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetDoneListCount(JObject o) 
        {
            try
            {
                string fromTime = o.Value<string>("FromTime");
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetDoneListCount(fromTime);
                return R.Success(result);
            }
            catch (Exception e)
            {
                return R.Error(e.Message, null);
            }
        }

        /// <summary>
        /// Uses the same paging fields as GetToDoList plus FromTime, but the result goes through
        /// ServiceWrapper.WrapCommon, which returns R.Success for any non-null string.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetDoneList(JObject param)
        {
            try
            {
                int pageIndex = int.Parse(param["PageIndex"].ToString());
                int pageSize = int.Parse(param["PageSize"].ToString());
                string fromTime = param["FromTime"].ToString();
                string docType = param["DocType"].ToString();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetDoneList(pageIndex, pageSize, fromTime, docType);
                // If the service returned null, WrapCommon would read Message from a null
                // exception; the resulting NullReferenceException is caught below and returned as
                // R.Error.
                return ServiceWrapper.WrapCommon(result,null);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetDoneList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        /// <summary>
        /// FromTime is required here, because the indexer plus ToString throws when it is missing;
        /// the exception is logged and wrapped as R.Error.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetAllDoneListDocType(JObject param)
        {
            try
            {
                string fromTime = param["FromTime"].ToString();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetAllDoneListDocType(fromTime);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetAllDoneListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
		
        /// <summary>
        /// Pages the caller's own documents with the same four fields and the same error handling
        /// as GetDoneList.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetMyDocList(JObject param)
        {
            try
            {
                int pageIndex = int.Parse(param["PageIndex"].ToString());
                int pageSize = int.Parse(param["PageSize"].ToString());
                string fromTime = param["FromTime"].ToString();
                string docType = param["DocType"].ToString();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetMyDocList(pageIndex, pageSize, fromTime, docType);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e )
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetMyDocList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        /// <summary>
        /// Same FromTime rule as GetAllDoneListDocType, applied to the caller's own documents.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetAllMyDocListDocType(JObject param)
        {
            try
            {
                string fromTime = param["FromTime"].ToString();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetAllMyDocListDocType(fromTime);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetAllMyDocListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        /// <summary>
        /// IsTodoList goes through bool.Parse, which ignores case, so a JSON true (printed as True
        /// by ToString) and the string "true" both parse; a value such as 1 throws FormatException
        /// and is returned as R.Error.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetDocDetail(JObject param)
        {
            try
            {
                var checkDocId = param["CheckDocId"].ToString();
                var nodeId = param["NodeId"].ToString();
                var isTodoList = bool.Parse(param["IsTodoList"].ToString());
                MobileServiceAccess mobileService = new MobileServiceAccess();
                var result = mobileService.GetDocDetail(checkDocId, nodeId, isTodoList);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetDocDetail]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }


 
        /// <summary>
        /// The key is checkDocId with a lower-case c, unlike CheckDocId in GetDocDetail; JObject
        /// property lookup is case-sensitive, so the other spelling is not found and ToString
        /// throws.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetCanBackNodes(JObject param)
        {
            try
            {
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string checkDocId = param["checkDocId"].ToString();
                // The list from the service is handed to R.Success without conversion.
                List<Dictionary<string, string>> canNodes = mobileService.GetCanBackNodes(checkDocId);
                return R.Success(canNodes);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetCanBackNodes]  " + e.Message);
                return R.Error(e.Message, null);
            }
        }

        /// <summary>
        /// Parses its fields outside any try block, so a missing key or an unparsable IsApprove
        /// throws out of the action instead of returning R.Error. It then delegates with an empty
        /// backNodeId.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R ProcessDocumentNew(JObject param)

        {
            string checkDocXML = param["CheckDocXML"].ToString();
            string checkResult = param["CheckResult"].ToString();
            bool isApprove = bool.Parse(param["IsApprove"].ToString());
            string cAInfo = param["CAInfo"].ToString();
            string isSupervise = param["IsSupervise"].ToString();
            return ProcessDocument(checkDocXML, checkResult, isApprove, cAInfo, isSupervise, "");
        }
        /// <summary>
        /// 处理事项，可以选择回退的节点,有暂存和撤回操作
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R ProcessDocumentNew2(JObject param)
        {
            // Same as ProcessDocumentNew, except that backNodeId is read from the request and
            // forwarded; the parsing is likewise outside any try.
            string checkDocXML = param["CheckDocXML"].ToString();
            string checkResult = param["CheckResult"].ToString();
            bool isApprove = bool.Parse(param["IsApprove"].ToString());
            string cAInfo = param["CAInfo"].ToString();
            string isSupervise = param["IsSupervise"].ToString();
            String backNodeId = param["backNodeId"].ToString();

            return ProcessDocument(checkDocXML, checkResult, isApprove, cAInfo, isSupervise, backNodeId);
        }

        /// <summary>
        /// Shared by both ProcessDocumentNew actions. The service reports success as a bool and
        /// fills errretid and errmsg; errretid becomes the Message attribute and errmsg the inner
        /// XML of the Common envelope built by WrapCommon2.
        /// </summary>
        public R ProcessDocument(string CheckDocXML, string CheckResult, bool IsApprove, string CAInfo, string IsSupervise,string backNodeId)
        {
            try
            {
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string errretid = "";
                string errmsg = "";
                bool res = mobileService.ProcessDocument(CheckDocXML, CheckResult, IsApprove, CAInfo, IsSupervise, out errretid, out errmsg,backNodeId);
                // errmsg is assigned as InnerXml, so it must be empty or well-formed XML content.
                // Text with an unescaped < or & makes WrapCommon2 throw XmlException, which the
                // catch below turns into R.Error.
                return ServiceWrapper.WrapCommon2(res, errretid, errmsg);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [ProcessDocument]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        /// <summary>
        /// Pages messages with PageIndex and PageSize, which are required and must be integers, as
        /// in GetToDoList.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetMessageList(JObject param)
        {
            try
            {
                int pageIndex = int.Parse(param["PageIndex"].ToString());
                int pageSize = int.Parse(param["PageSize"].ToString());
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetMessageList(pageIndex, pageSize);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetMessageList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        [DecryptoParam]
        [HttpPost]
        public R GetMessageInfo(JObject param)
        {
            try
            {
                // msgId is read with a lower-case m and is required; if it is missing, the
                // exception thrown inside the try yields R.Error.
                string msgId = param["msgId"].ToString();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetMessageInfo(msgId);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetMessageInfo]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        /// <summary>
        /// Same shape as GetDoneListCount but wrapped by WrapCommon and, like it, without logging
        /// on failure.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetMyDocListCount(JObject o)
        {
            try
            {
                string fromTime = o.Value<string>("FromTime");
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetMyDocListCount(fromTime);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        [DecryptoParam]
        [HttpPost]
        public R GetGlobalVar(JObject param)
        {
            try
            {
                // The lower-case type key is required; its string is passed to GetGlobalVar
                // unchanged.
                string type = param["type"].ToString();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetGlobalVar(type);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [GetGlobalVar]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }


        [DecryptoParam]
        [HttpPost]
        public R IsNeedViewAttacher(JObject o)
        {
            try
            {
                // The lower-case usercode key is read with Value<string>, so it may reach the
                // service as null.
                string userCode = o.Value<string>("usercode");
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.IsNeedViewAttacher(userCode);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [IsNeedViewAttacher_E]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        [DecryptoParam]
        [HttpPost]
        public R ModifyPassword(JObject o)
        {
            try
            {
                // Both passwords go to ModifyPassword as read, possibly null if absent; its string
                // result is wrapped by WrapCommon, and failures are not logged.
                string pwdOld = o.Value<string>("pwdOld");
                string pwdNew = o.Value<string>("pwdNew");
                MobileServiceAccess mobileService = new MobileServiceAccess();
                return ServiceWrapper.WrapCommon(mobileService.ModifyPassword(pwdOld, pwdNew), null);
            }
            catch (Exception e)
            {
          
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        [DecryptoParam]
        [HttpPost]
        public R GetDocListByBarCode(JObject o)
        {
           
            try
            {   
                
                // Both values may be null when absent, since Value<string> does not throw on a
                // missing key.
                string billCode = o.Value<string>("billCode");
                string listType = o.Value<string>("listType");
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.GetDocListByBarCode(billCode, listType);
                return ServiceWrapper.WrapCommon(result, null);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        [DecryptoParam]
        [HttpPost]
        public R GetMyNoticeList(JObject o)
        {
            try
            {
                // Every field is optional: TryGetValue leaves the token null when a key is
                // missing, and the defaults are empty strings, page 1 and page size 15. For
                // example, {"pageIndex":2} calls GetMyNoticeList("", "", 2, 15).
                JToken noticeType;
                o.TryGetValue("noticeType", out noticeType);
                JToken searchKeyStr;
                o.TryGetValue("searchKeyStr", out searchKeyStr);
                JToken pageIndex;
                o.TryGetValue("pageIndex", out pageIndex);
                JToken pageSize;
                o.TryGetValue("pageSize", out pageSize);
                string noticeTypeStr = noticeType == null ? "" : noticeType.ToObject<string>();
                string searchKeyStr2 = searchKeyStr == null ? "" : searchKeyStr.ToObject<string>();
                int pageIndex2 = pageIndex == null ? 1 : pageIndex.ToObject<int>();
                int pageSize2 = pageSize == null ? 15 : pageSize.ToObject<int>();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                return R.Success(mobileService.GetMyNoticeList(noticeTypeStr, searchKeyStr2, pageIndex2, pageSize2));
            }
            catch (Exception e)
            {
                return R.Error(e.Message, null);
            }
        }

        /// <summary>
        /// Batch form of ProcessDocument without IsSupervise or backNodeId; unlike
        /// ProcessDocumentNew, its parsing sits inside the try, so a missing key gives R.Error.
        /// errmsg is again used as inner XML by WrapCommon2.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R BatchProcessDocumentNew(JObject param)
        {
            try
            {
                string checkDocXML = param["CheckDocXML"].ToString(); string checkResult = param["CheckResult"].ToString();
                bool isApprove = bool.Parse(param["IsApprove"].ToString());
                string cAInfo = param["CAInfo"].ToString();
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string errretid = "";
                string errmsg = "";
                bool res = mobileService.BatchProcessDocument(checkDocXML, checkResult, isApprove, cAInfo, out errretid, out errmsg);
                return ServiceWrapper.WrapCommon2(res, errretid, errmsg);
            }
            catch (Exception e)
            {
                var remoteAddress = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", remoteAddress + "  [BatchProcessDocument]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        [DecryptoParam]
        [HttpPost]
        public R GetAssignUsers(JObject o)
        {
            try
            {
                // The lower-case depid key is read with Value<string>; the service result is
                // returned through R.Success.
                string depId = o.Value<string>("depid");
                MobileServiceAccess mobileService = new MobileServiceAccess();
                return R.Success(mobileService.GetAssignUsers(depId));
            }
            catch (Exception e)
            {
                return R.Error(e.Message, null);
            }
        }

        [DecryptoParam]
        [HttpPost]
        public R SearchUserList(JObject o)
        {
            try
            {
                // Passes searchKey to GetUserList_ByFluzzyName and returns its result through
                // R.Success; failures become R.Error with no log entry.
                string searchKey = o.Value<string>("searchKey");
                MobileServiceAccess mobileService = new MobileServiceAccess();
                return R.Success(mobileService.GetUserList_ByFluzzyName(searchKey));
            }
            catch (Exception e)
            {
                return R.Error(e.Message, null);
            }
        }
        /// <summary>
        /// 切换APP的是否接收消息推送
        /// </summary>
        /// <param name="o">专递过来的参数中：status:Y或者N</param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R ChangeIsPushStatus(JObject o)
        {
            // usercode is read before the try so that the catch can include it in the log line;
            // the service receives only status.
            string userCode = o.Value<string>("usercode");
            string status = o.Value<string>("status");
            try
            {
                MobileServiceAccess mobileService = new MobileServiceAccess();
                string result = mobileService.ChangeIsPushStatus(status);
                return ServiceWrapper.WrapCommon(result, null);

            }
            catch (Exception e)
            {
                LogHelper.TextLogger.WriteLog("mobile", userCode + "  [GetMessageList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        [DecryptoParam]
        [HttpPost]
        public R GetAttachForApp(JObject o)
        {
            try
            {
                // The byte array from downloadFile is handed to R.Success as is.
                string attacherId = o.Value<string>("AttacherId");
                MobileServiceAccess mobileService = new MobileServiceAccess();
                byte[] result = mobileService.downloadFile(attacherId);
                return R.Success(result);
            }
            catch (Exception e)
            {
                return R.Error(e.Message, null);
            }
        }

        /// <summary>
        /// APP删除附件接口
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R DeleteAttacher(JObject o)
        {
            // There is no try/catch here, so an unconvertible attacherID or an exception from
            // DeleteAttacher propagates to the Web API pipeline instead of producing R.Error.
            decimal attacherID = o.Value<decimal>("attacherID");
            bool reallyDelete = o.Value<bool>("reallyDelete");
            string result = "";
            MobileServiceAccess mobileService = new MobileServiceAccess();
            bool success = mobileService.DeleteAttacher(attacherID, reallyDelete, out result);
            // result holds the service's message and becomes the Message attribute; the empty
            // third argument leaves the Common envelope with only its Response node.
            return ServiceWrapper.WrapCommon2(success, result, "");
        }

        /// <summary>
        /// 手写签批续签
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>

        [HttpPost]
        public R UploadAttacherBase64(JObject o)
        {
            // Unlike the other body-reading actions, this one has no DecryptoParam attribute, and
            // it has no try/catch, so exceptions from parsing or the upload propagate out of the
            // action.
            string cardName = o.Value<string>("cardName"); decimal docID = o.Value<decimal>("docID"); decimal nodeID = o.Value<decimal>("nodeID");
            string fileName = o.Value<string>("fileName"); string fileData = o.Value<string>("fileData"); 
            string resultStr; decimal id;
            MobileServiceAccess mobileService = new MobileServiceAccess();
            // id is written into the result even when success is false, so in that case it holds
            // whatever the service left in the out parameter.
            bool success = mobileService.UploadAttacherBase64(cardName,docID,nodeID,fileName,fileData,out resultStr,out id);
            XmlDocument XMLDoc = new XmlDocument();
            // Builds a NewDataSet element with an AttacherID attribute. Its OuterXml becomes inner
            // content of the Common envelope, so the app reads the new id beside the Response
            // node.
            XMLDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode ParentNode = XMLDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("AttacherID", id, ParentNode, XMLDoc);
            string resultXml = ParentNode.OuterXml;
            return ServiceWrapper.WrapCommon2(success, resultStr, resultXml);

        }
        
    }

    /// <summary>
    /// Helpers that turn service results into R: WrapCommon handles plain strings, and WrapCommon2
    /// builds the Common/Response XML envelope.
    /// </summary>
    public static class ServiceWrapper
    {
        /// <summary>
        /// Non-null data always yields R.Success, even if e is also set; with null data, the
        /// message of e is returned through R.Error, so e must then be non-null.
        /// </summary>
        public static R WrapCommon(string data, Exception e)
        {
            if (data != null)
            {
                return R.Success(data);
            }
            else
            {
                return R.Error(e.Message, null);
            }
        }

        /// <summary>
        /// Always returns R.Success; the outcome is carried by the Code attribute of the Response
        /// node, so callers must inspect the XML rather than the R status.
        /// </summary>
        public static R WrapCommon2(bool success, string msg, string resultXml)
        {
            XmlDocument XMLDoc = new XmlDocument();
            // A fresh document is built per call, so concurrent requests share no XML state.
            XMLDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Common></Common>");
            XmlNode ParentNode = XMLDoc.DocumentElement;
            // InnerXml parses resultXml as markup, so it must be a well-formed fragment; null is
            // treated as empty. buildResponse2 then adds the Response node to the same root.
            ParentNode.InnerXml = (resultXml == null) ? "" : resultXml;
            buildResponse2(success, msg, XMLDoc, ParentNode);
            return R.Success(XMLDoc.OuterXml);
        }

        /// <summary>
        /// Adds a Response child carrying Code, Message and DetailMessage attributes and a
        /// ResponseMetaData child.
        /// </summary>
        public static void buildResponse2(bool success, string msg, XmlDocument XMLDoc, XmlNode ParentNode)
        {
            XmlNode rspNode = XmlOperateCollection.AddXmlChildNode("Response", ParentNode, XMLDoc);
            // Success writes Code 00 with an empty DetailMessage; failure writes Code 01 and
            // repeats msg in both attributes, so msg "x" gives Message="x" DetailMessage="x".
            if (success)
            {
                XmlOperateCollection.AddXmlAttribute("Code", "00", rspNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("Message", msg, rspNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("DetailMessage", string.Empty, rspNode, XMLDoc);
                XmlOperateCollection.AddXmlChildNode("ResponseMetaData", rspNode, XMLDoc);
            }
            else
            {
                XmlOperateCollection.AddXmlAttribute("Code", "01", rspNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("Message", msg, rspNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("DetailMessage", msg, rspNode, XMLDoc);
                XmlOperateCollection.AddXmlChildNode("ResponseMetaData", rspNode, XMLDoc);
                var model = System.Web.HttpContext.Current.Session == null ? "" : ((string)System.Web.HttpContext.Current.Session["User"]);
            }

        }
    }

}
