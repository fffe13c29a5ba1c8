// Stand-in for Spring.NET (Spring.Core): Spring.Stereotype.ComponentAttribute — a class the context scan registers as
// a singleton object, named by the attribute or else by the class.
using System;

namespace Spring.Stereotype
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentAttribute : Attribute
    {
        public ComponentAttribute() { }

        public ComponentAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
