// Stand-in for ODP.NET (Oracle.ManagedDataAccess) over Npgsql: the error a command raises, carrying the PostgreSQL error.
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleException : DbException
    {
        internal OracleException(NpgsqlException inner) : base(inner.Message, inner)
        {
        }
    }
}
