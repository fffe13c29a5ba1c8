// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.IInitializingObject — called by the context once an
// object is created.
namespace Spring.Objects.Factory
{
    public interface IInitializingObject
    {
        void AfterPropertiesSet();
    }
}
