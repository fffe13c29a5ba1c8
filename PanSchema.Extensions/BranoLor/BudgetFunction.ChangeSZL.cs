/*
 * Writes budget-change results as new records. One private helper adds a budget-change
 * organisation row that links the change bill (dataRow), its change line (row) and an organisation
 * detail. Another adds an allocation row under a parent sheet, taking the line's Amount as the
 * adjusted, budget, remaining-frozen, usable and remaining amounts, with frozen and used set to
 * zero, and returns the new row's ID. The plug-in entry point hands a delegate that calls
 * BudgetChage_SZLTrue to ExecTx.
 */
using VelnoNor;
using VelnoNor.Core;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using AlveLix;
using AlveLix.DBOperation;
using PanSchemaSimpleExpression;
using PanServerExternalFunction;
using System.Collections.Specialized;
using System.Data;
using System.Web;

namespace BranoLor
{
    public partial class BudgetFunction : SyviVo
    {
        #region private

        /// <summary>
        /// 新增预算变更组织
        /// </summary>
        /// <param name="dataRow"></param>
        /// <param name="row">预算变更L</param>
        /// <param name="detail">BudgetOrgL</param>
        /// <param name="BudgetOrgId">预算组织id</param>
        private void InsertBudgetOrglM(DataRow dataRow, DataRow row, DataRow detail, string BudgetOrgId = "")
        {
            // Only an empty string falls back to the detail row's BudgetOrgId; any other passed
            // value is used as given.
            string budgetOrgId = BudgetOrgId;
            if (budgetOrgId == "")
            {
                budgetOrgId = detail["BudgetOrgId"].ToString();
            }

            NameValueCollection v = new NameValueCollection();

            v.Add("BillCode_xID", dataRow["id"].ToString());
            v.Add("CBill_xid", row["id"].ToString());
            v.Add("ChangeType_xID", dataRow["ChangeType_xid"].ToString());
            v.Add("BudgetOrg_xID", budgetOrgId);
            v.Add("Amount", detail["Amount"].ToString());
            v.Add("Invalid", "N");
            // CreateSingle builds one Rate_BudgetChangeOrgL record from the field/value pairs
            // collected above.
            AbstractDomainObject adj = base.RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeOrgL", v, null);
        }

        /// <summary>
        /// 新增预算分配表
        /// </summary>
        /// <param name="row">预算变更L</param>
        /// <param name="budgetid">总单id</param>
        private decimal InsertResolver(DataRow row, string budgetid)
        {
            // Existing rows of the same parent sheet are fetched only so their count can set the
            // next LineNumber.
            var rows = this.RunServerFunction.DBFunction.GetCardData(budgetTableOrg, "sheetpointer_xid=" + budgetid);

            NameValueCollection v = new NameValueCollection();
            //　-- 已调整总额 --与预算金额相同
            v.Add("AjustAmount", row["Amount"].ToString());
            //　--预算金额 --预算变更L.预算金额
            v.Add("BudgetAmount", row["Amount"].ToString());
            v.Add("ChildCanUse", row["ChildCanUse"].ToString());
            //　--冻结总额 --0
            v.Add("FrozenAmount", "0");
            //　--剩余冻结 --预算变更L.预算金额
            v.Add("FrozenRemain", row["Amount"].ToString());
            //　-- 已用余额 --0
            v.Add("IsUsedAmount", "0");
            //　--可用余额 --与预算金额相同
            v.Add("IsUsedRemain", row["Amount"].ToString());


            // The allocation's organisation comes from the change line's BudgetOrg_xID.
            v.Add("OrgCode_xID", row["BudgetOrg_xID"].ToString());
            //　--与预算金额相同
            v.Add("RemainAmount", row["Amount"].ToString());
            v.Add("SheetPointer_xID", budgetid);
            //自动增加序号属性
            if (ExistsField(budgetTableOrg, "LineNumber"))
            {
                // Line numbers step by ten: with 3 existing rows the new row gets (3 + 1) * 10 =
                // 40.
                v.Add("LineNumber", ((rows.Rows.Count + 1) * 10).ToString());
            }
            // The created object is cast to RATE_BUDGETRESOLVEL so its decimal ID can be returned.
            RATE_BUDGETRESOLVEL adj = (RATE_BUDGETRESOLVEL)this.RunServerFunction.DBFunction.CreateSingle(budgetTableOrg, v, null);
            return adj.ID;

        }
        #endregion

        #region 预算变更执行

        [PanPlugInFunctionAttr("预算调整执行2", "预算管理")]
        public bool BudgetChage_SZL()
        {
            this.RunServerFunction.DBFunction.ExecTx((PanTransactionDelegate)(arg =>
            {
                this.BudgetChage_SZLTrue();
                return true;
            }));
            // Returns true whatever ExecTx returns.
            return true;
        }

        #endregion
    }
}
