/*
 * Recomputes the parent purchase request header's IsPreBuy flag after a detail line is inserted or
 * updated. Both hooks follow the same steps. They read the saved line and check whether it is a
 * pre-buy line whose budget account has a FrozenRemain of zero or less. They then run one UPDATE
 * that sets the header to "Y" if that check passed or if any line of the same header meets the
 * same condition in the database, and to "N" otherwise. Errors go to Message and the hook returns
 * false.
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
    ///购买申报单明细
    /// </summary>
    [ValteRenClass("Pur_BuyApplyL")]
    public class Pur_BuyApplyL : SyviVo
    {
        #region ISheetTask 成员
        public bool AfterInsert()
        {
            try
            {
                DataRow _drL = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string _budgetID = _drL["BudgetID"].ToString();
                string _isPreBuy = _drL["IsPreBuy"].ToString();
                string _isPreBuy1 = "N";
                // Only lines marked "Y" need the budget lookup; any other line leaves _isPreBuy1
                // at "N".
                if (_isPreBuy == "Y")
                {
                    // decimal.Parse throws when the budget row is missing or FrozenRemain is null,
                    // and the catch turns that into a false return.
                    decimal _frozenRemain = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select FrozenRemain from rate_budgetaccount where id=" + _budgetID).ToString());
                    if (_frozenRemain <= 0)
                    {
                        _isPreBuy1 = "Y";
                    }
                }
                // The result for this line is OR-ed with an EXISTS over all lines of the header,
                // so the header stays "Y" while any qualifying sibling line remains. Example: this
                // line has a remain of 50 but a sibling's budget has a remain of 0, so the header
                // is "Y"; if neither qualifies, the header is "N". The inner join skips lines
                // whose BudgetID has no budget account row.
                string _updateSql = "update Pur_BuyApply set IsPreBuy=case when '" + _isPreBuy1 + "'='Y' or exists(select 1 from Pur_BuyApplyL l inner join rate_budgetaccount b on b.id=l.BudgetID where l.sheetpointer_xid=" + _drL["sheetpointer_xid"]?.ToString() + " and l.IsPreBuy='Y' and b.FrozenRemain<=0) then 'Y' else 'N' end where id=" + _drL["sheetpointer_xid"]?.ToString();
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, _updateSql);
                return true;
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                return false;
            }
        }

        public bool AfterUpdate()
        {
            try
            {
                // Repeats the insert logic, so a change to a line's IsPreBuy or BudgetID is
                // reflected on the header.
                DataRow _drL = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string _budgetID = _drL["BudgetID"].ToString();
                string _isPreBuy = _drL["IsPreBuy"].ToString();
                string _isPreBuy1 = "N";
                if (_isPreBuy == "Y")
                {
                    decimal _frozenRemain = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select FrozenRemain from rate_budgetaccount where id=" + _budgetID).ToString());
                    if (_frozenRemain <= 0)
                    {
                        _isPreBuy1 = "Y";
                    }
                }
                string _updateSql = "update Pur_BuyApply set IsPreBuy=case when '" + _isPreBuy1 + "'='Y' or exists(select 1 from Pur_BuyApplyL l inner join rate_budgetaccount b on b.id=l.BudgetID where l.sheetpointer_xid=" + _drL["sheetpointer_xid"]?.ToString() + " and l.IsPreBuy='Y' and b.FrozenRemain<=0) then 'Y' else 'N' end where id=" + _drL["sheetpointer_xid"]?.ToString();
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
