/*
 * Drives the budget freeze (apply) and spend (pay) bookkeeping for business documents through
 * server-side plugin functions. Each public entry runs a batch method inside
 * RunServerFunction.DBFunction.ExecTx and turns a false result into a thrown exception that
 * carries the collected error text. The batch methods read a document's Rate_DocBudgetApply or
 * Rate_DocBudgetPay rows. For each row a single-row method resolves carried-forward budgets, skips
 * rows that already have an active ledger, validates the amount, and writes a ledger row plus an
 * entry in the older Rate_BudgetAccountL/OrgL ledgers. It then adjusts the frozen and used columns
 * of the budget row, or of the department split and its parent budget. Cancel paths undo this
 * through the same helpers with the return flag set, and composite entries chain cancel, rewrite
 * and re-freeze steps in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using PanServerExternalFunction;
using AlveLix;
using System.Collections.Specialized;
using PanSchema.DomainObject;
using SelvaNo.Base;
using AlveLix.DBOperation;
using VelnoNor;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Core;
using Newtonsoft.Json.Linq;

namespace BranoLor
{
    /// <summary>
    /// Plugin class found through PanPluginClassAttr. Its methods marked PanPlugInFunctionAttr are
    /// the entry points, and the parameterless ones read the current document from the base members
    /// DocType, CurrentRecordID, CardName and CheckDocID.
    /// </summary>
    [PanPluginClassAttr]
    public class BudgetFunction2 : SyviVo
    {
        // 表名
        readonly string TB_BudgetAccount = "Rate_BudgetAccount";
        /// <summary>
        /// Physical table names passed to the generic Select, GetCardData, CreateSingle and update
        /// calls. Rate_DocBudgetApply holds requested amounts per document and budget.
        /// Rate_DocBudgetPay holds paid amounts that point back to an apply row. The two Account
        /// tables hold the ledger rows whose IsCancelled/IsInvalid flags decide whether an amount
        /// counts as currently frozen or paid.
        /// </summary>
        readonly string TB_BudgetResolveL = "Rate_BudgetResolveL";
        readonly string TB_DocBudgetApply = "Rate_DocBudgetApply";
        readonly string TB_DocBudgetPay = "Rate_DocBudgetPay";
        readonly string TB_DocBudgetApplyAccount = "Rate_DocBudgetApplyAccount";
        readonly string TB_DocBudgetPayAccount = "Rate_DocBudgetPayAccount";
        #region 预算处理逻辑
        #region 预算申请

        /// <summary> 风控版申请 预算前提交验证 验证申请金额</summary>
        [PanPlugInFunctionAttr("预算申请提交前2", "预算申请")]
        public bool BudgetValidApply()
        {
            // Runs the apply batch with onlyValidAmount set, so every row is checked against its
            // budget but no ledger or balance is written. The converted result is returned only
            // when all rows passed.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                bool ret = BudgetProcessBatch_DoApply(base.DocType, base.CurrentRecordID, out errMsg, true);
                if (!ret)
                {
                    // Throwing rather than returning false makes the failure leave ExecTx as an
                    // exception, so the caller sees the per-row messages joined by the batch as
                    // the exception text.
                    throw new Exception(errMsg);
                }
                return ret;
            });
            // ExecTx hands back the delegate's boolean as an object, which Convert.ToBoolean turns
            // back into the method's result.
            return Convert.ToBoolean(retureValue);
        }

        /// <summary> 风控版申请扣减 </summary>
        [PanPlugInFunctionAttr("预算申请扣减2", "预算申请")]
        public bool BudgetApply()
        {
            // Same batch as the validation entry but with onlyValidAmount false, so amounts are
            // validated and then frozen. ReadUncommitted lets the reads inside see rows other
            // transactions have written but not yet committed.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = BudgetProcessBatch_DoApply(base.DocType, base.CurrentRecordID, out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            }, IsolationLevel.ReadUncommitted);
            return Convert.ToBoolean(retureValue);
        }

        /// <summary>
        /// 申请扣减(无交易)
        /// </summary>
        /// <param name="docType">单据类型，需要mappings文件指定</param>
        /// <param name="docID">单据ID，需要传入带科室前缀的类型</param>
        /// <returns></returns>
        [PanPlugInFunctionAttr("预算申请扣减2_程序", "", PlugInFunctionType.SequenceFunction, new string[] { })]
        public bool BudgetApply2(string docType, string docID)
        {
            // Variant for calling from other server code, with the document type and ID passed in
            // rather than taken from the current card. docID must be a plain decimal string,
            // because decimal.Parse throws FormatException on anything else.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = BudgetProcessBatch_DoApply(docType, decimal.Parse(docID), out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            }, IsolationLevel.ReadUncommitted);
            return Convert.ToBoolean(retureValue);
        }
        /// <summary>
        /// 申请扣减(无交易)(客户端使用)
        /// </summary>
        /// <param name="docType">单据类型，需要mappings文件指定</param>
        /// <param name="docID">单据ID</param>
        /// <param name="func">获取，自定义的输入金额方法（返回预算Id【string】，金额Amount【decimal】）</param>
        /// <returns></returns>
        [PanPlugInFunctionAttr("预算申请扣减2_程序_自定义参数", "", PlugInFunctionType.SequenceFunction, new string[] { })]
        public bool BudgetApply2_SetAmount(string docType, string docID, Func<decimal, HybridDictionary> func)
        {
            // The callback replaces each row's stored ApplyAmount. BudgetProcessBatch_DoApply
            // calls it with the row's budget ID and expects a HybridDictionary with a decimal
            // under "amount" and a bool under "verify". A missing key or a value of another type
            // makes the casts there throw.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = BudgetProcessBatch_DoApply(docType, decimal.Parse(docID), out errMsg, false, func);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            }, IsolationLevel.ReadUncommitted);
            return Convert.ToBoolean(retureValue);
        }

        /// <summary> 风控版申请返还 </summary>
        [PanPlugInFunctionAttr("预算申请返还2","预算申请")]
        public bool InvalidApply()
        {
            // Returns every frozen amount of the current document with invalidAccount true. The
            // apply ledgers end up both cancelled and invalid, and the document's rows in the
            // older ledgers are voided as well.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = BudgetProcessBatch_DoApplyCancel(base.DocType, base.CurrentRecordID, true, out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            });
            return Convert.ToBoolean(retureValue);
        }

        /// <summary> 预算申请重冻结 </summary>
        [PanPlugInFunctionAttr("预算申请重冻结", "预算申请")]
        public bool BudgetRefreezingApply()
        {
            // Three steps run before any result is checked: undo the current freeze, validate the
            // amounts again, then freeze them. The order matters because the undo invalidates the
            // ledgers, and only then can the final freeze pass its existing-ledger check instead
            // of returning early without freezing.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                bool ret = true;
                var r1 = BudgetProcessBatch_DoApplyCancel(base.DocType, base.CurrentRecordID, true, out errMsg);
                var r2 = BudgetProcessBatch_DoApply(base.DocType, base.CurrentRecordID, out errMsg, true);
                // errMsg is overwritten by each of the three calls, so the thrown message is the
                // one left by the last call.
                var r3 = BudgetProcessBatch_DoApply(base.DocType, base.CurrentRecordID, out errMsg);
                if (!(r1 && r2 && r3))
                {
                    ret = false;
                    throw new Exception(errMsg);
                }
                return ret;
            });
            return Convert.ToBoolean(retureValue);
        }

        /// <summary>
        /// 申请返还(无交易)
        /// </summary>
        /// <param name="docType">单据类型，需要mappings文件指定</param>
        /// <param name="docID">单据ID，需要传入带科室前缀的类型</param>
        /// <returns></returns>
        [PanPlugInFunctionAttr("作废单据预算返还2", "", PlugInFunctionType.SequenceFunction, new string[] { })]
        public bool InvalidApply2(string docType, string docID)
        {
            // Program variant of the apply return. It uses the passed document type and ID, and
            // docID must parse as a decimal.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = BudgetProcessBatch_DoApplyCancel(docType, decimal.Parse(docID), true, out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                // errMsg is not always empty on success. When the document has no
                // Rate_DocBudgetApply rows, the batch still returns true while errMsg keeps the
                // not-found text from GetAllDocBudgetApplies, and that text is what Message
                // receives.
                base.Message = errMsg;
                return ret;
            });
            return Convert.ToBoolean(retureValue);
        }
        /// <summary>
        /// 申请返还(无交易)
        /// </summary>
        /// <param name="docType">单据类型，需要mappings文件指定</param>
        /// <param name="docID">单据ID</param>
        /// <param name="func">func获取，自定义的输入金额方法（返回预算Id【string】，金额Amount【decimal】）</param>
        /// <returns></returns>
        [PanPlugInFunctionAttr("作废单据预算返还2_自定义参数", "", PlugInFunctionType.SequenceFunction, new string[] { })]
        public bool InvalidApply2_SetAmount(string docType, string docID, Func<decimal, HybridDictionary> func)
        {
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                // Only the "amount" entry of the callback result is read on this path. It replaces
                // the stored ApplyAmount as the sum unfrozen for that budget row.
                var ret = BudgetProcessBatch_DoApplyCancel(docType, decimal.Parse(docID), true, out errMsg, func);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                base.Message = errMsg;
                return ret;
            });
            return Convert.ToBoolean(retureValue);
        }
        #endregion
        #region 预算支付

        /// <summary> 风控版支付提交验证 验证支付金额</summary>
        [PanPlugInFunctionAttr("预算申请支付提交验证2", "预算支付")]
        public bool BudgetValidPay()
        {
            // Validation-only pass over the pay rows, preceded by a validation of the document's
            // own apply rows if it has any. The value returned by ExecTx is discarded, so a
            // failure reaches the caller only as the thrown exception.
            RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                bool ret = BudgetProcessBatch_DoPay(base.DocType, base.CurrentRecordID, out errMsg, true);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            });
            // Reached only when nothing was thrown, which is why a constant true is enough.
            return true;
        }

        /// <summary> 提交的单据预算预验证功能 </summary>
        [PanPlugInFunctionAttr("未提交单据预算预验证", "预算管理")]
        public bool BudgetValidPayAll()
        {
            // Checks each pay row against the totals of every apply/pay pair on the same budget,
            // not only this document's amounts. Nothing is written, whatever the onlyValidAmount
            // flag.
            RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                bool ret = BudgetProcessBatch_DoPayAll(base.DocType, base.CurrentRecordID, out errMsg, true);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            });
            return true;
        }

        /// <summary> 风控版申请支付扣减 验证支付金额 正式扣减</summary>
        [PanPlugInFunctionAttr("预算申请支付扣减2", "预算支付")]
        public bool BudgetPay()
        {
            // Full pay processing. It freezes any apply rows the document itself carries, then
            // creates pay ledgers and moves amounts into the used columns. Once no apply row of
            // the paid document is left open, it also marks the contract or fund account as
            // finished.
            RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                bool ret = BudgetProcessBatch_DoPay(base.DocType, base.CurrentRecordID, out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            }, IsolationLevel.ReadUncommitted);
            return true;
        }

        public bool InvalidPay()
        {
            RunServerFunction.DBFunction.ExecTx((args) =>
            {
                return true;
            });

            return true;
        }

        /// <summary>
        /// 支付扣减(无交易)
        /// </summary>
        /// <param name="docType">单据类型，需要mappings文件指定</param>
        /// <param name="docID">单据ID，需要传入带科室前缀的类型</param>
        /// <returns></returns>
        [PanPlugInFunctionAttr("预算申请支付扣减2_程序", "", PlugInFunctionType.SequenceFunction, new string[] { })]
        public bool BudgetPay_Program(string docType, string docID)
        {
            // Program variant of the pay entry that takes the document type and a decimal-parsable
            // ID instead of the current card.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = BudgetProcessBatch_DoPay(docType, decimal.Parse(docID), out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            }, IsolationLevel.ReadUncommitted);
            return Convert.ToBoolean(retureValue);
        }

        /// <summary> 预算支付返还(无交易) </summary>
        /// <param name="docType">单据类型，需要mappings文件指定</param>
        /// <param name="docID">单据ID，需要传入带科室前缀的类型</param>
        [PanPlugInFunctionAttr("作废单据预算支付返还", "", PlugInFunctionType.SequenceFunction, new string[] { })]
        public bool InvalidPay2(string docType, string docID)
        {
            // Reverses every pay row of the given document with invalidAccount true. The paid
            // amounts go back into the remaining columns, and each apply row involved is reopened.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = BudgetProcessBatch_DoPayCancel(docType, decimal.Parse(docID), true, out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                // After a successful reversal errMsg holds the joined per-row text, which is empty
                // when every row succeeded.
                base.Message = errMsg;
                return ret;
            });
            return Convert.ToBoolean(retureValue);
        }
        #endregion
        #region 招标采购申请，采购申请重冻结
        /// <summary> 采购申请重冻结 </summary>
        [PanPlugInFunctionAttr("招标采购申请预算重冻结2", "预算管理")]
        public bool PurApplyAgainBudgetApply()
        {
            // Entry for rebuilding a purchase application's freeze from its current lines. See
            // PurApplyAgainBudgetApply_True for the steps.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = PurApplyAgainBudgetApply_True(base.DocType, base.CurrentRecordID, out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            }, IsolationLevel.ReadUncommitted);
            return Convert.ToBoolean(retureValue);
        }

        /// <summary> 合同审批预算重冻结 </summary>
        [PanPlugInFunctionAttr("合同审批预算重冻结2", "预算管理")]
        public bool ContractApprovalBudgetDo()
        {
            // Entry that moves frozen money from the purchase applications a contract approval
            // draws on to the contract itself.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = ContractApprovalBudgetDo_True(base.DocType, base.CurrentRecordID, out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            }, IsolationLevel.ReadUncommitted);
            return Convert.ToBoolean(retureValue);

        }

        /// <summary> 一次性预算项目资金回池 </summary>
        [PanPlugInFunctionAttr("一次性预算项目资金回池", "预算管理")]
        public bool PurApplyChangeBudget()
        {
            // Entry that sends the unused frozen balance of one-time purchase lines back to the
            // current year's fund-pool budget.
            var retureValue = RunServerFunction.DBFunction.ExecTx((args) =>
            {
                string errMsg = "";
                var ret = PurApplyChangeBudget_True(base.DocType, base.CurrentRecordID, out errMsg);
                if (!ret)
                {
                    throw new Exception(errMsg);
                }
                return ret;
            }, IsolationLevel.ReadUncommitted);
            return Convert.ToBoolean(retureValue);
        }
        /// <summary> 根据id获取C_ContractApproval </summary>
        private C_CONTRACTAPPROVAL GetCONTRACTAPPROVALById(decimal Id)
        {
            // Loads the contract approval through the generic Select and throws when it is
            // missing, so the callers below never receive null.
            var model = RunServerFunction.DBFunction.Select("C_CONTRACTAPPROVAL", Id);
            if (model == null)
            {
                throw new Exception("当前合同新立审批（C_CONTRACTAPPROVAL）单据的数据获取失败，请核实");
            }
            return (C_CONTRACTAPPROVAL)model;
        }
        /// <summary> 多源预算合同的提交前验证 </summary>
        [PanPlugInFunctionAttr("多源预算合同的提交前验证", "预算管理")]
        public bool ContractApprovalBudgetFrontCheck()
        {
            // 1、区分新立预算，与原执行预算
            var model = GetCONTRACTAPPROVALById(base.CurrentRecordID);
            // IsAddNewBudget decides the path. "Y" uses this class's own apply validation, "N"
            // runs the separately configured executive named below, and any other value, including
            // empty, throws. A null value makes Equals throw NullReferenceException before the
            // else branch is reached.
            if (model.IsAddNewBudget.Equals("Y"))
            {
                // 2、新立预算走原预算提交前验证
                return BudgetValidApply();
            }
            else if (model.IsAddNewBudget.Equals("N"))
            {
                try
                {
                    // 3、原执行预算走合同的提交前验证
                    object[] idList = new object[0];
                    string errMsg = "";
                    // RunExecutive runs the named processing function with the current card
                    // context. idList and errMsg come back by ref but are not read, so success is
                    // reported whenever no exception escapes.
                    RunServerFunction.SystemFunction.RunExecutive("合同审批重冻结前验证", base.CardName, base.CurrentRecordID, base.DocType, base.CheckDocID, ref idList, ref errMsg);
                    return true;
                }
                catch (Exception ex)
                {
                    // The inner message is wrapped with the executive's name so the user can tell
                    // which step failed.
                    throw new Exception("调用处理功能【合同审批重冻结前验证】时发生异常：" + ex.Message);
                }
            }
            else
            {
                throw new Exception("当前合同新立审批（C_CONTRACTAPPROVAL）单据的关联新预算（IsAddNewBudget）获取失败");
            }
        }
        /// <summary> 多源预算合同的预算冻结 </summary>
        [PanPlugInFunctionAttr("多源预算合同的预算冻结", "预算管理")]
        public bool ContractApprovalBudgetFrontFrozen()
        {
            var model = GetCONTRACTAPPROVALById(base.CurrentRecordID);
            // With "Y" the current card is frozen through BudgetApply. With "N" the method returns
            // true without touching any budget.
            if (model.IsAddNewBudget.Equals("Y"))
            {
                return BudgetApply();
            }
            else if (model.IsAddNewBudget.Equals("N"))
            {
                return true;
            }
            else
            {
                throw new Exception("当前合同新立审批（C_CONTRACTAPPROVAL）单据的关联新预算（IsAddNewBudget）获取失败");
            }
        }
        /// <summary> 多源预算合同的预算返还 </summary>
        [PanPlugInFunctionAttr("多源预算合同的预算返还", "预算管理")]
        public bool ContractApprovalBudgetFrontReturn()
        {
            var model = GetCONTRACTAPPROVALById(base.CurrentRecordID);
            // Mirror of the freeze entry. "Y" returns the freeze through InvalidApply, "N" does
            // nothing, and any other value throws.
            if (model.IsAddNewBudget.Equals("Y"))
            {
                return InvalidApply();
            }
            else if (model.IsAddNewBudget.Equals("N"))
            {
                return true;
            }
            else
            {
                throw new Exception("当前合同新立审批（C_CONTRACTAPPROVAL）单据的关联新预算（IsAddNewBudget）获取失败");
            }
        }

        private bool PurApplyAgainBudgetApply_True(string mainDocType, decimal mainDocID, out string errMsg)
        {
            errMsg = "";
            DataTable dt = RunServerFunction.DBFunction.GetCardData(CardName, mainDocID);
            // Reads the budget configuration for the document type through its menu-tree entry.
            // Single quotes in the type are doubled so the value stays inside its literal, and
            // only the first matching row is used.
            string sql = "select a.name,a.doctype,g.*,l.valuecode from c_budgetconfig g "
                        + "left join ad_menutree a on g.code_xid=a.id left join d_parameter_line l on g.category_xid = l.id "
                        + " where doctype = '" + mainDocType?.Replace("'", "''") + "'";

            var configDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            // A document type with no configuration counts as a setup error and throws, even in
            // methods that otherwise report failure through errMsg.
            if (configDt == null || configDt.Rows.Count == 0)
            {
                throw new Exception(DocType + "：未查询到该单据的预算处理定义配置信息！");
            }
            DataRow configDr = configDt.Rows[0];



            //发送岗位 如果预算配置为发送岗位进行预算处理，那么不进行处理
            object paramValue = null;

            var IsCtlBudgetPSM = configDr["IsCtlBudgetPSM"].ToString();

            // When IsCtlBudgetPSM is set, the expression in IsCtlBudgetPIM is evaluated for this
            // document. A true result means the document is exempt, and the whole re-freeze is
            // skipped with success.
            if (!string.IsNullOrEmpty(IsCtlBudgetPSM))
            {
                paramValue = configDr["IsCtlBudgetParam"].ToString();
                bool isCorrelationBudget = RunServerFunction.DBFunction.GetExpressionResult(configDr["IsCtlBudgetPIM"].ToString(), mainDocType, base.CardName, mainDocID.ToString(), "");
                if (isCorrelationBudget)
                {
                    return true;
                }
            }

            //处理重冻结   
            bool ret1 = BudgetProcessBatch_DoApplyCancel(mainDocType, mainDocID, true, out errMsg);
            // The return just above used invalidAccount true, so the old ledgers are voided and
            // the freeze at the end can create fresh ones. If the return fails, the method stops
            // before any apply row is rewritten.
            if (!ret1)
            {
                errMsg = errMsg + "采购申请重冻结出错：返还原预算时出错：" + errMsg;
                return false;
            }

            string isNeedBid = dt.Rows[0]["IsNeedBid"].ToString();
            string updateSql = "";
            DataTable listDt = RunServerFunction.DBFunction.GetCardData("Pur_BuyApplyL", "Pur_BuyApplyL.sheetpointer_xid=" + mainDocID.ToString() + "");
            for (int i = 0; i < listDt.Rows.Count; i++)
            {
                DataRow lineDr = listDt.Rows[i];
                // IsNeedBid "Y" takes the line's PaymentAmount, anything else its ApplyAmount. For
                // example, a line with ApplyAmount 5000 and PaymentAmount 4200 resets the apply
                // row to 4200 with bidding and to 5000 without, in both ApplyAmount and
                // PaidRemainAmount.
                string harequireamount = isNeedBid == "Y" ? lineDr["PaymentAmount"].ToString() : lineDr["ApplyAmount"].ToString();
                string budgetId = lineDr["BudgetID"].ToString();
                string budgetOrgID = lineDr["BudgetOrgID"].ToString();
                // Each statement targets the apply row for the same budget and purchase document.
                // The department condition is added only when the line has a BudgetOrgID, and the
                // statements are joined with semicolons and sent as one batch.
                updateSql += "update rate_docbudgetapply set applyamount=" + harequireamount + ",PaidRemainAmount=" + harequireamount + " where BudgetID_xID=" + budgetId + " and MainDocTableName='Pur_BuyApply' and MainDocID=" + mainDocID.ToString() + " " + (budgetOrgID != "" ? " and BudgetOrgID_xID=" + budgetOrgID + " " : "") + ";";
            }
            // With no purchase lines the batch stays empty and is not executed.
            if (updateSql != "")
            {
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
            }

            //预算申请冻结（非验证）
            bool ret2 = BudgetProcessBatch_DoApply(base.DocType, base.CurrentRecordID, out errMsg, false);
            // The freeze just above used the current card's DocType and CurrentRecordID rather
            // than the parameters. The only caller passes those same values.
            if (!ret2)
            {
                errMsg = errMsg + "采购申请重冻结出错：申请冻结预算时出错：" + errMsg;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the frozen remainder of every one-time purchase line out of its budget and into
        /// the current year's fund-pool budget. Each move is recorded as a pair of
        /// Rate_BudgetChangeAccount rows.
        /// </summary>
        private bool PurApplyChangeBudget_True(string mainDocType, decimal mainDocID, out string errMsg)
        {
            errMsg = "";

            var sql = "select a.name,a.doctype,g.*,l.valuecode from c_budgetconfig g "
                                    + "left join ad_menutree a on g.code_xid=a.id left join d_parameter_line l on g.category_xid = l.id "
                                    + " where doctype = '" + mainDocType?.Replace("'", "''") + "'";

            var configDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (configDt == null || configDt.Rows.Count == 0)
            {
                throw new Exception(DocType + "：未查询到该单据的预算处理定义配置信息！");
            }
            DataRow configDr = configDt.Rows[0];

            //发送岗位 如果预算配置为发送岗位进行预算处理，那么不进行处理
            object paramValue = null;
            var IsCtlBudgetPSM = configDr["IsCtlBudgetPSM"].ToString();
            if (!string.IsNullOrEmpty(IsCtlBudgetPSM))
            {
                var dt = RunServerFunction.DBFunction.GetCardData(CardName, mainDocID);
                paramValue = configDr["IsCtlBudgetParam"].ToString();
                bool isCorrelationBudget = RunServerFunction.DBFunction.GetExpressionResult(configDr["IsCtlBudgetPIM"].ToString(), mainDocType, base.CardName, mainDocID.ToString(), "");

                if (isCorrelationBudget)
                {
                    return true;
                }
            }
            // The purchase header supplies ProjectName_xID for choosing the pool and billcode for
            // the change records.
            DataTable mModel = RunServerFunction.DBFunction.GetCardData("Pur_BuyApply", mainDocID);
            //查项目类别是否政采，则用政采资金池
            string useName = "资金池_非政采";
            // The project's IsGovPurchase picks the fund-use name searched below. "Y" selects the
            // government-procurement pool account, anything else the non-procurement one.
            D_FINANCECOSTSITEML itemModel = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Select("D_FINANCECOSTSITEML", decimal.Parse(mModel.Rows[0]["ProjectName_xID"].ToString()));
            if (itemModel.IsGovPurchase == "Y")
            {
                useName = "资金池_政采";
            }
            DataTable listDt = RunServerFunction.DBFunction.GetCardData("Pur_BuyApplyL", "Pur_BuyApplyL.sheetpointer_xid=" + mainDocID.ToString() + "");
            for (int i = 0; i < listDt.Rows.Count; i++)
            {
                DataRow lineDr = listDt.Rows[i];
                string ifOneTime = lineDr["IsOneTime"].ToString();
                string payAmount = lineDr["PaymentAmount"].ToString();
                string budgetId = lineDr["BudgetID"].ToString();
                string budgetOrgID = lineDr["BudgetOrgID"].ToString();
                // Only lines with IsOneTime "Y" move money; all other lines leave their budgets
                // untouched.
                if (ifOneTime == "Y")
                {
                    // The amount moved is the budget's whole FrozenRemain at this moment, not a
                    // figure taken from the line. Concatenating with "" turns a null scalar into
                    // an empty string, which decimal.Parse rejects.
                    decimal Frozen = decimal.Parse(RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select FrozenRemain from rate_budgetaccount where id=" + budgetId) + "");
                    decimal returnAmount = Frozen;
                    // The same amount leaves FrozenRemain, IsUsedRemain, AjustAmount and
                    // BudgetAmount together. For example, a FrozenRemain of 3000 lowers all four
                    // by 3000 here, and the pool budget below gains 3000 in the same four columns.
                    string updateSql = "update rate_budgetaccount set FrozenRemain=FrozenRemain-" + returnAmount + ",IsUsedRemain=IsUsedRemain-" + returnAmount + ",AjustAmount=AjustAmount-" + returnAmount + ",BudgetAmount=BudgetAmount-" + returnAmount + " where id=" + budgetId;
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
                    if (budgetOrgID != "")
                    {
                        // The department split is reduced by the amount read from its parent
                        // budget, not by the split's own FrozenRemain.
                        updateSql = "update Rate_BudgetResolveL set FrozenRemain=FrozenRemain-" + returnAmount + ",IsUsedRemain=IsUsedRemain-" + returnAmount + ",AjustAmount=AjustAmount-" + returnAmount + ",BudgetAmount=BudgetAmount-" + returnAmount + " where id=" + budgetOrgID;
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
                    }
                    // Finds the current year's annual parameter line: ValueName equals the
                    // four-digit current year under parameter code R_Annual and must not be
                    // invalid. If no such line exists, decimal.Parse throws.
                    decimal Annual_xID = decimal.Parse(RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select a.id from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id and a.ValueName='" + System.DateTime.Now.ToString("yyyy") + "' and b.ParameterCode ='R_Annual' and a.IsInvalid='N'") + "");
                    // The pool budget is reached by walking cost item, cost item line and finance
                    // account, each named after the fund pool. Each missing level throws with its
                    // own message.
                    object FCostsItem_xID = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceCostsItem where FCostsItemN='资金池' and Annual_xID=" + Annual_xID);
                    if (FCostsItem_xID == null) throw new Exception("项目类别【资金池】不存在！");
                    object FCostsItemL_xID = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceCostsItemL where FCostsItemLN='资金池' and sheetpointer_xid=" + FCostsItem_xID);
                    if (FCostsItemL_xID == null) throw new Exception("项目名称【资金池】不存在！");
                    object FinanceAccount_xID = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceAccount where Name='" + useName + "' and sheetpointer_xid=" + FCostsItemL_xID);
                    if (FinanceAccount_xID == null) throw new Exception("资金用途【" + useName + "】不存在！");
                    // The target is the Rate_BudgetAccount row that combines that year with the
                    // three pool IDs found above.
                    object specialityId = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from rate_budgetaccount where Annual_xID=" + Annual_xID + " and FCostsItem_xID=" + FCostsItem_xID + " and FCostsItemL_xID=" + FCostsItemL_xID + " and FinanceAccount_xID=" + FinanceAccount_xID);
                    if (specialityId == null) throw new Exception("预算【资金池】不存在！");
                    sql = "update rate_budgetaccount set frozenRemain=frozenRemain+" + returnAmount + ",IsUsedRemain=IsUsedRemain+" + returnAmount + ",BudgetAmount=BudgetAmount+" + returnAmount + ",AjustAmount=AjustAmount+" + returnAmount + " where id=" + specialityId + ";";
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);

                    // The first change record gives the source budget and split the negative
                    // amount. The second gives the pool budget the positive amount, and both carry
                    // the purchase bill code and the current time.
                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("BillCode", mModel.Rows[0]["billcode"].ToString());
                    nvc.Add("BudgetID", budgetId);
                    nvc.Add("BudgetOrgID", budgetOrgID);
                    nvc.Add("ChangeAmount", (-returnAmount).ToString());
                    nvc.Add("ChangeTime", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", nvc);

                    NameValueCollection nvc2 = new NameValueCollection();
                    nvc2.Add("BillCode", mModel.Rows[0]["billcode"].ToString());
                    nvc2.Add("BudgetID", specialityId.ToString());
                    nvc2.Add("ChangeAmount", returnAmount.ToString());
                    nvc2.Add("ChangeTime", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", nvc2);
                }
            }
            return true;
        }

        /// <summary>
        /// For each purchase application the contract references, this returns the freeze, cuts the
        /// apply rows by the contract amounts, and freezes the smaller amounts again. The
        /// contract's own apply rows are frozen last.
        /// </summary>
        private bool ContractApprovalBudgetDo_True(string mainDocType, decimal mainDocID, out string errMsg)
        {
            errMsg = "";

            var sql = "select a.name,a.doctype,g.*,l.valuecode from c_budgetconfig g "
                                    + "left join ad_menutree a on g.code_xid=a.id left join d_parameter_line l on g.category_xid = l.id "
                                    + " where doctype = '" + mainDocType?.Replace("'", "''") + "'";

            var configDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (configDt == null || configDt.Rows.Count == 0)
            {
                throw new Exception(DocType + "：未查询到该单据的预算处理定义配置信息！");
            }
            DataRow configDr = configDt.Rows[0];

            //发送岗位 如果预算配置为发送岗位进行预算处理，那么不进行处理
            object paramValue = null;
            var IsCtlBudgetPSM = configDr["IsCtlBudgetPSM"].ToString();
            if (!string.IsNullOrEmpty(IsCtlBudgetPSM))
            {
                var dt = RunServerFunction.DBFunction.GetCardData(CardName, mainDocID);
                paramValue = configDr["IsCtlBudgetParam"].ToString();
                bool isCorrelationBudget = RunServerFunction.DBFunction.GetExpressionResult(configDr["IsCtlBudgetPIM"].ToString(), mainDocType, base.CardName, mainDocID.ToString(), "");

                if (isCorrelationBudget)
                {
                    return true;
                }
            }
            // XZ_HTCGSQMX rows link the contract to purchase applications. PurBillCode_xID on each
            // row is the purchase application's document ID.
            string sql1 = " select * from XZ_HTCGSQMX where sheetpointer_xid=" + mainDocID.ToString() + "";

            var tempDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
            for (int i = 0; i < tempDt.Rows.Count; i++)
            {
                var tempDr = tempDt.Rows[i];
                decimal docBudgetApplyID = decimal.Parse(tempDr["PurBillCode_xID"].ToString());

                //处理重冻结   
                bool ret1 = BudgetProcessBatch_DoApplyCancel("采购申请", docBudgetApplyID, true, out errMsg);
                // The purchase application is returned under the fixed purchase-application
                // document type, independent of the contract's type. Any failure ends the whole
                // method with false.
                if (!ret1) return false;

                string sql2 = " select * from XZ_HTCGSQMXBudget where sheetpointer_xid=" + tempDr["id"].ToString() + "";
                var line2Dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];

                for (int j = 0; j < line2Dt.Rows.Count; j++)
                {
                    var line2Dr = line2Dt.Rows[j];
                    decimal remainContractAmount = decimal.Parse(line2Dr["RemainContractAmount"].ToString());
                    decimal contractAmount = decimal.Parse(line2Dr["ContractAmount"].ToString());
                    decimal applyAmount = remainContractAmount - contractAmount;
                    string budgetId = line2Dr["BudgetID"].ToString();
                    string budgetOrgID = line2Dr["BudgetOrgID"].ToString();
                    // Each budget line lowers the purchase apply row by ContractAmount in both
                    // ApplyAmount and PaidRemainAmount. For example, a row of 10000 with a
                    // contract amount of 6000 is left at 4000, which the next freeze re-locks.
                    // Without a BudgetOrgID the condition becomes 1=1, so every split of that
                    // budget matches.
                    string updateSql = "update rate_docbudgetapply set applyamount=applyamount-" + contractAmount + ",PaidRemainAmount=PaidRemainAmount-" + contractAmount + " where MainDocID=" + docBudgetApplyID
                    + " and MainDocTableName='PUR_BUYAPPLY' and BudgetID_xID=" + budgetId + " and " + (budgetOrgID != "" ? "BudgetOrgID_xID=" + budgetOrgID : "1=1");
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
                }
                //预算申请冻结（非验证）
                bool ret2 = BudgetProcessBatch_DoApply("采购申请", docBudgetApplyID, out errMsg, false);
                // The purchase application is re-frozen at its reduced amounts with
                // onlyValidAmount false, so ledgers and balances are written before the next link
                // is handled.
                if (!ret2) return false;
            }

            // The contract's own apply rows are frozen only after every linked purchase
            // application has released its share.
            bool ret = BudgetProcessBatch_DoApply(base.DocType, base.CurrentRecordID, out errMsg, false);
            if (!ret)
            {
                return false;
            }

            return true;
        }

        #endregion
        #region 预算方法
        #region 申请、支付预算处理方法
        #region 批量处理预算方法(新的冻结台账为申请、支付台账)
        /// <summary>
        /// 批量处理单据关联的所有预算申请记录，以下方法为资金预算风控逻辑
        /// </summary>
        /// <param name="mainDocType">单据类型</param>
        /// <param name="mainDocID">单据ID</param>
        /// <param name="errMsg">返回错误信息</param>
        /// <returns></returns>
        private bool BudgetProcessBatch_DoApply(string mainDocType, decimal mainDocID, out string errMsg, bool onlyValidAmount = false, Func<decimal, HybridDictionary> func = null)
        {

            // Returns true when every apply row of the document was frozen, or only validated when
            // onlyValidAmount is set, or already had an active ledger. Otherwise it returns false
            // with per-row messages; a missing configuration throws instead.
            errMsg = "";

            var sql = "select a.name,a.doctype,g.*,l.valuecode from c_budgetconfig g "
                                    + "left join ad_menutree a on g.code_xid=a.id left join d_parameter_line l on g.category_xid = l.id "
                                    + " where doctype = '" + mainDocType?.Replace("'", "''") + "'";

            var configDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (configDt == null || configDt.Rows.Count == 0)
            {
                throw new Exception(DocType + "：未查询到该单据的预算处理定义配置信息！");
            }
            DataRow configDr = configDt.Rows[0];

            //发送岗位 如果预算配置为发送岗位进行预算处理，那么不进行处理
            var IsCtlBudgetPSM = configDr["IsCtlBudgetPSM"].ToString();
            // Same exemption test as in the other methods, except that the expression is evaluated
            // against the main table found from the document type rather than CardName. An unknown
            // document type fails here.
            if (!string.IsNullOrEmpty(IsCtlBudgetPSM))
            {
                var bTD = RunServerFunction.CardFunction.GetReceiptTypeByDocType(mainDocType);
                if (bTD == null)
                {
                    errMsg = "找不到单据类型:" + mainDocType;
                    return false;
                }
                string mainTableName = bTD.Sheet.GetMainPartSheet().Card.Name;

                var dt = RunServerFunction.DBFunction.GetCardData(mainTableName, mainDocID);
                var paramValue = configDr["IsCtlBudgetParam"].ToString();
                bool isCorrelationBudget = RunServerFunction.DBFunction.GetExpressionResult(configDr["IsCtlBudgetPIM"].ToString(), mainDocType, mainTableName, mainDocID.ToString(), "");

                if (isCorrelationBudget)
                {
                    return true;
                }
            }


            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "单据类型：" + mainDocType + ", 单据ID" + mainDocID.ToString() + ",操作：预算申请批量处理（BudgetProcessBatch_DoApply）");
            //读取单据所有的预算申请记录集
            List<RATE_DOCBUDGETAPPLY> applies = null;
            // GetAllDocBudgetApplies returns false and a null list when the document has no apply
            // rows.
            bool ret = GetAllDocBudgetApplies(mainDocType, mainDocID, out applies, out errMsg);
            if (!ret || applies == null || applies.Count <= 0)
            {
                var bTD = RunServerFunction.CardFunction.GetReceiptTypeByDocType(mainDocType);
                string mainTableName = bTD.Sheet.GetMainPartSheet().Card.Name;
                // A document that has only pay rows is not an error, because the freeze step has
                // nothing to do. With neither apply nor pay rows the call fails with the lookup's
                // message.
                if (IsHasDocBudgetPay(mainTableName, mainDocID))
                {
                    return true;
                }
                else
                {
                    errMsg = "读取单据关联预算记录失败:" + errMsg;
                    return false;
                }
            }
            string totalMsg = "";
            // A failing row does not stop the loop. Rows that pass are still frozen before the
            // method reports the failed ones.
            for (int i = 0; i < applies.Count; i++)
            {
                RATE_DOCBUDGETAPPLY apply = applies[i];
                decimal id = apply.ID;
                // Null IDs and amounts become zero. A zero budgetOrgID later selects the plain
                // budget row instead of a department split.
                decimal budgetID = apply.BudgetID_xID.HasValue ? apply.BudgetID_xID.Value : decimal.Zero;
                decimal budgetOrgID = apply.BudgetOrgID_xID.HasValue ? apply.BudgetOrgID_xID.Value : decimal.Zero;
                decimal applyAmount = apply.ApplyAmount.HasValue ? apply.ApplyAmount.Value : decimal.Zero;
                bool verifyAmount = true;
                // The callback overrides both the amount and whether it is checked. With verify
                // false, a row freezes even when the amount exceeds the remaining balance.
                if (func != null)
                {
                    var result = func(budgetID);
                    applyAmount = (decimal)result["amount"];
                    verifyAmount = (bool)result["verify"];
                }
                //单笔预算处理（验证，冻结预算）
                ret = BudgetProcessSingle_DoApply(id, budgetID, budgetOrgID, applyAmount, mainDocType, mainDocID, out errMsg, onlyValidAmount, verifyAmount);
                if (!ret)
                {

                    //报错信息，增加科目行信息
                    string sql2 = "select a.*,b.FCostsItemLN,c.name from rate_budgetaccount a,D_FinanceCostsItemL b,D_FinanceAccount c where a.FCostsItemL_xid = b.id and a.FinanceAccount_xid = c.id and a.id = " + budgetID;
                    // The label for a failed row is built from the budget code, the cost-item line
                    // name and the finance-account name. Rows[0] throws if the budget lacks either
                    // joined record.
                    DataTable dt2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                    DataRow dr2 = dt2.Rows[0];
                    // Messages are joined with <br/> for display, and rows are numbered from 1 in
                    // the order the lookup returned them.
                    totalMsg += "行号" + (i + 1) + ":第" + (i + 1) + "行预算【" + dr2["budgetcode"] + "-" + dr2["FCostsItemLN"] + "-" + dr2["name"] + "】: " + errMsg + "<br/>";
                }
            }
            errMsg = totalMsg;
            if (errMsg != "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 单笔预算处理（申请预算冻结）
        /// </summary>
        /// <param name="docBudgetApplyID">单据关联的预算申请记录ID</param>
        /// <param name="onlyValidAmount">只验证申请金额</param>
        /// <param name="verifyAmount">是否验证申请金额</param>
        /// <returns></returns>
        private bool BudgetProcessSingle_DoApply(decimal docBudgetApplyID, decimal budgetID, decimal budgetOrgID, decimal applyAmount, string doctype, decimal docid, out string errMsg, bool onlyValidAmount = false, bool verifyAmount = true)
        {
            errMsg = "";
            // A budget with the YSJZ002 forward type has its freeze moved to ToBudgetID. A
            // department split moves to its own ToBudgetOrgID only if the split carries that
            // forward type too. An unknown budget ID yields null here, and indexing it throws.
            DataRow budgetDr = GetBudgetInfoBackDr(budgetID);
            if (budgetDr["ForwardType"].ToString() == "YSJZ002")  //使用结转至的预算
            {
                budgetID = decimal.Parse(budgetDr["ToBudgetID"].ToString());
                if (budgetOrgID > decimal.Zero)
                {
                    var BudgetOrgDr = GetBudgetOrgInfoBackDr(budgetOrgID);
                    if (BudgetOrgDr["ForwardType"].ToString() == "YSJZ002")
                    {
                        budgetOrgID = decimal.Parse(BudgetOrgDr["ToBudgetOrgID"].ToString());
                    }
                }
            }

            // An active ledger (neither cancelled nor invalid) means the row is already frozen, so
            // the call succeeds without freezing twice. The check also voids active ledgers whose
            // apply row names a different budget than the one resolved above, which releases a
            // freeze made before a carry-forward.
            bool isExitsApplyAccount = CheckApplyAccountIsExits(docBudgetApplyID, "IsCancelled='N' and IsInvalid='N'", budgetID, budgetOrgID);
            if (isExitsApplyAccount)
            {
                return true;
            }

            //验证申请金额
            bool ret = CheckApplyAmountIsValid(budgetID, budgetOrgID, applyAmount, out errMsg);
            // The amount is always checked, but with verifyAmount false the outcome is ignored.
            // With onlyValidAmount the method stops right after the check, so validation runs
            // never write anything.
            if (!verifyAmount) ret = true;
            if (onlyValidAmount)
            {
                return ret;
            }
            if (!ret)
            {
                errMsg = "验证申请金额失败:" + errMsg;
                return false;
            }

            //创建申请台账
            RATE_DOCBUDGETAPPLYACCOUNT applyAccount = null;
            // The ledger row is created before the balances change, so a later run finds it and
            // skips the row.
            ret = CreateApplyAccount(docBudgetApplyID, false, out applyAccount);
            if (!ret)
            {
                errMsg = "创建申请台账失败:" + errMsg;
                return false;
            }

            // Also records the freeze in the older per-budget ledger, and in the department ledger
            // when a split is used, with notes saying it was re-inserted after freezing. The
            // balances are then raised through UpdateBudgetFrozenAmount with isReturn false.
            bool retOldAccount = InsertAccount("Rate_BudgetAccountL", docid.ToString(), doctype, applyAmount, "申请", "", "", "0", budgetID.ToString(), "冻结后重新插入申请台账");
            if (budgetOrgID > decimal.Zero)
                retOldAccount = InsertAccount("Rate_BudgetAccountOrgL", docid.ToString(), doctype, applyAmount, "申请", "", "", "0", budgetOrgID.ToString(), "冻结后重新插入申请台账");
            if (!retOldAccount)
            {
                errMsg = "创建旧申请台账失败:" + errMsg;
                return false;
            }

            //修改预算的冻结金额
            ret = UpdateBudgetFrozenAmount(budgetID, budgetOrgID, applyAmount, doctype, docid, false, out errMsg);
            if (!ret)
            {
                errMsg = "修改预算已申请金额失败:" + errMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 批量处理单据关联的所有支付记录
        /// </summary>
        /// <param name="mainDocType"></param>
        /// <param name="mainDocID"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool BudgetProcessBatch_DoApplyCancel(string mainDocType, decimal mainDocID, bool invalidAccount, out string errMsg, Func<decimal, HybridDictionary> func = null)
        {
            // Having nothing to return counts as success. With no apply rows the method returns
            // true whether or not pay rows exist.
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "单据类型：" + mainDocType + ", 单据ID" + mainDocID.ToString() + ",操作：预算申请批量返还（BudgetProcessBatch_DoApplyCancel）");
            errMsg = "";
            List<RATE_DOCBUDGETAPPLY> applies = null;
            bool ret = GetAllDocBudgetApplies(mainDocType, mainDocID, out applies, out errMsg);
            if (!ret || applies == null || applies.Count <= 0)
            {
                var bTD = RunServerFunction.CardFunction.GetReceiptTypeByDocType(mainDocType);
                string mainTableName = bTD.Sheet.GetMainPartSheet().Card.Name;
                if (IsHasDocBudgetPay(mainTableName, mainDocID))
                {
                    return true;
                }
                return true;
            }
            string totalMsg = "";
            for (int i = 0; i < applies.Count; i++)
            {
                RATE_DOCBUDGETAPPLY apply = applies[i];
                decimal id = apply.ID;
                // Extend.GetValue turns the nullable columns into plain decimals for the
                // single-row call.
                decimal budgetID = Extend.GetValue(apply.BudgetID_xID);
                decimal budgetOrgID = Extend.GetValue(apply.BudgetOrgID_xID);
                decimal applyAmount = Extend.GetValue(apply.ApplyAmount);
                // With a callback, only its "amount" entry is used, replacing the stored
                // ApplyAmount as the sum handed back.
                if (func != null) applyAmount = (decimal)func(budgetID)["amount"];

                // Unlike the freeze batch, the loop returns false at the first failing row, and
                // errMsg carries that row's own message. Rows after it are not processed.
                ret = BudgetProcessSingle_DoApplyCancel(id, budgetID, budgetOrgID, applyAmount, mainDocType, mainDocID, out errMsg, invalidAccount);
                if (!ret)
                {

                    //报错信息，增加科目行信息
                    string sql = "select a.*,b.FCostsItemLN,c.name from rate_budgetaccount a,D_FinanceCostsItemL b,D_FinanceAccount c where a.FCostsItemL_xid = b.id and a.FinanceAccount_xid = c.id and a.id = " + budgetID;
                    DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    DataRow dr = dt.Rows[0];
                    totalMsg += "行号" + (i + 1) + ":第" + (i + 1) + "行预算【" + dr["budgetcode"] + "-" + dr["FCostsItemLN"] + "-" + dr["name"] + "】: " + errMsg + "<br/>";
                    return false;

                }
            }
            errMsg = totalMsg;
            if (errMsg != "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 批量处理单据关联的所有支付记录
        /// </summary>
        /// <param name="mainDocType"></param>
        /// <param name="mainDocID"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool BudgetProcessBatch_DoPayCancel(string mainDocType, decimal mainDocID, bool invalidAccount, out string errMsg)
        {
            // Reverses each pay row and attempts every row, collecting failures. Only when all
            // rows succeed are the document-level paid flags reset.
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "单据类型：" + mainDocType + ", 单据ID" + mainDocID.ToString() + ",操作：预算申请批量返还（BudgetProcessBatch_DoPayCancel）");

            errMsg = "";
            List<Rate_ApplyPayBudget> applyPay = null;
            bool ret = GetAllDocBudgetPayApplies(mainDocType, mainDocID, out applyPay, out errMsg);
            // Unlike the apply batches, a document without pay rows is an error here.
            if (!ret || applyPay == null)
            {
                errMsg = "读取单据关联预算记录失败:" + errMsg;
                return false;
            }
            string totalMsg = "";
            for (int i = 0; i < applyPay.Count; i++)
            {
                ret = BudgetProcessSingle_DoPayCancel(mainDocType, mainDocID, applyPay[i], out errMsg, invalidAccount);
                if (!ret)
                {
                    //报错信息，增加科目行信息
                    string sql = "select a.*,b.FCostsItemLN,c.name from rate_budgetaccount a,D_FinanceCostsItemL b,D_FinanceAccount c where a.FCostsItemL_xid = b.id and a.FinanceAccount_xid = c.id and a.id = " + applyPay[i].DocBudgetApply.BudgetID_xID.ToString();
                    DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    DataRow dr = dt.Rows[0];
                    totalMsg += "行号" + (i + 1) + ":第" + (i + 1) + "行预算【" + dr["budgetcode"] + "-" + dr["FCostsItemLN"] + "-" + dr["name"] + "】: " + errMsg + "<br/>";
                }

            }
            errMsg = totalMsg;
            if (errMsg != "")
            {
                return false;
            }

            //预算支付返还，单据是否继续支付改为false
            string mainDocTableName = applyPay[0].DocBudgetApply.MainDocTableName;
            // The first pair's apply row decides which main document is reopened. For contracts,
            // C_ContractAccount.IsEnd goes back to "N". For other documents, the Rate_FundAccount
            // row whose BudgetCode equals the document's BillCode gets IsPaid "N".
            decimal mainDocId = Extend.GetValue(applyPay[0].DocBudgetApply.MainDocID);
            if (mainDocTableName == "C_ContractApproval")
            {
                string updateSql_1 = "update C_ContractAccount set IsEnd='N' where billcode_XID=" + mainDocId + " ";
                AlveLix.LogHelper.TextLogger.WriteLog("Budget", "合同单据ID" + mainDocId.ToString() + ",操作：单据全部支付返还，更改C_ContractAccount IsEnd='N'");
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql_1);
            }
            else
            {
                DataTable mainDt = RunServerFunction.DBFunction.GetCardData(mainDocTableName, mainDocId);
                string BillCode_1 = mainDt.Rows[0]["BillCode"].ToString();
                string updateSql_1 = "update Rate_FundAccount set IsPaid='N' where DocID=" + mainDocId.ToString() + " and BudgetCode='" + BillCode_1 + "'";
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql_1);
                AlveLix.LogHelper.TextLogger.WriteLog("Budget", "普通单据ID" + mainDocId.ToString() + ",操作：单据全部支付返还，更改Rate_FundAccount IsPaid='N'");
            }
            return true;
        }



        /// <summary>
        /// 单笔预算处理（申请预算冻结返还）
        /// </summary>
        /// <param name="apply"></param>
        /// <param name="isReturn"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool BudgetProcessSingle_DoApplyCancel(decimal docBudgetApplyID, decimal budgetID, decimal budgetOrgID, decimal applyAmount, string doctype, decimal docid, out string errMsg, bool invalidAccount = false)
        {
            errMsg = "";
            bool ret = false;
            RATE_DOCBUDGETAPPLYACCOUNT applyAccount = null;
            // Uses the newest ledger for the apply row, whatever its state. With no ledger there
            // was no freeze, so there is nothing to return.
            ret = CheckApplyAccountIsExits(docBudgetApplyID, out applyAccount);
            if (!ret || applyAccount == null)
            {
                return true;
            }
            // A ledger that is both cancelled and invalid counts as already returned. One that is
            // only cancelled (IsInvalid "N", as CancelApplyAccount leaves it) is not skipped.
            if (applyAccount.IsCancelled == "Y" && applyAccount.IsInvalid == "Y")
            {
                return true;
            }
            // invalidAccount true marks the ledger cancelled and invalid and voids the document's
            // active rows in the older ledgers. With false the ledger is only cancelled.
            if (invalidAccount)
            {
                //取消冻结申请台账
                ret = InvalidApplyAccount(applyAccount.ID, out errMsg, "");
                ret = InvalidOldAccount(doctype, docid, "Rate_BudgetAccountL", out errMsg);
                if (budgetOrgID > decimal.Zero)
                    ret = InvalidOldAccount(doctype, docid, "Rate_BudgetAccountOrgL", out errMsg);

            }
            else
            {
                //取消冻结申请台账
                ret = CancelApplyAccount(applyAccount.ID, out errMsg, "");
            }
            if (!ret)
            {
                errMsg = "修改预算申请台账失败:" + errMsg;
                return false;
            }

            // The carry-forward target is resolved the same way as in the freeze, so the amount
            // goes back to the budget the freeze was placed on. UpdateBudgetFrozenAmount then runs
            // with isReturn true, lowering FrozenAmount and raising FrozenRemain by applyAmount.
            DataRow budgetDr = GetBudgetInfoBackDr(budgetID);

            if (budgetDr["ForwardType"].ToString() == "YSJZ002")  //获取结转至的数据，然后处理返还前台账，预算信息表前预算  处理返还金额
            {
                budgetID = decimal.Parse(budgetDr["ToBudgetID"].ToString());
                if (budgetOrgID > decimal.Zero)
                {
                    var BudgetOrgDr = GetBudgetOrgInfoBackDr(budgetOrgID);
                    if (BudgetOrgDr["ForwardType"].ToString() == "YSJZ002")
                    {
                        budgetOrgID = decimal.Parse(BudgetOrgDr["ToBudgetOrgID"].ToString());
                    }
                }

            }

            //修改预算的冻结金额
            ret = UpdateBudgetFrozenAmount(budgetID, budgetOrgID, applyAmount, doctype, docid, true, out errMsg);
            if (!ret)
            {
                errMsg = "修改预算冻结金额失败:" + errMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 单笔预算处理（支付预算）
        /// </summary>
        /// <param name="payapply"></param>
        /// <param name="isReturn"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool BudgetProcessSingle_DoPayCancel(string doctype, decimal docid, Rate_ApplyPayBudget payapply, out string errMsg, bool invalidAccount = false)
        {
            errMsg = "";
            bool ret = false;
            // The pay row and its apply row arrive as a pair from GetAllDocBudgetPayApplies.
            RATE_DOCBUDGETPAY pay = payapply.DocBudgetPay;
            RATE_DOCBUDGETAPPLY apply = payapply.DocBudgetApply;

            RATE_DOCBUDGETPAYACCOUNT payAccount = null;

            // A pay row without any ledger was never paid. Unlike the apply return, this counts as
            // an error.
            ret = CheckPayAccountIsExits(pay.ID, out payAccount);
            if (!ret || payAccount == null)
            {
                errMsg = "支付台账不存在 ID:" + pay.ID.ToString();
                return false;
            }
            // With invalidAccount false the ledger is left as it is, and ret keeps the true from
            // the existence check. The reversal that follows uses isReturn true against the apply
            // row's own budget and split, not a carried-forward target.
            if (invalidAccount)
            {
                //取消冻结支付台账
                ret = InvalidPayAccount(payAccount.ID, out errMsg);
            }
            if (!ret)
            {
                errMsg = "修改预算支付台账失败:" + errMsg;
                return false;
            }
            //修改预算的已支付金额
            ret = UpdateBudgetIsUsedAmount(
                Extend.GetValue(apply.BudgetID_xID),
                Extend.GetValue(apply.BudgetOrgID_xID),
                Extend.GetValue(pay.PayAmount),
                false,
                apply,
                pay,
                true,
                out errMsg);
            if (!ret)
            {
                errMsg = "修改预算支付金额失败:" + errMsg;
                return false;
            }
            return true;
        }

        #endregion
        #region 批量处理预算方法（原冻结台账为旧版结转用）
        /// <summary>
        /// 申请预算管理统一处理方法
        /// </summary>
        /// <param name="mainDocType">单据类型</param>
        /// <param name="mainDocID">单据ID</param>
        /// <param name="errMsg">返回错误信息</param>
        /// <returns></returns>
        private bool BudgetProcessBatch_DoPay(string mainDocType, decimal mainDocID, out string errMsg, bool onlyValidAmount = false)
        {
            // Pays every Rate_DocBudgetPay row of the document. With onlyValidAmount the whole
            // pass is only a check.
            errMsg = "";

            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "单据类型：" + mainDocType + ", 单据ID" + mainDocID.ToString() + ",操作：BudgetProcessBatch_DoPay");

            var sql = "select a.name,a.doctype,g.*,l.valuecode from c_budgetconfig g "
                                    + "left join ad_menutree a on g.code_xid=a.id left join d_parameter_line l on g.category_xid = l.id "
                                    + " where doctype = '" + mainDocType?.Replace("'", "''") + "'";

            var configDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (configDt == null || configDt.Rows.Count == 0)
            {
                throw new Exception(DocType + "：未查询到该单据的预算处理定义配置信息！");
            }
            DataRow configDr = configDt.Rows[0];

            //发送岗位 如果预算配置为发送岗位进行预算处理，那么不进行处理
            var IsCtlBudgetPSM = configDr["IsCtlBudgetPSM"].ToString();
            if (!string.IsNullOrEmpty(IsCtlBudgetPSM))
            {
                var bTD = RunServerFunction.CardFunction.GetReceiptTypeByDocType(mainDocType);
                if (bTD == null)
                {
                    errMsg = "找不到单据类型:" + mainDocType;
                    return false;
                }
                string mainTableName = bTD.Sheet.GetMainPartSheet().Card.Name;

                bool isCorrelationBudget = RunServerFunction.DBFunction.GetExpressionResult(configDr["IsCtlBudgetPIM"].ToString(), mainDocType, mainTableName, mainDocID.ToString(), "");
                if (isCorrelationBudget)
                {
                    return true;
                }
            }
            // A document that also carries its own apply rows under CardName is frozen (or
            // validated) first, so those amounts are locked before they are paid.
            if (RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from RATE_DOCBUDGETapply where MAINDOCID=" + mainDocID.ToString() + " and MAINDOCTABLENAME='" + CardName + "'").Tables[0].Rows.Count > 0)
            {
                if (!BudgetProcessBatch_DoApply(mainDocType, mainDocID, out errMsg, onlyValidAmount)) return false;
            }


            //读取单据所有的预算支付记录集
            List<Rate_ApplyPayBudget> applyPayBudgetList = null;
            bool ret = GetAllDocBudgetPayApplies(mainDocType, mainDocID, out applyPayBudgetList, out errMsg);
            if (!ret || applyPayBudgetList == null)
            {
                errMsg = "读取单据关联预算记录失败:" + errMsg;
                return false;
            }
            string totalMsg = "";
            // Each pay row is handled even after an earlier one fails, and the messages are
            // collected.
            for (int i = 0; i < applyPayBudgetList.Count; i++)
            {
                RATE_DOCBUDGETPAY pay = applyPayBudgetList[i].DocBudgetPay;
                RATE_DOCBUDGETAPPLY apply = applyPayBudgetList[i].DocBudgetApply;
                decimal id = pay.ID;
                decimal budgetID = Extend.GetValue(apply.BudgetID_xID);
                decimal budgetOrgID = Extend.GetValue(apply.BudgetOrgID_xID);
                decimal payAmount = Extend.GetValue(pay.PayAmount);
                // IsPayAll "Y" marks the pay as closing its apply row, which releases any unpaid
                // frozen remainder.
                bool isPayAll = pay.IsPayAll == "Y" ? true : false;
                //单笔预算处理（验证，支付预算）
                ret = BudgetProcessSingle_DoPay(mainDocType, id, budgetID, budgetOrgID, payAmount, isPayAll, apply, pay, out errMsg, onlyValidAmount);
                if (!ret)
                {
                    //报错信息，增加科目行信息
                    string sql2 = "select a.*,b.FCostsItemLN,c.name from rate_budgetaccount a,D_FinanceCostsItemL b,D_FinanceAccount c where a.FCostsItemL_xid = b.id and a.FinanceAccount_xid = c.id and a.id = " + budgetID;
                    DataTable dt2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                    DataRow dr2 = dt2.Rows[0];
                    totalMsg += "行号" + (i + 1) + ":第" + (i + 1) + "行预算【" + dr2["budgetcode"] + "-" + dr2["FCostsItemLN"] + "-" + dr2["name"] + "】: " + errMsg + "<br/>";
                }

            }
            errMsg = totalMsg;
            if (errMsg != "")
            {
                return false;
            }
            // The closing step runs only on real payments.
            if (!onlyValidAmount)
            {
                //预算支付，单据是否继续支付改为true
                string mainDocTableName = applyPayBudgetList[0].DocBudgetApply.MainDocTableName;
                // The main document of the first pair is closed only when none of its apply rows
                // are left with IsPaidAll "N".
                decimal mainDocId = Extend.GetValue(applyPayBudgetList[0].DocBudgetApply.MainDocID);
                var sql1 = "select * from  Rate_DocBudgetApply  where MainDocID=" + mainDocId.ToString()
                        + " and MainDocTableName='" + mainDocTableName + "' and IsPaidAll='N'";
                var dt1 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1);
                if (dt1.Tables[0].Rows.Count == 0)
                {
                    if (mainDocTableName == "C_ContractApproval")
                    {
                        DataRow mainDataRow = RunServerFunction.DBFunction.GetCardData(applyPayBudgetList[0].DocBudgetPay.PayMainDocTableName, Extend.GetValue(applyPayBudgetList[0].DocBudgetPay.PayMainDocID)).Rows[0];
                        // Contracts with IsRationPay "Y", read from the pay document, are never
                        // closed here.
                        string IsRationPay = mainDataRow["IsRationPay"].ToString();
                        if (IsRationPay != "Y")
                        {
                            // Under two specific system names, the contract closes only when a
                            // contract-settlement pay row of this pay document is marked pay-all.
                            // Under any other name it closes as soon as all apply rows are paid.
                            if (AlveLix.PanEnvironment.SystemName.Equals("velrilia") 
                                || AlveLix.PanEnvironment.SystemName.Equals("cyderix"))
                            {
                                //存在已全部支付的合同结算付款时，合同才结束
                                var dr = Convert.ToInt32(RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                                    $"select count(0) from Rate_DocBudgetPay where paymaindocid={mainDocID} and paymaindoctablename='C_ContractSettleApply' and ispayall = 'Y'"));
                                if (dr > 0)
                                {
                                    string updateSql = "update C_ContractAccount set IsEnd='Y' where billcode_XID=" + mainDocId + " ";
                                    AlveLix.LogHelper.TextLogger.WriteLog("Budget", "合同单据ID" + mainDocId.ToString() + ",操作：单据全部的申请已支付完毕，更改C_ContractAccount IsEnd='Y'");
                                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
                                }
                            }
                            else
                            {
                                string updateSql = "update C_ContractAccount set IsEnd='Y' where billcode_XID=" + mainDocId + " ";
                                AlveLix.LogHelper.TextLogger.WriteLog("Budget", "合同单据ID" + mainDocId.ToString() + ",操作：单据全部的申请已支付完毕，更改C_ContractAccount IsEnd='Y'");
                                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
                            }
                        }
                    }
                    else
                    {
                        // For other documents, the fund account row matched by DocID and by
                        // BudgetCode equal to the BillCode is marked paid.
                        DataTable mainDt = RunServerFunction.DBFunction.GetCardData(mainDocTableName, mainDocId);
                        string BillCode = mainDt.Rows[0]["BillCode"].ToString();
                        string updateSql = "update Rate_FundAccount set IsPaid='Y' where DocID=" + mainDocId.ToString() + " and BudgetCode='" + BillCode + "'";
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
                        AlveLix.LogHelper.TextLogger.WriteLog("Budget", "普通单据ID" + mainDocId.ToString() + ",操作：单据全部的申请已支付完毕，更改Rate_FundAccount IsPaid='Y'");
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// 批量处理预算支付
        /// </summary>
        /// <param name="mainDocType"></param>
        /// <param name="mainDocID"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool BudgetProcessBatch_DoPayAll(string mainDocType, decimal mainDocID, out string errMsg, bool onlyValidAmount = false)
        {
            // Validation pass over totals. The document's own apply rows are frozen or validated
            // first. Then each pay row is checked with CheckPayAmountIsValidAll against the sums
            // of all pairs on the same budget, and messages are collected for every failing row.
            if (RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,
                "select * from RATE_DOCBUDGETapply where MAINDOCID=" + mainDocID.ToString() + " and MAINDOCTABLENAME='" + CardName + "'")
                .Tables[0].Rows.Count > 0)
            {
                if (!BudgetProcessBatch_DoApply(mainDocType, mainDocID, out errMsg, onlyValidAmount)) return false;
            }
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "单据类型：" + mainDocType + ", 单据ID" + mainDocID.ToString() + ",操作：BudgetProcessBatch_DoPay");
            //主要功能是验证每条预算支付行单据号是否超过
            errMsg = "";
            //读取单据所有的预算支付记录集
            List<Rate_ApplyPayBudget> applyPayBudgetList = null;
            bool ret = GetAllDocBudgetPayApplies(mainDocType, mainDocID, out applyPayBudgetList, out errMsg);
            if (!ret || applyPayBudgetList == null)
            {
                errMsg = "读取单据关联预算记录失败:" + errMsg;
                return false;
            }

            string totalMsg = "";
            for (int i = 0; i < applyPayBudgetList.Count; i++)
            {
                RATE_DOCBUDGETPAY pay = applyPayBudgetList[i].DocBudgetPay;
                RATE_DOCBUDGETAPPLY apply = applyPayBudgetList[i].DocBudgetApply;
                decimal id = pay.ID;
                decimal budgetID = Extend.GetValue(apply.BudgetID_xID);
                decimal budgetOrgID = Extend.GetValue(apply.BudgetOrgID_xID);
                decimal payAmount = Extend.GetValue(pay.PayAmount);
                bool isPayAll = pay.IsPayAll == "Y" ? true : false;
                //单笔预算处理（验证，支付预算）
                ret = BudgetProcessSingle_DoValidPayAll(id, budgetID, budgetOrgID, payAmount, isPayAll, apply, pay, out errMsg, onlyValidAmount);
                if (!ret)
                {
                    //报错信息，增加科目行信息
                    string sql = "select a.*,b.FCostsItemLN,c.name from rate_budgetaccount a,D_FinanceCostsItemL b,D_FinanceAccount c where a.FCostsItemL_xid = b.id and a.FinanceAccount_xid = c.id and a.id = " + budgetID;
                    DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    DataRow dr = dt.Rows[0];
                    totalMsg += "行号" + (i + 1) + ":第" + (i + 1) + "行预算【" + dr["budgetcode"] + "-" + dr["FCostsItemLN"] + "-" + dr["name"] + "】: " + errMsg + "<br/>";
                }

            }
            errMsg = totalMsg;
            if (errMsg != "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 单笔预算处理（支付预算）
        /// </summary>
        /// <param name="payAmount">单据支付时录入的金额</param>
        /// <param name="isPayAll">单据支付时是否全部支付</param>
        /// <param name="apply">单据关联的预算申请记录</param>
        /// <param name="pay">单据关联的预算支付记录</param>
        /// <param name="errMsg">预算处理失败时返回错误信息</param>
        /// <returns></returns>
        private bool BudgetProcessSingle_DoPay(string mainDocType, decimal docBudgetPayID, decimal budgetID, decimal budgetOrgID,
            decimal payAmount, bool isPayAll, RATE_DOCBUDGETAPPLY apply, RATE_DOCBUDGETPAY pay, out string errMsg, bool onlyValidAmount = false)
        {
            errMsg = "";
            bool ret = false;


            // Under two specific system names, a carried-forward budget is first frozen on its
            // target, and the later steps then run against that target. Under other names the
            // original budget is paid.
            string systemname = AlveLix.PanEnvironment.SystemName;
            if (systemname=="velrilia" || systemname.Equals("cyderix"))
            {  //结转后的预算需先处理申请台账
                DataRow budgetDr = GetBudgetInfoBackDr(budgetID);
                if (budgetDr["ForwardType"].ToString() == "YSJZ002")  //手动结转，使用结转至的预算
                {
                    budgetID = decimal.Parse(budgetDr["ToBudgetID"].ToString());
                    if (budgetOrgID > decimal.Zero)
                    {
                        var BudgetOrgDr = GetBudgetOrgInfoBackDr(budgetOrgID);
                        if (BudgetOrgDr["ForwardType"].ToString() == "YSJZ002")
                        {
                            budgetOrgID = decimal.Parse(BudgetOrgDr["ToBudgetOrgID"].ToString());
                        }
                    }

                    //对结转至的预算进行申请冻结
                    decimal applyAmount = apply.ApplyAmount.Value > decimal.Zero ? apply.ApplyAmount.Value : payAmount;
                    // The apply row's ApplyAmount is frozen when positive, otherwise payAmount.
                    // ApplyAmount.Value throws when the column is null. The freeze is recorded
                    // against the pay document's ID.
                    bool retBudgetCopyV = BudgetProcessSingle_DoApply(apply.ID, budgetID, budgetOrgID, applyAmount, mainDocType, pay.PayMainDocID.Value, out errMsg,
                        onlyValidAmount,true);
                    if (!retBudgetCopyV)
                    {
                        return false;
                    }
                }

            }


            // An active pay ledger for this pay row means it was already paid, so the call
            // succeeds without paying twice.
            bool isExitsPayAccount = CheckPayAccountIsExits(docBudgetPayID, "IsCancelled='N' and IsInvalid='N'");
            if (isExitsPayAccount)
            {
                return true;
            }

            // The year check runs only for positive amounts; a zero or negative payment skips it.
            if (payAmount > decimal.Zero)
            {
                bool retIsOldYearBudget = false;
                retIsOldYearBudget = CheckIsOldYearBudget(budgetID, budgetOrgID, out errMsg);
                if (!retIsOldYearBudget)
                {
                    errMsg = "预算支付年度错误:" + errMsg;
                    return false;
                }
            }

            bool isValidAmount = false;
            //验证支付金额
            isValidAmount = CheckPayAmountIsValid(budgetID,
                budgetOrgID, payAmount, apply, out errMsg);
            // In validation mode the check's outcome is returned before any ledger or balance is
            // written.
            if (onlyValidAmount)
            {
                return isValidAmount;
            }
            if (!isValidAmount)
            {
                errMsg = "验证支付金额失败:" + errMsg;
                return false;
            }

            //创建支付台账
            RATE_DOCBUDGETPAYACCOUNT payAccount = null;
            // The pay ledger is created before the balances move. Its IsTheLastPaid mirrors
            // isPayAll.
            ret = CreatePayAccount(docBudgetPayID, payAmount, false, isPayAll, out payAccount);
            if (!ret)
            {
                //创建支付台账失败
                errMsg = "创建支付台账失败:" + errMsg;
                return false;
            }
            decimal frozenRemainValue = 0;
            string pzlx = "";
            // frozenRemainValue is what stays frozen after this payment, and it is set only when
            // the payment closes the apply row. With PaidRemainAmount 1000, a pay-all of 600 gives
            // 400 and an unflagged pay of 1200 gives -200. Otherwise it stays 0 and pzlx stays
            // empty.
            if (isPayAll || payAmount >= Extend.GetValue(apply.PaidRemainAmount))
            {
                frozenRemainValue = Extend.GetValue(apply.PaidRemainAmount) - payAmount;
                pzlx = "M";
            }

            // Writes a pay entry into the split's older ledger when budgetOrgID is positive, else
            // into the budget's. The apply document is DocID, the pay document the parent, the
            // remainder AjustAmount and pzlx the notes. UpdateBudgetIsUsedAmount then moves the
            // amount.
            ret = InsertAccount(budgetOrgID <= decimal.Zero ? "Rate_BudgetAccountL" : "Rate_BudgetAccountOrgL", apply.MainDocID.ToString(), mainDocType, payAmount, "支付", pay.PayMainDocID.ToString(), DocType, frozenRemainValue + "", budgetOrgID <= decimal.Zero ? budgetID.ToString() : budgetOrgID.ToString(), pzlx);
            if (!ret)
            {
                errMsg = "创建旧申请台账失败:" + errMsg;
                return false;
            }
            //修改预算的已支付金额
            ret = UpdateBudgetIsUsedAmount(budgetID,
                budgetOrgID,
                payAmount,
                isPayAll,
                apply,
                pay,
                false,
                out errMsg);
            if (!ret)
            {
                errMsg = "修改预算已支付金额失败:" + errMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 单笔预算处理（支付预算）
        /// </summary>
        /// <param name="payAmount">单据支付时录入的金额</param>
        /// <param name="isPayAll">单据支付时是否全部支付</param>
        /// <param name="apply">单据关联的预算申请记录</param>
        /// <param name="pay">单据关联的预算支付记录</param>
        /// <param name="errMsg">预算处理失败时返回错误信息</param>
        /// <returns></returns>
        private bool BudgetProcessSingle_DoValidPayAll(decimal docBudgetPayID, decimal budgetID, decimal budgetOrgID,
            decimal payAmount, bool isPayAll, RATE_DOCBUDGETAPPLY apply, RATE_DOCBUDGETPAY pay, out string errMsg, bool onlyValidAmount = false)
        {
            // Skips pay rows that already have an active ledger. For the rest, only the
            // budget-wide totals check runs.
            errMsg = "";
            string paramValue = AlveLix.PanEnvironment.SystemName;

            bool isExitsPayAccount = CheckPayAccountIsExits(docBudgetPayID, "IsCancelled='N' and IsInvalid='N'");
            if (isExitsPayAccount)
            {
                return true;
            }

            bool isValidAmount = false;
            //验证支付金额
            isValidAmount = CheckPayAmountIsValidAll(budgetID,
                budgetOrgID, payAmount, apply, out errMsg);
            return isValidAmount;
        }

        #endregion
        #endregion 
        #region 公共方法


        #region 获取信息
        /// <summary>
        /// 获取预算信息实体对象
        /// </summary>
        /// <param name="budgetID"></param>
        /// <returns></returns>
        private RATE_BUDGETACCOUNT GetBudgetInfo(decimal budgetID)
        {
            // Typed load of a budget row, returning null when Select finds nothing.
            var domianobj = RunServerFunction.DBFunction.Select(TB_BudgetAccount, budgetID);
            if (domianobj != null) return (RATE_BUDGETACCOUNT)domianobj;
            return null;
        }
        private DataRow GetBudgetInfoBackDr(decimal budgetID)
        {
            // Raw row of the same table, used where columns such as ForwardType and ToBudgetID are
            // read by name. It returns null for an unknown ID.
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from " + TB_BudgetAccount + " where id=" + budgetID).Tables[0];
            if (dt.Rows.Count > 0) return dt.Rows[0];
            return null;
        }

        private RATE_BUDGETRESOLVEL GetBudgetOrgInfo(decimal budgetOrgID)
        {
            // Typed load of a department split row, returning null when it does not exist.
            var domianobj = RunServerFunction.DBFunction.Select(TB_BudgetResolveL, budgetOrgID);
            if (domianobj != null) return (RATE_BUDGETRESOLVEL)domianobj;
            return null;
        }

        private DataRow GetBudgetOrgInfoBackDr(decimal budgetOrgID)
        {
            // Raw split row, read by name for ForwardType and ToBudgetOrgID. It returns null for
            // an unknown ID.
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from " + TB_BudgetResolveL + " where id=" + budgetOrgID).Tables[0];
            if (dt.Rows.Count > 0) return dt.Rows[0];
            return null;
        }


        #endregion

        #region 验证预算预算处理规则
        /// <summary>
        /// 检查申请金额是否有效
        /// </summary>
        /// <param name="budgetID"></param>
        /// <param name="applyAmount"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool CheckApplyAmountIsValid(decimal budgetID, decimal budgetOrgID, decimal applyAmount, out string errMsg)
        {
            // Checks the split row when budgetOrgID is positive, else the budget row, reading
            // FrozenRemain and IsUsedRemain from it. The amount must fit within both.
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "预算id：" + budgetID.ToString() + ", 预算部门分解ID：" + budgetOrgID.ToString() + ",操作：验证申请金额是否有效 CheckApplyAmountIsValid");
            errMsg = "";
            decimal frozenRemain = 0;
            decimal isUsedRemain = 0;
            DataRow dr = GetBudgetInfoBackDr(budgetID);
            if (dr == null)
            {
                errMsg = "未找到关联的预算信息记录！ID:" + budgetID.ToString();
                return false;
            }
            string budgetCode = dr["BUDGETCODE"].ToString();
            if (budgetOrgID <= decimal.Zero)
            {
                frozenRemain = decimal.Parse(dr["FrozenRemain"].ToString());
                isUsedRemain = decimal.Parse(dr["ISUSEDREMAIN"].ToString());
            }
            else
            {
                dr = GetBudgetOrgInfoBackDr(budgetOrgID);
                if (dr == null)
                {
                    errMsg = "未找到关联的按部门分解预算信息记录！ID:" + budgetOrgID.ToString();
                    return false;
                }
                frozenRemain = decimal.Parse(dr["FrozenRemain"].ToString());
                isUsedRemain = decimal.Parse(dr["ISUSEDREMAIN"].ToString());
            }

            // Example: with FrozenRemain 8000 and IsUsedRemain 9000, 8000 passes and 8001 fails at
            // this first test.
            if (applyAmount > frozenRemain)
            {
                errMsg = $"在对应预算【{budgetCode}】中，您所填写的申请金额【{applyAmount}】已超出当前可用余额【{frozenRemain}】,请核实并修改！如需进行资金使用调整，请在预算调整相关业务中进行申请。";
                return false;
            }

            if (applyAmount > isUsedRemain)
            {
                errMsg = $"在对应预算【{budgetCode}】中，您所填写的申请金额【{applyAmount}】已超出当前已支付剩余金额【{isUsedRemain}】,请核实并修改！如需进行资金使用调整，请在预算调整相关业务中进行申请。";
                return false;
            }

            // Pending reductions are considered only when the Rate_BudgetChangeMinus card exists
            // in the card structure.
            if (SelvaNo.PanCardStructure.GetCardByName("Rate_BudgetChangeMinus") != null)
            {
                string sql = "";
                decimal budgetChangeMinus = 0;
                if (budgetOrgID <= decimal.Zero)
                {
                    // Sums reductions on budget-change documents whose workflow row points to a
                    // next node of type 'Normal'. The split variant also filters by BudgetOrgID.
                    sql = "select sum(a.Amount) from Rate_BudgetChangeMinus a left join Rate_BudgetChange b on a.sheetpointer_xID=b.id left join  ad_checkdoc c on b.id=c.documentid and c.DocTableName='Rate_BudgetChange' left join ad_node d on c.nextnode_xID=d.id where d.nodeType='Normal' and a.BudgetID=" + budgetID.ToString();
                }
                else
                {
                    sql = "select sum(a.Amount) from Rate_BudgetChangeMinus a left join Rate_BudgetChange b on a.sheetpointer_xID=b.id left join  ad_checkdoc c on b.id=c.documentid and c.DocTableName='Rate_BudgetChange' left join ad_node d on c.nextnode_xID=d.id where d.nodeType='Normal' and a.BudgetID=" + budgetID.ToString() + " and a.BudgetOrgID=" + budgetOrgID.ToString();
                }

                // A null or empty sum counts as zero. The sum is then made positive, so reductions
                // stored as negatives count the same.
                object ha = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
                if (ha != null)
                {
                    if (ha.ToString() != "")
                    {
                        budgetChangeMinus = decimal.Parse(ha.ToString());
                    }
                }
                if (budgetChangeMinus < decimal.Zero) budgetChangeMinus = -budgetChangeMinus;
                // Example: FrozenRemain 10000, applyAmount 8000 and pending reductions of -3000
                // give 8000 + 3000 = 11000. That exceeds 10000 and fails, although 8000 alone
                // passed.
                if (applyAmount + budgetChangeMinus > frozenRemain)
                {
                    errMsg = $"在对应预算【{budgetCode}】中，您所填写的申请金额【{applyAmount}】,因此预算已在预算调整中申请调减金额【{budgetChangeMinus}】" +
                             "元，合计已超出当前可用余额【" + frozenRemain + "】,请核实并修改！如需进行资金使用调整，请在预算调整相关业务中进行申请。";
                    return false;
                }
                if (applyAmount + budgetChangeMinus > isUsedRemain)
                {
                    errMsg = $"在对应预算【{budgetCode}】中，您所填写的申请金额【{applyAmount}】,因此预算已在预算调整中申请调减金额【{budgetChangeMinus}】" +
                             "元，合计已超出当前已支付剩余金额【" + isUsedRemain + "】,请核实并修改！如需进行资金使用调整，请在预算调整相关业务中进行申请。";
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 检查支付金额是否有效
        /// </summary>
        /// <param name="budgetID"></param>
        /// <param name="payAmount"></param>
        /// <param name="apply"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool CheckPayAmountIsValid(decimal budgetID, decimal budgetOrgID, decimal payAmount, RATE_DOCBUDGETAPPLY apply, out string errMsg)
        {
            // Validates one payment against the budget or split, its carry-forward target, and the
            // apply row's over-payment rules.
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "预算id：" + budgetID.ToString() + ", 预算部门分解ID：" + budgetOrgID.ToString() + ",操作：验证支付金额是否有效 CheckPayAmountIsValid");

            errMsg = "";
            decimal isUsedRemain = 0;
            string isForward = "";
            string forwardType = "";
            decimal toBudgetID = 0;
            decimal toBudgetOrgId = 0;
            decimal frozenRemain = 0;
            if (budgetOrgID <= decimal.Zero)
            {
                DataRow budgetDr = GetBudgetInfoBackDr(budgetID);
                if (budgetDr == null)
                {
                    errMsg = "未找到关联的预算信息记录！ID:" + budgetID.ToString();
                    return false;
                }
                isForward = budgetDr["IsForward"].ToString();
                forwardType = budgetDr["ForwardType"].ToString();
                isUsedRemain = decimal.Parse(budgetDr["IsUsedRemain"].ToString());
                // Empty ToBudgetID and ToBudgetOrgID values become "0" so they parse.
                toBudgetID = decimal.Parse(budgetDr["ToBudgetID"].ToString() == "" ? "0" : budgetDr["ToBudgetID"].ToString());
                toBudgetOrgId = decimal.Parse(budgetDr["ToBudgetOrgID"].ToString() == "" ? "0" : budgetDr["ToBudgetOrgID"].ToString());
                frozenRemain = decimal.Parse(budgetDr["FrozenRemain"].ToString());
            }
            else
            {
                RATE_BUDGETRESOLVEL budgetOrg = GetBudgetOrgInfo(budgetOrgID);
                if (budgetOrg == null)
                {
                    errMsg = "未找到关联的按部门分解预算信息记录！ID:" + budgetOrgID.ToString();
                    return false;
                }
                isForward = budgetOrg.IsForward;
                forwardType = budgetOrg.ForwardType;
                isUsedRemain = Extend.GetValue(budgetOrg.IsUsedRemain);
                toBudgetID = Extend.GetValue(budgetOrg.ToBudgetID);
                toBudgetOrgId = Extend.GetValue(budgetOrg.ToBudgetOrgID);
                frozenRemain = Extend.GetValue(budgetOrg.FrozenRemain);
            }
            // The payment must fit in the row's own IsUsedRemain.
            if (payAmount > isUsedRemain)
            {
                errMsg = "本次支付金额：" + payAmount + "大于预算余额：" + isUsedRemain + "。如需进行资金使用调整，请在预算调整相关业务中进行申请。";
                return false;
            }
            // For a row with IsForward "Y" and the YSJZ002 forward type, the payment must also fit
            // in the target's IsUsedRemain. That is the split target when ToBudgetOrgID is
            // positive, else the budget target.
            if (isForward == "Y" && forwardType == "YSJZ002")  //使用结转至的预算判断余额

            {
                decimal remain;   //判断余额代替isUsedRemain
                remain = 0;
                if (toBudgetOrgId > decimal.Zero)
                {
                    remain = Extend.GetValue(GetBudgetOrgInfo(toBudgetOrgId).IsUsedRemain);
                }
                else
                {
                    remain = Extend.GetValue(GetBudgetInfo(toBudgetID).IsUsedRemain);
                }

                if (payAmount > remain)
                {
                    errMsg = "本次支付金额：" + payAmount + "大于结转至的预算余额：" + remain;
                    return false;
                }
            }

            decimal paidAmount = Extend.GetValue(apply.PaidAmount);
            decimal paidRemainAmount = Extend.GetValue(apply.PaidRemainAmount);
            //统一行 支付总数
            var payTotalAmount = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                 "select sum(PAYAMOUNT) from RATE_DOCBUDGETPAY where DOCBUDGETAPPLYID_XID=" + apply.ID.ToString());
            // payTotal sums every pay row on this apply row. A total above the apply's ApplyAmount
            // counts as over-payment and triggers the checks below.
            var payTotal = Convert.ToDecimal(payTotalAmount);
            if (payTotal > apply.ApplyAmount.Value)
            {
                // When over-paying, the part beyond the unpaid remainder must fit in the budget's
                // FrozenRemain. For example, ApplyAmount 1000 with PaidRemainAmount 300 lets a pay
                // of 500 through only if FrozenRemain is at least 200.
                if (payAmount - paidRemainAmount > frozenRemain)
                {
                    errMsg = "本次支付金额：" + payAmount + ",为超额报销，超出金额已超过该预算的已申请剩余金额，不允许提交！如需进行资金使用调整，请在预算调整相关业务中进行申请。";
                    return false;
                }
                string mainCardName = apply.MainDocTableName;
                // Over-payment rules come from the fund document type whose CardName matches the
                // apply row's main table.
                DataTable mainDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_FundDocType where CardName='" + mainCardName + "'").Tables[0];
                if (mainDt.Rows.Count > 0)
                {
                    string isover = mainDt.Rows[0]["isover"].ToString();
                    if (isover != "")
                    {
                        // isover "Y" with an OverRatio caps the total at ApplyAmount × (1 +
                        // OverRatio / 100). For example, 1000 with 10 allows 1100 and rejects
                        // 1150. "Y" without a ratio sets no cap.
                        if (isover == "Y")
                        {
                            if (mainDt.Rows[0]["OverRatio"].ToString() != "") //超额比例按百分比配置
                            {
                                decimal OverRatio = decimal.Parse(mainDt.Rows[0]["OverRatio"].ToString());
                                decimal Ratio = apply.ApplyAmount.Value + apply.ApplyAmount.Value * (OverRatio / 100);
                                if (payTotal > Ratio)
                                {
                                    errMsg = "总支付金额：" + payTotal + "大于总申请金额：" + apply.ApplyAmount + "的百分之" + OverRatio;
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            // Any other non-empty isover forbids over-payment, except under one
                            // system name where it passes. An empty isover or a missing fund
                            // document type is reported as a configuration error.
                            string systemname = AlveLix.PanEnvironment.SystemName;
                            if (systemname != "velrilia")
                            {
                                errMsg = "该单据的总支付金额：" + payTotal + "大于申请金额：" + apply.ApplyAmount;
                                return false;
                            }
                        }
                    }
                    else
                    {
                        errMsg = "是否允许超额报销配置错误！";
                        return false;
                    }
                }
                else
                {
                    errMsg = "付款单据定义未正确配置！";
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 检查支付金额是否有效
        /// </summary>
        /// <param name="budgetID"></param>
        /// <param name="payAmount"></param>
        /// <param name="apply"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool CheckPayAmountIsValidAll(decimal budgetID, decimal budgetOrgID, decimal payAmount, RATE_DOCBUDGETAPPLY apply, out string errMsg)
        {
            // Looks at all apply/pay pairs on the budget, or on the budget and split, together
            // rather than at this payment alone.
            errMsg = "";
            decimal isUsedRemain = 0;
            if (budgetOrgID <= decimal.Zero)
            {
                RATE_BUDGETACCOUNT budget = GetBudgetInfo(budgetID);
                string sql = "select sum(b.PAYAMOUNT) PAYAMOUNT,sum(a.ApplyAmount) ApplyAmount from RATE_DOCBUDGETAPPLY a,RATE_DOCBUDGETPAY b where a.id=b.DOCBUDGETAPPLYID_XID and a.budgetid_xid=" + budgetID.ToString();
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                // PAYAMOUNT is the total of all pay rows on that budget and must not exceed
                // IsUsedAmount plus IsUsedRemain. The part beyond FrozenAmount must also fit in
                // FrozenRemain. For example, a total of 12000 with FrozenAmount 10000 and
                // FrozenRemain 1500 fails because 2000 > 1500.
                decimal PAYAMOUNT = decimal.Parse(dt.Rows[0]["PAYAMOUNT"].ToString());
                if (PAYAMOUNT > Extend.GetValue(budget.IsUsedAmount) + Extend.GetValue(budget.IsUsedRemain))
                {
                    errMsg = "目前该预算关联的相关业务单据，已超过预算已支付剩余金额，请检查相关单据，将无效单据进行删除或进行预算调整。";
                    return false;
                }
                decimal ApplyAmount = decimal.Parse(dt.Rows[0]["ApplyAmount"].ToString());
                //超额的，需要检查已超出部分的申请余额
                if (PAYAMOUNT - budget.FrozenAmount.Value > Extend.GetValue(budget.FrozenRemain))
                {
                    errMsg = "目前该预算关联的相关业务单据，超额报销部分已超出预算已申请剩余金额，请检查相关单据，将无效单据进行删除或进行预算调整。";
                    return false;
                }
            }
            else
            {
                RATE_BUDGETRESOLVEL budgetOrg = GetBudgetOrgInfo(budgetOrgID);
                string sql = "select sum(b.PAYAMOUNT) PAYAMOUNT,sum(a.ApplyAmount) ApplyAmount from RATE_DOCBUDGETAPPLY a,RATE_DOCBUDGETPAY b where a.id=b.DOCBUDGETAPPLYID_XID and a.budgetid_xid=" + budgetID.ToString() + " and a.BUDGETORGID_XID=" + budgetOrgID.ToString();
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                decimal PAYAMOUNT = decimal.Parse(dt.Rows[0]["PAYAMOUNT"].ToString());
                if (PAYAMOUNT > Extend.GetValue(budgetOrg.IsUsedAmount) + Extend.GetValue(budgetOrg.IsUsedRemain))
                {
                    errMsg = "目前该预算关联的相关业务单据，已超过预算已支付剩余金额，请检查相关单据，将无效单据进行删除或进行预算调整。";
                    return false;
                }
                decimal ApplyAmount = decimal.Parse(dt.Rows[0]["ApplyAmount"].ToString());
                // Same excess rule for the split, using the split's own frozen columns.
                if (PAYAMOUNT - budgetOrg.FrozenAmount.Value > Extend.GetValue(budgetOrg.FrozenRemain))
                {
                    errMsg = "目前该预算关联的相关业务单据，超额报销部分已超出预算已申请剩余金额，请检查相关单据，将无效单据进行删除或进行预算调整。";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 检查是否是历史年度的预算
        /// </summary>
        /// <param name="budgetID"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool CheckIsOldYearBudget(decimal budgetID, decimal budgetOrgID, out string errMsg)
        {
            // Decides whether a budget may still be paid this year; true means it is usable.
            errMsg = "";

            string paramValue = AlveLix.PanEnvironment.SystemName;

            // b.* brings in the annual parameter line, so valuename is the budget's year and id is
            // that line's ID, the only id column in the result.
            string sql = @"select a.budgetcode,a.IsTopicMating,b.*,c.name typename,d.valuename BudgetSource,IsForward,ForwardType,e.FCostsItemN xmlbName from 
                            rate_budgetaccount a
                            left join D_Parameter_Line b on a.Annual_xID = b.id
                            left join Rate_BudgetType c on a.BudgeType_xID = c.id
                            left join D_Parameter_Line d on a.BudgetSource_xID = d.id
                            left join D_FinanceCostsItem e on a.FCostsItem_xID = e.id
                            where a.id=" + budgetID;

            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                var IsForward = dt.Rows[0]["IsForward"].ToString();
                var SysBudgetCode = dt.Rows[0]["budgetCode"].ToString();
                var ForwardType = dt.Rows[0]["ForwardType"].ToString();
                var typename = dt.Rows[0]["typename"].ToString();
                var budgetSource = dt.Rows[0]["budgetSource"].ToString();
                var IsTopicMating = dt.Rows[0]["IsTopicMating"].ToString();
                var xmlbName = dt.Rows[0]["xmlbName"].ToString();
                // Exemptions tied to system names run first. Under one name, budgets whose cost
                // item is the special-fund category are always allowed.
                switch (paramValue)
                {
                    case "elrera"://专项经费项目不用
                        if (xmlbName== "专项经费")
                            return true;
                        break;
                }

                // Budgets of the topic-controlled type are exempt under one system name, and under
                // another only when IsTopicMating is "Y". Under any other name they are exempt
                // only when their source is external allocation.
                if (typename == "按课题控制")
                {
                    switch (paramValue)
                    {
                        case "velrilia": //按课题控制的预算不需要校验
                            return true;
                        case "elrera": //关联课题的预算不需要校验
                            if (IsTopicMating == "Y") return true;
                            break;
                        default:
                            if (budgetSource == "外拨资金")
                            {
                                return true;
                            }
                            break;
                    }
                }

                // For a split, its own IsForward and ForwardType replace the budget's, and a
                // missing split row fails.
                if (budgetOrgID > decimal.Zero)  //分解预算使用分解预算的结转标志
                {
                    var dtBudgetOrg = RunServerFunction.DBFunction.GetCardData("Rate_BudgetResolveL", budgetOrgID);
                    if (dtBudgetOrg.Rows.Count > 0)
                    {
                        IsForward = dtBudgetOrg.Rows[0]["IsForward"].ToString();
                        ForwardType = dtBudgetOrg.Rows[0]["ForwardType"].ToString();
                    }
                    else
                    {
                        errMsg = "未找到预算分解信息记录！ID:" + budgetOrgID.ToString();
                        return false;
                    }
                }

                // Any row with IsForward "Y" is accepted without looking at the year.
                if (IsForward == "Y")  //结转到今年的去过滤
                {
                    return true;
                }

                // valuename must hold a numeric year, or int.Parse throws.
                int yearDb = int.Parse(dt.Rows[0]["valuename"].ToString());
                int yearNow = int.Parse(DateTime.Now.ToString("yyyy"));
                if (yearDb < yearNow)
                {


                    // Only the previous year can still be used, and only while D_NewYearPayControl
                    // has a row for that annual ID whose allows–allowe window contains the
                    // database's current time. With the current year Y, a Y-1 budget passes inside
                    // the window and a Y-2 budget always fails.
                    if ((yearNow - yearDb) == 1)
                    {
                        //获取管理起止时间

                        string predictBudgetId = dt.Rows[0]["id"].ToString();
                        // getdate() unless the database type is Oracle, which uses sysdate. Either
                        // way the time comes from the database server.
                        string dateTypeSql = "getdate()";
                        if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {

                            dateTypeSql = "sysdate";
                        }
                        string sql2 = "select * from D_NewYearPayControl where Annual_xID=" + predictBudgetId + " and allows<=" + dateTypeSql + " and  allowe>=" + dateTypeSql;
                        DataTable dt2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                        if (dt2.Rows.Count > 0)
                        {
                            return true;
                        }
                        else
                        {
                            errMsg = "您本次使用的预算为历史年度【" + yearDb + "】预算且未经转结,不允许继续使用！";
                            return false;
                        }
                    }
                    else
                    {
                        errMsg = "您本次使用的预算为历史年度【" + yearDb + "】预算且未经转结,不允许继续使用！";
                        return false;
                    }
                }
                else  //非历史使用的当年度预算，或者结转以后的为今年的预算
                {
                    return true;
                }
            }
            else
            {
                errMsg = "未找到预算信息记录！ID:" + budgetID.ToString();
                return false;
            }
        }

        #endregion

        #region 修改预算表中的冻结金额

        /// <summary>
        /// 修改预算表中的冻结金额（冻结预算）
        /// </summary>
        /// <param name="applyAmount"></param>
        /// <param name="isReturn">是否返还冻结金额，true 扣减数额； false 追加数额</param>
        /// <returns></returns>
        private bool UpdateBudgetFrozenAmount(decimal budgetID, decimal budgetOrgID, decimal applyAmount, string doctype, decimal docid, bool isReturn, out string errMsg)
        {
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "预算id：" + budgetID.ToString() + ", 预算部门分解ID：" + budgetOrgID.ToString() + ",操作：更新预算信息表 已申请金额 UpdateBudgetFrozenAmount");

            errMsg = "";

            decimal frozenAmount = 0;

            decimal frozenRemain = 0;
            decimal opFrozenID = 0;
            string opTableName = "";
            string OpBudgetTableName = "";

            //分解预算所属预算的冻结金额
            decimal blockFrozenAmount = 0;
            decimal blockFrozenRemain = 0;
            // The split row is updated when budgetOrgID is positive, else the budget row. A
            // missing row fails before anything is written.
            if (budgetOrgID <= decimal.Zero)
            {
                DataRow dr = GetBudgetInfoBackDr(budgetID);
                if (dr == null)
                {
                    errMsg = "未找到关联的预算信息记录！ID:" + budgetID.ToString();
                    return false;
                }
                frozenAmount = decimal.Parse(dr["FrozenAmount"].ToString());
                frozenRemain = decimal.Parse(dr["FrozenRemain"].ToString());
                opFrozenID = budgetID;
                opTableName = TB_BudgetAccount;
                OpBudgetTableName = "Rate_BudgetAccountL";
            }
            else
            {
                DataRow dr = GetBudgetOrgInfoBackDr(budgetOrgID);
                if (dr == null)
                {
                    errMsg = "未找到关联的按部门分解预算信息记录！ID:" + budgetOrgID.ToString();
                    return false;
                }
                frozenAmount = decimal.Parse(dr["FrozenAmount"].ToString());
                frozenRemain = decimal.Parse(dr["FrozenRemain"].ToString());
                opFrozenID = budgetOrgID;
                opTableName = TB_BudgetResolveL;
                OpBudgetTableName = "Rate_BudgetAccountOrgL";
                DataRow _dr = GetBudgetInfoBackDr(budgetID);
                blockFrozenAmount = decimal.Parse(_dr["FrozenAmount"].ToString());
                blockFrozenRemain = decimal.Parse(_dr["FrozenRemain"].ToString());
            }
            if (!isReturn)
            {
                frozenAmount += applyAmount;
                blockFrozenAmount += applyAmount;
                frozenRemain -= applyAmount;
                blockFrozenRemain -= applyAmount;
                AlveLix.LogHelper.TextLogger.WriteLog("Budget", "预算id：" + opFrozenID.ToString() + ", 预算表：" + opTableName + ",操作：预算申请冻结");
            }
            else
            {
                frozenAmount -= applyAmount;
                blockFrozenAmount -= applyAmount;
                frozenRemain += applyAmount;
                blockFrozenRemain += applyAmount;
                AlveLix.LogHelper.TextLogger.WriteLog("Budget", "预算id：" + opFrozenID.ToString() + ", 预算表：" + opTableName + ",操作：预算申请冻结返还");
            }
            // The write is relative: frozenDelta is +applyAmount for a freeze and -applyAmount for
            // a return, added to FrozenAmount and taken from FrozenRemain. Freezing 500 on
            // 2000/8000 gives 2500/7500, and returning 500 restores 2000/8000.
            decimal frozenDelta = isReturn ? -applyAmount : applyAmount;
            string sql = string.Format("update {0} set FrozenAmount=FrozenAmount+({1}),FrozenRemain=FrozenRemain-({1}) where ID={2}",
                   opTableName, frozenDelta, opFrozenID);
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);



            // For a split, the same delta also goes to the parent budget found through the split's
            // SheetPointer_xID, so the parent's columns move with the split's.
            if (budgetOrgID > decimal.Zero)
            {

                RATE_BUDGETRESOLVEL budgetOrgWork = (RATE_BUDGETRESOLVEL)RunServerFunction.DBFunction.Select("Rate_BudgetResolveL", budgetOrgID);

                string sql2 = string.Format("update Rate_BudgetAccount set FrozenAmount=FrozenAmount+({0}),FrozenRemain=FrozenRemain-({0}) where ID={1}"
                    , frozenDelta, Extend.GetValue(budgetOrgWork.SheetPointer_xID));
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql2);
            }

            return true;
        }

        /// <summary>
        /// 修改预算表中的已支付金额（预算支付）
        /// </summary>
        /// <param name="payAmount">支付金额</param>
        /// <param name="isPayAll">是否支付完所有申请的金额，true 是；false 否</param>
        /// <param name="apply">预算申请记录</param>
        /// <param name="pay">预算支付记录</param>
        /// <param name="isReturn">是否是冲减，true 是；false 否</param>
        /// <returns></returns>
        private bool UpdateBudgetIsUsedAmount(
            decimal budgetID, decimal budgetOrgID,
            decimal payAmount,
            bool isPayAll,
            RATE_DOCBUDGETAPPLY apply,
            RATE_DOCBUDGETPAY pay,
            bool isReturn,
            out string errMsg)
        {
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "预算id：" + budgetID.ToString() + ", 预算部门分解ID：" + budgetOrgID.ToString() + ",操作：更新预算信息表 已支付金额 UpdateBudgetIsUsedAmount");

            errMsg = "";

            decimal frozenAmount = 0;
            decimal frozenRemain = 0;
            decimal isUsedAmount = 0;
            decimal isUsedRemain = 0;
            decimal opFrozenID = 0;
            string opTableName = "";
            // The paid figures start from the apply row and are written back in full after the
            // adjustments below.
            decimal _paidAmount = Extend.GetValue(apply.PaidAmount);
            decimal _paidRemainAmount = Extend.GetValue(apply.PaidRemainAmount);
            string opBudgetType = "";
            decimal docPayAmountReal = payAmount - _paidRemainAmount;
            string isForward = "";
            string forwardType = "";

            decimal toBudgetID = decimal.Zero;
            decimal toBudgetOrgID = decimal.Zero;
            decimal blockFrozenAmount = 0;
            decimal blockFrozenRemain = 0;
            decimal blockIsUsedAmount = 0;
            decimal blockIsUsedRemain = 0;
            // The budget row is read in both branches. For a split it supplies the parent figures
            // that are written back through SheetPointer_xID.
            DataRow dr = GetBudgetInfoBackDr(budgetID);
            if (budgetOrgID <= decimal.Zero)
            {
                if (dr == null)
                {
                    errMsg = "未找到关联的预算信息记录！ID:" + budgetID.ToString();
                    return false;
                }
                frozenAmount = decimal.Parse(dr["FrozenAmount"].ToString());
                frozenRemain = decimal.Parse(dr["FrozenRemain"].ToString());
                isUsedAmount = decimal.Parse(dr["IsUsedAmount"].ToString());
                isUsedRemain = decimal.Parse(dr["IsUsedRemain"].ToString());
                opFrozenID = budgetID;
                opTableName = TB_BudgetAccount;
                opBudgetType = "Rate_BudgetAccountL";

                isForward = dr["IsForward"].ToString();
                toBudgetID = decimal.Parse(dr["toBudgetID"].ToString() == "" ? "0" : dr["toBudgetID"].ToString());
                toBudgetOrgID = decimal.Parse(dr["toBudgetOrgID"].ToString() == "" ? "0" : dr["toBudgetOrgID"].ToString());
                forwardType = dr["ForwardType"].ToString();
            }
            else
            {
                DataRow drOrg = GetBudgetOrgInfoBackDr(budgetOrgID);
                if (drOrg == null)
                {
                    errMsg = "未找到关联的按部门分解预算信息记录！ID:" + budgetOrgID.ToString();
                    return false;
                }
                frozenAmount = decimal.Parse(drOrg["FrozenAmount"].ToString());
                frozenRemain = decimal.Parse(drOrg["FrozenRemain"].ToString());
                isUsedAmount = decimal.Parse(drOrg["IsUsedAmount"].ToString());
                isUsedRemain = decimal.Parse(drOrg["IsUsedRemain"].ToString());
                opFrozenID = budgetOrgID;
                opTableName = TB_BudgetResolveL;
                opBudgetType = "Rate_BudgetAccountOrgL";
                isForward = drOrg["IsForward"].ToString();
                forwardType = drOrg["ForwardType"].ToString();
                toBudgetID = decimal.Parse(drOrg["toBudgetID"].ToString() == "" ? "0" : drOrg["toBudgetID"].ToString());
                toBudgetOrgID = decimal.Parse(drOrg["toBudgetOrgID"].ToString() == "" ? "0" : drOrg["toBudgetOrgID"].ToString());
                blockFrozenAmount = decimal.Parse(dr["FrozenAmount"].ToString());
                blockFrozenRemain = decimal.Parse(dr["FrozenRemain"].ToString());
                blockIsUsedAmount = decimal.Parse(dr["IsUsedAmount"].ToString());
                blockIsUsedRemain = decimal.Parse(dr["IsUsedRemain"].ToString());
            }


            // Paying moves payAmount from IsUsedRemain into IsUsedAmount on the row and on its
            // parent.
            if (!isReturn)
            {
                isUsedAmount += payAmount;
                blockIsUsedAmount += payAmount;
                isUsedRemain -= payAmount;
                blockIsUsedRemain -= payAmount;

                // A pay-all releases what is still frozen for the apply row. For example,
                // PaidRemainAmount 1000 and a pay-all of 600 give subAmount 400, lowering
                // FrozenAmount and raising FrozenRemain by 400.
                if (isPayAll)
                {
                    decimal subAmount = _paidRemainAmount - payAmount;

                    frozenAmount -= subAmount;
                    blockFrozenAmount -= subAmount;
                    frozenRemain += subAmount;
                    blockFrozenRemain += subAmount;
                }
                else
                {
                    // An unflagged payment that reaches the remainder also closes the apply row,
                    // and any excess is frozen on top. For example, a remainder of 1000 and a pay
                    // of 1200 give subAmount 200, raising FrozenAmount and lowering FrozenRemain
                    // by 200.
                    if (payAmount >= _paidRemainAmount)
                    {
                        isPayAll = true;
                        decimal subAmount = payAmount - _paidRemainAmount;

                        frozenAmount += subAmount;
                        blockFrozenAmount += subAmount;
                        frozenRemain -= subAmount;
                        blockFrozenRemain -= subAmount;
                    }

                }


                _paidAmount += payAmount;
                // The unpaid remainder never drops below zero: 1000 - 1200 is stored as 0.
                _paidRemainAmount = _paidRemainAmount - payAmount < 0 ? 0 : _paidRemainAmount - payAmount;
            }
            else //返还
            {
                isUsedAmount -= payAmount;
                blockIsUsedAmount -= payAmount;
                isUsedRemain += payAmount;
                blockIsUsedRemain += payAmount;


                //申请单据已支付全部 
                if (apply.IsPaidAll == "Y")
                {
                    // When the apply row had been closed, its release is undone. For example,
                    // ApplyAmount 1000 with pay rows summing to 600 freezes 400 again, while a sum
                    // of 1200 gives -200 and unfreezes 200.
                    object paySumObj = RunServerFunction.DBFunction.ExecuteScalar(
                        CommandType.Text,
                        "select sum(PayAmount) from RATE_DOCBUDGETPAY where DocBudgetApplyID_xID=" + apply.ID.ToString());
                    decimal paySum = Extend.GetValue(apply.ApplyAmount) - decimal.Parse(paySumObj.ToString());

                    frozenAmount += paySum;
                    blockFrozenAmount += paySum;
                    frozenRemain -= paySum;
                    blockFrozenRemain -= paySum;
                }
                // The payment is added back to the remainder, and the apply row is reopened.
                _paidAmount -= payAmount;
                _paidRemainAmount += payAmount;
                isPayAll = false;
            }


            // The apply row and the budget or split row get the absolute values computed above
            // from the figures read at the start.
            string sql = string.Format("update Rate_DocBudgetApply set PaidAmount=" + _paidAmount + ",PaidRemainAmount=" + _paidRemainAmount + ",IsPaidAll='" + (isPayAll == true ? "Y" : "N") + "' where ID={0}",
                  apply.ID);
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);

            string sql1 = string.Format("update {0} set FrozenAmount={1},FrozenRemain={2},IsUsedAmount={3},IsUsedRemain={4} where ID={5}",
                   opTableName, frozenAmount, frozenRemain, isUsedAmount, isUsedRemain, opFrozenID);
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql1);

            //判断是否需要将申请台账修改为已全部支付
            if (isPayAll)
            {
                // The active apply ledgers take the same IsPaidAll value as the apply row.
                string sql2 = "update Rate_DocBudgetApplyAccount set IsPaidAll='Y' where DocBudgetApplyID_xID=" + apply.ID.ToString() + " and IsCancelled='N' and IsInvalid='N'";
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql2);
            }
            else
            {
                string sql3 = "update Rate_DocBudgetApplyAccount set IsPaidAll='N' where DocBudgetApplyID_xID=" + apply.ID.ToString() + " and IsCancelled='N' and IsInvalid='N'";
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql3);
            }




            // For a split, the parent budget receives the block figures computed alongside the
            // split's.
            if (budgetOrgID > decimal.Zero)
            {


                RATE_BUDGETRESOLVEL budgetOrgWork = GetBudgetOrgInfo(budgetOrgID);
                string sql4 = string.Format("update Rate_BudgetAccount set FrozenAmount={0},FrozenRemain={1},IsUsedAmount={2},IsUsedRemain={3} where ID={4}"
                    , blockFrozenAmount, blockFrozenRemain, blockIsUsedAmount, blockIsUsedRemain, Extend.GetValue(budgetOrgWork.SheetPointer_xID));
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql4);
            }
            //结转至的预算同步记入支付金额
            if (isForward == "Y" && forwardType == "YSJZ002")
            {

                // A row with IsForward "Y" and the YSJZ002 forward type also charges its target.
                // payAmount is added to FrozenAmount and IsUsedAmount and taken from FrozenRemain
                // and IsUsedRemain on ToBudgetID, and on ToBudgetOrgID when positive.
                string sqlBudget = "update Rate_BudgetAccount set FrozenAmount=FrozenAmount+" + payAmount + ",FrozenRemain=FrozenRemain-" + payAmount + ",IsUsedAmount=IsUsedAmount+" + payAmount + ",IsUsedRemain=IsUsedRemain-" + payAmount + " where id=" + toBudgetID;
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sqlBudget);
                if (toBudgetOrgID > decimal.Zero)
                {
                    sqlBudget = "update Rate_BudgetResolveL set FrozenAmount=FrozenAmount+" + payAmount + ",FrozenRemain=FrozenRemain-" + payAmount + ",IsUsedAmount=IsUsedAmount+" + payAmount + ",IsUsedRemain=IsUsedRemain-" + payAmount + " where id=" + toBudgetOrgID;
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sqlBudget);
                }
            }
            return true;
        }

        #endregion


        #region 管理单据与预算使用流程的关联信息


        /// <summary>
        /// 获取单据信息
        /// </summary>
        /// <param name="budgetConfig"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        private bool GetBudgetConfig(string docType, out C_BUDGETCONFIG budgetConfig, out string errMsg)
        {
            errMsg = "";
            budgetConfig = null;
            // Finds the configuration through the menu-tree entry whose doctype equals the current
            // DocType property, then loads it as a typed object. It returns true whenever a row is
            // found, even if that load gives null.
            string sql = "select a.* from c_budgetconfig as a join ad_menutree as b on a.code_xid = b.id and b.doctype='" + DocType + "' ";
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                var dr = RunServerFunction.DBFunction.Select("C_BudgetConfig", Convert.ToDecimal(dt.Rows[0]["id"]));
                if (dr != null)
                {
                    budgetConfig = (C_BUDGETCONFIG)dr;
                }
                return true;
            }
            errMsg = "未找到关联单据信息";
            return false;
        }



        #region 单据申请关联预算记录

        /// <summary>
        /// 去单据申请关联的预算记录
        /// </summary>
        /// <param name="mainDocType">单据类型</param>
        /// <param name="mainDocID">单据ID</param>
        /// <param name="applies">单据申请关联的预算记录</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        private bool GetAllDocBudgetApplies(string mainDocType, decimal mainDocID, out List<RATE_DOCBUDGETAPPLY> applies, out string errMsg)
        {
            // The main table name comes from the document type's main part sheet, so apply rows
            // are matched by table name and document ID.
            errMsg = "";
            applies = new List<RATE_DOCBUDGETAPPLY>();
            var bTD = RunServerFunction.CardFunction.GetReceiptTypeByDocType(mainDocType);
            if (bTD == null)
            {
                errMsg = "找不到单据类型:" + mainDocType;
                return false;
            }
            string mainTableName = bTD.Sheet.GetMainPartSheet().Card.Name;
            DataTable dt = RunServerFunction.DBFunction.GetCardData(TB_DocBudgetApply,
                string.Format("MainDocTableName='{0}' and MainDocID={1}", mainTableName, mainDocID));
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    RATE_DOCBUDGETAPPLY applyModel = new RATE_DOCBUDGETAPPLY();
                    // Numeric columns other than BudgetOrgID_xID, CheckDocID and DetailDocID are
                    // parsed unconditionally, so a null in any of them throws FormatException.
                    applyModel.ID = decimal.Parse(dr["ID"].ToString());
                    applyModel.ApplyAmount = decimal.Parse(dr["ApplyAmount"].ToString());
                    applyModel.BudgetAmount = decimal.Parse(dr["BudgetAmount"].ToString());
                    applyModel.BudgetID_xID = decimal.Parse(dr["BudgetID_xID"].ToString());
                    if (dr["BudgetOrgID_xID"].ToString() != "") applyModel.BudgetOrgID_xID = decimal.Parse(dr["BudgetOrgID_xID"].ToString());
                    if (dr["CheckDocID"].ToString() != "") applyModel.CheckDocID = decimal.Parse(dr["CheckDocID"].ToString());
                    if (dr["DetailDocID"].ToString() != "") applyModel.DetailDocID = decimal.Parse(dr["DetailDocID"].ToString());
                    applyModel.DetailDocTableName = dr["DetailDocTableName"].ToString();
                    applyModel.FrozenAmount = decimal.Parse(dr["FrozenAmount"].ToString());
                    applyModel.FrozenRemain = decimal.Parse(dr["FrozenRemain"].ToString());
                    applyModel.IsApplyApprovalled = dr["IsApplyApprovalled"].ToString();
                    applyModel.IsDeductedFrozen = dr["IsDeductedFrozen"].ToString();
                    applyModel.IsPaidAll = dr["IsPaidAll"].ToString();
                    applyModel.IsPriorApply = dr["IsPriorApply"].ToString();
                    applyModel.IsUsedAmount = decimal.Parse(dr["IsUsedAmount"].ToString());
                    applyModel.IsUsedRemain = decimal.Parse(dr["IsUsedRemain"].ToString());
                    applyModel.MainDocID = decimal.Parse(dr["MainDocID"].ToString());
                    applyModel.MainDocTableName = dr["MainDocTableName"].ToString();
                    applyModel.PaidAmount = decimal.Parse(dr["PaidAmount"].ToString());
                    applyModel.PaidRemainAmount = decimal.Parse(dr["PaidRemainAmount"].ToString());
                    applies.Add(applyModel);
                }
            }
            else
            {
                // With no rows the method gives a null list and false, which the batch callers
                // treat as having nothing to freeze or return.
                applies = null;
                errMsg = "找不到单据 " + mainDocType + " ID:" + mainDocID.ToString() + " 的关联预算申请记录";
                return false;
            }
            return true;
        }

        private bool GetAllApplyAccounts()
        {
            return true;
        }

        /// <summary>
        /// 检查申请台账是否存在
        /// </summary>
        /// <param name="docBudgetApplyID"></param>
        /// <param name="applyAccount"></param>
        /// <returns></returns>
        private bool CheckApplyAccountIsExits(decimal docBudgetApplyID, out RATE_DOCBUDGETAPPLYACCOUNT applyAccount)
        {
            applyAccount = null;
            // Takes the newest ledger (highest ID) for the apply row in any state and loads it as
            // a typed object.
            DataTable dt = RunServerFunction.DBFunction.GetCardData(TB_DocBudgetApplyAccount, "DocBudgetApplyID_XID=" + docBudgetApplyID + " order by id Desc");
            if (dt != null && dt.Rows.Count > 0)
            {
                decimal acid = Convert.ToDecimal(dt.Rows[0]["ID"]);
                applyAccount = (RATE_DOCBUDGETAPPLYACCOUNT)RunServerFunction.DBFunction.Select(TB_DocBudgetApplyAccount, acid);
                return true;
            }

            return false;
        }


        /// <summary>
        /// 检查申请台账是否存在
        /// </summary>
        /// <param name="docBudgetApplyID"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        private bool CheckApplyAccountIsExits(decimal docBudgetApplyID, string where, decimal BUDGETID_XID, decimal BUDGETORGID_XID)
        {
            // The where text is inserted as raw SQL. Each ledger is joined to its apply row so
            // that row's budget IDs can be compared with the ones the caller resolved.
            string sql = $@"select a.id,b.BUDGETID_XID,b.BUDGETORGID_XID,a.ISCANCELLED,a.ISINVALID
                            from Rate_DocBudgetApplyAccount a
                            join RATE_DOCBUDGETAPPLY b on b.ID=a.DOCBUDGETAPPLYID_XID
                             where DocBudgetApplyID_XID={docBudgetApplyID}
                            and {where}";
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                int accCnt = dt.Rows.Count;
                string errMsg = "";
                foreach (DataRow dr in dt.Rows)
                {
                    // With a split, a ledger is voided only when both its budget and its split
                    // differ from the caller's. Without a split, a differing budget is enough.
                    if (BUDGETORGID_XID > decimal.Zero)
                    {
                        //修改组织预算，预算与组织预算都需判断
                        if (Convert.ToDecimal(dr["BUDGETID_XID"]) != BUDGETID_XID && Convert.ToDecimal(dr["BUDGETORGID_XID"]) != BUDGETORGID_XID)
                        {
                            if (InvalidApplyAccount(
                                Convert.ToDecimal(dr["ID"]), out errMsg, $@"作废结转前台账。当前行指向的Rate_DocBudgetApply.BUDGETID_XID为【{Convert.ToDecimal(dr["BUDGETID_XID"])}】,BUDGETORGID_XID为【{Convert.ToDecimal(dr["BUDGETORGID_XID"])}】,与处理功能中冻结的预算（BUDGETID_XID【{BUDGETID_XID}】，BUDGETORGID_XID【{BUDGETORGID_XID}】）不一致"))
                            {
                                // A voided ledger no longer counts, and the method reports an
                                // existing ledger only if some active ledger is left. For example,
                                // an apply row on budget 10 carried forward to 20: the caller
                                // passes 20, the joined row says 10, so the ledger is voided and
                                // the freeze goes ahead on 20.
                                accCnt = accCnt - 1;
                            }
                        }
                    }
                    else
                    {
                        //只判断预算
                        if (Convert.ToDecimal(dr["BUDGETID_XID"]) != BUDGETID_XID)
                        {
                            if (InvalidApplyAccount(
                                 Convert.ToDecimal(dr["ID"]), out errMsg, $@"作废结转前台账。当前行指向的Rate_DocBudgetApply.BUDGETID_XID为【{Convert.ToDecimal(dr["BUDGETID_XID"])}】,与处理功能中冻结的预算ID【{BUDGETID_XID}】不一致"))
                            {
                                accCnt = accCnt - 1;
                            }
                        }
                    }
                }
                return accCnt > 0 ? true : false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 创建申请台账
        /// </summary>
        /// <param name="docBudgetApplyID"></param>
        /// <param name="isPaidAll"></param>
        /// <param name="applyAccount"></param>
        /// <returns></returns>
        private bool CreateApplyAccount(
            decimal docBudgetApplyID,
            bool isPaidAll,
            out RATE_DOCBUDGETAPPLYACCOUNT applyAccount)
        {
            // New ledgers start neither cancelled nor invalid. CreateSingle returning null is the
            // only failure reported.
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "Rate_DocBudgetApply的ID:" + docBudgetApplyID.ToString() + ",操作：创建申请台账");
            NameValueCollection insertValues = new NameValueCollection();
            insertValues.Add("DocBudgetApplyID_xID", docBudgetApplyID.ToString());
            insertValues.Add("IsPaidAll", isPaidAll ? "Y" : "N");

            insertValues.Add("CreateTime", DateTime.Now.ToString("yyyy/M/d HH:mm:ss"));
            insertValues.Add("IsInvalid", "N");
            insertValues.Add("IsCancelled", "N");
            AbstractDomainObject obj = RunServerFunction.DBFunction.CreateSingle(TB_DocBudgetApplyAccount, insertValues);
            if (obj != null)
            {
                applyAccount = (RATE_DOCBUDGETAPPLYACCOUNT)obj;
                return true;
            }
            else
            {
                applyAccount = null;
                return false;
            }
        }

        /// <summary>
        /// 取消申请冻结
        /// </summary>
        /// <param name="accID">申请台账ID</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        private bool CancelApplyAccount(decimal accID, out string errMsg, string ModifyDesc = "")
        {
            // Cancelling keeps IsInvalid "N", which is what separates it from InvalidApplyAccount.
            // Errors from the update come back in errMsg instead of being thrown.
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "台账ID:" + accID.ToString() + ",操作：取消申请台账 CancelApplyAccount");
            try
            {
                errMsg = "";
                string dateTypeSql = "getdate()";

                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {

                    dateTypeSql = "sysdate";
                }
                // ModifyDesc is added to the update only when it is not blank.
                string sql = string.Format("update {0} set IsCancelled='Y',CancelTime={1},IsInvalid='N' {2} where ID={3}",
                    TB_DocBudgetApplyAccount, dateTypeSql, string.IsNullOrWhiteSpace(ModifyDesc) ? "" : ",ModifyDesc='" + ModifyDesc + "'", accID);
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                return true;
            }
            catch (Exception err)
            {
                errMsg = err.Message;
                return false;
            }
        }

        /// <summary>
        /// 作废申请冻结
        /// </summary>
        /// <param name="accID">申请台账ID</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        private bool InvalidApplyAccount(decimal accID, out string errMsg, string ModifyDesc = "")
        {
            // Sets both IsCancelled and IsInvalid to "Y". The return path's skip test and the
            // freeze's active-ledger filter both rely on this pair of flags.
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "台账ID:" + accID.ToString() + ",操作：作废申请台账 InvalidApplyAccount");

            try
            {
                errMsg = "";
                string dateTypeSql = "getdate()";

                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {

                    dateTypeSql = "sysdate";
                }
                string sql = string.Format("update {0} set IsCancelled='Y',CancelTime={1},IsInvalid='Y' {2} where ID={3}",
                    TB_DocBudgetApplyAccount, dateTypeSql, string.IsNullOrWhiteSpace(ModifyDesc) ? "" : ",ModifyDesc='" + ModifyDesc + "'", accID);
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                return true;
            }
            catch (Exception err)
            {
                errMsg = err.Message;
                return false;
            }
        }


        /// <summary>
        /// 作废之前的台账记录
        /// </summary>
        /// <param name="tableName">台账表名</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        private bool InvalidOldAccount(string docType, decimal docId, string tableName, out string errMsg)
        {
            // Voids every still-valid row for this document type and ID in the named older ledger,
            // setting IsCancel and Invalid to "Y".
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "操作：作废旧申请台账 InvalidOldAccount");

            try
            {
                string dateTypeSql = "getdate()";
                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {

                    dateTypeSql = "sysdate";
                }
                errMsg = "";
                // The older ledgers use the column names IsCancel and Invalid rather than
                // IsCancelled and IsInvalid.
                string sql = string.Format("update " + tableName + " set IsCancel='Y',CancelTime=" + dateTypeSql + ",Invalid='Y' where DocID={0} and DocType='{1}' and Invalid='N' ", docId, docType?.Replace("'", "''"));
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                return true;
            }
            catch (Exception err)
            {
                errMsg = err.Message;
                return false;
            }
        }

        #endregion


        #region 单据支付关联预算记录

        /// <summary>
        /// 去单据支付关联的预算记录
        /// </summary>
        /// <param name="mainDocType">单据类型</param>
        /// <param name="mainDocID">单据ID</param>
        /// <param name="applyPayBudgetList">单据支付关联的预算记录，包括申请和支付记录</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        private bool GetAllDocBudgetPayApplies(string mainDocType, decimal mainDocID, out List<Rate_ApplyPayBudget> applyPayBudgetList, out string errMsg)
        {
            // Pay rows are found by the pay document's main table and ID. Each one is paired with
            // the apply row it points to through DocBudgetApplyID_xID.
            errMsg = "";
            applyPayBudgetList = new List<Rate_ApplyPayBudget>();

            var bTD = RunServerFunction.CardFunction.GetReceiptTypeByDocType(mainDocType);
            if (bTD == null)
            {
                errMsg = "找不到单据类型:" + mainDocType;
                return false;
            }
            string mainTableName = bTD.Sheet.GetMainPartSheet().Card.Name;
            DataTable dt = RunServerFunction.DBFunction.GetCardData(TB_DocBudgetPay,
                string.Format("PayMainDocTableName='{0}' and PayMainDocID={1}", mainTableName, mainDocID));
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var drPay = RunServerFunction.DBFunction.Select(TB_DocBudgetPay, Convert.ToDecimal(dr["ID"]));
                    var drApp = RunServerFunction.DBFunction.Select(TB_DocBudgetApply, Convert.ToDecimal(dr["DocBudgetApplyID_xID"]));
                    // Pairs where either load returns null are dropped, so the list can be shorter
                    // than the row count, or even empty while the method returns true.
                    if (drPay != null && drApp != null)
                    {
                        Rate_ApplyPayBudget applyPayBudget = new Rate_ApplyPayBudget();
                        applyPayBudget.DocBudgetPay = (RATE_DOCBUDGETPAY)drPay;
                        applyPayBudget.DocBudgetApply = (RATE_DOCBUDGETAPPLY)drApp;
                        applyPayBudgetList.Add(applyPayBudget);
                    }
                }
            }
            else
            {
                applyPayBudgetList = null;
                errMsg = "找不到单据 " + mainDocType + " ID:" + mainDocID.ToString() + " 的关联预算报销记录";
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 检查台账是否存在
        /// </summary>
        /// <param name="docBudgetPayID"></param>
        /// <returns></returns>
        private bool CheckPayAccountIsExits(decimal docBudgetPayID)
        {
            // Reports whether any pay ledger exists for the pay row, in any state.
            DataTable dt = RunServerFunction.DBFunction.GetCardData(TB_DocBudgetPayAccount, "DocBudgetPayID_XID=" + docBudgetPayID);
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查台账是否存在
        /// </summary>
        /// <param name="docBudgetPayID"></param>
        /// <param name="payAccount"></param>
        /// <returns></returns>
        private bool CheckPayAccountIsExits(decimal docBudgetPayID, out RATE_DOCBUDGETPAYACCOUNT payAccount)
        {
            payAccount = null;
            // Loads the first ledger row the query returns for the pay row, whatever its state.
            DataTable dt = RunServerFunction.DBFunction.GetCardData(TB_DocBudgetPayAccount, "DocBudgetPayID_XID=" + docBudgetPayID);
            if (dt != null && dt.Rows.Count > 0)
            {
                decimal acid = Convert.ToDecimal(dt.Rows[0]["ID"]);
                payAccount = (RATE_DOCBUDGETPAYACCOUNT)RunServerFunction.DBFunction.Select(TB_DocBudgetPayAccount, acid);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查台账是否存在
        /// </summary>
        /// <param name="docBudgetPayID"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        private bool CheckPayAccountIsExits(decimal docBudgetPayID, string where)
        {
            // The where text is appended as raw SQL after the pay-row condition.
            DataTable dt = RunServerFunction.DBFunction.GetCardData(TB_DocBudgetPayAccount, "DocBudgetPayID_XID=" + docBudgetPayID + " and " + where);
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 创建支付台账
        /// </summary>
        /// <param name="docBudgetPayID"></param>
        /// <param name="payAmount">支付金额</param>
        /// <param name="isPaid">是否支付成功</param>
        /// <param name="isTheLastPaid">本次支付是否全额支付</param>
        /// <param name="payAccount">返回的支付台账</param>
        /// <returns></returns>
        private bool CreatePayAccount(decimal docBudgetPayID, decimal payAmount, bool isPaid, bool isTheLastPaid, out RATE_DOCBUDGETPAYACCOUNT payAccount)
        {
            // DoPay passes isPaid false and isPayAll as isTheLastPaid. The amount is stored on the
            // ledger itself.
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "单据关联预算支付ID:" + docBudgetPayID.ToString() + ",操作：创建支付台账记录 CreatePayAccount");
            NameValueCollection insertValues = new NameValueCollection();
            insertValues.Add("DocBudgetPayID_xID", docBudgetPayID.ToString());
            insertValues.Add("IsPaid", isPaid ? "Y" : "N");
            insertValues.Add("IsTheLastPaid", isTheLastPaid ? "Y" : "N");
            insertValues.Add("PayAmount", payAmount.ToString());
            insertValues.Add("CreateTime", DateTime.Now.ToString("yyyy/M/d HH:mm:ss"));
            insertValues.Add("IsInvalid", "N");
            insertValues.Add("IsCancelled", "N");
            AbstractDomainObject obj = RunServerFunction.DBFunction.CreateSingle(TB_DocBudgetPayAccount, insertValues);
            if (obj != null)
            {
                payAccount = (RATE_DOCBUDGETPAYACCOUNT)obj;
                return true;
            }
            else
            {
                payAccount = null;
                return false;
            }
        }

        /// <summary>
        /// Adds one row to an older ledger table, stamped with the current time and written as
        /// neither cancelled nor invalid, with an empty CancelTime.
        /// </summary>
        private bool InsertAccount(string accountTable, string docid, string doctype, decimal amount, string opcategory, string ParentId, string ParentDoctype, string ajustAmount, string budgetid, string notes = "")
        {
            NameValueCollection insertValues = new NameValueCollection();
            string createtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            insertValues.Add("Amount", amount.ToString());
            insertValues.Add("DocID", docid);
            insertValues.Add("DocType", doctype);
            insertValues.Add("InsertTime", createtime);
            insertValues.Add("Invalid", "N");
            insertValues.Add("IsCancel", "N");
            insertValues.Add("CancelTime", "");
            insertValues.Add("Notes", notes);
            insertValues.Add("OpCategory", opcategory);
            insertValues.Add("ParentDoctype", ParentDoctype);
            insertValues.Add("ParentDocId", ParentId);
            insertValues.Add("BudgetId", budgetid);
            insertValues.Add("AjustAmount", ajustAmount);
            // Apply entries keep their amount as FrozenRemain, while every other category starts
            // at 0.
            if (opcategory == "申请")
            {
                insertValues.Add("FrozenRemain", amount.ToString());
            }
            else
            {
                insertValues.Add("FrozenRemain", "0");
            }
            var obj = RunServerFunction.DBFunction.CreateSingle(accountTable, insertValues);
            if (obj != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }



        /// <summary>
        /// 作废支付冻结
        /// </summary>
        /// <param name="accID">支付台账ID</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        private bool InvalidPayAccount(decimal accID, out string errMsg)
        {
            // Marks the pay ledger both cancelled and invalid, using the database's own current
            // time. Errors come back in errMsg instead of being thrown.
            errMsg = "";
            try
            {
                string dateTypeSql = "getdate()";

                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {

                    dateTypeSql = "sysdate";
                }
                string sql = string.Format("update " + TB_DocBudgetPayAccount + " set IsCancelled='Y',CancelTime=" + dateTypeSql + ",IsInvalid='Y' where ID={0}",
                    accID);
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                return true;
            }
            catch (Exception err)
            {
                errMsg = err.Message;
                return false;
            }
        }

        #endregion
        #region 普通业务单据的预算处理功能

        /// <summary>
        /// True when any Rate_DocBudgetPay row belongs to the given main table and document ID;
        /// used to let documents with pay rows only pass the apply batches.
        /// </summary>
        private bool IsHasDocBudgetPay(string mainDocTableName, decimal mainDocID)
        {
            bool ret = false;

            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,
                "select id from RATE_DOCBUDGETPAY where PAYMAINDOCTABLENAME='" + mainDocTableName + "' and PAYMAINDOCID=" + mainDocID.ToString()).Tables[0];
            if (dt.Rows.Count > 0)
            {
                ret = true;
            }
            return ret;
        }

        #endregion

        #endregion
        #endregion
        #endregion
    }
}
