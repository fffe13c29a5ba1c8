// Stand-in for Spring.NET (Spring.Data): Spring.Data.Common.DbProvider — an IDbProvider over any ADO.NET provider,
// given its connection, command, parameter, data adapter and command builder types (parameterless constructors), the
// parameter prefix used in SQL (":" Oracle, "@" SQL Server) and whether the prefix is part of the collection name.
using System;
using System.Data;
using System.Data.Common;

namespace Spring.Data.Common
{
    public class DbProvider : IDbProvider, IDbMetadata
    {
        private readonly Type connectionType, commandType, parameterType, dataAdapterType, commandBuilderType;
        private readonly string parameterNamePrefix;
        private readonly bool useParameterPrefixInParameterCollection;

        public DbProvider(Type connectionType, Type commandType, Type parameterType, Type dataAdapterType,
            Type commandBuilderType, string parameterNamePrefix, bool useParameterPrefixInParameterCollection)
        {
            this.connectionType = connectionType;
            this.commandType = commandType;
            this.parameterType = parameterType;
            this.dataAdapterType = dataAdapterType;
            this.commandBuilderType = commandBuilderType;
            this.parameterNamePrefix = parameterNamePrefix;
            this.useParameterPrefixInParameterCollection = useParameterPrefixInParameterCollection;
        }

        public string ConnectionString { get; set; }

        public IDbMetadata DbMetadata
        {
            get { return this; }
        }

        public IDbCommand CreateCommand()
        {
            return (IDbCommand)Activator.CreateInstance(commandType);
        }

        public object CreateCommandBuilder()
        {
            return Activator.CreateInstance(commandBuilderType);
        }

        public IDbConnection CreateConnection()
        {
            IDbConnection conn = (IDbConnection)Activator.CreateInstance(connectionType);
            conn.ConnectionString = ConnectionString;
            return conn;
        }

        public IDbDataAdapter CreateDataAdapter()
        {
            return (IDbDataAdapter)Activator.CreateInstance(dataAdapterType);
        }

        public IDbDataParameter CreateParameter()
        {
            return (IDbDataParameter)Activator.CreateInstance(parameterType);
        }

        public string CreateParameterName(string name)
        {
            return name.StartsWith(parameterNamePrefix) ? name : parameterNamePrefix + name;
        }

        public string CreateParameterNameForCollection(string name)
        {
            if (useParameterPrefixInParameterCollection) return CreateParameterName(name);
            return name.StartsWith(parameterNamePrefix) ? name.Substring(parameterNamePrefix.Length) : name;
        }

        /// <summary>
        /// This stub returns the exception's message. Spring.NET's DbProvider instead extracts the
        /// provider's error code from the exception, as its metadata describes.
        /// </summary>
        public string ExtractError(Exception e)
        {
            return e.Message;
        }

        public bool IsDataAccessException(Exception e)
        {
            for (; e != null; e = e.InnerException)
            {
                if (e is DbException || e is DataException) return true;
            }
            return false;
        }
    }
}
