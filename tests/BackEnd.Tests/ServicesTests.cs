using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using AlveLix;
using PanServerExternalFunction;
using Spring.Context;
using Spring.Context.Attributes;
using Spring.Context.Support;
using VelnoNor.Service;
using VelnoNor.Task;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 服务器端服务（002/003）：插件调度、定时任务、令牌会话、附件路径；组织机构与报表需数据库(PANSCHEMA_DB)
    /// </summary>
    public class ServicesTests
    {
        /// <summary>测试插件：单例，方法不声明SyviVo参数，由插件对象自身接收系统参数</summary>
        public class ServicesTestPlugIn : SyviVo
        {
            public static readonly ManualResetEvent TaskRan = new ManualResetEvent(false);
            public static decimal TaskRecordID;

            [PanPlugInFunctionAttr("服务测试插件", "测试")]
            public bool Echo()
            {
                Message = CurrentUserCode + "/" + CardName + "/" + CurrentRecordID.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (CardName == "")
                {
                    TaskRecordID = CurrentRecordID;
                    TaskRan.Set();
                }
                return true;
            }
        }

        [Configuration]
        public class ServicesTestConfiguration
        {
            [ObjectDef]
            public virtual ServicesTestPlugIn ServicesTestPlugIn()
            {
                return new ServicesTestPlugIn();
            }
        }

        /// <summary>需要数据库的测试：未设置 PANSCHEMA_DB 时跳过</summary>
        public sealed class DbFactAttribute : FactAttribute
        {
            public DbFactAttribute()
            {
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PANSCHEMA_DB")))
                {
                    Skip = "PANSCHEMA_DB not set";
                }
            }
        }

        private static readonly object Sync = new object();

        /// <summary>应用上下文：已有(启动代码建立的)则沿用，否则登记服务与测试插件（有数据库时加数据访问层，连接串 connectionStrings["PanSchema"]）</summary>
        private static void EnsureContext()
        {
            lock (Sync)
            {
                IApplicationContext context = null;
                try { context = ContextRegistry.GetContext(); } catch (InvalidOperationException) { }
                if (context == null)
                {
                    CodeConfigApplicationContext ctx = new CodeConfigApplicationContext();
                    ctx.Register(typeof(ServiceConfiguration), typeof(ServicesTestConfiguration));
                    if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PANSCHEMA_DB")))
                    {
                        ctx.Register(typeof(VelnoNor.DAL.DalConfiguration));
                    }
                    ctx.Refresh();
                    ContextRegistry.RegisterContext(ctx);
                }
                if (PanEnvironment.GetObjectDef == null)
                {
                    PanEnvironment.GetObjectDef = ServiceObjectFactory.GetObject;
                }
                ExternalFunctionInit.initPlugInFunction(typeof(ServicesTestPlugIn));
            }
        }

        private static PanSession Session(DateTime loginTime)
        {
            return new PanSession("u001", "5", "测试用户", "r01", "7", "测试角色", "127.0.0.1", loginTime);
        }

        [Fact]
        public void PlugInExecutiveRunsOnSingletonWithSystemParameters()
        {
            EnsureContext();
            object[] paramObjects = new object[0];
            bool flag = false;
            string message = "";
            ServiceObjectFactory.GetpanService().RunServerFunction(Session(DateTime.Now), "服务测试插件", "D_User", null, 12m, null, "", -1m, null,
                ref paramObjects, ref flag, ref message);
            Assert.True(flag);
            Assert.Equal("u001/D_User/12", message);
        }

        [Fact]
        public void UnknownExecutiveIsReportedNotRun()
        {
            EnsureContext();
            object[] paramObjects = new object[0];
            bool flag = true;
            string message = "";
            ServiceObjectFactory.GetpanService().RunServerFunction(Session(DateTime.Now), "不存在的构件", "", null, 0m, null, "", -1m, null,
                ref paramObjects, ref flag, ref message);
            Assert.False(flag);
            Assert.Equal("没有找到对应的处理功能：不存在的构件", message);
        }

        [Fact]
        public void ScheduledTaskWithStarMinuteRunsItsExecutive()
        {
            EnsureContext();
            ServerTaskInfo task = new ServerTaskInfo();
            task.ID = 4711m;
            task.Name = "服务测试任务";
            task.Year = "*";
            task.Month = "*";
            task.MonthDay = "*";
            task.WeekDay = "";
            task.Hour = "*";
            task.Minute = "*";
            task.Second = "";
            task.RunExpression = "服务测试插件";
            ServicesTestPlugIn.TaskRan.Reset();

            task.CheckToRun(Session(DateTime.Now), ServiceObjectFactory.GetTaskManagerService(), new DateTime(2024, 3, 5, 6, 7, 0));

            Assert.True(ServicesTestPlugIn.TaskRan.WaitOne(10000));
            Assert.Equal(4711m, ServicesTestPlugIn.TaskRecordID);
        }

        [Fact]
        public void TokenSessionLivesOneDay()
        {
            EnsureContext();
            string fresh = AlveLix.Encryption.JWTMethod.Encode(Session(DateTime.Now.AddHours(-23)));
            string stale = AlveLix.Encryption.JWTMethod.Encode(Session(DateTime.Now.AddHours(-25)));

            RunServerFunctionClass freshRun = new RunServerFunctionClass(fresh);
            Assert.True(freshRun.CheckOnLine());
            Assert.Equal("u001", freshRun.CurrentUserCode);
            Assert.Equal(5m, freshRun.CurrentUserID);
            Assert.False(new RunServerFunctionClass(stale).CheckOnLine());
        }

        [Fact]
        public void AccessoryPathFollowsCardAndUploadMonth()
        {
            EnsureContext();
            PanEnvironment.UploadsPath = Path.Combine(Path.GetTempPath(), "uploads");
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            string path = run.AccessoryFunction.GetFilePath("D_User", "2024-03-05 06:07:08", "a.txt");
            Assert.Equal(Path.Combine(PanEnvironment.UploadsPath, "D_User", "202403", "a.txt_20240305060708"), path);
        }

        [DbFact]
        public void OrganizationFindsChildAndParentDepartments()
        {
            EnsureContext();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            try
            {
                Exec(run, "insert into organization_node(id,parentid,recordid,cardname) values(990000001,null,990000101,'D_Organization')");
                Exec(run, "insert into organization_node(id,parentid,recordid,cardname) values(990000002,990000001,990000102,'D_Organization')");
                Exec(run, "insert into organization_node(id,parentid,recordid,cardname) values(990000003,990000002,990000103,'D_Organization')");

                List<string> children = new List<string>();
                run.OrganizationFunction.GetChildDeptIDs("990000101", ref children, true);
                Assert.Equal(new[] { "990000102", "990000103" }, children.ToArray());

                List<string> parents = new List<string>();
                run.OrganizationFunction.GetParentDeptIDs("990000103", ref parents);
                Assert.Equal(new[] { "990000102", "990000101" }, parents.ToArray());
            }
            finally
            {
                Exec(run, "delete from organization_node where id between 990000001 and 990000003");
            }
        }

        [DbFact]
        public void ReportQueryFillsRowsAndBindsGivenParameter()
        {
            EnsureContext();
            string file = Path.Combine(Path.GetTempPath(), "services-report.xml");
            File.WriteAllText(file,
                "<ReportDescription><Report ReportName=\"序列.rdlc\">" +
                "<Parameter Name=\"SeqName\" DataType=\"Varchar\"/>" +
                "<Query DataSourceName=\"Seq\" Select=\"name\" From=\"ad_sequence\" FillToRowCount=\"50\">" +
                "<Table>ad_sequence</Table>" +
                "<QueryParameter QueryName=\"SeqName\" SqlPart=\"lower(name)=lower(:SeqName)\"/>" +
                "</Query></Report></ReportDescription>");
            PanEnvironment.PanReportFile = file;
            IReportServiceStub report = ServiceObjectFactory.GetReportService();
            report.UploadReports();

            System.Collections.Specialized.NameValueCollection values = new System.Collections.Specialized.NameValueCollection();
            values.Add("SeqName", "ATTACHER");
            DataSet data = report.GetRdlReportDataSet(Session(DateTime.Now), "序列", values);

            DataTable table = data.Tables["Seq"];
            Assert.Equal(50, table.Rows.Count);
            Assert.Equal("attacher", table.Rows[0]["name"].ToString().ToLower());
            Assert.Equal(DBNull.Value, table.Rows[1]["name"]);
        }

        private static void Exec(RunServerFunctionClass run, string sql)
        {
            run.serviceStub.DomainDao.exec_sql(run.UserSession, sql);
        }
    }
}
