/*
 * Before Spring creates any objects, scans up to three assemblies in the bin folder and registers
 * each type marked with ValteRenClassAttribute as an object definition named by its cardName. The
 * project assembly named after SystemName is read first, then the group assembly named after
 * GrpCorpName, then PanSchema.Extensions.dll. s_CardTarget collects names already registered, so
 * an earlier assembly's type wins over a later one with the same cardName. A missing file is
 * skipped without error.
 */
using VelnoNor.Attributes;
using Spring.Context;
using Spring.Context.Attributes;
using Spring.Context.Support;
using Spring.Objects;
using Spring.Objects.Factory.Config;
using Spring.Objects.Factory.Support;
using Spring.Stereotype;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace VelnoNor.Context
{
    /// <summary>
    /// [Component] lets Spring's attribute scanning pick up this post-processor.
    /// </summary>
    [Component]
    public class CardTargetPostProcessor : IObjectDefinitionRegistryPostProcessor
    {
        private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger(typeof(CardTargetPostProcessor));
        public void PostProcessObjectDefinitionRegistry(IObjectDefinitionRegistry registry)
        {
            string currentFolder = AppDomain.CurrentDomain.BaseDirectory;
            // Paths are built from the application base directory, so SystemName "Abc" gives
            // bin\PanSchema.WebApplication.Abc.dll.
            string path_customer = Path.Combine(currentFolder, "bin", "PanSchema.WebApplication." + AlveLix.PanEnvironment.SystemName + ".dll");
            string path_grp = Path.Combine(currentFolder, "bin", "PanSchema.WebApplication." + AlveLix.PanEnvironment.GrpCorpName + ".dll");
            string path_InterFaceCardTarget = Path.Combine(currentFolder, "bin", "PanSchema.Extensions.dll");

            List<string> s_CardTarget = new List<string>();

            if (File.Exists(path_customer))
            {
                Assembly ass = Assembly.LoadFrom(path_customer);
                foreach (Type type in ass.GetTypes())
                {
                    var t = type.GetCustomAttribute(typeof(ValteRenClassAttribute));
                    if (t != null)
                    {
                        ValteRenClassAttribute a = (ValteRenClassAttribute)t;
                        // Progress is logged at Fatal level. Names in this first assembly are not
                        // checked against each other, only recorded for the later passes.
                        LOG.Fatal("项目加载:" + AlveLix.PanEnvironment.SystemName + ":" + a.cardName);
                        RootObjectDefinition tempDef = new RootObjectDefinition(type, false);
                        s_CardTarget.Add(a.cardName);

                        registry.RegisterObjectDefinition(a.cardName, tempDef);
                    }
                }
            }
            if (File.Exists(path_grp))
            {
                Assembly ass = Assembly.LoadFrom(path_grp);
                foreach (Type type in ass.GetTypes())
                {
                    var t = type.GetCustomAttribute(typeof(ValteRenClassAttribute));
                    if (t != null)
                    {
                        ValteRenClassAttribute a = (ValteRenClassAttribute)t;
                        // Group types whose cardName the project assembly already registered are
                        // skipped, so project code takes precedence over group code.
                        if (s_CardTarget.Contains(a.cardName))
                        {
                            LOG.Fatal("项目文件已加载,不加载" + a.cardName);
                        }
                        else
                        {
                            LOG.Fatal("项目组加载:" + AlveLix.PanEnvironment.GrpCorpName + ":" + a.cardName);
                            RootObjectDefinition tempDef = new RootObjectDefinition(type, false);

                            s_CardTarget.Add(a.cardName);
                            registry.RegisterObjectDefinition(a.cardName, tempDef);
                        }
                    }
                }
            }
            //加载后都不存在进行加载
            if (File.Exists(path_InterFaceCardTarget))
            {
                Assembly ass = Assembly.LoadFrom(path_InterFaceCardTarget);
                foreach (Type type in ass.GetTypes())
                {
                    var t = type.GetCustomAttribute(typeof(ValteRenClassAttribute));
                    if (t != null)
                    {
                        ValteRenClassAttribute a = (ValteRenClassAttribute)t;
                        // The extensions assembly only fills in card names that neither earlier
                        // assembly supplied. A card "X" from the project assembly leaves the
                        // extensions "X" unregistered.
                        if (s_CardTarget.Contains(a.cardName))
                        {
                            LOG.Fatal("项目文件或项目组文件已加载,不加载" + a.cardName);
                        }
                        else
                        {
                            LOG.Fatal("加载" + a.cardName);
                            RootObjectDefinition tempDef = new RootObjectDefinition(type, false);

                            s_CardTarget.Add(a.cardName);
                            registry.RegisterObjectDefinition(a.cardName, tempDef);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No changes are made to the object factory after the definitions are registered.
        /// </summary>
        public void PostProcessObjectFactory(IConfigurableListableObjectFactory factory)
        {

        }
    }
}
