/*
 * Supplies server-side helpers that resolve approver user IDs and a document's status for the
 * approval workflow by querying the ad_checkDoc, ad_checkinfo and ad_node tables through the
 * inherited RunServerFunction.DBFunction. GetDocCreator and GetLastNodeChecker return user IDs as
 * strings, the latter as a comma-joined list, and both throw when nothing usable is found.
 * AppointCheckerByUser passes a given ID string through only when a condition holds.
 * GetCurrentDocStatus reads the status of the node a document moves to next and falls back to "制单"
 * when no row exists. Context values such as CheckDocID, CurrentRecordID and CardName are
 * inherited members, not declared here.
 */
using System;
using System.Data;
using AlveLix.DBOperation;
using AlveLix;
using PanServerExternalFunction;

namespace VelnoNor.Server.Common
{
    /// <summary>
    /// 这个类是指定审批人拓展函数类，用户需要根据自己的应用需求设计，可以参考示例
    /// </summary>
    [PanExpressionClassAttr]
    public class AppointCheckerOnServer : SyviVo
    {
        /// <summary>
        /// 获取单据制单人（服务器端）。
        /// </summary>
        /// <param name="docType">单据类型</param>
        /// <param name="documentId">单据ID</param>
        /// <returns>单据制单人的用户ID。</returns>
        [PanExpressionFunctionAttr("OA指定审批人", "获取所有部门负责人", new string[] { "单据类型", "单据ID" })]
        public string GetDocCreator(string docType, string documentId)
        {
            // GetParameterPrefix supplies the database's placeholder marker, which is put before
            // DocumentId and DocType so that the SQL placeholders match the names passed to
            // AddWithValue below.
            string prefix = RunServerFunction.DBFunction.GetParameterPrefix();
            string sql = @"select checkDoc.CreateByUserName_Xid as creatorId from ad_checkDoc checkDoc where checkDoc.DocumentId =" + prefix + "DocumentId and checkDoc.DocType=" + prefix + "DocType";

            IPanExternalDbParameters dbParameters = RunServerFunction.DBFunction.CreateParameters();
            dbParameters.AddWithValue("DocType", docType);
            dbParameters.AddWithValue("DocumentId", documentId);
            DataSet ds = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql, dbParameters);

            // Each level is checked before it is read, so a missing table, an empty result or a
            // null creator reaches the exception instead of returning an empty string.
            if (ds != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0 && !Check.IsNullOrDBNull(ds.Tables[0].Rows[0]["creatorId"]))
            {
                DataTable dtData = ds.Tables[0];
                // The cast expects the ID column to come back as decimal, and only the first
                // matching row is used.
                return ((decimal)dtData.Rows[0]["creatorId"]).ToString();
            }
            else
                throw new Exception("没有对应单据. DocType = " + docType + ". DocumentId = " + documentId + ".");
        }
        /// <summary>
        /// 获取上一节点审批人-OA单据系统
        /// </summary>
        /// <returns></returns>
        public string GetLastNodeChecker()
        {
            decimal documentId = this.CheckDocID;
            // The nested queries first find the latest approvedtime among active ('Y') rows for
            // this document, then the node of that approval, then every active approver of that
            // node, so a node with several approvers yields several rows.
            string sql = @"select approveduser_xid as checkerId from ad_checkinfo where sheetpointer_xid="
                + documentId + " and isusing = 'Y'"
            +" and  node_xid = (select node_xid from ad_checkinfo where isusing = 'Y' and sheetpointer_xid = "
            + documentId + " and approvedtime = " 
            + " (select max(approvedtime) from ad_checkinfo where isusing = 'Y' and sheetpointer_xid = "
            + documentId + "))";

            DataSet ds = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql); 
            if (!(ds != null && ds.Tables[0] != null) || !(ds.Tables[0].Rows.Count > 0))
            {
                throw new Exception("documentId：" + documentId.ToString() + ",上一节点没有指定审批人");
            }
            DataTable dtData = ds.Tables[0];
            String checkerId = "";
            // Null IDs are skipped and the others are appended with a trailing comma, so rows with
            // IDs 12 and 15 build "12,15,".
            foreach (DataRow dr in dtData.Rows)
            {
                if (!Check.IsNullOrDBNull(dr["checkerId"]))
                {
                    decimal userId = (decimal)dr["checkerId"];
                    checkerId += userId.ToString() + ",";
                }
            }
            // If every row had a null ID the string stays empty, and a separate exception reports
            // that case.
            if (checkerId != "")
            {
                // Drops the trailing comma, turning "12,15," into "12,15".
                return checkerId.Substring(0, checkerId.Length-1);
            }
            else
                throw new Exception("documentId："+documentId.ToString()+",上一节点审批人ID为空");
        }

        /// <summary>
        /// 指定审批人，根据条件表达式筛选(通用条件表达式)
        /// </summary>
        /// <param name="conExp">条件表达式</param>
        /// <param name="userIDStr">审批人ID字符串</param>
        /// <returns>审批人ID字符串</returns>
        /// <remarks>根据条件表达式筛选指定审批人.</remarks>
        public string AppointCheckerByUser(bool conExp, string userIDStr)
        {
            // A false condition gives null rather than an empty string.
            return conExp ? userIDStr : null;
        }

        /// <summary>
        /// 获取当前单据状态
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("当前单据状态", "获取当前单据状态", new string[] { })]
        public string GetCurrentDocStatus()
        {
            string prefix = this.RunServerFunction.DBFunction.GetParameterPrefix();
            // Joins the check document to its next node to read docstatus; the record ID is
            // written into the text while the card name is bound as a parameter.
            string sql = "select b.docstatus from ad_checkdoc a,ad_node b where a.nextnode_xid=b.id and a.documentid=" + this.CurrentRecordID.ToString() + " and doctablename=" + prefix + "CardName";
            IPanExternalDbParameters dbParameters = this.RunServerFunction.DBFunction.CreateParameters();
            dbParameters.AddWithValue("CardName", this.CardName);
            DataSet ds = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql, dbParameters);
            // Only the first column of the first row is read, and null here covers only a missing
            // dataset or an empty result, which both give "制单".
            object value = (ds != null && ds.Tables[0].Rows.Count > 0) ? ds.Tables[0].Rows[0][0] : null;
            if (value == null)
                return "制单";
            return value.ToString();
        }
    }
}
