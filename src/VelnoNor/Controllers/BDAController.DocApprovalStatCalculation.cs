/*
 * Computes approval statistics for documents from their check history and saves document, node,
 * approver and annual budget statistics into ZS_BDA result tables using generated SQL.
 * CalculationDocNodeApproveStat fills a caller-owned ConcurrentDictionary keyed by node ID. When
 * that dictionary is empty it first seeds entries from the workflow's node definitions. It then
 * walks the document's check records in ID order, counting approvals, send-backs and retrievals
 * and summing the time between consecutive records. Each insert method builds one delete batch and
 * one insert batch per table and runs them in the order delete, SortToTable renumbering, insert,
 * so new IDs (max+1) follow a compact range starting at 100000000. Small helpers adapt the SQL to
 * Oracle or the other engine: nvl versus isnull, begin/end wrapping, date literals and the
 * renumbering statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
using VelnoNor.Server;
using PanServerExternalFunction;
using Nullables;
using System.Data.SqlTypes;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using BaseHelper;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using OracleException = Oracle.ManagedDataAccess.Client.OracleException;
using AlveLix;

namespace VelnoNor.Controllers
{
    public partial class BDAController : BaseApiController
    {
        /// <summary>
        /// Adds one document's check history to the node statistics in keyValuePairs_Node and
        /// returns true unless an exception is thrown. Node entries are loaded from AD_NODE for
        /// workflowID only when the dictionary is empty; otherwise the existing entries are reused
        /// and their counters and time totals keep growing across calls. Check records whose node
        /// ID is not in the dictionary are ignored, so a dictionary seeded for a different workflow
        /// yields no counts for this document.
        /// </summary>
        private bool CalculationDocNodeApproveStat(decimal checkDocID, decimal workflowID, Annual annual, Comporate com, string docType, ConcurrentDictionary<decimal, ZS_BDA_Doc_Approve_Node> keyValuePairs_Node)
        {
            try
            {
                if (keyValuePairs_Node.Count == 0)
                {
                    //增加工作流节点数据
                    string cmdText = "SELECT ID\r\n,NODENAME\r\n,TICKETQTY\r\n,NODECODE\r\n,ISAUTONODE\r\n,NODEX\r\n,NODEY\r\n,ISNEEDCA\r\n,DOCSTATUS\r\n,PROCEDURENAME\r\n,PROCESSNAME\r\n,EDITATTACHER\r\n,PROCESSVOUCHER\r\n,CANREVERSE\r\n,ONLYDEPARTMENTMANAGER\r\n,CANAUTOCHECK\r\n,ALLOWPRINTDOCUMENT\r\n,ALLOWEDITDOCUMENT\r\n,EXECUTIVEAFTER\r\n,PROCEDUREAFTER\r\n,PROCEDUREBEFOREREJECT\r\n,PROCEDUREAFTERREJECT\r\n,ALLOWUNCHECK\r\n,PROCEDUREAFTERBACK\r\n,PROCEDUREBEFOREBACK\r\n,PROCEDUREINNODE\r\n,AUTOCHECKOWNDOC\r\n,NODETYPE\r\n,MUSTHAVEATTACHMENT\r\n,PROCEDUREBACKIN\r\n,CANSELECTBACKTONODE\r\n,TITLEDESCRIPTION\r\n,DUTYDES\r\n,GROUPINDEX\r\n,CANBACKIN\r\n,ISASSIGN\r\n,APPOINTUSER_XID\r\n,SHEETPOINTER_XID\r\n,SUBWORKFLOWCODE_XID\r\n,APPOINTCHECKEREXPRESSION\r\n,MAXSTAYTIME\r\n" +
                        $"FROM AD_NODE\r\nwhere SHEETPOINTER_XID={workflowID.ToString()} order by ID asc";
                    // The query result is the first table of the returned DataSet; workflowID is a
                    // decimal, so it is written straight into the SQL text.
                    DataTable dtNode = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, cmdText).Tables[0];
                    // With no node rows the dictionary stays empty, every check record below fails
                    // the TryGetValue test, and the next call tries the load again.
                    if (dtNode != null && dtNode.Rows.Count > 0)
                    {
                        //增加开始节点Statr
                        ZS_BDA_Doc_Approve_Node startNode = new ZS_BDA_Doc_Approve_Node() { Annual = annual, Comporate = com, DocType = docType, Node = null, UpdateTime = DateTime.Now };
                        // Both holders keep Node null until a row of their type is seen, and only
                        // holders that received a node are added after the loop.
                        ZS_BDA_Doc_Approve_Node endNode = new ZS_BDA_Doc_Approve_Node() { Annual = annual, Comporate = com, DocType = docType, Node = null, UpdateTime = DateTime.Now };
                        foreach (DataRow row in dtNode.Rows)
                        {
                            // Upper-casing makes the START/END test case-insensitive; a DBNull
                            // NODETYPE becomes an empty string and is handled like an ordinary
                            // node.
                            string nodeType = row["NODETYPE"].ToString().ToUpper();
                            // This test and the END test below are separate if statements, so a
                            // START row also reaches the END test's else branch.
                            if (nodeType == "START")
                            {
                                decimal nodeId = Convert.ToDecimal(row["ID"]);
                                string nodeCode = row["NODECODE"].ToString();
                                string nodeName = row["NODENAME"].ToString();
                                // Only ID, code and name from the node row are kept; the other
                                // selected columns are not read.
                                Node node = new Node() { NodeID = nodeId, NodeCode = nodeCode, NodeName = nodeName, };
                                startNode.Node = node;
                            }

                            // The else pairs only with this END test, so every row that is not
                            // END, START included, is added to the dictionary inside the loop.
                            if (nodeType == "END")
                            {
                                decimal nodeId = Convert.ToDecimal(row["ID"]);
                                string nodeCode = row["NODECODE"].ToString();
                                string nodeName = row["NODENAME"].ToString();
                                Node node = new Node() { NodeID = nodeId, NodeCode = nodeCode, NodeName = nodeName, };
                                endNode.Node = node;
                            }
                            else
                            {
                                decimal nodeId = Convert.ToDecimal(row["ID"]);
                                string nodeCode = row["NODECODE"].ToString();
                                string nodeName = row["NODENAME"].ToString();
                                Node node = new Node() { NodeID = nodeId, NodeCode = nodeCode, NodeName = nodeName, };
                                // Each entry carries the caller's annual, company and docType plus
                                // the current time, and starts with its counters at their
                                // defaults.
                                keyValuePairs_Node.TryAdd(nodeId, new ZS_BDA_Doc_Approve_Node() { Annual = annual, Comporate = com, DocType = docType, Node = node, UpdateTime = DateTime.Now });
                            }

                        }

                        // TryAdd never replaces an existing key, so if this START node's ID was
                        // already added inside the loop, that earlier entry stays in the
                        // dictionary.
                        if (startNode.Node != null)
                            keyValuePairs_Node.TryAdd(startNode.Node.NodeID, startNode);

                        // END rows are added only here, because the else branch above skips them.
                        if (endNode.Node != null)
                            keyValuePairs_Node.TryAdd(endNode.Node.NodeID, endNode);
                    }
                }

                //这里查找单据的审批流程信息，如果一个节点有过多次提交审批的记录，这里认为此节点产生的时长是所有记录的时长的和
                string cmdText_Check = "SELECT c.ID\r\n,c.APPROVEDTIME\r\n,c.APPROVEDUSER_XID\r\n,c.CHECKRESULT\r\n,c.ISAPPROVED\r\n,c.APPROVEDTITLE\r\n,c.NODE_XID\r\n,c.ISUSING\r\n,c.CAINFO\r\n,c.CHECKTYPE\r\n,c.ASSIGNUSERS\r\n,n.NODENAME\r\n,n.NODECODE\r\n,n.NODETYPE\r\n,n.MAXSTAYTIME\r\n,u.CODE APPROVEDUSERCODE\r\n,u.NAME APPROVEDUSERNAME\r\n  FROM AD_CHECKINFO c left join AD_NODE n on c.NODE_XID=n.ID left join D_User u on c.APPROVEDUSER_XID=u.ID\r\n" +
                    $"where c.SHEETPOINTER_XID={checkDocID.ToString()} order by ID asc";
                // Records are ordered by ID, and the timing below treats that order as
                // chronological: each interval runs from the previous kept record to the current
                // one.
                DataTable dtCheck = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, cmdText_Check).Tables[0];
                if (dtCheck != null && dtCheck.Rows.Count > 0)
                {
                    // preRow holds the last record that passed the node lookup; its APPROVEDTIME
                    // is where the next interval starts.
                    DataRow preRow = null;

                    for (int i = 0; i < dtCheck.Rows.Count; i++)
                    {
                        DataRow row = dtCheck.Rows[i];
                        // NODE_XID and APPROVEDUSER_XID go through Convert.ToDecimal, so a DBNull
                        // in either throws, and the catch below passes the exception out.
                        decimal nodeId = Convert.ToDecimal(row["NODE_XID"]);
                        string isApproved = row["ISAPPROVED"].ToString();
                        string nodeType = row["NODETYPE"].ToString();
                        decimal approvedUserID = Convert.ToDecimal(row["APPROVEDUSER_XID"]);
                        string approvedUserCode = row["APPROVEDUSERCODE"].ToString();
                        string approvedUserName = row["APPROVEDUSERNAME"].ToString();

                        // CHECKRESULT and APPROVEDTITLE are used together below to tell a
                        // retrieval apart from a send-back.
                        string checkResult = row["CHECKRESULT"].ToString();
                        string approvedTitle = row["APPROVEDTITLE"].ToString();

                        ZS_BDA_Doc_Approve_Node statData_Node = null;
                        // A skipped record does not become preRow, so the next interval is
                        // measured from the last record that was kept.
                        if (!keyValuePairs_Node.TryGetValue(nodeId, out statData_Node))
                        {
                            continue;
                        }

                        // There is one approver entry per user ID inside each node entry; the
                        // stored user code and name come from the record that first created it.
                        ZS_BDA_Doc_Approve_Approver statData_Approver = statData_Node.Approvers.GetOrAdd(approvedUserID
                                                                                , (p) => new ZS_BDA_Doc_Approve_Approver()
                                                                                {
                                                                                    Annual = annual,
                                                                                    Comporate = com,
                                                                                    DocType = docType,
                                                                                    Node = statData_Node.Node,
                                                                                    ApprovedUser = new User()
                                                                                    {
                                                                                        UserID = approvedUserID,
                                                                                        UserCode = approvedUserCode,
                                                                                        UserName = approvedUserName,
                                                                                    },
                                                                                    UpdateTime = DateTime.Now
                                                                                });

                        bool isRevocation = false; //是否是由下一节点审批人取回单据，如果是取回单据，则后续判定超时时要把上一审批人的处理时间归属到这个审批人身上
                        // Y counts as an approval and N as a retrieval or a send-back; any other
                        // value adds no count but still takes part in the timing below.
                        if (isApproved == "Y")
                        {
                            statData_Node.ApprovedTimes += 1;
                            statData_Approver.ApprovedTimes += 1;
                        }
                        else if (isApproved == "N")
                        {
                            // An N record whose result text is "取回单据" and whose title is empty
                            // counts as a retrieval; any other N record counts as a send-back.
                            if (checkResult == "取回单据" && approvedTitle == "")
                            {
                                statData_Node.RevocationTimes += 1;
                                statData_Approver.RevocationTimes += 1;
                                // This flag keeps the interval that ends at this record out of
                                // every total.
                                isRevocation = true;
                            }
                            else
                            {
                                statData_Node.SendBackTimes += 1;
                                statData_Approver.SendBackTimes += 1;
                            }
                        }

                        // The first kept record has no predecessor, so only its counts are
                        // recorded and no interval ends at it.
                        if (preRow == null)
                        {
                            preRow = row;
                        }
                        else
                        {
                            // The interval ending at a retrieval is dropped, but the retrieval
                            // still becomes preRow, so the next interval starts at the retrieval
                            // time.
                            if (!isRevocation)
                            {
                                // The interval is credited to the current record's node and
                                // approver. Example: previous kept record at 09:00:00 and this one
                                // at 11:30:00 gives 9000 seconds.
                                TimeSpan ts = Convert.ToDateTime(row["APPROVEDTIME"]) - Convert.ToDateTime(preRow["APPROVEDTIME"]);

                                statData_Node.ApprovedTimeTotal += ts.TotalSeconds;
                                statData_Approver.ApprovedTimeTotal += ts.TotalSeconds;

                                // Retrievals are not in the divisor. Example: 9000 total seconds
                                // over 2 approvals and 1 send-back gives 3000. The average is
                                // recomputed after every interval, so it reflects all records
                                // counted so far, including those from earlier calls.
                                statData_Node.ApprovedTime_Avg = statData_Node.ApprovedTimeTotal / (statData_Node.ApprovedTimes + statData_Node.SendBackTimes);
                                statData_Approver.ApprovedTime_Avg = statData_Approver.ApprovedTimeTotal / (statData_Approver.ApprovedTimes + statData_Approver.SendBackTimes);

                                // A DBNull MAXSTAYTIME becomes 0, which turns the overtime check
                                // off for that node.
                                int maxStayTime = DBNull.Value.Equals(row["MAXSTAYTIME"]) ? 0 : Convert.ToInt32(row["MAXSTAYTIME"]);
                                //这只节点是否有设置超时（如果有的话就判定是否超时）,注：节点超时时长单位是天
                                if (maxStayTime > 0 && (maxStayTime * 24 * 60 * 60) < ts.TotalSeconds)
                                {
                                    // Example: a limit of 2 days is 172800 seconds, so an interval
                                    // of 180000 seconds adds one overtime to both the node and the
                                    // approver.
                                    statData_Node.OverTimeTimes += 1;
                                    statData_Approver.OverTimeTimes += 1;
                                }
                            }

                            // preRow advances for every kept record after the first, retrievals
                            // included.
                            preRow = row;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures go to the caller as exceptions; the method never returns false.
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// Replaces the document, node and approver statistics rows for every annual/company pair
        /// in statResult, which is keyed by annual code, then company code, then doc type. Returns
        /// false only for a null argument; otherwise it returns true or throws.
        /// </summary>
        private bool InsertDocApproveStataDataToBDATable(ConcurrentDictionary<string,
                                                                    ConcurrentDictionary<string,
                                                                                        ConcurrentDictionary<string, ZS_BDA_Doc_Approve>>> statResult)
        {
            try
            {
                if (statResult == null)
                    return false;
                // This null-substitution function is used in each ID subquery so that an empty
                // table still yields a starting ID.
                var FNVL = RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle ? "nvl" : "isnull";

                //以下拼sql脚本先删再插
                #region 以下拼sql脚本先删再插
                StringBuilder delSQL_Doc = new StringBuilder();
                // Each of the three tables gets one delete batch and one insert batch. Statements
                // from all annual/company pairs build up here and run once per table at the end.
                StringBuilder addSQL_Doc = new StringBuilder();

                StringBuilder delSQL_Node = new StringBuilder();
                StringBuilder addSQL_Node = new StringBuilder();

                StringBuilder delSQL_Approver = new StringBuilder();
                StringBuilder addSQL_Approver = new StringBuilder();

                foreach (var annual in statResult.Keys)
                {
                    ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Doc_Approve>> comDict = statResult[annual];
                    foreach (var com in comDict.Keys)
                    {
                        // The three deletes are issued once per annual/company pair, whatever doc
                        // types it holds. All existing rows for the pair are replaced, so a doc
                        // type missing from statResult loses its rows, and a pair with no doc
                        // types is only cleared.
                        delSQL_Doc.Append($"delete from ZS_BDA_Doc_Approve where AnnualCode='{EscapeSqlText(annual)}' and ComCode='{EscapeSqlText(com)}';\r\n");
                        delSQL_Node.Append($"delete from ZS_BDA_Doc_Approve_Node where AnnualCode='{EscapeSqlText(annual)}' and ComCode='{EscapeSqlText(com)}';\r\n");
                        delSQL_Approver.Append($"delete from ZS_BDA_Doc_Approver where AnnualCode='{EscapeSqlText(annual)}' and ComCode='{EscapeSqlText(com)}';\r\n");

                        ConcurrentDictionary<string, ZS_BDA_Doc_Approve> docDict = comDict[com];
                        foreach (var docType in docDict.Keys)
                        {
                            ZS_BDA_Doc_Approve doc = docDict[docType];

                            // The column list must match the values appended below one-to-one and
                            // in the same order; a new column needs both a name here and a value
                            // below.
                            string sql_Doc = @"INSERT INTO ZS_BDA_Doc_Approve
(ID
,Annual_xID
,AnnualCode
,AnnualName
,Com_xID
,ComCode
,ComName
,UpdateTime
,DocType
,ApproveTime_Avg
,ApproveTime_Min
,ApproveTime_Max
,ApprovalTimes_Avg
,M01_ApplyAmount
,M02_ApplyAmount
,M03_ApplyAmount
,M04_ApplyAmount
,M05_ApplyAmount
,M06_ApplyAmount
,M07_ApplyAmount
,M08_ApplyAmount
,M09_ApplyAmount
,M10_ApplyAmount
,M11_ApplyAmount
,M12_ApplyAmount
,M01_PayAmount
,M02_PayAmount
,M03_PayAmount
,M04_PayAmount
,M05_PayAmount
,M06_PayAmount
,M07_PayAmount
,M08_PayAmount
,M09_PayAmount
,M10_PayAmount
,M11_PayAmount
,M12_PayAmount
,AccumulateApplyAmount
,AccumulatePayAmount
,M01_DocNumber
,M02_DocNumber
,M03_DocNumber
,M04_DocNumber
,M05_DocNumber
,M06_DocNumber
,M07_DocNumber
,M08_DocNumber
,M09_DocNumber
,M10_DocNumber
,M11_DocNumber
,M12_DocNumber
,M01_ApprovedDocNumber
,M02_ApprovedDocNumber
,M03_ApprovedDocNumber
,M04_ApprovedDocNumber
,M05_ApprovedDocNumber
,M06_ApprovedDocNumber
,M07_ApprovedDocNumber
,M08_ApprovedDocNumber
,M09_ApprovedDocNumber
,M10_ApprovedDocNumber
,M11_ApprovedDocNumber
,M12_ApprovedDocNumber
,AccumulateDocNumber
,AccumulateApprovedDocNumber
,BlockedDocNumber
,WarnedDocNumber
,Category)
VALUES (";

                            // The ID is max(id)+1, or 99999999+1 = 100000000 for an empty table.
                            // The subquery runs as each statement executes, so successive inserts
                            // in one batch get consecutive IDs.
                            sql_Doc += "(select " + FNVL + "(max(id),99999999) + 1 from ZS_BDA_Doc_Approve)";
                            // Numbers are written with ToString() and no quotes; text goes through
                            // EscapeSqlText inside single quotes.
                            sql_Doc += "," + doc.Annual.AnnualID.ToString();
                            sql_Doc += ",'" + EscapeSqlText(doc.Annual.AnnualCode) + "'";
                            sql_Doc += ",'" + EscapeSqlText(doc.Annual.AnnualName) + "'";
                            sql_Doc += "," + doc.Comporate.ComID.ToString();
                            sql_Doc += ",'" + EscapeSqlText(doc.Comporate.ComCode) + "'";
                            sql_Doc += ",'" + EscapeSqlText(doc.Comporate.ComName) + "'";
                            // The date literal syntax differs by engine, so it comes from the
                            // helper below.
                            sql_Doc += "," + GetDateTimeFormatSQLByDBType(doc.UpdateTime);
                            sql_Doc += ",'" + EscapeSqlText(doc.DocType) + "'";
                            sql_Doc += "," + doc.ApproveTime_Avg.ToString();
                            sql_Doc += "," + doc.ApproveTime_Min.ToString();
                            sql_Doc += "," + doc.ApproveTime_Max.ToString();
                            sql_Doc += "," + doc.ApprovalTimes_Avg.ToString();
                            sql_Doc += "," + doc.M01_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M02_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M03_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M04_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M05_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M06_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M07_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M08_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M09_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M10_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M11_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M12_ApplyAmount.ToString();
                            sql_Doc += "," + doc.M01_PayAmount.ToString();
                            sql_Doc += "," + doc.M02_PayAmount.ToString();
                            sql_Doc += "," + doc.M03_PayAmount.ToString();
                            sql_Doc += "," + doc.M04_PayAmount.ToString();
                            sql_Doc += "," + doc.M05_PayAmount.ToString();
                            sql_Doc += "," + doc.M06_PayAmount.ToString();
                            sql_Doc += "," + doc.M07_PayAmount.ToString();
                            sql_Doc += "," + doc.M08_PayAmount.ToString();
                            sql_Doc += "," + doc.M09_PayAmount.ToString();
                            sql_Doc += "," + doc.M10_PayAmount.ToString();
                            sql_Doc += "," + doc.M11_PayAmount.ToString();
                            sql_Doc += "," + doc.M12_PayAmount.ToString();
                            sql_Doc += "," + doc.AccumulateApplyAmount.ToString();
                            sql_Doc += "," + doc.AccumulatePayAmount.ToString();
                            sql_Doc += "," + doc.M01_DocNumber.ToString();
                            sql_Doc += "," + doc.M02_DocNumber.ToString();
                            sql_Doc += "," + doc.M03_DocNumber.ToString();
                            sql_Doc += "," + doc.M04_DocNumber.ToString();
                            sql_Doc += "," + doc.M05_DocNumber.ToString();
                            sql_Doc += "," + doc.M06_DocNumber.ToString();
                            sql_Doc += "," + doc.M07_DocNumber.ToString();
                            sql_Doc += "," + doc.M08_DocNumber.ToString();
                            sql_Doc += "," + doc.M09_DocNumber.ToString();
                            sql_Doc += "," + doc.M10_DocNumber.ToString();
                            sql_Doc += "," + doc.M11_DocNumber.ToString();
                            sql_Doc += "," + doc.M12_DocNumber.ToString();
                            sql_Doc += "," + doc.M01_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M02_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M03_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M04_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M05_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M06_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M07_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M08_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M09_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M10_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M11_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.M12_ApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.AccumulateDocNumber.ToString();
                            sql_Doc += "," + doc.AccumulateApprovedDocNumber.ToString();
                            sql_Doc += "," + doc.BlockedDocNumber.ToString();
                            sql_Doc += "," + doc.WarnedDocNumber.ToString();
                            sql_Doc += ",'" + EscapeSqlText(doc.Category) + "'";

                            // The trailing semicolon lets many inserts be sent as one batch.
                            sql_Doc += ");";

                            // The verbatim column list contains line breaks; replacing them puts
                            // each statement on a single line, and each line then ends with CRLF.
                            addSQL_Doc.Append(sql_Doc.Replace("\r\n", " ")).Append("\r\n");

                            // Node rows take annual, company and doc type from each node object
                            // itself, not from the document row above.
                            foreach (var nodeId in doc.Nodes.Keys)
                            {
                                ZS_BDA_Doc_Approve_Node node = doc.Nodes[nodeId];
                                string sql_Node = @"INSERT INTO ZS_BDA_Doc_Approve_Node
(ID
,Annual_xID
,AnnualCode
,AnnualName
,Com_xID
,ComCode
,ComName
,DocType
,Node_xID
,NodeCode
,NodeName
,ApprovedTime_Avg
,SendBackTimes
,RevocationTimes
,ApprovedTimes
,OverTimeTimes
,UpdateTime)
VALUES (";

                                // Same ID scheme as the document table, applied to
                                // ZS_BDA_Doc_Approve_Node.
                                sql_Node += "(select " + FNVL + "(max(id),99999999) + 1 from ZS_BDA_Doc_Approve_Node)";
                                sql_Node += "," + node.Annual.AnnualID.ToString();
                                sql_Node += ",'" + EscapeSqlText(node.Annual.AnnualCode) + "'";
                                sql_Node += ",'" + EscapeSqlText(node.Annual.AnnualName) + "'";
                                sql_Node += "," + node.Comporate.ComID.ToString();
                                sql_Node += ",'" + EscapeSqlText(node.Comporate.ComCode) + "'";
                                sql_Node += ",'" + EscapeSqlText(node.Comporate.ComName) + "'";
                                sql_Node += ",'" + EscapeSqlText(node.DocType) + "'";
                                // node.Node must be non-null here; every entry created by
                                // CalculationDocNodeApproveStat has one.
                                sql_Node += "," + node.Node.NodeID.ToString();
                                sql_Node += ",'" + EscapeSqlText(node.Node.NodeCode) + "'";
                                sql_Node += ",'" + EscapeSqlText(node.Node.NodeName) + "'";
                                // When the values come from CalculationDocNodeApproveStat, this
                                // average is in seconds.
                                sql_Node += "," + node.ApprovedTime_Avg.ToString();
                                sql_Node += "," + node.SendBackTimes.ToString();
                                sql_Node += "," + node.RevocationTimes.ToString();
                                sql_Node += "," + node.ApprovedTimes.ToString();
                                sql_Node += "," + node.OverTimeTimes.ToString();
                                sql_Node += "," + GetDateTimeFormatSQLByDBType(node.UpdateTime);
                                sql_Node += ");";


                                addSQL_Node.Append(sql_Node.Replace("\r\n", " ")).Append("\r\n");

                                // Approvers are keyed by user ID, and each one becomes a row tied
                                // to its node's ID, code and name.
                                foreach (var empId in node.Approvers.Keys)
                                {
                                    ZS_BDA_Doc_Approve_Approver approver = node.Approvers[empId];
                                    string sql_Approver = @"INSERT INTO ZS_BDA_Doc_Approver
(ID
,Annual_xID
,AnnualCode
,AnnualName
,Com_xID
,ComCode
,ComName
,DocType
,Node_xID
,NodeCode
,NodeName
,ApprovedTime_Avg
,SendBackTimes
,RevocationTimes
,ApprovedTimes
,OverTimeTimes
,UpdateTime
,Approver_xID
,ApproverCode
,ApproverName)
VALUES (";

                                    // Same ID scheme, applied to ZS_BDA_Doc_Approver.
                                    sql_Approver += "(select " + FNVL + "(max(id),99999999) + 1 from ZS_BDA_Doc_Approver)";
                                    sql_Approver += "," + approver.Annual.AnnualID.ToString();
                                    sql_Approver += ",'" + EscapeSqlText(approver.Annual.AnnualCode) + "'";
                                    sql_Approver += ",'" + EscapeSqlText(approver.Annual.AnnualName) + "'";
                                    sql_Approver += "," + approver.Comporate.ComID.ToString();
                                    sql_Approver += ",'" + EscapeSqlText(approver.Comporate.ComCode) + "'";
                                    sql_Approver += ",'" + EscapeSqlText(approver.Comporate.ComName) + "'";
                                    sql_Approver += ",'" + EscapeSqlText(approver.DocType) + "'";
                                    sql_Approver += "," + approver.Node.NodeID.ToString();
                                    sql_Approver += ",'" + EscapeSqlText(approver.Node.NodeCode) + "'";
                                    sql_Approver += ",'" + EscapeSqlText(approver.Node.NodeName) + "'";
                                    sql_Approver += "," + approver.ApprovedTime_Avg.ToString();
                                    sql_Approver += "," + approver.SendBackTimes.ToString();
                                    sql_Approver += "," + approver.RevocationTimes.ToString();
                                    sql_Approver += "," + approver.ApprovedTimes.ToString();
                                    sql_Approver += "," + approver.OverTimeTimes.ToString();
                                    sql_Approver += "," + GetDateTimeFormatSQLByDBType(approver.UpdateTime);
                                    // The approver's user ID, code and name are the last three
                                    // columns, matching the end of the column list.
                                    sql_Approver += "," + approver.ApprovedUser.UserID.ToString();
                                    sql_Approver += ",'" + EscapeSqlText(approver.ApprovedUser.UserCode) + "'";
                                    sql_Approver += ",'" + EscapeSqlText(approver.ApprovedUser.UserName) + "'";
                                    sql_Approver += ");";

                                    addSQL_Approver.Append(sql_Approver.Replace("\r\n", " ")).Append("\r\n");
                                }
                            }
                        }
                    }
                }

                // The order delete, renumber, insert matters: the surviving rows are compacted to
                // IDs from 100000000, and the inserts then continue from the highest one.
                // GetFormatSQLByDBType changes the builder it is given, so each builder is passed
                // to it only once.
                if (delSQL_Doc.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(delSQL_Doc));
                //执行排序脚本，不同数据库书写方式差异很大
                SortToTable("ZS_BDA_Doc_Approve");
                if (addSQL_Doc.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(addSQL_Doc));

                if (delSQL_Node.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(delSQL_Node));
                // The node table follows the same delete, renumber, insert sequence as the
                // document table.
                SortToTable("ZS_BDA_Doc_Approve_Node");
                if (addSQL_Node.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(addSQL_Node));

                if (delSQL_Approver.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(delSQL_Approver));
                // The approver table follows the same sequence, last of the three.
                SortToTable("ZS_BDA_Doc_Approver");
                if (addSQL_Approver.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(addSQL_Approver));
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a new Exception whose message puts a fixed prefix
                // before the original message.
                throw new Exception("保存统计数据到结果表时出错：" + ex.Message);
            }


            return true;
        }

        /// <summary>
        /// Returns the batch text for the current engine. For Oracle it wraps the builder's
        /// contents in an anonymous begin … end; block by changing the builder itself. Other
        /// engines get the semicolon-separated text unchanged.
        /// </summary>
        private string GetFormatSQLByDBType(StringBuilder sql)
        {
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sql.Insert(0, "begin \r\n"); //必须添加begin语句，否则多句同时执行会报错
                sql.AppendLine(" end;");    //需加结束符标识
            }

            return sql.ToString();
        }

        /// <summary>
        /// Renumbers every row's ID in the named table into a consecutive run starting at
        /// 100000000. The name is concatenated into the SQL, so callers pass fixed table names.
        /// </summary>
        private void SortToTable(string name)
        {
            string sql = "";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // Example: three rows get IDs 100000000, 100000001 and 100000002. Without ORDER
                // BY, rownum follows the order in which Oracle reads the rows, not necessarily the
                // old ID order.
                sql = @"update " + name + " set id = 100000000 + rownum  - 1 ";  //oracle自动在begin...end;里放的语句执行顺序是有问题的，需单独执行
            }
            else
            {
                // ROW_NUMBER ordered by the current id keeps the relative order and updates only
                // rows whose ID changes. Example: IDs 100000004 and 100000009 become 100000000 and
                // 100000001.
                sql = @"UPDATE x SET x.id = x.new_id " +
                      @"FROM (SELECT id, ROW_NUMBER() OVER (ORDER BY id) + 100000000 - 1 AS new_id FROM " + name + ") x " +
                      @"WHERE x.id <> x.new_id ";
            }
            // Runs as its own statement, outside the begin/end batches, between the delete and the
            // insert.
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
        }
        /// <summary>
        /// Returns a date literal to place directly in SQL, precise to the second; fractional
        /// seconds are dropped.
        /// </summary>
        private string GetDateTimeFormatSQLByDBType(DateTime t)
        {
            string ret = "";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // On Oracle the text is converted with to_date and a matching 24-hour format mask.
                ret = "to_date('" + t.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS')";
            }
            else
            {
                // On the other engine the same text is passed as a quoted string literal.
                ret = "'" + t.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            return ret;
        }

        /// <summary>
        /// Replaces the annual budget statistics, with one row per annual/company pair in
        /// statResult, keyed by annual code then company code. It uses the same delete, renumber,
        /// insert scheme as the document statistics and returns false only for a null argument.
        /// </summary>
        private bool InsertBudgetStataDataToBDATable_Annual(ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Budget_Annual>> statResult)
        {
            try
            {
                if (statResult == null)
                    return false;

                var FNVL = RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle ? "nvl" : "isnull";

                //以下拼sql脚本先删再插
                #region 以下拼sql脚本先删再插
                StringBuilder delSQL_Budget = new StringBuilder();
                StringBuilder addSQL_Budget = new StringBuilder();

                foreach (var annual in statResult.Keys)
                {
                    ConcurrentDictionary<string, ZS_BDA_Budget_Annual> comDict = statResult[annual];
                    foreach (var com in comDict.Keys)
                    {
                        // Existing rows for the pair are deleted before the new row is inserted,
                        // so each pair ends with exactly the row built here.
                        delSQL_Budget.Append($"delete from ZS_BDA_Budget_Annual where AnnualCode='{EscapeSqlText(annual)}' and ComCode='{EscapeSqlText(com)}';\r\n");

                        ZS_BDA_Budget_Annual budget = comDict[com];

                        // Values below must follow this column order, with the company columns
                        // last.
                        string sql_Budget = @"INSERT INTO ZS_BDA_Budget_Annual
(ID
,Annual_xID
,AnnualCode
,AnnualName
,TotalBudgetAmount
,TotalFrozenAmount
,TotalExecAmount
,TotalRemainAmount
,UpdateTime
,ApplyPercentage
,PayPercentage
,OvertimeAlarmCount
,PlanExecAlarmCount
,AlarmCount_CurrentMonth
,AlarmCount_CurrentAnnual
,Com_xID
,ComCode
,ComName)
VALUES (";

                        // The ID is max(id)+1 on ZS_BDA_Budget_Annual, starting at 100000000 for
                        // an empty table.
                        sql_Budget += "(select " + FNVL + "(max(id),99999999) + 1 from ZS_BDA_Budget_Annual)";
                        sql_Budget += "," + budget.Annual.AnnualID.ToString();
                        sql_Budget += ",'" + EscapeSqlText(budget.Annual.AnnualCode) + "'";
                        sql_Budget += ",'" + EscapeSqlText(budget.Annual.AnnualName) + "'";
                        sql_Budget += "," + budget.TotalBudgetAmount.ToString();
                        sql_Budget += "," + budget.TotalFrozenAmount.ToString();
                        sql_Budget += "," + budget.TotalExecAmount.ToString();
                        sql_Budget += "," + budget.TotalRemainAmount.ToString();
                        sql_Budget += "," + GetDateTimeFormatSQLByDBType(budget.UpdateTime);
                        sql_Budget += "," + budget.ApplyPercentage.ToString();
                        sql_Budget += "," + budget.PayPercentage.ToString();
                        sql_Budget += "," + budget.OvertimeAlarmCount.ToString();
                        sql_Budget += "," + budget.PlanExecAlarmCount.ToString();
                        sql_Budget += "," + budget.AlarmCount_CurrentMonth.ToString();
                        sql_Budget += "," + budget.AlarmCount_CurrentAnnual.ToString();
                        sql_Budget += "," + budget.Comporate.ComID.ToString();
                        sql_Budget += ",'" + EscapeSqlText(budget.Comporate.ComCode) + "'";
                        sql_Budget += ",'" + EscapeSqlText(budget.Comporate.ComName) + "'";

                        sql_Budget += ");";

                        addSQL_Budget.Append(sql_Budget.Replace("\r\n", " ")).AppendLine();
                    }
                }

                // Deleting, then renumbering, then inserting makes the new IDs follow a compact
                // range, as for the document tables.
                if (delSQL_Budget.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(delSQL_Budget));
                //执行排序脚本，不同数据库书写方式差异很大
                SortToTable("ZS_BDA_Budget_Annual");
                if (addSQL_Budget.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(addSQL_Budget));
                #endregion
            }
            catch (Exception ex)
            {
                // Failures are rethrown with the same message prefix used for the document
                // statistics.
                throw new Exception("保存统计数据到结果表时出错：" + ex.Message);
            }
            // Reached only when every batch ran without throwing.
            return true;
        }
    }
}
