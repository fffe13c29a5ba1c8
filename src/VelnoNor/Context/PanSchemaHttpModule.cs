/*
 * Runs one-time start-up wiring and supplies a type filter. The module's Init fetches Spring's
 * root context and creates every defined object. It then hands each object's type to
 * ExternalFunctionInit according to which of three attributes the type carries.
 * AppExcludeTypeFilter separately matches types from PanSchema.WebApplication.* assemblies whose
 * name does not contain the active group name, or the system name when no group is set.
 */
using AlveLix;
using PanServerExternalFunction;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Configuration;
using System.Collections;
using Spring.Objects;
using AlveLix.LogHelper;
using Spring.Context.Support;
using Spring.Context;
using VelnoNor.Attributes;
using ICS.Common;


namespace VelnoNor.Context
{
    public class PanSchemaHttpModule : IHttpModule
    {
        private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger(typeof(PanSchemaHttpModule));
        /// <summary>
        /// This flag is shared across all module instances. ASP.NET may call Init once for each
        /// HttpApplication it creates, so the flag and the lock limit the work to a single run.
        /// </summary>
        private static bool s_isInitialized = false;
        public void Dispose()
        {

        }

        public void Init(HttpApplication context)
        {
            // 程序启动时的初始化，不想写到Start_App里,由Module进行调度
            try
            {
                lock (typeof(PanSchemaHttpModule))
                {
                    if (!s_isInitialized)
                    {
                        IApplicationContext ac = ContextRegistry.GetContext();      
                        IList<string> objectDefinitionNames = ac.GetObjectDefinitionNames(false);
                        foreach (string str in objectDefinitionNames)
                        {
                            // GetObject is called for each definition name, so every registered
                            // definition is instantiated during this loop.
                            object o = ac.GetObject(str);
                            //初始化外部表达式
                            MemberInfo info = o.GetType();
                            // A type can carry more than one of the three attributes, and each
                            // match triggers its own init call.
                            Attribute attr = ((MemberInfo)info).GetCustomAttribute(typeof(PanExpressionClassAttr));
                            if (attr != null)
                            {
                                ExternalFunctionInit.initExpressionFunction(o.GetType());
                            }
                            //初始化插件
                            Attribute attr2 = ((MemberInfo)info).GetCustomAttribute(typeof(PanPluginClassAttr));
                            if (attr2 != null)
                            {
                                ExternalFunctionInit.initPlugInFunction(o.GetType());
                            }
                            Attribute attr3 = ((MemberInfo)info).GetCustomAttribute(typeof(ValteRenClassAttribute));
                            if (attr3 != null)
                            {
                                ExternalFunctionInit.initCardTarggerFunction(o.GetType());
                            }
                        }
                        // The flag is set only after the loop completes. If any step throws, it
                        // stays false and a later Init repeats the whole pass.
                        s_isInitialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the exception is not rethrown, so start-up
                // continues after a failed initialisation.
                LOG.Fatal(ex.Message);
            }
        }
    }

    public class AppExcludeTypeFilter : Spring.Context.Attributes.TypeFilters.ITypeFilter
    {
        private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger(typeof(AppExcludeTypeFilter));
        public bool Match(Type type)
        {
            try
            {
                string AssemblyName = type.Assembly.GetName().Name;
                // Assemblies without this prefix always return false. The prefix test is
                // case-sensitive, while the name tests below ignore case.
                if (AssemblyName.IndexOf("PanSchema.WebApplication.") > -1)
                {
                    if (AlveLix.PanEnvironment.GrpCorpName.ToString().Length > 0)
                    {
                        // With GrpCorpName "Abc", PanSchema.WebApplication.ABC gives bo true and
                        // returns false, while PanSchema.WebApplication.Other returns true.
                        bool bo = AssemblyName.ToLower().IndexOf(AlveLix.PanEnvironment.GrpCorpName.ToLower()) > -1;
                        if (bo)
                        {
                            LOG.Fatal("加载集团项目文件:" + AssemblyName);
                        }
                        return !bo;
                    }
                    else
                    {
                        // Without a group name, the same test uses SystemName instead.
                        bool bo = AssemblyName.ToLower().IndexOf(AlveLix.PanEnvironment.SystemName.ToLower()) > -1;
                        if (bo)
                        {
                            LOG.Fatal("加载项目文件:" + AssemblyName);
                        }
                        return !bo;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                LOG.Fatal("AppExcludeTypeFilter:" + e.ToFullString());
                // A failure while inspecting the type yields false after the full exception text
                // is logged.
                return false;
            }
        }
    }
}
