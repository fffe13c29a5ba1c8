/*
 * Adds card metadata and configured card triggers on top of a base DAO facade, which does the
 * actual SQL, Hibernate, sequence and transaction work. Insert, update and delete look up the
 * PanCard named after the object's runtime type. They then check the environment's trigger table
 * for keys made of the card name plus an event such as "BeforeInsert". When any matching trigger
 * exists, the triggers and the write run together inside one exec_tx delegate, and a trigger that
 * rejects makes that delegate throw. Inserts draw the primary key from the sequence named after
 * the card before saving. Most other methods forward to the base DAO, which must be set through
 * setBaseDao first.
 */
using System;
using System.Data;
using System.Text;
using AlveLix;
using VelnoNor.Core;
using SelvaNo;
using SelvaNo.Base;
using Spring.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using Spring.Objects;
using Common.Logging;

namespace VelnoNor.DAL
{
    /// <summary>
    /// DAO域对象实现/// </summary>
    public class DomainDaoImpl : IDomainDao
    {
        /// <summary>
        /// Shared by all instances. It is used only by delete(session, queryString) to record the
        /// query text for sessions flagged for user logging.
        /// </summary>
        private static readonly ILog LOG =
        LogManager.GetLogger("DomainDaoImpl");
        /// <summary>
        /// Set through setBaseDao. Every data operation in this class goes through it.
        /// </summary>
        private IBaseDaoFacade baseDao;

        /// <summary>
        /// Backing field for panServiceStub, filled on first access.
        /// </summary>
        private ITarget _panServiceStub;
        /// <summary>
        /// Looked up by the name "PanServiceStub" on first access and cached. If the lookup yields
        /// null or an object that is not an ITarget, the field stays null and the lookup runs again
        /// on the next access.
        /// </summary>
        private ITarget panServiceStub
        {
            get
            {
                if (_panServiceStub == null)
                {
                    _panServiceStub = PanEnvironment.GetObjectDef("PanServiceStub") as ITarget;
                }
                return _panServiceStub;
            }
        }
      

        #region IBaseDaoFacade 成员
        /// <summary>
        /// 删除对象
        /// </summary>
        /// <param name="session"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string delete(AlveLix.PanSession session, AbstractDomainObject obj)
        {
            // The card is found by the runtime class name, so a type whose name matches no card
            // gets no triggers and a recordId of 0.
            PanCard card = PanCardStructure.GetCardByName(obj.GetType().Name);
            decimal recordId = 0;
            bool isBeforeDeleteTrigger = false;
            bool isAfterDeleteTrigger = false;
            // Trigger keys are the card name followed by the event. For a card named "Order", the
            // keys checked are "OrderBeforeDelete" and "OrderAfterDelete".
            if (card != null && PanEnvironment.CardTrigger.ContainsKey(card.Name + "BeforeDelete"))
                isBeforeDeleteTrigger = true;
            if (card != null && PanEnvironment.CardTrigger.ContainsKey(card.Name + "AfterDelete"))
                isAfterDeleteTrigger = true;

            if (card != null)
            {
                // The id is read from the property named by the card's id field before anything is
                // deleted, so the triggers receive the key of the row being removed.
                recordId = Convert.ToDecimal(obj.getValue(card.IdField.Name));
            }


            Nullables.NullableDecimal sheetPointer_xID = decimal.Zero;
            if (card != null && card.SumFields.Length > 0)
            {
                // For cards with sum fields, the row's SheetPointer_xID is read by id before the
                // delete runs. If no row matches, zero is used.
                DataSet ds = selectSqlExternal(session, "select SheetPointer_xID from " + card.Name + " where " + card.IdField.Name + " = " + recordId.ToString());
                sheetPointer_xID = ds.Tables[0].Rows.Count == 0 ? decimal.Zero : Convert.ToDecimal(ds.Tables[0].Rows[0]["SheetPointer_xID"]);
            }

            String result = "";
            // Either trigger flag sends the delete through the transactional path. Otherwise it
            // goes straight to the Hibernate delete.
            if (isBeforeDeleteTrigger || isAfterDeleteTrigger)
            {
                result = deleteWithTrigger(session, obj, card, recordId, isBeforeDeleteTrigger, isAfterDeleteTrigger);
            }
            else
                result = deleteWithoutTrigger(session, obj);
            return result;
        }

        public int delete(AlveLix.PanSession session, string queryString)
        {
            // The query is logged only when IsLogUser is exactly "Y" (case-sensitive). It is
            // logged at Fatal level with the user, and the delete runs in both cases.
            if (session.IsLogUser == "Y")
            {
                LOG.Fatal("LoginUser:" + session.User + " " + queryString);

            }
            return baseDao.delete(session, queryString);
        }

        /// <summary>
        /// 删除对象，无触发器
        /// </summary>
        /// <param name="session"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string deleteWithoutTrigger(AlveLix.PanSession session, AbstractDomainObject obj)
        {
            // Deletes through the base DAO with no card lookup and no triggers. The delete
            // overload calls it when no delete trigger is configured.
            return baseDao.delete(session, obj);

        }

        /// <summary>
        /// 删除对象，带触发器
        /// </summary>
        /// <param name="session"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string deleteWithTrigger(AlveLix.PanSession session, AbstractDomainObject obj, PanCard card, decimal recordId, bool beforeDeleteTrigger, bool afterDeleteTrigger)
        {
            // When no card is given, the triggers receive an empty card name.
            string cardName = card == null ? "" : card.Name;

            // Both triggers and the delete run inside one exec_tx delegate. A trigger that sets
            // isActive to false makes the delegate throw with the trigger's error text appended to
            // the message.
            return (string)this.exec_tx(session,
                delegate(Spring.Transaction.ITransactionStatus txs)
                {
                    //触发器trigger:before delete
                    if (beforeDeleteTrigger)
                    {
                        bool isActive = true;
                        string error = "";
                        // The trigger receives the record id and the object, and may clear
                        // isActive and fill error through the ref arguments. If it rejects, the
                        // delete below is never reached.
                        panServiceStub.RunCardTrigger(session, "BeforeDelete", cardName, recordId, obj, ref isActive, ref error);
                        if (!isActive)
                        {
                            throw new Exception("删除前触发器验证错误:" + error);
                        }
                    }
                    // This is the same Hibernate delete the untriggered path uses. Its result
                    // string is what the method finally returns.
                    string result = baseDao.delete(session, obj);

                    //触发器trigger:after delete
                    if (afterDeleteTrigger)
                    {
                        bool isActive = true;
                        string error = "";
                        // The after-delete trigger runs once the delete call has returned, with
                        // the same recordId and object. If it rejects, the delegate throws instead
                        // of returning the result.
                        panServiceStub.RunCardTrigger(session, "AfterDelete", cardName, recordId, obj, ref isActive, ref error);
                        if (!isActive)
                        {
                            throw new Exception("删除后触发器验证错误:" + error);
                        }
                    }

                    return result;
                }
            );
        }



        public string exec_sp(AlveLix.PanSession session, string spName, Spring.Data.Common.IDbParameters dbParameters)
        {
            return baseDao.exec_sp(session, spName, dbParameters);
        }

        public string exec_spwithhibernate(AlveLix.PanSession session, string proName, AlveLix.PanDBParameters dbParameters)
        {
            return baseDao.exec_spwithhibernate(session, proName, dbParameters);
        }

        public int exec_sql(AlveLix.PanSession session, string sql)
        {
            return baseDao.exec_sql(session, sql);
        }

        public int exec_sqlwithParam(AlveLix.PanSession session, string sql, Spring.Data.Common.IDbParameters dbParameters)
        {
            return baseDao.exec_sqlwithParam(session, sql, dbParameters);
        }

        public object exec_tx(AlveLix.PanSession session, Spring.Transaction.Support.TransactionDelegate txDelegate)
        {
            return baseDao.exec_tx(session, txDelegate);
        }

        public object exec_tx(AlveLix.PanSession session, Spring.Transaction.Support.TransactionDelegate txDelegate, System.Data.IsolationLevel isolationLevel)
        {
            return baseDao.exec_tx(session, txDelegate, isolationLevel);
        }

        /// <summary>
        /// Runs each query in order and names its first table after the TableName entry at the same
        /// index. TableName and dbParameters must be at least as long as strSQL. Copy is needed
        /// because a DataTable already in the base DAO's DataSet cannot be added to a second
        /// DataSet. For example, two queries with names {"A","B"} yield one DataSet holding tables
        /// A and B.
        /// </summary>
        public DataSet ExecuteDataSet(AlveLix.PanSession session, string[] strSQL, string[] TableName, IDbParameters[] dbParameters)
        {
            DataSet ret = new DataSet();
            for (int i = 0; i < strSQL.Length; i++)
            {
                DataTable dt = baseDao.selectSql(session, strSQL[i], dbParameters[i]).Tables[0];
                dt.TableName = TableName[i];
                ret.Tables.Add(dt.Copy());
            }
            return ret;
        }

        public DataSet ExecuteDataSetByProcedure(AlveLix.PanSession session, string procedureName)
        {
            return baseDao.DataSetCreateByProcedure(session, procedureName);
        }

        public int ExecuteNonQueryList(AlveLix.PanSession session, string[] strSQL)
        {
            // Adds up the counts each statement returns. For example, statements reporting 3 and 2
            // give 5. The statements run one after another, with no transaction opened here.
            int ret = 0;
            for (int i = 0; i < strSQL.Length; i++)
            {
                ret = ret + this.baseDao.exec_sql(session, strSQL[i]);
            }
            return ret;
        }

        public int ExecuteNonQueryListWithParam(AlveLix.PanSession session, string[] strSQL, IDbParameters[] dbParameters)
        {
            // Pairs each statement with the parameter set at the same index, so dbParameters must
            // be at least as long as strSQL. The returned counts are summed in the same way.
            int ret = 0;
            for (int i = 0; i < strSQL.Length; i++)
            {
                ret = ret + this.baseDao.exec_sqlwithParam(session, strSQL[i], dbParameters[i]);
            }
            return ret;
        }

        public int ExecuteProcedure(AlveLix.PanSession session, string procedureName)
        {
            return baseDao.RunProcedure(session, procedureName);
        }

        public int ExecuteProcedure(AlveLix.PanSession session, string procedureName, Spring.Data.Common.IDbParameters dbParameters)
        {
            return baseDao.RunProcedure(session, procedureName, dbParameters);
        }

        public object ExecuteScalarByProcedure(AlveLix.PanSession session, string procedureName)
        {
            return baseDao.selectScalarByProcedure(session, procedureName);
        }

        public object ExecuteScalar(AlveLix.PanSession session, string strSQL)
        {
            return baseDao.selectScalar(session, strSQL);
        }

        public object ExecuteScalar(AlveLix.PanSession session, string strSQL, IDbParameters dbParameters)
        {
            return baseDao.selectScalar(session, strSQL, dbParameters);
        }

        public AbstractDomainObject get(AlveLix.PanSession session, Type type, decimal id)
        {
            // The 'as' cast yields null when the loaded object is not an AbstractDomainObject,
            // rather than throwing.
            return baseDao.get(session, type, id) as AbstractDomainObject;
        }

        public System.Collections.IList getList(AlveLix.PanSession session, string hql)
        {
            return baseDao.getList(session, hql);
        }

        /// <summary>
        /// The session is not used. The batch request goes to the base DAO's sequence path.
        /// </summary>
        public decimal getNextId(AlveLix.PanSession session, string name, int count)
        {
            return baseDao.getNextId(name, count);
        }

        /// <summary>
        /// 获取表的下一个主键序列
        /// </summary>
        /// <param name="CardName"></param>
        /// <returns></returns>
        public decimal GetNextID(string CardName)
        {
            // The base DAO decides whether the ADO path or the sequence DAO supplies the id.
            return baseDao.getNextId(CardName);
        }

        public string GetNextNo(AlveLix.PanSession session, string CardName, string FieldName, string Prefix, string Suffix)
        {
            // The field is looked up by the key "CardName.FieldName", so CardName "Order" with
            // FieldName "No" looks up "Order.No". Its Sequence, together with the prefix and
            // suffix, forms the AdSequence the number is built from.
            AdSequence adSeq = new AdSequence(PanCardStructure.GetCardFieldByName(CardName + "." + FieldName).Sequence, Prefix, Suffix);
            return baseDao.getNextNo(adSeq);
        }

        public AbstractDomainObject insert(AlveLix.PanSession session, AbstractDomainObject obj)
        {
            String cardName = obj.GetType().Name;
            PanCard card = PanCardStructure.GetCardByName(cardName);
            // Unlike update and delete, insert requires a card and throws when none is found. The
            // exception message is just the type name.
            if (card == null)
                throw new Exception(cardName);
            bool isBeforeInsertTrigger = false;
            bool isAfterInsertTrigger = false;
            if (PanEnvironment.CardTrigger.ContainsKey(card.Name + "BeforeInsert"))
                isBeforeInsertTrigger = true;
            if (PanEnvironment.CardTrigger.ContainsKey(card.Name + "AfterInsert"))
                isAfterInsertTrigger = true;

            AbstractDomainObject result = null;
            // Either insert trigger sends the insert through the transactional path. Otherwise the
            // id is assigned and the object saved directly.
            if (isBeforeInsertTrigger || isAfterInsertTrigger)
            {
                result = insertWithTrigger(session, obj, card, isBeforeInsertTrigger, isAfterInsertTrigger);
            }
            else
                result = insertWithoutTrigger(session, obj, card);
            return result;
        }

        public AbstractDomainObject insertWithoutTrigger(AlveLix.PanSession session, AbstractDomainObject obj, PanCard card)
        {
            string cardName = card == null ? "" : card.Name;


            // The id comes from the sequence named after the card. It is written into the id
            // property through Spring's ObjectWrapper, overwriting any value the caller set, and
            // only then is the object saved.
            string fieldName = card.IdField.Name;
            decimal id = baseDao.getNextId(cardName);
            IObjectWrapper logonWrapper = new ObjectWrapper(obj);
            logonWrapper.SetPropertyValue(fieldName, id);
            return (AbstractDomainObject)baseDao.insert(session, logonWrapper.WrappedInstance);
        }

        public AbstractDomainObject insertWithTrigger(AlveLix.PanSession session, AbstractDomainObject obj, PanCard card, bool beforeInsertTrigger, bool afterInsertTrigger)
        {
            string cardName = card == null ? "" : card.Name;
            return (AbstractDomainObject)this.exec_tx(session,
                delegate(Spring.Transaction.ITransactionStatus txs)
                {
                    //触发器trigger:before insert
                    if (beforeInsertTrigger)
                    {
                        bool isActive = true;
                        string error = "";
                        // The before-insert trigger receives -1 as the record id because no id has
                        // been assigned yet.
                        panServiceStub.RunCardTrigger(session, "BeforeInsert", cardName, -1, obj, ref isActive, ref error);
                        if (!isActive)
                        {
                            throw new Exception("新增前触发器验证错误:" + error);
                        }
                    }


                    string idField = card.IdField.Name;
                    // The id is drawn only after the before-insert trigger has passed, so an
                    // insert rejected by that trigger draws no id.
                    decimal id = baseDao.getNextId(cardName);
                    IObjectWrapper logonWrapper = new ObjectWrapper(obj);
                    logonWrapper.SetPropertyValue(idField, id);
                    AbstractDomainObject result = (AbstractDomainObject)baseDao.insert(session, logonWrapper.WrappedInstance);


                    //触发器trigger:after insert
                    if (afterInsertTrigger)
                    {
                        bool isActive = true;
                        string error = "";
                        // The after-insert trigger receives the new id and the object returned by
                        // the insert, not the original argument.
                        panServiceStub.RunCardTrigger(session, "AfterInsert", cardName, id, result, ref isActive, ref error);
                        if (!isActive)
                        {
                            throw new Exception("新增后触发器验证错误:" + error);
                        }
                    }
                    return result;
                }
            );
        }

        public int RunProcedure(AlveLix.PanSession session, string proName, Spring.Data.Common.IDbParameters dbParameters)
        {
            return baseDao.RunProcedure(session, proName, dbParameters);
        }

        public int RunProcedureWithHibernate(AlveLix.PanSession session, string proName, AlveLix.PanDBParameters dbParameters)
        {
            return baseDao.RunProcedureWithHibernate(session, proName, dbParameters);
        }

        public DataSet select(AlveLix.PanSession session, SimpleSqlObject sqlObject)
        {
            // IsHaveParams picks the parameterized overload. When it is false, DbParameters are
            // not passed at all.
            if (sqlObject.IsHaveParams)
            {
                return baseDao.select(session, sqlObject.Sql, sqlObject.DbParameters);
            }
            else
                return baseDao.select(session, sqlObject.Sql);


        }

        /// <summary>
        /// Same choice as the unpaged select, with start and last passed through to the base DAO.
        /// </summary>
        public DataSet select(AlveLix.PanSession session, SimpleSqlObject sqlObject, decimal start, decimal last)
        {
            if (sqlObject.IsHaveParams)
            {
                return baseDao.select(session, sqlObject.Sql, sqlObject.DbParameters, start, last);
            }
            else
                return baseDao.select(session, sqlObject.Sql, start, last);
        }

        public DataSet selectPro(AlveLix.PanSession session, string ProName, Spring.Data.Common.IDbParameters dbParameters)
        {
            return baseDao.selectPro(session, ProName, dbParameters);
        }

        public DataSet selectPro(AlveLix.PanSession session, string ProName, Spring.Data.Common.IDbParameters dbParameters, string[] CursorCollection)
        {
            return baseDao.selectPro(session, ProName, dbParameters, CursorCollection);
        }

        public object selectScalar(AlveLix.PanSession session, SimpleSqlObject sqlObject)
        {
            // A WhereClause shorter than 5 characters, such as empty or null, has "where 1=1 "
            // appended and is written back into sqlObject. This changes the caller's object before
            // Sql is read, so an empty clause becomes "where 1=1 ".
            StringBuilder builder = new StringBuilder(sqlObject.WhereClause);
            if (builder.Length < 5)
            {
                builder.Append("where 1=1 ");
                sqlObject.WhereClause = builder.ToString();
            }
            if (sqlObject.IsHaveParams)
            {
                return baseDao.selectScalar(session, sqlObject.Sql, sqlObject.DbParameters);
            }
            else
                return baseDao.selectScalar(session, sqlObject.Sql);
        }

        public object selectScalar(AlveLix.PanSession session, string sql)
        {
            return baseDao.selectScalar(session, sql);
        }

        public object selectScalar(AlveLix.PanSession session, string sql, Spring.Data.Common.IDbParameters dbParameters)
        {
            return baseDao.selectScalar(session, sql, dbParameters);
        }

        public object selectScalar(AlveLix.PanSession session, string CardName, string CardFieldName, string FieldValue)
        {
            string sql = "";
            PanGetFieldDependPath fieldPath = new PanGetFieldDependPath();

            // GetFieldPath fills IDFieldFullName, AsCard, DependentPath and FinalFieldName, which
            // the query below is built from.
            fieldPath.GetFieldPath(CardName, CardFieldName);
            // Single quotes are doubled so the value stays inside the quoted literal, so a'b
            // becomes a''b. A null value is treated as empty.
            string escapedValue = (FieldValue ?? "").Replace("'", "''");
            // " and " joins the dependency path and the field test only when a path exists. With
            // an empty path, the where clause is just the field comparison.
            sql = "select " + fieldPath.IDFieldFullName + " from " + fieldPath.AsCard + " where " + fieldPath.DependentPath + (fieldPath.DependentPath.Length == 0 ? "" : " and ") + fieldPath.FinalFieldName + " = '" + escapedValue + "'";
            return baseDao.selectScalar(session, sql);
        }

        public object selectScalarByProcedure(AlveLix.PanSession session, string procedureName)
        {
            return baseDao.selectScalarByProcedure(session, procedureName);
        }

        public object selectScalarByProcedure(AlveLix.PanSession session, string procedureName, Spring.Data.Common.IDbParameters dbParameters)
        {
            return baseDao.selectScalarByProcedure(session, procedureName, dbParameters);
        }

        public DataSet selectSql(AlveLix.PanSession session, SimpleSqlObject sqlObject)
        {
            if (sqlObject.IsHaveParams)
            {
                // Join syntax in Sql is converted by the configured database dialect before the
                // query runs. The selectSqlExternal overloads skip this conversion.
                return baseDao.selectSql(session, VelnoNor.Utils.ParamUtil.getDbDialect().ConvertJoinClause(sqlObject.Sql), sqlObject.DbParameters);
            }
            else
                return baseDao.selectSql(session, VelnoNor.Utils.ParamUtil.getDbDialect().ConvertJoinClause(sqlObject.Sql));
        }

        public DataSet selectSqlExternal(AlveLix.PanSession session, string sql)
        {
            // The SQL runs exactly as given, with no dialect conversion. delete uses this overload
            // to read SheetPointer_xID.
            return baseDao.selectSql(session, sql);
        }

        public DataSet selectSqlExternal(AlveLix.PanSession session, string sql, Spring.Data.Common.IDbParameters dbParameters)
        {
            return baseDao.selectSql(session, sql, dbParameters);
        }

        public DataSet selectSqlWithoutCheck(string sql, Spring.Data.Common.IDbParameters dbParameters)
        {
            // Parameters are used only when present and non-empty. The session passed to the base
            // DAO is always null here.
            if (dbParameters != null && dbParameters.Count > 0)
            {
                return baseDao.selectSql(null, sql, dbParameters);
            }
            else
                return baseDao.selectSql(null, sql);
        }

        public DataSet selectWorkFlow(AlveLix.PanSession session, SimpleSqlObject sqlObject, decimal start, decimal last)
        {
            // DbParameters are always passed, without the IsHaveParams check the other SqlObject
            // overloads make.
            return baseDao.selectWorkFlow(session, sqlObject.Sql, sqlObject.DbParameters, start, last);
        }

        public string update(AlveLix.PanSession session, AbstractDomainObject obj)
        {
            //触发器
            PanCard card = PanCardStructure.GetCardByName(obj.GetType().Name);
            decimal recordId = 0;
            bool isBeforeUpdateTrigger = false;
            bool isAfterUpdateTrigger = false;
            if (card != null && PanEnvironment.CardTrigger.ContainsKey(card.Name + "BeforeUpdate"))
                isBeforeUpdateTrigger = true;
            if (card != null && PanEnvironment.CardTrigger.ContainsKey(card.Name + "AfterUpdate"))
                isAfterUpdateTrigger = true;

            String result = null;
            if (isBeforeUpdateTrigger || isAfterUpdateTrigger)
            {
                // The id is read only on the trigger path, where the triggers need it. The
                // untriggered update never reads it.
                recordId = Convert.ToDecimal(obj.getValue(card.IdField.Name));
                result = updateWithTrigger(session, obj, card, recordId, isBeforeUpdateTrigger, isAfterUpdateTrigger);
            }
            else
                result = updateWithoutTrigger(session, obj);
            return result;




        }

        /// <summary>
        /// Updates through the base DAO with no card lookup and no triggers.
        /// </summary>
        public string updateWithoutTrigger(AlveLix.PanSession session, AbstractDomainObject obj)
        {
            return baseDao.update(session, obj);
        }

        public string updateWithTrigger(AlveLix.PanSession session, AbstractDomainObject obj, PanCard card, decimal recordId, bool beforeUpdateTrigger, bool afterUpdateTrigger)
        {
            string cardName = card == null ? "" : card.Name;

            // Same structure as deleteWithTrigger. The triggers and the update share one exec_tx
            // delegate, and a rejection throws with the trigger's error text.
            return (string)this.exec_tx(session,
                   delegate(Spring.Transaction.ITransactionStatus txs)
                   {
                       //触发器trigger:before update
                       if (beforeUpdateTrigger)
                       {
                           bool isActive = true;
                           string error = "";
                           // The before-update trigger receives the id read from obj and the
                           // unsaved object. If it rejects, the update never runs.
                           panServiceStub.RunCardTrigger(session, "BeforeUpdate", cardName, recordId, obj, ref isActive, ref error);
                           if (!isActive)
                           {
                               throw new Exception("更新前触发器验证错误:" + error);
                           }
                       }

                       string result = baseDao.update(session, obj);
                       //触发器trigger:after update

                       if (afterUpdateTrigger)
                       {
                           bool isActive = true;
                           string error = "";
                           // The after-update trigger receives the same id and the original obj,
                           // not the update's result string.
                           panServiceStub.RunCardTrigger(session, "AfterUpdate", cardName, recordId, obj, ref isActive, ref error);
                           if (!isActive)
                           {
                               throw new Exception("更新后触发器验证错误:" + error);
                           }
                       }

                       return result;
                   }
            );
        }


        public T SelectEntity<T>(AlveLix.PanSession session, decimal id)
        {
            // Unlike get, this uses a direct cast, so a loaded object of another type throws
            // instead of yielding null.
            return (T)baseDao.get(session, typeof(T), id);
        }

        public void UpdateEntity<T>(AlveLix.PanSession session, T obj)
        {

            // Goes straight to the base DAO, with no card lookup and no update triggers, unlike
            // update. The result string is discarded.
            baseDao.update(session, obj);
        }

        public T InsertEntity<T>(AlveLix.PanSession session, T obj)
        {
            // Assigns the id the same way as insertWithoutTrigger, but never runs insert triggers
            // even when they are configured. A null obj throws on GetType.
            String cardName = obj.GetType().Name;
            PanCard card = PanCardStructure.GetCardByName(cardName);
            if (card == null)
                throw new Exception(cardName);

            string idField = card.IdField.Name;
            decimal id = baseDao.getNextId(card.Name);
            IObjectWrapper logonWrapper = new ObjectWrapper(obj);
            logonWrapper.SetPropertyValue(idField, id);
            return (T)baseDao.insert(session, logonWrapper.WrappedInstance);
        }

        public void setBaseDao(IBaseDaoFacade baseDao)
        {
            // Setter injection with no null check. It must run before any other method, since they
            // all dereference baseDao.
            this.baseDao = baseDao;
        }
        #endregion
    }
}
