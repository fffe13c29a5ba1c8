using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using AlveLix;
using SelvaNo;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 扩展部件(008)的业务功能：经插件调度(插件名或配置的执行程序)运行、经卡片保存触发；用发布的卡片(流程申请 Rate_FlowApply、
    /// 服务器计划任务 AD_ServerTask)，另加测试用的卡片与执行程序；需数据库(TestDb)
    /// </summary>
    public class ExtensionJobTests
    {
        private static readonly object Sync = new object();
        private static bool joined;

        /// <summary>像 FlowTests 那样接入程序上下文、发布的卡片与单据类型和 008，再加上测试用的卡片与执行程序</summary>
        private static void Join()
        {
            typeof(FlowTests).GetMethod("EnsureFlow", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            lock (Sync)
            {
                if (joined)
                {
                    return;
                }
                MethodInfo add = typeof(ExtensionsTests).GetMethod("AddMetadata", BindingFlags.NonPublic | BindingFlags.Static);
                add.Invoke(null, new object[] { PanCardStructure.PanCardElements, "<PanCards>"
                    + Card("RFA", "Rate_FundAccount", "ID", "DocID", "BudgetCode", "BudgetDoctype", "IsPaid")
                    + Card("CSL", "C_ContractSettleLedger", "ID", "BillCode_xID", "ContractCode_xID")
                    + Card("CCA", "C_ContractAccount", "ID", "BillCode_xID", "IsEnd")
                    + Card("CAP", "C_ContractApproval", "ID", "ContractAmount", "IsAudit", "AuditMoney", "IsOutline")
                    // 合同履约卡片已由 ExtensionsTests 加上，这里给它的查询补上付款金额
                    + "<PanSelect ID=\"SEL_EXT_CSA\" BelongTo=\"Card\" Filter=\"FLT_EXT_CSA\"><SelectField><Field>C_ContractSettleApply.ID as ID</Field>"
                    + "<Field>C_ContractSettleApply.ContractCode_xID as ContractCode_xID</Field><Field>C_ContractSettleApply.PaymentAmount as PaymentAmount</Field></SelectField></PanSelect>"
                    + Card("RSA", "Rate_SystemAll", "ID", "Doctype_XID", "IsUse", "ExprePIM", "ExprePSM", "ExpreParam", "Statement")
                    + Card("RSAM", "Rate_SystemAllM", "ID", "Sheetpointer_xID", "NUMBERTYPE_XID", "Statement")
                    + Card("RPU", "RATE_PORTUP", "ID")
                    + Card("RPUL", "RATE_PORTUPL", "ID")
                    + "</PanCards>" });
                PanCardStructure.ClearElementDictionary();
                add.Invoke(null, new object[] { PanRoleStructure.PanRoleElements, "<PanRoles>"
                    + Executive("CSL", "合同履约台账写入", "ICSServerClass", "InsertContractSettleLedger", new string[0], new string[0])
                    + Executive("GA", "凭证推送GA", "GA_ExternalServer", "SendData2GA", new[] { "doctype", "docid" }, new[] { "responseXml" })
                    + "</PanRoles>" });
                joined = true;
            }
        }

        /// <summary>测试用卡片：编号字段、查询字段(单表)</summary>
        private static string Card(string key, string name, params string[] fields)
        {
            StringBuilder select = new StringBuilder();
            foreach (string field in fields)
            {
                select.Append("<Field>" + name + "." + field + " as " + field + "</Field>");
            }
            return "<PanCard ID=\"C_EJ_" + key + "\" BelongTo=\"Card\" Name=\"" + name + "\" IdField=\"F_C_EJ_" + key + "_ID\" Select=\"SEL_EJ_" + key + "\"><CardFields><ID>F_C_EJ_" + key + "_ID</ID></CardFields></PanCard>"
                + "<PanCardField ID=\"F_C_EJ_" + key + "_ID\" BelongTo=\"Card\" ParentID=\"C_EJ_" + key + "\" Name=\"ID\" Type=\"LongInteger\" IsRecordId=\"true\" />"
                + "<PanSelect ID=\"SEL_EJ_" + key + "\" BelongTo=\"Card\" Filter=\"FLT_EJ_" + key + "\"><SelectField>" + select + "</SelectField></PanSelect>"
                + "<PanFilter ID=\"FLT_EJ_" + key + "\" BelongTo=\"Card\"><FromTables><Table>" + name + "</Table></FromTables></PanFilter>";
        }

        /// <summary>测试用执行程序：执行程序 → 应用过程 → 过程(外部函数=Spring 对象名+方法，输入/输出参数)</summary>
        private static string Executive(string key, string name, string className, string functionName, string[] inputs, string[] outputs)
        {
            StringBuilder xml = new StringBuilder(), ins = new StringBuilder(), outs = new StringBuilder();
            foreach (string p in inputs)
            {
                xml.Append("<PanParameters ID=\"PA_EJ_" + key + "_" + p + "\" BelongTo=\"Role\" Name=\"" + p + "\" Type=\"String\" />");
                ins.Append("<ID>PA_EJ_" + key + "_" + p + "</ID>");
            }
            foreach (string p in outputs)
            {
                xml.Append("<PanParameters ID=\"PA_EJ_" + key + "_" + p + "\" BelongTo=\"Role\" Name=\"" + p + "\" Type=\"String\" />");
                outs.Append("<ID>PA_EJ_" + key + "_" + p + "</ID>");
            }
            return xml + "<PanProcedure ID=\"PR_EJ_" + key + "\" BelongTo=\"Role\" Name=\"" + name + "\"><ExternalFunction ClassName=\"" + className + "\" FunctionName=\"" + functionName
                + "\" IsServerFunction=\"true\" /><InputParameters>" + ins + "</InputParameters><OutputParameters>" + outs + "</OutputParameters></PanProcedure>"
                + "<PanAppProcesses ID=\"AP_EJ_" + key + "\" BelongTo=\"Role\" Name=\"" + name + "\" Procedure=\"PR_EJ_" + key + "\" />"
                + "<PanExecutive ID=\"EX_EJ_" + key + "\" BelongTo=\"Role\" Name=\"" + name + "\" AppProcesses=\"AP_EJ_" + key + "\" />";
        }

        private static IMetaServiceStub Meta
        {
            get { return ServiceObjectFactory.GetMetaService(); }
        }

        private static void Exec(string sql)
        {
            Meta.DomainDao.exec_sql(MobileTests.Admin(), sql);
        }

        private static object Scalar(string sql)
        {
            return Meta.DomainDao.selectScalar(MobileTests.Admin(), sql);
        }

        private static bool Run(string name, string cardName, decimal recordId, string docType, ref object[] parameters, out string message)
        {
            bool flag = false;
            message = "";
            ServiceObjectFactory.GetpanService().RunServerFunction(MobileTests.Admin(), name, cardName, null, recordId, null, docType, -1m, null,
                ref parameters, ref flag, ref message);
            return flag;
        }

        private static decimal NewApply(string billCode, string amount)
        {
            NameValueCollection values = new NameValueCollection();
            values.Add("BillCode", billCode);
            values.Add("Cause", "出差");
            values.Add("Amount", amount);
            return decimal.Parse(Meta.CreateSingle(MobileTests.Admin(), "Rate_FlowApply", values).GetIdValue());
        }

        [Fact]
        public void ServerTaskSavedEnabledIsScheduledAndDisabledIsRemoved()
        {
            Join();
            PanSession admin = MobileTests.Admin();
            NameValueCollection values = new NameValueCollection();
            values.Add("Name", "EJ测试任务");
            values.Add("EnableRun", "Y");
            values.Add("RunExpression", "合同期限预警");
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
                Assert.NotNull(ServiceObjectFactory.GetTaskManagerService().GetTask(id));
                Assert.NotNull(Scalar("select EDITTIME from AD_ServerTask where id=" + id));

                NameValueCollection change = new NameValueCollection();
                change.Add("ID", id);
                change.Add("EnableRun", "N");
                Meta.UpdateSingle(admin, "AD_ServerTask", change);
                Assert.Null(ServiceObjectFactory.GetTaskManagerService().GetTask(id));
                Assert.Equal("N", Scalar("select EnableRun from AD_ServerTask where id=" + id));
            }
            finally
            {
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
            Join();
            decimal apply = NewApply("EJ-SQ-1", "100");
            string message;
            object[] none = new object[0];
            try
            {
                Assert.True(Run("事前申请台账写入", "Rate_FlowApply", apply, "流程申请", ref none, out message), message);
                Assert.True(Run("事前申请台账写入", "Rate_FlowApply", apply, "流程申请", ref none, out message), message);
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from Rate_FundAccount where DocID=" + apply + " and BudgetCode='EJ-SQ-1' and IsPaid='N'")));

                // 付款单据定义：付款卡片(此处仍用流程申请卡片)以 BillCode 关联事前申请
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE) values(880001001,'EJ事前申请','流程申请')");
                Exec("insert into RATE_FUNDDOCTYPE(ID,CODE_XID,PAYCARDNAME,RELATIONFIELD) values(880001002,880001001,'Rate_FlowApply','BillCode')");
                Assert.True(Run("事前申请台帐作废", "Rate_FlowApply", apply, "流程申请", ref none, out message), message);
                Assert.Equal("Y", Scalar("select IsPaid from Rate_FundAccount where DocID=" + apply));
            }
            finally
            {
                Exec("delete from RATE_FUNDDOCTYPE where ID=880001002");
                Exec("delete from AD_MENUTREE where ID=880001001");
                Exec("delete from Rate_FundAccount where DocID=" + apply);
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }

        [Fact]
        public void ContractSettleLedgerRefusesMoreThanTheRemainAndEndsAFullyPaidContract()
        {
            Join();
            string message;
            object[] none = new object[0];
            try
            {
                Exec("insert into C_CONTRACTAPPROVAL(ID,CONTRACTAMOUNT,ISAUDIT,AUDITMONEY,ISOUTLINE) values(880001011,1000,'Y',800,'N')");
                Exec("insert into C_CONTRACTACCOUNT(ID,BILLCODE_XID,ISEND) values(880001012,880001011,'N')");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID,PAYMENTAMOUNT) values(880001013,880001012,500)");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID,PAYMENTAMOUNT) values(880001014,880001012,400)");
                Exec("insert into C_CONTRACTSETTLEAPPLY(ID,CONTRACTCODE_XID,PAYMENTAMOUNT) values(880001015,880001012,300)");

                Assert.True(Run("合同履约台账写入", "C_ContractSettleApply", 880001013m, "合同履约", ref none, out message), message);
                Assert.Equal(1m, Convert.ToDecimal(Scalar("select count(1) from C_CONTRACTSETTLELEDGER where BILLCODE_XID=880001013 and CONTRACTCODE_XID=880001012")));
                Assert.Equal("N", Scalar("select ISEND from C_CONTRACTACCOUNT where ID=880001012"));

                // 审计后金额 800，已付 500：再付 400 超出剩余 300
                Exception refused = Assert.ThrowsAny<Exception>(() => Run("合同履约台账写入", "C_ContractSettleApply", 880001014m, "合同履约", ref none, out message));
                Assert.Contains("本次申请金额【400】大于合同剩余金额【300】", refused.Message);

                Assert.True(Run("合同履约台账写入", "C_ContractSettleApply", 880001015m, "合同履约", ref none, out message), message);
                Assert.Equal("Y", Scalar("select ISEND from C_CONTRACTACCOUNT where ID=880001012"));
            }
            finally
            {
                Exec("delete from C_CONTRACTSETTLELEDGER where CONTRACTCODE_XID=880001012");
                Exec("delete from C_CONTRACTSETTLEAPPLY where ID between 880001013 and 880001015");
                Exec("delete from C_CONTRACTACCOUNT where ID=880001012");
                Exec("delete from C_CONTRACTAPPROVAL where ID=880001011");
            }
        }

        [Fact]
        public void VoucherIsPostedToTheConfiguredUrlAndItsAnswerKept()
        {
            Join();
            decimal apply = NewApply("EJ-GA-1", "260");
            string project = PanEnvironment.ProjectPublicPath, plugIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIn", "ExternalServerFunction");
            Directory.CreateDirectory(project);
            Directory.CreateDirectory(plugIn);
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
                Exec("insert into AD_MENUTREE(ID,NAME,DOCTYPE,CODE) values(880001021,'流程申请','流程申请','LCSQ')");
                Exec("insert into RATE_SYSTEMALL(ID,DOCTYPE_XID,ISUSE,STATEMENT) values(880001022,880001021,'Y','select ID as BusinessID,BillCode as BusinessCode,''U01'' as UnitCode,''本院'' as UnitName,''C01'' as CostCode,''差旅费'' as CostName,"
                    + "Amount as TotalAmount,Cause as Notes,to_date(''2026-12-01'',''yyyy-mm-dd'') as CreateDate,''admin'' as CreatorCode,''管理员'' as CreatorName from Rate_FlowApply where ID=#ID#')");
                Exec("insert into RATE_SYSTEMALLM(ID,SHEETPOINTER_XID,NUMBERTYPE_XID,STATEMENT) values(880001023,880001022,100000128,'select 880001031 as DetailID,''YS01'' as BudgeCode,''2026'' as BudgeYear,''XM01'' as BudgeProjectCode,''项目'' as BudgeProjectName,"
                    + "''ZJ01'' as FundUseCode,''资金'' as FundUseName,''GN'' as FsubjectCode,''功能'' as FsubjectName,''JJ'' as EsubjectCode,''经济'' as EsubjectName,''D01'' as DepartCode,''科室'' as DepartName,''1'' as DepartType,"
                    + "''LY'' as FundFromCode,''财政'' as FundFromName,''LB'' as FCostsItemCode,''类别'' as FCostsItemName,Amount from Rate_FlowApply where ID=#ID#')");
                Exec("insert into RATE_SYSTEMALLM(ID,SHEETPOINTER_XID,NUMBERTYPE_XID,STATEMENT) values(880001024,880001022,100000129,'select 880001032 as DetailID,''D01'' as DepartCode,''科室'' as DepartName,''1'' as DepartType,"
                    + "''admin'' as PersonalCode,''管理员'' as PersonalName,Amount from Rate_FlowApply where ID=#ID#')");
                Exec("insert into RATE_SYSTEMALLM(ID,SHEETPOINTER_XID,NUMBERTYPE_XID,STATEMENT) values(880001025,880001022,100000130,'select 880001033 as DetailID,''admin'' as PersonalCode,''管理员'' as PersonalName,''01'' as AccountsCode,"
                    + "''转账'' as AccountsName,''DW'' as CompanyCode,''单位'' as CompanyName,''6222'' as Businesscard,''1'' as IsPayBack,Amount from Rate_FlowApply where ID=#ID#')");

                string message;
                object[] parameters = new object[] { "流程申请", apply.ToString(), "" };
                Assert.True(Run("凭证推送GA", "", 0m, "", ref parameters, out message), message);
                Assert.True(standIn.Join(10000));
                Assert.Contains("\"F_NKID\":\"U01-LCSQ-" + apply + "\"", received);
                Assert.Contains("\"F_GUID\":\"G-1\"", received);
                Assert.Contains("\"F_FLLX\":\"acc\"", received);
                Assert.Contains("成功", (string)parameters[2]);
                Assert.Equal("0", Scalar("select RESFLAG from RATE_PORTUP where DOCTYPE='流程申请' and DOCID='" + apply + "'"));
                Assert.Equal(3m, Convert.ToDecimal(Scalar("select count(1) from RATE_PORTUPL where BUSINESSID='U01-LCSQ-" + apply + "'")));

                // 已推送成功的凭证不再发送
                parameters = new object[] { "流程申请", apply.ToString(), "" };
                Assert.True(Run("凭证推送GA", "", 0m, "", ref parameters, out message), message);
                Assert.Contains("凭证之前已经调用成功", (string)parameters[2]);
            }
            finally
            {
                listener.Close();
                File.Delete(Path.Combine(project, "Configs.xml"));
                File.Delete(Path.Combine(plugIn, "Configs.xml"));
                Exec("delete from RATE_PORTUPL where BUSINESSID='U01-LCSQ-" + apply + "'");
                Exec("delete from RATE_PORTUP where DOCID='" + apply + "'");
                Exec("delete from RATE_SYSTEMALLM where SHEETPOINTER_XID=880001022");
                Exec("delete from RATE_SYSTEMALL where ID=880001022");
                Exec("delete from AD_MENUTREE where ID=880001021");
                Exec("delete from Rate_FlowApply where id=" + apply);
            }
        }
    }
}
