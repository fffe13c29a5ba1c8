using Spring.Data.NHibernate;
using NHibernate.Cfg;

namespace VelnoNor.DAL
{
    /// <summary> 
    /// creates a NHibernate session factory, adding the mapping assemblies to its configuration.
    /// </summary>
    public class CustomLocalSessionFactoryObject: LocalSessionFactoryObject
    {
        protected override void PostProcessConfiguration(Configuration config)
        {
            base.PostProcessConfiguration(config);

            config.AddAssembly("VelnoNor.Framework"); //java的包名.类名,这里是程序集名
            config.AddAssembly("VelnoNor.DomainObject");
        }
    }
}
