// Stand-in for Spring.NET (Spring.Core): Spring.Context.Attributes.DependsOnAttribute — names of objects the context
// creates before this one.
using System;

namespace Spring.Context.Attributes
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(params string[] names)
        {
            Names = names;
        }

        public string[] Names { get; private set; }
    }
}
