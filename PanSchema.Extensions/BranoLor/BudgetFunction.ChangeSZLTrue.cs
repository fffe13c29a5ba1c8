/*
 * Applies an approved budget adjustment, identified by CurrentRecordID, to the budget balance
 * tables. It first finds the fund-pool project, then finds or creates two pool budget accounts
 * under it: one for government purchase and one for non-government purchase. In mixed mode, every
 * reduction row moves its amount from a budget into the matching pool. The pools are then checked
 * against the total of the increase rows, and existing budgets are raised, or new ones created,
 * while the pools are debited. Otherwise, one detail table chosen by the change type is applied by
 * signed amounts. Most balance movements are logged in Rate_BudgetChangeAccount.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using VelnoNor;
using VelnoNor.Core;
using Nullables;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using PanSchema.DomainObject;
using System.Collections.Generic;
using PanServerExternalFunction;
using System.Data.SqlClient;
using AlveLix;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Extensions.Service;

namespace BranoLor
{
    /// <summary>
    /// 预算函数，主要包括已发起预算的调整审批函数及预算发起数据库检查等函数
    /// </summary>
    public partial class BudgetFunction : SyviVo
    {
        /// <summary>
        /// Takes no arguments and returns nothing; all input comes from the header and detail rows
        /// of CurrentRecordID. Each failed precondition throws an Exception with a user-facing
        /// message. Rows already written before the throw are not reverted by anything in this
        /// method.
        /// </summary>
        private void BudgetChage_SZLTrue( )
        {
            // Read once and used only in the mixed path, where it can override the fund source
            // chosen for a newly created budget.
            string systemName = PanEnvironment.SystemName;
            // Joins the header to its change-type parameter line so that the type's display name
            // comes back as budgetChangeType. If the header record is missing, Rows[0] throws
            // before anything is written.
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.*,b.valuename budgetChangeType from Rate_BudgetChange a,D_Parameter_Line b where a.ChangeType_xID=b.id and a.id=" + CurrentRecordID.ToString()).Tables[0];
            // Chooses the detail table in the non-mixed path and is passed to the check service in
            // the mixed path.
            string budgetChangeType = dt.Rows[0]["budgetChangeType"].ToString();            //追加预算追减预算中文值
            string AnNual_xID = dt.Rows[0]["Annual_xID"].ToString();                        //年度
            string Company_XID = dt.Rows[0]["Company_xID"].ToString();                      //公司
            string CreateCode_xID = dt.Rows[0]["CreateCode_xID"].ToString();                //创建人
            // Starts as the header department. In the mixed path it is overwritten by each
            // increase row's GkOrg_xID, so a new project name gets that row's department; the
            // non-mixed path keeps the header value.
            string upCode_xID = dt.Rows[0]["GkOrg_xID"].ToString();                         //部门
            // Only the exact value "Y" selects the mixed branch below; any other value, including
            // empty, falls through to the single-table path.
            string IsMixBudgetChange = dt.Rows[0]["IsMixBudgetChange"].ToString();          //混合预算调整         
            #region 处理资金池
            // The pool project category must already exist for the header's year; a null scalar
            // means no match and stops the adjustment. Only the accounts and budget rows beneath
            // it are created on demand.
            object FCostsItem_xID_Pool = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceCostsItem where FCostsItemN='资金池' and Annual_xID=" + AnNual_xID);
            if (FCostsItem_xID_Pool == null)
                throw new Exception("项目类别【资金池】不存在！");
            // If several project names under the category share this name, only the first returned
            // row is used from here on.
            DataTable dtFCostsItemL = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where FCostsItemLN='资金池' and sheetpointer_xid=" + FCostsItem_xID_Pool.ToString()).Tables[0];
            if (dtFCostsItemL.Rows.Count == 0)
                throw new Exception("项目名称【资金池】不存在！");
            // Find-or-create for the government-purchase pool account under the pool project name.
            // A created account takes the project name's code plus "0001"; for example, a code of
            // "00120001" gives "001200010001".
            object FinanceAccount_xID_GovBuy = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceAccount where Name='资金池_政采' and sheetpointer_xid=" + dtFCostsItemL.Rows[0]["id"].ToString()); //政府采购
            if (FinanceAccount_xID_GovBuy == null)
            {
                NameValueCollection FinanceAccountFieldValues = new NameValueCollection();
                FinanceAccountFieldValues.Add("Code", dtFCostsItemL.Rows[0]["FCOSTSITEMLC"].ToString() + "0001");
                FinanceAccountFieldValues.Add("Name", "资金池_政采");
                FinanceAccountFieldValues.Add("IsOneOff", "N");
                FinanceAccountFieldValues.Add("SheetPointer_xID", dtFCostsItemL.Rows[0]["id"].ToString());
                D_FINANCEACCOUNT entity = RunServerFunction.DBFunction.CreateSingle("D_FinanceAccount", FinanceAccountFieldValues, null) as D_FINANCEACCOUNT;
                // Taking the ID of the created row lets both the found and the created path
                // continue with the same variable.
                FinanceAccount_xID_GovBuy = entity.getValue("ID");
            }
            // The pool budget row is keyed by year, category, project name and account together,
            // so each year gets its own pool rows.
            object budget_xid_govBuy = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                    "select id from rate_budgetaccount where Annual_xID=" + AnNual_xID + " and FCostsItem_xID=" + FCostsItem_xID_Pool.ToString()
                     + " and FCostsItemL_xID=" + dtFCostsItemL.Rows[0]["id"].ToString() + " and FinanceAccount_xID=" + FinanceAccount_xID_GovBuy.ToString());
            // A missing pool budget is created empty. Every balance starts at zero, so the pool
            // only holds what later reductions move into it.
            if (budget_xid_govBuy == null)
            {
                RATE_BUDGETACCOUNT entityBudget = new RATE_BUDGETACCOUNT();
                entityBudget.Annual_xID = decimal.Parse(AnNual_xID); //年度
                // The prefix comes from the current clock year, not from Annual_xID, so the code
                // and the stored year can differ when the row is created for another year.
                entityBudget.BudgetCode = DateTime.Now.ToString("yyyy") + "-" + "ZCZJC";
                entityBudget.CreateDate = DateTime.Now; //创建时间
                // Company, budget type and source are fixed IDs written as they stand, not taken
                // from the header.
                entityBudget.ComCode_xID = 100000000; //公司代码
                entityBudget.Creator_xID = 0; //创建人
                entityBudget.IsResolve = "N";
                entityBudget.BudgeType_xID = 100000001; //预算类别
                entityBudget.FCostsItem_xID = decimal.Parse(FCostsItem_xID_Pool.ToString()); //项目类别
                entityBudget.FCostsItemL_xID = decimal.Parse(dtFCostsItemL.Rows[0]["id"].ToString()); //项目名称
                entityBudget.FinanceAccount_xID = decimal.Parse(FinanceAccount_xID_GovBuy.ToString()); //财务科目
                entityBudget.BudgetSource_xID = 100000125; //预算来源
                entityBudget.IsCZZJ = "N"; //是否成功中心资金
                entityBudget.InitialAmount = 0; //初始额度
                entityBudget.InitialAmountRemain = 0; //初始额度剩余
                entityBudget.ToNextAmount = 0; //结转下年额度
                entityBudget.IsForward = "N"; //是否结转
                entityBudget.AjustAmount = 0; //预算调整额度
                entityBudget.AllocateAmount = 0; //预算分配额度
                entityBudget.ForwardAmount = 0; //结转金额
                entityBudget.ForwardAmountRemain = 0; //结转剩余        
                entityBudget.BudgetRemain = 0; //预算余额 
                entityBudget.FrozenAmount = 0;//预算冻结金额
                entityBudget.FrozenRemain = 0; //预算冻结余额
                entityBudget.IsUsedAmount = 0;  //预算使用金额
                entityBudget.IsUsedRemain = 0; //预预算使用余额
                entityBudget.BudgetAmount = 0; //总预算额度 
                // Keeps the capital-amount text consistent with the zero BudgetAmount.
                entityBudget.CapBudgetAmount = CNYProcess.ToCNYUpper(0); //总预算额度（大写）                           

                // Insert returns the stored entity. Its ID is what the update statements below
                // target when crediting or debiting this pool.
                RATE_BUDGETACCOUNT entityBudgetApproved = RunServerFunction.DBFunction.Insert(entityBudget) as RATE_BUDGETACCOUNT;
                budget_xid_govBuy = entityBudgetApproved.ID;
            }
            // Same find-or-create as for the government pool. Only the account name, the "0002"
            // code suffix and the "-FZCZJC" budget code differ.
            object FinanceAccount_xID = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceAccount where Name='资金池_非政采' and sheetpointer_xid=" + dtFCostsItemL.Rows[0]["id"].ToString()); //非政府采购
            if (FinanceAccount_xID == null)
            {
                NameValueCollection FinanceAccountFieldValues = new NameValueCollection();
                FinanceAccountFieldValues.Add("Code", dtFCostsItemL.Rows[0]["FCOSTSITEMLC"].ToString() + "0002");
                FinanceAccountFieldValues.Add("Name", "资金池_非政采");
                FinanceAccountFieldValues.Add("IsOneOff", "N");
                FinanceAccountFieldValues.Add("SheetPointer_xID", dtFCostsItemL.Rows[0]["id"].ToString());
                D_FINANCEACCOUNT entity = RunServerFunction.DBFunction.CreateSingle("D_FinanceAccount", FinanceAccountFieldValues, null) as D_FINANCEACCOUNT;
                FinanceAccount_xID = entity.getValue("ID");
            }
            object budget_xid = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text,
                    "select id from rate_budgetaccount where Annual_xID=" + AnNual_xID + " and FCostsItem_xID=" + FCostsItem_xID_Pool.ToString()
                     + " and FCostsItemL_xID=" + dtFCostsItemL.Rows[0]["id"].ToString() + " and FinanceAccount_xID=" + FinanceAccount_xID.ToString());
            if (budget_xid == null)
            {
                RATE_BUDGETACCOUNT entityBudget = new RATE_BUDGETACCOUNT();
                entityBudget.Annual_xID = decimal.Parse(AnNual_xID); //年度
                entityBudget.BudgetCode = DateTime.Now.ToString("yyyy") + "-" + "FZCZJC";
                entityBudget.CreateDate = DateTime.Now; //创建时间
                entityBudget.ComCode_xID = 100000000; //公司代码
                entityBudget.Creator_xID = 0; //创建人
                entityBudget.IsResolve = "N";
                entityBudget.BudgeType_xID = 100000001; //预算类别
                entityBudget.FCostsItem_xID = decimal.Parse(FCostsItem_xID_Pool.ToString()); //项目类别
                entityBudget.FCostsItemL_xID = decimal.Parse(dtFCostsItemL.Rows[0]["id"].ToString()); //项目名称
                entityBudget.FinanceAccount_xID = decimal.Parse(FinanceAccount_xID.ToString()); //财务科目
                entityBudget.BudgetSource_xID = 100000125; //预算来源
                entityBudget.IsCZZJ = "N"; //是否成功中心资金
                entityBudget.InitialAmount = 0; //初始额度
                entityBudget.InitialAmountRemain = 0; //初始额度剩余
                entityBudget.ToNextAmount = 0; //结转下年额度
                entityBudget.IsForward = "N"; //是否结转
                entityBudget.AjustAmount = 0; //预算调整额度
                entityBudget.AllocateAmount = 0; //预算分配额度
                entityBudget.ForwardAmount = 0; //结转金额
                entityBudget.ForwardAmountRemain = 0; //结转剩余        
                entityBudget.BudgetRemain = 0; //预算余额 
                entityBudget.FrozenAmount = 0;//预算冻结金额
                entityBudget.FrozenRemain = 0; //预算冻结余额
                entityBudget.IsUsedAmount = 0;  //预算使用金额
                entityBudget.IsUsedRemain = 0; //预预算使用余额
                entityBudget.BudgetAmount = 0; //总预算额度 
                entityBudget.CapBudgetAmount = CNYProcess.ToCNYUpper(0); //总预算额度（大写）                           

                RATE_BUDGETACCOUNT entityBudgetApproved = RunServerFunction.DBFunction.Insert(entityBudget) as RATE_BUDGETACCOUNT;
                budget_xid = entityBudgetApproved.ID;
            }
            #endregion 资金池处理结束
            //混合调整
            if (IsMixBudgetChange == "Y")
            {
                decimal canUseAmount_GovBuy = 0;//政府采购预算调整总减少金额
                decimal canUseAmount = 0;//非政府采购预算调整总减少金额
                //预算减少表
                DataTable dtBudgetChangeM = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetChangeMinus where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                for (int j = 0; j < dtBudgetChangeM.Rows.Count; j++) //预算调整减少数据
                {
                    DataRow dr = dtBudgetChangeM.Rows[j];
                    // The stored sign is normalised: Amount is forced negative and AmountTemp is
                    // its absolute value. Both 500 and -500 give AmountTemp = 500.
                    decimal Amount = decimal.Parse(dr["Amount"].ToString());
                    if (Amount > 0)
                    {
                        Amount = -Amount;
                    }
                    decimal AmountTemp = -Amount;
                    string budgetID = dr["budgetID"].ToString();
                    string budgetOrgID = dr["budgetOrgID"].ToString();
                    string isGovBuy = dr["IsGovBuy"].ToString();
                    // Any flag other than exactly "Y" counts as non-government purchase, which
                    // matches the pool chosen further down.
                    if (isGovBuy != "Y")
                        canUseAmount += AmountTemp;
                    else
                        canUseAmount_GovBuy += AmountTemp;
                    // The check reads frozenRemain from the budgetTable row and fails only when
                    // the reduction is strictly greater. With frozenRemain 300 and AmountTemp 500
                    // it throws and reports -500; 500 against 500 passes.
                    DataTable dtBudget = RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(budgetID));
                    decimal sumAmount = decimal.Parse(dtBudget.Rows[0]["frozenRemain"].ToString());
                    if (AmountTemp > sumAmount)
                        throw new Exception("调减预算时，调减金额【" + (-AmountTemp).ToString() + "】大于预算余额【" + sumAmount.ToString() + "】，请核实并修改!");
                    // The same amount comes off four columns of the source budget. The department
                    // breakdown line, when there is one, is cut by the same amount in the same
                    // batch.
                    string sql = "update rate_budgetaccount set frozenRemain=frozenRemain-" + AmountTemp.ToString() + ",IsUsedRemain=IsUsedRemain-" + AmountTemp.ToString()
                       + ",BudgetAmount=BudgetAmount-" + AmountTemp.ToString() + ",AjustAmount=AjustAmount-" + AmountTemp.ToString()
                       + " where id=" + budgetID + ";";//扣减原来的预算                        
                    // An empty budgetOrgID means the budget has no department line to adjust.
                    if (budgetOrgID != "")
                    {
                        sql += "update Rate_BudgetResolveL set frozenRemain=frozenRemain-" + AmountTemp.ToString() + ",IsUsedRemain=IsUsedRemain-" + AmountTemp.ToString()
                             + ",BudgetAmount=BudgetAmount-" + AmountTemp.ToString() + ",AjustAmount=AjustAmount-" + AmountTemp.ToString()
                             + " where id=" + budgetOrgID + ";";//扣减原来的预算
                    }
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    // Logs the outflow from the source budget as a negative ChangeAmount under the
                    // header's bill code.
                    NameValueCollection FieldValues = new NameValueCollection();
                    FieldValues.Add("BillCode", dt.Rows[0]["billcode"].ToString());
                    FieldValues.Add("BudgetID", budgetID.ToString());
                    FieldValues.Add("BudgetOrgID", budgetOrgID.ToString());
                    FieldValues.Add("ChangeAmount", (-AmountTemp).ToString());
                    FieldValues.Add("ChangeTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", FieldValues, null);

                    // Only an exact "Y" routes the freed money to the government pool; every other
                    // flag value goes to the non-government pool.
                    string budgetResolve_xID = budget_xid_govBuy.ToString();
                    if (isGovBuy != "Y")
                        budgetResolve_xID = budget_xid.ToString();
                    // Credits the pool's same four columns by the amount just removed, so the pair
                    // nets to zero. For example, 500 leaves a budget and 500 arrives in the pool.
                    sql = "update rate_budgetaccount set frozenRemain=frozenRemain+" + AmountTemp.ToString() + ",IsUsedRemain=IsUsedRemain+" + AmountTemp.ToString()
                        + ",BudgetAmount=BudgetAmount+" + AmountTemp.ToString() + ",AjustAmount=AjustAmount+" + AmountTemp.ToString()
                        + " where id=" + budgetResolve_xID.ToString() + ";";//增加资金池对应账户余额
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    // Logs the pool inflow with a positive amount. No BudgetOrgID is written
                    // because the pool has no department line.
                    NameValueCollection FieldValues1 = new NameValueCollection();
                    FieldValues1.Add("BillCode", dt.Rows[0]["billcode"].ToString());
                    FieldValues1.Add("BudgetID", budgetResolve_xID.ToString());
                    FieldValues1.Add("ChangeAmount", AmountTemp.ToString());
                    FieldValues1.Add("ChangeTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", FieldValues1, null);
                }
                // The increase rows get the type's value code as "type"; "BT001" marks a row that
                // adds to an existing budget.
                DataTable dtBudgetChangeA = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.*,b.valuecode type from Rate_BudgetChangeAdd a,D_Parameter_Line b where a.Type_xid=b.id and a.sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                // These DataTable.Select filters match only "Y" and "N". A row with any other flag
                // is in neither total, yet the loop below still processes it and debits the
                // non-government pool.
                DataRow[] drGovBuy = dtBudgetChangeA.Select("IsGovBuy='Y'");
                DataRow[] drIsGovBuy = dtBudgetChangeA.Select("IsGovBuy='N'");
                decimal amountGovBuy = 0;
                for (int k = 0; k < drGovBuy.Length; k++)
                    amountGovBuy += decimal.Parse(drGovBuy[k]["amount"].ToString());
                decimal amount = 0;
                for (int k = 0; k < drIsGovBuy.Length; k++)
                    amount += decimal.Parse(drIsGovBuy[k]["amount"].ToString());
                // Reloaded after the reduction loop, so FrozenRemain already includes the amounts
                // just credited to each pool.
                RATE_BUDGETACCOUNT budgetaccount_xid = RunServerFunction.DBFunction.Select("RATE_BUDGETACCOUNT", decimal.Parse(budget_xid.ToString())) as RATE_BUDGETACCOUNT;      //项目额度已降低
                RATE_BUDGETACCOUNT budgetaccount_xid_govBuy = RunServerFunction.DBFunction.Select("RATE_BUDGETACCOUNT", decimal.Parse(budget_xid_govBuy.ToString())) as RATE_BUDGETACCOUNT;//政府采购项目额度已降低
                //判断资金池余额是否足够
                bool isCheck = true;
                // The check is on by default. If a VelnenexService is registered, it decides from
                // the change type name; a false answer skips both the sufficiency check and the
                // pool debits further down.
                var service = (IVelnenexService)PanEnvironment.GetObjectDef("VelnenexService");
                if (service != null)
                    isCheck = service.BudgetChageCheck_IsCheck( budgetChangeType );
                if (isCheck)
                {
                    // Totals are compared, not single rows, and only a strictly greater total
                    // fails. A pool with 1000 remaining accepts increases totalling 1000 but
                    // rejects 1000.01.
                    if (amountGovBuy > Extend.GetValue(budgetaccount_xid_govBuy.FrozenRemain))
                        throw new Exception("您本次预算调整追加的政府采购项目总金额为" + amountGovBuy.ToString() + "元，已超过资金池中可调配剩余金额，请修改或与管理员进行联系确认！");
                    if (amount > Extend.GetValue(budgetaccount_xid.FrozenRemain))
                        throw new Exception("您本次预算调整追加的非政府采购项目总金额为" + amount.ToString() + "元，已超过资金池中可调配剩余金额，请修改或与管理员进行联系确认！");
                }
                //预算增加表
                for (int i = 0; i < dtBudgetChangeA.Rows.Count; i++) //预算调整增加数据
                {
                    DataRow dr = dtBudgetChangeA.Rows[i];
                    string type = dr["type"].ToString();                   //类型（新增和已有）
                    decimal Amount = decimal.Parse(dr["Amount"].ToString());//追加金额
                    string budgetID = dr["budgetID"].ToString();//预算科目                   
                    string budgetOrgID = dr["budgetOrgID"].ToString();  //部门出资                   
                    string isGovBuy = dr["IsGovBuy"].ToString();
                    // Each increase row supplies its own department, which is used when this row
                    // creates a new project name.
                    upCode_xID = dr["GkOrg_xID"].ToString();
                    string sql = "";
                    // "BT001" raises an existing budget; any other type builds a new project name,
                    // account and budget.
                    if (type == "BT001")
                    {
                        // The stored amount is added as it is, with no sign normalisation, to the
                        // same four columns and, when present, to the department line.
                        sql = "update rate_budgetaccount set frozenRemain=frozenRemain+" + Amount.ToString() + ",IsUsedRemain=IsUsedRemain+" + Amount.ToString()
                            + ",BudgetAmount=BudgetAmount+" + Amount.ToString() + ",AjustAmount=AjustAmount+" + Amount.ToString()
                            + " where id=" + budgetID + ";";//增加原来的预算   

                        if (budgetOrgID != "")
                        {
                            sql += "update Rate_BudgetResolveL set frozenRemain=frozenRemain+" + Amount.ToString() + ",IsUsedRemain=IsUsedRemain+" + Amount.ToString()
                                + ",BudgetAmount=BudgetAmount+" + Amount.ToString() + ",AjustAmount=AjustAmount+" + Amount.ToString()
                                + " where id=" + budgetOrgID + ";";//增加原来的预算
                        }
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    }
                    else
                    {
                        string BudgetType_xID = dr["BudgetType_xID"].ToString();                           //预算类别
                        string FCostsItem_xID = dr["FCostsItem_xID"].ToString();                           //项目类别   
                        // The name is trimmed here before it is matched against existing project
                        // names.
                        string FCostsItemL = dr["FCostsItemL"].ToString().Trim();                          //项目名称 
                        string FinanceAccount = dr["FinanceAccount"].ToString();                           //财务科目
                        string budgetUseOrgID = dr["BudgetUseOrg_xID"].ToString();                         //预算出资部门
                        string IsPurchase = dr["IsPurBuy"].ToString();//是否采购合同预留                           

                        RATE_BUDGETTYPE budgetType = RunServerFunction.DBFunction.Select("RATE_BUDGETTYPE", decimal.Parse(BudgetType_xID)) as RATE_BUDGETTYPE;
                        D_FINANCECOSTSITEM fCostsItem = RunServerFunction.DBFunction.Select("D_FINANCECOSTSITEM", decimal.Parse(FCostsItem_xID)) as D_FINANCECOSTSITEM;
                        // All project names under the category are loaded, highest code first, so
                        // row 0 holds the current maximum in the database's sort order.
                        DataTable dtFC = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where  sheetpointer_xid=" + FCostsItem_xID + "  order by FCostsItemLC desc").Tables[0];//得到最后一个编码
                        // Name lookup runs on the loaded rows, and single quotes are doubled
                        // because DataTable.Select uses quoted string literals.
                        DataRow[] dr1 = dtFC.Select("FCostsItemLN='" + FCostsItemL.Replace("'", "''") + "'");
                        string FCostsItemLC = "";
                        string FCostsItemL_xid = "";
                        // With no name match, a new code is derived. With no siblings it is the
                        // category code plus "0001". Otherwise it is the top code plus one, padded
                        // to eight digits: "00120003" gives "00120004". A code that is not all
                        // digits, or is larger than int, makes int.Parse throw.
                        if (dr1.Length == 0)
                        {
                            FCostsItemLC = fCostsItem.FCostsItemC + "0001";
                            if (dtFC.Rows.Count > 0)//如果有，就向上加一
                            {
                                FCostsItemLC = (int.Parse(dtFC.Rows[0]["FCOSTSITEMLC"].ToString()) + 1).ToString("00000000");
                            }
                            NameValueCollection fieldValues1 = new NameValueCollection();
                            fieldValues1.Add("FCostsItemLC", FCostsItemLC);
                            fieldValues1.Add("FCostsItemLN", FCostsItemL);
                            fieldValues1.Add("GKOrg_xID", upCode_xID);
                            // Both flags are "Y" only for the topic-control budget type.
                            fieldValues1.Add("IsItem", budgetType.Name == "按课题控制" ? "Y" : "N");
                            fieldValues1.Add("IsTopic", budgetType.Name == "按课题控制" ? "Y" : "N");
                            // The new name is marked as purchase when either the purchase-reserve
                            // flag or the government-purchase flag is "Y".
                            fieldValues1.Add("IsPurchase", IsPurchase == "Y" ? "Y" : (isGovBuy == "Y" ? "Y" : "N"));
                            fieldValues1.Add("IsGovPurchase", isGovBuy);
                            fieldValues1.Add("SheetPointer_xID", FCostsItem_xID);

                            // A registered ElreraService can change the field collection by ref,
                            // given the department, before the row is created.
                            var service1 = (IElreraService)PanEnvironment.GetObjectDef("ElreraService");
                            if (service1 != null)
                                service1.BudgetFunction_BudgetChage_SZLTrue( ref fieldValues1, upCode_xID );

                            D_FINANCECOSTSITEML entityFCostsL = RunServerFunction.DBFunction.CreateSingle("D_FinanceCostsItemL", fieldValues1, null) as D_FINANCECOSTSITEML;
                            FCostsItemL_xid = entityFCostsL.getValue("ID").ToString();
                        }
                        else
                        {
                            // Reuses the matching project name. Unlike the non-mixed path, a
                            // duplicate name here is not an error.
                            FCostsItemLC = dr1[0]["FCOSTSITEMLC"].ToString();
                            FCostsItemL_xid = dr1[0]["id"].ToString();
                        }
                        /*****以上是项目名称可以不用输入的情况*********/
                        //根据项目类别和项目名称员工增加科目
                        NameValueCollection fieldValues = new NameValueCollection();
                        // A new account row is created for every new-budget row, even when the
                        // project name was reused. Its code is the project name code plus "0001".
                        fieldValues.Add("Code", FCostsItemLC + "0001");
                        fieldValues.Add("Name", FinanceAccount);
                        fieldValues.Add("SheetPointer_xID", FCostsItemL_xid);
                        D_FINANCEACCOUNT entity_d_FinanceAccount = RunServerFunction.DBFunction.CreateSingle("D_FINANCEACCOUNT", fieldValues, null) as D_FINANCEACCOUNT;//财务科目
                        // The next budget code comes from the sequence for the current-year
                        // prefix.
                        string budgetCode = RunServerFunction.DBFunction.GetSequence("RATE_BUDGETACCOUNT", "BUDGETCODE", DateTime.Now.ToString("yyyy") + "-", "");//预算编码

                        // The later rules override the earlier ones: self-raised by default,
                        // external for topic control, and fiscal for the two listed system names
                        // whatever the budget type.
                        string BudgeSourceName = "自筹资金";
                        if (budgetType.Name == "按课题控制")
                            BudgeSourceName = "外拨资金";
                        if (systemName == "cysarel"|| systemName == "zallarex")
                            BudgeSourceName = "财政资金";
                        // The fund source is looked up by display name, and a missing entry stops
                        // the adjustment before the budget row is written.
                        DataTable dt2 = RunServerFunction.DBFunction.GetCardData("D_Parameter_Line", "D_Parameter_Line.VALUENAME='" + BudgeSourceName + "'");//资金来源
                        if (dt2.Rows.Count == 0)
                            throw new Exception("预算资金来源【" + BudgeSourceName + "】未维护！");
                        #region 写入预算表信息
                        NameValueCollection fieldValues3 = new NameValueCollection();
                        fieldValues3.Add("AjustAmount", "0");//预算调整额度
                        fieldValues3.Add("AllocateAmount", "0");//预算分配额度
                        // The year comes from the selected cost category here, while the non-mixed
                        // path uses the header's year.
                        fieldValues3.Add("Annual_xID", fCostsItem.Annual_xID.ToString());//年度
                        // A new budget starts with the row's amount as its total, remaining,
                        // frozen-remaining and used-remaining values; every other amount is zero.
                        fieldValues3.Add("BudgetAmount", Amount.ToString());//分配预算
                        fieldValues3.Add("BudgetCode", budgetCode);//预算编码
                        fieldValues3.Add("BudgetRemain", Amount.ToString()); //预算余额
                        fieldValues3.Add("BudgetSource_xID", dt2.Rows[0]["id"].ToString());//预算来源
                        fieldValues3.Add("BudgeType_xID", BudgetType_xID);//预算类别
                        fieldValues3.Add("CapBudgetAmount", CNYProcess.ToCNYUpper(Amount));//分配预算
                        fieldValues3.Add("ComCode_xID", Company_XID);//通用控制-装订公司
                        fieldValues3.Add("CreateDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));//创建时间
                        fieldValues3.Add("Creator_xID", CreateCode_xID);//通用控制-编辑人                    
                        fieldValues3.Add("FCostsItem_xID", FCostsItem_xID);//项目类别
                        fieldValues3.Add("FCostsItemL_xID", FCostsItemL_xid);//项目名称                       
                        fieldValues3.Add("FinanceAccount_xID", entity_d_FinanceAccount.getValue("ID").ToString()); //财务科目                       
                        fieldValues3.Add("ForwardAmount", "0");//结转金额
                        fieldValues3.Add("FrozenAmount", "0");//冻结金额
                        fieldValues3.Add("FrozenRemain", Amount.ToString());//冻结余额
                        fieldValues3.Add("InitialAmount", "0");//初始额度
                        fieldValues3.Add("IsForward", "N");//是否结转
                        fieldValues3.Add("IsUsedAmount", "0");//已用金额
                        fieldValues3.Add("IsUsedRemain", Amount.ToString());//已用余额 
                        fieldValues3.Add("UpOrgName_xID", upCode_xID);//部门 
                        // The created row's ID replaces budgetID so that the change log below
                        // points at the new budget.
                        RATE_BUDGETACCOUNT entityA = RunServerFunction.DBFunction.CreateSingle(budgetTable, fieldValues3, null) as RATE_BUDGETACCOUNT;
                        budgetID = entityA.ID.ToString();
                        // A department line is created only for the department-breakdown type. It
                        // carries the same amounts under the row's funding department.
                        if (budgetType.Name == "按部门分解")
                        {
                            NameValueCollection FieldValuesL = new NameValueCollection();
                            FieldValuesL.Add("AjustAmount", "0");
                            FieldValuesL.Add("BudgetAmount", Amount.ToString());
                            FieldValuesL.Add("ChildCanUse", "N");
                            FieldValuesL.Add("FrozenAmount", "0");
                            FieldValuesL.Add("FrozenRemain", Amount.ToString());
                            FieldValuesL.Add("IsUsedAmount", "0");
                            FieldValuesL.Add("IsUsedRemain", Amount.ToString());
                            FieldValuesL.Add("OrgCode_xID", budgetUseOrgID);
                            FieldValuesL.Add("RemainAmount", Amount.ToString());
                            FieldValuesL.Add("SheetPointer_xID", entityA.getValue("ID").ToString());
                            RATE_BUDGETRESOLVEL entityBudgetOrgL = RunServerFunction.DBFunction.CreateSingle(budgetTableOrg, FieldValuesL, null) as RATE_BUDGETRESOLVEL;
                        }
                        // A purchase reserve needs all three operation-type dictionaries. Each is
                        // checked before any subject row is written, although the budget rows
                        // above already exist.
                        if (IsPurchase == "Y")
                        {
                            string sqlPur = "select a.* from Rate_OperTypeDic a,AD_MenuTree b where a.CODE_XID=b.id and b.name='采购申请'";
                            DataTable dtpur = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlPur).Tables[0];
                            if (dtpur.Rows.Count == 0)
                            {
                                throw new Exception("采购申请的预算选择定义未维护！");
                            }
                            string sqlQTFY = "select a.* from Rate_OperTypeDic a,AD_MenuTree b where a.CODE_XID=b.id and b.name='其他支出申请'";
                            DataTable dtQTFY = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlQTFY).Tables[0];
                            if (dtQTFY.Rows.Count == 0)
                            {
                                throw new Exception("其他支出申请的预算选择定义未维护！");
                            }
                            string sqlQTFK = "select a.* from Rate_OperTypeDic a,AD_MenuTree b where a.CODE_XID=b.id and b.name='其他付款'";
                            DataTable dtQTFK = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlQTFK).Tables[0];
                            if (dtQTFK.Rows.Count == 0)
                            {
                                throw new Exception("其他付款的预算选择定义未维护！");
                            }
                            //增加科目
                            DataTable dtCkcM = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceSubject order by FCostsItemC desc").Tables[0];
                            string FCostsItemC = "QTFY001";
                            if (dtCkcM.Rows.Count > 0)//如果有，就向上加一
                            {
                                FCostsItemC = "QTFY" + (int.Parse(dtCkcM.Rows[0]["FCostsItemC"].ToString().Replace("QTFY", "")) + 1).ToString("000");
                            }
                            NameValueCollection kcSubject = new NameValueCollection();
                            kcSubject.Add("FCostsItemC", FCostsItemC);
                            kcSubject.Add("FCostsItemN", FCostsItemL);
                            kcSubject.Add("IsInvalid", "N");
                            kcSubject.Add("IsJJG", "N");
                            kcSubject.Add("IsOther", "N");
                            kcSubject.Add("IsSJSQ", "N");
                            D_FINANCESUBJECT entity_d_yjzxkmb = RunServerFunction.DBFunction.CreateSingle("D_FinanceSubject", kcSubject, null) as D_FINANCESUBJECT;//财务科目

                            NameValueCollection kcSubjectL = new NameValueCollection();
                            // Every new subject line uses the fixed code "QTFY001" under its own
                            // new subject, named after the finance account.
                            kcSubjectL.Add("FCostsItemLC", "QTFY001");
                            kcSubjectL.Add("FCostsItemLN", FinanceAccount);
                            kcSubjectL.Add("IsInvalid", "N");
                            kcSubjectL.Add("IsJJG", "N");
                            kcSubjectL.Add("IsOther", "N");
                            kcSubjectL.Add("IsPurBuy", "Y");
                            kcSubjectL.Add("IsSJSQ", "N");
                            kcSubjectL.Add("SheetPointer_xID", entity_d_yjzxkmb.getValue("ID").ToString());
                            D_FINANCESUBJECTL entity_d_yjzxkmbl = RunServerFunction.DBFunction.CreateSingle("D_FinanceSubjectl", kcSubjectL, null) as D_FINANCESUBJECTL;//财务科目
                            //采购合同预留增加关系                          
                            NameValueCollection kcSubjectFCostsItemL = new NameValueCollection();
                            kcSubjectFCostsItemL.Add("Annual_xID", AnNual_xID);
                            kcSubjectFCostsItemL.Add("FCostItemName_xID", FCostsItemL_xid);
                            kcSubjectFCostsItemL.Add("FCostsCategory_xID", FCostsItem_xID);
                            kcSubjectFCostsItemL.Add("Subject_xID", entity_d_yjzxkmb.getValue("ID").ToString());
                            kcSubjectFCostsItemL.Add("SubjectL_xID", entity_d_yjzxkmbl.getValue("ID").ToString());
                            kcSubjectFCostsItemL.Add("SheetPointer_xID", dtpur.Rows[0]["id"].ToString());
                            RunServerFunction.DBFunction.CreateSingle("Rate_OperTypeDicLine", kcSubjectFCostsItemL, null);
                            // Remove comes before Add because NameValueCollection.Add appends to
                            // an existing key, which would give a comma-joined "id1,id2" value.
                            kcSubjectFCostsItemL.Remove("SheetPointer_xID");
                            kcSubjectFCostsItemL.Add("SheetPointer_xID", dtQTFY.Rows[0]["id"].ToString());
                            RunServerFunction.DBFunction.CreateSingle("Rate_OperTypeDicLine", kcSubjectFCostsItemL, null);
                            kcSubjectFCostsItemL.Remove("SheetPointer_xID");
                            kcSubjectFCostsItemL.Add("SheetPointer_xID", dtQTFK.Rows[0]["id"].ToString());
                            RunServerFunction.DBFunction.CreateSingle("Rate_OperTypeDicLine", kcSubjectFCostsItemL, null);
                        }
                        #endregion
                    }
                    // Logs the signed increase against either the existing budget or the one just
                    // created, with the row's department line ID.
                    NameValueCollection FieldValues1 = new NameValueCollection();
                    FieldValues1.Add("BillCode", dt.Rows[0]["billcode"].ToString());
                    FieldValues1.Add("BudgetID", budgetID.ToString());
                    FieldValues1.Add("BudgetOrgID", budgetOrgID.ToString());
                    FieldValues1.Add("ChangeAmount", Amount.ToString());
                    FieldValues1.Add("ChangeTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", FieldValues1, null);
                    // The pools are debited only when the check ran, so turning the check off also
                    // leaves the pool balances untouched.
                    if (isCheck)
                    {
                        string budgetResolve_xID = budget_xid_govBuy.ToString();
                        if (isGovBuy != "Y")
                            budgetResolve_xID = budget_xid.ToString();
                        // Takes the increase out of the pool's four columns, mirroring the credit
                        // made in the reduction loop. For example, 800 added to a budget removes
                        // 800 from the pool.
                        sql = "update rate_budgetaccount set frozenRemain=frozenRemain-" + Amount.ToString() + ",IsUsedRemain=IsUsedRemain-" + Amount.ToString()
                            + ",BudgetAmount=BudgetAmount-" + Amount.ToString() + ",AjustAmount=AjustAmount-" + Amount.ToString()
                            + " where id=" + budgetResolve_xID.ToString() + ";";//扣减资金池对应账户余额
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        NameValueCollection FieldValues2 = new NameValueCollection();
                        FieldValues2.Add("BillCode", dt.Rows[0]["billcode"].ToString());
                        FieldValues2.Add("BudgetID", budgetResolve_xID.ToString());
                        // The pool outflow is logged as a negative amount.
                        FieldValues2.Add("ChangeAmount", (-Amount).ToString());
                        FieldValues2.Add("ChangeTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", FieldValues2, null);
                    }
                }
                // Ends the method so that the single-table path below never runs for a mixed
                // adjustment.
                return;//混合函数处理完成就结束了
            }
            string changeTable = "";//数据库表名 
            // Only the exact name "追调预算" reads the A table; any other change type name reads the M
            // table.
            if (budgetChangeType == "追调预算")
            {
                changeTable = "Rate_BudgetChangeA";
            }
            else
            {
                changeTable = "Rate_BudgetChangeM";
            }
            string strCommand = "select a.*,b.valuecode type from " + changeTable + " a,D_Parameter_Line b where a.Type_xid=b.id and a.sheetpointer_xid=" + CurrentRecordID.ToString();
            DataTable dt2_ = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, strCommand).Tables[0];
            for (int i = 0; i < dt2_.Rows.Count; i++)
            {
                DataRow dr = dt2_.Rows[i];
                string type = dr["type"].ToString();                   //类型（新增和已有）
                string isGovBuy = dr["IsGovBuy"].ToString();           //是否政府采购
                // The amount is signed here: a negative value means a reduction of the existing
                // budget.
                decimal Amount = decimal.Parse(dr["Amount"].ToString());//追加金额
                if (type == "BT001")
                {
                    string sql = "";
                    string budgetID = dr["budgetID"].ToString();//预算科目                   
                    string budgetOrgID = dr["budgetOrgID"].ToString();  //部门出资
                    // Only reductions are checked, against frozenRemain, and only a strictly
                    // greater reduction fails. Amount -200 with 150 remaining throws; -150 passes.
                    if (Amount < 0)//追加的金额为负数，即追减，要判断是否足够
                    {
                        DataTable dtBudget = RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(budgetID));
                        decimal sumAmount = decimal.Parse(dtBudget.Rows[0]["frozenRemain"].ToString());
                        if (-Amount > sumAmount)
                            throw new Exception("调剂金额【" + Amount.ToString() + "】大于预算余额【" + sumAmount.ToString() + "】!");
                    }
                    // One signed update serves both directions: a negative Amount lowers the four
                    // columns, a positive one raises them.
                    sql = "update rate_budgetaccount set frozenRemain=frozenRemain+" + Amount.ToString() + ",IsUsedRemain=IsUsedRemain+" + Amount.ToString()
                        + ",BudgetAmount=BudgetAmount+" + Amount.ToString() + ",AjustAmount=AjustAmount+" + Amount.ToString()
                        + " where id=" + budgetID + ";";//增加原来的预算   

                    if (budgetOrgID != "")
                    {
                        sql += "update Rate_BudgetResolveL set frozenRemain=frozenRemain+" + Amount.ToString() + ",IsUsedRemain=IsUsedRemain+" + Amount.ToString()
                            + ",BudgetAmount=BudgetAmount+" + Amount.ToString() + ",AjustAmount=AjustAmount+" + Amount.ToString()
                            + " where id=" + budgetOrgID + ";";//增加原来的预算
                    }
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    //同时处理资金池账户
                    if (isGovBuy == "Y" && Amount < 0)
                    {
                        sql = "update rate_budgetaccount set frozenRemain=frozenRemain+" + (-Amount).ToString() + ",IsUsedRemain=IsUsedRemain+" + (-Amount).ToString()
                        + ",BudgetAmount=BudgetAmount+" + (-Amount).ToString() + ",AjustAmount=AjustAmount+" + (-Amount).ToString()
                        + " where id=" + budget_xid_govBuy.ToString() + ";";//增加资金池对应账户余额
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        NameValueCollection FieldValues = new NameValueCollection();
                        FieldValues.Add("BillCode", dt.Rows[0]["billcode"].ToString());
                        FieldValues.Add("BudgetID", budget_xid_govBuy.ToString());
                        FieldValues.Add("ChangeAmount", (-Amount).ToString());
                        FieldValues.Add("ChangeTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", FieldValues, null);
                    }
                    //登记预算调整记录
                    NameValueCollection FieldValues2 = new NameValueCollection();
                    FieldValues2.Add("BillCode", dt.Rows[0]["billcode"].ToString());
                    FieldValues2.Add("BudgetID", budgetID);
                    FieldValues2.Add("BudgetOrgID", budgetOrgID.ToString());
                    FieldValues2.Add("ChangeAmount", Amount.ToString());
                    FieldValues2.Add("ChangeTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    RunServerFunction.DBFunction.CreateSingle("Rate_BudgetChangeAccount", FieldValues2, null);
                }
                else
                {
                    string BudgetType_xID = dr["BudgetType_xID"].ToString();                           //预算类别
                    string FCostsItem_xID = dr["FCostsItem_xID"].ToString();                           //项目类别   
                    // Unlike the mixed path, the name is not trimmed before matching.
                    string FCostsItemL = dr["FCostsItemL"].ToString();                                //项目名称 
                    string FinanceAccount = dr["FinanceAccount"].ToString();                           //财务科目
                    string budgetUseOrgID = dr["BudgetUseOrg_xID"].ToString();                         //预算出资部门
                    string IsPurchase = dr["IsPurBuy"].ToString();//是否采购合同预留

                    RATE_BUDGETTYPE budgetType = RunServerFunction.DBFunction.Select("RATE_BUDGETTYPE", decimal.Parse(BudgetType_xID)) as RATE_BUDGETTYPE;
                    D_FINANCECOSTSITEM fCostsItem = RunServerFunction.DBFunction.Select("D_FINANCECOSTSITEM", decimal.Parse(FCostsItem_xID)) as D_FINANCECOSTSITEM;
                    DataTable dtFC = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where  sheetpointer_xid=" + FCostsItem_xID + "  order by FCostsItemLC desc").Tables[0];//得到最后一个编码
                    // A new project name must be unique under its category in this path; an
                    // existing name stops the adjustment.
                    DataRow[] dr1 = dtFC.Select("FCostsItemLN='" + FCostsItemL.Replace("'", "''") + "'");
                    if (dr1.Length != 0)
                        throw new Exception("新增预算项目名称【" + FCostsItemL + "】已存在！");
                    // Code derivation works as in the mixed path: the category code plus "0001"
                    // when there are no siblings, otherwise the top code plus one, padded to eight
                    // digits.
                    string FCostsItemLC = fCostsItem.FCostsItemC + "0001";
                    if (dtFC.Rows.Count > 0)//如果有，就向上加一
                    {
                        FCostsItemLC = (int.Parse(dtFC.Rows[0]["FCOSTSITEMLC"].ToString()) + 1).ToString("00000000");
                    }
                    NameValueCollection fieldValues1 = new NameValueCollection();
                    fieldValues1.Add("FCostsItemLC", FCostsItemLC);
                    fieldValues1.Add("FCostsItemLN", FCostsItemL);
                    fieldValues1.Add("GKOrg_xID", upCode_xID);
                    fieldValues1.Add("IsItem", budgetType.Name == "按课题控制" ? "Y" : "N");
                    fieldValues1.Add("IsTopic", budgetType.Name == "按课题控制" ? "Y" : "N");
                    // The purchase flag is copied exactly as stored, and no government-purchase
                    // columns or service hook are applied here.
                    fieldValues1.Add("IsPurchase", IsPurchase);
                    fieldValues1.Add("SheetPointer_xID", FCostsItem_xID);
                    D_FINANCECOSTSITEML entityFCostsL = RunServerFunction.DBFunction.CreateSingle("D_FinanceCostsItemL", fieldValues1, null) as D_FINANCECOSTSITEML;
                    /*****以上是项目名称可以不用输入的情况*********/
                    //根据项目类别和项目名称员工增加科目
                    NameValueCollection fieldValues = new NameValueCollection();
                    fieldValues.Add("Code", FCostsItemLC + "0001");
                    fieldValues.Add("Name", FinanceAccount);
                    fieldValues.Add("SheetPointer_xID", entityFCostsL.getValue("ID").ToString());
                    D_FINANCEACCOUNT entity_d_FinanceAccount = RunServerFunction.DBFunction.CreateSingle("D_FINANCEACCOUNT", fieldValues, null) as D_FINANCEACCOUNT;//财务科目
                    string budgetCode = RunServerFunction.DBFunction.GetSequence("RATE_BUDGETACCOUNT", "BUDGETCODE", DateTime.Now.ToString("yyyy") + "-", "");//预算编码
                    // The source is always self-raised in this path, and the first matching
                    // parameter line is used.
                    DataTable dt2 = RunServerFunction.DBFunction.GetCardData("D_Parameter_Line", "D_Parameter_Line.VALUENAME='自筹资金'");//资金来源
                    #region 写入预算表信息
                    NameValueCollection fieldValues3 = new NameValueCollection();
                    fieldValues3.Add("AjustAmount", "0");//预算调整额度
                    fieldValues3.Add("AllocateAmount", "0");//预算分配额度
                    // The year comes from the header rather than from the cost category.
                    fieldValues3.Add("Annual_xID", AnNual_xID);//年度
                    fieldValues3.Add("BudgetAmount", Amount.ToString());//分配预算
                    fieldValues3.Add("BudgetCode", budgetCode);//预算编码
                    fieldValues3.Add("BudgetRemain", Amount.ToString()); //预算余额
                    fieldValues3.Add("BudgetSource_xID", dt2.Rows[0]["id"].ToString());//预算来源
                    fieldValues3.Add("BudgeType_xID", BudgetType_xID);//预算类别
                    fieldValues3.Add("CapBudgetAmount", CNYProcess.ToCNYUpper(Amount));//分配预算
                    fieldValues3.Add("ComCode_xID", Company_XID);//通用控制-装订公司
                    fieldValues3.Add("CreateDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));//创建时间
                    fieldValues3.Add("Creator_xID", CreateCode_xID);//通用控制-编辑人
                    fieldValues3.Add("FCostsItem_xID", FCostsItem_xID);//项目类别
                    fieldValues3.Add("FCostsItemL_xID", entityFCostsL.getValue("ID").ToString());//项目名称
                    fieldValues3.Add("FinanceAccount_xID", entity_d_FinanceAccount.getValue("ID").ToString()); //财务科目                       
                    fieldValues3.Add("ForwardAmount", "0");//结转金额
                    fieldValues3.Add("FrozenAmount", "0");//冻结金额
                    fieldValues3.Add("FrozenRemain", Amount.ToString());//冻结余额
                    fieldValues3.Add("InitialAmount", "0");//初始额度
                    fieldValues3.Add("IsForward", "N");//是否结转
                    fieldValues3.Add("IsUsedAmount", "0");//已用金额
                    fieldValues3.Add("IsUsedRemain", Amount.ToString());//已用余额 
                    fieldValues3.Add("UpOrgName_xID", upCode_xID);//部门 
                    // The new budget's ID is used only for the department line below; this branch
                    // writes no Rate_BudgetChangeAccount row.
                    RATE_BUDGETACCOUNT entityA = RunServerFunction.DBFunction.CreateSingle(budgetTable, fieldValues3, null) as RATE_BUDGETACCOUNT;
                    // The department line follows the same rule as the mixed path and is created
                    // only for the department-breakdown type.
                    if (budgetType.Name == "按部门分解")
                    {
                        NameValueCollection FieldValuesL = new NameValueCollection();
                        FieldValuesL.Add("AjustAmount", "0");
                        FieldValuesL.Add("BudgetAmount", Amount.ToString());
                        FieldValuesL.Add("ChildCanUse", "N");
                        FieldValuesL.Add("FrozenAmount", "0");
                        FieldValuesL.Add("FrozenRemain", Amount.ToString());
                        FieldValuesL.Add("IsUsedAmount", "0");
                        FieldValuesL.Add("IsUsedRemain", Amount.ToString());
                        FieldValuesL.Add("OrgCode_xID", budgetUseOrgID);
                        FieldValuesL.Add("RemainAmount", Amount.ToString());
                        FieldValuesL.Add("SheetPointer_xID", entityA.getValue("ID").ToString());
                        RATE_BUDGETRESOLVEL entityBudgetOrgL = RunServerFunction.DBFunction.CreateSingle(budgetTableOrg, FieldValuesL, null) as RATE_BUDGETRESOLVEL;
                    }
                    // The purchase-reserve setup repeats the mixed path. All three dictionaries
                    // must exist before any subject rows are written.
                    if (IsPurchase == "Y")
                    {
                        string sqlPur = "select a.* from Rate_OperTypeDic a,AD_MenuTree b where a.CODE_XID=b.id and b.name='采购申请'";
                        DataTable dtpur = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlPur).Tables[0];
                        if (dtpur.Rows.Count == 0)
                        {
                            throw new Exception("采购申请的预算选择定义未维护！");
                        }
                        string sqlQTFY = "select a.* from Rate_OperTypeDic a,AD_MenuTree b where a.CODE_XID=b.id and b.name='其他支出申请'";
                        DataTable dtQTFY = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlQTFY).Tables[0];
                        if (dtQTFY.Rows.Count == 0)
                        {
                            throw new Exception("其他支出申请的预算选择定义未维护！");
                        }
                        string sqlQTFK = "select a.* from Rate_OperTypeDic a,AD_MenuTree b where a.CODE_XID=b.id and b.name='其他付款'";
                        DataTable dtQTFK = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlQTFK).Tables[0];
                        if (dtQTFK.Rows.Count == 0)
                        {
                            throw new Exception("其他付款的预算选择定义未维护！");
                        }
                        //增加科目
                        DataTable dtCkcM = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceSubject order by FCostsItemC desc").Tables[0];
                        string FCostsItemC = "QTFY001";
                        if (dtCkcM.Rows.Count > 0)//如果有，就向上加一
                        {
                            FCostsItemC = "QTFY" + (int.Parse(dtCkcM.Rows[0]["FCostsItemC"].ToString().Replace("QTFY", "")) + 1).ToString("000");
                        }
                        NameValueCollection kcSubject = new NameValueCollection();
                        kcSubject.Add("FCostsItemC", FCostsItemC);
                        kcSubject.Add("FCostsItemN", FCostsItemL);
                        kcSubject.Add("IsInvalid", "N");
                        kcSubject.Add("IsJJG", "N");
                        kcSubject.Add("IsOther", "N");
                        kcSubject.Add("IsSJSQ", "N");
                        D_FINANCESUBJECT entity_d_yjzxkmb = RunServerFunction.DBFunction.CreateSingle("D_FinanceSubject", kcSubject, null) as D_FINANCESUBJECT;//财务科目

                        NameValueCollection kcSubjectL = new NameValueCollection();
                        kcSubjectL.Add("FCostsItemLC", "QTFY001");
                        kcSubjectL.Add("FCostsItemLN", FinanceAccount);
                        kcSubjectL.Add("IsInvalid", "N");
                        kcSubjectL.Add("IsJJG", "N");
                        kcSubjectL.Add("IsOther", "N");
                        kcSubjectL.Add("IsPurBuy", "Y");
                        kcSubjectL.Add("IsSJSQ", "N");
                        kcSubjectL.Add("SheetPointer_xID", entity_d_yjzxkmb.getValue("ID").ToString());
                        D_FINANCESUBJECTL entity_d_yjzxkmbl = RunServerFunction.DBFunction.CreateSingle("D_FinanceSubjectl", kcSubjectL, null) as D_FINANCESUBJECTL;
                        //采购合同预留增加关系
                        NameValueCollection kcSubjectFCostsItemL = new NameValueCollection();
                        kcSubjectFCostsItemL.Add("Annual_xID", AnNual_xID);
                        kcSubjectFCostsItemL.Add("FCostItemName_xID", entityFCostsL.getValue("ID").ToString());
                        kcSubjectFCostsItemL.Add("FCostsCategory_xID", FCostsItem_xID);
                        kcSubjectFCostsItemL.Add("Subject_xID", entity_d_yjzxkmb.getValue("ID").ToString());
                        kcSubjectFCostsItemL.Add("SubjectL_xID", entity_d_yjzxkmbl.getValue("ID").ToString());
                        // The link rows point at the new project name's ID, one per dictionary.
                        // The key is swapped with Remove then Add so that values do not
                        // accumulate.
                        kcSubjectFCostsItemL.Add("SheetPointer_xID", dtpur.Rows[0]["id"].ToString());
                        RunServerFunction.DBFunction.CreateSingle("Rate_OperTypeDicLine", kcSubjectFCostsItemL, null);
                        kcSubjectFCostsItemL.Remove("SheetPointer_xID");
                        kcSubjectFCostsItemL.Add("SheetPointer_xID", dtQTFY.Rows[0]["id"].ToString());
                        RunServerFunction.DBFunction.CreateSingle("Rate_OperTypeDicLine", kcSubjectFCostsItemL, null);
                        kcSubjectFCostsItemL.Remove("SheetPointer_xID");
                        kcSubjectFCostsItemL.Add("SheetPointer_xID", dtQTFK.Rows[0]["id"].ToString());
                        RunServerFunction.DBFunction.CreateSingle("Rate_OperTypeDicLine", kcSubjectFCostsItemL, null);
                    }
                    #endregion
                }
            }
        }
    }
}
