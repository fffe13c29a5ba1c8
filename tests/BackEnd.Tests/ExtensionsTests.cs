using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using AlveLix;
using Oracle.ManagedDataAccess.Client;
using PanSchema.DomainObject;
using PanServerExternalFunction;
using SelvaNo;
using SelvaNo.Base;
using Spring.Context;
using Spring.Context.Attributes;
using Spring.Context.Support;
using Spring.Data.Common;
using Spring.Objects.Factory.Support;
using VelnoNor.Attributes;
using VelnoNor.Context;
using VelnoNor.DAL;
using VelnoNor.Extensions.PlugIn;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 扩展部件(008 PanSchema.Extensions)：服务函数插件经插件调度运行、卡片触发器经数据访问层触发；需数据库
    /// </summary>
    public class ExtensionsTests
    {
        private static PanSession Session()
        {
            // This is a fixed admin session stamped with the current time. Every helper builds a
            // fresh one per call.
            return new PanSession("admin", "100000001", "管理员", "admin", "100000001", "系统管理员", "127.0.0.1", DateTime.Now);
        }

        private static void Exec(string sql)
        {
            ServiceObjectFactory.GetMetaService().DomainDao.exec_sql(Session(), sql);
        }

        private static DataTable Query(string sql)
        {
            // Reads go through the server-function DB helper, which needs a session set before
            // use. Writes go through the meta service DAO instead.
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = Session();
            return run.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// Returns the flag set by RunServerFunction. The out message is used as the assert text on
        /// failure. Refusals surface as exceptions, not as a false flag.
        /// </summary>
        private static bool Run(string plugInName, string cardName, decimal recordId, string docType, out string message)
        {
            object[] paramObjects = new object[0];
            bool flag = false;
            message = "";
            ServiceObjectFactory.GetpanService().RunServerFunction(Session(), plugInName, cardName, null, recordId, null, docType, -1m, null,
                ref paramObjects, ref flag, ref message);
            return flag;
        }

        [Fact]
        public void BudgetApplicationFreezesTheBudgetAndIsRefusedAboveItsRemain()
        {
            TestApp.Start();
            string message;
            try
            {
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880000201,'支出申请','支出申请')");
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID) values(880000202,880000201)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLN) values(880000208,'测试项目')");
                Exec("insert into D_FINANCEACCOUNT(ID,NAME) values(880000209,'测试资金')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,FCOSTSITEML_XID,FINANCEACCOUNT_XID,BUDGETAMOUNT,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN)"
                    + " values(880000203,'EXT-0001',880000208,880000209,1000,0,1000,0,1000)");
                // Both applications hang off budget 880000203, so the second one sees what the
                // first one froze.
                foreach (string apply in new[] { "880000204,300,880000205", "880000206,800,880000207" })
                {
                    Exec("insert into RATE_DOCBUDGETAPPLY(ID,APPLYAMOUNT,MAINDOCID,BUDGETAMOUNT,BUDGETID_XID,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN,PAIDAMOUNT,PAIDREMAINAMOUNT,"
                        + "MAINDOCTABLENAME,ISAPPLYAPPROVALLED,ISDEDUCTEDFROZEN,ISPAIDALL,ISPRIORAPPLY) values(" + apply + ",1000,880000203,0,0,0,0,0,0,'Fund_ExpendApply','N','N','N','N')");
                }

                // The run is keyed by the main document ID (880000205), not the apply row ID. Each
                // apply tuple is (ID, APPLYAMOUNT, MAINDOCID). Freezing 300 of the 1000 budget
                // should leave FROZENAMOUNT 300 and FROZENREMAIN 700.
                Assert.True(Run("预算申请扣减2", "Fund_ExpendApply", 880000205m, "支出申请", out message), message);
                DataTable budget = Query("select FROZENAMOUNT,FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880000203");
                Assert.Equal(300m, Convert.ToDecimal(budget.Rows[0]["FROZENAMOUNT"]));
                Assert.Equal(700m, Convert.ToDecimal(budget.Rows[0]["FROZENREMAIN"]));
                Assert.Equal(1, Query("select ID from RATE_DOCBUDGETAPPLYACCOUNT where DOCBUDGETAPPLYID_XID=880000204 and ISCANCELLED='N'").Rows.Count);
                Assert.Equal(300m, Convert.ToDecimal(Query("select AMOUNT from RATE_BUDGETACCOUNTL where DOCID=880000205 and OPCATEGORY='申请'").Rows[0][0]));

                Exception refused = Assert.ThrowsAny<Exception>(() => Run("预算申请扣减2", "Fund_ExpendApply", 880000207m, "支出申请", out message));
                Assert.Contains("已超出当前可用余额【700】", refused.Message);
                Assert.Equal(700m, Convert.ToDecimal(Query("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880000203").Rows[0][0]));
            }
            finally
            {
                // Rows are deleted in the reverse order of their creation, with rows that refer to
                // others going first. This runs even after a failed assert, so a rerun starts from
                // the same state.
                Exec("delete from RATE_BUDGETACCOUNTL where DOCID in (880000205,880000207)");
                Exec("delete from RATE_DOCBUDGETAPPLYACCOUNT where DOCBUDGETAPPLYID_XID in (880000204,880000206)");
                Exec("delete from RATE_DOCBUDGETAPPLY where ID in (880000204,880000206)");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880000203");
                Exec("delete from D_FINANCEACCOUNT where ID=880000209");
                Exec("delete from D_FINANCECOSTSITEML where ID=880000208");
                Exec("delete from C_BUDGETCONFIG where ID=880000202");
                Exec("delete from AD_MENUTREE where ID=880000201");
            }
        }

        [Fact]
        public void ContractEndMarksTheLedgerEndedAndReturnsTheUnpaidBudget()
        {
            TestApp.Start();
            string message;
            try
            {
                Exec("insert into C_CONTRACTAPPROVAL(ID,BILLCODE) values(880000301,'HT-EXT-1')");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID,ISEND) values(880000302,880000301,'N')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,FROZENAMOUNT,FROZENREMAIN) values(880000303,'EXT-0002',500,500)");
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,MAINDOCID,MAINDOCTABLENAME,BUDGETID_XID,PAIDREMAINAMOUNT) values(880000304,880000301,'C_CONTRACTAPPROVAL',880000303,200)");
                Exec("insert into RATE_BUDGETACCOUNTL(ID,OPCATEGORY,DOCTYPE,DOCID,BUDGETID,ISCANCEL,INVALID) values(880000305,'申请','合同审批',880000301,880000303,'N','N')");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID) values(880000306,880000302)");

                // Ending the contract returns the unpaid 200 to the budget. FROZENAMOUNT goes from
                // 500 to 300 and FROZENREMAIN from 500 to 700. The contract ledger's ISEND becomes
                // Y.
                Assert.True(Run("合同终结", "C_ContractSettleApply", 880000306m, "合同终结", out message), message);
                Assert.Equal("Y", Query("select ISEND from C_CONTRACTACCOUNT where ID=880000302").Rows[0][0].ToString());
                DataTable budget = Query("select FROZENAMOUNT,FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880000303");
                Assert.Equal(300m, Convert.ToDecimal(budget.Rows[0]["FROZENAMOUNT"]));
                Assert.Equal(700m, Convert.ToDecimal(budget.Rows[0]["FROZENREMAIN"]));
                Assert.Equal("合同终结返还剩余未付金额200元", Query("select NOTES from RATE_BUDGETACCOUNTL where ID=880000305").Rows[0][0].ToString());

                // Running again on the same settle application must be refused, because the ledger
                // is already marked ended.
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("合同终结", "C_ContractSettleApply", 880000306m, "合同终结", out message));
                Assert.Contains("该合同已被终结!", refused.Message);
            }
            finally
            {
                Exec("delete from C_CONTRACTSETTLEAPPLY where ID=880000306");
                Exec("delete from RATE_BUDGETACCOUNTL where ID=880000305");
                Exec("delete from RATE_DOCBUDGETAPPLY where ID=880000304");
                Exec("delete from RATE_BUDGETACCOUNT where ID=880000303");
                Exec("delete from C_CONTRACTACCOUNT where ID=880000302");
                Exec("delete from C_CONTRACTAPPROVAL where ID=880000301");
            }
        }

        [Fact]
        public void BorrowingLedgerIsWrittenAndRepaymentsMayNotExceedTheLoan()
        {
            TestApp.Start();
            string message;
            try
            {
                Exec("insert into BEFORE_BORROWMONEY(ID,APPLYAMOUNT) values(880000001,1000)");
                Assert.True(Run("写入借款申请台账", "BEFORE_BORROWMONEY", 880000001m, "借款申请", out message), message);
                DataTable ledger = Query("select ID,ISREPAYMENT,REPAYMENTAMOUNT from BEFORE_BORROWMONEYTZ where BORROWDOCID_XID=880000001");
                Assert.Equal(1, ledger.Rows.Count);
                Assert.Equal("N", ledger.Rows[0]["ISREPAYMENT"].ToString());
                // The plugin assigns the ledger ID itself, so it is read back here for the
                // repayment rows to reference.
                string ledgerId = ledger.Rows[0]["ID"].ToString();

                Exec("insert into AFTER_BORROWMONEY(ID,BORROWDOCID_XID,PAYMENTAMOUNT) values(880000002," + ledgerId + ",600)");
                Assert.True(Run("更新借款申请台账", "AFTER_BORROWMONEY", 880000002m, "还款申请", out message), message);
                ledger = Query("select ISREPAYMENT,REPAYMENTAMOUNT from BEFORE_BORROWMONEYTZ where ID=" + ledgerId);
                Assert.Equal(600m, Convert.ToDecimal(ledger.Rows[0]["REPAYMENTAMOUNT"]));
                // A 600 repayment against a 1000 loan is partial, so ISREPAYMENT stays N.
                Assert.Equal("N", ledger.Rows[0]["ISREPAYMENT"].ToString());

                Exec("insert into AFTER_BORROWMONEY(ID,BORROWDOCID_XID,PAYMENTAMOUNT) values(880000003," + ledgerId + ",500)");
                // Only 400 remains unpaid (1000 - 600), so a further 500 must be refused.
                // REPAYMENTAMOUNT must stay at 600.
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("更新借款申请台账", "AFTER_BORROWMONEY", 880000003m, "还款申请", out message));
                Assert.Contains("已超出该笔借款的未还金额", refused.Message);
                Assert.Equal(600m, Convert.ToDecimal(Query("select REPAYMENTAMOUNT from BEFORE_BORROWMONEYTZ where ID=" + ledgerId).Rows[0][0]));
            }
            finally
            {
                Exec("delete from BEFORE_BORROWMONEYTZ where BORROWDOCID_XID=880000001");
                // The range covers both repayment rows, including the refused one, which was
                // inserted before its run.
                Exec("delete from AFTER_BORROWMONEY where ID between 880000002 and 880000003");
                Exec("delete from BEFORE_BORROWMONEY where ID=880000001");
            }
        }

        [Fact]
        public void NoticeForAllUsersIsPublishedToEveryVisibleUser()
        {
            TestApp.Start();
            NameValueCollection values = new NameValueCollection();
            values.Add("SheetPointer_xID", "880000021");
            values.Add("ToAllUser", "Y");
            values.Add("ConfirmSign", "N");
            try
            {
                // The visible users are counted before the save, since the trigger publishes one
                // row per visible user.
                int visible = Query("select ID from d_User where isvisiable='Y'").Rows.Count;
                // 发布范围为全员的通知发布行经卡片保存：新增后触发器为每个可见用户发布一行，本行改为非全员
                string id = ServiceObjectFactory.GetMetaService().CreateSingle(Session(), "AD_NoticePublish", values).GetIdValue();
                Assert.Equal(visible, Query("select ID from ad_noticePublish where sheetpointer_xid=880000021 and toalluser='N' and to_usercode_xid is not null").Rows.Count);
                // The saved row itself is rewritten to non-all-users, which keeps the count above
                // from including it.
                Assert.Equal("N", Query("select TOALLUSER from ad_noticePublish where ID=" + id).Rows[0][0].ToString());
            }
            finally
            {
                Exec("delete from ad_noticePublish where sheetpointer_xid=880000021");
            }
        }
    }
}
