using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Reflection;
using AlveLix;
using AlveLix.DBOperation;
using PanServerExternalFunction;
using VelnoNor;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 服务器端服务（002/003）的其余工作：单据取回与退回、流程查询、流程事件、SQL端表达式、构件工具事务、角色菜单权限；
    /// 用种子流程"流程申请"(db/seed.sql tryflow)；需数据库(TestDb)
    /// </summary>
    public class ServiceJobTests
    {
        private static void EnsureFlow()
        {
            typeof(FlowTests).GetMethod("EnsureFlow", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        private static IMetaServiceStub Meta
        {
            get { return ServiceObjectFactory.GetMetaService(); }
        }

        private static IWorkFlowService Flow
        {
            get { return ServiceObjectFactory.GetWorkFlowService(); }
        }

        private static object Scalar(string sql)
        {
            return Meta.DomainDao.selectScalar(MobileTests.Admin(), sql);
        }

        private static void Exec(string sql)
        {
            Meta.DomainDao.exec_sql(MobileTests.Admin(), sql);
        }

        private static PanSession Admin()
        {
            PanSession session = MobileTests.Admin();
            session.OrgId = "100000002";
            return session;
        }

        private static decimal NewApply(string billCode, string amount)
        {
            NameValueCollection values = new NameValueCollection();
            values.Add("BillCode", billCode);
            values.Add("Cause", "出差");
            values.Add("Amount", amount);
            return decimal.Parse(Meta.CreateSingle(MobileTests.Admin(), "Rate_FlowApply", values).GetIdValue());
        }

        private static void DropFlow(string checkDoc, decimal apply)
        {
            if (checkDoc != null)
            {
                Exec("delete from ZS_EXT_DOCDATA where CheckDocID=" + checkDoc);
                Exec("delete from AD_CheckInfo where SheetPointer_xID=" + checkDoc);
                Exec("delete from AD_CheckUser where CheckDocID_xID=" + checkDoc);
                Exec("delete from AD_CheckDoc where id=" + checkDoc);
            }
            Exec("delete from Rate_FlowApply where id=" + apply);
        }

        private static object NextNode(string checkDoc)
        {
            return Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc);
        }

        [Fact]
        public void SubmittedDocumentIsWithdrawnByItsCreatorAndRejectedBackToTheStart()
        {
            EnsureFlow();
            PanSession admin = Admin();
            decimal apply = NewApply("SJ-W1", "2000");
            string checkDoc = null;
            try
            {
                checkDoc = Flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);
                Assert.True(Flow.CheckCanFetchWorkFlowDocument(admin, checkDoc));
                Flow.FetchWorkFlow(admin, checkDoc);
                Assert.Equal(180000011m, NextNode(checkDoc));

                Flow.SubmitWorkFlow(admin, admin.UserID, checkDoc, "");
                Flow.DriveWorkFlow(admin, admin.UserID, checkDoc, new CheckInfoData { IsApproved = true, CheckResult = "同意", CheckType = CheckType.IsApproved });
                Assert.Equal(180000013m, NextNode(checkDoc));

                Flow.RejectWorkFlow(admin, checkDoc, "请补充说明", "");
                Assert.Equal(180000011m, NextNode(checkDoc));
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_CheckUser where CheckDocID_xID=" + checkDoc)));
                Assert.Equal("Start", Scalar("select CurrentNodeType from ZS_EXT_DOCDATA where CheckDocID=" + checkDoc));
            }
            finally
            {
                DropFlow(checkDoc, apply);
            }
        }

        [Fact]
        public void WorkflowQueriesFollowTheEdgeTheDocumentTakes()
        {
            EnsureFlow();
            PanSession admin = Admin();
            decimal apply = NewApply("SJ-Q1", "2000");
            string checkDoc = null;
            try
            {
                checkDoc = Flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);

                Assert.Equal(4, Flow.GetWorkFlowDataSetInfo(admin, "180000001").Tables["AD_Node"].Rows.Count);
                Assert.Equal("180000013", Flow.GetNextNodeID(admin, checkDoc, "180000012"));
                Assert.Equal(new List<string> { "100000001" }, Flow.GetChecker(admin, checkDoc, "180000013", ""));

                decimal current = 0m;
                List<decimal> passed = new List<decimal>(), predicted = new List<decimal>();
                Flow.GetCheckDocNodeList(admin, decimal.Parse(checkDoc), ref current, ref passed, ref predicted);
                Assert.Equal(180000012m, current);
                Assert.Contains(180000011m, passed);
                Assert.Equal(new List<decimal> { 180000013m, 180000014m }, predicted);

                // 不是节点审批人的用户不能审批
                PanSession other = new PanSession("svc_other", "990000231", "其他用户", "r01", "7", "测试角色", "127.0.0.1", DateTime.Now);
                Exception refused = Assert.ThrowsAny<Exception>(() => Flow.DriveWorkFlow(other, other.UserID, checkDoc, new CheckInfoData { IsApproved = true, CheckResult = "同意" }));
                Assert.Contains("单据已经流转或您不是节点审批人", refused.Message);
                Assert.False(Flow.CheckCanFetchWorkFlowDocument(other, checkDoc));
            }
            finally
            {
                DropFlow(checkDoc, apply);
            }
        }

        [Fact]
        public void SubmitEventRunsTheExecutiveItNames()
        {
            EnsureFlow();
            PanSession admin = Admin();
            decimal apply = NewApply("SJ-E1", "5");
            string checkDoc = null;
            try
            {
                Exec("insert into Attacher(ID, CardName, RecordID, DocName, SystemUpload, Discard) values(990000601, 'Rate_FlowApply', " + apply + ", 'a.pdf', 'N', 'N')");
                WorkFlowEventManager.evAfterSubmitWorkFlowEvent = id => "更新单据附件数量值到附件张数";

                checkDoc = Flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);

                Assert.Equal(1m, Scalar("select Attacher from Rate_FlowApply where id=" + apply));
            }
            finally
            {
                WorkFlowEventManager.evAfterSubmitWorkFlowEvent = null;
                Exec("delete from Attacher where id=990000601");
                DropFlow(checkDoc, apply);
            }
        }

        [Fact]
        public void SqlSideExpressionReadsDocumentFieldsAndSessionValues()
        {
            EnsureFlow();
            DataTable doc = new DataTable();
            doc.Columns.Add("Amount", typeof(decimal));
            doc.Rows.Add(1500m);
            string parameters = "<Parameters><Parameter Name=\"amt\" FieldName=\"Amount\" Type=\"decimal\"/><Parameter Name=\"paramete_CurrentUserID\" FieldName=\"\" Type=\"integer\"/></Parameters>";
            PanSession admin = MobileTests.Admin();

            Assert.True(Meta.GetBoolExpressionValue(admin, doc, ":amt > 1000 and :paramete_CurrentUserID = " + admin.UserID, parameters));
            Assert.False(Meta.GetBoolExpressionValue(admin, doc, ":amt > 2000", parameters));
            Assert.Equal("3000", Meta.GetExpressionValue(admin, doc, "trunc(:amt * 2)", parameters));
        }

        [Fact]
        public void PlugInToolkitTransactionRollsBackItsInsertsOnError()
        {
            EnsureFlow();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = MobileTests.Admin();
            try
            {
                Assert.ThrowsAny<Exception>(() => run.DBFunction.ExecTx(args =>
                {
                    NameValueCollection values = new NameValueCollection();
                    values.Add("BillCode", (string)args[0]);
                    values.Add("Amount", "1");
                    run.DBFunction.Insert("Rate_FlowApply", values);
                    throw new Exception("中止");
                }, "SJ-T1"));
                IPanExternalDbParameters parameters = run.DBFunction.CreateParameters();
                parameters.Add("code", DbType.String).Value = "SJ-T1";
                Assert.Equal(0m, Convert.ToDecimal(run.DBFunction.ExecuteScalar(CommandType.Text, "select count(1) from Rate_FlowApply where BillCode=:code", parameters)));
            }
            finally
            {
                Exec("delete from Rate_FlowApply where BillCode='SJ-T1'");
            }
        }

        [Fact]
        public void RoleMenuIsGrantedAndRevokedDownTheRoleTree()
        {
            EnsureFlow();
            PanSession admin = MobileTests.Admin();
            try
            {
                Exec("insert into ROLESTREE(ROLEID, ROLECODE, ROLENAME, ROLEENABLE, FATHERID_XID) values(990000701, 'svc_p', '测试父角色', 'Y', 100000001)");
                Exec("insert into ROLESTREE(ROLEID, ROLECODE, ROLENAME, ROLEENABLE, FATHERID_XID) values(990000702, 'svc_c', '测试子角色', 'Y', 990000701)");
                Exec("insert into AD_MENUITEM(ID, ITEMNAME, ITEMCODE) values(990000711, '测试菜单', 'SVC_MENU')");
                ISysFuncServiceStub sysFunc = ServiceObjectFactory.GetsysFuncService();

                sysFunc.SaveRoleMenu(admin, "<Rows><Row MENUID=\"SVC_MENU\" ROLEID=\"990000701\" DOESVISIBLE=\"Y\"/><Row MENUID=\"SVC_MENU\" ROLEID=\"990000702\" DOESVISIBLE=\"Y\"/></Rows>");
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from AD_ROLEMENU where MENUITEMNAME_XID=990000711")));

                // 收回父角色的菜单时，下级角色一并收回
                sysFunc.SaveRoleMenu(admin, "<Rows><Row MENUID=\"SVC_MENU\" ROLEID=\"990000701\" DOESVISIBLE=\"N\"/></Rows>");
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_ROLEMENU where MENUITEMNAME_XID=990000711")));
            }
            finally
            {
                Exec("delete from AD_ROLEMENU where MENUITEMNAME_XID=990000711");
                Exec("delete from AD_MENUITEM where ID=990000711");
                Exec("delete from ROLESTREE where ROLEID in (990000701, 990000702)");
            }
        }
    }
}
