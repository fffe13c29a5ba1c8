/*
 * Enumerates three database kinds; the many spellings of Oracle and SQL Server are aliases of 0
 * and 1, so parsing any of them yields the same value.
 */
namespace AlveLix
{
    /// <summary>
    /// 数据库类型（各处写法不同的成员为同一值）
    /// </summary>
    public enum PanDataBaseType
    {
        Oracle = 0,
        ORACLE = Oracle,
        oracle = Oracle,
        Oracle11 = Oracle,
        Orcale11 = Oracle,
        dtOracle = Oracle,
        ORA = Oracle,
        SqlServer = 1,
        SQLServer = SqlServer,
        SQLSERVER = SqlServer,
        SQLSERVER2005 = SqlServer,
        MSSQL = SqlServer,
        MSSql = SqlServer,
        DB_MSSQL = SqlServer,
        MYSQL = 2
    }
}
