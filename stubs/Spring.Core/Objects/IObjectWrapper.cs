// Stand-in for Spring.NET (Spring.Core): Spring.Objects.IObjectWrapper — reads and writes properties of an object by name.
namespace Spring.Objects
{
    public interface IObjectWrapper
    {
        object WrappedInstance { get; }
        object GetPropertyValue(string propertyName);
        void SetPropertyValue(string propertyName, object val);
    }
}
