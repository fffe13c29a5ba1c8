// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.Config.IConfigurableListableObjectFactory — the
// factory handed to IObjectFactoryPostProcessor.PostProcessObjectFactory.
namespace Spring.Objects.Factory.Config
{
    public interface IConfigurableListableObjectFactory : IObjectFactory
    {
    }
}
