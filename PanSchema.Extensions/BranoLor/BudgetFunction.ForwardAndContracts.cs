/*
 * Plug-in functions that write budget ledgers through RunServerFunction.DBFunction. BudgetImport2
 * turns the current issue sheet into one budget account per project, plus one per-organization row
 * for each sheet line. BudgetForward either flags budget accounts as forwarded, links them to new
 * ones, or moves them onto the following year's category, item line and finance account records,
 * creating any that are missing. The apply and pay entry points load the current card and its
 * contract. Each public entry point wraps its worker in DBFunction.ExecTx and finds its record
 * through the shared members CurrentRecordID, CardName and DocType, while budgetTable and
 * budgetTableOrg name the target tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Data;
using System.Collections.Specialized;

using AlveLix;
using AlveLix.DBOperation;

using PanServerExternalFunction;
using VelnoNor;
using VelnoNor.ExternalServiceInterface;
using PanSchema.DomainObject;
using VelnoNor.Core;

namespace BranoLor
{
    public partial class BudgetFunction : SyviVo
    {
        #region 预算下达

        /// <summary>
        /// Deletes one company's yearly budget setup from child to parent. The order is finance
        /// accounts, then item lines, then categories of that company and year, then budget resolve
        /// lines, then budget accounts. Each child delete finds its rows through an exists-join on
        /// its parent, so the parent rows must still be there when it runs; in any other order the
        /// children would no longer match. annual and comid are spliced in as bare numeric ids, and
        /// true is returned whenever ExecuteNonQuery comes back without throwing.
        /// </summary>
        bool DeleteExistsBudget(string annual, string comid)
        {
            List<string> list = new List<string>();
            string sql = "delete from  D_FINANCEACCOUNT where exists(select 1 from D_FINANCECOSTSITEM i left join D_FINANCECOSTSITEML l on i.id = l.sheetpointer_xid where i.comname_xid="
                + comid + " and i.annual_xid = " + annual + " and l.id = D_FINANCEACCOUNT.sheetpointer_xid) ";
            string sql1 = "delete from  D_FINANCECOSTSITEML  where exists(select 1 from D_FINANCECOSTSITEM i where i.id = D_FINANCECOSTSITEML.sheetpointer_xid and i.comname_xid="
                + comid + " and i.annual_xid = " + annual + ")";
            string sql2 = "delete from D_FINANCECOSTSITEM where  comname_xid=" + comid + " and annual_xid=" + annual;
            list.Add(sql);
            list.Add(sql1);
            list.Add(sql2);
            string sql3 = " delete from RATE_BUDGETRESOLVEL where exists(select 1 from RATE_BUDGETACCOUNT a where a.comcode_xid=" + comid + " and  a.id = RATE_BUDGETRESOLVEL.sheetpointer_xid and a.annual_xid = " + annual + ")";
            string sql4 = " delete from RATE_BUDGETACCOUNT where comcode_xid=" + comid + " and annual_xid = " + annual;
            list.Add(sql3);
            list.Add(sql4);

            RunServerFunction.DBFunction.ExecuteNonQuery(list.ToArray(), false);
            return true;
        }

        /// <summary>
        /// Adds each row's INITIALAMOUNT and FORWARDAMOUNT onto the caller's running totals and
        /// stamps the row with sheetid, so several row sets can feed one pair of totals. For two
        /// rows with initial 100 and 50 and forward 0 and 20, amount grows by 150 and famout by 20.
        /// A DBNull cell turns into an empty string, which decimal.Parse rejects, so every row
        /// needs both values.
        /// </summary>
        void CalCulate(DataRow[] rows, ref decimal amount, ref decimal famout,string sheetid)
        {
            foreach (DataRow dr in rows)
            {
                amount = amount + decimal.Parse(dr["INITIALAMOUNT"].ToString());
                famout = famout + decimal.Parse(dr["FORWARDAMOUNT"].ToString());
                dr["SHEETPOINTER_XID"] = sheetid;
            }
        }

        /// <summary>
        /// Looks for the key whose value, split on commas into "category,item line", has xmlb and
        /// xmmc as its first two parts. The loop does not stop at a match, so with duplicate pairs
        /// the key kept is the last one in Hashtable enumeration order, and that order is not
        /// fixed. A value with fewer than two non-empty parts throws IndexOutOfRangeException, and
        /// no match at all throws the lookup-failure exception.
        /// </summary>
        string GetXmmc(Hashtable hs, string xmlb, string xmmc)
        {
            string id = "";
            List<string> list = new List<string>();
            foreach (string key in hs.Keys)
            {
                string[] val = hs[key].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (val[0] == xmlb && val[1] == xmmc)
                {
                    id = key;
                }
            }
            if (id == "")
            {
                throw new Exception("查找项目名称失败");
            }

            return id;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. Null comes back as null, and string concatenation then adds nothing for it.
        /// </summary>
        static string SqlText(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("'", "''");
        }


        /// <summary>
        /// Entry point for the issue sheet: sets procName, then runs BudgetImportTrue2 inside
        /// ExecTx. Any exception that reaches this method, including the validation messages thrown
        /// by the worker, becomes a false return with its text in Message, so callers see failure
        /// through the return value and not as an exception.
        /// </summary>
        [PanPlugInFunctionAttr("预算下达_年度预算下达2", "预算下达", PlugInFunctionType.Single, new string[] { })]
        public bool BudgetImport2()
        {
            try
            {
                procName = "预算下达流转后";
                RunServerFunction.DBFunction.ExecTx(tras =>
                     {
                         BudgetImportTrue2();
                         return true;
                     }, new object[0]);
                return true;
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
        }
        bool BudgetImportTrue2()
        {
            //查询项目类别 维护
            DataTable dtXmlb = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItem where FCostsItemC='003'").Tables[0];
            // Each reference lookup uses the first returned row when several match, and throws a
            // "not maintained" message when none does.
            if (dtXmlb.Rows.Count == 0)
                throw new Exception("项目类别003未维护！");
            string xmlb = dtXmlb.Rows[0]["id"].ToString();

            //查询资金项目 维护
            DataTable dtXmmc = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where FCOSTSITEMLC='003001'").Tables[0];
            if (dtXmmc.Rows.Count == 0)
                throw new Exception("项目名称003001未维护！");
            string xmmc = dtXmmc.Rows[0]["id"].ToString();

            //查询预算来源
            DataTable dtZjly = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.* from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id  and b.ParameterCode='YSZJLY' and valuename='配套资金'").Tables[0];
            if (dtZjly.Rows.Count == 0)
                throw new Exception("配套资金未维护！");
            string budgetsource = dtZjly.Rows[0]["id"].ToString();


            // The header is loaded by CurrentRecordID. Its Year_xid is a parameter-line id, and
            // that line's valuename text becomes the default budget code prefix.
            DataTable dtM = RunServerFunction.DBFunction.GetCardData("Rate_BudgetXD", CurrentRecordID);
            if (dtM == null || dtM.Rows.Count < 1)
            {
                throw new Exception("单据信息不存在！");
            }
            DataRow drM = dtM.Rows[0];

            string year = drM["Year_xid"].ToString();
            string yeartext = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select valuename from d_parameter_line where id=" + year).ToString();
            string comid = drM["ComCode_xid"].ToString();

            DataTable dtL = RunServerFunction.DBFunction.GetCardData("Rate_BudgetXDL", " sheetpointer_xid=" + CurrentRecordID.ToString());


            // Collects the distinct trimmed project ids in first-seen order. This order sets the
            // loop index i that later drives code numbering.
            List<string> list = new List<string>();
            foreach (DataRow drL in dtL.Rows)
            {
                string id = drL["YSXMCode_xid"].ToString().Trim();
                if (!list.Contains(id))
                    list.Add(id);
            }
            // Builds one summary row per project. ID and the two org ids are copied from the
            // project's first line, and Amount is summed over all its lines: amounts 100 and 250.5
            // give one row with Amount "350.5". An empty Amount makes double.Parse throw.
            DataTable dtYsxm = dtL.Clone();
            foreach (string str in list)
            {
                DataRow[] arr = dtL.Select("YSXMCode_xid='" + str + "'");
                if (arr.Length == 0) continue;
                DataRow olddr = arr[0];
                DataRow newdr = dtYsxm.NewRow();
                newdr["ID"] = olddr["ID"];
                newdr["GKOrgCode_xid"] = olddr["GKOrgCode_xid"];
                newdr["YSXMCode_xid"] = olddr["YSXMCode_xid"];
                newdr["YWOrgCode_xid"] = olddr["YWOrgCode_xid"];
                double amount = 0;
                for (int i = 0; i < arr.Length; i++)
                {
                    amount = amount + double.Parse(arr[i]["Amount"].ToString());
                }
                newdr["Amount"] = amount.ToString();
                dtYsxm.Rows.Add(newdr);
            }



            //查询资金用途最大编码
            DataTable dt3Zjyt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where sheetpointer_xid=" + xmmc + " order by code desc").Tables[0];
            string maxFinanceAccountcode = "003001000";
            if (dt3Zjyt.Rows.Count > 0)
            {
                maxFinanceAccountcode = dt3Zjyt.Rows[0]["code"].ToString();
            }

            //查询预算编码
            DataTable dtYsbm = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from rate_budgetaccount where Annual_xID=" + year + " order by budgetcode desc").Tables[0];//找出最大的编码来递增
            string maxbudgetcode = yeartext + "-0000";
            if (dtYsbm.Rows.Count > 0)
            {
                maxbudgetcode = dtYsbm.Rows[0]["budgetcode"].ToString();
            }


            for (int i = 0; i < dtYsxm.Rows.Count; i++)
            {
                DataRow drL = dtYsxm.Rows[i];
                object ysxmname = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select xmname from Rate_BudgetXM where id=" + drL["YSXMCode_xid"].ToString());



                DataTable dtFinanceAccount = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where name='" + SqlText(ysxmname.ToString()) + "' and sheetpointer_xid=" + xmmc).Tables[0];

                string financeaccountid = "";
                if (dtFinanceAccount.Rows.Count == 0)
                {
                    // Code is base plus row position plus one, padded to nine digits: base
                    // 003001005 with i = 0 gives 3001006, written 003001006. The offset follows i,
                    // not the count of accounts created, so a project that reuses an existing
                    // account still uses up its number and later new codes skip it.
                    string newcode = (int.Parse(maxFinanceAccountcode) + (i + 1)).ToString("000000000");

                    NameValueCollection nvm = new NameValueCollection();
                    nvm.Add("Code", newcode);
                    nvm.Add("Name", ysxmname.ToString());
                    nvm.Add("SheetPointer_xID", xmmc);

                    var resfinanceaccount = RunServerFunction.DBFunction.CreateSingle("D_FinanceAccount", nvm);
                    financeaccountid = resfinanceaccount.getValue("ID").ToString();
                }
                else
                {
                    financeaccountid = dtFinanceAccount.Rows[0]["id"].ToString();
                }

                // Any budget account already pointing at this category, item line and finance
                // account stops the whole import. The exception names the row (i + 1) and the
                // existing budget code.
                DataTable dtY = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from rate_budgetaccount where FCostsItem_xid=" + xmlb + " and FCostsItemL_xid=" + xmmc + " and FinanceAccount_xid=" + financeaccountid).Tables[0];
                if (dtY.Rows.Count == 0)
                {
                    // Keeps the part before '-' and adds i + 1 to the number after it, padded to
                    // four digits: "P-0007" with i = 1 gives "P-0009". A base code without '-'
                    // makes index [1] throw, and a non-integer suffix makes int.Parse throw.
                    string newbudgetcode = maxbudgetcode.Split(new char[] { '-' })[0] + "-" + (int.Parse(maxbudgetcode.Split(new char[] { '-' })[1]) + (i + 1)).ToString("0000");

                    // The summed amount fills the budget, allocate, initial and every remain
                    // field. Adjust, forward, frozen and used amounts start at 0, IsForward is N,
                    // and CreateDate is today at midnight.
                    string amount = drL["amount"].ToString();
                    NameValueCollection nvm = new NameValueCollection();
                    nvm.Add("AjustAmount", "0");
                    nvm.Add("AllocateAmount", amount);
                    nvm.Add("Annual_xID", year);
                    nvm.Add("BudgetAmount", amount);
                    nvm.Add("BudgetCode", newbudgetcode);
                    nvm.Add("BudgetRemain", amount);
                    nvm.Add("BudgetSource_xID", budgetsource);
                    nvm.Add("BudgeType_xID", "100000000");
                    nvm.Add("ComCode_xID", comid);
                    nvm.Add("CreateDate", DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00");
                    nvm.Add("Creator_xID", "0");
                    nvm.Add("FCostsItem_xID", xmlb);
                    nvm.Add("FCostsItemL_xID", xmmc);
                    nvm.Add("FinanceAccount_xID", financeaccountid);
                    nvm.Add("ForwardAmount", "0");
                    nvm.Add("ForwardAmountRemain", "0");
                    nvm.Add("FrozenAmount", "0");
                    nvm.Add("FrozenRemain", amount);
                    nvm.Add("InitialAmount", amount);
                    nvm.Add("InitialAmountRemain", amount);
                    nvm.Add("IsForward", "N");
                    nvm.Add("IsUsedAmount", "0");
                    nvm.Add("IsUsedRemain", amount);
                    nvm.Add("UpOrgName_xID", drL["GKOrgCode_xid"].ToString());

                    var res = RunServerFunction.DBFunction.CreateSingle(budgetTable, nvm);



                    // Goes back to the ungrouped lines of this project so each organization keeps
                    // its own amount. Every such line becomes a budgetTableOrg row linked to the
                    // new budget account through SheetPointer_xID, with ChildCanUse N and its
                    // remain fields equal to its amount.
                    DataRow[] rows = dtL.Select("YSXMCode_xid=" + drL["YSXMCode_xid"].ToString());

                    for (int j = 0; j < rows.Length; j++)
                    {
                        DataRow droldL = rows[j];
                        NameValueCollection nvm1 = new NameValueCollection();
                        nvm1.Add("AjustAmount", "0");
                        nvm1.Add("BudgetAmount", droldL["amount"].ToString());
                        nvm1.Add("ChildCanUse", "N");
                        nvm1.Add("FrozenAmount", "0");
                        nvm1.Add("FrozenRemain", droldL["amount"].ToString());
                        nvm1.Add("IsUsedAmount", "0");
                        nvm1.Add("IsUsedRemain", droldL["amount"].ToString());
                        nvm1.Add("OrgCode_xID", droldL["YWOrgCode_xid"].ToString());
                        nvm1.Add("RemainAmount", droldL["amount"].ToString());
                        nvm1.Add("SheetPointer_xID", res.getValue("ID").ToString());

                        var res1 = RunServerFunction.DBFunction.CreateSingle(budgetTableOrg, nvm1);

                    }
                }
                else
                {
                    throw new Exception("行号【" + (i + 1).ToString() + "】，本年存在该预算项目的已下达预算，预算编码【" + dtY.Rows[0]["budgetcode"].ToString() + "】，请勿重复下达，如需调整预算请通过【预算调整】进行相关处理！");
                }
            }

            return true;
        }
        #endregion



        #region 预算结转
        /// <summary>
        /// Entry point for the forward sheet; runs BudgetForwardTrue inside ExecTx. Unlike
        /// BudgetImport2 there is no catch, so exceptions leave this method; when it does return,
        /// the result is true.
        /// </summary>
        [PanPlugInFunctionAttr("年度预算结转", "预算管理", PlugInFunctionType.Single, new string[] { })]
        public bool BudgetForward()
        {

            RunServerFunction.DBFunction.ExecTx(tras =>
             {
                 BudgetForwardTrue();
                 return true;
             }, new object[0]);
            return true;
        }
        /// <summary>
        /// Reads the forward sheet joined to two parameter lines: b supplies the year text and c
        /// the forward-type code that picks the branch. If no row matches CurrentRecordID, Rows[0]
        /// throws. A type code other than the three handled changes nothing and still returns true.
        /// </summary>
        public bool BudgetForwardTrue()
        {
            string sql = "select a.*,b.valuename year,c.valuecode typecode from Rate_BudgetForward a,D_Parameter_Line b,D_Parameter_Line c where a.Annual_xID=b.id and a.ForwardType_xID=c.id and a.id=" + CurrentRecordID.ToString();
            DataTable dtM = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            string forwardtype = dtM.Rows[0]["typecode"].ToString();
            string forwardyear = dtM.Rows[0]["year"].ToString();
            string year = dtM.Rows[0]["Annual_xID"].ToString();
            string org = dtM.Rows[0]["ComCode_xID"].ToString();
            switch (forwardtype)
            {
                // Year-end: every budget account and resolve line listed in this sheet's forward
                // detail rows is marked forwarded with this type. Both updates select their
                // targets with subqueries, so no rows are read into memory.
                case "YSJZ001"://年结
                    string sqlY1 = "update rate_budgetaccount set ForwardType='" + forwardtype + "',IsForward='Y' where id in(select BudgetID from Rate_BudgetForwardDetail where sheetpointer_xid=" + CurrentRecordID.ToString() + ")";
                    string sqlY2 = "update Rate_BudgetResolveL set ForwardType='" + forwardtype + "',IsForward='Y' where id in(select BudgetOrgID from Rate_BudgetForwardDetail where sheetpointer_xid=" + CurrentRecordID.ToString() + ")";
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sqlY1);
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sqlY2);
                    break;
                // Cross-year: each forward line yields two updates, linking the old budget account
                // and the old resolve line to the new budget ids. An empty NewBudgetOrgID is
                // written as SQL NULL, and the statements are joined with semicolons into one
                // command.
                case "YSJZ002"://跨年
                    string sql_yl = "";
                    DataTable dtY = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetForwardL where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                    for (int i = 0; i < dtY.Rows.Count; i++)
                    {
                        DataRow dr = dtY.Rows[i];

                        sql_yl = sql_yl + "update rate_budgetaccount set ForwardType='" + forwardtype + "',IsForward='Y',ToBudgetID=" + dr["NewBudgetID"].ToString() + ",ToBudgetOrgID=" + (dr["NewBudgetOrgID"].ToString() == "" ? "NULL" : dr["NewBudgetOrgID"].ToString()) + " where id=" + dr["BudgetID"].ToString() + ";";
                        sql_yl = sql_yl + "update Rate_BudgetResolveL set ForwardType='" + forwardtype + "',IsForward='Y',ToBudgetID=" + dr["NewBudgetID"].ToString() + ",ToBudgetOrgID=" + (dr["NewBudgetOrgID"].ToString() == "" ? "NULL" : dr["NewBudgetOrgID"].ToString()) + "  where id=" + dr["BudgetOrgID"].ToString() + ";";
                    }
                    // Oracle does not accept several semicolon-separated statements in one
                    // command, so the batch is wrapped in an anonymous begin … end block there;
                    // other database types get the plain batch.
                    if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        sql_yl = "begin " + sql_yl + " end;";
                    }

                    // The whole batch is written to the "jiezhuan" text log before it is executed.
                    AlveLix.LogHelper.TextLogger.WriteLog("jiezhuan", sql_yl);
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql_yl);
                    break;
                // Moves each detailed budget account onto the next year. Example: a forward year
                // text of 10 looks up the R_Annual parameter line whose valuename is 11, and the
                // branch throws if that year is not maintained. int.Parse requires the year text
                // to be an integer.
                case "YSJZ003"://结转后年预算

                    DataTable dt = RunServerFunction.DBFunction.GetCardData("Rate_BudgetForwardDetail", "SheetPointer_xID=" + CurrentRecordID.ToString());

                    string newyear = (int.Parse(forwardyear) + 1).ToString();



                    DataTable dt3Niandu = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.* from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id and a.valuename='" + newyear + "' and b.ParameterCode='R_Annual'").Tables[0];
                    if (dt3Niandu.Rows.Count > 0)
                    {
                        string newannual = dt3Niandu.Rows[0]["id"].ToString();

                        List<string> sqllist = new List<string>();

                        // Template for the update that re-points one budget account at the new
                        // year and the resolved category, item line and finance account ids. These
                        // updates are queued in sqllist and run only after every detail row has
                        // been resolved. An exception while resolving any row therefore leaves all
                        // budget accounts on their old ids.
                        string sqlzdgs = " update rate_budgetaccount set  Annual_xid={0},FCostsItem_xid={1},FCostsItemL_xid={2},FinanceAccount_xid={3} where id={4}";

                        foreach (DataRow dr in dt.Rows)
                        {
                            // The detail row carries text names for the category, item line and
                            // finance account. The new year's records are matched by these names,
                            // while codes are copied from the old records loaded below.
                            string xmlb = dr["FCostsItem"].ToString();
                            string xmmc = dr["FCostsItemL"].ToString();
                            string zjyt = dr["FinanceAccount"].ToString();

                            // Loads the budget account and the three domain objects it references;
                            // they supply codes and other fields when new records must be created.
                            // An empty id makes decimal.Parse throw.
                            DataTable dtold = RunServerFunction.DBFunction.GetCardData(budgetTable, decimal.Parse(dr["BudgetID"].ToString()));
                            DataRow droldbudget = dtold.Rows[0];

                            string oldxmlb = droldbudget["FCostsItem_xid"].ToString();
                            string oldxmmc = droldbudget["FCostsItemL_xid"].ToString();
                            string oldzjyt = droldbudget["FinanceAccount_xid"].ToString();

                            D_FINANCECOSTSITEM oldxmlbMapModel = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FINANCECOSTSITEM", decimal.Parse(oldxmlb));
                            D_FINANCECOSTSITEML oldxmmcMapModel = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Select("D_FINANCECOSTSITEML", decimal.Parse(oldxmmc));
                            D_FINANCEACCOUNT oldzjytMapModel = (D_FINANCEACCOUNT)RunServerFunction.DBFunction.Select("D_FINANCEACCOUNT", decimal.Parse(oldzjyt));


                            string bmxmlb = "";
                            string bmxmmc = "";
                            string bmzjyt = "";


                            // Resolution walks down the hierarchy: category by name within the new
                            // year, then item line by name under that category, then finance
                            // account by name under that item line. Levels that are found are
                            // reused; the first missing level and every level below it are
                            // created.
                            DataTable dt1 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItem where FCostsItemN='" + SqlText(xmlb) + "' and Annual_xid=" + newannual).Tables[0];
                            if (dt1.Rows.Count > 0)
                            {
                                bmxmlb = dt1.Rows[0]["id"].ToString();
                                DataTable dt2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where FCostsItemLN='" + SqlText(xmmc) + "' and sheetpointer_xid=" + dt1.Rows[0]["id"].ToString()).Tables[0];
                                if (dt2.Rows.Count > 0)
                                {
                                    bmxmmc = dt2.Rows[0]["id"].ToString();

                                    DataTable dt3 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where name='" + SqlText(zjyt) + "' and sheetpointer_xid=" + dt2.Rows[0]["id"].ToString()).Tables[0];
                                    if (dt3.Rows.Count > 0)
                                    {
                                        bmzjyt = dt3.Rows[0]["id"].ToString();
                                    }
                                    else
                                    {
                                        // Only the account is missing, so it is created under the
                                        // found item line with the old account's code and the
                                        // detail name. AddD_FinanceAccount throws if that code
                                        // already exists there.
                                        var res3 = AddD_FinanceAccount(oldzjytMapModel.Code, zjyt, dt2.Rows[0]["id"].ToString());
                                        bmzjyt = res3.getValue("ID").ToString();

                                    }
                                }
                                else
                                {
                                    AbstractDomainObject res2 = new AbstractDomainObject();
                                    // Item line missing: the function called through
                                    // ProcessInvoke.Run gets the first chance to create it from
                                    // the old item line. A null result falls back to
                                    // AddD_FinanceCostsItemL, which copies the old line and throws
                                    // if its code already exists under the category.
                                    object result = ProcessInvoke.Run("PELDAZOInvokeFunction", "PELDAZO_BudgetFunction_BudgetForward", new object[] { dt1.Rows[0]["id"].ToString(), dt1.Rows[0]["FCostsItemC"].ToString(), oldxmmcMapModel , RunServerFunction });  // 必须用ProcessInvoke.Run调用实现函数
                                    if (result != null)
                                        res2 = (AbstractDomainObject)result;
                                    else
                                        res2 = AddD_FinanceCostsItemL(dt1.Rows[0]["id"].ToString(), oldxmmcMapModel);
                                    var res3 = AddD_FinanceAccount(oldzjytMapModel.Code, zjyt, res2.getValue("ID").ToString());
                                    bmxmmc = res2.getValue("ID").ToString();
                                    bmzjyt = res3.getValue("ID").ToString();
                                }
                            }
                            else
                            {
                                // Category missing: it is created for the new year and this
                                // sheet's company, using the old category's code and the detail
                                // name, and IsUsing is set to Y. The item line and account are
                                // then created under it as above.
                                string code = oldxmlbMapModel.FCostsItemC;


                                NameValueCollection nvm1 = new NameValueCollection();

                                nvm1.Add("Annual_xID", newannual);
                                nvm1.Add("ComName_xID", org);
                                nvm1.Add("FCostsItemC", code);
                                nvm1.Add("FCostsItemN", xmlb);
                                nvm1.Add("IsUsing", "Y");


                                var res1 = RunServerFunction.DBFunction.CreateSingle("D_FinanceCostsItem", nvm1);

                                AbstractDomainObject res2 = new AbstractDomainObject();
                                object result = ProcessInvoke.Run("PELDAZOInvokeFunction", "PELDAZO_BudgetFunction_BudgetForward", new object[] { res1.getValue("ID").ToString(), code, oldxmmcMapModel, RunServerFunction });  // 必须用ProcessInvoke.Run调用实现函数
                                if (result != null)
                                    res2 = (AbstractDomainObject)result;
                                else
                                    res2 = AddD_FinanceCostsItemL(res1.getValue("ID").ToString(), oldxmmcMapModel);

                                var res3 = AddD_FinanceAccount(oldzjytMapModel.Code, zjyt, res2.getValue("ID").ToString());

                                bmxmlb = res1.getValue("ID").ToString();
                                bmxmmc = res2.getValue("ID").ToString();
                                bmzjyt = res3.getValue("ID").ToString();
                            }

                            sqllist.Add(String.Format(sqlzdgs, newannual, bmxmlb, bmxmmc, bmzjyt, dr["BudgetID"].ToString()));

                            //列表预算事项类别，预算事项名称，资金用途的添加
                            DataTable dtOperLX = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_OperTypeDicLine where Annual_xid=" + year + " and FCostsCategory_xid=" + oldxmlb).Tables[0];
                            for (int c = 0; c < dtOperLX.Rows.Count; c++)
                            {
                                string fid = dtOperLX.Rows[c]["sheetpointer_xid"].ToString();
                                string xmlx = dtOperLX.Rows[c]["FCostsCategory_xid"].ToString();
                                string xmmc2 = dtOperLX.Rows[c]["FCostItemName_xid"].ToString();
                                string zjfx = dtOperLX.Rows[c]["FinanceAccount_xid"].ToString();

                                if (xmmc2 != "")
                                {
                                    if (zjfx != "")
                                    {
                                        DataTable dt1x = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_OperTypeDicLine where Annual_xid=" + newannual + " and FCostsCategory_xid=" + bmxmlb + " and FCostItemName_xid=" + bmxmmc + " and FinanceAccount_xid=" + bmzjyt + " and sheetpointer_xid=" + fid).Tables[0];
                                        if (dt1x.Rows.Count == 0)
                                        {
                                            AddRate_OperTypeDicLine(newannual, bmxmlb, bmxmmc, bmzjyt, fid);
                                        }
                                    }
                                    else
                                    {
                                        DataTable dt1x = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_OperTypeDicLine where Annual_xid=" + newannual + " and FCostsCategory_xid=" + bmxmlb + " and FCostItemName_xid=" + bmxmmc + " and sheetpointer_xid=" + fid).Tables[0];
                                        if (dt1x.Rows.Count == 0)
                                        {
                                            AddRate_OperTypeDicLine(newannual, bmxmlb, bmxmmc, "", fid);
                                        }
                                    }
                                }
                                else
                                {
                                    DataTable dt1x = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_OperTypeDicLine where Annual_xid=" + newannual + " and FCostsCategory_xid=" + bmxmlb + " and sheetpointer_xid=" + fid).Tables[0];
                                    if (dt1x.Rows.Count == 0)
                                    {
                                        AddRate_OperTypeDicLine(newannual, bmxmlb, "", "", fid);
                                    }
                                }
                            }
                        }

                        // All queued budget-account updates are sent in one call, after the loop.
                        RunServerFunction.DBFunction.ExecuteNonQuery(sqllist.ToArray(), false);
                    }
                    else
                    {
                        throw new Exception("年度" + newyear + "未维护！");
                    }
                    break;
            }



            return true;
        }



        /// <summary>
        /// Creates one item line under the category given by sheetpointer_xid. fzr and zjly are
        /// written to FCostsItemLP_xID and FundType_xID only when they are non-empty; otherwise
        /// those columns are left unset.
        /// </summary>
        AbstractDomainObject AddD_FinanceCostsItemL(string code, string name, string lineNumber, string sheetpointer_xid, string fzr, string zjly)
        {
            NameValueCollection nvm2 = new NameValueCollection();
            nvm2.Add("FCostsItemLC", code);
            nvm2.Add("FCostsItemLN", name);
            nvm2.Add("LineNumber", lineNumber);
            if (fzr != "")
            {
                nvm2.Add("FCostsItemLP_xID", fzr);
            }
            if (zjly != "")
            {
                nvm2.Add("FundType_xID", zjly);
            }

            nvm2.Add("SheetPointer_xID", sheetpointer_xid);

            var res2 = RunServerFunction.DBFunction.CreateSingle("D_FinanceCostsItemL", nvm2);
            return res2;
        }


        /// <summary>
        /// Copies an existing item line into the category given by sheetpointer_xid, keeping its
        /// code, name and its purchase, topic and flag fields. It first looks for the same code
        /// under that category and throws a "change it first" message if found, so this path never
        /// puts two item lines with one code under one category.
        /// </summary>
        AbstractDomainObject AddD_FinanceCostsItemL(string sheetpointer_xid, D_FINANCECOSTSITEML xmmcM)
        {
            DataTable dt = RunServerFunction.DBFunction.GetCardData("D_FINANCECOSTSITEML", "FCostsItemLC='" + SqlText(xmmcM.FCostsItemLC) + "' and D_FINANCECOSTSITEML.sheetpointer_xid=" + sheetpointer_xid);
            if (dt.Rows.Count > 0)
            {
                throw new Exception("项目名称编码【" + xmmcM.FCostsItemLC + "】在新年度中已存在，请先修改！");
            }
            NameValueCollection nvm2 = new NameValueCollection();
            nvm2.Add("FCostsItemLC", xmmcM.FCostsItemLC);
            nvm2.Add("FCostsItemLN", xmmcM.FCostsItemLN);
            nvm2.Add("IsItem", xmmcM.IsItem);
            nvm2.Add("Financecode", xmmcM.Financecode);
            nvm2.Add("IsGovPurchase", xmmcM.IsGovPurchase);
            nvm2.Add("IsPurchase", xmmcM.IsPurchase);
            nvm2.Add("IsTopic", xmmcM.IsTopic);
            nvm2.Add("PurAgentOrg_xID", xmmcM.PurAgentOrg_xID.ToString());
            nvm2.Add("PurETA", xmmcM.PurETA.ToString());
            nvm2.Add("PurForm_xID", xmmcM.PurForm_xID.ToString());
            nvm2.Add("PurIsImport", xmmcM.PurIsImport);
            nvm2.Add("PurMode_xID", xmmcM.PurMode_xID.ToString());
            nvm2.Add("PurPMCode_xID", xmmcM.PurPMCode_xID.ToString());
            nvm2.Add("PurProjectName", xmmcM.PurProjectName);
            nvm2.Add("TopicCharger_xID", xmmcM.TopicCharger_xID.ToString());
            nvm2.Add("TopicClassify_xID", xmmcM.TopicClassify_xID.ToString());
            nvm2.Add("TopicDate", xmmcM.TopicDate.ToString());
            nvm2.Add("TopicEDate", xmmcM.TopicEDate.ToString());
            nvm2.Add("TopicPayDate", xmmcM.TopicPayDate.ToString());
            nvm2.Add("TopicSDate", xmmcM.TopicSDate.ToString());
            nvm2.Add("SheetPointer_xID", sheetpointer_xid);

            var res2 = RunServerFunction.DBFunction.CreateSingle("D_FinanceCostsItemL", nvm2);
            return res2;
        }


        /// <summary>
        /// Creates a finance account under an item line. It throws when the code is already used
        /// under that same item line, so codes stay unique per parent along this path.
        /// </summary>
        AbstractDomainObject AddD_FinanceAccount(string code, string name, string sheetpointer_xid)
        {

            DataTable dt = RunServerFunction.DBFunction.GetCardData("D_FinanceAccount", "D_FinanceAccount.code='" + SqlText(code) + "' and D_FinanceAccount.sheetpointer_xid=" + sheetpointer_xid);
            if (dt.Rows.Count > 0)
            {
                throw new Exception("资金用途编码【" + code + "】在新年度中已存在，请先修改！");
            }
            NameValueCollection nvm2 = new NameValueCollection();
            nvm2.Add("Code", code);
            nvm2.Add("Name", name);
            nvm2.Add("SheetPointer_xID", sheetpointer_xid);

            var res2 = RunServerFunction.DBFunction.CreateSingle("D_FinanceAccount", nvm2);
            return res2;
        }

        /// <summary>
        /// Adds one dictionary line under parent fid for the given year and category. Empty
        /// item-line or account ids are left out, so the line stays at category or item-line level,
        /// matching the three levels written by the forward copy.
        /// </summary>
        AbstractDomainObject AddRate_OperTypeDicLine(string year, string xmlb, string xmmc, string zjyt, string fid)
        {
            NameValueCollection nvm2 = new NameValueCollection();
            nvm2.Add("Annual_xID", year);
            nvm2.Add("FCostsCategory_xID", xmlb);
            if (xmmc != "")
            {
                nvm2.Add("FCostItemName_xID", xmmc);
            }
            if (zjyt != "")
            {
                nvm2.Add("FinanceAccount_xID", zjyt);
            }
            nvm2.Add("SheetPointer_xID", fid);

            var res2 = RunServerFunction.DBFunction.CreateSingle("Rate_OperTypeDicLine", nvm2);
            return res2;
        }

        /// <summary>
        /// Concatenates GetSpellCode for each UTF-16 character of the input; an empty string gives
        /// an empty result.
        /// </summary>
        string GetFirstCode(string CnStr)
        {
            string strTemp = "";
            for (int i = 0; i < CnStr.Length; i++)
            {
                string FLetter = CnStr.Substring(i, 1);
                strTemp += GetSpellCode(FLetter);
            }
            return strTemp;
        }

        /// <summary>
        /// A character that encodes to one byte in the process's default encoding is just
        /// upper-cased. Otherwise its first two bytes form hi * 256 + lo, and the interval i with
        /// _CnCode[i] &lt;= value &lt; _CnCode[i + 1] picks letter i of _SpellCode, giving 23
        /// letters for 24 boundaries. A value between the first and second boundaries gives "A". A
        /// value below the first boundary or at or above the last matches nothing, and the
        /// character is returned unchanged. Encoding.Default differs between runtimes, so the
        /// resulting letters depend on the platform.
        /// </summary>
        string GetSpellCode(string CnChar)
        {
            long iCnChar;
            byte[] ZW = System.Text.Encoding.Default.GetBytes(CnChar);
            if (ZW.Length == 1)
            {
                CnChar = CnChar.ToUpper();
            }
            else
            {
                int i1 = ((int)(ZW[0]));
                int i2 = ((int)(ZW[1]));
                iCnChar = i1 * 256 + i2;

                string _SpellCode = "ABCDEFGHJKLMNOPQRSTWXYZ";
                int[] _CnCode = new int[] {45217,45253,45761,46318,46826,47010,47297,47614,48119,49062,
                49324,49896,50371,50614,50622,50906,51387,51446,52218,52698,52980,53689,54481,55290};

                for (int i = 0; i < 23; i++)
                {
                    if (_CnCode[i] <= iCnChar && iCnChar < _CnCode[i + 1])
                    {
                        CnChar = _SpellCode.Substring(i, 1);
                        break;
                    }
                }
            }
            return CnChar;
        }
        #endregion





        #region 预算发生

        /// <summary>
        /// 申请预算发生
        /// </summary>
        /// <returns></returns>
        public bool BudgetApplyContract()
        {
            // Runs the shared worker with type "0" inside ExecTx and unboxes ExecTx's returned
            // object to bool; it throws if that object is not a bool.
            return (bool)RunServerFunction.DBFunction.ExecTx(tras =>
            {
                return BudgetApplyContractTrue("0",false);
            }, null);
        }

        /// <summary>
        /// 支付预算发生
        /// </summary>
        /// <returns></returns>
        public bool BudgetPayContract()
        {
            return (bool)RunServerFunction.DBFunction.ExecTx(tras =>
            {
                return BudgetApplyContractTrue("1",false);
            }, null);
        }

        /// <summary>
        /// 计划经费
        /// </summary>
        /// <returns></returns>
        public bool BudgetApplyOtherAll()
        {
            return (bool)RunServerFunction.DBFunction.ExecTx(tras =>
            {
                // Both steps share one ExecTx call. Because of &&, the type "1" step runs only
                // when the type "0" step returned true.
                return BudgetApplyContractTrue("0",false) && BudgetApplyContractTrue("1",false);
            }, null);
        }

        /// <summary>
        /// Loads the current card row for CardName and CurrentRecordID, then the contract-approval
        /// row named by its ContractCode_xid. Rows[0] throws IndexOutOfRangeException when either
        /// lookup finds nothing, and decimal.Parse throws when the card has no contract id.
        /// </summary>
        public bool BudgetApplyContractTrue( string type,bool isreturn)
        {
            string doctype = DocType;
            DataRow dr = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];
            DataRow drContract = RunServerFunction.DBFunction.GetCardData("C_ContractApproval", decimal.Parse(dr["ContractCode_xid"].ToString())).Rows[0];

            return true;
        }
        #endregion

    }
}
