/*
 * Plug-in functions that run after expense-management document actions. One records a new borrow
 * request in a ledger, one applies a repayment to that ledger, and one checks configured amount
 * rules against the current record. Each public entry point runs its private worker through
 * DBFunction.ExecTx, and the caller sees any failure as an exception. All of them read DocType,
 * CardName and CurrentRecordID from the SyviVo base, so those must describe the document that
 * triggered the call.
 */
using System;
using System.Linq;
using System.Data;

using AlveLix;
using LogHelper = AlveLix.LogHelper;
using AlveLix.DBOperation;
using PanServerExternalFunction;
using VelnoNor.Core;
using PanSchema.DomainObject;


namespace govServerFunction
{
    [PanPluginClassAttr]
    public class PayServerFunction : SyviVo
    {
        /// <summary>
        /// Rejects any document type other than the borrow request before opening the transaction,
        /// so no ledger row is written for the wrong document.
        /// </summary>
        [PanPlugInFunctionAttr("写入借款申请台账", "支出管理", PlugInFunctionType.After, new string[] { })]
        public bool InsertBorrowMoneyAccount()
        {
             
            try
            {

                if (DocType != "借款申请")
                    throw new Exception("只能在借款申请单据挂此处理功能！"); 

                RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate(
                    delegate(object[] objs)
                    {
                        return Delegate_InsertBorrowMoneyAccount();
                    }));
 
            }
            catch (Exception ex)
            {
                // Failures from the type check or the transaction get a ledger prefix, are written
                // to the "PayServer" text log, and are rethrown as a new exception carrying only
                // that message.
                String Message = "借款申请台账：" + ex.Message;
                LogHelper.TextLogger.WriteLog("PayServer", Message);
                throw new Exception(Message);
            }
            return true;
        }

        private bool Delegate_InsertBorrowMoneyAccount()
        {

            // A new ledger row points at the current borrow record and starts as not repaid, with
            // a zero repaid amount, which UpdateBorrowMoneyAccount later accumulates.
            BEFORE_BORROWMONEYTZ tz = new BEFORE_BORROWMONEYTZ();
            tz.BorrowDocID_xID = CurrentRecordID;
            tz.InsertTime = System.DateTime.Now;
            tz.IsRepayment = "N"; //是否还款状态
            tz.RePaymentAmount = 0; //还款金额
            RunServerFunction.DBFunction.Insert(tz);
            return true;
        }

        /// <summary>
        /// Same pattern as the insert, but accepted only on repayment documents.
        /// </summary>
        [PanPlugInFunctionAttr("更新借款申请台账", "支出管理", PlugInFunctionType.After, new string[] { })]
        public bool UpdateBorrowMoneyAccount()
        {

            try
            {
                if (DocType != "还款申请")
                    throw new Exception("只能在还款申请单据挂此处理功能！");

                RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate(
                    delegate(object[] objs)
                    {
                        return Delegate_UpdateBorrowMoneyAccount();
                    }));

            }
            catch (Exception ex)
            {
                String Message = "借款申请台账：" + ex.Message;
                LogHelper.TextLogger.WriteLog("PayServer", Message);
                throw new Exception(Message);
            }
            return true;
        }

        private bool Delegate_UpdateBorrowMoneyAccount()
        {
            // Three lookups in a chain: repayment by current ID, then ledger by the repayment's
            // BorrowDocID_xID, then the borrow request by the ledger's BorrowDocID_xID. A missing
            // link throws, so the delegate fails before any update.
            AFTER_BORROWMONEY rp = (AFTER_BORROWMONEY)RunServerFunction.DBFunction.Select("AFTER_BORROWMONEY", CurrentRecordID);
            if (rp == null)
                throw new Exception("未获取到还款申请！" + CurrentRecordID);

            BEFORE_BORROWMONEYTZ tz = (BEFORE_BORROWMONEYTZ)RunServerFunction.DBFunction.Select("BEFORE_BORROWMONEYTZ", rp.BorrowDocID_xID.Value);
            if (tz == null)
                throw new Exception("未获取到借款申请台账！" + rp.BorrowDocID_xID.Value);

            // A ledger already flagged as fully repaid accepts no further repayments.
            if (tz.IsRepayment == "Y")
                throw new Exception("当前借款申请已还完！" + tz.ID);


            BEFORE_BORROWMONEY bf = (BEFORE_BORROWMONEY)RunServerFunction.DBFunction.Select("BEFORE_BORROWMONEY", tz.BorrowDocID_xID.Value);
            if (bf == null)
                throw new Exception("未获取到借款申请！" + tz.BorrowDocID_xID.Value);

            // Example: applied 1000, already repaid 600. A payment of 500 gives 1100 > 1000 and is
            // rejected, while 400 gives exactly 1000 and passes.
            if (rp.PaymentAmount.Value + tz.RePaymentAmount.Value > bf.ApplyAmount.Value)
                throw new Exception("您本次申请的还款金额已超出该笔借款的未还金额，请核时并修改！");
             

            // Because the check above blocks overshoot, reaching the applied amount exactly is
            // what flips the flag to "Y".
            tz.RePaymentAmount += rp.PaymentAmount; //累加还款金额
            //比较借款金额和还款金额是否一致判断是否还完款 是否修改还完款标志
            if (tz.RePaymentAmount.Value >= bf.ApplyAmount.Value)
                tz.IsRepayment = "Y";
            tz.UpdateTime = System.DateTime.Now;
            RunServerFunction.DBFunction.Update(tz);
            return true;
        }


        /// <summary>
        /// Unlike the ledger functions, this applies to any document type, and it rethrows only the
        /// message without logging.
        /// </summary>
        [PanPlugInFunctionAttr("金额信息验证", "支出管理", PlugInFunctionType.After, new string[] { })]
        public bool ValidateAmountEqual()
        {

            try
            {

                RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate(
                    delegate(object[] objs)
                    {
                        return Delegate_ValidateAmountEqual();
                    }));

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return true;
        }

        private bool Delegate_ValidateAmountEqual()
        {
            // Finds the rule header configured for the current DocType through the menu tree.
            // Doubling single quotes keeps the type inside the SQL literal, and a null result
            // means no rules apply.
            var objsheetpointer = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, string.Format("select a.ID from AD_AmountValidation a left join AD_MENUTREE b on a.DOCTYPE_XID = b.ID where DOCTYPE = '{0}'", (DocType ?? "").Replace("'", "''")));
            if (objsheetpointer == null)
                return true;
            // Only non-cancelled detail rows of that header are checked, and having none passes.
            DataTable dt = RunServerFunction.DBFunction.GetCardData("AD_AmountValidationMX", string.Format("AD_AmountValidationMX.SHEETPOINTER_XID={0} and CANCELLATION='N'", objsheetpointer));
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                return true;

            string result = "";
            // Counter that numbers the failed rules 1, 2, 3… in the combined message.
            int amount = 1;
            foreach (DataRow dr in dt.Rows)
            {
                string control = dr["Control"].ToString();
                // A rule with an empty control condition aborts the whole validation at once.
                if (control == "")
                {
                    throw new Exception("金额信息验证 控制条件不可为空");
                }
                // The control condition decides whether this rule applies to the current record at
                // all.
                bool boolres = RunServerFunction.DBFunction.GetExpressionResult(dr["Control"].ToString(), DocType, CardName, CurrentRecordID.ToString(), "");
                if (boolres)
                {
                    string L = GetExpressionValue(Convert.ToString(dr["LExpression"]), Convert.ToString(dr["LPSM"]), Convert.ToString(dr["LPara"]));
                    string R = GetExpressionValue(Convert.ToString(dr["RExpression"]), Convert.ToString(dr["RPSM"]), Convert.ToString(dr["RPara"]));
                    // The comparison is on text, so values that are numerically equal but
                    // formatted differently count as a mismatch.
                    if (L != R)
                    {
                        result += amount.ToString() + "、" + Convert.ToString(dr["Note"]) + "<br/>";
                        amount += 1;
                    }
                }
            }
            // All mismatches are reported together in one exception, joined with "<br/>".
            if (!string.IsNullOrWhiteSpace(result))
            {
                throw new Exception(result);
            }

            return true;
        }


        /// <summary>
        /// 根据表达式获取结果
        /// </summary>
        /// <param name="expression">表达式</param>
        /// <param name="psm">取法</param>
        /// <param name="para">参数</param>
        /// <returns></returns>
        private string GetExpressionValue(string expression, string psm, string para)
        {
            // A blank expression yields "" without reading the card, so two blank sides compare
            // equal. Otherwise the current card is reloaded and evaluated with psm and para, and
            // the expression text itself is not passed on.
            string result = "";
            if (!string.IsNullOrWhiteSpace(expression))
            {
                DataTable CurCard = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);
                try
                {
                    result = RunServerFunction.DBFunction.GetExpressionValue(CurCard, psm, para);
                }
                catch (System.Exception e)
                {
                    throw new System.Exception(e.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Same pattern as GetExpressionValue, but it returns a boolean and gives false for a blank
        /// expression.
        /// </summary>
        private bool DealBoolExpression(string expression, string psm, string para)
        {
            bool result = false;
            if (!string.IsNullOrWhiteSpace(expression))
            {
                DataTable CurCard = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);
                try
                {
                    result = RunServerFunction.DBFunction.DealBoolExpression(CurCard, psm, para);
                }
                catch (System.Exception e)
                {
                    throw new System.Exception(e.Message);
                }
            }
            return result;
        }
    }
}
