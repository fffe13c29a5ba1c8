// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.Support.IObjectDefinitionRegistry.
using Spring.Objects.Factory.Config;

namespace Spring.Objects.Factory.Support
{
    public interface IObjectDefinitionRegistry
    {
        void RegisterObjectDefinition(string name, IObjectDefinition definition);
    }
}
