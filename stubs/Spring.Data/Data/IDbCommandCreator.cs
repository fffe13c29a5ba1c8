// Stand-in for Spring.NET (Spring.Data): Spring.Data.IDbCommandCreator — only named as a return type by callers.
namespace Spring.Data
{
    public interface IDbCommandCreator
    {
    }
}
