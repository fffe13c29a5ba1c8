using VelnoNor.Core;
using AlveLix;
using AlveLix.DBOperation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using SelvaNo.Base;

namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 流程相关的服务
    /// </summary>
    public interface WorkFlowInterface : ServiceBaseInterface
    {
        /// <summary>
        /// 更新流程
        /// </summary>
        /// <param name="workFlowDescriptionXmlFilePath"></param>
        /// <returns></returns>
        bool UpdateWorkFlow(string workFlowDescriptionXmlFilePath);

        /// <summary>
        /// 取得对应流程的XML定义
        /// </summary>
        /// <param name="workFlowId"></param>
        /// <returns></returns>
        string GetWorkFlowInfo(string workFlowId);


        /// <summary>
        /// The out WorkFlowXml is always assigned on normal return, so check the returned bool
        /// before using it.
        /// </summary>
        bool SaveWorkFlow(string workFlowDescriptionXmlFilePath, out string WorkFlowXml);


        /// <summary>
        /// 返回可行的下一个节点
        /// </summary>
        /// <param name="checkDocID"></param>
        /// <param name="nodeID"></param>
        /// <param name="NextNodeID"></param>
        /// <returns></returns>
        bool GetNextNodeID(string checkDocID, string nodeID, out string NextNodeID);


        /// <summary>
        /// 返回员工所在部门的经理
        /// </summary>
        /// <param name="CreateUserid"></param>
        /// <param name="DepartManagerID"></param>
        /// <returns></returns>
        bool GetUserDepartManagerID(string CreateUserid, out string DepartManagerID);


        /// <summary>
        /// 获取节点相关信息
        /// </summary>
        /// <param name="CheckDocID"></param>
        /// <param name="NodeID"></param>
        /// <returns></returns>
        DataTable GetDtNodeUserWithPurviewByCheckDoc(string CheckDocID, string NodeID);



        /// <summary>
        /// The check-doc ID is passed as a string here, while CreateWorkFlow returns it as a
        /// decimal.
        /// </summary>
        DataTable GetDtCheckDoc(string CheckDocID);


        /// <summary>
        /// 返回其中一个可用的流程定义，不是最终版本
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        string GetProcessWithUser(decimal UserID);

        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="directoryname"></param>
        void CreateDirectory(String directoryname);


        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="CompressDir"></param>
        /// <param name="desDir"></param>
        void DecompressDir(string CompressDir, string desDir);


        /// <summary>
        /// This overload reports success as a bool and takes a CA string; the void overload below
        /// takes CheckInfoData instead.
        /// </summary>
        bool DriveWorkFlow(String cardName, String userID, String checkDocID, String checkResult, CheckType checkType, string CA);

        /// <summary>
        /// 创建流程实例
        /// </summary>
        /// <param name="documentID">单据ID</param>
        /// <param name="docType">流程类型名称</param>
        /// <param name="userID">当前操作员工ID</param>
        /// <param name="isSubmit">是否来自提交</param>
        /// <returns>返回校审单ID</returns>
        decimal CreateWorkFlow(decimal documentID, string docType, decimal userID, bool isSubmit);


        /// <summary>
        /// 根据用户获得流程名称
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="docType"></param>
        /// <returns></returns>
        string GetWorkFlowID(string userID, string docType);




        /// <summary>
        /// 查看当前节点的校审人
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="cardName"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        string GetDocumentInfoByNodeID(decimal nodeId, string cardName, decimal documentId);



        /// <summary>
        /// 查看当前节点上的相关人员
        /// </summary>
        /// <param name="submitUserId"></param>
        /// <param name="nodeId"></param>
        /// <param name="checkCanReceiveMsg"></param>
        /// <returns></returns>
        List<decimal> GetNodeUser(decimal submitUserId, decimal nodeId, bool checkCanReceiveMsg);


        /// <summary>
        /// 将单据发回到上一步
        /// </summary>
        /// <param name="checkDocID"></param>
        /// <param name="nodeID"></param>
        /// <param name="checkInfoModel"></param>
        /// <returns></returns>
        string SendWorkFlowDocBackToPreviousNode(string checkDocID, string nodeID, CheckInfoData checkInfoModel);

        /// <summary>
        /// 取回单据
        /// </summary>
        /// <param name="checkDocID"></param>
        void FetchWorkFlowDoc(string checkDocID);

        /// <summary>
        /// 驳回流程后续执行
        /// </summary>
        /// <param name="checkDocID"></param>
        /// <param name="CheckInfo"></param>
        /// <param name="BackNodeID"></param>
        void RejectWorkFlowDoc(string checkDocID, string CheckInfo, string BackNodeID);
        /// <summary>
        /// Fills the current node and both node lists through ref, so the caller must initialise
        /// all three first.
        /// </summary>
        void GetCheckDocNodeList(decimal checkDocId, ref decimal currentNodeId, ref List<decimal> checkInfoNodeIdList, ref List<decimal> predictNodeIdList);
        /// <summary>
        /// Takes only a node ID, unlike AssignCheckUser, which also takes the check-doc ID.
        /// </summary>
        void Re_AssignChecker(string NodeId);

        /// <summary>
        /// 根据用户获得流程名称
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="docType"></param>
        /// <returns></returns>
        string GetWorkFlowIDByUserID(string userID, string docType);


        /// <summary>
        /// Returns the whole workflow definition as a DataSet, where GetWorkFlowInfo returns XML
        /// text.
        /// </summary>
        DataSet GetWorkFlowDataSetInfo(string workFlowId);

        /// <summary>
        /// 检查单据现在能否取回
        /// </summary>
        /// <param name="checkDocId"></param>
        /// <returns></returns>
        bool CheckCanFetchWorkFlowDocument(string checkDocId);

        /// <summary>
        /// 驱动工作流之前的检查，主要是检查单据可以驱动到下个节点
        /// </summary>
        /// <param name="checkDocID"></param>
        /// <returns></returns>
        List<string> CheckBeforeDriveWorkFlow(string checkDocID);


        /// <summary>
        /// 驱动流程
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="checkDocID"></param>
        /// <param name="checkInfoData"></param>
        void DriveWorkFlow(string userID, string checkDocID, CheckInfoData checkInfoData);
        /// <summary>
        /// Both IDs are strings, so a decimal check-doc ID from CreateWorkFlow must be converted
        /// first.
        /// </summary>
        void AssignCheckUser(string checkdocid, string nodeid);
        /// <summary>
        /// Returns a string list, where GetNodeUser returns decimals.
        /// </summary>
        List<string> GetChecker(string CheckDocID, string NodeID);



    }
}
