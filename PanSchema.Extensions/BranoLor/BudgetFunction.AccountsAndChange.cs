/*
 * Posts budget documents against budget balance rows and their account records, and applies budget
 * change documents to those balances. RecordAccount does the posting: it loads the four balance
 * columns of one budget row into shared class fields. It then handles an apply (category "0"), a
 * pay (category "1") or the return of either by checking existing account records, inserting or
 * cancelling one, and writing the new balances back. RecordOrgAccount runs RecordAccount for the
 * budgetorg row and then the total row. Account lookups count a record as live only while it is
 * neither invalid nor cancelled, and the invalidation entry points hand their work to ExecTx as
 * delegates. BudgetChageTrue walks a change document's detail sheets, adds each unprocessed row's
 * amount to the budget and any department split, flags the row as done and logs it to change
 * tables.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using PanServerExternalFunction;
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using AlveLix.DBOperation;
using SelvaNo.Base;

namespace BranoLor
{
    public partial class BudgetFunction : SyviVo
    {
        #region 预算台帐记录
        /// <summary>
        /// Posts one apply or pay, or its return, for a single document against one budget row and
        /// its account table. Category "0" reads the amount from the applyField column and "1" from
        /// payField; any other category returns after only loading the balances. Balances are
        /// written with SQL updates built from the in-memory field values, so those fields must
        /// hold the row's current figures, which the first statements ensure by reloading them from
        /// budget on every call.
        /// </summary>
        private void RecordAccount(string budgetTable, string accountTable, string docid, string doctype, string relationDoctype, DataRow docrow, DataRow budget, string category, bool isreturn)
        {
            // The balances are shared class fields, reloaded here so a second call (as in
            // RecordOrgAccount) starts from its own row rather than the previous row's results.
            // decimal.Parse throws if any of these columns is empty or not numeric.
            FrozenRemain = decimal.Parse(budget["FrozenRemain"].ToString());
            FrozenAmount = decimal.Parse(budget["FrozenAmount"].ToString());
            IsUsedAmount = decimal.Parse(budget["IsUsedAmount"].ToString());
            IsUsedRemain = decimal.Parse(budget["IsUsedRemain"].ToString());
            // Reset so an apply records an adjustment of 0 unless a pay branch computes one.
            AjustAmount = 0;

            DataRow returnacc = null;
            DataTable checkdt = null;

            decimal cur_amonut = 0;
            decimal oldApplyAmount = 0;

            LogHelper.TextLogger.WriteLog("Budget", "单据类型：" + doctype + ", 单据ID" + docid + ",操作" + procName);
            switch (category)
            {
                case "0":   //申请
                    cur_amonut = decimal.Parse(docrow[applyField].ToString());
                    if (isreturn)   //申请返还
                    {
                        // IsExistsReturn throws when no apply record exists at all, and returns
                        // true when a cancelled one is found, meaning the return already happened;
                        // a repeated return is then a no-op.
                        if (IsExistsReturn(accountTable, docid, doctype, budget["id"].ToString(), APPLY, out checkdt)) return;

                        // Only live apply records can be reversed; more than one is treated as an
                        // error instead of picking one to cancel.
                        DataRow[] dr = checkdt.Select("iscancel='N'");
                        if (dr.Length > 1) throw new Exception(procName + ":存在多条可用申请记录");
                        returnacc = dr[0];
                        //作废申请返还台帐
                        CnacelAccount(accountTable, returnacc["id"].ToString());

                        // Reverses the freeze using the stored record amount, not the document's
                        // current apply amount: FrozenAmount 500 and FrozenRemain 500 with a
                        // stored amount of 200 become 300 and 700.
                        FrozenAmount -= decimal.Parse(returnacc["amount"].ToString());
                        FrozenRemain += decimal.Parse(returnacc["amount"].ToString());
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + budgetTable + " set  FrozenAmount= " + FrozenAmount.ToString() + ",FrozenRemain =  " + FrozenRemain.ToString() + " where id=" + budget["id"].ToString());
                    }
                    else    //申请
                    {
                        //检查是否已经申请
                        if (IsExistsAcc(accountTable, docid, doctype, budget["id"].ToString(), APPLY, out checkdt))
                        {
                            // A live apply record already exists, so the call returns without
                            // freezing the amount a second time.
                            return;
                        }
                        // Freezing moves the amount from remain to frozen: FrozenAmount 300 and
                        // FrozenRemain 700 with an apply of 200 become 500 and 500, while an apply
                        // of 800 would leave -100 and throw below.
                        FrozenAmount += cur_amonut;
                        FrozenRemain -= cur_amonut;

                        // The check runs before the insert and the update, so a rejected apply
                        // writes nothing, though the in-memory fields keep the changed values
                        // until the next call reloads them.
                        if (FrozenRemain < 0)
                        {
                            throw new Exception(procName + ":" + doctype + ",单据申请金额大于预算已申请剩余金额,无法完成申请预算操作!");
                        }
                        // InsertAccount gives an apply record a FrozenRemain equal to its amount,
                        // which later multiple pays draw down.
                        InsertAccount(accountTable, docid, doctype, cur_amonut, APPLY, "N", "N", "", parentDocID, parentDocType, AjustAmount.ToString(), budget["id"].ToString());
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + budgetTable + " set  FrozenAmount=" + FrozenAmount.ToString() + ",FrozenRemain =  " + FrozenRemain.ToString() + " where id=" + budget["id"].ToString());
                    }
                        break;
                case "1":   //支付
                    // For pays the document amount comes from the payField column.
                    cur_amonut = decimal.Parse(docrow[payField].ToString());
                    if (isreturn)   //支付返还
                    {
                        // Returns early when the pay record was already cancelled; throws when no
                        // pay record exists.
                        if (IsExistsReturn(accountTable, docid, doctype, budget["id"].ToString(), PAY, out checkdt))
                            return;
                        //检查对应的申请台帐记录

                        if (this.isAll)
                        {
                            // With isAll the apply and the pay live on the same document, so the
                            // apply record is looked up under this docid and doctype.
                            returnacc = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), APPLY);
                        }
                        else
                        {
                            // Otherwise a non-empty relationDoctype means the apply was a separate
                            // document whose id is in the applyid column; without it the same
                            // document is used.
                            if (!string.IsNullOrEmpty(relationDoctype))
                                returnacc = GetAccountData(accountTable, docrow["applyid"].ToString(), relationDoctype, budget["id"].ToString(), APPLY);
                            else
                                returnacc = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), APPLY);
                        }
                        // GetAccountData throws unless exactly one live apply record matches, so a
                        // missing or duplicated apply stops the return.
                        oldApplyAmount = decimal.Parse(returnacc["amount"].ToString());
                        // The pay record to cancel must also be unique and live; once cancelled,
                        // IsExistsReturn sees it and skips a repeat return.
                        DataRow pay = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), PAY);
                        ///作废支付返还台帐
                        CnacelAccount(accountTable, pay["id"].ToString());

                        // When IsMultiple is "Y" a pay only drew down the apply record's own
                        // FrozenRemain and the used balances, so the return restores just those
                        // and leaves the budget's frozen columns alone.
                        if (IsMultiple == "Y")
                        {
                            decimal old_FrozenRemain = 0;
                            if (decimal.TryParse(returnacc["FrozenRemain"].ToString(), out old_FrozenRemain))
                            {
                                // Adds the document's current pay amount back, e.g. 700 remaining
                                // plus a pay of 300 gives 1000.
                                old_FrozenRemain += cur_amonut;
                                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + accountTable + " set  FrozenRemain =  " + old_FrozenRemain.ToString() + " where id=" + returnacc["id"].ToString());
                            }
                            else
                                throw new Exception(procName + ":请检查事前申请台帐金额中支付剩余金额是否正确！");

                            IsUsedAmount -= cur_amonut;
                            IsUsedRemain += cur_amonut;
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + budgetTable + " set  IsUsedAmount=" + IsUsedAmount.ToString() + ",IsUsedRemain =  " + IsUsedRemain.ToString() + " where id=" + budget["id"].ToString());

                            // Returns here so the single-pay adjustment below is not applied as
                            // well.
                            return;
                        }

                        // Inverse of the single pay: AjustAmount is the part of the apply the pay
                        // did not use. With apply 1000 and pay 800 it is 200, so 200 moves from
                        // remain back to frozen and 800 leaves used. The document's current pay
                        // amount is used here, not the stored pay record, so the reversal matches
                        // the pay only while that amount is unchanged.
                        AjustAmount = oldApplyAmount - cur_amonut;
                        FrozenAmount += AjustAmount;
                        FrozenRemain -= AjustAmount;
                        IsUsedAmount -= cur_amonut;
                        IsUsedRemain += cur_amonut;
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + budgetTable + " set FrozenAmount=" + FrozenAmount.ToString() + ",FrozenRemain=" + FrozenRemain.ToString() + ",IsUsedAmount=" + IsUsedAmount.ToString() + ",IsUsedRemain = " + IsUsedRemain.ToString() + " where id=" + budget["id"].ToString());
                    }
                    else  //支付
                    {
                        // A live pay record blocks a repeat only for single pays; with IsMultiple
                        // "Y" each call adds another pay record.
                        if (IsExistsAcc(accountTable, docid, doctype, budget["id"].ToString(), PAY, out checkdt) && IsMultiple != "Y")
                        {
                            return;
                        }
                        //检查支付金额
                        if (cur_amonut > IsUsedRemain)
                        {
                            // The pay must fit in the budget's unused remainder before any apply
                            // record is looked up, e.g. IsUsedRemain 500 rejects a pay of 500.01.
                            throw new Exception(procName + ":单据支付金额大于预算已支付剩余金额,无法完成支付操作!");
                        }
                        //检查对应的申请台帐记录
                        if (this.isAll)
                        {
                            returnacc = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), APPLY);

                        }
                        else
                        {
                            // Same apply record lookup as in the pay return, so a pay and its
                            // later return resolve to the same record.
                            if (!string.IsNullOrEmpty(relationDoctype))
                                returnacc = GetAccountData(accountTable, docrow["applyid"].ToString(), relationDoctype, budget["id"].ToString(), APPLY);
                            else
                                returnacc = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), APPLY);
                        }

                        // oldApplyAmount is only read on the single-pay path; the multiple path
                        // limits the pay by the record's FrozenRemain instead.
                        oldApplyAmount = decimal.Parse(returnacc["amount"].ToString());
                        decimal newAccount = 0;

                        // For multiple pays the limit is what is left on the apply record, not the
                        // original apply amount: with FrozenRemain 1000 on the record, pays of 600
                        // and then 400 pass and a third pay of 1 throws.
                        if (IsMultiple == "Y")
                        {
                            if (decimal.TryParse(returnacc["FrozenRemain"].ToString(), out newAccount))
                            {
                                if (cur_amonut > newAccount)
                                    throw new Exception(procName + ":单据支付金额【" + cur_amonut.ToString() + "】大于事前申请剩余金额【" + newAccount.ToString() + "】,无法完成支付操作!");
                            }
                            else
                                throw new Exception(procName + ":请检查事前申请台帐金额中支付剩余金额是否正确！");

                            //更新申请台帐的剩余支付金额
                            InsertAccount(accountTable, docid, doctype, cur_amonut, PAY, "N", "N", "", parentDocID, parentDocType, "0", budget["id"].ToString());
                            // The pay record is inserted before the apply record is reduced, and
                            // both writes use values computed in memory from the rows read earlier
                            // in this call.
                            newAccount -= cur_amonut;
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + accountTable + " set  FrozenRemain =  " + newAccount.ToString() + " where id=" + returnacc["id"].ToString());


                            // Only the used amounts move here; the budget's frozen columns stay
                            // unchanged for multiple pays.
                            IsUsedAmount += cur_amonut;
                            IsUsedRemain -= cur_amonut;
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + budgetTable + " set  IsUsedAmount=" + IsUsedAmount.ToString() + ",IsUsedRemain =  " + IsUsedRemain.ToString() + " where id=" + budget["id"].ToString());
                        }
                        else
                        {
                            // The overrun rule comes from Rate_FundDocType: the rate_fundsetpay
                            // main table (compared case-insensitively) finds it through
                            // ad_menutree by fundSetPayApplyDocType, and every other main table
                            // finds it by its pay card name.
                            DataTable dtDoctype = new DataTable();
                            if (mainTable.ToLower() == "rate_fundsetpay")
                            {
                                //查询当前按事前结算实际单据类型和该类型配置金额是否超额以及超额比例
                                dtDoctype = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "  select a.* from Rate_FundDocType a,ad_menutree b where a.code_xid = b.id and b.doctype = '" + fundSetPayApplyDocType + "'").Tables[0];
                            }
                            else
                            {
                                //查询当前按事前结算实际单据类型和该类型配置金额是否超额以及超额比例
                                dtDoctype = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_FundDocType where paycardname='" + mainTable + "'").Tables[0];
                            }
                            // Only the first configuration row is read; with no row the pay is
                            // refused.
                            if (dtDoctype.Rows.Count > 0)
                            {
                                string IsOver = dtDoctype.Rows[0]["IsOver"].ToString();
                                if (IsOver == "Y")
                                {
                                    // overRatio is a percentage: an apply of 1000 with overRatio
                                    // 10 gives a limit of 1100, so 1100 passes and 1100.01 throws.
                                    decimal overRatio = decimal.Parse(dtDoctype.Rows[0]["overRatio"].ToString());
                                    decimal v_rate = oldApplyAmount + oldApplyAmount * (overRatio / 100);
                                    if (cur_amonut > v_rate)
                                    {
                                        throw new Exception(procName + ":单据支付金额【" + cur_amonut.ToString() + "】不允许大于事前申请金额的百分之"+ overRatio.ToString() +":【" + v_rate.ToString() + "】,无法完成支付操作!");
                                    }
                                }
                                else
                                {
                                    // Without overrun the pay may equal but not exceed the apply
                                    // amount.
                                    if (cur_amonut > oldApplyAmount)
                                    {
                                        throw new Exception(procName + ":单据支付金额【" + cur_amonut.ToString() + "】不允许大于事前申请金额【" + oldApplyAmount.ToString() + "】,无法完成支付操作!");
                                    }
                                }
                                // AjustAmount is the apply amount left unspent and is stored on
                                // the pay record; it is negative after an allowed overrun. With
                                // apply 1000 and pay 800 it is 200, so frozen drops by 200, remain
                                // rises by 200 and used rises by 800. With pay 1100 it is -100, so
                                // frozen grows by 100 instead.
                                AjustAmount = oldApplyAmount - cur_amonut;
                                InsertAccount(accountTable, docid, doctype, cur_amonut, PAY, "N", "N", "", parentDocID, parentDocType, AjustAmount.ToString(), budget["id"].ToString());
                                FrozenAmount -= AjustAmount;
                                FrozenRemain += AjustAmount;
                                IsUsedAmount += cur_amonut;
                                IsUsedRemain -= cur_amonut;
                                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + budgetTable + " set FrozenAmount=" + FrozenAmount.ToString() + ",FrozenRemain=" + FrozenRemain.ToString() + ",IsUsedAmount=" + IsUsedAmount.ToString() + ",IsUsedRemain =  " + IsUsedRemain.ToString() + " where id=" + budget["id"].ToString());
                            }
                            else
                            {
                                throw new Exception(doctype + "付款单据定义未配置！");
                            }
                            
                        }


                    }
                    break;
                default:
                    return;
            }
        }
        #endregion
        #region 公共综合处理函数
        //同时处理总金额和分解金额
        private void RecordOrgAccount(string docid, string doctype, string relationDoctype, DataRow docrow, DataRow budget, DataRow budgetorg, string category, bool isreturn)
        {
            // The budgetorg row in budgetTableOrg is posted first, so if it throws the total row
            // is not touched; each call reloads the shared balance fields from its own row.
            RecordAccount(budgetTableOrg, accountTableOrg, docid, doctype, relationDoctype, docrow, budgetorg, category, isreturn);
            RecordAccount(budgetTable, accountTable, docid, doctype, relationDoctype, docrow, budget, category, isreturn);
        }
        #endregion
        #region 作废预算申请或支付调用
        /// <summary>
        /// Hands BudgetDeductionTrue with category "0", false and 2 to ExecTx as a delegate; the
        /// method always returns true, and failures show up only as exceptions thrown out of
        /// ExecTx.
        /// </summary>
        public bool InvalidApply()
        {
            RunServerFunction.DBFunction.ExecTx(delegate
            {
                BudgetDeductionTrue(DocType, CurrentRecordID, "0", false, 2);
                return true;
            }, new object[0]);
            return true;
        }

        /// <summary>
        /// Same as InvalidApply but with category "1".
        /// </summary>
        public bool InvalidPay()
        {
            RunServerFunction.DBFunction.ExecTx(delegate
            {
                BudgetDeductionTrue(DocType, CurrentRecordID, "1", false, 2);
                return true;
            }, new object[0]);
            return true;
        }

        /// <summary>
        /// Runs the apply call and then the pay call inside one delegate, so both go through a
        /// single ExecTx call.
        /// </summary>
        public bool InvalidAll()
        {
            RunServerFunction.DBFunction.ExecTx(delegate
            {
                BudgetDeductionTrue(DocType, CurrentRecordID, "0", false, 2);
                BudgetDeductionTrue(DocType, CurrentRecordID, "1", false, 2);
                return true;
            }, new object[0]);
            return true;
        }
        /// <summary>
        /// Chooses which account tables to process from the BudgeType of the budget row named by
        /// data's budget_xid; a budget type other than the two listed values does nothing.
        /// </summary>
        private void InvalidAccount(string doctype, decimal docid, DataRow data, string op)
        {
            if (data == null) throw new Exception(procName + "：单据信息查询出错");

            DataRow row = GetSingeCardData(budgetTable, data["budget_xid"].ToString());
            switch (row["BudgeType"].ToString())
            {
                // Total-control budgets keep records only in accountTable; department-split
                // budgets also keep them in accountTableOrg.
                case "按总额控制":
                    InvalidAccount(accountTable, doctype, docid, op);
                    break;
                case "按部门分解":
                    InvalidAccountOrg(accountTable, doctype, docid, op);
                    break;
            }

        }
        /// <summary>
        /// The accountTable parameter hides the class field of the same name, so the first call
        /// uses the caller's table and the second always uses accountTableOrg.
        /// </summary>
        private void InvalidAccountOrg(string accountTable, string doctype, decimal docid, string op)
        {
            InvalidAccount(accountTable, doctype, docid, op);
            InvalidAccount(accountTableOrg, doctype, docid, op);
        }
        /// <summary>
        /// Marks a cancelled, not yet invalid account record of the given document and operation as
        /// invalid, the state a return leaves after CnacelAccount. Only the first matching row is
        /// changed even if several match, and no match is only logged.
        /// </summary>
        private void InvalidAccount(string accountTable, string doctype, decimal docid, string op)
        {
            DataTable data = RunServerFunction.DBFunction.GetCardData(accountTable, " doctype='" + doctype + "' and  docid=" + docid.ToString() + " and  Invalid!='Y' and IsCancel='Y' and  OpCategory='" + op + "'");
            if (data.Rows.Count < 1)
            {
                LogHelper.TextLogger.WriteLog("Budget", "单据类型:" + doctype + ",单据ID:" + docid.ToString() + "作废申请返还: 未查寻到申请返还记录");
            }
            else
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update " + accountTable + " set invalid='Y' where id=" + data.Rows[0]["id"].ToString());
        }
        #endregion
        #region 常用函数
        /// <summary>
        /// Returns the single live record (neither invalid nor cancelled) for a document, budget
        /// row and operation, and throws when there is none or more than one. The parent filter is
        /// added only for pay lookups and only when both parentDocID and parentDocType are
        /// non-empty, so apply records are always found without it.
        /// </summary>
        private DataRow GetAccountData(string card, string docid, string doctype, string budgetid, string op)
        {
            DataTable data = null;
            if (parentDocID != "" && parentDocType != "" && op == PAY)
            {
                data = RunServerFunction.DBFunction.GetCardData(card, "parentdocid=" + parentDocID + " and parentdoctype='" + parentDocType + "' and budgetid=" + budgetid + " and doctype='" + doctype + "' and  docid=" + docid + " and  Invalid!='Y' and IsCancel!='Y' and  OpCategory='" + op + "'");
            }
            else
            {
                data = RunServerFunction.DBFunction.GetCardData(card, "budgetid=" + budgetid + " and doctype='" + doctype + "' and  docid=" + docid + " and  Invalid!='Y' and IsCancel!='Y' and  OpCategory='" + op + "'");
            }
            if (data.Rows.Count == 0)
            {
                throw new Exception(procName + ":未查寻到单据预算" + op + "记录");
            }
            else if (data.Rows.Count > 1)
            {
                throw new Exception(procName + ":存在多条预算" + op + "记录");
            }
            return data.Rows[0];
        }

        /// <summary>
        /// Same as GetAccountData except that the parent filter applies to every operation when
        /// both parent fields are set.
        /// </summary>
        private DataRow GetAccountDataRela(string card, string docid, string doctype, string budgetid, string op)
        {
            DataTable data = null;
            if (parentDocID != "" && parentDocType != "")
                data = RunServerFunction.DBFunction.GetCardData(card, "parentdocid=" + parentDocID + " and parentdoctype='" + parentDocType + "' and budgetid=" + budgetid + " and doctype='" + doctype + "' and  docid=" + docid + " and  Invalid!='Y' and IsCancel!='Y' and  OpCategory='" + op + "'");
            else
                data = RunServerFunction.DBFunction.GetCardData(card, "budgetid=" + budgetid + " and doctype='" + doctype + "' and  docid=" + docid + " and  Invalid!='Y' and IsCancel!='Y' and  OpCategory='" + op + "'");
            if (data.Rows.Count == 0)
            {
                throw new Exception(procName + ":未查寻到单据预算" + op + "记录");
            }
            else if (data.Rows.Count > 1)
            {
                throw new Exception(procName + ":存在多条预算" + op + "记录");
            }
            return data.Rows[0];
        }

        /// <summary>
        /// Loads a card row by id; decimal.Parse throws on a non-numeric id, and an empty result is
        /// logged with the card name and id before throwing.
        /// </summary>
        private DataRow GetSingeCardData(string cardname, string docid)
        {
            DataTable data = RunServerFunction.DBFunction.GetCardData(cardname, decimal.Parse(docid));
            if (data == null || data.Rows.Count == 0)
            {
                LogHelper.TextLogger.WriteLog("Budget", procName + ": \r\n卡片名称 :" + cardname + " 数据ID:" + docid);
                throw new Exception(procName + ":未查询到卡片数据信息");
            }
            return data.Rows[0];
        }
        //注销台帐记录
        private void CnacelAccount(string table, string id)
        {
            // The cancel time comes from the database clock: getdate() by default and sysdate when
            // the database type is Oracle.
            string timestr = "getdate()";
            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle) timestr = "sysdate";

            // Cancelled records drop out of the live lookups but are still seen by IsExistsReturn
            // and InvalidAccount.
            string sql = " update " + table + " set IsCancel='Y',CancelTime=" + timestr + " where id=" + id;
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
        }
        //写台帐
        private object InsertAccount(string accountTable, string docid, string doctype, decimal amount, string opcategory, string Invalid, string IsCancel, string CancelTime, string ParentId, string ParentDoctype, string ajustAmount, string budgetid)
        {
            NameValueCollection nv = new NameValueCollection();
            // InsertTime comes from the application server's local clock, unlike CancelTime, which
            // the database sets.
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            nv.Add("Amount", amount.ToString());
            nv.Add("DocID", docid);
            nv.Add("DocType", doctype);
            nv.Add("InsertTime", time);
            nv.Add("Invalid", Invalid);
            nv.Add("IsCancel", IsCancel);
            nv.Add("CancelTime", CancelTime);
            nv.Add("Notes", "");
            nv.Add("OpCategory", opcategory);
            nv.Add("ParentDoctype", ParentDoctype);
            nv.Add("ParentDocId", ParentId);
            nv.Add("BudgetId", budgetid);
            nv.Add("AjustAmount", ajustAmount);

            // An apply record starts with FrozenRemain equal to its amount, the balance multiple
            // pays draw down; every other record gets 0.
            if (opcategory == APPLY)
            {
                nv.Add("FrozenRemain", amount.ToString());
            }
            else
            {
                nv.Add("FrozenRemain", "0");
            }

            // Returns whatever CreateSingle gives back; the callers in this class ignore it.
            var domainObject = RunServerFunction.DBFunction.CreateSingle(accountTable, nv, null);

            return domainObject;
        }
        /// <summary>
        /// Reports whether a live record already exists, using the same parent rule as
        /// GetAccountData; the matches are handed back through dtCheck either way.
        /// </summary>
        private bool IsExistsAcc(string card, string docid, string doctype, string budgetid, string op, out DataTable dtCheck)
        {
            if (parentDocID != "" && parentDocType != "" && op == PAY)
            {
                dtCheck = RunServerFunction.DBFunction.GetCardData(card, "parentdocid=" + parentDocID + " and parentdoctype='" + parentDocType + "' and budgetid=" + budgetid + " and doctype='" + doctype + "' and  docid=" + docid + " and  Invalid!='Y' and IsCancel!='Y' and  OpCategory='" + op + "'");
            }
            else
            {
                dtCheck = RunServerFunction.DBFunction.GetCardData(card, "budgetid=" + budgetid + " and doctype='" + doctype + "' and  docid=" + docid + " and  Invalid!='Y' and IsCancel!='Y' and  OpCategory='" + op + "'");
            }
            if (dtCheck.Rows.Count > 0)
            {
                LogHelper.TextLogger.WriteLog("Budget", procName + ":单据类型:" + doctype + " 单据ID:" + docid + ",已经存在预算" + op + "记录 ");
                return true;
            }
            return false;
        }
        /// <summary>
        /// The filter ignores IsCancel, so it sees live and cancelled records alike. No record at
        /// all throws, since there is nothing to return; any cancelled record means a return was
        /// already done and gives true. false leaves only uncancelled records in dtCheck for the
        /// caller.
        /// </summary>
        private bool IsExistsReturn(string accountTable, string docid, string doctype, string budgetid, string op, out DataTable dtCheck)
        {
            if (parentDocID != "" && parentDocType != "" && op == PAY)
            {
                dtCheck = RunServerFunction.DBFunction.GetCardData(accountTable, "parentdocid = " + parentDocID + " and parentdoctype = '" + parentDocType + "'  and budgetid = " + budgetid + " and doctype = '" + doctype + "' and  docid = " + docid + " and  Invalid != 'Y' and  OpCategory = '" + op + "'");
            }
            else
            {
                dtCheck = RunServerFunction.DBFunction.GetCardData(accountTable, "budgetid=" + budgetid + " and doctype='" + doctype + "' and  docid=" + docid + " and  Invalid!='Y' and  OpCategory='" + op + "'");
            }
            if (dtCheck.Rows.Count == 0)
            {
                throw new Exception(procName + ":预算" + op + "记录不存在");
            }
            //已经存在返还记录
            if (dtCheck.Rows.Count > 0)
            {
                foreach (DataRow dr in dtCheck.Rows)
                {
                    if (dr["iscancel"].ToString() == "Y")
                    {
                        LogHelper.TextLogger.WriteLog("Budget", procName + ":单据类型:" + doctype + " 单据ID:" + docid + ",已经存在预算申请返还记录,不再继续执行 ");
                        return true;
                    }
                }
            }
            return false;

        }
        /// <summary>
        /// Returns null rather than an empty table when the query yields no dataset, no table or no
        /// rows, so callers must check for null.
        /// </summary>
        public DataTable GetDataTableBySql(string sql)
        {
            DataSet ds = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql);
            if (ds == null || ds.Tables.Count < 1 || ds.Tables[0].Rows.Count < 1)
            {
                return null;
            }
            return ds.Tables[0];
        }
        #endregion

        #region 预算调整
        /// <summary>
        /// Registers BudgetChage as a plugin function; it hands BudgetChageTrue to ExecTx and
        /// always returns true.
        /// </summary>
        [PanPlugInFunctionAttr("预算调整", "预算管理", default(PlugInFunctionType), new string[] { })]
        public bool BudgetChage()
        {
            RunServerFunction.DBFunction.ExecTx(delegate
            {
                BudgetChageTrue();
                return true;
            }, new object[0]);
            return true;
        }

        /// <summary>
        /// Applies one budget change document. Each unprocessed row of the Rate_BudgetChangeA and
        /// Rate_BudgetChangeM detail sheets adds its amount to the linked budget row, is flagged
        /// IsModify='Y' and is logged to Rate_BudgetChangeL; for department-split budgets the row's
        /// split lines are then applied the same way. The flags make a rerun skip rows already
        /// applied, and detail sheets with any other card name are ignored.
        /// </summary>
        private void BudgetChageTrue()
        {
            string doctype = DocType;
            decimal docid = CurrentRecordID;

            PanReceiptType recep = RunServerFunction.CardFunction.GetReceiptTypeByDocType(doctype);
            string mainCard = recep.Sheet.GetMainPartSheet().Card.Name;
            // Rows[0] throws if the document's main row is missing.
            DataRow mainData = RunServerFunction.DBFunction.GetCardData(mainCard, docid).Rows[0];

            PanPartSheets[] details = recep.Sheet.PartSheets;


            DataTable dtDetail = null;
            DataTable dtBudgetCode = null;
            DataTable dtBudgetOrgCode = null;
            // These locals hide the class fields of the same names, so this method leaves the
            // balances RecordAccount works on unchanged.
            decimal AjustAmount = 0;
            decimal FrozenRemain = 0;
            decimal IsUsedRemain = 0;
            decimal BudgetAmount = 0;
            string BudgeType = "";
            foreach (PanPartSheets detail in details)
            {
                // The main card is skipped if it appears among the part sheets.
                if (detail.Card.Name == mainCard) continue;

                // Detail rows are found by their sheetpointer_xid link to the document id.
                dtDetail = RunServerFunction.DBFunction.GetCardData(detail.Card.Name, detail.Card.Name + ".sheetpointer_xid=" + docid.ToString());
                if (dtDetail.Rows.Count < 1) continue;

                if (detail.Card.Name == "Rate_BudgetChangeA")
                {
                    foreach (DataRow row in dtDetail.Rows)
                    {
                        // Rows already applied are skipped so their amount is not added twice.
                        if (row["IsModify"].ToString() == "Y") continue;

                        dtBudgetCode = RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(row["budgetcode_xid"].ToString()));
                        decimal amount = decimal.Parse(row["amount"].ToString());
                        // The signed amount is added to all four columns, so a negative amount
                        // reduces them, and a blank AjustAmount counts as 0. With budgetamount
                        // 1000, frozenremain 400 and an amount of -500, frozenremain becomes -100
                        // and the change is refused.
                        AjustAmount = decimal.Parse((dtBudgetCode.Rows[0]["AjustAmount"].ToString() == "") ? "0" : dtBudgetCode.Rows[0]["AjustAmount"].ToString()) + amount;
                        FrozenRemain = decimal.Parse(dtBudgetCode.Rows[0]["frozenremain"].ToString()) + amount;
                        if (FrozenRemain < 0) throw new Exception("当前预算余额小于调整金额减少金额");
                        IsUsedRemain = decimal.Parse(dtBudgetCode.Rows[0]["isusedremain"].ToString()) + amount;
                        BudgetAmount = decimal.Parse(dtBudgetCode.Rows[0]["budgetamount"].ToString()) + amount;
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetAccount set budgetamount=" + BudgetAmount.ToString() + ",isusedremain=" + IsUsedRemain.ToString() + ",frozenRemain=" + FrozenRemain.ToString() + ",ajustamount=" + AjustAmount.ToString() + " where id=" + dtBudgetCode.Rows[0]["id"].ToString());
                        // Flagging the row right after its balance update is what lets a second
                        // run skip it.
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update " + detail.Card.Name + " set  ismodify='Y' where id=" + row["id"].ToString());

                        // Each applied row gets one log row in Rate_BudgetChangeL linking the
                        // document, its change type and the detail row.
                        NameValueCollection nv = new NameValueCollection();
                        nv.Add("BillCode_xID", mainData["id"].ToString());
                        nv.Add("ChangeType_xID", mainData["ChangeType_xid"].ToString());
                        nv.Add("Amount", amount.ToString());
                        nv.Add("ApplyType_xID", "");
                        nv.Add("CBill_xid", row["id"].ToString());
                        nv.Add("Invalid", "N");
                        var domainObject = RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeL", nv, null);

                        //预算分解
                        BudgeType = dtBudgetCode.Rows[0]["BudgeType"].ToString();
                        // Split lines are applied only for department-split budgets, on top of the
                        // row amount already added to the total budget row.
                        if (BudgeType == "按部门分解")
                        {
                            DataTable dtResolver = RunServerFunction.DBFunction.GetCardData("Rate_BudgetChangeRsvA", "Sheet_xID=" + row["id"].ToString());
                            foreach (DataRow dr in dtResolver.Rows)
                            {
                                decimal orgamount = decimal.Parse(dr["amount"].ToString());
                                // Zero-amount split lines and lines already applied are skipped.
                                if (orgamount == 0) continue;
                                if (dr["IsModify"].ToString() == "Y") continue;

                                // A split line without BudgetOrgId has no department row to
                                // update, so it is passed to InsertResolver with the budget row's
                                // id, then flagged and logged the same way.
                                if (dr["BudgetOrgId"].ToString() == "")  //主原则只按总额控制
                                {
                                    InsertResolver(dr, dtBudgetCode.Rows[0]["id"].ToString());
                                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeRsvA set  IsModify='Y' where id=" + dr["id"].ToString());

                                    //写调整单行部门分解表
                                    InsertBudgetOrglA(mainData, row, dr);
                                    continue;
                                }
                                // Otherwise the department row from budgetTableOrg gets the same
                                // four-column addition and negative-balance check as the total
                                // row.
                                dtBudgetOrgCode = RunServerFunction.DBFunction.GetCardData(budgetTableOrg, decimal.Parse(dr["BudgetOrgId"].ToString()));
                                AjustAmount = decimal.Parse((dtBudgetOrgCode.Rows[0]["AjustAmount"].ToString() == "") ? "0" : dtBudgetOrgCode.Rows[0]["AjustAmount"].ToString()) + orgamount;
                                FrozenRemain = decimal.Parse(dtBudgetOrgCode.Rows[0]["frozenremain"].ToString()) + orgamount;
                                IsUsedRemain = decimal.Parse(dtBudgetOrgCode.Rows[0]["isusedremain"].ToString()) + orgamount;
                                BudgetAmount = decimal.Parse(dtBudgetOrgCode.Rows[0]["budgetamount"].ToString()) + orgamount;
                                if (FrozenRemain < 0) throw new Exception("预算余额小于调整金额减少金额");
                                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetResolveL set budgetamount=" + BudgetAmount.ToString() + ",isusedremain=" + IsUsedRemain.ToString() + ",frozenRemain=" + FrozenRemain.ToString() + ",ajustamount=" + AjustAmount.ToString() + " where id=" + dtBudgetOrgCode.Rows[0]["id"].ToString());
                                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeRsvA set  ismodify='Y' where id=" + dr["id"].ToString());

                                //写调整单行部门分解表
                                InsertBudgetOrglA(mainData, row, dr);
                            }
                        }
                    }
                }
                else if (detail.Card.Name == "Rate_BudgetChangeM")  //增加
                {
                    // These rows go through the same steps as the Rate_BudgetChangeA rows, except
                    // that the log row carries zja_budget, which equals the row amount, and has no
                    // ApplyType_xID.
                    foreach (DataRow row in dtDetail.Rows)
                    {
                        if (row["IsModify"].ToString() == "Y") continue;

                        dtBudgetCode = RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(row["budgetcode_xid"].ToString()));
                        decimal amount = decimal.Parse(row["amount"].ToString());

                        decimal zja_budget = 0;
                        AjustAmount = decimal.Parse((dtBudgetCode.Rows[0]["AjustAmount"].ToString() == "") ? "0" : dtBudgetCode.Rows[0]["AjustAmount"].ToString()) + amount;
                        FrozenRemain = decimal.Parse(dtBudgetCode.Rows[0]["frozenremain"].ToString()) + amount;
                        IsUsedRemain = decimal.Parse(dtBudgetCode.Rows[0]["isusedremain"].ToString()) + amount;
                        BudgetAmount = decimal.Parse(dtBudgetCode.Rows[0]["budgetamount"].ToString()) + amount;
                        zja_budget = amount;
                        if (FrozenRemain < 0) throw new Exception("预算余额小于调整金额减少金额");
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetAccount set budgetamount=" + BudgetAmount.ToString() + ",isusedremain=" + IsUsedRemain.ToString() + ",frozenRemain=" + FrozenRemain.ToString() + ",ajustamount=" + AjustAmount.ToString() + " where id=" + dtBudgetCode.Rows[0]["id"].ToString());
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update " + detail.Card.Name + " set  ismodify='Y' where id=" + row["id"].ToString());

                        NameValueCollection nv = new NameValueCollection();
                        nv.Add("BillCode_xID", mainData["id"].ToString());
                        nv.Add("ChangeType_xID", mainData["ChangeType_xid"].ToString());
                        nv.Add("CBill_xid", row["id"].ToString());
                        nv.Add("Amount", zja_budget.ToString());
                        nv.Add("Invalid", "N");
                        var domainObject = RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeL", nv, null);

                        //预算分解
                        BudgeType = dtBudgetCode.Rows[0]["BudgeType"].ToString();
                        if (BudgeType == "按部门分解")
                        {
                            DataTable dtResolver = RunServerFunction.DBFunction.GetCardData("Rate_BudgetChangeRsvM", "Sheet_xID=" + row["id"].ToString());
                            foreach (DataRow dr in dtResolver.Rows)
                            {
                                decimal orgamount = decimal.Parse(dr["amount"].ToString());
                                if (orgamount == 0) continue;
                                if (dr["IsModify"].ToString() == "Y") continue;

                                if (dr["BudgetOrgId"].ToString() == "")  //主原则只按总额控制
                                {
                                    // Here the id returned by InsertResolver is passed on to
                                    // InsertBudgetOrglM; lines with an existing department row
                                    // pass an empty string instead.
                                    decimal newID = InsertResolver(dr, dtBudgetCode.Rows[0]["id"].ToString());
                                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeRsvM set  IsModify='Y' where id=" + dr["id"].ToString());

                                    //写调整单行部门分解表
                                    InsertBudgetOrglM(mainData, row, dr, newID.ToString());
                                    continue;
                                }
                                dtBudgetOrgCode = RunServerFunction.DBFunction.GetCardData(budgetTableOrg, decimal.Parse(dr["BudgetOrgId"].ToString()));
                                AjustAmount = decimal.Parse((dtBudgetOrgCode.Rows[0]["AjustAmount"].ToString() == "") ? "0" : dtBudgetOrgCode.Rows[0]["AjustAmount"].ToString()) + orgamount;
                                FrozenRemain = decimal.Parse(dtBudgetOrgCode.Rows[0]["frozenremain"].ToString()) + orgamount;
                                IsUsedRemain = decimal.Parse(dtBudgetOrgCode.Rows[0]["isusedremain"].ToString()) + orgamount;
                                BudgetAmount = decimal.Parse(dtBudgetOrgCode.Rows[0]["budgetamount"].ToString()) + orgamount;
                                if (FrozenRemain < 0) throw new Exception("预算余额小于调整金额减少金额");
                                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetResolveL set budgetamount=" + BudgetAmount.ToString() + ",isusedremain=" + IsUsedRemain.ToString() + ",frozenRemain=" + FrozenRemain.ToString() + ",ajustamount=" + AjustAmount.ToString() + " where id=" + dtBudgetOrgCode.Rows[0]["id"].ToString());
                                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeRsvM set  IsModify='Y' where id=" + dr["id"].ToString());

                                //写调整单行部门分解表
                                InsertBudgetOrglM(mainData, row, dr, "");
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Writes one Rate_BudgetChangeOrgL row linking the change document, its detail row, the
        /// change type and the department, with the split line's Amount; the created object is not
        /// returned.
        /// </summary>
        private void InsertBudgetOrglA(DataRow dataRow, DataRow row, DataRow detail)
        {
            NameValueCollection nvs = new NameValueCollection();
            nvs.Add("BillCode_xID", dataRow["id"].ToString());
            nvs.Add("CBill_xid", row["id"].ToString());
            nvs.Add("ChangeType_xID", dataRow["ChangeType_xid"].ToString());
            nvs.Add("BudgetOrg_xID", detail["BudgetOrgId"].ToString());
            nvs.Add("Amount", detail["Amount"].ToString());
            nvs.Add("Invalid", "N");
            var domainObject2 = RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeOrgL", nvs, null);
        }
        #endregion
    }
}
