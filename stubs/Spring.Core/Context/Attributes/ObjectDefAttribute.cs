// Stand-in for Spring.NET (Spring.Core): Spring.Context.Attributes.ObjectDefAttribute — a [Configuration] method whose
// result is the object named by the method.
using System;

namespace Spring.Context.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ObjectDefAttribute : Attribute
    {
    }
}
