/*
 * Locks one user's place in one workflow while a record holds it. On insert, it maps the stored
 * AD_ChangeChecker_User row to its userid and aborts if any of that user's ad_nodeuser rows in the
 * workflow are already locked. Otherwise it copies each distinct node the user belongs to into
 * AD_ChangeChecker_Node under the current record, then sets islock='Y' on those ad_nodeuser rows.
 * BeforeDelete reads the saved user and workflow back and sets islock='N' on the same rows. So
 * while one record holds the lock, a second insert for the same user and workflow fails until the
 * first is deleted.
 */
using System;
using System.Linq;

using System.Data;
using Oracle.ManagedDataAccess.Client;

using PanServerExternalFunction;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Attributes;

using PanSchema.DomainObject;
using System.Collections.Specialized;





namespace ValteRen
{
    [VelnoNor.Attributes.ValteRenClass("AD_ChangeChecker_WorkFlow")]
    public class AD_ChangeChecker_WorkFlow : SyviVo
    {
        public bool AfterInsert()
        {
            // SheetPointer_xID holds the id of an AD_ChangeChecker_User row, not the user id
            // itself; the next query turns it into the userid that ad_nodeuser stores in
            // username_xid.
            decimal userId = Convert.ToDecimal(CurrentDataObj.getValue("SheetPointer_xID"));
            decimal workFlowId = Convert.ToDecimal(CurrentDataObj.getValue("WorkFlowID"));
            string workFlowName = CurrentDataObj.getValue("WorkFlowName").ToString();

            string trueId = RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text,
                "select userid from AD_ChangeChecker_User where id=" + userId).ToString();
            //判断当前操作员的流程是否已经锁定。
            int userNodeIsLock = Convert.ToInt32(RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text,
                "select count(1) from ad_nodeuser where islock='Y' and username_xid=" + trueId + " and sheetpointer_xid  in(select id from ad_node where sheetpointer_xid=" + workFlowId + ") "));
            // A single locked row in any node of this workflow is enough to abort, so in that case
            // no node is copied and no lock is set by this call.
            if (userNodeIsLock > 0)
            {
                throw new Exception("添加流程:" + workFlowName + "失败。",new Exception("流程节点中存在锁定的用户数据，检查是否有其他单据正在调整该用户"));
            }
            //获取流程中的所有节点
            System.Data.DataTable table = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text,
                    "select distinct node.id,node.nodename,node.nodecode from ad_node node,ad_nodeuser nu where\r\n node.id = nu.sheetpointer_xid and node.sheetpointer_xid = "
                    + workFlowId + " and nu.username_xid = " + trueId).Tables[0];

            // The distinct in the query keeps a node from being copied twice when the user is
            // listed in it more than once; an empty result copies nothing, and the lock update
            // below then matches no rows.
            foreach (System.Data.DataRow row in table.Rows)
            {
                NameValueCollection tmpcoll = new NameValueCollection();
                tmpcoll.Add("NodeID", row["id"].ToString());
                tmpcoll.Add("NodeCode", row["nodecode"].ToString());
                tmpcoll.Add("NodeName", row["nodename"].ToString());
                tmpcoll.Add("SheetPointer_xID", CurrentRecordID.ToString());
                // Every copied node gets the same LineNumber of 10 rather than a running sequence.
                tmpcoll.Add("LineNumber", "10");
                RunServerFunction.DBFunction.CreateSingle("AD_ChangeChecker_Node", tmpcoll, null);
            }
            //锁定节点
            RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text,
                "update ad_nodeuser set islock='Y' where username_xid=" + trueId + " and sheetpointer_xid in (select id from ad_node where sheetpointer_xid=" + workFlowId + ")");

            return true;

        }

        /// <summary>
        /// Reads the record's saved user and workflow from the table instead of CurrentDataObj, and
        /// must run before the delete so that row still exists to be read.
        /// </summary>
        public bool BeforeDelete()
        {
            //根据当前对象获取关联类,获取对象id
            System.Data.DataTable table = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text,
                "select sheetpointer_xid,WorkFlowID from AD_ChangeChecker_WorkFlow where id=" + CurrentRecordID.ToString())
                .Tables[0];
            // Rows[0] throws if no AD_ChangeChecker_WorkFlow row has the current id.
            string id = table.Rows[0]["SheetPointer_xID"].ToString();
            string flowId = table.Rows[0]["WorkFlowID"].ToString();
            // Same mapping as on insert, from the AD_ChangeChecker_User row id to the userid used
            // in ad_nodeuser, so the unlock hits exactly the rows the insert locked.
            string trueId = RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text,
                "select userid from AD_ChangeChecker_User where id=" + id).ToString();
            //解锁节点
            RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text,
                "update ad_nodeuser set islock='N' where username_xid=" + trueId + " and sheetpointer_xid in (select id from ad_node where sheetpointer_xid=" + flowId + ")");

            return true;
        }

        
    }
}
