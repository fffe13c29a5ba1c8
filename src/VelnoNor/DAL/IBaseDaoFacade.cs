/*
 * Declares the session-aware facade that business code calls: object CRUD by type and id or by
 * query string, queries, scalars, procedures and SQL execution, sequence numbers, and
 * transactional execution through a TransactionDelegate. Every operation except the sequence
 * methods takes a PanSession first and the SQL, procedure name, object or delegate second, which
 * is the argument layout the log advices read.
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
	public interface IBaseDaoFacade
	{
		object get(PanSession session,Type type,decimal id);
		object insert(PanSession session,object obj);
		/// <summary>
		/// update and delete of an object return a string, while insert returns the inserted
		/// object.
		/// </summary>
		string update(PanSession session,object obj);
		string delete(PanSession session,object obj);

		object @get(PanSession session,string hql);
        IList getList(PanSession session, string hql);
		/// <summary>
		/// A string argument binds here rather than to delete(session, object), because string is
		/// the more specific parameter type; delete(s, "from X") resolves to this overload.
		/// </summary>
		int delete(PanSession session,string queryString);


		DataSet ExecuteDataSetByProcedure(PanSession session, string procedureName);
		object ExecuteScalarByProcedure(PanSession session, string procedureName);

		string exec_spwithhibernate(PanSession session,string proName,PanDBParameters dbParameters);
        int RunProcedureWithHibernate(PanSession session, string proName, PanDBParameters dbParameters);

		DataSet select(PanSession session,string sql);
		DataSet select(PanSession session,string sqlWithParam,IDbParameters dbParameters);
		DataSet select(PanSession session,string sql,decimal start,decimal last);
		DataSet select(PanSession session,string sqlWithParam,IDbParameters dbParameters,decimal start,decimal last);

		DataSet selectPro(PanSession session,string ProName,IDbParameters dbParameters);
        DataSet selectPro(PanSession session, string ProName, IDbParameters dbParameters, string[] CursorCollection);
		
        /// <summary>
        /// 动态卡Sql查询，供业务逻辑层使用:拼不定是卡字段
        /// </summary>
        /// <param name="session">用户Session</param>
        /// <param name="sql">查询Sql</param>
        /// <returns></returns>
        DataSet selectSql(PanSession session, string sql);
        DataSet selectSql(PanSession session, string sqlWithParam, IDbParameters dbParameters);
		DataSet selectWorkFlow(PanSession session,string sqlWithParam,IDbParameters dbParameters,decimal start,decimal last);

		object selectScalar(PanSession session,string sql);
		object selectScalar(PanSession session, string sqlWithParam,IDbParameters dbParameters);
		object selectScalarByProcedure(PanSession session,string procedureName);
		object selectScalarByProcedure(PanSession session, string procedureName, IDbParameters dbParameters);

		int RunProcedure(PanSession session,string spName);
		int RunProcedure(PanSession session, string proName, IDbParameters dbParameters);
		string exec_sp(PanSession session,string spName,IDbParameters dbParameters);

		int exec_sql(PanSession session,string sql);
		int exec_sqlwithParam(PanSession session,string sql,IDbParameters dbParameters);
		
		 String getNextNo(AdSequence seq);
        
		Decimal getNextId(string name);
		Decimal getNextId(string name,int count);

        //事务封装
        object exec_tx(PanSession session, TransactionDelegate txDelegate);
        /// <summary>
        /// This overload also sets a System.Data.IsolationLevel for the transaction.
        /// </summary>
        object exec_tx(PanSession session, TransactionDelegate txDelegate, IsolationLevel isolationLevel);

        DataSet DataSetCreateByProcedure(PanSession session, string procedureName);
	}
}
