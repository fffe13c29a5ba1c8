/*
 * Every public method passes a lambda to Run, which chooses the session and transaction handling,
 * so the query and update methods carry no transaction code of their own. The single-object get
 * overloads go through First and return the first row or null. The select overloads return the
 * whole list. The two procedure methods share CreateProcedureCommand, which ties the raw ADO.NET
 * command to whichever transaction the session is running under.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using NHibernate;
using Spring.Data.Common;
using Spring.Data.Support;
using AlveLix;

namespace VelnoNor.DAL
{
    /// <summary>
    /// NHibernate 实体访问：每次调用一个会话；在Spring事务(exec_tx)中时会话用该事务的连接并在调用结束时刷新，
    /// 否则在会话自己的事务中提交
    /// </summary>
    public class HibernateDaoImpl : IHibernateDao
    {
        /// <summary>
        /// This must be set before any call, because Run always opens its session from it.
        /// </summary>
        public ISessionFactory SessionFactory { get; set; }

        /// <summary>
        /// This is optional. When it is null, Run and CreateProcedureCommand skip the Spring
        /// lookup, and every call runs in a transaction the session owns.
        /// </summary>
        public IDbProvider DbProvider { get; set; }

        private object Run(Func<ISession, object> work)
        {
            // A non-null pair means Spring has bound a connection and transaction for this
            // provider to the current call.
            ConnectionTxPair pair = DbProvider == null ? null : ConnectionUtils.CurrentConnectionTxPair(DbProvider);
            if (pair != null)
            {
                // The session borrows the Spring connection and does not commit. Flush pushes
                // pending Save, Update and Delete SQL into the outer transaction; without it,
                // queued changes would be dropped when the session is disposed.
                using (ISession session = SessionFactory.WithOptions().Connection((DbConnection)pair.Connection).OpenSession())
                {
                    object result = work(session);
                    session.Flush();
                    return result;
                }
            }
            // If work throws, Commit is never reached and disposing the uncommitted transaction
            // rolls it back.
            using (ISession session = SessionFactory.OpenSession())
            using (ITransaction tx = session.BeginTransaction())
            {
                object result = work(session);
                tx.Commit();
                return result;
            }
        }

        /// <summary>
        /// An empty result gives null, so callers test for null instead of catching an exception.
        /// </summary>
        private static object First(IList list)
        {
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public object get(Type type, decimal id)
        {
            return Run(s => s.Get(type, id));
        }

        /// <summary>
        /// The lock mode applies to the HQL alias named by alias, for example an upgrade lock that
        /// turns into select ... for update; only the first row is returned.
        /// </summary>
        public object get(string queryString, string alias, LockMode lockMode)
        {
            return Run(s => First(s.CreateQuery(queryString).SetLockMode(alias, lockMode).List()));
        }

        public object get(string hql)
        {
            return Run(s => First(s.CreateQuery(hql).List()));
        }

        /// <summary>
        /// SetProperties fills each named parameter from the property of valueObj with the same
        /// name, so :code is read from valueObj.code.
        /// </summary>
        public object get(string hqlWithParam, object valueObj)
        {
            return Run(s => First(s.CreateQuery(hqlWithParam).SetProperties(valueObj).List()));
        }

        public IList getList(string queryString)
        {
            return select(queryString);
        }

        /// <summary>
        /// Returns the same instance. For classes mapped by DomainObjectMapping, its id must be set
        /// before this call.
        /// </summary>
        public object insert(object obj)
        {
            return Run(s => { s.Save(obj); return obj; });
        }

        /// <summary>
        /// 更新对象，成功返回"00"
        /// </summary>
        public string update(object obj)
        {
            // Failure never returns a different code: the exception propagates out of Run, and in
            // the session's own transaction the work is rolled back.
            return (string)Run(s => { s.Update(obj); return "00"; });
        }

        public string delete(object obj)
        {
            return (string)Run(s => { s.Delete(obj); return "00"; });
        }

        public IList select(string hql)
        {
            return (IList)Run(s => s.CreateQuery(hql).List());
        }

        public IList select(string hql, object valueObject)
        {
            return (IList)Run(s => s.CreateQuery(hql).SetProperties(valueObject).List());
        }

        /// <summary>
        /// Binds values[0] to the first positional placeholder, values[1] to the second, and so on.
        /// An empty array binds nothing, and a null array throws.
        /// </summary>
        public IList select(string hql, object[] values)
        {
            return (IList)Run(s =>
            {
                IQuery query = s.CreateQuery(hql);
                for (int i = 0; i < values.Length; i++)
                {
                    query.SetParameter(i, values[i]);
                }
                return query.List();
            });
        }

        /// <summary>
        /// lastResult is an inclusive row index. For example, firstResult 10 and lastResult 19 skip
        /// 10 rows and take 19 - 10 + 1 = 10 rows.
        /// </summary>
        public IList select(string hql, int firstResult, int lastResult)
        {
            return (IList)Run(s => s.CreateQuery(hql).SetFirstResult(firstResult).SetMaxResults(lastResult - firstResult + 1).List());
        }

        /// <summary>
        /// 按HQL查出对象后逐个删除，返回删除个数
        /// </summary>
        public int delete(string queryString)
        {
            return (int)Run(s =>
            {
                // All matches are loaded before deleting, so each removal goes through
                // NHibernate's per-entity delete, and the count is the number of objects loaded.
                IList list = s.CreateQuery(queryString).List();
                foreach (object obj in list)
                {
                    s.Delete(obj);
                }
                return list.Count;
            });
        }

        /// <summary>
        /// 调用存储过程(会话连接)，该存储过程返回flag和message
        /// </summary>
        public string exec_spwithhibernate(string proName, PanDBParameters dbParameters)
        {
            return (string)Run(s =>
            {
                IDbCommand cmd = CreateProcedureCommand(s, proName, dbParameters);
                // The output parameters are added after the caller's parameters, so the procedure
                // must declare flag (1 character) and message (up to 255) with these names.
                IDbDataParameter flag = AddOut(cmd, "flag", 1);
                IDbDataParameter message = AddOut(cmd, "message", 255);
                cmd.ExecuteNonQuery();
                string f = flag.Value as string;
                // Any flag other than Y or y, null included, counts as N. For example, flag y with
                // message ok gives "Y&ok", and a null message gives "N&".
                return (f == "Y" || f == "y" ? "Y" : "N") + "&" + (message.Value as string);
            });
        }

        public int RunProcedureWithHibernate(string proName, PanDBParameters dbParameters)
        {
            // Returns the row count that ExecuteNonQuery reports for the procedure.
            return (int)Run(s => CreateProcedureCommand(s, proName, dbParameters).ExecuteNonQuery());
        }

        private IDbCommand CreateProcedureCommand(ISession session, string proName, PanDBParameters dbParameters)
        {
            // A command made from the session's connection does not join a transaction by itself.
            // Enlist covers the session-owned path, and in Run's Spring path the session has no
            // NHibernate transaction, so the Spring transaction is set on the command directly.
            IDbCommand cmd = session.Connection.CreateCommand();
            if (session.GetCurrentTransaction() != null) session.GetCurrentTransaction().Enlist((DbCommand)cmd);
            else if (DbProvider != null)
            {
                ConnectionTxPair pair = ConnectionUtils.CurrentConnectionTxPair(DbProvider);
                if (pair != null) cmd.Transaction = pair.Transaction;
            }
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = proName;
            // Each parameter is copied onto a new object made by this command; only the name,
            // type, direction and value are carried over. Output values land on the copies, not on
            // the objects in dbParameters.
            foreach (IDataParameter p in dbParameters)
            {
                IDbDataParameter param = cmd.CreateParameter();
                param.ParameterName = p.ParameterName;
                param.DbType = p.DbType;
                param.Direction = p.Direction;
                param.Value = p.Value;
                cmd.Parameters.Add(param);
            }
            return cmd;
        }

        /// <summary>
        /// Declares a string output parameter of the given size and returns it, so the caller can
        /// read its Value after execution.
        /// </summary>
        private static IDbDataParameter AddOut(IDbCommand cmd, string name, int size)
        {
            IDbDataParameter param = cmd.CreateParameter();
            param.ParameterName = name;
            param.DbType = DbType.String;
            param.Size = size;
            param.Direction = ParameterDirection.Output;
            cmd.Parameters.Add(param);
            return param;
        }
    }
}
