/*
 * Writes aggregated statistics into reporting tables by building batches of SQL text. One path
 * writes budget execution figures per expense item line and per finance account. It takes a year →
 * company → item-line dictionary, empties the finance-account table, and writes each line's
 * finance accounts as it walks the dictionary. The other path is a web action: it reads finished
 * travel reimbursement lines of the current year from two document tables and merges them into one
 * year → company → destination-code dictionary. It then resolves each destination into province,
 * city and county and saves the result through ExecTx. All three writers run their deletes for the
 * keys they hold, then SortToTable on the table, then their inserts, with each new ID computed as
 * max(id)+1 inside its own INSERT.
 */
using VelnoNor.Controllers;
using AlveLix;
using AlveLix.DBOperation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    //预算分析统计控制器
   public partial class BDAController : BaseApiController
    {
        #region SerialNumberRelationController 
        //将预算统计相关数据汇总到业务统计大表
        //预算执行金额的计算口径(以支出经费项目明细为维度):预算执行金额 = 财务进账费用账户中的入账金额求和
        //预算累计执行金额的计算口径(以预算执行金额为维度):预算累计执行金额 = 预算执行金额求和
        //预算执行率计算口径":预算执行率 = 预算执行金额求和 / 预算总额求和
        //预算剩余金额计算口径":预算剩余金额 = 预算金额求和 - 预算累计执行金额求和
        //预算冻结金额计算口径":预算冻结金额 = 冻结数据金额求和
        //获取所有年度字典
        //1 以支出经费项目明细为维度进行统计-年度ID、年度Code、年度Name、支出经费项目ID、支出经费项目Code、支出经费项目Name、课题组ID、课题组Code、课题组Name、实际执行金额、预算剩余金额、冻结金额、预算金额、单位ID、单位Code、单位Name
        //2 以预算明细项维度归集预算数预算申请金额、单据进度、预算执行金额(汇总列表如下:工作量、学科代码、二级学科、本院资金归集项目代码、本院资金归集项目预算明细编码)
        #endregion SerialNumberRelationController 


        #region 支出经费项目执行数据统计表

        /// <summary>
        /// 执行支出经费项目明细统计
        /// </summary>
        /// <returns></returns>
        private bool InsertBudgetStataDataToBDATable_FCostsItemL(ConcurrentDictionary<string,ConcurrentDictionary<string,ConcurrentDictionary<string,ZS_BDA_Budget_FCostsItemL>>> statResult)
        {
            // Any failure below, including a database error from either batch or from the nested
            // finance-account writer, is rethrown as a new Exception carrying a fixed prefix plus
            // the inner message only.
            try
            {
                // A null dictionary writes nothing and returns false; an empty one still truncates
                // the finance-account table, calls SortToTable and returns true.
                if (statResult == null)
                    return false;
                // Any non-Oracle database gets isnull and Oracle gets nvl; the chosen name goes
                // into every ID subquery here and is passed on to the finance-account writer.
                string isnull = RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle ? "nvl" : "isnull";
                // The finance-account table must be emptied before the loop, because the loop
                // writes finance-account rows immediately, one call per item line; truncating
                // after the loop would wipe what it had just written.
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "truncate table ZS_BDA_Budget_FinanceAcc");//先清空统计数据表
                //更新或者插入数据到统计表

                StringBuilder delsql = new StringBuilder();
                // delsql collects one delete per year and company pair, excsql one single-line
                // INSERT per item line; neither runs until the whole dictionary has been walked.
                StringBuilder excsql = new StringBuilder();
                // Outer key is the year code, middle key the company code, inner key the item-line
                // code; the keys only feed the delete, while the INSERT values are read from the
                // data object itself.
                foreach (string annualCode in statResult.Keys)
                {
                    ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Budget_FCostsItemL>> fcostsItemLDatas = statResult[annualCode];
                    foreach (string comCode in fcostsItemLDatas.Keys)
                    {
                        // Removes every existing item-line row of this year and company, not only
                        // the lines present in the dictionary, so a line missing from the new
                        // statistics disappears from the table.
                        delsql.Append(string.Format("delete from ZS_BDA_Budget_FCostsItemL where AnnualCode='{0}' and ComCode='{1}';\r\n", EscapeSqlText(annualCode), EscapeSqlText(comCode)));

                        ConcurrentDictionary<string, ZS_BDA_Budget_FCostsItemL> stData = fcostsItemLDatas[comCode];

                        foreach (string fcostsItemLCode in stData.Keys)
                        {
                            ZS_BDA_Budget_FCostsItemL data = stData[fcostsItemLCode];

                            // 58 columns, matched one to one and in order by the values appended
                            // below; adding or moving a column means changing both lists in step.
                            string sqlTem = "INSERT INTO ZS_BDA_Budget_FCostsItemL" +
"\r\n(ID" 
+"\r\n,Annual_xID" 
+"\r\n,AnnualCode" 
+"\r\n,AnnualName" 
+"\r\n,FCosstItem_xID" 
+"\r\n,FCostsItemCode" 
+"\r\n,FCostsItemName" 
+"\r\n,FCostsItemL_xID" 
+"\r\n,FCostsItemLCode" 
+"\r\n,FCostsItemLName" 
+"\r\n,UpdateTime" 
+"\r\n,BudgetAmount" 
+"\r\n,FrozenRemain" 
+"\r\n,IsUsedRemain" 
+"\r\n,FrozenAmount" 
+"\r\n,IsUsedAmount" 
+"\r\n,Com_xID" 
+"\r\n,ComName" 
+"\r\n,ComCode" 
+"\r\n,M01_PlanAmount" 
+"\r\n,M02_PlanAmount" 
+"\r\n,M03_PlanAmount" 
+"\r\n,M04_PlanAmount" 
+"\r\n,M05_PlanAmount" 
+"\r\n,M06_PlanAmount" 
+"\r\n,M07_PlanAmount" 
+"\r\n,M08_PlanAmount" 
+"\r\n,M09_PlanAmount" 
+"\r\n,M10_PlanAmount" 
+"\r\n,M11_PlanAmount" 
+"\r\n,M12_PlanAmount" 
+"\r\n,AccumulatePlanAmount" 
+"\r\n,M01_ApplyAmount" 
+"\r\n,M02_ApplyAmount" 
+"\r\n,M03_ApplyAmount" 
+"\r\n,M04_ApplyAmount" 
+"\r\n,M05_ApplyAmount" 
+"\r\n,M06_ApplyAmount" 
+"\r\n,M07_ApplyAmount" 
+"\r\n,M08_ApplyAmount" 
+"\r\n,M09_ApplyAmount" 
+"\r\n,M10_ApplyAmount" 
+"\r\n,M11_ApplyAmount" 
+"\r\n,M12_ApplyAmount" 
+"\r\n,M01_PayAmount" 
+"\r\n,M02_PayAmount" 
+"\r\n,M03_PayAmount" 
+"\r\n,M04_PayAmount" 
+"\r\n,M05_PayAmount" 
+"\r\n,M06_PayAmount" 
+"\r\n,M07_PayAmount" 
+"\r\n,M08_PayAmount" 
+"\r\n,M09_PayAmount" 
+"\r\n,M10_PayAmount" 
+"\r\n,M11_PayAmount" 
+"\r\n,M12_PayAmount" 
+"\r\n,AccumulateApplyAmount" 
+"\r\n,AccumulatePayAmount)" 
+"\r\nVALUES (";
// On an empty table max(id) is null, so the first row gets 99999999 + 1 = 100000000; each later
// INSERT in the batch reads the max again when it runs, giving 100000001, 100000002 and so on.
sqlTem = sqlTem + "(select " + isnull + "(max(id),99999999) + 1 from ZS_BDA_Budget_FCostsItemL)";
 // IDs and amounts are appended with ToString() and no quotes, so they reach the database as
 // number literals.
 sqlTem = sqlTem + "," + data.Annual.AnnualID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.Annual.AnnualCode) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.Annual.AnnualName) + "'";
 sqlTem = sqlTem + "," + data.FCostsItem.FCostsItemID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FCostsItem.FCostsItemCode) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FCostsItem.FCostsItemName) + "'";
 sqlTem = sqlTem + "," + data.FCostsItemL.FCostsItemLID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FCostsItemL.FCostsItemLCode) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FCostsItemL.FCostsItemLName) + "'";
 // The timestamp goes through GetDateTimeFormatSQLByDBType and is appended without quotes of its
 // own.
 sqlTem = sqlTem + "," + this.GetDateTimeFormatSQLByDBType(data.UpdateTime);
 sqlTem = sqlTem + "," + data.BudgetAmount.ToString();
 sqlTem = sqlTem + "," + data.FrozenRemain.ToString();
 sqlTem = sqlTem + "," + data.IsUsedRemain.ToString();
 sqlTem = sqlTem + "," + data.FrozenAmount.ToString();
 sqlTem = sqlTem + "," + data.IsUsedAmount.ToString();
 // Column order here is Com_xID, ComName, ComCode, so the name is appended before the code; the
 // finance-account writer uses code before name.
 sqlTem = sqlTem + "," + data.Comporate.ComID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.Comporate.ComName) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.Comporate.ComCode) + "'";
 // Plan amounts M01 to M12 are followed by AccumulatePlanAmount, then the twelve apply amounts and
 // the twelve pay amounts, with both accumulated apply and pay totals last, after all pay months.
 sqlTem = sqlTem + "," + data.M01_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M02_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M03_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M04_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M05_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M06_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M07_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M08_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M09_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M10_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M11_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M12_PlanAmount.ToString();
 sqlTem = sqlTem + "," + data.AccumulatePlanAmount.ToString();
 sqlTem = sqlTem + "," + data.M01_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M02_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M03_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M04_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M05_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M06_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M07_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M08_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M09_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M10_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M11_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M12_ApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.M01_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M02_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M03_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M04_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M05_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M06_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M07_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M08_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M09_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M10_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M11_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.M12_PayAmount.ToString();
 sqlTem = sqlTem + "," + data.AccumulateApplyAmount.ToString();
 sqlTem = sqlTem + "," + data.AccumulatePayAmount.ToString();
 // Each statement ends in a semicolon so several can share one batch.
 sqlTem += ");\r\n";
 // The line breaks inside the column list become spaces, so each INSERT sits on one line, and a
 // newline separates it from the next statement.
 excsql.Append(sqlTem.Replace("\r\n"," ")+"\r\n");
 
 // Finance accounts of this item line are written right away, with their own delete and insert
 // batches, before any item-line SQL runs. Each call runs its delete before its insert, so a later
 // item line carrying the same year, company and account code removes rows an earlier line wrote
 // in this run.
 this.InsertBudgetStataDataToBDATable_FinanceAccont(isnull,data.FinanceAccounts);
                        }
                    }
                }

                // Skipped when no year and company pair was seen, so an empty dictionary makes no
                // delete call.
                if (delsql.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(delsql));

                // SortToTable runs on the item-line table after the deletes and before the
                // inserts.
                this.SortToTable("ZS_BDA_Budget_FCostsItemL");

                // All inserts run after the deletes, so the max(id) subqueries see the table as it
                // stands after deletion.
                if (excsql.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(excsql));
            }
            catch (Exception e)
            {
                // A failed write never returns false; false comes only from null input, and every
                // other failure surfaces as this exception.
                throw new Exception("保存统计数据到结果表时出错：" + e.Message);
            }
            return true;

        }

        /// <summary>
        /// 执行费用账户执行数据统计
        /// </summary>
        /// <returns></returns>
        private bool InsertBudgetStataDataToBDATable_FinanceAccont(string isnull, ConcurrentDictionary<string, ZS_BDA_Budget_FinanceAccount> statResult)
        {
            try
            {
                // Null input returns false. The isnull argument must be the function name picked
                // by the caller for the current database type, since it is pasted into the ID
                // subquery.
                if (statResult == null)
                    return false;
               
                //更新或者插入数据到统计表

                StringBuilder delsql = new StringBuilder();
                StringBuilder excsql = new StringBuilder();

                // The dictionary key is the finance account code, but the delete and the INSERT
                // read the year, company and account codes from the data object.
                foreach (string financeAccountCode in statResult.Keys)
                {
                    ZS_BDA_Budget_FinanceAccount data = statResult[financeAccountCode];
                    // Deletes by year, company and account code. When called from the item-line
                    // writer, which truncates this table first, only rows written earlier in the
                    // same run can match.
                    delsql.Append(string.Format("delete from ZS_BDA_Budget_FinanceAcc where AnnualCode='{0}' and ComCode='{1}'and FinanceAccountCode='{2}';\r\n", EscapeSqlText(data.Annual.AnnualCode), EscapeSqlText(data.Comporate.ComCode), EscapeSqlText(data.FinanceAccount.FinanceAccountCode)));
                    
                    // 23 columns matched in order by the values below; here the company code comes
                    // before the company name.
                    string sqlTem = "INSERT INTO ZS_BDA_Budget_FinanceAcc"
                    + "\r\n(ID"
                    + "\r\n,Annual_xID"
                    + "\r\n,AnnualCode"
                    + "\r\n,AnnualName"
                    + "\r\n,Com_xID"
                    + "\r\n,ComCode"
                    + "\r\n,ComName"
                    + "\r\n,FCosstItem_xID"
                    + "\r\n,FCostsItemCode"
                    + "\r\n,FCostsItemName"
                    + "\r\n,FCostsItemL_xID"
                    + "\r\n,FCostsItemLCode"
                    + "\r\n,FCostsItemLName"
                    + "\r\n,FinanceAccount_xID"
                    + "\r\n,FinanceAccountCode"
                    + "\r\n,FinanceAccountName"
                    + "\r\n,UpdateTime"
                    + "\r\n,TotalBudgetAmount"
                    + "\r\n,TotalFrozenAmount"
                    + "\r\n,TotalExecAmount"
                    + "\r\n,TotalRemainAmount"
                    + "\r\n,ApplyPercentage"
                    + "\r\n,PayPercentage)"
                    + "\r\nVALUES (";
// Same ID rule as the item-line table: 100000000 on an empty table, otherwise the current max plus
// one, evaluated as each statement runs.
sqlTem = sqlTem + "(select " + isnull + "(max(id),99999999) + 1 from ZS_BDA_Budget_FinanceAcc)";
 sqlTem = sqlTem + "," + data.Annual.AnnualID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.Annual.AnnualCode) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.Annual.AnnualName) + "'";
 sqlTem = sqlTem + "," + data.Comporate.ComID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.Comporate.ComCode) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.Comporate.ComName) + "'";
 sqlTem = sqlTem + "," + data.FCostsItem.FCostsItemID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FCostsItem.FCostsItemCode) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FCostsItem.FCostsItemName) + "'";
 sqlTem = sqlTem + "," + data.FCostsItemL.FCostsItemLID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FCostsItemL.FCostsItemLCode) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FCostsItemL.FCostsItemLName) + "'";
 sqlTem = sqlTem + "," + data.FinanceAccount.FinanceAccountID.ToString();
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FinanceAccount.FinanceAccountCode) + "'";
 sqlTem = sqlTem + ",'" + EscapeSqlText(data.FinanceAccount.FinanceAccountName) + "'";
 sqlTem = sqlTem + "," + this.GetDateTimeFormatSQLByDBType(data.UpdateTime);
 // The totals and both percentages are written exactly as held in the object; nothing is derived
 // in this method.
 sqlTem = sqlTem + "," + data.TotalBudgetAmount.ToString();
 sqlTem = sqlTem + "," + data.TotalFrozenAmount.ToString();
 sqlTem = sqlTem + "," + data.TotalExecAmount.ToString();
 sqlTem = sqlTem + "," + data.TotalRemainAmount.ToString();
 sqlTem = sqlTem + "," + data.ApplyPercentage.ToString();
 sqlTem = sqlTem + "," + data.PayPercentage.ToString();
 // The terminator has no line break, so the Replace below only flattens the column list, and the
 // appended newline separates statements.
 sqlTem += ");";
 excsql.Append(sqlTem.Replace("\r\n", " ") + "\r\n");
                }
                
                // Same order as the item-line writer: one delete batch, SortToTable on this table,
                // then one insert batch, each skipped when empty.
                if (delsql.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(delsql));

                this.SortToTable("ZS_BDA_Budget_FinanceAcc");

                if (excsql.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(excsql));
            }
            catch (Exception e)
            {
                // Wraps the failure with only the inner message kept, so the item-line writer's
                // own catch wraps it a second time with the same prefix.
                throw new Exception("保存统计数据到结果表时出错：" + e.Message);
            }
            return true;

        }
        #endregion 支出经费项目执行数据统计表
      
    

        #region 差旅行程统计数据处理

        //差旅行程统计
        /// <summary>
       /// 差旅统计
       /// </summary>
       /// <returns></returns>
       [HttpGet]
       [HttpPost]
       public HybridDictionary DoTravelDataStat() 
       {
           // Used only when the whole run fails in the catch; skipped lines are reported without
           // it.
           string errorPrefix = " 生成差旅行程统计数据失败：";
           HybridDictionary hcResult = new HybridDictionary();
           // Lines that cannot be counted are kept with a reason and reported in the error text
           // instead of stopping the run.
           List<Tuple<DataRow,string>>  errorDocCodes=new List<Tuple<DataRow,string>>();//存储统计过程中遇到无法统计的单据 且进行拼字符串返回
           try
           {
               // The year dictionary is indexed everywhere below by the year formatted as four
               // digits with D4.
               Dictionary<string, Annual> annualDatas = this.GetAllAnnuals();
               int currentYear = DateTime.Now.Year;
               // The dictionary indexer throws KeyNotFoundException when the current year has no
               // entry; the catch then returns success false with the exception message.
               Annual selectYearDic = annualDatas[currentYear.ToString("D4")];
               // Key levels are year code, company code and destination area code; both document
               // blocks write into this one dictionary, so their counts add together.
               ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Travel>>> statResult = new ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Travel>>>();
               //循环统计当前年所有（差旅）单据数据
                #region 国内外公务、学术与培训差旅报销 处理       
                string yearField = "DATENAME(year,m.CREATEDATE)";
               // Year extraction differs by database: DATENAME on non-Oracle, to_char with yyyy on
               // Oracle; both give year text compared with the D4 form of the current year.
               if(RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
               {//ORACLE
                   yearField = "to_char(m.CREATEDATE,'yyyy')";
               }
               //处理不是草稿且流程已经结束的国内外公务、学术与培训差旅报销 处理
               string engageSqlStr = @"SELECT m.ID DocID
                                        ,m.COMCODE_XID
                                        ,o.CODE COMCODE
                                        ,o.NAME COMNAME
                                        ,m.CREATEDATE
                                        ,m.BillCode
                                        ,'国内外公务学术与培训报销' DocType
                                        ,cl.TRAVELERCOUNT
                                        ,cl.TRAVELPLACE_CODE
                                        ,cl.TRAVELPLACE
                                        ,cl.TRAVELERIDS
                                        ,a.CODE AreaCode
                                        ,a.ID AreaID
                                        ,a.NAME AreaName
                                        FROM AFTER_ENGAGECL cl
                                        left join AFTER_ENGAGE m on cl.SHEETPOINTER_XID=m.ID
                                        left join RATE_ALLCOUNTRYAREA a on a.CODE=cl.TRAVELPLACE_CODE
                                        left join AD_CHECKDOC cd on m.ID= cd.DOCUMENTID and cd.DOCTABLENAME='AFTER_ENGAGE'
                                        left join AD_NODE n on n.ID=cd.NEXTNODE_XID
                                        left join D_ORGANIZATION o on o.ID=m.COMCODE_XID
                                        where n.NODETYPE='END' and " + yearField + "='" + currentYear.ToString("D4") + "'";
               // Each row is one travel line of an AFTER_ENGAGE document whose next approval node
               // has type END and that was created in the current year. Because the filter is on
               // the left-joined node, lines without a check record or node are dropped. A
               // destination code with no match in RATE_ALLCOUNTRYAREA still returns a row, with
               // AreaCode and AreaID null.
               DataTable engageCostsData = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, engageSqlStr).Tables[0];
               foreach (DataRow dr in engageCostsData.Rows)
               {
                   // Read before any check, so a null TRAVELERCOUNT makes Convert throw
                   // InvalidCastException and ends the whole run in the catch, not a per-line
                   // skip.
                   int tripsNumber = Convert.ToInt32(dr["TRAVELERCOUNT"]);//差旅人次
                   // A null or blank destination code skips the line and records it with its
                   // reason.
                   if (DBNull.Value.Equals(dr["TRAVELPLACE_CODE"]) || string.IsNullOrWhiteSpace(dr["TRAVELPLACE_CODE"].ToString()))
                   {
                       errorDocCodes.Add(new Tuple<DataRow, string>(dr, "没有找到没有目的地代码信息,无法处理此条数据"));
                       continue;
                   }
                   string areaCode = dr["AreaCode"].ToString();//目的地Code
                   // A null AreaID means the destination code had no match in the area table; the
                   // line is skipped and recorded.
                   if (DBNull.Value.Equals(dr["AreaID"]))
                   {
                       errorDocCodes.Add(new Tuple<DataRow, string>(dr, "没有找到目的地区划信息,无法处理此条数据"));
                       continue;
                   }
                   decimal areaID = Convert.ToDecimal(dr["AreaID"]);//目的地ID
                   // The name comes from the line's own TRAVELPLACE text, not the area table's
                   // NAME, and only the first counted line for a code supplies it.
                   string areaName = dr["TRAVELPLACE"].ToString();//目的地名称

                   string comCode = dr["ComCode"].ToString();//ComCodeCode
                   // A null COMCODE_XID makes Convert throw and fails the whole run.
                   decimal comID = Convert.ToDecimal(dr["COMCODE_XID"]);//ComCodeCodeID
                   string comName = dr["ComName"].ToString();//ComCodeCodeName

                   // CREATEDATE cannot be null here, since a null date fails the year filter in
                   // the query.
                   DateTime createDate = Convert.ToDateTime(dr["CREATEDATE"]);//单据创建日期

                   //判断年度是否异常
                   Annual selectDicAnnual = null;
                   // The year key is built from the document's creation date; a year absent from
                   // the dictionary skips and records the line.
                   if (annualDatas.ContainsKey(createDate.Year.ToString("D4")))
                   {
                       selectDicAnnual = annualDatas[createDate.Year.ToString("D4")]; 
                   }
                   else
                   {
                       errorDocCodes.Add(new Tuple<DataRow, string>(dr, "没有找到单据所在年度的字典信息,无法处理此条数据"));
                       continue;
                   }

                   //判断单位是否异常
                   Comporate selectCom=new Comporate() {ComID=comID,ComCode=comCode,ComName=comName};
                   if (selectCom == null)
                   {
                       errorDocCodes.Add(new Tuple<DataRow, string>(dr, "没有找到单据所在单位的信息, 无法处理此条数据"));
                       continue;
                   }

                   // The record is keyed by this Code, which equals the line's destination code
                   // through the join.
                   Area selectArea = new Area() { ID=areaID,Code = areaCode, Name = areaName};
                  

                   //从统计后的数据中，获取或者创建统计数量对象
                   ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Travel>> comStatResult = statResult.GetOrAdd(selectDicAnnual.AnnualCode, p => new ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Travel>>());
                   // GetOrAdd creates each dictionary level on first use.
                   ConcurrentDictionary<string, ZS_BDA_Travel> fcostsItemLStatResult = comStatResult.GetOrAdd(selectCom.ComCode, p => new ConcurrentDictionary<string, ZS_BDA_Travel>());
                   // The travel record is created once per year, company and destination; its
                   // UpdateTime is the moment of creation, not of the last added line.
                   ZS_BDA_Travel statResultData = fcostsItemLStatResult.GetOrAdd(selectArea.Code, p => new ZS_BDA_Travel { Annual = selectDicAnnual, Comporate=selectCom,Area=selectArea,UpdateTime = DateTime.Now });//UpdateTime 统计时间
                   // Counts add up per key: two lines with 2 and 3 travelers for the same year,
                   // company and destination end as TripsNumber 5. Area resolution follows for
                   // every line.
                   statResultData.TripsNumber += tripsNumber;//差旅人次

                   //解析目的地信息 同时转换获取省市县 
                   bool getFlag = this.GetTripDestAreaInfo(areaID, ref statResultData);//获取进展地省市县
               }
              #endregion 国内外公务、学术与培训差旅报销 处理
              #region 科研经费报销 处理  


               //处理不是草稿且流程已经结束的单据
               string fundSqlStr = @"SELECT m.ID DocID
                                        ,m.COMCODE_XID
                                        ,m.BillCode
                                        ,'科研经费报销' DocType
                                        ,o.CODE COMCODE
                                        ,o.NAME COMNAME
                                        ,m.CREATEDATE
                                        ,cl.TRAVELERCOUNT
                                        ,cl.TRAVELPLACE_CODE
                                        ,cl.TRAVELPLACE
                                        ,cl.TRAVELERIDS
                                        ,a.CODE AreaCode
                                        ,a.ID AreaID
                                        ,a.NAME AreaName
                                        FROM After_ResearchFundsCL cl
                                        left join After_ResearchFunds m on cl.SHEETPOINTER_XID=m.ID
                                        left join RATE_ALLCOUNTRYAREA a on a.CODE=cl.TRAVELPLACE_CODE
                                        left join AD_CHECKDOC cd on m.ID= cd.DOCUMENTID and cd.DOCTABLENAME='After_ResearchFunds'
                                        left join AD_NODE n on n.ID=cd.NEXTNODE_XID
                                        left join D_ORGANIZATION o on o.ID=m.COMCODE_XID
                                        where n.NODETYPE='END' and " + yearField + "='" + currentYear.ToString("D4") + "'";
               // Same query shape for After_ResearchFunds lines, with the same END-node and
               // current-year filters and the same null area columns on unmatched codes.
               DataTable fundCostsData = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, fundSqlStr).Tables[0];
               // The per-line handling repeats the first block step for step, so a change to one
               // block needs the same change in the other. Results merge into the same dictionary,
               // so a destination reached by both document types ends up as one record with the
               // summed count.
               foreach (DataRow dr in fundCostsData.Rows)
               {
                   // As in the first block, a null traveler count throws here and fails the run.
                   int tripsNumber = Convert.ToInt32(dr["TRAVELERCOUNT"]);//差旅人次
                   if (DBNull.Value.Equals(dr["TRAVELPLACE_CODE"]) || string.IsNullOrWhiteSpace(dr["TRAVELPLACE_CODE"].ToString()))
                   {
                       errorDocCodes.Add(new Tuple<DataRow, string>(dr, "没有找到没有目的地代码信息,无法处理此条数据"));
                       continue;
                   }
                   string areaCode = dr["AreaCode"].ToString();//目的地Code
                   if (DBNull.Value.Equals(dr["AreaID"]))
                   {
                       errorDocCodes.Add(new Tuple<DataRow, string>(dr, "没有找到目的地区划信息,无法处理此条数据"));
                       continue;
                   }
                   decimal areaID = Convert.ToDecimal(dr["AreaID"]);//目的地ID
                   string areaName = dr["TRAVELPLACE"].ToString();//目的地名称

                   string comCode = dr["ComCode"].ToString();//ComCodeCode
                   decimal comID = Convert.ToDecimal(dr["COMCODE_XID"]);//ComCodeCodeID
                   string comName = dr["ComName"].ToString();//ComCodeCodeName

                   DateTime createDate = Convert.ToDateTime(dr["CREATEDATE"]);//单据创建日期

                   //判断年度是否异常
                   Annual selectDicAnnual = null;
                    // Year lookup is again based on the creation date; a missing year skips and
                    // records the line.
                    if (annualDatas.ContainsKey(createDate.Year.ToString("D4")))
                   {
                       selectDicAnnual = annualDatas[createDate.Year.ToString("D4")]; 
                   }
                   else
                   {
                       errorDocCodes.Add(new Tuple<DataRow, string>(dr, "没有找到单据所在年度的字典信息,无法处理此条数据"));
                       continue;
                   }

                   //判断单位是否异常
                   Comporate selectCom=new Comporate() {ComID=comID,ComCode=comCode,ComName=comName};
                   if (selectCom == null)
                   {
                       errorDocCodes.Add(new Tuple<DataRow, string>(dr, "没有找到单据所在单位的信息, 无法处理此条数据"));
                       continue;
                   }

                   Area selectArea = new Area() { ID=areaID,Code = areaCode, Name = areaName};
                  

                   //从统计后的数据中，获取或者创建统计数量对象
                   ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Travel>> comStatResult = statResult.GetOrAdd(selectDicAnnual.AnnualCode, p => new ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Travel>>());
                   ConcurrentDictionary<string, ZS_BDA_Travel> fcostsItemLStatResult = comStatResult.GetOrAdd(selectCom.ComCode, p => new ConcurrentDictionary<string, ZS_BDA_Travel>());
                   // The record's area name comes from whichever line, across both blocks, first
                   // reached this key.
                   ZS_BDA_Travel statResultData = fcostsItemLStatResult.GetOrAdd(selectArea.Code, p => new ZS_BDA_Travel { Annual = selectDicAnnual, Comporate=selectCom,Area=selectArea,UpdateTime = DateTime.Now });//UpdateTime 统计时间
                   statResultData.TripsNumber += tripsNumber;//差旅人次

                   //解析目的地信息 同时转换获取省市县 
                   bool getFlag = this.GetTripDestAreaInfo(areaID, ref statResultData);//获取进展地省市县

               }
              #endregion 科研经费报销 处理 
              // The save runs through ExecTx with an empty argument array; whatever ExecTx returns
              // is stored under success unchanged.
              object saveResult = RunServerFunctionObject.DBFunction.ExecTx(new PanTransactionDelegate(args => this.InsertTravelStataDataToBDATable(statResult)), new object[0]);//更新统计表
              hcResult.Add("success", saveResult);
              // Skipped lines do not affect success; they are only listed under error.
              if (errorDocCodes.Count > 0)
              {
                  StringBuilder errorBuilder = new StringBuilder();
                  foreach (Tuple<DataRow, string> errorKey in errorDocCodes)
                  {
                      // Each entry is 单据'type': followed by the document ID, the reason and a
                      // semicolon. DocType and DocID are the SELECT aliases shared by both
                      // queries.
                      errorBuilder.Append("单据'" + errorKey.Item1["DocType"]?.ToString() + "':" + errorKey.Item1["DocID"]?.ToString() + errorKey.Item2+";");
                  }
                  hcResult.Add("error", errorBuilder.ToString());
              }
              else
              {
                  // The error key is still present, with an empty string, when every line was
                  // counted.
                  hcResult.Add("error", "");
              }
           }
           catch (Exception e)
           {
               // A failure anywhere in the run, including the save, reports success false with the
               // prefixed message.
               hcResult.Add("success", false);
               hcResult.Add("error", errorPrefix + e.Message);
           }
           return hcResult;
       }



       #region 辅助方法部分
       /// <summary>
       /// 解析目的地行政区划，判断省市县，再获取省市县信息
       /// 当数据无法确定区划信息时，返回false
       /// </summary>
       /// <param name="areaID">目的地ID</param>
       /// <param name="travelData">差旅统计数据</param>
       /// <returns></returns>
       private bool GetTripDestAreaInfo(decimal areaID,ref ZS_BDA_Travel travelData)
       {
           //判断
           string sqlStr = "select a.ID,a.CODE,a.NAME,n.PARENTID from RATE_ALLCOUNTRYAREA a left join ALLCOUNTRYAREA_NODE n on a.ID=n.RECORDID order by a.CODE asc ";
           // Loads every area with its parent ID from the node table, ordered by code, on each
           // call.
           DataTable srcData=RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlStr).Tables[0];
           // A DataTable filter expression built from the decimal ID.
           DataRow[] cqAreas = srcData.Select("ID=" + areaID);
           // An ID missing from the table returns false with nothing set.
           if (cqAreas.Length == 0)
           {
               return false;//没有对应区划信息
           }
           //先自身往上查找三层
           decimal parentID = Convert.ToDecimal(DBNull.Value.Equals(cqAreas[0]["ParentID"]) ? 0 : cqAreas[0]["ParentID"]);
           // The ParentID lookup finds the PARENTID column because DataRow name lookup falls back
           // to a case-insensitive match. A null parent is read as 0 and returns false, as does a
           // stored parent of 0.
           if (parentID == 0)
               return false;

           //判断是否属于省
           if (parentID == 100)
           {
               // A parent ID of 100 marks the top of the chain: the area itself becomes the
               // province, and city and county are not touched.
               Area provinceAreaModel = new Area();
               provinceAreaModel.ID = Convert.ToDecimal(cqAreas[0]["ID"]);
               provinceAreaModel.Code = cqAreas[0]["CODE"].ToString();
               provinceAreaModel.Name = cqAreas[0]["NAME"].ToString();
               travelData.Province = provinceAreaModel;//赋值省份
             return true;//返回自己为省份
           }
           //找上一级 判断是属于市
           DataRow[] provinceAreas = srcData.Select("ID=" + parentID);
           // One level up: if the parent exists and its own parent is 100, the area is a city
           // under that parent. Example: area 5 with parent 3, and area 3 with parent 100, sets
           // City to 5 and Province to 3.
           if (provinceAreas.Length != 0)
           {
               decimal provinceParentID = Convert.ToDecimal(DBNull.Value.Equals(provinceAreas[0]["ParentID"]) ? 0 : provinceAreas[0]["ParentID"]);
               // A null grandparent returns false.
               if (provinceParentID == 0)
                   return false;
               if (provinceParentID == 100)
               {
                   Area cityAreaModel = new Area();
                   cityAreaModel.ID = Convert.ToDecimal(cqAreas[0]["ID"]);
                   cityAreaModel.Code = cqAreas[0]["CODE"].ToString();
                   cityAreaModel.Name = cqAreas[0]["NAME"].ToString();
                   travelData.City = cityAreaModel;//赋值城市

                   Area provinceAreaModel = new Area();
                   provinceAreaModel.ID = Convert.ToDecimal(provinceAreas[0]["ID"]);
                   provinceAreaModel.Code = provinceAreas[0]["CODE"].ToString();
                   provinceAreaModel.Name = provinceAreas[0]["NAME"].ToString();
                   travelData.Province = provinceAreaModel;//赋值省份
                   return true;//返回自己为城市 parent为省份
               }
               // Third level: if the grandparent's parent is 100, the area is a county, its parent
               // the city and its grandparent the province.
               DataRow[] citytAreas = srcData.Select("ID=" + provinceParentID);
               if (citytAreas.Length != 0)
               {
                   decimal cityParentID = Convert.ToDecimal(DBNull.Value.Equals(citytAreas[0]["ParentID"]) ? 0 : citytAreas[0]["ParentID"]);
                   // A null great-grandparent returns false, like the null checks above.
                   if (cityParentID == 0)
                       return false;
                   if (cityParentID == 100)
                   {
                       Area countyAreaModel = new Area();
                       countyAreaModel.ID = Convert.ToDecimal(cqAreas[0]["ID"]);
                       countyAreaModel.Code = cqAreas[0]["CODE"].ToString();
                       countyAreaModel.Name = cqAreas[0]["NAME"].ToString();
                       travelData.County = countyAreaModel;//赋值区县

                       Area cityAreaModel = new Area();
                       cityAreaModel.ID = Convert.ToDecimal(provinceAreas[0]["ID"]);
                       cityAreaModel.Code = provinceAreas[0]["CODE"].ToString();
                       cityAreaModel.Name = provinceAreas[0]["NAME"].ToString();
                       travelData.City = cityAreaModel;//赋值城市

                       Area provinceAreaModel = new Area();
                       provinceAreaModel.ID = Convert.ToDecimal(citytAreas[0]["ID"]);
                       provinceAreaModel.Code = citytAreas[0]["CODE"].ToString();
                       provinceAreaModel.Name = citytAreas[0]["NAME"].ToString();
                       travelData.Province = provinceAreaModel;//赋值省份
                       return true;//返回自己为区县 parent为城市
                   }
               }
           }//先处理能找到父亲节点的部分

           // Reached when a parent or grandparent is missing from the table, or when the chain
           // does not hit 100 within three steps; returns true with no level set by this call.
           return true;
       }

       /// <summary>
       /// 转义SQL字符串中的单引号
       /// </summary>
       /// <param name="value">字符串值</param>
       /// <returns></returns>
       private static string EscapeSqlText(string value)
       {
           // Doubles each single quote, so a'b becomes a''b and is read back as a'b inside the
           // surrounding quotes. Null stays null, and concatenating null into the SQL yields the
           // empty literal ''.
           return value == null ? null : value.Replace("'", "''");
       }

       /// <summary>
       /// 统计数据表保存
       /// </summary>
       /// <param name="statResult">[时间][院系代码][地点][信息]</param>
       /// <returns></returns>
       private bool InsertTravelStataDataToBDATable(ConcurrentDictionary<string,ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Travel>>> statResult)
       {
           try
           {
               // Null returns false. Failures are rethrown with the prefix, so the ExecTx call in
               // the caller receives an exception, not false.
               if (statResult == null)
                   return false;
               // Same isnull or nvl choice as the budget writer, used only in the ID subquery.
               string isnull = RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle ? "nvl" : "isnull";
               StringBuilder delsql = new StringBuilder();
               StringBuilder excsql = new StringBuilder();
               foreach (string annualCode in statResult.Keys)
               {
                   ConcurrentDictionary<string, ConcurrentDictionary<string, ZS_BDA_Travel>> comStatResult = statResult[annualCode];
                   foreach (string comCode in comStatResult.Keys)
                   {
                       // Removes all existing travel rows of this year and company before the new
                       // ones go in, so destinations no longer present vanish.
                       delsql.Append(string.Format("delete from ZS_BDA_Travel where AnnualCode='{0}' and ComCode='{1}';\r\n", EscapeSqlText(annualCode), EscapeSqlText(comCode)));

                       ConcurrentDictionary<string, ZS_BDA_Travel> stData = comStatResult[comCode];

                       foreach (string areaCode in stData.Keys)
                       {
                           ZS_BDA_Travel data = stData[areaCode];

                           // 18 columns with ID in thirteenth place, after the county columns; the
                           // values below follow this exact order. The last column is UpateTime.
                           string sqlTem = @"INSERT INTO ZS_BDA_Travel 
                                            (
                                            Annual_xID
                                            ,AnnualCode
                                            ,AnnualName
                                            ,City_xID
                                            ,CityCode
                                            ,CityName
                                            ,Com_xID
                                            ,ComCode
                                            ,ComName
                                            ,County_xID
                                            ,CountyCode
                                            ,CountyName
                                            ,ID ";
                                            #region SQL拼接.
                                         
                                            // The fragments are joined with line breaks that the
                                            // Replace below removes; each starts with a comma or a
                                            // space, so names stay separated.
                                            sqlTem += ",Province_xID" + "\r\n" +
                                            ",ProvinceCode" + "\r\n" +
                                            ",ProvinceName" + "\r\n" +
                                            ",TripsNumber" + "\r\n" +
                                            ",UpateTime)" +"\r\n"+
                                           " VALUES (";
                                                              
                                            // Values begin with Annual_xID, because ID is not
                                            // first in this column list.
                                            sqlTem += data.Annual.AnnualID.ToString();
                                            sqlTem = sqlTem + ",'" + EscapeSqlText(data.Annual.AnnualCode) + "'";
                                            sqlTem = sqlTem + ",'" + EscapeSqlText(data.Annual.AnnualName) + "'";

                                            // A level that area resolution did not set is written
                                            // as three NULLs, for ID, code and name; the same
                                            // holds for county and province below.
                                            if (data.City != null)
                                            {
                                                sqlTem = sqlTem + "," + data.City.ID.ToString();
                                                sqlTem = sqlTem + ",'" + EscapeSqlText(data.City.Code) + "'";
                                                sqlTem = sqlTem + ",'" + EscapeSqlText(data.City.Name) + "'";
                                            }
                                            else
                                            {
                                                sqlTem += ",NULL";
                                                sqlTem += ",NULL";
                                                sqlTem += ",NULL";
                                            }
                                            sqlTem = sqlTem + "," + data.Comporate.ComID.ToString();
                                            sqlTem = sqlTem + ",'" + EscapeSqlText(data.Comporate.ComCode) + "'";
                                            sqlTem = sqlTem + ",'" + EscapeSqlText(data.Comporate.ComName) + "'";

                                            if (data.County != null)
                                            {
                                                sqlTem = sqlTem + "," + data.County.ID.ToString();
                                                sqlTem = sqlTem + ",'" + EscapeSqlText(data.County.Code) + "'";
                                                sqlTem = sqlTem + ",'" + EscapeSqlText(data.County.Name) + "'";
                                            }
                                            else
                                            {
                                                sqlTem += ",NULL";
                                                sqlTem += ",NULL";
                                                sqlTem += ",NULL";
                                            }
                                            // The ID subquery sits in the thirteenth value slot to
                                            // match the column list: 100000000 on an empty table,
                                            // otherwise max plus one.
                                            sqlTem = sqlTem + ",(select " + isnull + "(max(id),99999999) + 1 from ZS_BDA_Travel)";

                                            if (data.Province != null)
                                            {
                                                sqlTem = sqlTem + "," + data.Province.ID.ToString();
                                                sqlTem = sqlTem + ",'" + EscapeSqlText(data.Province.Code) + "'";
                                                sqlTem = sqlTem + ",'" + EscapeSqlText(data.Province.Name) + "'";
                                            }
                                            else
                                            {
                                                sqlTem += ",NULL";
                                                sqlTem += ",NULL";
                                                sqlTem += ",NULL";
                                            }
                                           
                                            // The summed traveler count and the record's creation
                                            // time close the value list.
                                            sqlTem = sqlTem + "," + data.TripsNumber.ToString();
                                            sqlTem = sqlTem + "," + this.GetDateTimeFormatSQLByDBType(data.UpdateTime);
                                            sqlTem += ");";
                                           
                                            #endregion SQL拼接
                                            // Line breaks are removed entirely here, rather than
                                            // turned into spaces as in the budget writers.
                                            excsql.Append(sqlTem.Replace("\r\n","") + "\r\n");

                           
                       }
                   }
               }
               // Deletes are sent as plain text, while the inserts pass through
               // GetFormatSQLByDBType.
               if (delsql.Length > 0)
                   RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, delsql.ToString());

               // SortToTable runs on the travel table after the deletes and before the inserts, as
               // in the budget writers.
               this.SortToTable("ZS_BDA_Travel");

               if (excsql.Length > 0)
                   RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(excsql));
           }
           catch (Exception e)
           {
               // Keeps only the inner message under the fixed prefix.
               throw new Exception("保存统计数据到结果表时出错：" + e.Message);
           }
           return true;

       }

        #endregion 辅助方法部分
       #endregion 差旅行程统计数据处理
    }
}
