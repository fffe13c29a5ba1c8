// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.Attributes.PostConstructAttribute — the context calls
// the marked parameterless methods right after it creates the object.
using System;

namespace Spring.Objects.Factory.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PostConstructAttribute : Attribute
    {
    }
}
