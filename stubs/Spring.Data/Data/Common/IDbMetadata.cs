// Stand-in for Spring.NET (Spring.Data): Spring.Data.Common.IDbMetadata — how a provider names parameters.
namespace Spring.Data.Common
{
    public interface IDbMetadata
    {
        string ParameterNamePrefix { get; }
        bool UseParameterPrefixInParameterCollection { get; }
    }
}
