using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using AlveLix;
using SelvaNo;
using Spring.Context.Support;
using VelnoNor.Context;

namespace BackEnd.Tests
{
    /// <summary>
    /// 测试进程中像 Web/Global.asax.cs(Application_Start) 那样启动程序一次：appSettings 中的环境参数，随应用发布的元数据
    /// (复制到输出目录的 WebPage/Project/PanSchema)，扫描程序集建立 Spring 上下文(含 bin/PanSchema.Extensions.dll 的卡片触发器)，
    /// 再像 PanSchemaHttpModule 那样登记插件函数、表达式函数与卡片触发器。连接串取 App.config 的 connectionStrings["PanSchema"]，
    /// 设置了环境变量 PANSCHEMA_DB 时改用它
    /// </summary>
    internal static class TestApp
    {
        private static readonly object Sync = new object();
        private static bool started;
        private static string connectionString;

        /// <summary>程序所用的连接串(启动时定下)</summary>
        internal static string ConnectionString
        {
            get
            {
                Start();
                return connectionString;
            }
        }

        internal static void Start()
        {
            lock (Sync)
            {
                if (started)
                {
                    return;
                }
                string db = Environment.GetEnvironmentVariable("PANSCHEMA_DB");
                if (db != null)
                {
                    ConnectionStringSettingsCollection connections = ConfigurationManager.ConnectionStrings;
                    FieldInfo readOnly = typeof(ConfigurationElementCollection).GetField("bReadOnly", BindingFlags.NonPublic | BindingFlags.Instance)
                        ?? typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance);
                    readOnly.SetValue(connections, false);
                    connections.Remove("PanSchema");
                    connections.Add(new ConnectionStringSettings("PanSchema", db, "Npgsql"));
                }
                connectionString = ConfigurationManager.ConnectionStrings["PanSchema"].ConnectionString;

                var settings = ConfigurationManager.AppSettings;
                PanEnvironment.SystemName = settings["SystemName"] ?? PanEnvironment.SystemName;
                PanEnvironment.GrpCorpName = settings["GrpCorpName"] ?? "";
                PanEnvironment.CompanyName = settings["CompanyName"] ?? "";
                PanEnvironment.LogStyle = settings["LogStyle"] ?? PanEnvironment.LogStyle;
                PanEnvironment.DefaultPassword = settings["DefaultPassword"];
                PanEnvironment.TaskTime = Convert.ToDecimal(settings["TaskTime"] ?? PanEnvironment.TaskTime.ToString());

                string project = PanEnvironment.ProjectPath;
                PanCardStructure.LoadAllPanCardFromFile(Path.Combine(project, "PanCard.xml"));
                PanCardWindowStructure.LoadAllPanCardWindowFromFile(Path.Combine(project, "PanCardWindow.xml"));
                PanOtherWindowStructure.LoadAllPanOtherWindowFromFile(Path.Combine(project, "PanOtherWindow.xml"));
                PanMenuStructure.LoadAllPanMenuFromFile(Path.Combine(project, "PanMenu.xml"));
                PanRoleStructure.LoadAllPanRoleFromFile(Path.Combine(project, "PanRole.xml"));
                PanEnvironment.PanReportFile = Path.Combine(project, "ReportDescription.xml");

                var context = new CodeConfigApplicationContext();
                context.ScanAllAssemblies(new AppExcludeTypeFilter());
                context.Refresh();
                ContextRegistry.RegisterContext(context);
                PanEnvironment.GetObjectDef = name => context.ContainsObject(name) ? context.GetObject(name) : null;
                new PanSchemaHttpModule().Init(null);
                started = true;
            }
        }
    }
}
