// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.IObjectFactory — objects looked up by name.
namespace Spring.Objects.Factory
{
    /// <summary>按名称取对象的工厂</summary>
    public interface IObjectFactory
    {
        object GetObject(string name);
        bool ContainsObject(string name);
        bool IsSingleton(string name);
    }
}
