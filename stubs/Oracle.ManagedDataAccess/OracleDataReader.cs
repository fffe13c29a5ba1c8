// Stand-in for ODP.NET (Oracle.ManagedDataAccess) over Npgsql: reads rows as ODP.NET hands them over: every number is a
// decimal (Oracle NUMBER), and names PostgreSQL folded to lower case come back upper-case, as Oracle folds them.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : DbDataReader
    {
        private readonly DbDataReader _inner;
        private readonly OracleConnection _closeConnection;

        internal OracleDataReader(DbDataReader inner, OracleConnection closeConnection)
        {
            _inner = inner;
            _closeConnection = closeConnection;
        }

        private static bool IsNumber(Type t)
        {
            return t == typeof(short) || t == typeof(int) || t == typeof(long) || t == typeof(float) || t == typeof(double);
        }

        public override object GetValue(int ordinal)
        {
            object v = _inner.GetValue(ordinal);
            return v != null && IsNumber(v.GetType()) ? Convert.ToDecimal(v) : v;
        }

        public override Type GetFieldType(int ordinal)
        {
            Type t = _inner.GetFieldType(ordinal);
            return IsNumber(t) ? typeof(decimal) : t;
        }

        public override string GetName(int ordinal)
        {
            string name = _inner.GetName(ordinal);
            // Only an all-lower-case name is raised to upper case: "num" becomes "NUM", but a
            // mixed-case alias such as "Num" keeps its case.
            return name == name.ToLowerInvariant() ? name.ToUpperInvariant() : name;
        }

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
                if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }

        public override bool Read()
        {
            try { return _inner.Read(); }
            catch (NpgsqlException e) { throw new OracleException(e); }
        }

        public override bool NextResult()
        {
            try { return _inner.NextResult(); }
            catch (NpgsqlException e) { throw new OracleException(e); }
        }

        public override void Close()
        {
            _inner.Close();
            if (_closeConnection != null) _closeConnection.Close();
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return _inner.Depth; } }
        public override int FieldCount { get { return _inner.FieldCount; } }
        public override bool HasRows { get { return _inner.HasRows; } }
        public override bool IsClosed { get { return _inner.IsClosed; } }
        public override int RecordsAffected { get { return _inner.RecordsAffected; } }
        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
        /// <summary>
        /// The schema table comes straight from the PostgreSQL reader. Unlike GetFieldType and
        /// GetName, its column types stay int or double rather than decimal, and its names keep
        /// PostgreSQL's lower case.
        /// </summary>
        public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
    }
}
