// Stand-in for Spring.NET (Spring.Data): Spring.Data.Common.IDbParametersBuilder / IDbParameterConfigurer /
// DbParametersBuilder — builds parameters one by one (Create().Name(..).Type(..).Value(..)); GetParameters() gives
// those built so far.
using System;
using System.Collections.Generic;
using System.Data;

namespace Spring.Data.Common
{
    public interface IDbParameterConfigurer
    {
        IDbParameterConfigurer Name(string name);
        IDbParameterConfigurer Type(Enum parameterType);
        IDbParameterConfigurer Value(object parameterValue);
    }

    public interface IDbParametersBuilder
    {
        IDbParameterConfigurer Create();
        IDbParameters GetParameters();
    }

    public class DbParametersBuilder : IDbParametersBuilder
    {
        private readonly IDbProvider dbProvider;
        private readonly List<IDbDataParameter> built = new List<IDbDataParameter>();

        public DbParametersBuilder(IDbProvider dbProvider)
        {
            this.dbProvider = dbProvider;
        }

        public IDbParameterConfigurer Create()
        {
            IDbDataParameter p = dbProvider.CreateParameter();
            built.Add(p);
            return new Configurer(p, dbProvider);
        }

        public IDbParameters GetParameters()
        {
            DbParameters parameters = new DbParameters(dbProvider);
            foreach (IDbDataParameter p in built) parameters.AddParameter(p);
            return parameters;
        }

        private class Configurer : IDbParameterConfigurer
        {
            private readonly IDbDataParameter p;
            private readonly IDbProvider dbProvider;

            public Configurer(IDbDataParameter p, IDbProvider dbProvider)
            {
                this.p = p;
                this.dbProvider = dbProvider;
            }

            public IDbParameterConfigurer Name(string name)
            {
                p.ParameterName = dbProvider.CreateParameterNameForCollection(name);
                return this;
            }

            public IDbParameterConfigurer Type(Enum parameterType)
            {
                DbParameters.SetType(p, parameterType);
                return this;
            }

            public IDbParameterConfigurer Value(object parameterValue)
            {
                p.Value = parameterValue ?? DBNull.Value;
                return this;
            }
        }
    }
}
