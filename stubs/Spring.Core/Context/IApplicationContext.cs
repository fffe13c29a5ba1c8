// Stand-in for Spring.NET (Spring.Core): Spring.Context.IApplicationContext — the container the application looks its
// objects up in.
using System.Collections.Generic;
using Spring.Objects.Factory;

namespace Spring.Context
{
    public interface IApplicationContext : IObjectFactory
    {
        IList<string> GetObjectDefinitionNames();
        IList<string> GetObjectDefinitionNames(bool includeAncestors);
    }
}
