/*
 * Recomputes a purchase request header's IsPreBuy flag after the header is updated. The flag
 * becomes "Y" when at least one detail line is marked IsPreBuy "Y" and that line's budget account
 * has a FrozenRemain of zero or less; otherwise it is "N". Any exception is reported through
 * Message and the hook returns false.
 */
using System;
using System.Linq;
using System.Data;
using PanSchema.DomainObject;
using PanServerExternalFunction;
using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;

namespace ValteRen
{
    /// <summary>
    ///请购物资需求单
    /// </summary>
    [ValteRenClass("Pur_BuyApply")]
    public class Pur_BuyApply : SyviVo
    {
        #region ISheetTask 成员

        public bool AfterUpdate()
        {
            try
            {
                DataRow _drSpr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                //购买申报单信息
                DataTable _dtBuyApplyL = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Pur_BuyApplyL where sheetpointer_xid=" + this.CurrentRecordID.ToString()).Tables[0];
                // Starts at "N" and can only switch to "Y", so one qualifying line is enough. A
                // header with no lines ends as "N".
                string _isPreBuy = "N";
                for (int i = 0; i < _dtBuyApplyL.Rows.Count; i++)
                {
                    string _budgetID = _dtBuyApplyL.Rows[i]["BudgetID"].ToString();
                    string _isPreBuy1 = _dtBuyApplyL.Rows[i]["IsPreBuy"].ToString();
                    if (_isPreBuy1 == "Y")
                    {
                        // Runs one scalar query per pre-buy line. A missing budget row or a null
                        // FrozenRemain makes decimal.Parse throw, which lands in the catch.
                        // Example: a remain of 0 sets "Y"; a remain of 150 leaves "N".
                        decimal _frozenRemain = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select FrozenRemain from rate_budgetaccount where id=" + _budgetID).ToString());
                        if (_frozenRemain <= 0)
                        {
                            _isPreBuy = "Y";
                        }
                    }
                }
                // Overwrites the header flag every time, even when it is unchanged.
                string _updateSql = "update Pur_BuyApply set IsPreBuy='" + _isPreBuy + "' where id=" + this.CurrentRecordID.ToString();
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, _updateSql);
                return true;
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                return false;
            }
        }
        #endregion
    }
}
