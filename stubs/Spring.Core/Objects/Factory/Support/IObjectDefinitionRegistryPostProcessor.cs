// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.Support.IObjectDefinitionRegistryPostProcessor —
// a scanned [Component] that may register more object definitions while the context starts.
using Spring.Objects.Factory.Config;

namespace Spring.Objects.Factory.Support
{
    public interface IObjectDefinitionRegistryPostProcessor : IObjectFactoryPostProcessor
    {
        void PostProcessObjectDefinitionRegistry(IObjectDefinitionRegistry registry);
    }
}
