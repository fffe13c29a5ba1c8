// Stand-in for ODP.NET (Oracle.ManagedDataAccess) over Npgsql: the provider-specific parameter types the program names
// (numbers as in ODP.NET).
namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Blob = 102,
        RefCursor = 121
    }
}
