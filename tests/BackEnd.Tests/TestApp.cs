/*
 * Starts the back end once per test process and exposes the connection string it used. Every test
 * that needs the database, Spring context or plug-in registrations calls Start or reads
 * ConnectionString first, and the lock together with the started flag keeps later calls from
 * running startup again.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using VelnoNor.Context;
using VelnoNor.WebApplication;

namespace BackEnd.Tests
{
    /// <summary>
    /// 测试进程中由程序自己的启动(Web/Global.asax.cs Global.Start)启动程序一次：appSettings 中的环境参数，随应用发布的元数据
    /// (复制到输出目录的 WebPage/Project/PanSchema)，扫描程序集建立 Spring 上下文(含 bin/PanSchema.Extensions.dll 的卡片触发器)，
    /// 再由 PanSchemaHttpModule 登记插件函数、表达式函数与卡片触发器。连接串取 App.config 的 connectionStrings["PanSchema"]，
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
                    // The connection string collection is read-only at run time, so its private
                    // flag is cleared by reflection before the PanSchema entry is replaced with
                    // PANSCHEMA_DB. The field name is tried on ConfigurationElementCollection
                    // first and then on ConfigurationElement.
                    FieldInfo readOnly = typeof(ConfigurationElementCollection).GetField("bReadOnly", BindingFlags.NonPublic | BindingFlags.Instance)
                        ?? typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance);
                    readOnly.SetValue(connections, false);
                    connections.Remove("PanSchema");
                    connections.Add(new ConnectionStringSettings("PanSchema", db, "Npgsql"));
                }
                connectionString = ConfigurationManager.ConnectionStrings["PanSchema"].ConnectionString;

                // Maps an app-relative path into the output directory, so "~/WebPage/Project"
                // becomes "WebPage/Project" under BaseDirectory. Without the trim, a rooted second
                // argument would make Path.Combine drop the base directory.
                Global.Start(path => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/')));
                new PanSchemaHttpModule().Init(null);
                // Set last, so a startup that throws leaves the flag false and the next call tries
                // again.
                started = true;
            }
        }
    }
}
