// Stand-in for unmanaged ODP.NET (Oracle.DataAccess): the provider-specific parameter type 009 AdoDaoImpl names, with the
// same names and numbers as Oracle.ManagedDataAccess.Client.OracleDbType, so a parameter of the managed stand-in takes it
// by name or number.
namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        RefCursor = 121
    }
}
