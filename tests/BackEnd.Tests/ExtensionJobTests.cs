/*
 * Exercises the business extensions against a live database. Each test seeds rows with fixed high
 * ids, then either runs an executive by name through `Run` or saves a card through `Meta` so that
 * its triggers fire. It then reads the outcome back with `Scalar` or `selectSqlExternal`. Cleanup
 * runs in finally blocks that delete the seeded and generated rows. Tests that draw from
 * AD_SEQUENCE either restore CURRENTNEXT or delete the sequence row. `SubmitThroughFlow` builds a
 * two-node workflow whose start node names a procedure, so that submitting a document runs the
 * executive; `DeleteFlow` removes it. Refusals arrive either as a false flag with a message or as
 * a thrown exception, depending on the executive.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using AlveLix;
using SelvaNo;
using VelnoNor.Service;
using Xunit;
using static BackEnd.Tests.FlowTests;

namespace BackEnd.Tests
{
    /// <summary>
    /// 扩展部件(008)的业务功能：经插件调度(插件名或配置的执行程序)运行、经卡片保存触发；用发布的卡片(流程申请 Rate_FlowApply、
    /// 服务器计划任务 AD_ServerTask 及预算、合同等卡片)和发布的执行程序(PanRole.xml)；需数据库
    /// </summary>
    public class ExtensionJobTests
    {
        /// <summary>
        /// Calls `RunServerFunction` with the admin session. name picks the executive, cardName,
        /// recordId and docType identify the document, and parameters is passed by ref so that an
        /// executive can write results back into the array. `Accrual` reads slot 1 and the voucher
        /// test reads slot 2. The returned bool is the flag the call sets; message holds its text.
        /// </summary>
        private static bool Run(string name, string cardName, decimal recordId, string docType, ref object[] parameters, out string message)
        {
            bool flag = false;
            message = "";
            ServiceObjectFactory.GetpanService().RunServerFunction(MobileTests.Admin(), name, cardName, null, recordId, null, docType, -1m, null,
                ref parameters, ref flag, ref message);
            return flag;
        }

        [Fact]
        public void ServerTaskSavedEnabledIsScheduledAndDisabledIsRemoved()
        {
            // The task is created through the card layer rather than by SQL, so that the
            // AD_ServerTask insert and update triggers run and reach the task manager.
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // EnableRun Y is what makes the insert trigger schedule the task. RunExpression names
            // the executive the task will run.
            values.Add("Name", "EJ测试任务");
            values.Add("EnableRun", "Y");
            values.Add("RunExpression", "合同期限预警");
            // The schedule fields ask for any year and any month, day 1, at hour 3, minute 0.
            values.Add("OnYear", "*");
            values.Add("OnMonth", "*");
            values.Add("OnMonthDay", "1");
            values.Add("OnHour", "3");
            values.Add("OnMinute", "0");
            string id = null;
            try
            {
                // AD_ServerTask 新增后触发器：启用的任务进入任务管理器的计划列表
                id = Meta.CreateSingle(admin, "AD_ServerTask", values).GetIdValue();
                // The task manager is looked up by the new row's id. EDITTIME being set shows that
                // the save also stamped the row.
                Assert.NotNull(ServiceObjectFactory.GetTaskManagerService().GetTask(id));
                Assert.NotNull(Scalar("select EDITTIME from AD_ServerTask where id=" + id));

                NameValueCollection change = new NameValueCollection();
                change.Add("ID", id);
                change.Add("EnableRun", "N");
                // The update carries only ID and EnableRun. Switching to N makes the update
                // trigger take the task out of the manager, so `GetTask` returns null.
                Meta.UpdateSingle(admin, "AD_ServerTask", change);
                Assert.Null(ServiceObjectFactory.GetTaskManagerService().GetTask(id));
                Assert.Equal("N", Scalar("select EnableRun from AD_ServerTask where id=" + id));
            }
            finally
            {
                // id stays null if `CreateSingle` threw, and then there is nothing to delete. Log
                // rows that point at the task are removed before the task row.
                if (id != null)
                {
                    Exec("delete from AD_ServerTaskLog where ServerTask_xID=" + id);
                    Exec("delete from AD_ServerTask where id=" + id);
                }
            }
        }

        [Fact]
        public void PreApplicationLedgerIsWrittenOnceAndMarkedPaidByItsPayment()
        {
            TestApp.Start();
            // The id that `NewApply` returns is used both as the record id passed to the
            // executives and as DocID in the fund ledger.
            decimal apply = NewApply("EJ-SQ-1", "100");
            string message;
            object[] none = new object[0];
            try
            {
                // The executive runs twice on purpose. The count of 1 in the check below shows
                // that the ledger write is skipped when the document already has its row.
                Assert.True(Run("事前申请台账写入", "Rate_FlowApply", apply, "流程申请", ref none, out message), message);
                Assert.True(Run("事前申请台账写入", "Rate_FlowApply", apply, "流程申请", ref none, out message), message);
                // IsPaid starts as N; the void step below turns it to Y.
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from Rate_FundAccount where DocID=" + apply + " and BudgetCode='EJ-SQ-1' and IsPaid='N'")));

                // 付款单据定义：付款卡片(此处仍用流程申请卡片)以 BillCode 关联事前申请
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880001001,'EJ事前申请','流程申请')");
                // The fund doc type row links the menu entry for 流程申请 to the pay card
                // Rate_FlowApply, with BillCode as the relation field. The void executive uses
                // this link to find the ledger row it marks as paid.
                Exec("insert into RATE_FUNDDOCTYPE(ID,CODE_XID,PAYCARDNAME,RELATIONFIELD) values(880001002,880001001,'Rate_FlowApply','BillCode')");
                Assert.True(Run("事前申请台帐作废", "Rate_FlowApply", apply, "流程申请", ref none, out message), message);
                Assert.Equal("Y", Scalar("select IsPaid from Rate_FundAccount where DocID=" + apply));
            }
            finally
            {
                // Removes the pay definition and the menu entry first, then the ledger, then the
                // application itself.
                Exec("delete from RATE_FUNDDOCTYPE where ID=880001002");
                Exec("delete from AD_MENUTREE where ID=880001001");
                Exec("delete from Rate_FundAccount where DocID=" + apply);
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }

        [Fact]
        public void ContractSettleLedgerRefusesMoreThanTheRemainAndEndsAFullyPaidContract()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // ISAUDIT Y with AUDITMONEY 800 makes 800 the payable base, not the contract
                // amount of 1000. The three settlement applications ask for 500, 400 and 300.
                Exec("insert into C_CONTRACTAPPROVAL(ID,CONTRACTAMOUNT,ISAUDIT,AUDITMONEY,ISOUTLINE) values(880001011,1000,'Y',800,'N')");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID,ISEND) values(880001012,880001011,'N')");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID,PAYMENTAMOUNT) values(880001013,880001012,500)");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID,PAYMENTAMOUNT) values(880001014,880001012,400)");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID,PAYMENTAMOUNT) values(880001015,880001012,300)");

                // The first settlement of 500 writes one ledger row linking the settlement to the
                // contract account. With 300 still open, the contract is not ended.
                Assert.True(Run("合同履约台账写入", "C_ContractSettleApply", 880001013m, "合同履约", ref none, out message), message);
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from C_CONTRACTSETTLELEDGER where BILLCODE_XID=880001013 and CONTRACTCODE_XID=880001012")));
                Assert.Equal("N", Scalar("select ISEND from C_CONTRACTACCOUNT where ID=880001012"));

                // 审计后金额 800，已付 500：再付 400 超出剩余 300
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("合同履约台账写入", "C_ContractSettleApply", 880001014m, "合同履约", ref none, out message));
                // The refusal quotes both numbers: the requested 400 and the remaining 800 - 500 =
                // 300.
                Assert.Contains("本次申请金额【400】大于合同剩余金额【300】", refused.Message);

                // 300 equals the remain exactly, so it is accepted. The remain drops to 0 and the
                // contract account is marked ended (ISEND Y).
                Assert.True(Run("合同履约台账写入", "C_ContractSettleApply", 880001015m, "合同履约", ref none, out message), message);
                Assert.Equal("Y", Scalar("select ISEND from C_CONTRACTACCOUNT where ID=880001012"));
            }
            finally
            {
                // Ledger rows go first, then the settlements, the account and the approval.
                Exec("delete from C_CONTRACTSETTLELEDGER where CONTRACTCODE_XID=880001012");
                Exec("delete from C_CONTRACTSETTLEAPPLY where ID between 880001013 and 880001015");
                Exec("delete from C_CONTRACTACCOUNT where ID=880001012");
                Exec("delete from C_CONTRACTAPPROVAL where ID=880001011");
            }
        }

        [Fact]
        public void ContractAuditExecutiveWritesTheAuditedAmountBackToTheContract()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // The contract starts unaudited at 1000, and the audit asks for 900 against the
                // contract account 880001302.
                Exec("insert into C_CONTRACTAPPROVAL(ID,CONTRACTAMOUNT,ISAUDIT) values(880001301,1000,'N')");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID) values(880001302,880001301)");
                Exec("insert into C_CONTRACTAUDIT(ID,APPLYAMOUNT,CONTRACTCODE_XID) values(880001303,900,880001302)");
                // 发布的执行程序(PanRole.xml)：合同审计金额回写 → CotractServerFunction.DoBackAudit
                Assert.True(Run("合同审计金额回写", "C_ContractAudit", 880001303m, "合同审计", ref none, out message), message);
                // The executive follows the audit to the account and then to the approval. It sets
                // ISAUDIT to Y and writes 900 into AUDITMONEY.
                Assert.Equal("Y", Scalar("select ISAUDIT from C_CONTRACTAPPROVAL where ID=880001301"));
                Assert.Equal(900m, Convert.ToDecimal(Scalar("select AUDITMONEY from C_CONTRACTAPPROVAL where ID=880001301")));
            }
            finally
            {
                // Rows are removed from the audit back up to the approval.
                Exec("delete from C_CONTRACTAUDIT where ID=880001303");
                Exec("delete from C_CONTRACTACCOUNT where ID=880001302");
                Exec("delete from C_CONTRACTAPPROVAL where ID=880001301");
            }
        }

        [Fact]
        public void ChangeNodeCheckerSnapshotsTheNormalNodesAndTheirApprovers()
        {
            TestApp.Start();
            // Creating the snapshot draws ids from the EXT_NODE and EXT_NODEUSER sequences. Their
            // CURRENTNEXT values are saved here so that the finally block can put them back.
            object nodeNext = Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='EXT_NODE'"), userNext = Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='EXT_NODEUSER'");
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("WorkFlowID", "180000001");
            decimal id = 0m;
            try
            {
                // 种子流程"流程申请"：两个普通节点(部门审批、复核)，审批人都是 admin；调整节点审批人单经卡片保存，新增后触发器做节点快照
                id = decimal.Parse(Meta.CreateSingle(admin, "AD_ChangeNodeChecker", values).GetIdValue());
                // Snapshot nodes are ordered by LINENUMBER, so row 0 and row 1 follow the
                // workflow's node order.
                DataTable nodes = Meta.DomainDao.selectSqlExternal(admin, "select ID,NODEID,NODENAME,LINENUMBER from Ext_Node where SHEETPOINTER_XID=" + id + " order by LINENUMBER").Tables[0];
                Assert.Equal(new object[] { "部门审批", "复核" }, new object[] { nodes.Rows[0]["NODENAME"], nodes.Rows[1]["NODENAME"] });
                // The snapshot keeps the source node id, so a snapshot row can be traced back to
                // the workflow node it copies.
                Assert.Equal(180000012m, Convert.ToDecimal(nodes.Rows[0]["NODEID"]));
                Assert.Equal("admin", Scalar("select USERCODE from Ext_NodeUser where SHEETPOINTER_XID=" + nodes.Rows[1]["ID"]));
                // CURRENTNEXT of EXT_NODE now lies beyond the last snapshot row's id, which shows
                // that the ids came from that sequence.
                Assert.True(Convert.ToDecimal(Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='EXT_NODE'")) > Convert.ToDecimal(nodes.Rows[1]["ID"]));

                // `Meta.Delete` returns the number of rows deleted: 1 here.
                Assert.Equal(1, Meta.Delete(admin, "AD_ChangeNodeChecker", new[] { id }));
            }
            finally
            {
                // If `CreateSingle` failed, id is still 0 and these deletes match nothing. The two
                // sequence values are written back either way.
                Exec("delete from Ext_NodeUser where SHEETPOINTER_XID in (select ID from Ext_Node where SHEETPOINTER_XID=" + id + ")");
                Exec("delete from Ext_Node where SHEETPOINTER_XID=" + id);
                Exec("delete from AD_CHANGENODECHECKER where ID=" + id);
                Exec("update AD_SEQUENCE set CURRENTNEXT=" + nodeNext + " where NAME='EXT_NODE'");
                Exec("update AD_SEQUENCE set CURRENTNEXT=" + userNext + " where NAME='EXT_NODEUSER'");
            }
        }

        [Fact]
        public void ApproverAddedToASnapshotNodeIsLoggedAndRemovingItCancelsTheLog()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // The new approver row points at the snapshot node 880001471. It carries the
            // approver's user id, code and name as the trigger logs them.
            values.Add("SheetPointer_xID", "880001471");
            values.Add("UserID", "100000001");
            values.Add("UserCode", "admin");
            values.Add("UserName", "管理员");
            try
            {
                // 调整节点审批人单 880001470 的节点快照(种子流程"流程申请" 的部门审批)
                Exec("insert into Ext_Node(ID,NODEID,NODENAME,SHEETPOINTER_XID) values(880001471,180000012,'部门审批',880001470)");
                // Ext_NodeUser 经卡片保存：新增前触发器记下“新增审批人”，删除前触发器撤销这条记录
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "Ext_NodeUser", values).GetIdValue());
                // The log is keyed by the snapshot's document 880001470, the source node id
                // 180000012 and the user id. TYPENAME records the kind of change.
                Assert.Equal("新增审批人", Scalar("select TYPENAME from AD_CHANGENODECHECKER_LOG where DOCID=880001470 and NODEID=180000012 and USERID=100000001"));
                Assert.Equal(1, Meta.Delete(admin, "Ext_NodeUser", new[] { id }));
                // Deleting the approver row through the card removes its log entry, leaving none
                // for the document.
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_CHANGENODECHECKER_LOG where DOCID=880001470")));
            }
            finally
            {
                Exec("delete from AD_CHANGENODECHECKER_LOG where DOCID=880001470");
                // Approver rows are deleted before the snapshot node they point at.
                Exec("delete from Ext_NodeUser where SHEETPOINTER_XID=880001471");
                Exec("delete from Ext_Node where ID=880001471");
            }
        }

        [Fact]
        public void ApproverChangeLocksTheUsersNodesOnceAndUnlocksThemOnDelete()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // SheetPointer_xID links the workflow row to the user row 880001121 inserted below.
            // WorkFlowID names the workflow whose nodes are to be locked.
            values.Add("SheetPointer_xID", "880001121");
            values.Add("WorkFlowID", "180000001");
            values.Add("WorkFlowName", "流程申请流程");
            decimal id = 0m;
            try
            {
                // 调整审批人单：用户 admin 在种子流程"流程申请" 的两个节点上审批；流程行经卡片保存，新增后触发器记下节点并锁定
                Exec("insert into AD_CHANGECHECKER_USER(ID,USERID,USERNAME) values(880001121,100000001,'管理员')");
                id = decimal.Parse(Meta.CreateSingle(admin, "AD_ChangeChecker_WorkFlow", values).GetIdValue());
                // The insert trigger records one row for each of the two nodes on which this user
                // approves.
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from AD_CHANGECHECKER_NODE where SHEETPOINTER_XID=" + id + " and NODEID in (180000012,180000013)")));
                // The user's two node-approver rows are flagged ISLOCK Y while the change is
                // pending.
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from AD_NODEUSER where ID in (180000031,180000032) and ISLOCK='Y'")));

                // 节点已被锁定时不能再调整同一流程
                Exception refused = Assert.ThrowsAny<Exception>(() => Meta.CreateSingle(admin, "AD_ChangeChecker_WorkFlow", values));
                // A second save for the same workflow fails on the lock, and the message names the
                // workflow.
                Assert.Contains("添加流程:流程申请流程失败。", refused.Message);

                Assert.Equal(1, Meta.Delete(admin, "AD_ChangeChecker_WorkFlow", new[] { id }));
                // Deleting the workflow row clears the lock, setting ISLOCK to N on both rows.
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from AD_NODEUSER where ID in (180000031,180000032) and ISLOCK='N'")));
            }
            finally
            {
                // Sets ISLOCK to null on the two node-approver rows, whatever state the test
                // reached, before the change rows are deleted.
                Exec("update AD_NODEUSER set ISLOCK=null where ID in (180000031,180000032)");
                Exec("delete from AD_CHANGECHECKER_NODE where SHEETPOINTER_XID=" + id);
                Exec("delete from AD_CHANGECHECKER_WORKFLOW where SHEETPOINTER_XID=880001121");
                Exec("delete from AD_CHANGECHECKER_USER where ID=880001121");
            }
        }

        [Fact]
        public void BudgetAdjustmentRaisesTheBudgetOnceAndRefusesCuttingBelowItsRemain()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // The budget starts at 1000, with nothing frozen or used, so the frozen remain and
                // the used remain are both 1000.
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETAMOUNT,AJUSTAMOUNT,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN) values(880001181,'EJ-TZ-1',1000,0,0,1000,0,1000)");
                Exec("insert into RATE_BUDGETCHANGE(ID,CHANGETYPE_XID) values(880001182,1)");
                // One adjustment line adds 200. ISMODIFY N marks it as not yet applied.
                Exec("insert into RATE_BUDGETCHANGEA(ID,SHEETPOINTER_XID,BUDGETCODE_XID,AMOUNT,ISMODIFY) values(880001183,880001182,880001181,200,'N')");

                // 追加 200：预算额、可用余额、调整额增加，调整行标为已执行并记调整台账；再执行不重复追加
                Assert.True(Run("预算调整", "Rate_BudgetChange", 880001182m, "预算调整", ref none, out message), message);
                Assert.True(Run("预算调整", "Rate_BudgetChange", 880001182m, "预算调整", ref none, out message), message);
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select BUDGETAMOUNT,FROZENREMAIN,ISUSEDREMAIN,AJUSTAMOUNT from RATE_BUDGETACCOUNT where ID=880001181").Tables[0];
                // 1000 + 200 = 1200 on the budget amount, the frozen remain and the used remain,
                // and the adjusted amount is 200. Running the executive twice did not add 400,
                // because the line was flagged as applied.
                Assert.Equal(new object[] { 1200m, 1200m, 1200m, 200m }, new object[] { Convert.ToDecimal(budget.Rows[0][0]), Convert.ToDecimal(budget.Rows[0][1]), Convert.ToDecimal(budget.Rows[0][2]), Convert.ToDecimal(budget.Rows[0][3]) });
                Assert.Equal("Y", Scalar("select ISMODIFY from RATE_BUDGETCHANGEA where ID=880001183"));
                // The adjustment ledger holds the 200, keyed by the change document and the line,
                // and the row is not invalid.
                Assert.Equal(200m, Convert.ToDecimal(Scalar("select AMOUNT from RATE_BUDGETCHANGEL where BILLCODE_XID=880001182 and CBILL_XID=880001183 and INVALID='N'")));

                // 调减超过可用余额时拒绝
                Exec("insert into RATE_BUDGETCHANGEA(ID,SHEETPOINTER_XID,BUDGETCODE_XID,AMOUNT,ISMODIFY) values(880001184,880001182,880001181,-1500,'N')");
                // The new line of -1500 would take the frozen remain of 1200 below zero, so the
                // executive throws.
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("预算调整", "Rate_BudgetChange", 880001182m, "预算调整", ref none, out message));
                Assert.Contains("当前预算余额小于调整金额减少金额", refused.Message);
                // After the refusal the remain is still 1200. The failed run left no partial
                // change on the account.
                Assert.Equal(1200m, Convert.ToDecimal(Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880001181")));
            }
            finally
            {
                // The ledger and the lines are deleted before the change head and the budget.
                Exec("delete from RATE_BUDGETCHANGEL where BILLCODE_XID=880001182");
                Exec("delete from RATE_BUDGETCHANGEA where SHEETPOINTER_XID=880001182");
                Exec("delete from RATE_BUDGETCHANGE where ID=880001182");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880001181");
            }
        }

        [Fact]
        public void CrossYearCarryForwardPointsTheBudgetsAtTheirNextYearBudgets()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // The annual line and the carry-forward type line give the document its year and
                // its type code YSJZ002.
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880001191,'2026','2026')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880001192,'YSJZ002','跨年结转')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE) values(880001193,'EJ-JZ-1')");
                Exec("insert into RATE_BUDGETRESOLVEL(ID,SHEETPOINTER_XID) values(880001194,880001193)");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE) values(880001195,'EJ-JZ-2')");
                Exec("insert into RATE_BUDGETRESOLVEL(ID,SHEETPOINTER_XID) values(880001196,880001195)");
                Exec("insert into RATE_BUDGETFORWARD(ID,ANNUAL_XID,FORWARDTYPE_XID) values(880001197,880001191,880001192)");
                Exec("insert into RATE_BUDGETFORWARDL(ID,SHEETPOINTER_XID,BUDGETID,BUDGETORGID,NEWBUDGETID,NEWBUDGETORGID) values(880001198,880001197,880001193,880001194,880001195,880001196)");

                Assert.True(Run("年度预算结转", "Rate_BudgetForward", 880001197m, "年度预算结转", ref none, out message), message);
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select FORWARDTYPE,ISFORWARD,TOBUDGETID,TOBUDGETORGID from RATE_BUDGETACCOUNT where ID=880001193").Tables[0];
                // The old budget records the forward type code, is flagged as forwarded, and
                // points at the new budget and the new department line.
                Assert.Equal(new object[] { "YSJZ002", "Y", 880001195m, 880001196m }, new object[] { budget.Rows[0][0], budget.Rows[0][1], Convert.ToDecimal(budget.Rows[0][2]), Convert.ToDecimal(budget.Rows[0][3]) });
                // 部门分解行按其自身编号结转
                DataTable line = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select ISFORWARD,TOBUDGETID,TOBUDGETORGID from RATE_BUDGETRESOLVEL where ID=880001194").Tables[0];
                // The department line gets the same flag and the same target ids, taken from the
                // forward line's NEWBUDGETORGID.
                Assert.Equal(new object[] { "Y", 880001195m, 880001196m }, new object[] { line.Rows[0][0], Convert.ToDecimal(line.Rows[0][1]), Convert.ToDecimal(line.Rows[0][2]) });
            }
            finally
            {
                // Forward lines and head are removed before the budgets and the dictionary lines
                // they refer to.
                Exec("delete from RATE_BUDGETFORWARDL where ID=880001198");
                Exec("delete from RATE_BUDGETFORWARD where ID=880001197");
                Exec("delete from RATE_BUDGETRESOLVEL where ID in (880001194,880001196)");
                Exec("delete from RATE_BUDGETACCOUNT where ID in (880001193,880001195)");
                Exec("delete from D_PARAMETER_LINE where ID in (880001191,880001192)");
            }
        }

        [Fact]
        public void TopicFundSplitMustMatchTheAfterTaxAmountAndStayWithinEachTopic()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 科研资金到账 1000(税后)，拆到两个课题；课题已拆分额见拆分履历
                Exec("insert into RATE_BUDGETSPLIT(ID,FUNDSNATURE_XID,AFTERTAXAMOUNT) values(880001201,100000245,1000)");
                // Topic one allows 1000 and has 300 split already. Topic two allows 500 and has
                // 200 split already, as recorded in the split history rows.
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,TOPICNAME,TOPICAMOUNT) values(880001202,'EJ-KT-1','课题一',1000)");
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,TOPICNAME,TOPICAMOUNT) values(880001203,'EJ-KT-2','课题二',500)");
                Exec("insert into RATE_BUDGETTOPICHISTORY(ID,SHEETPOINTER_XID,AFTERTAX) values(880001204,880001202,300)");
                Exec("insert into RATE_BUDGETTOPICHISTORY(ID,SHEETPOINTER_XID,AFTERTAX) values(880001205,880001203,200)");
                // The first split gives 600 + 300 = 900, short of the after-tax 1000.
                Exec("insert into RATE_BUDGETSPLITL(ID,SHEETPOINTER_XID,TOPICCODE_XID,TRANSFERAMOUNT) values(880001206,880001201,880001202,600)");
                Exec("insert into RATE_BUDGETSPLITL(ID,SHEETPOINTER_XID,TOPICCODE_XID,TRANSFERAMOUNT) values(880001207,880001201,880001203,300)");

                Exception refused = Assert.ThrowsAny<Exception>(() => Run("预算资金到账拆分_拆分时验证", "Rate_BudgetSplit", 880001201m, "预算资金到账及拆分", ref none, out message));
                // The total check runs first: 900 against 1000 fails.
                Assert.Contains("总拆分金额合计【900】不等于税后金额【1000】", refused.Message);

                // 课题二已拆 200，再拆 400 超出课题金额 500
                Exec("update RATE_BUDGETSPLITL set TRANSFERAMOUNT=400 where ID=880001207");
                refused = Assert.ThrowsAny<Exception>(() => Run("预算资金到账拆分_拆分时验证", "Rate_BudgetSplit", 880001201m, "预算资金到账及拆分", ref none, out message));
                Assert.Contains("课题编码：EJ-KT-2，课题名称：课题二", refused.Message);

                // Raising topic two to 600 lets 600 <= 600 pass. Topic one holds 300 + 600 = 900
                // <= 1000, so the split is accepted.
                Exec("update RATE_BUDGETTOPIC set TOPICAMOUNT=600 where ID=880001203");
                Assert.True(Run("预算资金到账拆分_拆分时验证", "Rate_BudgetSplit", 880001201m, "预算资金到账及拆分", ref none, out message), message);
            }
            finally
            {
                // Split lines and history go before the topics and the split head.
                Exec("delete from RATE_BUDGETSPLITL where SHEETPOINTER_XID=880001201");
                Exec("delete from RATE_BUDGETTOPICHISTORY where ID in (880001204,880001205)");
                Exec("delete from RATE_BUDGETTOPIC where ID in (880001202,880001203)");
                Exec("delete from RATE_BUDGETSPLIT where ID=880001201");
            }
        }

        [Fact]
        public void MaterialPlanLedgerHasARowPerLineWithIdsNotReusedByTheNextPlan()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // Both plans use warehouse code 002001. The 001001 case comes later.
                Exec("insert into D_WAREHOUSE(ID,HOUSECODE,HOUSENAME) values(880001211,'002001','EJ库房')");
                Exec("insert into RATE_MATERIALPLAN(ID,WAREHOUSE_XID) values(880001212,880001211)");
                // Plan 880001212 has two lines and plan 880001215 has one, each for a different
                // material.
                Exec("insert into RATE_MATERIALPLANL(ID,SHEETPOINTER_XID,MATERIALID_XID) values(880001213,880001212,880001291)");
                Exec("insert into RATE_MATERIALPLANL(ID,SHEETPOINTER_XID,MATERIALID_XID) values(880001214,880001212,880001292)");
                Exec("insert into RATE_MATERIALPLAN(ID,WAREHOUSE_XID) values(880001215,880001211)");
                Exec("insert into RATE_MATERIALPLANL(ID,SHEETPOINTER_XID,MATERIALID_XID) values(880001216,880001215,880001293)");

                Assert.True(Run("物资采购计划台账写入", "Rate_MaterialPlan", 880001212m, "物资采购计划", ref none, out message), message);
                Assert.True(Run("物资采购计划台账写入", "Rate_MaterialPlan", 880001215m, "物资采购计划", ref none, out message), message);
                // The ledger has one row per plan line, each unused (ISUSED N).
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from RATE_MATERIALPLANACCOUNT where PARENTDOCID_XID=880001212 and ISUSED='N' and MATERIALID_XID in (880001291,880001292)")));
                // Three distinct ids across both plans. The second plan's rows took new ids rather
                // than reusing ids from the first.
                Assert.Equal(3m, Convert.ToDecimal(Scalar("select count(distinct ID) from RATE_MATERIALPLANACCOUNT where PARENTDOCID_XID in (880001212,880001215)")));

                // 001001 库房的计划不记台账
                Exec("update D_WAREHOUSE set HOUSECODE='001001' where ID=880001211");
                Exec("delete from RATE_MATERIALPLANACCOUNT where PARENTDOCID_XID=880001215");
                Assert.True(Run("物资采购计划台账写入", "Rate_MaterialPlan", 880001215m, "物资采购计划", ref none, out message), message);
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from RATE_MATERIALPLANACCOUNT where PARENTDOCID_XID=880001215")));
            }
            finally
            {
                // Ledger rows go before the plan lines, the plans and the warehouse.
                Exec("delete from RATE_MATERIALPLANACCOUNT where PARENTDOCID_XID in (880001212,880001215)");
                Exec("delete from RATE_MATERIALPLANL where SHEETPOINTER_XID in (880001212,880001215)");
                Exec("delete from RATE_MATERIALPLAN where ID in (880001212,880001215)");
                Exec("delete from D_WAREHOUSE where ID=880001211");
            }
        }

        [Fact]
        public void MaterialReturnRaisesTheStockAboveWhatIsLeft()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 库存 2，归还 5：归还核加不受库存限制
                Exec("insert into RATE_MATERIALINFO(ID,NAME,SCATTERRATIO,STOCKNUMBER) values(884400021,'EJ物资',1,2)");
                // The outgoing line's sheet pointer 884400023 is the record id passed to the
                // executive; no head row is inserted for it.
                Exec("insert into RATE_MATERIALOUTL(ID,SHEETPOINTER_XID,MATERIALID_XID,OUTNUMBER) values(884400022,884400023,884400021,5)");
                Assert.True(Run("更新物资信息库存状态（归还库存状态核加）", "Rate_MaterialOut", 884400023m, "物资领用", ref none, out message), message);
                // 2 + 5 = 7. The return adds the full quantity, with no cap at the stock on hand.
                Assert.Equal(7m, Convert.ToDecimal(Scalar("select STOCKNUMBER from RATE_MATERIALINFO where ID=884400021")));
            }
            finally
            {
                Exec("delete from RATE_MATERIALOUTL where ID=884400022");
                Exec("delete from RATE_MATERIALINFO where ID=884400021");
            }
        }

        [Fact]
        public void MaterialCancelMarksTheApplicationCheckedWhenEveryLineIsCheckedOrCancelled()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 购置申请 884400031 的唯一一行：数量 5 = 验收 3 + 核减 2
                Exec("insert into RATE_MATERIALAPPLYMAINACCOUNT(ID,APPLYID_XID,ISCHECKALL) values(884400032,884400031,'N')");
                // The single line has 5 ordered, 3 accepted and 2 cancelled, so 3 + 2 covers all
                // 5.
                Exec("insert into RATE_MATERIALAPPLYACCOUNT(ID,PARENTDOCID_XID,NUM,CHECKNUMBER,CANCELNUMBER) values(884400033,884400031,5,3,2)");
                Exec("insert into RATE_MATERIALCANCEL(ID,PURCHASEID_XID) values(884400034,884400032)");
                Assert.True(Run("更新物资购置申请台账状态（增加核减数量）", "Rate_MaterialCancel", 884400034m, "物资购置申请作废", ref none, out message), message);
                // Every line is covered by accepted plus cancelled, so the main row is marked
                // fully checked.
                Assert.Equal("Y", Scalar("select ISCHECKALL from RATE_MATERIALAPPLYMAINACCOUNT where ID=884400032"));
            }
            finally
            {
                Exec("delete from RATE_MATERIALCANCEL where ID=884400034");
                Exec("delete from RATE_MATERIALAPPLYACCOUNT where ID=884400033");
                Exec("delete from RATE_MATERIALAPPLYMAINACCOUNT where ID=884400032");
            }
        }

        [Fact]
        public void MaterialOutAmountCountsTheCheckedLedgerAndPricesTheRestAtTheUnitPrice()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 按散量领用 5：入库台账只剩 3(单价 10)，其余 2 按物资单价 20 计，共 70
                Exec("insert into D_PARAMETER(ID,PARAMETERCODE) values(884400041,'M_UnitType')");
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUECODE,VALUENAME) values(884400042,884400041,'MU001','按散量')");
                // The material's unit price of 20 is used for the part the checked-in ledger
                // cannot cover.
                Exec("insert into RATE_MATERIALINFO(ID,NAME,SCATTERRATIO,UNITPRICE) values(884400043,'EJ物资',1,20)");
                Exec("insert into RATE_MATERIALAPPLYL(ID,MATERIALID_XID,PURCHASETYPE_XID,INQUIRYUNITPRICE) values(884400044,884400043,884400042,10)");
                Exec("insert into RATE_MATERIALAPPLYACCOUNT(ID,DOCID_XID) values(884400045,884400044)");
                // One checked-in ledger row holds 3 units at the inquiry price of 10, with none
                // issued yet.
                Exec("insert into RATE_MATERIALCHECKACCOUNT(ID,APPLYACCOUNTID_XID,CHECKNUMBER,OUTNUMBER,ISPUTIN,INSERTTIME) values(884400046,884400045,3,0,'Y',sysdate)");
                Exec("insert into RATE_MATERIALOUTL(ID,SHEETPOINTER_XID,MATERIALID_XID,OUTNUMBER,OUTTYPE_XID) values(884400047,884400048,884400043,5,884400042)");
                Assert.True(Run("计算物资领用出库总价", "Rate_MaterialOut", 884400048m, "物资领用", ref none, out message), message);
                // 3 × 10 from the ledger plus 2 × 20 at the material price gives 30 + 40 = 70.
                Assert.Equal(70m, Convert.ToDecimal(Scalar("select AMOUNT from RATE_MATERIALOUTL where ID=884400047")));
                // OUTNUMBER on the ledger row went from 0 to 3, recording the units drawn from it.
                Assert.Equal(3m, Convert.ToDecimal(Scalar("select OUTNUMBER from RATE_MATERIALCHECKACCOUNT where ID=884400046")));
            }
            finally
            {
                // Deletes run from the outgoing line back through the ledgers and the purchase
                // line to the material and the parameter.
                Exec("delete from RATE_MATERIALOUTL where ID=884400047");
                Exec("delete from RATE_MATERIALCHECKACCOUNT where ID=884400046");
                Exec("delete from RATE_MATERIALAPPLYACCOUNT where ID=884400045");
                Exec("delete from RATE_MATERIALAPPLYL where ID=884400044");
                Exec("delete from RATE_MATERIALINFO where ID=884400043");
                Exec("delete from D_PARAMETER_LINE where ID=884400042");
                Exec("delete from D_PARAMETER where ID=884400041");
            }
        }

        [Fact]
        public void DeclaredProjectIsWrittenToTheProjectLibraryUnderANewOrExistingItemLine()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // Project category 009 has no item lines yet, so the first new project name under
                // it gets code 009 + 001.
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMC,FCOSTSITEMN) values(880001232,'009','EJ项目类别')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880001233,'KM01','EJ科目')");
                // The declared project has NUM 5, unit price 100, initial amount 500 and the
                // benefit text EJ效益, which are checked on the declared list below.
                Exec("insert into BUDGET_PROJECTLX(ID,FCOSTSITEM_XID,FCOSTSITEML,FINANCEACCOUNT_XID,NUM,UNITPRICE,INITIALAMOUNT,ORGCODE_XID,GKORG_XID,NOTES)"
                    + " values(880001231,880001232,'EJ新项目',880001233,5,100,500,100000002,100000002,'EJ效益')");

                // 项目名称在类别下不存在：新建收支项目名称(类别编码+001)，写入项目对照库
                Assert.True(Run("申报项目写入项目对照库", "Budget_ProjectLX", 880001231m, "项目申报", ref none, out message), message);
                DataTable line = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select ID,FCOSTSITEMLC from D_FINANCECOSTSITEML where SHEETPOINTER_XID=880001232 and FCOSTSITEMLN='EJ新项目'").Tables[0];
                Assert.Equal(1, line.Rows.Count);
                // The code of the new item line is the category code 009 followed by 001.
                Assert.Equal("009001", line.Rows[0]["FCOSTSITEMLC"]);
                DataTable declared = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select BILLCODE,AMOUNT,FCOSTSITEML_XID,FL_XID,XMLY,GAIN,NAME_XID from RATE_BUDGETDECLARELIST where PROJECTID=880001231").Tables[0];
                Assert.Equal(1, declared.Rows.Count);
                // The declared list bill code starts with XMDZ, the current year and a dash.
                // Cleanup deletes the matching sequence rows.
                Assert.StartsWith("XMDZ" + DateTime.Now.ToString("yyyy") + "-", declared.Rows[0]["BILLCODE"].ToString());
                // AMOUNT carries NUM (5), the item line is the new one, FL_XID is the finance
                // account 880001233, XMLY is SB, GAIN copies NOTES, and NAME_XID is 100000001, the
                // id the admin has in other tests here.
                Assert.Equal(new object[] { 5m, Convert.ToDecimal(line.Rows[0]["ID"]), 880001233m, "SB", "EJ效益", 100000001m },
                    new object[] { Convert.ToDecimal(declared.Rows[0]["AMOUNT"]), Convert.ToDecimal(declared.Rows[0]["FCOSTSITEML_XID"]), Convert.ToDecimal(declared.Rows[0]["FL_XID"]), declared.Rows[0]["XMLY"], declared.Rows[0]["GAIN"], Convert.ToDecimal(declared.Rows[0]["NAME_XID"]) });

                // 再次申报同名项目：沿用已有的收支项目名称
                Assert.True(Run("申报项目写入项目对照库", "Budget_ProjectLX", 880001231m, "项目申报", ref none, out message), message);
                // A second declaration with the same name reuses the existing item line, so there
                // is still one line under the category.
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from D_FINANCECOSTSITEML where SHEETPOINTER_XID=880001232")));
                // The rerun adds a second declared row with its own bill code, pointing at the
                // same item line.
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(distinct BILLCODE) from RATE_BUDGETDECLARELIST where PROJECTID=880001231 and FCOSTSITEML_XID=" + line.Rows[0]["ID"])));

                // 类别下已有项目名称时，新的项目名称取下一个编码
                Exec("update BUDGET_PROJECTLX set FCOSTSITEML='EJ另一项目' where ID=880001231");
                Assert.True(Run("申报项目写入项目对照库", "Budget_ProjectLX", 880001231m, "项目申报", ref none, out message), message);
                // A differently named project under a category that already has 009001 gets the
                // next code, 009002.
                Assert.Equal("009002", Scalar("select FCOSTSITEMLC from D_FINANCECOSTSITEML where SHEETPOINTER_XID=880001232 and FCOSTSITEMLN='EJ另一项目'"));
            }
            finally
            {
                Exec("delete from RATE_BUDGETDECLARELIST where PROJECTID=880001231");
                Exec("delete from D_FINANCECOSTSITEML where SHEETPOINTER_XID=880001232");
                Exec("delete from BUDGET_PROJECTLX where ID=880001231");
                Exec("delete from D_PARAMETER_LINE where ID=880001233");
                Exec("delete from D_FINANCECOSTSITEM where ID=880001232");
                // Bill-code sequence rows for the declared list are deleted by name prefix, so a
                // later run starts its numbering afresh.
                Exec("delete from AD_SEQUENCE where NAME like 'RATE_BUDGETDECLARELIST_BILLCODEXMDZ%'");
            }
        }

        [Fact]
        public void ChangingABudgetLineOfADocumentInApprovalReleasesAndRefreezesIt()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 预算 1000；支出申请(发布的单据类型"支出申请")申请 300 已冻结，单据停在普通审批节点
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880001131,'支出申请','支出申请')");
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID) values(880001132,880001131)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLN) values(880001138,'EJ项目')");
                Exec("insert into D_FINANCEACCOUNT(ID,NAME) values(880001139,'EJ资金')");
                // The budget starts at 1000 with nothing frozen.
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,FCOSTSITEML_XID,FINANCEACCOUNT_XID,BUDGETAMOUNT,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN)"
                    + " values(880001133,'EJ-0001',880001138,880001139,1000,0,1000,0,1000)");
                // The application asks for 300 against that budget, with all its flags N.
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,APPLYAMOUNT,MAINDOCID,BUDGETAMOUNT,BUDGETID_XID,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN,PAIDAMOUNT,PAIDREMAINAMOUNT,"
                    + "MAINDOCTABLENAME,ISAPPLYAPPROVALLED,ISDEDUCTEDFROZEN,ISPAIDALL,ISPRIORAPPLY) values(880001134,300,880001135,1000,880001133,0,0,0,0,0,0,'Fund_ExpendApply','N','N','N','N')");
                // The document waits at a node of type Normal. That is the in-approval case in
                // which the card update below releases and refreezes.
                Exec("insert into AD_NODE(ID,NODENAME,NODETYPE) values(880001136,'部门审批','Normal')");
                Exec("insert into AD_CHECKDOC(ID,DOCTYPE,DOCTABLENAME,DOCUMENTID,NEXTNODE_XID) values(880001137,'支出申请','Fund_ExpendApply',880001135,880001136)");
                Assert.True(Run("预算申请扣减2", "Fund_ExpendApply", 880001135m, "支出申请", ref none, out message), message);
                // After freezing 300, the frozen remain is 1000 - 300 = 700. `Scalar` already
                // returns a decimal here, so no `Convert` is needed for the comparison.
                Assert.Equal(700m, Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880001133"));

                // 审批中经卡片改预算行：修改前返还，修改后按新金额重新冻结
                NameValueCollection change = new NameValueCollection();
                change.Add("ID", "880001134");
                change.Add("ApplyAmount", "450");
                // Raising the line to 450 through the card first returns the old 300, bringing the
                // remain back to 1000, then freezes 450: 1000 - 450 = 550.
                Meta.UpdateSingle(MobileTests.Admin(), "Rate_DocBudgetApply", change);
                Assert.Equal(550m, Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880001133"));
                Assert.Equal(450m, Scalar("select FROZENAMOUNT from RATE_BUDGETACCOUNT where ID=880001133"));
            }
            finally
            {
                // The account ledger and the apply-ledger rows are deleted first, then the check
                // doc, node, application and the dictionary rows.
                Exec("delete from RATE_BUDGETACCOUNTL where DOCID=880001135");
                Exec("delete from RATE_DOCBUDGETAPPLYACCOUNT where DOCBUDGETAPPLYID_XID=880001134");
                Exec("delete from AD_CHECKDOC where ID=880001137");
                Exec("delete from AD_NODE where ID=880001136");
                Exec("delete from RATE_DOCBUDGETAPPLY where ID=880001134");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880001133");
                Exec("delete from D_FINANCEACCOUNT where ID=880001139");
                Exec("delete from D_FINANCECOSTSITEML where ID=880001138");
                Exec("delete from C_BUDGETCONFIG where ID=880001132");
                Exec("delete from AD_MENUTREE where ID=880001131");
            }
        }

        [Fact]
        public void ContractPurchaseLineDrawsOnThePurchaseRemainAndMarksTheApplicationUsed()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("PurBuyApplyLID_xID", "880001172");
            values.Add("ContractAmount", "600");
            values.Add("IsSJWC", "N");
            try
            {
                // 需招标的采购申请：明细可签合同额 500；其事前申请台账未领用
                Exec("insert into PUR_BUYAPPLY(ID,BILLCODE,ISNEEDBID) values(880001171,'EJ-CG-1','Y')");
                Exec("insert into PUR_BUYAPPLYL(ID,SHEETPOINTER_XID,REMAINAMOUNT) values(880001172,880001171,500)");
                // The pre-application ledger row is matched by budget code EJ-CG-1 and type 采购申请,
                // and starts unused.
                Exec("insert into RATE_FUNDACCOUNT(ID,BUDGETCODE,BUDGETDOCTYPE,ISPAID) values(880001173,'EJ-CG-1','采购申请','N')");

                // 合同采购明细预算经卡片保存：超出可签额时新增后触发器拒绝
                Exception refused = Assert.ThrowsAny<Exception>(() => Meta.CreateSingle(admin, "XZ_HTCGSQMXBudget", values));
                // The insert trigger compares the signed 600 with the 500 still available and
                // throws. The message is prefixed with the trigger stage.
                Assert.Equal("新增后触发器验证错误:本次合同签订额【600】大于可签合同额【500】,无法签订！", refused.Message);
                values.Set("ContractAmount", "500");
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "XZ_HTCGSQMXBudget", values).GetIdValue());
                // Signing for exactly 500 uses up the remain, leaving 0, and marks the ledger row
                // as used (Y).
                Assert.Equal(0m, Scalar("select REMAINAMOUNT from PUR_BUYAPPLYL where ID=880001172"));
                Assert.Equal("Y", Scalar("select ISPAID from RATE_FUNDACCOUNT where ID=880001173"));

                // 删除合同明细：可签额退回，申请恢复为未领用
                Assert.Equal(1, Meta.Delete(admin, "XZ_HTCGSQMXBudget", new[] { id }));
                // Deleting the contract line gives back the 500 and resets the ledger row to N.
                Assert.Equal(500m, Scalar("select REMAINAMOUNT from PUR_BUYAPPLYL where ID=880001172"));
                Assert.Equal("N", Scalar("select ISPAID from RATE_FUNDACCOUNT where ID=880001173"));
            }
            finally
            {
                // Contract lines are found by the purchase line they point at, since their own ids
                // come from the card save.
                Exec("delete from XZ_HTCGSQMXBUDGET where PURBUYAPPLYLID_XID=880001172");
                Exec("delete from RATE_FUNDACCOUNT where ID=880001173");
                Exec("delete from PUR_BUYAPPLYL where ID=880001172");
                Exec("delete from PUR_BUYAPPLY where ID=880001171");
            }
        }

        [Fact]
        public void BidWithAnUnknownSupplierCreatesTheSupplierAndLinksIt()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // Only the supplier fields are set, so the trigger sees a name that does not exist
            // yet.
            values.Add("SupplierName", "EJ供应商甲");
            values.Add("SupplierMan", "张三");
            values.Add("SupplierBank", "EJ银行");
            values.Add("SupplierBankNo", "6222001");
            try
            {
                // 招标信息经卡片保存：新增后触发器为未登记的供应商建档并关联
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "Pur_BuyApplyBid", values).GetIdValue());
                DataTable supplier = Meta.DomainDao.selectSqlExternal(admin, "select ID,CODE,OPPOSITEMAN,BANKNO from PUR_GOVESUPPLIER where NAME='EJ供应商甲'").Tables[0];
                Assert.Equal(1, supplier.Rows.Count);
                // A new supplier code starts with S.
                Assert.StartsWith("S", supplier.Rows[0]["CODE"].ToString());
                Assert.Equal(new object[] { "张三", "6222001" }, new object[] { supplier.Rows[0]["OPPOSITEMAN"], supplier.Rows[0]["BANKNO"] });
                // The bid row is linked to the supplier that was just created.
                Assert.Equal(Convert.ToDecimal(supplier.Rows[0]["ID"]), Convert.ToDecimal(Scalar("select SUPPLIERCODE_XID from PUR_BUYAPPLYBID where ID=" + id)));

                // 已有的供应商不再新建
                Meta.CreateSingle(admin, "Pur_BuyApplyBid", values);
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from PUR_GOVESUPPLIER where NAME='EJ供应商甲'")));
            }
            finally
            {
                Exec("delete from PUR_GOVESUPPLIER where NAME='EJ供应商甲'");
                // Deleting the PUR_GOVESUPPLIER_CODES sequence row resets supplier numbering for
                // later runs.
                Exec("delete from AD_SEQUENCE where NAME='PUR_GOVESUPPLIER_CODES'");
                Exec("delete from PUR_BUYAPPLYBID where SUPPLIERNAME='EJ供应商甲'");
            }
        }

        [Fact]
        public void SettlementWithANewPayeeSavedThroughItsCardAddsThePayeeOnce()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // Saving two settlements with the same payee shows that the second save finds the
            // payee already registered.
            values.Add("Amount", "100");
            values.Add("Payee", "EJ收款单位");
            values.Add("BankName", "EJ开户行");
            values.Add("BankNo", "6222003");
            try
            {
                // After_SettlementInfo 经卡片保存：新增后触发器把未登记的收款单位记入 D_Payee(代码由 10000 起)，已登记的不再新建
                Meta.CreateSingle(admin, "After_SettlementInfo", values);
                Meta.CreateSingle(admin, "After_SettlementInfo", values);
                DataTable payee = Meta.DomainDao.selectSqlExternal(admin, "select PAYEECODE,BANKNO from D_PAYEE where PAYEE='EJ收款单位'").Tables[0];
                Assert.Equal(1, payee.Rows.Count);
                // The first payee code is 10000, as the existing note says. The bank number is
                // copied from the settlement.
                Assert.Equal(new object[] { "10000", "6222003" }, new object[] { payee.Rows[0]["PAYEECODE"], payee.Rows[0]["BANKNO"] });
            }
            finally
            {
                Exec("delete from D_PAYEE where PAYEE='EJ收款单位'");
                // Payees are deleted by name, and settlements by their payee field.
                Exec("delete from AFTER_SETTLEMENTINFO where PAYEE='EJ收款单位'");
            }
        }

        [Fact]
        public void AssetLinesSavedThroughTheirCardsMarkTheAssetAndRestoreItOnDelete()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("AssetNo_xID", "880001054");
            try
            {
                // The D_AstState parameter lines give three states: 880001052 for 01 (在用),
                // 880001053 for 02 (调拨) and 880001055 for 03 (报废).
                Exec("insert into D_PARAMETER(ID,PARAMETERCODE) values(880001051,'D_AstState')");
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUECODE,VALUENAME) values(880001052,880001051,'01','在用')");
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUECODE,VALUENAME) values(880001053,880001051,'02','调拨')");
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUECODE,VALUENAME) values(880001055,880001051,'03','报废')");
                // The asset starts in state 01.
                Exec("insert into RATE_ASSETINFO(ID,ASSETSTATE_XID) values(880001054,880001052)");
                Exec("insert into RATE_ASSETALLOTL(ID,ASSETNO_XID) values(880001055,880001054)");

                // 调拨单明细经卡片保存：新增后资产为调拨，删除前还原为在用
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "Rate_AssetAllotL", values).GetIdValue());
                // Saving an allotment line moves the asset to the 02 state id.
                Assert.Equal(880001053m, Scalar("select ASSETSTATE_XID from RATE_ASSETINFO where ID=880001054"));
                Assert.Equal(1, Meta.Delete(admin, "Rate_AssetAllotL", new[] { id }));
                // Deleting the line through the card restores the 01 state id.
                Assert.Equal(880001052m, Scalar("select ASSETSTATE_XID from RATE_ASSETINFO where ID=880001054"));

                // 报废单明细：资产为报废
                Meta.CreateSingle(admin, "Rate_AssetScrapL", values);
                Assert.Equal(880001055m, Scalar("select ASSETSTATE_XID from RATE_ASSETINFO where ID=880001054"));

                // 明细未指向资产时拒绝保存
                Exception refused = Assert.ThrowsAny<Exception>(() => Meta.CreateSingle(admin, "Rate_AssetAllotL", new NameValueCollection()));
                // With no AssetNo_xID the insert trigger has no asset to update and throws this
                // exact message.
                Assert.Equal("新增后触发器验证错误:更新数据状态失败(i)！", refused.Message);
            }
            finally
            {
                // Allotment and scrap lines are deleted by the asset they point at, then the asset
                // and the state dictionary.
                Exec("delete from RATE_ASSETALLOTL where ASSETNO_XID=880001054");
                Exec("delete from RATE_ASSETSCRAPL where ASSETNO_XID=880001054");
                Exec("delete from RATE_ASSETINFO where ID=880001054");
                Exec("delete from D_PARAMETER_LINE where SHEETPOINTER_XID=880001051");
                Exec("delete from D_PARAMETER where ID=880001051");
            }
        }

        /// <summary>像审批流程选审批人那样在服务器端运行表达式(会话用户为 userId)</summary>
        private static object Expression(string expression, string userId, out bool ok, out string message)
        {
            // The admin session has its UserID replaced, so functions that read the session user,
            // such as `GetMyOrgManager`, see userId.
            PanSession session = MobileTests.Admin();
            session.UserID = userId;
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = session;
            PanSchemaSimpleExpression.ExpressionRunParameterCollection parameters = new PanSchemaSimpleExpression.ExpressionRunParameterCollection();
            object value = null;
            PanSchemaSimpleExpression.PanExpressionValueType type = PanSchemaSimpleExpression.PanExpressionValueType.NullExpression;
            message = "";
            // No field collection is passed. Run type ServerExp selects server-side evaluation for
            // approver expressions; on failure ok is false and message holds the reason.
            ok = run.SystemFunction.RunServerExpression(expression, parameters, (PanSchemaSimpleExpression.FieldToValueCollection)null,
                PanSchemaSimpleExpression.PanExpressionRunType.ServerExp, ref value, ref type, ref message);
            return value;
        }

        [Fact]
        public void ApproverFunctionsReturnTheDepartmentManagers()
        {
            TestApp.Start();
            bool ok;
            string message;
            try
            {
                // Departments one and two have managers 880001064 and 880001065. Department three
                // has none, which is the failing case below.
                Exec("insert into D_ORGANIZATION(ID,NAME,MANAGER_XID,ISCOMPANY,INVALID) values(880001061,'EJ科室一',880001064,'N','N')");
                Exec("insert into D_ORGANIZATION(ID,NAME,MANAGER_XID,ISCOMPANY,INVALID) values(880001062,'EJ科室二',880001065,'N','N')");
                Exec("insert into D_ORGANIZATION(ID,NAME,ISCOMPANY,INVALID) values(880001063,'EJ科室三','N','N')");
                // The user's department is department two, so `GetMyOrgManager` for that user
                // gives 880001065.
                Exec("insert into D_USER(ID,CODE,NAME,ORGNAME_XID) values(880001066,'ej1','EJ用户',880001062)");

                // 预算：按部门id找部门负责人(指定审批人表达式)
                object managers = Expression("BMDeptManager('880001061,880001062')", "100000001", out ok, out message);
                Assert.True(ok, message);
                // Managers come back comma-joined in the order of the ids given.
                Assert.Equal("880001064,880001065", managers);
                Expression("BMDeptManager('880001063')", "100000001", out ok, out message);
                Assert.False(ok);
                // A department without a manager makes the call fail, and the message names that
                // department id.
                Assert.Contains("未找到880001063部门负责人", message);

                // OA：本部门负责人(按会话用户所在部门)、全部部门负责人
                Assert.Equal("880001065", Expression("GetMyOrgManager()", "880001066", out ok, out message));
                Assert.True(ok, message);
                string all = (string)Expression("GetALLManager()", "100000001", out ok, out message);
                // `GetALLManager` returns a comma list that includes both seeded managers; other
                // departments may add more entries.
                Assert.Contains("880001064", all.Split(','));
                Assert.Contains("880001065", all.Split(','));
            }
            finally
            {
                // The user is deleted before the departments.
                Exec("delete from D_USER where ID=880001066");
                Exec("delete from D_ORGANIZATION where ID between 880001061 and 880001063");
            }
        }

        [Fact]
        public void DocumentCreatorIsTheApproverPickedByGetDocCreator()
        {
            TestApp.Start();
            bool ok;
            string message;
            try
            {
                // The check doc ties the document type EJ15单据 and document id 880001502 to the
                // creator 880001503.
                Exec("insert into AD_CHECKDOC(ID,DOCTYPE,DOCUMENTID,CREATEBYUSERNAME_XID) values(880001501,'EJ15单据',880001502,880001503)");
                // `GetDocCreator` looks the document up by type and id and returns the creator id
                // as text.
                Assert.Equal("880001503", Expression("GetDocCreator('EJ15单据','880001502')", "100000001", out ok, out message));
                Assert.True(ok, message);
            }
            finally
            {
                Exec("delete from AD_CHECKDOC where ID=880001501");
            }
        }

        [Fact]
        public void WorkflowProcedureRunsThroughAnExecutiveAndItsRefusalFailsTheStep()
        {
            TestApp.Start();
            string message;
            try
            {
                // The stored function returns flag and message as out parameters. A positive id
                // gives flag Y and a message joining the user code, doc type, card name and id
                // with slashes. Any other id gives flag N.
                Exec("create or replace function ej_wf_proc(id numeric, usercode text, doctype text, cardname text, out flag text, out message text) as "
                    + "'begin if id > 0 then flag := ''Y''; message := usercode || ''/'' || doctype || ''/'' || cardname || ''/'' || id; else flag := ''N''; message := ''EJ拒绝''; end if; end;' language plpgsql");
                // 执行体(ProcessExecutive)再按名称运行执行程序"运行流程存储过程"(DBProcess)，参数为存储过程名
                object[] parameters = new object[] { "运行流程存储过程", "ej_wf_proc" };
                Assert.True(Run("运行流程执行体", "Rate_FlowApply", 880001071m, "流程申请", ref parameters, out message), message);
                // The joined message shows which arguments reached the function: admin's code,
                // then the doc type, the card name and the record id.
                Assert.Equal("admin/流程申请/Rate_FlowApply/880001071", message);

                // The array is rebuilt because it was passed by ref and the first run may have
                // changed its contents.
                parameters = new object[] { "运行流程存储过程", "ej_wf_proc" };
                // A record id of -5 takes the else branch, so the flag is N. `Run` returns false
                // and the message is the function's refusal text.
                Assert.False(Run("运行流程执行体", "Rate_FlowApply", -5m, "流程申请", ref parameters, out message));
                Assert.Equal("EJ拒绝", message);
            }
            finally
            {
                // The drop names the four input parameter types; the out parameters are not part
                // of the function's signature for DROP.
                Exec("drop function if exists ej_wf_proc(numeric, text, text, text)");
            }
        }

        [Fact]
        public void ServerExecutiveWithoutADocTypePassesItsParameter()
        {
            TestApp.Start();
            string message;
            try
            {
                // This function ignores the document arguments and only echoes the id.
                Exec("create or replace function ej_wf_nodoc(id numeric, usercode text, doctype text, cardname text, out flag text, out message text) as "
                    + "'begin flag := ''Y''; message := ''EJ无单据/'' || id; end;' language plpgsql");
                // 无单据类型时执行体也把参数(存储过程名)交给执行程序"运行流程存储过程"
                object[] parameters = new object[] { "运行流程存储过程", "ej_wf_nodoc" };
                // With an empty card name and doc type and a record id of 0, the procedure name
                // still reaches the function, which returns "EJ无单据/0".
                Assert.True(Run("运行流程执行体", "", 0m, "", ref parameters, out message), message);
                Assert.Equal("EJ无单据/0", message);
            }
            finally
            {
                Exec("drop function if exists ej_wf_nodoc(numeric, text, text, text)");
            }
        }

        [Fact]
        public void PeriodClosingTaskEnablesCurrentClosingsAndRebuildsTheCatch()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // The organisation is a company (ISCOMPANY Y), which is what both closings below
                // are set against.
                Exec("insert into D_ORGANIZATION(ID,NAME,ISCOMPANY,INVALID) values(880001081,'EJ单位','Y','N')");
                // 当前期间内未启用的封账 → 启用；已过期的 → 停用并记开启人
                Exec("insert into D_CLOSEACCOUNTS(ID,BILLCODE,CLOSEORGNAME_XID,ENABLE,ISALLCLOSE,ISJUNIOR,ISPARTCONTAIN,ISPARTDEBAR,BEGINDATE,ENDDATE)"
                    + " values(880001082,'EJ-FZ-1',880001081,'N','Y','N','N','N',trunc(sysdate)-1,trunc(sysdate)+1)");
                Exec("insert into D_CLOSEACCOUNTS(ID,BILLCODE,CLOSEORGNAME_XID,ENABLE,ISALLCLOSE,ISJUNIOR,ISPARTCONTAIN,ISPARTDEBAR,BEGINDATE,ENDDATE)"
                    + " values(880001083,'EJ-FZ-2',880001081,'Y','Y','N','N','N',trunc(sysdate)-5,trunc(sysdate)-2)");

                // 程序在中文区域设置下运行(Web.config globalization)，日期按 yyyy/M/d H:mm:ss 拼进 SQL
                System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // The culture is switched only around the run and is put back in finally, even if
                // the run throws, so later tests keep the original culture.
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("zh-CN");
                try
                {
                    Assert.True(Run("封账的定时任务", "", 0m, "", ref none, out message), message);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                Assert.Equal("Y", Scalar("select ENABLE from D_CLOSEACCOUNTS where ID=880001082"));
                // The expired closing is disabled, and 100000001, the session user, is recorded as
                // the one who opened it.
                Assert.Equal("N", Scalar("select ENABLE from D_CLOSEACCOUNTS where ID=880001083"));
                Assert.Equal(100000001m, Scalar("select OPENMANCODE_XID from D_CLOSEACCOUNTS where ID=880001083"));
                // 整个单位封禁全部单据(不含下级)：缓存表一行，期间到结束日当天末
                DataTable catchRows = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select TYPE,DOCXID,BILLCODE,to_char(ENDDATE,'yyyy-mm-dd hh24:mi:ss') ENDDATE from ZS_CLOSEACCOUNTCATCH where ORGID=880001081").Tables[0];
                // One cache row: the closing covers all documents (ISALLCLOSE Y) and not the
                // juniors. TYPE 0 with no document id stands for that whole-unit case.
                Assert.Equal(1, catchRows.Rows.Count);
                Assert.Equal("EJ-FZ-1", catchRows.Rows[0]["BILLCODE"]);
                Assert.Equal("0", catchRows.Rows[0]["TYPE"].ToString());
                // The cache end is the closing's end date, tomorrow, extended to 23:59:59 of that
                // day.
                Assert.Equal(DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + " 23:59:59", catchRows.Rows[0]["ENDDATE"]);
            }
            finally
            {
                // Cache rows are found by organisation id, since the task creates them itself.
                Exec("delete from ZS_CLOSEACCOUNTCATCH where ORGID=880001081");
                Exec("delete from D_CLOSEACCOUNTS where ID between 880001082 and 880001083");
                Exec("delete from D_ORGANIZATION where ID=880001081");
            }
        }

        [Fact]
        public void OverdueInvoiceNoticeGoesToTheCreatorOfEachDocumentWaitingForInvoices()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // Two nodes: the document is expected to wait at 交回并上传发票 to be chased. The other
                // node is a control.
                Exec("insert into AD_NODE(ID,NODENAME,NODETYPE) values(880001091,'交回并上传发票','Normal')");
                Exec("insert into AD_NODE(ID,NODENAME,NODETYPE) values(880001092,'财务审核','Normal')");
                // Both receipts are advance-payment receipts (ISYFK Y).
                Exec("insert into AFTER_PAYEE(ID,BILLCODE,ISYFK) values(880001093,'EJ-SK-1','Y')");
                Exec("insert into AFTER_PAYEE(ID,BILLCODE,ISYFK) values(880001094,'EJ-SK-2','Y')");
                // Both check docs were created 40 days ago. Only the first is at the waiting node.
                Exec("insert into AD_CHECKDOC(ID,DOCTABLENAME,DOCUMENTID,NEXTNODE_XID,CREATEBYUSERNAME_XID,DOCCREATETIME) values(880001095,'After_Payee',880001093,880001091,100000001,sysdate-40)");
                Exec("insert into AD_CHECKDOC(ID,DOCTABLENAME,DOCUMENTID,NEXTNODE_XID,CREATEBYUSERNAME_XID,DOCCREATETIME) values(880001096,'After_Payee',880001094,880001092,100000001,sysdate-40)");

                Assert.True(Run("非科研收款入账定时任务", "", 0m, "", ref none, out message), message);
                // 只有停在"交回并上传发票"节点的单据发通知，发给制单人
                DataTable notices = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select n.ID,n.THEME,n.NOTICE,p.TO_USERCODE_XID,p.TOALLUSER from AD_NOTICE n join AD_NOTICEPUBLISH p on p.SHEETPOINTER_XID=n.ID where n.NOTICE like '%EJ-SK-%'").Tables[0];
                // Exactly one notice matches EJ-SK-, the one for the document at the waiting node.
                Assert.Equal(1, notices.Rows.Count);
                Assert.Contains("非科研收款入账报销-EJ-SK-1", notices.Rows[0]["NOTICE"].ToString());
                Assert.Equal(100000001m, Convert.ToDecimal(notices.Rows[0]["TO_USERCODE_XID"]));
                // The notice is published to the creator alone, not to all users.
                Assert.Equal("N", notices.Rows[0]["TOALLUSER"]);
            }
            finally
            {
                // Publish rows are deleted before the notices they point at.
                Exec("delete from AD_NOTICEPUBLISH where SHEETPOINTER_XID in (select ID from AD_NOTICE where NOTICE like '%EJ-SK-%')");
                Exec("delete from AD_NOTICE where NOTICE like '%EJ-SK-%'");
                Exec("delete from AD_CHECKDOC where ID between 880001095 and 880001096");
                Exec("delete from AFTER_PAYEE where ID between 880001093 and 880001094");
                Exec("delete from AD_NODE where ID between 880001091 and 880001092");
            }
        }

        private static bool Accrual(string executive, string request, out string response)
        {
            string message;
            // Slot 0 carries the request wrapped in a Root element. Slot 1 starts as null and
            // receives the executive's response text, which is read back after the call.
            object[] parameters = new object[] { "<Root>" + request + "</Root>", null };
            bool ok = Run(executive, "", 0m, "", ref parameters, out message);
            response = (string)parameters[1];
            return ok;
        }

        [Fact]
        public void AccrualPayableIsWrittenFinishedAndItsPaymentsSummed()
        {
            TestApp.Start();
            string response;
            try
            {
                // Writes a payable for budget code EJ-JT-1 with a payment of 300 under bill code
                // EJ-FK-1. The response reports IsSuccess="Y".
                Assert.True(Accrual("计提写入应付", "<BudgetCode>EJ-JT-1</BudgetCode><DocType>计提</DocType><BillCode>EJ-FK-1</BillCode><UserID>100000001</UserID>"
                    + "<PayDate>2026-12-01 00:00:00</PayDate><PaymentAmount>300</PaymentAmount>", out response));
                Assert.Contains("IsSuccess=\"Y\"", response);
                // Before the payment is finished, the payable counts as having payments, so the
                // check returns true.
                Assert.True(Accrual("计提有无付款", "<BudgetCode>EJ-JT-1</BudgetCode>", out response));

                // 付款结束：应付置为已完成，再查"有无付款"为否；付款履历按已完成的应付汇总
                Assert.True(Accrual("计提付款结束", "<BillCode>EJ-FK-1</BillCode>", out response));
                // After 计提付款结束, the same check returns false, with IsSuccess="N" in the response.
                Assert.False(Accrual("计提有无付款", "<BudgetCode>EJ-JT-1</BudgetCode>", out response));
                Assert.Contains("IsSuccess=\"N\"", response);
                // The code query for EJ-JT-1, with record id 880001111, reports the 300 paid
                // against the finished payable.
                Assert.True(Accrual("计提单层代码查询", "<BudgetCode>EJ-JT-1</BudgetCode><BudgetName>计提</BudgetName><BillCode>EJ-JT-1</BillCode><UserID>100000001</UserID><ID>880001111</ID>", out response));
                Assert.Contains("IsSuccess=\"Y\"", response);
                Assert.Contains("PaidAmount=\"300\"", response);
                // The payment history row for record 880001111 and bill EJ-FK-1 holds the 300.
                Assert.Equal(300m, Convert.ToDecimal(Scalar("select PAYMENTAMOUNT from RATE_FUNDAGEHISTORY where SHEETPOINTER_XID=880001111 and BILLCODE='EJ-FK-1'")));
            }
            finally
            {
                // The payable rows are found by budget code, since the executives created them.
                Exec("delete from RATE_FUNDAGEHISTORY where SHEETPOINTER_XID=880001111");
                Exec("delete from RATE_FUNDAGEACCOUNT where BUDGETCODE='EJ-JT-1'");
            }
        }

        [Fact]
        public void ContractPaymentDueWithinTheDeadlineRaisesAWarningNoticeToItsRecipients()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 预警定义：任务"合同期限预警"已启用，提前 5 天；内容按单据窗口(此处用发布的"其他申请单")的主卡片计算
                Exec("insert into AD_SERVERTASK(ID,NAME,RUNEXPRESSION,ENABLERUN) values(880001151,'EJ合同预警','合同期限预警','Y')");
                Exec("insert into AD_EARLYWARNING(ID,WARNINGTITLE,WARNINGCONTENT,DEADLINE,DOCUMENTTYPE,SHEETWINDOWNAME,TASKNAME_XID) values(880001152,'合同付款预警',"
                    + "'''合同付款即将到期：''+其他申请.单据编号','5','合同审批','其他申请单',880001151)");
                // Recipients come from two places: a fixed user, 100000001, and an expression row
                // whose result is the id 880001155.
                Exec("insert into AD_EARLYWARNINGRIGHTS(ID,SHEETPOINTER_XID,SENDEE_XID) values(880001153,880001152,100000001)");
                Exec("insert into AD_EARLYWARNRIGEXP(ID,SHEETPOINTER_XID,EXPRESSION) values(880001154,880001152,'''880001155''')");
                Exec("insert into RATE_OTHERAPPLY(ID,BILLCODE) values(880001156,'EJ-HT-1')");
                Exec("insert into C_CONTRACTAPPROVAL(ID,BILLCODE) values(880001156,'EJ-HT-1')");
                // The contract's check doc sits at an End node. That is the approved state the
                // task looks for.
                Exec("insert into AD_NODE(ID,NODENAME,NODETYPE) values(880001157,'结束','End')");
                Exec("insert into AD_CHECKDOC(ID,DOCTABLENAME,DOCUMENTID,NEXTNODE_XID) values(880001158,'C_ContractApproval',880001156,880001157)");
                // 3 天后到期的付款条款预警，30 天后的不预警
                Exec("insert into C_CONTRACTSETTLEMONEY(ID,SHEETPOINTER_XID,PAYDATE) values(880001159,880001156,trunc(sysdate)+3)");
                Exec("insert into C_CONTRACTSETTLEMONEY(ID,SHEETPOINTER_XID,PAYDATE) values(880001160,880001156,trunc(sysdate)+30)");

                Assert.True(Run("合同期限预警", "", 0m, "", ref none, out message), message);
                DataTable notices = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select ID,THEME,NOTICE,NOTICETYPE,BILLCODE from AD_NOTICE where RECORDID=880001156").Tables[0];
                // One notice for the contract. The two payment terms did not produce two.
                Assert.Equal(1, notices.Rows.Count);
                Assert.Equal("合同付款预警", notices.Rows[0]["THEME"]);
                Assert.Equal("合同付款即将到期：EJ-HT-1", notices.Rows[0]["NOTICE"]);
                Assert.Equal("预警信息", notices.Rows[0]["NOTICETYPE"]);
                DataTable to = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select TO_USERCODE_XID from AD_NOTICEPUBLISH where SHEETPOINTER_XID=" + notices.Rows[0]["ID"] + " order by TO_USERCODE_XID").Tables[0];
                // Publish rows are ordered by recipient id, so the fixed user 100000001 comes
                // before the expression's 880001155.
                Assert.Equal(new object[] { 100000001m, 880001155m }, new object[] { Convert.ToDecimal(to.Rows[0][0]), Convert.ToDecimal(to.Rows[1][0]) });

                // 已预警的合同再次运行不重复预警
                Assert.True(Run("合同期限预警", "", 0m, "", ref none, out message), message);
                // Still one notice after the second run: contracts already warned are skipped.
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(*) from AD_NOTICE where RECORDID=880001156")));
            }
            finally
            {
                // Publish rows go first, then the notice, the contract rows and the warning
                // definition, and finally the task.
                Exec("delete from AD_NOTICEPUBLISH where SHEETPOINTER_XID in (select ID from AD_NOTICE where RECORDID=880001156)");
                Exec("delete from AD_NOTICE where RECORDID=880001156");
                Exec("delete from C_CONTRACTSETTLEMONEY where ID between 880001159 and 880001160");
                Exec("delete from AD_CHECKDOC where ID=880001158");
                Exec("delete from AD_NODE where ID=880001157");
                Exec("delete from C_CONTRACTAPPROVAL where ID=880001156");
                Exec("delete from RATE_OTHERAPPLY where ID=880001156");
                Exec("delete from AD_EARLYWARNRIGEXP where ID=880001154");
                Exec("delete from AD_EARLYWARNINGRIGHTS where ID=880001153");
                Exec("delete from AD_EARLYWARNING where ID=880001152");
                Exec("delete from AD_SERVERTASK where ID=880001151");
            }
        }

        [Fact]
        public void VoucherIsPostedToTheConfiguredUrlAndItsAnswerKept()
        {
            TestApp.Start();
            decimal apply = NewApply("EJ-GA-1", "260");
            // The plug-in folder is built with a string concatenation rather than `Path.Combine`,
            // following how the program builds the timeout path. BaseDirectory ends with a
            // separator, as the existing note says.
            string project = PanEnvironment.ProjectPublicPath, plugIn = AppDomain.CurrentDomain.BaseDirectory + "PlugIn/ExternalServerFunction"; // 超时设置按程序的拼法取(程序目录带结尾分隔符)
            Directory.CreateDirectory(project);
            Directory.CreateDirectory(plugIn);
            // The shipped Configs.xml is read before it is overwritten, so that the finally block
            // can write it back.
            string shipped = File.ReadAllText(Path.Combine(project, "Configs.xml")); // 随应用发布的配置，结束时放回
            // 远端(GA 内控凭证接口)的替身，在 127.0.0.1 上；地址经 Configs.xml 的 Url 配置
            int port = new Random().Next(20000, 30000);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/ga/");
            listener.Start();
            string received = null;
            Thread standIn = new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) received = reader.ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes("{\"errorCode\":\"0\",\"errorString\":\"成功\"}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
            standIn.Start();
            try
            {
                File.WriteAllText(Path.Combine(project, "Configs.xml"), "<Root><Url>http://127.0.0.1:" + port + "/ga/voucher</Url><DataBaseName>NK</DataBaseName><DBNO>01</DBNO><F_GUID>G-1</F_GUID></Root>");
                File.WriteAllText(Path.Combine(plugIn, "Configs.xml"), "<Root><Config><TimeOut>10</TimeOut></Config></Root>");
                // The menu entry supplies the document code LCSQ, which becomes the middle part of
                // the business id.
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE,CODE) values(880001021,'流程申请','流程申请','LCSQ')");
                // The main statement reads the application row. #ID# is replaced with the document
                // id, and UnitCode U01 gives the first part of the business id.
                Exec("insert into RATE_SYSTEMALL(ID,DOCTYPE_XID,ISUSE,STATEMENT) values(880001022,880001021,'Y','select ID as BusinessID,BillCode as BusinessCode,''U01'' as UnitCode,''本院'' as UnitName,''C01'' as CostCode,''差旅费'' as CostName,"
                    + "Amount as TotalAmount,Cause as Notes,to_date(''2026-12-01'',''yyyy-mm-dd'') as CreateDate,''admin'' as CreatorCode,''管理员'' as CreatorName from Rate_FlowApply where ID=#ID#')");
                // The three detail statements, each with its own number type, produce the three
                // detail rows stored for the voucher.
                Exec("insert into RATE_SYSTEMALLM(ID,SHEETPOINTER_XID,NUMBERTYPE_XID,STATEMENT) values(880001023,880001022,100000128,'select 880001031 as DetailID,''YS01'' as BudgeCode,''2026'' as BudgeYear,''XM01'' as BudgeProjectCode,''项目'' as BudgeProjectName,"
                    + "''ZJ01'' as FundUseCode,''资金'' as FundUseName,''GN'' as FsubjectCode,''功能'' as FsubjectName,''JJ'' as EsubjectCode,''经济'' as EsubjectName,''D01'' as DepartCode,''科室'' as DepartName,''1'' as DepartType,"
                    + "''LY'' as FundFromCode,''财政'' as FundFromName,''LB'' as FCostsItemCode,''类别'' as FCostsItemName,Amount from Rate_FlowApply where ID=#ID#')");
                Exec("insert into RATE_SYSTEMALLM(ID,SHEETPOINTER_XID,NUMBERTYPE_XID,STATEMENT) values(880001024,880001022,100000129,'select 880001032 as DetailID,''D01'' as DepartCode,''科室'' as DepartName,''1'' as DepartType,"
                    + "''admin'' as PersonalCode,''管理员'' as PersonalName,Amount from Rate_FlowApply where ID=#ID#')");
                Exec("insert into RATE_SYSTEMALLM(ID,SHEETPOINTER_XID,NUMBERTYPE_XID,STATEMENT) values(880001025,880001022,100000130,'select 880001033 as DetailID,''admin'' as PersonalCode,''管理员'' as PersonalName,''01'' as AccountsCode,"
                    + "''转账'' as AccountsName,''DW'' as CompanyCode,''单位'' as CompanyName,''6222'' as Businesscard,''1'' as IsPayBack,Amount from Rate_FlowApply where ID=#ID#')");

                string message;
                // Slot 0 is the document type, slot 1 the document id as text, and slot 2 receives
                // the result text.
                object[] parameters = new object[] { "流程申请", apply.ToString(), "" };
                Assert.True(Run("凭证推送GA", "", 0m, "", ref parameters, out message), message);
                Assert.True(standIn.Join(10000), (string)parameters[2]);
                // F_NKID joins the unit code, the menu code and the document id: U01-LCSQ-
                // followed by the application id.
                Assert.Contains("\"F_NKID\":\"U01-LCSQ-" + apply + "\"", received);
                Assert.Contains("\"F_GUID\":\"G-1\"", received);
                Assert.Contains("\"F_FLLX\":\"acc\"", received);
                Assert.Contains("成功", (string)parameters[2]);
                Assert.Equal("0", Scalar("select RESFLAG from RATE_PORTUP where DOCTYPE='流程申请' and DOCID='" + apply + "'"));
                // One stored detail row for each of the three detail statements.
                Assert.Equal(3m, Convert.ToDecimal(Scalar("select count(1) from RATE_PORTUPL where BUSINESSID='U01-LCSQ-" + apply + "'")));

                // 已推送成功的凭证不再发送
                parameters = new object[] { "流程申请", apply.ToString(), "" };
                Assert.True(Run("凭证推送GA", "", 0m, "", ref parameters, out message), message);
                Assert.Contains("凭证之前已经调用成功", (string)parameters[2]);
            }
            finally
            {
                // The listener is closed first. The config is then restored and the whole PlugIn
                // folder removed.
                listener.Close();
                File.WriteAllText(Path.Combine(project, "Configs.xml"), shipped);
                Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + "PlugIn", true);
                Exec("delete from RATE_PORTUPL where BUSINESSID='U01-LCSQ-" + apply + "'");
                Exec("delete from RATE_PORTUP where DOCID='" + apply + "'");
                Exec("delete from RATE_SYSTEMALLM where SHEETPOINTER_XID=880001022");
                Exec("delete from RATE_SYSTEMALL where ID=880001022");
                Exec("delete from AD_MENUTREE where ID=880001021");
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }

        [Fact]
        public void SecondSubmissionLineChangeKeepsTheChangedFieldsAndDropsAnUnchangedTrail()
        {
            TestApp.Start();
            // The system name is saved and switched, then restored in finally, because the trail
            // triggers look at it.
            string systemName = PanEnvironment.SystemName;
            NameValueCollection change = new NameValueCollection();
            change.Add("ID", "880002004");
            change.Add("BudgetAmount", "200");
            try
            {
                PanEnvironment.SystemName = "velrilia";
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMN) values(880002001,'EJ类别')");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLN) values(880002002,'EJ项目')");
                Exec("insert into RATE_BUDGETREPORTAGAIN(ID,BILLCODE,ISBBYJ) values(880002003,'EJ-EB-1','Y')");
                Exec("insert into D_ECONOMICSACCOUNT(ID,CODE,NAME) values(880002005,'30201','EJ办公费')");
                // The second-submission line starts with a budget amount of 100 and the basis text
                // 依据.
                Exec("insert into RATE_BUDGETREPORTAGAINLTWO(ID,SHEETPOINTER_XID,YSDM,FCOSTSITEM_XID,FCOSTSITEML_XID,ECONOMICSAN_XID,BUDGETAMOUNT,NOTE) values(880002004,880002003,'YS01',880002001,880002002,880002005,100,'依据')");

                // 经卡片修改：更新前记下原内容，更新后只留改动的字段(前/后)，编报首页的编报依据标记置 N
                Meta.UpdateSingle(MobileTests.Admin(), "Rate_BudgetReportAgainLTwo", change);
                DataTable trail = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select CONTENQ,CONTENH,BILLCODE,TABLENAME from RATE_YSBBSJDZB where BBID=880002004").Tables[0];
                Assert.Equal(1, trail.Rows.Count);
                // One trail row holding only the changed field, as label:value before and after
                // (100 to 200), with the head's bill code and a readable table name.
                Assert.Equal(new object[] { "二上金额:100", "二上金额:200", "EJ-EB-1", "预算编报二上" }, trail.Rows[0].ItemArray);
                Assert.Equal("N", Scalar("select ISBBYJ from RATE_BUDGETREPORTAGAIN where ID=880002003"));

                // 保存而未改动：这次的记录删去
                Meta.UpdateSingle(MobileTests.Admin(), "Rate_BudgetReportAgainLTwo", change);
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from RATE_YSBBSJDZB where BBID=880002004")));
            }
            finally
            {
                PanEnvironment.SystemName = systemName;
                Exec("delete from RATE_YSBBSJDZB where BBID=880002004");
                Exec("delete from RATE_BUDGETREPORTAGAINLTWO where ID=880002004");
                Exec("delete from RATE_BUDGETREPORTAGAIN where ID=880002003");
                Exec("delete from D_ECONOMICSACCOUNT where ID=880002005");
                Exec("delete from D_FINANCECOSTSITEML where ID=880002002");
                Exec("delete from D_FINANCECOSTSITEM where ID=880002001");
            }
        }

        [Fact]
        public void PaymentRowsMarkTheApplicationPaidOnlyWhenFullyPaidAndUnpaidOnDelete()
        {
            TestApp.Start();
            // The ids of this application feed both the budget apply row and the fund ledger row
            // below.
            decimal apply = NewApply("EJ-ZF-1", "100");
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // Both pay rows point at the same budget apply row 880002011, whose applied amount is
            // 100.
            values.Add("PayMainDocTableName", "EJ付款单");
            values.Add("PayMainDocID", "880002010");
            values.Add("DOCBUDGETAPPLYID_XID", "880002011");
            values.Add("PayAmount", "60");
            values.Add("IsPayAll", "N");
            try
            {
                // 流程申请的预算申请 100，其事前申请台账；付款单的两行付款经卡片保存
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,MAINDOCTABLENAME,MAINDOCID,APPLYAMOUNT,PAIDREMAINAMOUNT,ISPAIDALL) values(880002011,'Rate_FlowApply'," + apply + ",100,100,'N')");
                Exec("insert into RATE_FUNDACCOUNT(ID,DOCID,BUDGETCODE,BUDGETDOCTYPE,ISPAID) values(880002012," + apply + ",'EJ-ZF-1','流程申请','N')");
                Meta.CreateSingle(admin, "Rate_DocBudgetPay", values);
                // A payment of 60 out of 100 leaves the ledger unpaid.
                Assert.Equal("N", Scalar("select ISPAID from RATE_FUNDACCOUNT where ID=880002012"));

                values.Set("PayAmount", "40");
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "Rate_DocBudgetPay", values).GetIdValue());
                // A second row of 40 brings the total to 60 + 40 = 100, and the ledger is marked
                // paid.
                Assert.Equal("Y", Scalar("select ISPAID from RATE_FUNDACCOUNT where ID=880002012"));

                Assert.Equal(1, Meta.Delete(admin, "Rate_DocBudgetPay", new[] { id }));
                // Deleting the 40 row drops the total back to 60, and the ledger returns to N.
                Assert.Equal("N", Scalar("select ISPAID from RATE_FUNDACCOUNT where ID=880002012"));
            }
            finally
            {
                // Pay rows are found by the pay document id, since their own ids came from the
                // card layer.
                Exec("delete from RATE_DOCBUDGETPAY where PAYMAINDOCID=880002010");
                Exec("delete from RATE_FUNDACCOUNT where ID=880002012");
                Exec("delete from RATE_DOCBUDGETAPPLY where ID=880002011");
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }

        [Fact]
        public void MixedAdjustmentMovesCutsThroughTheFundPoolAndRefusesRaisesBeyondIt()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 年度 880002020 的资金池(项目类别、项目名称)；预算甲 1000、乙 0；混合调整：甲调减 300，乙追加 200 与 500(非政府采购)
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMN,ANNUAL_XID) values(880002021,'资金池',880002020)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLC,FCOSTSITEMLN,SHEETPOINTER_XID) values(880002022,'00990001','资金池',880002021)");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETAMOUNT,AJUSTAMOUNT,FROZENREMAIN,ISUSEDREMAIN) values(880002023,'EJ-TZ-A',1000,0,1000,1000)");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETAMOUNT,AJUSTAMOUNT,FROZENREMAIN,ISUSEDREMAIN) values(880002024,'EJ-TZ-B',0,0,0,0)");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880002025,'BT001','已有预算')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880002026,'EJTZ','混合调整')");
                Exec("insert into RATE_BUDGETCHANGE(ID,CHANGETYPE_XID,ANNUAL_XID,ISMIXBUDGETCHANGE,BILLCODE) values(880002027,880002026,880002020,'Y','EJ-TZ-2')");
                // Budget A is cut by 300, not government purchase. Budget B gets raises of 200 and
                // 500.
                Exec("insert into RATE_BUDGETCHANGEMINUS(ID,SHEETPOINTER_XID,AMOUNT,BUDGETID,ISGOVBUY) values(880002028,880002027,300,880002023,'N')");
                Exec("insert into RATE_BUDGETCHANGEADD(ID,SHEETPOINTER_XID,TYPE_XID,AMOUNT,BUDGETID,ISGOVBUY) values(880002029,880002027,880002025,200,880002024,'N')");
                Exec("insert into RATE_BUDGETCHANGEADD(ID,SHEETPOINTER_XID,TYPE_XID,AMOUNT,BUDGETID,ISGOVBUY) values(880002030,880002027,880002025,500,880002024,'N')");

                // 追加 700 超过资金池可调配的 300：拒绝，全部回滚
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("预算调整执行2", "Rate_BudgetChange", 880002027m, "预算调整", ref none, out message));
                Assert.Contains("已超过资金池中可调配剩余金额", refused.Message);
                // A is still at 1000, which shows that the cut was rolled back together with the
                // refused raises.
                Assert.Equal(1000m, Convert.ToDecimal(Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880002023")));

                // 只追加 500：调减的 300 进资金池只算一次，仍超过可调配的 300：拒绝
                Exec("delete from RATE_BUDGETCHANGEADD where ID=880002029");
                refused = Assert.ThrowsAny<Exception>(() => Run("预算调整执行2", "Rate_BudgetChange", 880002027m, "预算调整", ref none, out message));
                Assert.Contains("已超过资金池中可调配剩余金额", refused.Message);
                // The 200 raise is put back before the next case removes the 500 one.
                Exec("insert into RATE_BUDGETCHANGEADD(ID,SHEETPOINTER_XID,TYPE_XID,AMOUNT,BUDGETID,ISGOVBUY) values(880002029,880002027,880002025,200,880002024,'N')");

                // 只追加 200：甲减 300 进资金池(非政采)，乙从资金池得 200，资金池余 100；每笔变动记入调整台账
                Exec("delete from RATE_BUDGETCHANGEADD where ID=880002030");
                // Now only 200 is raised. A's cut of 300 goes in, B takes 200 out, and 100
                // remains.
                Assert.True(Run("预算调整执行2", "Rate_BudgetChange", 880002027m, "预算调整", ref none, out message), message);
                // A: 1000 - 300 = 700 remain. B's budget amount rises from 0 to 200.
                Assert.Equal(700m, Convert.ToDecimal(Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880002023")));
                Assert.Equal(200m, Convert.ToDecimal(Scalar("select BUDGETAMOUNT from RATE_BUDGETACCOUNT where ID=880002024")));
                // The pool's non-government account holds 300 - 200 = 100. The government account
                // stays at 0 because nothing was cut from government purchases.
                Assert.Equal(100m, Convert.ToDecimal(Scalar("select b.FROZENREMAIN from RATE_BUDGETACCOUNT b, D_FINANCEACCOUNT f where b.FINANCEACCOUNT_XID=f.ID and f.NAME='资金池_非政采' and f.SHEETPOINTER_XID=880002022")));
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select b.FROZENREMAIN from RATE_BUDGETACCOUNT b, D_FINANCEACCOUNT f where b.FINANCEACCOUNT_XID=f.ID and f.NAME='资金池_政采' and f.SHEETPOINTER_XID=880002022")));
                // Four ledger rows for bill EJ-TZ-2, one for each money movement the run made.
                Assert.Equal(4m, Convert.ToDecimal(Scalar("select count(1) from RATE_BUDGETCHANGEACCOUNT where BILLCODE='EJ-TZ-2'")));
            }
            finally
            {
                Exec("delete from RATE_BUDGETCHANGEACCOUNT where BILLCODE='EJ-TZ-2'");
                Exec("delete from RATE_BUDGETCHANGEADD where SHEETPOINTER_XID=880002027");
                Exec("delete from RATE_BUDGETCHANGEMINUS where SHEETPOINTER_XID=880002027");
                Exec("delete from RATE_BUDGETCHANGE where ID=880002027");
                Exec("delete from D_PARAMETER_LINE where ID in (880002025,880002026)");
                // Also deletes the budgets the executive created under the pool item.
                Exec("delete from RATE_BUDGETACCOUNT where ID in (880002023,880002024) or FCOSTSITEML_XID=880002022");
                Exec("delete from D_FINANCEACCOUNT where SHEETPOINTER_XID=880002022");
                Exec("delete from D_FINANCECOSTSITEML where ID=880002022");
                Exec("delete from D_FINANCECOSTSITEM where ID=880002021");
            }
        }

        [Fact]
        public void AnnualReleaseCreatesABudgetPerProjectWithItsDepartmentLinesOnlyOnce()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 项目类别 003 / 项目名称 003001、预算来源“配套资金”；下达单：一个预算项目，两个业务部门 300 + 200
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880002041,'2099','2099')");
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMC) values(880002042,'003')");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLC,SHEETPOINTER_XID) values(880002043,'003001',880002042)");
                Exec("insert into D_PARAMETER(ID,PARAMETERCODE) values(880002044,'YSZJLY')");
                // The 配套资金 line under YSZJLY is the budget source stamped on the new budget.
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUENAME) values(880002045,880002044,'配套资金')");
                Exec("insert into RATE_BUDGETXM(ID,XMNAME) values(880002046,'EJ下达项目')");
                Exec("insert into RATE_BUDGETXD(ID,YEAR_XID,COMCODE_XID) values(880002047,880002041,100000000)");
                // One project split between two departments, 300 and 200. Both lines share the
                // same control department, 100000002.
                Exec("insert into RATE_BUDGETXDL(ID,SHEETPOINTER_XID,YSXMCODE_XID,GKORGCODE_XID,YWORGCODE_XID,AMOUNT) values(880002048,880002047,880002046,100000002,100000002,300)");
                Exec("insert into RATE_BUDGETXDL(ID,SHEETPOINTER_XID,YSXMCODE_XID,GKORGCODE_XID,YWORGCODE_XID,AMOUNT) values(880002049,880002047,880002046,100000002,100000003,200)");

                Assert.True(Run("预算下达_年度预算下达2", "Rate_BudgetXD", 880002047m, "预算下达", ref none, out message), message);
                // The project is added as a finance account under item 003001, coded 003001 + 001.
                Assert.Equal("003001001", Scalar("select CODE from D_FINANCEACCOUNT where SHEETPOINTER_XID=880002043 and NAME='EJ下达项目'"));
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select ID,BUDGETCODE,BUDGETAMOUNT,FROZENREMAIN,BUDGETSOURCE_XID from RATE_BUDGETACCOUNT where FCOSTSITEML_XID=880002043").Tables[0];
                Assert.Equal(1, budget.Rows.Count);
                // One budget per project, not per line: 300 + 200 = 500 for both the amount and
                // the frozen remain.
                Assert.Equal(new object[] { "2099-0001", 500m, 500m, 880002045m }, new object[] { budget.Rows[0][1], Convert.ToDecimal(budget.Rows[0][2]), Convert.ToDecimal(budget.Rows[0][3]), Convert.ToDecimal(budget.Rows[0][4]) });
                Assert.Equal(200m, Convert.ToDecimal(Scalar("select FROZENREMAIN from RATE_BUDGETRESOLVEL where ORGCODE_XID=100000003 and SHEETPOINTER_XID=" + budget.Rows[0][0])));
                // The budget gets one department line per release line. The 100000003 line keeps
                // its own 200.
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from RATE_BUDGETRESOLVEL where SHEETPOINTER_XID=" + budget.Rows[0][0])));

                // 同一预算项目本年已下达：拒绝重复下达
                Assert.False(Run("预算下达_年度预算下达2", "Rate_BudgetXD", 880002047m, "预算下达", ref none, out message));
                Assert.Contains("请勿重复下达", message);
            }
            finally
            {
                // Department lines go first, then the budgets, the finance account, the release
                // rows and the dictionaries.
                Exec("delete from RATE_BUDGETRESOLVEL where SHEETPOINTER_XID in (select ID from RATE_BUDGETACCOUNT where FCOSTSITEML_XID=880002043)");
                Exec("delete from RATE_BUDGETACCOUNT where FCOSTSITEML_XID=880002043");
                Exec("delete from D_FINANCEACCOUNT where SHEETPOINTER_XID=880002043");
                Exec("delete from RATE_BUDGETXDL where SHEETPOINTER_XID=880002047");
                Exec("delete from RATE_BUDGETXD where ID=880002047");
                Exec("delete from RATE_BUDGETXM where ID=880002046");
                Exec("delete from D_PARAMETER_LINE where ID in (880002041,880002045)");
                Exec("delete from D_PARAMETER where ID=880002044");
                Exec("delete from D_FINANCECOSTSITEML where ID=880002043");
                Exec("delete from D_FINANCECOSTSITEM where ID=880002042");
            }
        }

        [Fact]
        public void BudgetInfoOfTheOutsideSystemIsImportedFromItsDataFile()
        {
            TestApp.Start();
            string message;
            // Slot 0 is the plan year. The same array is passed by ref to both runs.
            object[] year = new object[] { "2026" };
            try
            {
                // 随应用发布的 WebPage/Project/data.xml 两行预算信息写入 JSP_BUDGETINFO
                Assert.True(Run("导入预算信息", "", 0m, "", ref year, out message), message);
                DataTable rows = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select TOPNO,CHARGEITEMNAME,FOLLOWMONEY from JSP_BUDGETINFO where PLANYEAR='2026' order by BUDGETID").Tables[0];
                // Rows sorted by BUDGETID come back in file order: 301 office costs 10000, then
                // 302 travel 5000.
                Assert.Equal(new object[] { "301", "办公费", 10000m, "302", "差旅费", 5000m },
                    new object[] { rows.Rows[0][0], rows.Rows[0][1], Convert.ToDecimal(rows.Rows[0][2]), rows.Rows[1][0], rows.Rows[1][1], Convert.ToDecimal(rows.Rows[1][2]) });

                // 再导入一次：主键接着上次用过的往下取，不重复
                Assert.True(Run("导入预算信息", "", 0m, "", ref year, out message), message);
                // The second import adds two more rows with new ids, giving 4 distinct ids in all.
                Assert.Equal(4m, Convert.ToDecimal(Scalar("select count(distinct ID) from JSP_BUDGETINFO where PLANYEAR='2026'")));
            }
            finally
            {
                // Rows are removed by plan year, since the import chose their ids.
                Exec("delete from JSP_BUDGETINFO where PLANYEAR='2026'");
            }
        }

        [Fact]
        public void DocumentApplicationFreezesTheBudgetInTheLedgerOnceAndItsReturnReleasesIt()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 按总额控制的预算 1000；“支出申请”按表头字段 Amount 扣减；申请单 300，另一张 800
                Exec("insert into RATE_BUDGETTYPE(ID,NAME) values(880002060,'按部门分解')");
                // The budget is typed 按总额控制 (total control). The 按部门分解 type row is inserted too.
                Exec("insert into RATE_BUDGETTYPE(ID,NAME) values(880002061,'按总额控制')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETYPE_XID,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN) values(880002062,'EJ-KJ-1',880002061,0,1000,0,1000)");
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880002063,'EJ支出申请','支出申请')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880002064,'BTKJ','表头扣减')");
                // The budget config ties 支出申请 to category BTKJ and reads the Amount header field
                // for both applying and paying.
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID,CATEGORY_XID,APPLYFIELD,PAYFIELD) values(880002065,880002063,880002064,'Amount','Amount')");
                // Two applications against the same budget: 300, then 800.
                Exec("insert into FUND_EXPENDAPPLY(ID,BUDGET_XID,AMOUNT) values(880002066,880002062,300)");
                Exec("insert into FUND_EXPENDAPPLY(ID,BUDGET_XID,AMOUNT) values(880002067,880002062,800)");

                // 申请：冻结 300 并记申请台账；再执行不重复冻结
                Assert.True(Run("预算申请扣减", "Fund_ExpendApply", 880002066m, "支出申请", ref none, out message), message);
                Assert.True(Run("预算申请扣减", "Fund_ExpendApply", 880002066m, "支出申请", ref none, out message), message);
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select FROZENAMOUNT,FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880002062").Tables[0];
                // After two runs for the 300 application: frozen 300 and remain 1000 - 300 = 700.
                // It was frozen once, not twice.
                Assert.Equal(new object[] { 300m, 700m }, new object[] { Convert.ToDecimal(budget.Rows[0][0]), Convert.ToDecimal(budget.Rows[0][1]) });
                // One live application row in the ledger, neither cancelled nor invalid.
                Assert.Equal(300m, Convert.ToDecimal(Scalar("select AMOUNT from RATE_BUDGETACCOUNTL where DOCID=880002066 and DOCTYPE='支出申请' and OPCATEGORY='申请' and ISCANCEL='N' and INVALID='N'")));

                // 超过冻结余额的申请被拒绝
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("预算申请扣减", "Fund_ExpendApply", 880002067m, "支出申请", ref none, out message));
                Assert.Contains("单据申请金额大于预算已申请剩余金额", refused.Message);
                Assert.Equal(700m, Convert.ToDecimal(Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880002062")));

                // 返还：解冻，申请台账注销
                Assert.True(Run("预算申请返还", "Fund_ExpendApply", 880002066m, "支出申请", ref none, out message), message);
                budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select FROZENAMOUNT,FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880002062").Tables[0];
                // The return releases the 300, so frozen goes back to 0 and the remain to 1000.
                Assert.Equal(new object[] { 0m, 1000m }, new object[] { Convert.ToDecimal(budget.Rows[0][0]), Convert.ToDecimal(budget.Rows[0][1]) });
                // The return marks the ledger row as cancelled rather than deleting it.
                Assert.Equal("Y", Scalar("select ISCANCEL from RATE_BUDGETACCOUNTL where DOCID=880002066"));
            }
            finally
            {
                // Ledger rows are removed by budget id before the applications and the config.
                Exec("delete from RATE_BUDGETACCOUNTL where BUDGETID=880002062");
                Exec("delete from FUND_EXPENDAPPLY where ID in (880002066,880002067)");
                Exec("delete from C_BUDGETCONFIG where ID=880002065");
                Exec("delete from D_PARAMETER_LINE where ID=880002064");
                Exec("delete from AD_MENUTREE where ID=880002063");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880002062");
                Exec("delete from RATE_BUDGETTYPE where ID in (880002060,880002061)");
            }
        }

        [Fact]
        public void DelegateIsAddedToTheExecutivePickedApproversAndRemovedOnCancel()
        {
            TestApp.Start();
            // Adding the delegate draws one id from the AD_NODECHECKERAPPUSER sequence. The value
            // saved here is written back in finally.
            object next = Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='AD_NODECHECKERAPPUSER'");
            string message;
            try
            {
                // 节点审批人由执行体指定：条件 true 下审批人为 admin(100000001)；admin 把该节点委托给 880002090
                Exec("insert into AD_NODE(ID,NODENAME) values(880002082,'EJ审批')");
                Exec("insert into AD_NODECHECKERAPPBYUSER(ID,SHEETPOINTER_XID,CONEXPRESSION) values(880002083,880002082,'true')");
                Exec("insert into AD_NODECHECKERAPPUSER(ID,LINENUMBER,SHEETPOINTER_XID,NODECHECKER_XID) values(880002084,1,880002083,100000001)");
                // The substitute record names the node. APPUSER_XID 1 makes the approver-list path
                // apply here, and the delegate starts as -1.
                Exec("insert into AD_NODESUBSTITUTE(ID,NODENAME_XID,NODEUSER_XID,APPUSER_XID,NODEUSERSUBSTITUTE_XID,ISACTIVE) values(880002081,880002082,-1,1,-1,'Y')");

                // The request names the delegate and the substitute record to change. CAInfo is
                // empty, so no signature check applies.
                object[] parameters = { "<SubStituteInfo CAInfo=\"\" SubstituteId=\"880002090\" SubstituteTime=\"2026-12-31 00:00:00\"><RecordId>880002081</RecordId></SubStituteInfo>" };
                Assert.True(Run("批量设置代理", "", 0m, "", ref parameters, out message), message);
                Assert.Equal(880002090m, Convert.ToDecimal(Scalar("select NODEUSERSUBSTITUTE_XID from AD_NODESUBSTITUTE where ID=880002081")));
                // The delegate gets its own approver row, with SUBSTITUTE_XID pointing back to the
                // approver being replaced.
                Assert.Equal(100000001m, Convert.ToDecimal(Scalar("select SUBSTITUTE_XID from AD_NODECHECKERAPPUSER where SHEETPOINTER_XID=880002083 and NODECHECKER_XID=880002090")));
                // The node's expression is rebuilt from the approver rows: the original id
                // followed by the delegate's.
                Assert.Equal("AppointCheckerByUser(true,'100000001,880002090')", Scalar("select APPOINTBYUSEREXPRESSION from AD_NODE where ID=880002082"));
                // 新行的编号取自序列，序列随之前移
                Assert.Equal(Convert.ToDecimal(next) + 1, Convert.ToDecimal(Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='AD_NODECHECKERAPPUSER'")));

                parameters = new object[] { "<SubStituteInfo CAInfo=\"\"><RecordId>880002081</RecordId></SubStituteInfo>" };
                // Cancelling resets the substitute to -1, removes the delegate's row and rebuilds
                // the expression with the original approver alone.
                Assert.True(Run("批量取消代理", "", 0m, "", ref parameters, out message), message);
                Assert.Equal(-1m, Convert.ToDecimal(Scalar("select NODEUSERSUBSTITUTE_XID from AD_NODESUBSTITUTE where ID=880002081")));
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_NODECHECKERAPPUSER where SHEETPOINTER_XID=880002083 and NODECHECKER_XID=880002090")));
                Assert.Equal("AppointCheckerByUser(true,'100000001')", Scalar("select APPOINTBYUSEREXPRESSION from AD_NODE where ID=880002082"));
            }
            finally
            {
                // The sequence is rewound before the node rows are deleted.
                Exec("update AD_SEQUENCE set CURRENTNEXT=" + next + " where NAME='AD_NODECHECKERAPPUSER'");
                Exec("delete from AD_NODESUBSTITUTE where ID=880002081");
                Exec("delete from AD_NODECHECKERAPPUSER where SHEETPOINTER_XID=880002083");
                Exec("delete from AD_NODECHECKERAPPBYUSER where ID=880002083");
                Exec("delete from AD_NODE where ID=880002082");
            }
        }

        [Fact]
        public void DelegateTakesTheApproversNodeUserRowAndCancelGivesItBack()
        {
            TestApp.Start();
            string message;
            try
            {
                // 节点审批人 admin(100000001)，委托给 880002190
                Exec("insert into AD_NODE(ID,NODENAME) values(880002182,'EJ审批')");
                // The node has a plain node-user row for 100000001. The substitute record points
                // at that user, with APPUSER_XID -1.
                Exec("insert into AD_NODEUSER(ID,SHEETPOINTER_XID,USERNAME_XID) values(880002183,880002182,100000001)");
                Exec("insert into AD_NODESUBSTITUTE(ID,NODENAME_XID,NODEUSER_XID,APPUSER_XID,NODEUSERSUBSTITUTE_XID,ISACTIVE) values(880002181,880002182,100000001,-1,-1,'Y')");

                object[] parameters = { "<SubStituteInfo CAInfo=\"\" SubstituteId=\"880002190\" SubstituteTime=\"\"><RecordId>880002181</RecordId></SubStituteInfo>" };
                Assert.True(Run("批量设置代理", "", 0m, "", ref parameters, out message), message);
                // On this path the delegate takes over the node-user row itself: USERNAME_XID
                // becomes 880002190.
                Assert.Equal(880002190m, Convert.ToDecimal(Scalar("select USERNAME_XID from AD_NODEUSER where ID=880002183")));

                parameters = new object[] { "<SubStituteInfo CAInfo=\"\"><RecordId>880002181</RecordId></SubStituteInfo>" };
                Assert.True(Run("批量取消代理", "", 0m, "", ref parameters, out message), message);
                // Cancelling writes the original user 100000001 back into the same row.
                Assert.Equal(100000001m, Convert.ToDecimal(Scalar("select USERNAME_XID from AD_NODEUSER where ID=880002183")));

                // 带数字签名的设置经验签后生效
                string ca = System.Security.SecurityElement.Escape("<CA B64Signature=\"" + PlatformTests.SignedData + "\" B64Certificate=\"\" B64Input=\"abc中\"/>");
                parameters = new object[] { "<SubStituteInfo CAInfo=\"" + ca + "\" SubstituteId=\"880002190\" SubstituteTime=\"\"><RecordId>880002181</RecordId></SubStituteInfo>" };
                Assert.True(Run("批量设置代理", "", 0m, "", ref parameters, out message), message);
                // With the signed CA info, the delegation still takes effect, which shows that the
                // signature was accepted.
                Assert.Equal(880002190m, Convert.ToDecimal(Scalar("select USERNAME_XID from AD_NODEUSER where ID=880002183")));
            }
            finally
            {
                // The substitute, node-user and node rows are removed in that order.
                Exec("delete from AD_NODESUBSTITUTE where ID=880002181");
                Exec("delete from AD_NODEUSER where ID=880002183");
                Exec("delete from AD_NODE where ID=880002182");
            }
        }

        [Fact]
        public void ContractRenewalMakesANewNumberedContractWithTheRenewedProducts()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // The contract source code EJX is the prefix of the renewed contract's sequence
                // row, which cleanup deletes.
                Exec("insert into C_CONTRACTSOURCECODE(ID,CODE) values(880003010,'EJX')");
                Exec("insert into C_CONTRACTAPPROVAL(ID,CONTRACTNAME,CREATECODE_XID) values(880003011,'EJ旧合同',100000001)");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID) values(880003012,880003011)");
                // A single (non-batch) renewal of contract account 880003012 for 500, under
                // company 880003014.
                Exec("insert into C_CONTRACTRENEW(ID,OLDCONTRACTCODE_XID,ISBATCH,CONTRACTSOURCE_XID,COMCODE_XID,NEWCONTRACTNAME,CONTRACTAMOUNT) values(880003013,880003012,'N',880003010,880003014,'EJ续签合同',500)");
                Exec("insert into C_CONTRACTPRODUCT_XQ(ID,SHEETPOINTER_XID,PRODUCT_NAME_XID,NUM,AMOUNT,TAX) values(880003015,880003013,7,2,100,13)");
                Exec("insert into AD_CHECKDOC(ID,DOCTYPE,DOCUMENTID,DOCTABLENAME) values(880003016,'合同审批',880003011,'C_ContractApproval')");
                // The company has a 合同审批 workflow with a Start node, which the renewal needs to
                // create the new approval.
                Exec("insert into AD_WORKFLOW(ID,DOCTYPENAME,ORGANIZATION_XID) values(880003017,'合同审批',880003014)");
                Exec("insert into AD_NODE(ID,SHEETPOINTER_XID,NODETYPE) values(880003018,880003017,'Start')");

                // 合同续签单据处理：新合同审批单按 C_ContractApproval.BillCode 的序列编号(HTSP日期-流水)，续签的产品明细写入 Rate_Commodit
                Assert.True(Run("合同续签单据处理", "C_ContractRenew", 880003013m, "合同续签", ref none, out message), message);
                object made = Scalar("select ID from C_CONTRACTAPPROVAL where ISRENEWCONTRACT='Y' and CONTRACTNAME='EJ续签合同'");
                // The bill code is HTSP, today's date in yyyyMMdd, a dash and exactly four digits.
                Assert.Matches("^HTSP" + DateTime.Now.ToString("yyyyMMdd") + "-\\d{4}$", Scalar("select BILLCODE from C_CONTRACTAPPROVAL where ID=" + made).ToString());
                // The renewed product line (product 7, quantity 2, amount 100) is copied under the
                // new contract.
                Assert.Equal(100m, Convert.ToDecimal(Scalar("select AMOUNT from RATE_COMMODIT where NUM=2 and PRODUCT_NAME_XID=7 and SHEETPOINTER_XID=" + made)));
                // The new contract gets its own open account (ISEND N).
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from C_CONTRACTACCOUNT where ISEND='N' and BILLCODE_XID=" + made)));
            }
            finally
            {
                // Rows created for the new contract are found through its name, since their ids
                // came from the executive.
                Exec("delete from RATE_COMMODIT where SHEETPOINTER_XID in (select ID from C_CONTRACTAPPROVAL where CONTRACTNAME='EJ续签合同')");
                Exec("delete from C_CONTRACTACCOUNT where ID=880003012 or BILLCODE_XID in (select ID from C_CONTRACTAPPROVAL where CONTRACTNAME='EJ续签合同')");
                Exec("delete from AD_CHECKDOC where ID=880003016 or DOCUMENTID in (select ID from C_CONTRACTAPPROVAL where CONTRACTNAME='EJ续签合同')");
                Exec("delete from C_CONTRACTAPPROVAL where ID=880003011 or CONTRACTNAME='EJ续签合同'");
                Exec("delete from AD_SEQUENCE where NAME='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX like 'EJX%'");
                Exec("delete from C_CONTRACTPRODUCT_XQ where ID=880003015");
                Exec("delete from C_CONTRACTRENEW where ID=880003013");
                Exec("delete from C_CONTRACTSOURCECODE where ID=880003010");
                Exec("delete from AD_NODE where ID=880003018");
                Exec("delete from AD_WORKFLOW where ID=880003017");
            }
        }

        [Fact]
        public void ContractWithANewClinicalProjectAddsTheProjectOnceOnSave()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // IsNewLCProject Y asks the trigger to register the clinical project named in
            // ClinicalName and ClinicalCode_insert.
            values.Add("IsNewLCProject", "Y");
            values.Add("ClinicalName", "EJ临床项目");
            values.Add("ClinicalCode_insert", "EJLC01");
            values.Add("ClinicalChargerCode_xID", "100000001");
            values.Add("IsTranche", "N");
            try
            {
                // 合同审批经卡片保存，新增后触发器：首次签订的临床试验项目写入 D_SYProject；同名或同编码的项目已有时拒绝
                Meta.CreateSingle(admin, "C_ContractApproval", values);
                // The project row is valid, not tranche (as IsTranche says), charged to 100000001,
                // and keeps the given code.
                Assert.Equal("EJLC01", Scalar("select PROJECTCODE from D_SYPROJECT where INVALID='N' and ISTRANCHE='N' and CHARGERNAME_XID=100000001 and PROJECTNAME='EJ临床项目'"));
                Exception refused = Assert.ThrowsAny<Exception>(() => Meta.CreateSingle(admin, "C_ContractApproval", values));
                // A second contract with the same name and code is refused by the trigger.
                Assert.Contains("临床试验项目名称或编码已存在", refused.Message);
            }
            finally
            {
                // The clinical project and both contracts are deleted by the project name.
                Exec("delete from D_SYPROJECT where PROJECTNAME='EJ临床项目'");
                Exec("delete from C_CONTRACTAPPROVAL where CLINICALNAME='EJ临床项目'");
            }
        }

        [Fact]
        public void BatchRenewalCopiesEachListedContractUnderItsNewName()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // The contract type EJT and the source EJY with type code EJT give the prefix for
                // the copy's contract code.
                Exec("insert into C_CONTRACTTYPE(ID,CTYPECODE) values(880003030,'EJT')");
                Exec("insert into C_CONTRACTSOURCECODE(ID,CODE,TYPECODE) values(880003031,'EJY','EJT')");
                Exec("insert into C_CONTRACTAPPROVAL(ID,CONTRACTNAME,CONTRACTTYPE_XID,CONTRACTSOURCE_XID) values(880003032,'EJ批量旧合同',880003030,880003031)");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID) values(880003033,880003032)");
                Exec("insert into AD_CHECKDOC(ID,DOCTYPE,DOCUMENTID,DOCTABLENAME) values(880003034,'合同审批',880003032,'C_ContractApproval')");
                Exec("insert into C_CONTRACTRENEW(ID,ISBATCH) values(880003035,'Y')");
                // One batch line names the account to copy, the new name and the new term.
                Exec("insert into C_CONTRACTRENEWBATCH(ID,SHEETPOINTER_XID,BILLCODE_XID,NEWCONTRACTNAME,NEWCONTRACTDATES,NEWCONTRACTDATEE) values(880003036,880003035,880003033,'EJ批量续签合同',date '2030-01-01',date '2030-12-31')");

                // 批量续签：按 C_ContractRenewBatch 的每行复制原合同，新名称、新期限、新的单据编号，并记入合同台账
                Assert.True(Run("合同续签单据处理", "C_ContractRenew", 880003035m, "合同续签", ref none, out message), message);
                // The copy is found by its new name and a contract code that starts with the
                // source code EJY.
                object made = Scalar("select ID from C_CONTRACTAPPROVAL where CONTRACTNAME='EJ批量续签合同' and CONTRACTCODE like 'EJY%'");
                // The end date is taken from the batch line's NEWCONTRACTDATEE.
                Assert.Equal(new DateTime(2030, 12, 31), Convert.ToDateTime(Scalar("select ENDDATE from C_CONTRACTAPPROVAL where ID=" + made)));
                Assert.StartsWith("HTSP" + DateTime.Now.ToString("yyyyMMdd") + "-", Scalar("select BILLCODE from C_CONTRACTAPPROVAL where ID=" + made).ToString());
                // The copy gets one account of its own.
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from C_CONTRACTACCOUNT where BILLCODE_XID=" + made)));
            }
            finally
            {
                Exec("delete from C_CONTRACTACCOUNT where ID=880003033 or BILLCODE_XID in (select ID from C_CONTRACTAPPROVAL where CONTRACTNAME='EJ批量续签合同')");
                Exec("delete from AD_CHECKDOC where ID=880003034 or DOCUMENTID in (select ID from C_CONTRACTAPPROVAL where CONTRACTNAME='EJ批量续签合同')");
                Exec("delete from C_CONTRACTAPPROVAL where ID=880003032 or CONTRACTNAME='EJ批量续签合同'");
                // Sequence rows with the EJY prefix are deleted so that numbering restarts in
                // later runs.
                Exec("delete from AD_SEQUENCE where NAME='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX like 'EJY%'");
                Exec("delete from C_CONTRACTRENEWBATCH where ID=880003036");
                Exec("delete from C_CONTRACTRENEW where ID=880003035");
                Exec("delete from C_CONTRACTSOURCECODE where ID=880003031");
                Exec("delete from C_CONTRACTTYPE where ID=880003030");
            }
        }

        [Fact]
        public void MixedAdjustmentRaisingANewProjectGivesItsBudgetAYearNumberedCode()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 资金池；预算甲 1000 调减 300；追加 200 到新项目(项目类别 0077 下的“EJ新项目”，按总额控制)
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMN,ANNUAL_XID) values(880002301,'资金池',880002300)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLC,FCOSTSITEMLN,SHEETPOINTER_XID) values(880002302,'00990001','资金池',880002301)");
                // Category 0077 is where the new project from the raise line is to be created.
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMC,FCOSTSITEMN,ANNUAL_XID) values(880002303,'0077','EJ类别',880002300)");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETAMOUNT,AJUSTAMOUNT,FROZENREMAIN,ISUSEDREMAIN) values(880002304,'EJ-TZ-C',1000,0,1000,1000)");
                Exec("insert into RATE_BUDGETTYPE(ID,NAME) values(880002305,'按总额控制')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880002306,'EJXZ','新增项目')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880002307,'EJTZ','混合调整')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880002308,'EJZC','自筹资金')");
                Exec("insert into RATE_BUDGETCHANGE(ID,CHANGETYPE_XID,ANNUAL_XID,ISMIXBUDGETCHANGE,BILLCODE) values(880002309,880002307,880002300,'Y','EJ-TZ-9')");
                Exec("insert into RATE_BUDGETCHANGEMINUS(ID,SHEETPOINTER_XID,AMOUNT,BUDGETID,ISGOVBUY) values(880002310,880002309,300,880002304,'N')");
                // The raise line names no budget. Instead it gives the category, a project name
                // and an account name, which the executive creates before adding the 200.
                Exec("insert into RATE_BUDGETCHANGEADD(ID,SHEETPOINTER_XID,TYPE_XID,AMOUNT,ISGOVBUY,BUDGETTYPE_XID,FCOSTSITEM_XID,FCOSTSITEML,FINANCEACCOUNT,ISPURBUY) values(880002311,880002309,880002306,200,'N',880002305,880002303,'EJ新项目','EJ科目','N')");

                Assert.True(Run("预算调整执行2", "Rate_BudgetChange", 880002309m, "预算调整", ref none, out message), message);
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select BUDGETCODE,BUDGETAMOUNT from RATE_BUDGETACCOUNT where FCOSTSITEM_XID=880002303").Tables[0];
                // Exactly one budget under category 0077 after the run.
                Assert.Single(budget.Rows);
                // The new budget's code is the current year, a dash and four digits.
                Assert.Matches("^" + DateTime.Now.ToString("yyyy") + "-[0-9]{4}$", budget.Rows[0][0].ToString());
                // The new budget carries the 200 from the pool. The 300 cut leaves 100 in the
                // pool.
                Assert.Equal(200m, Convert.ToDecimal(budget.Rows[0][1]));
            }
            finally
            {
                Exec("delete from RATE_BUDGETCHANGEACCOUNT where BILLCODE='EJ-TZ-9'");
                Exec("delete from RATE_BUDGETCHANGEADD where SHEETPOINTER_XID=880002309");
                Exec("delete from RATE_BUDGETCHANGEMINUS where SHEETPOINTER_XID=880002309");
                Exec("delete from RATE_BUDGETCHANGE where ID=880002309");
                Exec("delete from D_PARAMETER_LINE where ID in (880002306,880002307,880002308)");
                // Deletes the seeded budget and every budget the run created under the two
                // categories.
                Exec("delete from RATE_BUDGETACCOUNT where ID=880002304 or FCOSTSITEM_XID in (880002301,880002303)");
                Exec("delete from D_FINANCEACCOUNT where SHEETPOINTER_XID in (select ID from D_FINANCECOSTSITEML where SHEETPOINTER_XID in (880002301,880002303))");
                Exec("delete from D_FINANCECOSTSITEML where SHEETPOINTER_XID in (880002301,880002303)");
                Exec("delete from D_FINANCECOSTSITEM where ID in (880002301,880002303)");
                Exec("delete from RATE_BUDGETTYPE where ID=880002305");
            }
        }
    

        [Fact]
        public void AmountValidationRefusesALineWhoseTwoSidesDifferUnlessItIsCancelled()
        {
            TestApp.Start();
            // The application is created with 100 as its amount, the value that parameter amt
            // reads from field Amount.
            decimal apply = NewApply("EJ-JE-1", "100");
            string message;
            object[] none = new object[0];
            try
            {
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(881300001,'EJ金额验证','EJ金额验证')");
                // The validation is registered for the menu entry whose doc type matches the doc
                // type passed to `Run`.
                Exec("insert into AD_AMOUNTVALIDATION(ID,DOCTYPE_XID) values(881300002,881300001)");
                // The parameter definition maps :amt to the document's Amount field as a decimal.
                string amount = "'<Parameters><Parameter Name=\"amt\" FieldName=\"Amount\" Type=\"decimal\"/></Parameters>'";
                // Both rows always apply (control 1 = 1). Each compares :amt with a fixed right
                // side, 100.00 and 99.00, and NOTE is the text reported on mismatch.
                Exec("insert into AD_AMOUNTVALIDATIONMX(ID,SHEETPOINTER_XID,CANCELLATION,CONTROL,LEXPRESSION,LPSM,LPARA,REXPRESSION,RPSM,RPARA,NOTE) values"
                    + "(881300003,881300002,'N','1 = 1','金额',':amt'," + amount + ",'定额','100.00','','金额相符'),"
                    + "(881300004,881300002,'N','1 = 1','金额',':amt'," + amount + ",'定额','99.00','','EJ金额不符')");

                Exception refused = Assert.ThrowsAny<Exception>(() => Run("金额信息验证", "Rate_FlowApply", apply, "EJ金额验证", ref none, out message));
                // Only the failing row is listed, numbered from 1 and ended with <br/>. The
                // matching row's note does not appear.
                Assert.Contains("1、EJ金额不符<br/>", refused.Message);
                Assert.DoesNotContain("金额相符", refused.Message);

                // Marking the mismatched row as cancelled takes it out of the check, so the run
                // passes.
                Exec("update AD_AMOUNTVALIDATIONMX set CANCELLATION='Y' where ID=881300004");
                Assert.True(Run("金额信息验证", "Rate_FlowApply", apply, "EJ金额验证", ref none, out message), message);
            }
            finally
            {
                Exec("delete from AD_AMOUNTVALIDATIONMX where SHEETPOINTER_XID=881300002");
                Exec("delete from AD_AMOUNTVALIDATION where ID=881300002");
                Exec("delete from AD_MENUTREE where ID=881300001");
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }

        [Fact]
        public void WorkMealExecutivePublishesANoticeToTheReceivingUsers()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // The meal request has a reason, an amount, a creator and a department. The reason
                // EJ接待 becomes the notice body.
                Exec("insert into BEFORE_WORKMEAL(ID,BILLCODE,APPLYREASON,APPLYAMOUNT,CREATECODE_XID,ORGCODE_XID) values(881300011,'EJ-GZC-1','EJ接待',300,100000001,100000002)");
                // One meal line with 6 diners. Its date and count appear in the notice theme.
                Exec("insert into BEFORE_WORKMEALL(ID,SHEETPOINTER_XID,MEALDATE,DINERNUM) values(881300012,881300011,'2024-05-06',6)");

                Assert.True(Run("工作餐消息提醒", "Before_WorkMeal", 881300011m, "工作用餐申请", ref none, out message), message);
                DataTable notice = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select ID,THEME from AD_NOTICE where NOTICE='EJ接待'").Tables[0];
                Assert.Single(notice.Rows);
                // The theme starts with the doc type and bill code in 【】.
                Assert.StartsWith("【工作用餐申请-EJ-GZC-1】", notice.Rows[0]["THEME"].ToString());
                // Each meal line is written as date,count; in the theme, so ",6;" shows the diner
                // count.
                Assert.Contains(",6;", notice.Rows[0]["THEME"].ToString());
                // The single recipient is 100000001, the creator given on the request.
                Assert.Equal(100000001m, Convert.ToDecimal(Scalar("select TO_USERCODE_XID from AD_NOTICEPUBLISH where SHEETPOINTER_XID=" + notice.Rows[0]["ID"])));
            }
            finally
            {
                // Publish rows go before the notice, and meal lines before their request.
                Exec("delete from AD_NOTICEPUBLISH where SHEETPOINTER_XID in (select ID from AD_NOTICE where NOTICE='EJ接待')");
                Exec("delete from AD_NOTICE where NOTICE='EJ接待'");
                Exec("delete from BEFORE_WORKMEALL where SHEETPOINTER_XID=881300011");
                Exec("delete from BEFORE_WORKMEAL where ID=881300011");
            }
        }

        [Fact]
        public void FirstSubmissionLineWithACommaInItsBasisIsSavedWithItsChangedField()
        {
            TestApp.Start();
            string systemName = PanEnvironment.SystemName;
            NameValueCollection change = new NameValueCollection();
            change.Add("ID", "884400012");
            change.Add("BudgetAmount", "200");
            try
            {
                // This test runs under a different system name from the second-submission test,
                // and switches it back in finally.
                PanEnvironment.SystemName = "velnenex";
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMN) values(884400010,'EJ类别')");
                Exec("insert into RATE_BUDGETREPORT(ID,BILLCODE) values(884400011,'EJ-YS-2')");
                // The basis NOTES contains a comma. The trail must still separate the fields and
                // record only the changed amount.
                Exec("insert into RATE_BUDGETREPORTLONE(ID,SHEETPOINTER_XID,YSDM,FCOSTSITEM_XID,BUDGETAMOUNT,NOTES) values(884400012,884400011,'YS02',884400010,100,'依据一,依据二')");

                // 编报依据含逗号：经卡片修改金额，更新后只留改动的字段
                Meta.UpdateSingle(MobileTests.Admin(), "Rate_BudgetReportLone", change);
                DataTable trail = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select CONTENQ,CONTENH from RATE_YSBBSJDZB where BBID=884400012").Tables[0];
                // Only the amount is recorded, as 100 before and 200 after. The comma in the basis
                // did not split or add fields.
                Assert.Equal(new object[] { "编报金额:100", "编报金额:200" }, trail.Rows[0].ItemArray);
            }
            finally
            {
                PanEnvironment.SystemName = systemName;
                Exec("delete from RATE_YSBBSJDZB where BBID=884400012");
                Exec("delete from RATE_BUDGETREPORTLONE where ID=884400012");
                Exec("delete from RATE_BUDGETREPORT where ID=884400011");
                Exec("delete from D_FINANCECOSTSITEM where ID=884400010");
            }
        }

        [Fact]
        public void FirstSubmissionLineChangeKeepsTheChangedFields()
        {
            TestApp.Start();
            string systemName = PanEnvironment.SystemName;
            NameValueCollection change = new NameValueCollection();
            change.Add("ID", "881300025");
            change.Add("BudgetAmount", "200");
            try
            {
                PanEnvironment.SystemName = "velrilia";
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMN) values(881300021,'EJ类别')");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLN) values(881300022,'EJ项目')");
                Exec("insert into D_ECONOMICSACCOUNT(ID,CODE,NAME) values(881300023,'30201','EJ办公费')");
                Exec("insert into RATE_BUDGETREPORT(ID,BILLCODE,ISBBYJ) values(881300024,'EJ-YS-1','Y')");
                // A first-submission line with a budget amount of 100 and the basis 依据.
                Exec("insert into RATE_BUDGETREPORTLONE(ID,SHEETPOINTER_XID,YSDM,FCOSTSITEM_XID,FCOSTSITEML_XID,ECONOMICSAN_XID,BUDGETAMOUNT,NOTES) values(881300025,881300024,'YS01',881300021,881300022,881300023,100,'依据')");

                // 经卡片修改：更新前记下原内容，更新后只留改动的字段(前/后)，编报首页的编报依据标记置 N
                Meta.UpdateSingle(MobileTests.Admin(), "Rate_BudgetReportLone", change);
                DataTable trail = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select CONTENQ,CONTENH,BILLCODE,TABLENAME from RATE_YSBBSJDZB where BBID=881300025").Tables[0];
                // Same shape as the second-submission trail, with the first-submission label and
                // table name and the head's bill code.
                Assert.Equal(new object[] { "编报金额:100", "编报金额:200", "EJ-YS-1", "预算编报一上" }, trail.Rows[0].ItemArray);
                // The head's ISBBYJ flag is set to N.
                Assert.Equal("N", Scalar("select ISBBYJ from RATE_BUDGETREPORT where ID=881300024"));
            }
            finally
            {
                PanEnvironment.SystemName = systemName;
                Exec("delete from RATE_YSBBSJDZB where BBID=881300025");
                Exec("delete from RATE_BUDGETREPORTLONE where ID=881300025");
                Exec("delete from RATE_BUDGETREPORT where ID=881300024");
                Exec("delete from D_ECONOMICSACCOUNT where ID=881300023");
                Exec("delete from D_FINANCECOSTSITEML where ID=881300022");
                Exec("delete from D_FINANCECOSTSITEM where ID=881300021");
            }
        }
    

        [Fact]
        public void TopicArrivalAddsEachLineToTheTopicsOutsideFundsAndRecountsItsPlan()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // WBISUSED 0 means nothing has been used against the topic's outside funds yet.
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,WBISUSED) values(881300031,'EJ-KT-9',0)");
                Exec("insert into RATE_BUDGETSPLITL(ID,TOPICCODE_XID) values(881300032,881300031)");
                Exec("insert into RATE_BUDGETSPLITACCOUNT(ID,SPLITID_XID) values(881300033,881300032)");
                Exec("insert into RATE_BUDGETTOPICWBDZ(ID,SPLITCODE_XID,FUNDNATURE) values(881300034,881300033,'财政资金')");
                // Two arrival lines: 300 for project 881300041, which the topic does not have yet,
                // and 200 for 881300042, which it does.
                Exec("insert into RATE_BUDGETTOPICWBDZL(ID,SHEETPOINTER_XID,XMCODE_XID,AMOUNT) values(881300035,881300034,881300041,300),(881300036,881300034,881300042,200)");
                // The existing row for 881300042 has 100, all of it non-financial (CZ 0, FCZ 100).
                Exec("insert into RATE_BUDGETTOPICWB(ID,SHEETPOINTER_XID,XMCODE_XID,AMOUNT,CZAMOUNT,FCZAMOUNT) values(881300037,881300031,881300042,100,0,100)");

                Assert.True(Run("写入外拨资金明细", "Rate_BudgetTopicWBDZ", 881300034m, "课题资金到账及分解", ref none, out message), message);
                DataTable wb = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select AMOUNT,CZAMOUNT,FCZAMOUNT from RATE_BUDGETTOPICWB where SHEETPOINTER_XID=881300031 order by XMCODE_XID").Tables[0];
                // Project 41 gets a new row of 300, all financial (the arrival's nature is 财政资金).
                // Project 42 becomes 100 + 200 = 300, of which CZ 0 + 200 = 200 and FCZ 100.
                Assert.Equal(new object[] { 300m, 300m, 0m, 300m, 200m, 100m }, new object[] { wb.Rows[0][0], wb.Rows[0][1], wb.Rows[0][2], wb.Rows[1][0], wb.Rows[1][1], wb.Rows[1][2] });
                // The plan remain is recounted as 300 + 300 = 600, less WBISUSED 0.
                Assert.Equal(600m, Scalar("select WBUSEDREMAIN from RATE_BUDGETTOPIC where ID=881300031"));
            }
            finally
            {
                Exec("delete from RATE_BUDGETTOPICWB where SHEETPOINTER_XID=881300031");
                Exec("delete from RATE_BUDGETTOPICWBDZL where SHEETPOINTER_XID=881300034");
                Exec("delete from RATE_BUDGETTOPICWBDZ where ID=881300034");
                Exec("delete from RATE_BUDGETSPLITACCOUNT where ID=881300033");
                Exec("delete from RATE_BUDGETSPLITL where ID=881300032");
                Exec("delete from RATE_BUDGETTOPIC where ID=881300031");
            }
        }

        [Fact]
        public void MatchingFundReleaseAddsEachLineToTheTopicsMatchingFunds()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // The topic has already used 20 of its matching funds (PTISUSED).
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,PTISUSED) values(881300051,'EJ-KT-8',20)");
                Exec("insert into RATE_BUDGETTOPICPTPF(ID,TOPICCODE_XID) values(881300052,881300051)");
                Exec("insert into RATE_BUDGETTOPICPTPFL(ID,SHEETPOINTER_XID,XMCODE_XID,AMOUNT) values(881300053,881300052,881300041,50)");

                Assert.True(Run("写入配套资金明细", "Rate_BudgetTopicPTPF", 881300052m, "配套资金下达及分解", ref none, out message), message);
                // The release line's 50 becomes the topic's matching fund row for that project.
                Assert.Equal(50m, Scalar("select AMOUNT from RATE_BUDGETTOPICPT where SHEETPOINTER_XID=881300051 and XMCODE_XID=881300041"));
                // Remain is 50 released less the 20 already used: 30.
                Assert.Equal(30m, Scalar("select PTUSEDREMAIN from RATE_BUDGETTOPIC where ID=881300051"));
            }
            finally
            {
                Exec("delete from RATE_BUDGETTOPICPT where SHEETPOINTER_XID=881300051");
                Exec("delete from RATE_BUDGETTOPICPTPFL where SHEETPOINTER_XID=881300052");
                Exec("delete from RATE_BUDGETTOPICPTPF where ID=881300052");
                Exec("delete from RATE_BUDGETTOPIC where ID=881300051");
            }
        }
    

        [Fact]
        public void FirstSubmissionNewLineIsAddedToTheProjectLibraryAndAChangedOneUpdatesIt()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMC,FCOSTSITEMN) values(881300061,'019','EJ类别一上')");
                // The report head gives the year and the control department 100000002, which the
                // declared list records.
                Exec("insert into RATE_BUDGETREPORT(ID,BILLCODE,ANNUAL_XID,GKORG_XID) values(881300062,'EJ-YS-2',881300063,100000002)");
                // A new line for the project name EJ新增项目, with quantity 2 and unit price 50,
                // budget 100.
                Exec("insert into RATE_BUDGETREPORTLONE(ID,SHEETPOINTER_XID,YSDM,FCOSTSITEM_XID,FCOSTSITEML,FINANCEACCOUNT,NOTES,AMOUNT,UNITPRICE,BUDGETAMOUNT)"
                    + " values(881300064,881300062,'YS01',881300061,'EJ新增项目','EJ用途','EJ依据',2,50,100)");

                // 新增的明细：新建收支项目名称(类别编码+001)，写入项目对照库(XZ)，明细记下对照库单据
                Assert.True(Run("增改项目同步到项目对照库_一上", "Rate_BudgetReport", 881300062m, "预算编报一上", ref none, out message), message);
                // The new item line is coded 019 + 001 under category 019.
                decimal line = Convert.ToDecimal(Scalar("select ID from D_FINANCECOSTSITEML where SHEETPOINTER_XID=881300061 and FCOSTSITEMLC='019001' and FCOSTSITEMLN='EJ新增项目'"));
                decimal declared = Convert.ToDecimal(Scalar("select BILLCODELIST_XID from RATE_BUDGETREPORTLONE where ID=881300064"));
                DataTable list = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select FCOSTSITEML_XID,XMLY,YSDM,INITIALAMOUNT,ORGNAME_XID from RATE_BUDGETDECLARELIST where ID=" + declared).Tables[0];
                // The declared row links to that item, is marked XZ, keeps the budget code YS01,
                // takes INITIALAMOUNT from BUDGETAMOUNT (100) and the department from the head.
                Assert.Equal(new object[] { line, "XZ", "YS01", 100m, 100000002m }, new object[] { Convert.ToDecimal(list.Rows[0][0]), list.Rows[0][1], list.Rows[0][2], Convert.ToDecimal(list.Rows[0][3]), Convert.ToDecimal(list.Rows[0][4]) });

                // 已写入的明细改了预算代码与项目名称：对照库随之更新，项目名称改在原收支项目上
                Exec("update RATE_BUDGETREPORTLONE set YSDM='YS02',FCOSTSITEML='EJ改名项目' where ID=881300064");
                Assert.True(Run("增改项目同步到项目对照库_一上", "Rate_BudgetReport", 881300062m, "预算编报一上", ref none, out message), message);
                Assert.Equal("YS02", Scalar("select YSDM from RATE_BUDGETDECLARELIST where ID=" + declared));
                // The rename is applied to the same item line instead of creating a new one.
                Assert.Equal("EJ改名项目", Scalar("select FCOSTSITEMLN from D_FINANCECOSTSITEML where ID=" + line));
            }
            finally
            {
                // Declared rows are deleted by category, since their ids came from the executive.
                Exec("delete from RATE_BUDGETDECLARELIST where FCOSTSITEM_XID=881300061");
                Exec("delete from RATE_BUDGETREPORTLONE where ID=881300064");
                Exec("delete from RATE_BUDGETREPORT where ID=881300062");
                Exec("delete from D_FINANCECOSTSITEML where SHEETPOINTER_XID=881300061");
                Exec("delete from D_FINANCECOSTSITEM where ID=881300061");
            }
        }

        [Fact]
        public void ContractChangeRaisingTheAmountIsCheckedAgainstTheBudgetRemain()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 原合同采购预算 500；变更为 800，差额 300；预算可用余额 200
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,FROZENREMAIN) values(880004701,'EJ-BG-1',200)");
                Exec("insert into C_CONTRACTAPPROVAL(ID) values(880004702)");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID) values(880004703,880004702)");
                Exec("insert into XZ_HTCGSQMX(ID,SHEETPOINTER_XID) values(880004704,880004702)");
                // The original contract's purchase budget is 500, with a budget apply row of 500.
                Exec("insert into XZ_HTCGSQMXBUDGET(ID,SHEETPOINTER_XID,BUDGETID,CONTRACTAMOUNT) values(880004705,880004704,880004701,500)");
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,MAINDOCTABLENAME,MAINDOCID,BUDGETID_XID,APPLYAMOUNT,PAIDREMAINAMOUNT) values(880004706,'C_ContractApproval',880004702,880004701,500,500)");
                Exec("insert into C_CONTRACTALTER(ID,OLDCONTRACTCODE_XID) values(880004707,880004703)");
                Exec("insert into C_CONTRACTALTERPURL(ID,SHEETPOINTER_XID) values(880004708,880004707)");
                // The change raises the contract to 800 and asks 800 on its own apply row.
                Exec("insert into C_CONTRACTALTERPURBUDGET(ID,SHEETPOINTER_XID,BUDGETID,CONTRACTAMOUNT) values(880004709,880004708,880004701,800)");
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,MAINDOCTABLENAME,MAINDOCID,BUDGETID_XID,APPLYAMOUNT) values(880004710,'C_ContractAlter',880004707,880004701,800)");

                // The increase is 800 - 500 = 300, which is more than the 200 remaining, so the
                // run throws.
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("合同变更预算验证", "C_ContractAlter", 880004707m, "合同变更", ref none, out message));
                Assert.Contains("预算可用余额不足", refused.Message);

                // 余额够时，变更单的预算申请只冻结差额
                Exec("update RATE_BUDGETACCOUNT set FROZENREMAIN=400 where ID=880004701");
                Assert.True(Run("合同变更预算验证", "C_ContractAlter", 880004707m, "合同变更", ref none, out message), message);
                // The change's apply row is cut from 800 to the difference, 300.
                Assert.Equal(300m, Scalar("select APPLYAMOUNT from RATE_DOCBUDGETAPPLY where ID=880004710"));
            }
            finally
            {
                // Both apply rows go first, then the change rows, the original contract rows and
                // the budget.
                Exec("delete from RATE_DOCBUDGETAPPLY where ID in (880004706,880004710)");
                Exec("delete from C_CONTRACTALTERPURBUDGET where ID=880004709");
                Exec("delete from C_CONTRACTALTERPURL where ID=880004708");
                Exec("delete from C_CONTRACTALTER where ID=880004707");
                Exec("delete from XZ_HTCGSQMXBUDGET where ID=880004705");
                Exec("delete from XZ_HTCGSQMX where ID=880004704");
                Exec("delete from C_CONTRACTACCOUNT where ID=880004703");
                Exec("delete from C_CONTRACTAPPROVAL where ID=880004702");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880004701");
            }
        }

        [Fact]
        public void TenderPurchaseRefreezesTheBudgetAtTheWinningAmount()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 预算 1000；需招标的采购申请，申请 300，中标 250
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880004721,'EJ采购申请','采购申请')");
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID) values(880004722,880004721)");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETAMOUNT,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN) values(880004723,'EJ-ZB-1',1000,0,1000,0,1000)");
                // The application needs bidding, and its line asks 300 with a winning bid of 250.
                Exec("insert into PUR_BUYAPPLY(ID,BILLCODE,ISNEEDBID) values(880004724,'EJ-ZB-1','Y')");
                Exec("insert into PUR_BUYAPPLYL(ID,SHEETPOINTER_XID,APPLYAMOUNT,PAYMENTAMOUNT,BUDGETID) values(880004725,880004724,300,250,880004723)");
                // The apply row starts at 300, tied to the application as Pur_BuyApply.
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,APPLYAMOUNT,MAINDOCID,BUDGETAMOUNT,BUDGETID_XID,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN,PAIDAMOUNT,PAIDREMAINAMOUNT,"
                    + "MAINDOCTABLENAME,ISAPPLYAPPROVALLED,ISDEDUCTEDFROZEN,ISPAIDALL,ISPRIORAPPLY) values(880004726,300,880004724,1000,880004723,0,0,0,0,0,300,'Pur_BuyApply','N','N','N','N')");
                Assert.True(Run("预算申请扣减2", "Pur_BuyApply", 880004724m, "采购申请", ref none, out message), message);
                // Freezing 300 leaves 1000 - 300 = 700.
                Assert.Equal(700m, Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880004723"));

                // 重冻结：返还原申请 300，按中标金额 250 重新冻结
                Assert.True(Run("招标采购申请预算重冻结2", "Pur_BuyApply", 880004724m, "采购申请", ref none, out message), message);
                // Refreezing returns 300 (to 1000) and freezes 250: 1000 - 250 = 750.
                Assert.Equal(750m, Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880004723"));
                // The apply row now holds the winning 250.
                Assert.Equal(250m, Scalar("select APPLYAMOUNT from RATE_DOCBUDGETAPPLY where ID=880004726"));
            }
            finally
            {
                // Account ledger rows for the document and the apply-ledger rows go first.
                Exec("delete from RATE_BUDGETACCOUNTL where DOCID=880004724");
                Exec("delete from RATE_DOCBUDGETAPPLYACCOUNT where DOCBUDGETAPPLYID_XID=880004726");
                Exec("delete from RATE_DOCBUDGETAPPLY where ID=880004726");
                Exec("delete from PUR_BUYAPPLYL where ID=880004725");
                Exec("delete from PUR_BUYAPPLY where ID=880004724");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880004723");
                Exec("delete from C_BUDGETCONFIG where ID=880004722");
                Exec("delete from AD_MENUTREE where ID=880004721");
            }
        }

        [Fact]
        public void OneTimeProjectReturnsItsRemainToTheFundPool()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 本年度的资金池(非政采) 100；一次性项目预算 1000 余 400，其采购申请明细标为一次性
                Exec("insert into D_PARAMETER(ID,PARAMETERCODE) values(880004741,'R_Annual')");
                // The annual line uses the current year, so the executive picks this pool as this
                // year's.
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUENAME,ISINVALID) values(880004742,880004741,'" + DateTime.Now.ToString("yyyy") + "','N')");
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMN,ANNUAL_XID) values(880004743,'资金池',880004742)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLN,SHEETPOINTER_XID) values(880004744,'资金池',880004743)");
                // The pool's non-government account is where the remain goes, because the project
                // below is not a government purchase.
                Exec("insert into D_FINANCEACCOUNT(ID,NAME,SHEETPOINTER_XID) values(880004745,'资金池_非政采',880004744)");
                // The pool budget starts at 100.
                Exec("insert into RATE_BUDGETACCOUNT(ID,ANNUAL_XID,FCOSTSITEM_XID,FCOSTSITEML_XID,FINANCEACCOUNT_XID,BUDGETAMOUNT,AJUSTAMOUNT,FROZENREMAIN,ISUSEDREMAIN) values(880004746,880004742,880004743,880004744,880004745,100,0,100,100)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLN,ISGOVPURCHASE) values(880004747,'EJ一次性项目','N')");
                // The one-time project's budget is 1000, with 400 still unused.
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETAMOUNT,AJUSTAMOUNT,FROZENREMAIN,ISUSEDREMAIN) values(880004748,1000,0,400,400)");
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880004749,'EJ采购申请','采购申请')");
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID) values(880004750,880004749)");
                Exec("insert into PUR_BUYAPPLY(ID,BILLCODE,PROJECTNAME_XID) values(880004751,'EJ-HC-1',880004747)");
                // The line is marked one-time (ISONETIME Y) and points at that budget.
                Exec("insert into PUR_BUYAPPLYL(ID,SHEETPOINTER_XID,PAYMENTAMOUNT,BUDGETID,ISONETIME) values(880004752,880004751,600,880004748,'Y')");

                Assert.True(Run("一次性预算项目资金回池", "Pur_BuyApply", 880004751m, "采购申请", ref none, out message), message);
                // The remaining 400 is taken off the budget: remain 0 and amount 1000 - 400 = 600.
                Assert.Equal(new object[] { 0m, 600m }, new object[] { Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880004748"), Scalar("select BUDGETAMOUNT from RATE_BUDGETACCOUNT where ID=880004748") });
                // The pool receives it: 100 + 400 = 500.
                Assert.Equal(500m, Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880004746"));
                // Two change-ledger rows under the application's bill code, one for the cut and
                // one for the pool.
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from RATE_BUDGETCHANGEACCOUNT where BILLCODE='EJ-HC-1'")));
            }
            finally
            {
                Exec("delete from RATE_BUDGETCHANGEACCOUNT where BILLCODE='EJ-HC-1'");
                Exec("delete from PUR_BUYAPPLYL where ID=880004752");
                Exec("delete from PUR_BUYAPPLY where ID=880004751");
                Exec("delete from C_BUDGETCONFIG where ID=880004750");
                Exec("delete from AD_MENUTREE where ID=880004749");
                Exec("delete from RATE_BUDGETACCOUNT where ID in (880004746,880004748)");
                Exec("delete from D_FINANCEACCOUNT where ID=880004745");
                Exec("delete from D_FINANCECOSTSITEML where ID in (880004744,880004747)");
                Exec("delete from D_FINANCECOSTSITEM where ID=880004743");
                Exec("delete from D_PARAMETER_LINE where ID=880004742");
                Exec("delete from D_PARAMETER where ID=880004741");
            }
        }

        [Fact]
        public void MixedAdjustmentRaisingANewPurchaseProjectAddsItsPurchaseSubjectToTheBudgetChoices()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 资金池；预算甲 1000 调减 300；追加 200 到新项目“EJ采购项目”(采购合同预留)；采购申请、其他支出申请、其他付款的预算选择定义
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMN,ANNUAL_XID) values(880004761,'资金池',880004760)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLC,FCOSTSITEMLN,SHEETPOINTER_XID) values(880004762,'00990001','资金池',880004761)");
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMC,FCOSTSITEMN,ANNUAL_XID) values(880004763,'0078','EJ类别',880004760)");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETAMOUNT,AJUSTAMOUNT,FROZENREMAIN,ISUSEDREMAIN) values(880004764,'EJ-TZ-P',1000,0,1000,1000)");
                Exec("insert into RATE_BUDGETTYPE(ID,NAME) values(880004765,'按总额控制')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880004766,'EJXZ','新增项目')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880004767,'EJTZ','混合调整')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(880004768,'EJZC','自筹资金')");
                // Three menu entries and three operation types, one per document that needs the
                // new subject in its budget choices.
                Exec("insert into AD_MENUTREE(ID,NAME) values(880004771,'采购申请'),(880004772,'其他支出申请'),(880004773,'其他付款')");
                Exec("insert into RATE_OPERTYPEDIC(ID,CODE_XID) values(880004774,880004771),(880004775,880004772),(880004776,880004773)");
                Exec("insert into RATE_BUDGETCHANGE(ID,CHANGETYPE_XID,ANNUAL_XID,ISMIXBUDGETCHANGE,BILLCODE) values(880004769,880004767,880004760,'Y','EJ-TZ-P')");
                Exec("insert into RATE_BUDGETCHANGEMINUS(ID,SHEETPOINTER_XID,AMOUNT,BUDGETID,ISGOVBUY) values(880004770,880004769,300,880004764,'N')");
                // ISPURBUY Y on the raise line marks the new project as a purchase project, which
                // is what adds it to the three budget choice definitions.
                Exec("insert into RATE_BUDGETCHANGEADD(ID,SHEETPOINTER_XID,TYPE_XID,AMOUNT,ISGOVBUY,BUDGETTYPE_XID,FCOSTSITEM_XID,FCOSTSITEML,FINANCEACCOUNT,ISPURBUY) values(880004777,880004769,880004766,200,'N',880004765,880004763,'EJ采购项目','EJ采购科目','Y')");

                // 新项目的采购科目(财务科目及其明细)挂到三种单据的预算选择定义下
                Assert.True(Run("预算调整执行2", "Rate_BudgetChange", 880004769m, "预算调整", ref none, out message), message);
                // The new subject is found by the project name and a code starting with QTFY.
                object subject = Scalar("select ID from D_FINANCESUBJECT where FCOSTSITEMN='EJ采购项目' and FCOSTSITEMC like 'QTFY%'");
                Assert.Equal("Y", Scalar("select ISPURBUY from D_FINANCESUBJECTL where FCOSTSITEMLN='EJ采购科目' and SHEETPOINTER_XID=" + subject));
                // One choice line per operation type, tied to the year, the category and the new
                // subject.
                Assert.Equal(3m, Convert.ToDecimal(Scalar("select count(1) from RATE_OPERTYPEDICLINE where SHEETPOINTER_XID between 880004774 and 880004776 and ANNUAL_XID=880004760 and FCOSTSCATEGORY_XID=880004763 and SUBJECT_XID=" + subject)));
            }
            finally
            {
                // Choice lines and subjects go first, then the menu and type rows, and then the
                // adjustment rows.
                Exec("delete from RATE_OPERTYPEDICLINE where SHEETPOINTER_XID between 880004774 and 880004776");
                Exec("delete from D_FINANCESUBJECTL where SHEETPOINTER_XID in (select ID from D_FINANCESUBJECT where FCOSTSITEMN='EJ采购项目')");
                Exec("delete from D_FINANCESUBJECT where FCOSTSITEMN='EJ采购项目'");
                Exec("delete from RATE_OPERTYPEDIC where ID between 880004774 and 880004776");
                Exec("delete from AD_MENUTREE where ID between 880004771 and 880004773");
                Exec("delete from RATE_BUDGETCHANGEACCOUNT where BILLCODE='EJ-TZ-P'");
                Exec("delete from RATE_BUDGETCHANGEADD where SHEETPOINTER_XID=880004769");
                Exec("delete from RATE_BUDGETCHANGEMINUS where SHEETPOINTER_XID=880004769");
                Exec("delete from RATE_BUDGETCHANGE where ID=880004769");
                Exec("delete from D_PARAMETER_LINE where ID between 880004766 and 880004768");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880004764 or FCOSTSITEM_XID in (880004761,880004763)");
                Exec("delete from D_FINANCEACCOUNT where SHEETPOINTER_XID in (select ID from D_FINANCECOSTSITEML where SHEETPOINTER_XID in (880004761,880004763))");
                Exec("delete from D_FINANCECOSTSITEML where SHEETPOINTER_XID in (880004761,880004763)");
                Exec("delete from D_FINANCECOSTSITEM where ID in (880004761,880004763)");
                Exec("delete from RATE_BUDGETTYPE where ID=880004765");
            }
        }

        [Fact]
        public void ContractRevisionArchivesTheOldContractAndRewritesItWithTheChange()
        {
            TestApp.Start();
            // checkDoc stays null if submission fails, and is passed to `DeleteFlow` either way.
            string checkDoc = null;
            // The new contract code for the current year is EJB followed by the year; the first
            // number is 0001.
            string code = "EJB" + DateTime.Now.ToString("yyyy");
            try
            {
                // 已审批的合同(条款 500、审批单、审批意见、单据数据)；公司 880004788 的合同审批流程；变更为 800、新供应商，条款改为 800
                Exec("insert into C_CONTRACTSOURCECODE(ID,CODE) values(880004781,'EJB')");
                // The approved contract is for 500, with an approval doc, an opinion, doc data and
                // one payment term of 500.
                Exec("insert into C_CONTRACTAPPROVAL(ID,BILLCODE,CONTRACTNAME,CONTRACTAMOUNT,CONTRACTSOURCE_XID) values(880004782,'EJ-HT-1','EJ修订合同',500,880004781)");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID) values(880004783,880004782)");
                Exec("insert into AD_CHECKDOC(ID,DOCTYPE,DOCUMENTID,DOCTABLENAME) values(880004784,'合同审批',880004782,'C_ContractApproval')");
                Exec("insert into AD_CHECKINFO(ID,SHEETPOINTER_XID,CHECKRESULT) values(880004785,880004784,'同意')");
                Exec("insert into ZS_EXT_DOCDATA(ID,CHECKDOCID,DOCID,BILLCODE) values(880004786,880004784,880004782,'EJ-HT-1')");
                Exec("insert into AD_WORKFLOW(ID,DOCTYPENAME,ORGANIZATION_XID) values(880004787,'合同审批',880004788)");
                Exec("insert into AD_NODE(ID,SHEETPOINTER_XID,NODETYPE) values(880004789,880004787,'Start')");
                Exec("insert into C_CONTRACTSETTLEMONEY(ID,SHEETPOINTER_XID,APPLYAMOUNT,REMAINAMOUNT) values(880004790,880004782,500,500)");
                // The change raises the contract to 800, names a new supplier and rewrites the
                // term to 800.
                Exec("insert into C_CONTRACTALTER(ID,BILLCODE,OLDCONTRACTCODE_XID,COMCODE_XID,CONTRACTAMOUNT,OPPOSITECOMNAME) values(880004791,'EJ-BG-1',880004783,880004788,800,'EJ修订供应商')");
                Exec("insert into C_CONTRACTALTERPERFORMANCE(ID,SHEETPOINTER_XID,OLDTKID,APPLYAMOUNT,REMAINAMOUNT) values(880004792,880004791,880004790,800,800)");

                // 合同变更补充修订经其流程提交，开始节点运行 合同修订变更补充处理
                checkDoc = SubmitThroughFlow(880004793m, "合同变更补充修订", "合同修订变更补充处理", "880004791");
                Assert.Equal("EJ-BG-1", Scalar("select BILLCODE from ZS_EXT_DOCDATA where CHECKDOCID=" + checkDoc));
                // 存档副本 -XD-01：条款、审批单与意见、单据数据随之复制，变更单改指向副本的台账
                object copy = Scalar("select ID from C_CONTRACTAPPROVAL where BILLCODE='EJ-HT-1-XD-01'");
                // The copy keeps the old term amount, 500.
                Assert.Equal(500m, Scalar("select APPLYAMOUNT from C_CONTRACTSETTLEMONEY where SHEETPOINTER_XID=" + copy));
                Assert.Equal("同意", Scalar("select i.CHECKRESULT from AD_CHECKINFO i, AD_CHECKDOC d where i.SHEETPOINTER_XID=d.ID and d.DOCUMENTID=" + copy));
                Assert.Equal("EJ-HT-1-XD-01", Scalar("select BILLCODE from ZS_EXT_DOCDATA where DOCID=" + copy));
                // The change now points at the copy's account, which is marked ended.
                Assert.Equal(copy, Scalar("select a.BILLCODE_XID from C_CONTRACTACCOUNT a, C_CONTRACTALTER c where c.OLDCONTRACTCODE_XID=a.ID and a.ISEND='Y' and c.ID=880004791"));
                // 原合同按变更改写：金额、新合同编号、新供应商，条款金额
                Assert.Equal(new object[] { 800m, code + "0001", "EJ修订供应商" }, new object[] { Scalar("select CONTRACTAMOUNT from C_CONTRACTAPPROVAL where ID=880004782"),
                    Scalar("select CONTRACTCODE from C_CONTRACTAPPROVAL where ID=880004782"), Scalar("select s.NAME from PUR_GOVESUPPLIER s, C_CONTRACTAPPROVAL c where c.OPPOSITECOMNAME_XID=s.ID and c.ID=880004782") });
                // The original term is rewritten to 800.
                Assert.Equal(800m, Scalar("select APPLYAMOUNT from C_CONTRACTSETTLEMONEY where ID=880004790"));
            }
            finally
            {
                DeleteFlow(880004793m, checkDoc);
                // Rows for the original and the copy are both found by bill codes starting with
                // EJ-HT-1.
                Exec("delete from AD_CHECKINFO where SHEETPOINTER_XID in (select ID from AD_CHECKDOC where DOCUMENTID in (select ID from C_CONTRACTAPPROVAL where BILLCODE like 'EJ-HT-1%'))");
                Exec("delete from AD_CHECKDOC where DOCUMENTID in (select ID from C_CONTRACTAPPROVAL where BILLCODE like 'EJ-HT-1%')");
                Exec("delete from ZS_EXT_DOCDATA where BILLCODE like 'EJ-HT-1%'");
                Exec("delete from C_CONTRACTSETTLEMONEY where SHEETPOINTER_XID in (select ID from C_CONTRACTAPPROVAL where BILLCODE like 'EJ-HT-1%')");
                Exec("delete from C_CONTRACTACCOUNT where BILLCODE_XID in (select ID from C_CONTRACTAPPROVAL where BILLCODE like 'EJ-HT-1%')");
                Exec("delete from C_CONTRACTAPPROVAL where BILLCODE like 'EJ-HT-1%'");
                Exec("delete from PUR_GOVESUPPLIER where NAME='EJ修订供应商'");
                Exec("delete from AD_SEQUENCE where NAME='PUR_GOVESUPPLIER_CODES'");
                Exec("delete from AD_SEQUENCE where NAME='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX='" + code + "'");
                Exec("delete from C_CONTRACTALTERPERFORMANCE where ID=880004792");
                Exec("delete from C_CONTRACTALTER where ID=880004791");
                Exec("delete from AD_NODE where ID=880004789");
                Exec("delete from AD_WORKFLOW where ID=880004787");
                Exec("delete from C_CONTRACTSOURCECODE where ID=880004781");
            }
        }

        [Fact]
        public void GovernmentPurchaseInfoIsMadeOnceForEachApprovedPurchaseLineOfTheYear()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 已审批结束的二上批复(Rate_BudgetReportR)中有政府采购的明细行，其收支项目对应本年度预算
                Exec("insert into RATE_BUDGETREPORTAGAIN(ID,ANNUAL_XID) values(881313001,881313002)");
                Exec("insert into RATE_BUDGETREPORTR(ID,ANNUAL_XID) values(881313003,881313002)");
                Exec("insert into AD_NODE(ID,NODENAME,NODETYPE) values(881313004,'结束','End')");
                // The approval document's check doc sits at an End node, which marks it as
                // finished.
                Exec("insert into AD_CHECKDOC(ID,DOCTABLENAME,DOCUMENTID,NEXTNODE_XID) values(881313005,'Rate_BudgetReportR',881313003,881313004)");
                Exec("insert into D_FINANCECOSTSITEM(ID,ANNUAL_XID,FCOSTSITEMC,FCOSTSITEMN) values(881313006,881313002,'EJZC','EJ政采类别')");
                Exec("insert into D_FINANCECOSTSITEML(ID,SHEETPOINTER_XID,FCOSTSITEMLN) values(881313007,881313006,'EJ政采项目')");
                Exec("insert into D_FINANCEACCOUNT(ID,SHEETPOINTER_XID,NAME) values(881313008,881313007,'EJ政采用途')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,ANNUAL_XID,FCOSTSITEM_XID,FCOSTSITEML_XID,FINANCEACCOUNT_XID) values(881313009,881313002,881313006,881313007,881313008)");
                // The approval line names the category, item and account that match budget
                // 881313009.
                Exec("insert into RATE_BUDGETREPORTLONER(ID,SHEETPOINTER_XID,FCOSTSITEM_XID,FCOSTSITEML,FINANCEACCOUNT) values(881313010,881313003,881313006,'EJ政采项目','EJ政采用途')");
                Exec("insert into RATE_BUDGETREPORTLONERL(ID,SHEETPOINTER_XID,ISOUT,TWOUPAMOUNT) values(881313011,881313010,'N',100)");
                Exec("insert into RATE_BUDGETREPORTGOV(ID,PROJECTNAME) values(881313012,'EJ采购项目')");
                Exec("insert into RATE_BUDGETREPORTGOVPM(ID,SHEETPOINTER_XID,PURCHASEMODE_XID,PURCHASEPOLICY) values(881313013,881313012,881313014,'节能')");
                // The government purchase line ties 60 to that approval line through MXID.
                Exec("insert into RATE_BUDGETREPORTGOVL(ID,MXID,SHEETPOINTER_XID,PURAMOUNT) values(881313015,881313010,881313013,60)");

                // Runs twice. The single row checked below shows that the info is made once per
                // line.
                Assert.True(Run("自动生成政府采购预算信息", "Rate_BudgetReportAgain", 881313001m, "预算编报二上", ref none, out message), message);
                Assert.True(Run("自动生成政府采购预算信息", "Rate_BudgetReportAgain", 881313001m, "预算编报二上", ref none, out message), message);
                DataTable info = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select ANNUAL_XID,PURAMOUNT,PURMODE_XID,PURPOLICY,PURPROJECTNAME from RATE_GOVBUYINFO where BUDGETID_XID=881313009").Tables[0];
                Assert.Single(info.Rows);
                // The info row gets the year, the 60, the purchase mode, the policy and the
                // project name from the purchase rows.
                Assert.Equal(new object[] { 881313002m, 60m, 881313014m, "节能", "EJ采购项目" }, new object[] { Convert.ToDecimal(info.Rows[0][0]), Convert.ToDecimal(info.Rows[0][1]), Convert.ToDecimal(info.Rows[0][2]), info.Rows[0][3], info.Rows[0][4] });
            }
            finally
            {
                // Rows are removed from the info back through the purchase rows, the budget, the
                // dictionaries and the approval rows.
                Exec("delete from RATE_GOVBUYINFO where BUDGETID_XID=881313009");
                Exec("delete from RATE_BUDGETREPORTGOVL where ID=881313015");
                Exec("delete from RATE_BUDGETREPORTGOVPM where ID=881313013");
                Exec("delete from RATE_BUDGETREPORTGOV where ID=881313012");
                Exec("delete from RATE_BUDGETREPORTLONERL where ID=881313011");
                Exec("delete from RATE_BUDGETREPORTLONER where ID=881313010");
                Exec("delete from RATE_BUDGETACCOUNT where ID=881313009");
                Exec("delete from D_FINANCEACCOUNT where ID=881313008");
                Exec("delete from D_FINANCECOSTSITEML where ID=881313007");
                Exec("delete from D_FINANCECOSTSITEM where ID=881313006");
                Exec("delete from AD_CHECKDOC where ID=881313005");
                Exec("delete from AD_NODE where ID=881313004");
                Exec("delete from RATE_BUDGETREPORTR where ID=881313003");
                Exec("delete from RATE_BUDGETREPORTAGAIN where ID=881313001");
            }
        }

        [Fact]
        public void NextYearCarryForwardMovesTheBudgetToItsItemsRemadeInTheNewYear()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                Exec("insert into D_PARAMETER(ID,PARAMETERCODE) values(881313101,'R_Annual')");
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUECODE,VALUENAME) values(881313102,881313101,'2090','2090')");
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUECODE,VALUENAME) values(881313103,881313101,'2091','2091')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(881313104,'YSJZ003','结转后年预算')");
                Exec("insert into D_FINANCECOSTSITEM(ID,ANNUAL_XID,FCOSTSITEMC,FCOSTSITEMN) values(881313106,881313102,'EJJZ','EJ结转类别')");
                Exec("insert into D_FINANCECOSTSITEML(ID,SHEETPOINTER_XID,FCOSTSITEMLC,FCOSTSITEMLN) values(881313107,881313106,'EJJZ01','EJ结转项目')");
                Exec("insert into D_FINANCEACCOUNT(ID,SHEETPOINTER_XID,CODE,NAME) values(881313108,881313107,'EJJZ0101','EJ结转用途')");
                // The budget sits on the old year's category, item and account.
                Exec("insert into RATE_BUDGETACCOUNT(ID,ANNUAL_XID,FCOSTSITEM_XID,FCOSTSITEML_XID,FINANCEACCOUNT_XID) values(881313109,881313102,881313106,881313107,881313108)");
                // A budget choice line points at the same three for the old year.
                Exec("insert into RATE_OPERTYPEDICLINE(ID,SHEETPOINTER_XID,ANNUAL_XID,FCOSTSCATEGORY_XID,FCOSTITEMNAME_XID,FINANCEACCOUNT_XID) values(881313111,881313112,881313102,881313106,881313107,881313108)");
                // The carry-forward document is of type YSJZ003.
                Exec("insert into RATE_BUDGETFORWARD(ID,ANNUAL_XID,COMCODE_XID,FORWARDTYPE_XID) values(881313105,881313102,100000002,881313104)");
                Exec("insert into RATE_BUDGETFORWARDDETAIL(ID,SHEETPOINTER_XID,BUDGETID,FCOSTSITEM,FCOSTSITEML,FINANCEACCOUNT) values(881313110,881313105,881313109,'EJ结转类别','EJ结转项目','EJ结转用途')");

                // 新年度无此收支项目：按原编码重建类别、名称、资金用途，预算与预算选择定义随之转到新年度
                Assert.True(Run("年度预算结转", "Rate_BudgetForward", 881313105m, "年度预算结转", ref none, out message), message);
                // The differences l.SHEETPOINTER_XID - c.ID and f.SHEETPOINTER_XID - l.ID are 0
                // when each level belongs to its parent.
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select b.ANNUAL_XID,c.FCOSTSITEMC,c.ANNUAL_XID,l.FCOSTSITEMLC,l.SHEETPOINTER_XID-c.ID,f.CODE,f.SHEETPOINTER_XID-l.ID from RATE_BUDGETACCOUNT b,D_FINANCECOSTSITEM c,D_FINANCECOSTSITEML l,D_FINANCEACCOUNT f"
                    + " where b.FCOSTSITEM_XID=c.ID and b.FCOSTSITEML_XID=l.ID and b.FINANCEACCOUNT_XID=f.ID and b.ID=881313109").Tables[0];
                // The budget and its new category are in the next year. Codes are kept (EJJZ,
                // EJJZ01, EJJZ0101), and each level hangs under the new one.
                Assert.Equal(new object[] { 881313103m, "EJJZ", 881313103m, "EJJZ01", 0m, "EJJZ0101", 0m }, new object[] { Convert.ToDecimal(budget.Rows[0][0]), budget.Rows[0][1], Convert.ToDecimal(budget.Rows[0][2]), budget.Rows[0][3], Convert.ToDecimal(budget.Rows[0][4]), budget.Rows[0][5], Convert.ToDecimal(budget.Rows[0][6]) });
                // The choice line is moved to the next year and points at the budget's new
                // category, item and account.
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from RATE_OPERTYPEDICLINE o,RATE_BUDGETACCOUNT b where o.SHEETPOINTER_XID=881313112 and o.ANNUAL_XID=881313103 and b.ID=881313109"
                    + " and o.FCOSTSCATEGORY_XID=b.FCOSTSITEM_XID and o.FCOSTITEMNAME_XID=b.FCOSTSITEML_XID and o.FINANCEACCOUNT_XID=b.FINANCEACCOUNT_XID")));
            }
            finally
            {
                Exec("delete from RATE_OPERTYPEDICLINE where SHEETPOINTER_XID=881313112");
                // The new items are found through category code EJJZ and deleted from the accounts
                // up to the categories.
                Exec("delete from D_FINANCEACCOUNT where SHEETPOINTER_XID in (select ID from D_FINANCECOSTSITEML where SHEETPOINTER_XID in (select ID from D_FINANCECOSTSITEM where FCOSTSITEMC='EJJZ'))");
                Exec("delete from D_FINANCECOSTSITEML where SHEETPOINTER_XID in (select ID from D_FINANCECOSTSITEM where FCOSTSITEMC='EJJZ')");
                Exec("delete from D_FINANCECOSTSITEM where FCOSTSITEMC='EJJZ'");
                Exec("delete from RATE_BUDGETFORWARDDETAIL where ID=881313110");
                Exec("delete from RATE_BUDGETFORWARD where ID=881313105");
                Exec("delete from RATE_BUDGETACCOUNT where ID=881313109");
                Exec("delete from D_PARAMETER_LINE where ID between 881313102 and 881313104");
                Exec("delete from D_PARAMETER where ID=881313101");
            }
        }

        /// <summary>
        /// 课题预算下达读的字典：项目类别 001 科研基金、资金来源 011/012(自筹资金)、本年度、预算类别 xmkz、课题分类归口、支出项目
        /// </summary>
        private static void TopicBudgetDictionaries()
        {
            // Category 001 is the research-fund category that each topic budget below is created
            // under.
            Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMC,FCOSTSITEMN) values(881340002,'001','科研基金')");
            Exec("insert into D_PARAMETER(ID,PARAMETERCODE) values(881340006,'YSZJLY'),(881340008,'R_Annual')");
            // The current-year line is built from the clock, so that the executives find this
            // year's annual line.
            Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUECODE,VALUENAME,ISINVALID) values(881340007,881340006,'012','自筹资金','N'),(881340027,881340006,'011','外拨资金','N'),"
                + "(881340009,881340008,'" + DateTime.Now.ToString("yyyy") + "','" + DateTime.Now.ToString("yyyy") + "','N'),(881340024,null,'1001','财政资金','N')");
            Exec("insert into RATE_BUDGETTYPE(ID,CODE) values(881340010,'xmkz')");
            // The topic class 881340004 belongs to department 100000002, which becomes the upper
            // department of the created budgets.
            Exec("insert into GKORG_TOPIC(ID,TOPICCLASSFIY_XID,ISZF,ORGCODE_XID) values(881340005,881340004,'N',100000002)");
            Exec("insert into RATE_BUDGETTOPICXM(ID,XMCODE,XMNAME,XMJOINTNAME) values(881340011,'EJ01','EJ设备费','EJ设备费')");
        }

        /// <summary>
        /// Also deletes the sequence row with prefix current year and dash, so that the next test's
        /// first budget code is again 0001.
        /// </summary>
        private static void DeleteTopicBudgetRows()
        {
            Exec("delete from RATE_BUDGETACCOUNT where FCOSTSITEM_XID=881340002");
            Exec("delete from D_FINANCEACCOUNT where SHEETPOINTER_XID in (select ID from D_FINANCECOSTSITEML where SHEETPOINTER_XID=881340002)");
            Exec("delete from D_FINANCECOSTSITEML where SHEETPOINTER_XID=881340002");
            Exec("delete from AD_SEQUENCE where NAME='RATE_BUDGETACCOUNT_BUDGETCODE' and PREFIX='" + DateTime.Now.ToString("yyyy") + "-'");
            // Deletes every topic in the 881340000 to 881340099 range used by these tests.
            Exec("delete from RATE_BUDGETTOPIC where ID between 881340000 and 881340099");
            Exec("delete from RATE_BUDGETTOPICXM where ID=881340011");
            Exec("delete from GKORG_TOPIC where ID=881340005");
            Exec("delete from RATE_BUDGETTYPE where ID=881340010");
            Exec("delete from D_PARAMETER_LINE where ID in (881340007,881340009,881340024,881340027)");
            Exec("delete from D_PARAMETER where ID in (881340006,881340008)");
            Exec("delete from D_FINANCECOSTSITEM where ID=881340002");
        }

        [Fact]
        public void MatchingFundBreakdownSubmittedThroughItsFlowCreatesTheTopicsBudgetAndAddsToItWhenReleasedAgain()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            string checkDoc = null;
            try
            {
                TopicBudgetDictionaries();
                // The topic and its item line share the code EJ-KT-N1 and the topic class.
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,TOPICNAME) values(881340001,'EJ-KT-N1','EJ课题N1')");
                Exec("insert into D_FINANCECOSTSITEML(ID,SHEETPOINTER_XID,FCOSTSITEMLC,FCOSTSITEMLN,TOPICCLASSIFY_XID) values(881340003,881340002,'EJ-KT-N1','EJ课题N1',881340004)");
                Exec("insert into RATE_BUDGETTOPICPTPF(ID,BILLCODE,TOPICCODE_XID,COMCODE_XID,CREATECODE_XID,PFCODE) values(881340012,'EJ-PT-N1',881340001,100000000,100000001,'EJCZ01')");
                // The matching release gives 80 to the spending item EJ01 (EJ设备费).
                Exec("insert into RATE_BUDGETTOPICPTPFL(ID,SHEETPOINTER_XID,XMCODE_XID,AMOUNT) values(881340013,881340012,881340011,80)");

                // 配套资金下达及分解流程提交时执行：支出项目成为课题预算项目下的资金用途，按课题控制、自筹资金的预算进入课题分类的归口部门；再下达一次加在同一预算上
                checkDoc = SubmitThroughFlow(881340090m, "配套资金下达及分解", "预算下达_配套资金到账分解", "881340012");
                Assert.Equal("EJ-PT-N1", Scalar("select BILLCODE from ZS_EXT_DOCDATA where CHECKDOCID=" + checkDoc));
                // 本年第一次下达用了编码 0001，序列记下一个 0002
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='RATE_BUDGETACCOUNT_BUDGETCODE' and PREFIX='" + DateTime.Now.ToString("yyyy") + "-'")));
                // The second release adds to the budget already made, not creating a new one.
                Assert.True(Run("预算下达_配套资金到账分解", "Rate_BudgetTopicPTPF", 881340012m, "配套资金下达及分解", ref none, out message), message);
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select b.BUDGETCODE,b.BUDGETAMOUNT,b.BUDGETREMAIN,b.BUDGETSOURCE_XID,b.UPORGNAME_XID,b.FISCALBUDGETID,a.CODE from RATE_BUDGETACCOUNT b"
                    + " join D_FINANCEACCOUNT a on a.ID=b.FINANCEACCOUNT_XID where b.FCOSTSITEML_XID=881340003").Tables[0];
                Assert.Single(budget.Rows);
                // Code is year-0001 and the amount is 80 + 80 = 160, both total and remain. The
                // source is self-raised (012), the upper department is the topic class's, the
                // fiscal code is EJCZ01 and the account code is EJ01.
                Assert.Equal(new object[] { DateTime.Now.ToString("yyyy") + "-0001", 160m, 160m, 881340007m, 100000002m, "EJCZ01", "EJ01" }, new object[] { budget.Rows[0][0],
                    Convert.ToDecimal(budget.Rows[0][1]), Convert.ToDecimal(budget.Rows[0][2]), Convert.ToDecimal(budget.Rows[0][3]), Convert.ToDecimal(budget.Rows[0][4]), budget.Rows[0][5], budget.Rows[0][6] });
            }
            finally
            {
                // The flow is removed first, then the release rows, then the shared dictionaries.
                DeleteFlow(881340090m, checkDoc);
                Exec("delete from RATE_BUDGETTOPICPTPFL where ID=881340013");
                Exec("delete from RATE_BUDGETTOPICPTPF where ID=881340012");
                DeleteTopicBudgetRows();
            }
        }

        [Fact]
        public void TopicFundArrivalOfFinancialFundsSubmittedThroughItsFlowCreatesAFinancialTopicBudget()
        {
            TestApp.Start();
            string checkDoc = null;
            try
            {
                TopicBudgetDictionaries();
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,TOPICNAME) values(881340021,'EJ-KT-N2','EJ课题N2')");
                Exec("insert into D_FINANCECOSTSITEML(ID,SHEETPOINTER_XID,FCOSTSITEMLC,FCOSTSITEMLN,TOPICCLASSIFY_XID) values(881340022,881340002,'EJ-KT-N2','EJ课题N2',881340004)");
                // The fund's nature is the 财政资金 line, with fund type and type line and the fiscal
                // code EJCZ02.
                Exec("insert into RATE_BUDGETSPLIT(ID,FUNDSCODE,FUNDSNATURE_XID,FUNDSTYPE_XID,FUNDSTYPELINE_XID) values(881340023,'EJCZ02',881340024,881340025,881340026)");
                Exec("insert into RATE_BUDGETSPLITL(ID,TOPICCODE_XID) values(881340028,881340021)");
                Exec("insert into RATE_BUDGETSPLITACCOUNT(ID,SPLITID_XID,TRANSFERID_XID) values(881340029,881340028,881340023)");
                Exec("insert into RATE_BUDGETTOPICWBDZ(ID,BILLCODE,SPLITCODE_XID) values(881340030,'EJ-DZ-N2',881340029)");
                // The arrival gives 70 to item EJ01.
                Exec("insert into RATE_BUDGETTOPICWBDZL(ID,SHEETPOINTER_XID,XMCODE_XID,AMOUNT) values(881340031,881340030,881340011,70)");

                // 课题资金到账及分解流程提交时执行：到账资金性质为财政资金，外拨资金来源、财政资金的预算，带到账单的资金类型与财政编码
                checkDoc = SubmitThroughFlow(881340094m, "课题资金到账及分解", "预算下达_课题资金到账分解", "881340030");
                Assert.Equal("EJ-DZ-N2", Scalar("select BILLCODE from ZS_EXT_DOCDATA where CHECKDOCID=" + checkDoc));
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select BUDGETAMOUNT,BUDGETSOURCE_XID,ISCZZJ,FUNDSTYPE_XID,FUNDSTYPEL_XID,FISCALBUDGETID from RATE_BUDGETACCOUNT where FCOSTSITEML_XID=881340022").Tables[0];
                // The budget is 70, with source 外拨资金 (011), marked financial (ISCZZJ Y), and takes
                // the fund type, type line and fiscal code from the fund.
                Assert.Equal(new object[] { 70m, 881340027m, "Y", 881340025m, 881340026m, "EJCZ02" }, new object[] { Convert.ToDecimal(budget.Rows[0][0]), Convert.ToDecimal(budget.Rows[0][1]),
                    budget.Rows[0][2], Convert.ToDecimal(budget.Rows[0][3]), Convert.ToDecimal(budget.Rows[0][4]), budget.Rows[0][5] });
            }
            finally
            {
                DeleteFlow(881340094m, checkDoc);
                Exec("delete from RATE_BUDGETTOPICWBDZL where ID=881340031");
                Exec("delete from RATE_BUDGETTOPICWBDZ where ID=881340030");
                Exec("delete from RATE_BUDGETSPLITACCOUNT where ID=881340029");
                Exec("delete from RATE_BUDGETSPLITL where ID=881340028");
                Exec("delete from RATE_BUDGETSPLIT where ID=881340023");
                DeleteTopicBudgetRows();
            }
        }

        [Fact]
        public void MatchingRewardReleaseAddsARewardFundUseAndItsBudget()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            // The release draws from RATE_BUDGETTOPICPTDZ. The value saved here is written back in
            // finally.
            object next = Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='RATE_BUDGETTOPICPTDZ'");
            try
            {
                TopicBudgetDictionaries();
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,TOPICNAME) values(881340041,'EJ-KT-N3','EJ课题N3')");
                Exec("insert into D_FINANCECOSTSITEML(ID,SHEETPOINTER_XID,FCOSTSITEMLC,FCOSTSITEMLN) values(881340042,881340002,'EJ-KT-N3','EJ课题N3')");
                // The item already has an account coded 00000003.
                Exec("insert into D_FINANCEACCOUNT(ID,SHEETPOINTER_XID,CODE,NAME) values(881340043,881340042,'00000003','EJ其他')");
                // The reward line gives 60 to topic N3.
                Exec("insert into RATE_BUDGETTOPICJLPLL(ID,SHEETPOINTER_XID,TOPICCODE_XID,ISSUEAMOUNT) values(881340044,881340045,881340041,60)");

                // 课题预算项目下新增资金用途“配套奖励经费”(编码接最大编码)，其上一笔自筹资金的课题配套预算
                Assert.True(Run("科研配套奖励经费下达", "Rate_BudgetTopicPTPL", 881340045m, "科研配套奖励经费下达", ref none, out message), message);
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select a.CODE,b.BUDGETAMOUNT,b.BUDGETSOURCE_XID,b.ISTOPICMATING from RATE_BUDGETACCOUNT b"
                    + " join D_FINANCEACCOUNT a on a.ID=b.FINANCEACCOUNT_XID and a.NAME='配套奖励经费' where b.FCOSTSITEML_XID=881340042").Tables[0];
                // The new account 配套奖励经费 is coded 00000003 + 1 = 00000004, with a budget of 60
                // from the self-raised source, marked as topic matching.
                Assert.Equal(new object[] { "00000004", 60m, 881340007m, "Y" }, new object[] { budget.Rows[0][0], Convert.ToDecimal(budget.Rows[0][1]), Convert.ToDecimal(budget.Rows[0][2]), budget.Rows[0][3] });
            }
            finally
            {
                Exec("update AD_SEQUENCE set CURRENTNEXT=" + next + " where NAME='RATE_BUDGETTOPICPTDZ'");
                Exec("delete from RATE_BUDGETTOPICJLPLL where ID=881340044");
                DeleteTopicBudgetRows();
            }
        }

        [Fact]
        public void MatchingBatchReleaseRecordsTheArrivalAndCreatesTheBudgetOnOtherSpending()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            // Saved so that finally can rewind the arrival sequence.
            object next = Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='RATE_BUDGETTOPICPTDZ'");
            try
            {
                TopicBudgetDictionaries();
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,TOPICNAME) values(881340051,'EJ-KT-N4','EJ课题N4')");
                Exec("insert into D_FINANCECOSTSITEML(ID,SHEETPOINTER_XID,FCOSTSITEMLC,FCOSTSITEMLN) values(881340052,881340002,'EJ-KT-N4','EJ课题N4')");
                // The account named 其他支出 is where the budget is created.
                Exec("insert into D_FINANCEACCOUNT(ID,SHEETPOINTER_XID,CODE,NAME) values(881340053,881340052,'00000001','其他支出')");
                Exec("insert into RATE_BUDGETTOPICPTPL(ID,BILLCODE) values(881340054,'EJ-PL-N4')");
                Exec("insert into RATE_BUDGETTOPICPTPLL(ID,SHEETPOINTER_XID,TOPICCODE_XID,ISSUEAMOUNT) values(881340055,881340054,881340051,40)");

                // 课题记一笔本年配套资金到账(下达单号)，“其他支出”上一笔课题配套预算
                Assert.True(Run("配套资金批量下达预算写入", "Rate_BudgetTopicPTPL", 881340054m, "配套资金批量下达", ref none, out message), message);
                DataTable arrival = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select AMOUNT,REMAINAMOUNT,ANNUAL,BILLCODE from RATE_BUDGETTOPICPTDZ where SHEETPOINTER_XID=881340051").Tables[0];
                // One arrival row for the topic: 40 both as amount and remain, this year, under
                // the release's bill code.
                Assert.Equal(new object[] { 40m, 40m, DateTime.Now.ToString("yyyy"), "EJ-PL-N4" }, new object[] { Convert.ToDecimal(arrival.Rows[0][0]), Convert.ToDecimal(arrival.Rows[0][1]), arrival.Rows[0][2], arrival.Rows[0][3] });
                // The 其他支出 account now has a topic-matching budget of 40.
                Assert.Equal(40m, Convert.ToDecimal(Scalar("select BUDGETAMOUNT from RATE_BUDGETACCOUNT where ISTOPICMATING='Y' and FINANCEACCOUNT_XID=881340053")));
                // One arrival id was taken, so CURRENTNEXT moved by exactly 1.
                Assert.Equal(Convert.ToDecimal(next) + 1, Convert.ToDecimal(Scalar("select CURRENTNEXT from AD_SEQUENCE where NAME='RATE_BUDGETTOPICPTDZ'")));
            }
            finally
            {
                Exec("update AD_SEQUENCE set CURRENTNEXT=" + next + " where NAME='RATE_BUDGETTOPICPTDZ'");
                Exec("delete from RATE_BUDGETTOPICPTDZ where SHEETPOINTER_XID=881340051");
                Exec("delete from RATE_BUDGETTOPICPTPLL where ID=881340055");
                Exec("delete from RATE_BUDGETTOPICPTPL where ID=881340054");
                DeleteTopicBudgetRows();
            }
        }

        [Fact]
        public void HistoryTopicOfAFinishedMaintenanceGetsItsBudgetOnceAndIsMarkedDealt()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                TopicBudgetDictionaries();
                // A history-imported topic (ISLSDR Y), not yet dealt with.
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,TOPICNAME,ISLSDR,ISDEAL) values(881340061,'EJ-KT-N5','EJ课题N5','Y','N')");
                Exec("insert into D_FINANCECOSTSITEML(ID,SHEETPOINTER_XID,FCOSTSITEMLC,FCOSTSITEMLN,TOPICCLASSIFY_XID) values(881340062,881340002,'EJ-KT-N5','EJ课题N5',881340004)");
                Exec("insert into D_FINANCEACCOUNT(ID,SHEETPOINTER_XID,CODE,NAME) values(881340063,881340062,'EJ01','EJ设备费')");
                // The topic's breakdown gives 90 to item EJ01.
                Exec("insert into RATE_BUDGETTOPICFJ(ID,SHEETPOINTER_XID,XMCODE_XID,AMOUNT) values(881340064,881340061,881340011,90)");
                Exec("insert into AD_NODE(ID,NODETYPE) values(881340065,'End')");
                // The topic's check doc is at an End node, so its approval has finished.
                Exec("insert into AD_CHECKDOC(ID,DOCTYPE,DOCUMENTID,NEXTNODE_XID) values(881340066,'课题新增维护',881340061,881340065)");

                // 审批结束的历史导入课题：分解的支出项目上一笔外拨资金的课题预算(本年首个预算编码)，课题记为已处理，再运行不重复生成
                Assert.True(Run("历史课题生成预算", "Rate_BudgetTopic", 881340061m, "课题新增维护", ref none, out message), message);
                // The second run finds the topic already dealt with and adds nothing, so there is
                // one budget.
                Assert.True(Run("历史课题生成预算", "Rate_BudgetTopic", 881340061m, "课题新增维护", ref none, out message), message);
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select BUDGETCODE,BUDGETAMOUNT,BUDGETSOURCE_XID,UPORGNAME_XID from RATE_BUDGETACCOUNT where FINANCEACCOUNT_XID=881340063").Tables[0];
                Assert.Single(budget.Rows);
                // First code of the year, 90, from source 外拨资金 (011), with the topic class's
                // department.
                Assert.Equal(new object[] { DateTime.Now.ToString("yyyy") + "-0001", 90m, 881340027m, 100000002m }, new object[] { budget.Rows[0][0],
                    Convert.ToDecimal(budget.Rows[0][1]), Convert.ToDecimal(budget.Rows[0][2]), Convert.ToDecimal(budget.Rows[0][3]) });
                // The topic is marked as dealt with.
                Assert.Equal("Y", Scalar("select ISDEAL from RATE_BUDGETTOPIC where ID=881340061"));
            }
            finally
            {
                Exec("delete from AD_CHECKDOC where ID=881340066");
                Exec("delete from AD_NODE where ID=881340065");
                Exec("delete from RATE_BUDGETTOPICFJ where ID=881340064");
                DeleteTopicBudgetRows();
            }
        }

        [Fact]
        public void FundArrivalToSplitGetsAnUnsplitLedgerRowPerSplitLine()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 到账资金性质 100000245(须拆分)：每条科研资金拆分明细记一行未拆分的台账
                Exec("insert into RATE_BUDGETSPLIT(ID,FUNDSNATURE_XID,AFTERTAXAMOUNT) values(882030001,100000245,100)");
                Exec("insert into RATE_BUDGETSPLITL(ID,SHEETPOINTER_XID,TOPICCODE_XID,TRANSFERAMOUNT) values(882030002,882030001,882030004,60),(882030003,882030001,882030005,40)");

                Assert.True(Run("预算资金到账拆分_写入台账", "Rate_BudgetSplit", 882030001m, "预算资金到账及拆分", ref none, out message), message);
                // Two ledger rows, one per split line, both unsplit and tied to the arrival.
                Assert.Equal(2m, Convert.ToDecimal(Scalar("select count(1) from RATE_BUDGETSPLITACCOUNT where TRANSFERID_XID=882030001 and ISSPLIT='N' and SPLITID_XID in (882030002,882030003)")));
            }
            finally
            {
                // Ledger rows are removed by the arrival they point at.
                Exec("delete from RATE_BUDGETSPLITACCOUNT where TRANSFERID_XID=882030001");
                Exec("delete from RATE_BUDGETSPLITL where SHEETPOINTER_XID=882030001");
                Exec("delete from RATE_BUDGETSPLIT where ID=882030001");
            }
        }

        [Fact]
        public void FundArrivalRecordsEachTopicsShareWithItsBillCodeAndDate()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 到账单 EJ-DZ-C1(2099-03-01)拆给课题：直接 80 + 间接 20，税 6 + 4，税后 90
                Exec("insert into RATE_BUDGETSPLIT(ID,BILLCODE,TRANSFERDATE) values(882030011,'EJ-DZ-C1',to_date('2099-03-01','yyyy-mm-dd'))");
                // The line gives 80 direct and 20 indirect, with tax 6 and 4, and a transfer of
                // 90.
                Exec("insert into RATE_BUDGETSPLITL(ID,SHEETPOINTER_XID,TOPICCODE_XID,TRANSFERAMOUNT,ZJAMOUNT,JJAMOUNT,ZJTAX,JJTAX) values(882030012,882030011,882030013,90,80,20,6,4)");

                Assert.True(Run("写入下拨资金记录", "Rate_BudgetSplit", 882030011m, "预算资金到账及拆分", ref none, out message), message);
                DataTable history = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select BILLCODE,to_char(INDATE,'yyyy-mm-dd'),BEFORETAX,TAX,AFTERTAX from RATE_BUDGETTOPICHISTORY where SHEETPOINTER_XID=882030013").Tables[0];
                // History row: before tax 80 + 20 = 100, tax 6 + 4 = 10, after tax 90, with the
                // arrival's bill code and date.
                Assert.Equal(new object[] { "EJ-DZ-C1", "2099-03-01", 100m, 10m, 90m }, new object[] { history.Rows[0][0], history.Rows[0][1],
                    Convert.ToDecimal(history.Rows[0][2]), Convert.ToDecimal(history.Rows[0][3]), Convert.ToDecimal(history.Rows[0][4]) });
            }
            finally
            {
                // History rows are removed by topic id.
                Exec("delete from RATE_BUDGETTOPICHISTORY where SHEETPOINTER_XID=882030013");
                Exec("delete from RATE_BUDGETSPLITL where ID=882030012");
                Exec("delete from RATE_BUDGETSPLIT where ID=882030011");
            }
        }

        [Fact]
        public void ResidentTrainingReleaseCreatesItsFourFinancialBudgets()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            // The current year is computed once and used for the annual line.
            string year = DateTime.Now.ToString("yyyy");
            try
            {
                // 预算下达单：财政资金、规培资金；学生补助中央 40、省级 30，师资绩效 20，其他费用 10
                Exec("insert into D_PARAMETER(ID,PARAMETERCODE) values(882030021,'R_Annual'),(882030022,'YSZJLY')");
                // The annual line, the 外拨资金 source line and the 财政资金 nature line, the last with no
                // parent.
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUENAME,ISINVALID) values(882030023,882030021,'" + year + "','N'),(882030024,882030022,'外拨资金','N'),(882030025,null,'财政资金','N')");
                Exec("insert into D_BUDGETTOPICTYPE(ID,VALUENAME) values(882030026,'规培资金')");
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMC) values(882030027,'002')");
                // The release: nature 财政资金, type 规培资金, fiscal code EJGP01, split 40, 30, 20 and 10
                // as named in the existing note.
                Exec("insert into RATE_BUDGETXD(ID,BILLCODE,COMCODE_XID,FUNDSNATURE_XID,FUNDSTYPE_XID,FUNDSTYPELINE_XID,FUNDSCODE,AMOUNT,GPSZJXAMOUNT,GPSJAMOUNT,GPQTAMOUNT,GPTQAMOUNT)"
                    + " values(882030028,'EJ-XD-C1',100000000,882030025,882030026,882030029,'EJGP01',100,40,30,20,10)");
                // 项目“规培资金”在往年已有一笔同课题类别的财政预算(其他费用 5)
                Exec("insert into D_FINANCECOSTSITEML(ID,SHEETPOINTER_XID,FCOSTSITEMLC,FCOSTSITEMLN) values(882030030,882030027,'002001','规培资金')");
                Exec("insert into D_FINANCEACCOUNT(ID,SHEETPOINTER_XID,CODE,NAME) values(882030031,882030030,'002001003','其他费用')");
                // An older financial budget of 5 exists on the 其他费用 account of the same type line.
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,ANNUAL_XID,FCOSTSITEM_XID,FCOSTSITEML_XID,FINANCEACCOUNT_XID,FUNDSTYPEL_XID,ISCZZJ,ALLOCATEAMOUNT,BUDGETAMOUNT,BUDGETREMAIN,FROZENREMAIN,INITIALAMOUNT,INITIALAMOUNTREMAIN,ISUSEDREMAIN)"
                    + " values(882030032,'EJ-GP-OLD',882030020,882030027,882030030,882030031,882030029,'Y',5,5,5,5,5,5,5)");

                // 项目类别 002 下建项目“规培资金”及三种经费来源，四笔财政预算(各带执行部门的分解行)
                Assert.True(Run("写入预算项目维护_预算下达_002规培", "Rate_BudgetXD", 882030028m, "预算下达", ref none, out message), message);
                // Only this year's financial budgets with fiscal code EJGP01 and a department line
                // for 100000002 are read, sorted by budget code.
                DataTable budget = Meta.DomainDao.selectSqlExternal(MobileTests.Admin(), "select a.NAME,b.BUDGETAMOUNT,r.FROZENREMAIN from RATE_BUDGETACCOUNT b join D_FINANCEACCOUNT a on a.ID=b.FINANCEACCOUNT_XID"
                    + " join D_FINANCECOSTSITEML l on l.ID=b.FCOSTSITEML_XID and l.FCOSTSITEMLN='规培资金' join RATE_BUDGETRESOLVEL r on r.SHEETPOINTER_XID=b.ID and r.ORGCODE_XID=100000002"
                    + " where b.FCOSTSITEM_XID=882030027 and b.ISCZZJ='Y' and b.FISCALBUDGETID='EJGP01' order by b.BUDGETCODE").Tables[0];
                // Flattens each row into name, amount and department remain, so that the whole
                // result compares as one array.
                object[] rows = new object[budget.Rows.Count * 3];
                for (int i = 0; i < budget.Rows.Count; i++)
                {
                    rows[i * 3] = budget.Rows[i][0];
                    rows[i * 3 + 1] = Convert.ToDecimal(budget.Rows[i][1]);
                    rows[i * 3 + 2] = Convert.ToDecimal(budget.Rows[i][2]);
                }
                // Four budgets in code order, each with a department line holding the full amount:
                // 学生补助 40, 师资绩效 20, 其他费用 10, 学生补助 30.
                Assert.Equal(new object[] { "学生补助", 40m, 40m, "师资绩效", 20m, 20m, "其他费用", 10m, 10m, "学生补助", 30m, 30m }, rows);
                // The older budget of 5 is untouched: the release made new budgets instead of
                // adding to it.
                Assert.Equal(5m, Convert.ToDecimal(Scalar("select BUDGETAMOUNT from RATE_BUDGETACCOUNT where ID=882030032")));
            }
            finally
            {
                // Department lines go first, then the budgets and the accounts, items and category
                // under 002.
                Exec("delete from RATE_BUDGETRESOLVEL where SHEETPOINTER_XID in (select ID from RATE_BUDGETACCOUNT where FCOSTSITEM_XID=882030027)");
                Exec("delete from RATE_BUDGETACCOUNT where FCOSTSITEM_XID=882030027");
                Exec("delete from D_FINANCEACCOUNT where SHEETPOINTER_XID in (select ID from D_FINANCECOSTSITEML where SHEETPOINTER_XID=882030027)");
                Exec("delete from D_FINANCECOSTSITEML where SHEETPOINTER_XID=882030027");
                Exec("delete from D_FINANCECOSTSITEM where ID=882030027");
                Exec("delete from RATE_BUDGETXD where ID=882030028");
                Exec("delete from D_BUDGETTOPICTYPE where ID=882030026");
                Exec("delete from D_PARAMETER_LINE where ID between 882030023 and 882030025");
                Exec("delete from D_PARAMETER where ID in (882030021,882030022)");
            }
        }

        [Fact]
        public void NewTopicSubmittedThroughItsFlowGetsItsBudgetProjectWithTheChargerAsLeaderAndItsFundUses()
        {
            TestApp.Start();
            string checkDoc = null;
            try
            {
                // 课题新增维护流程：提交时执行“写入预算项目维护_001课题”；课题负责人 admin(单位 100000001)；本单位项目类别 001；课题分解一个支出项目
                Exec("insert into D_PARAMETER(ID,PARAMETERCODE) values(882030041,'R_Annual')");
                Exec("insert into D_PARAMETER_LINE(ID,SHEETPOINTER_XID,VALUENAME) values(882030042,882030041,'" + DateTime.Now.ToString("yyyy") + "')");
                // Category 001 belongs to company 100000001, which is where the topic's project is
                // created.
                Exec("insert into D_FINANCECOSTSITEM(ID,FCOSTSITEMC,COMNAME_XID) values(882030043,'001',100000001)");
                // The charger 100000001 and the four date fields are set to the current timestamp.
                Exec("insert into RATE_BUDGETTOPIC(ID,BILLCODE,TOPICNAME,TOPICCHARGERNAME_XID,TOPICSDATE,TOPICEDATE,TOPICDATE,PAYDATE) values(882030044,'EJ-KT-C1','EJ课题C1',100000001,localtimestamp(0),localtimestamp(0),localtimestamp(0),localtimestamp(0))");
                Exec("insert into RATE_BUDGETTOPICXM(ID,XMCODE,XMNAME) values(882030045,'EJC01','EJ材料费')");
                // The topic breaks down 50 to the spending item EJC01.
                Exec("insert into RATE_BUDGETTOPICFJ(ID,SHEETPOINTER_XID,XMCODE_XID,AMOUNT) values(882030046,882030044,882030045,50)");

                // Submitting the topic runs the executive from the start node.
                checkDoc = SubmitThroughFlow(882030047m, "课题新增维护", "写入预算项目维护_001课题", "882030044");
                Assert.Equal("EJ-KT-C1", Scalar("select BILLCODE from ZS_EXT_DOCDATA where CHECKDOCID=" + checkDoc));
                // One item line coded EJ-KT-C1 under category 001, with a project-user row for the
                // company and year, the charger as leader, and an account copied from the spending
                // item's code and name.
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from D_FINANCECOSTSITEML l join D_BUDGETPROJUSER u on u.FCOSTSITEMLN_XID=l.ID and u.COMPANY_XID=100000001 and u.ANNUAL_XID=882030042"
                    + " join D_BUDGETPROJUSERL p on p.SHEETPOINTER_XID=u.ID and p.ISLEADER='Y' and p.USERNAME_XID=100000001"
                    + " join D_FINANCEACCOUNT a on a.SHEETPOINTER_XID=l.ID and a.CODE='EJC01' and a.NAME='EJ材料费' where l.SHEETPOINTER_XID=882030043 and l.FCOSTSITEMLC='EJ-KT-C1'")));
            }
            finally
            {
                DeleteFlow(882030047m, checkDoc);
                // Leader rows go first, then project users, accounts and items, then the topic
                // rows and dictionaries.
                Exec("delete from D_BUDGETPROJUSERL where SHEETPOINTER_XID in (select u.ID from D_BUDGETPROJUSER u join D_FINANCECOSTSITEML l on l.ID=u.FCOSTSITEMLN_XID where l.SHEETPOINTER_XID=882030043)");
                Exec("delete from D_BUDGETPROJUSER where FCOSTSITEMLN_XID in (select ID from D_FINANCECOSTSITEML where SHEETPOINTER_XID=882030043)");
                Exec("delete from D_FINANCEACCOUNT where SHEETPOINTER_XID in (select ID from D_FINANCECOSTSITEML where SHEETPOINTER_XID=882030043)");
                Exec("delete from D_FINANCECOSTSITEML where SHEETPOINTER_XID=882030043");
                Exec("delete from RATE_BUDGETTOPICFJ where ID=882030046");
                Exec("delete from RATE_BUDGETTOPICXM where ID=882030045");
                Exec("delete from RATE_BUDGETTOPIC where ID=882030044");
                Exec("delete from D_FINANCECOSTSITEM where ID=882030043");
                Exec("delete from D_PARAMETER_LINE where ID=882030042");
                Exec("delete from D_PARAMETER where ID=882030041");
            }
        }

        [Fact]
        public void SettlementOfAContractFromOtherSpendingIsCheckedAgainstTheBudgetOfItsApplication()
        {
            TestApp.Start();
            string message;
            try
            {
                // 合同来源“其他支出”(合同卡片选出的来源参数值名)：履约按合同的申请单号找其他申请的预算，按总额控制余额 1000；
                // 履约没有发布的单据类型，规则记在合同续签下，验证在履约卡片上运行
                Exec("insert into RATE_BUDGETTYPE(ID,NAME) values(882020001,'按总额控制')");
                // The total-control budget has 1000 available.
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETYPE_XID,FROZENREMAIN,ISUSEDREMAIN) values(882020002,'EJ-LY-1',882020001,1000,1000)");
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(882020003,'合同续签','合同续签')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(882020004,'QTCLHT','其他材料采购合同类'),(882020005,'EJ','其他支出')");
                // The budget config is registered under 合同续签. It reads APPLICATIONAMOUNT for
                // applying and PaymentAmount for paying, and the category is QTCLHT.
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID,CATEGORY_XID,APPLYFIELD,PAYFIELD) values(882020006,882020003,882020004,'APPLICATIONAMOUNT','PaymentAmount')");
                Exec("insert into RATE_OTHERAPPLY(ID,BILLCODE,BUDGET_XID) values(882020007,'EJ-QT-LY',882020002)");
                // The contract's source is the 其他支出 line. Its APPLYCODE points at the other
                // application whose budget is 882020002.
                Exec("insert into C_CONTRACTAPPROVAL(ID,CONTRACTSOURCE_XID,APPLYCODE) values(882020008,882020005,'EJ-QT-LY')");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID) values(882020009,882020008)");
                // Two settlements against the contract account: 300 and 1500.
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID,APPLICATIONAMOUNT) values(882020010,882020009,300),(882020011,882020009,1500)");
                // Slot 0 is the doc type under which the rules are looked up, slot 1 the
                // settlement id, slot 2 a number flag and slot 3 the result text.
                object[] within = { "合同续签", "882020010", "0", "" };
                Assert.True(Run("预算验证提交前通用", "C_ContractSettleApply", 882020010m, "合同续签", ref within, out message), message);
                // A pass leaves the message empty.
                Assert.Equal("", message);
                object[] above = { "合同续签", "882020011", "0", "" };
                Run("预算验证提交前通用", "C_ContractSettleApply", 882020011m, "合同续签", ref above, out message);
                // 1500 against 1000 remaining gives the exact message. The flag is not asserted.
                Assert.Equal("申请金额【1500】大于预算余额【1000】", message);
            }
            finally
            {
                // Settlements first, then the contract, the other application and the config rows.
                Exec("delete from C_CONTRACTSETTLEAPPLY where ID in (882020010,882020011)");
                Exec("delete from C_CONTRACTACCOUNT where ID=882020009");
                Exec("delete from C_CONTRACTAPPROVAL where ID=882020008");
                Exec("delete from RATE_OTHERAPPLY where ID=882020007");
                Exec("delete from C_BUDGETCONFIG where ID=882020006");
                Exec("delete from D_PARAMETER_LINE where ID in (882020004,882020005)");
                Exec("delete from AD_MENUTREE where ID=882020003");
                Exec("delete from RATE_BUDGETACCOUNT where ID=882020002");
                Exec("delete from RATE_BUDGETTYPE where ID=882020001");
            }
        }

        [Fact]
        public void ArchivedContractIsNumberedBySourceAndYearWithItsArchiveTime()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                Exec("insert into C_CONTRACTTYPE(ID,CTYPECODE) values(882020021,'EJT')");
                Exec("insert into C_CONTRACTSOURCECODE(ID,CODE) values(882020022,'EJW')");
                // The contract's type and source give the archive code prefix EJW.
                Exec("insert into C_CONTRACTAPPROVAL(ID,CONTRACTTYPE_XID,CONTRACTSOURCE_XID) values(882020023,882020021,882020022)");
                // 合同存档编号：来源代码+年份+四位流水，并记下存档时间
                Assert.True(Run("合同存档编号", "C_ContractApproval", 882020023m, "合同审批", ref none, out message), message);
                // The code is EJW, the current year and a four-digit serial, 0001 for the first.
                Assert.Equal("EJW" + DateTime.Now.ToString("yyyy") + "0001", Scalar("select CONTRACTCODE from C_CONTRACTAPPROVAL where ID=882020023"));
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from C_CONTRACTAPPROVAL where ARCHIVETIME is not null and ID=882020023")));
            }
            finally
            {
                // Sequence rows with the EJW prefix are deleted, so the serial starts again at
                // 0001.
                Exec("delete from AD_SEQUENCE where NAME='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX like 'EJW%'");
                Exec("delete from C_CONTRACTAPPROVAL where ID=882020023");
                Exec("delete from C_CONTRACTSOURCECODE where ID=882020022");
                Exec("delete from C_CONTRACTTYPE where ID=882020021");
            }
        }

        [Fact]
        public void PaymentOfASettlementSavedThroughTheCardLayerReadsItsRationAndFrameworkFlags()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            try
            {
                // 合同 1000(非框架)的履约付款：经卡片保存，新增后触发器读履约的按比例付款、框架合同标记；不是框架合同，合同的预算申请不重开
                Exec("insert into C_CONTRACTAPPROVAL(ID,CONTRACTAMOUNT) values(882020031,1000)");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID) values(882020032,882020031)");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID,ISRATIONPAY,ISOUTLINE) values(882020033,882020032,'N','N')");
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,MAINDOCTABLENAME,MAINDOCID,APPLYAMOUNT,PAIDREMAINAMOUNT,ISPAIDALL) values(882020034,'C_ContractApproval',882020031,1000,1000,'N')");
                NameValueCollection values = new NameValueCollection();
                values.Add("PayMainDocTableName", "C_ContractSettleApply");
                values.Add("PayMainDocID", "882020033");
                values.Add("DOCBUDGETAPPLYID_XID", "882020034");
                values.Add("PayAmount", "200");
                values.Add("IsPayAll", "N");
                // A 200 payment against the contract's apply row is saved through the card, so
                // that the insert trigger reads those two flags.
                Meta.CreateSingle(admin, "Rate_DocBudgetPay", values);
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from RATE_DOCBUDGETPAY where PAYMAINDOCID=882020033")));
                // The apply row is still 1000: a non-framework contract's application is not
                // reopened.
                Assert.Equal(1000m, Convert.ToDecimal(Scalar("select APPLYAMOUNT from RATE_DOCBUDGETAPPLY where ID=882020034")));
            }
            finally
            {
                Exec("delete from RATE_DOCBUDGETPAY where PAYMAINDOCID=882020033");
                Exec("delete from RATE_DOCBUDGETAPPLY where ID=882020034");
                Exec("delete from C_CONTRACTSETTLEAPPLY where ID=882020033");
                Exec("delete from C_CONTRACTACCOUNT where ID=882020032");
                Exec("delete from C_CONTRACTAPPROVAL where ID=882020031");
            }
        }

        [Fact]
        public void ApproverPairingsWithADepartmentOrAMakerAreLoggedAndRemovingThemCancelsTheLog()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection toDpt = new NameValueCollection();
            toDpt.Add("SheetPointer_xID", "882000001");
            toDpt.Add("CheckUserID", "100000001");
            toDpt.Add("CheckUserCode", "admin");
            toDpt.Add("CheckUserName", "管理员");
            // The copy is made before the department fields are added, so toUser has only the
            // pointer and the check-user fields.
            NameValueCollection toUser = new NameValueCollection(toDpt);
            toDpt.Add("OrgID", "100000002");
            toDpt.Add("OrgCode", "EJ01");
            toDpt.Add("OrgName", "EJ科室");
            toUser.Add("UserID", "882000003");
            toUser.Add("UserCode", "EJ制单人");
            toUser.Add("UserName", "EJ制单人");
            try
            {
                // 调整节点审批人单 882000002 的节点快照(种子流程"流程申请" 的部门审批)
                Exec("insert into Ext_Node(ID,NODEID,NODENAME,SHEETPOINTER_XID) values(882000001,180000012,'部门审批',882000002)");
                // 审批人部门对照、审批人制单人对照经卡片保存：新增前触发器记下对照，删除前触发器撤销这条记录
                decimal dpt = decimal.Parse(Meta.CreateSingle(admin, "Ext_NodeUserToDpt", toDpt).GetIdValue());
                decimal user = decimal.Parse(Meta.CreateSingle(admin, "Ext_NodeUserToUser", toUser).GetIdValue());
                // The department pairing logs the department id as RELID and its code as RELCODE.
                Assert.Equal("EJ01", Scalar("select RELCODE from AD_CHANGENODECHECKER_LOG where DOCID=882000002 and NODEID=180000012 and USERID=100000001 and RELID=100000002 and TYPENAME='新增审批人部门对照'"));
                // The maker pairing logs the maker's id as RELID and name as RELNAME.
                Assert.Equal("EJ制单人", Scalar("select RELNAME from AD_CHANGENODECHECKER_LOG where DOCID=882000002 and NODEID=180000012 and USERID=100000001 and RELID=882000003 and TYPENAME='新增审批人制单人对照'"));
                Assert.Equal(1, Meta.Delete(admin, "Ext_NodeUserToDpt", new[] { dpt }));
                Assert.Equal(1, Meta.Delete(admin, "Ext_NodeUserToUser", new[] { user }));
                // Deleting both rows through their cards removes both log entries.
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_CHANGENODECHECKER_LOG where DOCID=882000002")));
            }
            finally
            {
                Exec("delete from AD_CHANGENODECHECKER_LOG where DOCID=882000002");
                Exec("delete from Ext_NodeUserToDpt where SHEETPOINTER_XID=882000001");
                Exec("delete from Ext_NodeUserToUser where SHEETPOINTER_XID=882000001");
                Exec("delete from Ext_Node where ID=882000001");
            }
        }

        [Fact]
        public void TravelLinesSavedThroughTheirCardsTakeOverTheOnWayInfoOfTheirTripAndDropItOnDelete()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("BeforeCLID", "882000011");
            try
            {
                // 事前出差明细 882000011 的在途信息(api/ResearchFunds/GenerateOnWayInfo 生成，尚未关联事后明细)：差旅报销、科研经费报销各一行
                Exec("insert into AFTER_ENGAGEONWAYINFO(ID,AFTERENGAGECLID,DOCTABLENAME,BEFOREDOCTABLENAME,BEFOREDOCID,CREATEUSERID) values(882000012,-1,'After_EngageCL','Before_EngageCL',882000011,100000001)");
                Exec("insert into AFTER_ENGAGEONWAYINFO(ID,AFTERENGAGECLID,DOCTABLENAME,BEFOREDOCTABLENAME,BEFOREDOCID,CREATEUSERID) values(882000013,-1,'After_ResearchFundsCL','Before_ResearchFundsCL',882000011,100000001)");

                // 事后出差明细经卡片保存：新增后触发器把在途信息关联到本行，删除前触发器删去本行的在途信息
                decimal engage = decimal.Parse(Meta.CreateSingle(admin, "After_EngageCL", values).GetIdValue());
                // The travel card links only the row whose DOCTABLENAME is After_EngageCL.
                Assert.Equal(engage, Convert.ToDecimal(Scalar("select AFTERENGAGECLID from AFTER_ENGAGEONWAYINFO where ID=882000012")));
                decimal research = decimal.Parse(Meta.CreateSingle(admin, "After_ResearchFundsCL", values).GetIdValue());
                // The research card links only its own row.
                Assert.Equal(research, Convert.ToDecimal(Scalar("select AFTERENGAGECLID from AFTER_ENGAGEONWAYINFO where ID=882000013")));
                Assert.Equal(1, Meta.Delete(admin, "After_EngageCL", new[] { engage }));
                // Deleting the travel line removes its on-way row; the research row is left in
                // place.
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AFTER_ENGAGEONWAYINFO where ID=882000012")));
            }
            finally
            {
                // Both on-way rows and both kinds of lines are removed by the trip line id.
                Exec("delete from AFTER_ENGAGEONWAYINFO where ID in (882000012,882000013)");
                Exec("delete from AFTER_ENGAGECL where BEFORECLID=882000011");
                Exec("delete from AFTER_RESEARCHFUNDSCL where BEFORECLID=882000011");
            }
        }

        [Fact]
        public void SplitFundArrivalSubmittedThroughItsFlowNotifiesTheSplitUsersWithItsBillCodeDateAndAmount()
        {
            TestApp.Start();
            string checkDoc = null;
            try
            {
                // 预算资金到账及拆分流程提交时执行“预算到账通知”：到账单 EJ-DZ-C2(2099-03-01，100)拆分完成，通知拆分角色人员 admin
                Exec("insert into RATE_BUDGETSPLIT(ID,BILLCODE,TRANSFERDATE,AMOUNT) values(882030061,'EJ-DZ-C2',to_date('2099-03-01','yyyy-mm-dd'),100)");
                // The split user row gives the notice recipient, 100000001.
                Exec("insert into RATE_TOPICSPLITUSER(ID,NOTICEUSERCODE_XID) values(882030062,100000001)");

                checkDoc = SubmitThroughFlow(882030063m, "预算资金到账及拆分", "预算到账通知", "882030061");
                // The notice starts with the bill code, the date in Chinese form and the amount.
                // It is published to 100000001 as unconfirmed (CONFIRMSIGN N).
                Assert.StartsWith("到账单：EJ-DZ-C2（到账时间：2099年03月01日，到账金额：100），已于", Convert.ToString(Scalar("select n.NOTICE from AD_NOTICE n join AD_NOTICEPUBLISH p on p.SHEETPOINTER_XID=n.ID"
                    + " and p.TO_USERCODE_XID=100000001 and p.CONFIRMSIGN='N' where n.BILLCODE='EJ-DZ-C2' and n.DOCTYPE='预算资金到账及拆分'")));
            }
            finally
            {
                // The flow first, then the publish rows, the notice, the user row and the arrival.
                DeleteFlow(882030063m, checkDoc);
                Exec("delete from AD_NOTICEPUBLISH where SHEETPOINTER_XID in (select ID from AD_NOTICE where BILLCODE='EJ-DZ-C2')");
                Exec("delete from AD_NOTICE where BILLCODE='EJ-DZ-C2'");
                Exec("delete from RATE_TOPICSPLITUSER where ID=882030062");
                Exec("delete from RATE_BUDGETSPLIT where ID=882030061");
            }
        }

        [Fact]
        public void TopicChargerAuthorisesAUserOnItsBudgetProjectAndCancelsIt()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 课题(预算项目 882030071)的人员：负责人 admin；授权单加人员 100000002，取消授权单勾选取消他
                Exec("insert into D_BUDGETPROJUSER(ID,FCOSTSITEMLN_XID) values(882030072,882030071)");
                Exec("insert into D_BUDGETPROJUSERL(ID,SHEETPOINTER_XID,USERNAME_XID,ISLEADER) values(882030073,882030072,100000001,'Y')");
                // The two type lines make one document grant and the other revoke.
                Exec("insert into D_PARAMETER_LINE(ID,VALUENAME) values(882030074,'授权'),(882030075,'取消授权')");
                Exec("insert into RATE_BUDGETTOPICAUTHORIZE(ID,SQTYPE_XID,TOPICCODE_XID) values(882030076,882030074,882030071),(882030077,882030075,882030071)");
                Exec("insert into RATE_BUDGETTOPICAUTHORIZEL(ID,SHEETPOINTER_XID,USERCODE_XID) values(882030078,882030076,100000002)");
                // The revoke line is ticked (ISQX Y) for the same user.
                Exec("insert into RATE_BUDGETTOPICAUTHORIZEQ(ID,SHEETPOINTER_XID,USERCODE_XID,ISQX) values(882030079,882030077,100000002,'Y')");
                // Joins each project user's id with its leader flag, ordered by id, so that one
                // string shows the whole list.
                string users = "select string_agg(USERNAME_XID||ISLEADER,',' order by USERNAME_XID) from D_BUDGETPROJUSERL where SHEETPOINTER_XID=882030072";

                Assert.True(Run("课题负责人授权执行", "Rate_BudgetTopicAuthorize", 882030076m, "课题负责人授权", ref none, out message), message);
                // The grant adds 100000002 as a non-leader next to the leader.
                Assert.Equal("100000001Y,100000002N", Scalar(users));
                Assert.True(Run("课题负责人授权执行", "Rate_BudgetTopicAuthorize", 882030077m, "课题负责人授权", ref none, out message), message);
                // The revoke removes that user and leaves only the leader.
                Assert.Equal("100000001Y", Scalar(users));
            }
            finally
            {
                // Project users first, then the grant and revoke documents and their type lines.
                Exec("delete from D_BUDGETPROJUSERL where SHEETPOINTER_XID=882030072");
                Exec("delete from D_BUDGETPROJUSER where ID=882030072");
                Exec("delete from RATE_BUDGETTOPICAUTHORIZEQ where ID=882030079");
                Exec("delete from RATE_BUDGETTOPICAUTHORIZEL where ID=882030078");
                Exec("delete from RATE_BUDGETTOPICAUTHORIZE where ID in (882030076,882030077)");
                Exec("delete from D_PARAMETER_LINE where ID in (882030074,882030075)");
            }
        }

        [Fact]
        public void BudgetPayOfAnExpenditureRecordsItsPayLedgerOnceAndUsesTheBudget()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 本年度预算 1000，事前申请冻结 300；支出申请 882030081 支付其中 200
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(882030085,'支出申请','支出申请')");
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID) values(882030086,882030085)");
                Exec("insert into D_PARAMETER_LINE(ID,VALUENAME) values(882030087,'" + DateTime.Now.ToString("yyyy") + "')");
                // This year's budget: 1000 in amount, 300 frozen (remain 700), nothing used yet.
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,ANNUAL_XID,BUDGETAMOUNT,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN) values(882030088,'EJ-ZF-1',882030087,1000,300,700,0,1000)");
                // The apply row has 300 applied and 300 still to pay.
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,APPLYAMOUNT,BUDGETID_XID,MAINDOCID,MAINDOCTABLENAME,PAIDAMOUNT,PAIDREMAINAMOUNT,ISPAIDALL) values(882030083,300,882030088,882030082,'Fund_ExpendApply',0,300,'N')");
                // The pay row pays 200 of it, not all.
                Exec("insert into RATE_DOCBUDGETPAY(ID,ISPAYALL,PAYAMOUNT,PAYMAINDOCID,PAYMAINDOCTABLENAME,DOCBUDGETAPPLYID_XID) values(882030084,'N',200,882030081,'Fund_ExpendApply',882030083)");

                // 支付扣减写一条支付台账；再次执行见台账已在，不重复扣减
                Assert.True(Run("预算申请支付扣减2", "Fund_ExpendApply", 882030081m, "支出申请", ref none, out message), message);
                Assert.True(Run("预算申请支付扣减2", "Fund_ExpendApply", 882030081m, "支出申请", ref none, out message), message);
                // One pay ledger row of 200, with every state flag N. The second run did not add
                // another.
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from RATE_DOCBUDGETPAYACCOUNT where DOCBUDGETPAYID_XID=882030084 and PAYAMOUNT=200 and ISPAID='N' and ISTHELASTPAID='N' and ISCANCELLED='N' and ISINVALID='N'")));
                // Used remain drops by the 200 paid: 1000 - 200 = 800.
                Assert.Equal(800m, Convert.ToDecimal(Scalar("select ISUSEDREMAIN from RATE_BUDGETACCOUNT where ID=882030088")));
                // The apply row's unpaid part drops from 300 to 100.
                Assert.Equal(100m, Convert.ToDecimal(Scalar("select PAIDREMAINAMOUNT from RATE_DOCBUDGETAPPLY where ID=882030083")));
            }
            finally
            {
                // Ledgers first, then the pay and apply rows, the budget and the dictionaries.
                Exec("delete from RATE_BUDGETACCOUNTL where BUDGETID=882030088");
                Exec("delete from RATE_DOCBUDGETPAYACCOUNT where DOCBUDGETPAYID_XID=882030084");
                Exec("delete from RATE_DOCBUDGETPAY where ID=882030084");
                Exec("delete from RATE_DOCBUDGETAPPLY where ID=882030083");
                Exec("delete from RATE_BUDGETACCOUNT where ID=882030088");
                Exec("delete from D_PARAMETER_LINE where ID=882030087");
                Exec("delete from C_BUDGETCONFIG where ID=882030086");
                Exec("delete from AD_MENUTREE where ID=882030085");
            }
        }

        [Fact]
        public void BudgetPayOfAnExpenditureThatAlsoAppliesAboveTheRemainFails()
        {
            TestApp.Start();
            string message;
            object[] none = new object[0];
            try
            {
                // 预算冻结余额 1000；支出申请 884400061 本身申请 1500 并支付其中 200
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(884400062,'支出申请','支出申请')");
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID) values(884400063,884400062)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLN) values(884400064,'EJ项目')");
                Exec("insert into D_FINANCEACCOUNT(ID,NAME) values(884400065,'EJ资金')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUENAME) values(884400069,'" + DateTime.Now.ToString("yyyy") + "')");
                // A budget with 1000 available.
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,ANNUAL_XID,FCOSTSITEML_XID,FINANCEACCOUNT_XID,BUDGETAMOUNT,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN) values(884400066,'EJ-ZF-2',884400069,884400064,884400065,1000,0,1000,0,1000)");
                // The expenditure itself applies for 1500, more than the budget holds, and pays
                // 200 of it.
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,APPLYAMOUNT,MAINDOCID,BUDGETAMOUNT,BUDGETID_XID,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN,PAIDAMOUNT,PAIDREMAINAMOUNT,"
                    + "MAINDOCTABLENAME,ISAPPLYAPPROVALLED,ISDEDUCTEDFROZEN,ISPAIDALL,ISPRIORAPPLY) values(884400067,1500,884400061,1000,884400066,0,0,0,0,0,1500,'Fund_ExpendApply','N','N','N','N')");
                Exec("insert into RATE_DOCBUDGETPAY(ID,ISPAYALL,PAYAMOUNT,PAYMAINDOCID,PAYMAINDOCTABLENAME,DOCBUDGETAPPLYID_XID) values(884400068,'N',200,884400061,'Fund_ExpendApply',884400067)");

                // The apply check fails before any pay is written, so the run throws.
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("预算申请支付扣减2", "Fund_ExpendApply", 884400061m, "支出申请", ref none, out message));
                Assert.Contains("验证申请金额失败", refused.Message);
                // No pay ledger row was left behind.
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from RATE_DOCBUDGETPAYACCOUNT where DOCBUDGETPAYID_XID=884400068")));
            }
            finally
            {
                // Every ledger the run could have touched is cleared before the pay, apply and
                // budget rows.
                Exec("delete from RATE_BUDGETACCOUNTL where BUDGETID=884400066");
                Exec("delete from RATE_DOCBUDGETPAYACCOUNT where DOCBUDGETPAYID_XID=884400068");
                Exec("delete from RATE_DOCBUDGETAPPLYACCOUNT where DOCBUDGETAPPLYID_XID=884400067");
                Exec("delete from RATE_DOCBUDGETPAY where ID=884400068");
                Exec("delete from RATE_DOCBUDGETAPPLY where ID=884400067");
                Exec("delete from RATE_BUDGETACCOUNT where ID=884400066");
                Exec("delete from D_PARAMETER_LINE where ID=884400069");
                Exec("delete from D_FINANCEACCOUNT where ID=884400065");
                Exec("delete from D_FINANCECOSTSITEML where ID=884400064");
                Exec("delete from C_BUDGETCONFIG where ID=884400063");
                Exec("delete from AD_MENUTREE where ID=884400062");
            }
        }

        [Fact]
        public void WarrantyApplicationSavedThroughItsCardMarksTheContractSelectedAndClearsItOnDelete()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("ContractCode_xID", "882050001");
            try
            {
                // 合同 882050001 的台账；质保金申请经卡片保存：新增后触发器把合同台账标为已选，删除前还原
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID,ISSELECTED) values(882050002,882050001,'N')");
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "C_ContractWarrantyApply", values).GetIdValue());
                // Saving the warranty application marks the account selected.
                Assert.Equal("Y", Scalar("select ISSELECTED from C_CONTRACTACCOUNT where ID=882050002"));
                Assert.Equal(1, Meta.Delete(admin, "C_ContractWarrantyApply", new[] { id }));
                // Deleting it restores N.
                Assert.Equal("N", Scalar("select ISSELECTED from C_CONTRACTACCOUNT where ID=882050002"));
            }
            finally
            {
                Exec("delete from C_CONTRACTWARRANTYAPPLY where CONTRACTCODE_XID=882050001");
                Exec("delete from C_CONTRACTACCOUNT where ID=882050002");
            }
        }

        [Fact]
        public void SecondDownLinesSavedThroughTheirCardSumIntoTheSecondDownAmount()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("SheetPointer_xID", "882050011");
            // The field name TwoDownAmonut is spelled as the card defines it.
            values.Add("TwoDownAmonut", "100");
            try
            {
                // 预算二下 882050011 的明细经卡片保存：新增后触发器把各行二下金额合计写回二下，删除前减去该行
                Exec("insert into RATE_BUDGETREPORTTWODOWN(ID,AMOUNT) values(882050011,0)");
                Meta.CreateSingle(admin, "Rate_BudgetReportAgainLTwoDown", values);
                values.Set("TwoDownAmonut", "50");
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "Rate_BudgetReportAgainLTwoDown", values).GetIdValue());
                // Two lines of 100 and 50 sum to 150 on the head.
                Assert.Equal(150m, Convert.ToDecimal(Scalar("select AMOUNT from RATE_BUDGETREPORTTWODOWN where ID=882050011")));
                Assert.Equal(1, Meta.Delete(admin, "Rate_BudgetReportAgainLTwoDown", new[] { id }));
                // Deleting the 50 line takes it back off: 150 - 50 = 100.
                Assert.Equal(100m, Convert.ToDecimal(Scalar("select AMOUNT from RATE_BUDGETREPORTTWODOWN where ID=882050011")));
            }
            finally
            {
                Exec("delete from RATE_BUDGETREPORTAGAINLTWODOWN where SHEETPOINTER_XID=882050011");
                Exec("delete from RATE_BUDGETREPORTTWODOWN where ID=882050011");
            }
        }

        [Fact]
        public void PurchaseLineSavedThroughItsCardMarksTheApplicationPreBoughtWhileItsBudgetHasNoFrozenRemain()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("SheetPointer_xID", "882050021");
            values.Add("BudgetID", "882050022");
            values.Add("IsPreBuy", "Y");
            try
            {
                // 采购申请 882050021，预算 882050022 已无冻结余额；预采购的明细经卡片保存：新增后触发器把申请标为预采购
                Exec("insert into PUR_BUYAPPLY(ID,ISPREBUY) values(882050021,'N')");
                // The budget has no frozen remain (0).
                Exec("insert into RATE_BUDGETACCOUNT(ID,FROZENREMAIN) values(882050022,0)");
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "Pur_BuyApplyL", values).GetIdValue());
                // A pre-bought line on a budget with nothing frozen marks the application Y.
                Assert.Equal("Y", Scalar("select ISPREBUY from PUR_BUYAPPLY where ID=882050021"));

                // 改为非预采购：修改后触发器还原
                NameValueCollection change = new NameValueCollection();
                change.Add("ID", id.ToString());
                change.Add("IsPreBuy", "N");
                // Updating the line to non-pre-bought clears the application back to N.
                Meta.UpdateSingle(admin, "Pur_BuyApplyL", change);
                Assert.Equal("N", Scalar("select ISPREBUY from PUR_BUYAPPLY where ID=882050021"));

                // 申请另有一行预采购明细时，再保存一行非预采购明细，申请仍为预采购
                Exec("insert into PUR_BUYAPPLYL(ID,SHEETPOINTER_XID,BUDGETID,ISPREBUY) values(882050023,882050021,882050022,'Y')");
                // The indexer replaces the earlier value, so the next save is for a non-pre-bought
                // line.
                values["IsPreBuy"] = "N";
                Meta.CreateSingle(admin, "Pur_BuyApplyL", values);
                // The save still sees the other pre-bought line, so the application stays Y.
                Assert.Equal("Y", Scalar("select ISPREBUY from PUR_BUYAPPLY where ID=882050021"));
            }
            finally
            {
                // All lines of the application go first.
                Exec("delete from PUR_BUYAPPLYL where SHEETPOINTER_XID=882050021");
                Exec("delete from RATE_BUDGETACCOUNT where ID=882050022");
                Exec("delete from PUR_BUYAPPLY where ID=882050021");
            }
        }

        [Fact]
        public void TopicFundArrivalSavedThroughItsCardMarksItsSplitLineSplitAndFreesItOnDelete()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // The arrival points at split ledger row 882050031 and has the 财政资金 nature.
            values.Add("SPLITCODE_XID", "882050031");
            values.Add("FundNature", "财政资金");
            try
            {
                // 到账拆分台账行 882050031 未分解；课题资金到账及分解经卡片保存：新增后触发器标为已分解，删除前还原
                Exec("insert into RATE_BUDGETSPLITACCOUNT(ID,ISSPLIT) values(882050031,'N')");
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "Rate_BudgetTopicWBDZ", values).GetIdValue());
                // Saving the arrival marks the ledger row split.
                Assert.Equal("Y", Scalar("select ISSPLIT from RATE_BUDGETSPLITACCOUNT where ID=882050031"));
                Assert.Equal(1, Meta.Delete(admin, "Rate_BudgetTopicWBDZ", new[] { id }));
                // Deleting it frees the row again (N).
                Assert.Equal("N", Scalar("select ISSPLIT from RATE_BUDGETSPLITACCOUNT where ID=882050031"));
            }
            finally
            {
                // Arrivals are removed by the ledger row they point at.
                Exec("delete from RATE_BUDGETTOPICWBDZ where SPLITCODE_XID=882050031");
                Exec("delete from RATE_BUDGETSPLITACCOUNT where ID=882050031");
            }
        }

        [Fact]
        public void ContractChangeSavedThroughItsCardKeepsItsSupplierUpToDate()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            // A supplier name that is not registered yet, with a contact and a bank number.
            values.Add("OppositeComName", "EJ变更供应商");
            values.Add("OppositeMan", "李四");
            values.Add("OppositeComBankNo", "6222002");
            try
            {
                // 合同变更经卡片保存：新增后触发器为未登记的对方单位建档，修改后按变更的联系人更新
                decimal id = decimal.Parse(Meta.CreateSingle(admin, "C_ContractAlter", values).GetIdValue());
                // The insert trigger registered the supplier with the contact and bank number from
                // the change.
                Assert.Equal("6222002", Scalar("select BANKNO from PUR_GOVESUPPLIER where NAME='EJ变更供应商' and OPPOSITEMAN='李四'"));
                NameValueCollection change = new NameValueCollection();
                change.Add("ID", id.ToString());
                change.Add("OppositeMan", "王五");
                // The update carries only the new contact.
                Meta.UpdateSingle(admin, "C_ContractAlter", change);
                // The supplier's contact follows the change.
                Assert.Equal("王五", Scalar("select OPPOSITEMAN from PUR_GOVESUPPLIER where NAME='EJ变更供应商'"));
            }
            finally
            {
                // Supplier, supplier code sequence and changes are all removed by name.
                Exec("delete from PUR_GOVESUPPLIER where NAME='EJ变更供应商'");
                Exec("delete from AD_SEQUENCE where NAME='PUR_GOVESUPPLIER_CODES'");
                Exec("delete from C_CONTRACTALTER where OPPOSITECOMNAME='EJ变更供应商'");
            }
        }

        [Fact]
        public void PurchaseApplicationUpdatedThroughItsCardIsPreBoughtOnlyWhileAPreBoughtLineHasNoFrozenRemain()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            NameValueCollection change = new NameValueCollection();
            change.Add("ID", "882060001");
            // The update changes only Name; the pre-buy flag is recomputed from the lines on every
            // save.
            change.Add("Name", "EJ预采购");
            try
            {
                // 采购申请的预采购明细指向已无冻结余额的预算：修改后触发器把申请标为预采购；预算仍有冻结余额时还原
                Exec("insert into PUR_BUYAPPLY(ID,ISPREBUY) values(882060001,'N')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,FROZENREMAIN) values(882060002,0)");
                Exec("insert into PUR_BUYAPPLYL(ID,SHEETPOINTER_XID,BUDGETID,ISPREBUY) values(882060003,882060001,882060002,'Y')");
                // The line is pre-bought and its budget has 0 frozen, so the application is marked
                // Y.
                Meta.UpdateSingle(admin, "Pur_BuyApply", change);
                Assert.Equal("Y", Scalar("select ISPREBUY from PUR_BUYAPPLY where ID=882060001"));
                // Once the budget has 100 frozen, the same save clears the flag to N.
                Exec("update RATE_BUDGETACCOUNT set FROZENREMAIN=100 where ID=882060002");
                Meta.UpdateSingle(admin, "Pur_BuyApply", change);
                Assert.Equal("N", Scalar("select ISPREBUY from PUR_BUYAPPLY where ID=882060001"));
            }
            finally
            {
                // Line, budget and application are removed in that order.
                Exec("delete from PUR_BUYAPPLYL where ID=882060003");
                Exec("delete from RATE_BUDGETACCOUNT where ID=882060002");
                Exec("delete from PUR_BUYAPPLY where ID=882060001");
            }
        }

        [Fact]
        public void OtherPaymentOfAnExpenditureApplicationSubmittedThroughItsFlowFreezesTheApplicationsBudget()
        {
            TestApp.Start();
            string checkDoc = null;
            try
            {
                // 其他付款按“其他支出类”(QTZC)扣减：事前申请的付款冻结其支出申请的预算(按总额控制 1000)，金额取支出申请的申请金额 300
                Exec("insert into RATE_BUDGETTYPE(ID,NAME) values(883200001,'按总额控制')");
                // Total-control budget with 1000 available.
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,BUDGETYPE_XID,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN) values(883200002,'EJ-FK-1',883200001,0,1000,0,1000)");
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(883200003,'其他付款','其他付款')");
                Exec("insert into D_PARAMETER_LINE(ID,VALUECODE,VALUENAME) values(883200004,'QTZC','其他支出类')");
                // 其他付款 is configured with category QTZC.
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID,CATEGORY_XID) values(883200005,883200003,883200004)");
                Exec("insert into FUND_EXPENDAPPLY(ID,BUDGET_XID,APPLYAMOUNT) values(883200006,883200002,300)");
                // The payment is a pre-application payment (ISSJSQ Y) for 250, pointing at the
                // expenditure application for 300.
                Exec("insert into RATE_OTHERCOSTS(ID,BILLCODE,ISSJSQ,APPLYCODE_XID,PAYMENTAMOUNT) values(883200007,'EJ-FK-D1','Y',883200006,250)");

                // Submitting the payment runs 预算申请扣减 from the start node.
                checkDoc = SubmitThroughFlow(883200010m, "其他付款", "预算申请扣减", "883200007");
                Assert.Equal("EJ-FK-D1", Scalar("select BILLCODE from ZS_EXT_DOCDATA where CHECKDOCID=" + checkDoc));
                // 300 is frozen, not the 250 paid: 1000 - 300 = 700.
                Assert.Equal(700m, Convert.ToDecimal(Scalar("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=883200002")));
                // The ledger row is under the payment's own id and doc type, with the
                // application's 300.
                Assert.Equal(300m, Convert.ToDecimal(Scalar("select AMOUNT from RATE_BUDGETACCOUNTL where DOCID=883200007 and DOCTYPE='其他付款' and OPCATEGORY='申请' and ISCANCEL='N'")));
            }
            finally
            {
                // The flow goes first, then the ledger and the rows the test inserted.
                DeleteFlow(883200010m, checkDoc);
                Exec("delete from RATE_BUDGETACCOUNTL where BUDGETID=883200002");
                Exec("delete from RATE_OTHERCOSTS where ID=883200007");
                Exec("delete from FUND_EXPENDAPPLY where ID=883200006");
                Exec("delete from C_BUDGETCONFIG where ID=883200005");
                Exec("delete from D_PARAMETER_LINE where ID=883200004");
                Exec("delete from AD_MENUTREE where ID=883200003");
                Exec("delete from RATE_BUDGETACCOUNT where ID=883200002");
                Exec("delete from RATE_BUDGETTYPE where ID=883200001");
            }
        }

        // 单据类型的一条流程(编号 flow，节点 flow+1、+2，流转 flow+3)：提交时执行 procedure，admin 按单据类型提交单据，返回审批单号
        private static string SubmitThroughFlow(decimal flow, string docType, string procedure, string documentId)
        {
            // The workflow belongs to organisation 100000001 and is active, not a sub-flow, and in
            // use. Its doc type name is what `CreateWorkFlow` looks up.
            Exec("insert into AD_WORKFLOW(ID,CODE,NAME,DOCTYPENAME,ISACTIVE,ISSUBWORKFLOW,NOTUSING,ORGANIZATION_XID) values(" + flow + ",'EJ" + flow + "','" + docType + "流程','" + docType + "','Y','N','N',100000001)");
            // The Start node carries the procedure name, so submitting runs the executive there.
            // The End node has none.
            Exec("insert into AD_NODE(ID,SHEETPOINTER_XID,NODECODE,NODENAME,NODETYPE,TICKETQTY,GROUPINDEX,PROCEDURENAME) values(" + (flow + 1) + "," + flow + ",'N1','提交','Start',0,1,'" + procedure + "'),(" + (flow + 2) + "," + flow + ",'N2','结束','End',0,1,null)");
            // A single condition leads from the start node to the end node.
            Exec("insert into AD_CONDITION(ID,SHEETPOINTER_XID,NODEFROM_XID,NODETO_XID) values(" + (flow + 3) + "," + flow + "," + (flow + 1) + "," + (flow + 2) + ")");
            PanSession admin = Admin();
            // admin submits the document as itself, by doc type and id. The returned text is the
            // check doc id, which tests use to look up ZS_EXT_DOCDATA.
            return ServiceObjectFactory.GetWorkFlowService().CreateWorkFlow(admin, admin.UserID, docType, documentId, true);
        }

        private static void DeleteFlow(decimal flow, string checkDoc)
        {
            // The check doc made by the submission is deleted before the flow definition it points
            // at. Then the condition, the nodes and the workflow follow.
            DeleteCheckDoc(checkDoc);
            Exec("delete from AD_CONDITION where SHEETPOINTER_XID=" + flow);
            Exec("delete from AD_NODE where SHEETPOINTER_XID=" + flow);
            Exec("delete from AD_WORKFLOW where ID=" + flow);
        }
    }
}
