// Stand-in for Spring.NET (Spring.Core): Spring.Stereotype.ServiceAttribute — a [Component] of the service layer.
using System;

namespace Spring.Stereotype
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : ComponentAttribute
    {
        public ServiceAttribute(string name) : base(name) { }
    }
}
