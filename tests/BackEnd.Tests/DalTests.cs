/*
 * Tests the data access layer, first on plain objects and then against the database. The plain
 * tests cover the Oracle dialect's SQL fragments, query fields turned into a where clause with
 * named parameters, the DES password encoding and card names mapped to entity types. The database
 * tests cover the id sequence and a transaction that spans ADO.NET and NHibernate. They share a
 * DbProvider from Provider(), which is also handed to PanNpgsqlDriver, the driver class that
 * HibernateDao names for its session factory. AdoPlatformTransactionManager binds its connection
 * per thread under that provider, and the rollback test expects the ADO insert and the NHibernate
 * insert to be undone together.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NHibernate.Cfg;
using Oracle.ManagedDataAccess.Client;
using PanSchema.DomainObject;
using Spring.Data.Common;
using Spring.Data.Core;
using Spring.Transaction.Support;
using VelnoNor.DAL;
using VelnoNor.FileManipuLation;
using VelnoNor.Utils;
using AlveLix;
using Xunit;

namespace BackEnd.Tests
{
    public class DalTests
    {
        [Fact]
        public void OracleDialectBuildsEscapedDateFilterAndPeriods()
        {
            OracleDialect dialect = new OracleDialect();
            // The operator and date are written into the text as given, inside to_char with the
            // yyyy-mm-dd pattern.
            Assert.Equal(" to_char(d.DocDate,'yyyy-mm-dd') >= '2026-01-01'", dialect.Date2String("d.DocDate", ">=", "2026-01-01"));
            // A single quote in the value is doubled, so x'y becomes 'x''y' and cannot end the
            // literal early.
            Assert.Equal(" to_char(d.DocDate,'yyyy-mm-dd') = 'x''y'", dialect.Date2String("d.DocDate", "=", "x'y"));
            // Last7DaysLK is expected as a subquery that gives today at midnight minus 7 days.
            Assert.Equal("(select trunc(sysdate)-7 from dual)", dialect.GetDocDatePeriodSql(DatePeriodType.Last7DaysLK));
            Assert.Equal(PanDataBaseType.Oracle, dialect.ServiceDBType);
        }

        [Fact]
        public void QueryFieldsBecomeWhereClauseWithNamedParameters()
        {
            ParamUtil.setDbDialect(new OracleDialect());
            // With the prefix ':' and false, CreateParameterName turns param_0 into :param_0 for
            // the SQL text. CreateParameterNameForCollection strips a leading ':' for names in the
            // collection.
            ParamUtil.setDbProvider(new DbProvider(typeof(OracleConnection), typeof(OracleCommand), typeof(OracleParameter), typeof(OracleDataAdapter), null, ":", false));
            IDbParametersBuilder builder = ParamUtil.getDbParametersBuilder();
            StringBuilder where = new StringBuilder();
            // The = field is expected to become D_User.Code = :param_0 with admin as parameter 0.
            // The is field with an empty value is expected as D_User.CA is null, and only
            // parameter 0 is read back.
            ParamUtil.setQueryWhereAndParams(new List<QueryFieldData>
            {
                new QueryFieldData { Name = "D_User.Code", Type = "String", Value = "admin", Operator = "=" },
                new QueryFieldData { Name = "D_User.CA", Type = "String", Value = "", Operator = "is" }
            }, builder, where);
            string sql = where.ToString();
            Assert.StartsWith(" where 1=1", sql);
            Assert.Contains("D_User.Code = :param_0", sql);
            Assert.Contains("D_User.CA is null", sql);
            Assert.Equal("admin", ((IDataParameter)builder.GetParameters().DataParameterCollection[0]).Value);
        }

        [Fact]
        public void PasswordEncryptionMatchesSeededUser()
        {
            // The expected text is what DesEncrypt must give for 123456 if the seeded users'
            // stored passwords are to match. The next line checks that non-ASCII text survives a
            // round trip.
            Assert.Equal("kLgk18VCy9s=", StringDesEncryptDecrypt.DesEncrypt("123456"));
            Assert.Equal("管理员", StringDesEncryptDecrypt.DesDecrypt(StringDesEncryptDecrypt.DesEncrypt("管理员")));
        }

        [Fact]
        public void CardNameResolvesToEntityIgnoringCase()
        {
            // The card name D_User must match the entity type D_USER despite the different case,
            // and an unknown name must throw ArgumentException.
            Assert.Equal(typeof(D_USER), DomainObjectUtil.GetCardType("D_User"));
            Assert.Throws<ArgumentException>(() => DomainObjectUtil.GetCardType("NO_SUCH_CARD"));
        }

        // ---- need the database (TestApp.ConnectionString): made with db/schema.sql + db/seed.sql ----

        private static IDbProvider Provider()
        {
            DbProvider provider = new DbProvider(typeof(OracleConnection), typeof(OracleCommand), typeof(OracleParameter), typeof(OracleDataAdapter), null, ":", false);
            provider.ConnectionString = TestApp.ConnectionString;
            // PanNpgsqlDriver.DbProvider is static, so each call to Provider() replaces the
            // provider that the driver sees for every session factory in the process.
            PanNpgsqlDriver.DbProvider = provider;
            return provider;
        }

        private static HibernateDaoImpl HibernateDao(IDbProvider provider)
        {
            // This builds an NHibernate session factory over the given provider with
            // PanNpgsqlDriver as its driver class. The returned HibernateDaoImpl holds both the
            // factory and the same provider.
            CustomLocalSessionFactoryObject factory = new CustomLocalSessionFactoryObject();
            factory.DbProvider = provider;
            factory.HibernateProperties["dialect"] = "NHibernate.Dialect.PostgreSQL83Dialect";
            factory.HibernateProperties["connection.driver_class"] = typeof(PanNpgsqlDriver).AssemblyQualifiedName;
            // The value none stops NHibernate from reading reserved words from the database
            // metadata while it builds the factory.
            factory.HibernateProperties["hbm2ddl.keywords"] = "none";
            // This builds the factory from the properties set above, so SessionFactory is read
            // only after this call.
            factory.AfterPropertiesSet();
            HibernateDaoImpl dao = new HibernateDaoImpl();
            dao.SessionFactory = factory.SessionFactory;
            dao.DbProvider = provider;
            return dao;
        }

        [Fact]
        public void SequenceHandsOutConsecutiveBlocksAndStartsNewNames()
        {
            SequenceDaoImpl dao = new SequenceDaoImpl();
            dao.DbProvider = Provider();
            // Reserving a block of 5 for AD_LOG means the next call, with the name in lower case,
            // is expected to get first + 5 (if first is 100, it gets 105), so names match
            // regardless of case.
            decimal first = dao.getNextId("AD_LOG", 5);
            Assert.Equal(first + 5, dao.getNextId("ad_log"));
            // A name never used before, T plus the first 20 hex digits of a new Guid, is expected
            // to start at 100000000.
            Assert.Equal(100000000m, dao.getNextId("T" + Guid.NewGuid().ToString("N").Substring(0, 20)));
        }

        [Fact]
        public void TransactionRollsBackAdoAndHibernateWorkTogether()
        {
            IDbProvider provider = Provider();
            HibernateDaoImpl hibernateDao = HibernateDao(provider);
            AdoTemplate ado = new AdoTemplate(provider);
            TransactionDaoImpl txDao = new TransactionDaoImpl();
            txDao.TransactionManager = new AdoPlatformTransactionManager(provider);
            // Ticks % 1000000 keeps the id between 900000000 and 900999999 and varies it per run.
            // Ticks ending in 123456 give 900123456.
            decimal id = 900000000m + DateTime.Now.Ticks % 1000000;

            // The delegate inserts through ADO and NHibernate and then throws. The test expects
            // the same InvalidOperationException back from txExecute and, in the next two lines,
            // neither row to remain.
            Assert.Throws<InvalidOperationException>(() => txDao.txExecute(delegate(Spring.Transaction.ITransactionStatus s)
            {
                ado.ExecuteNonQuery(CommandType.Text, "insert into d_organization(id,code,name) values(" + id + ",'T','T')");
                hibernateDao.insert(new ROLESTREE { RoleId = id, RoleCode = "t" + id, RoleEnable = "Y" });
                throw new InvalidOperationException("rollback");
            }));
            Assert.Equal(0m, Convert.ToDecimal(ado.ExecuteScalar(CommandType.Text, "select count(*) from d_organization where id=" + id)));
            Assert.Null(hibernateDao.get(typeof(ROLESTREE), id));

            // The second transaction returns normally, so its NHibernate insert of the same id
            // must be visible afterwards.
            txDao.txExecute(delegate(Spring.Transaction.ITransactionStatus s)
            {
                return hibernateDao.insert(new ROLESTREE { RoleId = id, RoleCode = "t" + id, RoleEnable = "Y" });
            });
            // HQL names the entity by its full class name, and the RoleId read back by RoleCode
            // must equal id.
            Assert.Equal(id, Convert.ToDecimal(hibernateDao.get("select r.RoleId from PanSchema.DomainObject.ROLESTREE r where r.RoleCode='t" + id + "'")));
            // This deletes the committed row and expects exactly one, which leaves nothing behind.
            // The d_organization row was rolled back and needs no cleanup.
            Assert.Equal(1, hibernateDao.delete("from PanSchema.DomainObject.ROLESTREE r where r.RoleId=" + id));
        }
    }
}
