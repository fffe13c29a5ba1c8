// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.Support.RootObjectDefinition — an object made by
// its type's parameterless constructor, or by a [ObjectDef] method of a [Configuration] object.
using System;
using System.Collections.Generic;
using System.Reflection;
using Spring.Objects.Factory.Config;

namespace Spring.Objects.Factory.Support
{
    public class RootObjectDefinition : IObjectDefinition
    {
        public RootObjectDefinition(Type type, bool singleton)
        {
            ObjectType = type;
            IsSingleton = singleton;
            DependsOn = new List<string>();
        }

        public Type ObjectType { get; private set; }

        public bool IsSingleton { get; private set; }

        /// <summary>先于本对象创建的对象名</summary>
        internal IList<string> DependsOn { get; private set; }

        /// <summary>工厂方法([ObjectDef])及其所在配置对象名；为空时用构造函数创建</summary>
        internal MethodInfo FactoryMethod { get; set; }

        internal string FactoryObjectName { get; set; }
    }
}
