/*
 * Validates, reverses and propagates budget-change documents for the record in CurrentRecordID,
 * and starts the annual budget release. Each public entry point runs a private worker inside
 * DBFunction.ExecTx and reports rejection only through an exception from that worker. The
 * pre-submit check reads the change header, makes sure the government-purchase and
 * non-government-purchase pool finance accounts and their zeroed ledger rows exist for the year,
 * and then checks reductions and additions against frozenRemain. The invalidation worker subtracts
 * each modified detail amount from the ledger, and from department allocations where the budget is
 * split by department, then clears the modify flags. The in-transit worker copies a ledger's
 * current amounts onto unfinished 其他付款 documents that use it.
 */
using System;
using System.Linq;

using AlveLix;
using AlveLix.DBOperation;
using PanServerExternalFunction;
using System.Collections.Specialized;
using System.Data;
using VelnoNor;
using SelvaNo.Base;
using VelnoNor.Core;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Extensions.Service;
using Nullables;

namespace BranoLor
{   
    /// <summary>
    /// 预算
    /// </summary>
    public partial class BudgetFunction : SyviVo
    {
        #region  //预算变更生效的增加方案

        /// <summary>
        /// 融合预算调整提交前预验证
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("融合预算调整提交前预验证", "预算管理", PlugInFunctionType.None, new string[] { })]
        public bool BudgetChageCheck_SZL()
        {
            // The worker runs inside the transaction and signals rejection only by throwing. The
            // lambda's return value is fixed, so this method returns true whenever ExecTx returns.
            this.RunServerFunction.DBFunction.ExecTx(obj => {
                BudgetChageCheck_SZLTrue();
                return true;
            });
            return true;
        }

        /// <summary>
        /// 申办融合预算中金额验证
        /// </summary>
        /// <returns></returns>
        private void BudgetChageCheck_SZLTrue()
        {
            #region 基本信息获取

            //根据本次单据ID查询，变化类型、项目类别id，公司id，登录用户id，预算组织id,追加预算标识
            DataTable dtParameters = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.*,b.valuename budgetChangeType from Rate_BudgetChange a,D_Parameter_Line b where a.ChangeType_xID=b.id and a.id=" + CurrentRecordID.ToString()).Tables[0];


            // Rows[0] requires the join to return a row. The record must exist in
            // Rate_BudgetChange and its ChangeType_xID must match a D_Parameter_Line, otherwise
            // indexing the empty Rows throws before any validation runs.
            string budgetChangeType = dtParameters.Rows[0]["budgetChangeType"].ToString();//变更类型

            // These values are kept as strings because they are concatenated straight into the SQL
            // below. Annual_xID is also passed to decimal.Parse when a ledger row is created, so
            // it must be numeric text.
            string AnnualId = dtParameters.Rows[0]["Annual_xID"].ToString();//年度
            string compId = dtParameters.Rows[0]["Company_xID"].ToString();//公司
            string creatorId = dtParameters.Rows[0]["CreateCode_xID"].ToString();//登录用户id
            string deptId = dtParameters.Rows[0]["GkOrg_xID"].ToString();//预算组织
            // Only the exact value "Y" takes the pool-validation branch. Any other value,
            // including empty or DBNull text, takes the per-detail transfer check instead.
            string IsMixBudgetChange = dtParameters.Rows[0]["IsMixBudgetChange"].ToString();//是否存量预算调整


            //查询项目类别
            object fCostsItemId = this.RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select id from D_FinanceCostsItem where FCostsItemN='资金池' and Annual_xID=" + AnnualId);
            // A null scalar means no row matched. The lookup is scoped by Annual_xID, so each year
            // needs its own 资金池 cost item before a change can be submitted.
            if (fCostsItemId == null)
                throw new Exception("项目类别【资金池】不存在！");

            //查询项目名称
            string sqlFCostsItemL = @"select * from D_FinanceCostsItemL where FCostsItemLN='资金池' and sheetpointer_xid=" + fCostsItemId.ToString();
            // Only the first matching item-line row is used for the account lookups, the ledger
            // keys and the generated account codes.
            DataTable dtFCostsItemL = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlFCostsItemL).Tables[0];
            if (dtFCostsItemL.Rows.Count == 0)
                throw new Exception("项目名称【资金池】不存在！");

            #endregion

            #region 用于融合预算调整拆分为2条预算台账资金账套

            //查询政采资金池是否存在，不存在则增加
            object fAccountId_Z = this.RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select id from D_FinanceAccount where Name='资金池_政采' and sheetpointer_xid=" + dtFCostsItemL.Rows[0]["id"].ToString());

            // If the account is missing, it is created with Code = the item line's FCOSTSITEMLC +
            // "0001". For example, a line code "ZJ01" gives "ZJ010001". The non-government pool
            // below uses the suffix "0002", so the two accounts stay distinct.
            if (fAccountId_Z == null)
            {
                NameValueCollection DICTBASV = new NameValueCollection();
                DICTBASV.Add("Code", dtFCostsItemL.Rows[0]["FCOSTSITEMLC"].ToString() + "0001");
                DICTBASV.Add("Name", "资金池_政采");
                DICTBASV.Add("IsOneOff", "N");
                DICTBASV.Add("SheetPointer_xID", dtFCostsItemL.Rows[0]["id"].ToString());
                D_FINANCEACCOUNT l_2 = (D_FINANCEACCOUNT)this.RunServerFunction.DBFunction.CreateSingle("D_FinanceAccount", DICTBASV, null);
                // The new ID replaces the null so that the ledger lookup below can concatenate it
                // into its WHERE clause.
                fAccountId_Z = l_2.getValue("ID");
            }
            //判断是否存在"资金池_政采预算台账"
            object budgetCode_Z = this.RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select id from rate_budgetaccount where Annual_xID=" + AnnualId + " and FCostsItem_xID=" + fCostsItemId.ToString() + " and FCostsItemL_xID=" + dtFCostsItemL.Rows[0]["id"].ToString() + " and FinanceAccount_xID=" + fAccountId_Z.ToString());

            // Ledger rows are keyed by year, cost item, item line and finance account. When none
            // exists, one is inserted, so the later Select by budgetCode_Z always has a row to
            // load.
            if (budgetCode_Z == null)
            {
                RATE_BUDGETACCOUNT dtRates = new RATE_BUDGETACCOUNT();
                dtRates.Annual_xID = decimal.Parse(AnnualId);
                // The year prefix comes from the current clock, not from AnnualId. A ledger
                // created for another annual id still carries the current year in its BudgetCode.
                dtRates.BudgetCode = DateTime.Now.ToString("yyyy") + "-ZCZJC";
                dtRates.CreateDate = DateTime.Now;
                dtRates.ComCode_xID = 100000000;//公共预算章节
                dtRates.Creator_xID = 0;
                dtRates.IsResolve = "N";
                dtRates.BudgeType_xID = 100000001;//按总额管理
                dtRates.FCostsItem_xID = decimal.Parse(fCostsItemId.ToString());
                dtRates.FCostsItemL_xID = decimal.Parse(dtFCostsItemL.Rows[0]["id"].ToString());
                dtRates.FinanceAccount_xID = decimal.Parse(fAccountId_Z.ToString());
                dtRates.BudgetSource_xID = 100000125;//上级单位下达
                dtRates.IsCZZJ = "N";

                // Every amount starts at zero, so a new pool has no FrozenRemain. In the later
                // check, a positive addition against a new pool passes only if reductions of the
                // same kind offset it.
                dtRates.InitialAmount = 0;
                dtRates.InitialAmountRemain = 0;
                dtRates.ToNextAmount = 0;
                dtRates.IsForward = "N";
                dtRates.AjustAmount = 0;
                dtRates.AllocateAmount = 0;
                dtRates.ForwardAmount = 0;
                dtRates.ForwardAmountRemain = 0;
                dtRates.BudgetRemain = 0;
                dtRates.FrozenAmount = 0;
                dtRates.FrozenRemain = 0;
                dtRates.IsUsedAmount = 0;
                dtRates.IsUsedRemain = 0;
                dtRates.BudgetAmount = 0;

                // The text amount is built from the same zero as BudgetAmount, which keeps the two
                // fields consistent on creation.
                dtRates.CapBudgetAmount = CNYProcess.ToCNYUpper(0);
                RATE_BUDGETACCOUNT r1 = (RATE_BUDGETACCOUNT)this.RunServerFunction.DBFunction.Insert(dtRates);
                // The inserted row's ID becomes budgetCode_Z, which the pool check below loads
                // through Select.
                budgetCode_Z = r1.ID;
            }

            //查询非政采资金池是否存在，不存在则增加
            object fAccountId = this.RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select id from D_FinanceAccount where Name='资金池_非政采' and sheetpointer_xid=" + dtFCostsItemL.Rows[0]["id"].ToString());

            // The same create-if-missing step is repeated for the non-government-purchase pool
            // account, keyed by its own name under the same item line.
            if (fAccountId == null)
            {
                NameValueCollection DICTBASV = new NameValueCollection();
                DICTBASV.Add("Code", dtFCostsItemL.Rows[0]["FCOSTSITEMLC"].ToString() + "0002");
                DICTBASV.Add("Name", "资金池_非政采");
                DICTBASV.Add("IsOneOff", "N");
                DICTBASV.Add("SheetPointer_xID", dtFCostsItemL.Rows[0]["id"].ToString());
                D_FINANCEACCOUNT l_2 = (D_FINANCEACCOUNT)this.RunServerFunction.DBFunction.CreateSingle("D_FinanceAccount", DICTBASV, null);
                fAccountId = l_2.getValue("ID");
            }

            //判断"资金池_非政采预算台账"
            object budgetCode = this.RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select id from rate_budgetaccount where Annual_xID=" + AnnualId + " and FCostsItem_xID=" + fCostsItemId.ToString() + " and FCostsItemL_xID=" + dtFCostsItemL.Rows[0]["id"].ToString() + " and FinanceAccount_xID=" + fAccountId.ToString());
            // This mirrors the government-purchase ledger creation, but uses fAccountId and a
            // BudgetCode ending in "-FZCZJC".
            if (budgetCode == null)
            {
                RATE_BUDGETACCOUNT dtRates = new RATE_BUDGETACCOUNT();
                dtRates.Annual_xID = decimal.Parse(AnnualId);
                dtRates.BudgetCode = DateTime.Now.ToString("yyyy") + "-FZCZJC";
                dtRates.CreateDate = DateTime.Now;
                dtRates.ComCode_xID = 100000000;//公共预算章节
                dtRates.Creator_xID = 0;
                dtRates.IsResolve = "N";
                dtRates.BudgeType_xID = 100000001;//按总额管理
                dtRates.FCostsItem_xID = decimal.Parse(fCostsItemId.ToString());
                dtRates.FCostsItemL_xID = decimal.Parse(dtFCostsItemL.Rows[0]["id"].ToString());
                dtRates.FinanceAccount_xID = decimal.Parse(fAccountId.ToString());
                dtRates.BudgetSource_xID = 100000125;//上级单位下达
                dtRates.IsCZZJ = "N";

                dtRates.InitialAmount = 0;
                dtRates.InitialAmountRemain = 0;
                dtRates.ToNextAmount = 0;
                dtRates.IsForward = "N";
                dtRates.AjustAmount = 0;
                dtRates.AllocateAmount = 0;
                dtRates.ForwardAmount = 0;
                dtRates.ForwardAmountRemain = 0;
                dtRates.BudgetRemain = 0;
                dtRates.FrozenAmount = 0;
                dtRates.FrozenRemain = 0;
                dtRates.IsUsedAmount = 0;
                dtRates.IsUsedRemain = 0;
                dtRates.BudgetAmount = 0;

                dtRates.CapBudgetAmount = CNYProcess.ToCNYUpper(0);
                RATE_BUDGETACCOUNT r = (RATE_BUDGETACCOUNT)this.RunServerFunction.DBFunction.Insert(dtRates);
                budgetCode = r.ID;
            }

            #endregion

            #region 资金池验证

            //判断是否存量预算调整
            if (IsMixBudgetChange == "Y")
            {
                //调拨政采预算项目总额
                decimal changeAmount_ZC = 0;
                //调拨非政采预算项目总额
                decimal changeAmount_FZC = 0;


                //先验证调减的池内剩余金额是否超限
                DataTable dtMinus = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select * from Rate_BudgetChangeMinus where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                // Each reduction row adds its amount to the matching pool total and is checked
                // against the remaining frozen balance of the ledger row it reduces.
                for (int i = 0; i < dtMinus.Rows.Count; i++)
                {
                    DataRow drMinus = dtMinus.Rows[i];
                    //金额
                    decimal amount = decimal.Parse(drMinus["Amount"].ToString());
                    // The stored sign is normalised. An Amount of 500 or -500 both give amount =
                    // -500, so amount_Re is always the non-negative size of the reduction.
                    if (amount > 0)
                    {
                        amount = -amount;
                    }
                    //金额取反作为调减预算的金额
                    decimal amount_Re = -amount;

                    //被调减的预算台账id
                    string budgetid = drMinus["budgetID"].ToString();

                    //调减单位是否为政府采购
                    string isGovBuy = drMinus["IsGovBuy"].ToString();
                    // Any value other than "Y", including empty, counts the reduction toward the
                    // non-government-purchase total.
                    if (isGovBuy != "Y")
                    {
                        changeAmount_FZC = changeAmount_FZC + amount_Re;
                    }
                    else
                    {
                        changeAmount_ZC = changeAmount_ZC + amount_Re;
                    }

                    //取出调减预算的权限池剩余预算
                    DataTable dtBudget = this.RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(budgetid));
                    decimal frozenRemain = decimal.Parse(dtBudget.Rows[0]["frozenRemain"].ToString());

                    //如果调减金额大于可调减剩余金额
                    if (amount_Re > frozenRemain)
                    {
                        // The message shows -amount_Re, so a reduction of 500 is reported as -500.
                        throw new Exception("调减预算时，调减金额【" + (-amount_Re) + "】大于预算余额【" + frozenRemain + "】，请核实并修改!");
                    }
                }


                //查询本次预算追加申请明细表
                DataTable dtAdd = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, "select a.*,b.valuecode type from Rate_BudgetChangeAdd a,D_Parameter_Line b where a.Type_xid=b.id and a.sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];

                //查询政府采购
                DataRow[] drsZhen = dtAdd.Select("IsGovBuy='Y'");
                //查询非政府采购
                DataRow[] drsFeiZhen = dtAdd.Select("IsGovBuy='N'");
                //政府采购总金额
                decimal money_ZC = 0;
                for (int i = 0; i < drsZhen.Length; i++)
                {
                    // decimal.Parse on the string form means a DBNull amount (empty text) throws
                    // rather than counting as zero.
                    money_ZC = money_ZC + decimal.Parse(drsZhen[i]["amount"].ToString());
                }
                //非政府采购总金额
                decimal money_FZC = 0;
                for (int i = 0; i < drsFeiZhen.Length; i++)
                {
                    money_FZC = money_FZC + decimal.Parse(drsFeiZhen[i]["amount"].ToString());
                }




                //剩余政采资金池金额
                RATE_BUDGETACCOUNT dtBudget_ZC = (RATE_BUDGETACCOUNT)this.RunServerFunction.DBFunction.Select("RATE_BUDGETACCOUNT", decimal.Parse(budgetCode_Z.ToString()));

                //剩余非政采资金池金额
                RATE_BUDGETACCOUNT dtBudget_FZC = (RATE_BUDGETACCOUNT)this.RunServerFunction.DBFunction.Select("RATE_BUDGETACCOUNT", decimal.Parse(budgetCode.ToString()));

                //政采预算是否验证资金池
                bool isBudget = true;

                //获取预算验证资金池
                IVelnenexService iservice = (IVelnenexService)PanEnvironment.GetObjectDef("VelnenexService");

                // The external service decides from the change type's name whether this kind of
                // change is checked against the pools.
                if (iservice != null)
                {
                    //获取是否验证资金池
                    isBudget = iservice.BudgetChageCheck_IsCheck(budgetChangeType);
                }

                if (isBudget)
                {
                    //判断政府采购是否超资金池剩余金额
                    if (money_ZC > Extend.GetValue(dtBudget_ZC.FrozenRemain) + changeAmount_ZC)
                    {
                        throw new Exception("您本次预算调整追加的政府采购项目总金额为" + money_ZC + "元，已超过资金池中可调配剩余金额，请修改或与管理员进行联系确认！");
                    }

                    //判断非政府采购是否超资金池剩余金额
                    if (money_FZC > Extend.GetValue(dtBudget_FZC.FrozenRemain) + changeAmount_FZC)
                    {
                        throw new Exception("您本次预算调整追加的非政府采购项目总金额为" + money_FZC + "元，已超过资金池中可调配剩余金额，请修改或与管理员进行联系确认！");
                    }
                }
            }
            else
            {
                //查询本次申请单预算明细表
                string budgetChangeDetail = "";
                // Only the exact type name "追调预算" reads Rate_BudgetChangeA. Every other change
                // type reads Rate_BudgetChangeM.
                if (budgetChangeType == "追调预算")
                {
                    budgetChangeDetail = "Rate_BudgetChangeA";
                }
                else
                {
                    budgetChangeDetail = "Rate_BudgetChangeM";
                }
                //明细表
                string sql = "select a.*,b.valuecode type from " + budgetChangeDetail + " a,D_Parameter_Line b where a.Type_xid=b.id and a.sheetpointer_xid=" + CurrentRecordID.ToString();
                // The join keeps only detail rows whose Type_xid matches a parameter line, and
                // exposes that line's valuecode as the type column.
                DataTable dtChangeList = this.RunServerFunction.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];

                for (int i = 0; i < dtChangeList.Rows.Count; i++)
                {
                    DataRow drChangeList = dtChangeList.Rows[i];
                    string type = drChangeList["type"].ToString();
                    decimal amount = decimal.Parse(drChangeList["Amount"].ToString());

                    //如果为专业调剂
                    if (type == "BT001")
                    {

                        //被调减的预算台账id
                        string budgetid = drChangeList["budgetID"].ToString();

                        //如果是调减预算
                        if (amount < 0)
                        {
                            //取出调减预算的权限池剩余预算
                            DataTable dtBudget = this.RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(budgetid));
                            decimal frozenRemain = decimal.Parse(dtBudget.Rows[0]["frozenRemain"].ToString());

                            //如果调减金额大于可调减剩余金额
                            if (-amount > frozenRemain)
                            {
                                throw new Exception("调剂金额【" + amount + "】大于预算余额【" + frozenRemain + "】!");
                            }
                        }
                    }
                }
            }
            #endregion  
        }
        #endregion




        #region  //预算变更 ：作废方案
        /// <summary>
        /// This entry point follows the same transaction-wrapping pattern as the check, with
        /// BudgetChageInvalidTrue as the worker.
        /// </summary>
        public bool BudgetChageInvalid()
        {
            this.RunServerFunction.DBFunction.ExecTx(obj => {
                BudgetChageInvalidTrue();
                return true;
            });
            return true;
        }
        /// <summary>
        /// Walks every part sheet of the document type and reverses each detail row still flagged
        /// IsModify='Y'.
        /// </summary>
        private void BudgetChageInvalidTrue()
        {
            string docType = this.DocType;
            decimal bizID = this.CurrentRecordID;
            PanReceiptType rType = this.RunServerFunction.CardFunction.GetReceiptTypeByDocType(docType);
            string mCardName = rType.Sheet.GetMainPartSheet().Card.Name;
            DataTable dtMainCard = this.RunServerFunction.DBFunction.GetCardData(mCardName, bizID);
            PanPartSheets[] partSheets = rType.Sheet.PartSheets;
            // These locals are shared across all rows and sheets, and each one is overwritten
            // before it is read.
            DataTable dtm = null;
            DataTable dtb = null;
            DataTable dto = null;
            decimal _ajustamount = 0;
            decimal _frozenremain = 0;
            decimal _isusedremain = 0;
            decimal _budgetamount = 0;
            decimal _amount = 0;
            string BudgeType = "";
            string BudgeType_xid = "";
            foreach (PanPartSheets partSheet in partSheets)
            {
                // The main card holds the document header, not amount rows, so it is skipped.
                if (partSheet.Card.Name == mCardName)
                    continue;
                // Selecting only IsModify='Y' rows, and then setting each one to 'N', keeps a
                // second invalidation from subtracting the same amount again.
                dtm = this.RunServerFunction.DBFunction.GetCardData(partSheet.Card.Name, partSheet.Card.Name + ".sheetpointer_xid=" + bizID + " and IsModify='Y'");
                if (dtm.Rows.Count < 1)
                    continue;
                // Only the A and M detail cards are reversed. Modified rows of any other part
                // sheet match neither branch and are left unchanged.
                if (partSheet.Card.Name == "Rate_BudgetChangeA")
                {
                    foreach (DataRow row in dtm.Rows)
                    {
                        dtb = this.RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(row["budgetcode_xid"].ToString()));
                        decimal amount = decimal.Parse(row["amount"].ToString());
                        // The detail amount is subtracted from four ledger fields. With
                        // AjustAmount 1000, frozenremain 400 and amount 200, the results are 800
                        // and 200. A negative amount, which is a reduction, adds back instead:
                        // -200 raises each field by 200.
                        _ajustamount = decimal.Parse(dtb.Rows[0]["AjustAmount"].ToString()) - amount;
                        _frozenremain = decimal.Parse(dtb.Rows[0]["frozenremain"].ToString()) - amount;
                        _isusedremain = decimal.Parse(dtb.Rows[0]["isusedremain"].ToString()) - amount;
                        _budgetamount = decimal.Parse(dtb.Rows[0]["budgetamount"].ToString()) - amount;
                        // The new values are computed from the row read just before, so the ledger
                        // row is rewritten from that snapshot rather than decremented in SQL.
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetAccount set budgetamount=" + _budgetamount + ",isusedremain=" + _isusedremain + ",frozenRemain=" + _frozenremain + ",ajustamount=" + _ajustamount + " where id=" + dtb.Rows[0]["id"].ToString());
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update " + partSheet.Card.Name + " set  IsModify='N' where id=" + row["id"].ToString());
                        // This statement runs once per detail row, but it marks every change-log
                        // row of the document, so the repeats have the same effect.
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeL set invalid='Y' where billcode_xid=" + bizID);
                        // BudgeType comes from the ledger snapshot fetched before the update. Only
                        // the value "按部门分解" triggers the department-level reversal.
                        BudgeType = dtb.Rows[0]["BudgeType"].ToString();
                        BudgeType_xid = dtb.Rows[0]["BudgeType_xid"].ToString();
                        if (BudgeType == "按部门分解")
                        {
                            // Department rows are linked to the detail row through Sheet_xID. Only
                            // their modified rows are reversed, and each is then flagged 'N', so
                            // they are not reversed twice.
                            DataTable dtorgm = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetChangeRsvA", "Sheet_xID=" + row["id"].ToString() + " and IsModify='Y'");
                            foreach (DataRow rowa in dtorgm.Rows)
                            {
                                // BudgetOrgId points at a budgetTableOrg row, which must exist
                                // because Rows[0] is read.
                                dto = this.RunServerFunction.DBFunction.GetCardData(budgetTableOrg, decimal.Parse(rowa["BudgetOrgId"].ToString()));
                                _amount = decimal.Parse(rowa["amount"].ToString());
                                _ajustamount = decimal.Parse(dto.Rows[0]["AjustAmount"].ToString()) - _amount;
                                _frozenremain = decimal.Parse(dto.Rows[0]["frozenremain"].ToString()) - _amount;
                                _isusedremain = decimal.Parse(dto.Rows[0]["isusedremain"].ToString()) - _amount;
                                _budgetamount = decimal.Parse(dto.Rows[0]["budgetamount"].ToString()) - _amount;
                                // The same four-field subtraction is applied to the department
                                // allocation row in Rate_BudgetResolveL.
                                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetResolveL set budgetamount=" + _budgetamount + ",isusedremain=" + _isusedremain + ",frozenRemain=" + _frozenremain + ",ajustamount=" + _ajustamount + " where id=" + dto.Rows[0]["id"].ToString());
                                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeRsvA set  ismodify='N' where id=" + rowa["id"].ToString());
                                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeOrgl set  invalid='Y' where billcode_xid=" + bizID);
                            }
                        }
                    }
                }
                else if (partSheet.Card.Name == "Rate_BudgetChangeM")
                {
                    // This branch is identical to the A branch except that the department rows
                    // come from Rate_BudgetChangeRsvM.
                    foreach (DataRow row in dtm.Rows)
                    {
                        dtb = this.RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(row["budgetcode_xid"].ToString()));
                        decimal amount = decimal.Parse(row["amount"].ToString());
                        _ajustamount = decimal.Parse(dtb.Rows[0]["AjustAmount"].ToString()) - amount;
                        _frozenremain = decimal.Parse(dtb.Rows[0]["frozenremain"].ToString()) - amount;
                        _isusedremain = decimal.Parse(dtb.Rows[0]["isusedremain"].ToString()) - amount;
                        _budgetamount = decimal.Parse(dtb.Rows[0]["budgetamount"].ToString()) - amount;
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetAccount set budgetamount=" + _budgetamount + ",isusedremain=" + _isusedremain + ",frozenRemain=" + _frozenremain + ",ajustamount=" + _ajustamount + " where id=" + dtb.Rows[0]["id"].ToString());
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update " + partSheet.Card.Name + " set  ismodify='N' where id=" + row["id"].ToString());
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeL set invalid='Y' where billcode_xid=" + bizID);
                        BudgeType = dtb.Rows[0]["BudgeType"].ToString();
                        BudgeType_xid = dtb.Rows[0]["BudgeType_xid"].ToString();
                        if (BudgeType == "按部门分解")
                        {
                            DataTable dtorgm = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetChangeRsvM", "Sheet_xID=" + row["id"].ToString() + " and ismodify='Y'");
                            foreach (DataRow rowa in dtorgm.Rows)
                            {
                                dto = this.RunServerFunction.DBFunction.GetCardData(budgetTableOrg, decimal.Parse(rowa["BudgetOrgId"].ToString()));
                                _amount = decimal.Parse(rowa["amount"].ToString());
                                _ajustamount = decimal.Parse(dto.Rows[0]["AjustAmount"].ToString()) - _amount;
                                _frozenremain = decimal.Parse(dto.Rows[0]["frozenremain"].ToString()) - _amount;
                                _isusedremain = decimal.Parse(dto.Rows[0]["isusedremain"].ToString()) - _amount;
                                _budgetamount = decimal.Parse(dto.Rows[0]["budgetamount"].ToString()) - _amount;
                                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetResolveL set budgetamount=" + _budgetamount + ",isusedremain=" + _isusedremain + ",frozenRemain=" + _frozenremain + ",ajustamount=" + _ajustamount + " where id=" + dto.Rows[0]["id"].ToString());
                                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeRsvM set  ismodify='N' where id=" + rowa["id"].ToString());
                                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, " update Rate_BudgetChangeOrgl set  invalid='Y' where billcode_xid=" + bizID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 预算调整后在途单据数据
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("预算调整后在途单据数据", "预算管理", PlugInFunctionType.None, new string[] { })]
        public bool BudgetChageToChangeDoc()
        {
            this.RunServerFunction.DBFunction.ExecTx(obj => {
                BudgetChageToChangeDocTrue();
                return true;
            });

            return true;
        }

        /// <summary>
        /// 预算调整后在途单据数据
        /// </summary>
        public void BudgetChageToChangeDocTrue()
        {
            // Unlike invalidation, this pass reads every detail row of the document regardless of
            // IsModify.
            string docType = this.DocType;
            decimal bizID = this.CurrentRecordID;
            PanReceiptType rType = this.RunServerFunction.CardFunction.GetReceiptTypeByDocType(docType);
            string mCardName = rType.Sheet.GetMainPartSheet().Card.Name;
            PanPartSheets[] partSheets = rType.Sheet.PartSheets;
            foreach (PanPartSheets partSheet in partSheets)
            {
                string cardName = partSheet.Card.Name;
                if (cardName == mCardName)
                    continue;
                string sql = "select * from " + cardName + " where sheetpointer_xid=" + bizID;

                DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Every non-main part sheet must have a budgetcode_xid column holding a
                    // numeric ledger id, otherwise the row indexer or decimal.Parse throws.
                    string budgetcode_xid = dt.Rows[i]["budgetcode_xid"].ToString();
                    AbstractDomainObject dto = this.RunServerFunction.DBFunction.Select(budgetTable, decimal.Parse(budgetcode_xid));
                    RATE_BUDGETACCOUNT domainOBJ = (RATE_BUDGETACCOUNT)dto;
                    // Finds operation-type dictionaries whose lines reference the ledger's finance
                    // account, together with the name of the linked menu entry.
                    string sqlAccount = "select a.*,c.name from Rate_OperTypeDic a,Rate_OperTypeDicLine b,ad_menutree c where a.id = b.sheetpointer_xid and a.code_xid = c.id and b.FinanceAccount_xid="+domainOBJ.FinanceAccount_xID;

                    DataTable dtAccount = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlAccount).Tables[0];
                    // Only the first matching dictionary's name decides whether the ledger feeds
                    // 其他付款 documents.
                    if (dtAccount.Rows.Count > 0)
                    {
                        string name = dtAccount.Rows[0]["name"].ToString();
                        if (name == "其他付款")
                        {
                            // Null ledger amounts are written as 0, so a ledger with no
                            // FrozenRemain sets BudgetFroRemain to 0 on the documents.
                            decimal BudgetAmount = domainOBJ.BudgetAmount.HasValue?domainOBJ.BudgetAmount.Value:0;
                            decimal BudgetFroRemain = domainOBJ.FrozenRemain.HasValue?domainOBJ.FrozenRemain.Value:0;
                            
                            decimal budget_xID = domainOBJ.ID;
                            // Only Rate_OtherCosts rows that use this ledger and whose approval
                            // record's next node is not of type 'End' are updated. Documents
                            // already at an end node keep their old figures.
                            string sqlFinOtherCost = @"update Rate_OtherCosts set budgetamount=" + BudgetAmount +
                                ",BudgetFroRemain=" + BudgetFroRemain +
                                " where budget_xid=" + budget_xID +
                                " and id in(select documentid from ad_checkdoc a,ad_node b where a.nextnode_xid = b.id and doctype = '其他付款' and b.nodetype != 'End')";
                            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sqlFinOtherCost);
                        }
                    }
                }
            }
        }
        #endregion

        #region //预算服务类
        /// <summary>
        /// Sets procName before starting the transaction, then runs BudgetImportTrue2 inside
        /// ExecTx.
        /// </summary>
        [PanPlugInFunctionAttr("年度预算下达", "预算下达", PlugInFunctionType.None, new string[] { })]
        public bool BudgetImport()
        {
            // Unlike the other entry points, failures are caught here. The exception text goes to
            // Message and the method returns false; success returns true.
            try
            {
                procName = "预算下达流转后";
                this.RunServerFunction.DBFunction.ExecTx(obj => {
                    BudgetImportTrue2();
                    return true;
                });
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
