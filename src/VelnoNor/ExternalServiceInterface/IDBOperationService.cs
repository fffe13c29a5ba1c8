using VelnoNor.Core;
using System.Collections.Generic;
using AlveLix.DBOperation;
using AlveLix;
using PanSchemaSimpleExpression;
using SelvaNo.Base;
using System.Data;
using System.Collections.Specialized;
using System;
namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 数据库相关的服务
    /// </summary>
    public interface DBOperationInterface : ServiceBaseInterface
    {

        /// <summary>
        ///  取ID等于recordId的记录,并放入T类型的Value Object
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="recordId">所取记录ID</param>
        T SelectEntity<T>(decimal recordId);

        /// <summary>
        /// 用T类型的Value Object更新数据库
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="obj">Value Object</param>
        void UpdateEntity<T>(T obj);

        /// <summary>
        /// 用T类型的Value Object插入数据库
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="obj">Value Object</param>
        T InsertEntity<T>(T obj);


        /// <summary>
        /// 在事物中执行入口方法
        /// </summary>
        /// <param name="txDelegate"></param>
        /// <param name="inputParams"></param>
        /// <returns></returns>
        object ExecTx(PanTransactionDelegate txDelegate, params object[] inputParams);


        /// <summary>
        /// 在事物中执行入口方法
        /// </summary>
        /// <param name="txDelegate"></param>
        /// <param name="isolationLevel">锁级别</param>
        /// <param name="inputParams"></param>
        /// <returns></returns>
        object ExecTx(PanTransactionDelegate txDelegate, System.Data.IsolationLevel isolationLevel, params object[] inputParams);


        /// <summary>
        /// 通过元素名新增单据对象
        /// </summary>
        /// <param name="cardname"></param>
        /// <returns></returns>
        AbstractDomainObject CreateSingle(string cardname, NameValueCollection data, SequenceValueList seq = null);


        /// <summary>
        /// Reads a value described by a ReturnValueDTO and returns it as a string.
        /// </summary>
        string ReadRV(ReturnValueDTO rvParamXml);

        int ExecuteNonQuery(CommandType cmdType, string cmdText);
        int ExecuteNonQuery(CommandType cmdType, string cmdText, IPanExternalDbParameters dbParameters);
        /// <summary>
        /// Runs several statements; isTran says whether they run as one transaction. The int
        /// overload pairs each statement with the parameter set at the same index.
        /// </summary>
        void ExecuteNonQuery(string[] strSQL, bool isTran);
        int ExecuteNonQuery(string[] strSQL, IPanExternalDbParameters[] dbParameters, bool isTran);
        DataSet DataSetCreate(CommandType cmdType, string cmdText);
        DataSet DataSetCreate(CommandType cmdType, string cmdText, IPanExternalDbParameters parameters);
        /// <summary>
        /// Builds one DataSet from several statements; TableName supplies the table names in the
        /// same order as strSQL.
        /// </summary>
        DataSet DataSetCreate(string[] strSQL, string[] TableName, IPanExternalDbParameters[] dbParameters);
        object ExecuteScalar(CommandType cmdType, string cmdText);
        object ExecuteScalar(CommandType cmdType, string cmdText, IPanExternalDbParameters parameters);

        /// <summary>
        /// Creates an empty parameter set for the overloads that take IPanExternalDbParameters.
        /// </summary>
        IPanExternalDbParameters CreateParameters();

        /// <summary>
        /// Returns the database type, which callers need when they write SQL text by hand and must
        /// choose dialect functions such as nvl or ISNULL.
        /// </summary>
        PanDataBaseType getDbDialet();





        /// <summary>
        /// Inserts a ready domain object and returns it.
        /// </summary>
        VelnoNor.Core.AbstractDomainObject Insert(AbstractDomainObject obj);


        /// <summary>
        ///  
        /// </summary>
        /// <param name="obj">要更新的记录</param>
        /// <returns>成功返回Update影响的记录数，不成功返回Error</returns>
        string Update(AbstractDomainObject obj);

        /// <summary>
        /// select cardname.*
        /// from cardname
        /// where id = input recordId  
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        DataTable GetCardData(string cardName, decimal id);


        /// <summary>
        /// select cardname.*
        /// from cardname
        /// where cardname.strFilter is null
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="strFilter"></param>
        /// <returns></returns>
        DataTable GetCardData(string cardName, string strFilter);


        /// <summary>
        /// select cardname.*
        /// from cardname
        /// where cardname.strFilter is null
        /// orderby TableName + strOrderBy
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="strFilter"></param>
        /// <returns></returns>
        DataTable GetCardData(string cardName, string strFilter, string strOrderBy, IPanExternalDbParameters dbParameters);


        /// <summary>
        /// select cardname.*
        /// from cardname
        /// where cardname.strFilter is null
        /// orderby TableName + strOrderBy
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="strFilter"></param>
        /// <returns></returns>
        DataTable GetCardData(string cardName, string strFilter, string strOrderBy, decimal start, decimal last);

        /// <summary>
        /// strFilter is SQL condition text that names columns as CardName.Field, as the callers
        /// build it. start and last select a page of rows.
        /// </summary>
        DataTable GetCardData(string cardName, string strFilter, string strOrderBy, decimal start, decimal last, IPanExternalDbParameters dbParameters);


        /// <summary>
        /// Reads a sheet with the main card record mainCardRecordId and its related data.
        /// </summary>
        DataSet GetSheetData(string sheetName, decimal mainCardRecordId);

        /// <summary>
        /// Returns the next sequence value for the table. The overload below reserves num values in
        /// one call.
        /// </summary>
        decimal GetSequence(string tablename);
        /// <summary>
        /// 返回当前的序列值（号码自动增加）
        /// </summary>
        /// <param name="num">增加几个</param>
        /// <returns>增加后的序列值</returns>
        decimal GetSequence(string tablename, int num);

        /// <summary>
        /// Maps a query parameter type name to the matching DbType.
        /// </summary>
        DbType QueryTypeToDbType(string type);

        /// <summary>
        /// 根据参数类型格式化参数的返回值
        /// </summary>
        /// <param name="ParamValue">查询参数的值</param>
        /// <param name="ParamType">查询参数类型</param>
        /// <returns></returns>
        string SetDataParamValue(object ParamValue, string ParamType, string DateFormat);


        /// <summary>
        /// Builds database parameters from an expression evaluated against the document rows in
        /// DTDocInfo.
        /// </summary>
        IPanExternalDbParameters DealExpression(DataTable DTDocInfo, object Parameter);


        /// <summary>
        /// Evaluates the condition conditionspsm against DTDocInfo and returns whether it holds.
        /// </summary>
        bool DealBoolExpression(DataTable DTDocInfo, string conditionspsm, object Parameter);


        /// <summary>
        /// 获取条件公式运算结果
        /// </summary>
        /// <param name="sideExpression">侧边栏表达式</param>
        /// <param name="docType">文档类型</param>
        /// <param name="cardName">卡片名称</param>
        /// <param name="value">当前行值</param>
        /// <returns></returns>
        bool GetExpressionResult(string sideExpression, string docType, string cardName, string documentID, string nodeID, FieldToValueCollection value = null);




        /// <summary>
        /// 获取表达式运算结果
        /// </summary>
        /// <param name="DTDocInfo"></param>
        /// <param name="conditionspsm"></param>
        /// <param name="Parameter"></param>
        /// <returns></returns>
        string GetExpressionValue(DataTable DTDocInfo, string conditionspsm, object Parameter);


        /// <summary>
        /// 用NameValueCollection插入数据库。fieldToValues的列名需要与数据库中的字段一致。
        /// </summary>
        /// <param name="cardName">卡片名称</param>
        /// <param name="fieldToValues">字段与值对</param>
        /// <param name="sequenceValueList">序列值，如果不需要可以为空</param>
        /// <returns>成功返回Insert类，出错记录ErrorLog，返回“Error”</returns>
        VelnoNor.Core.AbstractDomainObject Insert(string cardName, NameValueCollection fieldToValues, SequenceValueList sequenceValueList = null);
        /// <summary>
        /// Loads the record recordId of the card as a domain object.
        /// </summary>
        AbstractDomainObject Select(string cardName, decimal recordId);



        /// <summary>
        /// 取得一个单据流水号
        /// </summary>
        /// <param name="CardName"></param>
        /// <param name="FieldName"></param>
        /// <returns></returns>
        string GetSequence(string CardName, string FieldName, string Prefix, string Suffix);

        /// <summary>
        /// 返回参数化查询时参数的标志
        /// </summary>
        /// <returns></returns>
        string GetParameterPrefix();



        /// <summary>
        /// 转换数据集为SQL语句插入数据库
        /// </summary>
        /// <param name="DSXml"></param>
        /// <returns></returns>
        bool TransferDSXmlToDB(string DSXml);

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="cardname"></param>
        /// <param name="idArray"></param>
        /// <returns></returns>
        int Delete(string cardname, decimal[] idArray);

        /// <summary>
        /// Updates several records of the card. Each collection holds field=value pairs for one
        /// record. The result is an int.
        /// </summary>
        int Update(string cardname, List<NameValueCollection> dataList);

        /// <param name="cardname"></param>
        /// <param name="data">字段名=值的集合。例如：Key="NoteText",value="单据1"</param>
        /// <returns></returns>
        decimal UpdateSingle(string cardname, NameValueCollection data);

        /// <summary>
        /// Reads data as described by a ReadDTO.
        /// </summary>
        DataSet ReadDataSet(ReadDTO paramXml);

        /// <summary>
        /// Reads data for a card field using parameter values, query field data and an optional
        /// extra filter.
        /// </summary>
        DataSet ReadDataSet(PanCardField field, Dictionary<string, string> ParamValue, List<QueryFieldData> QueryFieldDataList, PanFilter otherFilte = null);
        /// <summary>
        /// Deletes the given record IDs from the card and returns an int.
        /// </summary>
        int DeletebyCardName(string CardName, decimal[] RecordID);

        /// <summary>
        /// errorList is passed by ref and collects messages for records that could not be deleted.
        /// The int result is the return value of the batch.
        /// </summary>
        int BatchDeleteDoc(string cardName, string userId, string[] RecordIds, string[] CheckDocIds, ref Dictionary<string, string> errorList);

        int BatchDelete(string cardName, string[] RecordIds, ref Dictionary<string, string> errorList);

        /// <summary>
        /// Reads one page, start to last, with document limits applied. Results come back through
        /// the ref arguments; the counts are returned as strings.
        /// </summary>
        void ReadLimitedDataReturnTotalDataSet(ReadDTO ReadLimitParamXml, ref DataTable cardDataTable,  ref string TreeXml, string operateType, decimal start, decimal last, string DocType, DocLimitData docLimit, ref DataSet checkDocDS, ref string ThisStart, ref string ThisCount, ref string TotalCount);

        /// <summary>
        /// Same paging as above without document limits: table, tree XML and the ThisStart,
        /// ThisCount and TotalCount strings are filled through ref.
        /// </summary>
        void ReadReturnTotalDataSet(ReadDTO paramXml, ref DataTable CardWindowDataSet, ref string TreeXml, decimal start, decimal last, ref string ThisStart, ref string ThisCount, ref string TotalCount);
    }
}
