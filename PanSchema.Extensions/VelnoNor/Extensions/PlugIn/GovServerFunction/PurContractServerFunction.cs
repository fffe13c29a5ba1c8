/*
 * Server-side plug-in functions for contract and purchase documents: deducting a payment clause,
 * checking contract budgets before approval or alteration, applying an alteration, renewing
 * contracts singly or in batch, changing supplier details, writing and ending contract ledger
 * rows, cancelling a purchase application and assigning contract numbers. Each public entry point
 * runs a private worker through DBFunction.ExecTx, and the worker reads the current document
 * through the inherited CardName and CurrentRecordID. Workers signal failure by throwing, and most
 * entry points log the error and rethrow it with the message only. Contract codes in every worker
 * that issues them are built by reading and then incrementing an AD_SEQUENCE counter named
 * C_CONTRACTAPPROVAL_CONTRACTCODE, keyed by a source-plus-year prefix. Alteration and renewal both
 * copy an approval together with its approval-flow records, and the alteration and single-renewal
 * paths also copy attachments through CopyAttacherForContract.
 */
#region

using System;
using System.Data;
using System.IO;
using PanSchema.DomainObject;
using AlveLix;
using AlveLix.DBOperation;
using AlveLix.LogHelper;
using PanServerExternalFunction;
using System.Collections.Specialized;
using SelvaNo;
using System.Globalization;
using System.Web;
using VelnoNor.Utils;
using PanServerExternalFunction.Business;
using VelnoNor.Models.Accessory;
#endregion
namespace VelnoNor.Extensions.PlugIn.GovServerFunction
{
    /// <summary>
    /// Plug-in class whose public methods carry PanPlugInFunctionAttr with a display name and a
    /// module group; every method reads its input through the inherited CardName, CurrentRecordID,
    /// DocType and RunServerFunction members, so it must run against a loaded document context.
    /// </summary>
    [PanPluginClassAttr]
    public class PurContractServerFunction : SyviVo
    {

        /// <summary>
        /// Deducts the applied amount from the payment clause linked to the current settlement
        /// document. The work runs inside ExecTx at ReadUncommitted isolation, and a false result
        /// from the worker is turned into an exception, so failure always leaves ExecTx by throwing
        /// rather than through the return value.
        /// </summary>
        [PanPlugInFunctionAttr("合同履约条款金额扣除", "合同管理")]
        public bool C_ContractSettleChangeTK()
        {

            #region 审批逻辑
            // ExecTx hands back the delegate's result as an object, which is converted back to
            // bool on return; the worker either returns true or throws, so a normal return is
            // always true.
            var commonFuncResultValue =

                  this.RunServerFunction.DBFunction.ExecTx((args) =>
                  {
                      string errmessage = "";
                      bool result = C_ContractSettleChangeTK_True(this.DocType, this.CurrentRecordID, out errmessage);
                      if (!result)
                      {
                          // Reached only if the worker returns false; its out message becomes the
                          // exception text.
                          throw new Exception(errmessage);
                      }
                      return result;

                  }, IsolationLevel.ReadUncommitted);
            #endregion
            return Convert.ToBoolean(commonFuncResultValue);

        }

        /// <summary>
        /// Reads the first row of the current card and, unless the clause is ration-paid or no
        /// clause is linked, checks and then reduces C_ContractSettleMoney.RemainAmount for that
        /// clause. Example: with RemainAmount 1000 and ApplicationAmount 300 the clause is left at
        /// 700, while an ApplicationAmount of 1200 throws before any update. errMsg is set to empty
        /// and left that way, because a shortfall is reported by throwing.
        /// </summary>
        private bool C_ContractSettleChangeTK_True(string mainDocType, decimal mainDocID, out string errMsg)
        {

            errMsg = "";

            // GetCardData loads the current record, and the code assumes at least one row; Rows[0]
            // throws on an empty result.
            DataTable dt_card = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);

            // Fields are read as strings, so a DBNull clause ID becomes an empty string, which the
            // condition below treats as no clause linked.
            string ContractMoneyID = dt_card.Rows[0]["PayClause_xID"].ToString();

            string IsRationPay = dt_card.Rows[0]["IsRationPay"].ToString();

            // Only non-ration documents with a linked clause ID are deducted; an empty
            // PayClause_xID leaves every clause unchanged and still returns true.
            if (IsRationPay != "Y" && ContractMoneyID != "")
            {
                string ApplyAmount = dt_card.Rows[0]["ApplicationAmount"].ToString();

                var contractSettleMoney = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTSETTLEMONEY>(decimal.Parse(ContractMoneyID));

                // decimal.Parse throws on an empty ApplicationAmount, and RemainAmount.Value
                // throws when the clause's remaining amount is null, so both must be filled for
                // the check to run.
                if (decimal.Parse(ApplyAmount) > contractSettleMoney.RemainAmount.Value)
                {
                    throw new Exception("条款剩余金额不足，无法履约！");
                }

                // The decrement is relative to the stored column value rather than the value read
                // above, so the row drops by exactly ApplyAmount.
                string sql = "update C_ContractSettleMoney set RemainAmount=RemainAmount-" + ApplyAmount + " where id=" + ContractMoneyID;

                // IsEndPay is consulted only when the card structure defines that field; where it
                // is not defined, the plain decrement always applies.
                var field_IsEndPay = PanCardStructure.GetCardFieldByName("C_ContractSettleApply.IsEndPay");

                if (field_IsEndPay != null)
                {
                    if (dt_card.Rows[0]["IsEndPay"].ToString() == "Y")
                    { 
                        // A final payment zeroes the clause whatever amount was applied: a
                        // remaining 1000 with 300 applied becomes 0, not 700. The shortfall check
                        // above has already run by this point.
                        sql = "update C_ContractSettleMoney set RemainAmount=0 where id=" + ContractMoneyID;
                    }
                }

                // Only one statement runs, because the final-payment text replaces the decrement
                // string built earlier.
                this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql);
            }

            return true;
        }
         
        /// <summary>
        /// 合同审批重冻结前验证（合同审批预算修改需要判断）
        /// </summary>
        [PanPlugInFunctionAttr("合同审批重冻结前验证", "合同管理")]
        public bool ContractApprovalBudgetCheck()
        {

            #region 审批逻辑
            // Uses the same ExecTx wrapper as C_ContractSettleChangeTK; the worker throws on any
            // budget shortfall, so the method either returns true or propagates the exception.
            var commonFuncResultValue =

                  this.RunServerFunction.DBFunction.ExecTx((args) =>
                  {
                      string errmessage = "";
                      bool result = ContractApprovalBudgetCheck_True(this.DocType, this.CurrentRecordID, out errmessage);
                      if (!result)
                      {
                          throw new Exception(errmessage);
                      }
                      return result;

                  }, IsolationLevel.ReadUncommitted);
            #endregion
            return Convert.ToBoolean(commonFuncResultValue);

        }

        /// <summary>
        /// Checks each purchase budget line of a contract approval to see whether the amount the
        /// contract needs, beyond what the purchase application already reserved, fits in the
        /// remaining frozen budget. The doctype's budget configuration can switch the check off
        /// through an expression. Purchase lines that require bidding are skipped. The method
        /// throws on the first line that does not fit and otherwise returns true.
        /// </summary>
        private bool ContractApprovalBudgetCheck_True(string mainDocType, decimal mainDocID, out string errMsg)
        {

            errMsg = "";
            #region 预算处理

            // The budget configuration is looked up by doctype and joined to the menu tree and
            // parameter lines; only the first matching row is used.
            var sql1 = @"select a.name,a.doctype,g.*,l.valuecode from c_budgetconfig g left join ad_menutree a on g.code_xid=a.id left join d_parameter_line l on g.category_xid = l.id  where doctype = '" + mainDocType + "'";
            var dsConfig1 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql1);
            var dtConfig1 = dsConfig1.Tables[0];
            // A missing configuration is an error rather than a silent pass, so every doctype that
            // uses this check needs a c_budgetconfig row.
            if (dtConfig1 == null || dtConfig1.Rows.Count == 0)
            {
                throw new Exception(this.DocType + "：未查询到该单据的预算处理定义配置信息！");
            }
            var dr = dtConfig1.Rows[0];

            // An empty IsCtlBudgetPSM skips the expression step and goes straight to the line
            // checks.
            var ExecIsCtlBudgetPSM = dr["IsCtlBudgetPSM"].ToString();
            if (!string.IsNullOrEmpty(ExecIsCtlBudgetPSM))
            {
                var subCard = RunServerFunction.DBFunction.GetCardData(CardName, mainDocID);
                var IsCtlBudgetParam = dr["IsCtlBudgetParam"].ToString();
                // GetExpressionResult evaluates the configured IsCtlBudgetPIM expression against
                // this document; a true result means the budget is not controlled, and the whole
                // check passes at once.
                var ctrlresult = RunServerFunction.DBFunction.GetExpressionResult(dr["IsCtlBudgetPIM"].ToString(), mainDocType, CardName, mainDocID.ToString(), "");
                if (ctrlresult)
                {
                    //不控预算
                    return true;
                }
            }
            // Joins the contract's purchase detail rows to their budget rows, to the purchase
            // application header for IsNeedBid, and to the application line. Because these are
            // inner joins, a budget row whose application or application line is missing is never
            // checked.
            var sql = "select a.PurBillCode_xID,c.IsNeedBid,b.BudgetID,b.BudgetOrgID,b.ContractAmount,b.PurBuyApplyLID_xID,b.id,d.IsSJWC from XZ_HTCGSQMX a,XZ_HTCGSQMXBudget b,Pur_BuyApply c,Pur_BuyApplyl d where a.id=b.sheetpointer_xid and a.PurBillCode_xID=c.id and b.PurBuyApplyLID_xid=d.id and a.sheetpointer_xid=" + mainDocID;
            var dt2 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
            for (int j = 0; j < dt2.Rows.Count; j++)
            {
                var subrow = dt2.Rows[j];
                var Budget_xID = subrow["BudgetID"].ToString();
                var BudgetOrg_xID = subrow["BudgetOrgID"].ToString();
                var ContractAmount = decimal.Parse(subrow["ContractAmount"].ToString());
                var IsNeedBid = subrow["IsNeedBid"].ToString();

                // Purchases that need bidding are left out of this budget comparison.
                if (IsNeedBid == "Y")
                {
                    continue;
                }


                // Finds the reservation that the purchase application itself holds on the same
                // budget account, restricted to the same budget organisation line when one is
                // given.
                var sql32 = "select * from rate_docbudgetapply where maindocid=" + subrow["PurBillCode_xID"].ToString() + " and maindoctablename='Pur_BuyApply' and BUDGETID_XID=" + Budget_xID + " " + (BudgetOrg_xID != "" ? " and BUDGETORGID_XID=" + BudgetOrg_xID : "");
                var dt32 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql32).Tables[0];
                // The first reservation row is taken; a purchase line without a reservation makes
                // Rows[0] throw.
                var subapplyAmount = decimal.Parse(dt32.Rows[0]["applyamount"].ToString());

                // Only the excess over the purchase application's reservation has to be covered.
                // Example: a contract of 5000 against 4000 applied needs 1000; a contract below
                // the reservation gives a negative need, which passes whenever the balance is not
                // negative.
                var xq_amount = ContractAmount - subapplyAmount;
                var account_sql = "select FrozenRemain from rate_budgetaccount where id=" + Budget_xID;
                var account_RemainAmount = decimal.Parse( this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, account_sql).ToString());

                // When the line names a budget organisation row, that row's FrozenRemain in
                // Rate_BudgetResolveL replaces the account-level balance read just above.
                if (BudgetOrg_xID != "")
                {

                    account_sql = "select FrozenRemain from Rate_BudgetResolveL where id=" + BudgetOrg_xID;
                    account_RemainAmount = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, account_sql).ToString());
                }



                // Example: a need of 1000 against a FrozenRemain of 800 throws, while a
                // FrozenRemain of 1200 lets the line pass and the loop move on.
                if (xq_amount > account_RemainAmount)
                {
                    throw new Exception("合同签订额【" + ContractAmount.ToString() + "】超出预算余额，请核实！");
                }

            }
            #endregion
            return true;
        }

 

        /// <summary>
        /// Applies an approved contract alteration to the original contract. HTBGTrue runs inside
        /// ExecTx with its default isolation; any exception is written to the text log under the
        /// HTBG key and rethrown as a new exception that carries only the message.
        /// </summary>
        [PanPlugInFunctionAttr("合同修订变更补充处理", "合同管理")]
        public bool HTBG()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx((args) =>
                {
                    return HTBGTrue();
                });
            }
            catch (Exception ex)
            {
                // Only the message survives; neither the inner exception nor its stack is attached
                // to the exception thrown here.
                var msg = ex.Message;
                TextLogger.WriteLog("HTBG", msg);
                throw new Exception(msg);
            }

            return true;
        }
        
        /// <summary>
        /// Works in two phases in a fixed order. First it archives the original approval: it copies
        /// the row under a new '-XD-nn' bill code together with its purchase details, budget rows,
        /// clauses, agreement rows, approval flow, doc data and a closed ledger row, and repoints
        /// the alteration to that ledger row. Then it writes the alteration into the original:
        /// budget amounts, reservations, a new contract code, dates, amount, supplier, clauses and
        /// attachments. The copying must come first so the archive keeps the values from before the
        /// change.
        /// </summary>
        private bool HTBGTrue()
        {
            #region 修订变更
            // The alteration card's first row supplies both OldContractCode_xID and the new values
            // applied later, such as dates, amount, supplier fields and ComCode_xID.
            var dt = this.RunServerFunction.DBFunction.GetCardData("C_ContractAlter", CurrentRecordID);
            var dr = dt.Rows[0];
            var OldContractCode_xID = dt.Rows[0]["OldContractCode_xID"].ToString();
            // OldContractCode_xID points to a C_ContractAccount ledger row, and that row's
            // billcode_xid is the original approval's ID, kept here as a string for building SQL.
            var CodeOldID = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select billcode_xid from C_ContractAccount where id=" + OldContractCode_xID).ToString();

            var SnOld = this.RunServerFunction.DBFunction.Select("C_CONTRACTAPPROVAL", decimal.Parse(CodeOldID)) as C_CONTRACTAPPROVAL;//本次存档的单据
            var OldBillCode = SnOld.BillCode;


            // Default archive code when no earlier archive exists; for example, original bill code
            // ABC becomes ABC-XD-01.
            var newbillcode = OldBillCode + "-XD-01";

            // Earlier archives are found with LIKE on '<bill code>-XD'. Sorting billcode in
            // descending order puts the highest suffix first, provided suffixes stay at two
            // digits.
            var dt_search = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from C_ContractApproval where billcode like " + "'%" + OldBillCode + "-XD%' order by billcode desc").Tables[0];
            //查询出以前的成功存档的最大编号，最新存档的最大编号=以前的成功存档的最大编号+1
            if (dt_search.Rows.Count > 0)
            {
                var old_billcode = dt_search.Rows[0]["billcode"].ToString();
                // Takes three characters starting at the last hyphen and strips the hyphen, which
                // leaves the two-digit suffix. Example: ABC-XD-03 gives '-03', then 3, then 4, so
                // the new code is ABC-XD-04.
                var maxXUID = int.Parse(old_billcode.Substring(old_billcode.LastIndexOf('-'), 3).Trim('-'));
                maxXUID = maxXUID + 1;
                //扣减时候形成的XD-单据编号
                newbillcode = OldBillCode + "-XD-" + maxXUID.ToString("00");
            }

            // New primary key for the archive copy; it is also the parent pointer for every child
            // row copied below.
            var id = this.RunServerFunction.DBFunction.GetSequence("C_ContractApproval");

            // INSERT...SELECT copies every listed column of the original unchanged except ID and
            // BillCode, so the archive is a snapshot taken before the original is modified further
            // down.
            string sql_1 = @"insert into C_ContractApproval (ID,BillCode,ApplyCode,ApplyID,AuditMoney,BillPrefix,Budget_xID,BudgetAmount,BudgetCode,BudgetFroRemain,BudgetFrozen,BudgetOrgID,BudgetUsed,BudgetUsedRemain,CapAuditMoney,CapitalAmount,CapPayMoney,CGZBJE,ClinicalCode_xID,ContractAmount,ContractCode,ContractComCode_xID,ContractContent,ContractDepartCode_xID,ContractGrouping_xID,ContractName,ContractSource_xID,ContractType_xID,CreateCode_xID,CreateDate,EndDate,GuaranteeThing,IsAudit,IsDeadline,IsGuarantee,IsHorizontal,IsOldContract,IsOutline,IsPayDate,IsPerform,IsRenewContract,IsScienceClass,IsSign,Manager_xID,MasterContractBill,MasterContractCode,MasterContractID_xID,MasterContractName,OppositeComAddress,OppositeComBank,OppositeComBankNo,OppositeComID,OppositeComName_xID,OppositeMan,OppositeTele,PayMoney,PerformanceAllAmount,ProjectName,PurBuyAllAmount,PurGovContractCode,SingleQuantity,StartDate,Telephone,TopicName_xID,UseOrg,UseOrgID,IsNoBudgetControl) select " + id.ToString() + ",'" + newbillcode + "',ApplyCode,ApplyID,AuditMoney,BillPrefix,Budget_xID,BudgetAmount,BudgetCode,BudgetFroRemain,BudgetFrozen,BudgetOrgID,BudgetUsed,BudgetUsedRemain,CapAuditMoney,CapitalAmount,CapPayMoney,CGZBJE,ClinicalCode_xID,ContractAmount,ContractCode,ContractComCode_xID,ContractContent,ContractDepartCode_xID,ContractGrouping_xID,ContractName,ContractSource_xID,ContractType_xID,CreateCode_xID,CreateDate,EndDate,GuaranteeThing,IsAudit,IsDeadline,IsGuarantee,IsHorizontal,IsOldContract,IsOutline,IsPayDate,IsPerform,IsRenewContract,IsScienceClass,IsSign,Manager_xID,MasterContractBill,MasterContractCode,MasterContractID_xID,MasterContractName,OppositeComAddress,OppositeComBank,OppositeComBankNo,OppositeComID,OppositeComName_xID,OppositeMan,OppositeTele,PayMoney,PerformanceAllAmount,ProjectName,PurBuyAllAmount,PurGovContractCode,SingleQuantity,StartDate,Telephone,TopicName_xID,UseOrg,UseOrgID,IsNoBudgetControl from C_ContractApproval where id=" + CodeOldID;
            // When PanEnvironment.SystemName equals this literal, the insert targets the column
            // UseOrg_XID instead of UseOrg while still selecting UseOrg from the source; the rest
            // of the statement is the same.
            if (PanEnvironment.SystemName == "velrilia")
            {
                sql_1 = @"insert into C_ContractApproval (ID,BillCode,ApplyCode,ApplyID,AuditMoney,BillPrefix,Budget_xID,BudgetAmount,BudgetCode,BudgetFroRemain,BudgetFrozen,BudgetOrgID,BudgetUsed,BudgetUsedRemain,CapAuditMoney,CapitalAmount,CapPayMoney,CGZBJE,ClinicalCode_xID,ContractAmount,ContractCode,ContractComCode_xID,ContractContent,ContractDepartCode_xID,ContractGrouping_xID,ContractName,ContractSource_xID,ContractType_xID,CreateCode_xID,CreateDate,EndDate,GuaranteeThing,IsAudit,IsDeadline,IsGuarantee,IsHorizontal,IsOldContract,IsOutline,IsPayDate,IsPerform,IsRenewContract,IsScienceClass,IsSign,Manager_xID,MasterContractBill,MasterContractCode,MasterContractID_xID,MasterContractName,OppositeComAddress,OppositeComBank,OppositeComBankNo,OppositeComID,OppositeComName_xID,OppositeMan,OppositeTele,PayMoney,PerformanceAllAmount,ProjectName,PurBuyAllAmount,PurGovContractCode,SingleQuantity,StartDate,Telephone,TopicName_xID,UseOrg_XID,UseOrgID,IsNoBudgetControl) select " + id.ToString() + ",'" + newbillcode + "',ApplyCode,ApplyID,AuditMoney,BillPrefix,Budget_xID,BudgetAmount,BudgetCode,BudgetFroRemain,BudgetFrozen,BudgetOrgID,BudgetUsed,BudgetUsedRemain,CapAuditMoney,CapitalAmount,CapPayMoney,CGZBJE,ClinicalCode_xID,ContractAmount,ContractCode,ContractComCode_xID,ContractContent,ContractDepartCode_xID,ContractGrouping_xID,ContractName,ContractSource_xID,ContractType_xID,CreateCode_xID,CreateDate,EndDate,GuaranteeThing,IsAudit,IsDeadline,IsGuarantee,IsHorizontal,IsOldContract,IsOutline,IsPayDate,IsPerform,IsRenewContract,IsScienceClass,IsSign,Manager_xID,MasterContractBill,MasterContractCode,MasterContractID_xID,MasterContractName,OppositeComAddress,OppositeComBank,OppositeComBankNo,OppositeComID,OppositeComName_xID,OppositeMan,OppositeTele,PayMoney,PerformanceAllAmount,ProjectName,PurBuyAllAmount,PurGovContractCode,SingleQuantity,StartDate,Telephone,TopicName_xID,UseOrg_XID,UseOrgID,IsNoBudgetControl from C_ContractApproval where id=" + CodeOldID;
            }

            this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_1).ToString();

            //继续复制采购明细
            var irow = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from XZ_HTCGSQMX where sheetpointer_xid=" + CodeOldID).Tables[0];
            // Each purchase detail row gets a fresh ID from GetSequence and points to the archive
            // ID. The inner loop copies its budget rows under that new detail ID, so the two-level
            // tree is rebuilt under the archive.
            for (int isub = 0; isub < irow.Rows.Count; isub++)
            {
                var newXZ_HTCGSQMXID = this.RunServerFunction.DBFunction.GetSequence("XZ_HTCGSQMX");
                var subrow = irow.Rows[isub];
                var sql_alterPurSQ = "insert into XZ_HTCGSQMX (ID,PurBillCode_xID,Sheetpointer_xID) select " + newXZ_HTCGSQMXID.ToString()
                                + ",PurBillCode_xID,"
                                + id.ToString()
                                + "  from XZ_HTCGSQMX where id=" + subrow["id"].ToString() + " ";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_alterPurSQ).ToString();
                //复制子表采购预算明细
                var iirow = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from XZ_HTCGSQMXBudget where sheetpointer_xid=" + subrow["id"].ToString()).Tables[0];
                for (int iisub = 0; iisub < iirow.Rows.Count; iisub++)
                {
                    var newXZ_HTCGSQMXBudgetID = this.RunServerFunction.DBFunction.GetSequence("XZ_HTCGSQMXBudget");
                    var isubrow = iirow.Rows[iisub];
                    var sql_alterPurSQMXBUDGET = "insert into XZ_HTCGSQMXBudget (ID,BudgetID,BudgetOrgID,ContractAmount,PurBuyApplyLID_xID,Sheetpointer_xID) select " + newXZ_HTCGSQMXBudgetID.ToString()
                               + ",BudgetID,BudgetOrgID,ContractAmount,PurBuyApplyLID_xID,"
                               + newXZ_HTCGSQMXID.ToString()
                               + " from XZ_HTCGSQMXBudget where id=" + isubrow["id"].ToString()
                               + "";
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_alterPurSQMXBUDGET);
                }

            }

            //继续复制条款
            var irow2 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from C_ContractSettleMoney where sheetpointer_xid=" + CodeOldID).Tables[0];
            // Payment clauses are copied with their current RemainAmount, so the archive keeps
            // what was left to pay when the alteration was applied.
            for (int isub = 0; isub < irow2.Rows.Count; isub++)
            {
                var newXZ_HTCGSQMXID = this.RunServerFunction.DBFunction.GetSequence("C_ContractSettleMoney");
                var subrow = irow2.Rows[isub];
                var sql_alterPurSQ = "insert into C_ContractSettleMoney (ID,ApplyAmount,AuditAmount,AuditRemainMoney,CarryPercent,PayDate,PerformReason,RemainAmount,Sheetpointer_xID) select " + newXZ_HTCGSQMXID.ToString()
                                + ",ApplyAmount,AuditAmount,AuditRemainMoney,CarryPercent,PayDate,PerformReason,RemainAmount,"
                                + id.ToString()
                                + "  from C_ContractSettleMoney where id=" + subrow["id"].ToString();
                this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_alterPurSQ);

            }



            //继续复制医疗器械
            var Hcrow = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from C_ContractAgreementHC where sheetpointer_xid=" + CodeOldID).Tables[0];
            // Agreement rows of this table and of the next one are copied row by row to the
            // archive and are not changed on the original afterwards.
            for (int isub = 0; isub < Hcrow.Rows.Count; isub++)
            {
                var newAPID = this.RunServerFunction.DBFunction.GetSequence("C_ContractAgreementHC");
                var subrow = Hcrow.Rows[isub];


                var sql_yxqx = @"insert into C_ContractAgreementHC (ID,AfterSalesPermission,Brand,Factory,FactoryLicense,FactoryPermission,InsertTime,IsUsing,MaterialName,Model,RegisterE,RegisterNo,RegisterS,Supplier,SupplierLicense,SupplierPermission,Unit,UnitPrice,Sheetpointer_xID) select " + newAPID.ToString() + @",AfterSalesPermission,Brand,Factory,FactoryLicense,FactoryPermission,InsertTime,IsUsing,MaterialName,Model,RegisterE,RegisterNo,RegisterS,Supplier,SupplierLicense,SupplierPermission,Unit,UnitPrice," + id.ToString() + "  from C_ContractAgreementHC where id=" + subrow["id"].ToString();
                this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_yxqx);

            }

            //继续复制中药
            var Zwrow = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from C_ContractAgreementZW where sheetpointer_xid=" + CodeOldID).Tables[0];
            // Same per-row copy as the loop above, using this table's own column list.
            for (int isub = 0; isub < Zwrow.Rows.Count; isub++)
            {
                var newAPID = this.RunServerFunction.DBFunction.GetSequence("C_ContractAgreementZW");
                var subrow = Zwrow.Rows[isub];


                var sql_yxqx = @"insert into C_ContractAgreementZW (ID,Factory,Insertime,IsUsing,MaterialName,Model,Remark,Unit,UnitPrice,Sheetpointer_xID) select " + newAPID.ToString() + @",Factory,Insertime,IsUsing,MaterialName,Model,Remark,Unit,UnitPrice," + id.ToString() + "  from C_ContractAgreementZW where id=" + subrow["id"].ToString();
                this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_yxqx);

            }

            #region 审批单和检查内容复制

            // Finds the original contract's approval-flow header by doctype '合同审批' and document
            // ID. When nothing matches, ExecuteScalar yields null, as the null checks elsewhere in
            // this class expect, and ToString throws, so an original without a flow record cannot
            // be altered.
            var oldCheckDocID = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, @"select id from ad_checkdoc where doctype='合同审批' and documentid=" + CodeOldID).ToString();
            var oldCheckDoc = this.RunServerFunction.DBFunction.Select("AD_CHECKDOC", decimal.Parse(oldCheckDocID)) as AD_CHECKDOC;

            // The archive gets its own AD_CHECKDOC with every field copied from the original,
            // including times and next node, except DocumentID, which points to the archive row.
            var idNew = new AD_CHECKDOC();
            idNew.CheckTicket = oldCheckDoc.CheckTicket;
            idNew.CreateByUserName_xID = oldCheckDoc.CreateByUserName_xID;
            idNew.CredenceMan_xID = oldCheckDoc.CredenceMan_xID;
            idNew.Description = oldCheckDoc.Description;
            idNew.DocCreateTime = oldCheckDoc.DocCreateTime;
            idNew.DocTableName = oldCheckDoc.DocTableName;
            idNew.DocType = oldCheckDoc.DocType;
            idNew.DocumentID = id;
            idNew.FinanceLeader_xID = oldCheckDoc.FinanceLeader_xID;
            idNew.IsPaused = oldCheckDoc.IsPaused;
            idNew.IsUrge = oldCheckDoc.IsUrge;
            idNew.LastCheckTime = oldCheckDoc.LastCheckTime;
            idNew.MainCheckDocID = oldCheckDoc.MainCheckDocID;
            idNew.NextNode_xID = oldCheckDoc.NextNode_xID;
            idNew.TimeOutDays = oldCheckDoc.TimeOutDays;
            idNew.WorkFlow_xID = oldCheckDoc.WorkFlow_xID;
            var newCheckDoc = this.RunServerFunction.DBFunction.Insert(idNew) as AD_CHECKDOC;
            // Each AD_CHECKINFO line of the original flow is reloaded as an entity and inserted
            // again under the new check document, so the archive shows the same approval history.
            var cardData = this.RunServerFunction.DBFunction.GetCardData("ad_checkinfo", "ad_checkinfo.sheetpointer_xid=" + oldCheckDoc.ID.ToString());
            for (int i = 0; i < cardData.Rows.Count; i++)
            {
                var infoRow = cardData.Rows[i];
                var ido = this.RunServerFunction.DBFunction.Select("AD_CHECKINFO", decimal.Parse(infoRow["id"].ToString())) as AD_CHECKINFO;
                var idonew = new AD_CHECKINFO();
                idonew.ApprovedTime = ido.ApprovedTime;
                idonew.ApprovedTitle = ido.ApprovedTitle;
                idonew.ApprovedUser_xID = ido.ApprovedUser_xID;
                idonew.AssignUsers = ido.AssignUsers;
                idonew.CAInfo = ido.CAInfo;
                idonew.CheckResult = ido.CheckResult;
                idonew.CheckType = ido.CheckType;
                idonew.IsApproved = ido.IsApproved;
                idonew.IsUsing = ido.IsUsing;
                idonew.Node_xID = ido.Node_xID;
                idonew.SubCheckDocID = ido.SubCheckDocID;
                idonew.Substitute_xID = ido.Substitute_xID;
                idonew.ToNodeCode_xID = ido.ToNodeCode_xID;
                idonew.SheetPointer_xID = newCheckDoc.ID;
                this.RunServerFunction.DBFunction.Insert(idonew);
            }

            // Ledger row for the archive copy, marked IsEnd 'Y', the same flag that
            // ContractEndTrue treats as an already-ended contract.
            var db = new C_CONTRACTACCOUNT();
            db.InsertTime = DateTime.Now;
            db.BillCode_xID = id;
            db.IsEnd = "Y";

            var hhh = this.RunServerFunction.DBFunction.Insert(db) as C_CONTRACTACCOUNT;

            // The alteration is repointed from the original contract's ledger row to the archive's
            // ledger row; CodeOldID still holds the original approval ID for the rest of this
            // method.
            this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, "update C_ContractAlter set OldContractCode_xID=" + hhh.ID.ToString() + " where id=" + this.CurrentRecordID.ToString());



            var docdataid = this.RunServerFunction.DBFunction.GetSequence("ZS_EXT_DOCDATA");

            // Copies the original flow's doc-data row, substituting the archive bill code, the new
            // check document ID, the archive ID as DOCID, and a fresh ID from GetSequence.
            var sql_docdata = "insert into zs_ext_docdata (APPLYAMOUNT,APPLYORGID,APPLYORGNAME,APPLYUSERID,APPLYUSERNAME,ATTACHIDLIST,ATTACHNAMELIST,BILLCODE,BUDGETCODE,BUDGETID,BUDGETORGID,CAUSE,CHECKDOCID,CHECKINFOSUGGESTLIST,CHECKINFOUSERIDLIST,CHECKINFOUSERNAMELIST,CHECKSTATE,CURRENTNODENAME,CURRENTNODETYPE,DOCCONTENTLIST,DOCID,ERRORMESSAGE,ID,ISAPPOINTCHECKUSER,ISRETURNEDSTART,ISSUBMIT,LASTOPERDATE,NEXTNODECHECKUSERIDLIST,NEXTNODECHECKUSERNAMELIST,NEXTNODEID,NEXTNODENAME,NEXTNODETYPE,NOTES,PAYAMOUNT) select APPLYAMOUNT, APPLYORGID, APPLYORGNAME, APPLYUSERID, APPLYUSERNAME, ATTACHIDLIST, ATTACHNAMELIST,'" + newbillcode + "',BUDGETCODE,BUDGETID,BUDGETORGID,CAUSE," + newCheckDoc.ID.ToString() + ",CHECKINFOSUGGESTLIST,CHECKINFOUSERIDLIST,CHECKINFOUSERNAMELIST,CHECKSTATE,CURRENTNODENAME,CURRENTNODETYPE,DOCCONTENTLIST," + id.ToString() + ",ERRORMESSAGE," + docdataid.ToString() + ",ISAPPOINTCHECKUSER,ISRETURNEDSTART,ISSUBMIT,LASTOPERDATE,NEXTNODECHECKUSERIDLIST,NEXTNODECHECKUSERNAMELIST,NEXTNODEID,NEXTNODENAME,NEXTNODETYPE,NOTES,PAYAMOUNT from zs_ext_docdata where CheckDocID = " + oldCheckDocID;
            this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_docdata);

            #endregion

            //查询采购变更的采购申请，更新原合同采购预算明细的合同金额
            var itwo = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, @"select * from C_ContractAlterPurBudget where sheetpointer_xid in(select id from C_ContractAlterPurL where sheetpointer_xid=" + this.CurrentRecordID.ToString() + ")").Tables[0];
            if (itwo.Rows.Count > 0)
            {
                for (int i = 0; i < itwo.Rows.Count; i++)
                {
                    var alterRow = itwo.Rows[i];

                    var BudgetID = alterRow["BudgetID"].ToString();
                    var BudgetOrgID = alterRow["BudgetOrgID"].ToString();
                    var ContractAmount = decimal.Parse(alterRow["ContractAmount"].ToString());
                    
                    // For each changed budget line of the alteration, finds the original
                    // contract's purchase budget row with the same budget ID and, when one is
                    // given, the same budget organisation. The first match receives the altered
                    // ContractAmount, and no match makes Rows[0] throw.
                    var dtbodyb = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, @"select * from XZ_HTCGSQMXBudget where sheetpointer_xid in(select id from XZ_HTCGSQMX where sheetpointer_xid=" + CodeOldID + ") and BudgetID=" + BudgetID + (BudgetOrgID != "" ? " and BUDGETORGID=" + BudgetOrgID + " " : "") + "").Tables[0];
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, @"update XZ_HTCGSQMXBudget set ContractAmount=" + ContractAmount.ToString() + " where id=" + dtbodyb.Rows[0]["id"].ToString());
                 
                }
            }

            //查询合同变更单对应的预算申请冻结子表
            var budgetDT = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,
                "select * from RATE_DOCBUDGETAPPLY where MAINDOCTABLENAME='" + CardName +
                "' and MAINDOCID=" + CurrentRecordID.ToString() + " and BUDGETAMOUNT>0").Tables[0];
            // Rows come from the alteration's own reservations whose BUDGETAMOUNT is above zero;
            // when HTBGCheckAndTrue has run on this record, their ApplyAmount is the signed
            // difference it stored.
            for (int i = 0; i < budgetDT.Rows.Count; i++)
            {
                var subBudgetRow = budgetDT.Rows[i];
                var subBudget = this.RunServerFunction.DBFunction.Select("RATE_DOCBUDGETAPPLY", decimal.Parse(subBudgetRow["id"].ToString())) as RATE_DOCBUDGETAPPLY;

                var BudgetID_xID = subBudget.BudgetID_xID;
                var BudgetOrgID_xID = subBudget.BudgetOrgID_xID;

                //查询原合同审批单对应的预算
                var budgetInfo =

                       "select * from RATE_DOCBUDGETAPPLY where MainDocTableName='C_ContractApproval' and MainDocID=" + CodeOldID +
                       " and BudgetID_xID=" + BudgetID_xID.ToString() +
                       " ";
                // The organisation filter is added only when the alteration's reservation has a
                // BudgetOrgID_xID value.
                if (BudgetOrgID_xID.HasValue)
                    if (BudgetOrgID_xID.Value.ToString() != "")
                    {
                        budgetInfo +=
                            " and BudgetOrgID_xID=" + BudgetOrgID_xID.ToString();
                    }
                var dIBTable = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, budgetInfo).Tables[0];

                // When the original already has a reservation, its ApplyAmount and
                // PaidRemainAmount both grow by the alteration's ApplyAmount. Example: 10000
                // applied with 4000 unpaid, plus 2000, gives 12000 and 6000; a negative alteration
                // amount shrinks both.
                if (dIBTable.Rows.Count > 0)
                {
                    //如果原始单据存在对应之前审批单的预算情况，则在这基础上进行增加变更的
                    var useBudeatMoney = subBudget.ApplyAmount.Value;
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,
                        "update RATE_DOCBUDGETAPPLY set ApplyAmount=ApplyAmount+" + useBudeatMoney.ToString() +
                        ",PaidRemainAmount=PaidRemainAmount+" + useBudeatMoney.ToString() + " where id=" +
                        dIBTable.Rows[0]["id"].ToString());
                }
                else
                {
                    //如果没有对应的预算申请单数据，则以对应的变更申请单的预算数据，产生对应的预算申请记录
                    var subBugetAdd = new RATE_DOCBUDGETAPPLY();
                    // No reservation exists on the original for this budget line, so one is
                    // created from the alteration's amounts: marked approved and frozen-deducted,
                    // with nothing paid and the whole ApplyAmount still unpaid.
                    subBugetAdd.ApplyAmount = subBudget.ApplyAmount;
                    subBugetAdd.BudgetAmount = subBudget.BudgetAmount;
                    subBugetAdd.BudgetID_xID = subBudget.BudgetID_xID;
                    subBugetAdd.BudgetOrgID_xID = subBudget.BudgetOrgID_xID;
                    subBugetAdd.FrozenAmount = subBudget.FrozenAmount;
                    subBugetAdd.FrozenRemain = subBudget.FrozenRemain;
                    subBugetAdd.IsApplyApprovalled = "Y";
                    subBugetAdd.IsDeductedFrozen = "Y";
                    subBugetAdd.IsPaidAll = "N";
                    subBugetAdd.IsPriorApply = subBudget.IsPriorApply;
                    subBugetAdd.IsUsedAmount = subBudget.IsUsedAmount;
                    subBugetAdd.IsUsedRemain = subBudget.IsUsedRemain;
                    subBugetAdd.PaidAmount = 0m;
                    subBugetAdd.PaidRemainAmount = subBudget.ApplyAmount;
                    subBugetAdd.MainDocID = decimal.Parse(CodeOldID);
                    subBugetAdd.MainDocTableName = "C_ContractApproval";

                    var subBugetResult =
                        this.RunServerFunction.DBFunction.Insert(subBugetAdd) as RATE_DOCBUDGETAPPLY;

                    // Each new reservation also gets a RATE_DOCBUDGETAPPLYACCOUNT row, linked
                    // through the ID of the inserted entity and marked as active and not fully
                    // paid.
                    var subbudgetAccount = new RATE_DOCBUDGETAPPLYACCOUNT();
                    subbudgetAccount.CreateTime = DateTime.Now;
                    subbudgetAccount.DocBudgetApplyID_xID = subBugetResult.ID;
                    subbudgetAccount.IsCancelled = "N";
                    subbudgetAccount.IsInvalid = "N";
                    subbudgetAccount.IsPaidAll = "N";

                    this.RunServerFunction.DBFunction.Insert(subbudgetAccount);
                }
            }
            //获取合同编号
            var source = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                "select code from C_ContractSourceCode where id=" + SnOld.ContractSource_xID.Value.ToString())
                .ToString();

            // The contract code prefix is the source code of the original's ContractSource_xID
            // followed by the current four-digit year; ContractSource_xID.Value throws if the
            // original has no source.
            var prefix = source + DateTime.Now.ToString("yyyy");
            //获取当前单据的顺序号信息
            var num = 1;
            // AD_SEQUENCE keeps one counter row for each name and prefix, and CURRENTNEXT is the
            // number that is handed out next.
            var currCount = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                "select CURRENTNEXT from AD_SEQUENCE where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX='" +
                prefix + "'");
            // When no counter exists for this prefix, a row is inserted and the number 1 is used;
            // the increment that follows then advances the new row.
            if (currCount == null)
            {
                // The counter row's key is a GUID generated by the database with its hyphens
                // removed: REPLACE over NewID() by default, or SYS_GUID() when DBType is Oracle.
                var guidSql = "REPLACE(NewID(),'-','')";
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    guidSql = "SYS_GUID()";
                var sql_seq = "insert into AD_SEQUENCE values(" + guidSql +
                          ",'C_CONTRACTAPPROVAL_CONTRACTCODE','','****',1,1,1,'" + prefix + "','')";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql_seq);
            }
            else
            {
                num = int.Parse(currCount.ToString());
            }

            // The number is zero-padded to four digits. Example: source AB with counter 37 gives
            // AB, then the year, then 0037; counters above 9999 simply print more digits.
            var contarctCode = prefix + num.ToString("0000");
            // Reading and incrementing are separate statements, so the value read above is the one
            // consumed by this update.
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,
                "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX='" + prefix + "'");

            //用变更内容更新原合同审批单
            SnOld.ContractCode = contarctCode;
            // The original keeps its own bill code and ID; ID is set explicitly so that Update
            // targets the original row.
            SnOld.BillCode = OldBillCode;
            SnOld.ID = decimal.Parse(CodeOldID);
            // Dates are overwritten only when the alteration supplies them, while ContractAmount
            // is always overwritten and an empty value makes decimal.Parse throw.
            if (dr["StartDate"].ToString() != "")
                SnOld.StartDate = DateTime.Parse(dr["StartDate"].ToString());
            if (dr["EndDate"].ToString() != "")
                SnOld.EndDate = DateTime.Parse(dr["EndDate"].ToString());
            SnOld.ContractAmount = decimal.Parse(dr["ContractAmount"].ToString());
            SnOld.CapitalAmount = dr["ContractAmountPNY"].ToString();
            SnOld.IsScienceClass = "Y";
            SnOld.IsLSDRHT = "N";
            SnOld.CreateDate = DateTime.Now;

            var OppositeComName = dr["OppositeComName"].ToString().Trim();
            var OppositeMan = dr["OppositeMan"].ToString();
            var OppositeComAddress = dr["OppositeComAddress"].ToString();
            var OppositeTele = dr["OppositeTele"].ToString();
            var OppositeComBank = dr["OppositeComBank"].ToString();
            var OppositeComBankNo = dr["OppositeComBankNo"].ToString();

            //供应商存在则更新，不存在则新增
            var supplierDT = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from Pur_GoveSupplier where name='" + OppositeComName.Replace("'", "''") + "'").Tables[0];
            // The supplier is matched by its exact trimmed name, with single quotes doubled. The
            // first match gets the alteration's contact and bank fields; otherwise a new supplier
            // is created. Either way its ID is linked to the original contract.
            decimal supplierID = 0;
            if (supplierDT.Rows.Count > 0)
            {
                var oldSupplierID = decimal.Parse(supplierDT.Rows[0]["id"].ToString());
                supplierID = oldSupplierID;
                var supplier = this.RunServerFunction.DBFunction.Select("PUR_GOVESUPPLIER", oldSupplierID) as PUR_GOVESUPPLIER;
                supplier.OppositeMan = OppositeMan;
                supplier.OppositeComAddress = OppositeComAddress;
                supplier.OppositeTele = OppositeTele;
                supplier.BankName = OppositeComBank;
                supplier.BankNo = OppositeComBankNo;
                this.RunServerFunction.DBFunction.Update(supplier);
            }
            else
            {
                // The new supplier code comes from GetSequence over PUR_GOVESUPPLIER.CODE with the
                // prefix S.
                var supplierCode = this.RunServerFunction.DBFunction.GetSequence("PUR_GOVESUPPLIER", "CODE", "S", "");
                var newSupplier = new PUR_GOVESUPPLIER();
                newSupplier.Code = supplierCode;
                newSupplier.Name = OppositeComName;
                newSupplier.BankName = OppositeComBank;
                newSupplier.BankNo = OppositeComBankNo;
                newSupplier.InsertSuuTime = DateTime.Now;
                newSupplier.Invalid = "N";
                newSupplier.IsFixedAssets = "N";
                newSupplier.IsInvisibleAssets = "N";
                newSupplier.IsMaterial = "N";
                newSupplier.IsMedicine = "N";
                newSupplier.OppositeComAddress = OppositeComAddress;
                newSupplier.OppositeMan = OppositeMan;
                newSupplier.OppositeTele = OppositeTele;
                var supplierResult = this.RunServerFunction.DBFunction.Insert(newSupplier) as PUR_GOVESUPPLIER;
                supplierID = supplierResult.ID;
            }

            SnOld.OppositeComName_xID = supplierID;
            SnOld.OppositeMan = OppositeMan;
            SnOld.OppositeComAddress = OppositeComAddress;
            SnOld.OppositeTele = OppositeTele;
            SnOld.OppositeComBank = OppositeComBank;
            SnOld.OppositeComBankNo = OppositeComBankNo;
            SnOld.IsNoBudgetControl = "N";
            // Saves the original approval and then deletes its C_CONTRACTSETTLEMONEY clauses whose
            // IDs are not listed as OldTKID on the alteration's performance rows. Clauses dropped
            // by the alteration disappear from the original, while the archive copied earlier
            // still holds them.
            this.RunServerFunction.DBFunction.Update(SnOld);

            //删除变更中已去掉的条款
            this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, "delete C_CONTRACTSETTLEMONEY where sheetpointer_xid=" + SnOld.ID.ToString() + " and id not in(select OldTKID from C_ContractAlterPerformance where C_ContractAlterPerformance.sheetpointer_xid=" + this.CurrentRecordID.ToString() + " and OldTKID is not null)");

            //更新原有条款
            var oldTKDT = this.RunServerFunction.DBFunction.GetCardData("C_ContractAlterPerformance", "C_ContractAlterPerformance.sheetpointer_xid=" + this.CurrentRecordID.ToString() + " and C_ContractAlterPerformance.OldTKID is not null");
            // Alteration rows that have an OldTKID update the clause they came from, and a clause
            // that no longer exists is skipped. Empty AuditAmount, AuditRemainMoney and
            // RemainAmount become 0, an empty PayDate keeps the stored date, and ApplyAmount must
            // parse as a number.
            for (int i = 0; i < oldTKDT.Rows.Count; i++)
            {
                var tkRow = oldTKDT.Rows[i];
                var settleMoney = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTSETTLEMONEY>(decimal.Parse(tkRow["OldTKID"].ToString()));
                if (settleMoney != null)
                {
                    settleMoney.ApplyAmount = decimal.Parse(tkRow["ApplyAmount"].ToString());
                    settleMoney.AuditAmount = tkRow["AuditAmount"].ToString() == "" ? 0m : decimal.Parse(tkRow["AuditAmount"].ToString());
                    settleMoney.AuditRemainMoney = decimal.Parse(tkRow["AuditRemainMoney"].ToString() == ""
                        ? "0"
                        : tkRow["AuditRemainMoney"].ToString());
                    if (tkRow["PayDate"].ToString() != "")
                        settleMoney.PayDate = DateTime.Parse(tkRow["PayDate"].ToString());
                    settleMoney.PerformReason = tkRow["PerformReason"].ToString();
                    settleMoney.RemainAmount = decimal.Parse(tkRow["RemainAmount"].ToString() == ""
                        ? "0"
                        : tkRow["RemainAmount"].ToString());
                    settleMoney.IsRationPay = tkRow["IsRationPay"].ToString();
                    this.RunServerFunction.DBFunction.Update(settleMoney);
                }
            }

            //新增条款
            var newTKDT = this.RunServerFunction.DBFunction.GetCardData("C_ContractAlterPerformance", "C_ContractAlterPerformance.sheetpointer_xid=" + this.CurrentRecordID.ToString() + " and C_ContractAlterPerformance.OldTKID is null");
            // Alteration rows without an OldTKID become new unpaid clauses attached to the
            // original approval.
            for (int i = 0; i < newTKDT.Rows.Count; i++)
            {
                var tkRow = newTKDT.Rows[i];
                var csm = new C_CONTRACTSETTLEMONEY();
                csm.ApplyAmount = decimal.Parse(tkRow["ApplyAmount"].ToString());
                csm.AuditAmount = tkRow["AuditAmount"].ToString() == "" ? 0m : decimal.Parse(tkRow["AuditAmount"].ToString());
                csm.AuditRemainMoney = decimal.Parse(tkRow["AuditRemainMoney"].ToString() == ""
                    ? "0"
                    : tkRow["AuditRemainMoney"].ToString());
                if (tkRow["PayDate"].ToString() != "")
                    csm.PayDate = DateTime.Parse(tkRow["PayDate"].ToString());
                csm.PerformReason = tkRow["PerformReason"].ToString();
                csm.RemainAmount = decimal.Parse(tkRow["RemainAmount"].ToString() == ""
                    ? "0"
                    : tkRow["RemainAmount"].ToString());
                // DataRow column lookup falls back to a case-insensitive match, so ISRATIONPAY
                // reads the same column as IsRationPay in the update loop.
                csm.IsRationPay = tkRow["ISRATIONPAY"].ToString();
                csm.IsPaid = "N";
                csm.SheetPointer_xID = decimal.Parse(CodeOldID);
                this.RunServerFunction.DBFunction.Insert(csm);
            }

            //附件复制
            var id_start = this.RunServerFunction.DBFunction.ExecuteScalar(
                         CommandType.Text,
                         @"select id from AD_NODE where NODETYPE='Start' and sheetpointer_xid=(select id from AD_WORKFLOW where DOCTYPENAME = '合同审批' and ORGANIZATION_XID=" + dt.Rows[0]["ComCode_xID"].ToString() + ")"
                         ).ToString();
            // Attachments of the alteration are copied to the original approval and tagged with
            // the start node, found just above, of the '合同审批' workflow for the alteration's
            // ComCode_xID organisation.
            var attachers = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,
                @"select * from Attacher where cardname='" + CardName + "' and RECORDID=" + this.CurrentRecordID.ToString()).Tables[0];
            foreach (DataRow row in attachers.Rows)
            {
                CopyAttacherForContract(Convert.ToDecimal(row["ID"]), id_start, SnOld.ID);
            }

            #endregion
            return true;
        }

        /// <summary>
        /// 合同变更预算验证
        /// </summary>
        [PanPlugInFunctionAttr("合同变更预算验证", "合同管理")]
        public bool HTBGCheckAnd()
        {
            // Runs HTBGCheckAndTrue inside ExecTx; any exception is logged under HTBGCheckAnd and
            // rethrown with the message only.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx((args) =>
                {
                    return HTBGCheckAndTrue();
                });
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                TextLogger.WriteLog("HTBGCheckAnd", msg);
                throw new Exception(msg);
            }

            return true;
        }

        /// <summary>
        /// Checks each budget line of an alteration against the original contract and records the
        /// difference on the alteration's reservation. An increase must fit the budget account's
        /// FrozenRemain, and a decrease must not exceed the original reservation's
        /// PaidRemainAmount. Example: raising 10000 to 12000 needs at least 2000 remaining, and
        /// cutting 10000 to 7000 needs at least 3000 unpaid. An unchanged amount passes and records
        /// 0.
        /// </summary>
        private bool HTBGCheckAndTrue()
        {
            var dt = this.RunServerFunction.DBFunction.GetCardData("C_ContractAlter", CurrentRecordID);
            var dr = dt.Rows[0];
            var OldContractCode_xID = dt.Rows[0]["OldContractCode_xID"].ToString();
            // Resolves the original approval ID through the ledger row, as HTBGTrue does.
            var CodeOldID = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select billcode_xid from C_ContractAccount where id=" + OldContractCode_xID).ToString();

            var itwo = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, @"select * from C_ContractAlterPurBudget where sheetpointer_xid in(select id from C_ContractAlterPurL where sheetpointer_xid=" + this.CurrentRecordID.ToString() + ")").Tables[0];
            if (itwo.Rows.Count > 0)
            {
                for (int i = 0; i < itwo.Rows.Count; i++)
                {
                    var alterRow = itwo.Rows[i];

                    var BudgetID = alterRow["BudgetID"].ToString();
                    var BudgetOrgID = alterRow["BudgetOrgID"].ToString();
                    var ContractAmount = decimal.Parse(alterRow["ContractAmount"].ToString());

                    // The old amount comes from the first purchase budget row of the original with
                    // the same budget and organisation; if there is none, Rows[0] throws.
                    var dtbodyb = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, @"select * from XZ_HTCGSQMXBudget where sheetpointer_xid in(select id from XZ_HTCGSQMX where sheetpointer_xid=" + CodeOldID + ") and BudgetID=" + BudgetID + (BudgetOrgID != "" ? " and BudgetOrgID=" + BudgetOrgID : "")).Tables[0];
                    var OldContractAmount = decimal.Parse(dtbodyb.Rows[0]["ContractAmount"].ToString());

                    // The original reservation is read for every line, even for increases, so an
                    // original with no reservation on this budget fails here.
                    var dtApply = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from RATE_DOCBUDGETAPPLY where MAINDOCTABLENAME='C_ContractApproval' and MAINDOCID=" + CodeOldID + " and BUDGETID_XID=" + BudgetID + " " + (BudgetOrgID != "" ? " and BUDGETORGID_XID=" + BudgetOrgID + " " : "")).Tables[0];
                    var applyRow = dtApply.Rows[0];

                    var diffAmount = ContractAmount - OldContractAmount;
                    // For an increase only the account-level Rate_BudgetAccount balance is
                    // consulted, not the organisation line.
                    if (ContractAmount > OldContractAmount)
                    {
                        //增加金额，判断预算余额
                        var FrozenRemain = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select FrozenRemain from  Rate_BudgetAccount where id=" + BudgetID).ToString());
                        if (FrozenRemain < diffAmount)
                        {
                            throw new Exception("预算可用余额不足，不允许变更合同！");
                        }
                    }
                    else if (ContractAmount < OldContractAmount)
                    {
                        //减少金额，判断未支付金额
                        var PaidRemainAmount = decimal.Parse(applyRow["PaidRemainAmount"].ToString());
                        // -diffAmount is the size of the decrease as a positive number.
                        if (-diffAmount > PaidRemainAmount)
                        {
                            throw new Exception("未支付金额不足");
                        }
                    }

                    // Sets ApplyAmount on the alteration's reservation to the signed difference,
                    // so a decrease stores a negative amount; every reservation row of this
                    // document for that budget and organisation is updated.
                    var sql = "update rate_docbudgetapply set applyamount=" + diffAmount.ToString() + " where MAINDOCTABLENAME='" + CardName + "' and MAINDOCID=" + this.CurrentRecordID.ToString() + " and budgetid_xid=" + BudgetID + (BudgetOrgID != "" ? " and budgetorgid_xid=" + BudgetOrgID : "");
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql);
                }
            }

            return true;
        }

        /// <summary>
        /// 合同续签单据处理
        /// </summary>
        [PanPlugInFunctionAttr("合同续签单据处理", "合同管理")]
        public bool HTXQ()
        {
            // Runs HTXQTrue inside ExecTx; any exception is logged under HTXQ and rethrown with
            // the message only.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx((args) =>
                {
                    return HTXQTrue();
                });
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                TextLogger.WriteLog("HTXQ", msg);
                throw new Exception(msg);
            }

            return true;
        }

        /// <summary>
        /// Processes an approved renewal document. In batch mode (IsBatch 'Y') each batch row
        /// clones its referenced approval with a new name, dates and codes, together with its
        /// approval flow and a ledger row. Otherwise a new approval is built from the renewal's own
        /// fields, with clauses, purchase details, products, flow, doc data and attachments; the
        /// budget reservation can be carried over, and an open ledger row is added. The original
        /// approval row itself is read but never updated.
        /// </summary>
        private bool HTXQTrue()
        {
            var dt = this.RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);
            var dr = dt.Rows[0];
            // The renewal entity is loaded in both modes, but only the single-contract branch uses
            // it.
            var renew = this.RunServerFunction.DBFunction.Select("C_CONTRACTRENEW", CurrentRecordID) as C_CONTRACTRENEW;
            var IsBatch = dr["IsBatch"].ToString();
            if (IsBatch == "Y")
            {
                //批量续签
                var batchDT = this.RunServerFunction.DBFunction.GetCardData("C_ContractRenewBatch", "C_ContractRenewBatch.Sheetpointer_xID=" + CurrentRecordID.ToString());
                // Each batch row names a ledger row in BillCode_xID, and that ledger row's
                // BillCode_xID is the approval to clone.
                for (int i = 0; i < batchDT.Rows.Count; i++)
                {
                    var batchRow = batchDT.Rows[i];
                    var accountID = batchRow["BillCode_xID"].ToString();
                    var approvalID = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select BillCode_xID from C_ContractAccount where id=" + accountID).ToString();
                    var NewContractName = batchRow["NewContractName"].ToString();
                    var NewContractDateS = batchRow["NewContractDateS"].ToString();
                    var NewContractDateE = batchRow["NewContractDateE"].ToString();
                    var SnOld = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(decimal.Parse(approvalID));
                    // An empty new name keeps the original contract's name.
                    if (NewContractName == "")
                    {
                        NewContractName = SnOld.ContractName;
                    }

                    // Unlike the single branch, the source lookup is also filtered by the contract
                    // type's ctypecode; both Value accessors throw if the original lacks a type or
                    // a source.
                    var contractType = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select ctypecode from C_ContractType where id=" + SnOld.ContractType_xID.Value.ToString()).ToString();
                    var source = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                        "select code from C_ContractSourceCode where typecode='" + contractType + "' and id=" + SnOld.ContractSource_xID.Value.ToString()).ToString();

                    var prefix = source + DateTime.Now.ToString("yyyy");
                    var currCount = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                        "select CURRENTNEXT from AD_SEQUENCE where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and prefix='" +
                        prefix + "'");
                    // For a missing counter row, a row keyed by a client-side GUID without hyphens
                    // is inserted and the number 1 is used; otherwise CURRENTNEXT supplies the
                    // number. The increment follows in both cases.
                    if (currCount == null)
                    {
                        var seqID = Guid.NewGuid().ToString().Replace("-", "");
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "insert into AD_SEQUENCE values('" + seqID +
                                  "','C_CONTRACTAPPROVAL_CONTRACTCODE','','****',1,1,1,'" + prefix + "','')");
                        currCount = 1;
                    }
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,
                        "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and prefix='" +
                        prefix + "'");
                    // Same code shape as the other workers: the prefix followed by the counter
                    // zero-padded to four digits.
                    var contarctCode = prefix + int.Parse(currCount.ToString()).ToString("0000");

                    // New approval ID, plus a bill code from GetSequence with the prefix HTSP,
                    // today's date as yyyyMMdd and a hyphen.
                    var id = this.RunServerFunction.DBFunction.GetSequence("C_ContractApproval");
                    var code = this.RunServerFunction.DBFunction.GetSequence("C_ContractApproval", "BILLCODE",
                        "HTSP" + System.DateTime.Now.ToString("yyyyMMdd-"), "");

                    // INSERT...SELECT copies the original row with the new ID, bill code, contract
                    // code, name (quotes doubled), end date and start date substituted; unlike the
                    // alteration archive, IsNoBudgetControl is not in the column list.
                    var sql_1 = "insert into C_ContractApproval (ID,BillCode,ApplyCode,ApplyID,AuditMoney,BillPrefix,Budget_xID,BudgetAmount,BudgetCode,BudgetFroRemain,BudgetFrozen,BudgetOrgID,BudgetUsed,BudgetUsedRemain,CapAuditMoney,CapitalAmount,CapPayMoney,CGZBJE,ClinicalCode_xID,ContractAmount,ContractCode,ContractComCode_xID,ContractContent,ContractDepartCode_xID,ContractGrouping_xID,ContractName,ContractSource_xID,ContractType_xID,CreateCode_xID,CreateDate,EndDate,GuaranteeThing,IsAudit,IsDeadline,IsGuarantee,IsHorizontal,IsOldContract,IsOutline,IsPayDate,IsPerform,IsRenewContract,IsScienceClass,IsSign,Manager_xID,MasterContractBill,MasterContractCode,MasterContractID_xID,MasterContractName,OppositeComAddress,OppositeComBank,OppositeComBankNo,OppositeComID,OppositeComName_xID,OppositeMan,OppositeTele,PayMoney,PerformanceAllAmount,ProjectName,PurBuyAllAmount,PurGovContractCode,SingleQuantity,StartDate,Telephone,TopicName_xID,UseOrg,UseOrgID) select " + id.ToString() + ",'" + code + "',ApplyCode,ApplyID,AuditMoney,BillPrefix,Budget_xID,BudgetAmount,BudgetCode,BudgetFroRemain,BudgetFrozen,BudgetOrgID,BudgetUsed,BudgetUsedRemain,CapAuditMoney,CapitalAmount,CapPayMoney,CGZBJE,ClinicalCode_xID,ContractAmount,'" + contarctCode + "',ContractComCode_xID,ContractContent,ContractDepartCode_xID,ContractGrouping_xID,'" + NewContractName.Replace("'", "''") + "',ContractSource_xID,ContractType_xID,CreateCode_xID,CreateDate,'" + NewContractDateE + "',GuaranteeThing,IsAudit,IsDeadline,IsGuarantee,IsHorizontal,IsOldContract,IsOutline,IsPayDate,IsPerform,IsRenewContract,IsScienceClass,IsSign,Manager_xID,MasterContractBill,MasterContractCode,MasterContractID_xID,MasterContractName,OppositeComAddress,OppositeComBank,OppositeComBankNo,OppositeComID,OppositeComName_xID,OppositeMan,OppositeTele,PayMoney,PerformanceAllAmount,ProjectName,PurBuyAllAmount,PurGovContractCode,SingleQuantity,'" + NewContractDateS + "',Telephone,TopicName_xID,UseOrg,UseOrgID from C_ContractApproval where id=" + approvalID;
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_1);

                    //复制审批单及检查内容
                    var oldCheckDocID = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, @"select id from ad_checkdoc where doctype='合同审批' and documentid=" + approvalID).ToString();
                    // Flow copying matches HTBGTrue: the header fields are copied with DocumentID
                    // pointed at the clone, and every check line is copied under the new header.
                    var oldCheckDoc = this.RunServerFunction.DBFunction.Select("AD_CHECKDOC", decimal.Parse(oldCheckDocID)) as AD_CHECKDOC;

                    var idNew = new AD_CHECKDOC();
                    idNew.CheckTicket = oldCheckDoc.CheckTicket;
                    idNew.CreateByUserName_xID = oldCheckDoc.CreateByUserName_xID;
                    idNew.CredenceMan_xID = oldCheckDoc.CredenceMan_xID;
                    idNew.Description = oldCheckDoc.Description;
                    idNew.DocCreateTime = oldCheckDoc.DocCreateTime;
                    idNew.DocTableName = oldCheckDoc.DocTableName;
                    idNew.DocType = oldCheckDoc.DocType;
                    idNew.DocumentID = id;
                    idNew.FinanceLeader_xID = oldCheckDoc.FinanceLeader_xID;
                    idNew.IsPaused = oldCheckDoc.IsPaused;
                    idNew.IsUrge = oldCheckDoc.IsUrge;
                    idNew.LastCheckTime = oldCheckDoc.LastCheckTime;
                    idNew.MainCheckDocID = oldCheckDoc.MainCheckDocID;
                    idNew.NextNode_xID = oldCheckDoc.NextNode_xID;
                    idNew.TimeOutDays = oldCheckDoc.TimeOutDays;
                    idNew.WorkFlow_xID = oldCheckDoc.WorkFlow_xID;
                    var newCheckDoc = this.RunServerFunction.DBFunction.Insert(idNew) as AD_CHECKDOC;
                    var cardData = this.RunServerFunction.DBFunction.GetCardData("ad_checkinfo", "ad_checkinfo.sheetpointer_xid=" + oldCheckDoc.ID.ToString());
                    for (int j = 0; j < cardData.Rows.Count; j++)
                    {
                        var infoRow = cardData.Rows[j];
                        var ido = this.RunServerFunction.DBFunction.Select("AD_CHECKINFO", decimal.Parse(infoRow["id"].ToString())) as AD_CHECKINFO;
                        var idonew = new AD_CHECKINFO();
                        idonew.ApprovedTime = ido.ApprovedTime;
                        idonew.ApprovedTitle = ido.ApprovedTitle;
                        idonew.ApprovedUser_xID = ido.ApprovedUser_xID;
                        idonew.AssignUsers = ido.AssignUsers;
                        idonew.CAInfo = ido.CAInfo;
                        idonew.CheckResult = ido.CheckResult;
                        idonew.CheckType = ido.CheckType;
                        idonew.IsApproved = ido.IsApproved;
                        idonew.IsUsing = ido.IsUsing;
                        idonew.Node_xID = ido.Node_xID;
                        idonew.SubCheckDocID = ido.SubCheckDocID;
                        idonew.Substitute_xID = ido.Substitute_xID;
                        idonew.ToNodeCode_xID = ido.ToNodeCode_xID;
                        idonew.SheetPointer_xID = newCheckDoc.ID;
                        this.RunServerFunction.DBFunction.Insert(idonew);
                    }

                    // Ledger row for the clone; IsEnd is left unset here, while the single-renewal
                    // branch sets it to 'N'.
                    var db = new C_CONTRACTACCOUNT();
                    db.InsertTime = DateTime.Now;
                    db.BillCode_xID = id;
                    this.RunServerFunction.DBFunction.Insert(db);
                }
            }
            else
            {
                // OldContractCode_xID.Value throws when the renewal has no old contract; the
                // ledger row then gives the original approval ID.
                var OldContractCode_xID = renew.OldContractCode_xID.Value;
                var CodeOldID = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select BillCode_xID from C_ContractAccount where id=" + OldContractCode_xID.ToString()).ToString();
                var SnOld = this.RunServerFunction.DBFunction.Select("C_CONTRACTAPPROVAL", decimal.Parse(CodeOldID)) as C_CONTRACTAPPROVAL;
                var code = this.RunServerFunction.DBFunction.GetSequence("C_ContractApproval", "BILLCODE",
                    "HTSP" + System.DateTime.Now.ToString("yyyyMMdd-"), "");

                //获取合同编号
                var source = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                    "select code from C_ContractSourceCode where id=" + dr["ContractSource_xID"].ToString())
                    .ToString();

                // The prefix comes from the renewal card's ContractSource_xID, not from the
                // original contract's source.
                var prefix = source + DateTime.Now.ToString("yyyy");
                //获取当前单据的顺序号信息
                var currCount = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                    "select CURRENTNEXT from AD_SEQUENCE where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX='" +
                    prefix + "'");
                if (currCount == null)
                {
                    var guidSql = "REPLACE(NewID(),'-','')";
                    if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        guidSql = "SYS_GUID()";
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "insert into AD_SEQUENCE values(" + guidSql +
                              ",'C_CONTRACTAPPROVAL_CONTRACTCODE','','****',1,1,1,'" + prefix + "','')");
                    currCount = 1;
                }

                // A contract code already stored on the renewal takes precedence, and the counter
                // is not advanced. Otherwise the generated code is used and the counter moves on.
                // Because the code is saved back onto the renewal, a second run reuses the same
                // code.
                var contarctCode = prefix + int.Parse(currCount.ToString()).ToString("0000");
                if (Extends.IsNotNullAndDBNull(renew.NewContractCode))
                {
                    contarctCode = renew.NewContractCode.ToString();
                }
                else
                {
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,
                        "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX='" + prefix + "'");
                }
                renew.NewContractCode = contarctCode;
                this.RunServerFunction.DBFunction.Update(renew);

                // The new approval is assembled field by field. Amounts, texts, dates, type,
                // source, grouping and supplier contact come from the renewal; the creator and
                // supplier ID come from the original. IsRenewContract is 'Y', while IsOldContract,
                // IsNewLCProject and IsNewSupplier are 'N'.
                var api = new C_CONTRACTAPPROVAL();
                api.AuditMoney = renew.AuditAmount;
                api.BillCode = code;
                api.BillPrefix = "HTSP";
                api.CapAuditMoney = renew.AuditAmountPNY;
                api.CapitalAmount = renew.ContractAmountPNY;
                api.ContractAmount = renew.ContractAmount;
                api.ContractCode = contarctCode;
                api.ContractContent = renew.ContractContent;
                api.ContractComCode_xID = renew.ComCode_xID;
                api.ContractDepartCode_xID = renew.OrgCode_xID;
                api.ContractGrouping_xID = renew.ContractGrouping_xID;
                api.ContractName = renew.NewContractName;
                api.ContractSource_xID = renew.ContractSource_xID;
                api.ContractType_xID = renew.ContractType_xID;
                api.CreateCode_xID = SnOld.CreateCode_xID;
                api.CreateDate = DateTime.Now;
                api.EndDate = renew.EndDate;
                api.IsAudit = renew.IsAudit;
                api.IsDeadline = renew.IsDeadline;
                api.IsGuarantee = renew.IsGuarantee;
                api.IsNewLCProject = "N";
                api.IsNewSupplier = "N";
                api.IsOldContract = "N";
                api.IsOutline = renew.IsOutline;
                api.IsPayDate = renew.IsPayDate;
                api.IsPerform = renew.IsPerform;
                api.IsRenewContract = "Y";
                api.IsSign = renew.IsSign;
                api.OppositeComName_xID = SnOld.OppositeComName_xID;
                api.NewSupplier = renew.OppositeComName;
                api.OppositeComAddress = renew.OppositeComAddress;
                api.OppositeComBank = renew.OppositeComBank;
                api.OppositeComBankNo = renew.OppositeComBankNo;
                api.OppositeMan = renew.OppositeMan;
                api.OppositeTele = renew.OppositeTele;
                api.SingleQuantity = 1m;
                api.StartDate = renew.StartDate;
                // Insert returns the stored entity, and its ID becomes the parent of every row
                // copied below.
                var api2 = this.RunServerFunction.DBFunction.Insert(api) as C_CONTRACTAPPROVAL;

                //复制履约条款
                var serviceDT = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,
                    "select * from C_ContractRenewPerformance where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                // Clauses come from the renewal's performance rows, not from the original's
                // clauses. RemainAmount starts equal to ApplyAmount, so nothing counts as paid,
                // and an empty ApplyAmount throws at the first Parse.
                for (int i = 0; i < serviceDT.Rows.Count; i++)
                {
                    var row = serviceDT.Rows[i];
                    var csm = new C_CONTRACTSETTLEMONEY();
                    csm.ApplyAmount = decimal.Parse(row["ApplyAmount"].ToString());
                    csm.AuditAmount = row["AuditAmount"].ToString() == "" ? 0m : decimal.Parse(row["AuditAmount"].ToString());
                    csm.AuditRemainMoney = decimal.Parse(row["AuditRemainMoney"].ToString() == ""
                        ? "0"
                        : row["AuditRemainMoney"].ToString());
                    if (row["PayDate"].ToString() != "")
                        csm.PayDate = DateTime.Parse(row["PayDate"].ToString());
                    csm.PerformReason = row["PerformReason"].ToString();
                    csm.RemainAmount = decimal.Parse(row["ApplyAmount"].ToString() == ""
                        ? "0"
                        : row["ApplyAmount"].ToString());
                    csm.SheetPointer_xID = api2.ID;
                    csm.IsRationPay = row["IsRationPay"].ToString();
                    csm.IsPaid = "N";
                    this.RunServerFunction.DBFunction.Insert(csm);
                }

                //复制采购明细
                var ida2 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from XZ_HTCGSQMX where sheetpointer_xid=" + SnOld.ID.ToString()).Tables[0];
                // Purchase details are copied from the original as entities; the ID returned by
                // Insert for each new detail becomes the parent of its copied budget rows.
                for (int isub = 0; isub < ida2.Rows.Count; isub++)
                {
                    var subrow = this.RunServerFunction.DBFunction.SelectEntity<XZ_HTCGSQMX>(decimal.Parse(ida2.Rows[isub]["id"].ToString()));
                    var newsubrow = new XZ_HTCGSQMX();
                    newsubrow.PurBillCode_xID = subrow.PurBillCode_xID;
                    newsubrow.SheetPointer_xID = api2.ID;
                    var newresult = this.RunServerFunction.DBFunction.Insert(newsubrow) as XZ_HTCGSQMX;

                    var ida3 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from XZ_HTCGSQMXBudget where sheetpointer_xid=" + subrow.ID.ToString()).Tables[0];
                    for (int isub2 = 0; isub2 < ida3.Rows.Count; isub2++)
                    {
                        var suborw2 = this.RunServerFunction.DBFunction.SelectEntity<XZ_HTCGSQMXBUDGET>(decimal.Parse(ida3.Rows[isub2]["id"].ToString()));
                        var newID2 = this.RunServerFunction.DBFunction.GetSequence("XZ_HTCGSQMXBUDGET");
                        // Budget rows are inserted with literal values: a missing BudgetOrgID is
                        // written as SQL NULL, and RemainContractAmount is carried over.
                        var sql =
                            "insert into XZ_HTCGSQMXBUDGET (id,BudgetID,BudgetOrgID,ContractAmount,PurBuyApplyLID_xID,RemainContractAmount,SheetPointer_xID)values(" +
                            newID2.ToString() + "," + suborw2.BudgetID.ToString() + "," +
                            (suborw2.BudgetOrgID.HasValue ? suborw2.BudgetOrgID.ToString() : "NULL") + "," +
                            suborw2.ContractAmount.ToString() + "," + suborw2.PurBuyApplyLID_xID.ToString() + "," +
                            suborw2.RemainContractAmount.ToString() + "," + newresult.ID.ToString() + ")";
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    }
                }

                //复制采购产品明细
                var impl = PanCardStructure.GetCardByName("C_ContractProduct_XQ");
                // Product rows are copied only when the card C_ContractProduct_XQ is defined; each
                // one becomes a Rate_Commodit row, built from name/value pairs, under the new
                // approval.
                if (impl != null)
                {
                    var ida4 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from C_ContractProduct_XQ where sheetpointer_xid=" + this.CurrentRecordID.ToString()).Tables[0];
                    for (int isub4 = 0; isub4 < ida4.Rows.Count; isub4++)
                    {
                        var ida5 = ida4.Rows[isub4];
                        var dic33 = new System.Collections.Specialized.NameValueCollection();
                        dic33.Add("amount", ida5["amount"].ToString());
                        dic33.Add("num", ida5["num"].ToString());
                        dic33.Add("product_name_xID", ida5["product_name_xID"].ToString());
                        dic33.Add("tax", ida5["tax"].ToString());
                        dic33.Add("SheetPointer_xID", api2.ID.ToString());
                        this.RunServerFunction.DBFunction.CreateSingle("Rate_Commodit", dic33);
                    }
                }

                //复制审批信息及检查内容－ 根据原单据复制该单据的审批记录到复制的审批单里
                var oldcheckdocid = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                    @"select id from ad_checkdoc where doctype='合同审批' and documentid=" + CodeOldID).ToString();
                // Flow copy as in the batch branch, except that DocCreateTime and LastCheckTime
                // are set to the current time instead of being copied.
                var oldCheckDoc2 = this.RunServerFunction.DBFunction.Select("AD_CHECKDOC", decimal.Parse(oldcheckdocid)) as AD_CHECKDOC;
                //复制AD_CHECKDOC对象数据
                var adCheckDoc = new AD_CHECKDOC();
                adCheckDoc.CheckTicket = oldCheckDoc2.CheckTicket;
                adCheckDoc.CreateByUserName_xID = oldCheckDoc2.CreateByUserName_xID;
                adCheckDoc.CredenceMan_xID = oldCheckDoc2.CredenceMan_xID;
                adCheckDoc.Description = oldCheckDoc2.Description;
                adCheckDoc.DocCreateTime = DateTime.Now;
                adCheckDoc.DocTableName = oldCheckDoc2.DocTableName;
                adCheckDoc.DocType = oldCheckDoc2.DocType;
                adCheckDoc.DocumentID = api2.ID;
                adCheckDoc.FinanceLeader_xID = oldCheckDoc2.FinanceLeader_xID;
                adCheckDoc.IsPaused = oldCheckDoc2.IsPaused;
                adCheckDoc.IsUrge = oldCheckDoc2.IsUrge;
                adCheckDoc.LastCheckTime = DateTime.Now;
                adCheckDoc.MainCheckDocID = oldCheckDoc2.MainCheckDocID;
                adCheckDoc.NextNode_xID = oldCheckDoc2.NextNode_xID;
                adCheckDoc.TimeOutDays = oldCheckDoc2.TimeOutDays;
                adCheckDoc.WorkFlow_xID = oldCheckDoc2.WorkFlow_xID;
                var newAdCheckDoc = this.RunServerFunction.DBFunction.Insert(adCheckDoc) as AD_CHECKDOC;
                //复制审批单检查信息
                var subDT = this.RunServerFunction.DBFunction.GetCardData("ad_checkinfo",
                    "ad_checkinfo.sheetpointer_xid=" + oldCheckDoc2.ID.ToString());
                for (int i = 0; i < subDT.Rows.Count; i++)
                {
                    var subrow = subDT.Rows[i];
                    var oldd = this.RunServerFunction.DBFunction.Select("AD_CHECKINFO", decimal.Parse(subrow["id"].ToString())) as AD_CHECKINFO;
                    var adnew = new AD_CHECKINFO();
                    adnew.ApprovedTime = oldd.ApprovedTime;
                    adnew.ApprovedTitle = oldd.ApprovedTitle;
                    adnew.ApprovedUser_xID = oldd.ApprovedUser_xID;
                    adnew.AssignUsers = oldd.AssignUsers;
                    adnew.CAInfo = oldd.CAInfo;
                    adnew.CheckResult = oldd.CheckResult;
                    adnew.CheckType = oldd.CheckType;
                    adnew.IsApproved = oldd.IsApproved;
                    adnew.IsUsing = oldd.IsUsing;
                    adnew.Node_xID = oldd.Node_xID;
                    adnew.SubCheckDocID = oldd.SubCheckDocID;
                    adnew.Substitute_xID = oldd.Substitute_xID;
                    adnew.ToNodeCode_xID = oldd.ToNodeCode_xID;
                    adnew.SheetPointer_xID = newAdCheckDoc.ID;
                    this.RunServerFunction.DBFunction.Insert(adnew);
                }

                var docdataid = this.RunServerFunction.DBFunction.GetSequence("ZS_EXT_DOCDATA");

                // Doc data of the original flow is copied with the new bill code, check document,
                // approval ID and a fresh ID, as in HTBGTrue.
                var sql_docdata =
                    "insert into zs_ext_docdata (APPLYAMOUNT,APPLYORGID,APPLYORGNAME,APPLYUSERID,APPLYUSERNAME,ATTACHIDLIST,ATTACHNAMELIST,BILLCODE,BUDGETCODE,BUDGETID,BUDGETORGID,CAUSE,CHECKDOCID,CHECKINFOSUGGESTLIST,CHECKINFOUSERIDLIST,CHECKINFOUSERNAMELIST,CHECKSTATE,CURRENTNODENAME,CURRENTNODETYPE,DOCCONTENTLIST,DOCID,ERRORMESSAGE,ID,ISAPPOINTCHECKUSER,ISRETURNEDSTART,ISSUBMIT,LASTOPERDATE,NEXTNODECHECKUSERIDLIST,NEXTNODECHECKUSERNAMELIST,NEXTNODEID,NEXTNODENAME,NEXTNODETYPE,NOTES,PAYAMOUNT) select APPLYAMOUNT, APPLYORGID, APPLYORGNAME, APPLYUSERID, APPLYUSERNAME, ATTACHIDLIST, ATTACHNAMELIST,'" +
                    code +
                    "',BUDGETCODE,BUDGETID,BUDGETORGID,CAUSE," + newAdCheckDoc.ID.ToString() +
                    ",CHECKINFOSUGGESTLIST,CHECKINFOUSERIDLIST,CHECKINFOUSERNAMELIST,CHECKSTATE,CURRENTNODENAME,CURRENTNODETYPE,DOCCONTENTLIST," +
                    api2.ID.ToString() +
                    ",ERRORMESSAGE," + docdataid.ToString() +
                    ",ISAPPOINTCHECKUSER,ISRETURNEDSTART,ISSUBMIT,LASTOPERDATE,NEXTNODECHECKUSERIDLIST,NEXTNODECHECKUSERNAMELIST,NEXTNODEID,NEXTNODENAME,NEXTNODETYPE,NOTES,PAYAMOUNT from zs_ext_docdata where CheckDocID = " +
                    oldcheckdocid;
                this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql_docdata);

                //复制附件
                var id56 = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                          @"select id from AD_NODE where NODETYPE='Start' and sheetpointer_xid=(select id from AD_WORKFLOW where DOCTYPENAME = '合同审批' and ORGANIZATION_XID=" + renew.ComCode_xID.ToString() + ")"
                       ).ToString();

                // Renewal attachments go to the new approval, tagged with the start node of the
                // '合同审批' workflow for the renewal's ComCode_xID.
                var id59 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, @"select * from Attacher where cardname='" + CardName + "' and RECORDID=" + this.CurrentRecordID.ToString()).Tables[0];
                foreach (DataRow fileRow in id59.Rows)
                {
                    CopyAttacherForContract(Convert.ToDecimal(fileRow["id"]), id56, api2.ID);
                }

                //判断当前是否存在合同续签单据预算申请冻结记录，如果存在那么就进行新合同审批明细预算记录的生成和相关预算占用
                if (renew.IsBudgetControl == "Y")
                {
                    //查询合同续签单据的预算申请冻结记录
                    var rttt = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text,
                        "select * from Rate_DocBudgetApply where MainDocTableName='" + CardName + "' and MainDocID=" +
                        CurrentRecordID.ToString()).Tables[0];
                    // Runs only when IsBudgetControl is 'Y'. Each renewal reservation row is
                    // copied onto the new approval with the new check document, IsPaidAll 'Y',
                    // PaidAmount 0 and PaidRemainAmount equal to ApplyAmount.
                    if (rttt.Rows.Count > 0)
                    {
                        for (int i = 0; i < rttt.Rows.Count; i++)
                        {
                            var iidOld = this.RunServerFunction.DBFunction.GetSequence("Rate_DocBudgetApply");

                            var row66 = rttt.Rows[i];

                            var sql_ttsss =
                                "insert into Rate_DocBudgetApply (ID,ApplyAmount,ApprovalledTime,BudgetAmount,BudgetID_xID,BudgetOrgID_xID,CheckDocID,DetailDocID,DetailDocTableName,FrozenAmount,FrozenRemain,IsApplyApprovalled,IsDeductedFrozen,IsPaidAll,IsPriorApply,IsUsedAmount,IsUsedRemain,MainDocID,MainDocTableName,PaidAmount,PaidRemainAmount) select " +
                                iidOld.ToString() +
                                ",ApplyAmount,ApprovalledTime,BudgetAmount,BudgetID_xID,BudgetOrgID_xID," + newAdCheckDoc.ID.ToString() +
                                ",DetailDocID,DetailDocTableName,FrozenAmount,FrozenRemain,IsApplyApprovalled,IsDeductedFrozen,'Y',IsPriorApply,IsUsedAmount,IsUsedRemain," +
                                api2.ID.ToString() +
                                ",'C_ContractApproval',0,ApplyAmount from Rate_DocBudgetApply where id=" +
                                row66["id"].ToString();
                            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql_ttsss);

                            #region 预算返还
                            // Both executives are called inside the row loop, so with several
                            // reservation rows they run once per row with the same arguments; a
                            // false return throws with the executive's error text.
                            var errmessage = "";
                            object[] pararesult = new object[0];
                            object[] para = new object[]
                            {
                                "合同续签",CurrentRecordID.ToString()
                            };
                            // Calls the executive '作废单据预算返还2' with doctype '合同续签' and this
                            // record's ID.
                            if (!RunServerFunction.SystemFunction
                                  .RunExecutive("作废单据预算返还2", ref para, ref pararesult, ref errmessage))
                                throw new Exception("合同续签作废单据预算返还执行失败：" + errmessage);
                            #endregion

                            #region  执行预算申请扣减2_程序（预算）
                            object[] InPara = new object[]
                                {
                                   "合同审批", 
                                   api2.ID.ToString()
                                };
                            // Then calls '预算申请扣减2_程序' for the new approval under doctype '合同审批';
                            // pararesult and errmessage are shared with the call above.
                            if (!this.RunServerFunction.SystemFunction.RunExecutive("预算申请扣减2_程序", ref InPara, ref pararesult, ref errmessage))
                                throw new Exception("合同审批预算申请扣减执行失败：" + errmessage);
                            #endregion
                        }
                    }
                }


                // Open ledger row (IsEnd 'N') pointing to the new approval.
                var SnNew = new C_CONTRACTACCOUNT();

                SnNew.IsEnd = "N";
                SnNew.InsertTime = DateTime.Now;
                SnNew.BillCode_xID = api2.ID;

                this.RunServerFunction.DBFunction.Insert(SnNew);
            }

            return true;
        }


        /// <summary>
        /// 供应商信息变更
        /// </summary>
        [PanPlugInFunctionAttr("供应商信息变更", "合同管理")]
        public bool SupplierChange()
        {
            // Runs SupplierChangeTrue inside ExecTx; the logged and rethrown message carries the
            // prefix '错误：'.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx((args) =>
                {
                    return SupplierChangeTrue();
                });
            }
            catch (Exception ex)
            {
                var msg = "错误：" + ex.Message;
                TextLogger.WriteLog("SupplierChange", msg);
                throw new Exception(msg);
            }

            return true;
        }

        /// <summary>
        /// Overwrites the supplier named by OldName_xID with the change document's new name,
        /// contact and bank fields. It then copies the contact and bank fields, but not the name,
        /// onto every contract approval that references the supplier through OppositeComName_xID.
        /// </summary>
        private bool SupplierChangeTrue()
        {
            var dr = this.RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];
            var OldName_xID = dr["OldName_xID"].ToString();//要变更的原供应商信息ID
            var NewName = dr["NewName"].ToString();//要变更的，变更后的供应商名称
            var NewOppositeMan = dr["NewOppositeMan"].ToString();//要变更的，变更后的供应商联系人
            var NewOppositeComAddress = dr["NewOppositeComAddress"].ToString();//要变更的，变更后的供应商地址
            var NewOppositeTele = dr["NewOppositeTele"].ToString();//要变更的，变更后的联系电话
            var NewBankName = dr["NewBankName"].ToString();//要变更的，变更后的银行账户
            var NewBankNo = dr["NewBankNo"].ToString();//要变更的，变更后的账户

            // If the as-cast yields null, the first property assignment throws.
            var sn = this.RunServerFunction.DBFunction.Select("PUR_GOVESUPPLIER", decimal.Parse(OldName_xID)) as PUR_GOVESUPPLIER;
            sn.Name = NewName;
            sn.OppositeMan = NewOppositeMan;
            sn.OppositeComAddress = NewOppositeComAddress;
            sn.OppositeTele = NewOppositeTele;
            sn.BankName = NewBankName;
            sn.BankNo = NewBankNo;
            this.RunServerFunction.DBFunction.Update(sn);
            // Quotes are doubled in each literal. No status filter is applied, so every approval
            // pointing to this supplier is updated.
            var sql = @"update C_ContractApproval set OppositeMan='" + NewOppositeMan.Replace("'", "''") + "',OppositeComAddress='" + NewOppositeComAddress.Replace("'", "''") + "',OppositeTele='" + NewOppositeTele.Replace("'", "''") + "',OppositeComBank='" + NewBankName.Replace("'", "''") + "',OppositeComBankNo='" + NewBankNo.Replace("'", "''") + "' where OppositeComName_xID=" + OldName_xID + " ";

            this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql);
            return true;
        }

        /// <summary>
        /// 合同台账写入
        /// </summary>
        [PanPlugInFunctionAttr("合同台账写入", "合同管理")]
        public bool InsertContractAccount()
        {
            // The result of ExecTx is discarded; the method returns true unless
            // InsertContractAccountTrue throws, and this entry point neither logs nor wraps the
            // exception.
            var linshi = this.RunServerFunction.DBFunction.ExecTx((args) =>
                {
                    return InsertContractAccountTrue();
                });

            return true;
        }

        /// <summary>
        /// Keeps one open ledger row per approval: existing C_CONTRACTACCOUNT rows for the current
        /// record are deleted before a fresh row with IsEnd 'N' is inserted, so running it again
        /// does not duplicate the ledger.
        /// </summary>
        private bool InsertContractAccountTrue()
        {
            Boolean bRet = true;
            DataTable dt = this.RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);
            DataTable dt2 = this.RunServerFunction.DBFunction.GetCardData("C_ContractAccount", "BillCode_xID=" + this.CurrentRecordID.ToString());
            if (dt2.Rows.Count > 0)
            {
                //删除对应合同台账单据数据
                var sql3 = @"delete from C_CONTRACTACCOUNT where  BillCode_xID=" + CurrentRecordID.ToString();
                this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql3);
            }
            var row = dt.Rows[0];

            //生成合同台账数据
            var code = new C_CONTRACTACCOUNT();

            // BillCode_xID holds the approval's own ID, the same link that HTBGTrue and HTXQTrue
            // follow from a ledger row to its approval.
            code.BillCode_xID = this.CurrentRecordID;
            code.InsertTime = DateTime.Now;
            code.IsEnd = "N";

            this.RunServerFunction.DBFunction.Insert(code);

            return bRet;
        }


        #region  合同终结
        /// <summary>
        /// 合同终结
        /// </summary>
        [PanPlugInFunctionAttr("合同终结", "合同管理")]
        public bool ContractEnd()
        {
            // Runs ContractEndTrue inside ExecTx; errors are logged under ContractEnd and rethrown
            // with the prefix '合同终结：'.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx((args) =>
                {
                    return ContractEndTrue();
                });
            }
            catch (Exception ex)
            {
                var msg = "合同终结：" + ex.Message;
                TextLogger.WriteLog("ContractEnd", msg);
                throw new Exception(msg);
            }

            return true;
        }

        /// <summary>
        /// Closes a contract ledger row and releases its unpaid budget. It refuses when the row has
        /// already ended, or when a settlement, alteration or renewal document for this ledger row
        /// is still in a flow whose next node is not an End node. Otherwise it sets IsEnd 'Y'. For
        /// each reservation of the approval with PaidRemainAmount above zero, it moves that amount
        /// from frozen back to available, on the budget account and on the organisation line when
        /// there is one, and annotates the ledger entries.
        /// </summary>
        private bool ContractEndTrue()
        {
            var dt = this.RunServerFunction.DBFunction.GetCardData(CardName, this.CurrentRecordID);
            //修改合同台账终结状态，计算预算是否有剩余，有的话剩余部分返还

            var sn = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTACCOUNT>(
                     decimal.Parse(
                         dt.Rows[0]["ContractCode_xID"].ToString()
                     ));
            // The end document's ContractCode_xID is the ledger row ID; a row that has already
            // ended stops here.
            if (sn.IsEnd == "Y")
                throw new Exception("该合同已被终结!");

            // A pending document is one joined through ad_checkdoc to an ad_node whose type is not
            // End; documents with no check document fail the inner join and do not block.
            var sql = @"select a.* from C_ContractSettleApply a,ad_checkdoc b,ad_node c where a.id=b.documentid and b.doctablename='C_ContractSettleApply' and b.nextnode_xid=c.id and c.nodetype!='End' and a.ContractCode_xid=" + sn.ID.ToString();
            var dt2 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
            if (dt2.Rows.Count > 0)
            {
                throw new Exception("该合同存在未审批结束的合同履约单据，无法终结！");
            }

            //合同变更判断
            var sql56 = @"select a.* from C_ContractAlter a,ad_checkdoc b,ad_node c where a.id=b.documentid and b.doctablename='C_ContractAlter' and b.nextnode_xid=c.id and c.nodetype!='End' and a.OldContractCode_xID=" + sn.ID.ToString();
            var dt56 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql56).Tables[0];
            if (dt56.Rows.Count > 0)
            {
                throw new Exception("该合同存在未审批结束的合同变更单据，无法终结！");
            }

            //合同续签判断
            var sql899 = @"select a.* from C_ContractRenew a,ad_checkdoc b,ad_node c where a.id=b.documentid and b.doctablename='C_ContractRenew' and b.nextnode_xid=c.id and c.nodetype!='End' and a.OldContractCode_xID=" + sn.ID.ToString();
            var dt899 = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql899).Tables[0];
            if (dt899.Rows.Count > 0)
            {
                throw new Exception("该合同存在未审批结束的合同续签单据，无法终结！");
            }


            //修改合同台账终结状态
            sn.IsEnd = "Y";

            this.RunServerFunction.DBFunction.Update(sn);

            // The ledger row's BillCode_xID leads to the approval whose reservations are released.
            var Csn = RunServerFunction.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(sn.BillCode_xID.Value);

            //判断合同是否有剩余预算
            var budgetsql = "select * from rate_docbudgetapply where maindocid=" + Csn.ID.ToString() + " and upper(maindoctablename)='C_CONTRACTAPPROVAL'";

            var budgetdt = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, budgetsql).Tables[0];
            // upper() on the table name makes the match work whatever case is stored in
            // maindoctablename.
            for (int i = 0; i < budgetdt.Rows.Count; i++)
            {
                var subrow = budgetdt.Rows[i];

                var PaidRemainAmount = decimal.Parse(subrow["PaidRemainAmount"].ToString());
                //大于0，返还剩余预算
                if (PaidRemainAmount > 0)
                {
                    var _BudgetID_xID = subrow["BudgetID_xID"].ToString();
                    var _BudgetOrgID_xID = subrow["BudgetOrgID_xID"].ToString();

                    // Example: a PaidRemainAmount of 3000 lowers FrozenAmount by 3000 and raises
                    // FrozenRemain by 3000 on the account row; remainders of zero or less are
                    // skipped.
                    var upsql1 = "update rate_budgetaccount set FrozenAmount=FrozenAmount-" + PaidRemainAmount.ToString() + ",FrozenRemain=FrozenRemain+'" + PaidRemainAmount.ToString() + "' where id=" + _BudgetID_xID;

                    this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, upsql1);

                    // The organisation line receives the same release when the reservation names
                    // one.
                    if (_BudgetOrgID_xID != "")//有下级预算
                    {
                        var upsql2 = "update Rate_BudgetResolveL set FrozenAmount=FrozenAmount-" + PaidRemainAmount.ToString() + ",FrozenRemain=FrozenRemain+'" + PaidRemainAmount.ToString() + "' where id=" + _BudgetOrgID_xID;
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, upsql2);

                    }

                    //追减预算的备注
                    var sql888 = @"update RATE_BUDGETACCOUNTL set notes='合同终结返还剩余未付金额" + PaidRemainAmount.ToString() + @"元' where OPCATEGORY='申请' and doctype='合同审批' and docid=" + Csn.ID.ToString() + @" and budgetid=" + _BudgetID_xID + @" and ISCANCEL='N' and INVALID='N'";

                    // Active entries of type '申请' for this approval under doctype '合同审批' and this
                    // budget get a note with the released amount; the organisation ledger gets the
                    // same note only when an organisation line exists.
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql888);
                    if (_BudgetOrgID_xID != "")//有下级预算
                    {
                        var sql987 = @"update Rate_BudgetAccountOrgL set notes='合同终结返还剩余未付金额" + PaidRemainAmount.ToString() + @"元' where OPCATEGORY='申请' and doctype='合同审批' and docid=" + Csn.ID.ToString() + @" and budgetid=" + _BudgetID_xID + @" and ISCANCEL='N' and INVALID='N'";

                        this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql987);
                    }
                }
            }

            return true;
        }


        #endregion

        #region  采购申请作废
        /// <summary>
        /// 采购申请作废
        /// </summary>
        [PanPlugInFunctionAttr("采购申请作废", "采购管理")]
        public bool PurApplyCancel()
        {
            // Runs PurApplyCancelTrue inside ExecTx; errors are logged under PurApplyCancel and
            // rethrown with the prefix '错误：'.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx((args) =>
                {
                    return PurApplyCancelTrue();
                });
            }
            catch (Exception ex)
            {
                var msg = "错误：" + ex.Message;
                TextLogger.WriteLog("PurApplyCancel", msg);
                throw new Exception(msg);
            }

            return true;
        }

        /// <summary>
        /// Cancels the purchase application named by PurBillCode_xID on the current card. For
        /// one-time lines, the recorded budget adjustment between the line's budget and the year's
        /// pool budget is reversed first. The application's approval flow is then reset to its
        /// start node and the '作废单据预算返还2' executive is called. An optional IPurApplyCancelSvr can
        /// keep the old check lines and apply its own handling at the end.
        /// </summary>
        private bool PurApplyCancelTrue()
        {
            var dt = this.RunServerFunction.DBFunction.GetCardData(CardName, this.CurrentRecordID);
            var billid = dt.Rows[0]["PurBillCode_xID"].ToString();
            var sn = this.RunServerFunction.DBFunction.SelectEntity<PUR_BUYAPPLY>(
                     decimal.Parse(
             billid
                         ));
            #region  进行预算额度的返还
            // The pool account name starts as the first literal and switches to the second when
            // the project cost item has IsGovPurchase 'Y'; ProjectName_xID.Value throws if the
            // application has no project.
            var Finance = "资金池_非政采";//这个是默认的
            var sn25 = this.RunServerFunction.DBFunction.SelectEntity<D_FINANCECOSTSITEML>(
                     sn.ProjectName_xID.Value
                         );
            if (sn25.IsGovPurchase == "Y")
            {
                Finance = "资金池_政采";
            }

            // Finds the active R_Annual parameter line whose ValueName is the four-digit year of
            // the application's CreateDate; if no such line exists, the lookup throws.
            var dt_y = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, @"select a.id from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id and a.ValueName='" + sn.CreateDate.Value.ToString("yyyy") + @"' and b.ParameterCode ='R_Annual' and a.IsInvalid='N'").ToString());

            // The pool budget is resolved level by level: cost item, item line, finance account,
            // then the rate_budgetaccount row for that year. A missing level throws its own
            // message.
            var obj = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceCostsItem where FCostsItemN='资金池' and Annual_xID=" + dt_y.ToString());
            if (obj == null) throw new Exception("项目类别【资金池】不存在！");

            var itemL = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceCostsItemL where FCostsItemLN='资金池' and sheetpointer_xid=" + obj.ToString());
            if (itemL == null) throw new Exception("项目名称【资金池】不存在！");

            var itemAc = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceAccount where Name='" + Finance + "' and sheetpointer_xid=" + itemL.ToString());
            if (itemAc == null) throw new Exception("资金用途【" + Finance + "】不存在！");

            var obj2 = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from rate_budgetaccount where Annual_xID=" + dt_y.ToString() + " and FCostsItem_xID=" + obj.ToString() + " and FCostsItemL_xID=" + itemL.ToString() + " and FinanceAccount_xID=" + itemAc.ToString());
            if (obj2 == null) throw new Exception("预算【资金池】不存在！");

            var sqlbody = @"select * from Pur_BuyApplyL where sheetpointer_xid=" + billid;
            var dbody = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sqlbody).Tables[0];
            // Only lines flagged IsOneTime 'Y' are reversed; other lines are not touched in this
            // loop.
            for (int i = 0; i < dbody.Rows.Count; i++)
            {
                var subrow = dbody.Rows[i];
                var IsOneTime = subrow["IsOneTime"].ToString();
                var BudgetID = subrow["BudgetID"].ToString();
                var BudgetOrgID = subrow["BudgetOrgID"].ToString();
                if (IsOneTime == "Y")
                {
                    // The adjustment to reverse is found by the application's bill code, budget
                    // and organisation; the first row is used, and finding none throws.
                    var strr2 = @"select * from RATE_BUDGETCHANGEACCOUNT where billcode='" + sn.BillCode + @"' and budgetid=" + BudgetID + (BudgetOrgID != "" ? @" and budgetorgid=" + BudgetOrgID + @" " : @"") + @" ";
                    var dt2 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, strr2).Tables[0];
                    if (dt2.Rows.Count == 0) throw new Exception("采购作废出错：未查询到该一次性项目的预算调整记录！");

                    // sort is the recorded change with its sign flipped. Example: a recorded +5000
                    // gives -5000, which lowers the line budget's FrozenRemain, IsUsedRemain,
                    // AjustAmount and BudgetAmount by 5000, while the pool's go up by 5000 below.
                    var sort = -decimal.Parse(dt2.Rows[0]["changeAmount"].ToString());

                    var str3 = @"update rate_budgetaccount set FrozenRemain=FrozenRemain+" + sort.ToString() + @",IsUsedRemain=IsUsedRemain+" + sort.ToString() + @",AjustAmount=AjustAmount+" + sort.ToString() + @",BudgetAmount=BudgetAmount+" + sort.ToString() + @" where id=" + BudgetID;
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, str3);
                    // The organisation line mirrors the account change when the purchase line
                    // names one.
                    if (BudgetOrgID != "")
                    {
                        var str32 = @"update Rate_BudgetResolveL set FrozenRemain=FrozenRemain+" + sort.ToString() + @",IsUsedRemain=IsUsedRemain+" + sort.ToString() + @",AjustAmount=AjustAmount+" + sort.ToString() + @",BudgetAmount=BudgetAmount+" + sort.ToString() + @" where id=" + BudgetOrgID;
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, str32);
                    }


                    // The pool budget moves by the opposite amount, so the line change and the
                    // pool change add up to zero.
                    var str22q = @"update rate_budgetaccount set frozenRemain=frozenRemain-" + sort.ToString() + @",IsUsedRemain=IsUsedRemain-" + sort.ToString() + @",BudgetAmount=BudgetAmount-" + sort.ToString() + @",AjustAmount=AjustAmount-" + sort.ToString() + @" where id=" + obj2.ToString();
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, str22q);

                    //记录预算调整情况
                    var strw3 = new System.Collections.Specialized.NameValueCollection();
                    // Two change records with opposite signs are written under the cancel
                    // document's bill code: one for the line budget with its organisation, and one
                    // for the pool.
                    strw3.Add("BillCode", dt.Rows[0]["billcode"].ToString());
                    strw3.Add("BudgetID", BudgetID);
                    strw3.Add("BudgetOrgID", BudgetOrgID);//加上BudgetOrgID
                    strw3.Add("ChangeAmount", sort.ToString());
                    strw3.Add("ChangeTime", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    this.RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", strw3);

                    var strw4 = new System.Collections.Specialized.NameValueCollection();
                    strw4.Add("BillCode", dt.Rows[0]["billcode"].ToString());
                    strw4.Add("BudgetID", obj2.ToString());
                    strw4.Add("ChangeAmount", (-sort).ToString());
                    strw4.Add("ChangeTime", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    this.RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", strw4);
                }
            }
            #endregion

            #region

            // Start node of the '采购申请' workflow. Unlike the contract lookups, no organisation
            // filter is applied, so the subquery must return a single workflow for the equality to
            // hold.
            var id_start = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, @"select id from ad_node where nodetype='Start' and sheetpointer_xid=(select id from AD_WORKFLOW where doctypename='采购申请')").ToString();

            //采购申请单电子审批流的检查内容表更新
            var id_checkdoc = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, @"select id from ad_checkdoc where doctype='采购申请' and documentid=" + billid + @" and doctablename='Pur_BuyApply'").ToString();

            // GetObjectDef may supply a custom cancel service. When the service asks to keep the
            // old check info, the lines are deactivated with ISUSING 'N' instead of being deleted.
            var createAjustService = PanEnvironment.GetObjectDef("PurApplyCancelSvr") as IPurApplyCancelSvr;//采购申请订单自定义作废处理
            if (createAjustService != null && createAjustService.DoNotClearOldCheckInfo())
            {
                //修改以前的工作记录状态,保留过程记录
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update ad_checkinfo set ISUSING='N' where sheetpointer_xid=" + id_checkdoc);
            }
            else
            {
                //清空以前的工作记录
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete ad_checkinfo where sheetpointer_xid=" + id_checkdoc);
            }

            //更新当前节点到开始节点
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update ad_checkdoc set nextnode_xid=" + id_start + " where id=" + id_checkdoc);

            //单据预算扣减返填
            #region

            #region 预算返还
            var errmessage = "";
            object[] pararesult = new object[0];
            object[] para = new object[]
                        {
                            "采购申请",billid
                        };
            // The budget return executive runs after the flow has been reset; a false return
            // aborts the cancel with a fixed message that does not include errmessage.
            var ret = RunServerFunction.SystemFunction
                  .RunExecutive("作废单据预算返还2", ref para, ref pararesult, ref errmessage);
            if (!ret)
            {
                throw new Exception("处理功能作废单据预算支付返还执行失败");
            }
            #endregion

            // The custom hook runs last, receiving the check document ID, the cancel record ID and
            // the database function object.
            if (createAjustService != null)
            {
                createAjustService.customCheckInfo(Convert.ToDecimal(id_checkdoc), CurrentRecordID, this.RunServerFunction.DBFunction);
            }
            #endregion
            #endregion

            return true;
        }
        #endregion

        #region 合同编号生成
        /// <summary>
        /// 生成合同存档编号
        /// </summary>
        [PanPlugInFunctionAttr("合同存档编号", "合同管理")]
        public bool CreateHTBH()
        {
            // Runs CreateHTBHTrue inside ExecTx; errors are logged under CreateHTBH and rethrown
            // with the prefix '生成合同编号：'.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx((args) =>
                {
                    return CreateHTBHTrue();
                });
            }
            catch (Exception ex)
            {
                var msg = "生成合同编号：" + ex.Message;
                TextLogger.WriteLog("CreateHTBH", msg);
                throw new Exception(msg);
            }

            return true;
        }

        /// <summary>
        /// Assigns a contract code and an archive time to the current approval. The prefix is YCG
        /// plus the year when IsYcg is defined and set to 'Y'; otherwise it is the contract source
        /// code plus the year. The number comes from the shared AD_SEQUENCE counter for that
        /// prefix, and a code already carried by any approval stops the call before the update.
        /// </summary>
        private bool CreateHTBHTrue()
        {
            var dt = this.RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);
            string contarctCode = "";
            var isYCG = "N";
            // IsYcg is read only when the card structure defines C_ContractApproval.IsYcg, so
            // where it is not defined the source-based prefix is always used.
            var isYcgFeild = PanCardStructure.GetCardFieldByName("C_ContractApproval.IsYcg");
            if (isYcgFeild != null)
            {
                isYCG = dt.Rows[0]["isYCG"].ToString();
            }
            if (isYCG == "Y")
            {
                var prefix = "YCG" + DateTime.Now.ToString("yyyy");
                var currCount = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                 "select CURRENTNEXT from AD_SEQUENCE where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and prefix='" +
                 prefix + "'");
                // The first use of a prefix inserts a counter row with a client-side GUID key and
                // takes the number 1; the counter is advanced after that.
                if (currCount == null)
                {
                    var id = Guid.NewGuid().ToString().Replace("-", "");
                    var sql = "insert into AD_SEQUENCE values('" + id +
                              "','C_CONTRACTAPPROVAL_CONTRACTCODE','','****',1,1,1,'" + prefix + "','')";
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    currCount = 1;
                }
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,
                    "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and prefix='" +
                    prefix + "'");
                contarctCode = prefix + int.Parse(currCount.ToString()).ToString("0000");
            }
            else
            {
                var contractType = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select ctypecode from C_ContractType where id=" +
                                             dt.Rows[0]["ContractType_xID"].ToString()).ToString();
                // The source code comes from the approval's ContractSource_xID; a source that
                // cannot be found makes the lookup throw.
                var source = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                     "select code from C_ContractSourceCode where id=" + dt.Rows[0]["ContractSource_xID"].ToString())
                     .ToString();

                var prefix = source + DateTime.Now.ToString("yyyy");
                //获取当前单据的顺序号信息
                var currCount = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                    "select CURRENTNEXT from AD_SEQUENCE where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX='" +
                    prefix + "'");
                if (currCount == null)
                {
                    var id = Guid.NewGuid().ToString().Replace("-", "");
                    var sql = "insert into AD_SEQUENCE values('" + id +
                              "','C_CONTRACTAPPROVAL_CONTRACTCODE','','****',1,1,1,'" + prefix + "','')";
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    currCount = 1;
                }

                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,
                    "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and PREFIX='" + prefix + "'");
                contarctCode = prefix + int.Parse(currCount.ToString()).ToString("0000");
            }


            // The duplicate check runs after the counter increment statement, so the throw comes
            // after that update has been issued.
            var excodeCheck = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text,
                "select id from C_CONTRACTAPPROVAL where ContractCode='" + contarctCode + "'").Tables[0];
            if (excodeCheck.Rows.Count > 0)
                throw new Exception("合同编号已存在，请联系管理员处理！");


            // ArchiveTime is written as a 'yyyy-MM-dd HH:mm:ss' string literal; on Oracle the same
            // text is wrapped in to_date with the matching mask.
            var sql2 = @"update " + CardName + " set ContractCode='" + contarctCode + @"',ArchiveTime='" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + @"' where id=" + CurrentRecordID.ToString();
            if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                sql2 = @"update " + CardName + " set ContractCode='" + contarctCode + @"',ArchiveTime=to_date('" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + @"','yyyy-mm-dd HH24:MI:SS') where id=" + CurrentRecordID.ToString();

            this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql2);

            return true;
        }

        #endregion

        /// <summary>
        /// 复制附件到合同审批单
        /// </summary>
        private void CopyAttacherForContract(decimal attacherID, string nodeid, decimal htspID)
        {
            // Copies one attachment to a contract approval. It writes a new Attacher row with
            // CARDNAME C_ContractApproval, RECORDID htspID and NODE_XID nodeid, copies the stored
            // bytes when attachments are kept in a database, and copies the file and its converted
            // PDF on disk. The new ID comes from GetSequence and is reused for the byte row, so
            // attacherbyte.id matches Attacher.id.
            var newAttacherID = this.RunServerFunction.DBFunction.GetSequence("Attacher");
            var sql = string.Format(@"insert into Attacher (ID,CARDNAME,RECORDID,DOCNAME,DOCTYPE,DATEMARK,UPLOADUSERCODE_XID,DELETEABLE,DOWNLOADABLE,PREVIEWABLE,EVERYONEVISIBLE,DISCARD,DESCRIPTION,SYSTEMUPLOAD,FILTERVALUE,FILTERTYPE,NODE_XID,INVOICEID_XID) 
                            select 
                                {0},'C_ContractApproval',{1},DOCNAME,DOCTYPE,DATEMARK,UPLOADUSERCODE_XID,DELETEABLE,DOWNLOADABLE,PREVIEWABLE,EVERYONEVISIBLE,DISCARD,DESCRIPTION,SYSTEMUPLOAD,FILTERVALUE,FILTERTYPE,{2},INVOICEID_XID from Attacher 
                            where id={3}", newAttacherID, htspID, nodeid, attacherID);
            this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sql);

            //附件内容存储在数据库中时复制附件内容
            if (AppConfigUtil.appConfigXML.AttacheManager.AttacherByte)
            {
                var selectSql = string.Format("select * from attacherbyte where id={0}", attacherID);
                var insertSql = string.Format("insert into attacherbyte (ID,DOCTYPE,DOCNAME,DOCDATA,PDFDATA) select {0},DOCTYPE,DOCNAME,DOCDATA,PDFDATA from attacherbyte where id={1}", newAttacherID, attacherID);
                // The bytes live either in a separate database, reached through OracleHelper or
                // MSSQLHelper depending on DBType, or in the main database through DBFunction. The
                // insert runs once per selected row, so an attachment without a byte row gets
                // none.
                if (AppConfigUtil.appConfigXML.AttacheManager.AttacherByteInExtraDB)
                {
                    if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        var byteDT = OracleHelper.GetDataTable(selectSql);
                        for (int i = 0; i < byteDT.Rows.Count; i++)
                        {
                            OracleHelper.ExecuteNonQuery(insertSql);
                        }
                    }
                    else
                    {
                        var byteDT = MSSQLHelper.ExecuteGetDataSet(selectSql).Tables[0];
                        for (int i = 0; i < byteDT.Rows.Count; i++)
                        {
                            MSSQLHelper.ExecuteNonQuery(insertSql);
                        }
                    }
                }
                else
                {
                    var byteDT = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, selectSql).Tables[0];
                    for (int i = 0; i < byteDT.Rows.Count; i++)
                    {
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, insertSql);
                    }
                }
            }

            //复制附件文件
            var attacher = this.RunServerFunction.DBFunction.Select("Attacher", attacherID) as ATTACHER;
            var cardName = attacher.CardName;
            var dateMark = attacher.DateMark;
            var docName = attacher.DocName;
            var docType = attacher.DocType;
            // DateMark must have the form 'yyyy-MM-dd HH:mm:ss', or ParseExact throws; it becomes
            // a 14-digit stamp whose first six digits, year and month, name the folder.
            var timeMark = DateTime.ParseExact(dateMark, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
            var uploadsPath = PanEnvironment.UploadsPath;
            // When no uploads path is configured, the web application's physical path plus Uploads
            // is used, which requires HttpContext.Current.
            if (StringProecss.IsNullOrBlank(uploadsPath))
            {
                uploadsPath = Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, "Uploads");
            }
            // A stored file is named with the document name, an underscore and the 14-digit stamp,
            // under Uploads\<card>\<yyyyMM>; the target keeps the same name and stamp and changes
            // only the card folder.
            var sourceFile = uploadsPath + "\\" + cardName + "\\" + timeMark.Substring(0, 6) + "\\" + docName + "_" + timeMark;
            var targetFile = uploadsPath + "\\C_ContractApproval\\" + timeMark.Substring(0, 6) + "\\" + docName + "_" + timeMark;
            // A missing source file is skipped without error; otherwise the target folder is
            // created when needed and an existing target is overwritten.
            if (File.Exists(sourceFile))
            {
                if (!Directory.Exists(Path.GetDirectoryName(targetFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                }
                File.Copy(sourceFile, targetFile, true);
            }

            //非PDF附件同时复制转换后的PDF文件
            if (!docType.Equals(".PDF"))
            {
                // For non-PDF documents the converted copy is named after the document without its
                // extension plus .pdf and the same stamp; DocType is compared with '.PDF'
                // case-sensitively.
                var pdfName = Path.GetFileNameWithoutExtension(docName) + ".pdf";
                var sourcePdf = Path.Combine(Path.GetDirectoryName(sourceFile), pdfName + "_" + timeMark);
                var targetPdf = uploadsPath + "\\C_ContractApproval\\" + timeMark.Substring(0, 6) + "\\" + pdfName + "_" + timeMark;
                if (File.Exists(sourcePdf))
                {
                    if (!Directory.Exists(Path.GetDirectoryName(targetPdf)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetPdf));
                    }
                    File.Copy(sourcePdf, targetPdf, true);
                }
            }
        }
    }
}
