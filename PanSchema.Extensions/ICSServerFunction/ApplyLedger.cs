/*
 * Keeps the Rate_FundAccount ledger in step with pre-approval documents. InsertAccount records the
 * current card's bill code for this record and document type with IsPaid N, replacing any earlier
 * row for the same pair. UpdateAccountUsed runs from a payment card: it looks up in
 * Rate_FundDocType which document type and field link the payment to its application, then sets
 * the matching ledger rows to IsPaid Y. Both build SQL with text values quoted by EscapeSqlValue.
 */
using System;
using System.Linq;
using System.Data;
using AlveLix;
using PanSchemaSimpleExpression;
using PanServerExternalFunction;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using Nullables;
using AlveLix.DBOperation;
using VelnoNor.Core;

namespace ICSServerFunction
{
    /// <summary>
    /// 事前申请台帐
    /// </summary>
    [PanPluginClassAttr()]
    public class ApplyLedger : SyviVo
    {
        /// <summary>
        /// 事前申请台账写入
        /// </summary>
        [PanPlugInFunctionAttr("事前申请台账写入", "支出管理", PlugInFunctionType.InnerFunction, new string[] { })]
        public bool InsertAccount()
        {
            // The ExecTx result is not checked, and true is returned whenever the call comes back.
            RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                return InsertAccountTrue();
            });
            return true;
        }

        public bool InsertAccountTrue()
        {
            try
            {
                DataTable dt = RunServerFunction.DBFunction.GetCardData(this.CardName,this.CurrentRecordID);
                // Rows[0] requires the current record to exist on CardName; an empty table throws
                // here.
                DataRow dr = dt.Rows[0];
                DataTable dtResult = RunServerFunction.DBFunction.GetCardData("Rate_FundAccount", "DocID=" + this.CurrentRecordID.ToString() + " and BudgetDoctype='" + EscapeSqlValue(this.DocType) + "'");
                //判断是否已经存在该数据
                if (dtResult != null && dtResult.Rows.Count >0)
                {
                    // Deleting before inserting means that rerunning the plugin on the same
                    // document replaces its ledger row instead of adding a second one.
                    string sql ="delete from Rate_FundAccount where  docid="+ this.CurrentRecordID.ToString() + " and BudgetDoctype='" + EscapeSqlValue(this.DocType) + "'";
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,sql);
                }
                RATE_FUNDACCOUNT rate_fundAccount = new RATE_FUNDACCOUNT();
                rate_fundAccount.DocID =this.CurrentRecordID;
                rate_fundAccount.BudgetCode = dr["BillCode"].ToString();
                rate_fundAccount.BudgetDoctype = this.DocType;
                rate_fundAccount.InsertDate = DateTime.Now;
                rate_fundAccount.IsPaid = "N";
                RunServerFunction.DBFunction.Insert(rate_fundAccount);
                return true;
            }
            catch (System.Exception ex)
            {
                // Message carries the error text back to the caller before the exception is
                // rethrown.
                this.Message=ex.Message;
                throw ex;
            }
        }

        /// <summary>
        /// 事前申请台帐作废
        /// </summary>
        [PanPlugInFunctionAttr("事前申请台帐作废", "支出管理", PlugInFunctionType.InnerFunction, new string[] { })]
        public bool UpdateAccountUsed()
        {
            string sql = "select b.DOCTYPE,a.RELATIONFIELD from Rate_FundDocType a  left join AD_MenuTree b on a.CODE_XID = b.id where PAYCARDNAME = '"+ EscapeSqlValue(this.CardName) + "'";
            DataTable dtBudget = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dtBudget.Rows.Count == 0)
            {
                this.Message = "付款单据定义中未维护当前业务单据信息";
                return false;
            }
            
            // Only the first configuration row is used. Column 0 is the target document type, and
            // column 1 is the field on the current card that holds the application's bill code.
            string targetDocType = dtBudget.Rows[0][0].ToString();
            string srcField = dtBudget.Rows[0][1].ToString();
            DataTable dt = RunServerFunction.DBFunction.GetCardData(this.CardName,this.CurrentRecordID);
                
               
            DataRow dr = dt.Rows[0];
            // dr[srcField] throws if the configured RELATIONFIELD is not a column of the current
            // card. Every ledger row of that type with the matching BudgetCode is marked paid, and
            // the update is not wrapped in ExecTx.
            string updateSql = "update Rate_FundAccount set IsPaid='Y'  where BUDGETDOCTYPE='" + EscapeSqlValue(targetDocType) + "' and BudgetCode='" + EscapeSqlValue(dr[srcField].ToString()) + "'";
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
            return true;
        }

        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }

}
