using System;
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
    /// <summary>扩展部件测试用的数据访问层对象，连接串取 TestDb（程序中取 connectionStrings["PanSchema"]）；顶层类，容器才为它生成配置代理</summary>
    [Configuration]
    public class ExtDalConfiguration : DalConfiguration
    {
        [ObjectDef]
        public override IDbProvider DbProvider()
        {
            DbProvider provider = new DbProvider(typeof(OracleConnection), typeof(OracleCommand), typeof(OracleParameter), typeof(OracleDataAdapter), null, ":", false);
            provider.ConnectionString = TestDb.ConnectionString;
            AdoDbProviderImpl adoDbProvider = new AdoDbProviderImpl();
            adoDbProvider.dBProvider = provider;
            PanNpgsqlDriver.DbProvider = adoDbProvider;
            return adoDbProvider;
        }
    }

    /// <summary>
    /// 扩展部件(008 PanSchema.Extensions)：服务函数插件经插件调度运行、卡片触发器经数据访问层触发；需数据库(TestDb)
    /// </summary>
    public class ExtensionsTests
    {
        private static readonly object Sync = new object();
        private static bool joined;

        /// <summary>
        /// 像程序启动那样接入扩展部件：PlugInConfiguration 登记插件对象，CardTargetPostProcessor 从 bin/PanSchema.Extensions.dll
        /// 登记卡片触发器，再像 PanSchemaHttpModule 那样登记插件函数与触发时机
        /// </summary>
        internal static void JoinExtensions()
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
                if (existing == null || !ctx.ContainsObject("DomainDao"))
                {
                    if (existing == null) ctx.Register(typeof(ServiceConfiguration));
                    ctx.Register(typeof(ExtDalConfiguration));
                    ctx.Refresh();
                    if (existing == null) ContextRegistry.RegisterContext(ctx);
                }
                // PlugInConfiguration 的对象：名称、作用域取其 [ObjectDef] 方法（方法体只是 new 对象）
                foreach (MethodInfo m in typeof(PlugInConfiguration).GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!m.IsDefined(typeof(ObjectDefAttribute), true)) continue;
                    ScopeAttribute scope = m.GetCustomAttribute<ScopeAttribute>(true);
                    ctx.RegisterObjectDefinition(m.Name, new RootObjectDefinition(m.ReturnType, scope == null || scope.ObjectScope == ObjectScope.Singleton));
                }
                new CardTargetPostProcessor().PostProcessObjectDefinitionRegistry(ctx);
                if (PanEnvironment.GetObjectDef == null)
                {
                    PanEnvironment.GetObjectDef = ServiceObjectFactory.GetObject;
                }
                // 像 PanSchemaHttpModule 那样登记插件函数与触发器的触发时机
                foreach (Type type in typeof(PlugInConfiguration).Assembly.GetTypes())
                {
                    if (Attribute.IsDefined(type, typeof(PanPluginClassAttr)) && ctx.ContainsObject(type.Name)) ExternalFunctionInit.initPlugInFunction(type);
                    if (Attribute.IsDefined(type, typeof(ValteRenClassAttribute))) ExternalFunctionInit.initCardTarggerFunction(type);
                }
                MetadataTests.LoadSample();
                AddMetadata(PanCardStructure.PanCardElements, CardXml);
                PanCardStructure.ClearElementDictionary();
                AddMetadata(PanRoleStructure.PanRoleElements, RoleXml);
                joined = true;
            }
        }

        /// <summary>
        /// 测试用的卡片(新增实体时数据访问层按卡片取编号字段；预算插件按单据类型取主表、读单据预算申请记录)，加在示例元数据之上
        /// </summary>
        private const string CardXml = @"<PanCards>
  <PanCard ID=""C_EXT_BBTZ"" BelongTo=""Card"" Name=""BEFORE_BORROWMONEYTZ"" Description=""借款申请台账"" IdField=""F_C_EXT_BBTZ_ID""><CardFields><ID>F_C_EXT_BBTZ_ID</ID></CardFields></PanCard>
  <PanCardField ID=""F_C_EXT_BBTZ_ID"" BelongTo=""Card"" ParentID=""C_EXT_BBTZ"" Name=""ID"" Description=""编号"" Type=""LongInteger"" IsRecordId=""true"" />
  <PanCard ID=""C_EXT_FEA"" BelongTo=""Card"" Name=""Fund_ExpendApply"" Description=""支出申请"" IdField=""F_C_EXT_FEA_ID""><CardFields><ID>F_C_EXT_FEA_ID</ID></CardFields></PanCard>
  <PanCardField ID=""F_C_EXT_FEA_ID"" BelongTo=""Card"" ParentID=""C_EXT_FEA"" Name=""ID"" Description=""编号"" Type=""LongInteger"" IsRecordId=""true"" />
  <PanSheets ID=""S_EXT_FEA"" BelongTo=""Card"" Name=""支出申请单""><PartSheets><ID>P_EXT_FEA</ID></PartSheets></PanSheets>
  <PanPartSheets ID=""P_EXT_FEA"" BelongTo=""Card"" ParentID=""S_EXT_FEA"" Name=""支出申请"" Card=""C_EXT_FEA"" />
  <PanCard ID=""C_EXT_RDBA"" BelongTo=""Card"" Name=""Rate_DocBudgetApply"" Description=""单据预算申请"" IdField=""F_C_EXT_RDBA_ID"" Select=""SEL_EXT_RDBA""><CardFields><ID>F_C_EXT_RDBA_ID</ID></CardFields></PanCard>
  <PanCardField ID=""F_C_EXT_RDBA_ID"" BelongTo=""Card"" ParentID=""C_EXT_RDBA"" Name=""ID"" Description=""编号"" Type=""LongInteger"" IsRecordId=""true"" />
  <PanSelect ID=""SEL_EXT_RDBA"" BelongTo=""Card"" Filter=""FLT_EXT_RDBA""><SelectField><Field>Rate_DocBudgetApply.ID as ID</Field><Field>Rate_DocBudgetApply.ApplyAmount as ApplyAmount</Field><Field>Rate_DocBudgetApply.BudgetAmount as BudgetAmount</Field><Field>Rate_DocBudgetApply.BudgetID_xID as BudgetID_xID</Field><Field>Rate_DocBudgetApply.BudgetOrgID_xID as BudgetOrgID_xID</Field><Field>Rate_DocBudgetApply.CheckDocID as CheckDocID</Field><Field>Rate_DocBudgetApply.DetailDocID as DetailDocID</Field><Field>Rate_DocBudgetApply.DetailDocTableName as DetailDocTableName</Field><Field>Rate_DocBudgetApply.FrozenAmount as FrozenAmount</Field><Field>Rate_DocBudgetApply.FrozenRemain as FrozenRemain</Field><Field>Rate_DocBudgetApply.IsApplyApprovalled as IsApplyApprovalled</Field><Field>Rate_DocBudgetApply.IsDeductedFrozen as IsDeductedFrozen</Field><Field>Rate_DocBudgetApply.IsPaidAll as IsPaidAll</Field><Field>Rate_DocBudgetApply.IsPriorApply as IsPriorApply</Field><Field>Rate_DocBudgetApply.IsUsedAmount as IsUsedAmount</Field><Field>Rate_DocBudgetApply.IsUsedRemain as IsUsedRemain</Field><Field>Rate_DocBudgetApply.MainDocID as MainDocID</Field><Field>Rate_DocBudgetApply.MainDocTableName as MainDocTableName</Field><Field>Rate_DocBudgetApply.PaidAmount as PaidAmount</Field><Field>Rate_DocBudgetApply.PaidRemainAmount as PaidRemainAmount</Field></SelectField></PanSelect>
  <PanFilter ID=""FLT_EXT_RDBA"" BelongTo=""Card""><FromTables><Table>Rate_DocBudgetApply</Table></FromTables></PanFilter>
  <PanCard ID=""C_EXT_RDBAA"" BelongTo=""Card"" Name=""Rate_DocBudgetApplyAccount"" Description=""预算申请台账"" IdField=""F_C_EXT_RDBAA_ID""><CardFields><ID>F_C_EXT_RDBAA_ID</ID></CardFields></PanCard>
  <PanCardField ID=""F_C_EXT_RDBAA_ID"" BelongTo=""Card"" ParentID=""C_EXT_RDBAA"" Name=""ID"" Description=""编号"" Type=""LongInteger"" IsRecordId=""true"" />
  <PanCard ID=""C_EXT_RBAL"" BelongTo=""Card"" Name=""Rate_BudgetAccountL"" Description=""预算执行台账"" IdField=""F_C_EXT_RBAL_ID""><CardFields><ID>F_C_EXT_RBAL_ID</ID></CardFields></PanCard>
  <PanCardField ID=""F_C_EXT_RBAL_ID"" BelongTo=""Card"" ParentID=""C_EXT_RBAL"" Name=""ID"" Description=""编号"" Type=""LongInteger"" IsRecordId=""true"" />
  <PanCard ID=""C_EXT_CSA"" BelongTo=""Card"" Name=""C_ContractSettleApply"" Description=""合同履约"" IdField=""F_C_EXT_CSA_ID"" Select=""SEL_EXT_CSA""><CardFields><ID>F_C_EXT_CSA_ID</ID></CardFields></PanCard>
  <PanCardField ID=""F_C_EXT_CSA_ID"" BelongTo=""Card"" ParentID=""C_EXT_CSA"" Name=""ID"" Description=""编号"" Type=""LongInteger"" IsRecordId=""true"" />
  <PanSelect ID=""SEL_EXT_CSA"" BelongTo=""Card"" Filter=""FLT_EXT_CSA""><SelectField><Field>C_ContractSettleApply.ID as ID</Field><Field>C_ContractSettleApply.ContractCode_xID as ContractCode_xID</Field></SelectField></PanSelect>
  <PanFilter ID=""FLT_EXT_CSA"" BelongTo=""Card""><FromTables><Table>C_ContractSettleApply</Table></FromTables></PanFilter>
</PanCards>";

        private const string RoleXml = @"<PanRoles><PanReceiptType ID=""R_EXT_FEA"" BelongTo=""Role"" Name=""测试支出申请"" Sheet=""S_EXT_FEA"" /></PanRoles>";

        private static void AddMetadata(System.Collections.Hashtable elements, string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            PanBaseData.GenerateSerializers(doc.DocumentElement.ChildNodes);
            foreach (XmlNode child in doc.DocumentElement.ChildNodes)
            {
                object element = PanBaseData.GetSerializer("SelvaNo.Base." + child.Name).Deserialize(new XmlTextReader(child.OuterXml, XmlNodeType.Element, null));
                elements[((PanElementInterface)element).ID] = element;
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

        [Fact]
        public void BudgetApplicationFreezesTheBudgetAndIsRefusedAboveItsRemain()
        {
            JoinExtensions();
            string message;
            try
            {
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880000201,'测试支出申请','测试支出申请')");
                Exec("insert into C_BUDGETCONFIG(ID,CODE_XID) values(880000202,880000201)");
                Exec("insert into D_FINANCECOSTSITEML(ID,FCOSTSITEMLN) values(880000208,'测试项目')");
                Exec("insert into D_FINANCEACCOUNT(ID,NAME) values(880000209,'测试资金')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,FCOSTSITEML_XID,FINANCEACCOUNT_XID,BUDGETAMOUNT,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN)"
                    + " values(880000203,'EXT-0001',880000208,880000209,1000,0,1000,0,1000)");
                foreach (string apply in new[] { "880000204,300,880000205", "880000206,800,880000207" })
                {
                    Exec("insert into RATE_DOCBUDGETAPPLY(ID,APPLYAMOUNT,MAINDOCID,BUDGETAMOUNT,BUDGETID_XID,FROZENAMOUNT,FROZENREMAIN,ISUSEDAMOUNT,ISUSEDREMAIN,PAIDAMOUNT,PAIDREMAINAMOUNT,"
                        + "MAINDOCTABLENAME,ISAPPLYAPPROVALLED,ISDEDUCTEDFROZEN,ISPAIDALL,ISPRIORAPPLY) values(" + apply + ",1000,880000203,0,0,0,0,0,0,'Fund_ExpendApply','N','N','N','N')");
                }

                Assert.True(Run("预算申请扣减2", "Fund_ExpendApply", 880000205m, "测试支出申请", out message), message);
                DataTable budget = Query("select FROZENAMOUNT,FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880000203");
                Assert.Equal(300m, Convert.ToDecimal(budget.Rows[0]["FROZENAMOUNT"]));
                Assert.Equal(700m, Convert.ToDecimal(budget.Rows[0]["FROZENREMAIN"]));
                Assert.Equal(1, Query("select ID from RATE_DOCBUDGETAPPLYACCOUNT where DOCBUDGETAPPLYID_XID=880000204 and ISCANCELLED='N'").Rows.Count);
                Assert.Equal(300m, Convert.ToDecimal(Query("select AMOUNT from RATE_BUDGETACCOUNTL where DOCID=880000205 and OPCATEGORY='申请'").Rows[0][0]));

                Exception refused = Assert.ThrowsAny<Exception>(() => Run("预算申请扣减2", "Fund_ExpendApply", 880000207m, "测试支出申请", out message));
                Assert.Contains("已超出当前可用余额【700】", refused.Message);
                Assert.Equal(700m, Convert.ToDecimal(Query("select FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880000203").Rows[0][0]));
            }
            finally
            {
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
            JoinExtensions();
            string message;
            try
            {
                Exec("insert into C_CONTRACTAPPROVAL(ID,BILLCODE) values(880000301,'HT-EXT-1')");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID,ISEND) values(880000302,880000301,'N')");
                Exec("insert into RATE_BUDGETACCOUNT(ID,BUDGETCODE,FROZENAMOUNT,FROZENREMAIN) values(880000303,'EXT-0002',500,500)");
                Exec("insert into RATE_DOCBUDGETAPPLY(ID,MAINDOCID,MAINDOCTABLENAME,BUDGETID_XID,PAIDREMAINAMOUNT) values(880000304,880000301,'C_CONTRACTAPPROVAL',880000303,200)");
                Exec("insert into RATE_BUDGETACCOUNTL(ID,OPCATEGORY,DOCTYPE,DOCID,BUDGETID,ISCANCEL,INVALID) values(880000305,'申请','合同审批',880000301,880000303,'N','N')");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID) values(880000306,880000302)");

                Assert.True(Run("合同终结", "C_ContractSettleApply", 880000306m, "合同终结", out message), message);
                Assert.Equal("Y", Query("select ISEND from C_CONTRACTACCOUNT where ID=880000302").Rows[0][0].ToString());
                DataTable budget = Query("select FROZENAMOUNT,FROZENREMAIN from RATE_BUDGETACCOUNT where ID=880000303");
                Assert.Equal(300m, Convert.ToDecimal(budget.Rows[0]["FROZENAMOUNT"]));
                Assert.Equal(700m, Convert.ToDecimal(budget.Rows[0]["FROZENREMAIN"]));
                Assert.Equal("合同终结返还剩余未付金额200元", Query("select NOTES from RATE_BUDGETACCOUNTL where ID=880000305").Rows[0][0].ToString());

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

        [Fact]
        public void SecondUnprocessedOrgManagementDocumentIsRefusedBeforeInsert()
        {
            JoinExtensions();
            try
            {
                AD_ORGMANAGE document = new AD_ORGMANAGE();
                document.OrgID = 880000031m;
                document.Name = "测试科室";
                bool flag = false;
                string message = "";
                ServiceObjectFactory.GetpanService().RunCardTrigger(Session(), "BeforeInsert", "AD_OrgManage", -1m, document, ref flag, ref message);
                Assert.True(flag, message);

                Exec("insert into AD_ORGMANAGE(ID,ORGID,NAME,HASDO) values(880000030,880000031,'测试科室','N')");
                ServiceObjectFactory.GetpanService().RunCardTrigger(Session(), "BeforeInsert", "AD_OrgManage", -1m, document, ref flag, ref message);
                Assert.False(flag);
                Assert.Equal("已存在名称为:测试科室 的未处理数据，无法再次添加。", message);
            }
            finally
            {
                Exec("delete from AD_ORGMANAGE where ID=880000030");
            }
        }

        [Fact]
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
