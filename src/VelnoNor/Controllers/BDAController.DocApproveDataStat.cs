/*
 * Builds yearly approval statistics for documents tracked in AD_CheckDoc and writes them in one
 * transaction. DoDocApproveDataStat reads the check records of the current year and the two years
 * before it. For each record it finds the year entry, the owning company, the menu category and
 * the budget amounts through the helper methods below. It adds counts, amounts, monthly splits and
 * approval timing into an in-memory tree keyed by year code, company code and document type.
 * Records whose year or company cannot be found are skipped and listed in the returned error text,
 * and the finished tree is saved by a single ExecTx call.
 */
namespace VelnoNor.Controllers
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web.Http;

    using Newtonsoft.Json;

    using AlveLix;
    using AlveLix.DBOperation;

    public partial class BDAController : BaseApiController
    {
        /// <summary>
        /// 单据审批统计数据
        /// </summary>
        [HttpGet][HttpPost]
        public HybridDictionary DoDocApproveDataStat()
        {
            // Prefix put in front of the exception message when the whole run fails in the catch
            // block at the end.
            string msgstr = " 生成单据审批情况统计数据失败：";
            // The response holds exactly two keys: "success" and "error".
            HybridDictionary h = new HybridDictionary();
            // Check records that could not be counted, each paired with the reason text; they are
            // reported but do not stop the run.
            List<Tuple<DataRow, string>> invaDatRows = new List<Tuple<DataRow, string>>();

            //企业年份--> 单位 --> 单据类型 的生成的统计数据
            try
            {
                // 通过准备和收集数据在内存中生成所有的统计数据（为了提高效率避免数据库访问的次数过于频繁） 
                ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Doc_Approve>>> statResult = new ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Doc_Approve>>>();

                // 检索年度字典
                var annuals = this.GetAllAnnuals();

                // The loop covers three years, newest first: if the current year is Y, it runs for
                // Y, Y-1 and Y-2.
                int YEAR_NUMBER = DateTime.Now.Year;
                for (var year_id = YEAR_NUMBER; year_id > (YEAR_NUMBER - 3); year_id--)
                {
                    Annual year = null;
                    // Years without a dictionary entry are skipped without any query; the key is
                    // the four-digit year text, so a year is only found when the annual's name is
                    // written that way.
                    if (!annuals.TryGetValue(year_id.ToString("D4"), out year)) continue;

                    // 检索所有的单据表的主体数据--方便再用于统计
                    StringBuilder SQL = new StringBuilder();
                    // NEXTNODETYPE comes from a left join, so a record whose next node is missing
                    // gets DBNull, which ToString turns into "" and which later counts as not
                    // approved.
                    SQL.Append(@"select c.ID
                                      ,DOCTYPE
                                      ,DOCUMENTID
                                      ,NEXTNODE_XID
                                      ,DESCRIPTION
                                      ,LASTCHECKTIME
                                      ,CREATEBYUSERNAME_XID
                                      ,WORKFLOW_XID
                                      ,FINANCELEADER_XID
                                      ,CREDENCEMAN_XID
                                      ,CHECKTICKET
                                      ,DOCTABLENAME
                                      ,DOCCREATETIME                                      
                                      ,MAINCHECKDOCID
                                      ,TIMEOUTDAYS
                                      ,ISURGE
                                      ,n.NODETYPE as NEXTNODETYPE
                                      from AD_CheckDoc c left join AD_Node n on c.NEXTNODE_XID=n.ID");
                    // The year filter is built as SQL text; DATENAME is used for the default
                    // database and to_char for Oracle, and both compare against the same
                    // four-digit year string.
                    string docCreateTimQTerm = " where DATENAME(year,DOCCREATETIME)='" + year_id.ToString("D4") + "'";
                    if (RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                    {
                        docCreateTimQTerm = " where to_char(DOCCREATETIME,'yyyy')='" + year_id.ToString("D4") + "'";
                    }
                    SQL.Append(docCreateTimQTerm);

                    // One query per year loads every check record of that year; the per-record
                    // helpers below then issue their own queries row by row.
                    DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, SQL.ToString()).Tables[0];
                    foreach (DataRow dr in dt.Rows)
                    {
                        // 单据审批记录ID
                        decimal DocReviewID = Convert.ToDecimal(dr["ID"]);
                        // 元单据ID
                        decimal DocID = Convert.ToDecimal(dr["DOCUMENTID"]);
                        // 单据详情工作流ID
                        decimal WorkFlowID = Convert.ToDecimal(dr["WORKFLOW_XID"]);
                        // 单据表名
                        string docTableName = dr["DOCTABLENAME"].ToString();
                        // 创建人ID
                        decimal docCreateUserID = Convert.ToDecimal(dr["CREATEBYUSERNAME_XID"]);

                        // A DBNull in DOCCREATETIME or LASTCHECKTIME makes Convert.ToDateTime
                        // throw, which ends the whole run in the catch block and drops any
                        // statistics gathered so far.
                        DateTime docCreateTime = Convert.ToDateTime(dr["DOCCREATETIME"]);//单据时间
                        DateTime lastCheckTime = Convert.ToDateTime(dr["LASTCHECKTIME"]);//单据最新审批时间

                        string docType = dr["DOCTYPE"].ToString();//单据类型
                        string nextNodeType = dr["NEXTNODETYPE"].ToString();//下一节点类型

                        // 准备一个年度统计数据容器
                        Annual annual = null;
                        // The SQL filter already limits rows to year_id, so this lookup normally
                        // finds the same entry checked at the top of the loop; the else branch
                        // records the row instead of failing.
                        if (annuals.ContainsKey(docCreateTime.Year.ToString("D4"))) annual = annuals[docCreateTime.Year.ToString("D4")];
                        else
                        {
                            invaDatRows.Add(new Tuple<DataRow, string>(dr, "没有找到单据所在年度的字典信息,无法处理此条数据"));
                            continue;
                        }

                        //单据企业部门信息COMCODE_XID/ORGCODE_XID
                        // 通过单据记录，获取单据实例数据中的所属单位信息  ID/编码/名称
                        var com = this.GetDocComInfo(docTableName, DocID, docCreateUserID);
                        // A null company means none of the lookups in GetDocComInfo produced a
                        // company, so the record has no place in the company level of the tree.
                        if (com == null)
                        {
                            invaDatRows.Add(new Tuple<DataRow, string>(dr, "没有找到单据所在单位的信息, 无法处理此条数据"));
                            continue;
                        }

                        // 准备一个企业单位统计数据容器
                        var comStatData = statResult.GetOrAdd(annual.AnnualCode, (p) => { return new ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Doc_Approve>>(); });

                        // 准备一个单位级别统计数据实
                        var comDocStatData = comStatData.GetOrAdd(com.ComCode, (p) => { return new ConcurrentDictionary<string, ZS_BDA_Doc_Approve>(); });

                        //准备一个单据类型级别统计实例

                        var docTypestat = comDocStatData.GetOrAdd(docType, (p) => { return new ZS_BDA_Doc_Approve() { Annual = annual, Comporate = com }; });
                        // Annual and Comporate are set only when the accumulator is created, while
                        // DocType, UpdateTime and Category are rewritten for every record that
                        // reaches it.
                        docTypestat.DocType = docType;
                        docTypestat.UpdateTime = DateTime.Now;
                        // The category is the name (Item3) of the parent menu node of the menu
                        // entry for this document type, or "" when no such node exists; it is
                        // queried once per record, not cached.
                        var tmpParentMenu = this.GetDocTypeCategory(docType);
                        if (tmpParentMenu != null) docTypestat.Category = tmpParentMenu.Item3;
                        else docTypestat.Category = "";

                        // Every counted record adds one to the total, whether approved or not.
                        docTypestat.AccumulateDocNumber += 1;

                        bool isApproved = false;
                        // A record counts as approved only when its next node type is END,
                        // compared without regard to case; anything else, including an empty type,
                        // is still in progress.
                        if (nextNodeType.ToUpper() == "END")
                        {
                            isApproved = true;
                            docTypestat.AccumulateApprovedDocNumber += 1;
                        }

                        // Amounts come from GetDocBudgetAmount2, which returns (0, 0) on any
                        // failure, so a bad budget lookup still counts the record with zero
                        // amounts.
                        var docBudgetAmount = this.GetDocBudgetAmount2(docType, DocID);
                        decimal docApplyAmount = docBudgetAmount.Item1;               // 申请金额
                        decimal payAmount = docBudgetAmount.Item2;                    // 支付金额
                        docTypestat.AccumulateApplyAmount += docApplyAmount;
                        docTypestat.AccumulatePayAmount += payAmount;

                        int createMonth = docCreateTime.Month;

                        // Each record also lands in exactly one month bucket by creation month;
                        // for example, a record created in March adds 1 to M03_DocNumber, 1 to
                        // M03_ApprovedDocNumber only if approved, and its apply and pay amounts to
                        // M03_ApplyAmount and M03_PayAmount.
                        switch (docCreateTime.Month)
                        {
                            case 1:
                                docTypestat.M01_DocNumber += 1;
                                docTypestat.M01_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M01_ApplyAmount += docApplyAmount;
                                docTypestat.M01_PayAmount += payAmount;
                                break;
                            case 2:
                                docTypestat.M02_DocNumber += 1;
                                docTypestat.M02_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M02_ApplyAmount += docApplyAmount;
                                docTypestat.M02_PayAmount += payAmount;
                                break;
                            case 3:
                                docTypestat.M03_DocNumber += 1;
                                docTypestat.M03_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M03_ApplyAmount += docApplyAmount;
                                docTypestat.M03_PayAmount += payAmount;
                                break;
                            case 4:
                                docTypestat.M04_DocNumber += 1;
                                docTypestat.M04_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M04_ApplyAmount += docApplyAmount;
                                docTypestat.M04_PayAmount += payAmount;
                                break;
                            case 5:
                                docTypestat.M05_DocNumber += 1;
                                docTypestat.M05_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M05_ApplyAmount += docApplyAmount;
                                docTypestat.M05_PayAmount += payAmount;
                                break;
                            case 6:
                                docTypestat.M06_DocNumber += 1;
                                docTypestat.M06_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M06_ApplyAmount += docApplyAmount;
                                docTypestat.M06_PayAmount += payAmount;
                                break;
                            case 7:
                                docTypestat.M07_DocNumber += 1;
                                docTypestat.M07_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M07_ApplyAmount += docApplyAmount;
                                docTypestat.M07_PayAmount += payAmount;
                                break;
                            case 8:
                                docTypestat.M08_DocNumber += 1;
                                docTypestat.M08_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M08_ApplyAmount += docApplyAmount;
                                docTypestat.M08_PayAmount += payAmount;
                                break;
                            case 9:
                                docTypestat.M09_DocNumber += 1;
                                docTypestat.M09_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M09_ApplyAmount += docApplyAmount;
                                docTypestat.M09_PayAmount += payAmount;
                                break;
                            case 10:
                                docTypestat.M10_DocNumber += 1;
                                docTypestat.M10_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M10_ApplyAmount += docApplyAmount;
                                docTypestat.M10_PayAmount += payAmount;
                                break;
                            case 11:
                                docTypestat.M11_DocNumber += 1;
                                docTypestat.M11_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M11_ApplyAmount += docApplyAmount;
                                docTypestat.M11_PayAmount += payAmount;
                                break;
                            case 12:
                                docTypestat.M12_DocNumber += 1;
                                docTypestat.M12_ApprovedDocNumber += isApproved ? 1 : 0;
                                docTypestat.M12_ApplyAmount += docApplyAmount;
                                docTypestat.M12_PayAmount += payAmount;
                                break;
                        }
                        // Timing and node statistics are gathered only for approved records, so
                        // the averages below are divided by the approved count, which was raised
                        // above and is at least 1 here.
                        if (isApproved)
                        {
                            //  DocNodeApproveStat
                            int approveTimesBefore = docTypestat.Nodes.Values.Sum(p => p.ApprovedTimes);
                            // The node sums are taken before the call so that the differences
                            // afterwards give this record's share of the shared per-node totals in
                            // docTypestat.Nodes.
                            int sendBackTimesBefore = docTypestat.Nodes.Values.Sum(p => p.SendBackTimes);
                            int overTimeTimesBefore = docTypestat.Nodes.Values.Sum(p => p.OverTimeTimes);
                            // CalculationDocNodeApproveStat is given the Nodes collection of this
                            // accumulator; only the change in its ApprovedTimes, SendBackTimes and
                            // OverTimeTimes sums is used below.
                            this.CalculationDocNodeApproveStat(DocReviewID, WorkFlowID, annual, com, docType, docTypestat.Nodes);
                            // Approval duration in seconds runs from creation to the last check;
                            // for example, created at 09:00 and last checked at 11:30 the same day
                            // gives 9000.
                            double approveTimeSpanSum = (lastCheckTime - docCreateTime).TotalSeconds;
                            docTypestat.ApproveTimeTotal += approveTimeSpanSum;
                            docTypestat.ApproveTime_Avg = docTypestat.ApproveTimeTotal / docTypestat.AccumulateApprovedDocNumber;
                            // Zero is taken as "not set yet", so the first approved record sets
                            // both minimum and maximum before the usual comparisons run.
                            if (docTypestat.ApproveTime_Min == 0) docTypestat.ApproveTime_Min = approveTimeSpanSum;
                            if (docTypestat.ApproveTime_Max == 0) docTypestat.ApproveTime_Max = approveTimeSpanSum;
                            if (docTypestat.ApproveTime_Min > approveTimeSpanSum) docTypestat.ApproveTime_Min = approveTimeSpanSum;
                            if (docTypestat.ApproveTime_Max < approveTimeSpanSum) docTypestat.ApproveTime_Max = approveTimeSpanSum;
                            // calculazie the approval times
                            int approveTimesSum = docTypestat.Nodes.Values.Sum(p => p.ApprovedTimes) - approveTimesBefore;
                            // The approval count for this record is how much the node
                            // ApprovedTimes sum grew during the call above.
                            docTypestat.ApprovalTimesTotal += approveTimesSum;
                            docTypestat.ApprovalTimes_Avg = docTypestat.ApprovalTimesTotal / docTypestat.AccumulateApprovedDocNumber;

                            int sendBackTimes = docTypestat.Nodes.Values.Sum(p => p.SendBackTimes) - sendBackTimesBefore;
                            // A record with at least one send-back during its workflow counts once
                            // as blocked, however many send-backs it had.
                            if (sendBackTimes > 0) docTypestat.BlockedDocNumber += 1;

                            int overTimeTimes = docTypestat.Nodes.Values.Sum(p => p.OverTimeTimes) - overTimeTimesBefore;
                            // Likewise a record with at least one overtime node stay counts once
                            // as warned.
                            if (overTimeTimes > 0) docTypestat.WarnedDocNumber += 1;
                        }
                    }
                }

                // All accumulated statistics are saved inside one transaction through
                // InsertDocApproveStataDataToBDATable, and the value ExecTx returns becomes the
                // "success" entry.
                var success = RunServerFunctionObject.DBFunction.ExecTx(new PanTransactionDelegate((a) =>
                {
                    return this.InsertDocApproveStataDataToBDATable(statResult);
                }), new object[0]);
                h.Add("success", success);
                // Skipped records do not change "success"; they only fill the "error" text.
                if (invaDatRows.Count > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (var item in invaDatRows)
                    {
                        // Each skipped record adds a segment of the form
                        // 单据'<DocType>':<DocumentID><reason>; and DataRow finds DOCTYPE and
                        // DOCUMENTID here because column lookup falls back to a case-insensitive
                        // match.
                        stringBuilder.Append("单据'" + item.Item1["DocType"] + "':" + item.Item1["DocumentID"] + item.Item2 + ";");
                    }
                    h.Add("error", stringBuilder.ToString());
                }
                else
                {
                    h.Add("error", "");
                }
            }
            catch (Exception ex)
            {
                // Any exception, from a query, a conversion or the save, gives success false, and
                // the skipped-record list gathered so far is not reported.
                h.Add("success", false);
                h.Add("error", msgstr + ex.Message);
            }
            return h;
        }

        /// <summary>
        ///  方法：统计检索所有的年度字典
        /// </summary>
        Dictionary<string, Annual> GetAllAnnuals()
        {
            // The result is keyed by AnnualName, and the caller looks years up by their four-digit
            // text, so the names are expected to be written that way.
            Dictionary<string, Annual> rtv = new Dictionary<string, Annual>();

            // Reads the active lines of the parameter sheet whose code is R_Annual, ordered by
            // name.
            string sql = "select l.ID as AnnualID,l.VALUECODE as AnnualCode,l.VALUENAME  as AnnualName  from D_PARAMETER_LINE l left join   D_PARAMETER p  on l.SHEETPOINTER_XID=p.ID where p.PARAMETERCODE='R_Annual' and ISINVALID!='Y' order by l.VALUENAME asc";
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Annual year = new Annual()
                    {
                        AnnualCode = dr["AnnualCode"].ToString(),
                        AnnualName = dr["AnnualName"].ToString(),
                        AnnualID = Convert.ToDecimal(dr["AnnualID"])
                    };
                    // Dictionary.Add throws on a duplicate name; since the caller calls this
                    // inside its try block, two lines with the same name fail the whole run.
                    rtv.Add(year.AnnualName, year);
                }
            }
            return rtv;
        }

        /// <summary>
        /// 检索单据对应的单位信息
        /// </summary>
        Comporate GetDocComInfo(string docTableName, decimal docID, decimal createUserID)
        {
            // The company is found in three steps: a company column on the document row, then a
            // department column walked up to its company, then the company of the creating user.
            decimal comID;
            decimal orgID;
            // The document row is read by table name and ID as stored in the check record; if no
            // row comes back the method returns null.
            string sql = "select * from " + docTableName + " where ID=" + docID.ToString();
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];

                // 找一个单位
                if (dt.Columns.Contains("COMCODE_XID")) comID = Convert.ToDecimal(dr["COMCODE_XID"]);
                else if (dt.Columns.Contains("COMNAME_XID")) comID = Convert.ToDecimal(dr["COMNAME_XID"]);
                else if (dt.Columns.Contains("COM_XID")) comID = Convert.ToDecimal(dr["COM_XID"]);
                else comID = 0;
                // An ID of 0 or less means no company column, and a company ID that matches no
                // valid organization also falls through to the department step.
                if (comID > 0)
                {
                    string sql2 = "select o.ID,CODE,NAME,ISCOMPANY,PARENTID from D_ORGANIZATION o left join ORGANIZATION_NODE n on o.ID=n.RECORDID where INVALID!='Y' and o.ID=" + comID.ToString();
                    DataTable dt2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                    if (dt2.Rows.Count > 0)
                    {
                        // The company code from this row becomes the second-level key in the
                        // statistics tree.
                        Comporate com = new Comporate() { ComCode = dt2.Rows[0]["Code"].ToString(), ComName = dt2.Rows[0]["Name"].ToString(), ComID = comID };
                        return com;
                    }
                }

                // 用部门
                if (dt.Columns.Contains("ORGCODE_XID")) orgID = Convert.ToDecimal(dr["ORGCODE_XID"]);
                else if (dt.Columns.Contains("ORGNAME_XID")) orgID = Convert.ToDecimal(dr["ORGNAME_XID"]);
                else if (dt.Columns.Contains("ORG_XID")) orgID = Convert.ToDecimal(dr["ORG_XID"]);
                else orgID = 0;
                // The creating user's company is consulted only when a department ID above 0 was
                // found, so a document with neither company nor department gets null.
                if (orgID > 0)
                {
                    // Walks up from the department through its parents until it reaches an
                    // organization marked as a company.
                    Comporate com = this.RecsiveGetComInfo(orgID);
                    if (com != null) return com;

                    // Fallback when the walk finds no company: the company recorded on the user
                    // who created the document.
                    string sql2 = "select o.ID,o.CODE,o.NAME from D_ORGANIZATION o left join D_USER u on o.ID=u.COMPANY_XID where INVALID!='Y' and u.ID=" + createUserID.ToString();
                    DataTable dt2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                    if (dt2.Rows.Count > 0)
                    {
                        Comporate com2 = new Comporate() { ComCode = dt2.Rows[0]["Code"].ToString(), ComName = dt2.Rows[0]["Name"].ToString(), ComID = Convert.ToDecimal(dt2.Rows[0]["ID"]) };
                        return com2;
                    }
                }
            }

            return null;
        }

        Comporate RecsiveGetComInfo(decimal orgID)
        {
            // Step budget for the parent walk; it is decremented before each lookup, so at most 99
            // organizations are visited and a cycle in PARENTID cannot loop forever.
            int recsiveTimes = 100;
            string sql = "select o.ID,CODE,NAME,ISCOMPANY,PARENTID from D_ORGANIZATION o left join ORGANIZATION_NODE n on o.ID=n.RECORDID where INVALID!='Y'";
            // All valid organizations are loaded once and searched in memory with
            // DataTable.Select, instead of one query per level of the tree.
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                // The walk returns the first organization row with ISCOMPANY = 'Y', or null when
                // the budget runs out or an ID is not in the table.
                DataRow r = this.RecsiveGetComInfo(ref recsiveTimes, ref dt, orgID);
                if (r != null)
                {
                    Comporate com = new Comporate()
                    {
                        ComCode = r["Code"].ToString(),
                        ComName = r["Name"].ToString(),
                        ComID = Convert.ToDecimal(r["ID"])
                    };
                    return com;

                }
                else return null;
            }
            else return null;
        }

        DataRow RecsiveGetComInfo(ref int recsiveTimes, ref DataTable dt, decimal orgID)
        {
            // The count is passed by reference, so every level of the recursion draws on the same
            // budget.
            recsiveTimes = recsiveTimes - 1;
            if (recsiveTimes <= 0) return null;

            // Select takes a filter expression; orgID is a decimal, so the text is a plain number
            // comparison on the ID column.
            var r = dt.Select("ID=" + orgID.ToString());
            if (r.Length > 0)
            {
                var r1 = r[0];
                // The walk stops at the first company-flagged row, which may be the starting
                // organization itself.
                if (Convert.ToString(r1["ISCOMPANY"]) == "Y")
                {
                    return r1;
                }
                else
                {
                    // A row whose PARENTID is DBNull makes Convert.ToDecimal throw here, and the
                    // exception reaches the caller of GetDocComInfo.
                    decimal parenID = Convert.ToDecimal(r1["PARENTID"]);
                    return this.RecsiveGetComInfo(ref recsiveTimes, ref dt, parenID);
                }
            }
            else return null;

        }
        /// <summary>
        /// 检索单据的申请金额和支付金额
        /// </summary>
        Tuple<decimal, decimal> GetDocBudgetAmount(string docType, decimal docID)
        {
            // Any exception during the lookup gives (0, 0), so the caller cannot tell a failed
            // lookup from a document with no budget rows.
            try
            {
                decimal applyAmount = 0;                // 申请金额
                decimal payAmount = 0;                  // 支付金额
                // Single quotes are doubled so the document type fits inside the SQL string
                // literal.
                string safeDocType = (docType ?? "").Replace("'", "''");
                // First looks for budget rows that belong to the document directly (no parent
                // document), grouped by operation category.
                string sql = "select OPCATEGORY,Sum(Amount) as Amount FROM RATE_BUDGETACCOUNTL where INVALID!='Y' and ISCANCEL!='Y'and DOCTYPE='" + safeDocType + "' and DOCID=" + docID.ToString() + " and PARENTDOCID is null  group by OPCATEGORY";
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Only the categories 申请 (apply) and 支付 (pay) are summed; rows of any
                        // other category are ignored.
                        if (dr["OPCATEGORY"].ToString() == "申请") applyAmount += Convert.ToDecimal(dr["Amount"]);
                        if (dr["OPCATEGORY"].ToString() == "支付") payAmount += Convert.ToDecimal(dr["Amount"]);
                    }
                }
                else
                {
                    // When the document has no direct rows, rows of child documents whose parent
                    // is this document are summed instead; the two sources are never added
                    // together.
                    string sql2 = "select OPCATEGORY,Sum(Amount) as Amount FROM RATE_BUDGETACCOUNTL where INVALID!='Y' and ISCANCEL!='Y'and PARENTDOCTYPE='" + safeDocType + "' and PARENTDOCID=" + docID.ToString() + " group by OPCATEGORY";
                    DataTable dt2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                    if (dt2 != null && dt2.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dt2.Rows)
                        {
                            if (dr["OPCATEGORY"].ToString() == "申请") applyAmount += Convert.ToDecimal(dr["Amount"]);
                            if (dr["OPCATEGORY"].ToString() == "支付") payAmount += Convert.ToDecimal(dr["Amount"]);
                        }
                    }
                }

                // Item1 is the apply total and Item2 the pay total, the same order the caller
                // reads.
                return new Tuple<decimal, decimal>(applyAmount, payAmount);
            }
            catch (Exception)
            {
                return new Tuple<decimal, decimal>(0, 0);
            }

        }

        /// <summary>
        /// 优化后的方法，检索申请金额和支付金额
        /// </summary>
        /// <param name="docType">单据类型</param>
        /// <param name="docID">单据ID</param>
        /// <returns>申请金额和支付金额</returns>
        Tuple<decimal, decimal> GetDocBudgetAmount2(string docType, decimal docID)
        {
            // A failure in either query, or a DBNull amount, makes the method return (0, 0),
            // dropping a total that was already summed.
            try
            {
                decimal applyAmount = 0;                // 申请金额
                decimal payAmount = 0;                  // 支付金额
                string safeDocType = (docType ?? "").Replace("'", "''");
                // The join on document ID and table name is filtered by c.DOCTYPE, so only rows
                // whose main document is a check record of this document type are summed.
                string sql_apply = @"select d.APPLYAMOUNT as AMOUNT from RATE_DOCBUDGETAPPLY d left join AD_CHECKDOC c on d.MAINDOCID = c.DOCUMENTID and d.MAINDOCTABLENAME = c.DOCTABLENAME where d.MAINDOCID = " + docID.ToString() + "  and c.DOCTYPE = '" + safeDocType + "'";
                // Pay rows are matched the same way, through their own PAYMAINDOCID and
                // PAYMAINDOCTABLENAME columns.
                string sql_pay = @"select d.PAYAMOUNT as AMOUNT  from RATE_DOCBUDGETPAY d left join AD_CHECKDOC c on d.PAYMAINDOCID = c.DOCUMENTID and d.PAYMAINDOCTABLENAME = c.DOCTABLENAME where d.PAYMAINDOCID = " + docID.ToString() + "  and c.DOCTYPE = '" + safeDocType + "'";
                // The apply and pay queries are independent; both always run, and each total stays
                // 0 when its query returns no rows.
                DataTable dt_apply = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql_apply).Tables[0];
                DataTable dt_pay;
                if (dt_apply != null && dt_apply.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt_apply.Rows)
                    {
                        applyAmount += Convert.ToDecimal(dr["AMOUNT"]);
                    }
                }
                dt_pay = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql_pay).Tables[0];
                if (dt_pay != null && dt_pay.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt_pay.Rows)
                    {
                        payAmount += Convert.ToDecimal(dr["AMOUNT"]);
                    }
                }
                // Returns (apply, pay); several matching rows are added together.
                return new Tuple<decimal, decimal>(applyAmount, payAmount);
            }
            catch (Exception)
            {
                return new Tuple<decimal, decimal>(0, 0);
            }
        }
        /// <summary>
        /// 检索单据类型的分类
        /// 二级菜单
        /// </summary>
        Tuple<decimal, string, string> GetDocTypeCategory(string docType)
        {
            // Single quotes are doubled so the document type fits inside the SQL string literal.
            string safeDocType = (docType ?? "").Replace("'", "''");
            // Finds the parent node of the menu entry whose DOCTYPE matches; with no ORDER BY,
            // which parent is returned when several match depends on the database.
            string sql = @"select top 1 * from AD_MENUTREE where ID in (select n.PARENTID from AD_MENUTREE t left join MENUTREE_NODE n on t.ID=n.RECORDID  where t.DOCTYPE='" + safeDocType + "')";
            if (RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
            {
                // Oracle has no TOP, so the same query is wrapped and cut to one row with rownum.
                sql = @"select * from (select * from AD_MENUTREE where ID in (select n.PARENTID from AD_MENUTREE t left join MENUTREE_NODE n on t.ID=n.RECORDID  where t.DOCTYPE='" + safeDocType + "')) where rownum <= 1";
            }
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                // Returns (ID, CODE, NAME) of that parent node; the statistics use only NAME as
                // the category.
                return new Tuple<decimal, string, string>(Convert.ToDecimal(dt.Rows[0]["ID"]), dt.Rows[0]["CODE"].ToString(), dt.Rows[0]["NAME"].ToString());
            }
            else return null;

        }

        /// <summary>
        /// 检索单据的审批统计数据
        /// </summary>
        /// <param name="checkDocID"></param>
        /// <returns></returns>
        Tuple<double, int, bool, bool> GetDocApproveTime(decimal checkDocID)
        {
            // Loads the check steps of one check record in ID order, so the first and last rows
            // are taken as the earliest and latest steps.
            string sql = "select n.NODETYPE,n.NODENAME,i.APPROVEDTITLE,i.APPROVEDTIME,i.ISAPPROVED,MAXSTAYTIME from AD_CHECKINFO i left join AD_NODE n on i.NODE_XID=n.ID where i.SHEETPOINTER_XID=" + checkDocID.ToString() + " order by i.ID ";
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow firstRecord = dt.Rows[0];
                DataRow lastRecord = dt.Rows[dt.Rows.Count - 1];
                DateTime firstTime = Convert.ToDateTime(firstRecord["APPROVEDTIME"]);
                DateTime lastTime = Convert.ToDateTime(lastRecord["APPROVEDTIME"]);
                // The span runs from the first step's approval time to the last step's, in
                // seconds.
                TimeSpan timeSpan = lastTime - firstTime;
                // Counts steps not approved, leaving out the start node; the result is only used
                // as a yes/no flag.
                int approveTimes = dt.Select("ISAPPROVED='N' and NODETYPE<>'Start'").Length;
                bool isOverTime = false;
                // The pairwise scan below is skipped entirely when no step has a positive
                // MAXSTAYTIME.
                int overTimeCheckRows = dt.Select("isnull(MAXSTAYTIME,0)>0").Length;
                if (overTimeCheckRows > 0)
                {
                    DataRow prevRow = null;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var row = dt.Rows[i];
                        if (prevRow == null)
                        {
                            prevRow = row;
                        }
                        else
                        {
                            // Each step is compared with the one before it, and the allowed stay
                            // is taken from the later step's MAXSTAYTIME.
                            DateTime prevTime = Convert.ToDateTime(prevRow["APPROVEDTIME"]);
                            DateTime currTime = Convert.ToDateTime(row["APPROVEDTIME"]);
                            TimeSpan ts2 = currTime - prevTime;
                            int overTimeDays = System.DBNull.Value.Equals(row["MAXSTAYTIME"]) ? 0 : Convert.ToInt32(row["MAXSTAYTIME"]);
                            // MAXSTAYTIME is in days and is converted to seconds; for example, 2
                            // days allows 172800 seconds, so a 3-day gap between two steps marks
                            // the record as overtime and ends the scan.
                            if (overTimeDays > 0 && (overTimeDays * 24 * 60 * 60 < ts2.TotalSeconds))
                            {
                                isOverTime = true;
                                break;
                            }
                            prevRow = row;
                        }
                    }
                }

                // Returns (span in seconds, number of steps, any unapproved step, overtime); a
                // record with no steps gets (0, 0, false, false).
                return new Tuple<double, int, bool, bool>(timeSpan.TotalSeconds, dt.Rows.Count, approveTimes > 0, isOverTime);
            }
            else return new Tuple<double, int, bool, bool>(0, 0, false, false);
        }


    }


}
