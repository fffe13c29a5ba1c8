/*
 * Declares building purview SQL from a role and an input SQL string.
 */
namespace VelnoNor.Utils.SqlParser
{
	public interface IDataPurviewSqlBuilder
	{
        string GetPurviewSql(string role, string sql);
	}
}
