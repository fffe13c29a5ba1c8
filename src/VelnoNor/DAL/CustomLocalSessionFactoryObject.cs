using Spring.Data.NHibernate;
using NHibernate.Cfg;

namespace VelnoNor.DAL
{
    /// <summary> 
    /// creates a NHibernate session factory, adding the mapping assemblies to its configuration.
    /// </summary>
    public class CustomLocalSessionFactoryObject: LocalSessionFactoryObject
    {
        /// <summary>
        /// Base post-processing runs first, then the generated domain-object mappings are added as
        /// XML.
        /// </summary>
        protected override void PostProcessConfiguration(Configuration config)
        {
            base.PostProcessConfiguration(config);

            config.AddXml(DomainObjectMapping.HbmXml()); //实体映射(应用程序集中的 PanSchema.DomainObject)
        }
    }
}
