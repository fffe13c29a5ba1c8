/*
 * Exercises the server-side toolkit exposed through RunServerFunctionClass, together with the
 * plug-in, task, report and token services, partly against the database. Most tests build a
 * RunServerFunctionClass with an anonymous session so that the private Exec helper can seed rows,
 * then run the feature and read the results back through the same DomainDao. The Session helper
 * builds a fixed user with ID "5" and code u001; the token, task and expression tests rely on
 * those values. Database rows use fixed high IDs and are removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using AlveLix;
using VelnoNor.Service;
using VelnoNor.Task;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 服务器端服务（002/003）：插件调度、定时任务、令牌会话、附件路径；组织机构与报表需数据库
    /// </summary>
    public class ServicesTests
    {
        /// <summary>
        /// Only the login time varies; the token test moves it to set the token's age.
        /// </summary>
        private static PanSession Session(DateTime loginTime)
        {
            return new PanSession("u001", "5", "测试用户", "r01", "7", "测试角色", "127.0.0.1", loginTime);
        }

        /// <summary>
        /// Runs the singleton attachment-count executive through the pan service and checks that it
        /// counts only live attachments that are not system uploads.
        /// </summary>
        [Fact]
        public void PlugInExecutiveRunsOnSingletonWithSystemParameters()
        {
            TestApp.Start();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            try
            {
                // 008 的单例插件"更新单据附件数量值到附件张数"：单据类型、记录ID由插件对象自身接收；只计未作废的非系统附件
                Exec(run, "insert into rate_flowapply(id,billcode) values(990000701,'SVC-FJ-1')");
                Exec(run, "insert into attacher(id,cardname,recordid,systemupload,discard) values(990000702,'Rate_FlowApply',990000701,'N','N')");
                Exec(run, "insert into attacher(id,cardname,recordid,systemupload,discard) values(990000703,'Rate_FlowApply',990000701,'N','N')");
                // This third attachment is discarded, so the expected count is 2, not 3.
                Exec(run, "insert into attacher(id,cardname,recordid,systemupload,discard) values(990000704,'Rate_FlowApply',990000701,'N','Y')");
                object[] paramObjects = new object[0];
                bool flag = false;
                string message = "";
                // The executive receives the card name, record ID and document type from these
                // arguments. The ref flag and message report success, and on failure the message
                // is shown by the assert.
                ServiceObjectFactory.GetpanService().RunServerFunction(Session(DateTime.Now), "更新单据附件数量值到附件张数", "Rate_FlowApply", null, 990000701m, null, "流程申请", -1m, null,
                    ref paramObjects, ref flag, ref message);
                Assert.True(flag, message);
                Assert.Equal(2m, Convert.ToDecimal(run.serviceStub.DomainDao.selectSqlExternal(run.UserSession, "select attacher from rate_flowapply where id=990000701").Tables[0].Rows[0][0]));
            }
            finally
            {
                Exec(run, "delete from attacher where id between 990000702 and 990000704");
                Exec(run, "delete from rate_flowapply where id=990000701");
            }
        }

        /// <summary>
        /// Shows that an unknown executive name is reported through the ref outputs and not thrown:
        /// flag is cleared and the message names the missing executive.
        /// </summary>
        [Fact]
        public void UnknownExecutiveIsReportedNotRun()
        {
            TestApp.Start();
            object[] paramObjects = new object[0];
            bool flag = true;
            string message = "";
            ServiceObjectFactory.GetpanService().RunServerFunction(Session(DateTime.Now), "不存在的构件", "", null, 0m, null, "", -1m, null,
                ref paramObjects, ref flag, ref message);
            Assert.False(flag);
            Assert.Equal("没有找到对应的处理功能：不存在的构件", message);
        }

        /// <summary>
        /// Runs a task whose every schedule field is a star, so CheckToRun fires it for the given
        /// time, and checks the low-stock notice that its executive publishes.
        /// </summary>
        [Fact]
        public void ScheduledTaskWithStarMinuteRunsItsExecutive()
        {
            TestApp.Start();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            try
            {
                // 物资管理员角色所管分类下有库存低于预警阈值的物资
                Exec(run, "insert into rolestree(roleid,rolecode,rolename) values(990000601,'svc_wz','服务测试物资管理员')");
                Exec(run, "insert into rate_materialuserrole(id,classcode,rolename_xid) values(990000602,'SVC',990000601)");
                // Stock 3 is below the alarm threshold of 10, the item is not invalid, and its
                // class SVC is managed by role 990000601, so the item qualifies for a warning.
                Exec(run, "insert into rate_materialinfo(id,name,materialclasscode,alarmstock,stocknumber,isinvalid) values(990000603,'服务测试物资','SVC',10,3,'N')");
                ServerTaskInfo task = new ServerTaskInfo();
                // The task ID is never inserted into AD_ServerTask; CheckToRun uses the in-memory
                // ServerTaskInfo only.
                task.ID = 4711m;
                task.Name = "服务测试任务";
                task.Year = "*";
                task.Month = "*";
                task.MonthDay = "*";
                task.WeekDay = "";
                task.Hour = "*";
                task.Minute = "*";
                task.Second = "";
                task.RunExpression = "物资库存预警检测和发送告警消息";

                task.CheckToRun(Session(DateTime.Now), ServiceObjectFactory.GetTaskManagerService(), new DateTime(2024, 3, 5, 6, 7, 0));

                // 执行程序在任务线程中运行：告警通知发给该角色，发布人为任务会话的用户
                DataTable notices = null;
                // The executive runs on its own thread, so the test polls up to 100 times at 100
                // ms each, about ten seconds in total, until a notice appears.
                for (int i = 0; i < 100 && (notices == null || notices.Rows.Count == 0); i++)
                {
                    Thread.Sleep(100);
                    notices = run.serviceStub.DomainDao.selectSqlExternal(run.UserSession,
                        "select n.notice,n.publishman_xid from ad_notice n join ad_noticepublish p on p.sheetpointer_xid=n.id where p.to_rolename_xid=990000601").Tables[0];
                }
                Assert.Equal(1, notices.Rows.Count);
                Assert.Contains("物资 服务测试物资 库存（  3）告警", notices.Rows[0]["notice"].ToString());
                // The publisher is 5, the user ID in the session passed to CheckToRun.
                Assert.Equal(5m, Convert.ToDecimal(notices.Rows[0]["publishman_xid"]));
            }
            finally
            {
                Exec(run, "delete from ad_notice where id in (select sheetpointer_xid from ad_noticepublish where to_rolename_xid=990000601)");
                Exec(run, "delete from ad_noticepublish where to_rolename_xid=990000601");
                Exec(run, "delete from rate_materialinfo where id=990000603");
                Exec(run, "delete from rate_materialuserrole where id=990000602");
                Exec(run, "delete from rolestree where roleid=990000601");
            }
        }

        /// <summary>
        /// Encodes two sessions as JWTs with different ages and checks that only the younger one is
        /// still online, which places the cut-off between 23 and 25 hours.
        /// </summary>
        [Fact]
        public void TokenSessionLivesOneDay()
        {
            TestApp.Start();
            string fresh = AlveLix.Encryption.JWTMethod.Encode(Session(DateTime.Now.AddHours(-23)));
            string stale = AlveLix.Encryption.JWTMethod.Encode(Session(DateTime.Now.AddHours(-25)));

            RunServerFunctionClass freshRun = new RunServerFunctionClass(fresh);
            Assert.True(freshRun.CheckOnLine());
            // The user code and ID come back out of the token, and "5" in the session is read as
            // the decimal 5.
            Assert.Equal("u001", freshRun.CurrentUserCode);
            Assert.Equal(5m, freshRun.CurrentUserID);
            Assert.False(new RunServerFunctionClass(stale).CheckOnLine());
        }

        /// <summary>
        /// The path is the uploads root, then the card name, then a folder of year and month digits
        /// taken from the timestamp, then the file name with an underscore and the full timestamp
        /// digits appended.
        /// </summary>
        [Fact]
        public void AccessoryPathFollowsCardAndUploadMonth()
        {
            TestApp.Start();
            PanEnvironment.UploadsPath = Path.Combine(Path.GetTempPath(), "uploads");
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            // The anonymous session is needed only for the function object; no database row is
            // read here.
            string path = run.AccessoryFunction.GetFilePath("D_User", "2024-03-05 06:07:08", "a.txt");
            Assert.Equal(Path.Combine(PanEnvironment.UploadsPath, "D_User", "202403", "a.txt_20240305060708"), path);
        }

        /// <summary>
        /// Evaluates a server expression that mixes a document field with a session parameter.
        /// </summary>
        [Fact]
        public void ServerExpressionRunsOverFieldsAndSessionParameters()
        {
            TestApp.Start();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a directory holding
            // Web/PanExpressionOperatorXML.xml is found; the validator needs that directory.
            while (dir != null && !File.Exists(Path.Combine(dir, "Web", "PanExpressionOperatorXML.xml")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            PanSchemaSimpleExpression.ValidateExpression.ExpressionFunctionXmlDirectory = Path.Combine(dir ?? "/work/main", "Web");
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = Session(DateTime.Now);
            PanSchemaSimpleExpression.FieldToValueCollection fields = new PanSchemaSimpleExpression.FieldToValueCollection("Order");
            fields.Add(new PanSchemaSimpleExpression.FieldToValue("Amount", PanSchemaSimpleExpression.PanExpressionValueType.NumberExpression, 100m));
            PanSchemaSimpleExpression.ExpressionRunParameterCollection parameters = new PanSchemaSimpleExpression.ExpressionRunParameterCollection();
            // The second argument, 5, is the user ID that the expression reads as 当前用户ID.
            parameters.InitializeCommonParametersByCnName("u001", 5, "测试用户", "r01", 7, "测试角色", 9, "", "");
            object value = null;
            PanSchemaSimpleExpression.PanExpressionValueType type = PanSchemaSimpleExpression.PanExpressionValueType.NullExpression;
            string message = "";

            // Order.Amount is 100, so 100 * 2 + 5 = 205, returned boxed as a decimal.
            bool ok = run.SystemFunction.RunServerExpression("Order.Amount * 2 + 当前用户ID", parameters, fields,
                PanSchemaSimpleExpression.PanExpressionRunType.Server, ref value, ref type, ref message);

            Assert.True(ok, message);
            Assert.Equal(205m, value);
        }

        /// <summary>
        /// Checks that the workflow lookup walks up the organization tree from the user's
        /// department to the nearest org that owns a workflow for the document type.
        /// </summary>
        [Fact]
        public void WorkFlowIsTakenFromNearestOrganizationUpTheTree()
        {
            TestApp.Start();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            try
            {
                Exec(run, "insert into organization_node(id,parentid,recordid,cardname) values(990000011,null,990000111,'D_Organization')");
                Exec(run, "insert into organization_node(id,parentid,recordid,cardname) values(990000012,990000011,990000112,'D_Organization')");
                // The user belongs to 990000112, but the workflow is owned by its parent
                // 990000111, so the match comes from one level up.
                Exec(run, "insert into d_user(id,code,name,orgname_xid) values(990000211,'svc_wf','流程测试',990000112)");
                Exec(run, "insert into ad_workflow(id,code,name,doctypename,isactive,issubworkflow,organization_xid) values(990000311,'svc','服务测试流程','服务测试单','Y','N',990000111)");

                Assert.Equal("990000311", run.WorkFlowFunction.GetWorkFlowIDByUserID("990000211", "服务测试单"));
                // A document type with no workflow anywhere up the tree throws a plain Exception
                // with this exact message.
                Exception ex = Assert.Throws<Exception>(() => run.WorkFlowFunction.GetWorkFlowIDByUserID("990000211", "没有流程的单据"));
                Assert.Equal("没有找到可用流程", ex.Message);
            }
            finally
            {
                Exec(run, "delete from ad_workflow where id=990000311");
                Exec(run, "delete from d_user where id=990000211");
                Exec(run, "delete from organization_node where id in (990000011,990000012)");
            }
        }

        /// <summary>
        /// Checks the three attachment lookups (by attachment ID, by record and filter, and by
        /// count), then shows that the filtered lookup returns nothing after DeleteAccessory.
        /// </summary>
        [Fact]
        public void AccessoryIsFoundByIdAndFilterUntilDeleted()
        {
            TestApp.Start();
            PanEnvironment.UploadsPath = Path.Combine(Path.GetTempPath(), "uploads");
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            // The expected path follows the same card, month-folder and timestamp-suffix layout as
            // the path test, built from the row's datemark.
            string expected = Path.Combine(PanEnvironment.UploadsPath, "D_User", "202403", "a.txt_20240305060708");
            try
            {
                Exec(run, "insert into attacher(id,cardname,recordid,docname,datemark,filtertype,filtervalue,discard) values(990000401,'D_User',990000501,'a.txt','2024-03-05 06:07:08','DocType','合同','N')");

                Assert.Equal(expected, run.AccessoryFunction.GetFilePath(990000401m));
                // The filtered overload returns an array of paths, one for each matching
                // attachment of the record.
                Assert.Equal(new[] { expected }, run.AccessoryFunction.GetFilePath(990000501m, "D_User", "DocType", "合同"));
                Assert.Equal(1, run.AccessoryFunction.GetTotalAttacher(990000501m, "D_User"));

                run.AccessoryFunction.DeleteAccessory(990000401m);
                Assert.Empty(run.AccessoryFunction.GetFilePath(990000501m, "D_User", "DocType", "合同"));
            }
            finally
            {
                // Removes the row in case DeleteAccessory left it in the table.
                Exec(run, "delete from attacher where id=990000401");
            }
        }

        /// <summary>
        /// Builds a three-level chain of organization nodes and checks the child and parent
        /// department lookups, which take and return record IDs, not node IDs.
        /// </summary>
        [Fact]
        public void OrganizationFindsChildAndParentDepartments()
        {
            TestApp.Start();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.CreateAnonymousSession();
            try
            {
                Exec(run, "insert into organization_node(id,parentid,recordid,cardname) values(990000001,null,990000101,'D_Organization')");
                Exec(run, "insert into organization_node(id,parentid,recordid,cardname) values(990000002,990000001,990000102,'D_Organization')");
                Exec(run, "insert into organization_node(id,parentid,recordid,cardname) values(990000003,990000002,990000103,'D_Organization')");

                List<string> children = new List<string>();
                // With true the lookup recurses, so it returns the child and then the grandchild.
                run.OrganizationFunction.GetChildDeptIDs("990000101", ref children, true);
                Assert.Equal(new[] { "990000102", "990000103" }, children.ToArray());

                List<string> parents = new List<string>();
                // Parents come back nearest first: the direct parent, then the root.
                run.OrganizationFunction.GetParentDeptIDs("990000103", ref parents);
                Assert.Equal(new[] { "990000102", "990000101" }, parents.ToArray());
            }
            finally
            {
                Exec(run, "delete from organization_node where id between 990000001 and 990000003");
            }
        }

        /// <summary>
        /// Writes a report description to a temp file, loads it, and checks that the query binds
        /// the given parameter and pads the result to FillToRowCount rows.
        /// </summary>
        [Fact]
        public void ReportQueryFillsRowsAndBindsGivenParameter()
        {
            TestApp.Start();
            string file = Path.Combine(Path.GetTempPath(), "services-report.xml");
            File.WriteAllText(file,
                "<ReportDescription><Report ReportName=\"序列.rdlc\">" +
                "<Parameter Name=\"SeqName\" DataType=\"Varchar\"/>" +
                "<Query DataSourceName=\"Seq\" Select=\"name\" From=\"ad_sequence\" FillToRowCount=\"50\">" +
                "<Table>ad_sequence</Table>" +
                "<QueryParameter QueryName=\"SeqName\" SqlPart=\"lower(name)=lower(:SeqName)\"/>" +
                "</Query></Report></ReportDescription>");
            // UploadReports reads the file named here, so this must be set before that call.
            PanEnvironment.PanReportFile = file;
            IReportServiceStub report = ServiceObjectFactory.GetReportService();
            report.UploadReports();

            System.Collections.Specialized.NameValueCollection values = new System.Collections.Specialized.NameValueCollection();
            values.Add("SeqName", "ATTACHER");
            // "序列" matches the report named "序列.rdlc"; SeqName is bound into
            // lower(name)=lower(:SeqName), so the case of ATTACHER does not matter.
            DataSet data = report.GetRdlReportDataSet(Session(DateTime.Now), "序列", values);

            DataTable table = data.Tables["Seq"];
            // The query matches one sequence row, and FillToRowCount pads the table to 50 rows,
            // with DBNull in the name column from the second row on.
            Assert.Equal(50, table.Rows.Count);
            Assert.Equal("attacher", table.Rows[0]["name"].ToString().ToLower());
            Assert.Equal(DBNull.Value, table.Rows[1]["name"]);
        }

        /// <summary>
        /// Runs raw SQL with the run's session; callers must set UserSession or call
        /// CreateAnonymousSession first.
        /// </summary>
        private static void Exec(RunServerFunctionClass run, string sql)
        {
            run.serviceStub.DomainDao.exec_sql(run.UserSession, sql);
        }
    }
}
