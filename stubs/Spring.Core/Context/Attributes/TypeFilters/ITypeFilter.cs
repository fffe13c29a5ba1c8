// Stand-in for Spring.NET (Spring.Core): Spring.Context.Attributes.TypeFilters.ITypeFilter — a scan filter; types it
// matches are left out when given as exclude filter to CodeConfigApplicationContext.ScanAllAssemblies.
using System;

namespace Spring.Context.Attributes.TypeFilters
{
    public interface ITypeFilter
    {
        bool Match(Type type);
    }
}
