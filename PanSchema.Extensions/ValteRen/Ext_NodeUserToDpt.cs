/*
 * Writes log entries for approver-to-department mapping rows as they are deleted, inserted or
 * updated. Each hook finds the parent node with GetExtNodeInfo from the row's sheetpointer_xid,
 * then passes the node code and ID, an action label, and the approver and department fields to
 * AddLog. Delete and update read the stored row from the database by CurrentRecordID. Insert reads
 * the incoming values from CurrentDataObj, because the row is not in the table yet. Every hook
 * returns true, so none of them stops the operation.
 */
using VelnoNor.Attributes;
using System.Linq;
using System.Web;
using System.Data;
using PanServerExternalFunction;
using VelnoNor.ExternalServiceInterface;
using PanSchema.DomainObject;
using VelnoNor;

namespace ValteRen
{
    /// <summary>
    /// 审批人部门对照
    /// </summary>
    [ValteRenClass("Ext_NodeUserToDpt")]
    public class Ext_NodeUserToDpt : Ext_NodeHelper
    {
        public bool BeforeDelete()
        {
            #region 更新记录日志

            // Reads the row as stored before deletion. Rows[0] assumes the id matches a row; an
            // empty result throws when the next line reads it.
            DataTable user = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select checkuserid,checkuserCode,checkuserName,orgid,orgcode,orgname,sheetpointer_xid from Ext_NodeUserToDpt where id=" + CurrentRecordID.ToString()).Tables[0];
            // sheetpointer_xid links the mapping to its parent node record. decimal.Parse throws
            // if the column is null or empty.
            decimal parentID = decimal.Parse(user.Rows[0]["sheetpointer_xid"].ToString());
            string extNodeID, extNodeCode;
            GetExtNodeInfo(parentID,out extNodeID,out extNodeCode);
            AddLog(extNodeCode, extNodeID, "删除审批人部门对照", user.Rows[0]["checkuserid"].ToString(), user.Rows[0]["checkuserCode"].ToString(), user.Rows[0]["checkuserName"].ToString(), user.Rows[0]["orgid"].ToString(), user.Rows[0]["orgcode"].ToString(), user.Rows[0]["orgname"].ToString());
            
            #endregion

            return true;
        }

        public bool BeforeInsert()
        {
            // On insert the row is not stored yet, so the parent ID and all logged values come
            // from the pending data object.
            decimal parentID = decimal.Parse(CurrentDataObj.getValue("SheetPointer_xID").ToString());
            string checkuserid, checkuserCode, checkuserName, orgid, orgcode, orgname;
            checkuserid = CurrentDataObj.getValue("CheckUserID").ToString();
            checkuserCode = CurrentDataObj.getValue("CheckUserCode").ToString();
            checkuserName = CurrentDataObj.getValue("CheckUserName").ToString();
            orgid = CurrentDataObj.getValue("OrgID").ToString();
            orgcode = CurrentDataObj.getValue("OrgCode").ToString();
            orgname = CurrentDataObj.getValue("OrgName").ToString();

            string extNodeID, extNodeCode;

            GetExtNodeInfo(parentID, out extNodeID, out extNodeCode);

            AddLog(extNodeCode, extNodeID, "新增审批人部门对照", checkuserid, checkuserCode, checkuserName, orgid, orgcode, orgname);

            return true;
        }

        public bool BeforeUpdate()
        {
            // Fetches the values before the update so they can be compared with the incoming ones
            // in CurrentDataObj.
            DataTable user = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select checkuserid,checkuserCode,checkuserName,orgid,orgcode,orgname,sheetpointer_xid from Ext_NodeUserToDpt where id=" + CurrentRecordID.ToString()).Tables[0];

            string oldcheckuserid, oldcheckUserCode, oldcheckUserName, oldorgid, oldorgCode, oldorgName, checkuserid, checkUserCode, checkUserName, orgid, orgCode, orgName;

            oldcheckuserid = user.Rows[0]["checkuserid"].ToString();
            oldcheckUserCode = user.Rows[0]["checkusercode"].ToString();
            oldcheckUserName = user.Rows[0]["checkusername"].ToString();
            oldorgid = user.Rows[0]["orgid"].ToString();
            oldorgCode = user.Rows[0]["orgcode"].ToString();
            oldorgName = user.Rows[0]["orgname"].ToString();

            checkuserid = CurrentDataObj.getValue("CheckUserID").ToString();
            checkUserCode = CurrentDataObj.getValue("CheckUserCode").ToString();
            checkUserName = CurrentDataObj.getValue("CheckUserName").ToString();
            orgid = CurrentDataObj.getValue("OrgID").ToString();
            orgCode = CurrentDataObj.getValue("OrgCode").ToString();
            orgName = CurrentDataObj.getValue("OrgName").ToString();

            // Only a change of approver ID or department ID is logged; edits that touch only codes
            // or names write nothing. Example: approver 5 moved from department 10 to department
            // 12 logs a delete of (5, 10) and then an insert of (5, 12).
            if (oldcheckuserid != checkuserid || orgid != oldorgid)
            {
                decimal parentID = decimal.Parse(user.Rows[0]["sheetpointer_xid"].ToString());

                string extNodeID, extNodeCode;

                GetExtNodeInfo(parentID, out extNodeID, out extNodeCode);

                // The old pair is logged as a delete first, then the new pair as an insert, so the
                // log reads as a replacement.
                AddLog(extNodeCode, extNodeID, "删除审批人部门对照", oldcheckuserid, oldcheckUserCode, oldcheckUserName, oldorgid, oldorgCode, oldorgName);
                AddLog(extNodeCode, extNodeID, "新增审批人部门对照", checkuserid, checkUserCode, checkUserName, orgid, orgCode, orgName);
            }


            return true;
        }
    }
}
