/*
 * Builds and stores the outgoing interface records for one business document. GetDocInfo loads the
 * document's main card row. GetSendDataConfig picks the active send definition whose condition
 * matches that row. CreateSendHeader runs the definition's statement to fill and insert one
 * RATE_PORTUP header, and CreateSendDetails runs up to three sub-statements to fill and insert
 * RATE_PORTUPL lines tied to that header. The steps must run in that order because each uses the
 * previous result, and the lines need the inserted header's ID and BusinessID. Both create methods
 * delete earlier rows for the same document before inserting, so repeated runs replace stored
 * records instead of piling them up.
 */
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExternalServerFunction
{
    /// <summary>
    /// Shared pipeline for senders: a derived sender such as GA_ExternalServer calls these
    /// protected steps in sequence and handles transport and result flags itself.
    /// </summary>
    public class ExternalServerBase : PanServerExternalFunction.SyviVo
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a single-quoted SQL literal, e.g.
        /// O'Neil becomes O''Neil; null is returned as null, which string concatenation in the
        /// callers renders as empty text.
        /// </summary>
        protected static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Resolves doctype to its receipt type, then loads the main card row whose key is docid.
        /// docid must parse as a decimal, or decimal.Parse throws before any query runs. An unknown
        /// type or an empty result becomes an exception with a readable message, so a returned
        /// table always has at least one row.
        /// </summary>
        protected System.Data.DataTable GetDocInfo(string doctype, string docid)
        {
            SelvaNo.Base.PanReceiptType recetype = SelvaNo.PanRoleStructure.GetDocType(doctype);
            if (recetype == null)
            {
                throw new Exception("单据类型:" + doctype + "不存在！");
            }
            // Only the main part's card is read; the document's other parts are not loaded here.
            string maintypename = recetype.Sheet.GetMainPartSheet().Card.Name;

            System.Data.DataTable dtinfo = RunServerFunction.DBFunction.GetCardData(maintypename, decimal.Parse(docid));
            if (dtinfo.Rows.Count == 0)
            {
                throw new Exception("未查寻到单据信息！");
            }
            return dtinfo;
        }
        /// <summary>
        /// Picks one active (IsUse='Y') Rate_SystemAll definition for the document type, evaluating
        /// conditions against the dtinfo row that GetDocInfo returned.
        /// </summary>
        protected System.Data.DataRow GetSendDataConfig(string doctype, System.Data.DataTable dtinfo)
        {
            // The menu-tree row is matched on its name column here, while CreateSendHeader matches
            // on the doctype column.
            string doctypeid = RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select ID from AD_MENUTREE where name='" + EscapeSql(doctype) + "' ").ToString();
            System.Data.DataTable dtConfigs = RunServerFunction.DBFunction.GetCardData("Rate_SystemAll", "Rate_SystemAll.Doctype_XID='" + doctypeid + "' and Rate_SystemAll.IsUse='Y'");

            System.Data.DataRow confgiRow = null;
            // A lone definition without a condition is taken as is. In every other case only
            // definitions that have a condition are candidates, and the first whose expression is
            // true wins. With one unconditional row and one whose condition is false, nothing is
            // selected and the method throws.
            if (dtConfigs.Rows.Count == 1 && string.IsNullOrEmpty(dtConfigs.Rows[0]["ExprePSM"].ToString()))
            {
                confgiRow = dtConfigs.Rows[0];
            }
            else
            {
                foreach (System.Data.DataRow confgirow in dtConfigs.Rows)
                {
                    if (!string.IsNullOrEmpty(confgirow["ExprePSM"].ToString()))
                    {
                        if (RunServerFunction.DBFunction.DealBoolExpression(dtinfo, confgirow["ExprePSM"].ToString(), confgirow["ExpreParam"].ToString()))
                        {
                            confgiRow = confgirow;
                            break;
                        }
                    }
                }
            }

            // Still null when there are no definitions or none matched.
            if (confgiRow == null)
            {
                throw new Exception("未查询到满足条件的发送数据定义信息！");
            }
            return confgiRow;
        }

        /// <summary>
        /// Runs the definition's Statement for this document, maps its first row onto a new
        /// RATE_PORTUP and persists it. The inserted object is returned, and its ID becomes the
        /// parent pointer of every detail line.
        /// </summary>
        protected PanSchema.DomainObject.RATE_PORTUP CreateSendHeader(System.Data.DataRow config, string docid, string doctype)
        {
            PanSchema.DomainObject.RATE_PORTUP head = null;
            //类别
            string typecode = RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select Code from AD_MENUTREE where doctype='" + EscapeSql(doctype) + "' ").ToString();
            // Code and name come from two separate lookups; they run outside the try, so a failure
            // here lacks the header-failure prefix.
            string typename = RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select Name from AD_MENUTREE where doctype='" + EscapeSql(doctype) + "' ").ToString();
            try
            {
                string sql = config["Statement"].ToString();
                // Both placeholders get the raw docid text, so the statement may use either; e.g.
                // where ID=#ID# with docid 1234 becomes where ID=1234.
                sql = sql.Replace("#ID#", docid).
                    Replace("#DOCID#", docid);
                System.Data.DataTable dt = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
                // An empty result logs the final SQL before failing, so the filled statement can
                // be inspected.
                if (dt.Rows.Count == 0)
                {
                    LogHelper.TextLogger.WriteLog("solvera", sql);
                    throw new Exception("获取数据失败！");
                }
                head = new PanSchema.DomainObject.RATE_PORTUP();
                // Only the first result row is used; any further rows are ignored.
                System.Data.DataRow dr = dt.Rows[0];
                head.InsertTime = DateTime.Now;
                head.DocId = dr["BusinessID"].ToString();
                head.DocType = doctype;
                head.DocCode = dr["BusinessCode"].ToString();
                head.UnitCode = dr["UnitCode"].ToString();

                head.TypeCode = typecode;
                head.TypeName = typename;

                // Composite key that links detail lines and drives their deletion, e.g. UnitCode
                // U01, TypeCode BX and DocId 1234 give U01-BX-1234.
                head.BusinessID = string.Format("{0}-{1}-{2}", head.UnitCode, head.TypeCode, head.DocId);
                head.BusinessCode = dr["BusinessCode"].ToString();
                head.CostCode = dr["CostCode"].ToString();
                head.CostName = dr["CostName"].ToString();
                head.UnitName = dr["UnitName"].ToString();
                // decimal.Parse and Convert.ToDateTime throw on empty or malformed text, and the
                // catch below reports that as a header failure.
                head.TotalAmount = decimal.Parse(dr["TotalAmount"].ToString());
                head.Notes = dr["Notes"].ToString();
                head.CreateDate = Convert.ToDateTime(dr["CreateDate"].ToString());
                head.CreatorCode = dr["CreatorCode"].ToString();
                head.CreatorName = dr["CreatorName"].ToString();
                // Both start empty; the sender overwrites them with the send outcome through
                // UpdateResult.
                head.ErrorMes = "";
                head.ResFlag = "";
                // A blank note is replaced by the creator name, a fixed literal and the cost name.
                if (string.IsNullOrEmpty(head.Notes))
                {
                    head.Notes = head.CreatorName + " 报销 " + head.CostName;
                }
                // Earlier headers for the same document type and id are removed before the insert,
                // so repeated calls do not accumulate headers.
                RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, "  delete from RATE_PORTUP where  " +
                "DOCTYPE='" + EscapeSql(doctype) + "' and DOCID='" + EscapeSql(docid) + "'  ");
                head = (PanSchema.DomainObject.RATE_PORTUP)RunServerFunction.DBFunction.Insert(head);

                return head;
            }
            catch (Exception ex)
            {
                // The new exception carries only the inner message text, behind a header-failure
                // label.
                throw new Exception("生成接口抬头数据失败：" + ex.Message);
            }

        }
        /// <summary>
        /// Builds lines from up to three sub-definitions of config (detail types budge, cost and
        /// acc), then replaces stored lines with the same BusinessID and inserts the new ones. A
        /// missing sub-definition leaves that section empty instead of failing; the sender's
        /// ContentIsTrue reports empty sections.
        /// </summary>
        protected List<PanSchema.DomainObject.RATE_PORTUPL> CreateSendDetails(PanSchema.DomainObject.RATE_PORTUP head, System.Data.DataRow config)
        {
            List<PanSchema.DomainObject.RATE_PORTUPL> items = new List<PanSchema.DomainObject.RATE_PORTUPL>();
            // Shared by all three sections and advanced for every source row, including
            // zero-amount rows that are dropped. DetailCode therefore continues across sections
            // and can skip values: budget amounts 0 and 50 followed by one cost row give codes 002
            // and 003.
            int icount = 0;
            System.Data.DataTable dtSub = new System.Data.DataTable();
            try
            {
                #region 预算
                // Only the first sub-definition row for this config and fixed NUMBERTYPE_XID is
                // used, and its Statement is filled with the header's DocId.
                dtSub = RunServerFunction.DBFunction.GetCardData("Rate_SystemAllM", "Rate_SystemAllM.Sheetpointer_xID="
                    + config["id"].ToString() + " and NUMBERTYPE_XID='100000128' ");
                if (dtSub.Rows.Count > 0)
                {
                    string sql = dtSub.Rows[0]["Statement"].ToString();
                    sql = sql.Replace("#ID#", head.DocId.ToString()).
                        Replace("#DOCID#", head.DocId.ToString());
                    System.Data.DataTable dt = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];

                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        icount++;
                        PanSchema.DomainObject.RATE_PORTUPL item = new PanSchema.DomainObject.RATE_PORTUPL();
                        item.SheetPointer_xID = head.ID;
                        item.BusinessID = head.BusinessID;
                        // The source DetailID must parse as a decimal. It becomes the line ID and,
                        // behind the type prefix, the DetailID: ID 57 gives budge-57.
                        item.ID = decimal.Parse(dr["DetailID"].ToString());
                        item.DetailType = "budge";
                        item.DetailID = string.Format("{0}-{1}", item.DetailType, item.ID);
                        item.DetailCode = string.Format("{0:000}", icount);

                        item.BudgeCode = dr["BudgeCode"].ToString();
                        item.BudgeYear = dr["BudgeYear"].ToString();
                        item.BudgeProjectCode = dr["BudgeProjectCode"].ToString();
                        item.BudgeProjectName = dr["BudgeProjectName"].ToString();
                        item.FundUseCode = dr["FundUseCode"].ToString();
                        item.FundUseName = dr["FundUseName"].ToString();
                        item.FsubjectCode = dr["FsubjectCode"].ToString();
                        item.FsubjectName = dr["FsubjectName"].ToString();
                        item.EsubjectCode = dr["EsubjectCode"].ToString();
                        item.EsubjectName = dr["EsubjectName"].ToString();
                        item.DepartCode = dr["DepartCode"].ToString();
                        item.DepartName = dr["DepartName"].ToString();
                        item.DepartType = dr["DepartType"].ToString();
                        item.FundFromCode = dr["FundFromCode"].ToString();
                        item.FundFromName = dr["FundFromName"].ToString();
                        item.FCostsItemCode = dr["FCostsItemCode"].ToString();
                        item.FCostsItemName = dr["FCostsItemName"].ToString();
                        item.Amount = decimal.Parse(dr["Amount"].ToString());
                        // Zero-amount lines are dropped, but the amount must still parse or the
                        // whole section fails.
                        if (item.Amount.Value != 0)
                        {
                            items.Add(item);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Each section has its own try so the message names the failing section. Nothing
                // has been inserted yet, so lines built before the failure are discarded.
                throw new Exception("生成Budget明细异常：" + ex.Message);
            }
            try
            {
                #region 费用
                dtSub = RunServerFunction.DBFunction.GetCardData("Rate_SystemAllM", "Rate_SystemAllM.Sheetpointer_xID="
                    + config["id"].ToString() + " and NUMBERTYPE_XID='100000129' ");
                if (dtSub.Rows.Count > 0)
                {
                    string sql = dtSub.Rows[0]["Statement"].ToString();
                    sql = sql.Replace("#ID#", head.DocId.ToString()).
                        Replace("#DOCID#", head.DocId.ToString());
                    System.Data.DataTable dt = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        icount++;
                        PanSchema.DomainObject.RATE_PORTUPL item = new PanSchema.DomainObject.RATE_PORTUPL();
                        item.SheetPointer_xID = head.ID;
                        item.BusinessID = head.BusinessID;
                        item.ID = decimal.Parse(dr["DetailID"].ToString());

                        item.DetailType = "cost";
                        item.DetailID = string.Format("{0}-{1}", item.DetailType, item.ID);
                        item.DetailCode = string.Format("{0:000}", icount);

                        item.DepartCode = dr["DepartCode"].ToString();
                        item.DepartName = dr["DepartName"].ToString();
                        item.DepartType = dr["DepartType"].ToString();
                        item.PersonalCode = dr["PersonalCode"].ToString();
                        item.PersonalName = dr["PersonalName"].ToString();
                        item.Amount = decimal.Parse(dr["Amount"].ToString());
                        if (item.Amount.Value != 0)
                        {
                            items.Add(item);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception("生成Cost明细异常：" + ex.Message);
            }
            try
            {
                #region 结算
                dtSub = RunServerFunction.DBFunction.GetCardData("Rate_SystemAllM", "Rate_SystemAllM.Sheetpointer_xID="
                   + config["id"].ToString() + " and NUMBERTYPE_XID='100000130' ");
                if (dtSub.Rows.Count > 0)
                {
                    string sql = dtSub.Rows[0]["Statement"].ToString();
                    sql = sql.Replace("#ID#", head.DocId.ToString()).
                        Replace("#DOCID#", head.DocId.ToString());
                    System.Data.DataTable dt = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        icount++;
                        PanSchema.DomainObject.RATE_PORTUPL item = new PanSchema.DomainObject.RATE_PORTUPL();
                        item.SheetPointer_xID = head.ID;
                        item.BusinessID = head.BusinessID;
                        item.ID = decimal.Parse(dr["DetailID"].ToString());
                        item.DetailType = "acc";
                        item.DetailID = string.Format("{0}-{1}", item.DetailType, item.ID);
                        item.DetailCode = string.Format("{0:000}", icount);

                        item.PersonalCode = dr["PersonalCode"].ToString();
                        item.PersonalName = dr["PersonalName"].ToString();
                        item.AccountsCode = dr["AccountsCode"].ToString();
                        item.AccountsName = dr["AccountsName"].ToString();
                        item.CompanyCode = dr["CompanyCode"].ToString();
                        item.CompanyName = dr["CompanyName"].ToString();
                        item.Amount = decimal.Parse(dr["Amount"].ToString());
                        item.Businesscard = dr["Businesscard"].ToString();
                        item.IsPayBack = dr["IsPayBack"].ToString();

                        // For the fixed card account name with IsPayBack 0, the whole amount goes
                        // to NoPayAmount; every other settlement line counts fully as PayAmount.
                        // Amount 200 on that card with IsPayBack 0 gives PayAmount 0 and
                        // NoPayAmount 200.
                        if (item.AccountsName == "公务卡" && item.IsPayBack == "0")
                        {
                            item.NoPayAmount = item.Amount;
                            item.PayAmount = 0;
                        }
                        else
                        {
                            item.PayAmount = item.Amount;
                            item.NoPayAmount = 0;
                        }

                        if (item.Amount.Value != 0)
                        {
                            items.Add(item);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception("生成Accounts明细异常：" + ex.Message);
            }
            // Old lines are deleted only after all three sections were built, so a failure above
            // leaves the previously stored lines in place.
            RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, "  delete from RATE_PORTUPL  where  " +
                "BusinessID='" + EscapeSql(head.BusinessID) + "'  ");
            // Insert results are not captured; the returned list holds the objects as built here.
            foreach (PanSchema.DomainObject.RATE_PORTUPL item in items)
            {
                RunServerFunction.DBFunction.Insert(item);
            }
            return items;
        }
    }
}
