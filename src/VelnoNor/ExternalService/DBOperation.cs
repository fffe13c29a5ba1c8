/*
 * Gives external service code one entry point for database work: SQL and stored-procedure
 * execution, DataSet and scalar queries, card and sheet reads, deletes, sequence numbers and
 * expression evaluation. Most methods forward to ServerFunctionObject.serviceStub or its DomainDao
 * together with the current UserSession. Callers build parameters with CreateParameters, which
 * wraps an IDbParameters in PanExternalDbParameters, and the execution methods cast back to that
 * class to unwrap it. The ad_sequence table is read under a row lock and then advanced by
 * GetSequence and updateSeq inside exec_tx. TransferDSXmlToDB reserves ids from that table before
 * it bulk-inserts rows.
 */
using AlveLix;
using AlveLix.DBOperation;
using Spring.Data.Core;
using Spring.Data.Support;
using Spring.Data.Common;
using Spring.Transaction.Support;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using SelvaNo.Base;

namespace VelnoNor.ExternalService
{
    /// <summary>
    /// Declares no fields of its own; state comes from the serverFunctionObject handed to the base
    /// constructor and from the UserSession member used on almost every call.
    /// </summary>
    public class DBOperation : ExternalServiceBase, ExternalServiceInterface.DBOperationInterface
    {
        public DBOperation(Service.RunServerFunctionClass serverFunctionObject)
            : base(serverFunctionObject)
        {

        }

        #region 获取各数据库参数前缀
        /// <summary>
        /// 获取参数前缀
        /// </summary>
        /// <returns></returns>
        public string GetParameterPrefix()
        {
            string ParameterPrefix = "";
            switch (Utils.ParamUtil.getDbDialect().ServiceDBType)
            {
                case PanDataBaseType.Oracle:

                    ParameterPrefix = ":";
                    break;
                case PanDataBaseType.SqlServer:
                    ParameterPrefix = "@";
                    break;
            }

            return ParameterPrefix;
        }
        #endregion 获取各数据库参数前缀

        public object ExecTx(PanTransactionDelegate txDelegate, params object[] inputParams)
        {
            // Wraps txDelegate in a parameterless anonymous delegate that captures inputParams, so
            // the stub's ExecTx can run it under the user's session and return whatever the
            // delegate returns.
            return ServerFunctionObject.serviceStub.ExecTx(UserSession, delegate { return txDelegate(inputParams); });
        }

        public object ExecTx(PanTransactionDelegate txDelegate, IsolationLevel isolationLevel, params object[] inputParams)
        {
            // Same wrapping as the overload above, with isolationLevel also handed to the stub.
            return ServerFunctionObject.serviceStub.ExecTx(UserSession, delegate { return txDelegate(inputParams); }, isolationLevel);
        }

        public DataSet selectSqlWithoutCheck(string sql)
        {
            // Unlike the other query methods here, this passes no UserSession and null as the
            // second argument.
            return ServerFunctionObject.serviceStub.DomainDao.selectSqlWithoutCheck(sql, null);
        }

        #region 新增
        /// <summary>
        /// 根据卡片名和卡片数据和序列值列表新增对象
        /// </summary>
        /// <param name="cardname"></param>
        /// <param name="data"></param>
        /// <param name="seq"></param>
        /// <returns></returns>
        public Core.AbstractDomainObject Insert(string cardname, NameValueCollection data, ExternalServiceInterface.SequenceValueList seq = null)
        {
            // seq defaults to null and is passed to the stub as given, together with the card name
            // and the field values.
            return ServerFunctionObject.serviceStub.CreateSingle(UserSession, cardname, data, seq);
        }

        [Obsolete]
        public Core.AbstractDomainObject CreateSingle(string cardname, NameValueCollection data, ExternalServiceInterface.SequenceValueList seq = null)
        {
            // Marked Obsolete; it simply delegates to Insert with the same arguments.
            return Insert(cardname, data, seq);
        }
        #endregion

        #region 修改
        public int Update(string cardname, List<NameValueCollection> dataList)
        {
            // Forwards the whole list in one stub call and returns the stub's int result, whereas
            // UpdateSingle returns a decimal.
            return ServerFunctionObject.serviceStub.Update(UserSession, cardname, dataList);
        }

        public decimal UpdateSingle(string cardname, NameValueCollection NameValueList)
        {
            return ServerFunctionObject.serviceStub.UpdateSingle(UserSession, cardname, NameValueList);
        }
        #endregion


        #region 删除
        public int Delete(string sql)
        {
            // The raw SQL text goes to DomainDao.delete under the user's session, with no
            // parameters bound.
            return ServerFunctionObject.serviceStub.DomainDao.delete(UserSession, sql);
        }
        public int DeleteSingle(string cardName, string id)
        {
            // Deletes one record of cardName; the id is passed as a string, not as the decimal
            // used by the other record methods.
            return ServerFunctionObject.serviceStub.DeleteSingle(UserSession, cardName, id);
        }
        #endregion

        #region 执行SQL

        /// <summary>
        /// 返回受影响的行数
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        private int ExecuteNonQueryBySql(string strSQL)
        {
            // Plain SQL text goes to exec_sql with no parameter collection.
            return ServerFunctionObject.serviceStub.DomainDao.exec_sql(UserSession, strSQL);

        }



        /// <summary>
        /// 返回受影响的行数，执行存储过程
        /// </summary>
        /// <param name="procedureName"></param>
        /// <returns></returns>
        private int ExecuteNonQueryByProcedure(string procedureName)
        {
            // Runs the named procedure with no parameters.
            return ServerFunctionObject.serviceStub.DomainDao.ExecuteProcedure(UserSession, procedureName);
        }

        /// <summary>
        /// 返回受影响的行数
        /// </summary>
        /// <param name="cmdType">命令类型</param>
        /// <param name="cmdText">执行的sql语句或存储过程名</param>
        /// <returns>受影响的行数</returns>
        public int ExecuteNonQuery(CommandType cmdType, string cmdText)
        {
            // Only CommandType.StoredProcedure selects the procedure path; Text and TableDirect
            // both run cmdText as SQL.
            if (cmdType == CommandType.StoredProcedure)
                return ExecuteNonQueryByProcedure(cmdText);
            else
                return ExecuteNonQueryBySql(cmdText);
        }

        /// <summary>
        /// 执行SQL/存储过程时带参数
        /// <param name="strSQL">自定义SQL</param>
        /// <param name="dbParameters">自定义参数</param>
        /// </summary>
        /// <returns></returns>
        private int ExecuteNonQueryBySql(string strSQL, IPanExternalDbParameters dbParameters)
        {
            // dbParameters must be a non-null PanExternalDbParameters; anything else throws at the
            // cast or at the Parameters access.
            return ServerFunctionObject.serviceStub.DomainDao.exec_sqlwithParam(UserSession, strSQL, ((PanExternalDbParameters)dbParameters).Parameters);
        }

        private int ExecuteNonQueryByProcedure(string procedureName, IPanExternalDbParameters dbParameters)
        {
            // Same unwrapping as above, with the parameters handed to ExecuteProcedure.
            return ServerFunctionObject.serviceStub.DomainDao.ExecuteProcedure(UserSession, procedureName, ((PanExternalDbParameters)dbParameters).Parameters);
        }

        public int ExecuteNonQuery(CommandType cmdType, string cmdText, IPanExternalDbParameters dbParameters)
        {
            // Routes like the parameterless overload: StoredProcedure goes to ExecuteProcedure,
            // and every other type goes to exec_sqlwithParam.
            if (cmdType == CommandType.StoredProcedure)
                return ExecuteNonQueryByProcedure(cmdText, dbParameters);
            else
                return ExecuteNonQueryBySql(cmdText, dbParameters);
        }

        /// <summary>
        /// 执行多条语句,带事务
        /// </summary>
        /// <param name="strSQL"></param>
        /// <param name="isTran">是否开启事务</param>
        public void ExecuteNonQuery(string[] strSQL, bool isTran)
        {
            // With isTran set, the whole list runs inside a single exec_tx call; otherwise
            // ExecuteNonQueryList runs without that wrapper. The affected-row count is discarded
            // in both branches.
            if (isTran)
            {
                ServerFunctionObject.serviceStub.DomainDao.exec_tx(UserSession, delegate
                {
                    return ServerFunctionObject.serviceStub.DomainDao.ExecuteNonQueryList(UserSession, strSQL);
                });
            }
            else
                ServerFunctionObject.serviceStub.DomainDao.ExecuteNonQueryList(UserSession, strSQL);
        }

        /// <summary>
        /// 执行多条语句
        /// </summary>
        /// <param name="strSQL"></param>
        /// <param name="isTran">是否开启事务</param>
        public int ExecuteNonQuery(string[] strSQL, IPanExternalDbParameters[] dbParameters, bool isTran)
        {
            // Unwraps each wrapper into its IDbParameters in the caller's order. A null
            // dbParameters array leaves the list empty, so an empty array is passed on.
            List<IDbParameters> paramList = new List<IDbParameters>();
            if (dbParameters != null)
            {
                foreach (var item in dbParameters)
                {
                    paramList.Add(((PanExternalDbParameters)item).Parameters);
                }
            }
            if (isTran)
            {
                // exec_tx returns object, so the batch count is converted back with
                // Convert.ToInt32.
                return Convert.ToInt32(ServerFunctionObject.serviceStub.DomainDao.exec_tx(UserSession, delegate
                {
                    return (ServerFunctionObject.serviceStub.DomainDao.ExecuteNonQueryListWithParam(UserSession, strSQL, paramList.ToArray()));
                }));
            }
            else
                return ServerFunctionObject.serviceStub.DomainDao.ExecuteNonQueryListWithParam(UserSession, strSQL, paramList.ToArray());
        }
        #endregion 执行SQL

        #region 执行查询

        /// <summary>
        /// 执行SQL返回DataSet
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        private DataSet ExecuteDataSetBySql(string strSQL)
        {
            // selectSqlExternal receives the session and the SQL, with no parameters.
            return ServerFunctionObject.serviceStub.DomainDao.selectSqlExternal(UserSession, strSQL);
        }

        /// <summary>
        /// 执行存储过程返回DataSet
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        private DataSet ExecuteDataSetByProcedure(string procedureName)
        {
            // Parameterless procedure queries go to ExecuteDataSetByProcedure on the DAO.
            return ServerFunctionObject.serviceStub.DomainDao.ExecuteDataSetByProcedure(UserSession, procedureName);
        }

        /// <summary>
        /// 执行SQL返回DataSet
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public DataSet DataSetCreate(CommandType commandType, string sql)
        {
            // As with ExecuteNonQuery, only StoredProcedure takes the procedure path; any other
            // type is run as SQL.
            if (commandType == CommandType.StoredProcedure)
                return ExecuteDataSetByProcedure(sql);
            else
                return ExecuteDataSetBySql(sql);

        }

        private DataSet ExecuteDataSetBySql(string strSQL, IPanExternalDbParameters dbParameters)
        {
            return ServerFunctionObject.serviceStub.DomainDao.selectSqlExternal(UserSession, strSQL, ((PanExternalDbParameters)dbParameters).Parameters);
        }

        private DataSet ExecuteDataSetByProcedure(string procedureName, IPanExternalDbParameters dbParameters)
        {
            // Parameterized procedures go through selectPro, while the parameterless version above
            // uses the DAO's ExecuteDataSetByProcedure.
            return ServerFunctionObject.serviceStub.DomainDao.selectPro(UserSession, procedureName, ((PanExternalDbParameters)dbParameters).Parameters);
        }

        public DataSet DataSetCreate(CommandType commandType, string sql, IPanExternalDbParameters parameters)
        {
            // This overload tests for Text instead, so any other type, TableDirect included, runs
            // sql as a stored procedure through selectPro.
            if (commandType == CommandType.Text)
            {
                return ExecuteDataSetBySql(sql, parameters);
            }
            else
                return ExecuteDataSetByProcedure(sql, parameters);
        }


        /// <summary>
        /// 执行SQL返回合成的DataSet
        /// </summary>
        /// <param name="commandText"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public DataSet DataSetCreate(string[] strSQL, string[] TableName, IPanExternalDbParameters[] dbParameters)
        {
            // Unwraps the parameter wrappers in order; a null array yields an empty parameter
            // array. strSQL, TableName and the unwrapped sets then go to ExecuteDataSet in one
            // call.
            List<IDbParameters> paramList = new List<IDbParameters>();
            if (dbParameters != null)
            {
                foreach (var item in dbParameters)
                {
                    paramList.Add(((PanExternalDbParameters)item).Parameters);
                }
            }
            return ServerFunctionObject.serviceStub.DomainDao.ExecuteDataSet(UserSession, strSQL, TableName, paramList.ToArray());
        }


        /// <summary>
        /// 执行SQL ，返回第一行第一列
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        private object ExecuteScalarBySql(string strSQL)
        {

            // Parameterless SQL scalars use selectScalar.
            return ServerFunctionObject.serviceStub.DomainDao.selectScalar(UserSession, strSQL);
        }

        /// <summary>
        /// 执行存储过程，返回第一行第一列
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        private object ExecuteScalarByProcedure(string procedureName)
        {

            return ServerFunctionObject.serviceStub.DomainDao.selectScalarByProcedure(UserSession, procedureName);
        }

        /// <summary>
        /// 执行SQL 返回第一行第一列
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public object ExecuteScalar(CommandType commandType, string sql)
        {
            // Only StoredProcedure uses selectScalarByProcedure; any other type runs through
            // selectScalar as SQL.
            if (commandType == CommandType.StoredProcedure)
            {
                return ExecuteScalarByProcedure(sql);
            }
            else
                return ExecuteScalarBySql(sql);

        }

        /// <summary>
        /// 执行SQL，返回第一行第一列（带参数）
        /// </summary>
        /// <param name="strSQL">自定义SQL</param>
        /// <param name="dbParameters">自定义参数</param>
        /// <returns></returns>
        private object ExecuteScalarBySql(string strSQL, IPanExternalDbParameters dbParameters)
        {

            // Parameterized SQL scalars go through DomainDao.ExecuteScalar, not selectScalar.
            return ServerFunctionObject.serviceStub.DomainDao.ExecuteScalar(UserSession, strSQL, ((PanExternalDbParameters)dbParameters).Parameters);
        }

        private object ExecuteScalarByProcedure(string procedureName, IPanExternalDbParameters dbParameters)
        {
            return ServerFunctionObject.serviceStub.DomainDao.selectScalarByProcedure(UserSession, procedureName, ((PanExternalDbParameters)dbParameters).Parameters);
        }

        public object ExecuteScalar(CommandType cmdType, string cmdText, IPanExternalDbParameters parameters)
        {
            // For SQL text, a null parameters value falls back to the parameterless selectScalar
            // path. The stored-procedure branch always calls the parameterized version.
            if (cmdType == CommandType.StoredProcedure)
                return ExecuteScalarByProcedure(cmdText, parameters);
            else if (parameters == null)
            {
                return ExecuteScalarBySql(cmdText);
            }
            else
            {
                return ExecuteScalarBySql(cmdText, parameters);
            }
        }
        #endregion 执行查询

        #region 命名参数静态类
        /// <summary>
        /// 创建数据库参数
        /// </summary>
        /// <returns></returns>
        public IPanExternalDbParameters CreateParameters()
        {
            // Wraps the IDbParameters returned by Utils.ParamUtil.getDbParameters. Building
            // parameters here gives the PanExternalDbParameters type that every execution method
            // casts to.
            return new PanExternalDbParameters(Utils.ParamUtil.getDbParameters());
        }
        #endregion 命名参数静态类

        #region 取得当前连接数据库的方言
        public PanDataBaseType getDbDialet()
        {
            // This is the same ServiceDBType that GetParameterPrefix and the hand-built SQL below
            // switch on.
            PanDataBaseType dbType = Utils.ParamUtil.getDbDialect().ServiceDBType;
            return dbType;
        }
        #endregion 取得当前连接数据库的方言

        #region 插入
        public Core.AbstractDomainObject Insert(Core.AbstractDomainObject obj)
        {
            // The insert runs inside exec_tx, and its object result is cast back to
            // AbstractDomainObject.
            Core.AbstractDomainObject tresult = (Core.AbstractDomainObject)ServerFunctionObject.serviceStub.DomainDao.exec_tx(UserSession, delegate
            {
                return ServerFunctionObject.serviceStub.DomainDao.insert(UserSession, obj);
            });
            return tresult;
        }
        #endregion

        #region 修改
        public string Update(Core.AbstractDomainObject obj)
        {
            // Unlike Insert(obj), this passes the object straight to DomainDao.update with no
            // exec_tx wrapper and returns the DAO's string result.
            return ServerFunctionObject.serviceStub.DomainDao.update(UserSession, obj);
        }
        #endregion

        #region 读取卡片数据
        /// <summary>
        /// 读取卡片数据
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable GetCardData(string cardName, decimal id)
        {
            // Reads one card record by its decimal id under the user's session.
            return ServerFunctionObject.serviceStub.GetCardData(UserSession, cardName, id);
        }

        /// <summary>
        /// 读取卡片数据
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public DataTable GetCardData(string cardName, string strFilter)
        {
            // strFilter is passed to the stub as text; no parameters are bound.
            return ServerFunctionObject.serviceStub.GetCardData(UserSession, cardName, strFilter);
        }

        /// <summary>
        /// 读取卡片数据
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="strFilter"></param>
        /// <param name="strOrderBy"></param>
        /// <param name="dbParameters"></param>
        /// <returns></returns>
        public DataTable GetCardData(string cardName, string strFilter, string strOrderBy, IPanExternalDbParameters dbParameters)
        {
            // dbParameters is forwarded as the interface itself and is not unwrapped here.
            return ServerFunctionObject.serviceStub.GetCardData(UserSession, cardName, strFilter, strOrderBy, dbParameters);
        }

        /// <summary>
        /// 读取卡片数据
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="strFilter"></param>
        /// <param name="strOrderBy"></param>
        /// <param name="start"></param>
        /// <param name="last"></param>
        /// <returns></returns>
        public DataTable GetCardData(string cardName, string strFilter, string strOrderBy, decimal start, decimal last)
        {
            // The stub takes start and last before strOrderBy, so the arguments are reordered on
            // the way through.
            return ServerFunctionObject.serviceStub.GetCardData(UserSession, cardName, strFilter, start, last, strOrderBy);
        }

        /// <summary>
        /// 读取卡片数据
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="strFilter"></param>
        /// <param name="strOrderBy"></param>
        /// <param name="start"></param>
        /// <param name="last"></param>
        /// <param name="dbParameters"></param>
        /// <returns></returns>
        public DataTable GetCardData(string cardName, string strFilter, string strOrderBy, decimal start, decimal last, IPanExternalDbParameters dbParameters)
        {
            // Same reordering as the overload above, with dbParameters appended as the interface.
            return ServerFunctionObject.serviceStub.GetCardData(UserSession, cardName, strFilter, start, last, strOrderBy, dbParameters);
        }

        /// <summary>
        /// 根据表体名称和主表记录ID读取表体数据
        /// </summary>
        /// <param name="sheetName">表体名称</param>
        /// <param name="mainCardRecordId">主表记录ID</param>
        /// <returns></returns>
        public DataSet GetSheetData(string sheetName, decimal mainCardRecordId)
        {
            // Returns the sheet's rows for one main-card record id as a DataSet.
            return ServerFunctionObject.serviceStub.GetSheetData(UserSession, sheetName, mainCardRecordId);
        }

        #endregion 读取卡片数据

        public decimal GetSequence(string tablename)
        {
            // The read, the optional insert and the increment share one exec_tx call. The select
            // locks the row (FOR UPDATE on Oracle, rowlock and xlock hints otherwise), so
            // concurrent callers wait rather than read the same value. The result is currentnext
            // before the increment: with currentnext 100000005 the caller gets 100000005 and the
            // row becomes 100000006.
            return Convert.ToDecimal(ServerFunctionObject.serviceStub.DomainDao.exec_tx(UserSession, delegate
            {
            string sql = String.Empty;
            string prefix = String.Empty;
            if (Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                // The Oracle branch uppercases the name before binding it, so a row inserted below
                // stores the name in upper case. The lower() comparison still matches existing
                // rows regardless of case.
                tablename = tablename.ToUpper();
                sql = "select currentnext  from ad_sequence where lower(name)=lower(:tablename) for update";
                prefix = ":";
            }
            else
            {
                sql = "select currentnext  from ad_sequence with(rowlock,xlock) where lower(name)=lower(@tablename)";
                prefix = "@";
            }

            IPanExternalDbParameters param = CreateParameters();
            param.Add("tablename", DbType.String).Value = tablename;
            object num = ExecuteScalar(CommandType.Text, sql, param);

            // When the select finds no value, a row is inserted with a new Guid string as ID and
            // 100000000 as both start and current next. 100000000 is returned, and updateSeq then
            // moves the row to 100000001.
            if (Check.IsNullOrDBNull(num))
            {
                string newsql = "INSERT INTO AD_SEQUENCE(ID,NAME,DESCRIPTION,VFORMAT,INCREMENTNO,STARTNO,CURRENTNEXT) VALUES(" + prefix + "id," + prefix + "tablename,'id','*********',1,100000000,100000000)";
                IPanExternalDbParameters insertParam = CreateParameters();
                insertParam.Add("id", DbType.String).Value = Guid.NewGuid().ToString();
                insertParam.Add("tablename", DbType.String).Value = tablename;
                ExecuteNonQuery(CommandType.Text, newsql, insertParam);
                num = 100000000;
            }

            // Runs after the select or the insert, still inside the same transaction, so the
            // stored value ends one past the number returned.
            updateSeq(tablename, 1);
            return Convert.ToDecimal(num);
            }));
        }

        public decimal GetSequence(string tablename, int num)
        {
            // Reserves a block of num values in one step and returns the first. With currentnext
            // 500 and num 10, the caller gets 500, may use 500 to 509, and the row becomes 510. A
            // num of 0 returns the current value without advancing it.
            return Convert.ToDecimal(ServerFunctionObject.serviceStub.DomainDao.exec_tx(UserSession, delegate
            {
            string sql = String.Empty;
            string prefix = String.Empty;
            if (Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                sql = "select currentnext  from ad_sequence where lower(name)=lower(:tablename) for update";
                prefix = ":";
            }
            else
            {
                sql = "select currentnext  from ad_sequence with(rowlock,xlock) where lower(name)=lower(@tablename)";
                prefix = "@";
            }


            IPanExternalDbParameters param = CreateParameters();
            param.Add("tablename", DbType.String).Value = tablename;
            object lastnum = ExecuteScalar(CommandType.Text, sql, param);

            // First use is handled as in the single-value overload: the new row starts at
            // 100000000, that value is returned, and the row then advances by num.
            if (Check.IsNullOrDBNull(lastnum))
            {
                string newsql = "INSERT INTO AD_SEQUENCE(ID,NAME,DESCRIPTION,VFORMAT,INCREMENTNO,STARTNO,CURRENTNEXT) VALUES(" + prefix + "id," + prefix + "tablename,'id','*********',1,100000000,100000000)";
                IPanExternalDbParameters insertParam = CreateParameters();
                insertParam.Add("id", DbType.String).Value = Guid.NewGuid().ToString();
                insertParam.Add("tablename", DbType.String).Value = tablename;
                ExecuteNonQuery(CommandType.Text, newsql, insertParam);
                lastnum = 100000000;
            }

            updateSeq(tablename, num);
            return Convert.ToDecimal(lastnum);
            }));
        }

        public string GetSequence(string CardName, string FieldName, string Prefix, string Suffix)
        {
            // The result is Prefix, then the number from GetNextNo, then Suffix. Prefix and Suffix
            // are also passed into GetNextNo itself.
            return Prefix + ServerFunctionObject.serviceStub.GetNextNo(UserSession, CardName, FieldName, Prefix, Suffix) + Suffix;
        }

        /// <summary>
        /// num is written into the SQL text as an integer literal, while the name is bound as a
        /// parameter and matched with lower() on both sides. Callers run this inside their exec_tx,
        /// after the locked select.
        /// </summary>
        private void updateSeq(string tablename, int num)
        {
            string sql = String.Empty;
            if (Utils.ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                sql = "update ad_sequence set currentnext=currentnext+" + num.ToString() + "  where lower(name)=lower(:tablename)";
            }
            else
                sql = "update ad_sequence set currentnext=currentnext+" + num.ToString() + "  where lower(name)=lower(@tablename)";

            IPanExternalDbParameters param = CreateParameters();
            param.Add("tablename", DbType.String).Value = tablename;
            ExecuteNonQuery(CommandType.Text, sql, param);
        }

        /// <summary>
        /// 把参数类型转为确定的参数类型
        /// </summary>
        /// <param name="type">参数类型</param>
        /// <returns></returns>
        public DbType QueryTypeToDbType(string type)
        {
            // The mapping from type name to DbType is done entirely by Utils.ParameterHelper.
            return Utils.ParameterHelper.QueryTypeToDbType(type);
        }

        /// <summary>
        /// 根据数据库类型和参数类型，决定是否添加单引号，当数据类型为日期且DateFormat不为空时将值转化为时间
        /// </summary>
        /// <param name="ParamValue">参数值</param>
        /// <param name="ParamType">参数类型，有如下类型"Number","Date","Currency"</param>
        /// <param name="DateFormat">DateFormat</param>
        /// <returns></returns>
        public string SetDataParamValue(object ParamValue, string ParamType, string DateFormat)
        {
            Utils.IDbDialect dbDialect = Utils.ParamUtil.getDbDialect();
            // Formatting is delegated to the dialect object returned by
            // Utils.ParamUtil.getDbDialect.
            return dbDialect.SetDataParamValue(ParamValue, ParamType, DateFormat);
        }

        public IPanExternalDbParameters DealExpression(DataTable DTDocInfo, object Parameter)
        {
            // The stub returns a raw IDbParameters. Wrapping it lets the result be passed back
            // into this class's execution methods, which cast to PanExternalDbParameters.
            IDbParameters tIDbParameters = ServerFunctionObject.serviceStub.DealExpression(UserSession, DTDocInfo, Parameter);
            PanExternalDbParameters tPanExTable = new PanExternalDbParameters(tIDbParameters);
            return tPanExTable;
        }

        #region 暂时不用

        public bool DealBoolExpression(DataTable DTDocInfo, string conditionspsm, object Parameter)
        {
            // Returns the stub's bool result for conditionspsm evaluated against DTDocInfo and
            // Parameter.
            return ServerFunctionObject.serviceStub.GetBoolExpressionValue(UserSession, DTDocInfo, conditionspsm, Parameter);
        }
        #endregion

        /// <summary>
        /// 解析表达式，返回结果
        /// </summary>
        /// <param name="sideExpression"></param>
        /// <param name="docType"></param>
        /// <param name="cardName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetExpressionResult(string sideExpression, string docType, string cardName, string documentID, string nodeID, PanSchemaSimpleExpression.FieldToValueCollection value)
        {
            // All arguments, plus the session, go to the stub; the bool it returns is passed back
            // unchanged.
            return ServerFunctionObject.serviceStub.GetExpressionResult(UserSession, sideExpression, docType, cardName, documentID, nodeID, value);
        }

        /// <summary>
        /// 公式器计算第三个参数函数支持，要是直接取card里面的字段值的话，就使用这个方法。
        /// 第二个参数：
        /// 1.如果你的第三个参数是动态的或者不想现在写死,不想用这个方法，就使用上面的公式操作类的方式,
        /// 2.可以使用这个方法的场景：：第三个参数是固定死的，为了节省效率，在调用这个方法的时候就把第三个参数值写死
        /// </summary>
        /// <param name="DTDocInfo">第一个参数的值</param>
        /// <param name="conditionspsm">第二个参数的值.例如Dept.DeptType='其他'</param>
        /// <param name="Parameter">第三个参数的值.这个值就是要读取card里面哪个值的时候才使用这个，例如@PublicCard.Dept(Parameter实际为cardfielexpression)或者:PublicCard.Dept(Parameter实际为pansqlcommand)</param>
        /// <returns>返回为空那么结果已经直接写入DTDocInfo里面了，要是不为空那么就说明第三个参数设置有问题或者值不存在，那么就拿这个值来判断就好了</returns>
        public string GetExpressionValue(DataTable DTDocInfo, string conditionspsm, object Parameter)
        {
            return ServerFunctionObject.serviceStub.GetExpressionValue(UserSession, DTDocInfo, conditionspsm, Parameter);
        }

        /// <summary>
        /// 读取一条卡片数据
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public Core.AbstractDomainObject Select(string cardName, decimal recordId)
        {
            // Returns one card record as a domain object, read by the stub under the user's
            // session.
            return ServerFunctionObject.serviceStub.Select(UserSession, cardName, recordId);
        }

        public bool TransferDSXmlToDB(string DSXml)
        {
            //添加事务管理
            ServerFunctionObject.serviceStub.DomainDao.exec_tx(UserSession, delegate
            {
                return TransferDSXmlToDBImpl(DSXml);
            });
            return true;
        }

        private bool TransferDSXmlToDBImpl(string DSXml)
        {
            // Only the first table of the parsed DataSet is used. Its TableName serves as both the
            // target table and the ad_sequence name.
            DataSet dataset = AlveLix.DBOperation.PanDataSetHelper.DataTransForm(DSXml);
            DataTable dt = dataset.Tables[0];
            string insterSql = "";
            string valueSql = "";
            string filedname = "";
            // Both arrays have one slot per row plus a final slot for the ad_sequence update, so
            // statement i and parameter set i stay aligned.
            string[] sql = new string[dt.Rows.Count + 1];
            IPanExternalDbParameters[] parm = new IPanExternalDbParameters[dt.Rows.Count + 1];
            // Reserves the first id. The other ids come from counting up from it and are accounted
            // for by the update built after the loop.
            object idnum = GetSequence(dt.TableName);
            decimal id = Convert.ToDecimal(idnum);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each row becomes one insert, with the reserved id written as a literal and the
                // non-null cells bound as parameters.
                insterSql = "insert into " + QuoteIdentifier(dt.TableName) + "(id,";
                valueSql = ") values(" + id + ",";
                parm[i] = CreateParameters();
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    filedname = dt.Columns[j].ColumnName;
                    // Null or DBNull cells are skipped, so that column is left out of this row's
                    // insert and the database's default for it applies.
                    if (Check.IsNullOrDBNull(dt.Rows[i][filedname]))
                    {
                        continue;
                    }
                    insterSql = insterSql + QuoteIdentifier(filedname) + ",";
                    // Parameter names use the column index, so they stay unique within a row even
                    // with gaps; with column 1 null, the names are p0 and p2.
                    string paramName = "p" + j.ToString();
                    if (getDbDialet() == PanDataBaseType.Oracle)
                    {
                        valueSql = valueSql + ":" + paramName + ",";
                    }
                    else
                        valueSql = valueSql + "@" + paramName + ",";
                    // The bound DbType comes from the column's .NET type through ConvertToDbType.
                    parm[i].Add(paramName, ConvertToDbType(dt.Columns[j].DataType)).Value = dt.Rows[i][filedname];
                }
                // Removes the trailing comma. Because 'id,' is always present, a row whose cells
                // are all null still yields a valid insert of just the id.
                insterSql = insterSql.Remove(insterSql.Length - 1);
                valueSql = valueSql.Remove(valueSql.Length - 1) + ")";
                sql[i] = insterSql + valueSql;
                // Each following row takes the next integer id.
                id = id + decimal.One;
            }

            string updatesql = String.Empty;
            if (getDbDialet() == PanDataBaseType.Oracle)
            {
                // GetSequence already advanced currentnext by 1, so adding Rows.Count - 1 leaves
                // it one past the last id used. For example, with 3 rows and currentnext 200, ids
                // 200, 201 and 202 are inserted and the row ends at 201 + 2 = 203.
                updatesql = "update ad_sequence set currentnext=currentnext+" + (dt.Rows.Count - 1) + " where lower(name)=lower(:tablename)";
            }
            else
                updatesql = "update ad_sequence set currentnext=currentnext+" + (dt.Rows.Count - 1) + " where lower(name)=lower(@tablename)";


            sql[dt.Rows.Count] = updatesql;
            parm[dt.Rows.Count] = CreateParameters();
            parm[dt.Rows.Count].Add("tablename", DbType.String).Value = dt.TableName;
            // All inserts and the sequence update are sent as one batch with isTran true.
            ExecuteNonQuery(sql, parm, true);
            return true;
        }

        private string QuoteIdentifier(string name)
        {
            // Quotes the table and column names that are concatenated into the insert SQL. On
            // Oracle, an empty name or one containing a double quote is rejected. Otherwise the
            // name is uppercased and double-quoted, so orderLine becomes "ORDERLINE", which
            // matches how unquoted Oracle names are stored.
            if (getDbDialet() == PanDataBaseType.Oracle)
            {
                if (String.IsNullOrEmpty(name) || name.IndexOf('"') >= 0)
                    throw new ArgumentException("Invalid identifier: " + name);
                return "\"" + name.ToUpperInvariant() + "\"";
            }
            // Any other database brackets the name and doubles each closing bracket, so a]b
            // becomes [a]]b]. A null or empty name throws ArgumentException on this path too.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("Invalid identifier: " + name);
            return "[" + name.Replace("]", "]]") + "]";
        }

        public DbType ConvertToDbType(Type columnType)
        {
            // Only DateTime, decimal, Int32, Int64 and Int16 get their own DbType. Every other
            // column type, such as double, bool or Guid, is bound as DbType.String.
            if (typeof(DateTime) == columnType)
            {
                return DbType.DateTime;

            }
            else if (typeof(decimal) == columnType)
            {
                return DbType.Decimal;

            }
            else if (typeof(Int32) == columnType)
            {
                return DbType.Int32;
            }
            else if (typeof(Int64) == columnType)
            {
                return DbType.Int64;
            }
            else if (typeof(Int16) == columnType)
            {
                return DbType.Int16;
            }
            else
                return DbType.String;
        }
        #region 读取返回值
        /// <summary>
        /// 读取返回值
        /// </summary>
        /// <param name="rvParamXml"></param>
        /// <returns></returns>
        public string ReadRV(ReturnValueDTO rvParamXml)
        {
            // Returns the stub's string result for the given return-value request.
            return ServerFunctionObject.serviceStub.ReadRV(UserSession, rvParamXml);
        }
        #endregion 读取返回值


        #region 删除卡片数
        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="cardname">卡片名</param>
        /// <param name="idArray">记录ID数组</param>
        /// <returns></returns>
        public int Delete(string cardname, decimal[] idArray)
        {
            // Deletes the listed record ids of cardname in one stub call and returns the stub's
            // count.
            return ServerFunctionObject.serviceStub.Delete(UserSession, cardname, idArray);
        }
        #endregion 删除卡片数据

        #region 联查
        public DataSet ReadDataSet(ReadDTO paramXml)
        {
            // Forwards the read request and the session to the stub and returns its DataSet.
            return ServerFunctionObject.serviceStub.ReadDataSet(UserSession, paramXml);
        }

        public DataSet ReadDataSet(PanCardField field, Dictionary<string, string> ParamValue, List<QueryFieldData> QueryFieldDataList, PanFilter otherFilter = null)
        {
            // otherFilter defaults to null and is forwarded to the stub as given.
            return ServerFunctionObject.serviceStub.ReadDataSet(UserSession, field, ParamValue, QueryFieldDataList, otherFilter);
        }
        #endregion

        #region 根据单据卡片删除单据以及单据行
        public int DeletebyCardName(string CardName, decimal[] RecordID)
        {
            // Forwards the card name and the decimal record ids, as given, in one stub call.
            return ServerFunctionObject.serviceStub.DeletebyCardName(UserSession, CardName, RecordID);
        }
        #endregion

        #region 批量删除单据
        /// <summary>
        /// 批量删除单据
        /// </summary>
        /// <param name="CardName"></param>
        /// <param name="userId"></param>
        /// <param name="RecordIds"></param>
        /// <param name="CheckDocIds"></param>
        /// <param name="errorList"></param>
        /// <returns></returns>
        public int BatchDeleteDoc(string cardName, string userId, string[] RecordIds, string[] CheckDocIds, ref Dictionary<string, string> errorList)
        {
            // errorList is passed by ref, so any replacement or change the stub makes reaches the
            // caller.
            return ServerFunctionObject.serviceStub.BatchDeleteDoc(UserSession, cardName, userId, RecordIds, CheckDocIds, ref errorList);
        }
        #endregion 批量删除单据

        #region 一般对象的批量删除
        /// <summary>
        /// 批量删除一般对象  主要适用于物理删除
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="RecordIds"></param>
        /// <param name="errorList"></param>
        /// <returns></returns>
        public int BatchDelete(string cardName, string[] RecordIds, ref Dictionary<string, string> errorList)
        {
            // Same ref handling of errorList as BatchDeleteDoc, without the user id or the
            // check-document ids.
            return ServerFunctionObject.serviceStub.BatchDelete(UserSession, cardName, RecordIds, ref errorList);
        }
        #endregion 一般对象的批量删除

        #region 查询卡片展示界面
        public void ReadLimitedDataReturnTotalDataSet(ReadDTO ReadLimitParamXml, ref DataTable cardDataTable,
            ref string TreeXml, string operateType, decimal start, decimal last, string DocType, DocLimitData docLimit, ref DataSet checkDocDS,
            ref string ThisStart, ref string ThisCount, ref string TotalCount)
        {
            // Pure pass-through; each ref argument comes back with whatever the stub assigns,
            // including the ThisStart, ThisCount and TotalCount strings.
            ServerFunctionObject.serviceStub.ReadLimitedDataReturnTotalDataSet(UserSession, ReadLimitParamXml, ref cardDataTable, ref TreeXml, operateType, start, last, DocType, docLimit, ref checkDocDS, ref ThisStart, ref ThisCount, ref TotalCount);
        }


        public void ReadReturnTotalDataSet(ReadDTO paramXml, ref DataTable CardWindowDataSet, ref string TreeXml, decimal start, decimal last, ref string ThisStart, ref string ThisCount, ref string TotalCount)
        {
            // Same pass-through as above, without the operate type, document type, limit data or
            // check-document DataSet.
            ServerFunctionObject.serviceStub.ReadReturnTotalDataSet(UserSession, paramXml, ref CardWindowDataSet, ref TreeXml, start, last, ref ThisStart, ref ThisCount, ref TotalCount);
        }

        #endregion

        public T SelectEntity<T>( decimal recordId)
        {
            // The generic entity methods call DomainDao directly, with no exec_tx wrapper, unlike
            // Insert(obj).
            return ServerFunctionObject.serviceStub.DomainDao.SelectEntity<T>(UserSession, recordId);
        }

        public void UpdateEntity<T>(T obj)
        {
            ServerFunctionObject.serviceStub.DomainDao.UpdateEntity<T>(UserSession, obj);
        }

        public T InsertEntity<T>(T obj)
        {
            return ServerFunctionObject.serviceStub.DomainDao.InsertEntity<T>(UserSession, obj);
        }
    }

    /// <summary>
    /// Adapts a Spring IDbParameters to IPanExternalDbParameters. The add, value, count and indexer
    /// members forward to the wrapped instance, and the Parameters property hands that instance
    /// back, which is how DBOperation unwraps it.
    /// </summary>
    public class PanExternalDbParameters : IPanExternalDbParameters
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced; every forwarding member reads it
        /// through Parameters.
        /// </summary>
        private IDbParameters _Parameters;
        public PanExternalDbParameters(IDbParameters parameters)
        {
            _Parameters = parameters;
        }

        #region IPanExternalDbParameters Members

        public int Add(object parameterValue)
        {
            return Parameters.Add(parameterValue);
        }

        public IDbDataParameter Add(string name, Enum parameterType)
        {
            return Parameters.Add(name, parameterType);
        }

        public IDbDataParameter Add(string name, Enum parameterType, int size)
        {
            return Parameters.Add(name, parameterType, size);
        }

        public IDbDataParameter Add(string name, Enum parameterType, int size, string sourceColumn)
        {
            return Parameters.Add(name, parameterType, size, sourceColumn);
        }

        public IDbDataParameter AddInOut(string name, Enum parameterType)
        {
            return Parameters.AddInOut(name, parameterType);
        }

        public IDbDataParameter AddInOut(string name, Enum parameterType, int size)
        {
            return Parameters.AddInOut(name, parameterType, size);
        }

        public IDbDataParameter AddOut(string name, Enum parameterType)
        {
            return Parameters.AddOut(name, parameterType);
        }

        public IDbDataParameter AddOut(string name, Enum parameterType, int size)
        {
            return Parameters.AddOut(name, parameterType, size);
        }

        public void AddParameter(IDataParameter dbParameter)
        {
            Parameters.AddParameter(dbParameter);
        }

        public IDbDataParameter AddParameter(string name, Enum parameterType, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue)
        {
            return Parameters.AddParameter(name, parameterType, direction, isNullable, precision, scale, sourceColumn, sourceVersion, parameterValue);
        }

        public IDbDataParameter AddParameter(string name, Enum parameterType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue)
        {
            return Parameters.AddParameter(name, parameterType, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, parameterValue);
        }

        public void AddRange(Array values)
        {
            Parameters.AddRange(values);
        }

        public IDbDataParameter AddReturn(string name, Enum parameterType)
        {
            return Parameters.AddReturn(name, parameterType);
        }

        public IDbDataParameter AddReturn(string name, Enum parameterType, int size)
        {
            return Parameters.AddReturn(name, parameterType, size);
        }

        public IDbDataParameter AddWithValue(string name, object parameterValue)
        {
            return Parameters.AddWithValue(name, parameterValue);
        }

        public void DeriveParameters(string storedProcedureName)
        {
        }

        public object GetValue(string name)
        {
            return Parameters.GetValue(name);
        }

        public void SetValue(string name, object parameterValue)
        {
            Parameters.SetValue(name, parameterValue);
        }

        public int Count
        {
            get { return Parameters.Count; }
        }

        public IDataParameterCollection DataParameterCollection
        {
            get { return Parameters.DataParameterCollection; }
        }

        /// <summary>
        /// Both get and set act on the wrapped collection by position.
        /// </summary>
        public IDataParameter this[int index]
        {
            get
            {
                return Parameters[index];
            }
            set
            {
                Parameters[index] = value;
            }
        }

        /// <summary>
        /// Both get and set act on the wrapped collection by parameter name.
        /// </summary>
        public IDataParameter this[string parameterName]
        {
            get
            {
                return Parameters[parameterName];
            }
            set
            {
                Parameters[parameterName] = value;
            }
        }

        /// <summary>
        /// DBOperation reads this after casting to unwrap the collection for its DAO calls.
        /// </summary>
        public IDbParameters Parameters
        {
            get { return _Parameters; }
        }
        #endregion
    }
}
