namespace VelnoNor.Service
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Data;
  using VelnoNor.Core;
  using VelnoNor.DAL;
  using VelnoNor.ExternalServiceInterface;
  using AlveLix;
  using AlveLix.DBOperation;
  using PanSchemaSimpleExpression;

  using Spring.Data.Common;
  using Spring.Transaction.Support;
  using SelvaNo.Base;
  using Spring.Data.Support;
  using Newtonsoft.Json.Linq;
  using System.Data.SqlClient;
  using VelnoNor.Utils;

  /// <summary>提供元数据的操作，通过元数据的客户端传入的PanMetaData确定操作的元数据，进行操作
  /// </summary>
  public interface IMetaServiceStub
  {
    /// <summary>描述: 根据卡片名，远端id，用户信息，返回重组后的数据，不改变原始数据
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="cardName"></param>
    /// <param name="RecordIds"></param>
    /// <param name="errorList"></param>
    /// <returns></returns>
    int BatchDelete(PanSession panSession, string cardName, string[] RecordIds, ref Dictionary<string, string> errorList);


    /// <summary>描述: 根据卡片名，远端id，用户信息，返回重组后的数据，不改变原始数据
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="cardName"></param>
    /// <param name="RecordIds"></param>
    /// <param name="errorList"></param>
    /// <returns></returns>
    int BatchDeleteDoc(PanSession panSession, string cardName, string userId, string[] RecordIds, string[] CheckDocIds, ref Dictionary<string,string> errorList);
   

    /// <summary>描述: 根据自定义类型生成单记录新增，如果panMetaData的Docked为true,则以单据形式保存，否则只保存数据
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="cardname"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    AbstractDomainObject CreateSingle(PanSession panSession, string cardname, NameValueCollection data, SequenceValueList seq=null);

    /// <summary>以DataTable为基础，在Transaction时外部调用转化执行表达式，此表达式由数据库运行
    /// 
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="DTDocInfo"></param>
    /// <param name="Parameter"></param>
    /// <returns></returns>
    IDbParameters DealExpression(PanSession panSession, DataTable DTDocInfo, object Parameter);

    /// <summary>描述: 根据卡片名删除指定主键的记录，
    /// 如果有单据控制返回-3;
    /// 如果有主从关系返回-2,
    /// 如果成功返回1，否则返回-1
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="cardname"></param>
    /// <param name="idArray"></param>
    /// <returns></returns>
    int Delete(PanSession panSession, string cardname, decimal[] idArray);

    /// <summary>描述: 删除指定主键的记录，
    /// 如果有单据控制返回-3;
    /// 如果有主从关系返回-2,
    /// 如果成功返回1，否则返回-1
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CardName"></param>
    /// <param name="RecordID"></param>
    /// <returns></returns>
    int DeletebyCardName(PanSession panSession, string CardName, decimal[] RecordID);
    /// <summary>描述: 根据卡片名删除指定主键的记录，
    /// 卡片名，卡片编号,删除主附单据表中的信息和单据表中的信息检查是否有单据
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="cardname"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    int DeleteSingle(PanSession panSession, string cardname, string id);

    /// <summary>扩展描述文件中的查询服务，是否扩展自己指定脚本函数而已，根据select 生成 domainobject,就Domain层查询服务比较而言，
    /// 这里的实现为采用AbstractCardDescription的信息生成branchCardDescrioption，再获得对应的cardDescription对象，用于生成起查询
    /// 达式，并获得对应的AbstractObject对象集合，最后用AbstractObject的Initilialize()方法，实现带脚本函数端查询语句。
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="cardName"></param>
    /// <param name="recordId"></param>
    /// <returns></returns>
    AbstractDomainObject Select(PanSession panSession, string cardName, decimal recordId);

    /// <summary>描述: 根据卡片名，实额，用户信息，更新记录。
    /// 如果有单据控制返回-3;
    /// 如果有主从关系返回-2,
    /// 如果成功返回1，否则返回-1
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="cardname"></param>
    /// <param name="NameValueList"></param>
    /// <returns></returns>
    int Update(PanSession panSession, string cardname, List<NameValueCollection> NameValueList);

    /// <summary>描述: 根据自定义类型生成单记录新增，如果panMetaData的Docked为true,则以单据形式保存，否则只保存数据
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="cardname"></param>
    /// <param name="NameValueList"></param>
    /// <returns></returns>
    decimal UpdateSingle(PanSession panSession, string cardname, NameValueCollection NameValueList);

    /// <summary>
    /// 获取数据表达式
    /// </summary>
    /// <param name="panSession">会话</param>
    /// <param name="DTDocInfo">指定数据表达式，在什么样的数据集下执行</param>
    /// <param name="conditionspsm">条件表达式的内容</param>
    /// <param name="Parameter">内嵌的数据</param>
    /// <returns></returns>
    string GetExpressionValue(PanSession panSession, DataTable DTDocInfo, string conditionspsm, object Parameter);

    /// <summary>
    /// 获取逻辑表达式
    /// </summary>
    /// <param name="panSession">会话</param>
    /// <param name="DTDocInfo">指定数据表达式，在什么样的数据集下执行</param>
    /// <param name="conditionspsm">条件表达式的内容</param>
    /// <param name="Parameter">内嵌的数据</param>
    /// <returns></returns>
    bool GetBoolExpressionValue(PanSession panSession, DataTable DTDocInfo, string conditionspsm, object Parameter);

    #region 交换域新方法
    /// <summary>
    /// 查询某一卡片的数据
    /// </summary>
    /// <param name="session">对话状态</param>
    /// <param name="cardName">卡片名称</param>
    /// <param name="id">记录主键</param>
    /// <returns></returns>
    DataTable GetCardData(PanSession session, string cardName, decimal id);

    /// <summary>
    /// 根据条件，查询某一卡片的数据
    /// </summary>
    /// <param name="session">对话状态</param>
    /// <param name="cardName">卡片名称</param>
    /// <param name="strFilter">条件</param>
    /// <returns></returns>
    DataTable GetCardData(PanSession session, string cardName, string strFilter);

    /// <summary>
    /// 根据条件，查询某一卡片的数据
    /// </summary>
    /// <param name="session">对话状态</param>
    /// <param name="cardName">卡片名称</param>
    /// <param name="strFilter">条件</param>
    /// <param name="strOrderBy">排序</param>
    /// <returns></returns>
    DataTable GetCardData(PanSession session, string cardName, string strFilter, string strOrderBy, IPanExternalDbParameters dbParameters);

    /// <summary>
    /// 根据条件，查询某一卡片的数据
    /// </summary>
    /// <param name="session">对话状态</param>
    /// <param name="cardName">卡片名称</param>
    /// <param name="strFilter">条件</param>
    /// <returns></returns>
    DataTable GetCardData(PanSession session, string cardName, string strFilter, decimal start, decimal last, string strOrderBy);

    /// <summary>
    /// 根据条件，查询某一卡片的数据
    /// </summary>
    /// <param name="session">对话状态</param>
    /// <param name="cardName">卡片名称</param>
    /// <param name="strFilter">条件</param>
    /// <param name="strOrderBy">排序</param>
    /// <returns></returns>
    DataTable GetCardData(PanSession session, string cardName, string strFilter, decimal start, decimal last, string strOrderBy, IPanExternalDbParameters dbParameters);
    #endregion

    /// <summary>
    /// 获取卡片表的字段类型
    /// </summary>
    /// <param name="TableName"></param>
    /// <returns></returns>
    DataTable GetFieldType(string TableName);

    /// <summary>
    /// 执行服务器表达式
    /// 在CheckInfo改动时，全部使用此处的表达式
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="sideExpression"></param>
    /// <param name="docType"></param>
    /// <param name="cardName"></param>
    /// <param name="documentID"></param>
    /// <param name="nodeID"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    bool GetExpressionResult(PanSession panSession, string sideExpression, string docType, string cardName, string documentID, string nodeID, FieldToValueCollection value);

    /// <summary>描述: 根据轻量级的数据集进行查询，数据集的各字段信息已经顺序已经安排好，返回多值数据集
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="paramXml"></param>
    /// <returns></returns>
    DataSet ReadDataSet(PanSession panSession, ReadDTO paramXml);

    /// <summary>描述: 根据轻量级的数据集进行查询，数据集的各字段信息已经顺序已经安排好，返回多值数据集（用于工作流）
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="field"></param>
    /// <returns></returns>
    DataSet ReadDataSet(PanSession panSession, PanCardField field, Dictionary<string, string> ParamValue, List<QueryFieldData> QueryFieldDataList, PanFilter otherFilter = null);

    /// <summary>描述: 根据轻量级的数据集进行查询，数据集的各字段信息已经顺序已经安排好，返回多值数据集
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="paramXml"></param>
    /// <param name="start">开始</param>
    /// <param name="last">结尾</param>
    /// <param name="ThisStart">实际开始，借助列表树卡界面切换用</param>
    /// <param name="ThisCount">实际结尾，借助列表树卡界面切换用</param>
    /// <param name="TotalCount">数据集长度</param>
    void ReadReturnTotalDataSet(PanSession panSession, ReadDTO paramXml, ref DataTable CardWindowDataSet, ref string TreeXml, decimal start, decimal last, ref string ThisStart, ref string ThisCount, ref string TotalCount);

    /// <summary>描述: 根据轻量级的数据集进行查询，数据集的各字段信息已经顺序已经安排好，返回多值数据集
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="ReadLimitParamXml"></param>
    /// <param name="cardDataTable"></param>
    /// <param name="wrappedDsXml"></param>
    /// <param name="DescriptionXml"></param>
    /// <param name="start"></param>
    /// <param name="last"></param>
    /// <param name="DocType"></param>
    /// <param name="docLimit"></param>
    /// <param name="checkDocDS"></param>
    /// <param name="ThisStart"></param>
    /// <param name="ThisCount"></param>
    /// <param name="TotalCount"></param>
    void ReadLimitedDataReturnTotalDataSet(PanSession panSession, ReadDTO ReadLimitParamXml, ref DataTable cardDataTable, ref string wrappedDsXml, string DescriptionXml, decimal start, decimal last, string DocType, DocLimitData docLimit, ref DataSet checkDocDS, ref string ThisStart, ref string ThisCount, ref String TotalCount);

    /// <summary>描述: 根据轻量级的数据集进行查询,范围定位到RecordKey的范围，数据集的各字段信息已经顺序已经安排好，返回tuxedo数据集
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="rvParamXml"></param>
    /// <returns></returns>
    string ReadRV(PanSession panSession, ReturnValueDTO rvParamXml);

    /// <summary>
    /// 返回表单式数据
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="sheetName"></param>
    /// <param name="mainCardRecordId"></param>
    /// <returns></returns>
    DataSet GetSheetData(PanSession panSession, string sheetName, decimal mainCardRecordId);

    /// <summary>
    /// 附件张数
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="recordID"></param>
    /// <param name="cardName"></param>
    /// <returns></returns>
    int GetTotalAttacher(PanSession panSession, string recordID, string cardName);


    /// <summary>
    /// 获取创建人的 主管
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CreateUserid"></param>
    /// <returns></returns>
    string GetUserDepartManagerID(PanSession panSession, string CreateUserid);

    /// <summary>
    /// 下一个单据编号
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CardName"></param>
    /// <param name="FieldName"></param>
    /// <param name="Prefix"></param>
    /// <param name="Suffix"></param>
    /// <returns></returns>
    string GetNextNo(PanSession panSession, string CardName, string FieldName, string Prefix, string Suffix);

    /// <summary>
    /// 验证CA CheckCA 方法
    /// </summary>
    /// <param name="indata"></param>
    /// <param name="retVal"></param>
    /// <param name="certinfo"></param>
    /// <returns></returns>
    bool CheckCA(string indata, string retVal, string certinfo, bool ismobile);

    /// <summary>
    /// 
    /// </summary>
    IDomainDao DomainDao { get; }

    /// <summary>
    /// 获取子节点
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="ParentNodeId"></param>
    /// <param name="TreeWindowName"></param>
    /// <returns></returns>
    Dictionary<string, object> GetTreeChildNodes(PanSession panSession, string ParentNodeId, string TreeWindowName);

    /// <summary>
    /// 通过事务的形式执行DataBase
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="txDelegate"></param>
    /// <returns></returns>
    object ExecTx(PanSession panSession, TransactionDelegate txDelegate);

    /// <summary>
    /// 通过事务的形式执行DataBase
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="txDelegate"></param>
    /// <param name="isolationLevel"></param>
    /// <returns></returns>
    object ExecTx(PanSession panSession, TransactionDelegate txDelegate, IsolationLevel isolationLevel);
  }
}
