// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.IFactoryObject — an object definition whose product
// (GetObject()) is what the context hands out (e.g. Spring.Data.NHibernate LocalSessionFactoryObject → ISessionFactory).
namespace Spring.Objects.Factory
{
    public interface IFactoryObject
    {
        object GetObject();
    }
}
