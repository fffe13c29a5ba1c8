// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.Config.IObjectDefinition — how the context makes one
// named object.
using System;

namespace Spring.Objects.Factory.Config
{
    public interface IObjectDefinition
    {
        Type ObjectType { get; }
        bool IsSingleton { get; }
    }
}
