// Stand-in for Spring.NET (Spring.Core): Spring.Util.ObjectUtils — creates an instance by its parameterless constructor.
using System;

namespace Spring.Util
{
    public static class ObjectUtils
    {
        public static object InstantiateType(Type type)
        {
            return Activator.CreateInstance(type, true);
        }
    }
}
