/*
 * Serves budget-execution statistics to a charting front end. The outputs are monthly plan,
 * approved and paid series for one budget item, side-by-side totals for many items, a three-year
 * table of used amounts, document approval counts, and per-organization reimbursement amounts.
 * Most actions decrypt the request with DecryptoParam, hand company and annual codes plus a SQL
 * template to GetDataBySQL, and then reshape its rows into parallel arrays under "data" when it
 * reports success with at least one row. Amount series become two-decimal strings through
 * DecimalArrayToStringArray. GetFinanceItemLMonthList instead queries the database directly and
 * follows each ledger row to its source document table.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// 预算执行控制器
    /// </summary>
    public partial class BDAController : BaseApiController
    {
        /// <summary>
        /// POST方法：获取某计划项目下月支出单据列表
        /// </summary>
        /// <param name="p">参数对象</param>
        /// <returns>用于视图化展现的字典集合</returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public HybridDictionary GetFinanceItemLMonthList(JObject p)
        {
            // The result carries only "success" and "data". Any exception from the queries below
            // escapes the method rather than being turned into an error entry.
            HybridDictionary Dic = new HybridDictionary();

            string tmp = "";
            tmp = " 读取某项目下某月份的支出单据列表";

            // Resolves the company code from the request to its D_ORGANIZATION id. The document
            // lookup below compares that id against ComCode_xID.
            string cmpcode = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_ORGANIZATION where code='" + p["comCode"].ToString().Replace("'", "''") + "'").ToString();


            //剔除作废的数据
            string sql = @"select a.* from RATE_BUDGETACCOUNTL a
                            left join RATE_BUDGETACCOUNT c on a.BUDGETID=c.ID
                            left join D_FINANCECOSTSITEML d on c.FCOSTSITEML_XID=d.ID
                            where a.ISCANCEL='N' and d.FCOSTSITEMLC='{0}' and  FORMAT(a.INSERTTIME,'MM','zh-cn')='{1}' and a.OPCATEGORY='{2}'";
            // The month is compared with FORMAT(INSERTTIME,'MM'), which yields two digits, so it
            // must arrive as "03" rather than "3" to match. Only the month is compared, so rows
            // from any year with that month qualify. Rows with ISCANCEL other than 'N' are left
            // out.
            sql = string.Format(sql, Convert.ToString(p["xmCode"]).Replace("'", "''"), Convert.ToString(p["month"]).Replace("'", "''"), Convert.ToString(p["type"]).Replace("'", "''"));
            
            // DataSetCreate returns a DataSet, and only its first table, the ledger rows, is used.
            System.Data.DataSet DS = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);

            DataTable dt = DS.Tables[0];
            List<HybridDictionary> dataList = new List<HybridDictionary>();
            foreach (DataRow dr in dt.Rows)
            {
                // A ledger row records the document type and id but not the table the document
                // lives in. The receipt type for doctype supplies the card whose Name is that
                // table.
                SelvaNo.Base.PanReceiptType pt = RunServerFunctionObject.CardFunction.GetReceiptTypeByDocType(dr["doctype"].ToString());
                string tableName = pt.Sheet.GetMainPartSheet().Card.Name;

                // docid and the company id are placed without quotes, so both are expected to be
                // numeric ids.
                string s = "select * from " + tableName + " where id=" + dr["docid"].ToString() + " and ComCode_xID=" + cmpcode;

                DataTable dt2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, s).Tables[0];
                // A document that is missing or belongs to another company returns no rows and is
                // skipped. The list can therefore be shorter than the ledger result.
                if (dt2.Rows.Count > 0)
                {
                    DataRow dr2 = dt2.Rows[0];
                    HybridDictionary subData = new HybridDictionary();
                    // Each output entry mixes the two sources. doctype, opcategory and the amount
                    // come from the ledger row, while billcode, the creation date (exposed as
                    // lastoperdate) and id come from the document row.
                    subData.Add("doctype", dr["doctype"].ToString());
                    subData.Add("opcategory", dr["opcategory"].ToString());
                    subData.Add("billcode", dr2["billcode"].ToString());
                    subData.Add("lastoperdate", dr2["createdate"].ToString());
                    subData.Add("applyamount", dr["amount"].ToString());
                    subData.Add("docid", dr2["id"].ToString());
                    dataList.Add(subData);
                }
            }

            // success is set to true even when no rows matched; in that case data is an empty
            // list.
            Dic.Add("success", true);
            Dic.Add("data", dataList);

            return Dic;
        }

        /// <summary>
        /// 方法：读取预算项目月度执行统计数据
        /// </summary>
        /// <param name="p">参数对象</param>
        /// <returns>用于视图化展现的字典集合</returns>
        [HttpPost]
        public HybridDictionary GetBudgetFCostsItemLMonthlyExecStatData(JObject p)
        {
            // The decrypted object replaces p, so the parameter reads below and inside
            // GetDataBySQL see the plain values.
            p = DecryptoParam(p, false);

            string tmp = "";
            tmp = " 读取已加入执行计划的预算项目月度执行情况统计数据";

            // Each tuple gives a placeholder index, the request key that feeds it and its type.
            // They line up with {0}, {1} and {2} in the SQL text below.
            List<Tuple<int, string, TypeCode>> inParaList = new List<Tuple<int, string, TypeCode>>();
            inParaList.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            inParaList.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            inParaList.Add(new Tuple<int, string, TypeCode>(2, "fCostsItemLCode", TypeCode.String));

            string sql = @"select * from ZS_BDA_Budget_FCostsItemL where ComCode='{0}' and AnnualCode='{1}' and FCostsItemLCode='{2}' order by FCostsItemLName asc ";

            HybridDictionary dataHD = new HybridDictionary();
            // GetDataBySQL returns a dictionary whose "success" flag and "data" ArrayList of row
            // dictionaries are read below. The row keys are lower-case column names.
            dataHD = GetDataBySQL(p, tmp, sql, inParaList);

            //正确执行SQL且有数据 计算全年预计月支出金额
            if ((bool)dataHD["success"] && ((ArrayList)dataHD["data"]).Count > 0)
            {
                //获得预算年度
                string tmpSql = "select a.valuename from D_PARAMETER_LINE a,D_PARAMETER b where a.sheetpointer_xID=b.id and " +
                    " b.PARAMETERCODE='R_Annual' and a.ISINVALID!='Y' and a.valuecode='" + p["annualCode"].ToString().Replace("'", "''") + "'";
                // Maps the annual code to its display name through the R_Annual parameter lines
                // that are not invalid. That name is compared with the current four-digit year
                // further down.
                string annualName = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, tmpSql).ToString();


                // Only the first row is read. The query narrows to a single FCostsItemLCode, so
                // one row per item and year is expected.
                HybridDictionary srcHD = (HybridDictionary)((ArrayList)dataHD["data"])[0];

                // budgetamount is the denominator of both percentage series. It is parsed from its
                // string form, so its format must suit decimal.Parse.
                decimal financeAmount = decimal.Parse(srcHD["budgetamount"].ToString());

                //最后月份，默认到当前月份，跨年则到年末了
                //计划月支出
                //计划月支出累计（截止该月的合计）
                //实际月支出
                //实际月支出累计（截止该月的合计）
                //已用百分比 实际月支出/项目金额*100
                //已用百分比累计 实际月支出累计/项目金额*100

                decimal yujiYue = 0;//计划月支出累计
                // Three running totals feed the three "_accumulate" series. Each one holds the sum
                // of months 1 through i after iteration i.
                decimal applyYue = 0;//已计划月支出累计
                decimal payYue = 0;//实际月支出累计

                List<decimal> yj_m = new List<decimal>();//计划月支出
                List<decimal> yj_acc_m = new List<decimal>();//计划月支出累计

                List<decimal> applyyj_m = new List<decimal>();//已计划月支出
                List<decimal> applyyj_acc_m = new List<decimal>();//已计划月支出累计

                List<decimal> sj_m = new List<decimal>();//实际月支出
                List<decimal> sj_acc_m = new List<decimal>();//实际月支出累计

                List<decimal> percent_m = new List<decimal>();//已用百分比
                List<decimal> percent_acc_m = new List<decimal>();//已用百分比累计


                // For the current budget year the series stop at the current month; for any other
                // year name all 12 months are produced. For example, in March of the budget year
                // monthMax is 3 and every list has three entries.
                int monthMax = int.Parse(DateTime.Now.ToString("MM"));

                if (annualName != DateTime.Now.ToString("yyyy"))
                {
                    monthMax = 12;
                }

                for (int i = 1; i <= monthMax; i++)
                {
                    // Column names are built as m01_planamount through m12_planamount, and
                    // likewise for _applyamount and _payamount. The row must carry all of them up
                    // to monthMax.
                    decimal yj = System.Convert.ToDecimal(srcHD["m" + i.ToString("D2") + "_planamount"]);
                    yujiYue += yj;
                    yj_m.Add(yj);
                    yj_acc_m.Add(yujiYue);

                    decimal applyamount = System.Convert.ToDecimal(srcHD["m" + i.ToString("D2") + "_applyamount"]);
                    applyYue += applyamount;
                    applyyj_m.Add(applyamount);
                    applyyj_acc_m.Add(applyYue);


                    decimal sj = System.Convert.ToDecimal(srcHD["m" + i.ToString("D2") + "_payamount"]);
                    payYue += sj;
                    sj_m.Add(sj);
                    sj_acc_m.Add(payYue);

                    // The monthly percentage is that month's payment over the budget amount. For
                    // example, a budget of 10000 with 2500 paid gives 25.00. A budget of zero or
                    // less yields 0 instead of dividing.
                    if (financeAmount > 0)
                        percent_m.Add(Math.Round((sj / financeAmount) * 100, 2));
                    else
                        percent_m.Add(0);

                    // The cumulative percentage uses payments so far. For example, 2500 in month 1
                    // and 1500 in month 2 against 10000 give 25.00 and then 40.00.
                    if (financeAmount > 0)
                        percent_acc_m.Add(Math.Round((payYue / financeAmount) * 100, 2));
                    else
                        percent_acc_m.Add(0);
                }

                // Every series list has monthMax entries, index 0 being January. The original row
                // list is kept under "totalinfo" so the caller still has the item totals.
                HybridDictionary retHD = new HybridDictionary();
                retHD.Add("totalinfo", dataHD["data"]);
                retHD.Add("planamount", DecimalArrayToStringArray(yj_m)); //计划月支出
                retHD.Add("planamount_accumulate", DecimalArrayToStringArray(yj_acc_m)); //计划月支出累计
                retHD.Add("applyamount", DecimalArrayToStringArray(applyyj_m));//审批月支出
                retHD.Add("applyamount_accumulate", DecimalArrayToStringArray(applyyj_acc_m));//审批月支出累计
                retHD.Add("payamount", DecimalArrayToStringArray(sj_m)); //实际月支出
                retHD.Add("payamount_accumulate", DecimalArrayToStringArray(sj_acc_m));//实际月支出累计
                retHD.Add("execpercentage", DecimalArrayToStringArray(percent_m));//已用百分比
                retHD.Add("execpercentage_accumulate", DecimalArrayToStringArray(percent_acc_m));//已用百分比累计
                retHD.Add("inYear", annualName);

                // The "data" entry is replaced in place, so on this path the caller receives a
                // dictionary instead of the ArrayList that GetDataBySQL returned.
                dataHD["data"] = retHD;
            }

            return dataHD;
        }

        /// <summary>
        /// Formats each amount with "F2", which uses the current culture's decimal separator and no
        /// grouping. For example, 1234.5 becomes "1234.50". Order and count are kept, so the result
        /// stays index-aligned with the input.
        /// </summary>
        private List<string> DecimalArrayToStringArray(List<decimal> oList)
        {
            List<string> newList = new List<string>();

            foreach (var item in oList)
            {
                newList.Add(item.ToString("F2"));
            }

            return newList;
        }

        /// <summary>
        /// 方法：读取全部预算项目列表
        /// </summary>
        /// <param name="p">参数对象</param>
        /// <returns>用于视图化展现的字典集合</returns>
        [HttpPost]
        public HybridDictionary GetAllBudgetFCostsItemLList(JObject p)
        {
            // Returns the GetDataBySQL result unchanged. Only item identity columns are selected,
            // with no amounts, sorted by item name for a picker list.
            p = DecryptoParam(p, false);

            string tmp = "";
            tmp = " 读取全部预算项目列表";

            List<Tuple<int, string, TypeCode>> inParaList = new List<Tuple<int, string, TypeCode>>();
            inParaList.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            inParaList.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            string sql = @"select FCosstItem_xID
                                ,FCostsItemCode
                                ,FCostsItemName
                                ,FCostsItemL_xID
                                ,FCostsItemLCode
                                ,FCostsItemLName
                                from ZS_BDA_Budget_FCostsItemL where ComCode='{0}' and AnnualCode='{1}' order by FCostsItemLName asc ";

            return GetDataBySQL(p, tmp, sql, inParaList);
        }

        /// <summary>
        /// Compares the accumulated plan, approved and paid amounts across budget items for one
        /// company and year. It covers either the chosen items or, when none are chosen, all items.
        /// </summary>
        [HttpPost]
        public HybridDictionary GetBudgetFCostsItemLExecStatDataComparison(JObject p)
        {
            p = DecryptoParam(p, false);

            string tmp = "";
            tmp = " 读取某批选入预算项目的对比统计数据";

            string fCostsItemLCodes = "";//预算项目CODES

            // When true, the query ignores item codes and returns all items for the company and
            // year. That happens when the key is absent or blank.
            bool keyAcquireFlag = false;

            string outPara = "";
            // GetAPIInParamaterValue returns false when the value cannot be read, and outPara then
            // holds its message. Here a false result does not stop the method; it just means "all
            // items".
            if (!GetAPIInParamaterValue<string>(p, "fCostsItemLCodes", ref fCostsItemLCodes, out outPara))
            {
                keyAcquireFlag = true;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(fCostsItemLCodes))
                {
                    keyAcquireFlag = true;
                }
                else
                {
                    //fCostsItemLCodes包括一项是空的情况，也当做全部
                    string[] CodesArray = fCostsItemLCodes.Split((@"','").ToCharArray());
                    // The split cuts on single quotes and commas. Because blank input is caught
                    // just above, this test matters only for input that is non-blank yet contains
                    // none of those characters.
                    if (CodesArray.Length == 1 && string.IsNullOrWhiteSpace(CodesArray[0]))
                    {
                        keyAcquireFlag = true;
                    }
                }
            }

            List<Tuple<int, string, TypeCode>> inParaList = new List<Tuple<int, string, TypeCode>>();
            string sql = "";
            if (keyAcquireFlag)
            {
                inParaList.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
                inParaList.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

                // The query without {2} is used, so only comCode and annualCode are supplied.
                sql = @"select * from ZS_BDA_Budget_FCostsItemL where ComCode='{0}' and AnnualCode='{1}' order by FCostsItemLName asc ";
            }
            else
            {
                inParaList.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
                inParaList.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
                inParaList.Add(new Tuple<int, string, TypeCode>(2, "fCostsItemLCodes", TypeCode.String));

                // {2} sits inside IN (...) with no quotes of its own. The codes are therefore
                // expected to arrive already quoted, for example 'A01','B02'.
                sql = @"select * from ZS_BDA_Budget_FCostsItemL where ComCode='{0}' and AnnualCode='{1}' and FCostsItemLCode in ({2}) order by FCostsItemLName asc ";
            }

            HybridDictionary retHD = new HybridDictionary();
            retHD = GetDataBySQL(p, tmp, sql, inParaList);

            if ((bool)retHD["success"] && ((ArrayList)retHD["data"]).Count > 0)
            {
                // These lists are filled in the same loop, so index i in each one refers to the
                // same budget item, sorted by item name.
                List<string> label = new List<string>();
                List<string> code = new List<string>();
                List<decimal> cateAccumulateplanamount = new List<decimal>();
                List<decimal> cateAccumulateapplyamount = new List<decimal>();
                List<decimal> cateAccumulatepayamount = new List<decimal>();
                List<decimal> cateUsedPercentage = new List<decimal>();

                ArrayList tmpList = (ArrayList)retHD["data"];
                for (int i = 0; i < tmpList.Count; i++)
                {
                    HybridDictionary hd = (HybridDictionary)tmpList[i];
                    label.Add(hd["fcostsitemlname"].ToString());
                    code.Add(hd["fcostsitemlcode"].ToString());
                    cateAccumulateplanamount.Add(System.Convert.ToDecimal(hd["accumulateplanamount"]));
                    cateAccumulateapplyamount.Add(System.Convert.ToDecimal(hd["accumulateapplyamount"]));
                    cateAccumulatepayamount.Add(System.Convert.ToDecimal(hd["accumulatepayamount"]));

                    // Here the used percentage is paid over accumulated plan, not over the budget
                    // amount. For example, a plan of 8000 with 2000 paid gives 25.00, and a plan
                    // of zero or less gives 0.
                    decimal tmpDeimcal = System.Convert.ToDecimal(hd["accumulateplanamount"]);
                    if (tmpDeimcal > 0)
                        cateUsedPercentage.Add(Math.Round(System.Convert.ToDecimal(hd["accumulatepayamount"]) / tmpDeimcal * 100, 2));
                    else
                        cateUsedPercentage.Add(0);
                }

                // Amounts go out as two-decimal strings, while label and code stay plain strings,
                // all index-aligned.
                HybridDictionary dataHD = new HybridDictionary();
                dataHD.Add("label", label);
                dataHD.Add("code", code);
                dataHD.Add("planamount", DecimalArrayToStringArray(cateAccumulateplanamount));
                dataHD.Add("applyamount", DecimalArrayToStringArray(cateAccumulateapplyamount));
                dataHD.Add("payamount", DecimalArrayToStringArray(cateAccumulatepayamount));
                dataHD.Add("execpercentage", DecimalArrayToStringArray(cateUsedPercentage));

                retHD["data"] = dataHD;
            }

            return retHD;
        }

        /// <summary>
        /// 方法：读取预算项目执行统计数据比较（近三年）
        /// </summary>
        /// <param name="p">参数对象</param>
        /// <returns>用于视图化展现的字典集合</returns>
        [HttpPost]
        public HybridDictionary GetBudgetFCostsItemLExecStatDataComparisonNearly3Years(JObject p)
        {
            // Builds a table of the used amount per budget item for the current year and the two
            // years before it. The first row holds headers and each following row is an item name
            // followed by one amount per year found.
            p = DecryptoParam(p, false);

            string tmp = "";
            tmp = " 读取某批选入预算项目近三年对比统计数据";

            HybridDictionary resHD = new HybridDictionary();

            // Any exception in the block, including the ones thrown deliberately below, is turned
            // into success false, an error text prefixed by the operation description, and an
            // empty data list.
            try
            {
                string outPara = "";

                string comcode = "";
                string fCostsItemLCodes = "";

                bool keyAcquireFlag = false;
                // Starts empty so that Contains is false for every code until a list is actually
                // parsed. When keyAcquireFlag is true the array is never consulted.
                string[] CodesArray = new string[] { };

                // comCode is required. Its read message becomes the error text through the catch
                // block.
                if (!GetAPIInParamaterValue<string>(p, "comCode", ref comcode, out outPara))
                {
                    throw new Exception(outPara);
                }

                if (!GetAPIInParamaterValue<string>(p, "fCostsItemLCodes", ref fCostsItemLCodes, out outPara))
                {
                    keyAcquireFlag = true;
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(fCostsItemLCodes))
                    {
                        keyAcquireFlag = true;
                    }
                    else
                    {
                        //fCostsItemLCodes包括一项是空的情况，也当做全部
                        CodesArray = fCostsItemLCodes.Split((@"','").ToCharArray());
                        if (CodesArray.Length == 1 && string.IsNullOrWhiteSpace(CodesArray[0]))
                        {
                            keyAcquireFlag = true;
                        }
                    }
                }

                // Each stays null when the annual list has no entry for that year. A null year is
                // left out of the header, and no column is added for it.
                HybridDictionary thisYearinfo = null;
                HybridDictionary last1Yearinfo = null;
                HybridDictionary last2Yearinfo = null;


                //今年，去年，前年 的HybridDictionary
                HybridDictionary yearInfo = GetBudgetAnnualListData();

                // Years are matched only by an annualname equal to the four-digit calendar year.
                // If no row matches, all three stay null and the result holds just the header
                // label.
                if ((bool)yearInfo["success"] && (((ArrayList)yearInfo["data"]).Count > 0))
                {
                    //预算年度代码为4位年份
                    //由年度列表获取预算年度信息
                    string this_year = DateTime.Now.Year.ToString("D4");
                    string last1_year = (DateTime.Now.Year - 1).ToString("D4");
                    string last2_year = (DateTime.Now.Year - 2).ToString("D4");

                    foreach (HybridDictionary hd in (ArrayList)yearInfo["data"])
                    {
                        string anname = hd["annualname"].ToString();
                        if (anname == this_year)
                            thisYearinfo = hd;

                        if (anname == last1_year)
                            last1Yearinfo = hd;

                        if (anname == last2_year)
                            last2Yearinfo = hd;
                    }
                }
                else
                {
                    throw new Exception("未查询到任何预算年度信息！");
                }

                // The header row starts with its label and gains one year name per year found,
                // oldest first. Its length sets how many cells every item row must reach.
                List<string> firstrow = new List<string>();
                firstrow.Add("预算年度");

                // Keyed by item code. Each value holds the item name followed by one amount per
                // year column, in the same order as firstrow.
                Dictionary<string, ArrayList> cate_annual_info = new Dictionary<string, ArrayList>();

                if (last2Yearinfo != null)
                {
                    firstrow.Add(last2Yearinfo["annualname"].ToString());

                    JObject subpp = new JObject();
                    subpp.Add("comcode", comcode);
                    subpp.Add("annualcode", last2Yearinfo["annualcode"].ToString());

                    // The nested request uses the lower-case keys comcode and annualcode. When
                    // that call reports failure, the year's column still appears in the header and
                    // is later padded with zeros.
                    HybridDictionary hdb = GetBudgetFCostsItemLListData(subpp);
                    if ((bool)hdb["success"])
                    {
                        ArrayList alb = (ArrayList)hdb["data"];
                        foreach (HybridDictionary hd in alb)
                        {
                            string codeid = hd["fcostsitemlcode"].ToString();

                            if (keyAcquireFlag || CodesArray.Contains(codeid))
                            {
                                ArrayList pal = new ArrayList();
                                pal.Add(hd["fcostsitemlname"].ToString());
                                pal.Add(System.Convert.ToDecimal(hd["isusedamount"]).ToString("F2"));
                                // Add throws on a code that repeats within one year's list. The
                                // catch block turns that into a failure response.
                                cate_annual_info.Add(codeid, pal);
                            }
                        }
                    }
                }

                if (last1Yearinfo != null)
                {
                    firstrow.Add(last1Yearinfo["annualname"].ToString());

                    JObject subpp = new JObject();
                    subpp.Add("comcode", comcode);
                    subpp.Add("annualcode", last1Yearinfo["annualcode"].ToString());

                    HybridDictionary hdb = GetBudgetFCostsItemLListData(subpp);
                    if ((bool)hdb["success"])
                    {
                        ArrayList alb = (ArrayList)hdb["data"];
                        foreach (HybridDictionary hd in alb)
                        {
                            string codeid = hd["fcostsitemlcode"].ToString();

                            if (keyAcquireFlag || CodesArray.Contains(codeid))
                            {
                                if (cate_annual_info.ContainsKey(codeid))
                                {
                                    ArrayList pal = cate_annual_info[codeid];
                                    if (pal != null)
                                    {
                                        // The item already has its name and the older year's
                                        // amount, so this year's amount goes into the next cell.
                                        pal.Add(hd["isusedamount"]);
                                    }
                                }
                                else
                                {
                                    ArrayList pal = new ArrayList();
                                    pal.Add(hd["fcostsitemlname"].ToString());
                                    // An item first seen in the later year gets a 0 for the
                                    // earlier year's column only if that year exists. That keeps
                                    // the amounts under the right headers.
                                    if (last2Yearinfo != null) pal.Add(0);
                                    pal.Add(System.Convert.ToDecimal(hd["isusedamount"]).ToString("F2"));
                                    cate_annual_info.Add(hd["fcostsitemlcode"].ToString(), pal);
                                }
                            }
                        }
                    }
                }

                foreach (string key in cate_annual_info.Keys)
                {
                    ArrayList itemList = cate_annual_info[key];
                    // Pads items missing from last year's list. For example, with the header
                    // holding a label and two years (count 3), an item seen only two years ago
                    // holds a name and one amount (count 2), so a 0 is appended.
                    if (last1Yearinfo != null && itemList.Count == firstrow.Count - 1)
                    {
                        itemList.Add(0);
                    }
                }

                if (thisYearinfo != null)
                {
                    // The current year's header is added before the padding check below. Rows are
                    // therefore compared against the header length that includes this year.
                    firstrow.Add(thisYearinfo["annualname"].ToString());

                    JObject subpp = new JObject();
                    subpp.Add("comcode", comcode);
                    subpp.Add("annualcode", thisYearinfo["annualcode"].ToString());

                    HybridDictionary hdb = GetBudgetFCostsItemLListData(subpp);
                    if ((bool)hdb["success"])
                    {
                        ArrayList alb = (ArrayList)hdb["data"];
                        foreach (HybridDictionary hd in alb)
                        {
                            string codeid = hd["fcostsitemlcode"].ToString();

                            if (keyAcquireFlag || CodesArray.Contains(codeid))
                            {
                                if (cate_annual_info.ContainsKey(codeid))
                                {
                                    ArrayList pal = cate_annual_info[codeid];
                                    if (pal != null)
                                    {
                                        pal.Add(System.Convert.ToDecimal(hd["isusedamount"]).ToString("F2"));
                                    }
                                }
                                else
                                {
                                    ArrayList pal = new ArrayList();
                                    pal.Add(hd["fcostsitemlname"].ToString());

                                    // A new item in the current year gets a 0 for each earlier
                                    // year that exists before its own amount. For example, with
                                    // both earlier years present the row becomes name, 0, 0,
                                    // amount.
                                    if (last2Yearinfo != null) pal.Add(0);
                                    if (last1Yearinfo != null) pal.Add(0);
                                    pal.Add(System.Convert.ToDecimal(hd["isusedamount"]).ToString("F2"));
                                    cate_annual_info.Add(hd["fcostsitemlcode"].ToString(), pal);
                                }
                            }
                        }
                    }
                }

                foreach (string key in cate_annual_info.Keys)
                {
                    ArrayList itemList = cate_annual_info[key];
                    // After the current-year pass, an item absent from this year holds one cell
                    // fewer than the header. Here it receives its 0.
                    if (thisYearinfo != null && itemList.Count == firstrow.Count - 1)
                    {
                        itemList.Add(0);
                    }
                }

                // The data list is the header row followed by one row per item code. Every row has
                // the same length as the header.
                ArrayList retcalist = new ArrayList();
                retcalist.Add(firstrow);

                foreach (string key in cate_annual_info.Keys)
                {
                    retcalist.Add(cate_annual_info[key]);
                }

                resHD.Add("success", true);
                // error is set to an empty string on success so that the key is present in both
                // outcomes.
                resHD.Add("error", "");
                resHD.Add("data", retcalist);
            }
            catch (Exception ex)
            {
                tmp = tmp + "失败：";
                resHD.Add("success", false);
                resHD.Add("error", tmp + ex.Message);
                resHD.Add("data", new ArrayList());
            }

            return resHD;
        }

        /// <summary>
        /// 方法：读取所有单据审批统计数
        /// </summary>
        /// <param name="p">参数对象</param>
        /// <returns>用于视图化展现的字典集合</returns>
        [HttpPost]
        public HybridDictionary GetAllDocApprovalStatDataList(JObject p)
        {
            // Returns the GetDataBySQL result unchanged. The accumulated columns are renamed to
            // shorter keys such as DocNumber and PayAmount.
            p = DecryptoParam(p, false);

            string tmp = "";
            tmp = " 读取单位年度所有单据审批情况列表";

            List<Tuple<int, string, TypeCode>> inParaList = new List<Tuple<int, string, TypeCode>>();
            inParaList.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            inParaList.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            //单据类型 总数 已审批 预算申请金额 实际使用金额 

            string sql = @"select DocType
                                ,AccumulateDocNumber DocNumber
                                ,AccumulateApprovedDocNumber ApprovedDocNumber
                                ,AccumulateApplyAmount ApplyAmount
                                ,AccumulatePayAmount PayAmount
                                from ZS_BDA_Doc_Approve where ComCode='{0}' and AnnualCode='{1}'";

            return GetDataBySQL(p, tmp, sql, inParaList);
        }

        /// <summary>
        /// 方法：读取所有单据审批统计数
        /// </summary>
        /// <param name="p">参数对象</param>
        /// <returns>用于视图化展现的字典集合</returns>
        [HttpPost]
        public HybridDictionary GetAllDocApprovalStatData(JObject p)
        {
            p = DecryptoParam(p, false);

            string tmp = "";
            tmp = " 读取单位年度所有单据年度审批情况对比统计数据";

            List<Tuple<int, string, TypeCode>> inParaList = new List<Tuple<int, string, TypeCode>>();
            inParaList.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            inParaList.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            //单据类型 总数 已审批 预算申请金额 实际使用金额 

            string sql = @"select (case when b.showname is null then b.doctype when b.showname='' then b.doctype else b.showname end) doctype
                                ,AccumulateDocNumber
                                ,AccumulateApprovedDocNumber
                                ,AccumulateApplyAmount
                                ,AccumulatePayAmount
                                 from ZS_BDA_Doc_Approve a,ad_menutree b where a.doctype=b.doctype and ComCode='{0}' and AnnualCode='{1}'";

            HybridDictionary retHD = new HybridDictionary();
            retHD = GetDataBySQL(p, tmp, sql, inParaList);

            // Reshaping happens only when rows came back. Otherwise data stays the list
            // GetDataBySQL returned.
            if ((bool)retHD["success"] && ((ArrayList)retHD["data"]).Count > 0)
            {
                HybridDictionary dataHD = new HybridDictionary();

                ArrayList doctypeArray = new ArrayList();
                ArrayList allDocNumberArray = new ArrayList();
                ArrayList allApprovedDocNumberArray = new ArrayList();

                ArrayList applyAmount = new ArrayList();
                ArrayList payAmount = new ArrayList();

                ArrayList tmpList = (ArrayList)retHD["data"];
                for (int i = 0; i < tmpList.Count; i++)
                {
                    HybridDictionary hd = (HybridDictionary)tmpList[i];
                    doctypeArray.Add(hd["doctype"].ToString());
                    // Counts and amounts are stored as decimals rather than the two-decimal
                    // strings used by the budget-item methods. Index i of every array describes
                    // the same document type.
                    allDocNumberArray.Add(System.Convert.ToDecimal(hd["accumulatedocnumber"]));
                    allApprovedDocNumberArray.Add(System.Convert.ToDecimal(hd["accumulateapproveddocnumber"]));
                    applyAmount.Add(System.Convert.ToDecimal(hd["accumulateapplyamount"]));
                    payAmount.Add(System.Convert.ToDecimal(hd["accumulatepayamount"]));
                }

                dataHD.Add("doctype", doctypeArray);
                dataHD.Add("docnumber", allDocNumberArray);
                dataHD.Add("approveddocnumber", allApprovedDocNumberArray);
                dataHD.Add("applyamount", applyAmount);
                dataHD.Add("payamount", payAmount);

                retHD["data"] = dataHD;
            }

            return retHD;
        }

        /// <summary>
        /// 获取报销申请单据，已结束 + 审批进行中但是财务审核节点之后的
        /// </summary>
        /// <param name="p">参数对象</param>
        /// <returns>用于视图化展现的字典集合</returns>
        [HttpPost]
        public HybridDictionary GetOrgPayDocInfo(JObject p)
        {
            p = DecryptoParam(p, false);

            string tmp = "";
            tmp = " 读取单位年度所有部门报销单据金额（审批结束的和财务审核节点之后的）";

            List<Tuple<int, string, TypeCode>> inParaList = new List<Tuple<int, string, TypeCode>>();
            inParaList.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            inParaList.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            // One organization name is excluded from the result, and each remaining row supplies
            // orgname, endamount and financeendamount.
            string sql = @"select * from ZS_BDA_OrgPayDocInfo  where ComCode='{0}' and AnnualCode='{1}' and OrgName!='警务保障处'";

            HybridDictionary retHD = new HybridDictionary();
            retHD = GetDataBySQL(p, tmp, sql, inParaList);

            if ((bool)retHD["success"] && ((ArrayList)retHD["data"]).Count > 0)
            {
                HybridDictionary dataHD = new HybridDictionary();

                // The three lists are index-aligned: position i holds one organization's name, its
                // endamount and its financeendamount.
                ArrayList OrgNameList = new ArrayList();
                ArrayList EndAmountList = new ArrayList();
                ArrayList FinaceEndAmountList = new ArrayList();

                ArrayList tmpList = (ArrayList)retHD["data"];
                for (int i = 0; i < tmpList.Count; i++)
                {
                    HybridDictionary hd = (HybridDictionary)tmpList[i];
                    OrgNameList.Add(hd["orgname"].ToString());
                    EndAmountList.Add(System.Convert.ToDecimal(hd["endamount"]));
                    FinaceEndAmountList.Add(System.Convert.ToDecimal(hd["financeendamount"]));
                }

                dataHD.Add("orgList", OrgNameList);
                dataHD.Add("endAmountList", EndAmountList);
                dataHD.Add("financeEndAmountList", FinaceEndAmountList);

                // As in the other methods, this replaces the row list with the reshaped dictionary
                // only when the query succeeded with rows.
                retHD["data"] = dataHD;
            }

            return retHD;
        }
    }
}
