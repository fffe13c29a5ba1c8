/*
 * Keeps the amount of a Rate_BudgetReportTwoDown record equal to the sum of TwoDownAmonut over its
 * detail rows in RATE_BUDGETREPORTAGAINLTWODOWN, linked through SheetPointer_xID. Insert and
 * update recompute the full sum, while delete subtracts the single row's amount before the row
 * goes.
 */
using System;
using System.Data;
using AlveLix;
using VelnoNor;
using VelnoNor.Core;
using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;
using PanSchema.DomainObject;
namespace ValteRen {
   [ValteRenClass("Rate_BudgetReportAgainLTwoDown")]
   public class Rate_BudgetReportAgainLTwoDown:PanServerExternalFunction.SyviVo {
      	/// <summary>
      	/// 触发事件 - 新增后
      	/// </summary>
      	/// <returns>布尔型</returns>
      	public bool AfterInsert()
      	 {
      	  try {
                 RATE_BUDGETREPORTAGAINLTWODOWN entity = (RATE_BUDGETREPORTAGAINLTWODOWN)CurrentDataObj;
                 // A missing parent pointer falls back to 0, so the sum and the update then use id
                 // 0.
                 decimal sheetpointer_xid = entity.SheetPointer_xID.HasValue ? entity.SheetPointer_xID.Value : decimal.Zero;

                 decimal p = 0;

                 // Reads all detail rows of the same parent, including the one just inserted.
                 DataTable dt = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, @"select * from RATE_BUDGETREPORTAGAINLTWODOWN where SheetPointer_xID=" + sheetpointer_xid.ToString() + "").Tables[0];

                 // Sums every row; an empty or non-numeric TwoDownAmonut makes decimal.Parse throw
                 // and the method return false. For example, rows of 100 and 250 give 350, and no
                 // rows give 0.
                 for (var i = 0; i < dt.Rows.Count; i++)
                 {
                     p = p + decimal.Parse(dt.Rows[i]["TwoDownAmonut"].ToString());
                 }

                 // The parent's amount is replaced rather than adjusted, so running this again
                 // gives the same value.
                 string sqlu = "update Rate_BudgetReportTwoDown set amount=" + p.ToString() + " where id=" + sheetpointer_xid.ToString() + " ";

                 RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sqlu);

                 return true;
              } catch(Exception ex) {
                Message = ex.Message; 
              return false; 
             } 
        	}
      	/// <summary>
      	/// 触发事件 - 更新前
      	/// </summary>
      	/// <returns>布尔型</returns>
      		public bool BeforeUpdate()
      	 {
      	  try {
       		return true;
      	  } catch(Exception ex) {
      	    Message = ex.Message;
      	    return false;
      	  } 
      	}

      	 //更新后
      		public bool AfterUpdate()
      	 {
      	  // Same full recompute as AfterInsert, so an edited TwoDownAmonut shows up in the
      	  // parent's total.
      	  try {
                 RATE_BUDGETREPORTAGAINLTWODOWN entity = (RATE_BUDGETREPORTAGAINLTWODOWN)CurrentDataObj;
                 decimal sheetpointer_xid = entity.SheetPointer_xID.HasValue ? entity.SheetPointer_xID.Value : decimal.Zero;

                 decimal p = 0;

                 DataTable dt = RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, @"select * from RATE_BUDGETREPORTAGAINLTWODOWN where SheetPointer_xID=" + sheetpointer_xid.ToString() + "").Tables[0];

                 for (var i = 0; i < dt.Rows.Count; i++)
                 {
                     p = p + decimal.Parse(dt.Rows[i]["TwoDownAmonut"].ToString());
                 }

                 string sqlu = "update Rate_BudgetReportTwoDown set amount=" + p.ToString() + " where id=" + sheetpointer_xid.ToString() + " ";

                 RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sqlu);
                 return true;
      	  } catch(Exception ex) {
      	    Message = ex.Message;
      	    return false;
      	  } 
      	}

      	/// <summary>
      	/// 构造方法
      	/// </summary>
      	public Rate_BudgetReportAgainLTwoDown() {
      	}

      	/// <summary>
      	/// Runs while the row still exists, so it adjusts the parent by subtraction; a recompute
      	/// here would still include this row. For example, a parent amount of 350 minus a deleted
      	/// row of 100 leaves 250.
      	/// </summary>
      	public bool BeforeDelete()
        {
            try
            {
                // Reads the row's own amount and parent id from the card; missing or empty values
                // throw and the method returns false.
                DataRow row = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];
                decimal p = decimal.Parse(row["TwoDownAmonut"].ToString());
                decimal pid = decimal.Parse(row["sheetpointer_xid"].ToString());
                string sqlu = "update Rate_BudgetReportTwoDown set amount=amount-" + p.ToString() + " where id=" + pid.ToString() + " ";

                RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text, sqlu);
                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
        }
   }
}
