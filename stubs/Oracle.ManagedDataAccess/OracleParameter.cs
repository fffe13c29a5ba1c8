// Stand-in for ODP.NET (Oracle.ManagedDataAccess) over Npgsql: a parameter. A text or null value goes to PostgreSQL
// untyped, taking the type the SQL needs there, as Oracle converts a bound string; dates go as timestamp, binary as
// bytea, numbers as numbers.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleParameter : DbParameter
    {
        private DbType _dbType = DbType.String;

        public OracleParameter()
        {
            Direction = ParameterDirection.Input;
            SourceVersion = DataRowVersion.Current;
        }

        public OracleParameter(string parameterName, OracleDbType type) : this()
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleDbType OracleDbType { get; set; }
        public override DbType DbType { get { return _dbType; } set { _dbType = value; } }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { _dbType = DbType.String; }

        /// <summary>参数名（去掉 : 或 @ 前缀）</summary>
        internal string BareName
        {
            get { return (ParameterName ?? "").TrimStart(':', '@'); }
        }

        internal NpgsqlParameter ToNpgsql(string name)
        {
            object v = Value ?? DBNull.Value;
            if (v is byte[] || OracleDbType == OracleDbType.Blob || _dbType == DbType.Binary)
                return new NpgsqlParameter(name, NpgsqlDbType.Bytea) { Value = v };
            if (v is DateTime)
                return new NpgsqlParameter(name, NpgsqlDbType.Timestamp) { Value = v };
            if (v is string || v == DBNull.Value)
                return new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = v };
            return new NpgsqlParameter(name, v);
        }
    }
}
