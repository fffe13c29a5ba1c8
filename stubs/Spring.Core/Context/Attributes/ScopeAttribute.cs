// Stand-in for Spring.NET (Spring.Core): Spring.Context.Attributes.ScopeAttribute / ObjectScope — singleton (one cached
// instance, the default) or prototype (a new instance per lookup).
using System;

namespace Spring.Context.Attributes
{
    public enum ObjectScope
    {
        Singleton,
        Prototype
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class ScopeAttribute : Attribute
    {
        public ScopeAttribute(ObjectScope scope)
        {
            ObjectScope = scope;
        }

        public ObjectScope ObjectScope { get; private set; }
    }
}
