// Stand-in for Spring.NET (Spring.Data.NHibernate): Spring.Data.NHibernate.LocalSessionFactoryObject — builds the
// NHibernate ISessionFactory from HibernateProperties and the DbProvider's connection string;
// subclasses adjust the configuration in PostProcessConfiguration. As a context object it hands out the session factory.
using System.Collections.Generic;
using NHibernate;
using NHibernate.Cfg;
using Spring.Data.Common;
using Spring.Objects.Factory;

namespace Spring.Data.NHibernate
{
    public class LocalSessionFactoryObject : IFactoryObject, IInitializingObject
    {
        public LocalSessionFactoryObject()
        {
            HibernateProperties = new Dictionary<string, string>();
        }

        public IDbProvider DbProvider { get; set; }

        public IDictionary<string, string> HibernateProperties { get; set; }

        public ISessionFactory SessionFactory { get; private set; }

        public void AfterPropertiesSet()
        {
            Configuration config = new Configuration();
            foreach (KeyValuePair<string, string> p in HibernateProperties) config.SetProperty(p.Key, p.Value);
            if (DbProvider != null && !HibernateProperties.ContainsKey(Environment.ConnectionString))
            {
                config.SetProperty(Environment.ConnectionString, DbProvider.ConnectionString);
            }
            PostProcessConfiguration(config);
            SessionFactory = config.BuildSessionFactory();
        }

        protected virtual void PostProcessConfiguration(Configuration config)
        {
        }

        public object GetObject()
        {
            return SessionFactory;
        }
    }
}
