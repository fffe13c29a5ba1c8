/*
 * Writes log entries for approver-to-preparer mapping rows as they are deleted, inserted or
 * updated. Each hook finds the parent node with GetExtNodeInfo from the row's sheetpointer_xid,
 * then passes the node code and ID, an action label, and the approver and user fields to AddLog.
 * Delete and update read the stored row by CurrentRecordID. Insert uses CurrentDataObj, because
 * the row does not exist yet. Every hook returns true, so none of them blocks the operation.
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
    /// 审批人制单人对照
    /// </summary>
    [ValteRenClass("Ext_NodeUserToUser")]
    public class Ext_NodeUserToUser : Ext_NodeHelper
    {
        public bool BeforeDelete()
        {
            #region 更新记录日志

            // Reads the stored row before it disappears. Rows[0] throws if no row has this id.
            DataTable user = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select checkuserid,checkuserCode,checkuserName,userid,usercode,username,sheetpointer_xid from Ext_NodeUserToUser where id=" + CurrentRecordID.ToString()).Tables[0];
            // The parent pointer picks the node whose code and ID are logged. decimal.Parse throws
            // on a null or empty value.
            decimal parentID = decimal.Parse(user.Rows[0]["sheetpointer_xid"].ToString());
            string extNodeID, extNodeCode;
            GetExtNodeInfo(parentID, out extNodeID, out extNodeCode);
            AddLog(extNodeCode, extNodeID, "删除审批人制单人对照", user.Rows[0]["checkuserid"].ToString(), user.Rows[0]["checkuserCode"].ToString(), user.Rows[0]["checkuserName"].ToString(), user.Rows[0]["userid"].ToString(), user.Rows[0]["usercode"].ToString(), user.Rows[0]["username"].ToString());

            #endregion

            return true;
        }

        public bool BeforeInsert()
        {
            // On insert the parent ID and the logged fields come from the pending data object, not
            // from the table.
            decimal parentID = decimal.Parse(CurrentDataObj.getValue("SheetPointer_xID").ToString());
            string checkuserid, checkuserCode, checkuserName, userid, userCode, userName;
            checkuserid = CurrentDataObj.getValue("CheckUserID").ToString();
            checkuserCode = CurrentDataObj.getValue("CheckUserCode").ToString();
            checkuserName = CurrentDataObj.getValue("CheckUserName").ToString();
            userid = CurrentDataObj.getValue("UserID").ToString();
            userCode = CurrentDataObj.getValue("UserCode").ToString();
            userName = CurrentDataObj.getValue("UserName").ToString();

            string extNodeID, extNodeCode;

            GetExtNodeInfo(parentID, out extNodeID, out extNodeCode);

            AddLog(extNodeCode, extNodeID, "新增审批人制单人对照", checkuserid, checkuserCode, checkuserName, userid, userCode, userName);

            return true;
        }

        public bool BeforeUpdate()
        {
            // Loads the values before the update for comparison with the new values in
            // CurrentDataObj.
            DataTable user = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select checkuserid,checkuserCode,checkuserName,userid,usercode,username,sheetpointer_xid from Ext_NodeUserToUser where id=" + CurrentRecordID.ToString()).Tables[0];

            string oldcheckuserid, oldcheckUserCode, oldcheckUserName, olduserid, olduserCode, olduserName, checkuserid, checkUserCode, checkUserName, userid, userCode, userName;

            oldcheckuserid = user.Rows[0]["checkuserid"].ToString();
            oldcheckUserCode = user.Rows[0]["checkusercode"].ToString();
            oldcheckUserName = user.Rows[0]["checkusername"].ToString();
            olduserid = user.Rows[0]["userid"].ToString();
            olduserCode = user.Rows[0]["usercode"].ToString();
            olduserName = user.Rows[0]["username"].ToString();

            checkuserid = CurrentDataObj.getValue("CheckUserID").ToString();
            checkUserCode = CurrentDataObj.getValue("CheckUserCode").ToString();
            checkUserName = CurrentDataObj.getValue("CheckUserName").ToString();
            userid = CurrentDataObj.getValue("UserID").ToString();
            userCode = CurrentDataObj.getValue("UserCode").ToString();
            userName = CurrentDataObj.getValue("UserName").ToString();

            // Only a change of approver ID or user ID produces log entries. Changing only a code
            // or name is not logged. Example: approver 7 remapped from user 20 to user 21 logs a
            // delete of (7, 20) and an insert of (7, 21).
            if (oldcheckuserid != checkuserid || userid != olduserid)
            {
                decimal parentID = decimal.Parse(user.Rows[0]["sheetpointer_xid"].ToString());

                string extNodeID, extNodeCode;

                GetExtNodeInfo(parentID, out extNodeID, out extNodeCode);

                // The delete entry for the old pair is written before the insert entry for the new
                // pair.
                AddLog(extNodeCode, extNodeID, "删除审批人制单人对照", oldcheckuserid, oldcheckUserCode, oldcheckUserName, olduserid, olduserCode, olduserName);
                AddLog(extNodeCode, extNodeID, "新增审批人制单人对照", checkuserid, checkUserCode, checkUserName, userid, userCode, userName);
            }


            return true;
        }
    }
}
