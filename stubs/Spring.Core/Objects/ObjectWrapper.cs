// Stand-in for Spring.NET (Spring.Core): Spring.Objects.ObjectWrapper — property access by name (case-insensitive),
// converting the value to the property type (IConvertible, an implicit operator, e.g. decimal → NullableDecimal, or
// the type's static Parse(string), e.g. string → NullableDateTime).
using System;
using System.Linq;
using System.Reflection;

namespace Spring.Objects
{
    public class ObjectWrapper : IObjectWrapper
    {
        private readonly object instance;

        public ObjectWrapper(object instance)
        {
            this.instance = instance;
        }

        public object WrappedInstance
        {
            get { return instance; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return Property(propertyName).GetValue(instance, null);
        }

        public void SetPropertyValue(string propertyName, object val)
        {
            PropertyInfo p = Property(propertyName);
            p.SetValue(instance, Convert(val, p.PropertyType), null);
        }

        private PropertyInfo Property(string name)
        {
            // Only a single top-level property name is resolved, whereas Spring.NET also handles
            // nested paths such as A.B and indexers; those, like missing properties, fail here
            // with ArgumentException instead of Spring's property exceptions.
            PropertyInfo p = instance.GetType().GetProperty(name,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (p == null)
            {
                throw new ArgumentException("Property '" + name + "' not found on " + instance.GetType().FullName);
            }
            return p;
        }

        private static object Convert(object val, Type target)
        {
            if (val == null || target.IsInstanceOfType(val))
            {
                return val;
            }
            MethodInfo op = target.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m =>
                m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType == val.GetType());
            if (op != null)
            {
                return op.Invoke(null, new object[] { val });
            }
            MethodInfo parse = val is string ? target.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null) : null;
            if (parse != null && parse.ReturnType == target)
            {
                return parse.Invoke(null, new[] { val });
            }
            Type t = Nullable.GetUnderlyingType(target) ?? target;
            return System.Convert.ChangeType(val, t);
        }
    }
}
