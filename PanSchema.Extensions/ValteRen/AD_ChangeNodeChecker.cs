/*
 * Builds a per-record snapshot of a workflow's nodes and their users. On insert, it reads the
 * workflow's Normal nodes that have no appointed user, ordered by nodey, into Ext_Node. It reads
 * each node's users, joined from ad_nodeuser to d_user, into Ext_NodeUser. Ids come from two
 * sequences read once and then counted up locally, and the final counters are written back to
 * ad_sequence. BeforeUpdate rebuilds the snapshot when WorkFlowID changes by deleting the old rows
 * and calling AfterInsert again.
 */
using System;
using System.Linq;
using System.Data;
using PanServerExternalFunction;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Attributes;

using PanSchema.DomainObject;


namespace ValteRen
{
    [VelnoNor.Attributes.ValteRenClass("AD_ChangeNodeChecker")]
    public class AD_ChangeNodeChecker : SyviVo
    {
        /// <summary>
        /// Clears only the AD_ChangeNodeChecker_Log rows keyed by this record id; Ext_Node and
        /// Ext_NodeUser rows are left as they are.
        /// </summary>
        public bool AfterDelete()
        {
            //删除操作id

            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete   from AD_ChangeNodeChecker_Log where docid=" + CurrentRecordID.ToString());
            return true;
        }
        public bool AfterInsert()
        {
            decimal docid = Convert.ToDecimal(CurrentDataObj.getValue("WorkFlowID"));
            string thisid = CurrentRecordID.ToString();

            DataSet set = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,
                "select id,nodecode,nodename from ad_node where sheetpointer_xid="+docid+" and appointuser_xid is null and nodetype='Normal' order by nodey");
            // Each sequence is read once here; later ids are made by incrementing these locals,
            // and ad_sequence is brought level after the loops.
            decimal node = RunServerFunction.DBFunction.GetSequence("Ext_Node");
            decimal nodeser = RunServerFunction.DBFunction.GetSequence("Ext_NodeUser");
            // Text values are passed through Replace("'", "''") before formatting so a quote
            // inside a code or name stays inside its SQL literal.
            string insertNode = "insert into Ext_Node(id,nodeid,nodecode,nodename,linenumber,sheetpointer_xid)values({0},{1},'{2}','{3}',{4},{5})";
            string insertNodeUser = "insert into Ext_NodeUser(id,userid,usercode,username,linenumber,sheetpointer_xid)values({0},{1},'{2}','{3}',{4},{5})";

            // LineNumber is 10 + i * 10, so the nodes are numbered 10, 20, 30… in nodey order.
            for (int i=0; i< set.Tables[0].Rows.Count;i++)
            {
                string nodeid = set.Tables[0].Rows[i]["id"].ToString();
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,
                    string.Format(insertNode, node, nodeid, set.Tables[0].Rows[i]["nodecode"].ToString().Replace("'", "''"), set.Tables[0].Rows[i]["nodename"].ToString().Replace("'", "''"), 10 + i * 10, thisid));

                // Users are looked up by the source node id, but their Ext_NodeUser rows point to
                // node, the id of the Ext_Node row just inserted.
                DataSet set2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,
                "select r.id,r.code,r.name from ad_nodeuser u,d_user r where  u.username_xid= r.id and u.sheetpointer_xid="+nodeid);

                for (int j=0;j< set2.Tables[0].Rows.Count; j++)
                {
                    // User line numbers restart at 10 for each node, since j starts at 0 again.
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,
                        string.Format(insertNodeUser, nodeser, set2.Tables[0].Rows[j]["id"].ToString(), set2.Tables[0].Rows[j]["code"].ToString().Replace("'", "''"), set2.Tables[0].Rows[j]["name"].ToString().Replace("'", "''"), 10 + j * 10, node));
                    // nodeser keeps counting across all nodes so user ids stay unique. For
                    // example, starting at node=100 and nodeser=500 with two nodes of 3 and 2
                    // users, the Ext_Node ids are 100 and 101 and the user ids are 500 to 504,
                    // leaving node=102 and nodeser=505.
                    nodeser++;
                }



                node++;
            }

            // Stores one past the last id used as currentnext; if no node matched, both counters
            // still hold their GetSequence values. lower() on both sides makes the name match
            // case-insensitive.
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update ad_sequence set currentnext=" + node.ToString() + " where lower(name)=lower('Ext_Node')");
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update ad_sequence set currentnext=" + nodeser.ToString() + " where lower(name)=lower('Ext_NodeUser')");

            return true;
            
        }

        public bool BeforeUpdate()
        {
            // Reads the saved WorkFlowID and compares it as a string with the incoming one; only a
            // change triggers the rebuild.
            string oldDocId = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                "select WorkFlowID from AD_ChangeNodeChecker where id =" + CurrentRecordID.ToString()).ToString();
            string docid = CurrentDataObj.getValue("WorkFlowID").ToString();
            if (oldDocId != docid)
            {
                // Users are deleted before nodes because the subquery finds them through the
                // Ext_Node rows, which must still exist at this point.
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete   from Ext_NodeUser where sheetpointer_xid in (select id from Ext_Node where sheetpointer_xid=" + CurrentRecordID.ToString() + ")");

                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete   from Ext_Node where sheetpointer_xid=" + CurrentRecordID.ToString());

                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete   from AD_ChangeNodeChecker_Log where docid=" + CurrentRecordID.ToString());

                // AfterInsert reads WorkFlowID from CurrentDataObj and reuses the same
                // CurrentRecordID, so the snapshot is rebuilt from the new workflow under the same
                // record.
                AfterInsert();
            }
            return true;
        }

        
    }
}
