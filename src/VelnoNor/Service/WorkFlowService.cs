/*
 * Moves documents through approval workflows stored in the AD_* tables. It creates a check
 * document at a workflow's Start node, advances it along condition edges, rejects it or fetches it
 * back, and works out which users may act at each node. Public entry points wrap the private
 * DriveWorkFlow and the reject and fetch routines in a DAO transaction through ExecTx, and most
 * moves end with InsertOrUpdateDocMiddleTableData refreshing a one-row summary in ZS_EXT_DOCDATA.
 * The position lives in ad_checkdoc.nextnode_xid, the history in ad_checkinfo rows whose IsUsing
 * flag is cleared on rollback, and pending approvers in ad_checkuser rows. Node columns name
 * server procedures and expressions that run around each move, and workflow events can prepend
 * more; SQL text branches between Oracle and top-1 style dialects.
 */
#region

using PanServerExternalFunction;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Xml;
using SelvaNo;
using SelvaNo.Base;
using VelnoNor.CA;
using VelnoNor.Core;
using VelnoNor.DAL;
using PanSchema.DomainObject;
using VelnoNor.Utils;
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using PanSchemaSimpleExpression;
using Spring.Data.Common;
using Spring.Objects.Factory;
using Spring.Transaction;
using Spring.Transaction.Support;

#endregion

namespace VelnoNor.Service
{
    public class WorkFlowService : IWorkFlowService
    {
        /// <summary>
        /// Format used for ApprovedTime in CreateCheckInfo. CreateWorkFlow writes LastCheckTime and
        /// DocCreateTime with its own dash-separated format instead.
        /// </summary>
        private const string DateFormat = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// Resolved from ParamUtil on first use and then reused. Every dialect branch in this class
        /// reads ServiceDBType from it: rownum/sysdate/substr/for update for Oracle, top
        /// 1/getdate()/substring/lock hints otherwise.
        /// </summary>
        private IDbDialect _DBDialect = null;
        private IDbDialect DBDialect
        {
            get
            {
                if (_DBDialect == null)
                {
                    _DBDialect = ParamUtil.getDbDialect();
                }
                return _DBDialect;
            }
        }


        private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger("WorkFlowServiceImpl");

        /// <summary>
        /// Isolation level passed to ExecTx by SubmitWorkFlow, DriveWorkFlow, FetchWorkFlow and
        /// DriveWorkFlowByExternal. It stays Unspecified until configured. RejectWorkFlow calls the
        /// overload without a level.
        /// </summary>
        private IsolationLevel _DriveWorkFlowTransIsolationLevel = IsolationLevel.Unspecified;
        /// <summary>
        /// Set as text, for example from object configuration. The name goes through Enum.Parse, so
        /// 'ReadCommitted' becomes IsolationLevel.ReadCommitted and an unknown name throws
        /// ArgumentException. An empty string leaves the current level unchanged.
        /// </summary>
        public string DriveWorkFlowTransIsolationLevel
        {
            get { return _DriveWorkFlowTransIsolationLevel.ToString(); }
            set
            {
                if (value != "")
                {
                    _DriveWorkFlowTransIsolationLevel = (IsolationLevel)Enum.Parse(typeof(IsolationLevel), value);
                }
            }
        }

        private IDomainDao domainDao;

        /// <summary>
        /// Fetched by name from the Spring application context on first access and cached in the
        /// backing field. The 'as' cast yields null when the registered object is of another type,
        /// and then the first call through this property throws NullReferenceException.
        /// </summary>
        private IDomainDao _domainDao
        {
            get
            {
                if (domainDao == null)
                {
                    domainDao = ((IObjectFactory)ServiceObjectFactory.ApplicationContext).GetObject("DomainDao") as IDomainDao;
                }
                return domainDao;
            }
        }


        private IMetaServiceStub metaService;

        /// <summary>
        /// Same lazy lookup as the DAO, for the metadata stub. That stub does single-record Select,
        /// GetCardData, CreateSingle, UpdateSingle and expression evaluation in this class.
        /// </summary>
        private IMetaServiceStub _metaService
        {
            get
            {
                if (metaService == null)
                {
                    metaService = ((IObjectFactory)ServiceObjectFactory.ApplicationContext).GetObject("MetaServiceStub") as IMetaServiceStub;
                }
                return metaService;
            }
        }

        private IPanServiceStub panServiceStub;

        /// <summary>
        /// Lazily resolved stub whose RunServerFunction executes the named node procedures in
        /// RunDriveWorkFlowDBProcedure.
        /// </summary>
        private IPanServiceStub _panServiceStub
        {
            get
            {
                if (panServiceStub == null)
                {
                    panServiceStub = ((IObjectFactory)ServiceObjectFactory.ApplicationContext).GetObject("PanServiceStub") as IPanServiceStub;
                }
                return panServiceStub;
            }
        }

        #region WorkFlow

        #region PublicMethod

        /// <summary>
        /// Hands the delegate and session to the DAO's exec_tx and returns whatever that returns.
        /// Every public mutating entry point below goes through one of these two overloads, so
        /// nested calls made inside the delegate, including recursive drives, run within one outer
        /// call.
        /// </summary>
        public object ExecTx(PanSession panSession, TransactionDelegate txDelegate)
        {
            return _domainDao.exec_tx(panSession, txDelegate);
        }

        /// <summary>
        /// Same as the overload above, with an explicit isolation level forwarded to exec_tx.
        /// </summary>
        public object ExecTx(PanSession panSession, TransactionDelegate txDelegate, IsolationLevel isolationLevel)
        {
            return _domainDao.exec_tx(panSession, txDelegate, isolationLevel);
        }

        /// <summary>
        /// 按制单人所属部门查找流程并创建流转单据，需要时直接提交
        /// </summary>
        public string CreateWorkFlow(PanSession panSession, string userID, string docType, string documentID, bool IsSubmit)
        {
            // Finds the workflow by the creator's organization, walking up the organization tree
            // until one matches. It then creates the check document at that workflow's Start node
            // and, if requested, submits it in its own transaction. The summary row is written
            // only after that, and a failure to write it is raised as an exception carrying the
            // collected messages.
            string workFlowID = GetWorkFlowByUserID(panSession, userID, docType);
            string checkDocID = CreateWorkFlow(panSession, userID, docType, documentID, workFlowID, "");
            if (IsSubmit)
            {
                SubmitWorkFlow(panSession, userID, checkDocID, "");
            }
            string errorMsg = "";
            if (!InsertOrUpdateDocMiddleTableData(panSession, checkDocID, out errorMsg))
                throw new Exception(errorMsg);
            return checkDocID;
        }

        public void SubmitWorkFlow(PanSession panSession, string userID, string checkDocID, string AssignUsers)
        {
            // A submit is an ordinary drive from the Start node. DriveWorkFlow sees NodeType
            // 'Start', runs the start node's procedure and records an unapproved history row, then
            // follows the edges. AssignUsers, when non-empty, is a comma-separated list of user
            // IDs that replaces the computed approvers of the next node.
            CheckInfoData checkInfoData = new CheckInfoData();
            checkInfoData.operatorType = default(OperatorType);
            checkInfoData.AssignUsers = AssignUsers;
            checkInfoData.CheckResult = "同意";
            // One transaction covers the whole drive. That includes the recursive drives
            // DriveWorkFlow may start for auto nodes, second approvals, the creator's own step and
            // a finished sub-workflow resuming its parent.
            ExecTx(panSession, new TransactionDelegate(status =>
            {
                DriveWorkFlow(panSession, userID, checkDocID, checkInfoData, false);
                return true;
            }), _DriveWorkFlowTransIsolationLevel);
        }

        public void DriveWorkFlow(PanSession panSession, string userID, string checkDocID, CheckInfoData checkInfoData)
        {
            // Public single-step approval as the given user. checkInfoData carries the result
            // text, CA XML, check type, optional AssignUsers and optional TargetNodeID, which
            // DriveWorkFlow reads.
            ExecTx(panSession, new TransactionDelegate(status =>
            {
                DriveWorkFlow(panSession, userID, checkDocID, checkInfoData, false);
                return true;
            }), _DriveWorkFlowTransIsolationLevel);
        }

        public void FetchWorkFlow(PanSession panSession, string checkDocID)
        {
            // Fetch and summary refresh share one transaction. A false result from the refresh
            // becomes an exception inside the delegate, so it propagates out of exec_tx like any
            // other failure.
            ExecTx(panSession, new TransactionDelegate(status =>
            {
                FetchWorkFlowDocument(panSession, checkDocID);
                string errorMsg = "";
                if (!InsertOrUpdateDocMiddleTableData(panSession, checkDocID, out errorMsg))
                    throw new Exception(errorMsg);
                return true;
            }), _DriveWorkFlowTransIsolationLevel);
        }

        public void RejectWorkFlow(PanSession panSession, string checkDocID, string CheckInfo, string BackNodeID, CheckType checkType = CheckType.Normal)
        {
            // BackNodeID may be empty, letting RejectWorkFlowDocument choose the target. It is
            // reassigned to the node actually returned to, but only inside this method. No
            // isolation level is passed here, unlike the other entry points.
            ExecTx(panSession, new TransactionDelegate(status =>
            {
                BackNodeID = RejectWorkFlowDocument(panSession, checkDocID, CheckInfo, checkType, BackNodeID);
                string errorMsg = "";
                if (!InsertOrUpdateDocMiddleTableData(panSession, checkDocID, out errorMsg))
                    throw new Exception(errorMsg);
                return true;
            }));
        }

        public void DriveWorkFlowByExternal(PanSession panSession, string userID, string checkDocID, string checkResult, CheckType checkType, string CA)
        {
            // The external flag makes DriveWorkFlow refuse nodes that have a processvoucher and
            // skip the node's ISNEEDCA requirement. A WAP check type still forces a CA signature
            // check on the supplied CA XML.
            CheckInfoData checkInfoData = new CheckInfoData();
            checkInfoData.CheckResult = checkResult;
            checkInfoData.CA = CA;
            checkInfoData.CheckType = checkType;
            ExecTx(panSession, new TransactionDelegate(status =>
            {
                DriveWorkFlow(panSession, userID, checkDocID, checkInfoData, true);
                return true;
            }), _DriveWorkFlowTransIsolationLevel);
        }

        /// <summary>
        /// 单据流转时，更新业务单据中间表信息，当发生错误时返回提示信息
        /// </summary>
        /// <returns></returns>
        public bool InsertOrUpdateDocMiddleTableData(PanSession panSession, string checkDocId, out string errMsg)
        {
            // errMsg is assigned on every path. A false result means some step failed, but when
            // only lookups failed the summary row is still saved, with those messages in
            // ErrorMessage.
            errMsg = "";
            try
            {
                //检查参数
                if (string.IsNullOrWhiteSpace(checkDocId))
                {
                    errMsg = "单据流转时生成单据中间表信息失败：无效的 CheckDocID ";
                    LogHelper.TextLogger.WriteLog("SaveDocDataToMiddleTable", errMsg);
                    return false;
                }

                //通过CheckDocID查询出单据信息
                decimal docId = decimal.Parse(checkDocId);
                // The ID must parse as a decimal. A non-numeric value throws FormatException,
                // which the outer catch turns into a false result with the message.
                var checkDoc = (AD_CHECKDOC)_metaService.Select(panSession, "AD_CheckDoc", docId);
                if (checkDoc == null)
                {
                    errMsg = "单据流转时生成单据中间表信息失败：无效的 CheckDocID " + checkDocId;
                    LogHelper.TextLogger.WriteLog("SaveDocDataToMiddleTable", errMsg);
                    return false;
                }

                //创建一个信息列表保存处理过程中发生的错误用于返回
                List<string> opErrInfo = new List<string>();

                ZS_EXT_DOCDATA ddd;

                bool docDataExist = false;
                decimal docDataRecordID = decimal.MinusOne;
                // One summary row per check document is expected. With exactly one existing row,
                // it is loaded and later updated. With several, all are deleted, docDataExist
                // stays false so a fresh row is inserted, and a note is added to the error list.
                var dtDocDataExist = _metaService.GetCardData(panSession, "ZS_EXT_DOCDATA", "ZS_EXT_DOCDATA.CheckDocID=" + checkDoc.ID.ToString());
                if (dtDocDataExist != null && dtDocDataExist.Rows.Count > 0)
                {
                    if (dtDocDataExist.Rows.Count > 1)
                    {
                        //批量更新，导致已存在多条记录时，先删除后再次添加
                        _domainDao.exec_sql(panSession, "delete from ZS_EXT_DOCDATA where CheckDocID=" + checkDoc.ID.ToString());
                        opErrInfo.Add("插入或更新前已存在多条单据中间表数据，已清除并重新生成");
                    }
                    else
                    {
                        docDataRecordID = Convert.ToDecimal(dtDocDataExist.Rows[0]["ID"]);
                        docDataExist = true;
                    }
                }
                if (docDataExist)
                    ddd = (ZS_EXT_DOCDATA)_metaService.Select(panSession, "ZS_EXT_DOCDATA", docDataRecordID);
                else
                    ddd = new ZS_EXT_DOCDATA();

                //填写checkdocID信息
                ddd.CheckDocID = checkDoc.ID;
                // DocID is the business record ID. The attachment and budget lookups below use it
                // together with the check document's table name.
                ddd.DocID = checkDoc.DocumentID;

                //信息赋值--制单人信息
                if (panSession.UserID == checkDoc.CreateByUserName_xID.ToString())
                {
                    //制单人为当前用户时
                    ddd.ApplyUserID = decimal.Parse(panSession.UserID);
                    ddd.ApplyUserName = panSession.UserName;
                    var org = (D_ORGANIZATION)_metaService.Select(panSession, "D_Organization", decimal.Parse(panSession.OrgId));
                    if (org != null)
                    {
                        ddd.ApplyOrgID = org.ID;
                        ddd.ApplyOrgName = org.Name;
                    }
                    else
                    {
                        ddd.ApplyOrgID = decimal.MinusOne;
                        ddd.ApplyOrgName = "";
                    }
                }
                // Fallback to the creator stored on the check document. An unknown user leaves -1
                // and an empty name and adds an error entry. CreateByUserName_xID.Value requires
                // the creator column to be set.
                if (string.IsNullOrWhiteSpace(ddd.ApplyUserID.ToString()) || string.IsNullOrWhiteSpace(ddd.ApplyUserName.ToString()))
                {
                    //制单人信息赋值为空时，通过checkdoc信息直接取设置为制单人
                    var dUser = (D_USER)_metaService.Select(panSession, "D_User", checkDoc.CreateByUserName_xID.Value);
                    if (dUser != null)
                    {
                        ddd.ApplyUserID = dUser.ID;
                        ddd.ApplyUserName = dUser.Name;
                    }
                    else
                    {
                        ddd.ApplyUserID = decimal.MinusOne;
                        ddd.ApplyUserName = "";
                        opErrInfo.Add("未查询到制单人信息：" + checkDoc.CreateByUserName_xID.ToString());
                    }
                }

                //信息赋值--当前节点信息
                var curNode = (AD_NODE)_metaService.Select(panSession, "AD_Node", checkDoc.NextNode_xID.Value);
                if (curNode != null)
                {
                    ddd.CurrentNodeName = curNode.NodeName;
                    ddd.CurrentNodeType = curNode.NodeType;
                }
                else
                {
                    ddd.CurrentNodeName = "";
                    ddd.CurrentNodeType = "";
                    opErrInfo.Add("未查询到当前审批节点信息：" + checkDoc.NextNode_xID.Value.ToString());
                }

                //信息赋值--当前已经审批通过的审批人信息
                var checkInfoDt = _metaService.GetCardData(panSession, "AD_CheckInfo", "AD_CheckInfo.SheetPointer_xID=" + docId.ToString());
                if (checkInfoDt != null)
                {
                    //遍历所有审批过的审批信息，生成对应保存的数据
                    List<string> checkInfoUserIDList = new List<string>();
                    List<string> checkInfoUserNameList = new List<string>();
                    List<string> checkInfoSuggestList = new List<string>();
                    foreach (DataRow dr in checkInfoDt.Rows)
                    {
                        decimal approvedUserID = Convert.ToDecimal(dr["APPROVEDUSER_XID"]);
                        var approvedUser = (D_USER)_metaService.Select(panSession, "D_User", approvedUserID);
                        if (approvedUser != null)
                        {
                            checkInfoUserIDList.Add(approvedUser.ID.ToString());
                            checkInfoUserNameList.Add(approvedUser.Name.ToString());
                            checkInfoSuggestList.Add("[" + dr["APPROVEDTITLE"].ToString() + "]" + approvedUser.Name.ToString() + ":" + dr["CHECKRESULT"].ToString());
                        }
                        else
                        {
                            checkInfoUserIDList.Add(approvedUserID.ToString());
                            checkInfoUserNameList.Add(approvedUserID.ToString());
                            checkInfoSuggestList.Add("[" + dr["APPROVEDTITLE"].ToString() + "]" + approvedUserID.ToString() + ":" + dr["CHECKRESULT"].ToString());
                        }

                    }
                    ddd.CheckInfoSuggestList = string.Join("|", checkInfoSuggestList.ToArray());
                    ddd.CheckInfoUserIDList = string.Join("|", checkInfoUserIDList.ToArray());
                    ddd.CheckInfoUserNameList = string.Join("|", checkInfoUserNameList.ToArray());
                }
                else
                {
                    ddd.CheckInfoSuggestList = "";
                    ddd.CheckInfoUserIDList = "";
                    ddd.CheckInfoUserNameList = "";
                }

                //信息赋值--下一节点信息
                AD_NODE nextNode = null;
                //单据未结束时，获取下一节点信息
                var nextNodeApprover = GetNextNodeAndApprover(panSession, checkDoc.DocType, checkDoc.ID.ToString(), checkDoc.NextNode_xID.Value.ToString(), out nextNode);
                if (nextNode != null)
                {
                    ddd.NextNodeID = nextNode.ID;
                    ddd.NextNodeName = nextNode.NodeName;
                    ddd.NextNodeType = nextNode.NodeType;
                    ddd.NextNodeCheckUserIDList = nextNodeApprover.Item1;
                    ddd.NextNodeCheckUserNameList = nextNodeApprover.Item2;
                    // IsAssign is copied from the predicted node, and a null value is stored as
                    // 'N'.
                    ddd.IsAppointCheckUser = nextNode.IsAssign == null ? ("N") : (nextNode.IsAssign);
                }
                else
                {
                    ddd.NextNodeID = decimal.MinusOne;
                    ddd.NextNodeName = "";
                    ddd.NextNodeType = "";
                    ddd.NextNodeCheckUserIDList = "";
                    ddd.NextNodeCheckUserNameList = "";
                    ddd.IsAppointCheckUser = "N";
                }

                //是否送审
                ddd.IsSubmit = GetIsSubmit(panSession, checkDoc.ID.ToString()) ? "Y" : "N";
                //是否退回到开始节点
                ddd.IsReturnedStart = GetIsReturnedStart(panSession, checkDoc.ID.ToString()) ? "Y" : "N";
                //审批状态
                ddd.CheckState = GetCheckState(panSession, checkDoc.ID.ToString()) ? "Y" : "N";

                //附件编号列表
                var attacherDt = _domainDao.selectSqlExternal(panSession, "select * from Attacher where  SYSTEMUPLOAD='N' and DISCARD='N' and CARDNAME='" + checkDoc.DocTableName + "' and RECORDID=" + checkDoc.DocumentID.ToString()).Tables[0];
                if (attacherDt != null)
                {
                    List<string> attacherIDList = new List<string>();
                    List<string> attacherNameList = new List<string>();
                    foreach (DataRow dr in attacherDt.Rows)
                    {
                        attacherIDList.Add(dr["ID"].ToString());
                        attacherNameList.Add(dr["DOCName"].ToString());
                    }
                    ddd.AttachIDList = string.Join("|", attacherIDList.ToArray());
                    ddd.AttachNameList = string.Join("|", attacherNameList.ToArray());
                }
                else
                {
                    ddd.AttachIDList = "";
                    ddd.AttachNameList = "";
                }

                //根据单据字段信息对照表，检索当前单据字段信息
                var docAndDataFieldsContrast = _domainDao.selectSqlExternal(panSession, "select * from ZS_EXT_DOC_FCONTRAST where DOCTYPE='" + checkDoc.DocType + "'").Tables[0];
                if (docAndDataFieldsContrast != null && docAndDataFieldsContrast.Rows.Count > 0)
                {
                    DataRow dcontrast = docAndDataFieldsContrast.Rows[0];
                    string applyOrgIDField = dcontrast["APPLYORGIDFIELD"].ToString();
                    string causField = dcontrast["CAUSEFIELD"].ToString();
                    string docContentListField = dcontrast["DOCCONTENTLISTFIELD"].ToString();

                    string budgetIDField = dcontrast["BUDGETIDFIELD"].ToString();
                    string budgetOrgIDField = dcontrast["BUDGETORGIDFIELD"].ToString();
                    string applyAmountField = dcontrast["APPLYAMOUNTFIELD"].ToString();
                    string payAmountField = dcontrast["PAYAMOUNTFIELD"].ToString();
                    string docKeyName = dcontrast["DOCKEYNAME"].ToString();

                    // Reads the business record by table name and ID. The row must have a BillCode
                    // column; if it does not, the indexer throws and the whole method returns
                    // false through the outer catch.
                    var docInfoDt = _metaService.GetCardData(panSession, checkDoc.DocTableName, checkDoc.DocumentID.Value);
                    if (docInfoDt != null && docInfoDt.Rows.Count > 0)
                    {
                        var docInfoDr = docInfoDt.Rows[0];
                        //单据编号
                        string billCode = docInfoDr["BillCode"].ToString();
                        ddd.BillCode = billCode;
                        //部门信息
                        decimal orgID = 0;

                        // The emptiness test trims quote characters, but the column lookup uses
                        // the configured name as is. When the column exists, the document's own
                        // organization overrides the applicant organization set from the session
                        // above.
                        if (!string.IsNullOrWhiteSpace(applyOrgIDField.Trim('\'').Trim('\"')))
                        {
                            if (docInfoDt.Columns.Contains(applyOrgIDField.ToUpper()))
                            {
                                orgID = Convert.ToDecimal(docInfoDr[applyOrgIDField]);
                                var org = (D_ORGANIZATION)_metaService.Select(panSession, "D_Organization", orgID);
                                if (org != null)
                                {
                                    ddd.ApplyOrgID = org.ID;
                                    ddd.ApplyOrgName = org.Name;
                                }
                                else
                                {
                                    opErrInfo.Add("未查询单据制单部门信息：" + orgID.ToString());
                                }
                            }
                            else
                            {
                                opErrInfo.Add("单据表中无对照关系中声明的制单部门ID对照字段：" + applyOrgIDField);
                            }
                        }

                        //赋值信息--事由信息
                        if (!string.IsNullOrWhiteSpace(causField))
                        {
                            if (docInfoDt.Columns.Contains(causField.ToUpper()))
                            {
                                ddd.Cause = docInfoDr[causField].ToString();
                                ddd.Notes = "";
                            }
                            else
                            {
                                opErrInfo.Add("单据表中无对照关系中声明的事由对照字段：" + causField);
                                ddd.Cause = "";
                                ddd.Notes = "";
                            }
                        }
                        else
                        {
                            ddd.Cause = "";
                            ddd.Notes = "";
                        }

                        //赋值信息--内容明细信息
                        if (!string.IsNullOrWhiteSpace(docContentListField))
                        {
                            List<string> docContentList = new List<string>();
                            string[] fields = docContentListField.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < fields.Length; i++)
                            {
                                string field = fields[i];
                                if (docInfoDt.Columns.Contains(field.ToUpper()))
                                {
                                    string content = docInfoDr[field].ToString();
                                    //保存内容为：单据信息中的所有非空字段列表,使用|分割
                                    docContentList.Add(content);
                                }
                                else
                                {
                                    opErrInfo.Add("单据表中无对照关系中声明的内容对照字段：" + field);
                                }
                            }
                            ddd.DocContentList = string.Join("|", docContentList.ToArray());
                        }
                        else
                        {
                            ddd.DocContentList = "";
                        }

                        //赋值信息--预算指标编号
                        ddd.BudgetCode = "";
                        ddd.BudgetID = "";
                        ddd.BudgetOrgID = "";
                        var docBudgetApplyDt = _domainDao.selectSqlExternal(panSession, "select a.APPLYAMOUNT,a.BUDGETID_XID,a.BUDGETORGID_XID,b.BUDGETCODE from RATE_DOCBUDGETAPPLY a left join RATE_BUDGETACCOUNT b on a.BUDGETID_XID=b.ID " +
                                                                                                            " where  MAINDOCTABLENAME='" + checkDoc.DocTableName + "' and MAINDOCID=" + ddd.DocID.ToString()).Tables[0];
                        if (docBudgetApplyDt != null && docBudgetApplyDt.Rows.Count > 0)
                        {
                            List<string> budgetcodeList = new List<string>();
                            List<string> budgetIDList = new List<string>();
                            List<string> budgetOrgIDList = new List<string>();
                            foreach (DataRow dr in docBudgetApplyDt.Rows)
                            {
                                string budgetID = Convert.Equals(dr["BUDGETID_XID"], DBNull.Value) ? "" : dr["BUDGETID_XID"].ToString();
                                string budgetOrgID = Convert.Equals(dr["BUDGETORGID_XID"], DBNull.Value) ? "" : dr["BUDGETORGID_XID"].ToString();
                                budgetIDList.Add(budgetID.ToString());
                                budgetOrgIDList.Add(budgetOrgID.ToString());
                                budgetcodeList.Add(Convert.Equals(dr["BUDGETCODE"], DBNull.Value) ? "" : dr["BUDGETCODE"].ToString());
                            }
                            ddd.BudgetCode = string.Join(",", budgetcodeList.ToArray());
                            ddd.BudgetID = string.Join(",", budgetIDList.ToArray());
                            ddd.BudgetOrgID = string.Join(",", budgetOrgIDList.ToArray());
                        }

                        // Payment rows reach their budget through the application row they
                        // reference, so a payment with no application yields empty entries in all
                        // three lists.
                        var docBudgetPayDt = _domainDao.selectSqlExternal(panSession, "select p.PAYAMOUNT,a.APPLYAMOUNT,a.BUDGETID_XID,a.BUDGETORGID_XID,b.BUDGETCODE from RATE_DOCBUDGETPAY p left join RATE_DOCBUDGETAPPLY a on p.DOCBUDGETAPPLYID_XID=a.ID left join RATE_BUDGETACCOUNT b on a.BUDGETID_XID=b.ID " +
                            " where  PAYMAINDOCTABLENAME='" + checkDoc.DocTableName + "' and PAYMAINDOCID=" + ddd.DocID.ToString()).Tables[0];
                        if (docBudgetPayDt != null && docBudgetPayDt.Rows.Count > 0)
                        {
                            List<string> budgetcodeList = new List<string>();
                            List<string> budgetIDList = new List<string>();
                            List<string> budgetOrgIDList = new List<string>();
                            foreach (DataRow dr in docBudgetPayDt.Rows)
                            {
                                string budgetID = Convert.Equals(dr["BUDGETID_XID"], DBNull.Value) ? "" : dr["BUDGETID_XID"].ToString();
                                string budgetOrgID = Convert.Equals(dr["BUDGETORGID_XID"], DBNull.Value) ? "" : dr["BUDGETORGID_XID"].ToString();
                                budgetIDList.Add(budgetID.ToString());
                                budgetOrgIDList.Add(budgetOrgID.ToString());
                                budgetcodeList.Add(Convert.Equals(dr["BUDGETCODE"], DBNull.Value) ? "" : dr["BUDGETCODE"].ToString());
                            }
                            ddd.BudgetCode = string.Join(",", budgetcodeList.ToArray());
                            ddd.BudgetID = string.Join(",", budgetIDList.ToArray());
                            ddd.BudgetOrgID = string.Join(",", budgetOrgIDList.ToArray());
                        }

                        //赋值信息--申请金额
                        try
                        {
                            ddd.ApplyAmount = decimal.Zero;
                            ddd.PayAmount = decimal.Zero;
                            if (!string.IsNullOrWhiteSpace(applyAmountField) && docInfoDr.Table.Columns.Contains(applyAmountField))
                            {
                                ddd.ApplyAmount = Convert.ToDecimal(docInfoDr[applyAmountField]);                                
                            }

                            if (!string.IsNullOrWhiteSpace(payAmountField) && docInfoDr.Table.Columns.Contains(payAmountField))
                            {
                                ddd.PayAmount = Convert.ToDecimal(docInfoDr[payAmountField]);
                            }                            
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // The mapping exists but the business record was not found. Business
                        // fields are cleared, including the attachment lists filled earlier, and
                        // the record's table and ID are reported.
                        ddd.BillCode = "";
                        ddd.BudgetCode = "";
                        ddd.BudgetID = "";
                        ddd.BudgetOrgID = "";
                        ddd.Cause = "";
                        ddd.DocContentList = "";
                        ddd.AttachIDList = "";
                        ddd.AttachNameList = "";
                        ddd.Notes = "";
                        ddd.ApplyAmount = decimal.Zero;
                        ddd.PayAmount = decimal.Zero;
                        opErrInfo.Add("未查询到单据的记录信息：" + checkDoc.DocTableName + "：" + checkDoc.DocumentID.Value.ToString());
                    }
                }
                else
                {
                    // No field mapping for this document type, so business fields are cleared.
                    // BillCode is assigned twice with the same empty value.
                    ddd.BillCode = "";
                    ddd.BillCode = "";
                    ddd.BudgetCode = "";
                    ddd.BudgetID = "";
                    ddd.BudgetOrgID = "";
                    ddd.Cause = "";
                    ddd.DocContentList = "";
                    ddd.AttachIDList = "";
                    ddd.AttachNameList = "";
                    ddd.Notes = "";
                    ddd.ApplyAmount = decimal.Zero;
                    ddd.PayAmount = decimal.Zero;
                    opErrInfo.Add("单据类型 '" + checkDoc.DocType + "' 未配置数据字段对照关系记录信息！请联系系统管理员添加！");
                }

                //保存最后生成的错误信息
                ddd.ErrorMessage = string.Join("|", opErrInfo.ToArray());
                //最后操作时间
                ddd.LastOperDate = DateTime.Now;


                // Insert when no single existing row was loaded, which includes the case where
                // duplicates were just deleted. Otherwise update the loaded entity.
                if (!docDataExist)
                {
                    //保存信息
                    _domainDao.InsertEntity<ZS_EXT_DOCDATA>(panSession, ddd);
                }
                else
                {
                    _domainDao.update(panSession, ddd);
                }
                // The row is already saved at this point. False only reports the collected
                // messages, and callers in this class turn it into an exception.
                if (opErrInfo.Count > 0)
                {
                    //错误信息列表保存到返回接口
                    errMsg = "单据流转时生成中间表信息失败：" + string.Join("|", opErrInfo.ToArray());
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a parse error or a missing column, is logged under the
                // same category as the early returns and reported through errMsg. It is never
                // rethrown.
                LogHelper.TextLogger.WriteLog("SaveDocDataToMiddleTable", "保存单据状态信息到中间表失败：" + ex.Message);
                errMsg = "单据流转时生成中间表信息失败：" + ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Predicts the node after nodeId and its approvers. It returns '|'-joined ID and name
        /// lists and puts the node itself in nextNode. Any exception, including a node with no
        /// outgoing edge, for which GetNextNodeInfo reads the first row of an empty table, leaves
        /// nextNode null and puts the exception text in the name slot.
        /// </summary>
        private Tuple<string, string> GetNextNodeAndApprover(PanSession panSession, string docType, string checkDocId, string nodeId, out AD_NODE nextNode)
        {
            string nextNodeCheckUserIDList = "";
            string nextNodeCheckUserNameList = "";
            nextNode = null;
            try
            {
                AD_NODE nodeFind = (AD_NODE)_metaService.Select(panSession, "AD_Node", Convert.ToDecimal(nodeId));

                //获取下一审批节点信息
                var dtNextNode = GetNextNodeInfo(panSession, docType, checkDocId, nodeId.ToString());
                if (dtNextNode != null && dtNextNode.Rows != null && dtNextNode.Rows.Count > 0)
                {
                    DataRow drNextNode = dtNextNode.Rows[0];

                    //不指定审批人时，获取审批人信息
                    if (nodeFind != null && nodeFind.IsAssign == "Y")
                    {
                        nextNodeCheckUserNameList = "指定审批人";
                    }
                    else
                    {
                        List<string> approverNameList = new List<string>();

                        // GetChecker with an empty assignment list unions node users, appointed
                        // relations and expression results for the next node. Names are added only
                        // for users found in D_User, so the name list can be shorter than the ID
                        // list.
                        var assignCheckerList = GetChecker(panSession, checkDocId, drNextNode["id"].ToString(), "");
                        if (assignCheckerList != null && assignCheckerList.Count > 0)
                        {
                            assignCheckerList.ForEach(f =>
                            {
                                var approver = (D_USER)_metaService.Select(panSession, "D_User", Convert.ToDecimal(f));
                                if (approver != null)
                                {
                                    approverNameList.Add(approver.Name);
                                }
                            });
                            nextNodeCheckUserIDList = string.Join("|", assignCheckerList);
                            nextNodeCheckUserNameList = string.Join("|", approverNameList);
                        }
                    }

                    //下一节点对象
                    nextNode = (AD_NODE)_metaService.Select(panSession, "AD_Node", Convert.ToDecimal(drNextNode["id"].ToString()));

                }

                return new Tuple<string, string>(nextNodeCheckUserIDList, nextNodeCheckUserNameList);
            }
            catch (Exception ex)
            {                
                nextNode = null;
                return new Tuple<string, string>(nextNodeCheckUserIDList, ex.Message);
            }
        }

        /// <summary>
        /// 获取节点的下一流程节点信息
        /// </summary>
        /// <param name="panSession"></param>
        /// <param name="doctype"></param>
        /// <param name="checkDocId"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        private DataTable GetNextNodeInfo(PanSession panSession, string doctype, string checkDocId, string nodeId)
        {
            // Returns the AD_Node row an edge from nodeId would lead to. It returns null when the
            // document type is unknown or no edge qualifies, and never throws for lack of a
            // default edge. It does require at least one edge row.
            DataTable dtDocNode = null;

            PanReceiptType panDoc = PanRoleStructure.GetDocType(doctype);
            bool needContinue = panDoc == null;
            if (needContinue)
                return dtDocNode;
            // 查找mainCard（单据的主信息卡片）
            string cardName = panDoc.Sheet.GetMainPartSheet().Card.Name;

            string query = "select con.id as sideid, con.conditionpim,con.conditionpsm,con.ConditionParameters,con.nodeto_xid,doc.documentid as DocumentId,doc.doctype as DocType from ad_checkdoc doc,ad_condition con "
                + "where doc.workflow_xid=con.sheetpointer_xid  and doc.id=" + checkDocId + " and con.nodefrom_xid =" + nodeId;

            DataTable dtSide = _domainDao.selectSqlExternal(panSession, query).Tables[0];

            // DocType and DocumentId are the same on every row because the join fixes doc.id, so
            // the first row is read for both.
            string docTypeName = (string)dtSide.Rows[0]["DocType"];

            string documentId = dtSide.Rows[0]["DocumentId"].ToString();
            string nextNodeId = "";

            //选择第一个表达式成立的边的结束节点；PIM表达式为空的边作为默认边
            foreach (DataRow dr in dtSide.Rows)
            {
                //PIM中存在数据时，判断是否指向对应的边
                if (dr["conditionpim"] != null && dr["conditionpim"] != System.DBNull.Value && dr["conditionpim"].ToString() != "")
                {
                    string expression = (string)dr["conditionpim"];
                    bool result = GetSideExpressionResult(panSession, expression, docTypeName, cardName, checkDocId, documentId, nodeId, null);
                    if (result)
                    {
                        nextNodeId = dr["nodeto_xid"].ToString();
                        break;
                    }
                }
                else
                {
                    //判定为空时，设置为最终节点
                    nextNodeId = dr["nodeto_xid"].ToString();
                }
            }

            bool continueQueryData = nextNodeId == "";
            if (continueQueryData)
                return dtDocNode;

            // The matching node is returned as card data so callers can read its id column.
            dtDocNode = _metaService.GetCardData(panSession, "AD_Node", decimal.Parse(nextNodeId));

            return dtDocNode;
        }

        /// <summary>
        /// Takes a document back to where the current user last acted, within the caller's
        /// transaction. With no approved in-use history, only the creator may fetch, from the
        /// current node to the previous one. Otherwise only the approver of the latest approved
        /// in-use row may fetch, and that row's node must allow reversal. The before and after
        /// procedures come from the current node, and the node returned to runs its
        /// ProcedureBackIn.
        /// </summary>
        public void FetchWorkFlowDocument(PanSession panSession, string checkDocID)
        {
            // The latest approved row with IsUsing='Y' decides which of the two cases below
            // applies.
            DataTable dtCheckInfo = GetDtCheckInfoLastTime(panSession, checkDocID);
            CheckInfoData checkInfoModel = new CheckInfoData();
            checkInfoModel.IsApproved = false;
            checkInfoModel.CheckResult = "取回单据";

            DataTable dtCheckDoc = GetDtCheckDoc(checkDocID);
            // The current node comes from NextNode_xID and must exist, because its first row is
            // read without a check. Its back procedures default to empty when null.
            DataTable dtNode = GetDtNodeByID(dtCheckDoc.Rows[0]["NextNode_xID"].ToString());
            string cardName = GetCardNameByDocType(dtCheckDoc.Rows[0]["DocType"].ToString());


            string procedurebeforeback = "";
            string procedureafterback = "";
            if (!Check.IsNullOrDBNull(dtNode.Rows[0]["ProcedureBeforeBack"]))
            {
                procedurebeforeback = dtNode.Rows[0]["ProcedureBeforeBack"].ToString();
            }
            if (!Check.IsNullOrDBNull(dtNode.Rows[0]["ProcedureAfterBack"]))
            {
                procedureafterback = dtNode.Rows[0]["ProcedureAfterBack"].ToString();
            }

            // A non-empty event result is placed before the node's own procedure text with ';', so
            // both run, event first. Example: event 'p1' and node 'p2' give 'p1;p2'.
            string beforeFetchEvent = WorkFlowEvent.FireBeforeFetchWorkFlowEvent(checkDocID);
            if (beforeFetchEvent != "")
            {
                procedurebeforeback = beforeFetchEvent + ";" + procedurebeforeback;
            }

            string afterFetchEvent = WorkFlowEvent.FireAfterFetchWorkFlowEvent(checkDocID);
            if (afterFetchEvent != "")
            {
                procedureafterback = afterFetchEvent + ";" + procedureafterback;
            }

            NameValueCollection updCollection = new NameValueCollection();

            // Creator case: nothing approved is in use yet, so the document can only be pulled
            // back by its creator.
            if (dtCheckInfo.Rows.Count == 0)
            {
                if (dtCheckDoc.Rows[0]["CreateByUserName_xID"].ToString() != panSession.UserID)
                {
                    throw new Exception("单据无法取回:当前用户不是制单人");
                }

                // In this case alone, failures of the before procedure are rewrapped with a
                // cannot-fetch prefix. The other case lets the original exception through.
                if (procedurebeforeback != "")
                {
                    try
                    {
                        RunDriveWorkFlowExecutive(panSession, procedurebeforeback, checkDocID, cardName);
                    }
                    catch (Exception exdpgggf)
                    {
                        throw new Exception("单据无法取回.\r\n" + exdpgggf.Message);
                    }
                }

                // GetPreviousNodeID falls back to the Start node when no other in-use node appears
                // in the history. If the document already sits at that node, there is nothing to
                // fetch.
                string PreviousNodeID = GetPreviousNodeID(checkDocID, dtCheckDoc.Rows[0]["NextNode_xID"].ToString());

                if (PreviousNodeID == dtCheckDoc.Rows[0]["NextNode_xID"].ToString())
                {
                    throw new Exception("单据无法取回:开始节点不支持取回");
                }

                DataTable dtPreviousNode = GetDtNodeByID(PreviousNodeID);

                // If the previous node does not allow reversal, nothing is moved and no error is
                // raised here. Only the after procedure below still runs.
                if (dtPreviousNode.Rows[0]["CANREVERSE"].ToString() == "Y")
                {
                    // Records an unapproved row carrying the fetch result text at the current
                    // node, points the document at the previous node and reassigns that node's
                    // approvers.
                    BackToPreviousNode(panSession, panSession.UserID, checkDocID, PreviousNodeID, dtCheckDoc.Rows[0]["NextNode_xID"].ToString(),
                                       checkInfoModel, "", cardName);
                    var procedureBackIn = dtPreviousNode.Rows[0]["ProcedureBackIn"];
                    //退回到上一节点后，执行当前节点的”进入时执行过程“流程
                    if (!Check.IsNullOrDBNull(procedureBackIn) && procedureBackIn.ToString() != "")
                    {
                        RunDriveWorkFlowExecutive(panSession, procedureBackIn.ToString(), checkDocID, cardName);
                    }
                }


            }
            else
            {
                // Approver case: the latest approved in-use row names the node the fetch returns
                // to and the user allowed to fetch.
                string previousNodeID = dtCheckInfo.Rows[0]["Node_xID"].ToString();

                if (GetCanReverse(panSession, previousNodeID) != "Y")
                {

                    throw new Exception("单据无法取回: 节点不支持取回");
                }


                bool isTempUser = dtCheckInfo.Rows[0]["ApprovedUser_xID"].ToString() == panSession.UserID;

                if (!isTempUser)
                {
                    throw new Exception("单据无法取回:您不是单据的最后审批人");
                }

                if (procedurebeforeback != "")
                {
                    RunDriveWorkFlowExecutive(panSession, procedurebeforeback, checkDocID, cardName);
                }

                // The fetched approval and every later approved in-use row (ID at least as large)
                // are marked unused. Vote counts at the node and later GetDtCheckInfoLastTime
                // calls then no longer see them.
                updCollection = new NameValueCollection();
                updCollection.Add("IsUsing", "N");
                updCollection.Add("ID", dtCheckInfo.Rows[0]["ID"].ToString());
                _metaService.UpdateSingle(panSession, "AD_CHECKINFO", updCollection);

                string checkInfoLastTimeId = dtCheckInfo.Rows[0]["ID"].ToString();

                if (string.IsNullOrWhiteSpace(checkInfoLastTimeId))
                {
                    throw new Exception("单据无法取回:未找到CheckInfoLastTime，请联系管理员");
                }

                string execSql = @"update ad_checkinfo set isusing='N' where sheetpointer_xid=" + checkDocID +
                                 " and isusing='Y' and isapproved='Y'and ID>=" + checkInfoLastTimeId;
                _domainDao.exec_sql(panSession, execSql);

                // If the document moved on after that approval, it goes back to the approval's
                // node, with the current user as the assigned approver and other users' rows for
                // that node deleted. If it is still at that node, for example a multi-vote node
                // not yet complete, an unapproved row is recorded and the node's approvers are
                // recalculated.
                if (previousNodeID != dtCheckDoc.Rows[0]["NextNode_xID"].ToString())
                {
                    BackToPreviousNode(panSession, panSession.UserID, checkDocID, previousNodeID, dtCheckDoc.Rows[0]["NextNode_xID"].ToString(),
                                       checkInfoModel, "", cardName, panSession.UserID);
                    DeleteOtherCheckUser(panSession, checkDocID, previousNodeID);
                }
                else
                {
                    CreateCheckInfo(panSession, panSession.UserID, checkDocID, previousNodeID, "N", "", checkInfoModel);
                    AssignCheckUser(panSession, checkDocID, previousNodeID);
                }
                // The node returned to runs its ProcedureBackIn, the same step as in the creator
                // case.
                var procedureBackIn = GetDtNodeByID(previousNodeID).Rows[0]["ProcedureBackIn"];
                //退回到上一节点后，执行当前节点的”进入时执行过程“流程
                if (!Check.IsNullOrDBNull(procedureBackIn) && procedureBackIn.ToString() != "")
                {
                    RunDriveWorkFlowExecutive(panSession, procedureBackIn.ToString(), checkDocID, cardName);
                }
            }

            // The after procedure, with any event text prepended, runs in both cases once the move
            // is done.
            if (procedureafterback != "")
            {
                RunDriveWorkFlowExecutive(panSession, procedureafterback, checkDocID, cardName);
            }
        }

        /// <summary>
        /// 节点驳回功能实现
        /// </summary>
        /// <param name="panSession"></param>
        /// <param name="checkDocID"></param>
        /// <param name="CheckInfo"></param>
        /// <param name="checkType"></param>
        /// <param name="BackNodeID"></param>
        /// <returns>实际退回到的节点ID</returns>
        public string RejectWorkFlowDocument(PanSession panSession, string checkDocID, string CheckInfo, CheckType checkType, string BackNodeID)
        {
            // Rejects from the document's current node as the session user. It returns the node
            // returned to. The result is empty when the document went back to the Start node
            // through the default path at the end.
            string SubmitUserID = panSession.UserID;

            CheckInfoData checkInfoModel = new CheckInfoData();
            checkInfoModel.IsApproved = false;
            checkInfoModel.CheckType = checkType;
            checkInfoModel.CheckResult = CheckInfo;

            DataTable dtCheckDoc = GetDtCheckDoc(checkDocID);
            string cardname = dtCheckDoc.Rows[0]["DocTableName"].ToString();
            string nextNodeID = dtCheckDoc.Rows[0]["NextNode_xID"].ToString();
            DataTable dtNode = GetDtNodeByID(nextNodeID);

            string procedureBeforeReject = dtNode.Rows[0]["ProcedureBeforeReject"].ToString();
            string procedureAfterReject = dtNode.Rows[0]["ProcedureAfterReject"].ToString();
            string beforeRejectEvent = WorkFlowEvent.FireBeforeRejectWorkFlowEvent(checkDocID);
            if (beforeRejectEvent != "")
            {
                procedureBeforeReject = beforeRejectEvent + ";" + procedureBeforeReject;
            }

            string afterRejectEvent = WorkFlowEvent.FireAfterRejectWorkFlowEvent(checkDocID);
            if (afterRejectEvent != "")
            {
                procedureAfterReject = afterRejectEvent + ";" + procedureAfterReject;
            }

            // The current node must have AllowUnCheck='Y'. The before-reject procedure runs only
            // after that check passes.
            string nodetitleDescription = ProcessValueType.ToString(dtNode.Rows[0]["TitleDescription"].ToString(), "");
            if (dtNode.Rows[0]["AllowUnCheck"].ToString() != "Y")
                throw new Exception("节点:" + dtNode.Rows[0]["nodename"].ToString() + "不支持退回");
            RunDriveWorkFlowExecutive(panSession, procedureBeforeReject, checkDocID, cardname);
            // Nodes that share a GroupIndex other than '1' form a group. Without an explicit
            // target, the document returns to the group node that has the oldest in-use history
            // row. No match leaves BackNodeID empty and takes the Start-node path.
            string groupIndex = dtNode.Rows[0]["GroupIndex"].ToString();
            if (groupIndex != "1" && BackNodeID == "")
            {
                object idObject = _domainDao.ExecuteScalar(panSession, "select e.id from AD_CheckInfo o left join ad_node e on o.node_xid=e.id where o.sheetpointer_xid=" + checkDocID + " and e.groupindex='" + groupIndex + "' and o.isusing='Y' order by o.id asc ", null);
                if (idObject != null)
                    BackNodeID = idObject.ToString();
            }
            if (BackNodeID != "")
            {
                // The target must have canbackin='Y' unless it is a Start node. Its
                // ProcedureBackIn runs after the move.
                DataTable dtBackToNode = GetDtNodeByID(BackNodeID);
                string procedureBackIn = dtBackToNode.Rows[0]["ProcedureBackIn"].ToString();
                if (dtBackToNode.Rows[0]["canbackin"].ToString() != "Y" && dtBackToNode.Rows[0]["NodeType"].ToString() != "Start")

                    throw new Exception("节点:" + dtBackToNode.Rows[0]["nodename"].ToString() + "不支持返回");
                BackToPreviousNode(panSession, SubmitUserID, checkDocID, BackNodeID, nextNodeID, checkInfoModel, nodetitleDescription,
                                   cardname);
                // Returning to Start discards all history. Otherwise, rows after an in-use row of
                // the target node are discarded, and ReSetIsUsing then also clears the target
                // node's own rows so that node is approved afresh.
                if (dtBackToNode.Rows[0]["NodeType"].ToString() == "Start")
                {
                    string sqlReSetCheckInfoIC = "update ad_checkinfo set isusing='N' where sheetpointer_xid= " + checkDocID;
                    _domainDao.exec_sql(panSession, sqlReSetCheckInfoIC);
                }
                else
                {
                    ResetCheckInfoAfterNode(panSession, checkDocID, BackNodeID);
                }
                ReSetIsUsing(panSession, checkDocID, BackNodeID);
                RunDriveWorkFlowExecutive(panSession, procedureBackIn, checkDocID, cardname);
            }
            else
            {
                // Default path. All history is discarded first, then the rejection row is written
                // already unused, and the document moves to the workflow's Start node. The start
                // node's ProcedureBackIn runs, and every pending approver row is deleted, leaving
                // only the creator able to act through the Start-node rule in CheckDocUpdate.
                _domainDao.exec_sql(panSession, "update AD_CHECKINFO set IsUsing='N' where SheetPointer_xID=" + checkDocID);
                CreateCheckInfo(panSession, SubmitUserID, checkDocID, nextNodeID, "N", nodetitleDescription, checkInfoModel);
                string sqlGetStartNode = "select node.id, node.ProcedureBackIn from ad_checkdoc doc,ad_node node "
                                           + " where doc.workflow_xid = node.sheetpointer_xid and doc.id=" + checkDocID + " and node.NodeType='Start'";
                DataTable dtTableNode = _domainDao.selectSqlWithoutCheck(sqlGetStartNode, null).Tables[0];
                string startNodeId = dtTableNode.Rows[0]["id"].ToString();
                UpdateCheckDoc(panSession, checkDocID, startNodeId);
                string procedureBackIn = dtTableNode.Rows[0]["ProcedureBackIn"].ToString();

                RunDriveWorkFlowExecutive(panSession, procedureBackIn, checkDocID, cardname);
                DeleteCheckUser(panSession, checkDocID);
            }

            // The after-reject procedure runs for both paths, after the move and the target's
            // ProcedureBackIn.
            RunDriveWorkFlowExecutive(panSession, procedureAfterReject, checkDocID, cardname);
            return BackNodeID;
        }

        /// <summary>
        /// 驱动单据流转到下一节点
        /// </summary>
        /// <param name="panSession"></param>
        /// <param name="userID"></param>
        /// <param name="checkDocID"></param>
        /// <param name="checkInfoData"></param>
        /// <param name="IsExternalCall">是否由外部程序调用</param>
        private void DriveWorkFlow(PanSession panSession, string userID, string checkDocID, CheckInfoData checkInfoData, bool IsExternalCall)
        {

            // Core approval step. It runs in the caller's transaction and is re-entered
            // recursively. It validates the actor and document, records the action at the current
            // node, and returns early while a multi-vote node still needs votes. Otherwise it
            // picks the next node, moves the document and handles it: a sub-workflow spawns child
            // documents, End resumes any parent, and other nodes get approvers and may be
            // auto-approved by recursion.
            DataTable dtCheckDoc = GetDtCheckDoc(checkDocID);
            string nextNodeID = dtCheckDoc.Rows[0]["NextNode_xid"].ToString();
            //外部程序调用时，校验节点是否允许外部审批
            if (IsExternalCall)
            {
                // External callers may act only on nodes without a processvoucher, the same test
                // CanDrive exposes.
                if (!CanDrive(nextNodeID))
                    throw new Exception("此节点不允许外部程序审批");
            }

            // "-1" is the system actor used when a finished sub-workflow resumes its parent, and
            // it skips this check. Others must hold an ad_checkuser row at the node, or be the
            // creator while the node is Start.
            if (userID != "-1")
            {
                if (!CheckDocUpdate(panSession, userID, checkDocID, nextNodeID))
                    throw new Exception("单据已经流转或您不是节点审批人");
            }

            string docTypeName = dtCheckDoc.Rows[0]["DocType"].ToString();

            // The document type must be registered; for an unknown type docInfo is null and the
            // next line throws.
            PanReceiptType docInfo = PanRoleStructure.GetDocType(docTypeName);

            string sheetName = docInfo.Sheet.Name;

            string cardName = docInfo.Sheet.GetMainPartSheet().Card.Name;

            DataTable dtNode = GetDtNodeByID(nextNodeID);

            // Attachment and detail checks throw before anything is written, so a failing document
            // is not recorded or moved.
            CheckAttacher(panSession, cardName, dtCheckDoc, dtNode);

            CheckDetail(panSession, sheetName, dtCheckDoc, nextNodeID);

            // A user with an approved in-use row at this node cannot vote again. Fetches and
            // rejects clear such rows by marking them unused.
            if (HasApproved(panSession, userID, checkDocID, nextNodeID))
                throw new Exception("您或您指定的待审人已经审批过此单据,请勿重复审批,此单据需要会审");

            bool isSubmitWorkFlow = false;
            if (dtNode.Rows[0]["NodeType"].ToString() == "Start")
            {
                isSubmitWorkFlow = true;
            }
            string assignCheckUsers = checkInfoData.AssignUsers;
            string query;

            // The node's procedure and after-procedure each get the matching submit or drive event
            // result prepended, chosen by whether this is a Start node.
            string procedurename = dtNode.Rows[0]["procedurename"].ToString();
            string beforeExecevent = "";
            if (isSubmitWorkFlow)
            {

                beforeExecevent = WorkFlowEvent.FireBeforeSubmitWorkFlowEvent(checkDocID);
            }
            else
            {
                beforeExecevent = WorkFlowEvent.FireBeforeDriveWorkFlowEvent(checkDocID);
            }

            if (beforeExecevent != "")
            {
                procedurename = beforeExecevent + ";" + procedurename;
            }

            string procedureafter = dtNode.Rows[0]["procedureafter"].ToString();

            string afterExcevent = "";
            if (isSubmitWorkFlow)
            {
                afterExcevent = WorkFlowEvent.FireAfterSubmitWorkFlowEvent(checkDocID);
            }
            else
            {
                afterExcevent = WorkFlowEvent.FireAfterDriveWorkFlowEvent(checkDocID);
            }
            if (afterExcevent != "")
            {
                procedureafter = afterExcevent + ";" + procedureafter;
            }

            string nodeTitleDescription = ProcessValueType.ToString(dtNode.Rows[0]["TitleDescription"].ToString(), "");

            // Approvals this node needs. A value of 0 means use the document's CheckTicket, which
            // AssignCheckUser sets to the approver count and a sub-workflow node sets to the
            // number of child documents.
            int ticketqty = int.Parse(dtNode.Rows[0]["ticketqty"].ToString());
            if (ticketqty == 0)
            {
                ticketqty = Convert.ToInt32(dtCheckDoc.Rows[0]["CheckTicket"]);
            }

            // A Start-node submit runs the node procedure and records an unapproved history row,
            // so the submission never counts as an approval vote.
            if (isSubmitWorkFlow)
            {
                RunDriveWorkFlowExecutive(panSession, procedurename, checkDocID, cardName);
                CreateCheckInfo(panSession, userID, checkDocID, nextNodeID, "N", "本人提交", checkInfoData);
            }
            else if (dtNode.Rows[0]["NodeType"].ToString() == "SubWorkFlow")
            {
                // Here the call comes from a finished child document, since DriveWorkFlow drives
                // the parent as '-1' at End. With the node's ticketqty 0, each finish lowers
                // CHECKTICKET by one and returns, and the last (ticket 1) continues to the edges.
                // Example: three children set 3; finishes leave 2, then 1, and the third moves on.
                if (ticketqty > 1)
                {
                    _domainDao.exec_sql(panSession, "update ad_checkdoc set CHECKTICKET=" + (ticketqty - 1) + " where id=" + checkDocID);
                    return;
                }
            }
            else
            {
                // A signature is required when the node demands CA for an internal call, or
                // whenever the check type is WAP. An empty CA string fails the check.
                bool isMobile = checkInfoData.CheckType == CheckType.WAP;
                bool isNeedCA = (dtNode.Rows[0]["ISNEEDCA"].ToString() == "Y" && !IsExternalCall) || isMobile;
                if (isNeedCA && !CheckCA(checkInfoData.CA, isMobile)) { throw new Exception("错误：数字签名验证失败"); }

                // Multi-vote branch. The node procedure is not run here, while single-vote nodes
                // run it before recording the approval. Counts are taken before this vote is
                // recorded.
                if (ticketqty > 1)
                {
                    // countI is the approved in-use votes already cast at this node. countU is the
                    // pending approver rows still open for the whole document, including the
                    // current user's.
                    query = "select count(1) from ad_checkinfo where sheetpointer_xid=" + checkDocID + " and node_xid=" + nextNodeID
                                         + " and isapproved='Y' and isusing='Y'";
                    object obCountI = _domainDao.selectScalar(panSession, query);
                    int countI = 0;
                    if (obCountI != null && obCountI != DBNull.Value)
                    {
                        countI = Convert.ToInt32(obCountI);
                    }
                    query = "select count(0) from AD_CHECKUSER where CHECKDOCID_XID =" + checkDocID;
                    object obCountU = _domainDao.selectScalar(panSession, query);
                    int countU = 0;
                    if (obCountU != null && obCountU != DBNull.Value)
                    {
                        countU = Convert.ToInt32(obCountU);
                    }
                    //创建审批记录
                    CreateCheckInfo(panSession, userID, checkDocID, nextNodeID, "Y", nodeTitleDescription, checkInfoData);
                    // With more voters than the quota remains, the node waits while more than one
                    // vote is still needed; otherwise it waits while another pending approver
                    // exists. Example: quota 3, four approvers: votes 1 and 2 see 0+4 and 1+3,
                    // still needing 3 and 2, and stay; vote 3 sees 2+2, needs 1, and moves on.
                    if (countI + countU > ticketqty)
                    {
                        if (ticketqty - countI > 1)
                        {
                            // Waiting only touches LastCheckTime. The early return skips the
                            // summary refresh at the end of the method.
                            UpdateCheckDoc(panSession, checkDocID, "");
                            return;
                        }
                    }
                    else
                    {
                        if (countU > 1)
                        {
                            UpdateCheckDoc(panSession, checkDocID, "");
                            return;
                        }
                    }
                }
                else
                {
                    //执行审批过程
                    RunDriveWorkFlowExecutive(panSession, procedurename, checkDocID, cardName);
                    //创建审批记录
                    CreateCheckInfo(panSession, userID, checkDocID, nextNodeID, "Y", nodeTitleDescription, checkInfoData);
                }
            }


            // Outgoing edges of the current node for this document's workflow, evaluated by
            // SideCharge unless a target is given.
            query = "select con.id as sideid, con.conditionpim,con.conditionpsm,con.ConditionParameters,con.nodeto_xid from ad_checkdoc doc,ad_condition con where doc.workflow_xid=con.sheetpointer_xid  and doc.id=" + checkDocID
                                  + " and con.nodefrom_xid =" + nextNodeID + " ";

            DataTable dtSide = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];

            string documentId = dtCheckDoc.Rows[0]["DocumentId"].ToString();

            // TargetNodeID, when non-empty, overrides edge evaluation. The target and the escaped
            // assigned users are written onto this user's in-use row at the node, and the target
            // must parse as a decimal.
            string trgeNodeId = checkInfoData.TargetNodeID;
            string nextNodeId = "";
            if (trgeNodeId != "")
            {
                nextNodeId = trgeNodeId;
                _domainDao.exec_sql(panSession, "update ad_checkinfo set ToNodeCode_xid=" + decimal.Parse(trgeNodeId).ToString() + ",AssignUsers='" + (assignCheckUsers ?? "").Replace("'", "''") +
                    "' where sheetpointer_xid=" + checkDocID + " and isusing='Y' and node_xid=" + nextNodeID + " and approveduser_xid =" + userID);
            }
            else
                nextNodeId = SideCharge(panSession, cardName, dtSide, userID, docTypeName, checkDocID, documentId, nextNodeID);
            // From here on nextNodeId is the node the document has just entered; its row drives
            // the rest of the method.
            UpdateCheckDoc(panSession, checkDocID, nextNodeId);

            DataTable dtCurrentNode = GetDtNodeByID(nextNodeId);

            // Flags read from the node just entered: isautonode, canautocheck with processvoucher,
            // and AutoCheckOwnDoc.
            object oIsAutoNode = dtCurrentNode.Rows[0]["isautonode"];
            bool isAutoNode = false;
            if (oIsAutoNode != null && oIsAutoNode != DBNull.Value)
            {
                if (oIsAutoNode.ToString() == "Y")
                {
                    isAutoNode = true;
                }
            }
            object canAutoCheck = dtCurrentNode.Rows[0]["canautocheck"];
            object processVoucher = dtCurrentNode.Rows[0]["processvoucher"];
            // A second-approval auto pass requires an empty processvoucher and canautocheck='Y'.
            // AutoCheckOwnDoc='Y' lets the creator's own step pass automatically.
            bool canAutoCheckProc = processVoucher == null || processVoucher == System.DBNull.Value || processVoucher.ToString() == "";
            canAutoCheckProc = canAutoCheckProc && canAutoCheck != null && canAutoCheck != System.DBNull.Value && canAutoCheck.ToString() != "" && canAutoCheck.ToString() == "Y";

            object ao_obj = dtCurrentNode.Rows[0]["AutoCheckOwnDoc"];
            bool autoCheckProcBack = (!Check.IsNullOrDBNull(ao_obj) && ao_obj.ToString() == "Y");

            // ProcedureInNode runs on entering any node type, before the type-specific handling
            // below.
            if (!Check.IsNullOrDBNull(dtCurrentNode.Rows[0]["ProcedureInNode"]) && dtCurrentNode.Rows[0]["ProcedureInNode"].ToString() != "")
            {
                RunDriveWorkFlowExecutive(panSession, dtCurrentNode.Rows[0]["ProcedureInNode"].ToString(), checkDocID, cardName);
            }
            // Entering a SubWorkFlow node runs the previous node's after procedure, then creates
            // one child check document per approver of this node. Each child starts at the
            // sub-workflow's Start node with that approver as its only pending user and
            // MainCheckDocID pointing back here. CHECKTICKET then holds the number of children.
            if (dtCurrentNode.Rows[0]["NodeType"].ToString() == "SubWorkFlow")
            {
                RunDriveWorkFlowExecutive(panSession, procedureafter, checkDocID, cardName);
                string subWorkFlowID = dtCurrentNode.Rows[0]["SubWorkFlowCode_xID"].ToString();
                if (subWorkFlowID == "")
                    throw new Exception("节点名称:" + dtCurrentNode.Rows[0]["nodename"].ToString() + "未定义关联子流程");

                string subCheckDocID = "";
                List<string> checkerIDs = GetChecker(panSession, checkDocID, nextNodeId, assignCheckUsers);
                if (checkerIDs.Count == 0)
                {
                    throw new Exception("节点名:" + dtCurrentNode.Rows[0]["nodename"].ToString() + "未定义审批人,请联系管理员");
                }
                foreach (string checkerId in checkerIDs)
                {
                    subCheckDocID = CreateWorkFlow(panSession, checkerId, dtCheckDoc.Rows[0]["DocType"].ToString(),
                                      dtCheckDoc.Rows[0]["DocumentID"].ToString(), subWorkFlowID, checkDocID);
                    DataTable dtSubBeginNode = GetDtBeginNode(subWorkFlowID);
                    string subInsert = "insert into ad_checkuser(id, CheckDocID_xID, FromNodeID_xID, ToUser_xID,  Description, CheckType)" +
                                          "values({0},{1},{2},{3},'{4}','{5}')";
                    // Reserves one ad_checkuser ID from ad_sequence for the child's pending row. A
                    // missing sequence row returns 0.
                    int nextId = getNextID(panSession, "AD_CheckUser");
                    _domainDao.exec_sql(panSession, string.Format(subInsert, nextId, subCheckDocID,
                     dtSubBeginNode.Rows[0]["id"].ToString(), checkerId, "", "0"));
                }
                _domainDao.exec_sql(panSession, "update ad_checkdoc set CHECKTICKET=" + (checkerIDs.Count).ToString() +
                                     " where id=" + checkDocID);
            }
            else if (dtCurrentNode.Rows[0]["NodeType"].ToString() == "End")
            {
                // Reaching End runs the after procedure. A child document then drives its parent
                // as the system actor '-1' with an Auto result, and all pending approver rows of
                // this document are removed.
                RunDriveWorkFlowExecutive(panSession, procedureafter, checkDocID, cardName);
                string mainCheckDocID = dtCheckDoc.Rows[0]["MainCheckDocID"].ToString();
                if (mainCheckDocID != "")
                {
                    CheckInfoData subCheckInfoModel = new CheckInfoData();
                    subCheckInfoModel.CheckType = CheckType.Auto;
                    DriveWorkFlow(panSession, "-1", mainCheckDocID, subCheckInfoModel, false);
                }
                DeleteCheckUser(panSession, dtCheckDoc.Rows[0]["id"].ToString());
            }
            else
            {
                // AssignCheckUser replaces all pending rows of the document with this node's
                // approvers, and finding none is an error. The after procedure runs only once
                // approvers exist.
                List<string> checkerIDs = AssignCheckUser(panSession, checkDocID, nextNodeId, assignCheckUsers);
                if (checkerIDs.Count == 0)
                {
                    throw new Exception("节点名:" + dtCurrentNode.Rows[0]["nodename"].ToString() + "未定义审批人,请联系管理员");
                }

                RunDriveWorkFlowExecutive(panSession, procedureafter, checkDocID, cardName);

                // An auto node must have exactly one approver, and the document is driven again as
                // that user. The recursive call refreshes the summary itself, and this call
                // refreshes it again afterwards.
                if (isAutoNode)
                {
                    if (checkerIDs.Count == 1)
                        DriveWorkFlow(panSession, checkerIDs[0], checkDocID, SetCheckInfo(CheckType.Auto), false);
                    else
                        throw new Exception("节点名:自动流转时" + dtCurrentNode.Rows[0]["nodename"].ToString() + "未定义审批人或定义多个审批人,请联系管理员");
                }
                // For each approver who already approved another node of this document and still
                // has a pending row here, the document is driven again as that user. The check is
                // repeated per user because an earlier recursive drive may have moved the document
                // and replaced the pending rows.
                bool isAuthorized = false;
                if (!isAutoNode)
                {
                    if (canAutoCheckProc)
                    {
                        DataTable dtHasCheckedUsers = GetDTHasCheckedUsers(panSession, nextNodeId, checkDocID);
                        if (dtHasCheckedUsers.Rows.Count > 0)
                        {
                            foreach (string id in checkerIDs)
                            {
                                DataRow[] drUsers = dtHasCheckedUsers.Select("approveduser_xid=" + id);
                                if (drUsers.Length > 0 && CheckDocUpdate(id, checkDocID, nextNodeId))
                                {
                                    isAuthorized = true;
                                    DriveWorkFlow(panSession, id, checkDocID, SetCheckInfo(CheckType.SecondAuto), false);
                                }
                            }
                        }
                    }
                }
                if ((!isAuthorized) && (!isAutoNode))
                {
                    // When the creator is among the new approvers and the node allows it, the
                    // creator's step is passed automatically with a CreateUser result.
                    if (autoCheckProcBack)
                    {
                        if (checkerIDs.Contains(dtCheckDoc.Rows[0]["CreateByUsername_xID"].ToString()))
                        {
                            DriveWorkFlow(panSession, dtCheckDoc.Rows[0]["CreateByUsername_xID"].ToString(), checkDocID, SetCheckInfo(CheckType.CreateUser), false);
                        }
                    }
                }
            }

            //插入单据中间表
            string errorMsg = "";
            // Summary refresh for the node reached. A false result becomes an exception, which
            // propagates out of the surrounding transaction delegate.
            if (!InsertOrUpdateDocMiddleTableData(panSession, checkDocID, out errorMsg))
                throw new Exception(errorMsg);

        }


        /// <summary>
        /// Inserts an AD_CheckDoc row positioned at the workflow's Start node and returns its new
        /// ID. CheckTicket starts at 1. MainCheckDocID is empty for top-level documents and holds
        /// the parent's ID for sub-workflow children. The workflow must have a Start node,
        /// otherwise Rows[0] throws. No history, approver or summary row is written here.
        /// </summary>
        public string CreateWorkFlow(PanSession panSession, string UserID, string docType, string DocumentID, string WorkFlowID, string MainCheckDocID)
        {
            DataTable dtBeginNode = GetDtBeginNode(WorkFlowID);

            NameValueCollection updCollection = new NameValueCollection();
            updCollection.Add("DocType", docType);
            updCollection.Add("LastCheckTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            updCollection.Add("CreateByUserName_xID", UserID);
            updCollection.Add("NextNode_xID", dtBeginNode.Rows[0]["id"].ToString());
            updCollection.Add("WorkFlow_xID", WorkFlowID);
            updCollection.Add("DocumentID", DocumentID);
            updCollection.Add("MainCheckDocID", MainCheckDocID);
            updCollection.Add("CheckTicket", "1");
            updCollection.Add("IsPaused", "N");

            string cardName = ModelUtil.GetCardNameByDocType(docType);

            updCollection.Add("DocTableName", cardName);
            updCollection.Add("DocCreateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            AbstractDomainObject docNode = _metaService.CreateSingle(panSession, "AD_CheckDoc", updCollection, null);
            string checkDocID = docNode.GetIdValue();
            return checkDocID;
        }
        /// <summary>
        /// Public wrapper over the private lookup. It throws when the user has no organization or
        /// no workflow is found.
        /// </summary>
        public string GetWorkFlowIDByUserID(PanSession panSession, string userID, string docType)
        {
            return GetWorkFlowByUserID(panSession, userID, docType).ToString();
        }

        /// <summary>
        /// The user must have an organization in d_user.orgname_xid. GetWorkFlowID then searches
        /// from that organization upward, and a null result is turned into an exception.
        /// </summary>
        private string GetWorkFlowByUserID(PanSession panSession, string UserID, string docType)
        {
            string queryOrgID = "select orgname_xid from d_user where id=" + UserID;
            object obOrgID = _domainDao.selectScalar(panSession, queryOrgID);

            if (Check.IsNullOrDBNull(obOrgID))
            {
                throw new Exception("当前制单人未维护部门");
            }
            else
            {
                object workFlow = GetWorkFlowID(panSession, obOrgID.ToString(), docType);
                if (workFlow == null)
                {
                    throw new Exception("没有找到可用流程");
                }
                return workFlow.ToString();
            }
        }

        /// <summary>
        /// Finds an active, non-sub workflow for the document type owned by the organization,
        /// recursing to the parent organization until one is found. Any exception, including the
        /// one GetParentOrgID throws at the root, ends the search with null. Example: org 12 has
        /// none, its parent 5 owns workflow 40, so 40 is returned.
        /// </summary>
        public string GetWorkFlowID(PanSession panSession, string BeginOrgID, string docType)
        {
            try
            {
                string query = "";
                if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
                {
                    query = "select * from (select id from AD_WORKFLOW where isactive='Y' and doctypename='" + docType.Replace("'", "''") + "' and organization_xid =" + decimal.Parse(BeginOrgID).ToString() + " and issubworkflow='N' )where  rownum <= 1";
                }
                else
                {
                    query = "select top 1 id from AD_WORKFLOW where isactive='Y' and doctypename='" + docType.Replace("'", "''") + "' and organization_xid =" + decimal.Parse(BeginOrgID).ToString() + " and issubworkflow='N'";
                }
                object ob_flowid = _domainDao.selectScalar(panSession, query);
                if (Extends.IsNotNullAndDBNull(ob_flowid))
                {
                    return ob_flowid.ToString();
                }
                else
                {
                    return GetWorkFlowID(panSession, GetParentOrgID(panSession, BeginOrgID), docType);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Organization_Node holds the tree: RecordID is the D_Organization ID and parentid refers
        /// to another node's ID. Two lookups map org to its parent node and that node to its
        /// RecordID. An org with no tree row, or a root whose parent is null, throws.
        /// </summary>
        public string GetParentOrgID(PanSession panSession, string CurrentOrgID)
        {
            string organization_node = "Organization_Node";

            string query = "select parentid from " + organization_node + " where cardname='D_Organization' and RecordID=" + CurrentOrgID.ToString();
            object ob_parentnodeid = _domainDao.selectScalar(panSession, query);
            if (Check.IsNullOrDBNull(ob_parentnodeid))
            {
                throw new Exception("找不到用户所属部门");
            }

            string query2 = "select RecordID from " + organization_node + " where cardname='D_Organization' and ID=" + ob_parentnodeid.ToString();
            object ob_parentid = _domainDao.selectScalar(panSession, query2);

            return ob_parentid.ToString();
        }

        /// <summary>
        /// Start node row of a workflow. Callers read its first row, so a workflow without a Start
        /// node throws there.
        /// </summary>
        private DataTable GetDtBeginNode(string WorkFlowID)
        {
            string query = "select * from ad_node where NodeType='Start' and SheetPointer_xid=" + WorkFlowID;
            DataTable dtBeginNode = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            return dtBeginNode;
        }

        /// <summary>
        /// Returns zero or one row named AD_CheckDoc. Most callers read Rows[0] directly and so
        /// require the ID to exist.
        /// </summary>
        public DataTable GetDtCheckDoc(string CheckDocID)
        {
            string query = " select checkDoc.* from ad_checkdoc checkDoc  where checkDoc.id=" + CheckDocID;
            DataTable dtCheckDoc = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            dtCheckDoc.TableName = "AD_CheckDoc";
            return dtCheckDoc;
        }

        /// <summary>
        /// All columns of one node. Callers read its procedure, flag and ticket columns by name
        /// from Rows[0].
        /// </summary>
        private DataTable GetDtNodeByID(string nodeID)
        {
            string query = "select * from ad_node where id =" + nodeID;
            DataTable dtNode = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            return dtNode;
        }

        /// <summary>
        /// True only when the node's processvoucher column is empty. DriveWorkFlow uses this to
        /// gate external calls.
        /// </summary>
        public bool CanDrive(string NodeID)
        {
            DataTable dtNode = GetDtNodeByID(NodeID);
            string processVoucher = dtNode.Rows[0]["processvoucher"].ToString();
            return processVoucher == "";
        }

        /// <summary>
        /// Either an assigned pending row at the node, or the creator acting while the document
        /// sits at a Start node, grants the right to act.
        /// </summary>
        public bool CheckDocUpdate(PanSession panSession, string userID, string CheckDocID, string NodeID)
        {
            if (CheckDocUpdate(userID, CheckDocID, NodeID))
            {
                return true;
            }
            else
            {
                if (CheckDocUpdateIsStartNode(userID, CheckDocID, NodeID))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True when an ad_checkuser row links this user to this document and node. CreateCheckInfo
        /// deletes that row once the user acts.
        /// </summary>
        public bool CheckDocUpdate(string userID, string CheckDocID, string NodeID)
        {
            string query = "select 1 from AD_CheckUser where Checkdocid_xid=" + CheckDocID + " and FromNodeid_xID=" + NodeID + " and ToUser_xID=" + userID;
            DataTable dtCheckUser = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            if (dtCheckUser.Rows.Count > 0)
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Matches only while the document's current node is NodeID, so a document that has already
        /// moved returns false.
        /// </summary>
        public bool CheckDocUpdateIsStartNode(string userID, string CheckDocID, string NodeID)
        {
            string query = "select doc.createbyusername_xid,node.NodeType from AD_CheckDoc doc left outer join AD_Node node on  doc.NextNode_xID =node.id where doc.id=" + CheckDocID + " and doc.NextNode_xID=" + NodeID;
            DataTable dtCheckDoc = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            if (dtCheckDoc.Rows.Count > 0)
            {

                if ((dtCheckDoc.Rows[0]["NodeType"].ToString() == "Start") &&
                    (dtCheckDoc.Rows[0]["createbyusername_xid"].ToString() == userID))
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// 判断必要附件是否存在
        /// </summary>
        /// <param name="dtCheckDoc">单据信息</param>
        /// <param name="dtNode">节点信息</param>
        private void CheckAttacher(PanSession panSession, string cardName, DataTable dtCheckDoc,
                                   DataTable dtNode)
        {
            // Collects every attachment problem and throws them together. First the node's
            // MustHaveAttachment flag requires at least one attachment on the business record;
            // then per-type templates from Attacher_tipset apply.
            List<string> strMessage = new List<string>();
            int attacherNum = _metaService.GetTotalAttacher(panSession,
                                                            dtCheckDoc.Rows[0]["DocumentID"].ToString(),
                                                            cardName);
            if (dtNode.Rows[0]["MustHaveAttachment"].ToString() == "Y" && attacherNum < 1)
            {
                strMessage.Add("未上传附件,不能提交单据");
            }


            //根据附件类型定义判断附件
            //1.获取当前附件类型Tip定义信息
            PanCard pcattachertipset = PanCardStructure.GetCardByName("Attacher_tipset");
            if (pcattachertipset != null)
            {
                //2.获取当前单据类型对应的AD_MenuTree的ID编码
                object _doctypename = _domainDao.ExecuteScalar(panSession, "select id from AD_MENUTREE where DOCTYPE='" + dtCheckDoc.Rows[0]["DOCTYPE"].ToString() + "'", null);
                if (_doctypename == null) throw new Exception("未查询到单据类型" + dtCheckDoc.Rows[0]["DOCTYPE"].ToString() + "的业务单据类型对照！");

                //3.获取当前单据附件类型模板定义信息
                DataTable dt_attachertipset = _domainDao.select(panSession,
                    new SimpleSqlObject(" select * ", " Attacher_tipset ",
                        " where TYPENAME_XID=" + (_doctypename != null ? _doctypename.ToString() : null) + " and IsInvalid='N'")
                ).Tables[0];

                //4.逐条遍历
                for (int i = 0; i < dt_attachertipset.Rows.Count; i++)
                {
                    DataRow dr_attachertipset = dt_attachertipset.Rows[i];
                    //5.取得当前类型定义信息
                    string expression = dr_attachertipset["CustomizedExpressionPSM"].ToString();
                    string filterType = dr_attachertipset["attacherType"].ToString();
                    if (!string.IsNullOrEmpty(expression))
                    {
                        DataTable dtCheckDocOrder = _metaService.GetCardData(panSession, cardName, decimal.Parse(dtCheckDoc.Rows[0]["DocumentID"].ToString()));
                        string paraExpression = dr_attachertipset["CustomizedExpressionParam"].ToString();
                        string exp = dr_attachertipset["CustomizedExpression"].ToString();
                        bool r = _metaService.GetExpressionResult(panSession, exp, dtCheckDoc.Rows[0]["DOCTYPE"].ToString(), dtCheckDoc.Rows[0]["DOCTABLENAME"].ToString(), dtCheckDoc.Rows[0]["DocumentID"].ToString(), "", null);

                        if (r)
                        {
                            string sql_attachertipset = "select id from attacher where cardname='" + cardName + "' and recordid=" +
                                                   dtCheckDoc.Rows[0]["DocumentID"].ToString() + " and FILTERTYPE='" + filterType + "'";
                            object rd_attachertipset = _domainDao.selectScalar(panSession, sql_attachertipset);
                            if (rd_attachertipset == null)
                            {
                                strMessage.Add("未上传附件【类型：" + filterType + "】,不能提交单据");
                                if (!string.IsNullOrEmpty(dr_attachertipset["Attachertip"].ToString()))
                                    strMessage.Add(dr_attachertipset["Attachertip"].ToString());
                            }
                        }
                    }
                    else
                    {
                        string sql_attachertipset = "select id from attacher where cardname='" + cardName + "' and recordid=" +
                                                   dtCheckDoc.Rows[0]["DocumentID"].ToString() + " and FILTERTYPE='" + filterType + "'";
                        object rd_attachertipset = _domainDao.selectScalar(panSession, sql_attachertipset);
                        if (rd_attachertipset == null)
                        {
                            strMessage.Add("未上传附件【类型：" + filterType + "】,不能提交单据");
                            if (!string.IsNullOrEmpty(dr_attachertipset["Attachertip"].ToString()))
                                strMessage.Add(dr_attachertipset["Attachertip"].ToString());
                        }
                    }
                }


            }

            //检查是否有附件提示
            if (strMessage.Count > 0)
            {
                // Messages are joined with '<br/>' into one exception, so no attachment check
                // stops early.
                throw new Exception(string.Join("<br/>", strMessage));
            }
        }


        /// <summary>
        /// CAInfo is XML whose root element carries B64Signature, B64Certificate and B64Input
        /// attributes. An empty string counts as a failed check. Malformed XML or a missing
        /// attribute is logged and reported as the same signature failure. WAP signatures use
        /// TrustPKCS7Verify, others PKCS7Verify.
        /// </summary>
        private bool CheckCA(string CAInfo, bool isMobile)
        {
            try
            {
                if (CAInfo != "")
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(CAInfo);
                    string B64Signature = xmlDoc.DocumentElement.Attributes["B64Signature"].Value;
                    string B64Certificate = xmlDoc.DocumentElement.Attributes["B64Certificate"].Value;
                    string B64Input = xmlDoc.DocumentElement.Attributes["B64Input"].Value;

                    //进行CA证书验证,判断是否为移动端
                    if (isMobile)
                        return PanCAVerify.VerifySignedData(B64Certificate, B64Input, B64Signature, CAVerifyType.TrustPKCS7Verify);
                    else
                        //验签名
                        return PanCAVerify.VerifySignedData(B64Certificate, B64Input, B64Signature, CAVerifyType.PKCS7Verify);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("CA", "数字验证签名时出错:" + ex.Message);
                throw new Exception("错误：数字签名验证失败");

            }


        }


        /// <summary>
        /// Public variant taking the three parts directly, with the same mode choice by isMobile
        /// and no exception wrapping.
        /// </summary>
        public bool CheckCA(string indata, string retVal, string certinfo, bool isMobile)
        {
            if (isMobile)
                return PanCAVerify.VerifySignedData(certinfo, indata, retVal, CAVerifyType.TrustPKCS7Verify);
            else
                return PanCAVerify.VerifySignedData(certinfo, indata, retVal, CAVerifyType.PKCS7Verify);
        }

        /// <summary>
        /// A node may be deleted only while no check document of the workflow sits at it.
        /// </summary>
        public bool CheckDeleteNode(PanSession panSession, string WorkFlowID, string NodeID)
        {
            string query = "select count(*) from ad_checkdoc where workflow_xid='" + WorkFlowID + "' and nextnode_xid=" + NodeID;
            return (Convert.ToInt32(_domainDao.selectScalar(panSession, query)) < 1);
        }

        /// <summary>
        /// 检查明细是否有记录
        /// </summary>
        /// <param name="sheetName">表单名</param>
        /// <param name="dtCheckDoc">流转单据信息</param>
        /// <param name="nodeID">当期节点ID</param>
        private void CheckDetail(PanSession panSession, string sheetName,
                                 DataTable dtCheckDoc, string nodeID)
        {
            //查询出必须填写明细的子卡片Windows名称
            string query = "select windowname from AD_CheckWindowFactor where MustHaveData='Y' and sheetpointer_xid=" + nodeID;
            // Windows the node marks MustHaveData, keyed by name. A repeated window name would
            // make Dictionary.Add throw.
            DataSet dsWindow = _domainDao.selectSqlExternal(panSession, query);
            Dictionary<string, string> dicWindows = new Dictionary<string, string>();
            if (dsWindow.Tables.Count > 0 && dsWindow.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in dsWindow.Tables[0].Rows)
                {
                    dicWindows.Add(dr[0].ToString(), dr[0].ToString());

                }
            }
            string notNullableMessage = "";
            if (dicWindows.Keys.Count > 0)
            {
                PanSheets panSheet = PanCardStructure.GetSheetByName(sheetName);
                if (panSheet != null)
                {
                    //查询出该表单所有子窗体名称
                    List<PanPartSheets> child = panSheet.GetMainPartSheet().GetChildPartSheets();
                    // Child windows linked by SQL are skipped. A direct child must have at least
                    // one row pointing at the document. A grandchild must have rows under every
                    // row of its parent, and a parent with no rows counts as missing. Messages
                    // accumulate and are thrown together.
                    foreach (PanPartSheets childWindow in child)
                    {
                        if (!childWindow.IsAssociateBySql)
                        {
                            if (dicWindows.ContainsKey(childWindow.Name))
                            {
                                if (!HasRecords(panSession, childWindow.Card, dtCheckDoc.Rows[0]["DocumentID"].ToString()))
                                {
                                    notNullableMessage += "未填写明细:" + childWindow.Name + "\r\n;";
                                }
                            }
                            if (childWindow.GetChildPartSheets().Count > 0)
                            {
                                foreach (PanPartSheets childWindow2 in childWindow.GetChildPartSheets())
                                {
                                    if (dicWindows.ContainsKey(childWindow2.Name))
                                    {
                                        string ParentCardName = childWindow.Card.Name;
                                        string query2 = "select * from " + ParentCardName + " where sheetpointer_xid=" +
                                                   dtCheckDoc.Rows[0]["DocumentID"].ToString();
                                        DataTable dtParent = _domainDao.selectSqlExternal(panSession, query2).Tables[0];
                                        if (dtParent.Rows.Count > 0)
                                        {
                                            for (int i = 0; i < dtParent.Rows.Count; i++)
                                            {
                                                if (!HasRecords(panSession, childWindow2.Card,
                                                              dtParent.Rows[i]["id"].ToString()))
                                                {
                                                    notNullableMessage += "未填写明细:" + childWindow2.Name + "\r\n;";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            notNullableMessage += "未填写明细:" + childWindow2.Name + "\r\n;";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (notNullableMessage != "")
                {
                    throw new Exception(notNullableMessage);
                }
            }
        }

        /// <summary>
        /// Returns every edge whose expression is true, keyed by side ID, for the edge table of the
        /// whole workflow. Unlike the edge walks used for moving, empty-expression default edges
        /// are not included. The document type must be registered.
        /// </summary>
        private Hashtable DealWithCondition(PanSession panSession, DataTable sideTable, string checkDocId)
        {
            DataTable dtTable = null;
            Hashtable selectedSideTable = new Hashtable();
            string docTypeName = string.Empty;

            PanReceiptType docInfo = PanRoleStructure.GetDocType(sideTable.Rows[0]["DocType"].ToString());
            if (docInfo == null)
            {
                throw new Exception("找不到该类型的单据");
            }

            dtTable = GetDocInfoDataTable(panSession, docInfo.Sheet.GetMainPartSheet().Card.Name, sideTable.Rows[0]["DocID"].ToString(), _domainDao);


            DataTable dtCheckDoc = GetDtCheckDoc(checkDocId);
            string cardName = GetCardNameByDocType(dtCheckDoc.Rows[0]["DocType"].ToString());

            string docTypeName1 = (string)dtCheckDoc.Rows[0]["DocType"];
            string documentId = dtCheckDoc.Rows[0]["DocumentId"].ToString();

            foreach (DataRow dr in sideTable.Rows)
            {
                //PIM中存在数据时，判断是否指向对应的边
                if (dr["conditionpim"] != null && dr["conditionpim"] != System.DBNull.Value && dr["conditionpim"].ToString() != "")
                {
                    string expression = (string)dr["conditionpim"];
                    bool result = GetSideExpressionResult(panSession, expression, docTypeName1, cardName, checkDocId, documentId, string.Empty, null);
                    if (result)
                    {
                        selectedSideTable.Add(dr["SideID"].ToString(), dr["SideID"].ToString());
                    }
                }
            }
            return selectedSideTable;
        }

        /// <summary>
        /// Next node from nodeID for the session user, using the same rule as a drive. A node
        /// without outgoing edges throws when reading the first row.
        /// </summary>
        public string GetNextNodeID(PanSession panSession, string checkDocID, string nodeID)
        {
            string query = "select con.id as sideid, con.conditionpim,con.conditionpsm,con.ConditionParameters,con.nodeto_xid, doc.DocType,DocumentId from ad_checkdoc doc,ad_condition con where doc.workflow_xid=con.sheetpointer_xid  and doc.id="
                                 + checkDocID + " and con.nodefrom_xid =" + nodeID + "  ";
            DataTable dtSide = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            string docTypeName = dtSide.Rows[0]["DocType"].ToString();
            string documentId = dtSide.Rows[0]["DocumentId"].ToString();
            string CardName = GetCardNameByDocType(docTypeName);
            return SideCharge(panSession, CardName, dtSide, panSession.UserID, docTypeName, checkDocID, documentId, nodeID);
        }

        /// <summary>
        /// 取得下一节点
        /// </summary>
        /// <param name="sideTable">所有可供选择的边的内容</param>
        /// <param name="docTable">单据的内容</param>
        /// <param name="docType">单据的类型</param>
        /// <param name="cardName">card名称</param>
        /// <param name="checkDocId">流转总票id</param>
        /// <param name="documentId">单据的ID</param>
        /// <param name="nodeId">当前结点ID</param>
        /// <returns>所选择结点的ID</returns>
        private string GetNextNodeIdBySidePIMExpression(PanSession panSession, DataTable sideTable, DataTable docTable, string docType, string cardName, string checkDocId, string documentId, string nodeId)
        {
            // The first edge whose expression is true wins immediately. Otherwise the last
            // empty-expression edge is the default, and with neither it throws. Example: [false→4,
            // empty→6, empty→9] gives 9.
            string endNode = "";
            foreach (DataRow dr in sideTable.Rows)
            {
                //PIM中存在数据时，判断是否指向对应的边
                if (dr["conditionpim"] != null && dr["conditionpim"] != System.DBNull.Value && dr["conditionpim"].ToString() != "")
                {
                    string expression = (string)dr["conditionpim"];
                    bool result = GetSideExpressionResult(panSession, expression, docType, cardName, checkDocId, documentId, nodeId, null);
                    if (result)
                    {
                        return dr["nodeto_xid"].ToString();
                    }
                }
                else
                {
                    //判定为空时，设置为最终节点
                    endNode = dr["nodeto_xid"].ToString();
                }
            }
            if (endNode == "")
            {
                throw new Exception("no found open side");
            }
            return endNode;
        }


        /// <summary>
        /// Without a check document, the workflow is found from the user's organization; with one,
        /// the document's own workflow is used. It returns the Start node's check factors plus the
        /// Start node row, serialized together.
        /// </summary>
        public string GetCheckFactorByUserID(PanSession panSession, string UserID, string DocType, string CheckDocID)
        {
            object workFlowID;
            if (string.IsNullOrEmpty(CheckDocID))
            {
                workFlowID = GetWorkFlowByUserID(panSession, UserID, DocType);
            }
            else
            {
                workFlowID = GetDtCheckDoc(CheckDocID).Rows[0]["workflow_xid"].ToString();
            }
            DataTable dtBeginNode = GetDtBeginNode(workFlowID.ToString());
            DataTable dtNodeInfo = GetNodeInfoDataTable(panSession, "AD_CheckFactor", dtBeginNode);
            DataTable dtBeginNode1 = dtBeginNode.Copy();
            dtBeginNode1.TableName = "AD_Node";

            DataSet dsReturn = new DataSet();
            dsReturn.Tables.Add(dtNodeInfo.Copy());
            dsReturn.Tables.Add(dtBeginNode1);

            return CommonHelper.DataTransForm(dsReturn);
        }

        /// <summary>
        /// Looks up the check document by business record and table. When none exists the ID '0' is
        /// passed, which the expression runner still parses as a decimal.
        /// </summary>
        public bool GetExpressionResult(PanSession panSession, string sideExpression, string docType, string cardName, string documentId, string nodeID, FieldToValueCollection value)
        {
            DataTable dtt = GetCheckDoc(documentId, cardName);
            string checkDoc = "0";
            if(dtt.Rows.Count>0)
             checkDoc = dtt.Rows[0]["id"].ToString();
            return GetSideExpressionResult(panSession, sideExpression, docType, cardName, checkDoc, documentId, nodeID, value);
        }

        /// <summary>
        /// Besides returning the card name, this writes it into d_doctype.cardName for the type. An
        /// unknown type stores an empty string.
        /// </summary>
        public string GetDocTableName(PanSession panSession, string docType)
        {
            string docTableName = GetCardNameByDocType(docType);
            string sql = @"update d_doctype set cardName='" + docTableName.Replace("'", "''") + @"' where docType='" + docType.Replace("'", "''") + @"'";
            _domainDao.exec_sql(panSession, sql);
            return docTableName;
        }

        /// <summary>
        /// Check documents of one business record, found by document ID and table name rather than
        /// by check document ID.
        /// </summary>
        private DataTable GetCheckDoc(string documentID, string docTableName)
        {
            string query = " select * from ad_checkdoc  where documentid=" + documentID + " and doctablename='" + docTableName + "'";
            DataTable dtCheckDoc = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            dtCheckDoc.TableName = "AD_CheckDoc";
            return dtCheckDoc;
        }


        /// <summary>
        /// Values come from the document's card fields unless a collection is supplied. The
        /// session's UserID and RoleID, the document ID and the check document ID must parse as
        /// decimals. A failed run throws with the expression text; a successful one must yield a
        /// bool, since the result is cast directly.
        /// </summary>
        private bool GetSideExpressionResult(PanSession panSession, string sideExpression, string docType, string cardName, string checkDocID,string documentId, string nodeID, FieldToValueCollection value = null)
        {
            FieldToValueCollection fieldToValues = null;
            if (value != null)
                fieldToValues = value;
            else
                fieldToValues = GetFieldToValueCollection(panSession, cardName, documentId);

            RunServerFunctionClass runFunction = new RunServerFunctionClass();
            runFunction.UserSession = panSession;
            object resultValue = false;
            string message = "";
            PanExpressionValueType resultType = PanExpressionValueType.并且;

            ExpressionRunParameterCollection parameters = new ExpressionRunParameterCollection();
            parameters.InitializeCommonParametersByCnName(runFunction.UserSession.User, decimal.Parse(runFunction.UserSession.UserID),
                                     runFunction.UserSession.UserName, runFunction.UserSession.RoleCode, decimal.Parse(runFunction.UserSession.RoleID),
                                     runFunction.UserSession.RoleName, null, docType, "");

            parameters.Add(new ExpressionRunParameter("CurrentDocType", PanExpressionValueType.文本, docType));

            bool runResult = runFunction.SystemFunction.RunServerExpression(sideExpression, parameters, fieldToValues, PanExpressionRunType.解析表达式,
                                                                       "", docType, cardName, decimal.Parse(documentId), decimal.Parse(checkDocID),
                                                                            ref resultValue, ref resultType, ref message);
            if (runResult)
            {
                return (bool)resultValue;
            }
            else
            {
                throw new Exception("运行边表达式错误" + message + "\r\nSide Expression = " + sideExpression + ".");

            }

        }





        /// <summary>
        /// Latest in-use history row on another node whose CheckType column is 0, by descending ID.
        /// With none, it falls back to the workflow's Start node, so a caller can detect 'nothing
        /// earlier' by comparing with the current node.
        /// </summary>
        private string GetPreviousNodeID(string CheckDocID, string NodeID)
        {
            string query = "";
            if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
            {
                query = "select node_xid from(select node_xid from ad_checkinfo where  node_xid <>" + NodeID
                    + " and isusing='Y' and sheetpointer_xid=" + CheckDocID
                    + "  and checktype='0'  order by id desc) where  rownum <= 1";
            }
            else
            {
                query = "select top 1 node_xid from ad_checkinfo where sheetpointer_xid=" + CheckDocID + " and  node_xid <>" + NodeID + " and isusing='Y' and checktype=0 order by id desc";
            }
            DataTable dtCheckInfo = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            if (dtCheckInfo.Rows.Count > 0)
            {
                return dtCheckInfo.Rows[0]["node_xid"].ToString();
            }
            else
            {
                if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
                {
                    query = @"select * from (select  node.id as NodeID from ad_checkdoc checkdoc ,ad_workflow workflow ,ad_node node where checkdoc.id =" + CheckDocID + @" and checkdoc.workflow_xid =node.sheetpointer_xid and node.NodeType = 'Start') where rownum <= 1";
                }
                else
                {
                    query = @"select top 1 node.id as NodeID from ad_checkdoc checkdoc ,ad_workflow workflow ,ad_node node where checkdoc.id =" + CheckDocID + @" and checkdoc.workflow_xid =node.sheetpointer_xid and node.NodeType = 'Start'";
                }
                DataTable dt = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
                return dt.Rows[0]["NodeID"].ToString();
            }
        }

        /// <summary>
        /// Rows of a node-owned card for every node in DtNode, via an IN list. Example: node IDs 3,
        /// 7, 9 give 'in(3,7,9)'. DtNode must have at least one row, because the last row is read
        /// outside the loop.
        /// </summary>
        private DataTable GetNodeInfoDataTable(PanSession panSession, string CardName, DataTable DtNode)
        {
            ReadParameter readParameter = new ReadParameter(ParameterHelper.GetReadParameter(CardName));
            SimpleSqlObject simpleSql = new SimpleSqlObject(readParameter);
            simpleSql.FilterWhere += @"and " + CardName + ".sheetpointer_xid in(";
            for (int i = 0; i < DtNode.Rows.Count - 1; i++)
            {
                simpleSql.FilterWhere += DtNode.Rows[i]["id"].ToString() + ",";
            }
            simpleSql.FilterWhere += DtNode.Rows[DtNode.Rows.Count - 1]["id"].ToString() + ")";
            DataTable dtReturn = _domainDao.select(panSession, simpleSql).Tables[0];
            dtReturn.TableName = CardName;
            return dtReturn;
        }

        /// <summary>
        /// Node users as decimals. The cast requires username_xid to come back typed as decimal.
        /// </summary>
        public List<decimal> GetNodeUser(decimal submitUserId, decimal nodeId)
        {
            List<decimal> nodeUsers = new List<decimal>();
            foreach (DataRow dr in GetDtNodeUserWithPurview(submitUserId.ToString(), nodeId.ToString()).Select())
            {
                nodeUsers.Add((decimal)dr["username_xid"]);
            }
            return nodeUsers;
        }



        /// <summary>
        /// Serialized form of the node's users, a single AD_NodeUser table inside a data set.
        /// </summary>
        public string GetNodeUserWithPurview(string SubmitUserID, string NodeID)
        {
            DataSet dsReturn = new DataSet();
            DataTable dtNodeUser = GetDtNodeUserWithPurview(SubmitUserID, NodeID);
            dsReturn.Tables.Add(dtNodeUser.Copy());
            return CommonHelper.DataTransForm(dsReturn);
        }

        /// <summary>
        /// Serialized form of the table built below, which has no columns or rows.
        /// </summary>
        public string GetNodeUserWithPurviewByCheckDoc(PanSession panSession, string CheckDocID, string NodeID)
        {
            DataSet dsReturn = new DataSet();
            DataTable dtNodeUser = GetDtNodeUserWithPurviewByCheckDoc(panSession, CheckDocID, NodeID);
            dsReturn.Tables.Add(dtNodeUser.Copy());
            return CommonHelper.DataTransForm(dsReturn);
        }

        #region 单据流转记录
        /// <summary>
        /// 获取是否已送审
        /// </summary>
        /// <param name="checkDocId"></param>
        /// <returns></returns>
        private bool GetIsSubmit(PanSession panSession, string checkDocId)
        {
            // Grouping by ID makes every group count 1, so the scalar is 1 when any history row
            // exists. A null scalar converts to 0, giving false.
            var sql = string.Format(@"select count(ID) from ad_checkinfo where SHEETPOINTER_XID ={0} group by ID,approvedtime order by approvedtime desc", checkDocId);
            int count = Convert.ToInt32(_domainDao.selectScalar(panSession, sql));
            return count > 0 ? true : false;
        }

        /// <summary>
        /// 获取审批状态
        /// </summary>
        /// <param name="checkDocId"></param>
        /// <returns></returns>
        private bool GetCheckState(PanSession panSession, string checkDocId)
        {
            // Reads the latest history row by approval time. A missing row converts to an empty
            // string and gives false.
            var sql = string.Format(@"select top 1 isapproved from ad_checkinfo  where SHEETPOINTER_XID ={0} order by approvedtime desc", checkDocId);
            if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
            {
                sql = string.Format(@"select a.* from(select isapproved from ad_checkinfo  where SHEETPOINTER_XID ={0} order by approvedtime desc)a
                                    where rownum <=1", checkDocId);
            }
            string isApprove = Convert.ToString(_domainDao.selectScalar(panSession, sql));
            return isApprove == "Y" ? true : false;
        }

        /// <summary>
        /// 判断单据是否退回开始节点
        /// </summary>
        /// <param name="checkDocId">流转单据</param>
        /// <returns></returns>
        private bool GetIsReturnedStart(PanSession panSession,string checkDocId)
        {
            // True when the document's current node is a Start node and LastCheckTime is later
            // than DocCreateTime, meaning it has moved since creation. UpdateCheckDoc sets
            // LastCheckTime on each move.
            var sql = string.Format(@"select count(1)
                                        from ad_node n left join ad_checkdoc d
                                        on n.id=d.nextnode_xid 
                                        where d.lastchecktime>d.doccreatetime and n.nodetype='Start' and d.ID={0}", checkDocId);
            var result =_domainDao.selectScalar(panSession, sql);
            int count = 0;
            count = Convert.ToInt32(result);
            if (count == 1)
            {
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Latest approved in-use history row by ID, or an empty table. Fetch logic and
        /// CheckCanFetchWorkFlowDocument branch on whether it is empty.
        /// </summary>
        private DataTable GetDtCheckInfoLastTime(PanSession panSession, string checkDocID)
        {
            string query = "";
            if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
            {
                query = "select * from (" + @"select * from ad_checkinfo where sheetpointer_xid=" + checkDocID
                                               + @" and isusing='Y' and isapproved='Y' order by id desc) where rownum<=1";
            }
            else
            {
                query = @"select top 1 * from ad_checkinfo where sheetpointer_xid=" + checkDocID
                                    + @" and isusing='Y' and isapproved='Y'   order by id desc";
            }
            return _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
        }

        /// <summary>
        /// Every edge of the document's workflow joined with the document's own columns, one row
        /// per edge. A workflow without edges throws.
        /// </summary>
        private DataTable GetDtConditionByCheckDocID(string CheckDocID)
        {
            string query = "select con.id as SideID, DocType,Documentid as DocID,NextNode_xID,CreateByUserName_xID,WorkFlow_xID,FinanceLeader_xID,Credenceman_xID,NodeFrom_xID,Nodeto_xID," +
                                    "Conditionpsm,Conditionpim,ConditionName,ConditionParameters from ad_checkdoc doc,ad_condition con where doc.workflow_xid=con.sheetpointer_xid   and doc.id=" + CheckDocID;
            DataTable dtTable = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            if (dtTable.Rows.Count < 1)
            {
                throw new Exception("根据此CheckDocID找不到边信息" + CheckDocID);
            }
            return dtTable;
        }

        /// <summary>
        /// Approvers of other nodes of this document whose approvals are still in use.
        /// DriveWorkFlow uses it to decide second-approval auto passes.
        /// </summary>
        private DataTable GetDTHasCheckedUsers(PanSession panSession, string NodeID, string CheckDocID)
        {
            string query = @"select approveduser_xid from ad_checkinfo where node_xid<>" + NodeID +
                 " and sheetpointer_xid=" + CheckDocID + " and isapproved='Y' and isusing='Y'";
            return _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
        }

        /// <summary>
        /// An empty, '0' or '-1' submitter uses an inner join, listing only node users that exist
        /// in D_User. Any other value uses left joins, so unmatched node users appear with null ID
        /// and name.
        /// </summary>
        private DataTable GetDtNodeUserWithPurview(string SubmitUserID, string NodeID)
        {
            string query = "";

            if (SubmitUserID == "" || SubmitUserID == "0" || SubmitUserID == "-1")
            {
                query = "select username_xid,name as CheckUserName  from ad_nodeuser,d_user where d_user.id=ad_nodeuser.username_xid and ad_nodeuser.sheetpointer_xid=" + NodeID;
            }
            else
            {
                query = "select  D_User.id as username_xid,D_User.Name as CheckUserName  from AD_NodeUser nodeUser";
                query += @" Left Outer Join ad_node node On  node.ID = nodeUser.sheetpointer_xid left outer join D_User D_User on NodeUser.UserName_Xid= D_User.id" +
                         "  where nodeUser.sheetpointer_xid=" + NodeID;
            }
            DataTable dtNodeUser = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            dtNodeUser.TableName = "AD_NodeUser";
            return dtNodeUser;
        }

        /// <summary>
        /// Card name of the main part of the type's sheet, or an empty string for an unregistered
        /// type.
        /// </summary>
        public string GetCardNameByDocType(string DocType)
        {
            PanReceiptType panReceiptType = PanRoleStructure.GetDocType(DocType);
            if (panReceiptType != null)
            {
                return panReceiptType.Sheet.GetMainPartSheet().Card.Name;
            }
            else
                return "";
        }


        public DataTable GetDtNodeUserWithPurviewByCheckDoc(PanSession panSession, string CheckDocID, string NodeID)
        {
            // Returns a new table with no columns or rows.
            DataTable checkerdt = new DataTable();
            return checkerdt;
        }

        #endregion

        /// <summary>
        /// Runs a ';'-separated list of server procedures for the check document. An empty string
        /// does nothing, and the document ID and type are read from AD_CheckDoc for each call.
        /// </summary>
        private void RunDriveWorkFlowExecutive(PanSession panSession, string executiveValue, string checkDocID, string cardName)
        {
            if (executiveValue == "")
                return;
            string query = "select checkDoc.DocumentID as documentID,checkDoc.doctype from AD_CheckDoc checkDoc left outer join ad_node node on checkDoc.NextNode_Xid=node.id left outer join Ad_WorkFlow workFlow on node.sheetpointer_Xid = workFlow.Id where checkDoc.id =" + checkDocID;
            DataTable dtDoc = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            string documentId = dtDoc.Rows[0]["documentID"].ToString();

            string userCode = panSession.User;
            string docType = dtDoc.Rows[0]["doctype"].ToString();

            /** 可通过标点,使执行过程出现换行 */
            executiveValue = executiveValue.Replace("\n", ";");
            // Newlines count as separators too, and each piece is one server function call run in
            // order. Example: 'a;b' followed by a newline and 'c' runs a, b, then c.
            string[] str = StringProecss.SplitBy(executiveValue, ";", false);

            foreach (string value in str)
            {
                RunDriveWorkFlowDBProcedure(panSession, value, checkDocID, cardName, query, dtDoc, documentId, userCode, docType);
            }
        }

        #region 外部流程

        /// <summary>
        /// Runs one named server function against the business record and check document. Both IDs
        /// must parse as decimals, and a false result throws with the returned message.
        /// </summary>
        private bool RunDriveWorkFlowDBProcedure(PanSession panSession, string ExecutiveName, string checkDocID, string cardName,
                                                string strSqlDocumentID, DataTable checkTable,
                                                string documentId, string userCode, string docType)
        {
            bool runResult = false;
            string message = "";
            object[] result = new object[0];
            _panServiceStub.RunServerFunction(panSession, ExecutiveName, cardName, null, decimal.Parse(documentId), null, docType,
                                            decimal.Parse(checkDocID), null, ref result, ref runResult, ref message);

            if (!runResult)
            {
                throw new Exception("流转时执行外部程序出错" + "\r\n" + message);
            }

            return true;
        }

        /// <summary>
        /// Sends the document from nodeID back to the previous node in its history, as the session
        /// user. The user must not have approved there already and must be allowed to act. The
        /// previous node must allow reversal.
        /// </summary>
        public void SendWorkFlowDocBackToPreviousNode(PanSession panSession, string checkDocID, string nodeID, CheckInfoData checkInfoModel)
        {
            if (HasApproved(panSession, panSession.UserID, checkDocID, nodeID))
            {
                throw new Exception("您或您指定的待审人已经审批过此单据,请勿重复审批,此单据需要会审");
            }

            string previousNodeID = "";
            DataTable dtNode = GetDtNodeByID(nodeID);
            string procedurename = dtNode.Rows[0]["ProcedureBeforeBack"].ToString();
            string procedureafter = dtNode.Rows[0]["ProcedureAfterBack"].ToString();

            DataTable dtCheckDoc = GetDtCheckDoc(checkDocID);
            string cardName = GetCardNameByDocType(dtCheckDoc.Rows[0]["DocType"].ToString());
            string nodetitleDescription = ProcessValueType.ToString(dtNode.Rows[0]["TitleDescription"].ToString(), "");
            string submitUserID = panSession.UserID;

            if (!CheckDocUpdate(panSession, submitUserID, checkDocID, nodeID))
            {
                throw new Exception("当前用户没有审批权限或单据已经流转");
            }

            previousNodeID = GetPreviousNodeID(checkDocID, nodeID);

            if (GetCanReverse(panSession, previousNodeID) != "Y")
            {
                throw new Exception("上一节点不允许单据退回");
            }

            if (!StringProecss.IsNullOrBlank(procedurename))
            {
                RunDriveWorkFlowExecutive(panSession, procedurename, checkDocID, cardName);
            }

            // Both the previous node's and this node's history rows are then marked unused, so
            // both are approved afresh.
            BackToPreviousNode(panSession, submitUserID, checkDocID, previousNodeID, nodeID,
                                    checkInfoModel, nodetitleDescription, cardName);
            ReSetIsUsing(panSession, checkDocID, previousNodeID);
            ReSetIsUsing(panSession, checkDocID, nodeID);
            if (!StringProecss.IsNullOrBlank(procedureafter))
            {
                RunDriveWorkFlowExecutive(panSession, procedureafter, checkDocID, cardName);
            }
            // ProcedureBackIn is read from the previous node after the move, matching the fetch
            // and reject paths.
            var procedureBackIn = GetDtNodeByID(previousNodeID).Rows[0]["ProcedureBackIn"];
            //退回到上一节点后，执行当前节点的”进入时执行过程“流程
            if (!Check.IsNullOrDBNull(procedureBackIn) && procedureBackIn.ToString() != "")
            {
                RunDriveWorkFlowExecutive(panSession, procedureBackIn.ToString(), checkDocID, cardName);
            }
        }

        /// <summary>
        /// Order matters. The history row is written at the node being left, which also deletes
        /// this user's pending row there. Then the document is repointed, and AssignCheckUser
        /// replaces all pending rows with the previous node's approvers; every row targets pUserID
        /// instead when it is given.
        /// </summary>
        public void BackToPreviousNode(PanSession panSession, string userID, string checkDocID, string PreviousNodeID,
                                        string NodeID, CheckInfoData checkInfoModel, string nodeTitleDescription, string cardName, string pUserID = "")
        {
            CreateCheckInfo(panSession, userID, checkDocID, NodeID, "N", nodeTitleDescription, checkInfoModel);
            UpdateCheckDoc(panSession, checkDocID, PreviousNodeID);
            AssignCheckUser(panSession, checkDocID, PreviousNodeID, pUserID);
        }

        /// <summary>
        /// Overload without a sub check document ID; an empty string is stored.
        /// </summary>
        private void CreateCheckInfo(PanSession panSession, string approvedUserID, string CheckDocID, string NodeID, string IsUsing,
                                     string ApprovedTitle, CheckInfoData checkInfo)
        {
            CreateCheckInfo(panSession, approvedUserID, CheckDocID, NodeID, IsUsing, ApprovedTitle, checkInfo, "");
        }

        /// <summary>
        /// Inserts one AD_CheckInfo row, with the CheckType enum stored as its integer value and
        /// IsApproved as 'Y' or 'N'. It then deletes the approver's pending ad_checkuser row for
        /// the node, which is what lowers the pending count used by the multi-vote logic.
        /// </summary>
        private void CreateCheckInfo(PanSession panSession, string approvedUserID, string CheckDocID, string NodeID, string IsUsing,
                                     string ApprovedTitle, CheckInfoData checkInfo, string SubCheckDocID)
        {
            NameValueCollection updCollection = new NameValueCollection();
            updCollection.Add("SheetPointer_xID", CheckDocID);
            updCollection.Add("ApprovedUser_xID", approvedUserID);
            updCollection.Add("Node_xID", NodeID);
            updCollection.Add("ApprovedTime", DateTime.Now.ToString(DateFormat));
            updCollection.Add("IsUsing", IsUsing);
            updCollection.Add("ApprovedTitle", ApprovedTitle);
            updCollection.Add("SubCheckDocID", SubCheckDocID);

            string checkResult = SqlHelper.getSafeParam(checkInfo.CheckResult);

            updCollection.Add("CheckResult", checkResult);
            updCollection.Add("IsApproved", checkInfo.IsApproved ? "Y" : "N");
            updCollection.Add("CAInfo", checkInfo.CA);
            updCollection.Add("CheckType", ((int)checkInfo.CheckType).ToString());
            _metaService.CreateSingle(panSession, "AD_CheckInfo", updCollection, null);

            DeleteCheckUser(panSession, CheckDocID, NodeID, approvedUserID);
        }

        /// <summary>
        /// Always stamps LastCheckTime with the database clock. An empty nodeID leaves the position
        /// unchanged, which is how a waiting multi-vote node records activity.
        /// </summary>
        private void UpdateCheckDoc(PanSession panSession, string RecordID, string nodeID)
        {
            string updSql = "";
            string getdateMethod = "getdate()";
            if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
            {
                getdateMethod = "sysdate";
            }
            if (nodeID != "")
                updSql = "update ad_checkdoc set LastCheckTime=" + getdateMethod + ",nextnode_xid=" + nodeID + " where id = " + RecordID;
            else
                updSql = "update ad_checkdoc set LastCheckTime=" + getdateMethod + " where id = " + RecordID;

            _domainDao.exec_sql(panSession, updSql);
        }

        /// <summary>
        /// The node's CANREVERSE value, or an empty string when null or missing. Callers compare it
        /// with 'Y'.
        /// </summary>
        private string GetCanReverse(PanSession panSession, string NodeID)
        {
            string query = "select CANREVERSE from ad_node where id=" + NodeID;
            object ob = _domainDao.selectScalar(panSession, query);
            if (ob != null && ob != DBNull.Value && ob.ToString() != "")
            {
                return ob.ToString();
            }
            else return "";
        }

        /// <summary>
        /// Keeps only the session user's pending row for the node, removing the others.
        /// </summary>
        private void DeleteOtherCheckUser(PanSession panSession, string checkDocID, string CheckNodeID)
        {
            string deleteSql = "delete from ad_checkuser where checkdocid_xid=" + checkDocID
                               + " and fromnodeid_xid=" + CheckNodeID + " and touser_xid<>" + panSession.UserID;
            _domainDao.exec_sql(panSession, deleteSql);
        }

        /// <summary>
        /// Approvers for a node, computed without an explicit assignment.
        /// </summary>
        public List<string> GetChecker(PanSession panSession, string CheckDocID, string NextNodeID)
        {
            return GetChecker(panSession, CheckDocID, NextNodeID, "");
        }

        /// <summary>
        /// With AssignUsers set, only those users are returned. Otherwise node users, appointed
        /// relations and expression results are unioned in that order, with duplicates dropped and
        /// first occurrence kept.
        /// </summary>
        public List<string> GetChecker(PanSession panSession, string CheckDocID, string NextNodeID, string AssignUsers)
        {
            DataTable dtCheckDoc = GetDtCheckDoc(CheckDocID);
            DataTable dtNextNode = GetDtNodeByID(NextNodeID);

            string docTypeName = (string)dtCheckDoc.Rows[0]["DocType"];
            string docId = dtCheckDoc.Rows[0]["DocumentId"].ToString();
            string[] checkerByNodeUsers = null;
            string[] checkerByAppoints = null;
            string[] checkerByExpress = null;
            string[] checkerByAssign = null;
            // Assigned IDs are normalized through decimal parsing, so '007' becomes '7'. An empty
            // or non-numeric entry throws FormatException.
            if (AssignUsers != "")
                checkerByAssign = Array.ConvertAll(AssignUsers.Split(','), s => decimal.Parse(s).ToString());
            else
            {
                // 判断用户组中的审批人
                checkerByNodeUsers = GetCheckerByNodeUser(panSession, dtCheckDoc, NextNodeID, docTypeName, docId);
                // 判断根据审批关系指定审批人
                checkerByAppoints = GetCheckerByAppoint(panSession, dtCheckDoc, NextNodeID);
                //判断根据计算表达式指定审批人
                checkerByExpress = GetCheckerByExpression(panSession, dtCheckDoc, NextNodeID);
            }
            //get all checkers
            List<string> checkers = new List<string>();
            if (checkerByNodeUsers != null)
            {
                foreach (string checkerById in checkerByNodeUsers)
                {
                    if (!checkers.Contains(checkerById))
                        checkers.Add(checkerById);
                }
            }
            if (checkerByAppoints != null)
            {
                foreach (string checkerById in checkerByAppoints)
                {
                    if (!checkers.Contains(checkerById))
                        checkers.Add(checkerById);
                }
            }
            if (checkerByExpress != null)
            {
                foreach (string checkerById in checkerByExpress)
                {
                    if (!checkers.Contains(checkerById))
                        checkers.Add(checkerById);
                }
            }
            if (checkerByAssign != null)
            {
                foreach (string checkerById in checkerByAssign)
                {
                    if (!checkers.Contains(checkerById))
                        checkers.Add(checkerById);
                }
            }
            return checkers;


        }

        public List<string> AssignCheckUser(PanSession panSession, string CheckDocID, string NextNodeID)
        {
            return AssignCheckUser(panSession, CheckDocID, NextNodeID, "");

        }

        /// <summary>
        /// Deletes every pending row of the document, not just those of one node, then inserts one
        /// row per computed approver. It also updates CheckTicket and returns the approver list.
        /// </summary>
        private List<string> AssignCheckUser(PanSession panSession, string CheckDocID, string NextNodeID, string AssignUsers, string ToUserID = "")
        {
            DeleteCheckUser(panSession, CheckDocID);
            List<string> checkers = GetChecker(panSession, CheckDocID, NextNodeID, AssignUsers);
            DataTable dtNextNode = GetDtNodeByID(NextNodeID);
            string insert = "insert into ad_checkuser(id, CheckDocID_xID, FromNodeID_xID, ToUser_xID,  Description, CheckType)" +
                                  "values({0},{1},{2},{3},'{4}','{5}')";
            int checkerCount = checkers.Count;
            // Reserves a block of IDs in one sequence update. Example: CURRENTNEXT 100 and three
            // approvers gives rows 100, 101 and 102, with CURRENTNEXT stored as 103.
            int nextID = getNextID(panSession, "AD_CheckUser", checkerCount);
            string ToUser = "";
            string descn = "";
            string checkType = "Normal";
            string[] sqlList = new string[checkerCount];
            descn = ProcessValueType.ToString(dtNextNode.Rows[0]["titleDescription"], "");
            for (int i = 0; i < checkerCount; i++)
            {
                // With ToUserID set, every row targets that user, while the number of rows still
                // follows the approver count.
                if (ToUserID == "")
                {
                    ToUser = ProcessValueType.ToString(checkers[i], "-1");
                }
                else
                {
                    ToUser = ToUserID;
                }
                sqlList[i] = string.Format(insert, nextID, CheckDocID, NextNodeID, ToUser, descn, checkType);
                nextID++;
            }
            _domainDao.ExecuteNonQueryList(panSession, sqlList);
            DataTable dtNode = GetDtNodeByID(NextNodeID);
            // With ticketqty 0, every approver must vote. Otherwise the quota is capped at the
            // approver count. Example: ticketqty 2 with five approvers stores 2, and ticketqty 4
            // with three approvers stores 3.
            int ticketqty = int.Parse(dtNode.Rows[0]["ticketqty"].ToString());
            if (ticketqty == 0)
            {
                _domainDao.exec_sql(panSession, "update ad_checkdoc set CheckTicket =" + checkers.Count + " where id =" + CheckDocID);
            }
            else
            {
                int ticket = ticketqty < checkers.Count ? ticketqty : checkers.Count;
                _domainDao.exec_sql(panSession, "update ad_checkdoc set CheckTicket =" + ticket + " where id =" + CheckDocID);
            }
            return checkers;
        }

        /// <summary>
        /// Marks unused every history row of the document with an ID greater than an in-use row of
        /// the target node picked by the subquery. Example: if that row is 40, rows 55, 60 and 70
        /// become unused.
        /// </summary>
        private void ResetCheckInfoAfterNode(PanSession panSession, string checkDocID, string BackNodeID)
        {
            string sqlReSetCheckInfo = "";
            if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
            {
                sqlReSetCheckInfo = "update ad_checkinfo set isusing='N' where sheetpointer_xid= " + checkDocID
                        + " and  id > (select id from (select id from ad_checkinfo where sheetpointer_xid=" + checkDocID + " and isusing='Y' and node_xid=" + BackNodeID + ") where rownum <= 1)";
            }
            else
            {
                sqlReSetCheckInfo = "update ad_checkinfo set isusing='N' where sheetpointer_xid= " + checkDocID
               + " and  id>(select top 1 id from ad_checkinfo where sheetpointer_xid=" + checkDocID + "and isusing='Y' and node_xid=" + BackNodeID + ")";
            }
            _domainDao.exec_sql(panSession, sqlReSetCheckInfo);
        }

        /// <summary>
        /// Marks every history row of the document at this node unused, whatever its approval
        /// state.
        /// </summary>
        private void ReSetIsUsing(PanSession panSession, string checkDocID, string NodeID)
        {
            string query = "update ad_checkinfo  set IsUsing='N'  where SheetPointer_xID=" + checkDocID + "and node_xid=" + NodeID;
            _domainDao.exec_sql(panSession, query);
        }

        /// <summary>
        /// Deletes all pending approver rows of the document, used when it reaches End or is
        /// rejected to Start.
        /// </summary>
        private void DeleteCheckUser(PanSession panSession, string checkDocID)
        {
            string query = "delete from ad_checkuser where checkdocid_xid=" + checkDocID;
            _domainDao.exec_sql(panSession, query);
        }

        /// <summary>
        /// Deletes one user's pending row for one node; CreateCheckInfo calls it after recording
        /// that user's action.
        /// </summary>
        public void DeleteCheckUser(PanSession panSession, string CheckDocID, string Node_xID, string approvedUserID)
        {
            var sql = "delete from ad_checkuser where checkdocid_xid=" + CheckDocID + " and fromnodeid_xid=" + Node_xID + " and touser_xid=" + approvedUserID;
            _domainDao.exec_sql(panSession, sql);
        }

        /// <summary>
        /// Reads the business record when there are edges, then delegates the edge choice. That
        /// choice throws when no edge is true and none is a default.
        /// </summary>
        private string SideCharge(PanSession panSession, string cardName, DataTable sideTable, string UserID, string docType,
                                  string checkDocId, string documentId, string nodeId)
        {
            DataTable docTable = null;
            if (sideTable.Rows.Count > 0)
            {
                docTable = ReadHelper(panSession, cardName, Convert.ToDecimal(documentId)).Tables[0];
            }
            return GetNextNodeIdBySidePIMExpression(panSession, sideTable, docTable, docType, cardName, checkDocId, documentId, nodeId);
        }

        #region public 复用代码-- 避免后续文件修改导致数据异常

        /// <summary>
        /// Reads one record of a card through the DAO's generic select, filtering on the card's ID
        /// field. An unknown card name makes tCard null and throws.
        /// </summary>
        private DataSet ReadHelper(PanSession panSession, string cardname, decimal id)
        {
            PanCard tCard = PanCardStructure.GetCardByName(cardname);
            string query = " and " + tCard.Name + "." + tCard.IdField.Name + " = " + id;
            ReadCommonParameter readParameter = new ReadCommonParameter(tCard);
            SimpleSqlObject simpleSql = new SimpleSqlObject(readParameter);
            simpleSql.FilterWhere = query;
            return _domainDao.select(panSession, simpleSql);
        }



        /// <summary>
        /// Node users whose optional condition holds for the business record, and who, when
        /// DoesOwnCompany is 'Y', belong to the creator's company. The creator must exist in
        /// d_user, because the company lookup calls ToString on the result.
        /// </summary>
        public string[] GetCheckerByNodeUser(PanSession panSession, DataTable dtCheckDoc, string NextNodeID, string docTypeName, string docId)
        {
            string createByUser = dtCheckDoc.Rows[0]["CreateByUserName_xID"].ToString();
            //创建人所在的单位
            string createByUserCompany = _domainDao.selectScalar(panSession, @"select company_xid from d_user where id=" + createByUser).ToString();

            //查询节点上的审批人及其条件表达式
            string sql = @"select nodeUser.username_xid,nodeUser.conpsm,nodeUser.conpim,nodeUser.conpara,nodeUser.doesowncompany ,userinfo.company_xid
from ad_nodeuser nodeUser left join D_user userinfo on nodeUser.username_xid =userinfo.id where nodeUser.sheetpointer_xid = " + NextNodeID;


            DataTable dtNodeUser = _domainDao.selectSqlWithoutCheck(sql, null).Tables[0];
            PanReceiptType rt = PanRoleStructure.GetDocType(docTypeName);
            string sheetName = rt.Sheet.Name;
            string cardName = rt.Sheet.GetMainPartSheet().Card.Name;

            DataTable dtCheckDocOrder = ReadHelper(panSession, cardName, Convert.ToDecimal(docId)).Tables[0];

            string conPSM = "";
            string conPara = "";
            string doesOwnCompany = "N";
            string userCompanyId = "";
            string checkerID = "";

            List<string> checkerList = new List<string>();
            foreach (DataRow dr in dtNodeUser.Rows)
            {
                checkerID = dr["username_xid"].ToString();
                conPSM = dr["conPSM"].ToString();
                conPara = dr["conPARA"].ToString();
                doesOwnCompany = dr["DoesOwnCompany"].ToString();
                userCompanyId = dr["company_xid"].ToString();

                // A non-empty conPSM is evaluated with its parameters against the business record;
                // a false result skips that user.
                if (conPSM != "")
                {
                    if (!_metaService.GetBoolExpressionValue(panSession, dtCheckDocOrder, conPSM, conPara))
                    {
                        continue;
                    }

                }
                if (doesOwnCompany == "Y")
                {
                    if (createByUserCompany != userCompanyId)
                    {
                        continue;
                    }
                }
                checkerList.Add(checkerID);
            }
            return checkerList.ToArray();
        }

        /// <summary>
        /// Two modes, chosen by the next node. OnlyDepartmentManager='Y' yields the manager of the
        /// applicant organization. Otherwise an AppointUser_xID relation yields workflow-role users
        /// of the applicant's company, filtered by department. With neither set, the result is
        /// empty.
        /// </summary>
        public string[] GetCheckerByAppoint(PanSession panSession, DataTable dtCheckDoc, string NextNodeID)
        {
            string checkDocID = dtCheckDoc.Rows[0]["ID"].ToString();
            string checkDocCreateByUserID = dtCheckDoc.Rows[0]["CreateByUserName_xID"].ToString();
            string checkDocCardName = dtCheckDoc.Rows[0]["DocTableName"].ToString();
            string checkDocCardRecordID = dtCheckDoc.Rows[0]["DocumentID"].ToString();

            List<string> checkerByNodeUserIds = new List<string>();
            DataTable dtNextNode = GetDtNodeByID(NextNodeID);

            string appointUsers = ProcessValueType.ToString(dtNextNode.Rows[0]["AppointUser_xID"], "");
            string onlyDepartmentManager = ProcessValueType.ToString(dtNextNode.Rows[0]["OnlyDepartmentManager"], "N");

            if (onlyDepartmentManager == "Y")
            {

                // The applicant organization comes from the summary row in ZS_EXT_DOCDATA when one
                // exists for the business record. A blank manager adds nobody, with no error.
                string queryTemplate = @" select a.applyorgid,c.manager_xid            
                                                 from ZS_EXT_DOCDATA a left join ad_checkdoc b
                                                 on a.checkdocid=b.id left join d_organization c
                                                 on c.id=a.applyorgid
                                                 where b.doctablename='{0}' and b.documentid={1}";
                var query = string.Format(queryTemplate, checkDocCardName, checkDocCardRecordID);
                DataTable dtOrgInfo = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
                if (dtOrgInfo != null && dtOrgInfo.Rows.Count > 0)
                {
                    //一般审批人即当前部门负责人，找到立即返回
                    string orgManager = Convert.ToString(dtOrgInfo.Rows[0]["manager_xid"]);
                    if (!string.IsNullOrWhiteSpace(orgManager))
                        checkerByNodeUserIds.Add(orgManager);
                }
                else  //中间表中无数据时，根据单据数据字段对照查询单据的部门信息
                {
                    string docType = dtCheckDoc.Rows[0]["DocType"].ToString();
                    // Without a summary row, the organization column named in the field mapping is
                    // read from the business table. Any failure inside the try, including the
                    // specific messages thrown there, is replaced by one missing-field message.
                    object obApplyOrgIDField = _domainDao.selectScalar(panSession, "select APPLYORGIDFIELD from ZS_EXT_DOC_FCONTRAST where DocType='" + docType + "'");
                    if (obApplyOrgIDField == null)
                    {
                        throw new Exception("未在" + docType + "单据数据字段对照中配置对应的字段信息");
                    }
                    string applyOrgIDField = obApplyOrgIDField.ToString();
                    if (applyOrgIDField.Length > 0)
                    {
                        try
                        {
                            string applyOrgID = _domainDao.selectScalar(panSession, "select " + applyOrgIDField + " from " + checkDocCardName + " where id = " + checkDocCardRecordID).ToString();
                            if (applyOrgID.Length > 0)
                            {
                                //获取部门负责人
                                string userId = _domainDao.selectScalar(panSession, "select Manager_Xid from D_Organization  where id=" + applyOrgID).ToString();
                                if (userId != "")
                                    checkerByNodeUserIds.Add(userId);
                                else
                                    throw new Exception("未配置部门" + applyOrgID + "负责人信息");
                            }
                            else
                                throw new Exception("未配置单据" + docType + "数据字段对照的部门字段信息");

                        }
                        catch (Exception)
                        {
                            throw new Exception("根据单据" + docType + "数据字段对照中配置，在单据未找到对应对应字段:" + checkDocCardName + "." + applyOrgIDField);
                        }
                    }
                    else
                    {
                        throw new Exception("未在单据" + docType + "数据字段对照中配置对应的字段信息");
                    }
                }
            }
            else if (appointUsers != "")
            {
                // Appointed relation. The company is derived from the applicant organization by
                // walking up to an ISCOMPANY organization, or taken from the creator's company
                // when the mapping fallback is used.
                string checkOrgID = "";
                string checkCompanyID = "";

                string substringFunction = "substring";
                if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
                {
                    substringFunction = "substr";
                }

                string sql = string.Format(@"select b.DOCTABLENAME, b.id,b.documentid,a.applyorgid,a.applyamount,a.payamount,a.notes,a.billcode,c.code,
                                                (select id from d_organization org where org.code=" + substringFunction + @"(c.code,1,3)) as companyid
                                                from ZS_EXT_DOCDATA a left join ad_checkdoc b
                                                on a.checkdocid=b.id left join d_organization c
                                                on c.id=a.applyorgid
                                                where b.doctablename='{0}' and b.documentid={1}", checkDocCardName, checkDocCardRecordID);


                DataTable dt_getCompanyId = _domainDao.selectSqlWithoutCheck(sql, null).Tables[0];

                //查询附加表的字段
                string companyId = "";

                if (dt_getCompanyId != null && dt_getCompanyId.Rows.Count > 0)
                {
                    companyId = GetCompanyID(dt_getCompanyId.Rows[0]["applyorgid"].ToString());
                    checkOrgID = dt_getCompanyId.Rows[0]["applyorgid"].ToString();

                }
                else //未查询到附加表的内容，去对照表中查询
                {
                    string docType = dtCheckDoc.Rows[0]["DocType"].ToString();
                    object obApplyOrgIDField = _domainDao.selectScalar(panSession, "select APPLYORGIDFIELD from ZS_EXT_DOC_FCONTRAST where DocType='" + docType + "'");
                    if (obApplyOrgIDField == null)
                    {
                        throw new Exception("未在" + docType + "单据数据字段对照中配置对应的字段信息");
                    }
                    string applyOrgIDField = obApplyOrgIDField.ToString();
                    if (applyOrgIDField.Length > 0)
                    {
                        try
                        {
                            string applyOrgID = _domainDao.selectScalar(panSession, "select " + applyOrgIDField + " from " + checkDocCardName + " where id = " + checkDocCardRecordID).ToString();
                            if (applyOrgID.Length > 0)
                            {
                                //获取制单人所在单位
                                companyId = GetUserCompany(panSession, checkDocCreateByUserID);
                                checkOrgID = applyOrgID;

                            }
                            else
                                throw new Exception("未配置单据" + docType + "数据字段对照的部门字段信息");

                        }
                        catch (Exception)
                        {
                            throw new Exception("根据单据" + docType + "数据字段对照中配置，在单据未找到对应对应字段:" + checkDocCardName + "." + applyOrgIDField);
                        }
                    }
                    else
                    {
                        throw new Exception("未在单据" + docType + "数据字段对照中配置对应的字段信息");
                    }
                }

                // Roles of the relation are restricted to users whose d_user company is the
                // derived company.
                string query = @"select id,company_xid,usercode_xid,RelationName_xid from AD_WorkFlowRole "
                                    + "where relationname_xid=" + appointUsers.ToString()
                                    + " and exists(select 1 from d_user r1  where r1.id = AD_WorkFlowRole.usercode_xid and r1.company_xid = " + companyId + ")";
                string quer1 = "select RELATIONNAME from AD_WorkFlowRelation where id=" + appointUsers.ToString();
                DataTable dtRelationName = _domainDao.selectSqlWithoutCheck(quer1, null).Tables[0];
                string relationName = dtRelationName.Rows[0]["RELATIONNAME"].ToString();
                DataTable dtWorkFlowRole = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
                string query2 = @"select orgname_xid,childcanuse from AD_WorkFlowRoleDepart "
                                + @" where sheetpointer_xid=" + DBDialect.NamedPrefix + @"XID";
                IDbParameters parms2 = ParamUtil.getDbParameters();

                parms2.Add("XID", DbType.Decimal);
                // A role without department rows applies everywhere. Otherwise it applies when a
                // department equals the applicant organization, or when childcanuse is 'Y' and the
                // applicant organization lies below that department.
                foreach (DataRow dr in dtWorkFlowRole.Rows)
                {
                    string theID = dr["id"].ToString();
                    string ApprovedUser = dr["usercode_xid"].ToString();
                    parms2.SetValue("XID", theID);
                    DataTable dtWorkFlowRoleDepart = _domainDao.selectSqlWithoutCheck(query2, parms2).Tables[0];
                    if (dtWorkFlowRoleDepart.Rows.Count == 0)
                    {
                        checkerByNodeUserIds.Add(ApprovedUser);
                    }
                    else
                    {
                        foreach (DataRow drd in dtWorkFlowRoleDepart.Rows)
                        {
                            string orgId = drd["orgname_xid"].ToString();
                            string canuse = drd["childcanuse"].ToString();
                            if (orgId == checkOrgID)
                            {
                                checkerByNodeUserIds.Add(ApprovedUser);
                                break;
                            }
                            else
                                if (canuse == "Y")
                                {
                                    if (CheckIsChild2(orgId, checkOrgID))
                                    {
                                        checkerByNodeUserIds.Add(ApprovedUser);
                                        break;
                                    }
                                }
                        }
                    }
                    // For this one relation name, the creator is removed when more than one
                    // approver has been collected. The check runs after each role is processed.
                    if (checkerByNodeUserIds.Count > 1)
                    {
                        if (relationName == "部门负责人（多人且不允许自审）")
                        {
                            if (checkerByNodeUserIds.Contains(checkDocCreateByUserID))
                            {
                                checkerByNodeUserIds.Remove(checkDocCreateByUserID);
                            }

                        }
                    }
                }
            }
            return checkerByNodeUserIds.ToArray();
        }
        /// <summary>
        /// Walks up Organization_Node from orgID until an organization with ISCOMPANY='Y' is found.
        /// Reaching a node without a parent throws when reading the first row.
        /// </summary>
        private string GetCompanyID(string orgID)
        {
            DataTable dt = _domainDao.selectSqlWithoutCheck("select * from D_ORGANIZATION where id=" + orgID, null).Tables[0];
            if (dt.Rows[0]["ISCOMPANY"].ToString() == "Y")
            {
                return orgID;
            }
            else
            {
                DataTable dt1 = _domainDao.selectSqlWithoutCheck("select * from ORGANIZATION_node  where ID=(select PARENTID from ORGANIZATION_node where RECORDID=" + orgID + ")", null).Tables[0];
                string parentOrgID = dt1.Rows[0]["RECORDID"].ToString();
                return GetCompanyID(parentOrgID);
            }
        }
        /// <summary>
        /// Runs the node's AppointCheckerExpression, if any, for the document. It returns null when
        /// none is set, which GetChecker skips. documentID must come back typed as decimal.
        /// </summary>
        private string[] GetCheckerByExpression(PanSession panSession, DataTable dtCheckDoc, string NextNodeID)
        {
            string userCode = panSession.User;
            string checkDocID = dtCheckDoc.Rows[0]["ID"].ToString();
            string checkDocCreateByUserID = dtCheckDoc.Rows[0]["CreateByUserName_xID"].ToString();


            DataTable dtNextNode = GetDtNodeByID(NextNodeID);
            //单据类型
            string docType = dtCheckDoc.Rows[0]["doctype"].ToString();
            //单据Id
            decimal documentId = (decimal)dtCheckDoc.Rows[0]["documentID"];
            //单据存储卡片名称
            string cardName = dtCheckDoc.Rows[0]["doctablename"].ToString();
            //指定审批人表达式
            string appointCheckerExpression =
                ProcessValueType.ToString(dtNextNode.Rows[0]["AppointCheckerExpression"], "");

            //没有指定审批人表达式时，表达式返回为空
            if (appointCheckerExpression == "")
            {
                return null;
            }
            //执行指定审批人表达式，返回所有审批人
            List<string> checkers = GetCheckerByExpressionListInNode(panSession, cardName, appointCheckerExpression, decimal.Parse(checkDocID),
                documentId, decimal.Parse(NextNodeID), docType);

            return checkers.ToArray();
        }

        /// <summary>
        /// Sets up the expression runner once for the document, then evaluates every statement of
        /// the expression into one list.
        /// </summary>
        private List<string> GetCheckerByExpressionListInNode(PanSession panSession, string cardName, string appointCheckerExpression, decimal checkDocId, decimal documentId, decimal nodeId, string docType)
        {
            List<string> checkerList = new List<string>();
            if (!StringProecss.IsNullOrBlank(appointCheckerExpression))
            {
                //将表达式主模块的内容封装到类里面以便传递给解释引擎占位符使用
                FieldToValueCollection fieldToValues;
                RunServerFunctionClass runFunction;
                object resultValue;
                string message;
                PanExpressionValueType resultType;
                ExpressionRunParameterCollection parameters;
                InitServerParameter(panSession, cardName, documentId, docType, out fieldToValues, out runFunction, out resultValue, out message, out resultType, out parameters);

                //启动解释执行指定审批人的表达式
                string expressionDocument = appointCheckerExpression.Trim();

                GetCheckerByExpressionListInNode(appointCheckerExpression, checkerList, fieldToValues, runFunction, ref resultValue, ref message, ref resultType, parameters, expressionDocument
                    , docType, cardName, documentId, checkDocId);
            }

            return checkerList;
        }


        /// <summary>
        /// Statements are separated by ';' or newlines, and each must yield a comma-separated list
        /// of numeric IDs. IDs are normalized through decimal and deduplicated. Example: '12,15'
        /// then '15,20' gives 12, 15, 20. A non-numeric item or a failed run throws.
        /// </summary>
        private static void GetCheckerByExpressionListInNode(string appointCheckerExpression, List<string> checkerList, FieldToValueCollection fieldToValues, RunServerFunctionClass runFunction, ref object resultValue, ref string message, ref PanExpressionValueType resultType, ExpressionRunParameterCollection parameters, string expressionDocument, string docType, string cardName, decimal recordId, decimal checkDocId)
        {
            expressionDocument = expressionDocument.Replace("\n", ";");
            string[] strExpressions = StringProecss.SplitBy(expressionDocument, ";", false);
            if (strExpressions != null)
            {
                foreach (string expression in strExpressions)
                {
                    if (!runFunction.SystemFunction.RunServerExpression(expression, parameters, fieldToValues, PanExpressionRunType.解析表达式,
                                                                        "", docType, cardName, recordId, checkDocId, ref resultValue, ref resultType, ref message))
                    {
                        throw new Exception("运行指定节点审批人表达式出错" + message);

                    }
                    string strResult = (string)resultValue;
                    if (!StringProecss.IsTrimBlankOrNull(strResult))
                    {
                        string[] aResultss = StringProecss.SplitBy(strResult, ",", false);

                        foreach (string strResults in aResultss)
                        {
                            decimal double_report;
                            if (decimal.TryParse(strResults, out double_report))
                            {
                                if (!checkerList.Contains(double_report.ToString()))
                                {
                                    checkerList.Add(double_report.ToString());
                                }
                            }
                            else
                            {
                                message = "Can not convert " + strResults + " to decimal.\r\nAppointCheckerExpression = " + appointCheckerExpression + ".";
                                throw new Exception("运行指定节点审批人表达式出错" + message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same runner and parameter set as GetSideExpressionResult, but passes the
        /// document ID into the common parameters. The session's UserID and RoleID must parse as
        /// decimals.
        /// </summary>
        private void InitServerParameter(PanSession panSession, string cardName, decimal documentId, string docType, out FieldToValueCollection fieldToValues, out RunServerFunctionClass runFunction, out object resultValue, out string message, out PanExpressionValueType resultType, out ExpressionRunParameterCollection parameters)
        {
            //将表达式主模块的内容封装到类里面以便传递给解释引擎占位符使用
            fieldToValues = GetFieldToValueCollection(panSession, cardName, documentId.ToString());

            runFunction = new RunServerFunctionClass();
            runFunction.UserSession = panSession;
            resultValue = false;
            message = "";
            resultType = PanExpressionValueType.并且;

            parameters = new ExpressionRunParameterCollection();
            parameters.InitializeCommonParametersByCnName(runFunction.UserSession.User, decimal.Parse(runFunction.UserSession.UserID),
                        runFunction.UserSession.UserName, runFunction.UserSession.RoleCode, decimal.Parse(runFunction.UserSession.RoleID),
                        runFunction.UserSession.RoleName, documentId, docType, "");

            parameters.Add(new ExpressionRunParameter("CurrentDocType", PanExpressionValueType.文本, docType));

        }

        /// <summary>
        /// Maps the business record's card fields to expression values, keyed by field description.
        /// The record must exist, because its first row is read. Field types not listed in the
        /// switch add no value.
        /// </summary>
        private FieldToValueCollection GetFieldToValueCollection(PanSession panSession, string cardName, string documentId)
        {
            decimal docId = decimal.Parse(documentId);
            DataTable dtDocTable = _metaService.GetCardData(panSession, cardName, docId);
            PanCard docCard = PanCardStructure.GetCardByName(cardName);
            FieldToValueCollection fieldToValues = new FieldToValueCollection(docCard.Description);
            DataRow drDoc = dtDocTable.Rows[0];
            foreach (PanCardField field in docCard.CardFields)
            {
                string fieldStringValue = TransferValue.ToString(TransferValueType.解析类型, drDoc[field.Name]);
                switch (field.Type)
                {
                    case PanCardFieldType.单行文本:
                        fieldToValues.Add(new FieldToValue(field.Description, PanExpressionValueType.文本, fieldStringValue));
                        break;
                    case PanCardFieldType.多行文本:
                    case PanCardFieldType.超链接:
                    case PanCardFieldType.列表值域:
                    case PanCardFieldType.HTML文本:
                    case PanCardFieldType.密码:
                        fieldToValues.Add(new FieldToValue(field.Description, PanExpressionValueType.数值, fieldStringValue));
                        break;
                    case PanCardFieldType.开关:
                        // Switch fields become booleans that are true only for 'Y' or 'y'.
                        fieldToValues.Add(new FieldToValue(field.Description, PanExpressionValueType.布尔, (fieldStringValue == "Y" || fieldStringValue == "y")));
                        break;
                    case PanCardFieldType.日期时间:
                        fieldToValues.Add(new FieldToValue(field.Description, PanExpressionValueType.时间, fieldStringValue));
                        break;
                    case PanCardFieldType.货币:
                        fieldToValues.Add(new FieldToValue(field.Description, PanExpressionValueType.货币, fieldStringValue));
                        break;

                }
                // Fields with both a dependent field and a value set also expose their _xID column
                // as a numeric value under 'description_xID'.
                if (field.DependentField != null && field.ValueSet != null)
                {
                    string fieldXIdName = field.Name + "_xID";
                    string fieldXIdValue = TransferValue.ToString(TransferValueType.解析类型, drDoc[fieldXIdName]);
                    fieldToValues.Add(new FieldToValue(field.Description + "_xID", PanExpressionValueType.数值, fieldXIdValue));
                }
            }
            return fieldToValues;
        }


        #endregion
        #endregion

        #region NodeCharge
        /// <summary>
        /// 单据所属流程的开始节点
        /// </summary>
        /// <param name="checkDocId"></param>
        /// <param name="panSession"></param>
        /// <returns></returns>
        public decimal GetCheckDocBeginNode(PanSession panSession, decimal checkDocId)
        {
            string dtNodeSql = "select node.id as nodeId from ad_Node node left outer join ad_checkDoc checkDoc on checkDoc.workflow_xid=node.sheetpointer_xid "
                + "where checkDoc.id = " + checkDocId.ToString() + " and node.NodeType = 'Start'";
            DataTable dtNodeTable = _domainDao.selectSqlWithoutCheck(dtNodeSql, null).Tables[0];
            return Convert.ToDecimal(dtNodeTable.Rows[0]["nodeId"]);
        }

        /// <summary>
        /// The document's current node, read from nextnode_xid.
        /// </summary>
        public decimal GetCheckDocCurrentNode(PanSession panSession, decimal checkDocId)
        {
            string dtCheckDocSql = "select checkdoc.nextnode_xid from ad_checkdoc checkdoc where checkdoc.id = " + checkDocId.ToString();
            DataTable dtCheckDocTable = _domainDao.selectSqlWithoutCheck(dtCheckDocSql, null).Tables[0];
            return Convert.ToDecimal(dtCheckDocTable.Rows[0]["nextnode_xid"]);
        }

        /// <summary>
        /// Distinct nodes with approved in-use history, in order of their first approval by history
        /// ID.
        /// </summary>
        public List<decimal> GetCheckDocInfoNodes(PanSession panSession, decimal checkDocId)
        {
            string dtCheckDocSql = "select checkinfo.Id,checkinfo.Node_xID from ad_checkInfo checkinfo where checkinfo.sheetpointer_xid = " + checkDocId.ToString()
                + " and checkinfo.isusing = 'Y' and checkinfo.isapproved = 'Y'  order by checkinfo.id asc ";
            DataTable dtCheckDocTable = _domainDao.selectSqlWithoutCheck(dtCheckDocSql, null).Tables[0];
            List<decimal> checkedNodes = new List<decimal>();
            foreach (DataRow dr in dtCheckDocTable.Rows)
            {
                decimal infoNodeId = Convert.ToDecimal(dr["Node_xID"]);
                if (!checkedNodes.Contains(infoNodeId))
                {
                    checkedNodes.Add(infoNodeId);
                }
            }
            return checkedNodes;
        }
        /// <summary>
        /// 获取传入单据的当前节点，所有经过的节点，和根据公司配置的边表达式预计可能走过的节点（可能走的节点）。
        /// 预计走的节点为条件节点。对于经过多个条件节点的情况，只保留一个可能走的单据走过的节点，并且预计的结果为末节点。
        /// 条件节点由相同边表达式的多个审批要求节点组成。预计节点为经过所有节点后的最后一个节点。
        /// </summary>
        /// <param name="panSession"></param>
        /// <param name="checkDocId">单据</param>
        /// <param name="currentNodeId"></param>
        /// <param name="processedNodeIdList">经过的节点</param>
        /// <param name="predictNodeIdList">预计可能走的节点</param>
        public void GetCheckDocNodeList(PanSession panSession, decimal checkDocId, ref decimal currentNodeId, ref List<decimal> processedNodeIdList, ref List<decimal> predictNodeIdList)
        {
            // Processed nodes are those with approved in-use history, plus the Start node when the
            // document has left it. Prediction then follows the chosen edge of each node from the
            // current one. Example: current 3 with chosen edges 3→7 and 7→9 predicts [7, 9].
            processedNodeIdList.AddRange(this.GetCheckDocInfoNodes(panSession, checkDocId));
            currentNodeId = GetCheckDocCurrentNode(panSession, checkDocId);
            Dictionary<decimal, decimal> nodeToSides = new Dictionary<decimal, decimal>();
            Dictionary<decimal, decimal> sideToNodes = new Dictionary<decimal, decimal>();
            this.PredictWorkflowConditionNodes(panSession, checkDocId, ref nodeToSides, ref sideToNodes);
            decimal begNodeId = GetCheckDocBeginNode(panSession, checkDocId);
            if (begNodeId != currentNodeId && !processedNodeIdList.Contains(begNodeId))
                processedNodeIdList.Add(begNodeId);
            decimal nowNodeId = currentNodeId;
            while (nodeToSides.ContainsKey(nowNodeId))
            {
                decimal sideId = nodeToSides[nowNodeId];
                nowNodeId = sideToNodes[sideId];
                predictNodeIdList.Add(nowNodeId);
            }
        }
        /// <summary>
        /// 计算和取出式条件节点边
        /// </summary>
        /// <param name="panSession"></param>
        /// <param name="checkDocId"></param>
        /// <param name="fromNodeToConditions">源节点为键的dictionary</param>
        /// <param name="ConditionToToNodes">条件边为键的dictionary</param>
        public void PredictWorkflowConditionNodes(PanSession panSession, decimal checkDocId, ref Dictionary<decimal, decimal> fromNodeToConditions, ref Dictionary<decimal, decimal> ConditionToToNodes)
        {
            // Builds two maps from the chosen edges: from-node to edge and edge to to-node. Each
            // node contributes at most one chosen edge, so adding a from-node twice does not occur
            // for distinct node rows.
            DataTable dtSide = GetDtConditionByCheckDocID(checkDocId.ToString());
            DataTable dtWorkFlowNodes = GetWorkflowNodesByCheckDocID(checkDocId.ToString());
            List<decimal> conditionSides = this.PredictCondition(panSession, dtSide, dtWorkFlowNodes, checkDocId.ToString());
            foreach (decimal conditionSide in conditionSides)
            {
                DataRow[] restSideRelatedRows = dtSide.Select("SideID = " + conditionSide.ToString());
                decimal fromNode = Convert.ToDecimal(restSideRelatedRows[0]["NodeFrom_xID"]);
                decimal toNode = Convert.ToDecimal(restSideRelatedRows[0]["NodeTo_xID"]);
                fromNodeToConditions.Add(fromNode, Convert.ToDecimal(conditionSide));
                ConditionToToNodes.Add(Convert.ToDecimal(conditionSide), toNode);
            }
        }

        /// <summary>
        /// For each node of the workflow, picks one outgoing edge: the first whose expression is
        /// true, otherwise the last empty-expression edge. Nodes with no edges, or only false ones,
        /// contribute nothing. Example: edges [false, empty 12, empty 14] pick 14.
        /// </summary>
        private List<decimal> PredictCondition(PanSession panSession, DataTable sideTable, DataTable nodeTable, string checkDocId)
        {
            DataTable dtTable = null;
            List<decimal> nodeToSideBeTaken = new List<decimal>();
            string docTypeName = string.Empty;

            PanReceiptType docInfo = PanRoleStructure.GetDocType(sideTable.Rows[0]["DocType"].ToString());
            if (docInfo != null)
            {
                dtTable = GetDocInfoDataTable(panSession, docInfo.Sheet.GetMainPartSheet().Card.Name, sideTable.Rows[0]["DocID"].ToString(), _domainDao);
            }
            else
                throw new Exception("找不到该类型的单据");

            DataTable dtCheckDoc = GetDtCheckDoc(checkDocId);
            string cardName = GetCardNameByDocType(dtCheckDoc.Rows[0]["DocType"].ToString());

            string docTypeName1 = (string)dtCheckDoc.Rows[0]["DocType"];
            string documentId = dtCheckDoc.Rows[0]["DocumentId"].ToString();

            foreach (DataRow drNode in nodeTable.Rows)
            {
                DataRow[] condiSide = sideTable.Select("NodeFrom_Xid = " + Convert.ToDecimal(drNode["NodeId"]).ToString());
                if (condiSide == null || condiSide.Length == 0)
                {
                    continue;
                }
                decimal holder = decimal.MinusOne;
                foreach (DataRow dr in condiSide)
                {
                    //PIM中存在数据时，判断是否指向对应的边
                    if (dr["conditionpim"] != null && dr["conditionpim"] != System.DBNull.Value && dr["conditionpim"].ToString() != "")
                    {
                        string expression = (string)dr["conditionpim"];
                        bool result = GetSideExpressionResult(panSession, expression, docTypeName1, cardName, checkDocId, documentId, string.Empty, null);
                        if (result)
                        {
                            holder = Convert.ToDecimal(dr["SideId"]);
                            break;
                        }
                    }
                    else
                    {
                        holder = Convert.ToDecimal(dr["SideId"]);
                    }
                }
                if (holder != decimal.MinusOne)
                    nodeToSideBeTaken.Add(holder);
            }
            return nodeToSideBeTaken;
        }

        /// <summary>
        /// IDs of every node of the document's workflow, used as the set of nodes to predict from.
        /// </summary>
        private DataTable GetWorkflowNodesByCheckDocID(string checkDocID)
        {
            string query = "select node.id as nodeId from ad_checkdoc doc,ad_Node node where doc.workflow_xid=node.sheetpointer_xid and  doc.id=" + checkDocID;
            DataTable dtTable = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            return dtTable;
        }

        /// <summary>
        /// Evaluates a node's AppointCheckerExpression for a check document and returns the
        /// approver IDs. The document and node IDs must exist, and their columns must come back
        /// typed as decimal.
        /// </summary>
        public List<string> GetCheckerByExpressionInNode(PanSession panSession, string checkDocIDStr, string nodeIdStr)
        {
            string query = "select checkDoc.DocumentID as documentID, checkDoc.doctype as docType from AD_CheckDoc checkDoc  where checkDoc.id =" + checkDocIDStr;
            DataTable dt = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            decimal checkDocID = decimal.Parse(checkDocIDStr);
            decimal documentID = (decimal)dt.Rows[0]["documentID"];
            string userCode = panSession.User;
            decimal userID = decimal.Parse(panSession.UserID);
            string docType = dt.Rows[0]["doctype"].ToString();

            string query1 = "select node.id as nodeId, node.AppointCheckerExpression as appointCheckerExpression from AD_Node node  where node.id =" + nodeIdStr;
            DataTable dt1 = _domainDao.selectSqlWithoutCheck(query1, null).Tables[0];
            string appointCheckerExpression = ProcessValueType.ToString(dt1.Rows[0]["AppointCheckerExpression"], "");
            decimal nodeID = (decimal)dt1.Rows[0]["NodeID"];
            string CardName = PanRoleStructure.GetDocType(docType).Sheet.GetMainPartSheet().Card.Name;

            return GetCheckerByExpressionListInNode(panSession, CardName, appointCheckerExpression, checkDocID, documentID, nodeID, docType);

        }
        #endregion NodeCharge

        #region CheckInfoProcess
        /// <summary>
        /// True when the card has at least one row whose sheetpointer_xid is RecordID. On SQL
        /// Server a top-1 query is counted; on other dialects count(*) is used.
        /// </summary>
        private bool HasRecords(PanSession panSession, PanCard Card, string RecordID)
        {
            string ParentCardName = Card.Name;
            string query2 = @"select count(*) from " + ParentCardName + @"  where sheetpointer_xid=" + RecordID;
            int count = 0;
            if (DBDialect.ServiceDBType == PanDataBaseType.SqlServer)
            {
                query2 = "select top 1 " + Card.IdField.Name + " from " + ParentCardName + "  where sheetpointer_xid=" + RecordID;
                count = _domainDao.selectSqlExternal(panSession, query2).Tables[0].Rows.Count;
            }
            else
            {
                count = Convert.ToInt32(_domainDao.selectScalar(panSession, query2));
            }
            return count > 0;
        }

        /// <summary>
        /// Static so it can be called with any DAO. It reads the card's record by its ID field
        /// through the generic select and names the table after the card.
        /// </summary>
        public static DataTable GetDocInfoDataTable(PanSession panSession, string CardName, string DocID, IDomainDao domainDao)
        {
            /*    查询条件 */
            ReadParameter readParameter = new ReadParameter(ParameterHelper.GetReadParameter(CardName));
            SimpleSqlObject simpleSqlDocInfo = new SimpleSqlObject(readParameter);

            simpleSqlDocInfo.FilterWhere += (" and " + ParameterHelper.GetCardIDFieldFullName(CardName) + "=" + DocID);
            /* 执行sql，返回结果集 */
            DataTable dtDocInfo = domainDao.select(panSession, simpleSqlDocInfo).Tables[0];
            dtDocInfo.TableName = CardName;
            return dtDocInfo;
        }

        /// <summary>
        /// True when the user has an approved, in-use history row at this node for the document.
        /// </summary>
        private bool HasApproved(PanSession panSession, string userID, string checkDocID, string nodeID)
        {
            string query = "select count(1) from ad_checkinfo where sheetpointer_xid=" + checkDocID + " and node_xid=" + nodeID + " and isapproved='Y' and isusing='Y' and approveduser_xid=" + userID + " ";
            return Convert.ToInt32(_domainDao.selectScalar(panSession, query)) > 0;
        }

        /// <summary>
        /// The user's company ID, or '0' when the user or the company is missing.
        /// </summary>
        private string GetUserCompany(PanSession panSession, string userid)
        {
            string orgId = "";
            object objValue = _domainDao.selectScalar(panSession, @"select company_xid from d_user where id = " + userid);
            if (objValue != null)
            {
                orgId = objValue.ToString();
            }
            if (orgId != "")
                return orgId;
            else return "0";
        }

        /// <summary>
        /// Builds an approved result for automatic and special passes with a default text per type.
        /// An optional CheckInfoService object can supply different text, and an empty reply keeps
        /// the default.
        /// </summary>
        private CheckInfoData SetCheckInfo(CheckType CheckType)
        {
            CheckInfoData _result = new CheckInfoData();
            string _checkResult = string.Empty;
            switch (CheckType)
            {
                case CheckType.Auto:
                    _checkResult = "自动流转通过";
                    break;
                case CheckType.SecondAuto:
                    _checkResult = "二次审批自动通过";
                    break;
                case CheckType.SMS:
                    _checkResult = "手机短信审批";
                    break;
                case CheckType.WAP:
                    _checkResult = "手机wap网审批";
                    break;
                case CheckType.CreateUser:
                    _checkResult = "审批人即制单人时自动通过";
                    break;
                default:
                    _checkResult = "";
                    break;
            }
            ICheckInfoService custom = (ICheckInfoService)PanEnvironment.GetObjectDef.Invoke("CheckInfoService");
            if (custom != null)
            {
                string m_checkResult = custom.changCheckInfo(CheckType);
                if (!string.IsNullOrWhiteSpace(m_checkResult))
                {
                    _checkResult = m_checkResult;
                }
            }
            _result.CheckResult = _checkResult;
            _result.CheckType = CheckType;
            _result.CA = "";
            _result.IsApproved = true;
            return _result;
        }
        #endregion CheckInfoProcess

        #region DriveWorkFlowNext

        /// <summary>
        /// Reserves one ID from ad_sequence for the table.
        /// </summary>
        public int getNextID(PanSession panSession, string tableName)
        {
            return getNextID(panSession, tableName, 1);
        }
        /// <summary>
        /// Locks the sequence row, either by lock hints or by FOR UPDATE on Oracle, then returns
        /// the current value and advances it by num. A table without a sequence row returns 0 and
        /// nothing is updated.
        /// </summary>
        private int getNextID(PanSession panSession, string tableName, int num)
        {
            string sql = @"select ID,CURRENTNEXT from ad_sequence with(rowlock,xlock) where name='" + tableName.ToUpper() + @"'";
            if (DBDialect.ServiceDBType == PanDataBaseType.Oracle)
            {
                sql = @"select ID,CURRENTNEXT from ad_sequence  where name='" + tableName.ToUpper() + @"' for update";
            }
            DataSet ds = _domainDao.selectSqlExternal(panSession, sql);
            if (ds.Tables[0].Rows.Count > 0)
            {
                string id = ds.Tables[0].Rows[0]["ID"].ToString();
                int nextID = int.Parse(ds.Tables[0].Rows[0]["CURRENTNEXT"].ToString());
                decimal newNextID = nextID + num;
                _domainDao.exec_sql(panSession, @" update ad_sequence set CURRENTNEXT= " + newNextID + @"  where ID= '" + id + "'");
                return nextID;
            }
            else
                return 0;
        }

        #endregion

        #endregion

        /// <summary>
        /// Recomputes approvers for every check document now sitting at the node. Its pending rows
        /// are removed first, and AssignCheckUser then replaces each document's pending rows.
        /// </summary>
        public void Re_AssignChecker(PanSession panSession, string NodeId)
        {
            string query = "Select ID from ad_checkdoc where nextnode_xid={0}";
            _domainDao.exec_sql(panSession, "delete from ad_checkuser where fromnodeid_xid=" + NodeId);
            DataTable dtCheckDoc = _domainDao.selectSqlExternal(panSession, string.Format(query, NodeId)).Tables[0];
            for (int i = 0; i < dtCheckDoc.Rows.Count; i++)
            {
                AssignCheckUser(panSession, dtCheckDoc.Rows[i]["id"].ToString(), NodeId);
            }
        }

        /// <summary>
        /// XML fragment listing every edge whose expression is currently true, one SideID element
        /// per edge. An empty or '0' ID gives a single empty element; Hashtable order is
        /// unspecified.
        /// </summary>
        public string GetValidConditions(PanSession panSession, string CheckDocID)
        {
            if (string.IsNullOrEmpty(CheckDocID) || CheckDocID == "0")
            {
                return "<SideID/>";
            }
            DataTable sideTable = GetDtConditionByCheckDocID(CheckDocID);
            Hashtable hsDatas = DealWithCondition(panSession, sideTable, CheckDocID);
            StringBuilder builder = new StringBuilder();
            foreach (DictionaryEntry item in hsDatas)
            {
                builder.Append("<SideID>").Append(item.Key.ToString()).Append("</SideID>");
            }
            return builder.ToString();
        }

        #region 拉取审批节点信息

        public string GetWorkFlowInfo(PanSession panSession, string WorkFlowId)
        {
            DataSet ds = GetWorkFlowDataSetInfo(panSession, WorkFlowId);
            return CommonHelper.DataTransForm(ds);
        }

        /// <summary>
        /// Returns null when the workflow does not exist. The node-owned tables are added only when
        /// the workflow has nodes. Tables are copied because each one already belongs to the DAO's
        /// result set.
        /// </summary>
        public DataSet GetWorkFlowDataSetInfo(PanSession panSession, string WorkFlowId)
        {
            DataTable AD_WorkFlow = GetWorkFlowInfoDataTable(panSession, "AD_WorkFlow", true, WorkFlowId);

            if (AD_WorkFlow.Rows.Count == 0)
            {
                return null;
            }

            DataTable AD_Node = GetWorkFlowInfoDataTable(panSession, "AD_Node", false, WorkFlowId);

            DataTable AD_Condition = GetWorkFlowInfoDataTable(panSession, "AD_Condition", false, WorkFlowId);

            DataTable AD_WorkFlowNoteList = GetWorkFlowInfoDataTable(panSession, "AD_WorkFlowNoteList", false, WorkFlowId);

            DataSet dsReturn = new DataSet();
            dsReturn.Tables.Add(AD_Node.Copy());
            dsReturn.Tables.Add(AD_Condition.Copy());
            dsReturn.Tables.Add(AD_WorkFlow.Copy());
            dsReturn.Tables.Add(AD_WorkFlowNoteList.Copy());
            if (AD_Node.Rows.Count != 0)
            {
                DataTable dtNodeUser = GetNodeInfoDataTable(panSession, "AD_NodeUser", AD_Node);
                DataTable dtCheckFactor = GetNodeInfoDataTable(panSession, "AD_CheckFactor", AD_Node);
                DataTable dtCheckWindowFactor = GetNodeInfoDataTable(panSession, "Ad_CheckWindowFactor", AD_Node);

                dsReturn.Tables.Add(dtNodeUser.Copy());
                dsReturn.Tables.Add(dtCheckFactor.Copy());
                dsReturn.Tables.Add(dtCheckWindowFactor.Copy());
            }

            return dsReturn;
        }

        /// <summary>
        /// Resolves the user's workflow by organization and returns its serialized definition.
        /// </summary>
        public string GetWorkFlowInfoByUserID(PanSession panSession, string userID, string docType)
        {
            return GetWorkFlowInfo(panSession, GetWorkFlowIDByUserID(panSession, userID, docType));
        }

        private DataTable GetWorkFlowInfoDataTable(PanSession panSession, string CardName, bool IsWorkFlowID, string ID)
        {
            return GetWorkFlowInfoDataTable(panSession, CardName, IsWorkFlowID, ID, "");
        }

        /// <summary>
        /// IsWorkFlowID filters on the card's ID field; otherwise it filters on sheetpointer_xid. A
        /// non-empty OrderField appends an order clause to the filter.
        /// </summary>
        private DataTable GetWorkFlowInfoDataTable(PanSession panSession, string CardName, bool IsWorkFlowID, string ID, string OrderField)
        {
            ReadParameter readParameter = new ReadParameter(ParameterHelper.GetReadParameter(CardName));
            SimpleSqlObject simpleSql = new SimpleSqlObject(readParameter);
            if (IsWorkFlowID)
            {
                simpleSql.FilterWhere += " and " + ParameterHelper.GetCardIDFieldFullName(CardName) + "=" + ID;
            }
            else
            {
                simpleSql.FilterWhere += "and " + CardName + ".sheetpointer_xid=" + ID;
            }
            if (OrderField != "")
            {
                simpleSql.FilterWhere += "order by  " + CardName + "." + OrderField;
            }
            DataTable dtReturn = _domainDao.select(panSession, simpleSql).Tables[0];
            dtReturn.TableName = CardName;
            return dtReturn;
        }

        #endregion


        #region 判断是否能取回单据
        /// <summary>
        /// Mirrors FetchWorkFlowDocument's checks without side effects. A document at an End node
        /// cannot be fetched. The creator may fetch when no approved in-use history exists and the
        /// previous node allows reversal; otherwise the last approver may fetch when that
        /// approval's node allows reversal.
        /// </summary>
        public bool CheckCanFetchWorkFlowDocument(PanSession panSession, string checkDocID)
        {
            string canReverse = string.Empty;
            DataTable dtCheckInfo = GetDtCheckInfoLastTime(panSession, checkDocID);
            DataTable dtCheckDoc = GetDtCheckDoc(checkDocID);
            DataTable dtNode = GetDtNodeByID(dtCheckDoc.Rows[0]["NextNode_xID"].ToString());
            if (dtNode.Rows[0]["nodeType"].ToString() == "End")
            {
                return false;
            }
            if (dtCheckInfo.Rows.Count == 0)
            {
                if (dtCheckDoc.Rows[0]["CreateByUserName_xID"].ToString() == panSession.UserID)
                {
                    string PreviousNodeID = GetPreviousNodeID(checkDocID, dtCheckDoc.Rows[0]["NextNode_xID"].ToString());
                    if (PreviousNodeID != dtCheckDoc.Rows[0]["NextNode_xID"].ToString())
                    {
                        DataTable dtPreviousNode = GetDtNodeByID(PreviousNodeID);
                        canReverse = dtPreviousNode.Rows[0]["CANREVERSE"].ToString();
                        if (canReverse == "Y")
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                string previousNodeID = dtCheckInfo.Rows[0]["Node_xID"].ToString();

                canReverse = GetCanReverse(panSession, previousNodeID);

                if (canReverse == "Y")
                {
                    bool isTempUser = dtCheckInfo.Rows[0]["ApprovedUser_xID"].ToString() == panSession.UserID;
                    if (isTempUser)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Loads the whole organization tree once and maps both organization IDs to tree node IDs.
        /// Each must have a tree row, otherwise indexing the empty selection throws.
        /// </summary>
        private bool CheckIsChild2(string porgid, string corgid)
        {
            string query = "select id,recordid,parentid from organization_node ";
            DataTable dtOrgs = _domainDao.selectSqlWithoutCheck(query, null).Tables[0];
            string parentNodeID = dtOrgs.Select("recordid=" + porgid)[0]["id"].ToString();
            string childNodeID = dtOrgs.Select("recordid=" + corgid)[0]["id"].ToString();
            return GetComIDByChildOrgID(dtOrgs, parentNodeID, childNodeID);
        }

        /// <summary>
        /// Walks parent links up from the child node. It is true when the parent node appears as a
        /// strict ancestor, and false on reaching a root or an unknown node. Example: chain 9→4→1
        /// with parent 1 gives true.
        /// </summary>
        private bool GetComIDByChildOrgID(DataTable dtOrgs, string pOrgID, string cOrgID)
        {
            DataRow[] drOrgs = dtOrgs.Select("id=" + cOrgID);
            if (drOrgs.Length == 0)
            {
                return false;
            }
            object parentID = drOrgs[0]["parentid"];
            if (parentID == DBNull.Value)
            {
                return false;
            }
            if (pOrgID == parentID.ToString())
            {
                return true;
            }
            return GetComIDByChildOrgID(dtOrgs, pOrgID, parentID.ToString());
        }

        /// <summary>
        /// Returns missing required fields for the document's current node without throwing.
        /// </summary>
        public List<string> CheckBeforeDriveWorkFlow(PanSession panSession, string checkDocID)
        {
            return CheckNullableBeforeDriveWorkFlow(panSession, checkDocID);
        }

        /// <summary>
        /// 流转前检查节点审批要素中配置为必填的字段
        /// </summary>
        public List<string> CheckNullableBeforeDriveWorkFlow(PanSession panSession, string checkDocID)
        {
            // Checks every check factor of the current node marked notnullable='Y' against the
            // document's sheet data. It collects one message per empty value.
            DataTable dtCheckDoc = GetDtCheckDoc(checkDocID);
            string docTypeName = dtCheckDoc.Rows[0]["DocType"].ToString();
            PanReceiptType docInfo = PanRoleStructure.GetDocType(docTypeName);
            string sheetName = docInfo.Sheet.Name;
            List<string> messages = new List<string>();
            PanSheetWindow sheetWindow = PanOtherWindowStructure.GetSheetWindowByName(sheetName);
            decimal documentId = decimal.Parse(dtCheckDoc.Rows[0]["DocumentID"].ToString());
            decimal nodeId = decimal.Parse(dtCheckDoc.Rows[0]["NextNode_xID"].ToString());
            DataSet dsSheet = _metaService.GetSheetData(panSession, sheetName, documentId);
            DataTable dtFactor = _domainDao.selectSqlExternal(panSession, "select dispunit,notnullable from   AD_CHECKFACTOR where sheetpointer_xid =" + nodeId.ToString()).Tables[0];

            foreach (DataRow drFactor in dtFactor.Rows)
            {
                if (drFactor["notnullable"].ToString() != "Y")
                {
                    continue;
                }
                // dispunit has the form 'window-unit', for example 'Main-Amount'. The first part
                // selects the part window and the second the display unit, so a value without '-'
                // fails on the second index.
                string[] unitNames = drFactor["dispunit"].ToString().Split('-');
                foreach (PanPartSheetWindow partWindow in sheetWindow.GetAllPartSheetWindow())
                {
                    if (partWindow.Name != unitNames[0])
                    {
                        continue;
                    }
                    PanDispUnit dispUnit = partWindow.CardWindow.GetDispUnit(unitNames[1], false);
                    if (dispUnit == null)
                    {
                        throw new Exception("节点审批要素配置错误：" + drFactor["dispunit"].ToString());
                    }
                    // For switch and single-line text fields a blank string also counts as empty;
                    // other types are empty only when null. The first matching window ends the
                    // search for this factor.
                    bool isTextField = dispUnit.CardField.Type == PanCardFieldType.开关 || dispUnit.CardField.Type == PanCardFieldType.单行文本;
                    DataTable dtPart = dsSheet.Tables[partWindow.Card.Name];
                    if (partWindow.IsMainPart)
                    {
                        object value = dtPart.Rows[0][dispUnit.CardField.Name];
                        bool isEmpty = isTextField
                            ? (Check.IsNullOrDBNull(value) || StringProecss.IsNullOrBlank((string)value))
                            : Check.IsNullOrDBNull(value);
                        if (isEmpty)
                        {
                            messages.Add(partWindow.Name + "字段值 " + dispUnit.Name + " 不能为空");
                        }
                    }
                    else
                    {
                        for (int i = 0; dtPart != null && i < dtPart.Rows.Count; i++)
                        {
                            object value = dtPart.Rows[i][dispUnit.CardField.Name];
                            bool isEmpty = isTextField
                                ? (Check.IsNullOrDBNull(value) || StringProecss.IsNullOrBlank((string)value))
                                : Check.IsNullOrDBNull(value);
                            if (isEmpty)
                            {
                                messages.Add(partWindow.Name + "第" + (i + 1).ToString() + "行字段值 " + dispUnit.Name + " 不能为空");
                            }
                        }
                    }
                    break;
                }
            }
            return messages;
        }
    }
}
