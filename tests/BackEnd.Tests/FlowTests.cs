using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Xml;
using AlveLix;
using SelvaNo;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 表单数据服务、审批流程、插件调度与卡片触发器（002/003），用随应用发布的元数据(流程申请 Rate_FlowApply)和种子流程(db/seed.sql)；需数据库
    /// </summary>
    public class FlowTests
    {
        /// <summary>
        /// Resolved through the factory on every access rather than kept in a field.
        /// </summary>
        internal static IMetaServiceStub Meta
        {
            get { return ServiceObjectFactory.GetMetaService(); }
        }

        /// <summary>
        /// Runs raw SQL as the plain admin session. Numeric columns are compared against decimal
        /// literals such as 180000012m, and counts go through Convert.ToDecimal, so no particular
        /// count type is relied on.
        /// </summary>
        internal static object Scalar(string sql)
        {
            return Meta.DomainDao.selectScalar(MobileTests.Admin(), sql);
        }

        internal static void Exec(string sql)
        {
            Meta.DomainDao.exec_sql(MobileTests.Admin(), sql);
        }

        /// <summary>删除流程提交所建的审批单及其审批人、审批意见与单据数据(未提交成功时 checkDoc 为空)</summary>
        internal static void DeleteCheckDoc(string checkDoc)
        {
            // checkDoc stays null when CreateWorkFlow threw, so finally blocks can call this
            // without checking.
            if (checkDoc != null)
            {
                // Rows that carry the check document id go first and the AD_CheckDoc row goes
                // last.
                Exec("delete from ZS_EXT_DOCDATA where CheckDocID=" + checkDoc);
                Exec("delete from AD_CheckInfo where SheetPointer_xID=" + checkDoc);
                Exec("delete from AD_CheckUser where CheckDocID_xID=" + checkDoc);
                Exec("delete from AD_CheckDoc where id=" + checkDoc);
            }
        }

        /// <summary>登录后的管理员会话（带所属部门）</summary>
        internal static PanSession Admin()
        {
            // Workflow calls get a session with OrgId set. NewApply and the card and plug-in tests
            // use the plain session.
            PanSession session = MobileTests.Admin();
            session.OrgId = "100000002";
            return session;
        }

        /// <summary>
        /// Amount is passed as text. The workflow tests pass 2000 so the edge for amounts above
        /// 1000 is taken.
        /// </summary>
        internal static decimal NewApply(string billCode, string amount)
        {
            NameValueCollection values = new NameValueCollection();
            values.Add("BillCode", billCode);
            values.Add("Cause", "出差");
            values.Add("Amount", amount);
            // decimal.Parse throws if the created id is not numeric.
            return decimal.Parse(Meta.CreateSingle(MobileTests.Admin(), "Rate_FlowApply", values).GetIdValue());
        }

        [Fact]
        public void CardRecordIsSavedReadByPageAndDeleted()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            // Cleanup matches the BillCode prefix FT-C, so all three records are removed whichever
            // assertion fails.
            decimal first = NewApply("FT-C1", "10"), second = NewApply("FT-C2", "20"), third = NewApply("FT-C3", "30");
            try
            {
                NameValueCollection change = new NameValueCollection();
                change.Add("ID", second.ToString());
                change.Add("Cause", "培训");
                Meta.UpdateSingle(admin, "Rate_FlowApply", change);
                Assert.Equal("培训", Meta.GetCardData(admin, "Rate_FlowApply", second).Rows[0]["Cause"]);

                // With FT-C1..FT-C3 ordered by BillCode, the arguments 2 and 3 return FT-C2 and
                // FT-C3. They act as an inclusive 1-based row range. TotalCount is a string and
                // counts all three matches.
                DataTable page = Meta.GetCardData(admin, "Rate_FlowApply", "Rate_FlowApply.BillCode like 'FT-C%'", 2, 3, "order by Rate_FlowApply.BillCode");
                Assert.Equal("3", page.ExtendedProperties["TotalCount"]);
                Assert.Equal(new object[] { "FT-C2", "FT-C3" }, new object[] { page.Rows[0]["BillCode"], page.Rows[1]["BillCode"] });

                // Delete returns the number of records removed. Reading the deleted id afterwards
                // gives an empty table, not an exception.
                Assert.Equal(1, Meta.Delete(admin, "Rate_FlowApply", new[] { first }));
                Assert.Equal(0, Meta.GetCardData(admin, "Rate_FlowApply", first).Rows.Count);
            }
            finally
            {
                Exec("delete from Rate_FlowApply where BillCode like 'FT-C%'");
            }
        }

        [Fact]
        public void DocumentIsStartedDrivenByEdgeExpressionAndFinished()
        {
            TestApp.Start();
            PanSession admin = Admin();
            IWorkFlowService flow = ServiceObjectFactory.GetWorkFlowService();
            decimal apply = NewApply("FT-W1", "2000");
            string checkDoc = null;
            try
            {
                // 180000012 is the first approval node of the seed flow. Exactly one pending
                // AD_CheckUser row goes to the submitter.
                checkDoc = flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);
                Assert.Equal(180000012m, Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc));
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from AD_CheckUser where CheckDocID_xID=" + checkDoc + " and ToUser_xID=" + admin.UserID)));

                CheckInfoData approve = new CheckInfoData { IsApproved = true, CheckResult = "同意", CheckType = CheckType.IsApproved };
                flow.DriveWorkFlow(admin, admin.UserID, checkDoc, approve);
                // 金额 2000 > 1000 走"大额复核"边；部门审批的审批后过程(插件)把附件张数写回单据
                Assert.Equal(180000013m, Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc));
                // No Attacher rows exist for this record, so the plug-in writes 0 rather than
                // leaving the column empty.
                Assert.Equal(0m, Scalar("select Attacher from Rate_FlowApply where id=" + apply));

                flow.DriveWorkFlow(admin, admin.UserID, checkDoc, approve);
                Assert.Equal(180000014m, Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc));
                // After the second approval no pending checkers remain and the document data is
                // marked End.
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_CheckUser where CheckDocID_xID=" + checkDoc)));
                Assert.Equal("End", Scalar("select CurrentNodeType from ZS_EXT_DOCDATA where CheckDocID=" + checkDoc));
            }
            finally
            {
                DeleteCheckDoc(checkDoc);
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }

        [Fact]
        public void AutoCheckNodeWithTwoCheckersWhoApprovedBeforeIsPassedOnce()
        {
            TestApp.Start();
            PanSession admin = Admin();
            IWorkFlowService flow = ServiceObjectFactory.GetWorkFlowService();
            decimal apply = NewApply("FT-A1", "2000");
            string checkDoc = null;
            try
            {
                // 部门审批由 admin 与第二位审批人会签；复核可自动审批、一票通过，审批人同为两人
                Exec("insert into D_USER(ID,CODE,NAME,ORGNAME_XID,COMPANY_XID) values(880003011,'ft_second','第二审批人',100000002,100000001)");
                Exec("insert into AD_NODEUSER(ID,SHEETPOINTER_XID,USERNAME_XID,DOESOWNCOMPANY) values(880003012,180000012,880003011,'N')");
                Exec("insert into AD_NODEUSER(ID,SHEETPOINTER_XID,USERNAME_XID,DOESOWNCOMPANY) values(880003013,180000013,880003011,'N')");
                // Node 180000013 and its checkers are shared seed rows. The finally block puts
                // back 'N' and 0, or other flow tests would run against an auto-check node.
                Exec("update AD_NODE set CANAUTOCHECK='Y',TICKETQTY=1 where ID=180000013");

                checkDoc = flow.CreateWorkFlow(admin, admin.UserID, "流程申请", apply.ToString(), true);
                CheckInfoData approve = new CheckInfoData { IsApproved = true, CheckResult = "同意", CheckType = CheckType.IsApproved };
                // Only admin has approved. The countersign is incomplete, so the document stays on
                // 180000012.
                flow.DriveWorkFlow(admin, admin.UserID, checkDoc, approve);
                Assert.Equal(180000012m, Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc));
                // 第二人会签后进入复核：两人都已审批过，自动审批一次即流转到结束
                flow.DriveWorkFlow(admin, "880003011", checkDoc, approve);
                Assert.Equal(180000014m, Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc));
            }
            finally
            {
                Exec("update AD_NODE set CANAUTOCHECK='N',TICKETQTY=0 where ID=180000013");
                DeleteCheckDoc(checkDoc);
                Exec("delete from AD_NODEUSER where ID in (880003012,880003013)");
                Exec("delete from D_USER where ID=880003011");
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }

        [Fact]
        public void BorrowingSubmittedThroughItsFlowFreezesTheBudget()
        {
            TestApp.Start();
            PanSession admin = Admin();
            IWorkFlowService flow = ServiceObjectFactory.GetWorkFlowService();
            string checkDoc = null;
            try
            {
                // 种子流程"借款申请"：提交时执行“预算申请扣减”；借款申请按表头 ApplyAmount 扣减按总额控制的预算
                Exec("insert into RATE_BUDGETTYPE(ID,NAME) values(880003001,'按总额控制')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETYPE_XID,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN) values(880003002,'FT-JK',880003001,0,1000,0,1000)");
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880003003,'借款申请','借款申请')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880003004,'BTKJ','表头扣减')");
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID,CATEGORY_XID,APPLYFIELD,PAYFIELD) values(880003005,880003003,880003004,'ApplyAmount','PaymentAmount')");
                Exec("insert into BEFORE_BORROWMONEY(ID,BILLCODE,CAUSE,BUDGET_XID,APPLYAMOUNT,PAYMENTAMOUNT) values(880003006,'FT-JK1','出差',880003002,300,300)");

                checkDoc = flow.CreateWorkFlow(admin, admin.UserID, "借款申请", "880003006", true);
                Assert.Equal(170000012m, Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc));
                // FROZENREMAIN starts at 1000 and ApplyAmount is 300, so 1000 - 300 = 700 is left
                // after submission.
                Assert.Equal(700m, Convert.ToDecimal(Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880003002")));
                // Exactly one active ledger row of category 申请 records the 300.
                Assert.Equal(300m, Convert.ToDecimal(Scalar("select AMOUNT from RATE_BUDGETACCOUNTL where DOCID=880003006 and DOCTYPE='借款申请' and OPCATEGORY='申请' and ISCANCEL='N'")));

                flow.DriveWorkFlow(admin, admin.UserID, checkDoc, new CheckInfoData { IsApproved = true, CheckResult = "同意", CheckType = CheckType.IsApproved });
                Assert.Equal(170000013m, Scalar("select NextNode_xID from AD_CheckDoc where id=" + checkDoc));
            }
            finally
            {
                DeleteCheckDoc(checkDoc);
                // Cleanup runs in reverse order of the inserts, so ledger rows go before the
                // budget account they refer to.
                Exec("delete from RATE_BUDGETACCOUNTL where BUDGETID=880003002");
                Exec("delete from BEFORE_BORROWMONEY where ID=880003006");
                Exec("delete from C_BUDGETCONFIG where ID=880003005");
                Exec("delete from D_PARAMETER_LINE where ID=880003004");
                Exec("delete from AD_MENUTREE where ID=880003003");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880003002");
                Exec("delete from RATE_BUDGETTYPE where ID=880003001");
            }
        }

        [Fact]
        public void ExtensionPlugInRunsByItsName()
        {
            TestApp.Start();
            decimal apply = NewApply("FT-P1", "5");
            try
            {
                // One attachment row for this record with Discard 'N', so the plug-in should count
                // 1.
                Exec("insert into Attacher(ID, CardName, RecordID, DocName, SystemUpload, Discard) values(880000991, 'Rate_FlowApply', " + apply + ", 'a.pdf', 'N', 'N')");
                object[] parameters = new object[0];
                bool flag = false;
                string message = "";
                // The plug-in is looked up by its name. flag comes back true on success, and
                // message holds the reason otherwise.
                ServiceObjectFactory.GetpanService().RunServerFunction(MobileTests.Admin(), "更新单据附件数量值到附件张数", "Rate_FlowApply", null, apply, null,
                    "流程申请", -1m, null, ref parameters, ref flag, ref message);
                Assert.True(flag, message);
                Assert.Equal(1m, Scalar("select Attacher from Rate_FlowApply where id=" + apply));
            }
            finally
            {
                Exec("delete from Attacher where id=880000991");
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }

        [Fact]
        public void ExtensionCardTriggerRefusesSecondInsert()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("OrgID", "880000931");
            values.Add("Name", "测试科室");
            values.Add("HasDo", "N");
            try
            {
                Meta.CreateSingle(admin, "AD_OrgManage", values);
                // AD_OrgManage 新增前触发器：同一机构已有未处理的申请时拒绝
                Exception refused = Assert.ThrowsAny<Exception>(() => Meta.CreateSingle(admin, "AD_OrgManage", values));
                // The exact trigger text is asserted, so any wording change in the trigger fails
                // this test.
                Assert.Equal("新增前触发器验证错误:已存在名称为:测试科室 的未处理数据，无法再次添加。", refused.Message);
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from AD_OrgManage where OrgID=880000931")));
            }
            finally
            {
                Exec("delete from AD_OrgManage where OrgID=880000931");
            }
        }
    }
}
