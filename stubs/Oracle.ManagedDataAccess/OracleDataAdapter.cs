// Stand-in for ODP.NET (Oracle.ManagedDataAccess) over Npgsql: fills a DataSet from an OracleCommand (one table per
// result set or ref cursor).
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataAdapter : DbDataAdapter
    {
    }
}
