/*
 * Backfills the ZS_EXT_DOCDATA middle table for contract approvals and re-syncs every check
 * document through the workflow service. It also declares the plain data-holder classes for
 * budget-analysis figures. AddHistoryContractData reads AD_CHECKDOC rows, looks up each contract
 * card and inserts one finished-approval record per document. CreateHistoryDocToMiddleTable hands
 * every check document ID to InsertOrUpdateDocMiddleTableData. Both actions report through a
 * HybridDictionary holding a "success" flag and, on failure, an "error" string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using VelnoNor;

using VelnoNor.Server;
using System;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using VelnoNor.Cards;
using System.Data;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Newtonsoft.Json;
using BaseHelper;
using System.Timers;
using VelnoNor.FileManipuLation;

namespace VelnoNor.Controllers
{
    public partial class BDAController : BaseApiController
    {
        /// <summary>
        /// 预算分析-历史合同数据
        /// </summary>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public HybridDictionary AddHistoryContractData()
        {
            // Prefix placed before the exception message in the "error" entry, so the caller can
            // tell which step failed.
            string info = " 生成历史合同中间表数据：";

            //返回
            HybridDictionary returnDic = new HybridDictionary();

            List<Tuple<DataRow, string>> attachmentFileList = new List<Tuple<DataRow, string>>();
            try
            {
                // Picks contract-approval check documents whose id does not yet appear as a
                // CHECKDOCID in ZS_EXT_DOCDATA. Rows inserted by an earlier run drop out of the
                // result, so calling the action again only adds the ones still missing.
                string sql_checkDoc = @" select * from AD_CHECKDOC where id not in(select CHECKDOCID from ZS_EXT_DOCDATA) and DOCTABLENAME='C_CONTRACTAPPROVAL' ";
                // Tables[0] is the single result set of the query; each of its rows is handled
                // independently in the loop below.
                DataTable dtCheckDoc = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql_checkDoc).Tables[0];
                for (int m = 0; m < dtCheckDoc.Rows.Count; m++)
                {
                    DataRow drCheckDoc = dtCheckDoc.Rows[m];
                    // The card is fetched by the check document's documentid, parsed as decimal. A
                    // blank or non-numeric value makes decimal.Parse throw, which leaves the loop
                    // and lands in the catch. Rows inserted before that point stay inserted, and
                    // the rows after it wait for the next run.
                    DataTable dtContract = RunServerFunctionObject.DBFunction.GetCardData("C_CONTRACTAPPROVAL", decimal.Parse(drCheckDoc["documentid"].ToString()));
                    // With no contract card, nothing is inserted for this check document, so the
                    // NOT IN filter will select it again on every later run.
                    if (dtContract.Rows.Count == 0) continue;
                    DataRow drContract = dtContract.Rows[0];
                    // One record per check document, describing an approval that is already
                    // complete, filled from the contract card and the check document row.
                    PanSchema.DomainObject.ZS_EXT_DOCDATA docdata = new PanSchema.DomainObject.ZS_EXT_DOCDATA();
                    // Apply and pay amounts start at zero, and the budget, attachment, check-info
                    // and content lists are set to empty strings rather than left unset.
                    docdata.ApplyAmount = 0;
                    // The *_xID columns must hold numeric text. A DBNull value turns into ""
                    // through ToString, and parsing "" throws FormatException, which aborts the
                    // whole batch through the catch.
                    docdata.ApplyOrgID = decimal.Parse(drContract["ContractDepartCode_xID"].ToString());
                    docdata.ApplyOrgName = drContract["ContractDepart"].ToString();
                    docdata.ApplyUserID = decimal.Parse(drContract["CreateCode_xID"].ToString());
                    docdata.ApplyUserName = drContract["CreateMan"].ToString();
                    docdata.AttachIDList = "";
                    docdata.AttachNameList = "";
                    docdata.BillCode = drContract["billcode"].ToString();
                    docdata.BudgetCode = "";
                    docdata.BudgetID = "";
                    docdata.BudgetOrgID = "";
                    docdata.Cause = drContract["ContractName"].ToString();
                    // CheckDocID ties the record to its AD_CHECKDOC row; the NOT IN subquery above
                    // tests this column to skip documents already backfilled.
                    docdata.CheckDocID = decimal.Parse(drCheckDoc["id"].ToString());
                    docdata.CheckInfoSuggestList = "";
                    docdata.CheckInfoUserIDList = "";
                    docdata.CheckInfoUserNameList = "";
                    // Marked as checked and submitted, sitting on the End node "结束". The next-node
                    // fields are empty and NextNodeID is -1 because no later step exists.
                    docdata.CheckState = "Y";
                    docdata.CurrentNodeName = "结束";
                    docdata.CurrentNodeType = "End";
                    docdata.DocContentList = "";
                    docdata.DocID = decimal.Parse(drCheckDoc["documentid"].ToString());
                    docdata.ErrorMessage = "";
                    docdata.IsAppointCheckUser = "N";
                    docdata.IsReturnedStart = "N";
                    docdata.IsSubmit = "Y";
                    // Stamped with the moment of this backfill, not the time the contract was
                    // actually approved.
                    docdata.LastOperDate = DateTime.Now;
                    docdata.NextNodeCheckUserIDList = "";
                    docdata.NextNodeCheckUserNameList = "";
                    docdata.NextNodeID = -1;
                    docdata.NextNodeName = "";
                    docdata.NextNodeType = "";
                    docdata.Notes = "";
                    docdata.PayAmount = 0;
                    // Each record is inserted on its own inside the loop, so a failure on a later
                    // row leaves earlier inserts in place.
                    RunServerFunctionObject.DBFunction.Insert(docdata);
                }
                // Reached only when every selected row was processed without an exception.
                returnDic.Add("success", true);

            }
            catch (Exception ex)
            {
                // Any exception from the query, a parse or an insert ends up here; the message is
                // prefixed with the info text.
                returnDic.Add("success", false);
                returnDic.Add("error", info + ex.Message);
            }


            // The dictionary always holds "success" and holds "error" only on failure, so callers
            // should test "success" first.
            return returnDic;

        }



        /// <summary>
        /// 将文档插入到中间表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary CreateHistoryDocToMiddleTable()
        {
            // Unlike AddHistoryContractData, this action has no try/catch, so an exception from
            // the query or the cast propagates out of the action instead of being reported in
            // retv.
            HybridDictionary retv = new HybridDictionary();
            string errinfo = "";
            // No filter is applied: every AD_CHECKDOC row, of any document table, is re-sent to
            // the workflow service on each call.
            string sqlCheckDoc = @" select * from AD_CHECKDOC  ";
            DataSet dsAdCheckDoc = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlCheckDoc);
            for (int i = 0; i < dsAdCheckDoc.Tables[0].Rows.Count; i++)
            {
                string sCheckDocID = dsAdCheckDoc.Tables[0].Rows[i]["id"].ToString();
                // RunServerFunctionObject is cast through object to RunServerFunctionClass to
                // reach workFlowService. If the instance is of another type, the cast throws
                // InvalidCastException.
                string docErr;
                ((VelnoNor.Service.RunServerFunctionClass)(object)RunServerFunctionObject).workFlowService.InsertOrUpdateDocMiddleTableData(RunServerFunctionObject.UserSession, sCheckDocID, out docErr);
                // Per-document messages are joined with no separator. A null docErr adds nothing,
                // because concatenating null onto a string leaves it unchanged.
                errinfo += docErr;
            }

            // Success means every document call left its error text empty; one non-empty message
            // turns the whole result into a failure.
            if (errinfo == "")
                retv.Add("success", true);
            else
            {
                // On failure the concatenated text of all failing documents is returned together,
                // in AD_CHECKDOC row order.
                retv.Add("success", false);
                retv.Add("error", errinfo);
            }
            return retv;
        }
    }

    /// <summary>
    /// ID/code/name triple used as a reference inside the aggregate classes below; Comporate, Node,
    /// User, FCostsItem, FCostsItemL, FinanceAccount and Area share the same shape.
    /// </summary>
    class Annual
    {
        public decimal AnnualID { get; set; }
        public string AnnualCode { get; set; }
        public string AnnualName { get; set; }
    }

    class Comporate
    {
        public decimal ComID { get; set; }
        public string ComCode { get; set; }
        public string ComName { get; set; }
    }

    /// <summary>
    /// Approval aggregate identified by Annual, Comporate and DocType. Monthly figures sit in
    /// twelve fixed properties, M01 to M12, rather than an array, so code that fills it must pick
    /// the property by month number.
    /// </summary>
    class ZS_BDA_Doc_Approve
    {
        public Annual Annual { get; set; }
        public Comporate Comporate { get; set; }
        public DateTime UpdateTime { get; set; }
        public string DocType { get; set; }
        /// <summary>
        /// The average, minimum, maximum and total values are plain auto-properties. Nothing in
        /// this class keeps them consistent with one another; each holds whatever is assigned.
        /// </summary>
        public Double ApproveTime_Avg { get; set; }
        public Double ApproveTime_Min { get; set; }
        public Double ApproveTime_Max { get; set; }
        public int ApprovalTimesTotal { get; set; }
        public Double ApprovalTimes_Avg { get; set; }
        public decimal M01_ApplyAmount { get; set; }
        public decimal M02_ApplyAmount { get; set; }
        public decimal M03_ApplyAmount { get; set; }
        public decimal M04_ApplyAmount { get; set; }
        public decimal M05_ApplyAmount { get; set; }
        public decimal M06_ApplyAmount { get; set; }
        public decimal M07_ApplyAmount { get; set; }
        public decimal M08_ApplyAmount { get; set; }
        public decimal M09_ApplyAmount { get; set; }
        public decimal M10_ApplyAmount { get; set; }
        public decimal M11_ApplyAmount { get; set; }
        public decimal M12_ApplyAmount { get; set; }
        public decimal M01_PayAmount { get; set; }
        public decimal M02_PayAmount { get; set; }
        public decimal M03_PayAmount { get; set; }
        public decimal M04_PayAmount { get; set; }
        public decimal M05_PayAmount { get; set; }
        public decimal M06_PayAmount { get; set; }
        public decimal M07_PayAmount { get; set; }
        public decimal M08_PayAmount { get; set; }
        public decimal M09_PayAmount { get; set; }
        public decimal M10_PayAmount { get; set; }
        public decimal M11_PayAmount { get; set; }
        public decimal M12_PayAmount { get; set; }
        public decimal AccumulateApplyAmount { get; set; }
        public decimal AccumulatePayAmount { get; set; }
        public int M01_DocNumber { get; set; }
        public int M02_DocNumber { get; set; }
        public int M03_DocNumber { get; set; }
        public int M04_DocNumber { get; set; }
        public int M05_DocNumber { get; set; }
        public int M06_DocNumber { get; set; }
        public int M07_DocNumber { get; set; }
        public int M08_DocNumber { get; set; }
        public int M09_DocNumber { get; set; }
        public int M10_DocNumber { get; set; }
        public int M11_DocNumber { get; set; }
        public int M12_DocNumber { get; set; }
        public int M01_ApprovedDocNumber { get; set; }
        public int M02_ApprovedDocNumber { get; set; }
        public int M03_ApprovedDocNumber { get; set; }
        public int M04_ApprovedDocNumber { get; set; }
        public int M05_ApprovedDocNumber { get; set; }
        public int M06_ApprovedDocNumber { get; set; }
        public int M07_ApprovedDocNumber { get; set; }
        public int M08_ApprovedDocNumber { get; set; }
        public int M09_ApprovedDocNumber { get; set; }
        public int M10_ApprovedDocNumber { get; set; }
        public int M11_ApprovedDocNumber { get; set; }
        public int M12_ApprovedDocNumber { get; set; }
        /// <summary>
        /// The Accumulate* properties are stored values too, not sums computed from the twelve
        /// monthly fields.
        /// </summary>
        public int AccumulateDocNumber { get; set; }
        public int AccumulateApprovedDocNumber { get; set; }
        public int BlockedDocNumber { get; set; }
        public int WarnedDocNumber { get; set; }
        public string Category { get; set; }
        public double ApproveTimeTotal { get; set; }

        /// <summary>
        /// Starts as an empty dictionary so Nodes can be added to without a null check. The setter
        /// can replace it, including with null. ConcurrentDictionary allows adds from several
        /// threads at once.
        /// </summary>
        private ConcurrentDictionary<decimal, ZS_BDA_Doc_Approve_Node> _nodes =
                new ConcurrentDictionary<decimal, ZS_BDA_Doc_Approve_Node>();
        public ConcurrentDictionary<decimal, ZS_BDA_Doc_Approve_Node> Nodes
        {
            get
            {
                return _nodes;
            }
            set
            {
                _nodes = value;
            }
        }
    }

    class Node
    {
        public decimal NodeID { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }
    }

    class User
    {
        public decimal UserID { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
    }


    /// <summary>
    /// Per-node level under ZS_BDA_Doc_Approve, with the same Annual, Comporate and DocType keys
    /// plus a Node and send-back, revocation, approval and overtime counters.
    /// </summary>
    class ZS_BDA_Doc_Approve_Node
    {
        public Annual Annual { get; set; }
        public Comporate Comporate { get; set; }
        public string DocType { get; set; }
        public Node Node { get; set; }
        public Double ApprovedTime_Avg { get; set; }
        public Double ApprovedTimeTotal { get; set; }
        public int SendBackTimes { get; set; }
        public int RevocationTimes { get; set; }
        public int ApprovedTimes { get; set; }
        public int OverTimeTimes { get; set; }
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// Approvers is pre-created empty the same way as Nodes, is keyed by decimal, and can also
        /// be replaced through its setter.
        /// </summary>
        private ConcurrentDictionary<decimal, ZS_BDA_Doc_Approve_Approver> _approvers =
                new ConcurrentDictionary<decimal, ZS_BDA_Doc_Approve_Approver>();
        public ConcurrentDictionary<decimal, ZS_BDA_Doc_Approve_Approver> Approvers
        {
            get
            {
                return _approvers;
            }
            set
            {
                _approvers = value;
            }
        }
    }

    /// <summary>
    /// Lowest level of the approval tree: one approver on one node, carrying the same counters as
    /// the node level.
    /// </summary>
    class ZS_BDA_Doc_Approve_Approver
    {
        public Annual Annual { get; set; }
        public Comporate Comporate { get; set; }
        public string DocType { get; set; }
        public Node Node { get; set; }
        public User ApprovedUser { get; set; }
        public Double ApprovedTime_Avg { get; set; }
        public Double ApprovedTimeTotal { get; set; }
        public int SendBackTimes { get; set; }
        public int RevocationTimes { get; set; }
        public int ApprovedTimes { get; set; }
        public int OverTimeTimes { get; set; }
        public DateTime UpdateTime { get; set; }
    }
    class FCostsItem
    {
        public decimal FCostsItemID { get; set; }
        public string FCostsItemCode { get; set; }
        public string FCostsItemName { get; set; }
    }
    class FCostsItemL
    {
        public decimal FCostsItemLID { get; set; }
        public string FCostsItemLCode { get; set; }
        public string FCostsItemLName { get; set; }
    }
    class FinanceAccount
    {
        public decimal FinanceAccountID { get; set; }
        public string FinanceAccountCode { get; set; }
        public string FinanceAccountName { get; set; }
    }

    /// <summary>
    /// Budget aggregate for one FCostsItemL under an FCostsItem, with twelve monthly plan, apply
    /// and pay amounts plus accumulated totals.
    /// </summary>
    class ZS_BDA_Budget_FCostsItemL
    {
        public Annual Annual { get; set; }
        public Comporate Comporate { get; set; }
        public FCostsItem FCostsItem { get; set; }
        public FCostsItemL FCostsItemL { get; set; }
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// Budget, frozen, used and remaining amounts are stored independently; no setter derives
        /// one from another.
        /// </summary>
        public decimal BudgetAmount { get; set; }
        public decimal FrozenRemain { get; set; }
        public decimal IsUsedRemain { get; set; }
        public decimal FrozenAmount { get; set; }
        public decimal IsUsedAmount { get; set; }
        public decimal M01_PlanAmount { get; set; }
        public decimal M02_PlanAmount { get; set; }
        public decimal M03_PlanAmount { get; set; }
        public decimal M04_PlanAmount { get; set; }
        public decimal M05_PlanAmount { get; set; }
        public decimal M06_PlanAmount { get; set; }
        public decimal M07_PlanAmount { get; set; }
        public decimal M08_PlanAmount { get; set; }
        public decimal M09_PlanAmount { get; set; }
        public decimal M10_PlanAmount { get; set; }
        public decimal M11_PlanAmount { get; set; }
        public decimal M12_PlanAmount { get; set; }
        public decimal AccumulatePlanAmount { get; set; }
        public decimal M01_ApplyAmount { get; set; }
        public decimal M02_ApplyAmount { get; set; }
        public decimal M03_ApplyAmount { get; set; }
        public decimal M04_ApplyAmount { get; set; }
        public decimal M05_ApplyAmount { get; set; }
        public decimal M06_ApplyAmount { get; set; }
        public decimal M07_ApplyAmount { get; set; }
        public decimal M08_ApplyAmount { get; set; }
        public decimal M09_ApplyAmount { get; set; }
        public decimal M10_ApplyAmount { get; set; }
        public decimal M11_ApplyAmount { get; set; }
        public decimal M12_ApplyAmount { get; set; }
        public decimal M01_PayAmount { get; set; }
        public decimal M02_PayAmount { get; set; }
        public decimal M03_PayAmount { get; set; }
        public decimal M04_PayAmount { get; set; }
        public decimal M05_PayAmount { get; set; }
        public decimal M06_PayAmount { get; set; }
        public decimal M07_PayAmount { get; set; }
        public decimal M08_PayAmount { get; set; }
        public decimal M09_PayAmount { get; set; }
        public decimal M10_PayAmount { get; set; }
        public decimal M11_PayAmount { get; set; }
        public decimal M12_PayAmount { get; set; }
        public decimal AccumulateApplyAmount { get; set; }
        public decimal AccumulatePayAmount { get; set; }

        /// <summary>
        /// Unlike the decimal-keyed dictionaries above, finance accounts are keyed by string. The
        /// dictionary starts empty and can be replaced through the setter.
        /// </summary>
        private ConcurrentDictionary<string, ZS_BDA_Budget_FinanceAccount> _financeAccounts =
                new ConcurrentDictionary<string, ZS_BDA_Budget_FinanceAccount>();
        public ConcurrentDictionary<string, ZS_BDA_Budget_FinanceAccount> FinanceAccounts
        {
            get
            {
                return _financeAccounts;
            }
            set
            {
                _financeAccounts = value;
            }
        }
    }

    /// <summary>
    /// Year-level totals for one Annual and Comporate, with usage percentages and alarm counts.
    /// </summary>
    class ZS_BDA_Budget_Annual
    {
        public Annual Annual { get; set; }
        public Comporate Comporate { get; set; }
        public decimal TotalBudgetAmount { get; set; }
        public decimal TotalFrozenAmount { get; set; }
        public decimal TotalExecAmount { get; set; }
        public decimal TotalRemainAmount { get; set; }
        public DateTime UpdateTime { get; set; }
        /// <summary>
        /// Percentages are decimals whose scale, fraction or per-hundred, is not fixed by this
        /// class.
        /// </summary>
        public decimal ApplyPercentage { get; set; }
        public decimal PayPercentage { get; set; }
        public int OvertimeAlarmCount { get; set; }
        public int PlanExecAlarmCount { get; set; }
        public int AlarmCount_CurrentMonth { get; set; }
        public int AlarmCount_CurrentAnnual { get; set; }
    }

    /// <summary>
    /// Budget totals for one FinanceAccount within an FCostsItem and FCostsItemL, mirroring the
    /// totals and percentages of ZS_BDA_Budget_Annual.
    /// </summary>
    class ZS_BDA_Budget_FinanceAccount
    {
        public Annual Annual { get; set; }
        public Comporate Comporate { get; set; }
        public FCostsItem FCostsItem { get; set; }
        public FCostsItemL FCostsItemL { get; set; }
        public FinanceAccount FinanceAccount { get; set; }
        public decimal TotalBudgetAmount { get; set; }
        public decimal TotalFrozenAmount { get; set; }
        public decimal TotalExecAmount { get; set; }
        public decimal TotalRemainAmount { get; set; }
        public DateTime UpdateTime { get; set; }
        public decimal ApplyPercentage { get; set; }
        public decimal PayPercentage { get; set; }
    }
    /// <summary>
    /// Generic ID/code/name place reference, reused for every geographic level in ZS_BDA_Travel.
    /// </summary>
    class Area
    {
        public decimal ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// The same Area type fills four levels: area, province, city and county. TripsNumber is an int
    /// count alongside them.
    /// </summary>
    class ZS_BDA_Travel
    {
        public Annual Annual { get; set; }
        public Comporate Comporate { get; set; }
        public Area Area { get; set; }
        public Area Province { get; set; }
        public Area City { get; set; }
        public Area County { get; set; }
        public int TripsNumber { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
