/*
 * Declares the session-free NHibernate access: entity get, insert, update and delete; HQL queries
 * with parameter values or row ranges; delete by query string; and procedure calls with
 * PanDBParameters.
 */
using System;
using System.Collections;
using NHibernate;
using AlveLix;

namespace VelnoNor.DAL
{
	public interface IHibernateDao
	{
		object get(Type type,decimal id);
		object get(string queryString,string alias,LockMode lockMode);
		object get(string hql);
		object @get(string hqlWithParam,object valueObj);
        IList getList(string queryString);

		object insert(object obj);
		string update(object obj);
		string delete(object obj);

		IList select(string hql);
		IList select(string hql,object valueObject);
		IList select(string hql,object[] values);
		IList select(string hql,int firstResult,int lastResult);
		
		int delete(string queryString);

		string exec_spwithhibernate(string proName,PanDBParameters dbParameters);
		int RunProcedureWithHibernate(string proName,PanDBParameters dbParameters);
	}
}
