// Stand-in for Spring.NET (Spring.Data): Spring.Data.Common.IDbProvider — makes the ADO.NET objects of one database
// provider and names parameters the provider's way.
using System;
using System.Data;

namespace Spring.Data.Common
{
    public interface IDbProvider
    {
        IDbCommand CreateCommand();
        object CreateCommandBuilder();
        IDbConnection CreateConnection();
        IDbDataAdapter CreateDataAdapter();
        IDbDataParameter CreateParameter();
        /// <summary>参数在 SQL 文本中的写法，如 :name / @name</summary>
        string CreateParameterName(string name);
        /// <summary>参数在参数集合中的名称</summary>
        string CreateParameterNameForCollection(string name);
        string ExtractError(Exception e);
        bool IsDataAccessException(Exception e);
        string ConnectionString { get; set; }
        IDbMetadata DbMetadata { get; }
    }
}
