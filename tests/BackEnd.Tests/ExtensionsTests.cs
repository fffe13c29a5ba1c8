using System;
using System.Data;
using System.IO;
using AlveLix;
using Oracle.ManagedDataAccess.Client;
using PanSchema.DomainObject;
using PanServerExternalFunction;
using Spring.Context;
using Spring.Context.Attributes;
using Spring.Context.Support;
using Spring.Data.Common;
using VelnoNor.Attributes;
using VelnoNor.Context;
using VelnoNor.DAL;
using VelnoNor.Extensions.PlugIn;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 扩展部件(008 PanSchema.Extensions)：服务函数插件经插件调度运行、卡片触发器经数据访问层触发；需数据库(PANSCHEMA_DB)
    /// </summary>
    public class ExtensionsTests
    {
        /// <summary>数据访问层对象，连接串取 PANSCHEMA_DB（程序中取 connectionStrings["PanSchema"]）</summary>
        [Configuration]
        public class ExtDalConfiguration : DalConfiguration
        {
            [ObjectDef]
            public override IDbProvider DbProvider()
            {
                DbProvider provider = new DbProvider(typeof(OracleConnection), typeof(OracleCommand), typeof(OracleParameter), typeof(OracleDataAdapter), null, ":", false);
                provider.ConnectionString = Environment.GetEnvironmentVariable("PANSCHEMA_DB");
                AdoDbProviderImpl adoDbProvider = new AdoDbProviderImpl();
                adoDbProvider.dBProvider = provider;
                PanNpgsqlDriver.DbProvider = adoDbProvider;
                return adoDbProvider;
            }
        }

        private static readonly object Sync = new object();
        private static bool joined;

        /// <summary>
        /// 像程序启动那样接入扩展部件：PlugInConfiguration 登记插件对象，CardTargetPostProcessor 从 bin/PanSchema.Extensions.dll
        /// 登记卡片触发器，再像 PanSchemaHttpModule 那样登记插件函数与触发时机
        /// </summary>
        private static void JoinExtensions()
        {
            lock (Sync)
            {
                if (joined)
                {
                    return;
                }
                string bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
                Directory.CreateDirectory(bin);
                File.Copy(typeof(PlugInConfiguration).Assembly.Location, Path.Combine(bin, "PanSchema.Extensions.dll"), true);

                IApplicationContext existing = null;
                try { existing = ContextRegistry.GetContext(); } catch (InvalidOperationException) { }
                CodeConfigApplicationContext ctx = existing as CodeConfigApplicationContext ?? new CodeConfigApplicationContext();
                if (existing == null)
                {
                    ctx.Register(typeof(ServiceConfiguration));
                }
                if (!ctx.ContainsObject("DomainDao"))
                {
                    ctx.Register(typeof(ExtDalConfiguration));
                }
                ctx.Register(typeof(PlugInConfiguration), typeof(CardTargetPostProcessor));
                ctx.Refresh();
                if (existing == null)
                {
                    ContextRegistry.RegisterContext(ctx);
                }
                if (PanEnvironment.GetObjectDef == null)
                {
                    PanEnvironment.GetObjectDef = ServiceObjectFactory.GetObject;
                }
                foreach (string name in ctx.GetObjectDefinitionNames())
                {
                    Type type = ctx.GetObject(name).GetType();
                    if (Attribute.IsDefined(type, typeof(PanPluginClassAttr))) ExternalFunctionInit.initPlugInFunction(type);
                    if (Attribute.IsDefined(type, typeof(ValteRenClassAttribute))) ExternalFunctionInit.initCardTarggerFunction(type);
                }
                joined = true;
            }
        }

        private static PanSession Session()
        {
            return new PanSession("admin", "100000001", "管理员", "admin", "100000001", "系统管理员", "127.0.0.1", DateTime.Now);
        }

        private static void Exec(string sql)
        {
            ServiceObjectFactory.GetMetaService().DomainDao.exec_sql(Session(), sql);
        }

        private static DataTable Query(string sql)
        {
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = Session();
            return run.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
        }

        private static bool Run(string plugInName, string cardName, decimal recordId, string docType, out string message)
        {
            object[] paramObjects = new object[0];
            bool flag = false;
            message = "";
            ServiceObjectFactory.GetpanService().RunServerFunction(Session(), plugInName, cardName, null, recordId, null, docType, -1m, null,
                ref paramObjects, ref flag, ref message);
            return flag;
        }

        [ServicesTests.DbFact]
        public void BorrowingLedgerIsWrittenAndRepaymentsMayNotExceedTheLoan()
        {
            JoinExtensions();
            string message;
            try
            {
                Exec("insert into BEFORE_BORROWMONEY(ID,APPLYAMOUNT) values(880000001,1000)");
                Assert.True(Run("写入借款申请台账", "BEFORE_BORROWMONEY", 880000001m, "借款申请", out message), message);
                DataTable ledger = Query("select ID,ISREPAYMENT,REPAYMENTAMOUNT from BEFORE_BORROWMONEYTZ where BORROWDOCID_XID=880000001");
                Assert.Equal(1, ledger.Rows.Count);
                Assert.Equal("N", ledger.Rows[0]["ISREPAYMENT"].ToString());
                string ledgerId = ledger.Rows[0]["ID"].ToString();

                Exec("insert into AFTER_BORROWMONEY(ID,BORROWDOCID_XID,PAYMENTAMOUNT) values(880000002," + ledgerId + ",600)");
                Assert.True(Run("更新借款申请台账", "AFTER_BORROWMONEY", 880000002m, "还款申请", out message), message);
                ledger = Query("select ISREPAYMENT,REPAYMENTAMOUNT from BEFORE_BORROWMONEYTZ where ID=" + ledgerId);
                Assert.Equal(600m, Convert.ToDecimal(ledger.Rows[0]["REPAYMENTAMOUNT"]));
                Assert.Equal("N", ledger.Rows[0]["ISREPAYMENT"].ToString());

                Exec("insert into AFTER_BORROWMONEY(ID,BORROWDOCID_XID,PAYMENTAMOUNT) values(880000003," + ledgerId + ",500)");
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("更新借款申请台账", "AFTER_BORROWMONEY", 880000003m, "还款申请", out message));
                Assert.Contains("已超出该笔借款的未还金额", refused.Message);
                Assert.Equal(600m, Convert.ToDecimal(Query("select REPAYMENTAMOUNT from BEFORE_BORROWMONEYTZ where ID=" + ledgerId).Rows[0][0]));
            }
            finally
            {
                Exec("delete from BEFORE_BORROWMONEYTZ where BORROWDOCID_XID=880000001");
                Exec("delete from AFTER_BORROWMONEY where ID between 880000002 and 880000003");
                Exec("delete from BEFORE_BORROWMONEY where ID=880000001");
            }
        }

        [ServicesTests.DbFact]
        public void DeletingAnEnabledServerTaskRunsItsTriggerAndSucceeds()
        {
            JoinExtensions();
            Assert.True(PanEnvironment.CardTrigger.ContainsKey("AD_ServerTaskAfterDelete"));
            try
            {
                Exec("insert into AD_SERVERTASK(ID,ENABLERUN,RUNEXPRESSION) values(880000010,'Y','合同期限预警')");
                IDomainDao dao = ServiceObjectFactory.GetMetaService().DomainDao;
                AD_SERVERTASK task = (AD_SERVERTASK)dao.get(Session(), typeof(AD_SERVERTASK), 880000010m);
                dao.deleteWithTrigger(Session(), task, new SelvaNo.Base.PanCard { Name = "AD_ServerTask" }, 880000010m, true, true);
                Assert.Equal(0, Query("select ID from AD_SERVERTASK where ID=880000010").Rows.Count);
            }
            finally
            {
                Exec("delete from AD_SERVERTASK where ID=880000010");
            }
        }

        [ServicesTests.DbFact]
        public void NoticeForAllUsersIsPublishedToEveryVisibleUser()
        {
            JoinExtensions();
            try
            {
                Exec("insert into AD_NOTICEPUBLISH(ID,SHEETPOINTER_XID,TOALLUSER,CONFIRMSIGN) values(880000020,880000021,'Y','N')");
                int visible = Query("select ID from d_User where isvisiable='Y'").Rows.Count;
                bool flag = false;
                string message = "";
                ServiceObjectFactory.GetpanService().RunCardTrigger(Session(), "AfterInsert", "AD_NoticePublish", 880000020m,
                    null, ref flag, ref message);
                Assert.True(flag, message);
                Assert.Equal(visible, Query("select ID from ad_noticePublish where sheetpointer_xid=880000021 and toalluser='N' and to_usercode_xid is not null").Rows.Count);
                Assert.Equal("N", Query("select TOALLUSER from ad_noticePublish where ID=880000020").Rows[0][0].ToString());
            }
            finally
            {
                Exec("delete from ad_noticePublish where sheetpointer_xid=880000021");
            }
        }
    }
}
