/*
 * Drives the Web API controllers against a live database: each test sets up a request, inserts
 * rows with fixed ids, calls one or more controller actions, and checks both the returned
 * dictionaries and the rows the action wrote. CreateFlow and DropFlow build and remove a
 * three-node workflow with one document waiting at its submit node, shared by the approval tests.
 * Cleanups in finally delete child tables before their parents, and tests that cause log writes
 * remember the AD_LOG sequence value and roll back both the rows and the sequence. The xUnit
 * collection keeps these tests from running in parallel with others that use the static
 * HttpContext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using AlveLix;
using Newtonsoft.Json.Linq;
using VelnoNor.Controllers;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Web API 2 后端（010）各项工作：经控制器调用，数据用 9917xxxxx 号段，结束时删除
    /// </summary>
    [Collection("HttpContext")]
    public class WebApiJobTests
    {
        /// <summary>
        /// Runs raw SQL through a server function object bound to HttpContext.Current and returns
        /// the first table; tests use it to read back what the controllers wrote, so it is called
        /// after a request has been set up.
        /// </summary>
        private static DataTable Query(string sql)
        {
            return new RunServerFunctionClass(HttpContext.Current).DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// Starts the app and sets up an administrator request whose session is moved to org
        /// 100000002 and company 100000001; the seeded rows in most tests refer to these two ids.
        /// </summary>
        private static void Admin()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            admin.OrgId = "100000002";
            admin.CompanyId = "100000001";
            MobileTests.Request(admin);
        }

        /// <summary>测试流程：提交 → 审批 → 结束，审批节点可退回，节点可取回；单据停在提交节点</summary>
        private static void CreateFlow()
        {
            // Workflow 991700001 with nodes 991700011 (Start), 991700012 (Normal) and 991700013
            // (End), joined by two unconditional conditions, submit to approval and approval to
            // end.
            MobileTests.Exec("insert into ad_workflow(id,code,name,doctypename,isactive,issubworkflow,notusing,organization_xid) values (991700001,'WFJ7','测试流程','其他申请','Y','N','N',100000001)");
            MobileTests.Exec("insert into ad_node(id,sheetpointer_xid,nodecode,nodename,nodetype,ticketqty,groupindex,canreverse,allowuncheck) values (991700011,991700001,'N1','提交','Start',0,1,'Y','N'),(991700012,991700001,'N2','审批','Normal',0,1,'Y','N'),(991700013,991700001,'N3','结束','End',0,1,'Y','N')");
            MobileTests.Exec("insert into ad_condition(id,sheetpointer_xid,nodefrom_xid,nodeto_xid,conditionpim) values (991700021,991700001,991700011,991700012,''),(991700022,991700001,991700012,991700013,'')");
            // User 100000001 is the only approver on the approval node, the same user the admin
            // request signs in as, so that user can approve.
            MobileTests.Exec("insert into ad_nodeuser(id,sheetpointer_xid,username_xid) values (991700031,991700012,100000001)");
            MobileTests.Exec("insert into rate_otherapply(id,billcode) values (991700041,'QT-J7')");
            MobileTests.Exec("insert into zs_ext_doc_fcontrast(id,doctype) values (991700051,'其他申请')");
            // The check document waits at the submit node, points at business row 991700041 in
            // Rate_OtherApply and shares the doctype 其他申请 with the workflow and the field-contrast
            // row.
            MobileTests.Exec("insert into ad_checkdoc(id,doctype,workflow_xid,nextnode_xid,documentid,createbyusername_xid,checkticket,ispaused,doctablename,doccreatetime,lastchecktime) values (991700061,'其他申请',991700001,991700011,991700041,100000001,'1','N','Rate_OtherApply',localtimestamp(0),localtimestamp(0))");
        }

        /// <summary>
        /// Deletes in reverse order of dependency: rows written while the document moves
        /// (middle-table data, check info, check users) go first, then the document and its
        /// business row, and last the workflow definition. Each delete is keyed by fixed ids, so
        /// one that matches nothing simply removes nothing.
        /// </summary>
        private static void DropFlow()
        {
            MobileTests.Exec("delete from zs_ext_docdata where checkdocid=991700061");
            MobileTests.Exec("delete from ad_checkinfo where sheetpointer_xid=991700061");
            MobileTests.Exec("delete from ad_checkuser where checkdocid_xid=991700061");
            MobileTests.Exec("delete from ad_checkdoc where id=991700061");
            MobileTests.Exec("delete from zs_ext_doc_fcontrast where id=991700051");
            MobileTests.Exec("delete from rate_otherapply where id=991700041");
            MobileTests.Exec("delete from ad_nodeuser where id=991700031");
            MobileTests.Exec("delete from ad_condition where sheetpointer_xid=991700001");
            MobileTests.Exec("delete from ad_node where sheetpointer_xid=991700001");
            MobileTests.Exec("delete from ad_workflow where id=991700001");
        }

        /// <summary>
        /// Returns the node the check document is waiting at, as text, so tests compare it with
        /// node ids written as strings.
        /// </summary>
        private static string NextNode()
        {
            return Query("select nextnode_xid from ad_checkdoc where id=991700061").Rows[0][0].ToString();
        }

        /// <summary>
        /// Pulls Result.Succeed from a workflow action's reply; the Result entry is cast to
        /// Dictionary&lt;string, object&gt; and throws if it has another shape.
        /// </summary>
        private static object Succeed(R r)
        {
            return ((Dictionary<string, object>)r["Result"])["Succeed"];
        }

        [Fact]
        public void CaptchaImageKeepsItsCodeInTheSessionForLogin()
        {
            TestApp.Start();
            MobileTests.Request(null);
            // Attaches an in-process session to the current context so the captcha controller has
            // somewhere to keep its code and the login controller can read it back.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("j7", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));

            // The current AD_LOG sequence value is kept so that the finally can delete every log
            // row written since (the login writes one) and rewind the sequence.
            object logNext = Query("select currentnext from ad_sequence where name='AD_LOG'").Rows[0][0];
            try
            {
                HttpResponseMessage image = new VerificationCodeController().getCodeImg();
                byte[] jpeg = image.Content.ReadAsByteArrayAsync().Result;
                // The image bytes start with FF D8, the JPEG start marker, and the code stored
                // under VerificationCode has four characters.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
                string code = (string)HttpContext.Current.Session["VerificationCode"];
                Assert.Equal(4, code.Length);
                Assert.Equal(true, new LoginController().isNeedVerificationCode()["Result"]);

                // A wrong code throws with the captcha message before the password is considered;
                // the same code in lower case lets the login through with Code "S", and the stored
                // code is then removed from the session so it cannot be reused.
                Exception ex = Assert.ThrowsAny<Exception>(() => new LoginController().Login2(JObject.FromObject(new { userCode = "admin", password = "123456", vCode = "####" })));
                Assert.Equal("验证码错误!", ex.Message);
                R ok = new LoginController().Login2(JObject.FromObject(new { userCode = "admin", password = "123456", vCode = code.ToLower() }));
                Assert.Equal("S", ok["Code"]);
                Assert.Null(HttpContext.Current.Session["VerificationCode"]);
            }
            finally
            {
                // 登录记录日志(ad_log)
                MobileTests.Exec("delete from ad_log where id>=" + logNext);
                MobileTests.Exec("update ad_sequence set currentnext=" + logNext + " where name='AD_LOG'");
            }
        }

        [Fact]
        public void DesktopShortcutIsAddedListedAndDeleted()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into ad_menuitem(id,itemcode,itemname,executiveid) values (991700201,'J7-M1','测试菜单',1)");
                // AddHelper links menu item 991700201 to the signed-in user's desktop; the
                // assertion shows the controller's message if it reports failure.
                Hashtable added = new MainPageController().AddHelper(JObject.FromObject(new { id = "991700201", code = "J7-M1", executiveid = "1" }));
                Assert.True((bool)added["success"], (string)added["message"]);
                List<Hashtable> list = (List<Hashtable>)new MainPageController().GetHelperList(new JObject())["data"];
                Assert.Equal("测试菜单", list.Single(h => (string)h["code"] == "J7-M1")["name"]);

                // After DeleteHelper the code no longer appears; the finally still deletes the
                // helper row by menu code in case the test stopped before this step.
                Assert.Equal(true, new MainPageController().DeleteHelper(JObject.FromObject(new { code = "J7-M1" }))["success"]);
                Assert.DoesNotContain((List<Hashtable>)new MainPageController().GetHelperList(new JObject())["data"], h => (string)h["code"] == "J7-M1");
            }
            finally
            {
                MobileTests.Exec("delete from workhelpinfo where menucode='J7-M1'");
                MobileTests.Exec("delete from ad_menuitem where id=991700201");
            }
        }

        [Fact]
        public void CalendarHolidaysOfAPeriodAreReplaced()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into ad_caldefine(id,type,holiday) values (991700301,'1',date '2031-10-05')");
                // The list field is itself a JSON string inside the outer JSON, hence the double
                // escaping; it maps two days of the period to types 1 and 2.
                string data = "{\"start\":\"2031-10-01\",\"end\":\"2031-10-07\",\"list\":\"{\\\"2031-10-01\\\":1,\\\"2031-10-06\\\":2}\"}";
                // Updating the period replaces its holidays, so the seeded holiday inside it
                // disappears and GetCaldeFine over the month returns just the two sent days, with
                // the second keeping type 2. The finally clears the whole month.
                new MainPageController().UpdateCaldeFine(JObject.FromObject(new { data }));

                HybridDictionary days = (HybridDictionary)new MainPageController().GetCaldeFine(JObject.FromObject(new { start = "2031-10-01", end = "2031-10-31" }))["Result"];
                Assert.Equal(new[] { "2031-10-01", "2031-10-06" }, days.Keys.Cast<string>().OrderBy(k => k));
                Assert.Equal(2, days["2031-10-06"]);
            }
            finally
            {
                MobileTests.Exec("delete from ad_caldefine where holiday between date '2031-10-01' and date '2031-10-31'");
            }
        }

        [Fact]
        public void SavingAWorkflowIsRefusedBeyondTheLicensedCount()
        {
            Admin();
            // WorkFlowInfo and the three lists are JSON strings rather than objects, the form the
            // designer sends them in.
            JObject graph = JObject.FromObject(new
            {
                WorkFlowInfo = "{\"Code\":\"WFJ7S\",\"Name\":\"授权测试\",\"DocTypeName\":\"其他申请\",\"Organization_xID\":\"100000001\"}",
                NodeList = "[]",
                ConditionList = "[]",
                WorkFlowNoteList = "[]"
            });
            try
            {
                // An extra active workflow is inserted so the company already has one in use when
                // the save is attempted.
                MobileTests.Exec("insert into ad_workflow(id,code,name,doctypename,isactive,issubworkflow,notusing,organization_xid) values (991700401,'WFJ7A','在用流程','其他申请','Y','N','N',100000001)");
                // 无授权信息：保存被拒绝
                Assert.ThrowsAny<Exception>(() => new WorkFlowController().SaveWorkFlow(graph));
                // The refused save must leave nothing behind: no row with code WFJ7S exists
                // afterwards.
                Assert.Equal(0, Query("select id from ad_workflow where code='WFJ7S'").Rows.Count);
            }
            finally
            {
                MobileTests.Exec("delete from ad_workflow where id=991700401 or code='WFJ7S'");
            }
        }

        [Fact]
        public void CopiedWorkflowIsNumberedBySequenceAndReadsBackInTheDesigner()
        {
            Admin();
            // The copy's code is the current AD_WORKFLOW_CODE value padded to four digits, e.g. 12
            // gives "0012", so the value is read before copying.
            decimal flowNext = Convert.ToDecimal(Query("select currentnext from ad_sequence where name='AD_WORKFLOW_CODE'").Rows[0][0]);
            try
            {
                // 复制随应用发布的流程申请流程(4个节点)给用户登记单据
                R copied = new WorkFlowController().CopyWorkFlow(JObject.FromObject(new { id = "180000001", Name = "复制流程J7", DocType = "用户登记", OrgID = "100000002", OrgName = "办公室" }));
                Assert.Equal(flowNext.ToString("0000"), copied["Result"]);
                string id = Query("select id from ad_workflow where name='复制流程J7'").Rows[0][0].ToString();

                Dictionary<string, object> info = new WorkFlowController().GetWorkFlowInfo(id);
                List<VelnoNor.Models.WorkFlow.WorkFlowNode> nodes = (List<VelnoNor.Models.WorkFlow.WorkFlowNode>)info["NodeList"];
                // The four copied nodes read back at x positions 100, 250, 400 and 550 (compared
                // as numbers), with distinct codes, none automatic, and the four conditions of the
                // source.
                Assert.Equal(new[] { "100", "250", "400", "550" }, nodes.Select(n => n.NodeX).OrderBy(x => int.Parse(x)));
                Assert.Equal(4, nodes.Select(n => n.NodeCode).Distinct().Count());
                Assert.All(nodes, n => Assert.Equal("N", n.IsAutoNode));
                Assert.Equal(4, ((List<VelnoNor.Models.WorkFlow.WorkFlowCondition>)info["ConditionList"]).Count);
            }
            finally
            {
                // The copy's conditions and nodes are deleted through its workflow id, found by
                // name, before the workflow row itself.
                MobileTests.Exec("delete from ad_condition where sheetpointer_xid in (select id from ad_workflow where name='复制流程J7')");
                MobileTests.Exec("delete from ad_node where sheetpointer_xid in (select id from ad_workflow where name='复制流程J7')");
                MobileTests.Exec("delete from ad_workflow where name='复制流程J7'");
            }
        }

        [Fact]
        public void NodeApproversAndTheProgressChartNameTheUsers()
        {
            Admin();
            try
            {
                // 随应用发布的其他申请单据 190000201：提交节点由 admin 办理，停在部门审批
                MobileTests.Exec("insert into ad_checkinfo(id,sheetpointer_xid,node_xid,approveduser_xid,isusing) values (991700701,190000201,190000011,100000001,'Y')");
                // Maps each approver's user id to the display name; admin's id maps to 管理员.
                Dictionary<string, string> users = new WorkFlowController().GetDtNodeUserWithPurByCheckDoc("190000201", "190000011");
                Assert.Equal("管理员", users["100000001"]);

                // The progress chart lists nodes as string dictionaries; node 190000012 carries
                // the approving user's name.
                Hashtable chart = (Hashtable)new WorkFlowController().GetWorkflowForShowPassHtmlByZS(JObject.FromObject(new { checkdocid = "190000201" }))["Result"];
                Assert.Equal("管理员", ((List<Dictionary<string, string>>)chart["Node"]).Single(n => n["DBID"] == "190000012")["UserName"]);
            }
            finally
            {
                MobileTests.Exec("delete from ad_checkinfo where id=991700701");
            }
        }

        [Fact]
        public void WorkflowProgressShowsTheCurrentNodeAndTheRouteOnward()
        {
            Admin();
            try
            {
                CreateFlow();
                // Submitting moves the document from the submit node to the approval node and
                // reports Succeed true.
                Assert.Equal(true, Succeed(new WorkFlowController().SubmitDocument(JObject.FromObject(new { CheckDocId = "991700061", AssignUsers = "" }))));

                // An empty WorkFlowID with a CheckdocID shows the workflow of that document;
                // exactly one node is marked Current "Y", the approval node, and the
                // submit-to-approval condition is marked passed.
                Dictionary<string, object> show = new WorkFlowController().GetWorkFlowForShow(JObject.FromObject(new { WorkFlowID = "", CheckdocID = "991700061" }));
                List<HybridDictionary> nodes = (List<HybridDictionary>)show["NodeList"];
                Assert.Equal("审批", nodes.Single(n => (string)n["Current"] == "Y")["NodeName"]);
                Assert.Equal("Y", ((List<HybridDictionary>)show["ConditionList"]).Single(c => (string)c["DBID"] == "991700021")["Pass"]);

                // From the approval node the route onward holds one entry, the End node.
                List<HybridDictionary> route = new WorkFlowController().GetWokFlowRoute(JObject.FromObject(new { CheckDocID = "991700061", NodeID = "991700012" }));
                Assert.Equal("End", route.Single()["NodeType"]);
            }
            finally
            {
                DropFlow();
            }
        }

        [Fact]
        public void ApprovalActionsRejectFetchBackUrgeAndBatchApprove()
        {
            Admin();
            try
            {
                CreateFlow();
                WorkFlowController flow = new WorkFlowController();
                JObject submit = JObject.FromObject(new { CheckDocId = "991700061", AssignUsers = "" });
                Assert.Equal(true, Succeed(flow.SubmitDocument(submit)));

                // 节点不允许退回
                R refused = flow.RejectDocument(JObject.FromObject(new { CheckDocId = "991700061", CheckInfo = "退回", BackNodeId = "" }));
                Assert.Equal("节点:审批不支持退回", ((Dictionary<string, object>)refused["Result"])["Message"]);
                MobileTests.Exec("update ad_node set allowuncheck='Y' where id=991700012");
                Assert.Equal(true, Succeed(flow.RejectDocument(JObject.FromObject(new { CheckDocId = "991700061", CheckInfo = "退回", BackNodeId = "" }))));
                Assert.Equal("991700011", NextNode());

                // 制单人取回
                flow.SubmitDocument(submit);
                // The creator may fetch the document back while it waits for approval; doing so
                // returns it to the submit node.
                Assert.Equal(true, flow.CheckCanBringBack(JObject.FromObject(new { checkDocId = "991700061" }))["Result"]);
                Assert.Equal(true, Succeed(flow.BringBackDocument(JObject.FromObject(new { CheckDocId = "991700061" }))));
                Assert.Equal("991700011", NextNode());

                flow.SubmitDocument(submit);
                // SetUrge flags the document as urged by setting isurge to 'Y' on the check
                // document.
                Assert.Equal(true, flow.SetUrge(JObject.FromObject(new { checkdocid = "991700061" }))["success"]);
                Assert.Equal("Y", Query("select isurge from ad_checkdoc where id=991700061").Rows[0][0]);

                // Ids are separated by ';'; 991700069 does not exist, so the batch is not an
                // overall success and reports one message prefixed with its position, while the
                // first document is still approved through to the end node.
                Dictionary<string, object> batch = (Dictionary<string, object>)flow.BatchApproveDocument(JObject.FromObject(new { CheckDocIds = "991700061;991700069", CaInfo = "", CheckInfo = "同意" }))["Result"];
                Assert.Equal(false, batch["Succeed"]);
                Assert.StartsWith("第2条：", ((List<string>)batch["CheckNullable"]).Single());
                Assert.Equal("991700013", NextNode());
            }
            finally
            {
                DropFlow();
            }
        }

        [Fact]
        public void ExcelExportOfAReportAnswersTheRefusedAsposeLicence()
        {
            Admin();
            string name = "导出测试" + Guid.NewGuid().ToString("N");
            // A unique name lets the new report's id be found by name afterwards; the DeleteReport
            // in finally removes it by that id.
            new ZSReportController().Save_ZS_Report(JObject.FromObject(new { ID = 0, GUID = "", Name = name, Description = "", IsValid = 1, CategoryID = 0, reportType = "", windows = "" }));
            string id = Query("select id from zs_report where name='" + name + "'").Rows[0][0].ToString();
            try
            {
                new ZSReportController().SaveDataSource(JObject.FromObject(new { DataSourceType = 1, SQLString = "select code, name from d_user", ReportID = int.Parse(id) }));
                // Export needs a data source; with one in place the export throws because the
                // spreadsheet library's licence file is absent, and the exact message is asserted.
                Exception ex = Assert.ThrowsAny<Exception>(() => new ZSReportController().ExportReportToExcel(JObject.FromObject(new { ReportId = id, ReportName = "" })));
                Assert.Equal("Cannot find license 'Aspose.Total.lic'.", ex.Message);
            }
            finally
            {
                new ZSReportController().DeleteReport(JObject.FromObject(new { reportIDList = id }));
            }
        }

        [Fact]
        public void QueryConditionParameterIsSavedWithItsOneRestriction()
        {
            Admin();
            try
            {
                // Type 3 is a query-condition parameter; adding it also creates its restriction
                // row, and an empty message means success.
                HybridDictionary added = new ZSReportController().AddOrUpdateReporDataSource_Param(JObject.FromObject(new { reportID = 991714001, id = 0, Type = 3, ClassName = "", Attribute = "", description = "年度", ParamName = "nd", ReportParamSql = "select code from d_user", Isallownull = true, IsMultipleselection = false, dataType = "string" }));
                Assert.Equal("", added["message"]);
                string id = Query("select id from zs_report_datasource_param where reportid=991714001").Rows[0][0].ToString();
                // Calling again with the saved id updates the parameter and its restriction in
                // place, moving it to report 991714002 with a new name and flags.
                HybridDictionary updated = new ZSReportController().AddOrUpdateReporDataSource_Param(JObject.FromObject(new { reportID = 991714002, id = int.Parse(id), Type = 3, ClassName = "", Attribute = "", description = "年度", ParamName = "nd2", ReportParamSql = "", Isallownull = false, IsMultipleselection = true, dataType = "string" }));
                Assert.Equal("", updated["message"]);
                DataTable rows = Query("select restrictionname, reportid, isallownull, ismultipleselection, datasourcesisvalid from zs_report_restriction where reportparamid=" + id);
                // Exactly one restriction row remains, holding the updated values with booleans
                // stored as 0 and 1.
                Assert.Equal(new[] { "nd2,991714002,0,1,0" }, rows.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
            }
            finally
            {
                MobileTests.Exec("delete from zs_report_restriction where reportid in (991714001,991714002)");
                MobileTests.Exec("delete from zs_report_datasource_param where reportid=991714001");
            }
        }

        [Fact]
        public void DrillingParameterIsAddedOnceAndThenUpdated()
        {
            Admin();
            // Every call sends id 0 and differs only in the parent column, so the second call has
            // to find the existing parent/child pair itself rather than rely on an id.
            Func<int, HybridDictionary> save = parentColumn => new ZSReportController().AddOrUpdateDrillingReportParams(JObject.FromObject(new { id = 0, ChildParamName = "nd", ParentColumn = parentColumn, DrillingColumn = 991714012, ParentReportId = 991714001, ChildReportId = 991714002, jumpFunName = "open" }));
            try
            {
                // Two data columns of the parent report give the parent column its names, code and
                // name.
                MobileTests.Exec("insert into zs_report_datacolumn(id,columnname,reportid) values (991714011,'code',991714001),(991714012,'name',991714001)");
                Assert.Equal("", save(991714011)["message"]);
                Assert.Equal("", save(991714012)["message"]);
                DataTable rows = Query("select childparamname, drillingcolumn, parentcolumn, parentcolumnid, jumpfunname from zs_report_drillingparams where parentreportid=991714001 and childreportid=991714002");
                // One row remains, and its parent column name and id follow the last call,
                // 991714012 "name".
                Assert.Equal(new[] { "nd,name,name,991714012,open" }, rows.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
            }
            finally
            {
                MobileTests.Exec("delete from zs_report_drillingparams where parentreportid=991714001");
                MobileTests.Exec("delete from zs_report_datacolumn where id in (991714011,991714012)");
            }
        }

        [Fact]
        public void HistoryDocumentsAreBackFilledIntoTheMiddleTable()
        {
            Admin();
            // 回填涉及库中全部单据：原有中间表行先留底，结束时恢复
            DataTable before = Query("select * from zs_ext_docdata");
            try
            {
                CreateFlow();
                // The back-fill scans the check documents in the database; the one made by
                // CreateFlow must come out as exactly one middle-table row.
                HybridDictionary result = new BDAController().CreateHistoryDocToMiddleTable();
                Assert.True((bool)result["success"], (string)result["error"]);
                Assert.Equal(1, Query("select checkdocid from zs_ext_docdata where checkdocid=991700061").Rows.Count);
            }
            finally
            {
                DropFlow();
                MobileTests.Exec("delete from zs_ext_docdata");
                foreach (DataRow row in before.Rows)
                {
                    // Rows go back as SQL literals: DBNull as null, DateTime as a timestamp
                    // literal with microseconds, decimals in invariant culture so no comma
                    // separator appears, and anything else single-quoted with quotes doubled, e.g.
                    // O'K becomes 'O''K'.
                    MobileTests.Exec("insert into zs_ext_docdata(" + string.Join(",", before.Columns.Cast<DataColumn>().Select(c => c.ColumnName)) + ") values ("
                        + string.Join(",", row.ItemArray.Select(v => v == DBNull.Value ? "null" : v is DateTime ? "timestamp '" + ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.ffffff") + "'"
                            : v is decimal ? ((decimal)v).ToString(System.Globalization.CultureInfo.InvariantCulture) : "'" + v.ToString().Replace("'", "''") + "'")) + ")");
                }
            }
        }

        [Fact]
        public void DesktopListsTheSignedInUsersOwnDocumentsWhateverApproverIsAsked()
        {
            Admin();
            try
            {
                CreateFlow();
                // As admin the mydoc list includes the document CreateFlow made for admin.
                Assert.Contains(new MainPageController().GetDesktop("mydoc", rows: 1000).rows, r => ((VelnoNor.Models.MyDocRows)r).checkdocid == "991700061");
                // The request now runs as another user; asking for approverID 100000001 still does
                // not list admin's document, so the list is expected to follow the signed-in user,
                // not the approver argument.
                MobileTests.Request(new PanSession("svc_desk", "991700523", "桌面测试", "r01", "7", "测试角色", "127.0.0.1", DateTime.Now));
                Assert.DoesNotContain(new MainPageController().GetDesktop("mydoc", rows: 1000, approverID: 100000001).rows, r => ((VelnoNor.Models.MyDocRows)r).checkdocid == "991700061");
            }
            finally
            {
                DropFlow();
            }
        }

        [Fact]
        public void ExcelImportFindsTheImportSetOfACardName()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into ad_importsetline(id,cardname,sheetpointer_xid) values (991700511,'Rate_OtherApply',991700512)");
                // The operator "=" with a card name returns the sheetpointer of that card's
                // import-set line, as a string.
                Assert.Equal("991700512", new NkController().ExcelImport(JObject.FromObject(new { oper = "=", values = "Rate_OtherApply" }))["Result"]);
            }
            finally
            {
                MobileTests.Exec("delete from ad_importsetline where id=991700511");
            }
        }

        [Fact]
        public void CompanyListOfAUserIsTheirOwnCompanyWhateverUserCodeTheySend()
        {
            TestApp.Start();
            // The request runs as a non-admin session for user 991700522, while the body names
            // admin and company 100000001.
            MobileTests.Request(new PanSession("svc_com", "991700522", "单位测试", "r01", "7", "测试角色", "127.0.0.1", DateTime.Now));
            try
            {
                MobileTests.Exec("insert into d_organization(id,code,name,iscompany,invalid) values (991700521,'J7C','其他单位','Y','N')");
                // Another company row exists, yet the list holds a single company with code 001,
                // so the user code sent in the body does not widen the result.
                ArrayList list = (ArrayList)new BDAController().GetAllComporationInfoList(JObject.FromObject(new { CompanyId = "100000001", UserCode = "admin" }))["data"];
                Assert.Equal("001", ((IDictionary)Assert.Single(list))["comcode"]);
            }
            finally
            {
                MobileTests.Exec("delete from d_organization where id=991700521");
            }
        }

        [Fact]
        public void ContractChangesArePairedWithRevisionsInOrderAndOneWithoutRevisionStaysListed()
        {
            Admin();
            try
            {
                // The original contract and two revisions (-XD1, -XD2) are given increasing
                // creation times; the account row ties them to contract 991700530.
                MobileTests.Exec("insert into c_contractapproval(id,billcode,createdate) values (991700532,'HT-J7-XD2',timestamp '2031-03-01'),(991700531,'HT-J7-XD1',timestamp '2031-02-01'),(991700530,'HT-J7',timestamp '2031-01-01')");
                MobileTests.Exec("insert into c_contractaccount(id,billcode_xid) values (991700533,991700530)");
                MobileTests.Exec("insert into ad_node(id,nodetype) values (991700534,'End')");
                // Three changes are inserted out of id order with creation times in the order
                // BG-1, BG-2, BG-3, and each gets a check document at an End node.
                MobileTests.Exec("insert into c_contractalter(id,billcode,createdate,oldcontractcode_xid) values (991700537,'BG-3',timestamp '2031-04-01',991700533),(991700535,'BG-1',timestamp '2031-02-01',991700533),(991700536,'BG-2',timestamp '2031-03-01',991700533)");
                MobileTests.Exec("insert into ad_checkdoc(id,doctype,documentid,nextnode_xid) values (991700538,'合同变更补充修订',991700537,991700534),(991700539,'合同变更补充修订',991700535,991700534),(991700540,'合同变更补充修订',991700536,991700534)");
                ArrayList list = (ArrayList)new PurContractController().GetContractChangeList(JObject.FromObject(new { httzid = "991700533" }))["list"];
                // Changes and revisions are paired in creation order, BG-1 with XD1 and BG-2 with
                // XD2; BG-3 has no revision left and is still listed with an empty revision code.
                Assert.Equal(new[] { "BG-1 HT-J7-XD1", "BG-2 HT-J7-XD2", "BG-3 " }, list.Cast<IDictionary>().Select(r => r["bgdh"] + " " + r["lsdh"]));
            }
            finally
            {
                MobileTests.Exec("delete from ad_checkdoc where id between 991700538 and 991700540");
                MobileTests.Exec("delete from c_contractalter where id between 991700535 and 991700537");
                MobileTests.Exec("delete from ad_node where id=991700534");
                MobileTests.Exec("delete from c_contractaccount where id=991700533");
                MobileTests.Exec("delete from c_contractapproval where id between 991700530 and 991700532");
            }
        }

        [Fact]
        public void PrintCountIsRecordedPerDocument()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into rate_otherapply(id,billcode) values (991700501,'QT-P7')");
                // Print checking is switched on for control row 100000001 and switched back off in
                // finally.
                MobileTests.Exec("update ad_overallcontrol set ischeckprint='Y' where id=100000001");
                Assert.Equal(true, new NkController().CheckPrint(new JObject())["Result"]);
                JObject doc = JObject.FromObject(new { DocType = "其他申请", docid = "991700501" });
                // Before any print, CheckPrintTime is false for the document.
                Assert.Equal(false, new NkController().CheckPrintTime(doc)["Result"]);

                JObject print = JObject.FromObject(new { docid = "991700501", doctablename = "Rate_OtherApply", doctype = "其他申请" });
                // Each call records one print; after two, CheckPrintTime is true.
                new NkController().InsertPrintTime(print);
                new NkController().InsertPrintTime(print);
                Assert.Equal(true, new NkController().CheckPrintTime(doc)["Result"]);
                DataTable records = Query("select currenttimes, totalnum, billcode from d_printrecord where documentid='991700501' order by currenttimes");
                // Each row holds its ordinal text, and both end with total 2 and the document's
                // bill code, so earlier rows' totals follow the latest count.
                Assert.Equal(new[] { "第1次打印", "第2次打印" }, records.Rows.Cast<DataRow>().Select(r => (string)r[0]));
                Assert.All(records.Rows.Cast<DataRow>(), r => Assert.Equal(new object[] { "2", "QT-P7" }, new[] { r[1], r[2] }));
            }
            finally
            {
                MobileTests.Exec("delete from d_printrecord where documentid='991700501'");
                MobileTests.Exec("update ad_overallcontrol set ischeckprint='N' where id=100000001");
                MobileTests.Exec("delete from rate_otherapply where id=991700501");
            }
        }

        [Fact]
        public void ClosingPeriodOverlapIsFoundUntilTheClosingIsOpened()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into d_closeaccounts(id,billcode,begindate,enddate,closeorgname_xid,isjunior) values (991700601,'FZ-J7',date '2031-01-01',date '2031-01-31',100000001,'N')");
                // The requested range starts inside the month closed for the org and runs past it,
                // so it overlaps; currentCloseAccId 0 means no closing is being edited and none is
                // skipped.
                JObject check = JObject.FromObject(new { orgId = "100000001", beginDate = "2031/01/15", endDate = "2031/02/15", isJunior = "N", currentCloseAccId = "0" });
                HybridDictionary found = new CloseAccountController().ExistSameTime(check);
                Assert.Equal(new object[] { true, "FZ-J7" }, new[] { found["existOne"], found["existBillCode"] });

                // Reopening the closing through OpenCloseAccount removes it from overlap checks,
                // so the same request then finds nothing.
                Assert.Equal(true, new CloseAccountController().OpenCloseAccount(JObject.FromObject(new { id = "991700601" }))["success"]);
                Assert.Equal(false, new CloseAccountController().ExistSameTime(check)["existOne"]);
            }
            finally
            {
                MobileTests.Exec("delete from d_closeaccounts where id=991700601");
            }
        }

        [Fact]
        public void ClosingThatExemptsTheUserDoesNotLiftALaterClosingOfTheCompany()
        {
            Admin();
            try
            {
                // 单位的两条封账缓存：前一条全部封禁但豁免 admin，后一条全部封禁不豁免
                MobileTests.Exec("insert into zs_closeaccountcatch(id,orgid,type,nopeople,billcode,begindate,enddate) values "
                    + "(991760201,100000001,'0','100000001','FZ-J60-1',date '2031-01-01',date '2031-01-31'),(991760202,100000001,'0',null,'FZ-J60-2',date '2031-01-01',date '2031-01-31')");
                // Status is closed for the signed-in admin: the exemption on the first cache row
                // does not cancel the second row, which exempts nobody.
                HybridDictionary status = new CloseAccountController().getCloseAccountStatusCatchByOrgIdDocId(JObject.FromObject(new { docType = "其他申请" }));
                Assert.Equal(new object[] { true, true }, new[] { status["success"], status["isClose"] });
            }
            finally
            {
                MobileTests.Exec("delete from zs_closeaccountcatch where id in (991760201,991760202)");
            }
        }

        [Fact]
        public void ClosingOfTheParentCompanyIsFoundThroughTheOrganisationTreeNodes()
        {
            Admin();
            try
            {
                // 上级单位的结构节点 id 与单位 id 不同；上级连同下级封账
                MobileTests.Exec("insert into d_organization(id,code,name,iscompany,invalid) values (991715001,'J15P','上级单位','Y','N'),(991715002,'J15C','下级单位','Y','N')");
                // The tree nodes carry their own ids (991715011/991715012) and point to the orgs
                // through recordid; the child's node has the parent's node as parent.
                MobileTests.Exec("insert into organization_node(id,cardname,parentid,recordid) values (991715011,'D_Organization',null,991715001),(991715012,'D_Organization',991715011,991715002)");
                MobileTests.Exec("insert into d_closeaccounts(id,billcode,begindate,enddate,closeorgname_xid,isjunior) values (991715021,'FZ-J15',date '2031-01-01',date '2031-01-31',991715001,'Y')");
                // Checking the child org finds the parent's closing marked isjunior 'Y' by
                // following the tree nodes, and reports its bill code.
                HybridDictionary found = new CloseAccountController().ExistSameTime(JObject.FromObject(new { orgId = "991715002", beginDate = "2031/01/15", endDate = "2031/02/15", isJunior = "N", currentCloseAccId = "0" }));
                Assert.Equal(new object[] { true, true, "FZ-J15" }, new[] { found["success"], found["existOne"], found["existBillCode"] });
            }
            finally
            {
                MobileTests.Exec("delete from d_closeaccounts where id=991715021");
                MobileTests.Exec("delete from organization_node where id in (991715011,991715012)");
                MobileTests.Exec("delete from d_organization where id in (991715001,991715002)");
            }
        }

        [Fact]
        public void BudgetPaymentsOfAYearAreSummedPerMonth()
        {
            Admin();
            try
            {
                // 2031 年度预算 3 月支付 150；次年支付的记在 12 月
                MobileTests.Exec("insert into d_parameter_line(id,valuename) values (991715031,'2031')");
                MobileTests.Exec("insert into rate_budgetaccount(id,comcode_xid,annual_xid) values (991715032,100000001,991715031)");
                MobileTests.Exec("insert into ad_checkdoc(id,doctype,documentid) values (991715033,'J15支付',991715034)");
                MobileTests.Exec("insert into rate_budgetaccountl(id,budgetid,doctype,docid,amount,opcategory,inserttime) values "
                    + "(991715035,991715032,'J15支付',991715034,100,'支付',timestamp '2031-03-05 10:00:00'),(991715036,991715032,'J15支付',991715034,50,'支付',timestamp '2031-03-20 10:00:00'),"
                    + "(991715037,991715032,'J15支付',991715034,7,'支付',timestamp '2032-01-10 10:00:00')");
                // Category 1 is requested for the company and budget year; Code must be "S",
                // otherwise the controller's message is shown.
                R r = new NkController().GetBudgetTotalByYear(JObject.FromObject(new { comid = "100000001", year = "2031", category = "1" }));
                Assert.True((string)r["Code"] == "S", (string)r["Message"]);
                // The first list in ylist holds twelve monthly sums: 100 + 50 = 150 in the third
                // month, and the payment inserted in the following year is counted in the twelfth
                // slot as 7. Values are reformatted without decimals for comparison.
                List<string> months = ((List<List<string>>)((Hashtable)r["Result"])["ylist"])[0];
                Assert.Equal(new[] { "0", "0", "150", "0", "0", "0", "0", "0", "0", "0", "0", "7" }, months.Select(m => decimal.Parse(m).ToString("0")));
            }
            finally
            {
                MobileTests.Exec("delete from rate_budgetaccountl where id between 991715035 and 991715037");
                MobileTests.Exec("delete from ad_checkdoc where id=991715033");
                MobileTests.Exec("delete from rate_budgetaccount where id=991715032");
                MobileTests.Exec("delete from d_parameter_line where id=991715031");
            }
        }

        [Fact]
        public void ContractCodesAreNumberedPerTypeAndYear()
        {
            Admin();
            string prefix = "J7" + DateTime.Now.ToString("yyyy");
            try
            {
                // Each contract type has its own sequence row, id type + "-HT", with the type and
                // current year as prefix: J7 starts at 7 and K7 at 3.
                MobileTests.Exec("insert into ad_sequence(id,name,prefix,currentnext) values ('J7-HT','C_CONTRACTAPPROVAL_CONTRACTCODE','" + prefix + "',7),('K7-HT','C_CONTRACTAPPROVAL_CONTRACTCODE','K7" + DateTime.Now.ToString("yyyy") + "',3)");
                // The code is prefix plus the next value padded to four digits: 7 gives ...0007.
                Assert.Equal(prefix + "0007", new PurContractController().CreateContractCode(JObject.FromObject(new { htlb = "J7" }))["code"]);
                Assert.Equal("K7" + DateTime.Now.ToString("yyyy") + "0003", new PurContractController().CreateContractCode(JObject.FromObject(new { htlb = "K7" }))["code"]);
                // The second J7 call gets 0008, so each call advances only its own type's counter
                // and the K7 call in between does not affect it.
                Assert.Equal(prefix + "0008", new PurContractController().CreateContractCode(JObject.FromObject(new { htlb = "J7" }))["code"]);
            }
            finally
            {
                MobileTests.Exec("delete from ad_sequence where id in ('J7-HT','K7-HT')");
            }
        }

        [Fact]
        public void ExchangeReturnsTheRecordOfACardByCode()
        {
            Admin();
            // The controller gets a hand-built request; the empty HttpConfiguration is set because
            // Web API response creation reads it from the request.
            ExchangeController exchange = new ExchangeController { Request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1/api/Exchange/GetMessage?cardName=D_ORGANIZATION&code=001001") };
            exchange.Request.SetConfiguration(new System.Web.Http.HttpConfiguration());
            HttpResponseMessage response = exchange.GetMessage();
            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            R r = (R)((ObjectContent)response.Content).Value;
            // The query string selects card D_ORGANIZATION by code 001001, and the single record
            // returned has ID 100000002 as a decimal.
            Assert.Equal(100000002m, ((List<Dictionary<string, object>>)r["Result"]).Single()["ID"]);
        }

        [Fact]
        public void ExpressionIsValidatedAgainstTheCardFields()
        {
            Admin();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Same upward search as the platform tests' helper, so the function directory points
            // at the shipped Web folder before validation.
            while (!File.Exists(Path.Combine(dir, "Web", "PanExpressionOperatorXML.xml")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }
            PanSchemaSimpleExpression.ValidateExpression.ExpressionFunctionXmlDirectory = Path.Combine(dir, "Web");
            // A valid bool expression returns Succeed true, the card fields it uses as CARD.Field,
            // and the translated text with a leading space and a bind parameter.
            R ok = new ExpressionController().ValidateExpression(new VelnoNor.Models.Expression.ValidateInfoModel { Expression = "用户.姓名 = 'x'", ResultType = "bool", CardName = "D_USER", RunOnServer = true });
            IDictionary data = (IDictionary)ok["data"];
            Assert.Equal(true, data["Succeed"]);
            Assert.Equal(new[] { "D_USER.Name" }, (List<string>)data["UsedFields"]);
            Assert.Equal(" :Field_Name = 'x'", data["PSM"]);

            // Comparing the string field with a number is refused: Succeed false.
            R bad = new ExpressionController().ValidateExpression(new VelnoNor.Models.Expression.ValidateInfoModel { Expression = "用户.姓名 > 3", ResultType = "bool", CardName = "D_USER", RunOnServer = true });
            Assert.Equal(false, ((IDictionary)bad["data"])["Succeed"]);
        }

        [Fact]
        public void DateDifferenceStuffAndSpaceAreExpressionFunctions()
        {
            Admin();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Web", "PanExpressionOperatorXML.xml")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            }
            PanSchemaSimpleExpression.ValidateExpression.ExpressionFunctionXmlDirectory = Path.Combine(dir, "Web");
            // Each expression calls date-difference or string functions with units written as
            // text; all three must validate as bool on D_USER, and the failing expression is the
            // assertion message.
            foreach (string expression in new[] { "DateTime_Diff(To_Time('2026-01-01 08:00:00'), To_Time('2026-01-02 20:00:00'), '小时') > 1",
                "Date_Diff(To_Date('2026-01-01'), To_Date('2026-03-01'), '月') > 1", "Stuff(用户.姓名, 0, 1, Space(2)) = 'x'" })
            {
                R r = new ExpressionController().ValidateExpression(new VelnoNor.Models.Expression.ValidateInfoModel { Expression = expression, ResultType = "bool", CardName = "D_USER", RunOnServer = true });
                Assert.True((bool)((IDictionary)r["data"])["Succeed"], expression);
            }
        }

        [Fact]
        public void OcrLogListsTheRecognitionsWithTheirResult()
        {
            Admin();
            try
            {
                // The row is tagged J7-OCR in operationdetail so it can be picked out among any
                // other log rows the filter returns.
                MobileTests.Exec("insert into ad_log(id,ip,operatingdate,operation,goalcard,userid,operationdetail) values (991700801,'127.0.0.1',localtimestamp(0),'验真','失败',100000001,'J7-OCR')");
                // Filters by user name, operation and result; empty dates apply no range and
                // pageIndex 0 reads the first page.
                HybridDictionary log = new MainPageController().showOcrLog(JObject.FromObject(new { name = "管理员", operation = "验真", goalCard = "失败", beginDate = "", endDate = "", pageIndex = "0" }));
                HybridDictionary row = ((IEnumerable)log["data"]).Cast<HybridDictionary>().Single(r => (string)r["operationdetail"] == "J7-OCR");
                Assert.Equal("失败", row["goalcard"]);
            }
            finally
            {
                MobileTests.Exec("delete from ad_log where id=991700801");
            }
        }

        [Fact]
        public void UserToolFindsUsersWithoutTheirPassword()
        {
            Admin();
            // Finding admin by code returns one user whose password field is blanked to an empty
            // string.
            R r = new ICSToolController().FindUser(JObject.FromObject(new { usercode = "admin", username = "", orgname_xid = "" }));
            HybridDictionary admin = ((List<HybridDictionary>)r["data"]).Single();
            Assert.Equal("", admin["password"]);
            // Roles of user 100000001: the first is 系统管理员.
            Assert.Equal("系统管理员", ((List<HybridDictionary>)new ICSToolController().GetRoleAll(JObject.FromObject(new { id = "100000001" }))["data"])[0]["rolename"]);
        }

        [Fact]
        public void OrgTreeTestFindsTheAncestor()
        {
            Admin();
            // Org 100000002 lies below 100000001 in the org tree, so ishave is true.
            Assert.Equal(true, new VelnoNor.Framework.Controllers.ResearchFundsController().IsBothInOneOrgTree(JObject.FromObject(new { youngerOrgId = "100000002", elderOrgId = "100000001" }))["ishave"]);
        }

        [Fact]
        public void MaintenanceMenuListReadsTheMenusOfTheRole()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into ad_menuitem(id,itemcode,itemname,executiveid,sortby) values (991700701,'J7-M2','报销单',1,1)");
                // The menu item is bound to role id 0; GetMenus reports success and returns it
                // with its zjm field.
                MobileTests.Exec("insert into ad_rolemenu(id,menuitemname_xid,rolename_xid) values (991700702,991700701,0)");
                HybridDictionary menus = new TestController().GetMenus();
                Assert.True((bool)menus["success"], (string)menus["message"]);
                VelnoNor.Models.Menu menu = ((List<VelnoNor.Models.Menu>)menus["data"]).Single(m => m.code == "J7-M2");
                Assert.Equal("bxd", menu.zjm);
            }
            finally
            {
                MobileTests.Exec("delete from ad_rolemenu where id=991700702");
                MobileTests.Exec("delete from ad_menuitem where id=991700701");
            }
        }
        [Fact]
        public void RetiredOrgIsRenamedAndDetachedAndRetiredWorkflowCanBeDeleted()
        {
            Admin();
            // Org and workflow actions write log rows, so AD_LOG is rolled back in finally as in
            // the captcha test.
            object logNext = Query("select currentnext from ad_sequence where name='AD_LOG'").Rows[0][0];
            try
            {
                MobileTests.Exec("insert into d_organization(id,code,name,shotname,iscompany,invalid) values (991700801,'J7O','测试处','测试处','N','N')");
                MobileTests.Exec("insert into organization_node(id,cardname,parentid,recordid) values (991700802,'D_Organization',100000001,991700801)");
                MobileTests.Exec("insert into ad_orgmanage(id,orgid,hasdo) values (991700803,991700801,'N'),(991700804,100000002,'N')");
                // 机构下有用户：不允许作废
                Exception refused = Assert.ThrowsAny<Exception>(() => new NkController().InvalidOrg("991700804"));
                Assert.Equal("该机构下存在用户，不允许作废！", refused.Message);

                // For the new org, retiring appends _作废 to the name, marks it invalid, sets its
                // tree node's parent to -1 and marks the manage row done.
                new NkController().InvalidOrg("991700803");
                Assert.Equal(new object[] { "测试处_作废", "Y" }, Query("select name, invalid from d_organization where id=991700801").Rows[0].ItemArray);
                Assert.Equal(-1m, Query("select parentid from organization_node where id=991700802").Rows[0][0]);
                Assert.Equal("Y", Query("select hasdo from ad_orgmanage where id=991700803").Rows[0][0]);

                MobileTests.Exec("insert into ad_workflow(id,code,name,doctypename,isactive,issubworkflow,notusing,organization_xid) values (991700901,'WFJ7D','待作废流程','其他申请','Y','N','N',100000001)");
                MobileTests.Exec("insert into ad_workflowdisable(id,flowid,hasdo) values (991700902,991700901,'N')");
                // A workflow can only be deleted once retired; the first delete throws because
                // notusing is still 'N'.
                Exception notRetired = Assert.ThrowsAny<Exception>(() => new NkController().DeleteWorkFlow("991700902"));
                Assert.Equal("该流程未作废，请先停用后再执行删除操作！", notRetired.Message);
                // InvalidWorkFlow sets notusing to 'Y' for the workflow named by the disable row,
                // after which DeleteWorkFlow removes the workflow row itself.
                new NkController().InvalidWorkFlow("991700902");
                Assert.Equal("Y", Query("select notusing from ad_workflow where id=991700901").Rows[0][0]);
                new NkController().DeleteWorkFlow("991700902");
                Assert.Equal(0, Query("select id from ad_workflow where id=991700901").Rows.Count);
            }
            finally
            {
                MobileTests.Exec("delete from ad_workflowdisablelog where billid=991700902");
                MobileTests.Exec("delete from ad_workflowdisable where id=991700902");
                MobileTests.Exec("delete from ad_workflow where id=991700901");
                MobileTests.Exec("delete from ad_orglog where billid in (991700803,991700804)");
                MobileTests.Exec("delete from ad_orgmanage where id in (991700803,991700804)");
                MobileTests.Exec("delete from organization_node where id=991700802");
                MobileTests.Exec("delete from d_organization where id=991700801");
                MobileTests.Exec("delete from ad_log where id>=" + logNext);
                MobileTests.Exec("update ad_sequence set currentnext=" + logNext + " where name='AD_LOG'");
            }
        }

        [Fact]
        public void OverlappingTripsAndClaimedChildCareMonthsAreReported()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into before_engage(id,billcode) values (991701001,'CC-J7')");
                MobileTests.Exec("insert into before_engagecl(id,sheetpointer_xid,travelerids,travelsdate,traveledate,travelplace_code,travelplace) values (991701002,991701001,'100000001',date '2031-03-01',date '2031-03-05','110000','北京')");
                // A request starting while the seeded trip of user 100000001 is still running
                // overlaps it, and the message names the trip's bill code.
                R overlap = new DocumentController().CheckBusinessPeo(JObject.FromObject(new { peoIDs = "100000001", sDate = "2031-03-04", eDate = "2031-03-08", placeCode = "110000", placeName = "北京", docID = "0" }));
                Assert.Equal(true, overlap["isHas"]);
                Assert.Contains("CC-J7", (string)overlap["msg"]);
                // A request starting the day after the trip ends does not overlap.
                Assert.Equal(false, new DocumentController().CheckBusinessPeo(JObject.FromObject(new { peoIDs = "100000001", sDate = "2031-03-06", eDate = "2031-03-08", placeCode = "110000", placeName = "北京", docID = "0" }))["isHas"]);

                MobileTests.Exec("insert into after_childcarefee(id,billcode,createcode_xid) values (991701011,'BR-J7',100000001)");
                MobileTests.Exec("insert into after_childcarefeel(id,paymonth,sheetpointer_xid) values (991701012,'2031-03',991701011)");
                // Months are sent as a JSON array; each month that already has a claim line for
                // the same user gives one message, so only the first month is reported.
                R months = new DocumentController().CheckTEFBX(JObject.Parse("{\"month\":[\"2031-03\",\"2031-04\"],\"id\":\"0\",\"userid\":\"100000001\"}"));
                Assert.Equal(new[] { "您所申请报销的月份[2031-03]已经存在报销数据，请勿重复申请。" }, (List<string>)months["msg"]);
            }
            finally
            {
                MobileTests.Exec("delete from after_childcarefeel where id=991701012");
                MobileTests.Exec("delete from after_childcarefee where id=991701011");
                MobileTests.Exec("delete from before_engagecl where id=991701002");
                MobileTests.Exec("delete from before_engage where id=991701001");
            }
        }

        [Fact]
        public void ContractValueForTheBidSystemLeavesOutTheCurrentSettlement()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into c_contractapproval(id,contractcode,contractamount,isaudit) values (991701101,'HT-J7',1000,'N')");
                MobileTests.Exec("insert into c_contractaccount(id,billcode_xid) values (991701102,991701101)");
                MobileTests.Exec("insert into c_contractsettleapply(id,billcode,applicationamount) values (991701103,'JS-1',300),(991701104,'JS-2',200)");
                MobileTests.Exec("insert into c_contractsettleledger(id,billcode_xid,contractcode_xid) values (991701105,991701103,991701102),(991701106,991701104,991701102)");
                // Contract amount 1000 with settlements of 300 and 200; asking for settlement
                // 991701104 leaves it out of paid, so unpaid = 1000 − 300 = 700.
                Hashtable value = (Hashtable)new NkController().GetContractVal(JObject.FromObject(new { id = "991701104", contractId = "991701102" }))["Result"];
                Assert.Equal(new object[] { 1000m, 300m, 700m }, new[] { value["amount"], value["paid"], value["unpaid"] });

                // Once audited, the audit amount replaces the contract amount: 900 − 300 = 600.
                MobileTests.Exec("update c_contractapproval set isaudit='Y', auditmoney=900 where id=991701101");
                Assert.Equal(600m, ((Hashtable)new NkController().GetContractVal(JObject.FromObject(new { id = "991701104", contractId = "991701102" }))["Result"])["unpaid"]);
            }
            finally
            {
                MobileTests.Exec("delete from c_contractsettleledger where id in (991701105,991701106)");
                MobileTests.Exec("delete from c_contractsettleapply where id in (991701103,991701104)");
                MobileTests.Exec("delete from c_contractaccount where id=991701102");
                MobileTests.Exec("delete from c_contractapproval where id=991701101");
            }
        }
        [Fact]
        public void BudgetSelectionTableHoldsTheUsersChargeableBudgetLines()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into d_parameter(id,parametercode,parametername) values (991701201,'R_Annual','年度')");
                MobileTests.Exec("insert into d_parameter_line(id,sheetpointer_xid,valuecode,valuename,isinvalid) values (991701202,991701201,'2031','2031','N')");
                MobileTests.Exec("insert into d_financecostsitem(id,annual_xid,comname_xid,fcostsitemc,fcostsitemn,isusing) values (991701203,991701202,100000001,'J7','测试经费','Y')");
                MobileTests.Exec("insert into d_financecostsiteml(id,sheetpointer_xid,fcostsitemlc,fcostsitemln) values (991701204,991701203,'J701','测试项目')");
                MobileTests.Exec("insert into d_financeaccount(id,code,name) values (991701205,'J7302','测试科目')");
                MobileTests.Exec("insert into rate_budgettype(id,name,code) values (991701206,'按总额控制','zekz')");
                MobileTests.Exec("insert into ad_menutree(id,doctype,name) values (991701207,'其他申请','其他申请')");
                MobileTests.Exec("insert into rate_opertypedic(id,code_xid,comname_xid) values (991701208,991701207,100000001)");
                // The budget chain ties year, cost item and line, finance account and budget type
                // to the doc type's menu tree through the operation-type dictionary, all under
                // company 100000001.
                MobileTests.Exec("insert into rate_opertypedicline(id,sheetpointer_xid,financeaccount_xid,annual_xid) values (991701209,991701208,991701205,991701202)");
                // 一条可用（冻结余额800），一条冻结余额为0（不列出）
                MobileTests.Exec("insert into rate_budgetaccount(id,annual_xid,comcode_xid,fcostsitem_xid,fcostsiteml_xid,financeaccount_xid,budgetype_xid,budgetamount,frozenamount,frozenremain,isusedamount,isusedremain) values "
                    + "(991701210,991701202,100000001,991701203,991701204,991701205,991701206,1000,200,800,100,900),(991701211,991701202,100000001,991701203,991701204,991701205,991701206,500,500,0,0,500)");
                JObject select = JObject.FromObject(new { userid = "100000001", doctype = "其他申请", year = "2031", bussinesstype = "", subject = "", subjectl = "", orgid = "100000001", gkselect = "N", gkorg = "" });

                // Called twice on purpose; one row remains afterwards, so a second build replaces
                // the user's earlier rows instead of adding to them.
                Assert.Equal(true, new NkController().CreateBudgetSelectData(select)["Result"]);
                new NkController().CreateBudgetSelectData(select);
                DataTable rows = Query("select budget_xid, budgetamount, frozenremain, orgname_xid from rate_budgettmp where username_xid=100000001 and doctype='其他申请'");
                // Only budget 991701210 is listed, with amount 1000, frozen remain 800 and the
                // company as org.
                Assert.Equal(new object[] { 991701210m, 1000m, 800m, 100000001m }, rows.Rows.Cast<DataRow>().Single().ItemArray);
            }
            finally
            {
                MobileTests.Exec("delete from rate_budgettmp where budget_xid in (991701210,991701211)");
                MobileTests.Exec("delete from rate_budgetaccount where id in (991701210,991701211)");
                MobileTests.Exec("delete from rate_opertypedicline where id=991701209");
                MobileTests.Exec("delete from rate_opertypedic where id=991701208");
                MobileTests.Exec("delete from ad_menutree where id=991701207");
                MobileTests.Exec("delete from rate_budgettype where id=991701206");
                MobileTests.Exec("delete from d_financeaccount where id=991701205");
                MobileTests.Exec("delete from d_financecostsiteml where id=991701204");
                MobileTests.Exec("delete from d_financecostsitem where id=991701203");
                MobileTests.Exec("delete from d_parameter_line where id=991701202");
                MobileTests.Exec("delete from d_parameter where id=991701201");
            }
        }
        [Fact]
        public void BudgetChangeNamesTheNewProjectsThatAlreadyExist()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into d_financecostsitem(id,comname_xid,fcostsitemc,fcostsitemn,isusing) values (991701203,100000001,'J7','测试经费','Y')");
                MobileTests.Exec("insert into d_financecostsiteml(id,sheetpointer_xid,fcostsitemlc,fcostsitemln) values (991701204,991701203,'J701','测试项目')");
                MobileTests.Exec("insert into d_parameter(id,parametercode,parametername) values (991701301,'R_BudgetChange','调整类型')");
                // Adjustment types: 1 追调预算 and 2 新增; the change's two lines are both of type 新增.
                MobileTests.Exec("insert into d_parameter_line(id,sheetpointer_xid,valuecode,valuename) values (991701302,991701301,'1','追调预算'),(991701303,991701301,'2','新增')");
                MobileTests.Exec("insert into rate_budgetchange(id,changetype_xid) values (991701305,991701302)");
                MobileTests.Exec("insert into rate_budgetchangea(id,sheetpointer_xid,type_xid,fcostsitem_xid,fcostsiteml,amount) values (991701306,991701305,991701303,991701203,'测试项目',100),(991701307,991701305,991701303,991701203,'新项目',50)");

                // One new-project line names the existing project 测试项目 under cost item J7, the
                // other a name that does not exist; only the existing one is reported.
                HybridDictionary check = new NkController().BudgetChangeCheck(JObject.FromObject(new { id = "991701305" }));
                Assert.Equal(new object[] { true, "测试项目" }, new[] { check["isHas"], check["xmmc"] });
            }
            finally
            {
                MobileTests.Exec("delete from rate_budgetchangea where sheetpointer_xid=991701305");
                MobileTests.Exec("delete from rate_budgetchange where id=991701305");
                MobileTests.Exec("delete from d_parameter_line where sheetpointer_xid=991701301");
                MobileTests.Exec("delete from d_parameter where id=991701301");
                MobileTests.Exec("delete from d_financecostsiteml where id=991701204");
                MobileTests.Exec("delete from d_financecostsitem where id=991701203");
            }
        }
        [Fact]
        public void OrgAdjustmentRenamesTheOrgAndIsLogged()
        {
            Admin();
            // ModifyOrg writes log rows, so AD_LOG is rolled back in finally.
            object logNext = Query("select currentnext from ad_sequence where name='AD_LOG'").Rows[0][0];
            try
            {
                MobileTests.Exec("insert into d_organization(id,code,name,shotname,iscompany,invalid) values (991701901,'J13O','J13调整前处','J13调整前处','N','N')");
                MobileTests.Exec("insert into ad_orgmanage(id,orgid,hasdo) values (991701903,991701901,'N')");
                MobileTests.Exec("insert into ad_orgmodify(id,sheetpointer_xid,hasdo,oldname,newname,oldshotname,newshotname,oldcode,newcode,oldparentid,newparentid) values (991701904,991701903,'N','J13调整前处','J13调整后处','J13调整前处','J13调整后处','J13O','J13O',100000001,100000001)");
                // 机构调整申请(AD_OrgModify)按所属机构撤销/调整单(AD_OrgManage)取出
                new NkController().ModifyOrg("991701903");
                // Name and short name take the new values, the modify row is marked done, and the
                // org log records 调整机构 under the manage row's id.
                Assert.Equal(new object[] { "J13调整后处", "J13调整后处" }, Query("select name, shotname from d_organization where id=991701901").Rows[0].ItemArray);
                Assert.Equal("Y", Query("select hasdo from ad_orgmodify where id=991701904").Rows[0][0]);
                Assert.Equal("调整机构", Query("select operate from ad_orglog where billid=991701903").Rows[0][0]);
            }
            finally
            {
                MobileTests.Exec("delete from ad_orglog where billid=991701903");
                MobileTests.Exec("delete from ad_orgmodify where id=991701904");
                MobileTests.Exec("delete from ad_orgmanage where id=991701903");
                MobileTests.Exec("delete from d_organization where id=991701901");
                MobileTests.Exec("delete from ad_log where id>=" + logNext);
                MobileTests.Exec("update ad_sequence set currentnext=" + logNext + " where name='AD_LOG'");
            }
        }

        [Fact]
        public void OrgAdjustmentRecodesOnlyTheLeadingCodeOfTheOrgsBelow()
        {
            Admin();
            object logNext = Query("select currentnext from ad_sequence where name='AD_LOG'").Rows[0][0];
            try
            {
                // 机构代码 99 调整为 98：下级 9999 只换开头的 99
                MobileTests.Exec("insert into d_organization(id,code,name,shotname,iscompany,invalid) values (991760101,'99','J60调整处','J60调整处','N','N'),(991760102,'9999','J60下级处','J60下级处','N','N')");
                MobileTests.Exec("insert into ad_orgmanage(id,orgid,hasdo) values (991760103,991760101,'N')");
                MobileTests.Exec("insert into ad_orgmodify(id,sheetpointer_xid,hasdo,oldname,newname,oldshotname,newshotname,oldcode,newcode,oldparentid,newparentid) values (991760104,991760103,'N','J60调整处','J60调整处','J60调整处','J60调整处','99','98',100000001,100000001)");
                new NkController().ModifyOrg("991760103");
                // Only the leading 99 of the child's code is replaced: 9999 becomes 9899, not
                // 9898.
                Assert.Equal(new object[] { "98", "9899" }, Query("select code from d_organization where id in (991760101,991760102) order by id").Rows.Cast<DataRow>().Select(row => row[0]));
            }
            finally
            {
                MobileTests.Exec("delete from ad_orglog where billid=991760103");
                MobileTests.Exec("delete from ad_orgmodify where id=991760104");
                MobileTests.Exec("delete from ad_orgmanage where id=991760103");
                MobileTests.Exec("delete from d_organization where id in (991760101,991760102)");
                MobileTests.Exec("delete from ad_log where id>=" + logNext);
                MobileTests.Exec("update ad_sequence set currentnext=" + logNext + " where name='AD_LOG'");
            }
        }

        [Fact]
        public void ContractRenewalAboveTheAllowedUpliftIsRefused()
        {
            Admin();
            // If the settings table is empty the test adds its own row and deletes it in finally;
            // otherwise it changes the existing rows and nulls the columns again afterwards.
            bool ownSettings = Query("select id from ad_overallcontrol").Rows.Count == 0;
            try
            {
                if (ownSettings) MobileTests.Exec("insert into ad_overallcontrol(id) values (991702001)");
                // Count control off, amount control on, with a maximum uplift of 10 percent.
                MobileTests.Exec("update ad_overallcontrol set isctlrenewcount='N', isctlrenewamount='Y', maxrenewamount=10");
                MobileTests.Exec("insert into c_contracttype(id,ctypename) values (991702002,'服务合同')");
                MobileTests.Exec("insert into c_contractapproval(id,contractamount,contracttype_xid) values (991702003,1000,991702002)");
                MobileTests.Exec("insert into c_contractaccount(id,billcode_xid) values (991702004,991702003)");
                MobileTests.Exec("insert into c_contractrenew(id,oldcontractcode_xid,contractamount,isbatch) values (991702005,991702004,1050,'N'),(991702006,991702004,1200,'N')");
                // On a 1000 contract, renewal 1050 is a 5% rise and passes; 1200 is 20% and is
                // refused with the 10% limit in the message.
                Assert.Equal(true, new PurContractController().HTXQCheck(JObject.FromObject(new { htxqid = "991702005" }))["success"]);
                HybridDictionary refused = new PurContractController().HTXQCheck(JObject.FromObject(new { htxqid = "991702006" }));
                Assert.Equal(new object[] { false, "合同续签金额不得上浮超过原合同的10%，请确认并修改！" }, new[] { refused["success"], refused["msg"] });
            }
            finally
            {
                MobileTests.Exec("delete from c_contractrenew where id in (991702005,991702006)");
                MobileTests.Exec("delete from c_contractaccount where id=991702004");
                MobileTests.Exec("delete from c_contractapproval where id=991702003");
                MobileTests.Exec("delete from c_contracttype where id=991702002");
                MobileTests.Exec(ownSettings ? "delete from ad_overallcontrol where id=991702001" : "update ad_overallcontrol set isctlrenewcount=null, isctlrenewamount=null, maxrenewamount=null");
            }
        }

        [Fact]
        public void BorrowingAboveTheBudgetRemainFailsTheBudgetCheck()
        {
            Admin();
            try
            {
                // 借款申请按表头扣减，按总额控制的预算余额 1000；借款 300 通过，1500 不通过(控制器自验与执行体“预算验证提交前通用”两条路)
                MobileTests.Exec("insert into rate_budgettype(id,name) values (991716001,'按总额控制')");
                MobileTests.Exec("insert into rate_budgetaccount(id,budgetcode,budgetype_xid,frozenamount,frozenremain,isusedamount,isusedremain) values (991716002,'J16',991716001,0,1000,0,1000)");
                MobileTests.Exec("insert into ad_menutree(id,name,doctype) values (991716003,'借款申请','借款申请')");
                MobileTests.Exec("insert into d_parameter_line(id,valuecode,valuename) values (991716004,'BTKJ','表头扣减')");
                MobileTests.Exec("insert into c_budgetconfig(id,code_xid,category_xid,applyfield,payfield) values (991716005,991716003,991716004,'ApplyAmount','PaymentAmount')");
                MobileTests.Exec("insert into before_borrowmoney(id,billcode,budget_xid,applyamount,paymentamount) values (991716006,'JK-J16-1',991716002,300,300),(991716007,'JK-J16-2',991716002,1500,1500)");
                // Type 0 checks the apply amount and type 1 the payment amount; 300 within the
                // 1000 remain passes on both routes.
                Assert.Equal("Y", ((Hashtable)new NkController().BudgetValid(JObject.FromObject(new { doctype = "借款申请", docid = "991716006", type = "0" }))["Result"])["success"]);
                Assert.Equal("Y", ((Hashtable)new NkController().BudgetValidCommon(JObject.FromObject(new { doctype = "借款申请", docid = "991716006", type = "0" }))["Result"])["success"]);
                // 1500 against 1000 is refused on both routes, each message quoting the amount and
                // the remain.
                Hashtable refused = (Hashtable)new NkController().BudgetValid(JObject.FromObject(new { doctype = "借款申请", docid = "991716007", type = "0" }))["Result"];
                Assert.Equal(new object[] { "N", "申请金额【1500】大于预算余额【1000】" }, new[] { refused["success"], refused["Message"] });
                refused = (Hashtable)new NkController().BudgetValidCommon(JObject.FromObject(new { doctype = "借款申请", docid = "991716007", type = "1" }))["Result"];
                Assert.Equal(new object[] { "N", "支付金额【1500】大于预算余额【1000】" }, new[] { refused["success"], refused["Message"] });
            }
            finally
            {
                MobileTests.Exec("delete from before_borrowmoney where id in (991716006,991716007)");
                MobileTests.Exec("delete from c_budgetconfig where id=991716005");
                MobileTests.Exec("delete from d_parameter_line where id=991716004");
                MobileTests.Exec("delete from ad_menutree where id=991716003");
                MobileTests.Exec("delete from rate_budgetaccount where id=991716002");
                MobileTests.Exec("delete from rate_budgettype where id=991716001");
            }
        }

        [Fact]
        public void BorrowingAboveTheFrozenRemainFailsTheApplyCheck()
        {
            Admin();
            try
            {
                // 按总额控制的预算：申请余额(FrozenRemain) 300，支付余额(IsUsedRemain) 1000；借款申请 500 超出申请余额
                MobileTests.Exec("insert into rate_budgettype(id,name) values (991760301,'按总额控制')");
                MobileTests.Exec("insert into rate_budgetaccount(id,budgetcode,budgetype_xid,frozenamount,frozenremain,isusedamount,isusedremain) values (991760302,'J60',991760301,700,300,0,1000)");
                MobileTests.Exec("insert into ad_menutree(id,name,doctype) values (991760303,'借款申请','借款申请')");
                MobileTests.Exec("insert into d_parameter_line(id,valuecode,valuename) values (991760304,'BTKJ','表头扣减')");
                MobileTests.Exec("insert into c_budgetconfig(id,code_xid,category_xid,applyfield,payfield) values (991760305,991760303,991760304,'ApplyAmount','PaymentAmount')");
                MobileTests.Exec("insert into before_borrowmoney(id,billcode,budget_xid,applyamount,paymentamount) values (991760306,'JK-J60',991760302,500,500)");
                // The apply check compares with frozenremain 300, not isusedremain 1000, so 500 is
                // refused.
                Hashtable refused = (Hashtable)new NkController().BudgetValid(JObject.FromObject(new { doctype = "借款申请", docid = "991760306", type = "0" }))["Result"];
                Assert.Equal(new object[] { "N", "申请金额【500】大于预算余额【300】" }, new[] { refused["success"], refused["Message"] });
            }
            finally
            {
                MobileTests.Exec("delete from before_borrowmoney where id=991760306");
                MobileTests.Exec("delete from c_budgetconfig where id=991760305");
                MobileTests.Exec("delete from d_parameter_line where id=991760304");
                MobileTests.Exec("delete from ad_menutree where id=991760303");
                MobileTests.Exec("delete from rate_budgetaccount where id=991760302");
                MobileTests.Exec("delete from rate_budgettype where id=991760301");
            }
        }

        [Fact]
        public void BudgetChangeDetailsMustMatchTheirDepartmentSplitAndNetToZero()
        {
            Admin();
            try
            {
                // 调整预算：部门分解的预算调 +100 只分解了 60；另一行按总额控制调 -50，合计不为 0
                MobileTests.Exec("insert into d_parameter_line(id,valuename) values (991717001,'调整预算')");
                MobileTests.Exec("insert into rate_budgettype(id,name) values (991717002,'按部门分解'),(991717003,'按总额控制')");
                MobileTests.Exec("insert into rate_budgetaccount(id,budgetcode,budgetype_xid) values (991717004,'J17-1',991717002),(991717005,'J17-2',991717003)");
                MobileTests.Exec("insert into rate_budgetchange(id,changetype_xid,billcode) values (991717006,991717001,'TZ-J17')");
                MobileTests.Exec("insert into rate_budgetchangem(id,sheetpointer_xid,budgetcode_xid,amount) values (991717007,991717006,991717004,100),(991717008,991717006,991717005,-50)");
                MobileTests.Exec("insert into rate_budgetchangersvm(id,sheet_xid,amount) values (991717009,991717007,60)");
                // Code "S" means the check ran; the problems found come back in list.
                R r = new NkController().CheckBeforeSubmitYstz(JObject.FromObject(new { id = "991717006" }));
                Assert.True((string)r["Code"] == "S", (string)r["Message"]);
                Assert.Equal(new[] { "行号【1】，该预算为“部门分解”，需填写预算明细，当前预算明细汇总调整金额【60】不等于总调整金额【100】，请修改！", "调整预算：预算间调剂金额之和不为 0.00，请核实并修改！" }, (List<string>)r["list"]);
            }
            finally
            {
                MobileTests.Exec("delete from rate_budgetchangersvm where id=991717009");
                MobileTests.Exec("delete from rate_budgetchangem where sheetpointer_xid=991717006");
                MobileTests.Exec("delete from rate_budgetchange where id=991717006");
                MobileTests.Exec("delete from rate_budgetaccount where id in (991717004,991717005)");
                MobileTests.Exec("delete from rate_budgettype where id in (991717002,991717003)");
                MobileTests.Exec("delete from d_parameter_line where id=991717001");
            }
        }

        [Fact]
        public void ContractSettlementListHoldsTheFinishedSettlementsWithTheirClause()
        {
            Admin();
            try
            {
                // 两张履约申请，只有流程已到结束节点(种子流程 190000013)的一张列出
                MobileTests.Exec("insert into c_contractaccount(id,billcode) values (991718001,'HT-J18')");
                MobileTests.Exec("insert into c_contractsettlemoney(id,sheetpointer_xid,performreason) values (991718002,991718001,'首付款')");
                MobileTests.Exec("insert into c_contractsettleapply(id,billcode,contractcode_xid,createdate,payclause_xid,applicationamount) values "
                    + "(991718003,'LY-J18-1',991718001,date '2031-03-04',991718002,400),(991718004,'LY-J18-2',991718001,date '2031-03-05',991718002,100)");
                MobileTests.Exec("insert into ad_checkdoc(id,doctype,doctablename,documentid,nextnode_xid) values (991718005,'合同履约','C_ContractSettleApply',991718003,190000013),(991718006,'合同履约','C_ContractSettleApply',991718004,190000012)");
                // Only the settlement whose document is at node 190000013 is listed; the other
                // waits at 190000012.
                ArrayList list = (ArrayList)new PurContractController().GetContractSettleList(JObject.FromObject(new { httzid = "991718001" }))["list"];
                HybridDictionary settled = (HybridDictionary)Assert.Single(list);
                // Date, amount and contract code come back as text, and the clause reason is taken
                // from payclause_xid.
                Assert.Equal(new object[] { "LY-J18-1", "2031-03-04", "HT-J18", "400", "首付款" },
                    new[] { settled["billcode"], settled["createDate"], settled["contractCode"], settled["amount"], settled["tkInfo"] });
            }
            finally
            {
                MobileTests.Exec("delete from ad_checkdoc where id in (991718005,991718006)");
                MobileTests.Exec("delete from c_contractsettleapply where id in (991718003,991718004)");
                MobileTests.Exec("delete from c_contractsettlemoney where id=991718002");
                MobileTests.Exec("delete from c_contractaccount where id=991718001");
            }
        }

        [Fact]
        public void NoticeToTheUserIsListedUntilConfirmed()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into ad_notice(id,theme,sign,begindate,enddate,noticetype) values (991701401,'测试通知','Y',date '2020-01-01',date '2099-01-01','通知'),(991701403,'过期通知','Y',date '2020-01-01',date '2020-12-31','通知')");
                MobileTests.Exec("insert into ad_noticepublish(id,sheetpointer_xid,to_usercode_xid,confirmsign) values (991701402,991701401,100000001,'N'),(991701404,991701403,100000001,'N')");
                List<Hashtable> notices = (List<Hashtable>)new MainPageController().GetNoticeList()["data"];
                // Of the test notices (IDs starting 9917), only the one still in its date range is
                // listed; the expired one is not.
                Assert.Equal(new[] { "测试通知" }, notices.Where(n => ((string)n["ID"]).StartsWith("9917")).Select(n => (string)n["THEME"]));

                // Confirming the notice for the user removes it from the list.
                new NkController().UpdateRemindStatus(JObject.FromObject(new { id = "991701401" }));
                Assert.DoesNotContain((List<Hashtable>)new MainPageController().GetNoticeList()["data"], n => (string)n["ID"] == "991701401");
            }
            finally
            {
                MobileTests.Exec("delete from ad_noticepublish where id in (991701402,991701404)");
                MobileTests.Exec("delete from ad_notice where id in (991701401,991701403)");
            }
        }

        [Fact]
        public void PasswordIsResetToTheDefaultOnlyWithTheLastSixDigitsOfTheIdCard()
        {
            TestApp.Start();
            MobileTests.Request(null);
            PanEnvironment.DefaultPassword = "123456"; // 启动时取自 appSettings DefaultPassword
            // reset posts a code and the last six characters of the ID card number and returns the
            // Result hashtable; password reads the stored value.
            Func<string, string, Hashtable> reset = (code, ids) => (Hashtable)new LoginController().ResetPassword(JObject.FromObject(new { code, ids }))["Result"];
            Func<string> password = () => (string)Query("select password from d_user where id=991709001").Rows[0][0];
            try
            {
                MobileTests.Exec("insert into d_user(id,code,name,ids,password) values (991709001,'wj-rp1','重置用户','11010119900101123X','old')");
                // With a wrong six-character suffix the request is refused and the stored password
                // stays as it was.
                Hashtable refused = reset("wj-rp1", "000000");
                Assert.Equal(new object[] { false, "身份证号后六位错误！" }, new[] { refused["success"], refused["message"] });
                Assert.Equal("old", password());
                // With the ID card number used as the code and the right last six characters, the
                // password becomes the DES-encrypted default.
                Assert.Equal(true, reset("11010119900101123X", "01123X")["success"]);
                Assert.Equal(VelnoNor.FileManipuLation.StringDesEncryptDecrypt.DesEncrypt("123456"), password());
            }
            finally
            {
                MobileTests.Exec("delete from d_user where id=991709001");
            }
        }

        [Fact]
        public void ContractChangeContentListsTheChangedAmountAndTheDroppedClause()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into c_contractapproval(id,contractamount,capitalamount) values (991719001,1000,'壹仟元')");
                MobileTests.Exec("insert into c_contractaccount(id,billcode_xid) values (991719002,991719001)");
                MobileTests.Exec("insert into c_contractalter(id,oldcontractcode_xid,contractamount,contractamountpny) values (991719003,991719002,1200,'壹仟贰佰元')");
                MobileTests.Exec("insert into c_contractsettlemoney(id,sheetpointer_xid,performreason,applyamount) values (991719004,991719001,'首付',500),(991719005,991719001,'尾款',500)");
                MobileTests.Exec("insert into c_contractalterperformance(id,sheetpointer_xid,oldtkid,performreason,applyamount) values (991719006,991719003,991719004,'首付',500)");
                // GetContractChangeInfo writes altercontent for change 991719003 and reports
                // success.
                Assert.Equal(true, new PurContractController().GetContractChangeInfo(JObject.FromObject(new { id = 991719003 }))["success"]);
                string content = Query("select altercontent from c_contractalter where id=991719003").Rows[0][0].ToString();
                // Amounts appear with two decimals; the clause not carried into the change (尾款) is
                // listed as deleted, while the carried one, matched through oldtkid, is not
                // mentioned.
                Assert.Contains("原合同金额1000.00-->变更后合同金额1200.00", content);
                Assert.Contains("尾款,条款金额500-->变更后内容：该条款已删除", content);
                Assert.DoesNotContain("首付", content);
            }
            finally
            {
                MobileTests.Exec("delete from c_contractalterperformance where id=991719006");
                MobileTests.Exec("delete from c_contractsettlemoney where id in (991719004,991719005)");
                MobileTests.Exec("delete from c_contractalter where id=991719003");
                MobileTests.Exec("delete from c_contractaccount where id=991719002");
                MobileTests.Exec("delete from c_contractapproval where id=991719001");
            }
        }

        [Fact]
        public void ResearchFundsRequestListsItsMeetingLines()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into before_researchfundshysz(id,sheetpointer_xid) values (991731001,991731000),(991731002,991731000),(991731003,991731009)");
                MobileTests.Exec("insert into before_researchfundshyxy(id,sheetpointer_xid) values (991731004,991731000)");
                // Both meeting line kinds of request 991731000 are returned; lines of another
                // request are left out.
                HybridDictionary lines = new VelnoNor.Framework.Controllers.ResearchFundsController().getSQHYChild(JObject.FromObject(new { id = "991731000" }));
                Assert.True((bool)lines["success"], (string)lines["message"]);
                Assert.Equal(new[] { "991731001", "991731002" }, ((List<HybridDictionary>)lines["list_sz"]).Select(l => l["ID"].ToString()).OrderBy(i => i));
                Assert.Equal("991731004", Assert.Single((List<HybridDictionary>)lines["list_zh"])["ID"].ToString());
            }
            finally
            {
                MobileTests.Exec("delete from before_researchfundshysz where id in (991731001,991731002,991731003)");
                MobileTests.Exec("delete from before_researchfundshyxy where id=991731004");
            }
        }

        [Fact]
        public void TravelOnWayInfoIsWrittenFromTheTripLinesAndReplacedWhenMadeAgain()
        {
            Admin();
            try
            {
                MobileTests.Exec("insert into rate_allcountryarea(id,name,ismaincity) values (991731101,'北京','Y')");
                MobileTests.Exec("insert into before_engagecl(id,sheetpointer_xid,travelplace,travelsdate,traveledate) values (991731103,991731102,'上海',timestamp '2031-05-06 08:00:00',timestamp '2031-05-06 14:30:00')");
                JObject trip = JObject.FromObject(new { DocTableName = "After_EngageCL", BeforeCLID = "991731102", AfterEngageCLID = "991731104" });
                // Called twice on purpose; one row remains afterwards, so the second call replaces
                // the first.
                new VelnoNor.Framework.Controllers.ResearchFundsController().GenerateOnWayInfo(trip);
                R r = new VelnoNor.Framework.Controllers.ResearchFundsController().GenerateOnWayInfo(trip);
                // The trip line runs from 08:00 to 14:30, 6.5 hours on the way, from the main city
                // to the line's place.
                Assert.Equal("北京--上海,在途6.5小时;", r["info"]);
                DataTable rows = Query("select originplace, arrivalplace, onwayspend, afterengageclid, doctablename, createuserid from after_engageonwayinfo where beforedoctablename='Before_EngageCL' and beforedocid=991731102");
                Assert.Equal(new object[] { "北京", "上海", 6.5m, 991731104m, "After_EngageCL", 100000001m }, rows.Rows.Cast<DataRow>().Single().ItemArray);
            }
            finally
            {
                MobileTests.Exec("delete from after_engageonwayinfo where beforedocid=991731102");
                MobileTests.Exec("delete from before_engagecl where id=991731103");
                MobileTests.Exec("delete from rate_allcountryarea where id=991731101");
            }
        }

        [Fact]
        public void BudgetCarryForwardTakesTheDepartmentLinesNotYetCarried()
        {
            Admin();
            try
            {
                // 按部门分解的 2031 年预算两条部门明细，一条已结转(Rate_BudgetForwardDetail.BudgetOrgID)
                MobileTests.Exec("insert into d_parameter_line(id,valuename) values (991731201,'2031')");
                MobileTests.Exec("insert into d_financecostsitem(id,isusing) values (991731202,'Y')");
                MobileTests.Exec("insert into rate_budgettype(id,name) values (991731203,'按部门分解')");
                MobileTests.Exec("insert into rate_budgetaccount(id,annual_xid,fcostsitem_xid,budgetype_xid,isforward) values (991731204,991731201,991731202,991731203,'N')");
                MobileTests.Exec("insert into rate_budgetresolvel(id,sheetpointer_xid,orgcode_xid,budgetamount,frozenamount,frozenremain,isusedamount,isusedremain) values "
                    + "(991731205,991731204,100000002,1000,300,200,400,600),(991731206,991731204,100000001,500,0,0,0,500)");
                MobileTests.Exec("insert into rate_budgetforwarddetail(id,budgetid,budgetorgid) values (991731207,991731204,991731206)");
                // Only the department line not found in rate_budgetforwarddetail is copied into
                // the temp table, with its own amounts and org.
                R r = new NkController().CreateBudgetSelectDataNormal2(JObject.FromObject(new { year = "2031", selectID = "" }));
                Assert.True((string)r["Code"] == "S", (string)r["Message"]);
                DataTable rows = Query("select budget_xid, orgbudgetid, orgname_xid, budgetamount, budgetfrozen, frozenremain, budgetused, isusedremain from rate_budgetforwardtmp where budget_xid=991731204");
                Assert.Equal(new object[] { 991731204m, 991731205m, 100000002m, 1000m, 300m, 200m, 400m, 600m }, rows.Rows.Cast<DataRow>().Single().ItemArray);
            }
            finally
            {
                MobileTests.Exec("delete from rate_budgetforwardtmp where budget_xid=991731204");
                MobileTests.Exec("delete from rate_budgetforwarddetail where id=991731207");
                MobileTests.Exec("delete from rate_budgetresolvel where sheetpointer_xid=991731204");
                MobileTests.Exec("delete from rate_budgetaccount where id=991731204");
                MobileTests.Exec("delete from rate_budgettype where id=991731203");
                MobileTests.Exec("delete from d_financecostsitem where id=991731202");
                MobileTests.Exec("delete from d_parameter_line where id=991731201");
            }
        }

        [Fact]
        public void BudgetCarryForwardTakesABudgetWithoutDepartmentLines()
        {
            Admin();
            try
            {
                // 2032 年预算（非两种命名的控制方式），无部门明细；另有一条已结转的部门明细(Rate_BudgetForwardL.BudgetOrgID)
                MobileTests.Exec("insert into d_parameter_line(id,valuename) values (991760401,'2032')");
                MobileTests.Exec("insert into d_financecostsitem(id,isusing) values (991760402,'Y')");
                MobileTests.Exec("insert into rate_budgettype(id,name) values (991760403,'项目控制')");
                MobileTests.Exec("insert into rate_budgetaccount(id,annual_xid,comcode_xid,fcostsitem_xid,budgetype_xid,isforward,budgetamount,frozenamount,frozenremain,isusedamount,isusedremain) values (991760404,991760401,100000001,991760402,991760403,'N',1000,300,200,400,600)");
                MobileTests.Exec("insert into rate_budgetforwardl(id,budgetid,budgetorgid) values (991760405,991760406,991760407)");
                // Without department lines the budget itself goes into the temp table with its
                // company and amounts; the unrelated carried row does not exclude it.
                R r = new NkController().CreateBudgetSelectDataNormal2(JObject.FromObject(new { year = "2032", selectID = "" }));
                Assert.True((string)r["Code"] == "S", (string)r["Message"]);
                DataTable rows = Query("select budget_xid, orgname_xid, budgetamount, budgetfrozen, frozenremain, budgetused, isusedremain from rate_budgetforwardtmp where budget_xid=991760404");
                Assert.Equal(new object[] { 991760404m, 100000001m, 1000m, 300m, 200m, 400m, 600m }, rows.Rows.Cast<DataRow>().Single().ItemArray);
            }
            finally
            {
                MobileTests.Exec("delete from rate_budgetforwardtmp where budget_xid=991760404");
                MobileTests.Exec("delete from rate_budgetforwardl where id=991760405");
                MobileTests.Exec("delete from rate_budgetaccount where id=991760404");
                MobileTests.Exec("delete from rate_budgettype where id=991760403");
                MobileTests.Exec("delete from d_financecostsitem where id=991760402");
                MobileTests.Exec("delete from d_parameter_line where id=991760401");
            }
        }

        [Fact]
        public void GovernmentPurchaseDetailOfAContractListsThePurchaseLinesOfItsSupplier()
        {
            Admin();
            try
            {
                // 合同来源 001 采购申请单：申请单明细中供应商含合同对方单位的行
                MobileTests.Exec("insert into d_parameter_line(id,valuecode) values (991731301,'001')");
                MobileTests.Exec("insert into c_contractapproval(id,contractsource_xid,applyid,oppositecomname_xid) values (991731302,991731301,991731303,991731304)");
                MobileTests.Exec("insert into c_contractaccount(id,billcode_xid) values (991731305,991731302)");
                MobileTests.Exec("insert into pur_buyapplyl(id,sheetpointer_xid,supplierid) values (991731306,991731303,'991731309,991731304'),(991731307,991731303,'991731309')");
                // supplierid holds a comma-separated list; only the line whose list contains the
                // contract's other party 991731304 is returned.
                R r = new NkController().GetGovDetail(JObject.FromObject(new { accountid = "991731305" }));
                Assert.True((string)r["Code"] == "S", (string)r["Message"]);
                Assert.Equal("991731306", Assert.Single((List<Hashtable>)r["Result"])["ID"]);
            }
            finally
            {
                MobileTests.Exec("delete from pur_buyapplyl where sheetpointer_xid=991731303");
                MobileTests.Exec("delete from c_contractaccount where id=991731305");
                MobileTests.Exec("delete from c_contractapproval where id=991731302");
                MobileTests.Exec("delete from d_parameter_line where id=991731301");
            }
        }

        [Fact]
        public void PurchaseApplyDetailLineAboveTheBudgetRemainFailsTheBudgetCheck()
        {
            Admin();
            try
            {
                // 采购申请按明细扣减(C_BudgetConfig.DocDetailTable = Pur_BuyApplyL)，按总额控制的预算余额 1000；一条明细 1200 不通过
                MobileTests.Exec("insert into rate_budgettype(id,name) values (991732001,'按总额控制')");
                MobileTests.Exec("insert into rate_budgetaccount(id,budgetcode,budgetype_xid,frozenamount,frozenremain,isusedamount,isusedremain) values (991732002,'J32',991732001,0,1000,0,1000)");
                MobileTests.Exec("insert into ad_menutree(id,name,doctype) values (991732003,'采购申请','采购申请')");
                MobileTests.Exec("insert into d_parameter_line(id,valuecode,valuename) values (991732004,'MXKJ','明细扣减')");
                MobileTests.Exec("insert into c_budgetconfig(id,code_xid,category_xid,applyfield,payfield,docdetailtable) values (991732005,991732003,991732004,'ApplyAmount','PaymentAmount','Pur_BuyApplyL')");
                MobileTests.Exec("insert into pur_buyapply(id,billcode) values (991732006,'CG-J32-1'),(991732007,'CG-J32-2')");
                MobileTests.Exec("insert into pur_buyapplyl(id,sheetpointer_xid,budget_xid,applyamount,paymentamount) values (991732008,991732006,991732002,300,300),(991732009,991732006,991732002,400,400),(991732010,991732007,991732002,1200,1200)");
                // The first document's lines of 300 and 400 pass; the second document's single
                // 1200 line is refused, its amount quoted in the message.
                Assert.Equal("Y", ((Hashtable)new NkController().BudgetValid(JObject.FromObject(new { doctype = "采购申请", docid = "991732006", type = "0" }))["Result"])["success"]);
                Hashtable refused = (Hashtable)new NkController().BudgetValid(JObject.FromObject(new { doctype = "采购申请", docid = "991732007", type = "0" }))["Result"];
                Assert.Equal(new object[] { "N", "申请金额【1200】大于预算余额【1000】" }, new[] { refused["success"], refused["Message"] });
            }
            finally
            {
                MobileTests.Exec("delete from pur_buyapplyl where id in (991732008,991732009,991732010)");
                MobileTests.Exec("delete from pur_buyapply where id in (991732006,991732007)");
                MobileTests.Exec("delete from c_budgetconfig where id=991732005");
                MobileTests.Exec("delete from d_parameter_line where id=991732004");
                MobileTests.Exec("delete from ad_menutree where id=991732003");
                MobileTests.Exec("delete from rate_budgetaccount where id=991732002");
                MobileTests.Exec("delete from rate_budgettype where id=991732001");
            }
        }

        [Fact]
        public void PurchaseApplyDetailPaymentAboveTheAllowedOverRatioFailsTheCommonBudgetCheck()
        {
            Admin();
            try
            {
                // 执行体“预算验证提交前通用”按明细扣减的支付验证：付款单据定义 Pur_BuyApply 可超申请 10%；申请 100 付 105 通过，付 115 不通过
                MobileTests.Exec("insert into rate_budgettype(id,name) values (991733001,'按总额控制')");
                MobileTests.Exec("insert into rate_budgetaccount(id,budgetcode,budgetype_xid,frozenamount,frozenremain,isusedamount,isusedremain) values (991733002,'J33',991733001,0,1000,0,1000)");
                MobileTests.Exec("insert into ad_menutree(id,name,doctype) values (991733003,'采购申请','采购申请')");
                MobileTests.Exec("insert into d_parameter_line(id,valuecode,valuename) values (991733004,'MXKJ','明细扣减')");
                MobileTests.Exec("insert into c_budgetconfig(id,code_xid,category_xid,applyfield,payfield,docdetailtable) values (991733005,991733003,991733004,'ApplyAmount','PaymentAmount','Pur_BuyApplyL')");
                MobileTests.Exec("insert into rate_funddoctype(id,paycardname,isover,overratio) values (991733006,'Pur_BuyApply','Y',10)");
                MobileTests.Exec("insert into pur_buyapply(id,billcode) values (991733007,'CG-J33-1'),(991733008,'CG-J33-2')");
                MobileTests.Exec("insert into pur_buyapplyl(id,sheetpointer_xid,budget_xid,applyamount,paymentamount) values (991733009,991733007,991733002,100,105),(991733010,991733008,991733002,100,115)");
                // The payment may exceed the applied 100 by 10 percent, up to 110: 105 passes, 115
                // is refused.
                Assert.Equal("Y", ((Hashtable)new NkController().BudgetValidCommon(JObject.FromObject(new { doctype = "采购申请", docid = "991733007", type = "1" }))["Result"])["success"]);
                Hashtable refused = (Hashtable)new NkController().BudgetValidCommon(JObject.FromObject(new { doctype = "采购申请", docid = "991733008", type = "1" }))["Result"];
                // 消息前缀是单例执行体上次运行的过程名(procName)，随先前的调用而变
                Assert.Equal("N", refused["success"]);
                Assert.EndsWith("单据支付金额【115】已超出事前申请金额【100】的百分之10!", (string)refused["Message"]);
            }
            finally
            {
                MobileTests.Exec("delete from pur_buyapplyl where id in (991733009,991733010)");
                MobileTests.Exec("delete from pur_buyapply where id in (991733007,991733008)");
                MobileTests.Exec("delete from rate_funddoctype where id=991733006");
                MobileTests.Exec("delete from c_budgetconfig where id=991733005");
                MobileTests.Exec("delete from d_parameter_line where id=991733004");
                MobileTests.Exec("delete from ad_menutree where id=991733003");
                MobileTests.Exec("delete from rate_budgetaccount where id=991733002");
                MobileTests.Exec("delete from rate_budgettype where id=991733001");
            }
        }

        [Fact]
        public void HistoryContractGoesToTheDocumentMiddleTableWithItsDepartmentAndCreatorNames()
        {
            Admin();
            try
            {
                // 历史合同(审批单据表 C_CONTRACTAPPROVAL)写入单据中间表：申请部门、申请人是合同卡片选出的承办部门名、创建人名
                MobileTests.Exec("insert into c_contractapproval(id,billcode,contractname,contractdepartcode_xid,createcode_xid) values (991792001,'HT-J92','J92合同',100000002,100000001)");
                MobileTests.Exec("insert into ad_checkdoc(id,doctype,doctablename,documentid) values (991792002,'合同审批','C_CONTRACTAPPROVAL',991792001)");
                // The back-fill writes a middle-table row for the contract's check document; the
                // assertion shows the controller's error if it reports failure.
                HybridDictionary result = new BDAController().AddHistoryContractData();
                Assert.True((bool)result["success"], (string)result["error"]);
                // Department name and creator name come from the ids on the contract; bill code
                // and contract name fill billcode and cause.
                Assert.Equal(new object[] { "办公室", "管理员", "HT-J92", "J92合同" },
                    Query("select applyorgname,applyusername,billcode,cause from zs_ext_docdata where checkdocid=991792002").Rows[0].ItemArray);
            }
            finally
            {
                MobileTests.Exec("delete from zs_ext_docdata where checkdocid=991792002");
                MobileTests.Exec("delete from ad_checkdoc where id=991792002");
                MobileTests.Exec("delete from c_contractapproval where id=991792001");
            }
        }

        [Fact]
        public void DesignerBasicsGiveEveryShippedDocumentTypeItsSheetWindow()
        {
            Admin();
            // 工作流设计器：每个发布的单据类型及其单据窗口(与单据同名)；模型的单据主卡片窗口清单
            Dictionary<string, string> windows = (Dictionary<string, string>)new WorkFlowController().GetBasic()["DocTypeAndWindow"];
            // Keys match the role structure's document types, in the same order.
            Assert.Equal(SelvaNo.PanRoleStructure.GetAllDocTypes().Select(t => t.Name), windows.Keys);
            Assert.Equal("采购申请单", windows["采购申请"]);
            Assert.Equal("合同审批单", windows["合同审批"]);
            // The model's list of main card windows includes those of the shipped document types.
            List<string> cardWindows = (List<string>)new ModelController().getAllDocMainCardWindowName()["list"];
            Assert.Contains("采购申请窗口", cardWindows);
            Assert.Contains("合同审批窗口", cardWindows);
        }

        [Fact]
        public void ContractRenewalIsSubmittedAndRecordedByItsBillCode()
        {
            Admin();
            try
            {
                // 合同续签流程：提交 → 审批(admin) → 结束；单据中间表按发布的数据字段对照(合同续签)记下单据编号、事由与金额
                MobileTests.Exec("insert into ad_workflow(id,code,name,doctypename,isactive,issubworkflow,notusing,organization_xid) values (992010001,'HTXQ','合同续签流程','合同续签','Y','N','N',100000001)");
                MobileTests.Exec("insert into ad_node(id,sheetpointer_xid,nodecode,nodename,nodetype,ticketqty) values (992010011,992010001,'N1','提交','Start',0),(992010012,992010001,'N2','审批','Normal',0),(992010013,992010001,'N3','结束','End',0)");
                MobileTests.Exec("insert into ad_condition(id,sheetpointer_xid,nodefrom_xid,nodeto_xid,conditionpim) values (992010021,992010001,992010011,992010012,''),(992010022,992010001,992010012,992010013,'')");
                MobileTests.Exec("insert into ad_nodeuser(id,sheetpointer_xid,username_xid) values (992010031,992010012,100000001)");
                MobileTests.Exec("insert into c_contractrenew(id,billcode,newcontractname,contractamount) values (992010041,'XQ-A1','物业服务续签',500)");
                MobileTests.Exec("insert into ad_checkdoc(id,doctype,workflow_xid,nextnode_xid,documentid,createbyusername_xid,checkticket,ispaused,doctablename,doccreatetime,lastchecktime) values (992010061,'合同续签',992010001,992010011,992010041,100000001,'1','N','C_ContractRenew',localtimestamp(0),localtimestamp(0))");

                // Submitting moves the renewal to the approval node and writes its middle-table
                // row.
                Assert.Equal(true, Succeed(new WorkFlowController().SubmitDocument(JObject.FromObject(new { CheckDocId = "992010061", AssignUsers = "" }))));
                DataRow recorded = Query("select billcode,cause,applyamount from zs_ext_docdata where checkdocid=992010061").Rows[0];
                // Bill code, new contract name as cause, and the amount as decimal 500.
                Assert.Equal(new object[] { "XQ-A1", "物业服务续签", 500m }, recorded.ItemArray);
            }
            finally
            {
                MobileTests.Exec("delete from zs_ext_docdata where checkdocid=992010061");
                MobileTests.Exec("delete from ad_checkinfo where sheetpointer_xid=992010061");
                MobileTests.Exec("delete from ad_checkuser where checkdocid_xid=992010061");
                MobileTests.Exec("delete from ad_checkdoc where id=992010061");
                MobileTests.Exec("delete from c_contractrenew where id=992010041");
                MobileTests.Exec("delete from ad_nodeuser where id=992010031");
                MobileTests.Exec("delete from ad_condition where sheetpointer_xid=992010001");
                MobileTests.Exec("delete from ad_node where sheetpointer_xid=992010001");
                MobileTests.Exec("delete from ad_workflow where id=992010001");
            }
        }

        [Fact]
        public void ContractChangeListPairsTheFinishedChangeWithItsRevisedContract()
        {
            Admin();
            try
            {
                // 已到结束节点的合同变更单，与按原合同单号找到的修订合同(单号带 -XD)配对列出
                MobileTests.Exec("insert into c_contractapproval(id,billcode,createdate) values (992060001,'HT-F1',date '2031-01-02'),(992060002,'HT-F1-XD1',date '2031-02-03')");
                MobileTests.Exec("insert into c_contractaccount(id,billcode_xid) values (992060003,992060001)");
                MobileTests.Exec("insert into c_contractalter(id,oldcontractcode_xid,billcode,createdate) values (992060004,992060003,'BG-F1',date '2031-02-01')");
                MobileTests.Exec("insert into ad_checkdoc(id,doctype,doctablename,documentid,nextnode_xid) values (992060005,'合同变更补充修订','C_ContractAlter',992060004,190000013)");
                // Exactly one change is listed, paired with the -XD1 contract, each with its date
                // as text.
                HybridDictionary change = (HybridDictionary)Assert.Single((ArrayList)new PurContractController().GetContractChangeList(JObject.FromObject(new { httzid = "992060003" }))["list"]);
                Assert.Equal(new object[] { "BG-F1", "2031-02-01", "HT-F1-XD1", "2031-02-03" }, new[] { change["bgdh"], change["bgsj"], change["lsdh"], change["lssj"] });
            }
            finally
            {
                MobileTests.Exec("delete from ad_checkdoc where id=992060005");
                MobileTests.Exec("delete from c_contractalter where id=992060004");
                MobileTests.Exec("delete from c_contractaccount where id=992060003");
                MobileTests.Exec("delete from c_contractapproval where id in (992060001,992060002)");
            }
        }

        [Fact]
        public void InstallmentsPaidOnAnApplicationAreListedWithTheirBillCodesAndBudget()
        {
            Admin();
            try
            {
                // 支出申请 EJ-ZC-FQ(预算 993200011)的分期付款单 EJ-FQ-1 已付 120：按申请单的单据类型与编号列出
                MobileTests.Exec("insert into fund_expendapply(id,billcode,budget_xid,budgetorgid) values (993200001,'EJ-ZC-FQ',993200011,993200012)");
                MobileTests.Exec("insert into ad_menutree(id,name,doctype) values (993200002,'支出申请','支出申请')");
                MobileTests.Exec("insert into rate_funddoctype(id,code_xid) values (993200003,993200002)");
                MobileTests.Exec("insert into rate_installment(id,billcode,applycode,createcode_xid,docname_xid) values (993200004,'EJ-FQ-1','EJ-ZC-FQ',100000001,993200003)");
                MobileTests.Exec("insert into rate_installmentaccount(id,billcode_xid,billdate,paymentamount) values (993200005,993200004,to_date('2031-05-06','yyyy-mm-dd'),120)");
                // Looked up by the application's doctype and bill code.
                Hashtable data = (Hashtable)new NkController().GetDataFqfk(JObject.FromObject(new { doctype = "支出申请", applyCode = "EJ-ZC-FQ" }))["Result"];
                Assert.True((bool)data["success"], (string)data["message"]);
                // The budget id comes back as text.
                Assert.Equal("993200011", ((Hashtable)data["budget"])["Budget_xID"]);
                Hashtable paid = Assert.Single((List<Hashtable>)data["history"]);
                // The paid installment lists its bill code, date with time, creator's name and
                // amount, all as text.
                Assert.Equal(new object[] { "EJ-FQ-1", "2031-05-06 00:00:00", "管理员", "120" }, new[] { paid["BillCode"], paid["CreateDate"], paid["CreateMan"], paid["PaymentAmount"] });
            }
            finally
            {
                MobileTests.Exec("delete from rate_installmentaccount where id=993200005");
                MobileTests.Exec("delete from rate_installment where id=993200004");
                MobileTests.Exec("delete from rate_funddoctype where id=993200003");
                MobileTests.Exec("delete from ad_menutree where id=993200002");
                MobileTests.Exec("delete from fund_expendapply where id=993200001");
            }
        }
    }
}
