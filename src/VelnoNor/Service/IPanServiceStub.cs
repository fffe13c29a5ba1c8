namespace VelnoNor.Service
{
  using System.Collections.Generic;
  using System.Data;
  using System.Collections.Specialized;
  using AlveLix;
  using VelnoNor.Core;

  /// <summary>服务器端系统框架构接口
  /// 
  /// </summary>
  public interface IPanServiceStub
  {

    /// <summary>获取当前部门的上级部门department。ID
    /// 
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CurrentOrgID"></param>
    /// <returns></returns>
    string GetParentOrgID(PanSession panSession, string CurrentOrgID);

    /// <summary>
    /// 根据登录人ID 返回其所在的全部的组织ID
    /// </summary>
    /// <param name="panSession">The user session.</param>
    /// <param name="CurrentUserCode"></param>
    /// <returns></returns>
    StringCollection GetOrg(PanSession panSession, string CurrentUserCode);

    /// <summary>
    /// 执行服务器端构件
    /// </summary>
    /// <param name="executiveName">构件名称</param>
    /// <param name="cardName">卡片名称</param>
    /// <param name="selectedDataRowList">选择的行集合</param>
    /// <param name="recordId">当前记录</param>
    /// <param name="currentRow">当前行</param>
    /// <param name="docType">当前单据类型</param>
    /// <param name="checkDocId">单据ID</param>
    /// <param name="dataObject">站存的数据对象</param>
    /// <param name="paramObjects">用户自定义参数集合</param>
    /// <param name="flag">返回是否执行成功</param>
    /// <param name="message">消息内容</param>
    void RunServerFunction(PanSession panSession, string executiveName, 
        string cardName, 
        List<DataRow> selectedDataRowList, 
        decimal recordId,
        DataRow currentRow, 
        string docType, 
        decimal checkDocId, 
        AbstractDomainObject dataObject,
        ref object[] paramObjects, 
        ref bool flag, 
        ref string message);

    /// <summary>描述:执行服务器端构件
    /// 
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CardTrigger"></param>
    /// <param name="CardName"></param>
    /// <param name="RecordId"></param>
    /// <param name="flag"></param>
    /// <param name="message"></param>
    void RunCardTrigger(PanSession panSession, string CardTrigger, string CardName, decimal RecordId, AbstractDomainObject obj, ref bool flag, ref string message);
  }
}
