/*
 * Publishes the mobile client's SOAP operations as one ASMX service. Most operations create a
 * fresh MobileServiceAccess, or a PanServerAccess for back-node lookups, forward their arguments
 * to it and return its string, byte array or bool result. Text results usually pass through the
 * shared ServiceWrapper: WrapCommon or WrapCommon2 on success, and WrapCommon(null, e) or
 * WrapCommon("[]", e) after an exception has been caught and, in many methods, logged with the
 * client address. Each "_E" twin takes one encrypted string, decrypts it in GetDecParam, parses
 * the text as a JSON object and reads named fields before making the same access call. Some
 * operations have no try block, so their failures reach the ASMX runtime unwrapped.
 */
using AlveLix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LogHelper = AlveLix.LogHelper;

namespace MobileService
{
    /// <summary>
    /// MobileService 的摘要说明
    /// </summary>
    [WebService(Namespace = "MobileService")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class MobileService : System.Web.Services.WebService
    {
         /// <summary>
         /// One static wrapper instance is shared by every request. ASMX creates a new service
         /// object for each call, so this field is the only state the methods share; all others
         /// build their helpers locally and drop them on return.
         /// </summary>
         public static readonly ReturnWrapper ServiceWrapper = new ReturnWrapper();

        #region 获取待办列表数量
	
        /// <summary>
        /// EnableSession makes ASP.NET session state available for the whole call, including inside
        /// the access layer. The same attribute is repeated on every published operation.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetToDoListCount()
        {
            // Both the construction of MobileServiceAccess and the query sit inside the try, so a
            // failure in either becomes a wrapped error string instead of a SOAP fault.
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // The fixed argument -1 goes to the access layer unchanged; callers of this
                // operation cannot choose any other value.
                string s = msa.GetToDoListCount(-1);
                // The access layer's string is handed to the wrapper as it is; nothing is parsed
                // or checked here.
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                // Passing null as the data together with the exception lets the wrapper build the
                // error reply. This method and the other count operations do not write to the log,
                // unlike the list operations below.
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取待办关注列表数量
        /// <summary>
        /// 兼容旧主页
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetToDoListCount_ForAttention(string userCode)
        {
            try
            {
                // The false flag is also used by the login, version and asset operations. Its
                // effect lives entirely in the access class.
                MobileServiceAccess msa = new MobileServiceAccess(false);
                // userCode comes straight from the request and is forwarded without the
                // getSafeParam step that the login and asset operations apply.
                string s = msa.GetToDoListCount_ForAttention(userCode);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取已办列表数量
        [WebMethod(EnableSession = true)]
        public string GetDoneListCount(string FromTime)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // FromTime stays a string here; any date parsing or format check happens in the
                // access layer, so a malformed value fails there and comes back through the catch
                // below.
                string s = msa.GetDoneListCount(FromTime);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取待办列表
        [WebMethod(EnableSession = true)]
        public string GetToDoList(int PageIndex, int PageSize, string DocType)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Paging values are forwarded with no range check, so a zero or negative PageIndex
                // or PageSize reaches the access layer as sent.
                string s = msa.GetToDoList(PageIndex, PageSize, DocType);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                // The client address is read only after a failure, and only the exception message
                // is logged, not the stack trace. The bracketed tag in the log line names the
                // operation so entries can be told apart in the shared "mobile" log.
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetToDoList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取待办列表种类
        /// <summary>
        /// 获取待办列表种类
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAllToDoListDocType()
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // No arguments; the document types come entirely from whatever the access layer
                // derives for the current caller.
                string s = msa.GetAllToDoListDocType();
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetAllToDoListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取已办列表
        /// <summary>
        /// 获取已办列表
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetDoneList(int PageIndex, int PageSize, string FromTime, string DocType)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Paging, time filter and document type are passed in the same order as the access
                // method's parameters. Swapping the two strings would compile but would filter on
                // the wrong values.
                string s = msa.GetDoneList(PageIndex, PageSize, FromTime, DocType);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetDoneList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取已办列表种类
        [WebMethod(EnableSession = true)]
        public string GetAllDoneListDocType(string FromTime)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Same time-filter string as GetDoneListCount, so both should be given the same
                // format by the client.
                string s = msa.GetAllDoneListDocType(FromTime);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetAllDoneListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取已发送列表
        [WebMethod(EnableSession = true)]
        public string GetMyDocList(int PageIndex, int PageSize, string FromTime, string DocType)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Mirrors GetDoneList argument for argument; only the access method differs.
                string s = msa.GetMyDocList(PageIndex, PageSize, FromTime, DocType);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetMyDocList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取已发送列表种类
        [WebMethod(EnableSession = true)]
        public string GetAllMyDocListDocType(string FromTime)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Returns the document types for the sent list, filtered by the same FromTime
                // string the list call uses.
                string s = msa.GetAllMyDocListDocType(FromTime);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetAllMyDocListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取单据详细信息
        [WebMethod(EnableSession = true)]
        public string GetDocDetail(string CheckDocId, string NodeId, bool IsTodoList)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Both ids stay strings, and IsTodoList is forwarded unchanged; the access layer
                // decides what the flag changes in the detail it returns.
                string s = msa.GetDocDetail(CheckDocId, NodeId, IsTodoList);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetDocDetail]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取单据可退回到的节点信息
        /// <summary>
        /// 获取单据可退回到的节点信息
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetCanBackNodes(string checkDocId)
        {
            // No try block and no wrapper: the PanServerAccess string is returned raw, and any
            // exception propagates to the ASMX runtime as a SOAP fault rather than as a wrapped
            // error.
            PanServerAccess psa = new PanServerAccess();
            string s = psa.GetCanBackNodes(checkDocId);
            return s;
        }
        #endregion


        #region 处理单据

        [WebMethod(EnableSession = true)]
        public string ProcessDocumentNew(string CheckDocXML, string CheckResult, bool IsApprove, string CAInfo, string IsSupervise)
        {
            // Delegates to ProcessDocumentNew2 with an empty backNodeId, so both entry points
            // share one code path, its logging and its error wrapping.
            return ProcessDocumentNew2(CheckDocXML, CheckResult, IsApprove, CAInfo, IsSupervise, "");
        }

        [WebMethod(EnableSession = true)]
        public string ProcessDocumentNew2(string CheckDocXML, string CheckResult, bool IsApprove, string CAInfo, string IsSupervise, string backNodeId)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                string success, message;
                // ProcessDocument reports through three channels: the bool result and the success
                // and message out values. All three are combined by WrapCommon2. If it throws, the
                // out values are never used and the catch replies with WrapCommon(null, e)
                // instead.
                bool r = msa.ProcessDocument(CheckDocXML, CheckResult, IsApprove, CAInfo, IsSupervise, out success, out message, backNodeId);
                return ServiceWrapper.WrapCommon2(r, success, message);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [ProcessDocument]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        #region 批处理、Xml方式
        [WebMethod(EnableSession = true)]
        public string BatchProcessDocumentNew(string CheckDocXML, string CheckResult, bool IsApprove, string CAInfo)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                string success, message;
                // The batch form takes neither IsSupervise nor a back node. Otherwise it follows
                // the same bool-plus-two-strings contract as single processing.
                bool r = msa.BatchProcessDocument(CheckDocXML, CheckResult, IsApprove, CAInfo, out success, out message);
                return ServiceWrapper.WrapCommon2(r, success, message);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                // The log tag is the access method's name rather than this operation's name, so
                // batch failures appear under "[BatchProcessDocument]".
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [BatchProcessDocument]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion



        #endregion


        #region 修改密码
        [WebMethod(EnableSession = true)]
        public string ModifyPassword(string pwdOld, string pwdNew)
        {

            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // The current HttpContext is handed to the access layer, and its return value is
                // passed back without WrapCommon. A caller therefore receives the access layer's
                // own format on success but the wrapper's format on failure.
                return msa.ModifyPassword(System.Web.HttpContext.Current, pwdOld, pwdNew);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取最新版本
        /// <summary>
        /// 获取APP的最新版本
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAppVersion()
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess(false);
                // Uses the false-flag access object like the login path, and wraps the version
                // string on success.
                string GetAppLastVersion = msa.GetAppLastVersion();
                return ServiceWrapper.WrapCommon(GetAppLastVersion);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        /// <summary>
        /// 现场审批手机软件登陆
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string LoginNewApp(string UserCode, string PassWord, string EmNo, string EmType)
        {
            // The four inputs are passed through getSafeParam before the try, so an exception
            // raised here escapes as a SOAP fault instead of the CheckCode 11 XML reply.
            UserCode = SqlHelper.getSafeParam(UserCode);
            PassWord = SqlHelper.getSafeParam(PassWord);
            EmNo = SqlHelper.getSafeParam(EmNo);//设备ID
            EmType = SqlHelper.getSafeParam(EmType);//设备类型
            // The client address is read before the try so that both the failure branch and the
            // catch can include it in their log lines.
            string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess(false);
                string m = "";
                string token;
                // Credentials are checked first; Login2 also produces the token placed in the
                // success reply. LoginCheck runs only when Login2 returns true, so a wrong
                // password never reaches the device check.
                if (msa.Login2(UserCode, PassWord, out token))
                {
                    // LoginCheck's dictionary must contain "code". For code "1" it must also
                    // contain cainfo, CAType, caEquipNo and iscancelca. A missing key throws
                    // KeyNotFoundException, which the catch turns into the CheckCode 11 reply.
                    Dictionary<string, string> strs = msa.LoginCheck(UserCode, PassWord, EmNo, EmType);

                    // Access codes map to reply codes as follows: "1" becomes CheckCode 00, "2"
                    // becomes 02 and "3" becomes 03. Any other code matches no case, so m keeps
                    // its initial empty value and the operation returns an empty string.
                    switch (strs["code"])
                    {
                        case "1":
                            // The reply is assembled by string concatenation. The dictionary
                            // values and the token are inserted as they are, and the Response
                            // element is left open as written.
                            m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                "<Response CheckCode=\"00\" IsLogin=\"Y\" Message=\"登录成功\" CAinfo=\"" + strs["cainfo"]
                                 + "\" CAType=\"" + strs["CAType"] + "\" CAEquipNo=\"" + strs["caEquipNo"] + "\" Iscancelca=\"" + strs["iscancelca"] + "\" Token=\"" + token + "\"> ";
                            // When the dictionary has a pushtype entry, the whole reply is rebuilt
                            // with three extra attributes: Alias from pusysname, IsPushMsg and
                            // PushMsgType. Those two keys must then exist as well, or the catch
                            // takes over.
                            if (strs.ContainsKey("pushtype"))
                            {
                                m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                                                "<Response CheckCode=\"00\" IsLogin=\"Y\" Message=\"登录成功\" CAinfo=\"" + strs["cainfo"] + "\"  CAType=\"" + strs["CAType"] + "\"  CAEquipNo=\"" + strs["caEquipNo"] + "\" Iscancelca=\"" + strs["iscancelca"] + "\" Alias=\"" + strs["pusysname"] + "\" IsPushMsg=\"" + strs["ispushmsg"] + "\"  PushMsgType=\"" + strs["pushtype"] + "\" Token=\"" + token + "\"> ";
                            }
                            // Only successful logins record the device id EmNo in the log line.
                            // Failure lines record the user code and address only.
                            LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "，EmNo:" + EmNo + "  LoginSystemSuccess");
                            break;
                        case "2":
                            // Code "2" replies with IsLogin N and empty CA attributes; no token is
                            // sent even though Login2 succeeded.
                            m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                "<Response CheckCode=\"02\" IsLogin=\"N\" Message=\"设备注册申请失败，请联系管理员\" CAinfo=\"\" CAEquipNo=\"\" Iscancelca=\"\">";
                            break;
                        case "3":
                            // Code "3" is handled like code "2", differing only in CheckCode and
                            // message text.
                            m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                "<Response CheckCode=\"03\" IsLogin=\"N\" Message=\"设备注册已申请，请联系管理员设置权限。\"  CAinfo=\"\" CAEquipNo=\"\" Iscancelca=\"\">";
                            break;
                    }

                }
                else
                {
                    // Wrong credentials are logged here and answered with CheckCode 01. Because
                    // this reply carries no CA attributes, clients must not expect them on every
                    // response.
                    LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemError 用户名或密码错误");
                    m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                            "<Response CheckCode=\"01\" IsLogin=\"N\" Message=\"登录失败，用户名或密码错误\">";
                }

                // m holds whichever reply was chosen above, or an empty string when LoginCheck
                // returned an unmapped code.
                return m;
            }
            catch (Exception ex)
            {
                // Any exception from the access layer, from a missing dictionary key or from
                // logging ends here. It is logged with the message and answered with the fixed
                // CheckCode 11 reply.
                LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemError " + ex.Message);
                return "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                            "<Response CheckCode=\"11\" IsLogin=\"N\" Message=\"存在异常，登录失败\">";

            }
        }

        /// <summary>
        ///  改变推送开关状态
        /// </summary>
        /// <param name="usercode">用户编码</param>
        /// <param name="status">推送开关状态</param>
        [WebMethod(EnableSession = true)]
        public string ChangeIsPushStatus(string usercode, string status)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Only status reaches the access layer; usercode is not passed on and appears only
                // in the error log line below.
                string dataSet = msa.ChangeIsPushStatus(status);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                LogHelper.TextLogger.WriteLog("mobile", usercode + "  [GetMessageList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        /// <summary>
        /// 下载客户端里附件操作
        /// </summary>
        [WebMethod(EnableSession = true)]
        public byte[] GetAttachForApp(string AttacherId)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // On success the attachment bytes are returned as they come from the access layer,
                // with no wrapper.
                byte[] byts = msa.downloadFile(AttacherId);
                return byts;
            }
            catch (Exception e)
            {
                // On failure, the wrapped error text is returned as ASCII-encoded bytes in the
                // same byte array type. A client therefore has to inspect the content to tell an
                // error reply from file data.
                byte[] byts = new byte[ServiceWrapper.WrapCommon(null, e).Length];
                byts = System.Text.Encoding.ASCII.GetBytes(ServiceWrapper.WrapCommon(null, e));
                return byts;
            }
        }

        /// <summary>
        /// 下载CA
        /// </summary>
        [WebMethod(EnableSession = true)]
        public byte[] DownoadCA(string usercode)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Same byte-array contract as GetAttachForApp: certificate bytes on success,
                // wrapped error text encoded as ASCII on failure.
                byte[] byts = msa.DownoadCA(usercode);
                return byts;
            }
            catch (Exception e)
            {
                byte[] byts = new byte[ServiceWrapper.WrapCommon(null, e).Length];
                byts = System.Text.Encoding.ASCII.GetBytes(ServiceWrapper.WrapCommon(null, e));
                return byts;
            }
        }

        #region 得到通知消息列表
        /// <summary>
        /// 得到通知消息列表
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetMessageList(int PageIndex, int PageSize)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Paging values are forwarded without checks, as in the document lists.
                string dataSet = msa.GetMessageList(PageIndex, PageSize);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetMessageList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 得到消息详细信息
        /// <summary>
        /// 得到消息详细信息
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetMessageInfo(string msgId)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // msgId is forwarded as a string; the access layer decides how to look it up.
                string dataSet = msa.GetMessageInfo(msgId);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetMessageInfo]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        #endregion




        #region 兼容旧版APP
        /// <summary>
        /// 老版APP用
        /// </summary>
        public bool Login(string UserCode, string PassWord)
        {
            // This method has no WebMethod attribute, so ASMX does not publish it; it can only be
            // called from code. The address is read before the try so the catch can log it.
            string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess(false);
                string token;
                // The token from Login2 is discarded; the outcome is reduced to a bool. An
                // exception also yields false, so callers cannot tell an error from a bad
                // password.
                if (msa.Login2(UserCode, PassWord, out token))
                {
                    LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemSuccess");
                    return true;
                }
                LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemError 用户名或密码错误");
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemError " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Not published either, for lack of a WebMethod attribute. It wraps the count the same way
        /// GetDoneListCount does.
        /// </summary>
        public string GetMyDocListCount(string FromTime)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetMyDocListCount(FromTime);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion


        #region 获取单据的流程中提示信息(配置文件和自定义实现类通过单据类型名称和节点ID查询)
        /// <summary>
        /// 获取单据的流程中提示信息
        /// </summary>
        public string ToDoListGetPromptInfo(string documentId, string nodeId, string docTypeName)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // The three strings go to the access layer unchanged; the lookup by document type
                // name and node id happens there.
                string s = msa.ToDoListGetPromptInfo(documentId, nodeId, docTypeName);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetAllToDoListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion



        #region 获取流程步骤任务提示信息
        /// <summary>
        /// 获取流程步骤任务提示信息
        /// </summary>
        /// <param name="nodeId">节点ID</param>
        public string GetDUTYDES(string nodeId)
        {
            string BackNodeInfo = string.Empty;
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // On success the access layer's string is returned without the wrapper, while
                // failures are wrapped. Callers receive two formats depending on the outcome.
                BackNodeInfo = msa.GetDUTYDES(nodeId);
                return BackNodeInfo;
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion


        #region 资产盘点相关操作


        #region 获取我的资产检查任务
        /// <summary>
        /// 获取我的资产检查任务
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetMyAssetCheckTask()
        {
            // No try and no wrapper: the task string is returned raw, and exceptions reach the
            // ASMX runtime as SOAP faults.
            MobileServiceAccess msa = new MobileServiceAccess(false);
            return msa.GetMyAssetCheckTask();
        }
        #endregion

        #region 下载盘点任务
        /// <summary>
        /// 下载盘点任务
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DownloadAssetCheckTaskInventory(string planID, string checkType)
        {
            // Both inputs pass through getSafeParam before the access call. The cleaned values,
            // not the raw request values, are what the access layer sees.
            planID = SqlHelper.getSafeParam(planID);
            checkType = SqlHelper.getSafeParam(checkType);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            return msa.DownloadAssetCheckTaskInventory(planID, checkType);
        }
        #endregion

        #region 上传盘点结果
        /// <summary>
        /// 上传盘点结果
        /// </summary>
        [WebMethod(EnableSession = true)]
        public bool UploadAssetCheckTaskInventory(string checkResult)
        {
            checkResult = SqlHelper.getSafeParam(checkResult);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            // The result of the upload call is not inspected. The operation reports true whenever
            // the call returns, so a failure can only surface as an exception, never as false.
            msa.UploadAssetCheckTaskInventory(checkResult);
            return true;
        }
        #endregion

        #region 获得资产详情信息（科室负责人可获取检查任务中的科室资产信息,其他人只能通过科室负责人分配的任务检查科室资产）
        /// <summary>
        /// 获得资产详情信息（科室负责人可获取检查任务中的科室资产信息,其他人只能通过科室负责人分配的任务检查科室资产）
        /// </summary>
        /// <param name="AssetNo">资产编号</param>
        [WebMethod(EnableSession = true)]
        public string GetAssetInfo(string AssetNo)
        {
            // The asset number is cleaned like the other asset inputs, then the raw access result
            // is returned.
            AssetNo = SqlHelper.getSafeParam(AssetNo);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            return msa.GetAssetInfo(AssetNo);
        }
        #endregion


        #region 下载盘点复核任务
        /// <summary>
        /// 下载盘点复核任务
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DownloadAssetCheckTaskAdditional(string planID, string checkType)
        {
            planID = SqlHelper.getSafeParam(planID);
            checkType = SqlHelper.getSafeParam(checkType);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            // Mirrors DownloadAssetCheckTaskInventory with the review variant of the access call.
            return msa.DownloadAssetCheckTaskAdditional(planID, checkType);
        }
        #endregion

        #region 上传盘点复核结果
        /// <summary>
        /// 上传盘点复核结果
        /// </summary>
        [WebMethod(EnableSession = true)]
        public bool UploadAssetCheckTaskAdditional(string checkResult)
        {
            checkResult = SqlHelper.getSafeParam(checkResult);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            // Same contract as the inventory upload: true once the call returns, a SOAP fault
            // otherwise.
            msa.UploadAssetCheckTaskAdditional(checkResult);
            return true;
        }
        #endregion


        #endregion


        #region 模糊查询用户名,近期审批

        /// <summary>
        /// 模糊查询用户名
        /// </summary>
        /// <param name="searchKey">查询关键字</param>
        /// <returns>返回xml格式
        /// 用户编码-UserCode
        /// 用户姓名-UserName
        /// </returns>
        [WebMethod(EnableSession = true)]
        public string SearchUserList(string searchKey)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // The access result is serialized with Json.NET and the JSON text is placed inside
                // a UserList element before wrapping. The reply is XML-looking text that carries a
                // JSON payload inside the element.
                return ServiceWrapper.WrapCommon("<UserList>"
                    + JsonConvert.SerializeObject(msa.GetUserList_ByFluzzyName(searchKey)) + "</UserList>");
            }
            catch (Exception e)
            {
                // On failure, "[]" is passed as the data together with the exception, so clients
                // that read the payload as JSON get an empty array instead of null.
                return ServiceWrapper.WrapCommon("[]", e);
            }
        }

        /// <summary>
        /// 获取处室列表
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAssignDepts()
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // Same JSON-inside-element scheme as SearchUserList, using a List element; it
                // takes no input.
                return ServiceWrapper.WrapCommon("<List>"
                    + JsonConvert.SerializeObject(msa.GetAssignDepts()) + "</List>");
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon("[]", e);
            }
        }

        /// <summary>
        /// 获取处室人员列表
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAssignUsers(string depid)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // depid is forwarded as received; it has no cleaning step.
                return ServiceWrapper.WrapCommon("<List>"
                    + JsonConvert.SerializeObject(msa.GetAssignUsers(depid)) + "</List>");
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon("[]", e);
            }
        }


        /// <summary>
        /// 获取我的通知单列表
        /// </summary>
        /// <param name="noticeType">通知单类型</param>
        /// <param name="searchKeyStr">关键字</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页大小</param>
        [WebMethod(EnableSession = true)]
        public string GetMyNoticeList(string noticeType = "", string searchKeyStr = "", int pageIndex = 1, int pageSize = 15)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // The defaults "", "", 1 and 15 apply when C# code omits arguments.
                // GetMyNoticeList_E reproduces the same defaults by hand for missing JSON fields.
                return ServiceWrapper.WrapCommon("<List>"
                    + JsonConvert.SerializeObject(msa.GetMyNoticeList(noticeType, searchKeyStr, pageIndex, pageSize)) + "</List>");
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon("[]", e);
            }
        }

        #endregion


        #region 附件上传下载
        [WebMethod(EnableSession = true)]
        public string UploadAttacher(string cardName, decimal docID, decimal nodeID)
        {
            string usernameS;
            decimal attacherID;
            MobileServiceAccess msa = new MobileServiceAccess();
            // There is no file argument. The access method returns the upload outcome and, through
            // out values, a user name string and the new attachment id.
            bool r = msa.UploadAttacher(cardName, docID, nodeID, out usernameS, out attacherID);
            // A one-element document with a NewDataSet root is built only to carry the attachment
            // id as an attribute. The literal always loads, so this step cannot fail on input.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<NewDataSet />");
            XmlNode node = doc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("AttacherID", attacherID, node, doc);
            // The root's OuterXml, with the AttacherID attribute added, becomes the message part
            // of the reply.
            string nodeStr = node.OuterXml;
            // usernameS takes the second WrapCommon2 slot, the one that ProcessDocument fills with
            // its success string. There is no try here, so upload exceptions become SOAP faults.
            return ServiceWrapper.WrapCommon2(r, usernameS, nodeStr);
        }

        [WebMethod(EnableSession = true)]
        public string UploadAttacherBase64(string cardName, decimal docID, decimal nodeID, string fileName, string fileData)
        {
            string usernameS;
            decimal attacherID;
            MobileServiceAccess msa = new MobileServiceAccess();
            // fileName and fileData are handed over as strings; any Base64 decoding and file
            // writing happen in the access layer.
            bool r = msa.UploadAttacherBase64(cardName, docID, nodeID, fileName, fileData, out usernameS, out attacherID);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<NewDataSet />");
            XmlNode node = doc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("AttacherID", attacherID, node, doc);
            string nodeStr = node.OuterXml;
            return ServiceWrapper.WrapCommon2(r, usernameS, nodeStr);
        }

        [WebMethod(EnableSession = true)]
        public string DeleteAttacher(decimal attacherID, bool reallyDelete)
        {
            string usernameS = "";
            MobileServiceAccess msa = new MobileServiceAccess();
            // reallyDelete is forwarded as received, and the message slot of the reply is left
            // empty.
            bool r = msa.DeleteAttacher(attacherID, reallyDelete, out usernameS);
            return ServiceWrapper.WrapCommon2(r, usernameS, "");
        }
        #endregion


        #region 扫码识别电子卡片并获取数据列表接口
        /// <summary>
        /// 扫码识别电子卡片并获取数据列表接口
        /// </summary>
        /// <param name="billCode">扫码得到的单据编码</param>
        /// <param name="listType">列表类型;todo:待接收列表，complete:已接收列表</param>
        [WebMethod(EnableSession = true)]
        public string GetDocListByBarCode(string billCode, string listType)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // On success the barcode result is returned raw, while the _E twin wraps it.
                // Clients of the two forms must handle different success formats.
                string dataSet = msa.GetDocListByBarCode(billCode, listType);
                return dataSet;
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 加密参数接口
        #region 获取待办关注列表数量

        /// <summary>
        /// 兼容数据传输
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetToDoListCount_ForAttention_E(string data)
        {
            try
            {
                // Decryption runs inside the try here, so a bad ciphertext is reported through the
                // wrapper rather than as a SOAP fault.
                string param = GetDecParam(data);
                // The cast requires the decrypted text to be a JSON object. An array or scalar
                // throws InvalidCastException, which lands in the catch.
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // Value<string> returns null for a missing key. For example, {"usercode":"x"}
                // leaves userCode null, because the lookup is case-sensitive.
                string userCode = json.Value<string>("userCode");
                MobileServiceAccess msa = new MobileServiceAccess(false);
                string s = msa.GetToDoListCount_ForAttention(userCode);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取已办列表数量
        [WebMethod(EnableSession = true)]
        public string GetDoneListCount_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // The JSON field name must be exactly "FromTime"; any other spelling yields null
                // for the time filter.
                string FromTime = json.Value<string>("FromTime");
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetDoneListCount(FromTime);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取待办列表
        [WebMethod(EnableSession = true)]
        public string GetToDoList_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // Value<int> yields 0 for a missing key, so {"PageSize":20} reaches the access
                // layer as PageIndex 0 and PageSize 20.
                int PageIndex = json.Value<int>("PageIndex");
                int PageSize = json.Value<int>("PageSize");
                string DocType = json.Value<string>("DocType");
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetToDoList(PageIndex, PageSize, DocType);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetToDoList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion
        #region 获取已办列表
        /// <summary>
        /// 获取已办列表
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetDoneList_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                int PageIndex = json.Value<int>("PageIndex");
                int PageSize = json.Value<int>("PageSize");
                string FromTime = json.Value<string>("FromTime");
                // All four fields are read before the access object is created, so a field of the
                // wrong type fails here and is logged with the list's tag.
                string DocType = json.Value<string>("DocType");
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetDoneList(PageIndex, PageSize, FromTime, DocType);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetDoneList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion
        #region 获取已办列表种类
        [WebMethod(EnableSession = true)]
        public string GetAllDoneListDocType_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // One field only; a missing FromTime becomes null rather than an empty string.
                string FromTime = json.Value<string>("FromTime");
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetAllDoneListDocType(FromTime);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetAllDoneListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion
        #region 获取已发送列表
        [WebMethod(EnableSession = true)]
        public string GetMyDocList_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // Same field names and order as GetDoneList_E; the two differ only in the access
                // method called.
                int PageIndex = json.Value<int>("PageIndex");
                int PageSize = json.Value<int>("PageSize");
                string FromTime = json.Value<string>("FromTime");
                string DocType = json.Value<string>("DocType");
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetMyDocList(PageIndex, PageSize, FromTime, DocType);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetMyDocList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion
        #region 获取已发送列表种类
        [WebMethod(EnableSession = true)]
        public string GetAllMyDocListDocType_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // The decrypted object needs just FromTime; extra fields are ignored.
                string FromTime = json.Value<string>("FromTime");
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetAllMyDocListDocType(FromTime);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetAllMyDocListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取单据详细信息
        [WebMethod(EnableSession = true)]
        public string GetDocDetail_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                string CheckDocId = json.Value<string>("CheckDocId");
                string NodeId = json.Value<string>("NodeId");
                // Value<bool> yields false for a missing key, so omitting IsTodoList is the same
                // as sending false.
                bool IsTodoList = json.Value<bool>("IsTodoList");
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetDocDetail(CheckDocId, NodeId, IsTodoList);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetDocDetail]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 获取单据可退回到的节点信息
        /// <summary>
        /// 获取单据可退回到的节点信息
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetCanBackNodes_E(string data)
        {
            // Decryption and parsing run outside any try, so a bad payload raises a SOAP fault,
            // and so does a failure in the back-node lookup.
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string checkDocId = json.Value<string>("checkDocId");
            PanServerAccess psa = new PanServerAccess();
            string s = psa.GetCanBackNodes(checkDocId);
            return s;
        }
        #endregion


        #region 处理单据

        [WebMethod(EnableSession = true)]
        public string ProcessDocumentNew_E(string data)
        {
            // Decryption and field reading happen before any try. Only failures inside
            // ProcessDocumentNew2 are converted into a wrapped error.
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string CheckDocXML = json.Value<string>("CheckDocXML");
            string CheckResult = json.Value<string>("CheckResult");
            bool IsApprove = json.Value<bool>("IsApprove");
            string CAInfo = json.Value<string>("CAInfo"); ;
            string IsSupervise = json.Value<string>("IsSupervise");
            // backNodeId is never read from the JSON here; it is always the empty string, just as
            // in ProcessDocumentNew.
            return ProcessDocumentNew2(CheckDocXML, CheckResult, IsApprove, CAInfo, IsSupervise, "");
        }

        [WebMethod(EnableSession = true)]
        public string ProcessDocumentNew2_E(string data)
        {
            try
            {
                // This twin repeats the processing body instead of calling ProcessDocumentNew2, so
                // changes to one must be copied to the other.
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                string CheckDocXML = json.Value<string>("CheckDocXML");
                string CheckResult = json.Value<string>("CheckResult");
                bool IsApprove = json.Value<bool>("IsApprove");
                string CAInfo = json.Value<string>("CAInfo"); ;
                string IsSupervise = json.Value<string>("IsSupervise");
                // A missing backNodeId key gives null, whereas the plain route always passes "".
                // The access layer receives different values for "no back node" depending on the
                // entry point.
                string backNodeId = json.Value<string>("backNodeId");
                MobileServiceAccess msa = new MobileServiceAccess();
                string success, message;
                bool r = msa.ProcessDocument(CheckDocXML, CheckResult, IsApprove, CAInfo, IsSupervise, out success, out message, backNodeId);
                return ServiceWrapper.WrapCommon2(r, success, message);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [ProcessDocument]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }


        #region 批处理、Xml方式
        [WebMethod(EnableSession = true)]
        public string BatchProcessDocumentNew_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                string CheckDocXML = json.Value<string>("CheckDocXML");
                string CheckResult = json.Value<string>("CheckResult");
                // A missing IsApprove reads as false, so an empty or incomplete payload is
                // processed with IsApprove set to false.
                bool IsApprove = json.Value<bool>("IsApprove");
                string CAInfo = json.Value<string>("CAInfo"); ;
                MobileServiceAccess msa = new MobileServiceAccess();
                string success, message;
                bool r = msa.BatchProcessDocument(CheckDocXML, CheckResult, IsApprove, CAInfo, out success, out message);
                return ServiceWrapper.WrapCommon2(r, success, message);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [BatchProcessDocument]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion



        #endregion


        #region 修改密码
        [WebMethod(EnableSession = true)]
        public string ModifyPassword_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // Both passwords travel inside the encrypted payload, then follow the same route
                // as ModifyPassword, including the unwrapped success reply.
                string pwdOld = json.Value<string>("pwdOld");
                string pwdNew = json.Value<string>("pwdNew");
                MobileServiceAccess msa = new MobileServiceAccess();
                return msa.ModifyPassword(System.Web.HttpContext.Current, pwdOld, pwdNew);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        /// <summary>
        /// APP登陆
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string LoginNewApp_E(string data)
        {
            // Decryption, parsing and field reads all come before the try. A bad payload therefore
            // produces a SOAP fault, not the CheckCode 11 XML reply.
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string UserCode = json.Value<string>("UserCode");
            string PassWord = json.Value<string>("PassWord"); ;
            string EmNo = json.Value<string>("EmNo");
            string EmType = json.Value<string>("EmType");

            // Cleaning is applied to the decrypted values; a missing field reaches getSafeParam as
            // null.
            UserCode = SqlHelper.getSafeParam(UserCode);
            PassWord = SqlHelper.getSafeParam(PassWord);
            EmNo = SqlHelper.getSafeParam(EmNo);//设备ID
            EmType = SqlHelper.getSafeParam(EmType);//设备类型
            string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess(false);
                string m = "";
                string token;
                // From here on the logic matches LoginNewApp line for line. Reply codes,
                // dictionary keys and attributes must be kept in step in both methods.
                if (msa.Login2(UserCode, PassWord, out token))
                {
                    Dictionary<string, string> strs = msa.LoginCheck(UserCode, PassWord, EmNo, EmType);

                    // Codes other than "1", "2" and "3" again leave m empty, so the operation
                    // returns an empty string.
                    switch (strs["code"])
                    {
                        case "1":
                            m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                "<Response CheckCode=\"00\" IsLogin=\"Y\" Message=\"登录成功\" CAinfo=\"" + strs["cainfo"]
                                 + "\" CAType=\"" + strs["CAType"] + "\" CAEquipNo=\"" + strs["caEquipNo"] + "\" Iscancelca=\"" + strs["iscancelca"] + "\" Token=\"" + token + "\"> ";
                            if (strs.ContainsKey("pushtype"))
                            {
                                m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                                                "<Response CheckCode=\"00\" IsLogin=\"Y\" Message=\"登录成功\" CAinfo=\"" + strs["cainfo"] + "\"  CAType=\"" + strs["CAType"] + "\"  CAEquipNo=\"" + strs["caEquipNo"] + "\" Iscancelca=\"" + strs["iscancelca"] + "\" Alias=\"" + strs["pusysname"] + "\" IsPushMsg=\"" + strs["ispushmsg"] + "\"  PushMsgType=\"" + strs["pushtype"] + "\" Token=\"" + token + "\"> ";
                            }
                            LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "，EmNo:" + EmNo + "  LoginSystemSuccess");
                            break;
                        case "2":
                            m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                "<Response CheckCode=\"02\" IsLogin=\"N\" Message=\"设备注册申请失败，请联系管理员\" CAinfo=\"\" CAEquipNo=\"\" Iscancelca=\"\">";
                            break;
                        case "3":
                            m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                                "<Response CheckCode=\"03\" IsLogin=\"N\" Message=\"设备注册已申请，请联系管理员设置权限。\"  CAinfo=\"\" CAEquipNo=\"\" Iscancelca=\"\">";
                            break;
                    }


                }
                else
                {
                    // Failed credentials are logged and answered exactly as in the plain login,
                    // with CheckCode 01.
                    LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemError 用户名或密码错误");
                    m = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                            "<Response CheckCode=\"01\" IsLogin=\"N\" Message=\"登录失败，用户名或密码错误\">";
                }

                return m;
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemError " + ex.Message);
                return "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                            "<Response CheckCode=\"11\" IsLogin=\"N\" Message=\"存在异常，登录失败\">";

            }
        }

        /// <summary>
        ///  改变推送开关状态
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ChangeIsPushStatus_E(string data)
        {
            // The payload is decrypted outside the try, so only the status change itself gets
            // wrapped error handling.
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            // usercode is read from the payload solely for the error log line; the access call
            // uses status alone.
            string usercode = json.Value<string>("usercode");
            string status = json.Value<string>("status"); ;
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                string dataSet = msa.ChangeIsPushStatus(status);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                LogHelper.TextLogger.WriteLog("mobile", usercode + "  [GetMessageList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        /// <summary>
        /// 下载客户端里附件操作
        /// </summary>
        [WebMethod(EnableSession = true)]
        public byte[] GetAttachForApp_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // AttacherId is read as a string and passed on unchanged, matching the plain
                // operation's parameter type.
                string AttacherId = json.Value<string>("AttacherId");
                MobileServiceAccess msa = new MobileServiceAccess();
                byte[] byts = msa.downloadFile(AttacherId);
                return byts;
            }
            catch (Exception e)
            {
                // Errors, including decryption errors since they occur inside the try, come back
                // as wrapped text encoded as bytes, as in GetAttachForApp.
                byte[] byts = new byte[ServiceWrapper.WrapCommon(null, e).Length];
                byts = System.Text.Encoding.ASCII.GetBytes(ServiceWrapper.WrapCommon(null, e));
                return byts;
            }
        }

        /// <summary>
        /// 下载CA
        /// </summary>
        [WebMethod(EnableSession = true)]
        public byte[] DownoadCA_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                string usercode = json.Value<string>("usercode");
                MobileServiceAccess msa = new MobileServiceAccess();
                // Any failure, from decryption to download, is returned as bytes of wrapped error
                // text instead of a certificate.
                byte[] byts = msa.DownoadCA(usercode);
                return byts;
            }
            catch (Exception e)
            {
                byte[] byts = new byte[ServiceWrapper.WrapCommon(null, e).Length];
                byts = System.Text.Encoding.ASCII.GetBytes(ServiceWrapper.WrapCommon(null, e));
                return byts;
            }
        }

        #region 得到通知消息列表
        /// <summary>
        /// 得到通知消息列表
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetMessageList_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // Missing paging fields read as 0, as in the other _E list operations.
                int PageIndex = json.Value<int>("PageIndex");
                int PageSize = json.Value<int>("PageSize");
                MobileServiceAccess msa = new MobileServiceAccess();
                string dataSet = msa.GetMessageList(PageIndex, PageSize);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetMessageList]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #region 得到消息详细信息
        /// <summary>
        /// 得到消息详细信息
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetMessageInfo_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // A missing msgId is forwarded as null.
                string msgId = json.Value<string>("msgId");
                MobileServiceAccess msa = new MobileServiceAccess();
                string dataSet = msa.GetMessageInfo(msgId);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetMessageInfo]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }

        #endregion




        #region 兼容旧版APP
        /// <summary>
        /// 老版APP用
        /// </summary>
        public bool Login_E(string data)
        {
            // Not published as a SOAP operation. Unlike the plain Login, its decryption and
            // parsing sit outside the try, so a bad payload throws to the caller instead of
            // returning false.
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string UserCode = json.Value<string>("UserCode");
            string PassWord = json.Value<string>("PassWord");
            string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess(false);
                string token;
                // As in Login, the token is dropped and only the bool is returned.
                if (msa.Login2(UserCode, PassWord, out token))
                {
                    LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemSuccess");
                    return true;
                }
                LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemError 用户名或密码错误");
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("mobile", "Code：" + UserCode + "，IP：" + IP + "  LoginSystemError " + ex.Message);
                return false;
            }
        }

        public string GetMyDocListCount_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // Same single-field read as GetDoneListCount_E, but without a WebMethod attribute
                // it is reachable only from code.
                string FromTime = json.Value<string>("FromTime");
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.GetMyDocListCount(FromTime);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion


        #region 获取单据的流程中提示信息(配置文件和自定义实现类通过单据类型名称和节点ID查询)
        /// <summary>
        /// 获取单据的流程中提示信息
        /// </summary>
        public string ToDoListGetPromptInfo_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // The three identifiers must all be present in the payload, or null is forwarded
                // for the missing ones.
                string documentId = json.Value<string>("documentId");
                string nodeId = json.Value<string>("nodeId"); ;
                string docTypeName = json.Value<string>("docTypeName"); ;
                MobileServiceAccess msa = new MobileServiceAccess();
                string s = msa.ToDoListGetPromptInfo(documentId, nodeId, docTypeName);
                return ServiceWrapper.WrapCommon(s);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetAllToDoListDocType]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion



        #region 获取流程步骤任务提示信息
        /// <summary>
        /// 获取流程步骤任务提示信息
        /// </summary>
        public string GetDUTYDES_E(string data)
        {
            string BackNodeInfo = string.Empty;
            try
            {
                // Decryption sits inside the try, but the success result is still returned raw
                // while errors are wrapped, matching GetDUTYDES.
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                string nodeId = json.Value<string>("nodeId");
                MobileServiceAccess msa = new MobileServiceAccess();
                BackNodeInfo = msa.GetDUTYDES(nodeId);
                return BackNodeInfo;
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion








        #region 资产盘点相关操作

        /// <summary>
        /// 下载盘点任务
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DownloadAssetCheckTaskInventory_E(string data)
        {
            // Payload handling is not guarded by a try; decryption or parse errors become SOAP
            // faults, as do access failures.
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string planID = json.Value<string>("planID");
            string checkType = json.Value<string>("checkType");
            // Cleaning runs on the decrypted plaintext, after JSON extraction, so the access layer
            // gets the same kind of value as from the plain operation.
            planID = SqlHelper.getSafeParam(planID);
            checkType = SqlHelper.getSafeParam(checkType);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            return msa.DownloadAssetCheckTaskInventory(planID, checkType);
        }

        /// <summary>
        /// 上传盘点结果
        /// </summary>
        [WebMethod(EnableSession = true)]
        public bool UploadAssetCheckTaskInventory_E(string data)
        {
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string checkResult = json.Value<string>("checkResult");
            // Reads checkResult from the payload, cleans it and uploads. Like the plain upload, it
            // returns true unless something throws.
            checkResult = SqlHelper.getSafeParam(checkResult);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            msa.UploadAssetCheckTaskInventory(checkResult);
            return true;
        }

        /// <summary>
        /// 获得资产详情信息（科室负责人可获取检查任务中的科室资产信息,其他人只能通过科室负责人分配的任务检查科室资产）
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAssetInfo_E(string data)
        {
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string AssetNo = json.Value<string>("AssetNo");
            // The asset number from the payload is cleaned before lookup, as in GetAssetInfo.
            AssetNo = SqlHelper.getSafeParam(AssetNo);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            return msa.GetAssetInfo(AssetNo);
        }

        /// <summary>
        /// 下载盘点复核任务
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string DownloadAssetCheckTaskAdditional_E(string data)
        {
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string planID = json.Value<string>("planID");
            string checkType = json.Value<string>("checkType");
            // Identical to the inventory download twin except for the review variant of the access
            // call.
            planID = SqlHelper.getSafeParam(planID);
            checkType = SqlHelper.getSafeParam(checkType);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            return msa.DownloadAssetCheckTaskAdditional(planID, checkType);
        }

        /// <summary>
        /// 上传盘点复核结果
        /// </summary>
        [WebMethod(EnableSession = true)]
        public bool UploadAssetCheckTaskAdditional_E(string data)
        {
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string checkResult = json.Value<string>("checkResult");
            // Returns true once the review upload call returns; failures surface only as
            // exceptions.
            checkResult = SqlHelper.getSafeParam(checkResult);
            MobileServiceAccess msa = new MobileServiceAccess(false);
            msa.UploadAssetCheckTaskAdditional(checkResult);
            return true;
        }



        #endregion


        #region 模糊查询用户名,近期审批

        /// <summary>
        /// 模糊查询用户名
        /// </summary>
        /// <returns>返回xml格式
        /// 用户编码-UserCode
        /// 用户姓名-UserName
        /// </returns>
        [WebMethod(EnableSession = true)]
        public string SearchUserList_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // The search key is forwarded without cleaning, as in the plain SearchUserList.
                string searchKey = json.Value<string>("searchKey"); ;
                MobileServiceAccess msa = new MobileServiceAccess();
                return ServiceWrapper.WrapCommon("<UserList>"
                    + JsonConvert.SerializeObject(msa.GetUserList_ByFluzzyName(searchKey)) + "</UserList>");
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon("[]", e);
            }
        }

        /// <summary>
        /// 获取处室人员列表
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetAssignUsers_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // A missing depid key yields null, which the access layer receives as the
                // department id.
                string depid = json.Value<string>("depid");
                MobileServiceAccess msa = new MobileServiceAccess();
                return ServiceWrapper.WrapCommon("<List>"
                    + JsonConvert.SerializeObject(msa.GetAssignUsers(depid)) + "</List>");
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon("[]", e);
            }
        }


        /// <summary>
        /// 获取我的通知单列表
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetMyNoticeList_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                JToken noticeType;
                // TryGetValue leaves the token null when a key is absent. That is what lets the
                // defaults below apply, unlike Value<int>, which would give 0.
                json.TryGetValue("noticeType", out noticeType);
                JToken searchKeyStr;
                json.TryGetValue("searchKeyStr", out searchKeyStr);
                JToken pageIndex;
                json.TryGetValue("pageIndex", out pageIndex);
                JToken pageSize;
                json.TryGetValue("pageSize", out pageSize);
                // The defaults copy the plain method's optional parameters. For example,
                // {"pageIndex":3} becomes noticeType "", searchKeyStr "", pageIndex 3 and pageSize
                // 15.
                string _noticeType = noticeType == null ? "" : noticeType.ToObject<string>();
                string _searchKeyStr = searchKeyStr == null ? "" : searchKeyStr.ToObject<string>();
                int _pageIndex = pageIndex == null ? 1 : pageIndex.ToObject<int>();
                // A pageSize present but not convertible to int makes ToObject throw, and the
                // catch then returns "[]" with the error.
                int _pageSize = pageSize == null ? 15 : pageSize.ToObject<int>();
                MobileServiceAccess msa = new MobileServiceAccess();
                return ServiceWrapper.WrapCommon("<List>"
                    + JsonConvert.SerializeObject(msa.GetMyNoticeList(_noticeType, _searchKeyStr, _pageIndex, _pageSize)) + "</List>");
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon("[]", e);
            }
        }

        #endregion


        #region 附件上传下载
        [WebMethod(EnableSession = true)]
        public string UploadAttacher_E(string data)
        {
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string cardName = json.Value<string>("cardName");
            // Value<decimal> yields 0 for missing ids, so an incomplete payload uploads against
            // document and node 0.
            decimal docID = json.Value<decimal>("docID");
            decimal nodeID = json.Value<decimal>("nodeID");
            string usernameS;
            decimal attacherID;
            MobileServiceAccess msa = new MobileServiceAccess();
            bool r = msa.UploadAttacher(cardName, docID, nodeID, out usernameS, out attacherID);
            XmlDocument doc = new XmlDocument();
            // Builds the same NewDataSet carrier as UploadAttacher, so both forms return the
            // attachment id identically.
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<NewDataSet />");
            XmlNode node = doc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("AttacherID", attacherID, node, doc);
            string nodeStr = node.OuterXml;
            return ServiceWrapper.WrapCommon2(r, usernameS, nodeStr);
        }

        [WebMethod(EnableSession = true)]
        public string UploadAttacherBase64_E(string data)
        {
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            string cardName = json.Value<string>("cardName");
            decimal docID = json.Value<decimal>("docID");
            decimal nodeID = json.Value<decimal>("nodeID");
            // The file name and Base64 text both come from the encrypted payload, which therefore
            // holds the whole file content.
            string fileName = json.Value<string>("fileName");
            string fileData = json.Value<string>("fileData");
            string usernameS;
            decimal attacherID;
            MobileServiceAccess msa = new MobileServiceAccess();
            bool r = msa.UploadAttacherBase64(cardName, docID, nodeID, fileName, fileData, out usernameS, out attacherID);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<NewDataSet />");
            XmlNode node = doc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("AttacherID", attacherID, node, doc);
            string nodeStr = node.OuterXml;
            return ServiceWrapper.WrapCommon2(r, usernameS, nodeStr);
        }

        [WebMethod(EnableSession = true)]
        public string DeleteAttacher_E(string data)
        {
            string param = GetDecParam(data);
            JObject json = (JObject)JsonConvert.DeserializeObject(param);
            // A missing attacherID reads as 0, and a missing reallyDelete reads as false.
            decimal attacherID = json.Value<decimal>("attacherID");
            bool reallyDelete = json.Value<bool>("reallyDelete");
            string usernameS = "";
            MobileServiceAccess msa = new MobileServiceAccess();
            bool r = msa.DeleteAttacher(attacherID, reallyDelete, out usernameS);
            return ServiceWrapper.WrapCommon2(r, usernameS, "");
        }
        #endregion


        #region 扫码识别电子卡片并获取数据列表接口
        /// <summary>
        /// 扫码识别电子卡片并获取数据列表接口
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetDocListByBarCode_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                string billCode = json.Value<string>("billCode");
                string listType = json.Value<string>("listType"); ;
                MobileServiceAccess msa = new MobileServiceAccess();
                // Unlike the plain GetDocListByBarCode, the success result here goes through
                // WrapCommon.
                string dataSet = msa.GetDocListByBarCode(billCode, listType);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion

        #endregion

        #region 公共接口


        #region 加密例子
        /// <summary>
        /// Every caller treats the returned text as JSON and casts it to JObject. A decryption
        /// failure throws from here into the caller's try, or out of the operation when the caller
        /// has none.
        /// </summary>
        private string GetDecParam(string data)
        {
            // A new SymmetricMethod is created for each call, so no cipher state is carried
            // between requests.
            AlveLix.Encryption.SymmetricMethod sm = new AlveLix.Encryption.SymmetricMethod();
            return sm.Decrypto_NotBinStr(data);
        }
        #endregion

        #region 获取业务系统参数
        /// <summary>
        /// 获取业务系统参数
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetGlobalVar(string type)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // The type string goes to the access layer unchanged, and the result is wrapped.
                string dataSet = msa.GetGlobalVar(type);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetGlobalVar]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        /// <summary>
        /// 获取业务系统参数
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetGlobalVar_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                // Reads "type" from the payload; a missing key forwards null.
                string type = json.Value<string>("type");
                MobileServiceAccess msa = new MobileServiceAccess();
                string dataSet = msa.GetGlobalVar(type);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [GetGlobalVar]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion


        #region 判断是否需要查看附件
        /// <summary>
        /// 判断是否需要查看附件
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string IsNeedViewAttacher(string usercode)
        {
            try
            {
                MobileServiceAccess msa = new MobileServiceAccess();
                // usercode comes from the caller and is forwarded without cleaning.
                string dataSet = msa.IsNeedViewAttacher(usercode);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [IsNeedViewAttacher]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        /// <summary>
        /// 判断是否需要查看附件
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string IsNeedViewAttacher_E(string data)
        {
            try
            {
                string param = GetDecParam(data);
                JObject json = (JObject)JsonConvert.DeserializeObject(param);
                string usercode = json.Value<string>("usercode");
                MobileServiceAccess msa = new MobileServiceAccess();
                string dataSet = msa.IsNeedViewAttacher(usercode);
                return ServiceWrapper.WrapCommon(dataSet);
            }
            catch (Exception e)
            {
                string IP = System.Web.HttpContext.Current.Request.ServerVariables.Get("Remote_Addr").ToString();
                // This log tag carries the _E suffix, whereas the other _E twins log under their
                // plain operation's tag.
                LogHelper.TextLogger.WriteLog("mobile", IP + "  [IsNeedViewAttacher_E]  " + e.Message);
                return ServiceWrapper.WrapCommon(null, e);
            }
        }
        #endregion 


        #endregion
    }
}
