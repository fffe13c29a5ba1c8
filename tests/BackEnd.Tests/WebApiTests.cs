/*
 * Exercises the Web API back end: route and filter registration, RSA parameter decryption, login
 * settings and tokens, licence checks on session values, report header layout, SQL-defined
 * reports, workflow submit and drive, budget and travel statistics, and master-data department
 * creation. Pure tests call the classes directly. Database tests call TestApp.Start, set the
 * request session through MobileTests.Request, insert rows with fixed high IDs, and delete them in
 * finally in reverse dependency order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using AlveLix;
using Newtonsoft.Json.Linq;
using VelnoNor;
using VelnoNor.Config;
using VelnoNor.Controllers;
using VelnoNor.Models.ZSReport;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Web API 2 后端（010）：启动配置、参数解密、登录设置、报表表头合并单元格
    /// </summary>
    public class WebApiTests
    {
        /// <summary>前台加密参数用的密钥对（私钥在测试配置 appSettings RSAPrivateKey 中）</summary>
        private static readonly RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider();

        /// <summary>
        /// Loads the private key once for every test in the class. Encrypting with it uses its
        /// public half, the same key pair the filter decrypts with.
        /// </summary>
        static WebApiTests()
        {
            Rsa.FromXmlString(ConfigurationManager.AppSettings["RSAPrivateKey"]);
        }

        [Fact]
        public void RegisterMapsActionRouteAndAddsTheFolderFilters()
        {
            HttpConfiguration config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // EnsureInitialized completes the configuration so the routes and global filters added
            // by Register can be read back.
            config.EnsureInitialized();

            Assert.Contains(config.Routes, r => r.RouteTemplate == "api/{controller}/{action}");
            List<Type> filters = config.Filters.Select(f => f.Instance.GetType()).ToList();
            Assert.Contains(typeof(WebApiExceptionFilterAttribute), filters);
            Assert.Contains(typeof(WebApiAuthorizationFilterAttribute), filters);
            Assert.Contains(typeof(ActionExecutFilter), filters);
        }

        [Fact]
        public void DecryptoParamRestoresTheRsaEncryptedParameters()
        {
            // 前台：参数 JSON 按 117 字节分段用公钥加密，密文拼接后 base64，以 {"data":密文} 提交
            string json = "{\"reportID\":12,\"condition\":\"" + new string('x', 200) + "\",\"name\":\"报表\"}";
            byte[] plain = Encoding.UTF8.GetBytes(json);
            MemoryStream cipher = new MemoryStream();
            // Mirrors the front end's chunking with PKCS#1 v1.5 padding (false = not OAEP). 117 is
            // 128 − 11, the largest chunk that fits one block of a 1024-bit key. The 246-byte JSON
            // here, with 200 x's and 6 UTF-8 bytes for the Chinese name, splits at offsets 0, 117
            // and 234 into chunks of 117, 117 and 12 bytes. That gives three cipher blocks,
            // concatenated before base64.
            for (int i = 0; i < plain.Length; i += 117)
            {
                byte[] block = Rsa.Encrypt(plain.Skip(i).Take(117).ToArray(), false);
                cipher.Write(block, 0, block.Length);
            }
            HttpActionContext context = new HttpActionContext();
            context.ActionArguments["p"] = new JObject(new JProperty("data", Convert.ToBase64String(cipher.ToArray())));

            new DecryptoParamAttribute().OnActionExecuting(context);

            JObject p = (JObject)context.ActionArguments["p"];
            Assert.Equal(12, (int)p["reportID"]);
            Assert.Equal("报表", (string)p["name"]);
            Assert.Equal(200, ((string)p["condition"]).Length);

            // 不能解密的参数：过滤器报错，控制器内 DecryptoParam(p, false) 原样返回；未加密的参数原样通过
            JObject bad = new JObject(new JProperty("data", Convert.ToBase64String(new byte[128])));
            context.ActionArguments["p"] = bad;
            // A block that does not decrypt makes the filter throw a plain Exception with the
            // fixed message.
            Exception ex = Assert.Throws<Exception>(() => new DecryptoParamAttribute().OnActionExecuting(context));
            Assert.Equal("参数解密失败", ex.Message);
            // With false, Decrypto hands back the same undecryptable object instead of throwing.
            // With true, a parameter that has no data field passes through as the same instance.
            Assert.Same(bad, DecryptoParamAttribute.Decrypto(bad, false));
            JObject open = new JObject(new JProperty("reportID", 3));
            Assert.Same(open, DecryptoParamAttribute.Decrypto(open, true));
        }

        [Fact]
        public void DefaultSettingAnswersTheLoginPageSettings()
        {
            R r = new LoginController().getDefaultSetting();

            Assert.Equal("S", r["Code"]);
            System.Collections.Hashtable ht = (System.Collections.Hashtable)r["Result"];
            // These values are expected from the test configuration: registration off, encryption
            // on, and the local service base URL.
            Assert.Equal(false, ht["nengzhuce"]);
            Assert.Equal(true, ht["bEncrypt"]);
            Assert.Equal("http://127.0.0.1:8080/", ht["serviceBaseUrl"]);
        }

        [Fact]
        public void ReportHeaderCellsSpanTheirLeafColumns()
        {
            // Two root headers, 金额 (amount) and 备注 (memo). Amount has children 申请 (apply) and 支付
            // (pay). The children are listed out of order (ID 4 before ID 3) so the result shows
            // they are ordered by SortOrder, not by list position.
            List<ZSReportHeadColumn> heads = new List<ZSReportHeadColumn>
            {
                new ZSReportHeadColumn { ID = "1", ParentID = "0", SortOrder = 1, HeadName = "金额", ReportColumnName = "" },
                new ZSReportHeadColumn { ID = "2", ParentID = "0", SortOrder = 2, HeadName = "备注", ReportColumnName = "memo" },
                new ZSReportHeadColumn { ID = "4", ParentID = "1", SortOrder = 2, HeadName = "支付", ReportColumnName = "pay" },
                new ZSReportHeadColumn { ID = "3", ParentID = "1", SortOrder = 1, HeadName = "申请", ReportColumnName = "apply" },
            };

            List<string> leafHeads;
            int maxLevel;
            List<ZSReportHeadCellInfo> cells = VelnoNor.Service.ZSReport.CalcZSReportHeadCellInfo(heads, out leafHeads, out maxLevel);

            // Leaf columns are read depth-first in sort order: apply and pay under amount, then
            // the root leaf memo. The deepest chain, amount → apply, gives 2 levels.
            Assert.Equal(new[] { "apply", "pay", "memo" }, leafHeads);
            Assert.Equal(2, maxLevel);
            ZSReportHeadCellInfo amount = cells.Single(c => c.ID == "1");
            // Amount sits at row 0, column 0. It spans one row and the two leaf columns under it.
            Assert.Equal(new[] { 0, 0, 1, 2 }, new[] { amount.RowIdx, amount.ColIdx, amount.RowSpan, amount.ColSpan });
            ZSReportHeadCellInfo memo = cells.Single(c => c.ID == "2");
            // Memo is a leaf on the top row, so it starts at column 2 after amount's two columns
            // and spans both header rows down to maxLevel.
            Assert.Equal(new[] { 0, 2, 2, 1 }, new[] { memo.RowIdx, memo.ColIdx, memo.RowSpan, memo.ColSpan });
            ZSReportHeadCellInfo pay = cells.Single(c => c.ID == "4");
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { pay.RowIdx, pay.ColIdx, pay.RowSpan, pay.ColSpan });
            // The cell's HeadText is the leaf's ReportColumnName ("pay"), not its display name.
            Assert.Equal("pay", pay.HeadInfo.HeadText);
        }

        [Fact]
        public void LoginGivesATokenOnlyForTheRightPassword()
        {
            TestApp.Start();
            // Login runs with a request context but no session.
            MobileTests.Request(null);
            R ok = new LoginController().Login(JObject.Parse("{\"account\":\"admin\",\"password\":\"123456\"}"));
            Assert.Equal("S", ok["Code"]);
            // A successful login returns a JWT that decodes back into a PanSession. The wrong
            // password gives code "E".
            Assert.NotNull(AlveLix.Encryption.JWTMethod.Decode<PanSession>((string)ok["token"], out string message));
            Assert.Equal("E", new LoginController().Login(JObject.Parse("{\"account\":\"admin\",\"password\":\"bad\"}"))["Code"]);
        }

        [Fact]
        public void SessionValuesAreRefusedWithoutLicenceInformation()
        {
            TestApp.Start();
            MobileTests.Request(null);
            string token = (string)new LoginController().Login(JObject.Parse("{\"account\":\"admin\",\"password\":\"123456\"}"))["token"];
            // The decoded token becomes the request session. GetSessionValue is then expected to
            // throw the incomplete-licence message.
            MobileTests.Request(AlveLix.Encryption.JWTMethod.Decode<PanSession>(token, out string message));
            PanEnvironment.DefaultPassword = "123456";
            Exception ex = Assert.ThrowsAny<Exception>(() => new MainPageController().GetSessionValue());
            Assert.Equal("授权信息不完整，请联系管理员！", ex.Message);
        }

        [Fact]
        public void ReportDefinedBySqlListsTheRowsOfItsDataSource()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            // A GUID makes the report name unique, so the following select by name finds exactly
            // this report's row.
            string name = "测试报表" + Guid.NewGuid().ToString("N");
            Assert.Equal(true, new ZSReportController().Save_ZS_Report(JObject.FromObject(new { ID = 0, GUID = "", Name = name, Description = "", IsValid = 1, CategoryID = 0, reportType = "", windows = "" }))["success"]);
            // The ID is read outside try. If the save or lookup fails, there is nothing for
            // finally to delete.
            System.Data.DataTable list = new VelnoNor.Service.RunServerFunctionClass(System.Web.HttpContext.Current).DBFunction.DataSetCreate(System.Data.CommandType.Text, "select id from zs_report where name='" + name + "'").Tables[0];
            string id = list.Rows[0][0].ToString();
            try
            {
                Assert.Equal(true, new ZSReportController().SaveDataSource(JObject.FromObject(new { DataSourceType = 1, SQLString = "select code, name from d_user where code='admin'", ReportID = int.Parse(id) }))["success"]);
                R data = new ZSReportController().GetReportDataTable(JObject.FromObject(new { ReportId = id, condition = "", dataSourceParams = new { } }));
                var rows = (List<System.Collections.Specialized.HybridDictionary>)data["Result"];
                // DataSourceType 1 means the SQL string is the data source. The single admin row
                // comes back with its column keyed as "NAME", holding 管理员.
                Assert.Equal("管理员", rows.Single()["NAME"]);
            }
            finally
            {
                new ZSReportController().DeleteReport(JObject.FromObject(new { reportIDList = id }));
            }
        }

        [Fact]
        public void SubmittedDocumentWaitsForTheNodeApproverUntilDriven()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            admin.OrgId = "100000002";
            admin.CompanyId = "100000001";
            MobileTests.Request(admin);
            try
            {
                // Builds a three-node workflow for 其他申请: Start N1 → Normal N2 → End N3. The two
                // conditions are empty, and admin (100000001) is N2's only approver. The check
                // document 990300061 starts at N1.
                MobileTests.Exec("insert into ad_workflow(id,code,name,doctypename,isactive,issubworkflow,notusing,organization_xid) values (990300001,'WFT','测试流程','其他申请','Y','N','N',100000001)");
                MobileTests.Exec("insert into ad_node(id,sheetpointer_xid,nodecode,nodename,nodetype,ticketqty) values (990300011,990300001,'N1','提交','Start',0),(990300012,990300001,'N2','审批','Normal',0),(990300013,990300001,'N3','结束','End',0)");
                MobileTests.Exec("insert into ad_condition(id,sheetpointer_xid,nodefrom_xid,nodeto_xid,conditionpim) values (990300021,990300001,990300011,990300012,''),(990300022,990300001,990300012,990300013,'')");
                MobileTests.Exec("insert into ad_nodeuser(id,sheetpointer_xid,username_xid) values (990300031,990300012,100000001)");
                MobileTests.Exec("insert into rate_otherapply(id,billcode) values (990300041,'QT-T1')");
                MobileTests.Exec("insert into zs_ext_doc_fcontrast(id,doctype) values (990300051,'其他申请')");
                MobileTests.Exec("insert into ad_checkdoc(id,doctype,workflow_xid,nextnode_xid,documentid,createbyusername_xid,checkticket,ispaused,doctablename,doccreatetime,lastchecktime) values (990300061,'其他申请',990300001,990300011,990300041,100000001,'1','N','Rate_OtherApply',localtimestamp(0),localtimestamp(0))");

                // Submitting moves the document to N2. Admin's waiting list for Rate_OtherApply
                // must then show it at node 990300012.
                R submitted = new WorkFlowController().SubmitDocument(JObject.FromObject(new { CheckDocId = "990300061", AssignUsers = "" }));
                Assert.Equal(true, ((Dictionary<string, object>)submitted["Result"])["Succeed"]);
                Hashtable waiting = new MainPageController().GetMyWaiting(JObject.FromObject(new { table = "Rate_OtherApply" }));
                Assert.Contains((List<Hashtable>)waiting["data"], d => (string)d["id"] == "990300061" && (string)d["nodeid"] == "990300012");

                // Driving with 同意 (agree) and no target node takes the document past N2.
                R driven = new WorkFlowController().DriveDocument(JObject.FromObject(new { CheckDocId = "990300061", CheckInfo = "同意", AssignUsers = "", CaInfo = "", TargetNodeID = "" }));
                Assert.Equal(true, ((Dictionary<string, object>)driven["Result"])["Succeed"]);
                List<System.Collections.Specialized.HybridDictionary> history = new WorkFlowController().GetCheckInfo(JObject.FromObject(new { CheckDocID = "990300061" }));
                // The check history lists 制单 then 审批. After the drive, the document must leave
                // admin's waiting list.
                Assert.Equal(new[] { "制单", "审批" }, history.Select(h => (string)h["NodeName"]));
                Assert.DoesNotContain((List<Hashtable>)new MainPageController().GetMyWaiting(JObject.FromObject(new { table = "Rate_OtherApply" }))["data"], d => (string)d["id"] == "990300061");
            }
            finally
            {
                // Rows the workflow calls write (doc data, check info, check users) are deleted
                // first. The workflow definition is deleted last, conditions and nodes before the
                // workflow itself.
                MobileTests.Exec("delete from zs_ext_docdata where checkdocid=990300061");
                MobileTests.Exec("delete from ad_checkinfo where sheetpointer_xid=990300061");
                MobileTests.Exec("delete from ad_checkuser where checkdocid_xid=990300061");
                MobileTests.Exec("delete from ad_checkdoc where id=990300061");
                MobileTests.Exec("delete from zs_ext_doc_fcontrast where id=990300051");
                MobileTests.Exec("delete from rate_otherapply where id=990300041");
                MobileTests.Exec("delete from ad_nodeuser where id=990300031");
                MobileTests.Exec("delete from ad_condition where sheetpointer_xid=990300001");
                MobileTests.Exec("delete from ad_node where sheetpointer_xid=990300001");
                MobileTests.Exec("delete from ad_workflow where id=990300001");
            }
        }

        [Fact]
        public void BudgetStatisticsSumTheBudgetLinesAndMonthlyApplications()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            // The parameter line uses the current year as four digits, so the yearly statistics
            // pick up these rows.
            string year = DateTime.Now.Year.ToString("D4");
            try
            {
                MobileTests.Exec("insert into d_parameter(id,parametercode,parametername) values (990400001,'R_Annual','年度')");
                MobileTests.Exec("insert into d_parameter_line(id,sheetpointer_xid,valuecode,valuename,isinvalid) values (990400011,990400001,'" + year + "','" + year + "','N')");
                MobileTests.Exec("insert into d_financecostsitem(id,annual_xid,comname_xid,fcostsitemc,fcostsitemn) values (990400021,990400011,100000001,'T01','测试经费')");
                MobileTests.Exec("insert into d_financecostsiteml(id,sheetpointer_xid,fcostsitemlc,fcostsitemln) values (990400031,990400021,'T0101','测试项目')");
                MobileTests.Exec("insert into d_financeaccount(id,code,name) values (990400035,'T302','测试科目')");
                // The budget line holds 12000. The one application line below takes 3000 of it,
                // dated the 5th of March.
                MobileTests.Exec("insert into rate_budgetaccount(id,annual_xid,comcode_xid,fcostsiteml_xid,financeaccount_xid,budgetamount,budgetremain,frozenamount,frozenremain,isusedamount,isusedremain) values (990400041,990400011,100000001,990400031,990400035,12000,9000,3000,1000,2000,0)");
                MobileTests.Exec("insert into rate_budgetaccountl(id,budgetid,amount,opcategory,inserttime,iscancel,invalid) values (990400051,990400041,3000,'申请',to_date('" + year + "-03-05','yyyy-mm-dd'),'N','N')");

                // The statistics job runs first. The annual and monthly reads that follow only see
                // what it has computed.
                System.Collections.Specialized.HybridDictionary stat = new BDAController().DoBudgetExecuteDataStat();
                Assert.True((bool)stat["success"], (string)stat["error"]);
                System.Collections.Specialized.HybridDictionary annual = new BDAController().GetBudgetAnnualStatData(JObject.FromObject(new { comCode = "001", annualCode = year }));
                System.Collections.Specialized.HybridDictionary totals = (System.Collections.Specialized.HybridDictionary)annual["data"];
                Assert.Equal("12000", totals["totalbudgetamount"]);
                // 3000 / 12000 = 25%, reported as a string with two decimals.
                Assert.Equal("25.00", totals["applypercentage"]);
                System.Collections.Specialized.HybridDictionary monthly = new BDAController().GetBudgetFCostsItemLMonthlyExecStatData(JObject.FromObject(new { comCode = "001", annualCode = year, fCostsItemLCode = "T0101" }));
                // The applyamount list is indexed from January at 0, so index 2 is March, where
                // the 3000 application falls.
                Assert.Equal("3000.00", ((IList)((System.Collections.Specialized.HybridDictionary)monthly["data"])["applyamount"])[2]);
            }
            finally
            {
                MobileTests.Exec("delete from rate_budgetaccountl where id=990400051");
                MobileTests.Exec("delete from rate_budgetaccount where id=990400041");
                MobileTests.Exec("delete from d_financeaccount where id=990400035");
                MobileTests.Exec("delete from d_financecostsiteml where id=990400031");
                MobileTests.Exec("delete from d_financecostsitem where id=990400021");
                MobileTests.Exec("delete from d_parameter_line where id=990400011");
                MobileTests.Exec("delete from d_parameter where id=990400001");
            }
        }

        [Fact]
        public void TravelStatisticsSkipATripToAPlaceNotInTheAreaList()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            string year = DateTime.Now.Year.ToString("D4");
            try
            {
                MobileTests.Exec("insert into d_parameter(id,parametercode,parametername) values (990400101,'R_Annual','年度')");
                MobileTests.Exec("insert into d_parameter_line(id,sheetpointer_xid,valuecode,valuename,isinvalid) values (990400111,990400101,'" + year + "','" + year + "','N')");
                // The check document points at a node of type END, and the trip's place code T99
                // (区划外, "outside the area list") has no matching area. The statistics job must
                // still report success.
                MobileTests.Exec("insert into ad_node(id,nodecode,nodename,nodetype) values (990400121,'E','结束','END')");
                MobileTests.Exec("insert into after_engage(id,billcode,comcode_xid,createdate) values (990400131,'CL-T1',100000001,localtimestamp(0))");
                MobileTests.Exec("insert into after_engagecl(id,sheetpointer_xid,travelercount,travelplace_code,travelplace) values (990400141,990400131,1,'T99','区划外')");
                MobileTests.Exec("insert into ad_checkdoc(id,doctablename,documentid,nextnode_xid) values (990400151,'AFTER_ENGAGE',990400131,990400121)");

                System.Collections.Specialized.HybridDictionary stat = new BDAController().DoTravelDataStat();
                Assert.True((bool)stat["success"], (string)stat["error"]);
            }
            finally
            {
                MobileTests.Exec("delete from ad_checkdoc where id=990400151");
                MobileTests.Exec("delete from after_engagecl where id=990400141");
                MobileTests.Exec("delete from after_engage where id=990400131");
                MobileTests.Exec("delete from ad_node where id=990400121");
                MobileTests.Exec("delete from d_parameter_line where id=990400111");
                MobileTests.Exec("delete from d_parameter where id=990400101");
            }
        }

        [Fact]
        public void NewDepartmentRecordBecomesAChildOfItsSuperiorWithTheNextCode()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            try
            {
                // The superior unit T-D1 (code T99) hangs under 100000001 through organization
                // node 990500012. The manual record with otype '0' asks for a new department T-D2
                // under T-D1.
                MobileTests.Exec("insert into d_organization(id,code,name,platformcode,iscompany,invalid) values (990500011,'T99','测试处','T-D1','N','N')");
                MobileTests.Exec("insert into organization_node(id,cardname,parentid,recordid) values (990500012,'D_Organization',100000001,990500011)");
                MobileTests.Exec("insert into mdm_dept_mannual(id,otype,dept_code,dept_name,superior_dept_code,superior_dept_name,isoperation) values (990500001,'0','T-D2','测试科','T-D1','测试处','N')");
                R result = new MDMController().MdmDeptOperateTrue(JObject.FromObject(new { mannualID = "990500001" }));
                System.Collections.Specialized.HybridDictionary done = (System.Collections.Specialized.HybridDictionary)result["Result"];
                Assert.True((bool)done["Success"], (string)done["Message"]);
                System.Data.DataTable dept = new VelnoNor.Service.RunServerFunctionClass(System.Web.HttpContext.Current).DBFunction.DataSetCreate(System.Data.CommandType.Text,
                    "select o.code, o.name, n.parentid, m.isoperation from d_organization o join organization_node n on n.recordid=o.id join mdm_dept_mannual m on m.dept_code=o.platformcode where o.platformcode='T-D2'").Tables[0];
                // The new department takes its superior's code plus a three-digit sequence, T99 →
                // T99001. Its node's parentid is the superior's node ID 990500012, not its
                // organization ID. The manual record is marked processed (Y).
                Assert.Equal(new object[] { "T99001", "测试科", 990500012m, "Y" }, dept.Rows[0].ItemArray);
            }
            finally
            {
                // Cleanup matches by platform code because the new department's ID is generated.
                // Node rows go before organization rows.
                MobileTests.Exec("delete from organization_node where recordid in (select id from d_organization where platformcode in ('T-D1','T-D2'))");
                MobileTests.Exec("delete from d_organization where platformcode in ('T-D1','T-D2')");
                MobileTests.Exec("delete from mdm_dept_mannual where id=990500001");
            }
        }
    }
}
