/*
 * Server hooks for contract-signing lines that draw down the remaining amount of the purchase
 * application line they point to, but only when the parent Pur_BuyApply has IsNeedBid 'Y'.
 * AfterInsert and AfterUpdate reject an amount larger than RemainAmount and subtract the amount
 * otherwise. Unless IsSJWC is 'Y', they then mark the application's fund account paid once no
 * sibling line has anything left. BeforeUpdate and BeforeDelete add the amount back and mark the
 * fund account unpaid, so an edit restores the line and then draws it down again. Failures are
 * reported through Message with a false result.
 */
using System;
using System.Linq;
using System.Data;
using VelnoNor;
using VelnoNor.Attributes;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using PanServerExternalFunction;

namespace ValteRen
{
    [ValteRenClassAttribute("XZ_HTCGSQMXBudget")]
    public class XZ_HTCGSQMXBudget : SyviVo
    {
        /// <summary>
        /// Validates a new contract amount against its purchase line and applies it. Applications
        /// without bidding pass through untouched.
        /// </summary>
        public bool AfterInsert()
        {
            try
            {
                DataRow dr = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];
                // Parsing and reprinting the id ensures that only a number is spliced into the
                // queries below; a non-numeric value throws into the catch.
                string purBuyApplyLID_xID = decimal.Parse(dr["PurBuyApplyLID_xID"].ToString()).ToString();
                decimal ContractAmount = decimal.Parse(dr["ContractAmount"].ToString());
                string IsSJWC = dr["IsSJWC"].ToString();
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select RemainAmount,sheetpointer_xid from Pur_BuyApplyL where id=" + purBuyApplyLID_xID).Tables[0];
                DataRow dr1 = dt.Rows[0];
                decimal RemainAmount = decimal.Parse(dr1["RemainAmount"].ToString());
                string sheetpointer_xid = dr1["sheetpointer_xid"].ToString();
                DataTable dt1 = RunServerFunction.DBFunction.GetCardData("Pur_BuyApply", decimal.Parse(sheetpointer_xid));
                string IsNeedBid = dt1.Rows[0]["IsNeedBid"].ToString();
                // Only applications with IsNeedBid 'Y' track RemainAmount; any other value returns
                // true with no change.
                if (IsNeedBid == "Y")
                {
                    // For example, RemainAmount 800 with ContractAmount 900 is refused with the
                    // message and nothing is written, while 300 passes.
                    if (ContractAmount > RemainAmount)
                    {
                        Message = "本次合同签订额【" + ContractAmount.ToString() + "】大于可签合同额【" + RemainAmount.ToString() + "】,无法签订！";
                        return false;
                    }
                    //父表已领金额回写
                    string sql100 = "update Pur_BuyApplyL set RemainAmount=RemainAmount-" + ContractAmount.ToString() + " where id=" + purBuyApplyLID_xID;
                    // With RemainAmount 800 and ContractAmount 300, the line is left with 500.
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql100);
                    //如果子表都已签合同，更新预算申请单据，集中采购领用，给领用状态为已领用
                    if (IsSJWC != "Y")
                    {
                        // Looks for any line of the same application that still has an amount to
                        // sign. Zero rows means the whole application is covered, including the
                        // line just reduced.
                        string sql200 = "select id from Pur_BuyApplyL where sheetpointer_xid=" + sheetpointer_xid + " and RemainAmount>0";
                        DataTable dt2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql200).Tables[0];
                        if (dt2.Rows.Count == 0)
                        {
                            // The application's billcode, not its id, selects the Rate_FundAccount
                            // row, together with the fixed doc type '采购申请'.
                            string sql600 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select billcode from Pur_BuyApply where id=" + sheetpointer_xid).ToString();
                            string sql700 = "update Rate_FundAccount set ispaid='Y' where budgetcode='" + EscapeSql(sql600) + "' and BUDGETDOCTYPE='采购申请'";
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql700);
                        }
                    }
                }
                else
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Returns the stored contract amount to the purchase line before an edit and marks the
        /// fund account unpaid without checking siblings. AfterUpdate then re-checks the new amount
        /// and draws it down again.
        /// </summary>
        public bool BeforeUpdate()
        {
            try
            {
                DataRow dr = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];
                string purBuyApplyLID_xID = decimal.Parse(dr["PurBuyApplyLID_xID"].ToString()).ToString();
                decimal ContractAmount = decimal.Parse(dr["ContractAmount"].ToString());
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select RemainAmount,sheetpointer_xid from Pur_BuyApplyL where id=" + purBuyApplyLID_xID).Tables[0];
                DataRow dr1 = dt.Rows[0];
                string sheetpointer_xid = dr1["sheetpointer_xid"].ToString();
                DataTable dt1 = RunServerFunction.DBFunction.GetCardData("Pur_BuyApply", decimal.Parse(sheetpointer_xid));
                string IsNeedBid = dt1.Rows[0]["IsNeedBid"].ToString();
                if (IsNeedBid == "Y")
                {
                    //父表已领金额回写
                    string sql100 = "update Pur_BuyApplyL set RemainAmount=RemainAmount+" + ContractAmount.ToString() + " where id=" + purBuyApplyLID_xID;
                    // For example, a line at 500 with a stored ContractAmount of 300 goes back to
                    // 800, so AfterUpdate validates the new amount against 800.
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql100);
                    //未领用
                    string sql777 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select billcode from Pur_BuyApply where id=" + sheetpointer_xid).ToString();
                    // The unpaid flag is set for the whole application even if every other line is
                    // still fully signed.
                    string sql555 = "update Rate_FundAccount set ispaid='N' where budgetcode='" + EscapeSql(sql777) + "' and BUDGETDOCTYPE='采购申请'";
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql555);
                }
                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// Runs the same steps as AfterInsert, but against the RemainAmount that BeforeUpdate
        /// restored. For example, a restored 800 with a new amount of 400 leaves 500, while 900 is
        /// refused.
        /// </summary>
        public bool AfterUpdate()
        {
            try
            {
                DataRow dr = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];
                string purBuyApplyLID_xID = decimal.Parse(dr["PurBuyApplyLID_xID"].ToString()).ToString();
                decimal ContractAmount = decimal.Parse(dr["ContractAmount"].ToString());
                string IsSJWC = dr["IsSJWC"].ToString();
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select RemainAmount,sheetpointer_xid from Pur_BuyApplyL where id=" + purBuyApplyLID_xID).Tables[0];
                DataRow dr1 = dt.Rows[0];
                decimal RemainAmount = decimal.Parse(dr1["RemainAmount"].ToString());
                string sheetpointer_xid = dr1["sheetpointer_xid"].ToString();
                DataTable dt1 = RunServerFunction.DBFunction.GetCardData("Pur_BuyApply", decimal.Parse(sheetpointer_xid));
                string IsNeedBid = dt1.Rows[0]["IsNeedBid"].ToString();
                if (IsNeedBid == "Y")
                {
                    // The refusal compares against the freshly read RemainAmount, which already
                    // includes the amount BeforeUpdate gave back.
                    if (ContractAmount > RemainAmount)
                    {
                        Message = "本次合同签订额【" + ContractAmount.ToString() + "】大于可签合同额【" + RemainAmount.ToString() + "】,无法签订！";
                        return false;
                    }
                    //父表已领金额回写
                    string sql100 = "update Pur_BuyApplyL set RemainAmount=RemainAmount-" + ContractAmount.ToString() + " where id=" + purBuyApplyLID_xID;
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql100);
                    //如果子表都已签合同，更新预算申请单据，集中采购领用，给领用状态为已领用
                    if (IsSJWC != "Y")
                    {
                        // When IsSJWC is 'Y', the completion check is skipped, so the fund account
                        // keeps the unpaid flag that BeforeUpdate set.
                        string sql200 = "select id from Pur_BuyApplyL where sheetpointer_xid=" + sheetpointer_xid + " and RemainAmount>0";
                        DataTable dt2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql200).Tables[0];
                        if (dt2.Rows.Count == 0)
                        {
                            string sql777 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select billcode from Pur_BuyApply where id=" + sheetpointer_xid).ToString();
                            string sql555 = "update Rate_FundAccount set ispaid='Y' where budgetcode='" + EscapeSql(sql777) + "' and BUDGETDOCTYPE='采购申请'";
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql555);
                        }
                    }
                }
                else
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Gives the deleted contract amount back to its purchase line and marks the application's
        /// fund account unpaid, mirroring BeforeUpdate.
        /// </summary>
        public bool BeforeDelete()
        {
            try
            {
                DataRow dr = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];
                string purBuyApplyLID_xID = decimal.Parse(dr["PurBuyApplyLID_xID"].ToString()).ToString();
                decimal ContractAmount = decimal.Parse(dr["ContractAmount"].ToString());
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select RemainAmount,sheetpointer_xid from Pur_BuyApplyL where id=" + purBuyApplyLID_xID).Tables[0];
                DataRow dr1 = dt.Rows[0];
                string sheetpointer_xid = dr1["sheetpointer_xid"].ToString();
                DataTable dt1 = RunServerFunction.DBFunction.GetCardData("Pur_BuyApply", decimal.Parse(sheetpointer_xid));
                string IsNeedBid = dt1.Rows[0]["IsNeedBid"].ToString();
                if (IsNeedBid == "Y")
                {
                    //父表已领金额回写
                    string sql100 = "update Pur_BuyApplyL set RemainAmount=RemainAmount+" + ContractAmount.ToString() + " where id=" + purBuyApplyLID_xID;
                    // For example, a line at 0 with ContractAmount 300 returns to 300, so it
                    // appears again in the RemainAmount>0 check used by the insert and update
                    // hooks.
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql100);
                    //未领用
                    string sql777 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select billcode from Pur_BuyApply where id=" + sheetpointer_xid).ToString();
                    string sql555 = "update Rate_FundAccount set ispaid='N' where budgetcode='" + EscapeSql(sql777) + "' and BUDGETDOCTYPE='采购申请'";
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql555);
                }
                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes in billcode values placed inside quoted SQL literals, and turns
        /// null into an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
