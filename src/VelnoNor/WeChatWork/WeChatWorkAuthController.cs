/*
 * Exposes HTTP POST actions that count and page to-do, done, self-started and notice lists, return
 * document records, attachments and rejectable nodes, and drive, reject, recall or batch-approve
 * workflow documents. Each action reads its fields from the JSON body. It then either wraps the
 * shared RunServerFunctionObject in a new WeChatWorkAccess or calls its WorkFlowFunction and
 * DBFunction directly. Both approval actions go through DriveDocumentSingle, which runs the
 * pre-drive check before driving. The remaining actions read the organization tree and maintain
 * the WeChatWork_UserRelated table, which links messaging user ids to system users.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Http;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Service;
using VelnoNor.WeChatWork.Models;
using AlveLix;
using PanSchemaSimpleExpression;
using Spring.Context;
using Spring.Context.Support;
using Spring.Data.Core;
using VelnoNor.WebApplication;
using Newtonsoft.Json.Linq;

namespace VelnoNor.WeChatWork
{
    public class WeChatWorkAuthController : BaseApiController
    {
        /// <summary>
        /// 获取代办消息条数
        /// </summary>
        [HttpPost]
        public R GetToDoListCount()
        {

            // The count is taken with an empty docType, while GetToDoList passes the type from the
            // request body.
            WeChatWorkAccess weChatWorkAccess = new WeChatWorkAccess(this.RunServerFunctionObject);
            decimal num = weChatWorkAccess.GetToDoListTotalNum("");
            return R.Success().Put("num", num);
        }

        /// <summary>
        /// 获取带获消息列表
        /// </summary>
        [HttpPost]
        public R GetToDoList(JObject obj)
        {
            // pageIndex, pageSize and docType must all be present: GetValue returns null for a
            // missing key, and the Value conversion then throws.
            int pageIndex = obj.GetValue("pageIndex").Value<int>();
            int pageSize = obj.GetValue("pageSize").Value<int>();
            String docType = obj.GetValue("docType").Value<String>();
            WeChatWorkAccess weChatWorkAccess = new WeChatWorkAccess(this.RunServerFunctionObject);
            int totalNum = weChatWorkAccess.GetToDoListTotalNum(docType);
            // The total from the count call is passed into GetToDoList along with the paging
            // values and the same docType.
            List<HybridDictionary> list = weChatWorkAccess.GetToDoList(totalNum, pageIndex, pageSize, docType);
            return R.Success().Put("totalNum", totalNum).Put("list", list);
        }

        /// <summary>
        /// 获取已办消息列表
        /// </summary>
        [HttpPost]
        public R GetDoneList(JObject obj)
        {
            int pageIndex = obj.GetValue("pageIndex").Value<int>();
            int pageSize = obj.GetValue("pageSize").Value<int>();
            String docType = obj.GetValue("docType").Value<String>();
            string fromTime = obj.GetValue("fromTime").Value<String>();
            WeChatWorkAccess weChatWorkAccess = new WeChatWorkAccess(this.RunServerFunctionObject);
            // Unlike the to-do count, the done count also receives the paging values and fromTime.
            // Both calls get identical filter arguments.
            int totalNum = weChatWorkAccess.GetDoneListTotalNum(pageIndex, pageSize, fromTime, docType);
            List<HybridDictionary> list = weChatWorkAccess.GetDoneList(totalNum, pageIndex, pageSize, fromTime, docType);
            return R.Success().Put("totalNum", totalNum).Put("list", list);
        }

        /// <summary>
        /// 获取近一个月的已办消息条数
        /// </summary>
        [HttpPost]
        public R GetDoneListCount(JObject obj)
        {
            WeChatWorkAccess weChatWorkAccess = new WeChatWorkAccess(this.RunServerFunctionObject);
            // The window starts one calendar month before the server's local time, as a yyyy-MM-dd
            // string. The count call gets zero paging values and an empty docType.
            string fromTime = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd");
            int num = weChatWorkAccess.GetDoneListTotalNum(0, 0, fromTime, "");
            return R.Success().Put("num", num);
        }

        /// <summary>
        /// 获取我发起的消息列表
        /// </summary>
        [HttpPost]
        public R GetMyDocList(JObject obj)
        {
            int pageIndex = obj.GetValue("pageIndex").Value<int>();
            int pageSize = obj.GetValue("pageSize").Value<int>();
            String docType = obj.GetValue("docType").Value<String>();
            string fromTime = obj.GetValue("fromTime").Value<String>();
            WeChatWorkAccess weChatWorkAccess = new WeChatWorkAccess(this.RunServerFunctionObject);
            // This follows the same count-then-list order and the same four body fields as
            // GetDoneList.
            int totalNum = weChatWorkAccess.GetMyDocListTotalNum(pageIndex, pageSize, fromTime, docType);
            List<HybridDictionary> list = weChatWorkAccess.GetMyDocList(totalNum, pageIndex, pageSize, fromTime, docType);
            return R.Success().Put("totalNum", totalNum).Put("list", list);
        }

        /// <summary>
        /// 获取通知信息列表
        /// </summary>
        [HttpPost]
        public R GetMyNoticeList(JObject obj)
        {
            int pageIndex = obj.GetValue("pageIndex").Value<int>();
            int pageSize = obj.GetValue("pageSize").Value<int>();
            WeChatWorkAccess weChatWorkAccess = new WeChatWorkAccess(this.RunServerFunctionObject);
            // Notice queries take two empty strings ahead of the paging values; the body supplies
            // only pageIndex and pageSize.
            int totalNum = weChatWorkAccess.GetMyNoticeListTotalNum("", "", pageIndex, pageSize);
            List<HybridDictionary> list = weChatWorkAccess.GetMyNoticeList(totalNum, "", "", pageIndex, pageSize);
            return R.Success().Put("totalNum", totalNum).Put("list", list);
        }

        /// <summary>
        /// 获取单据数据
        /// </summary>
        /// <param name="obj">CheckDocId、IsTodoList</param>
        [HttpPost]
        public R GetPageRecord(JObject obj)
        {
            // CheckDocId is required, because a missing key makes GetValue return null and
            // ToString throw. IsTodoList is optional and becomes true only for the exact text Y,
            // so a missing key, "N" or "y" all give false.
            string checkDocId = obj.GetValue("CheckDocId").ToString();
            bool IsTodoList = false;
            if (obj.ContainsKey("IsTodoList"))
            {
                IsTodoList = obj.GetValue("IsTodoList").ToString() == "Y";
            }

            WeChatWorkAccess access = new WeChatWorkAccess(this.RunServerFunctionObject);
            PageRecord rd = access.GetPageRecord(checkDocId, IsTodoList);
            return R.Success().Put("data", rd);
        }

        /// <summary>
        /// 判断是否可以审批单据
        /// </summary>
        /// <param name="obj">CheckDocId、NodeId</param>
        [HttpPost]
        public R getPageCanCheck(JObject obj)
        {
            string checkDocId = obj.GetValue("CheckDocId").ToString();
            // Both ids are taken as the JSON token text and passed on unchanged.
            string nodeId = obj.GetValue("NodeId").ToString();
            WeChatWorkAccess access = new WeChatWorkAccess(this.RunServerFunctionObject);
            bool rd = access.getPageCanCheck(checkDocId, nodeId);
            return R.Success(rd);
        }

        /// <summary>
        /// 获取明细清单
        /// </summary>
        [HttpPost]
        public R GetAttachForApp(JObject obj)
        {
            string attacherId = obj.GetValue("AttacherId").ToString();
            WeChatWorkAccess access = new WeChatWorkAccess(this.RunServerFunctionObject);
            // GetAttachForApp and GetAttacherHtml take the same AttacherId; this one returns a
            // dictionary, while the other returns markup text.
            HybridDictionary hd = access.GetAttachForApp(attacherId);
            return R.Success().Put("data", hd);
        }

        /// <summary>
        /// 获取附件清单
        /// </summary>
        [HttpPost]
        public R GetAttacherHtml(JObject obj)
        {
            string attacherId = obj.GetValue("AttacherId").ToString();
            WeChatWorkAccess access = new WeChatWorkAccess(this.RunServerFunctionObject);
            string html = access.GetAttacherHtml(attacherId);
            return R.Success().Put("data", html);
        }

        /// <summary>
        /// 获取允许驳回的节点列表
        /// </summary>
        /// <param name="obj">checkdocId</param>
        [HttpPost]
        public R GetCanBackNodes(JObject obj)
        {
            // This action reads the key as checkDocId in lower camel case; the other document
            // actions use CheckDocId.
            string checkDocId = obj.GetValue("checkDocId").ToString();
            WeChatWorkAccess access = new WeChatWorkAccess(this.RunServerFunctionObject);
            var resList = access.GetCanBackNodes(checkDocId);
            return R.Success().Put("list", resList);

        }

        /// <summary>
        /// 驳回
        /// </summary>
        /// <param name="param">json存储全部参数</param>
        [HttpPost]
        public R RejectDocument([FromBody]JObject param)
        {
            // Failures are caught and reported through the Succeed and Message entries, so the
            // action returns normally with Succeed false even when the rejection threw.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            try
            {
                String CheckDocId = param["CheckDocId"].ToString();
                string checkInfo = param["CheckInfo"].ToString();
                String BackNodeId = param["BackNodeId"].ToString();
                // Non-breaking-space entities are removed, not replaced, so "Back&nbsp;to edit"
                // becomes "Backto edit".
                string checkResult = checkInfo.Replace("&nbsp;", "");
                this.RunServerFunctionObject.WorkFlowFunction.RejectWorkFlowDoc(CheckDocId, checkResult, BackNodeId);
                dic.Add("Succeed", true);
            }
            catch (Exception e)
            {
                dic.Add("Succeed", false);
                dic.Add("Message", e.Message);
            }
            return R.Success(dic);
        }

        /// <summary>
        /// 撤回
        /// </summary>
        /// <param name="param">json存储全部参数</param>
        [HttpPost]
        public R BringBackDocument([FromBody]JObject param)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            try
            {
                // Recall needs only CheckDocId. Any exception, including one from a missing key,
                // lands in the catch and becomes Succeed false with its message.
                String CheckDocId = param["CheckDocId"].ToString();
                this.RunServerFunctionObject.WorkFlowFunction.FetchWorkFlowDoc(CheckDocId);
                dic.Add("Succeed", true);
            }
            catch (Exception e)
            {
                dic.Add("Succeed", false);
                dic.Add("Message", e.Message);
            }
            return R.Success(dic);
        }

        /// <summary>
        /// 批量审核
        /// </summary>
        /// <param name="param">json存储全部参数</param>
        [HttpPost]
        public R BatchApproveDocument([FromBody]JObject param)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            bool Succeed = true;
            List<String> CheckNullable = new List<String>();
            // i is declared outside the try so the catch can name the item that threw; an
            // exception before the loop starts reports item 1.
            int i = 0;
            try
            {
                String CheckDocIds = param["CheckDocIds"].ToString();
                // Every document in the batch shares one CheckInfoData: a fixed result text, an
                // empty CA and the default CheckType, with no AssignUsers or TargetNodeID set.
                String CheckResult = "同意";
                // Ids are separated by semicolons; "101;102;" yields a third, empty id that is
                // still processed.
                string[] CheckDocArr = CheckDocIds.Split(';');
                AlveLix.CheckInfoData checkInfoData = new AlveLix.CheckInfoData();
                checkInfoData.IsApproved = true;
                checkInfoData.CheckResult = CheckResult;
                checkInfoData.CA = "";
                checkInfoData.CheckType = default(AlveLix.CheckType);
                for (i = 0; i < CheckDocArr.Length; i++)
                {
                    string CheckDocId = CheckDocArr[i];
                    List<String> mnuList = new List<String>();
                    // A blocked document does not stop the loop. Its messages get its 1-based
                    // position, e.g. a second id blocked by node X adds "第2条：X", and the next id
                    // is tried. An exception instead ends the loop, leaving later ids unprocessed.
                    if (!DriveDocumentSingle(CheckDocId, checkInfoData, ref mnuList))
                    {
                        Succeed = false;
                        foreach (string st in mnuList)
                        {
                            CheckNullable.Add(
                            "第" + (i + 1).ToString() + "条：" + st);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Succeed = false;
                CheckNullable.Add(
                "第" + (i + 1).ToString() + "条：" + e.Message);
            }

            // Message is always empty here; per-item problems go only into CheckNullable.
            dic.Add("Succeed", Succeed);
            dic.Add("Message", "");
            dic.Add("CheckNullable", CheckNullable);
            return R.Success(dic);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="param">json存储全部参数</param>
        [HttpPost]
        public R DriveDocument([FromBody]JObject param)
        {
            // CheckDocId, DocTableName and IsSupervise are read first, so all three must be
            // present even when supervision is not requested.
            String CheckDocId = param["CheckDocId"].ToString();
            string DocTableName = param.GetValue("DocTableName").ToString();
            string IsSupervise = param.GetValue("IsSupervise").ToString();
            //优先处理督办
            if (IsSupervise == "Y")
            {
                // DocTableName is spliced into the SQL text as both a table name and a literal. It
                // must consist only of word characters and dots; anything else throws
                // ArgumentException before any update runs.
                if (!Regex.IsMatch(DocTableName, @"^[\w\.]+$"))
                {
                    throw new ArgumentException("Invalid DocTableName");
                }
                // A non-numeric CheckDocId throws here. The flag is set on the document row linked
                // through ad_checkdoc before the drive, so it stays set even if the drive below is
                // blocked or throws.
                decimal checkDocKey = Convert.ToDecimal(CheckDocId);
                string sqlSupervise = "update  a set IsSupervise='Y' from " + DocTableName + " a where exists(select 1 from ad_checkdoc where id=" + checkDocKey + " and doctablename='" + DocTableName + "' and documentid=a.id )";
                this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sqlSupervise);
            }

            String CheckResult = param["CheckResult"].ToString();
            String AssignUsers = param["AssignUsers"].ToString();
            //目标节点
            string TargetNodeID = param["TargetNodeID"].ToString();
            Dictionary<string, object> dic = new Dictionary<string, object>();
            String checkResult = CheckResult.Replace("&nbsp;", "");
            // Unlike the batch path, this CheckInfoData carries the caller's result text, assigned
            // users and target node, with CheckType.DriveCheck.
            AlveLix.CheckInfoData checkInfoData = new AlveLix.CheckInfoData();
            checkInfoData.IsApproved = true;
            checkInfoData.CheckResult = checkResult;
            checkInfoData.AssignUsers = AssignUsers;
            checkInfoData.CheckType = AlveLix.CheckType.DriveCheck;
            checkInfoData.TargetNodeID = TargetNodeID;

            // mnuResult starts null and is always replaced by DriveDocumentSingle before it is
            // tested; on failure that list is returned as CheckNullable.
            List<String> mnuResult = null;
            if (DriveDocumentSingle(CheckDocId, checkInfoData, ref mnuResult))
            {
                dic.Add("Succeed", true);
            }
            else
            {
                dic.Add("Succeed", false);
                dic.Add("CheckNullable", mnuResult);
            }
            return R.Success(dic);
        }

        /// <summary>
        /// 处理单个审批
        /// </summary>
        /// <param name="CheckDocId">审核单id</param>
        /// <param name="checkInfoData">审核信息</param>
        /// <param name="nullMsgList">如果审核单中有人工节点，返回是哪些人工节点。</param>
        private bool DriveDocumentSingle(String CheckDocId, AlveLix.CheckInfoData checkInfoData, ref List<String> nullMsgList)
        {
            // The pre-drive check runs first, and any returned message blocks the drive and leaves
            // the document untouched. Only an empty list lets DriveWorkFlow run under the current
            // user id.
            nullMsgList = this.RunServerFunctionObject.WorkFlowFunction.CheckBeforeDriveWorkFlow(CheckDocId);
            if (nullMsgList.Count > 0)
            {
                return false;
            }
            this.RunServerFunctionObject.WorkFlowFunction.DriveWorkFlow(this.RunServerFunctionObject.CurrentUserID.ToString(), CheckDocId, checkInfoData);
            return true;
        }


        /// <summary>
        /// 获取组织结构树
        /// </summary>
        [HttpPost]
        public R GetAppOrgList()
        {
            // The left join combined with the b.invalid='N' filter keeps only nodes whose
            // organization row exists and is valid, because a missing row yields NULL, which fails
            // the comparison. The first table of the result is returned as is.
            string sql = "select a.id,parentId,recordId,b.name from organization_Node a left join d_organization b on a.recordId=b.id where b.invalid='N'";
            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success().Put("org", dt);
        }

        [HttpPost]
        public R getWorkWechatUserRelated()
        {
            // The left join keeps bindings whose user row is missing, with userCode and userName
            // null.
            string sql = "select b.code as userCode,b.name as userName,a.weChatWorkUserId from WeChatWork_UserRelated a left join d_user b on a.userCode_xid=b.id";
            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return R.Success().Put("list", dt);
        }

        [HttpPost, DecryptoParam]
        public R bindUser(JObject obj)
        {
            String weChatUserid = obj["wechatuserid"].ToString();
            weChatUserid = SqlHelper.getSafeParam(weChatUserid);
            // Decimal.Parse throws FormatException on a non-numeric userid, before anything is
            // inserted. The parsed number is written back as text in userCode_xID, and no existing
            // binding is looked up first.
            Decimal userid = Decimal.Parse(obj["userid"].ToString());
            NameValueCollection nv = new NameValueCollection();
            nv.Add("userCode_xID", userid.ToString());
            nv.Add("weChatWorkUserId", weChatUserid);
            this.RunServerFunctionObject.DBFunction.Insert("WeChatWork_UserRelated", nv);
            return R.Success();
        }

        [HttpPost]
        public R bindUserH5(JObject obj)
        {
            // This binds the signed-in user rather than an id from the body, and reads the key as
            // weChatUserid, unlike the wechatuserid of the other binding actions. A blank id skips
            // the insert, yet the action returns the same response as when a binding is made.
            String weChatUserid = obj["weChatUserid"].ToString();
            if (!StringProecss.IsNullOrBlank(weChatUserid))
            {
                NameValueCollection nv = new NameValueCollection();
                nv.Add("userCode_xID", this.RunServerFunctionObject.CurrentUserID.ToString());
                nv.Add("weChatWorkUserId", weChatUserid);
                this.RunServerFunctionObject.DBFunction.Insert("WeChatWork_UserRelated", nv);
            }
            return R.Success();
        }

        [HttpPost, DecryptoParam]
        public R autoBindUser(JObject obj)
        {
            String weChatUserid = obj["wechatuserid"].ToString();
            weChatUserid = SqlHelper.getSafeParam(weChatUserid);

            String name = obj["name"].ToString();
            name = SqlHelper.getSafeParam(name);

            var dt = this.RunServerFunctionObject.DBFunction.GetCardData("D_User", "D_User.name='" + name + "'");
            // A binding is made only when exactly one D_User row has that name. Two users sharing
            // a name give Rows.Count 2, so nothing is inserted and userid comes back empty, as it
            // does for no match.
            if (dt.Rows.Count == 1)
            {
                NameValueCollection nv = new NameValueCollection();
                nv.Add("userCode_xID", dt.Rows[0]["id"].ToString());
                nv.Add("weChatWorkUserId", weChatUserid);
                this.RunServerFunctionObject.DBFunction.Insert("WeChatWork_UserRelated", nv);
                // Returns the matched user's id and code.
                return R.Success().Put("userid", dt.Rows[0]["id"].ToString()).Put("usercode", dt.Rows[0]["code"].ToString());
            }
            else
            {
                R r = R.Success().Put("userid", "");
                return r;
            }
        }

        [HttpPost, DecryptoParam]
        public R autoUnBindUser(JObject obj)
        {
            String weChatUserid = obj["wechatuserid"].ToString();
            weChatUserid = SqlHelper.getSafeParam(weChatUserid);
            // Deletes every binding row for that messaging user id, whichever system user it
            // points to.
            this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from WeChatWork_UserRelated where weChatWorkUserId='" + weChatUserid + "'");
            return R.Success();
        }
    }
}
