/*
 * Implements the DAO facade by forwarding each call to one of four injected collaborators: an
 * ADO-style DAO for raw SQL and stored procedures, a Hibernate DAO for object persistence and HQL,
 * a sequence DAO for ids and numbers, and a transaction DAO. All four setters must be called
 * before use, because every method dereferences its collaborator field without a check. The SQL,
 * Hibernate and transaction methods take a PanSession but none of them passes it on. Only
 * getNextId(string) chooses between two collaborators, and it does so from an environment setting.
 */
using System;
using System.Data;
using AlveLix;
using VelnoNor.Core;
using Spring.Data.Common;


namespace VelnoNor.DAL
{
    /// <summary>
    /// DAO基类实现
    /// </summary>
    public class BaseDaoImpl : IBaseDaoFacade
    {
        /// <summary>
        /// Set through setAdoDao. It serves every method in the ADO region, and also single id
        /// generation when the environment flag in getNextId(string) is "true".
        /// </summary>
        protected IAdoDao adoDao;
        /// <summary>
        /// Set through setHibernateDao. It backs the object-level update, delete, insert and get
        /// calls, the HQL queries and the Hibernate-based procedure calls.
        /// </summary>
        protected IHibernateDao hibernateDao;
        /// <summary>
        /// Set through setSequenceDao. It handles batch ids and formatted numbers, and single ids
        /// whenever the ADO flag is not "true".
        /// </summary>
        protected ISequenceDao sequenceDao;
        /// <summary>
        /// Set through setTxDao. Both exec_tx overloads run their delegate through it.
        /// </summary>
        protected ITransactionDao txDao;

        #region IADODao 成员

        /// <summary>
        /// Makes the same call as DataSetCreateByProcedure below, so both names reach the ADO DAO's
        /// DataSetCreateByProcedure with only the procedure name.
        /// </summary>
        public DataSet ExecuteDataSetByProcedure(PanSession session, string procedureName)
        {
            return adoDao.DataSetCreateByProcedure(procedureName);
        }

        /// <summary>
        /// Forwards to the same ADO method as selectScalarByProcedure(session, procedureName), so
        /// the two names are interchangeable.
        /// </summary>
        public object ExecuteScalarByProcedure(PanSession session, string procedureName)
        {
            return adoDao.selectScalarByProcedure(procedureName);
        }

        public DataSet DataSetCreateByProcedure(PanSession session, string procedureName)
        {
            return adoDao.DataSetCreateByProcedure(procedureName);
        }

        public int RunProcedure(PanSession session, string spName)
        {
            return adoDao.RunProcedure(spName);
        }

        public int RunProcedure(PanSession session, string proName, IDbParameters dbParameters)
        {
            return adoDao.RunProcedure(proName, dbParameters);
        }

        public int exec_sql(PanSession session, string sql)
        {
            return adoDao.exec_sql(sql);
        }

        public int exec_sqlwithParam(PanSession session, string sql, IDbParameters dbParameters)
        {
            return adoDao.exec_sqlwithParam(sql, dbParameters);
        }

        public string exec_sp(PanSession session, string spName, IDbParameters dbParameters)
        {
            return adoDao.exec_sp(spName, dbParameters);

        }

        public DataSet select(PanSession session, string sql)
        {
            return adoDao.select(sql);
        }

        public DataSet select(PanSession session, string sqlWithParam, Spring.Data.Common.IDbParameters dbParameters)
        {
            return adoDao.select(sqlWithParam, dbParameters);
        }

        /// <summary>
        /// start and last reach the ADO DAO unchanged, and that DAO decides how they bound the rows
        /// returned.
        /// </summary>
        public DataSet select(PanSession session, string sql, decimal start, decimal last)
        {
            return adoDao.select(sql, start, last);
        }

        public DataSet select(PanSession session, string sqlWithParam, Spring.Data.Common.IDbParameters dbParameters, decimal start, decimal last)
        {
            return adoDao.select(sqlWithParam, dbParameters, start, last);
        }

        public DataSet selectPro(PanSession session, string ProName, Spring.Data.Common.IDbParameters dbParameters)
        {
            return adoDao.selectPro(ProName, dbParameters);
        }

        /// <summary>
        /// CursorCollection is handed to the ADO DAO with the parameters, and that DAO decides how
        /// the cursor names map to result tables.
        /// </summary>
        public DataSet selectPro(PanSession session, string ProName, Spring.Data.Common.IDbParameters dbParameters, string[] CursorCollection)
        {
            return adoDao.selectPro(ProName, dbParameters, CursorCollection);
        }

        public DataSet selectSql(PanSession session, string sql)
        {
            return adoDao.selectSql(sql);
        }

        public DataSet selectSql(PanSession session, string sqlWithParam, Spring.Data.Common.IDbParameters dbParameters)
        {
            return adoDao.selectSql(sqlWithParam, dbParameters);
        }

        /// <summary>
        /// Same argument shape as the paged parameterized select, but routed to the ADO DAO's
        /// separate selectWorkFlow method.
        /// </summary>
        public DataSet selectWorkFlow(PanSession session, string sqlWithParam, Spring.Data.Common.IDbParameters dbParameters, decimal start, decimal last)
        {
            return adoDao.selectWorkFlow(sqlWithParam, dbParameters, start, last);
        }

        public object selectScalar(PanSession session, string sql)
        {
            return adoDao.selectScalar(sql);
        }

        public object selectScalar(PanSession session, string sqlWithParam, Spring.Data.Common.IDbParameters dbParameters)
        {
            return adoDao.selectScalar(sqlWithParam, dbParameters);
        }

        public object selectScalarByProcedure(PanSession session, string procedureName)
        {
            return adoDao.selectScalarByProcedure(procedureName);
        }

        public object selectScalarByProcedure(PanSession session, string procedureName, IDbParameters dbParameters)
        {
            return adoDao.selectScalarByProcedure(procedureName, dbParameters);
        }

        #endregion

        #region IHiberanteDao 成员


        public string update(PanSession session, object obj)
        {
            return hibernateDao.update(obj);
        }

        public int delete(PanSession session, string queryString)
        {
            return hibernateDao.delete(queryString);
        }

        public string delete(PanSession session, object obj)
        {
            return hibernateDao.delete(obj);
        }

        public object insert(PanSession session, object obj)
        {
            return hibernateDao.insert(obj);
        }

        public System.Collections.IList getList(PanSession session, string hql)
        {
            return hibernateDao.getList(hql);
        }

        public object get(PanSession session, string hql)
        {
            return hibernateDao.get(hql);
        }

        public object get(PanSession session, Type type, decimal id)
        {
            return hibernateDao.get(type, id);
        }

        public int RunProcedureWithHibernate(PanSession session, string proName, PanDBParameters dbParameters)
        {
            return hibernateDao.RunProcedureWithHibernate(proName, dbParameters);
        }

        public string exec_spwithhibernate(PanSession session, string proName, PanDBParameters dbParameters)
        {
            return hibernateDao.exec_spwithhibernate(proName, dbParameters);
        }

        #endregion

        #region ISequenceDao 成员

        /// <summary>
        /// The setting is lower-cased before comparing, so "True" or "TRUE" routes to the ADO DAO.
        /// Any other value, including an empty string, uses the sequence DAO, and a null setting
        /// throws on ToLower.
        /// </summary>
        public decimal getNextId(string name)
        {
            if (PanEnvironment.GetSequenceByADO.ToLower() == "true")
            {
                return adoDao.getNextIdByADO(name);
            }
            else
                return sequenceDao.getNextId(name);
        }

        /// <summary>
        /// Batch reservation always goes to the sequence DAO and ignores the ADO flag that the
        /// single-id overload checks.
        /// </summary>
        public decimal getNextId(string name, int count)
        {
            return sequenceDao.getNextId(name,count);
        }

        /// <summary>
        /// The AdSequence carries the sequence, prefix and suffix, and the sequence DAO builds the
        /// resulting string from them.
        /// </summary>
        public string getNextNo(AdSequence seq)
        {
            return sequenceDao.getNextNo(seq);
        }
        #endregion

        #region ITransactionDao 成员

        /// <summary>
        /// The delegate is executed by the transaction DAO, and the value txExecute returns is
        /// passed back unchanged. DomainDaoImpl wraps its trigger-guarded writes in this call.
        /// </summary>
        public object exec_tx(PanSession session, Spring.Transaction.Support.TransactionDelegate txDelegate)
        {
            return txDao.txExecute (txDelegate);
        }

        /// <summary>
        /// Same as the overload above, but the isolation level is forwarded to txExecute.
        /// </summary>
        public object exec_tx(PanSession session, Spring.Transaction.Support.TransactionDelegate txDelegate, IsolationLevel isolationLevel)
        {
            return txDao.txExecute (txDelegate,isolationLevel);

        }
        #endregion

        #region IBaseDaoFacade 成员


        /// <summary>
        /// Setter injection replaces the field outright with no null check, so a null argument
        /// leaves every ADO method unusable.
        /// </summary>
        public void setAdoDao(IAdoDao adoDao)
        {
            this.adoDao = adoDao;
        }

        public void setHibernateDao(IHibernateDao hibernateDao)
        {
            this.hibernateDao = hibernateDao;
        }

        public void setSequenceDao(ISequenceDao sequenceDao)
        {
            this.sequenceDao = sequenceDao;
        }

        public void setTxDao(ITransactionDao txDao)
        {
            this.txDao = txDao;
        }

        #endregion
    }

}
