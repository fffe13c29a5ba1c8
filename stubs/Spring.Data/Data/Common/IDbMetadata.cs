// Stand-in for Spring.NET (Spring.Data): Spring.Data.Common.IDbMetadata — the description of a provider; callers only
// pass it on (a wrapping provider hands out the one of the provider it wraps, ConnectionUtils keys transactions by it).
namespace Spring.Data.Common
{
    public interface IDbMetadata
    {
    }
}
