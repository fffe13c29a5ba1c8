/*
 * Server hooks for budget-payment rows that keep budget applications and fund-account paid flags
 * in step as payments are inserted, edited or deleted. Each hook reloads the current record and
 * its RATE_DOCBUDGETAPPLY, then takes one of two paths. Contract settlement payments run the
 * "作废单据预算返还2" executive, shift the application's amounts by PayAmount, and run the "预算申请扣减2_程序"
 * executive. Other payments set Rate_FundAccount.ispaid. AfterInsert and AfterUpdate add the
 * amount or mark the account paid, while BeforeUpdate and BeforeDelete subtract it or mark it
 * unpaid, so an edit is undone and then reapplied. Each hook reports exceptions through Message
 * and returns false.
 */
using SelvaNo;
using SelvaNo.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using VelnoNor;
using VelnoNor.Attributes;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using PanServerExternalFunction;


namespace ValteRen
{
    /// <summary>
    /// The hooks read the row named by the inherited CardName and CurrentRecordID and report
    /// failures through the inherited Message.
    /// </summary>
    [ValteRenClassAttribute("Rate_DocBudgetPay")]
    public class Rate_DocBudgetPay : SyviVo
    {
        /// <summary>
        /// Applies a newly inserted payment. For contract settlements it adds PayAmount to the
        /// application. Otherwise it marks fund accounts paid once every payment row of the same
        /// pay document counts as complete.
        /// </summary>
        public bool AfterInsert()
        {
            try
            {
                // Rows[0] throws if the record is missing, and the catch turns that into a false
                // result.
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string payMainDocTableName = dr["PayMainDocTableName"].ToString();
                string payMainDocID = dr["PayMainDocID"].ToString();
                string docBudgetApplyID = dr["DOCBUDGETAPPLYID_XID"].ToString();
                // The apply id is parsed as decimal first, so a blank or non-numeric
                // DOCBUDGETAPPLYID_XID throws instead of reaching the lookup.
                RATE_DOCBUDGETAPPLY drb = this.RunServerFunction.DBFunction.SelectEntity<RATE_DOCBUDGETAPPLY>(decimal.Parse(docBudgetApplyID));
                // Contract settlement payments never reach the fund-account logic below, because
                // this branch always returns true.
                if (payMainDocTableName == "C_ContractSettleApply")
                {
                    DataRow drc = this.RunServerFunction.DBFunction.GetCardData("C_ContractSettleApply", decimal.Parse(payMainDocID)).Rows[0];
                    //获取合同结算申请父表合同ID关联的合同
                    C_CONTRACTACCOUNT cc = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTACCOUNT>(decimal.Parse(drc["ContractCode_xID"].ToString()));
                    //根据父表ID找到单页审批
                    C_CONTRACTAPPROVAL ca = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(cc.BillCode_xID.Value);
                    string IsRationPay = drc["IsRationPay"].ToString();
                    string IsOutline = drc["IsOutline"].ToString();
                    // flag ends up true when IsOutline is "Y" or the approval's ContractAmount is
                    // 0. The IsRationPay test can only pass when the ContractAmount test also
                    // passes, so it does not change the outcome.
                    bool flag = false;
                    if (IsOutline == "Y")flag = true;
                    if (IsRationPay == "Y" && ca.ContractAmount == 0) flag = true;
                    if (ca.ContractAmount == 0) flag = true;
                    if (flag)
                    {
                        //会签关闭调用返还函数
                        string ls_result = "";
                        object[] ParaValue1 = new object[0];
                        // The name array carries the label "合同审批" and the approval id, and the
                        // value array is empty; the second executive gets the same pair.
                        object[] ParaName1 = { "合同审批", ca.ID.ToString() };
                        // The return executive runs before the amount update and the deduction
                        // executive runs after it, so the amount change always falls between the
                        // two calls.
                        if (this.RunServerFunction.SystemFunction.RunExecutive("作废单据预算返还2", ref ParaName1, ref ParaValue1, ref ls_result))
                        {

                        }
                        // Parsing and reprinting PayAmount keeps only a number in the SQL text.
                        // For example, PayAmount 500 on an application with applyamount 1000 and
                        // PaidRemainAmount 200 gives 1500 and 700, and IsPaidAll is reset to 'N'.
                        string amt = decimal.Parse(dr["PayAmount"].ToString()).ToString();
                        string sql = "update RATE_DOCBUDGETapply set applyamount=applyamount+" + amt + ",PaidRemainAmount=PaidRemainAmount+" + amt + ",IsPaidAll='N' where id=" + drb.ID.ToString();
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        //调用预算申请扣减
                        string ls_result2 = "";
                        object[] ParaValue2 = new object[0];
                        object[] ParaName2 = { "合同审批", ca.ID.ToString() };
                        if (this.RunServerFunction.SystemFunction.RunExecutive("预算申请扣减2_程序", ref ParaName2, ref ParaValue2, ref ls_result2))
                        {

                        }
                    }
                    return true;
                }

                //更新关联预算申请已支付完毕
                int num1 = 0;
                // Collects every payment row that shares this row's pay document (same id and
                // table name), including the row just inserted.
                string sql1 = "select * from RATE_DOCBUDGETPAY where PAYMAINDOCID=" + decimal.Parse(payMainDocID).ToString() + " and PAYMAINDOCTABLENAME='" + EscapeSql(payMainDocTableName) + "'";
                DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    DataRow dr1 = dt.Rows[j];
                    RATE_DOCBUDGETAPPLY drbe = this.RunServerFunction.DBFunction.SelectEntity<RATE_DOCBUDGETAPPLY>(decimal.Parse(dr1["DOCBUDGETAPPLYID_XID"].ToString()));

                    // Sums PayAmount over all payment rows of that application, not only the rows
                    // for this pay document.
                    object a = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select sum(PayAmount) from RATE_DOCBUDGETPAY where DocBudgetApplyID_xID=" + drbe.ID.ToString());
                    decimal c = decimal.Parse(a.ToString());
                    // A row counts as complete when it is flagged IsPayAll 'Y' or when the summed
                    // payments reach the application's PaidRemainAmount. For example, with 1000
                    // remaining, payments of 600 and 400 count, but 600 alone does not.
                    // PaidRemainAmount.Value throws if it is null.
                    if (dr1["IsPayAll"].ToString().Equals("Y") || c >= drbe.PaidRemainAmount.Value)
                    {
                        num1 = num1 + 1;
                    }
                }
                // Fund accounts are marked paid only when every row counted as complete; a single
                // incomplete row leaves all of them untouched.
                if (num1 == dt.Rows.Count)
                {
                    List<PanReceiptType> prts = SelvaNo.PanRoleStructure.GetAllDocTypes();
                    string doctype = "";
                    // Finds the document type whose main sheet card name equals the application's
                    // MainDocTableName. The loop does not break, so the last match wins.
                    for (int j = 0; j < prts.Count; j++)
                    {
                        if (prts[j].Sheet.GetMainPartSheet().Card.Name == drb.MainDocTableName)
                        {
                            doctype = prts[j].Name;
                        }
                    }
                    // Each row's own application supplies the MainDocID, but the doctype always
                    // comes from this record's application.
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        DataRow dr1 = dt.Rows[j];
                        RATE_DOCBUDGETAPPLY drbe = this.RunServerFunction.DBFunction.SelectEntity<RATE_DOCBUDGETAPPLY>(decimal.Parse(dr1["DOCBUDGETAPPLYID_XID"].ToString()));
                        string sql100 = "update Rate_FundAccount set ispaid='Y' where docid=" + drbe.MainDocID.ToString() + " and budgetdoctype='" + EscapeSql(doctype) + "'";
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql100);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing row or a failed parse, is surfaced through
                // Message. Statements already executed are not reversed here.
                this.Message = ex.Message;
                return false;
            }
            
        }
        /// <summary>
        /// Reverses the stored payment before an edit. For contract settlements it subtracts
        /// PayAmount from the application. Otherwise it marks the application's fund account unpaid
        /// with no completeness check, leaving AfterUpdate to decide whether to set it again.
        /// </summary>
        public bool BeforeUpdate()
        {
            //更新关联预算申请未支付完毕
            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string payMainDocTableName = dr["PayMainDocTableName"].ToString();
                string payMainDocID = dr["PayMainDocID"].ToString();
                string docBudgetApplyID = dr["DOCBUDGETAPPLYID_XID"].ToString();
                RATE_DOCBUDGETAPPLY drb = this.RunServerFunction.DBFunction.SelectEntity<RATE_DOCBUDGETAPPLY>(decimal.Parse(docBudgetApplyID));
                if (payMainDocTableName == "C_ContractSettleApply")
                {
                    DataRow drc = this.RunServerFunction.DBFunction.GetCardData("C_ContractSettleApply", decimal.Parse(payMainDocID)).Rows[0];
                    //获取合同结算申请父表合同ID关联的合同
                    C_CONTRACTACCOUNT cc = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTACCOUNT>(decimal.Parse(drc["ContractCode_xID"].ToString()));
                    //根据父表ID找到单页审批
                    C_CONTRACTAPPROVAL ca = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(cc.BillCode_xID.Value);
                    string IsRationPay = drc["IsRationPay"].ToString();
                    string IsOutline = drc["IsOutline"].ToString();
                    bool flag = false;
                    if (IsOutline == "Y") flag = true;
                    if (IsRationPay == "Y" && ca.ContractAmount == 0) flag = true;
                    if (ca.ContractAmount == 0) flag = true;
                    if (flag)
                    {
                        //会签关闭调用返还函数
                        string ls_result = "";
                        object[] ParaValue1 = new object[0];
                        object[] ParaName1 = { "合同审批", ca.ID.ToString() };
                        if (this.RunServerFunction.SystemFunction.RunExecutive("作废单据预算返还2", ref ParaName1, ref ParaValue1, ref ls_result))
                        {

                        }
                        string amt = decimal.Parse(dr["PayAmount"].ToString()).ToString();
                        // This is the minus form of AfterInsert's update; for example, applyamount
                        // 1500 with PayAmount 500 goes back to 1000. IsPaidAll is set to 'N' here
                        // as well.
                        string sql = "update RATE_DOCBUDGETapply set applyamount=applyamount-" + amt + ",PaidRemainAmount=PaidRemainAmount-" + amt + ",IsPaidAll='N' where id=" + drb.ID.ToString();
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        //调用预算申请扣减
                        string ls_result2 = "";
                        object[] ParaValue2 = new object[0];
                        object[] ParaName2 = { "合同审批", ca.ID.ToString() };
                        if (this.RunServerFunction.SystemFunction.RunExecutive("预算申请扣减2_程序", ref ParaName2, ref ParaValue2, ref ls_result2))
                        {

                        }
                    }
                    return true;
                }
                // Same doc type lookup as in AfterInsert, where the last match wins.
                List<PanReceiptType> prts = SelvaNo.PanRoleStructure.GetAllDocTypes();
                string doctype = "";
                for (int j = 0; j < prts.Count; j++)
                {
                    if (prts[j].Sheet.GetMainPartSheet().Card.Name == drb.MainDocTableName)
                    {
                        doctype = prts[j].Name;
                    }
                }
                // Only this record's own application document is reset, not the other applications
                // that share the pay document.
                string sql100 = "update Rate_FundAccount set ispaid='N' where docid=" + drb.MainDocID.ToString() + " and budgetdoctype='" + EscapeSql(doctype) + "'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql100);
                return true;
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                return false;
            }
           
        }

        /// <summary>
        /// Reapplies the edited payment with AfterInsert's rules. It adds PayAmount for contract
        /// settlements; otherwise it re-marks fund accounts paid when every payment row of the pay
        /// document is complete.
        /// </summary>
        public bool AfterUpdate()
        {
            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string payMainDocTableName = dr["PayMainDocTableName"].ToString();
                string payMainDocID = dr["PayMainDocID"].ToString();
                string docBudgetApplyID = dr["DOCBUDGETAPPLYID_XID"].ToString();
                RATE_DOCBUDGETAPPLY drb = this.RunServerFunction.DBFunction.SelectEntity<RATE_DOCBUDGETAPPLY>(decimal.Parse(docBudgetApplyID));
                if (payMainDocTableName == "C_ContractSettleApply")
                {
                    DataRow drc = this.RunServerFunction.DBFunction.GetCardData("C_ContractSettleApply", decimal.Parse(payMainDocID)).Rows[0];
                    //获取合同结算申请父表合同ID关联的合同
                    C_CONTRACTACCOUNT cc = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTACCOUNT>(decimal.Parse(drc["ContractCode_xID"].ToString()));
                    //根据父表ID找到单页审批
                    C_CONTRACTAPPROVAL ca = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(cc.BillCode_xID.Value);
                    string IsRationPay = drc["IsRationPay"].ToString();
                    string IsOutline = drc["IsOutline"].ToString();
                    bool flag = false;
                    if (IsOutline == "Y") flag = true;
                    if (IsRationPay == "Y" && ca.ContractAmount == 0) flag = true;
                    if (ca.ContractAmount == 0) flag = true;
                    if (flag)
                    {
                        //会签关闭调用返还函数
                        string ls_result = "";
                        object[] ParaValue1 = new object[0];
                        object[] ParaName1 = { "合同审批", ca.ID.ToString() };
                        if (this.RunServerFunction.SystemFunction.RunExecutive("作废单据预算返还2", ref ParaName1, ref ParaValue1, ref ls_result))
                        {

                        }
                        string amt = decimal.Parse(dr["PayAmount"].ToString()).ToString();
                        // Adds PayAmount after BeforeUpdate subtracted it. If BeforeUpdate removed
                        // 500 and this adds 700, applyamount moves by +200 in all.
                        string sqlApply = "update RATE_DOCBUDGETapply set applyamount=applyamount+" + amt + ",PaidRemainAmount=PaidRemainAmount+" + amt + ",IsPaidAll='N' where id=" + drb.ID.ToString();
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sqlApply);
                        //调用预算申请扣减
                        string ls_result2 = "";
                        object[] ParaValue2 = new object[0];
                        object[] ParaName2 = { "合同审批", ca.ID.ToString() };
                        if (this.RunServerFunction.SystemFunction.RunExecutive("预算申请扣减2_程序", ref ParaName2, ref ParaValue2, ref ls_result2))
                        {

                        }
                    }
                    return true;
                }

                //更新关联预算申请已支付完毕
                string sql100 = "select * from RATE_DOCBUDGETAPPLY where MainDocTableName='"+EscapeSql(drb.MainDocTableName)+"' and MainDocID="+drb.MainDocID.ToString()+" and IsPaidAll='N'";
                int num100 = 0;
                DataTable dt100 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql100).Tables[0];
                    // The completeness test repeats AfterInsert's. Every payment row of this pay
                    // document must be flagged IsPayAll or have its application's payments reach
                    // PaidRemainAmount.
                    string sql = "select * from RATE_DOCBUDGETPAY where PAYMAINDOCID=" + decimal.Parse(payMainDocID).ToString() + " and PAYMAINDOCTABLENAME='" + EscapeSql(payMainDocTableName) + "'";
                    DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    for (int j = 0; j < dt.Rows.Count; j++)
                    {
                        DataRow dr1 = dt.Rows[j];
                        RATE_DOCBUDGETAPPLY drbe = this.RunServerFunction.DBFunction.SelectEntity<RATE_DOCBUDGETAPPLY>(decimal.Parse(dr1["DOCBUDGETAPPLYID_XID"].ToString()));
                        
                        object a = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select sum(PayAmount) from RATE_DOCBUDGETPAY where DocBudgetApplyID_xID=" + drbe.ID.ToString());
                        decimal c = decimal.Parse(a.ToString());
                        if (dr1["IsPayAll"].ToString().Equals("Y") || c >= drbe.PaidRemainAmount.Value)
                        {
                            num100 = num100 + 1;
                        }
                    }
                    // All-or-nothing, as in AfterInsert; this is what can turn the unpaid flag set
                    // by BeforeUpdate back to paid.
                    if (num100 == dt.Rows.Count)
                    {
                        List<PanReceiptType> prts = SelvaNo.PanRoleStructure.GetAllDocTypes();
                        string doctype = "";
                        for (int j = 0; j < prts.Count; j++)
                        {
                            if (prts[j].Sheet.GetMainPartSheet().Card.Name == drb.MainDocTableName)
                            {
                                doctype = prts[j].Name;
                            }
                        }
                        for (int j = 0; j < dt.Rows.Count; j++)
                        {
                            DataRow dr1 = dt.Rows[j];
                            RATE_DOCBUDGETAPPLY drbe = this.RunServerFunction.DBFunction.SelectEntity<RATE_DOCBUDGETAPPLY>(decimal.Parse(dr1["DOCBUDGETAPPLYID_XID"].ToString()));
                            string sql200 = "update Rate_FundAccount set ispaid='Y' where docid=" + drbe.MainDocID.ToString() + " and budgetdoctype='" + EscapeSql(doctype) + "'";
                            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql200);
                        }
                    }
                return true;
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Undoes a payment before it is removed, in the same way as BeforeUpdate.
        /// </summary>
        public bool BeforeDelete()
        {
            //删除预算领用金额时，更新业务单据领用申请，领用状态为未领用
            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string payMainDocTableName = dr["PayMainDocTableName"].ToString();
                string payMainDocID = dr["PayMainDocID"].ToString();
                string docBudgetApplyID = dr["DOCBUDGETAPPLYID_XID"].ToString();
                RATE_DOCBUDGETAPPLY drb = this.RunServerFunction.DBFunction.SelectEntity<RATE_DOCBUDGETAPPLY>(decimal.Parse(docBudgetApplyID));
                // When no application is found, nothing is changed and the hook still returns
                // true.
                if (drb != null)
                {
                    if (payMainDocTableName == "C_ContractSettleApply")
                    {
                        DataRow drc = this.RunServerFunction.DBFunction.GetCardData("C_ContractSettleApply", decimal.Parse(payMainDocID)).Rows[0];
                        //获取合同结算申请父表合同ID关联的合同
                        C_CONTRACTACCOUNT cc = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTACCOUNT>(decimal.Parse(drc["ContractCode_xID"].ToString()));
                        //根据父表ID找到单页审批
                        C_CONTRACTAPPROVAL ca = this.RunServerFunction.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(cc.BillCode_xID.Value);
                        string IsRationPay = drc["IsRationPay"].ToString();
                        string IsOutline = drc["IsOutline"].ToString();
                        bool flag = false;
                        if (IsOutline == "Y") flag = true;
                        if (IsRationPay == "Y" && ca.ContractAmount == 0) flag = true;
                        if (ca.ContractAmount == 0) flag = true;
                        if (flag)
                        {
                            //会签关闭调用返还函数
                            string ls_result = "";
                            object[] ParaValue1 = new object[0];
                            object[] ParaName1 = { "合同审批", ca.ID.ToString() };
                            if (this.RunServerFunction.SystemFunction.RunExecutive("作废单据预算返还2", ref ParaName1, ref ParaValue1, ref ls_result))
                            {

                            }
                            string amt = decimal.Parse(dr["PayAmount"].ToString()).ToString();
                            // Subtracts PayAmount; for example, applyamount 1000 with PayAmount
                            // 300 becomes 700.
                            string sql = "update RATE_DOCBUDGETapply set applyamount=applyamount-" + amt + ",PaidRemainAmount=PaidRemainAmount-" + amt + ",IsPaidAll='N' where id=" + drb.ID.ToString();
                            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                            //调用预算申请扣减
                            string ls_result2 = "";
                            object[] ParaValue2 = new object[0];
                            object[] ParaName2 = { "合同审批", ca.ID.ToString() };
                            if (this.RunServerFunction.SystemFunction.RunExecutive("预算申请扣减2_程序", ref ParaName2, ref ParaValue2, ref ls_result2))
                            {

                            }
                        }
                        return true;
                    }
                    List<PanReceiptType> prts = SelvaNo.PanRoleStructure.GetAllDocTypes();
                    string doctype = "";
                    for (int j = 0; j < prts.Count; j++)
                    {
                        if (prts[j].Sheet.GetMainPartSheet().Card.Name == drb.MainDocTableName)
                        {
                            doctype = prts[j].Name;
                        }
                    }
                    // The application's document is marked unpaid unconditionally, whatever the
                    // other payment rows hold.
                    string sql100 = "update Rate_FundAccount set ispaid='N' where docid=" + drb.MainDocID.ToString() + " and budgetdoctype='" + EscapeSql(doctype) + "'";
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql100);
                }
                return true;

            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes so a text value stays inside its quoted SQL literal, turning a'b
        /// into a''b; null becomes an empty string. Numeric values in these queries are checked by
        /// decimal.Parse instead.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
