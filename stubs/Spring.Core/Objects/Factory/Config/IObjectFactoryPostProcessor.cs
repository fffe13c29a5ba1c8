// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.Config.IObjectFactoryPostProcessor — run by the context
// after all object definitions are registered, before objects are created.
namespace Spring.Objects.Factory.Config
{
    public interface IObjectFactoryPostProcessor
    {
        void PostProcessObjectFactory(IConfigurableListableObjectFactory factory);
    }
}
