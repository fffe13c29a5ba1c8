/*
 * Declares the session-aware data layer typed against AbstractDomainObject and SimpleSqlObject. It
 * covers entity CRUD, statement batches passed as arrays, procedure and scalar execution, and
 * queries built from SQL objects with paging and workflow variants. It also covers card-based id
 * and document-number generation, transactions through a TransactionDelegate, and generic entity
 * access. Its signatures follow IBaseDaoFacade, with typed domain and SQL objects in place of
 * object and raw strings.
 */
using System;
using System.Collections;
using System.Data;
using Spring.Data.Common;
using AlveLix;
using VelnoNor.Core;
using Spring.Transaction.Support;

namespace VelnoNor.DAL
{
	//INHibernateDao 的元数据访问扩展
	public interface IDomainDao
	{
		AbstractDomainObject @get(PanSession session,Type type,decimal id);
		/// <summary>
		/// Taking AbstractDomainObject means these writes get a record id from the log advices,
		/// which read ids only from arguments of that type.
		/// </summary>
		AbstractDomainObject insert(PanSession session,AbstractDomainObject obj);
		string update(PanSession session,AbstractDomainObject obj);
		string delete(PanSession session,AbstractDomainObject obj);

		IList getList(PanSession session,string hql);
		int delete(PanSession session,string queryString);

		DataSet ExecuteDataSetByProcedure(PanSession session, string procedureName);
		/// <summary>
		/// Takes statements, table names and parameter sets as three arrays in one call.
		/// </summary>
		DataSet ExecuteDataSet(PanSession session, string[] strSQL, string[] TableName, IDbParameters[] dbParameters);
		int ExecuteNonQueryList(PanSession session, string[] strSQL);
		int ExecuteNonQueryListWithParam(PanSession session, string[] strSQL, IDbParameters[] dbParameters);

		int ExecuteProcedure(PanSession session, string procedureName);
		int ExecuteProcedure(PanSession session, string procedureName, IDbParameters dbParameters);

		object ExecuteScalarByProcedure(PanSession session, string procedureName);
		object ExecuteScalar(PanSession session, string strSQL, IDbParameters dbParameters);

		string exec_spwithhibernate(PanSession session,string proName,PanDBParameters dbParameters);
        int RunProcedureWithHibernate(PanSession session, string proName, PanDBParameters dbParameters);

		DataSet select(PanSession session,SimpleSqlObject sqlObject);
		DataSet select(PanSession session,SimpleSqlObject sqlObject,decimal start,decimal last);

		DataSet selectPro(PanSession session,string ProName,IDbParameters dbParameters);
        DataSet selectPro(PanSession session, string ProName, IDbParameters dbParameters, string[] CursorCollection);
		
        /// <summary>
        /// 动态卡Sql查询，无DataPurview非动态查询
        /// </summary>
        /// <param name="session">用户Session</param>
        /// <param name="sqlObject">查询Sql</param>
        /// <returns></returns>
        DataSet selectSql(PanSession session, SimpleSqlObject sqlObject);

        /// <summary>
        /// The only query here without a session. The null default for dbParameters is fixed at
        /// each call site at compile time, so callers that omit it pass null.
        /// </summary>
        DataSet selectSqlWithoutCheck(string sql, IDbParameters dbParameters = null);
        DataSet selectSqlExternal(PanSession session, string sql);
        DataSet selectSqlExternal(PanSession session, string sql, IDbParameters dbParameters);
        DataSet selectWorkFlow(PanSession session, SimpleSqlObject sqlObject, decimal start, decimal last);
                
		object selectScalar(PanSession session,string sql);
        object selectScalar(PanSession session, SimpleSqlObject sqlObject);
        /// <summary>
        /// Looks up a scalar by card name, card field name and field value rather than by SQL text.
        /// </summary>
        object selectScalar(PanSession session, string CardName, string CardFieldName, string FieldValue);
		object selectScalarByProcedure(PanSession session,string procedureName);
		object selectScalarByProcedure(PanSession session, string procedureName, IDbParameters dbParameters);

        int RunProcedure(PanSession session, string proName, IDbParameters dbParameters);
		string exec_sp(PanSession session,string spName,IDbParameters dbParameters);

		int exec_sql(PanSession session,string sql);
		int exec_sqlwithParam(PanSession session,string sql,IDbParameters dbParameters);
		
		//EBPB方式产生ID和单据号
        decimal GetNextID(string CardName);
        string GetNextNo(PanSession session, string CardName, string FieldName, string Prefix, string Suffix);
        			
		Decimal getNextId(PanSession session, string name,int count);
	
		//事务封装
		object exec_tx(PanSession session,TransactionDelegate txDelegate);
		object exec_tx(PanSession session,TransactionDelegate txDelegate,IsolationLevel isolationLevel);

		//数据类型无关的泛型DAO
		T SelectEntity<T>(PanSession session, Decimal id);
		void UpdateEntity<T>(PanSession session, T obj);
		T InsertEntity<T>(PanSession session,T obj);
	}
}
