/*
 * Drives the WeChat Work and mobile controllers against the running database as the admin user.
 * Each test seeds rows with fixed high IDs, calls the controller, asserts on the returned R
 * dictionary or on the tables, and deletes its rows in finally. Covered here: notice paging and
 * company-wide publishing, attachment upload and download, workflow reject and bring-back, and
 * binding a WeChat user. TestApp.Start must run before any controller is built, and MobileTests
 * supplies the admin session, SQL execution and the request context.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using AlveLix;
using Newtonsoft.Json.Linq;
using VelnoNor.Service;
using VelnoNor.WeChatWork;
using VelnoNor.WeChatWork.Controllers;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 企业微信/移动 Web API（011：api/Mobile/*、api/WeChatWorkAuth/*）；多数需数据库
    /// </summary>
    [Collection("HttpContext")]
    public class WeChatWorkTests
    {
        /// <summary>
        /// Builds an auth controller whose RunServerFunctionObject carries a fresh admin session.
        /// Tests change that session in place, as the reject test does with OrgId and CompanyId,
        /// and the change is seen by every controller call that test makes.
        /// </summary>
        private static WeChatWorkAuthController Controller()
        {
            TestApp.Start();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = MobileTests.Admin();
            WeChatWorkAuthController controller = new WeChatWorkAuthController();
            controller.RunServerFunctionObject = run;
            return controller;
        }

        [Fact]
        public void NoticeListSecondPageHoldsTheRest()
        {
            WeChatWorkAuthController controller = Controller();
            try
            {
                // Seeds three notices published to all users. For i = 1 the concatenated IDs are
                // 990200101 for the notice and 990200111 for its publish row, pointing at the
                // notice. The range deletes in finally cover 101–103 and 111–113.
                for (int i = 1; i <= 3; i++)
                {
                    MobileTests.Exec("insert into AD_NOTICE(ID,THEME,NOTICE) values(99020010" + i + ",'企业微信测试通知" + i + "','内容')");
                    MobileTests.Exec("insert into AD_NOTICEPUBLISH(ID,SHEETPOINTER_XID,TOALLUSER) values(99020011" + i + ",99020010" + i + ",'Y')");
                }
                // Requests page 2 with page size 2, so each returned row must carry a "number" of
                // 3 or 4. totalNum is only required to be at least 3 because notices already in
                // the database also count.
                R result = controller.GetMyNoticeList(JObject.Parse("{\"pageIndex\":2,\"pageSize\":2}"));
                List<HybridDictionary> list = (List<HybridDictionary>)result["list"];
                Assert.True((int)result["totalNum"] >= 3);
                Assert.NotEmpty(list);
                Assert.All(list, n => Assert.InRange(Convert.ToInt32(n["number"]), 3, 4));
            }
            finally
            {
                MobileTests.Exec("delete from AD_NOTICEPUBLISH where ID between 990200111 and 990200113");
                MobileTests.Exec("delete from AD_NOTICE where ID between 990200101 and 990200103");
            }
        }

        [Fact]
        public void NoticePublishedToTheCompanyOfTheUserIsListed()
        {
            WeChatWorkAuthController controller = Controller();
            try
            {
                // admin 属办公室(100000002)，其上级为单位(100000001)
                MobileTests.Exec("insert into AD_NOTICE(ID,THEME,NOTICE) values(990200201,'企业微信单位通知','内容')");
                // The notice is published to department 100000001 rather than to all users, so it
                // can be listed only through admin's membership of that unit. A page size of 100
                // is used so the notice can be found on the first page.
                MobileTests.Exec("insert into AD_NOTICEPUBLISH(ID,SHEETPOINTER_XID,TO_DEPARTNAME_XID) values(990200211,990200201,100000001)");
                R result = controller.GetMyNoticeList(JObject.Parse("{\"pageIndex\":1,\"pageSize\":100}"));
                Assert.Contains((List<HybridDictionary>)result["list"], n => Convert.ToDecimal(n["id"]) == 990200201m);
            }
            finally
            {
                MobileTests.Exec("delete from AD_NOTICEPUBLISH where ID=990200211");
                MobileTests.Exec("delete from AD_NOTICE where ID=990200201");
            }
        }

        [Fact]
        public void MobileApiUploadedAttachmentCanBeDownloaded()
        {
            TestApp.Start();
            // Upload needs an AppConfig file. If none exists, one is written with AttacherByte
            // true and AttacherByteInExtraDB false, and an empty uploads path falls back to a temp
            // folder.
            if (!File.Exists(VelnoNor.Utils.AppConfigUtil.ConfigFile))
            {
                File.WriteAllText(VelnoNor.Utils.AppConfigUtil.ConfigFile, "<AppConfig><AttacheManager><AttacherByte>true</AttacherByte><AttacherByteInExtraDB>false</AttacherByteInExtraDB></AttacheManager></AppConfig>");
            }
            if (string.IsNullOrEmpty(PanEnvironment.UploadsPath))
            {
                PanEnvironment.UploadsPath = Path.Combine(Path.GetTempPath(), "uploads");
            }
            MobileTests.Request(MobileTests.Admin());
            // The file travels as a data URL: a text/plain prefix followed by the base64 of the
            // UTF-8 bytes. Download is expected to return those exact bytes.
            string fileData = "data:text/plain;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("企业微信附件"));
            // 文件名带单引号的也能上传
            foreach (string fileName in new string[] { "wx.txt", "o'brien.txt" })
            {
                // The file name is spliced into the JSON literal as-is, which is valid for
                // "o'brien.txt" because single quotes need no escaping inside a JSON string.
                R uploaded = new MobileController().UploadAttacherBase64(JObject.Parse("{\"cardName\":\"D_USER\",\"docID\":100000001,\"nodeID\":0,\"fileName\":\"" + fileName + "\",\"fileData\":\"" + fileData + "\"}"));
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml((string)uploaded["Result"]);
                // The upload result is an XML string. Success is Response Code "00", and the new
                // attachment's ID is read from the NewDataSet element's AttacherID attribute.
                Assert.Equal("00", ((System.Xml.XmlElement)doc.DocumentElement.SelectSingleNode("Response")).GetAttribute("Code"));
                string id = ((System.Xml.XmlElement)doc.DocumentElement.SelectSingleNode("NewDataSet")).GetAttribute("AttacherID");
                try
                {
                    R downloaded = new MobileController().GetAttachForApp(JObject.Parse("{\"AttacherId\":\"" + id + "\"}"));
                    Assert.Equal("企业微信附件", System.Text.Encoding.UTF8.GetString((byte[])downloaded["Result"]));
                }
                finally
                {
                    // Deletes with reallyDelete true even when the download assertion fails. The
                    // ID goes into the JSON unquoted, as a number.
                    new MobileController().DeleteAttacher(JObject.Parse("{\"attacherID\":" + id + ",\"reallyDelete\":true}"));
                }
            }
        }

        [Fact]
        public void RejectAndBringBackReturnDocumentsToTheStartNode()
        {
            WeChatWorkAuthController controller = Controller();
            // 单据中间表按制单人会话的部门记录申请部门(登录会话带部门，见 db/seed.sql 的 admin)
            controller.RunServerFunctionObject.UserSession.OrgId = "100000002";
            controller.RunServerFunctionObject.UserSession.CompanyId = "100000001";
            try
            {
                // 示例流程(db/seed.sql 190000001)：开始 190000011 -> 部门审批 190000012(admin)；两张待 admin 审批的其他申请
                foreach (string n in new[] { "1", "2" })
                {
                    MobileTests.Exec("insert into RATE_OTHERAPPLY(ID,BILLCODE) values(99020040" + n + ",'WX" + n + "')");
                    MobileTests.Exec("insert into AD_CHECKDOC(ID,WORKFLOW_XID,NEXTNODE_XID,DOCTYPE,DOCTABLENAME,DOCUMENTID,CREATEBYUSERNAME_XID,CHECKTICKET,ISPAUSED) values(99020041" + n
                        + ",190000001,190000012,'其他申请','Rate_OtherApply',99020040" + n + ",100000001,'1','N')");
                    MobileTests.Exec("insert into AD_CHECKUSER(ID,CHECKDOCID_XID,FROMNODEID_XID,TOUSER_XID,CHECKTYPE) values(99020042" + n + ",99020041" + n + ",190000012,100000001,'Normal')");
                }
                // Document 990200411 is rejected back to start node 190000011, and document
                // 990200412 is brought back. Both results are checked for Succeed, and any Message
                // is shown as the assertion text.
                R rejected = controller.RejectDocument(JObject.Parse("{\"CheckDocId\":\"990200411\",\"CheckInfo\":\"请补充\",\"BackNodeId\":\"190000011\"}"));
                R fetched = controller.BringBackDocument(JObject.Parse("{\"CheckDocId\":\"990200412\"}"));
                foreach (R r in new[] { rejected, fetched })
                {
                    Dictionary<string, object> result = (Dictionary<string, object>)r["Result"];
                    Assert.True((bool)result["Succeed"], result.ContainsKey("Message") ? (string)result["Message"] : "");
                }
                // Both documents must end at the start node, whichever of the two calls moved
                // them.
                Assert.Equal(190000011m, Convert.ToDecimal(controller.RunServerFunctionObject.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select NEXTNODE_XID from AD_CHECKDOC where ID=990200411")));
                Assert.Equal(190000011m, Convert.ToDecimal(controller.RunServerFunctionObject.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select NEXTNODE_XID from AD_CHECKDOC where ID=990200412")));
            }
            finally
            {
                // Cleanup also clears ZS_EXT_DOCDATA and AD_CHECKINFO rows keyed by the two check
                // documents, which the test never inserts itself. Rows that refer to a check
                // document are deleted before the document, and the application rows go last.
                MobileTests.Exec("delete from ZS_EXT_DOCDATA where CHECKDOCID in (990200411,990200412)");
                MobileTests.Exec("delete from AD_CHECKINFO where SHEETPOINTER_XID in (990200411,990200412)");
                MobileTests.Exec("delete from AD_CHECKUSER where CHECKDOCID_XID in (990200411,990200412)");
                MobileTests.Exec("delete from AD_CHECKDOC where ID in (990200411,990200412)");
                MobileTests.Exec("delete from RATE_OTHERAPPLY where ID in (990200401,990200402)");
            }
        }

        [Fact]
        public void BindUserH5BindsTheCurrentUser()
        {
            WeChatWorkAuthController controller = Controller();
            // Uses a fresh ID each run, such as "wx-" followed by the first 8 hex digits of a new
            // GUID, so the binding cannot clash with earlier rows. The finally block deletes it by
            // that same value.
            string weChatUserId = "wx-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                controller.bindUserH5(JObject.Parse("{\"weChatUserid\":\"" + weChatUserId + "\"}"));
                System.Data.DataTable related = (System.Data.DataTable)controller.getWorkWechatUserRelated()["list"];
                // DataTable.Select() with no filter returns every row. The test passes if any row
                // pairs the new WeChat ID with userCode admin.
                Assert.Contains(related.Select(), r => (string)r["weChatWorkUserId"] == weChatUserId && (string)r["userCode"] == "admin");
            }
            finally
            {
                MobileTests.Exec("delete from WeChatWork_UserRelated where weChatWorkUserId='" + weChatUserId + "'");
            }
        }
    }
}
