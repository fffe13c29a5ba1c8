/*
 * Drives mobile approval through three entry points (the MobileService SOAP service,
 * MobileController for api/Mobile, and WeChatWorkAuthController) against the seeded database and
 * checks both the answers and the rows left behind. Most tests call TestApp.Start and
 * MobileTests.Request with the admin session, insert their own rows in a reserved id block, call
 * the service, then delete those rows in finally. SubmittedDocuments and DeleteDocuments share one
 * id layout per block, and NextNode re-reads AD_CHECKDOC through an anonymous session to see where
 * an approval moved a document. SOAP and api/Mobile answers are XML wrappers that carry the real
 * result as escaped XML inside an attribute, so Payload and the inline lambdas parse twice, while
 * WeChat answers come back as dictionaries and tables. Tests in the same xUnit collection run one
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using AlveLix;
using Newtonsoft.Json.Linq;
using SelvaNo;
using SelvaNo.Base;
using VelnoNor.Service;
using VelnoNor.WeChatWork;
using VelnoNor.WeChatWork.Controllers;
using VelnoNor.WeChatWork.Models;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 移动审批的其余作业：SOAP服务(004)与 api/Mobile、api/WeChatWorkAuth(011)；
    /// 读 db/seed.sql 的示例单据 QT0001(190000201，待 admin 在"部门审批"190000012审批)，自建单据用 9908900xx-9908903xx
    /// </summary>
    [Collection("HttpContext")]
    public class MobileJobTests
    {
        /// <summary>
        /// A CA element with Base64 signature, certificate and input attributes; ProcessDocumentNew
        /// accepts it as the digital signature, whereas an empty string is answered with code 01.
        /// </summary>
        private const string Signature = "<CA B64Signature=\"c2ln\" B64Certificate=\"Y2VydA==\" B64Input=\"aW4=\"/>";

        /// <summary>登录会话（带部门，单据中间表按会话记录申请部门）</summary>
        private static PanSession Admin()
        {
            // Only the organisation and company ids are set here; the user comes from
            // MobileTests.Admin.
            PanSession session = MobileTests.Admin();
            session.OrgId = "100000002";
            session.CompanyId = "100000001";
            return session;
        }

        /// <summary>其他申请流程(190000001)中待 admin 审批的单据：RATE_OTHERAPPLY id=base+n，AD_CHECKDOC id=base+10+n</summary>
        private static void SubmittedDocuments(int first, params int[] ns)
        {
            // For first=990890100 and n=1 this writes RATE_OTHERAPPLY 990890101 with bill code
            // MJ1, AD_CHECKDOC 990890111 and AD_CHECKUSER 990890121; n must stay within 0..9 so
            // the three id ranges don't overlap and DeleteDocuments finds every row.
            foreach (int n in ns)
            {
                MobileTests.Exec("insert into RATE_OTHERAPPLY(ID,BILLCODE) values(" + (first + n) + ",'MJ" + n + "')");
                // The check doc reaches the document through DOCTABLENAME and DOCUMENTID and sits
                // in workflow 190000001 at node 190000012, the node the approval tests move on.
                MobileTests.Exec("insert into AD_CHECKDOC(ID,WORKFLOW_XID,NEXTNODE_XID,DOCTYPE,DOCTABLENAME,DOCUMENTID,CREATEBYUSERNAME_XID,CHECKTICKET,ISPAUSED,DOCCREATETIME) values("
                    + (first + 10 + n) + ",190000001,190000012,'其他申请','Rate_OtherApply'," + (first + n) + ",100000001,'1','N',localtimestamp(0))");
                // The check user row assigns that node to user 100000001, the id that autoBindUser
                // reports for admin, which puts the document on admin's to-do list.
                MobileTests.Exec("insert into AD_CHECKUSER(ID,CHECKDOCID_XID,FROMNODEID_XID,TOUSER_XID,CHECKTYPE) values(" + (first + 20 + n) + "," + (first + 10 + n) + ",190000012,100000001,'Normal')");
            }
        }

        /// <summary>
        /// Deletes children before parents: extension data, check info, check users and check docs
        /// are matched by the check doc range first+10..first+19, then documents by first..first+9.
        /// Rows written against these check docs during a test are caught by check doc id too.
        /// </summary>
        private static void DeleteDocuments(int first)
        {
            string docs = " between " + (first + 10) + " and " + (first + 19);
            MobileTests.Exec("delete from ZS_EXT_DOCDATA where CHECKDOCID" + docs);
            MobileTests.Exec("delete from AD_CHECKINFO where SHEETPOINTER_XID" + docs);
            MobileTests.Exec("delete from AD_CHECKUSER where CHECKDOCID_XID" + docs);
            MobileTests.Exec("delete from AD_CHECKDOC where ID" + docs);
            MobileTests.Exec("delete from RATE_OTHERAPPLY where ID between " + first + " and " + (first + 9));
        }

        private static decimal NextNode(int checkDocId)
        {
            // A fresh anonymous session reads the row directly, so the check does not go through
            // the service under test.
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            // Returned as decimal so asserts compare against literals such as 190000013m.
            return Convert.ToDecimal(run.DBFunction.ExecuteScalar(CommandType.Text, "select NEXTNODE_XID from AD_CHECKDOC where ID=" + checkDocId));
        }

        private static XmlDocument Xml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws on malformed text, so a broken service answer fails the test at this
            // point.
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>包装结果中 NewDataSet 某属性里的XML</summary>
        private static XmlDocument Payload(string wrapped, string attribute)
        {
            // The NewDataSet attribute holds escaped XML text, hence the second parse. A missing
            // NewDataSet makes the cast yield null, and GetAttribute then throws.
            return Xml(((XmlElement)Xml(wrapped).DocumentElement.SelectSingleNode("NewDataSet")).GetAttribute(attribute));
        }

        private static string Code(string wrapped)
        {
            // The tests below read 00 for success and 01 for a refused call.
            return ((XmlElement)Xml(wrapped).DocumentElement.SelectSingleNode("Response")).GetAttribute("Code");
        }

        /// <summary>列表中 QT0001 行的摘要</summary>
        private static string SeededSummary(XmlDocument list)
        {
            // Seeded check doc 190000201 is QT0001's. A missing row returns null, so Assert.Equal
            // reports it as a mismatch instead of throwing.
            XmlElement content = (XmlElement)list.SelectSingleNode("//Row[CheckDocId/@Name='190000201']/Content");
            return content == null ? null : content.GetAttribute("Name").Trim();
        }


        /// <summary>
        /// Unlike the SOAP and api/Mobile calls, which get no session object and rely on
        /// MobileTests.Request, this controller carries the admin session in its
        /// RunServerFunctionObject.
        /// </summary>
        private static WeChatWorkAuthController WeChat()
        {
            TestApp.Start();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = Admin();
            WeChatWorkAuthController controller = new WeChatWorkAuthController();
            controller.RunServerFunctionObject = run;
            return controller;
        }

        [Fact]
        public void PushSwitchSetsTheFlagOnMyDevices()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            try
            {
                // A device of user 100000001 with push on; ChangeIsPushStatus for user code admin
                // must switch it to N.
                MobileTests.Exec("insert into AD_APPLOGINCHECK(ID,EMNO,EMTYPE,ISPUSHMSG,USERCODE_XID,STATUS) values(990890001,'mj-dev','Android','Y',100000001,'Y')");
                Assert.Equal("00", Code(new MobileService.MobileService().ChangeIsPushStatus("admin", "N")));
                RunServerFunctionClass run = new RunServerFunctionClass();
                run.CreateAnonymousSession();
                Assert.Equal("N", run.DBFunction.ExecuteScalar(CommandType.Text, "select ISPUSHMSG from AD_APPLOGINCHECK where ID=990890001"));
            }
            finally
            {
                MobileTests.Exec("delete from AD_APPLOGINCHECK where ID=990890001");
            }
        }

        [Fact]
        public void ToDoDoneAndMyDocumentListsShowTheSubmittedDocumentWithItsSummary()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            MobileService.MobileService ws = new MobileService.MobileService();
            // 摘要 = 节点配置(CP_CONFIG)的提示表达式 '单据编号：'+其他申请.单据编号，在单据主卡片上计算
            Assert.Equal("单据编号：QT0001", SeededSummary(Payload(ws.GetToDoList(1, 100, ""), "MobileToDoList")));
            // The done and my-document lists take a from-date and a doc type filter and must still
            // return the seeded row with the same summary.
            Assert.Equal("单据编号：QT0001", SeededSummary(Payload(ws.GetDoneList(1, 100, "2000-01-01", "其他申请"), "MobileDoneList")));
            Assert.Equal("单据编号：QT0001", SeededSummary(Payload(ws.GetMyDocList(1, 100, "", "其他申请"), "MobileMyDocList")));
        }

        [Fact]
        public void ToDoListKeepsASummaryWithAnAmpersand()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            try
            {
                SubmittedDocuments(990890000, 5);
                // The & must survive being nested as escaped XML inside the NewDataSet attribute;
                // if it came back unescaped, the second parse in Payload would throw.
                MobileTests.Exec("update RATE_OTHERAPPLY set BILLCODE='R&D5' where ID=990890005");
                XmlDocument list = Payload(new MobileService.MobileService().GetToDoList(1, 100, ""), "MobileToDoList");
                // Check doc 990890015 is 990890000+10+5 from SubmittedDocuments.
                Assert.Equal("单据编号：R&D5", ((XmlElement)list.SelectSingleNode("//Row[CheckDocId/@Name='990890015']/Content")).GetAttribute("Name").Trim());
            }
            finally
            {
                DeleteDocuments(990890000);
            }
        }

        [Fact]
        public void MobileApprovalNeedsASignatureAndRejectionGoesToTheChosenBackNode()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            MobileService.MobileService ws = new MobileService.MobileService();
            try
            {
                // Check docs 990890111 and 990890112, both pending at node 190000012.
                SubmittedDocuments(990890100, 1, 2);
                // Minimal CheckDoc XML naming the check doc, the node being approved and the
                // document table.
                Func<int, string> checkDoc = id => "<CheckDoc><CheckDocId>" + id + "</CheckDocId><NodeId>190000012</NodeId><DocTableName>Rate_OtherApply</DocTableName></CheckDoc>";
                // Node 190000011 must be offered as a back node for 990890112.
                Assert.Contains("\"NodeId\":\"190000011\"", ws.GetCanBackNodes("990890112"));

                // 手机审批(CheckType 4)必须带数字签名
                Assert.Equal("01", Code(ws.ProcessDocumentNew(checkDoc(990890111), "同意", true, "", "N")));
                // The unsigned call must leave the check doc where it was; the signed one moves it
                // on to 190000013.
                Assert.Equal(190000012m, NextNode(990890111));
                Assert.Equal("00", Code(ws.ProcessDocumentNew(checkDoc(990890111), "同意", true, Signature, "N")));
                Assert.Equal(190000013m, NextNode(990890111));

                // ProcessDocumentNew2 with false rejects, and its last argument picks the back
                // node; the rejection passes with an empty signature and leaves the check doc at
                // 190000011.
                Assert.Equal("00", Code(ws.ProcessDocumentNew2(checkDoc(990890112), "请补充", false, "", "N", "190000011")));
                Assert.Equal(190000011m, NextNode(990890112));
            }
            finally
            {
                DeleteDocuments(990890100);
            }
        }

        [Fact]
        public void BackNodesOfADocumentSubmittedFromAStartNodeThatTakesDocumentsBack()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            try
            {
                // 开始节点可退回(CanBackIn)：提交记录的节点就是开始节点
                MobileTests.Exec("insert into AD_NODE(ID,SHEETPOINTER_XID,NODECODE,NODENAME,NODETYPE,GROUPINDEX,CANBACKIN) values(990890401,990890400,'01','开始','Start',1,'Y'),(990890402,990890400,'02','审批','Normal',1,'N')");
                // Check doc 990890411 in workflow 990890400 is pending at the approval node
                // 990890402.
                MobileTests.Exec("insert into AD_CHECKDOC(ID,WORKFLOW_XID,NEXTNODE_XID,DOCTYPE,DOCTABLENAME,DOCUMENTID,CREATEBYUSERNAME_XID) values(990890411,990890400,990890402,'其他申请','Rate_OtherApply',990890401,100000001)");
                // This approval record at start node 990890401 stands for the submission. Because
                // CANBACKIN is Y there, GetCanBackNodes must offer the start node.
                MobileTests.Exec("insert into AD_CHECKINFO(ID,SHEETPOINTER_XID,NODE_XID,APPROVEDUSER_XID,APPROVEDTIME,ISAPPROVED,ISUSING) values(990890421,990890411,990890401,100000001,localtimestamp(0),'Y','Y')");
                Assert.Contains("\"NodeId\":\"990890401\"", new MobileService.MobileService().GetCanBackNodes("990890411"));
            }
            finally
            {
                // DeleteDocuments(990890400) clears check info and check doc 990890411, but the
                // AD_NODE rows need their own delete.
                DeleteDocuments(990890400);
                MobileTests.Exec("delete from AD_NODE where ID in (990890401,990890402)");
            }
        }

        [Fact]
        public void BatchApprovalDrivesEveryListedDocument()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            try
            {
                SubmittedDocuments(990890200, 1, 2);
                // Each Row names a check doc and the node it is pending at; one signature is
                // passed for the whole batch.
                string rows = "<Rows><Row><CheckDocId>990890211</CheckDocId><NodeId>190000012</NodeId></Row><Row><CheckDocId>990890212</CheckDocId><NodeId>190000012</NodeId></Row></Rows>";
                Assert.Equal("00", Code(new MobileService.MobileService().BatchProcessDocumentNew(rows, "同意", true, Signature)));
                // Both check docs must have moved on to 190000013.
                Assert.Equal(190000013m, NextNode(990890211));
                Assert.Equal(190000013m, NextNode(990890212));
            }
            finally
            {
                DeleteDocuments(990890200);
            }
        }

        [Fact]
        public void BarCodeFindsTheDocumentInMyToDoList()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            Assert.Equal("单据编号：QT0001", SeededSummary(Xml(new MobileService.MobileService().GetDocListByBarCode("QT0001", "todolist"))));
        }

        [Fact]
        public void MobileApiLoginChecksThePasswordAndRegistersTheDevice()
        {
            TestApp.Start();
            // No session: login runs without a logged-in user.
            MobileTests.Request(null);
            // A unique device number keeps earlier rows from affecting the result and lets the
            // cleanup delete only this test's row.
            string emNo = "mj-" + Guid.NewGuid().ToString("N");
            try
            {
                // 应答是未闭合的 <Response …> 开始标签，按属性文本判断
                Func<string, string> login = password => (string)new MobileController().LoginApp(JObject.FromObject(new { UserCode = "admin", PassWord = password, EmNo = emNo, EmType = "iOS" }))["Result"];
                // A wrong password gives CheckCode 01.
                Assert.Contains("CheckCode=\"01\"", login("wrong"));
                // 新设备：未自动审核(IsAppLoginAutoAudit=N)时登记待审(03)
                Assert.Contains("CheckCode=\"03\"", login("123456"));
                RunServerFunctionClass run = new RunServerFunctionClass();
                run.CreateAnonymousSession();
                // The pending registration must leave exactly one row for this device and user id
                // 100000001.
                Assert.Equal(1m, Convert.ToDecimal(run.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from AD_APPLOGINCHECK where EMNO='" + emNo + "' and USERCODE_XID=100000001")));
            }
            finally
            {
                MobileTests.Exec("delete from AD_APPLOGINCHECK where EMNO='" + emNo + "'");
            }
        }

        [Fact]
        public void MobileApiListsAndCountsIncludeTheSubmittedDocument()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            // The Result is an XML element with the list as escaped XML in its MobileToDoList
            // attribute, so it too is parsed twice.
            R todo = new MobileController().GetToDoList(JObject.Parse("{\"PageIndex\":1,\"PageSize\":100,\"DocType\":\"\"}"));
            Assert.Equal("单据编号：QT0001", SeededSummary(Xml(((XmlElement)Xml((string)todo["Result"]).DocumentElement).GetAttribute("MobileToDoList"))));
            R count = new MobileController().GetMyDocListCount(JObject.Parse("{\"FromTime\":\"2000-01-01\"}"));
            // The count only has to include the seeded document, so the check is a lower bound.
            Assert.True(int.Parse(Xml((string)count["Result"]).DocumentElement.GetAttribute("MobileMyDocListCount")) >= 1);
        }

        [Fact]
        public void WeChatListsShowTheSubmittedDocumentWithItsSummary()
        {
            WeChatWorkAuthController controller = WeChat();
            // WeChat lists arrive as HybridDictionary rows under "list", not XML; the lambda
            // returns the trimmed Content of check doc 190000201, or null if absent.
            Func<R, string> summary = r =>
            {
                foreach (HybridDictionary row in (List<HybridDictionary>)r["list"])
                {
                    if ((string)row["CheckDocId"] == "190000201")
                    {
                        return ((string)row["Content"]).Trim();
                    }
                }
                return null;
            };
            // WeChat requests use camel-case keys (pageIndex, docType, fromTime), unlike the
            // PascalCase keys of api/Mobile.
            Assert.Equal("单据编号：QT0001", summary(controller.GetToDoList(JObject.Parse("{\"pageIndex\":1,\"pageSize\":100,\"docType\":\"\"}"))));
            Assert.Equal("单据编号：QT0001", summary(controller.GetDoneList(JObject.Parse("{\"pageIndex\":1,\"pageSize\":100,\"docType\":\"其他申请\",\"fromTime\":\"2000-01-01\"}"))));
            Assert.Equal("单据编号：QT0001", summary(controller.GetMyDocList(JObject.Parse("{\"pageIndex\":1,\"pageSize\":100,\"docType\":\"其他申请\",\"fromTime\":\"2000-01-01\"}"))));
        }

        [Fact]
        public void DriveAndBatchApproveMoveDocumentsToTheEnd()
        {
            WeChatWorkAuthController controller = WeChat();
            MobileTests.Request(Admin());
            try
            {
                // Check docs 990890311, 990890312 and 990890313, all pending at 190000012.
                SubmittedDocuments(990890300, 1, 2, 3);
                // Approves one check doc with result 同意, no supervision, no assigned users and no
                // target node; no signature is passed on this path.
                R driven = controller.DriveDocument(JObject.Parse("{\"CheckDocId\":\"990890311\",\"DocTableName\":\"Rate_OtherApply\",\"IsSupervise\":\"N\",\"CheckResult\":\"同意\",\"AssignUsers\":\"\",\"TargetNodeID\":\"\"}"));
                Assert.True((bool)((Dictionary<string, object>)driven["Result"])["Succeed"]);
                // Batch approval takes check doc ids joined by semicolons.
                R batch = controller.BatchApproveDocument(JObject.Parse("{\"CheckDocIds\":\"990890312;990890313\"}"));
                Assert.True((bool)((Dictionary<string, object>)batch["Result"])["Succeed"]);
                foreach (int id in new[] { 990890311, 990890312, 990890313 })
                {
                    Assert.Equal(190000013m, NextNode(id));
                }
            }
            finally
            {
                DeleteDocuments(990890300);
            }
        }

        [Fact]
        public void AccountIsBoundByUserIdAndUnbound()
        {
            WeChatWorkAuthController controller = WeChat();
            // Collects the WeChat user ids of every row in the related-user table, read again on
            // each call.
            Func<string[]> bound = () =>
            {
                List<string> ids = new List<string>();
                foreach (DataRow r in ((DataTable)controller.getWorkWechatUserRelated()["list"]).Rows)
                {
                    ids.Add((string)r["weChatWorkUserId"]);
                }
                return ids.ToArray();
            };
            try
            {
                // Binds WeChat user mj-wx-1 to user id 100000001; the unbind call names only the
                // WeChat id.
                controller.bindUser(JObject.Parse("{\"wechatuserid\":\"mj-wx-1\",\"userid\":100000001}"));
                Assert.Contains("mj-wx-1", bound());
                controller.autoUnBindUser(JObject.Parse("{\"wechatuserid\":\"mj-wx-1\"}"));
                Assert.DoesNotContain("mj-wx-1", bound());
            }
            finally
            {
                // The mj-wx- prefix clears rows even when an assertion failed before unbinding.
                MobileTests.Exec("delete from WeChatWork_UserRelated where weChatWorkUserId like 'mj-wx-%'");
            }
        }

        [Fact]
        public void AccountIsBoundAutomaticallyByUserName()
        {
            WeChatWorkAuthController controller = WeChat();
            try
            {
                // Matching is by display name 管理员; the answer carries that user's id and code as
                // strings.
                R bound = controller.autoBindUser(JObject.Parse("{\"wechatuserid\":\"mj-wx-2\",\"name\":\"管理员\"}"));
                Assert.Equal(new object[] { "100000001", "admin" }, new[] { bound["userid"], bound["usercode"] });
                Assert.Contains(((DataTable)controller.getWorkWechatUserRelated()["list"]).Select(), r => (string)r["weChatWorkUserId"] == "mj-wx-2" && (string)r["userCode"] == "admin");
                // An unknown name binds nobody and answers with an empty user id.
                Assert.Equal("", controller.autoBindUser(JObject.Parse("{\"wechatuserid\":\"mj-wx-3\",\"name\":\"没有的人\"}"))["userid"]);
            }
            finally
            {
                MobileTests.Exec("delete from WeChatWork_UserRelated where weChatWorkUserId like 'mj-wx-%'");
            }
        }

        [Fact]
        public void DocDetailShowsTheSettlementPayWayByName()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            try
            {
                // 示例单据 QT0001 的结算信息：支付方式显示为参数值名
                MobileTests.Exec("insert into D_PARAMETER_LINE(ID,VALUENAME) values(990892001,'MJ转账')");
                MobileTests.Exec("insert into AFTER_SETTLEMENTINFO(ID,DOCTABLENAME,DOCID,PAYWAY_XID,AMOUNT) values(990892002,'Rate_OtherApply',190000101,990892001,80)");
                // Detail of check doc 190000201 at node 190000012 as a to-do; the payment way must
                // appear by VALUENAME, not by its id.
                string detail = new MobileService.MobileService().GetDocDetail("190000201", "190000012", true);
                Assert.Equal("00", Code(detail));
                Assert.NotNull(Payload(detail, "DocContent").SelectSingleNode("//Row[ContentHead='支付方式' and ContentValue='MJ转账']"));
            }
            finally
            {
                MobileTests.Exec("delete from AFTER_SETTLEMENTINFO where ID=990892002");
                MobileTests.Exec("delete from D_PARAMETER_LINE where ID=990892001");
            }
        }

        [Fact]
        public void MobileApiDoneAndMyDocumentListsShowAContractApprovalWithItsSummary()
        {
            TestApp.Start();
            MobileTests.Request(Admin());
            try
            {
                // 合同审批流程(开始 -> 部门审批)：admin 提交的合同审批单，摘要为节点提示表达式在合同审批单主卡片上的值
                MobileTests.Exec("insert into AD_WORKFLOW(ID,CODE,NAME,DOCTYPENAME,ISACTIVE,ISSUBWORKFLOW,NOTUSING,ORGANIZATION_XID) values(992020001,'HTSP','合同审批流程','合同审批','Y','N','N',100000001)");
                MobileTests.Exec("insert into AD_NODE(ID,SHEETPOINTER_XID,NODECODE,NODENAME,NODETYPE,TICKETQTY) values(992020011,992020001,'01','开始','Start',0),(992020012,992020001,'02','部门审批','Normal',0)");
                // The doubled quotes are SQL escaping: the stored expression is '合同名称：'+合同审批.合同名称,
                // a literal joined with the contract name field.
                MobileTests.Exec("insert into CP_CONFIG(ID,WORKFLOWCODE_XID,NODECODE_XID,ISSUPERVISE,PROMPTEXPRESSION) values(992020021,992020001,992020011,'N','''合同名称：''+合同审批.合同名称'),(992020022,992020001,992020012,'N','''合同名称：''+合同审批.合同名称')");
                MobileTests.Exec("insert into C_CONTRACTAPPROVAL(ID,BILLCODE,CONTRACTNAME) values(992020031,'HTSP-M1','物业服务合同')");
                MobileTests.Exec("insert into AD_CHECKDOC(ID,WORKFLOW_XID,NEXTNODE_XID,DOCTYPE,DOCTABLENAME,DOCUMENTID,CREATEBYUSERNAME_XID,CHECKTICKET,ISPAUSED,DOCCREATETIME) values(992020041,992020001,992020012,'合同审批','C_ContractApproval',992020031,100000001,'1','N',localtimestamp(0))");
                // Admin's submission record at the start node; with it, the check doc must appear
                // in both the done and the my-document lists.
                MobileTests.Exec("insert into AD_CHECKINFO(ID,SHEETPOINTER_XID,NODE_XID,APPROVEDUSER_XID,APPROVEDTIME,APPROVEDTITLE,CHECKRESULT,ISAPPROVED,ISUSING,CHECKTYPE) values(992020051,992020041,992020011,100000001,localtimestamp(0),'本人提交','同意','N','N','0')");
                JObject query = JObject.Parse("{\"PageIndex\":1,\"PageSize\":100,\"FromTime\":\"2000-01-01\",\"DocType\":\"合同审批\"}");
                Func<R, string, string> summary = (r, attribute) =>
                {
                    // Code S is checked first, with the service message as the failure text, so a
                    // failed call isn't reported as a parse error.
                    Assert.True("S".Equals(r["Code"]), (string)r["Message"]);
                    XmlDocument list = Xml(((XmlElement)Xml((string)r["Result"]).DocumentElement).GetAttribute(attribute));
                    return ((XmlElement)list.SelectSingleNode("//Row[CheckDocId/@Name='992020041']/Content")).GetAttribute("Name").Trim();
                };
                Assert.Equal("合同名称：物业服务合同", summary(new MobileController().GetDoneList(query), "MobileDoneList"));
                Assert.Equal("合同名称：物业服务合同", summary(new MobileController().GetMyDocList(query), "MobileMyDocList"));
            }
            finally
            {
                // Deletes in reverse order of insertion, ending with the workflow.
                MobileTests.Exec("delete from AD_CHECKINFO where ID=992020051");
                MobileTests.Exec("delete from AD_CHECKDOC where ID=992020041");
                MobileTests.Exec("delete from C_CONTRACTAPPROVAL where ID=992020031");
                MobileTests.Exec("delete from CP_CONFIG where WORKFLOWCODE_XID=992020001");
                MobileTests.Exec("delete from AD_NODE where SHEETPOINTER_XID=992020001");
                MobileTests.Exec("delete from AD_WORKFLOW where ID=992020001");
            }
        }

        [Fact]
        public void DocDetailShowsEveryShippedDocumentTypeByTheNodeFieldList()
        {
            WeChatWorkAuthController controller = WeChat();
            MobileTests.Request(Admin());
            List<PanReceiptType> types = PanRoleStructure.GetAllDocTypes();
            try
            {
                for (int i = 0; i < types.Count; i++)
                {
                    // 每种发布的单据类型：流程(开始 -> 部门审批)，审批节点显示单据各卡片的全部字段；主卡片一行(id b+3)，子卡片各一行(b+4)，admin 已提交
                    int b = 992061000 + i * 10;
                    string fieldList = "";
                    foreach (PanPartSheets part in types[i].Sheet.PartSheets)
                    {
                        // The node's field list names every field of every card of the type, so
                        // the detail must render each card.
                        fieldList += "<card enname=\"" + part.Card.Name + "\" name=\"" + part.Name + "\">" + string.Concat(part.Card.CardFields.Select(f => "<field enname=\"" + f.Name + "\" chname=\"" + f.Description + "\"/>")) + "</card>";
                        // The part with no parent gets row b+3, and each child part gets row b+4
                        // pointing at it through SHEETPOINTER_XID. Several child cards therefore
                        // share id b+4, each in its own table.
                        MobileTests.Exec(part.ParentPartSheet == null ? "insert into " + part.Card.Name + "(ID) values(" + (b + 3) + ")" : "insert into " + part.Card.Name + "(ID,SHEETPOINTER_XID) values(" + (b + 4) + "," + (b + 3) + ")");
                    }
                    MobileTests.Exec("insert into AD_WORKFLOW(ID,CODE,NAME,DOCTYPENAME,ISACTIVE,ISSUBWORKFLOW,NOTUSING,ORGANIZATION_XID) values(" + b + ",'MF" + i + "','" + types[i].Name + "流程','" + types[i].Name + "','Y','N','N',100000001)");
                    MobileTests.Exec("insert into AD_NODE(ID,SHEETPOINTER_XID,NODECODE,NODENAME,NODETYPE,TICKETQTY) values(" + (b + 1) + "," + b + ",'01','开始','Start',0),(" + (b + 2) + "," + b + ",'02','部门审批','Normal',0)");
                    MobileTests.Exec("insert into CP_CONFIG(ID,WORKFLOWCODE_XID,NODECODE_XID,ISSUPERVISE,FIELDLIST) values(" + (b + 5) + "," + b + "," + (b + 2) + ",'N','<cards>" + fieldList + "</cards>')");
                    // Check doc b+6 is pending at node b+2 for the main card's row b+3.
                    MobileTests.Exec("insert into AD_CHECKDOC(ID,WORKFLOW_XID,NEXTNODE_XID,DOCTYPE,DOCTABLENAME,DOCUMENTID,CREATEBYUSERNAME_XID,CHECKTICKET,ISPAUSED,DOCCREATETIME) values("
                        + (b + 6) + "," + b + "," + (b + 2) + ",'" + types[i].Name + "','" + types[i].Sheet.GetMainPartSheet().Card.Name + "'," + (b + 3) + ",100000001,'1','N',localtimestamp(0))");
                    // Admin's submission at the start node b+1; its title 本人提交 is what the check
                    // info assertion below looks for.
                    MobileTests.Exec("insert into AD_CHECKINFO(ID,SHEETPOINTER_XID,NODE_XID,APPROVEDUSER_XID,APPROVEDTIME,APPROVEDTITLE,CHECKRESULT,ISAPPROVED,ISUSING,CHECKTYPE) values(" + (b + 7) + "," + (b + 6) + "," + (b + 1) + ",100000001,localtimestamp(0),'本人提交','同意','N','N','0')");

                    // 手机SOAP(004)、api/Mobile(011)、企业微信(011)的单据详情：每张卡片按节点字段列出其行
                    string checkDoc = (b + 6).ToString();
                    string soap = new MobileService.MobileService().GetDocDetail(checkDoc, (b + 2).ToString(), true);
                    Assert.True(Code(soap) == "00", types[i].Name + "：" + soap);
                    R api = new MobileController().GetDocDetail(JObject.FromObject(new { CheckDocId = checkDoc, NodeId = (b + 2).ToString(), IsTodoList = "true" }));
                    Assert.True("S".Equals(api["Code"]), types[i].Name + "：" + api["Message"]);
                    foreach (PanPartSheets part in types[i].Sheet.PartSheets)
                    {
                        string id = (part.ParentPartSheet == null ? b + 3 : b + 4).ToString();
                        // Each card appears as a Rows block titled with the part name; the row
                        // headed by its ID field's description must show b+3 for the main card and
                        // b+4 for a child.
                        string path = "//Rows[ContentTitle='" + part.Name + "']/ContentBody/Row[ContentHead='" + part.Card.IdField.Description + "']/ContentValue";
                        Assert.Equal(id, Payload(soap, "DocContent").SelectSingleNode(path).InnerText);
                        Assert.Equal(id, Xml(((XmlElement)Xml((string)api["Result"]).DocumentElement).GetAttribute("DocContent")).SelectSingleNode(path).InnerText);
                    }
                    Assert.NotNull(Payload(soap, "CheckInfo").SelectSingleNode("//Row[CheckTitle='本人提交']"));
                    PageRecord record = (PageRecord)controller.GetPageRecord(JObject.FromObject(new { CheckDocId = checkDoc, IsTodoList = "Y" }))["data"];
                    // The page record holds the main row keyed by the main card's ID field name
                    // and one child entry for each part other than the main one.
                    Assert.Equal((b + 3).ToString(), record.PageDoc.main.list.First.Value[types[i].Sheet.GetMainPartSheet().Card.IdField.Name]);
                    Assert.Equal(types[i].Sheet.PartSheets.Length - 1, record.PageDoc.child.Count);
                }
            }
            finally
            {
                // The range covers twenty types of ten ids each; card rows are cleared by the same
                // range in every part's table.
                string ids = " between 992061000 and 992061199";
                foreach (string table in new[] { "AD_CHECKINFO", "AD_CHECKDOC", "CP_CONFIG", "AD_NODE", "AD_WORKFLOW" })
                {
                    MobileTests.Exec("delete from " + table + " where ID" + ids);
                }
                foreach (PanReceiptType type in types)
                {
                    foreach (PanPartSheets part in type.Sheet.PartSheets)
                    {
                        MobileTests.Exec("delete from " + part.Card.Name + " where ID" + ids);
                    }
                }
            }
        }

        [Fact]
        public void DocDetailShowsTheBudgetAppliedAndPaidByTheDocument()
        {
            WeChatWorkAuthController controller = WeChat();
            MobileTests.Request(Admin());
            try
            {
                // Check doc 992063011 over document 992063001.
                SubmittedDocuments(992063000, 1);
                MobileTests.Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMN) values(992063021,'MF科研项目')");
                MobileTests.Exec("insert into D_PARAMETER_LINE(ID,VALUENAME) values(992063022,'MF财政拨款')");
                // A budget of 1000 with frozen remainder 700, linked to the cost item and source
                // rows just inserted so the detail can show them by name.
                MobileTests.Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,YSDM,BUDGETAMOUNT,FROZENREMAIN,FCOSTSITEM_XID,BUDGETSOURCE_XID,ISCZZJ,FISCALBUDGETID) values(992063023,'YS-MF','DM-MF',1000,700,992063021,992063022,'Y','ZB-MF')");
                // The document's own application of 300 against that budget.
                MobileTests.Exec("insert into RATE_DOCBUDGETAPPLY(ID,BUDGETID_XID,APPLYAMOUNT,MAINDOCTABLENAME,MAINDOCID) values(992063024,992063023,300,'Rate_OtherApply',992063001)");
                // Fetches the detail of 992063011 at node 190000012 and returns the value under
                // the given section title and row head, or null when that row is absent.
                Func<string, string, string> soap = (title, head) =>
                {
                    string detail = new MobileService.MobileService().GetDocDetail("992063011", "190000012", true);
                    Assert.True(Code(detail) == "00", detail);
                    XmlNode value = Payload(detail, "DocContent").SelectSingleNode("//Rows[ContentTitle='" + title + "']/ContentBody/Row[ContentHead='" + head + "']/ContentValue");
                    return value == null ? null : value.InnerText;
                };
                // 单据自己的预算申请：预算编号与项目类别、资金来源按所用预算显示
                Assert.Equal(new[] { "YS-MF", "MF科研项目", "MF财政拨款", "300.00" }, new[] { "预算编号", "项目类别", "资金来源", "用款金额" }.Select(h => soap("预算申请信息", h)));

                // 用别的单据(借款申请)申请的预算支付：显示预算支付信息
                MobileTests.Exec("insert into RATE_DOCBUDGETAPPLY(ID,BUDGETID_XID,APPLYAMOUNT,MAINDOCTABLENAME,MAINDOCID) values(992063025,992063023,400,'BEFORE_BORROWMONEY',992063026)");
                MobileTests.Exec("insert into RATE_DOCBUDGETPAY(ID,DOCBUDGETAPPLYID_XID,PAYAMOUNT,ISPAYALL,PAYMAINDOCTABLENAME,PAYMAINDOCID) values(992063027,992063025,250,'N','Rate_OtherApply',992063001)");
                // The payment of 250 draws on a 400 application made by table BEFORE_BORROWMONEY.
                // Amounts show with two decimals, and 财政 and 指标文号 come from the budget's ISCZZJ
                // and FISCALBUDGETID.
                Assert.Equal(new[] { "YS-MF", "DM-MF", "400.00", "250.00", "MF科研项目", "Y", "ZB-MF" }, new[] { "预算编号", "预算代码", "事前申请金额", "本次报销金额", "项目类别", "财政", "指标文号" }.Select(h => soap("预算支付信息", h)));
                R api = new MobileController().GetDocDetail(JObject.FromObject(new { CheckDocId = "992063011", NodeId = "190000012", IsTodoList = "true" }));
                // api/Mobile must show the same payment section as the SOAP detail.
                Assert.Equal("YS-MF", Xml(((XmlElement)Xml((string)api["Result"]).DocumentElement).GetAttribute("DocContent")).SelectSingleNode("//Rows[ContentTitle='预算支付信息']/ContentBody/Row[ContentHead='预算编号']/ContentValue").InnerText);
                PageDocContent pay = ((PageRecord)controller.GetPageRecord(JObject.FromObject(new { CheckDocId = "992063011", IsTodoList = "Y" }))["data"]).PageDoc.Pay;
                // The WeChat page record exposes the payment under Pay, with the amount formatted
                // and the source by name.
                Assert.Equal(new[] { "YS-MF", "250.00", "MF财政拨款" }, new[] { pay.list.First.Value["budgetcode"], pay.list.First.Value["payamount"], pay.list.First.Value["budgetsource"] });
            }
            finally
            {
                // Children first: payment, applications, budget, then the lookup rows and the
                // documents.
                MobileTests.Exec("delete from RATE_DOCBUDGETPAY where ID=992063027");
                MobileTests.Exec("delete from RATE_DOCBUDGETAPPLY where ID in (992063024,992063025)");
                MobileTests.Exec("delete from RATE_BUDGETACCOUNT where ID=992063023");
                MobileTests.Exec("delete from D_PARAMETER_LINE where ID=992063022");
                MobileTests.Exec("delete from D_FINANCECOSTSITEM where ID=992063021");
                DeleteDocuments(992063000);
            }
        }
    }
}
