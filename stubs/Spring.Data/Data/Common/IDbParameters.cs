// Stand-in for Spring.NET (Spring.Data): Spring.Data.Common.IDbParameters — the parameters of one command, named and
// typed by the IDbProvider; parameterType is a DbType or the provider's own type enum (e.g. OracleDbType).
using System;
using System.Data;

namespace Spring.Data.Common
{
    public interface IDbParameters
    {
        int Add(object parameterValue);
        IDbDataParameter Add(string name, Enum parameterType);
        IDbDataParameter Add(string name, Enum parameterType, int size);
        IDbDataParameter Add(string name, Enum parameterType, int size, string sourceColumn);
        IDbDataParameter AddInOut(string name, Enum parameterType);
        IDbDataParameter AddInOut(string name, Enum parameterType, int size);
        IDbDataParameter AddOut(string name, Enum parameterType);
        IDbDataParameter AddOut(string name, Enum parameterType, int size);
        IDbDataParameter AddReturn(string name, Enum parameterType);
        IDbDataParameter AddReturn(string name, Enum parameterType, int size);
        void AddParameter(IDataParameter dbParameter);
        IDbDataParameter AddParameter(string name, Enum parameterType, ParameterDirection direction, bool isNullable,
            byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue);
        IDbDataParameter AddParameter(string name, Enum parameterType, int size, ParameterDirection direction, bool isNullable,
            byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue);
        void AddRange(Array values);
        IDbDataParameter AddWithValue(string name, object parameterValue);
        object GetValue(string name);
        void SetValue(string name, object parameterValue);
        int Count { get; }
        IDataParameterCollection DataParameterCollection { get; }
        IDataParameter this[int index] { get; set; }
        IDataParameter this[string parameterName] { get; set; }
    }
}
