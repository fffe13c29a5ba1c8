/*
 * Builds budget-execution statistics for the current year and the two years before it, and writes
 * them to the statistics tables in one database transaction. For each year it reads every finance
 * cost sub-item with its parent item and company, then reads that sub-item's budget account rows
 * and their detail operations. These rows are summed into three levels: a per-company annual
 * summary, a per-sub-item record with monthly apply and pay buckets, and per-finance-account
 * entries inside each sub-item. After a sub-item's rows are summed, an even monthly plan is set
 * and months whose payments fall below plan are counted as alarms on the company summary. The two
 * nested result maps are filled first and only then handed to the insert methods, so nothing is
 * written until every year has been read.
 */
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Nullables;
using PanSchema.DomainObject;
using VelnoNor.Service;
using AlveLix.DBOperation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Xml.Schema;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// BDA 统计功能：
    /// 1. 预算执行情况统计
    /// </summary>
    public partial class BDAController : BaseApiController
    {
        #region 预算执行情况统计
        /// <summary>
        /// Takes no input and reads the clock for the years, months and alarm checks, so the same
        /// call can give different results in different months. The result always has the keys
        /// "success" and "error": on success "error" is empty, and on any exception "success" is
        /// false.
        /// </summary>
        [HttpGet, HttpPost]
        public HybridDictionary DoBudgetExecuteDataStat()
        {
            // Prefix put in front of the exception message when the run fails.
            string errRemark = " 生成预算执行情况统计数据失败：";
            // HybridDictionary is used as a small key-value result; it holds only the two keys set
            // at the end or in the catch block.
            HybridDictionary result = new HybridDictionary();
            try
            {
                // Nested as year code, then company code, then one annual summary per company.
                // GetOrAdd below makes sure each year and company pair gets exactly one summary,
                // however many sub-item rows refer to it.
                ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Budget_Annual>> statResult_Annual = new ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Budget_Annual>>();
                // Nested as year code, then company code, then sub-item code, then one sub-item
                // record. It mirrors the annual map one level deeper, so both insert methods see
                // the same years and companies.
                ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Budget_FCostsItemL>>> statResult_FCostsItemL = new ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Budget_FCostsItemL>>>();
                // Keyed by a four-digit year code string, which is why the loop formats its year
                // with "D4" before the lookup.
                Dictionary<string, Annual> annualMap = this.GetAllAnnuals();
                int curYearCode = DateTime.Now.Year;
                // Covers three years counting down from now, for example 2024, 2023 and 2022. Only
                // the first of these is treated as the current year in the plan and alarm logic
                // below.
                for (int annualCode = curYearCode; annualCode > curYearCode - 3; annualCode--)
                {
                    // 获取指定年度
                    Annual curAnnual = null;
                    // A year with no matching entry in the map is skipped without error, so the
                    // result may hold fewer than three years.
                    if (!annualMap.TryGetValue(annualCode.ToString("D4"), out curAnnual))
                        continue;
                    // The joins start from the sub-item table, so each returned row is one
                    // sub-item with its parent item and company. If a join finds nothing, the ID
                    // columns are DBNull and Convert.ToDecimal below throws, which ends the whole
                    // run in the catch block.
                    string sql = "select m.ANNUAL_XID,o.ID COMID,o.CODE COMCODE,o.NAME COMNAME,m.ID FCOSTSITEMID,m.FCOSTSITEMC,m.FCOSTSITEMN,l.ID FCOSTSITEMLID,l.FCOSTSITEMLC,l.FCOSTSITEMLN from D_FinanceCostsItemL l left join D_FinanceCostsItem m on l.SHEETPOINTER_XID=m.ID  left join D_ORGANIZATION o on o.ID=m.COMNAME_XID where m.ANNUAL_XID=" + curAnnual.AnnualID.ToString();
                    // Only the first table of the returned DataSet is used.
                    DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    foreach (DataRow rjsson in dt.Rows)
                    {
                        // These three value objects are built for every row, but GetOrAdd only
                        // stores them the first time a key is seen; later rows for the same
                        // company reuse the first stored objects.
                        Comporate curComporate = new Comporate() { ComID = Convert.ToDecimal(rjsson["COMID"]), ComCode = rjsson["COMCODE"].ToString(), ComName = rjsson["COMNAME"].ToString() };
                        FCostsItem curFCostsItem = new FCostsItem() { FCostsItemID = Convert.ToDecimal(rjsson["FCOSTSITEMID"]), FCostsItemCode = rjsson["FCOSTSITEMC"].ToString(), FCostsItemName = rjsson["FCOSTSITEMN"].ToString() };
                        FCostsItemL curFCostsItemL = new FCostsItemL() { FCostsItemLID = Convert.ToDecimal(rjsson["FCOSTSITEMLID"]), FCostsItemLCode = rjsson["FCOSTSITEMLC"].ToString(), FCostsItemLName = rjsson["FCOSTSITEMLN"].ToString() };
                        // 二级指标统计
                        ConcurrentDictionary<string, ZS_BDA_Budget_Annual> comMap = statResult_Annual.GetOrAdd(curAnnual.AnnualCode, p => { return new ConcurrentDictionary<string, ZS_BDA_Budget_Annual>(); });
                        // The summary is created when a company is first seen in this year and
                        // keeps growing with every later sub-item of that company. UpdateTime is
                        // taken when the entry is created, not when it is saved.
                        ZS_BDA_Budget_Annual statData_Annual = comMap.GetOrAdd(curComporate.ComCode, p => { return new ZS_BDA_Budget_Annual() { Annual = curAnnual, Comporate = curComporate, UpdateTime = DateTime.Now }; });

                        // The sub-item map is filled in step with the annual map, so every company
                        // here also has an annual summary for the same year.
                        ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Budget_FCostsItemL>> comMap2 = statResult_FCostsItemL.GetOrAdd(curAnnual.AnnualCode, p => { return new ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Budget_FCostsItemL>>(); });
                        ConcurrentDictionary<string, ZS_BDA_Budget_FCostsItemL> comMap2_2 = comMap2.GetOrAdd(curComporate.ComCode, p => { return new ConcurrentDictionary<string, ZS_BDA_Budget_FCostsItemL>(); });
                        // Keyed by sub-item code within a company and year. If two rows share a
                        // code there, the same record is reused and its sums, plan and alarm
                        // counts are added again.
                        ZS_BDA_Budget_FCostsItemL statData_FCostItemL = comMap2_2.GetOrAdd(curFCostsItemL.FCostsItemLCode, p => { return new ZS_BDA_Budget_FCostsItemL() { Annual = curAnnual, Comporate = curComporate, FCostsItem = curFCostsItem, FCostsItemL = curFCostsItemL, UpdateTime = DateTime.Now }; });
                        // 查询统计数据
                        string sqlAllGrantRate = @"SELECT
                                         ba.ID
                                        ,FCOSTSITEML_XID
                                        ,BUDGETAMOUNT
                                        ,ISUSEDAMOUNT
                                        ,ANNUAL_XID
                                        ,COMCODE_XID
                                        ,CREATOR_XID
                                        ,FCOSTSITEM_XID
                                        ,FINANCEACCOUNT_XID
                                        ,INITIALAMOUNT
                                        ,FORWARDAMOUNT
                                        ,FROZENAMOUNT
                                        ,CREATEDATE
                                        ,ISRESOLVE
                                        ,ALLOCATEAMOUNT
                                        ,INITIALAMOUNTREMAIN
                                        ,FORWARDAMOUNTREMAIN
                                        ,INDEXCODE
                                        ,INDEXNAME
                                        ,BUDGETCODE
                                        ,BUDGETYPE_XID
                                        ,BUDGETREMAIN
                                        ,FROZENREMAIN
                                        ,ISUSEDREMAIN
                                        ,AJUSTAMOUNT
                                        ,ISFORWARD
                                        ,TONEXTAMOUNT
                                        ,UPORGNAME_XID
                                        ,ECONOMICSACCOUNT_XID
                                        ,FUNCTIONACCOUNT_XID
                                        ,FISCALBUDGETID
                                        ,ABSTRACT
                                        ,BUDGETSOURCE_XID
                                        ,fa.ID FINANCEACCOUNTID
                                        ,fa.CODE FINANCEACCOUNTCODE
                                        ,fa.NAME FINANCEACCOUNTNAME
                                        FROM RATE_BUDGETACCOUNT ba
                                        left join D_FinanceAccount fa on fa.ID=ba.FINANCEACCOUNT_XID
                                        where ba.ANNUAL_XID=" + curAnnual.AnnualID.ToString() + @" and ba.FCOSTSITEML_XID=" + curFCostsItemL.FCostsItemLID.ToString();
                        // One query per sub-item row, filtered by both the year ID and the
                        // sub-item ID.
                        DataTable dtGrantRate = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlAllGrantRate).Tables[0];
                        // Each budget account row adds its amounts to all three levels before its
                        // detail rows are read.
                        foreach (DataRow rjson in dtGrantRate.Rows)
                        {
                            // 汇总金额
                            decimal id = Convert.ToDecimal(rjson["ID"]);
                            // These six columns are converted without a null check, so a DBNull in
                            // any of them throws and fails the whole run.
                            decimal budgetamount = Convert.ToDecimal(rjson["BUDGETAMOUNT"]);
                            decimal budgetremain = Convert.ToDecimal(rjson["BUDGETREMAIN"]);
                            decimal frozenamount = Convert.ToDecimal(rjson["FROZENAMOUNT"]);
                            decimal frozenremain = Convert.ToDecimal(rjson["FROZENREMAIN"]);
                            decimal isusedamount = Convert.ToDecimal(rjson["ISUSEDAMOUNT"]);
                            decimal isusedremain = Convert.ToDecimal(rjson["ISUSEDREMAIN"]);
                            // Only the account ID gets a null check, because the account comes
                            // from a left join. Budget rows with no matching account get ID 0.
                            decimal financeAccID = Convert.IsDBNull(rjson["FINANCEACCOUNTID"]) ? 0 : Convert.ToDecimal(rjson["FINANCEACCOUNTID"]);
                            // Account code and name are read with Convert.ToString, so a missing
                            // account does not throw here. Rows without an account are grouped
                            // under one shared code key.
                            string financeAccCode = Convert.ToString(rjson["FINANCEACCOUNTCODE"]);
                            string financeAccName = Convert.ToString(rjson["FINANCEACCOUNTNAME"]);
                            // Finance-account entries live inside the sub-item record and are
                            // keyed by account code. They copy the year, company, item and
                            // sub-item objects from the sub-item record so each entry can be saved
                            // on its own.
                            ZS_BDA_Budget_FinanceAccount statData_FinanceAccount = statData_FCostItemL.FinanceAccounts.GetOrAdd(financeAccCode, p => { return new ZS_BDA_Budget_FinanceAccount() { Annual = statData_FCostItemL.Annual, Comporate = statData_FCostItemL.Comporate, FCostsItem = statData_FCostItemL.FCostsItem, FCostsItemL = statData_FCostItemL.FCostsItemL, UpdateTime = DateTime.Now, FinanceAccount = new FinanceAccount() { FinanceAccountID = financeAccID, FinanceAccountCode = financeAccCode, FinanceAccountName = financeAccName } }; });
                            statData_Annual.TotalBudgetAmount += budgetamount;// 总预算金额
                            statData_Annual.TotalFrozenAmount += frozenamount;// 已申请金额
                            // The annual "remain" total is fed from FROZENREMAIN, not from
                            // BUDGETREMAIN. BUDGETREMAIN is read but not added to any total.
                            statData_Annual.TotalRemainAmount += frozenremain;// 预算冻结（申请未支付）
                            statData_Annual.TotalExecAmount += isusedamount;// 已支付金额
                            // The sub-item keeps its own used and frozen remainders, which the
                            // annual summary does not carry.
                            statData_FCostItemL.IsUsedAmount += isusedamount;
                            statData_FCostItemL.IsUsedRemain += isusedremain;
                            statData_FCostItemL.FrozenRemain += frozenremain;
                            statData_FCostItemL.BudgetAmount += budgetamount;// 总预算金额
                            statData_FCostItemL.FrozenAmount += frozenamount;// 已申请金额
                            statData_FinanceAccount.TotalBudgetAmount += budgetamount;// 基本业务费科目_总预算金额
                            statData_FinanceAccount.TotalFrozenAmount += frozenamount; // 基本业务费科目_已申请金额
                            statData_FinanceAccount.TotalRemainAmount += frozenremain;// 基本业务费科目_预算冻结（申请未支付）
                            statData_FinanceAccount.TotalExecAmount += isusedamount;// 基本业务费科目_已支付金额
                            // 计算比率
                            if (statData_FinanceAccount.TotalBudgetAmount > 0)
                            {
                                // Recomputed after every budget row from the running totals, so
                                // the last row gives the final value. For example, frozen 300
                                // against budget 1200 gives 300 / 1200 * 100 = 25.
                                statData_FinanceAccount.ApplyPercentage = ((statData_FinanceAccount.TotalFrozenAmount / statData_FinanceAccount.TotalBudgetAmount) * 100);//申请占比
                                statData_FinanceAccount.PayPercentage = ((statData_FinanceAccount.TotalExecAmount / statData_FinanceAccount.TotalBudgetAmount) * 100);//支付占比
                            }
                            else
                            {
                                // A zero or negative budget total gives 0 percent instead of
                                // dividing by zero.
                                statData_FinanceAccount.ApplyPercentage = 0;//申请占比
                                statData_FinanceAccount.PayPercentage = 0;//支付占比
                            }
                            // 获取分期统计申请和支付金额
                            string sqlL = @"SELECT 
                                                       ID
                                                      ,INSERTTIME
                                                      ,NOTES
                                                      ,DOCID
                                                      ,STATUS_XID
                                                      ,DOCTYPE
                                                      ,INVALID
                                                      ,PARENTDOCID
                                                      ,PARENTDOCTYPE
                                                      ,OPCATEGORY
                                                      ,ISCANCEL
                                                      ,CANCELTIME
                                                      ,AMOUNT
                                                      ,BUDGETID
                                                      ,AJUSTAMOUNT
                                                      ,FROZENREMAIN
                                                  FROM RATE_BUDGETACCOUNTL where INVALID!='Y' and ISCANCEL!='Y' and BUDGETID=" + rjson["ID"]?.ToString();
                            // The query leaves out detail rows flagged invalid or cancelled, so
                            // they add nothing to any total.
                            DataTable dtL = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlL).Tables[0];
                            // 遍历统计数据
                            foreach (DataRow r in dtL.Rows)
                            {
                                // Only the two literal categories compared below count. Any other
                                // category leaves both amounts at zero, so it reaches the month
                                // switch but adds nothing.
                                string opCategory = r["OPCATEGORY"].ToString();
                                // The month comes from the detail row's insert time and its year
                                // is not checked. A row inserted in another year still lands in
                                // the bucket for the same month number.
                                DateTime insertTime = Convert.ToDateTime(r["INSERTTIME"]);
                                decimal curOpAmount = Convert.ToDecimal(r["AMOUNT"]);
                                decimal applyAmount = 0;
                                decimal payAmount = 0;
                                // Each detail row counts as either an apply or a pay, never both;
                                // the running totals for the whole sub-item grow here.
                                if (opCategory == "申请")
                                {
                                    statData_FCostItemL.AccumulateApplyAmount += curOpAmount;
                                    applyAmount = curOpAmount;
                                }
                                else if (opCategory == "支付")
                                {
                                    statData_FCostItemL.AccumulatePayAmount += curOpAmount;
                                    payAmount = curOpAmount;
                                }
                                // Month numbers are always 1 to 12, so one of the twelve cases
                                // always matches. One of the two amounts added is always zero.
                                switch (insertTime.Month)
                                {
                                    case 1:
                                        statData_FCostItemL.M01_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M01_PayAmount += payAmount;
                                        break;
                                    case 2:
                                        statData_FCostItemL.M02_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M02_PayAmount += payAmount;
                                        break;
                                    case 3:
                                        statData_FCostItemL.M03_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M03_PayAmount += payAmount;
                                        break;
                                    case 4:
                                        statData_FCostItemL.M04_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M04_PayAmount += payAmount;
                                        break;
                                    case 5:
                                        statData_FCostItemL.M05_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M05_PayAmount += payAmount;
                                        break;
                                    case 6:
                                        statData_FCostItemL.M06_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M06_PayAmount += payAmount;
                                        break;
                                    case 7:
                                        statData_FCostItemL.M07_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M07_PayAmount += payAmount;
                                        break;
                                    case 8:
                                        statData_FCostItemL.M08_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M08_PayAmount += payAmount;
                                        break;
                                    case 9:
                                        statData_FCostItemL.M09_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M09_PayAmount += payAmount;
                                        break;
                                    case 10:
                                        statData_FCostItemL.M10_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M10_PayAmount += payAmount;
                                        break;
                                    case 11:
                                        statData_FCostItemL.M11_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M11_PayAmount += payAmount;
                                        break;
                                    case 12:
                                        statData_FCostItemL.M12_ApplyAmount += applyAmount;
                                        statData_FCostItemL.M12_PayAmount += payAmount;
                                        break;
                                }
                            }// End Foreach 统计申请支付金额
                        }
                        // 生成信息汇总完成后，进行 告警处理
                        decimal M01_PlanAmount = statData_FCostItemL.BudgetAmount / 12;
                        // The plan splits the sub-item's summed budget evenly over twelve months.
                        // For example, a budget of 1200 gives 100 each month; this runs after all
                        // budget rows, so the plan uses the final total.
                        statData_FCostItemL.M01_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M02_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M03_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M04_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M05_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M06_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M07_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M08_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M09_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M10_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M11_PlanAmount = M01_PlanAmount;
                        statData_FCostItemL.M12_PlanAmount = M01_PlanAmount;
                        // For the current year the cumulative plan covers months up to and
                        // including this one; for past years it covers all twelve. With 100 per
                        // month in May that is 500; for a past year it is 1200.
                        statData_FCostItemL.AccumulatePlanAmount = M01_PlanAmount * (annualCode == curYearCode ? DateTime.Now.Month : 12);
                        // 生成本年计划执行告警计数
                        int AlarmCount_CurrentAnnual = 0;
                        // These counts belong to this sub-item only and are added to the company
                        // summary below.
                        int AlarmCount_CurrentMonth = 0;
                        // 仅针对当年计算告警
                        if (annualCode == curYearCode)
                        {
                            // For the current year only months before the current one are checked.
                            // In May, months 1 to 4 are compared, and each month paid below plan
                            // adds one.
                            if (1 < DateTime.Now.Month && (statData_FCostItemL.M01_PayAmount < statData_FCostItemL.M01_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (2 < DateTime.Now.Month && (statData_FCostItemL.M02_PayAmount < statData_FCostItemL.M02_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (3 < DateTime.Now.Month && (statData_FCostItemL.M03_PayAmount < statData_FCostItemL.M03_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (4 < DateTime.Now.Month && (statData_FCostItemL.M04_PayAmount < statData_FCostItemL.M04_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (5 < DateTime.Now.Month && (statData_FCostItemL.M05_PayAmount < statData_FCostItemL.M05_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (6 < DateTime.Now.Month && (statData_FCostItemL.M06_PayAmount < statData_FCostItemL.M06_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (7 < DateTime.Now.Month && (statData_FCostItemL.M07_PayAmount < statData_FCostItemL.M07_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (8 < DateTime.Now.Month && (statData_FCostItemL.M08_PayAmount < statData_FCostItemL.M08_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (9 < DateTime.Now.Month && (statData_FCostItemL.M09_PayAmount < statData_FCostItemL.M09_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (10 < DateTime.Now.Month && (statData_FCostItemL.M10_PayAmount < statData_FCostItemL.M10_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (11 < DateTime.Now.Month && (statData_FCostItemL.M11_PayAmount < statData_FCostItemL.M11_PlanAmount)) AlarmCount_CurrentAnnual++;
                            if (12 < DateTime.Now.Month && (statData_FCostItemL.M12_PayAmount < statData_FCostItemL.M12_PlanAmount)) AlarmCount_CurrentAnnual++;
                            // 生成本月达标执行告警计数
                            switch (DateTime.Now.Month)
                            {
                                case 1:
                                    if (statData_FCostItemL.M01_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 2:
                                    if (statData_FCostItemL.M02_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 3:
                                    if (statData_FCostItemL.M03_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 4:
                                    if (statData_FCostItemL.M04_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 5:
                                    if (statData_FCostItemL.M05_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 6:
                                    if (statData_FCostItemL.M06_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 7:
                                    if (statData_FCostItemL.M07_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 8:
                                    if (statData_FCostItemL.M08_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 9:
                                    if (statData_FCostItemL.M09_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 10:
                                    if (statData_FCostItemL.M10_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 11:
                                    if (statData_FCostItemL.M11_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                                case 12:
                                    if (statData_FCostItemL.M12_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentMonth++;
                                    break;
                            }
                        }
                        else // 非当年统计按12月计算其计划执行未达标的情况
                        {
                            // A past year is complete, so all twelve months are checked and the
                            // count can range from 0 to 12.
                            if (statData_FCostItemL.M01_PayAmount < statData_FCostItemL.M01_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M02_PayAmount < statData_FCostItemL.M02_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M03_PayAmount < statData_FCostItemL.M03_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M04_PayAmount < statData_FCostItemL.M04_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M05_PayAmount < statData_FCostItemL.M05_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M06_PayAmount < statData_FCostItemL.M06_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M07_PayAmount < statData_FCostItemL.M07_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M08_PayAmount < statData_FCostItemL.M08_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M09_PayAmount < statData_FCostItemL.M09_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M10_PayAmount < statData_FCostItemL.M10_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M11_PayAmount < statData_FCostItemL.M11_PlanAmount) AlarmCount_CurrentAnnual++;
                            if (statData_FCostItemL.M12_PayAmount < statData_FCostItemL.M12_PlanAmount) AlarmCount_CurrentAnnual++;
                        }
                        // 估算总比例
                        if (statData_Annual.TotalBudgetAmount > 0)
                        {
                            // Recomputed after each sub-item from the company's running totals, so
                            // the last sub-item of the company gives the final percentages.
                            statData_Annual.ApplyPercentage = ((statData_Annual.TotalFrozenAmount / statData_Annual.TotalBudgetAmount) * 100);//申请占比
                            statData_Annual.PayPercentage = ((statData_Annual.TotalExecAmount / statData_Annual.TotalBudgetAmount) * 100);//支付占比
                        }
                        else
                        {
                            // A zero or negative company budget gives 0 percent instead of
                            // dividing by zero.
                            statData_Annual.ApplyPercentage = 0;//申请占比
                            statData_Annual.PayPercentage = 0;//支付占比
                        }
                        // 计算并统计告警次数
                        statData_Annual.AlarmCount_CurrentAnnual += AlarmCount_CurrentAnnual;
                        statData_Annual.AlarmCount_CurrentMonth += AlarmCount_CurrentMonth;
                        // Gets the same increment as the current-annual count, so the two totals
                        // stay equal.
                        statData_Annual.PlanExecAlarmCount += AlarmCount_CurrentAnnual; // 保存本年计划执行告警条数
                        statData_Annual.OvertimeAlarmCount = statData_Annual.OvertimeAlarmCount;
                    }// End Foreach 控股公司
                }

                // Both inserts run inside one transaction callback, and the callback's boolean
                // result is returned as "success". Both inserts are called before their results
                // are combined, so the second still runs when the first returns false.
                object ret = RunServerFunctionObject.DBFunction.ExecTx(a =>
                {
                    // Gets the full nested maps for all years at once, after reading has finished.
                    bool insetAnnual = this.InsertBudgetStataDataToBDATable_Annual(statResult_Annual);
                    bool insetFCostsItemL = this.InsertBudgetStataDataToBDATable_FCostsItemL(statResult_FCostsItemL);
                    return insetAnnual && insetFCostsItemL;
                }, new object[0]);
                // The value stored under "success" is the object returned by the transaction call.
                result.Add("success", ret);
                result.Add("error", "");
            }
            catch (Exception ex)
            {
                // Any exception in reading, converting or saving ends here. The error text
                // combines the prefix with the exception message.
                result.Add("success", false);
                result.Add("error", errRemark + ex.Message);
            }
            return result;
        }
        #endregion
    }
}
