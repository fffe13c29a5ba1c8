/*
 * Exercises the server workflow and related services against a live database, mostly through the
 * seeded "流程申请" workflow. Each workflow test creates a request row with NewApply and drives its
 * check document through IWorkFlowService. It then reads the AD_CheckDoc, AD_CheckUser,
 * AD_CheckInfo and ZS_EXT_DOCDATA tables with raw SQL through the statically imported Exec and
 * Scalar helpers. Every test calls TestApp.Start first. Tests that insert rows or alter node
 * settings undo them in a finally block, so the fixed high IDs can be reused on the next run. The
 * later tests cover SQL-side expressions, toolkit transactions, server task enabling and role menu
 * grants.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using AlveLix;
using AlveLix.DBOperation;
using PanServerExternalFunction;
using VelnoNor;
using VelnoNor.Service;
using Xunit;
using static BackEnd.Tests.FlowTests;

namespace BackEnd.Tests
{
    /// <summary>
    /// 服务器端服务（002/003）的其余工作：单据取回与退回、流程查询、流程事件、SQL端表达式、构件工具事务、角色菜单权限；
    /// 用种子流程"流程申请"(db/seed.sql)；需数据库
    /// </summary>
    public class ServiceJobTests
    {
        /// <summary>
        /// A fresh service object is fetched from the factory on each access, so the tests keep no
        /// service state of their own between calls.
        /// </summary>
        private static IWorkFlowService Flow
        {
            get { return ServiceObjectFactory.GetWorkFlowService(); }
        }

        /// <summary>删除单据及其全部流转记录（含子流程单据、提交失败时留下的流转单据）</summary>
        private static void DropFlow(decimal apply)
        {
            // Every delete below filters through this same subquery, so the AD_CheckDoc rows must
            // be removed last; deleting them earlier would leave the info, user and extension rows
            // unmatched and orphaned.
            string checkDocs = "(select id from AD_CheckDoc where DocumentID=" + apply + " and DocType='流程申请')";
            Exec("delete from ZS_EXT_DOCDATA where CheckDocID in " + checkDocs);
            Exec("delete from AD_CheckInfo where SheetPointer_xID in " + checkDocs);
            Exec("delete from AD_CheckUser where CheckDocID_xID in " + checkDocs);
            Exec("delete from AD_CheckDoc where id in " + checkDocs);
            // The request row goes only after all of its check documents, including any child
            // documents carrying the same DocumentID and DocType, have been removed.
            Exec("delete from Rate_FlowApply where id=" + apply);
        }

        /// <summary>
        /// Returns the raw scalar unconverted; callers compare it with decimal literals such as
        /// 180000011m, so equality depends on the provider boxing the column as decimal.
        /// </summary>
        private static object NextNode(string checkDoc)
        {
            return Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc);
        }

        /// <summary>
        /// Traces one document through fetch, resubmit, approve and reject, checking the node
        /// pointer after each step.
        /// </summary>
        [Fact]
        public void SubmittedDocumentIsWithdrawnByItsCreatorAndRejectedBackToTheStart()
        {
            TestApp.Start();
            PanSession admin = Admin();
            decimal apply = NewApply("SJ-W1", "2000");
            try
            {
                // The final true submits immediately, so the document has already left the start
                // node when the fetch check runs.
                string checkDoc = Flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);
                Assert.True(Flow.CheckCanFetchWorkFlowDocument(admin, checkDoc));
                // Fetching by the creator pulls the document back to node 180000011, which the
                // reject step below confirms is the Start node.
                Flow.FetchWorkFlow(admin, checkDoc);
                Assert.Equal(180000011m, NextNode(checkDoc));

                Flow.SubmitWorkFlow(admin, admin.UserID, checkDoc, "");
                // Approving at the node reached after resubmission moves the pointer on to
                // 180000013.
                Flow.DriveWorkFlow(admin, admin.UserID, checkDoc, new CheckInfoData { IsApproved = true, CheckResult = "同意", CheckType = CheckType.IsApproved });
                Assert.Equal(180000013m, NextNode(checkDoc));

                // Rejecting returns the pointer to the start node, removes every pending
                // AD_CheckUser row for the document and records the node type "Start" in
                // ZS_EXT_DOCDATA; the three asserts below check each of these.
                Flow.RejectWorkFlow(admin, checkDoc, "请补充说明", "");
                Assert.Equal(180000011m, NextNode(checkDoc));
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_CheckUser where CheckDocID_xID=" + checkDoc)));
                Assert.Equal("Start", Scalar("select CurrentNodeType from ZS_EXT_DOCDATA where CheckDocID=" + checkDoc));
            }
            finally
            {
                DropFlow(apply);
            }
        }

        /// <summary>
        /// Turns on two auto-approval flags in the seed nodes so that a single create runs through
        /// both approval nodes without any manual drive.
        /// </summary>
        [Fact]
        public void CreatorAndRepeatCheckerAreApprovedAutomatically()
        {
            TestApp.Start();
            PanSession admin = Admin();
            decimal apply = NewApply("SJ-A1", "2000");
            try
            {
                // 部门审批：制单人是审批人时自动通过；复核：已审批过的审批人自动通过
                Exec("update AD_Node set AutoCheckOwnDoc='Y' where id=180000012");
                Exec("update AD_Node set CanAutoCheck='Y' where id=180000013");

                string checkDoc = Flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);

                // Both nodes were passed automatically, so the pointer sits at 180000014 straight
                // after creation.
                Assert.Equal(180000014m, NextNode(checkDoc));
                // Reading the check results in id order gives the submit entry followed by one
                // entry per automatic pass, in the order the nodes were reached.
                Assert.Equal("同意|审批人即制单人时自动通过|二次审批自动通过", string.Join("|", Array.ConvertAll(
                    Meta.DomainDao.selectSqlWithoutCheck("select CheckResult from AD_CheckInfo where SheetPointer_xID=" + checkDoc + " order by id", null).Tables[0].Select(),
                    r => r[0].ToString())));
            }
            finally
            {
                Exec("update AD_Node set AutoCheckOwnDoc='N' where id=180000012");
                Exec("update AD_Node set CanAutoCheck='N' where id=180000013");
                DropFlow(apply);
            }
        }

        /// <summary>
        /// Builds a two-level workflow in which a main node of type SubWorkFlow starts a child
        /// document and advances only when that child reaches its End node.
        /// </summary>
        [Fact]
        public void SubWorkflowNodeWaitsForTheChildDocumentToEnd()
        {
            TestApp.Start();
            PanSession admin = Admin();
            // A non-admin session whose org 990000121 owns both test workflows, so CreateWorkFlow
            // picks the main workflow for this user.
            PanSession user = new PanSession("svc_sub", "990000241", "子流程测试", "r01", "7", "测试角色", "127.0.0.1", DateTime.Now);
            user.OrgId = "990000121";
            decimal apply = NewApply("SJ-S1", "10");
            try
            {
                Exec("insert into organization_node(id,parentid,recordid,cardname) values(990000021,null,990000121,'D_Organization')");
                Exec("insert into d_user(id,code,name,orgname_xid) values(990000241,'svc_sub','子流程测试',990000121)");
                // 990000901 is marked as a sub-workflow and 990000902 as the main flow; both are
                // for the same document type and organization.
                Exec("insert into ad_workflow(id,code,name,doctypename,isactive,issubworkflow,notusing,organization_xid) values (990000901,'SJS','子流程','流程申请','Y','Y','N',990000121),"
                    + "(990000902,'SJM','主流程','流程申请','Y','N','N',990000121)");
                // The main chain is start, SubWorkFlow node 990000922 and end. Node 990000922
                // names 990000901 in subworkflowcode_xid, and the child chain is simply start and
                // end.
                Exec("insert into ad_node(id,sheetpointer_xid,nodecode,nodename,nodetype,ticketqty,subworkflowcode_xid) values (990000911,990000901,'S1','子开始','Start',0,null),"
                    + "(990000912,990000901,'S2','子结束','End',0,null),(990000921,990000902,'M1','开始','Start',0,null),(990000922,990000902,'M2','会签','SubWorkFlow',0,990000901),"
                    + "(990000923,990000902,'M3','结束','End',0,null)");
                // The edges run start to end in the child, and start to 990000922 to end in the
                // main flow; there are no conditions, so each edge is taken unconditionally.
                Exec("insert into ad_condition(id,sheetpointer_xid,nodefrom_xid,nodeto_xid) values (990000931,990000901,990000911,990000912),(990000932,990000902,990000921,990000922),"
                    + "(990000933,990000902,990000922,990000923)");
                // The approver is attached to the SubWorkFlow node, and the assert below shows the
                // approver is assigned on the child document instead.
                Exec("insert into ad_nodeuser(id,sheetpointer_xid,username_xid) values (990000941,990000922,100000001)");

                string checkDoc = Flow.CreateWorkFlow(user, user.UserID, "流程申请", apply.ToString(), true);
                // The main document waits at its SubWorkFlow node.
                Assert.Equal(990000922m, NextNode(checkDoc));
                // The child document is linked back through MainCheckDocID and starts at its own
                // start node.
                object sub = Scalar("select id from AD_CheckDoc where MainCheckDocID=" + checkDoc);
                Assert.Equal(990000911m, NextNode(sub.ToString()));
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from AD_CheckUser where CheckDocID_xID=" + sub + " and ToUser_xID=100000001")));

                // Approving the child is the only manual step; it moves the child to its End node,
                // and that completion moves the main document past the sub-workflow node.
                Flow.DriveWorkFlow(admin, admin.UserID, sub.ToString(), new CheckInfoData { IsApproved = true, CheckResult = "同意", CheckType = CheckType.IsApproved });

                Assert.Equal(990000912m, NextNode(sub.ToString()));
                Assert.Equal(990000923m, NextNode(checkDoc));
            }
            finally
            {
                // The documents are dropped before the workflow definitions, and the org is
                // dropped after the user that references it.
                DropFlow(apply);
                Exec("delete from ad_nodeuser where id=990000941");
                Exec("delete from ad_condition where id between 990000931 and 990000933");
                Exec("delete from ad_node where id between 990000911 and 990000923");
                Exec("delete from ad_workflow where id in (990000901, 990000902)");
                Exec("delete from d_user where id=990000241");
                Exec("delete from organization_node where id=990000021");
            }
        }

        /// <summary>
        /// Checks the read-only workflow queries on a freshly submitted document, then confirms
        /// that an unrelated user can neither drive nor fetch it.
        /// </summary>
        [Fact]
        public void WorkflowQueriesFollowTheEdgeTheDocumentTakes()
        {
            TestApp.Start();
            PanSession admin = Admin();
            decimal apply = NewApply("SJ-Q1", "2000");
            try
            {
                string checkDoc = Flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);

                // The seed workflow 180000001 has four nodes: 180000011 to 180000014.
                Assert.Equal(4, Flow.GetWorkFlowDataSetInfo(admin, "180000001").Tables["AD_Node"].Rows.Count);
                // The service resolves the next node after 180000012 from the seed edges, which
                // gives 180000013.
                Assert.Equal("180000013", Flow.GetNextNodeID(admin, checkDoc, "180000012"));
                Assert.Equal(new List<string> { "100000001" }, Flow.GetChecker(admin, checkDoc, "180000013", ""));

                decimal current = 0m;
                List<decimal> passed = new List<decimal>(), predicted = new List<decimal>();
                // Fills the three ref arguments: the current node, the nodes already passed, and
                // the nodes still ahead in route order.
                Flow.GetCheckDocNodeList(admin, decimal.Parse(checkDoc), ref current, ref passed, ref predicted);
                Assert.Equal(180000012m, current);
                Assert.Contains(180000011m, passed);
                // The predicted list is ordered, so this also checks that it follows the edge
                // order rather than the ID order.
                Assert.Equal(new List<decimal> { 180000013m, 180000014m }, predicted);

                // 不是节点审批人的用户不能审批
                PanSession other = new PanSession("svc_other", "990000231", "其他用户", "r01", "7", "测试角色", "127.0.0.1", DateTime.Now);
                // The session 990000231 is not a node approver, so DriveWorkFlow throws; only the
                // message text is checked, not the exception type.
                Exception refused = Assert.ThrowsAny<Exception>(() => Flow.DriveWorkFlow(other, other.UserID, checkDoc, new CheckInfoData { IsApproved = true, CheckResult = "同意" }));
                Assert.Contains("单据已经流转或您不是节点审批人", refused.Message);
                Assert.False(Flow.CheckCanFetchWorkFlowDocument(other, checkDoc));
            }
            finally
            {
                DropFlow(apply);
            }
        }

        /// <summary>
        /// Shows that the after-submit event hook names an executive, and that the executive runs
        /// during CreateWorkFlow.
        /// </summary>
        [Fact]
        public void SubmitEventRunsTheExecutiveItNames()
        {
            TestApp.Start();
            PanSession admin = Admin();
            decimal apply = NewApply("SJ-E1", "5");
            try
            {
                // One attachment that is not a system upload and not discarded, so the executive's
                // count for this request becomes 1.
                Exec("insert into Attacher(ID, CardName, RecordID, DocName, SystemUpload, Discard) values(990000601, 'Rate_FlowApply', " + apply + ", 'a.pdf', 'N', 'N')");
                // The hook is static, so it is cleared in the finally block; leaving it set would
                // run the executive on every later submit in the test run.
                WorkFlowEventManager.evAfterSubmitWorkFlowEvent = id => "更新单据附件数量值到附件张数";

                Flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);

                // The Attacher column is filled in by the executive, not by this test.
                Assert.Equal(1m, Scalar("select Attacher from Rate_FlowApply where id=" + apply));
            }
            finally
            {
                WorkFlowEventManager.evAfterSubmitWorkFlowEvent = null;
                Exec("delete from Attacher where id=990000601");
                DropFlow(apply);
            }
        }

        /// <summary>
        /// Reads the request list in two modes and checks that the submitted document appears in
        /// each, along with its check document.
        /// </summary>
        [Fact]
        public void DocumentListsShowWaitingAndApprovedDocumentsWithTheirCheckDocs()
        {
            TestApp.Start();
            PanSession admin = Admin();
            decimal apply = NewApply("SJ-L1", "2000");
            try
            {
                string checkDoc = Flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);
                // These are filled through ref parameters by ReadLimitedDataReturnTotalDataSet;
                // the paging outputs are not asserted.
                DataTable page = null;
                DataSet checkDocs = null;
                string tree = "", thisStart = "", thisCount = "", totalCount = "";

                // 待我审批
                Meta.ReadLimitedDataReturnTotalDataSet(admin, VelnoNor.Utils.ParameterHelper.GetReadParameter("Rate_FlowApply"), ref page, ref tree, "Check", 1, 50, "流程申请",
                    new DocLimitData { OperateType = "ReAudit" }, ref checkDocs, ref thisStart, ref thisCount, ref totalCount);
                // "Check" mode with OperateType ReAudit lists documents waiting for this user; the
                // row carries its CheckDocID and its current node, 180000012.
                DataRow[] mine = page.Select("CheckDocID=" + checkDoc);
                Assert.Single(mine);
                Assert.Equal(180000012m, Convert.ToDecimal(mine[0]["NodeID"]));
                // The matching check document comes back separately in checkDocs, in a table named
                // AD_CheckDoc.
                Assert.Single(checkDocs.Tables["AD_CheckDoc"].Select("ID=" + checkDoc));

                // 今天经我审批（提交）
                page = null;
                // "Review" mode with Audit and DatePeriod Today lists documents this user handled
                // today, and the submit at creation counts as one.
                Meta.ReadLimitedDataReturnTotalDataSet(admin, VelnoNor.Utils.ParameterHelper.GetReadParameter("Rate_FlowApply"), ref page, ref tree, "Review", 1, 50, "流程申请",
                    new DocLimitData { OperateType = "Audit", DatePeriod = "Today" }, ref checkDocs, ref thisStart, ref thisCount, ref totalCount);
                Assert.Single(page.Select("CheckDocID=" + checkDoc));
            }
            finally
            {
                DropFlow(apply);
            }
        }

        /// <summary>
        /// Checks that deleting a workflow by card name cascades to its nodes, edges and node
        /// users.
        /// </summary>
        [Fact]
        public void DeletingAWorkflowDeletesItsNodesEdgesAndNodeUsers()
        {
            TestApp.Start();
            try
            {
                Exec("insert into ad_workflow(id,code,name,doctypename,isactive,issubworkflow,notusing,organization_xid) values (990000801,'SJD','删除测试','其他申请','Y','N','N',100000001)");
                // The self-loop edge on 990000811 only gives the cascade an AD_Condition row to
                // remove.
                Exec("insert into ad_node(id,sheetpointer_xid,nodecode,nodename,nodetype,ticketqty) values (990000811,990000801,'N1','提交','Start',0)");
                Exec("insert into ad_condition(id,sheetpointer_xid,nodefrom_xid,nodeto_xid) values (990000821,990000801,990000811,990000811)");
                Exec("insert into ad_nodeuser(id,sheetpointer_xid,username_xid) values (990000831,990000811,100000001)");

                // The return value is the number of workflows deleted, so 1 means the single ID
                // was found.
                Assert.Equal(1, Meta.DeletebyCardName(MobileTests.Admin(), "AD_WorkFlow", new[] { 990000801m }));

                // Summing the four counts into one scalar means a single 0 proves that all four
                // rows are gone.
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select (select count(1) from ad_workflow where id=990000801) + (select count(1) from ad_node where id=990000811)"
                    + " + (select count(1) from ad_condition where id=990000821) + (select count(1) from ad_nodeuser where id=990000831)")));
            }
            finally
            {
                // These deletes only matter if the cascade failed; on success they affect no rows.
                Exec("delete from ad_nodeuser where id=990000831");
                Exec("delete from ad_condition where id=990000821");
                Exec("delete from ad_node where id=990000811");
                Exec("delete from ad_workflow where id=990000801");
            }
        }

        /// <summary>
        /// Evaluates expressions in which :name placeholders are bound from the parameter XML: a
        /// named field of the first document row, or a session value when FieldName is empty.
        /// </summary>
        [Fact]
        public void SqlSideExpressionReadsDocumentFieldsAndSessionValues()
        {
            TestApp.Start();
            DataTable doc = new DataTable();
            doc.Columns.Add("Amount", typeof(decimal));
            doc.Rows.Add(1500m);
            // Amount comes from the DataTable column. paramete_CurrentUserID has no field name,
            // and the first assert shows it is bound to the session's user ID.
            string parameters = "<Parameters><Parameter Name=\"amt\" FieldName=\"Amount\" Type=\"decimal\"/><Parameter Name=\"paramete_CurrentUserID\" FieldName=\"\" Type=\"integer\"/></Parameters>";
            PanSession admin = MobileTests.Admin();

            // With Amount 1500, 1500 > 1000 holds and the user ID matches, so the result is true.
            Assert.True(Meta.GetBoolExpressionValue(admin, doc, ":amt > 1000 and :paramete_CurrentUserID = " + admin.UserID, parameters));
            Assert.False(Meta.GetBoolExpressionValue(admin, doc, ":amt > 2000", parameters));
            // 1500 * 2 = 3000, truncated and returned as the string "3000".
            Assert.Equal("3000", Meta.GetExpressionValue(admin, doc, "trunc(:amt * 2)", parameters));
        }

        /// <summary>
        /// Checks that an exception thrown inside ExecTx undoes the insert made within the same
        /// transaction.
        /// </summary>
        [Fact]
        public void PlugInToolkitTransactionRollsBackItsInsertsOnError()
        {
            TestApp.Start();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = MobileTests.Admin();
            try
            {
                // The trailing "SJ-T1" reaches the delegate as args[0] and becomes the BillCode.
                Assert.ThrowsAny<Exception>(() => run.DBFunction.ExecTx(args =>
                {
                    NameValueCollection values = new NameValueCollection();
                    values.Add("BillCode", (string)args[0]);
                    values.Add("Amount", "1");
                    run.DBFunction.Insert("Rate_FlowApply", values);
                    // Throwing after the insert forces the rollback, and ExecTx lets the exception
                    // propagate to ThrowsAny.
                    throw new Exception("中止");
                }, "SJ-T1"));
                IPanExternalDbParameters parameters = run.DBFunction.CreateParameters();
                parameters.Add("code", DbType.String).Value = "SJ-T1";
                // The count is read through the toolkit's own parameterised query; 0 shows the
                // rolled-back insert is not visible.
                Assert.Equal(0m, Convert.ToDecimal(run.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from Rate_FlowApply where BillCode=:code", parameters)));
            }
            finally
            {
                // Removes the row only if the rollback did not.
                Exec("delete from Rate_FlowApply where BillCode='SJ-T1'");
            }
        }

        /// <summary>
        /// Checks that EnableTask refuses a schedule with an empty minute, and that enabling and
        /// disabling a task adds it to and removes it from the manager.
        /// </summary>
        [Fact]
        public void ServerTaskIsEnabledOnlyWithACompleteSchedule()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            ITaskManager tasks = ServiceObjectFactory.GetTaskManagerService();
            try
            {
                // Every schedule field is filled except OnMinute, which is empty.
                Exec("insert into AD_ServerTask(ID,Name,EnableRun,RunExpression,OnYear,OnMonth,OnMonthDay,OnHour,OnMinute) values (990001001,'服务测试任务','N','服务测试插件','*','*','*','3','')");
                Exception refused = Assert.ThrowsAny<Exception>(() => tasks.EnableTask(admin, 990001001m, true));
                Assert.Contains("Minute value is null", refused.Message);

                Exec("update AD_ServerTask set OnMinute='30' where id=990001001");
                // With OnMinute at 30 the schedule is complete; enabling returns true, writes
                // EnableRun = 'Y' and registers the task so that GetTask finds it.
                Assert.True(tasks.EnableTask(admin, 990001001m, true));
                Assert.Equal("Y", Scalar("select EnableRun from AD_ServerTask where id=990001001"));
                Assert.NotNull(tasks.GetTask("990001001"));

                // Disabling unregisters the task; the EnableRun column is not checked after this.
                tasks.EnableTask(admin, 990001001m, false);
                Assert.Null(tasks.GetTask("990001001"));
            }
            finally
            {
                Exec("delete from AD_ServerTask where id=990001001");
            }
        }

        /// <summary>
        /// Checks that SaveRoleMenu grants rows per role and that revoking a parent role also
        /// removes the grant from its child roles.
        /// </summary>
        [Fact]
        public void RoleMenuIsGrantedAndRevokedDownTheRoleTree()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            try
            {
                Exec("insert into ROLESTREE(ROLEID, ROLECODE, ROLENAME, ROLEENABLE, FATHERID_XID) values(990000701, 'svc_p', '测试父角色', 'Y', 100000001)");
                // The child role's FATHERID_XID points to 990000701, which is what the revoke
                // cascade follows.
                Exec("insert into ROLESTREE(ROLEID, ROLECODE, ROLENAME, ROLEENABLE, FATHERID_XID) values(990000702, 'svc_c', '测试子角色', 'Y', 990000701)");
                Exec("insert into AD_MENUITEM(ID, ITEMNAME, ITEMCODE) values(990000711, '测试菜单', 'SVC_MENU')");
                ISysFuncServiceStub sysFunc = ServiceObjectFactory.GetsysFuncService();

                // Each Row grants SVC_MENU to one role; two rows give two AD_ROLEMENU rows for
                // menu item 990000711.
                sysFunc.SaveRoleMenu(admin, "<Rows><Row MENUID=\"SVC_MENU\" ROLEID=\"990000701\" DOESVISIBLE=\"Y\"/><Row MENUID=\"SVC_MENU\" ROLEID=\"990000702\" DOESVISIBLE=\"Y\"/></Rows>");
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from AD_ROLEMENU where MENUITEMNAME_XID=990000711")));

                // 收回父角色的菜单时，下级角色一并收回
                sysFunc.SaveRoleMenu(admin, "<Rows><Row MENUID=\"SVC_MENU\" ROLEID=\"990000701\" DOESVISIBLE=\"N\"/></Rows>");
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_ROLEMENU where MENUITEMNAME_XID=990000711")));
            }
            finally
            {
                // AD_ROLEMENU references the menu item, so it is cleared first.
                Exec("delete from AD_ROLEMENU where MENUITEMNAME_XID=990000711");
                Exec("delete from AD_MENUITEM where ID=990000711");
                Exec("delete from ROLESTREE where ROLEID in (990000701, 990000702)");
            }
        }
    }
}
