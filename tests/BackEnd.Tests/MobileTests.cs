/*
 * Runs the mobile approval SOAP service inside the test process by faking an ASP.NET request.
 * Request sets the app domain's virtual and physical paths, turns an optional session into a JWT
 * sent in the "token" header through TokenRequest, and installs a new HttpContext. It then puts
 * back the client configuration system so appSettings still resolve. Each test calls TestApp.Start
 * and Request before creating a MobileService, and the service's answers differ by whether that
 * token is present. Database tests seed rows with fixed high IDs through Exec and delete them in
 * finally blocks. Response pulls the Response element out of the XML envelopes the service
 * returns.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using AlveLix;
using Newtonsoft.Json.Linq;
using Spring.Context;
using Spring.Context.Support;
using VelnoNor.DAL;
using VelnoNor.FileManipuLation;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 移动审批SOAP服务（004，MobileService.MobileService）；多数需数据库
    /// </summary>
    [Collection("HttpContext")]
    public class MobileTests
    {
        /// <summary>请求：头 token 为登录令牌</summary>
        private class TokenRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// The encoded session, or null for a caller who is not logged in.
            /// </summary>
            private readonly string token;

            /// <summary>
            /// Application virtual path "/", physical path the test output directory, page
            /// MobileService.asmx, empty query string, and response output collected into a
            /// throwaway StringWriter.
            /// </summary>
            public TokenRequest(string token)
                : base("/", AppDomain.CurrentDomain.BaseDirectory, "MobileService.asmx", "", new StringWriter())
            {
                this.token = token;
            }

            /// <summary>
            /// A null token yields an empty header set, so a logged-out request has no token header
            /// at all rather than an empty one.
            /// </summary>
            public override string[][] GetUnknownRequestHeaders()
            {
                return token == null ? new string[0][] : new[] { new[] { "token", token } };
            }

            /// <summary>
            /// Maps virtual paths onto the test output directory: "~/MobileApp/CA/admin.pfx" loses
            /// its leading '~' and '/' and becomes AppRoot + "MobileApp/CA/admin.pfx"; a null path
            /// maps to AppRoot itself.
            /// </summary>
            public override string MapPath(string virtualPath)
            {
                return Path.Combine(AppRoot, (virtualPath ?? "").TrimStart('~', '/'));
            }
        }

        private static readonly object Sync = new object();

        /// <summary>
        /// Trailing '/' and '\\' are stripped and exactly one platform separator is added, so the
        /// root ends in a single separator however the base directory was written.
        /// </summary>
        private static readonly string AppRoot = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;

        /// <summary>以指定会话（null为未登录）建立当前请求</summary>
        internal static void Request(PanSession session)
        {
            // 测试进程中没有ASP.NET宿主：给出应用虚拟路径和物理路径，配置和MapPath才可用
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // The physical path must agree with AppRoot, which TokenRequest.MapPath also uses, so
            // both resolve files to the same place.
            AppDomain.CurrentDomain.SetData(".appPath", AppRoot);
            // The previous test's context is dropped before the token is encoded and the new
            // context is built.
            HttpContext.Current = null;
            // A null session gives a null token, which TokenRequest turns into a request without
            // the header.
            string token = session == null ? null : AlveLix.Encryption.JWTMethod.Encode(session);
            // The context is built only after the app paths are set, because it reads them.
            HttpContext.Current = new HttpContext(new TokenRequest(token));
            // Mono 建立 HttpContext 后改用 web.config 配置系统（此处无宿主，取不到 appSettings），恢复为程序配置文件
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // If the private field is not found on this runtime, nothing is swapped. The type-name
            // check means the swap only happens when creating the context installed the web
            // configuration system.
            if (configSystem != null && configSystem.GetValue(null).GetType().Name == "HttpConfigurationSystem")
            {
                // The true argument lets Activator call the non-public constructor of the internal
                // ClientConfigurationSystem type, which is then stored in the static field.
                configSystem.SetValue(null, Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
            }
        }

        /// <summary>
        /// User id and role id are both 100000001, the value the database tests use for creator,
        /// recipient, pusher and approver columns, so seeded rows belong to this session.
        /// </summary>
        internal static PanSession Admin()
        {
            PanSession session = new PanSession("admin", "100000001", "管理员", "admin", "100000001", "系统管理员", "127.0.0.1", DateTime.Now);
            session.RoleList.Add(new RoleClass { RoleId = "100000001", RoleCode = "admin", RoleName = "系统管理员" });
            return session;
        }

        /// <summary>
        /// Runs one SQL text statement through a new RunServerFunctionClass with an anonymous
        /// session; the tests use it to seed rows and clean them up.
        /// </summary>
        internal static void Exec(string sql)
        {
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            run.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql);
        }

        /// <summary>
        /// Takes the Response element that is a direct child of the root. If it is absent this
        /// returns null, and the callers' GetAttribute then throws NullReferenceException.
        /// </summary>
        private static XmlElement Response(string wrapped)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(wrapped);
            return (XmlElement)doc.DocumentElement.SelectSingleNode("Response");
        }

        [Fact]
        public void DownoadCAReturnsTheUsersCertificateOnlyWhenLoggedIn()
        {
            TestApp.Start();
            // Certificates are looked up as <user>.pfx under MobileApp/CA in the output directory.
            string dir = AppDomain.CurrentDomain.BaseDirectory + "MobileApp/CA/";
            Directory.CreateDirectory(dir);
            // The bytes are only compared back, never parsed, so any content works.
            byte[] pfx = { 0x30, 0x82, 0x01, 0x02 };
            File.WriteAllBytes(Path.Combine(dir, "admin.pfx"), pfx);
            File.WriteAllBytes(Path.Combine(dir, "mobile_u1.pfx"), pfx);

            Request(Admin());
            // A logged-in user gets their own certificate back byte for byte.
            Assert.Equal(pfx, new MobileService.MobileService().DownoadCA("admin"));
            // 别人的证书（私钥）不给
            Assert.Null(new MobileService.MobileService().DownoadCA("mobile_u1"));
            // A user without a file gets null, the same answer as for another user's certificate.
            Assert.Null(new MobileService.MobileService().DownoadCA("mobile_nobody"));

            // With no token the call does not return null. It returns the refusal envelope as
            // ASCII bytes, with the same "01" code the list methods use.
            Request(null);
            string refused = System.Text.Encoding.ASCII.GetString(new MobileService.MobileService().DownoadCA("admin"));
            Assert.Equal("01", Response(refused).GetAttribute("Code"));
        }

        [Fact]
        public void EncryptedParameterMethodDecryptsItsJson()
        {
            TestApp.Start();
            Request(Admin());
            // The _E variant takes its JSON parameter DES-encrypted with the same helper the
            // service decrypts with.
            string data = StringDesEncryptDecrypt.DesEncrypt("{\"type\":\"ExcludeDocType\"}");
            string result = new MobileService.MobileService().GetGlobalVar_E(data);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            Assert.Equal("00", Response(result).GetAttribute("Code"));
            // The empty result is a literal "<Table></Table>" string held in the GetGlobalVar
            // attribute of NewDataSet, not child elements.
            Assert.Equal("<Table></Table>", ((XmlElement)doc.DocumentElement.SelectSingleNode("NewDataSet")).GetAttribute("GetGlobalVar"));
        }

        [Fact]
        public void LoginRegistersTheDeviceAndReturnsAToken()
        {
            TestApp.Start();
            Request(null);
            // A new device number on each run keeps registrations from colliding, and lets the
            // finally block delete exactly this run's row.
            string emNo = "mobile-test-" + Guid.NewGuid().ToString("N");
            try
            {
                // 应答是未闭合的 <Response …> 开始标签，按属性文本判断
                string answer = new MobileService.MobileService().LoginNewApp("admin", "123456", emNo, "Android");
                // 未配置 IsAppLoginAutoAudit=Y 时新设备待审核(03)，否则直接登录(00)并返回令牌
                bool autoAudit = (ConfigurationManager.AppSettings["IsAppLoginAutoAudit"] ?? "N") == "Y";
                Assert.Contains("CheckCode=\"" + (autoAudit ? "00" : "03") + "\"", answer);
                Assert.Equal(autoAudit, answer.Contains("Token=\""));

                // The same device with a wrong password is rejected with CheckCode 01.
                Assert.Contains("CheckCode=\"01\"", new MobileService.MobileService().LoginNewApp("admin", "wrong", emNo, "Android"));
            }
            finally
            {
                // Removes the AD_AppLoginCheck row the first login created for this device.
                Exec("delete from AD_AppLoginCheck where EmNo='" + emNo + "'");
            }
        }

        [Fact]
        public void SearchUserListFindsVisibleUsersByName()
        {
            TestApp.Start();
            Request(Admin());
            string result = new MobileService.MobileService().SearchUserList("管理");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            // UserList holds a JSON array as element text; each entry carries the user code under
            // "id".
            JArray users = JArray.Parse(doc.DocumentElement.SelectSingleNode("UserList").InnerText);
            Assert.Contains(users, u => (string)u["id"] == "admin");
        }

        [Fact]
        public void ToDoListCountCountsDocumentsAddressedToMe()
        {
            TestApp.Start();
            Request(Admin());
            try
            {
                // The configuration row joins workflow 990100011 to node 990100021. The document
                // uses that same pair as its workflow and next node, and the check user row sends
                // it to user 100000001, the admin session.
                Exec("insert into CP_CONFIG(ID,WORKFLOWCODE_XID,NODECODE_XID) values(990100001,990100011,990100021)");
                Exec("insert into AD_CHECKDOC(ID,WORKFLOW_XID,NEXTNODE_XID,DOCTYPE,DOCUMENTID,CREATEBYUSERNAME_XID) values(990100031,990100011,990100021,'移动测试单',1,100000001)");
                Exec("insert into AD_CHECKUSER(ID,CHECKDOCID_XID,TOUSER_XID) values(990100041,990100031,100000001)");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(new MobileService.MobileService().GetToDoListCount());
                int count = int.Parse(((XmlElement)doc.DocumentElement.SelectSingleNode("NewDataSet")).GetAttribute("MobileToDoListCount"));
                // At least one, not exactly one, because the database may already hold other
                // pending documents for admin.
                Assert.True(count >= 1);
            }
            finally
            {
                // Deleted in reverse insert order, recipient first, then document, then
                // configuration.
                Exec("delete from AD_CHECKUSER where ID=990100041");
                Exec("delete from AD_CHECKDOC where ID=990100031");
                Exec("delete from CP_CONFIG where ID=990100001");
            }
        }

        [Fact]
        public void AppVersionComesFromTheConfigFile()
        {
            TestApp.Start();
            string dir = Path.Combine(AppRoot, "MobileApp", "Config");
            Directory.CreateDirectory(dir);
            // The service reads this file; the path and version asserted below come straight from
            // it.
            File.WriteAllText(Path.Combine(dir, "AppVersion.xml"), "<APP><Path>MobileApp/app.apk</Path><Version>2.3.4</Version></APP>");
            // No token is set: the version is available to callers who are not logged in.
            Request(null);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(new MobileService.MobileService().GetAppVersion());
            XmlElement version = (XmlElement)doc.DocumentElement.SelectSingleNode("NewDataSet");
            Assert.Equal("MobileApp/app.apk", version.GetAttribute("Path"));
            Assert.Equal("2.3.4", version.GetAttribute("Version"));
        }

        [Fact]
        public void ListsRefuseCallersWithoutToken()
        {
            TestApp.Start();
            Request(null);
            string result = new MobileService.MobileService().GetToDoListCount();
            Assert.Equal("01", Response(result).GetAttribute("Code"));
            // The DetailMessage is the login-timeout text the service gives when the token header
            // is missing.
            Assert.Equal("登录超时", Response(result).GetAttribute("DetailMessage"));
        }

        [Fact]
        public void ModifyPasswordRefusesAWrongOldPassword()
        {
            TestApp.Start();
            Request(Admin());
            // A refusal comes back as a pipe-separated string, and only its first field is checked
            // here.
            Assert.StartsWith("fasle|", new MobileService.MobileService().ModifyPassword("not-the-password", "654321"));
        }

        [Fact]
        public void MessageInfoShowsMyUnpushedMessage()
        {
            TestApp.Start();
            Request(Admin());
            try
            {
                // A push log row addressed to admin with push time now; its ID is passed to
                // GetMessageInfo as text.
                Exec("insert into APP_PUSHLOG(ID,PUSHTITLE,CONTENT,PUSHUSERCODE_XID,PUSHTIME) values(990100101,'移动测试消息','内容',100000001,localtimestamp(0))");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(new MobileService.MobileService().GetMessageInfo("990100101"));
                XmlElement msg = (XmlElement)doc.DocumentElement.SelectSingleNode("NewDataSet/MsgData");
                Assert.Equal("移动测试消息", msg.GetAttribute("msgTitle"));
            }
            finally
            {
                Exec("delete from APP_PUSHLOG where ID=990100101");
            }
        }

        [Fact]
        public void MessageListPagesMyMessagesNewestFirst()
        {
            TestApp.Start();
            Request(Admin());
            try
            {
                // The older message is pushed a day before now, the newer one a day after.
                // Newest-first ordering therefore puts the newer one first.
                Exec("insert into APP_PUSHLOG(ID,PUSHTITLE,CONTENT,PUSHUSERCODE_XID,PUSHTIME) values(990100601,'移动旧消息','内容1',100000001,localtimestamp(0)-interval '1 day')");
                Exec("insert into APP_PUSHLOG(ID,PUSHTITLE,CONTENT,PUSHUSERCODE_XID,PUSHTIME) values(990100602,'移动新消息','内容2',100000001,localtimestamp(0)+interval '1 day')");
                XmlDocument doc = new XmlDocument();
                // With one row per page the two seeded messages alone make at least two pages, and
                // only the newer message appears in the first page's content.
                doc.LoadXml(new MobileService.MobileService().GetMessageList(1, 1));
                XmlElement rows = (XmlElement)doc.DocumentElement.SelectSingleNode("MsgRows");
                Assert.True(int.Parse(rows.GetAttribute("pageCount")) >= 2);
                Assert.Contains("移动新消息", rows.GetAttribute("content"));
                Assert.DoesNotContain("移动旧消息", rows.GetAttribute("content"));
            }
            finally
            {
                Exec("delete from APP_PUSHLOG where ID in (990100601,990100602)");
            }
        }

        [Fact]
        public void DoneListCountCountsDocumentsIApprovedSinceTheDate()
        {
            TestApp.Start();
            Request(Admin());
            try
            {
                Exec("insert into CP_CONFIG(ID,WORKFLOWCODE_XID,NODECODE_XID) values(990100201,990100211,990100221)");
                Exec("insert into AD_CHECKDOC(ID,WORKFLOW_XID,NEXTNODE_XID,DOCTYPE,DOCUMENTID,CREATEBYUSERNAME_XID) values(990100231,990100211,990100221,'移动测试单',1,100000001)");
                Exec("insert into AD_CHECKINFO(ID,SHEETPOINTER_XID,APPROVEDUSER_XID,APPROVEDTIME,ISAPPROVED) values(990100241,990100231,100000001,localtimestamp(0),'Y')");
                // Reads the count from the first attribute of the root's first child. With the
                // approval stamped now, a start date of today counts it (≥1) and tomorrow gives 0.
                Func<string, int> count = from =>
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(new MobileService.MobileService().GetDoneListCount(from));
                    return int.Parse(((XmlElement)doc.DocumentElement.FirstChild).Attributes[0].Value);
                };
                Assert.True(count(DateTime.Now.ToString("yyyy-MM-dd")) >= 1);
                Assert.Equal(0, count(DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")));
            }
            finally
            {
                Exec("delete from AD_CHECKINFO where ID=990100241");
                Exec("delete from AD_CHECKDOC where ID=990100231");
                Exec("delete from CP_CONFIG where ID=990100201");
            }
        }

        [Fact]
        public void MyDocListOfAnEmptyDocTypeIsAnEmptyTable()
        {
            TestApp.Start();
            Request(Admin());
            // An empty filter with a document type that has no rows still succeeds with Code "00".
            string result = new MobileService.MobileService().GetMyDocList(1, 10, "", "没有的单据");
            Assert.Equal("00", Response(result).GetAttribute("Code"));
        }

        [Fact]
        public void MyAssetCheckTasksAreTheLoggedInUsers()
        {
            TestApp.Start();
            Request(Admin());
            try
            {
                // Bill prefix "PD" and code "0001" form the expected BillCode "PD0001".
                Exec("insert into RATE_ASSETCHECKPLAN(ID,BILLPREFIX,BILLCODE) values(990100301,'PD','0001')");
                // The class plan hangs under plan 990100301 with admin as the responsible person,
                // which is what makes it the logged-in user's task.
                Exec("insert into RATE_ASSETCLASSCHECKPLAN(ID,SHEETPOINTER_XID,RESPONSABLEPERSON_XID,RANGECODE,CHECKRANGE,CHECKNUMBER) values(990100311,990100301,100000001,'01','办公设备',3)");
                // The task row's PLANID points at the class plan 990100311; that is the PlanID
                // expected in the result.
                Exec("insert into RATE_ASSETCHECKPLANACC(ID,PLANID,CHECKTYPE,ISEND) values(990100321,990100311,'AP001','N')");
                JObject result = JObject.Parse(new MobileService.MobileService().GetMyAssetCheckTask());
                // Success comes as the string "Y" in a JSON object, not as an XML envelope.
                Assert.Equal("Y", (string)result["Success"]);
                // 列名大小写随数据库（Oracle为大写）
                Assert.Contains(result["Result"], t => (string)((JObject)t).GetValue("PlanID", StringComparison.OrdinalIgnoreCase) == "990100311"
                    && (string)((JObject)t).GetValue("BillCode", StringComparison.OrdinalIgnoreCase) == "PD0001");
            }
            finally
            {
                Exec("delete from RATE_ASSETCHECKPLANACC where ID=990100321");
                Exec("delete from RATE_ASSETCLASSCHECKPLAN where ID=990100311");
                Exec("delete from RATE_ASSETCHECKPLAN where ID=990100301");
            }
        }

        [Fact]
        public void NoticeListShowsNoticesPublishedToAll()
        {
            TestApp.Start();
            Request(Admin());
            try
            {
                // The keyword passed below is a prefix of this theme, and the notice type "tz"
                // matches the requested type.
                Exec("insert into AD_NOTICE(ID,THEME,NOTICE,NOTICETYPE) values(990100401,'移动测试通知','内容','tz')");
                // TOALLUSER 'Y' publishes the notice to every user without naming a department.
                Exec("insert into AD_NOTICEPUBLISH(ID,SHEETPOINTER_XID,TOALLUSER) values(990100411,990100401,'Y')");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(new MobileService.MobileService().GetMyNoticeList("tz", "移动测试", 1, 15));
                JObject list = JObject.Parse(doc.DocumentElement.SelectSingleNode("List").InnerText);
                // Exactly one record, because the keyword only matches the seeded theme.
                Assert.Equal(1, (int)list["recordCount"]);
                Assert.Equal("移动测试通知", (string)list["dataList"][0]["theme"]);
            }
            finally
            {
                Exec("delete from AD_NOTICEPUBLISH where ID=990100411");
                Exec("delete from AD_NOTICE where ID=990100401");
            }
        }

        [Fact]
        public void NoticeListShowsNoticesPublishedToMyCompany()
        {
            TestApp.Start();
            Request(Admin());
            try
            {
                // admin 属部门 100000002，其上级(公司) 100000001
                Exec("insert into AD_NOTICE(ID,THEME,NOTICE,NOTICETYPE) values(990100421,'移动公司通知','内容','tz')");
                // TOALLUSER is 'N' and the target is unit 100000001, the parent of admin's
                // department, so the notice must reach admin through that parent.
                Exec("insert into AD_NOTICEPUBLISH(ID,SHEETPOINTER_XID,TOALLUSER,TO_DEPARTNAME_XID) values(990100431,990100421,'N',100000001)");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(new MobileService.MobileService().GetMyNoticeList("tz", "移动公司", 1, 15));
                Assert.Equal(1, (int)JObject.Parse(doc.DocumentElement.SelectSingleNode("List").InnerText)["recordCount"]);
            }
            finally
            {
                Exec("delete from AD_NOTICEPUBLISH where ID=990100431");
                Exec("delete from AD_NOTICE where ID=990100421");
            }
        }

        [Fact]
        public void AttachmentUploadedAsBase64CanBeDownloadedAndDeleted()
        {
            TestApp.Start();
            // The file is written only when missing, so it never overrides an existing
            // configuration. It sets AttacherByte true and AttacherByteInExtraDB false.
            if (!File.Exists(VelnoNor.Utils.AppConfigUtil.ConfigFile))
            {
                File.WriteAllText(VelnoNor.Utils.AppConfigUtil.ConfigFile, "<AppConfig><AttacheManager><AttacherByte>true</AttacherByte><AttacherByteInExtraDB>false</AttacherByteInExtraDB></AttacheManager></AppConfig>");
            }
            if (string.IsNullOrEmpty(PanEnvironment.UploadsPath))
            {
                // The uploads path falls back to a temp folder only when none is configured.
                PanEnvironment.UploadsPath = Path.Combine(Path.GetTempPath(), "uploads");
            }
            Request(Admin());
            MobileService.MobileService ws = new MobileService.MobileService();
            // A data URL: media-type prefix, then the base64 of the UTF-8 text, which the download
            // below must return unchanged.
            string fileData = "data:text/plain;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("移动附件"));
            // The attachment is attached to record 100000001 of D_USER.
            string uploaded = ws.UploadAttacherBase64("D_USER", 100000001m, 0m, "mobile-test.txt", fileData);
            Assert.Equal("00", Response(uploaded).GetAttribute("Code"));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(uploaded);
            // The new attachment's ID is read from the AttacherID attribute of NewDataSet and used
            // for both the download and the delete.
            decimal id = decimal.Parse(((XmlElement)doc.DocumentElement.SelectSingleNode("NewDataSet")).GetAttribute("AttacherID"));
            try
            {
                Assert.Equal("移动附件", System.Text.Encoding.UTF8.GetString(ws.GetAttachForApp(id.ToString())));
            }
            finally
            {
                // The delete is in finally so the uploaded attachment is removed even when the
                // download check fails; its own Code must also be "00".
                Assert.Equal("00", Response(ws.DeleteAttacher(id, true)).GetAttribute("Code"));
            }
        }

        [Fact]
        public void AssetCheckResultUploadUpdatesItems()
        {
            TestApp.Start();
            Request(Admin());
            try
            {
                // One unfinished task for plan 990100511 with a single item still unchecked; both
                // flags should turn to "Y".
                Exec("insert into RATE_ASSETCHECKPLANACC(ID,PLANID,CHECKTYPE,ISEND) values(990100501,990100511,'AP001','N')");
                Exec("insert into RATE_ASSETCHECKPLANACCL(ID,PLANID,ISCHECKED) values(990100521,990100511,'N')");
                MobileService.MobileService ws = new MobileService.MobileService();
                // The JSON marks item 990100521 checked and the plan ended, and the upload reports
                // success as true.
                Assert.True(ws.UploadAssetCheckTaskInventory("{\"mainPlanID\":990100500,\"planID\":990100511,\"checkType\":\"AP001\",\"isEnd\":\"Y\"," +
                    "\"checkList\":[{\"id\":990100521,\"isChecked\":\"Y\",\"isSuccessful\":\"Y\",\"checkTime\":\"2026-01-02 03:04:05\"}]}"));
                // The flags are read back through a new anonymous session, straight from the
                // tables.
                RunServerFunctionClass run = new RunServerFunctionClass();
                run.CreateAnonymousSession();
                Assert.Equal("Y", run.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select ISCHECKED from RATE_ASSETCHECKPLANACCL where ID=990100521"));
                Assert.Equal("Y", run.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select ISEND from RATE_ASSETCHECKPLANACC where ID=990100501"));
            }
            finally
            {
                Exec("delete from RATE_ASSETCHECKPLANACCL where ID=990100521");
                Exec("delete from RATE_ASSETCHECKPLANACC where ID=990100501");
            }
        }
    }
}
