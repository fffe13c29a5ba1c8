namespace VelnoNor.Service
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SqlClient;
  using AlveLix;
  using AlveLix.DBOperation;

  /// <summary>
  /// 工作流服务方法接口
  /// </summary>
  public interface IWorkFlowService
  {

    /// <summary>
    /// 创建工作流
    /// </summary>
    /// <param name="panSession">登录对象</param>
    /// <param name="UserID">用户ID</param>
    /// <param name="docType">文档类型，用于找到流程ID</param>
    /// <param name="DocumentID">关联的文档ID</param>
    /// <returns></returns>
    string CreateWorkFlow(PanSession panSession, string UserID, string docType, string DocumentID, bool IsSubmit);

    /// <summary>
    /// 分配节点下个审批人
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CheckDocID"></param>
    /// <param name="NextNodeID"></param>
    /// <returns></returns>
    List<String> AssignCheckUser(PanSession panSession, string CheckDocID, string NextNodeID);

    /// <summary>
    /// 检查是否需要送审
    /// </summary>
    /// <param name="checkDocID"></param>
    /// <returns></returns>
    List<String> CheckBeforeDriveWorkFlow(PanSession panSession, string checkDocID);

    /// <summary>
    /// 检查能否拿回文档
    /// </summary>
    /// <param name="checkDocID"></param>
    /// <returns></returns>
    bool CheckCanFetchWorkFlowDocument(PanSession panSession, string checkDocID);

    /// <summary>
    /// 将该文档从起始节点送出
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="userID">气泡该文档的用户</param>
    /// <param name="checkDocID">该文档过程单号</param>
    /// <param name="AssignUsers">默认指定的人</param>
    void SubmitWorkFlow(PanSession panSession, string userID, string checkDocID, string AssignUsers);

    /// <summary>
    /// 驱动该文档
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="userID">驱动该文档的用户</param>
    /// <param name="checkDocID">该文档过程单号</param>
    /// <param name="checkInfoModel">送审时填写的意见（或者理解为 校核 得分）</param>
    void DriveWorkFlow(PanSession panSession, string userID, string checkDocID, CheckInfoData checkInfoModel);

    /// <summary>
    /// 拿回该文档
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="checkDocID">该文档过程单号</param>
    void FetchWorkFlow(PanSession panSession, string checkDocID);

    /// <summary>
    /// 工作流打回功能
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="checkDocID">工作流id</param>
    /// <param name="CheckInfo">操作的审批意见结果</param>
    /// <param name="BackNodeID">工作时打回到的指定节点</param>
    void RejectWorkFlow(PanSession panSession, string checkDocID, string CheckInfo, string BackNodeID, CheckType checkType = CheckType.Normal);

    /// <summary>
    /// 外部调用的工作流驱动方法
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="userID">工作流参与人员编号</param>
    /// <param name="checkDocID">工作流实例编号</param>
    /// <param name="checkResult">驱动的结果</param>
    /// <param name="checkType">驱动的方式，是工作流正常操作还是非过生面的行为</param>
    void DriveWorkFlowByExternal(PanSession panSession, string userID, string checkDocID, string checkResult, CheckType checkType, string CA);

    /// <summary>执行报表统计前进行插入明细表与主管理表之间关联
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="checkDocId"></param>
    /// <param name="errMsg"></param>
    /// <returns></returns>
    bool InsertOrUpdateDocMiddleTableData(PanSession panSession, string checkDocId, out string errMsg);

    /// <summary>
    /// 让工作流重新分配审批人员
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="NodeId"></param>
    void Re_AssignChecker(PanSession panSession, string NodeId);

    /// <summary>
    /// 对工作流中的过程节点进行动态的合并，即利用表达式添加条件
    /// A. 对于 条件节点的 左侧节点可以直接 添加 右侧表达式（buguo you 问题	）
    /// B. 对于 条件节点的 右侧的节点 添加 左侧的表达式 可以不用添加，如果都添加表达式的话，就陷入了死循环。。
    ///</summary>
    /// <param name="panSession"></param>
    /// <param name="checkDocId"></param>
    /// <param name="fromNodeToConditions"></param>
    /// <param name="ConditionToToNodes"></param>
    void PredictWorkflowConditionNodes(PanSession panSession, decimal checkDocId, ref Dictionary<decimal, decimal> fromNodeToConditions, ref Dictionary<decimal, decimal> ConditionToToNodes);

    /// <summary>
    /// 工作流退回 功能只在SO中实现，如果SO中不方便实现，打回到指定的节点使用ReJect
    /// 该方法是在过程单据中的节点的ID是唯一的，而工作流模板中的节点ID是多个的，所以依次驱动
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="userID"></param>
    /// <param name="checkDocID"></param>
    /// <param name="PreviousNodeID"></param>
    /// <param name="NodeID"></param>
    /// <param name="checkInfoModel">审批意见信息</param>
    void BackToPreviousNode(PanSession panSession, string userID, string checkDocID, string PreviousNodeID, string NodeID, CheckInfoData checkInfoModel, string nodeTitleDescription, string cardName, string pUserID);

    #region 获得工作流的信息的服务方法
    /// <summary>
    /// 根据工作流ID获取工作流信息(DataSet)
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="WorkFlowId"></param>
    /// <returns></returns>
    System.Data.DataSet GetWorkFlowDataSetInfo(PanSession panSession, string WorkFlowId);

    /// <summary>
    /// 用部门的ID 和自己文档类型获取工作流ID
    /// docType 方便开发者指定，当用到多个工作流的时候。
    /// </summary>
    /// <param name="BeginOrgID"></param>
    /// <returns></returns>
    string GetWorkFlowID(PanSession panSession, string BeginOrgID, string docType);

    /// <summary>
    /// 通过用户的ID和文档类型获取其所在的工作流的ID
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="docType"></param>
    /// <returns></returns>
    string GetWorkFlowIDByUserID(PanSession panSession, string userID, string docType);

    /// <summary>
    /// 获取工作流信息
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="WorkFlowId"></param>
    /// <returns></returns>
    String GetWorkFlowInfo(PanSession panSession, string WorkFlowId);

    /// <summary>
    /// 通过用户的userID 和 单据类型获取工作流的信息
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="docType"></param>
    /// <returns></returns>
    string GetWorkFlowInfoByUserID(PanSession panSession, string userID, string docType);
    #endregion 获得工作流的信息的服务方法（end）

    /// <summary>
    /// 获取该校核文档对应的执行工作流
    /// </summary>
    /// <param name="CheckDocID"></param>
    /// <returns></returns>
    System.Data.DataTable GetDtCheckDoc(string CheckDocID);

    /// <summary>
    /// 获取CheckDoc的用户表，用于校核工作流在序列中的抓取
    /// </summary>
    /// <param name="CheckDocID"></param>
    /// <param name="NodeID"></param>
    /// <returns></returns>
    DataTable GetDtNodeUserWithPurviewByCheckDoc(PanSession panSession, string CheckDocID, string NodeID);
    
    /// <summary>
    /// 获取该校核文档的节点ID
    /// </summary>
    /// <param name="checkDocId"></param>
    /// <returns></returns>
    decimal GetCheckDocCurrentNode(PanSession panSession, decimal checkDocId);

    /// <summary>
    /// 获取该文档的已经审批意见节点的ID
    /// </summary>
    /// <param name="checkDocId"></param>
    /// <returns></returns>
    List<decimal> GetCheckDocInfoNodes(PanSession panSession, decimal checkDocId);

    /// <summary>
    /// 获取该校核文档当前节点，已经审核节点和预期审批节点
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="checkDocId"></param>
    /// <param name="currentNodeId"></param>
    /// <param name="checkInfoNodeIdList"></param>
    /// <param name="predictNodeIdList"></param>
    void GetCheckDocNodeList(PanSession panSession, decimal checkDocId, ref decimal currentNodeId, ref List<decimal> checkInfoNodeIdList, ref List<decimal> predictNodeIdList);

    /// <summary>
    /// 根据节点中的表达式获取审批人
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="checkDocIDStr"></param>
    /// <param name="nodeIdStr"></param>
    /// <returns></returns>
    List<String> GetCheckerByExpressionInNode(PanSession panSession, string checkDocIDStr, string nodeIdStr);

    /// <summary>
    /// 获取审批人
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CheckDocID"></param>
    /// <param name="NextNodeID"></param>
    /// <param name="AssignUsers"></param>
    /// <returns></returns>
    List<String> GetChecker(PanSession panSession, string CheckDocID, string NextNodeID, string AssignUsers);

    /// <summary>
    /// 指定的节点中是否包含发起人 true 是的 update 数据以说明
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="userID"></param>
    /// <param name="CheckDocID"></param>
    /// <param name="nodeID"></param>
    /// <returns></returns>
    bool CheckDocUpdate(PanSession panSession, string userID, string CheckDocID, string nodeID);

    /// <summary>
    /// 根据流程的描述文件 获取该节点的下一个节点
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="checkDocID"></param>
    /// <param name="nodeID"></param>
    /// <returns></returns>
    string GetNextNodeID(PanSession panSession, string checkDocID, string nodeID);

    /// <summary>
    /// 通过工作流的XML文档 获取把所有审批节点中的有权限的用户编号。
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CheckDocID"></param>
    /// <param name="NodeID"></param>
    /// <returns></returns>
    string GetNodeUserWithPurviewByCheckDoc(PanSession panSession, string CheckDocID, string NodeID);

    /// <summary>
    /// 在工作流驱动前获取下一个已知的流转方向（条件），在节点的送审中使用
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CheckDocID"></param>
    /// <returns></returns>
    string GetValidConditions(PanSession panSession, string CheckDocID);

    #region 工作流附属方法 包括有判断删除的节点 获取审批的角色


    /// <summary>
    /// 判断能否删除工作流节点, 该方法需要重写 一个方法是传单据数据表、 一个方法是传explorer(工作流节点名称)
    /// 这个方法需要被改写，ServiceDOAO中还有根据数据表判断方法，该方法设计不是很合理（开发人员需要），不是自动控制的。
    /// CheckDeleteNode 改造思路:
    ///  WorkFlowDefineData中增加工作流模版使用的表名称
    ///  删除的时候通过find 检查该方法
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="WorkFlowID">要被删除的工作流ID</param>
    /// <param name="NodeID">要删除工作流ID 相关的 节点ID</param>
    bool CheckDeleteNode(PanSession panSession, string WorkFlowID, string NodeID);

    /// <summary>
    /// 根据单据类型获取卡片名称
    /// </summary>
    /// <param name="DocType"></param>
    /// <returns></returns>
    string GetCardNameByDocType(string DocType);



    /// <summary>
    /// 获取该人参与该单据的审批的审批角色（一个或多个）
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="UserID"></param>
    /// <param name="DocType"></param>
    /// <param name="CheckDocID"></param>
    /// <returns></returns>
    string GetCheckFactorByUserID(PanSession panSession, string UserID, string DocType, string CheckDocID);


    /// <summary>获取工作流中单据所对应的文档。只判断了单据
    /// 
    /// </summary>
    /// <param name="docType"></param>
    /// <returns></returns>
    string GetDocTableName(PanSession panSession, string docType);
    #endregion

    /// <summary>获得工作流中指定节点中的用户
    /// 
    /// </summary>
    /// <param name="submitUserId">提交用户的得Id</param>
    /// <param name="nodeId">要选用的节点的Id</param>
    /// <returns></returns>
    List<decimal> GetNodeUser(decimal submitUserId, decimal nodeId);

    /// <summary>获取工作流中指定节点中的用户
    /// 
    /// </summary>
    /// <param name="SubmitUserID">提交用户</param>
    /// <param name="NodeID">节点ID</param>
    /// <returns></returns>
    string GetNodeUserWithPurview(string SubmitUserID, string NodeID);

    /// <summary>工作流送审单据
    /// 
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="checkDocID"></param>
    /// <param name="nodeID"></param>
    /// <param name="checkInfoModel"></param>
    void SendWorkFlowDocBackToPreviousNode(PanSession panSession, string checkDocID, string nodeID, CheckInfoData checkInfoModel);

    /// <summary>
    /// 验证CA CheckCA 方法
    /// </summary>
    /// <param name="indata"></param>
    /// <param name="retVal"></param>
    /// <param name="certinfo"></param>
    /// <returns></returns>
    bool CheckCA(string indata, string retVal, string certinfo, bool ismobile);
  }
}
