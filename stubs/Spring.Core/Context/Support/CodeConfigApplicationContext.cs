// Stand-in for Spring.NET (Spring.Core): Spring.Context.Support.CodeConfigApplicationContext — the code-config
// application context. ScanAllAssemblies finds the [Configuration] and [Component]/[Service] classes of the application
// assemblies; Refresh registers them and every [ObjectDef] method of the configurations as named objects, runs the
// IObjectDefinitionRegistryPostProcessor / IObjectFactoryPostProcessor objects, then creates the singletons
// ([DependsOn] first). Calls between virtual [ObjectDef] methods of one configuration return the context's objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Spring.Context.Attributes;
using Spring.Context.Attributes.TypeFilters;
using Spring.Objects.Factory;
using Spring.Objects.Factory.Attributes;
using Spring.Objects.Factory.Config;
using Spring.Objects.Factory.Support;
using Spring.Stereotype;

namespace Spring.Context.Support
{
    public class CodeConfigApplicationContext : IApplicationContext, IObjectDefinitionRegistry, IConfigurableListableObjectFactory
    {
        private readonly List<string> names = new List<string>();
        private readonly Dictionary<string, IObjectDefinition> definitions = new Dictionary<string, IObjectDefinition>();
        private readonly Dictionary<string, object> singletons = new Dictionary<string, object>();
        private readonly List<Type> componentTypes = new List<Type>();
        private readonly object sync = new object();

        /// <summary>扫描应用程序集(bin 目录及已加载的)中的 [Configuration]/[Component] 类，excludeFilters 匹配的类型除外</summary>
        public void ScanAllAssemblies(params ITypeFilter[] excludeFilters)
        {
            foreach (Assembly assembly in ApplicationAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                {
                    try
                    {
                        if (type.IsClass && !type.IsAbstract && IsComponent(type) && !componentTypes.Contains(type)
                            && !excludeFilters.Any(f => f.Match(type)))
                        {
                            componentTypes.Add(type);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        public void Refresh()
        {
            foreach (Type type in componentTypes)
            {
                ComponentAttribute component = type.GetCustomAttribute<ComponentAttribute>(true);
                string name = component != null && !string.IsNullOrEmpty(component.Name) ? component.Name : type.Name;
                RootObjectDefinition def = new RootObjectDefinition(type, true);
                AddDependsOn(def, type);
                RegisterObjectDefinition(name, def);
                if (type.IsDefined(typeof(ConfigurationAttribute), true))
                {
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (!m.IsDefined(typeof(ObjectDefAttribute), true)) continue;
                        ScopeAttribute scope = m.GetCustomAttribute<ScopeAttribute>(true);
                        RootObjectDefinition mdef = new RootObjectDefinition(m.ReturnType,
                            scope == null || scope.ObjectScope == ObjectScope.Singleton);
                        mdef.FactoryMethod = m;
                        mdef.FactoryObjectName = name;
                        AddDependsOn(mdef, m);
                        RegisterObjectDefinition(m.Name, mdef);
                    }
                }
            }
            List<IObjectFactoryPostProcessor> processors = names.ToList()
                .Where(n => typeof(IObjectFactoryPostProcessor).IsAssignableFrom(definitions[n].ObjectType))
                .Select(n => (IObjectFactoryPostProcessor)GetObject(n)).ToList();
            foreach (IObjectDefinitionRegistryPostProcessor p in processors.OfType<IObjectDefinitionRegistryPostProcessor>())
            {
                p.PostProcessObjectDefinitionRegistry(this);
            }
            foreach (IObjectFactoryPostProcessor p in processors)
            {
                p.PostProcessObjectFactory(this);
            }
            foreach (string name in names.ToList())
            {
                if (definitions[name].IsSingleton) GetObject(name);
            }
        }

        public void RegisterObjectDefinition(string name, IObjectDefinition definition)
        {
            lock (sync)
            {
                if (!definitions.ContainsKey(name)) names.Add(name);
                definitions[name] = definition;
                singletons.Remove(name);
            }
        }

        public bool ContainsObject(string name)
        {
            return definitions.ContainsKey(name);
        }

        public bool IsSingleton(string name)
        {
            return Definition(name).IsSingleton;
        }

        public IList<string> GetObjectDefinitionNames()
        {
            return names.ToList();
        }

        /// <summary>
        /// includeAncestors is ignored; this context has no parent, so the result is the same list
        /// either way.
        /// </summary>
        public IList<string> GetObjectDefinitionNames(bool includeAncestors)
        {
            return names.ToList();
        }

        /// <summary>
        /// There is no handling of the "&amp;" prefix, so "&amp;name" gives
        /// NoSuchObjectDefinitionException instead of the factory object itself as in Spring.NET;
        /// the IFactoryObject product is also fetched again on every call, not cached as a
        /// singleton.
        /// </summary>
        public object GetObject(string name)
        {
            object o = GetRawObject(name);
            IFactoryObject factory = o as IFactoryObject;
            return factory != null ? factory.GetObject() : o;
        }

        /// <summary>取对象本身(IFactoryObject 不取其产品)。单例在初始化([PostConstruct]等)之前即登记，初始化中可引用自身</summary>
        private object GetRawObject(string name)
        {
            IObjectDefinition def = Definition(name);
            try
            {
                if (!def.IsSingleton) return Initialize(Instantiate(def));
                lock (sync)
                {
                    object o;
                    if (!singletons.TryGetValue(name, out o))
                    {
                        o = Instantiate(def);
                        singletons[name] = o;
                        try
                        {
                            Initialize(o);
                        }
                        catch
                        {
                            singletons.Remove(name);
                            throw;
                        }
                    }
                    return o;
                }
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private IObjectDefinition Definition(string name)
        {
            IObjectDefinition def;
            if (name == null || !definitions.TryGetValue(name, out def)) throw new NoSuchObjectDefinitionException(name);
            return def;
        }

        private object Instantiate(IObjectDefinition def)
        {
            RootObjectDefinition root = def as RootObjectDefinition;
            if (root != null) foreach (string d in root.DependsOn) GetObject(d);
            if (root != null && root.FactoryMethod != null)
            {
                object config = GetRawObject(root.FactoryObjectName);
                MethodInfo baseCall = config.GetType().GetMethod("__base_" + root.FactoryMethod.Name, Type.EmptyTypes);
                return (baseCall ?? root.FactoryMethod).Invoke(config, null);
            }
            Type type = def.ObjectType;
            if (type.IsDefined(typeof(ConfigurationAttribute), true)) type = ConfigProxy(type);
            object o = Activator.CreateInstance(type, true);
            FieldInfo ctx = type.GetField("__ctx");
            if (ctx != null) ctx.SetValue(o, new Func<string, object>(GetRawObject));
            return o;
        }

        private static object Initialize(object o)
        {
            if (o == null) return null;
            IInitializingObject init = o as IInitializingObject;
            if (init != null) init.AfterPropertiesSet();
            foreach (MethodInfo m in o.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (m.IsDefined(typeof(PostConstructAttribute), true) && m.GetParameters().Length == 0) m.Invoke(o, null);
            }
            return o;
        }

        private static void AddDependsOn(RootObjectDefinition def, MemberInfo member)
        {
            DependsOnAttribute dependsOn = member.GetCustomAttribute<DependsOnAttribute>(true);
            if (dependsOn != null) foreach (string d in dependsOn.Names) def.DependsOn.Add(d);
        }

        private static bool IsComponent(Type type)
        {
            return type.IsDefined(typeof(ConfigurationAttribute), true) || type.IsDefined(typeof(ComponentAttribute), true);
        }

        private static IEnumerable<Assembly> ApplicationAssemblies()
        {
            List<Assembly> result = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !a.GlobalAssemblyCache).ToList();
            string bin = AppDomain.CurrentDomain.RelativeSearchPath;
            bin = string.IsNullOrEmpty(bin) ? AppDomain.CurrentDomain.BaseDirectory : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, bin);
            foreach (string dir in bin.Split(';').Where(Directory.Exists))
            {
                foreach (string file in Directory.GetFiles(dir, "*.dll"))
                {
                    try
                    {
                        AssemblyName an = AssemblyName.GetAssemblyName(file);
                        if (!result.Any(a => a.GetName().Name == an.Name)) result.Add(Assembly.Load(an));
                    }
                    catch (Exception) { }
                }
            }
            return result;
        }

        private static readonly Dictionary<Type, Type> proxies = new Dictionary<Type, Type>();
        private static ModuleBuilder proxyModule;

        /// <summary>配置类的子类：虚 [ObjectDef] 方法改为向容器取对象，原方法体经 __base_方法名 调用</summary>
        private static Type ConfigProxy(Type type)
        {
            lock (proxies)
            {
                Type proxy;
                if (proxies.TryGetValue(type, out proxy)) return proxy;
                List<MethodInfo> methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m =>
                    m.IsVirtual && !m.IsFinal && m.GetParameters().Length == 0 && m.IsDefined(typeof(ObjectDefAttribute), true)).ToList();
                if (!type.IsPublic || type.IsSealed || methods.Count == 0 || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    proxies[type] = type;
                    return type;
                }
                if (proxyModule == null)
                {
                    proxyModule = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Spring.CodeConfigProxies"),
                        AssemblyBuilderAccess.Run).DefineDynamicModule("Spring.CodeConfigProxies");
                }
                TypeBuilder tb = proxyModule.DefineType(type.FullName + "__Proxy", TypeAttributes.Public | TypeAttributes.Class, type);
                FieldBuilder ctx = tb.DefineField("__ctx", typeof(Func<string, object>), FieldAttributes.Public);
                ConstructorBuilder cb = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes);
                ILGenerator il = cb.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, type.GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Ret);
                foreach (MethodInfo m in methods)
                {
                    MethodBuilder over = tb.DefineMethod(m.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig,
                        m.ReturnType, Type.EmptyTypes);
                    il = over.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, ctx);
                    il.Emit(OpCodes.Ldstr, m.Name);
                    il.Emit(OpCodes.Callvirt, typeof(Func<string, object>).GetMethod("Invoke"));
                    il.Emit(OpCodes.Unbox_Any, m.ReturnType);
                    il.Emit(OpCodes.Ret);
                    tb.DefineMethodOverride(over, m);
                    MethodBuilder baseCall = tb.DefineMethod("__base_" + m.Name, MethodAttributes.Public, m.ReturnType, Type.EmptyTypes);
                    il = baseCall.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Call, m);
                    il.Emit(OpCodes.Ret);
                }
                proxy = tb.CreateType();
                proxies[type] = proxy;
                return proxy;
            }
        }
    }
}
