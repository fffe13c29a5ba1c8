/*
 * Logs approver additions, removals and replacements on Ext_NodeUser rows through the inherited
 * AddLog, before the change is written. Each hook finds the row's sheetpointer_xid, resolves it to
 * document and node ids with GetExtNodeInfo, and logs the user's id, code and name. None of the
 * hooks catch exceptions, so a missing row or an id that cannot be parsed escapes to the caller;
 * otherwise each returns true.
 */
namespace ValteRen {
    using System.Data;
    using VelnoNor.Attributes;
    using PanSchema.DomainObject;
    using AlveLix;
    using PanServerExternalFunction;
    
    [ValteRenClass("Ext_NodeUser")]
    public class Ext_NodeUser : Ext_NodeHelper {
        
      

        public bool BeforeDelete()
        {
            // Reads the row still stored, because the values being deleted are only available
            // before deletion; DataRow looks up column names case-insensitively, so "userid" finds
            // UserID.
            DataTable dttmp1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select UserID,UserCode,UserName,sheetpointer_xid from Ext_NodeUser where id=" + this.CurrentRecordID.ToString()).Tables[0];
            decimal sheetpoinet_xid = decimal.Parse(dttmp1.Rows[0]["sheetpointer_xid"].ToString());
            string NODEID = "";
            string DOCID = "";
            GetExtNodeInfo(sheetpoinet_xid,out NODEID,out DOCID);
            AddLog(DOCID, NODEID, "删除审批人",  dttmp1.Rows[0]["userid"].ToString(), dttmp1.Rows[0]["usercode"].ToString(), dttmp1.Rows[0]["username"].ToString());
            return true;
        }
        

        public bool BeforeInsert()
        {
            // No stored row exists yet, so the incoming values come from CurrentDataObj.
            decimal sheetpoinet_xid = decimal.Parse(this.CurrentDataObj.getValue("SheetPointer_xID").ToString());
            string UserID = this.CurrentDataObj.getValue("UserID").ToString();
            string UserCode = this.CurrentDataObj.getValue("UserCode").ToString();
            string UserName = this.CurrentDataObj.getValue("UserName").ToString();
            string NODEID = "";
            string DOCID = "";
            GetExtNodeInfo(sheetpoinet_xid, out NODEID, out DOCID);
            AddLog(DOCID, NODEID, "新增审批人", UserID, UserCode, UserName);
            return true;
        }


        public bool BeforeUpdate()
        {
            DataTable dttmp1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select UserID,UserCode,UserName from Ext_NodeUser where id=" + this.CurrentRecordID.ToString()).Tables[0];
            string UserID = dttmp1.Rows[0]["userid"].ToString();
            string UserCode = dttmp1.Rows[0]["usercode"].ToString();
            string UserName = dttmp1.Rows[0]["username"].ToString();

            string UserID1 = this.CurrentDataObj.getValue("UserID").ToString();
            string UserCode1 = this.CurrentDataObj.getValue("UserCode").ToString();
            string UserName1 = this.CurrentDataObj.getValue("UserName").ToString();
            // Only a change of user is logged, as a removal of the old user followed by an
            // addition of the new one; changes to code or name alone are not logged. With AddLog's
            // cancelling, replacing A with B and then B back with A leaves no net entries.
            if (UserID!=UserID1)
            {
                decimal sheetpoinet_xid = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select sheetpointer_xid from Ext_NodeUser where id=" + this.CurrentRecordID.ToString()).ToString());
                string NODEID = "";
                string DOCID = "";
                GetExtNodeInfo(sheetpoinet_xid, out NODEID, out DOCID);
                AddLog(DOCID, NODEID, "删除审批人", UserID, UserCode, UserName);
                AddLog(DOCID, NODEID, "新增审批人", UserID1, UserCode1, UserName1);
            }
            return true;
        }


     
        
    }
}
