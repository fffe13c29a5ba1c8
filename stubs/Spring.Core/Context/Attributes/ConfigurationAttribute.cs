// Stand-in for Spring.NET (Spring.Core): Spring.Context.Attributes.ConfigurationAttribute — marks a code-config class;
// the context registers it as an object (named by its class) and each of its [ObjectDef] methods as an object.
using System;

namespace Spring.Context.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationAttribute : Attribute
    {
    }
}
