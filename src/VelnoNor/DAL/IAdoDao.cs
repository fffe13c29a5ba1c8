/*
 * Declares session-free ADO.NET operations that return DataSets, scalars or affected-row counts.
 * These cover plain and parameterised queries, paged queries, procedure calls, non-query execution
 * and id generation. IBaseDaoFacade exposes most of the same operations with a PanSession first.
 */
using System.Data;
using Spring.Data.Common;

namespace VelnoNor.DAL
{
	public interface IAdoDao
	{		
		DataSet select(string sql);
		DataSet select(string sqlWithParam,IDbParameters dbParameters);

		/// <summary>
		/// The start/last pair is the same window that IDbDialect.LimitQuery takes.
		/// </summary>
		DataSet select(string sql,decimal start,decimal last);
		DataSet select(string sqlWithParam,IDbParameters dbParameters,decimal start,decimal last);

		DataSet selectPro(string ProName,IDbParameters dbParameters);
		DataSet selectPro(string ProName,IDbParameters dbParameters, string[] CursorCollection);
       
		object selectScalar(string sql);
		object selectScalar(string sqlWithParam,IDbParameters dbParameters);

        object selectScalarByProcedure(string procedureName);
        object selectScalarByProcedure(string procedureName, IDbParameters dbParameters);

		DataSet selectSql(string sql);
		DataSet selectSql(string sqlWithParam,IDbParameters dbParameters);

		DataSet selectWorkFlow(string sqlWithParam,IDbParameters dbParameters,decimal start,decimal last);

		int RunProcedure(string proName);
		int RunProcedure(string proName,IDbParameters dbParameters);

		/// <summary>
		/// Unlike RunProcedure, which returns an int, exec_sp returns a string.
		/// </summary>
		string exec_sp(string spName,IDbParameters dbParameters);

		int exec_sql(string sql);
		int exec_sqlwithParam(string sql,IDbParameters dbParameters);

        DataSet DataSetCreateByProcedure(string procedureName);

        /// <summary>
        /// Id generation here is by name only, with no count overload as in ISequenceDao.
        /// </summary>
        decimal getNextIdByADO(string name);

	}
}
