/*
 * Spring.NET code configuration that wires the data layer. One Oracle-backed provider is built
 * from the PanSchema connection string and handed to the ADO, sequence, transaction-manager and
 * NHibernate session-factory definitions; these feed BaseDao, which DomainDao wraps in an advised
 * proxy. After construction the init method pushes the Oracle dialect, the provider and two DAOs
 * into static helpers, so code using those helpers depends on this class having run. Methods are
 * virtual so the container can intercept calls between definitions and return its managed object.
 */
using System.Collections.Generic;
using System.Configuration;
using Oracle.ManagedDataAccess.Client;
using Spring.Aop.Framework;
using Spring.Context.Attributes;
using Spring.Data.Common;
using Spring.Data.Core;
using Spring.Objects.Factory.Attributes;
using Spring.Transaction;
using VelnoNor.Aspects;
using VelnoNor.Utils;

namespace VelnoNor.DAL
{
    /// <summary>
    /// 数据访问层对象注册：数据库供应者(Oracle客户端，连接串取 connectionStrings["PanSchema"])、ADO/NHibernate/序列/事务DAO、
    /// BaseDao、DomainDao；初始化时设置 ParamUtil 的方言(Oracle)和供应者、数据权限的DAO
    /// </summary>
    [Configuration]
    public class DalConfiguration
    {
        [PostConstruct]
        public void DalConfigurationInit()
        {
            ParamUtil.setDbDialect(new OracleDialect());
            ParamUtil.setDbProvider(DbProvider());
            DataPurviewHelper.setAdoDao(AdoDao());
            DataPurviewHelper.setHibernateDao(HibernateDao());
        }

        [ObjectDef]
        public virtual IDbProvider DbProvider()
        {
            // The Oracle client types build connections, commands, parameters and adapters; bind
            // parameters use the ":" prefix.
            DbProvider provider = new DbProvider(typeof(OracleConnection), typeof(OracleCommand), typeof(OracleParameter), typeof(OracleDataAdapter), null, ":", false);
            // A missing PanSchema entry makes the indexer return null and this line throw
            // NullReferenceException.
            provider.ConnectionString = ConfigurationManager.ConnectionStrings["PanSchema"].ConnectionString;
            AdoDbProviderImpl adoDbProvider = new AdoDbProviderImpl();
            adoDbProvider.dBProvider = provider;
            // Each call also stores the provider in a static on PanNpgsqlDriver, the driver class
            // named for NHibernate below.
            PanNpgsqlDriver.DbProvider = adoDbProvider;
            return adoDbProvider;
        }

        [ObjectDef]
        public virtual IPlatformTransactionManager TransactionManager()
        {
            return new AdoPlatformTransactionManager(DbProvider());
        }

        [ObjectDef]
        public virtual CustomLocalSessionFactoryObject SessionFactory()
        {
            CustomLocalSessionFactoryObject factory = new CustomLocalSessionFactoryObject();
            factory.DbProvider = DbProvider();
            // hbm2ddl.keywords set to none stops NHibernate from importing database keywords or
            // auto-quoting names.
            factory.HibernateProperties = new Dictionary<string, string>
            {
                { "dialect", "NHibernate.Dialect.PostgreSQL83Dialect" },
                { "connection.driver_class", typeof(PanNpgsqlDriver).AssemblyQualifiedName },
                { "hbm2ddl.keywords", "none" }
            };
            return factory;
        }

        [ObjectDef]
        public virtual IAdoDao AdoDao()
        {
            AdoDaoImpl dao = new AdoDaoImpl();
            dao.DbProvider = DbProvider();
            return dao;
        }

        [ObjectDef]
        public virtual IHibernateDao HibernateDao()
        {
            HibernateDaoImpl dao = new HibernateDaoImpl();
            // The DAO takes the session factory built by the factory object, not the factory
            // object itself.
            dao.SessionFactory = SessionFactory().SessionFactory;
            dao.DbProvider = DbProvider();
            return dao;
        }

        [ObjectDef]
        public virtual ISequenceDao SequenceDao()
        {
            SequenceDaoImpl dao = new SequenceDaoImpl();
            dao.DbProvider = DbProvider();
            return dao;
        }

        [ObjectDef]
        public virtual ITransactionDao TxDao()
        {
            TransactionDaoImpl dao = new TransactionDaoImpl();
            dao.TransactionManager = TransactionManager();
            return dao;
        }

        [ObjectDef]
        public virtual IBaseDaoFacade BaseDao()
        {
            BaseDaoImpl dao = new BaseDaoImpl();
            dao.setAdoDao(AdoDao());
            dao.setHibernateDao(HibernateDao());
            dao.setSequenceDao(SequenceDao());
            dao.setTxDao(TxDao());
            return dao;
        }

        [ObjectDef]
        public virtual IDomainDao DomainDao()
        {
            DomainDaoImpl dao = new DomainDaoImpl();
            dao.setBaseDao(BaseDao());
            // 切面：操作日志、数据访问异常
            ProxyFactory factory = new ProxyFactory(dao);
            factory.AddAdvice(new LogBeforeAdvice());
            factory.AddAdvice(new DataAccessThrowsAdvice());
            // Callers receive the proxy, so every IDomainDao call passes through both advices.
            return (IDomainDao)factory.GetProxy();
        }
    }
}
