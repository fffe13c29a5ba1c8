/*
 * Records approver changes on workflow nodes in AD_ChangeNodeChecker_Log, cancelling out opposite
 * changes instead of piling them up. AddLog first tries to delete an earlier log entry of the
 * opposite kind for the same document, node and user, plus the related id for mapping types. If
 * exactly one row was removed it stops; otherwise it inserts a new entry. GetExtNodeInfo turns an
 * Ext_Node id into its document and node ids for callers such as Ext_NodeUser. Ids go into SQL
 * only after IdLiteral has parsed them as numbers.
 */
namespace ValteRen
{
    using System;
    using System.Collections.Specialized;
    using System.Data;
    using System.Globalization;
    using VelnoNor.Attributes;
    using PanSchema.DomainObject;
    using AlveLix;
    using PanServerExternalFunction;

    public class Ext_NodeHelper : SyviVo
    {

        public void AddLog(string DocID, string NodeID, string TypeName, string UserID, string UserCode, string UserName)
        {
            // Short form for plain approver changes; the empty related values never reach
            // IdLiteral because only the mapping types use RelID in SQL.
            AddLog(DocID, NodeID, TypeName, UserID, UserCode, UserName, "", "", "");
        }

        public void AddLog(string DocID, string NodeID, string TypeName, string UserID, string UserCode, string UserName,string RelID,string RelCode,string RelName)
        {

            // Example: an approver added and then removed leaves one add entry, so the removal
            // deletes it (count 1) and returns, and no log remains for that user. Removing a user
            // with no pending add deletes zero rows and falls through to insert a removal entry.
            if (TypeName == "删除审批人")
            {
                // If more than one matching entry is deleted, the count is not 1 and a new entry
                // is still inserted.
                int i = this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_ChangeNodeChecker_Log where TypeName='新增审批人' and docid=" + IdLiteral(DocID) + " and nodeid=" + IdLiteral(NodeID) + " and userid=" + IdLiteral(UserID));
                if (i == 1)
                    return;
            }
            if (TypeName == "新增审批人")
            {
                int i = this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_ChangeNodeChecker_Log where TypeName='删除审批人' and docid=" + IdLiteral(DocID) + " and nodeid=" + IdLiteral(NodeID) + " and userid=" + IdLiteral(UserID));
                if (i == 1)
                    return;
            }


            // The department-mapping and document-creator-mapping types cancel the same way but
            // also match on relid.
            if (TypeName == "删除审批人部门对照")
            {
                int i = this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_ChangeNodeChecker_Log where TypeName='新增审批人部门对照' and docid=" + IdLiteral(DocID) + " and nodeid=" + IdLiteral(NodeID) + " and userid=" + IdLiteral(UserID) + " and relid="+IdLiteral(RelID));
                if (i == 1)
                    return;
            }
            if (TypeName == "新增审批人部门对照")
            {
                int i = this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_ChangeNodeChecker_Log where TypeName='删除审批人部门对照' and docid=" + IdLiteral(DocID) + " and nodeid=" + IdLiteral(NodeID) + " and userid=" + IdLiteral(UserID) + " and relid = "+IdLiteral(RelID));
                if (i == 1)
                    return;
            }

            if (TypeName == "删除审批人制单人对照")
            {
                int i = this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_ChangeNodeChecker_Log where TypeName='新增审批人制单人对照' and docid=" + IdLiteral(DocID) + " and nodeid=" + IdLiteral(NodeID) + " and userid=" + IdLiteral(UserID) + " and relid=" + IdLiteral(RelID));
                if (i == 1)
                    return;
            }
            if (TypeName == "新增审批人制单人对照")
            {
                int i = this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_ChangeNodeChecker_Log where TypeName='删除审批人制单人对照' and docid=" + IdLiteral(DocID) + " and nodeid=" + IdLiteral(NodeID) + " and userid=" + IdLiteral(UserID) + " and relid = " + IdLiteral(RelID));
                if (i == 1)
                    return;
            }

            // Reached only when no single opposite entry was cancelled; all nine fields are stored
            // as given, including empty related values.
            NameValueCollection nvc1 = new NameValueCollection();

            nvc1.Add("DocID", DocID );
            nvc1.Add("NodeID", NodeID);
            nvc1.Add("RelCode", RelCode);
            nvc1.Add("RelID", RelID);
            nvc1.Add("RelName", RelName);
            nvc1.Add("TypeName", TypeName);
            nvc1.Add("UserCode", UserCode);
            nvc1.Add("UserID", UserID);
            nvc1.Add("UserName", UserName);

            this.RunServerFunction.DBFunction.Insert("AD_ChangeNodeChecker_Log", nvc1, null);
        }

        /// <summary>
        /// Converts an id to a plain invariant-culture number string, e.g. " 42 " becomes "42".
        /// Null, empty, thousands separators or other text throw FormatException with the value in
        /// the message.
        /// </summary>
        private static string IdLiteral(string value)
        {
            decimal parsed;
            if (!decimal.TryParse(value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out parsed))
                throw new FormatException("ID值格式不正确：" + value);
            return parsed.ToString(CultureInfo.InvariantCulture);
        }

        public void GetExtNodeInfo(decimal sheetpoinet_xid,out string nodeid,out string docid)
        {
            // A missing Ext_Node row makes Rows[0] throw; sheetpointer_xid is returned as the
            // document id and nodeid as the node id, both as strings.
            DataTable dttmp1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select sheetpointer_xid,nodeid from Ext_Node where id=" + sheetpoinet_xid.ToString()).Tables[0];
            docid = dttmp1.Rows[0]["sheetpointer_xid"].ToString();
            nodeid = dttmp1.Rows[0]["nodeid"].ToString();

        }

     
    }
}
