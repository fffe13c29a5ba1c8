/*
 * Serves POST endpoints that read yearly statistics for one unit (comCode) and year (annualCode)
 * from summary tables for document approval, approval nodes, approvers, assets and contracts, and
 * reshape some of the rows for charts. Each endpoint decrypts its JObject parameters with
 * DecryptoParam, lists which parameter keys fill the numbered {n} placeholders of a SQL template,
 * and hands both to GetDataBySQL, whose result carries success and data entries. The monthly
 * endpoints turn twelve M01..M12 columns per measure into per-month and running-total lists. The
 * pie endpoint nests each category's document rows by calling GetDocApprovalStatDataByCategory
 * with parameters it has already decrypted, and the node endpoint attaches each node's approver
 * rows. Oracle is handled by choosing nvl over isnull and rownum over top.
 */
using Common.Logging;
using Newtonsoft.Json.Linq;
using VelnoNor.Server;
using AlveLix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web.Http;

namespace VelnoNor.Controllers {
    public partial class BDAController : BaseApiController {
        #region 选单位看单据月度审批情况  --- 页面日期过滤 年份：annualCode
        /// <summary>
        /// 读取单位年度所有单据月度审批情况对比统计数据
        /// </summary>
        [HttpPost]
        public HybridDictionary GetAllDocApprovalStatDataMonthly(JObject p) {
            // Parameters are decrypted first; every later read of comCode, annualCode or any other
            // key goes through the returned object, not the one that was posted.
            p = this.DecryptoParam(p);
            // Label handed to GetDataBySQL together with the query text.
            string name = " 读取单位年度所有单据月度审批情况对比统计数据";
            // Each tuple pairs a placeholder number in the SQL text with the parameter key that
            // fills it and that value's type: 0 goes with ComCode='{0}', 1 with AnnualCode='{1}'.
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            // Null-replacing function wrapped around every sum: nvl on Oracle, isnull for any
            // other database type, so a month whose values are all NULL comes back as 0 instead of
            // NULL.
            string strFun = "isnull";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE) { strFun = "nvl"; }
            StringBuilder sbQuery = new StringBuilder();
            // AppendFormat here only swaps {0} for the function name, so this text must hold no
            // other braces; a stray {1} would make AppendFormat throw a FormatException, since
            // only one argument is supplied.
            sbQuery.AppendFormat(@"select 
                         {0}(sum(M01_ApplyAmount),0) M01_ApplyAmount
                        ,{0}(sum(M02_ApplyAmount),0)	M02_ApplyAmount
                        ,{0}(sum(M03_ApplyAmount),0)	M03_ApplyAmount
                        ,{0}(sum(M04_ApplyAmount),0)	M04_ApplyAmount
                        ,{0}(sum(M05_ApplyAmount),0)	M05_ApplyAmount
                        ,{0}(sum(M06_ApplyAmount),0)	M06_ApplyAmount
                        ,{0}(sum(M07_ApplyAmount),0)	M07_ApplyAmount
                        ,{0}(sum(M08_ApplyAmount),0)	M08_ApplyAmount
                        ,{0}(sum(M09_ApplyAmount),0)	M09_ApplyAmount
                        ,{0}(sum(M10_ApplyAmount),0)	M10_ApplyAmount
                        ,{0}(sum(M11_ApplyAmount),0)	M11_ApplyAmount
                        ,{0}(sum(M12_ApplyAmount),0) M12_ApplyAmount
                        ,{0}(sum(M01_PayAmount),0) M01_PayAmount
                        ,{0}(sum(M02_PayAmount),0) M02_PayAmount
                        ,{0}(sum(M03_PayAmount),0) M03_PayAmount
                        ,{0}(sum(M04_PayAmount),0) M04_PayAmount
                        ,{0}(sum(M05_PayAmount),0) M05_PayAmount
                        ,{0}(sum(M06_PayAmount),0) M06_PayAmount
                        ,{0}(sum(M07_PayAmount),0) M07_PayAmount
                        ,{0}(sum(M08_PayAmount),0) M08_PayAmount
                        ,{0}(sum(M09_PayAmount),0) M09_PayAmount
                        ,{0}(sum(M10_PayAmount),0) M10_PayAmount
                        ,{0}(sum(M11_PayAmount),0) M11_PayAmount
                        ,{0}(sum(M12_PayAmount),0) M12_PayAmount
                        ,{0}(sum(M01_DocNumber),0) M01_DocNumber
                        ,{0}(sum(M02_DocNumber),0) M02_DocNumber
                        ,{0}(sum(M03_DocNumber),0) M03_DocNumber
                        ,{0}(sum(M04_DocNumber),0) M04_DocNumber
                        ,{0}(sum(M05_DocNumber),0) M05_DocNumber
                        ,{0}(sum(M06_DocNumber),0) M06_DocNumber
                        ,{0}(sum(M07_DocNumber),0) M07_DocNumber
                        ,{0}(sum(M08_DocNumber),0) M08_DocNumber
                        ,{0}(sum(M09_DocNumber),0) M09_DocNumber
                        ,{0}(sum(M10_DocNumber),0) M10_DocNumber
                        ,{0}(sum(M11_DocNumber),0) M11_DocNumber
                        ,{0}(sum(M12_DocNumber),0) M12_DocNumber
                        ,{0}(sum(M01_ApprovedDocNumber),0) M01_ApprovedDocNumber
                        ,{0}(sum(M02_ApprovedDocNumber),0) M02_ApprovedDocNumber
                        ,{0}(sum(M03_ApprovedDocNumber),0) M03_ApprovedDocNumber
                        ,{0}(sum(M04_ApprovedDocNumber),0) M04_ApprovedDocNumber
                        ,{0}(sum(M05_ApprovedDocNumber),0) M05_ApprovedDocNumber
                        ,{0}(sum(M06_ApprovedDocNumber),0) M06_ApprovedDocNumber
                        ,{0}(sum(M07_ApprovedDocNumber),0) M07_ApprovedDocNumber
                        ,{0}(sum(M08_ApprovedDocNumber),0) M08_ApprovedDocNumber
                        ,{0}(sum(M09_ApprovedDocNumber),0) M09_ApprovedDocNumber
                        ,{0}(sum(M10_ApprovedDocNumber),0) M10_ApprovedDocNumber
                        ,{0}(sum(M11_ApprovedDocNumber),0) M11_ApprovedDocNumber
                        ,{0}(sum(M12_ApprovedDocNumber),0) M12_ApprovedDocNumber
                        ,{0}(sum(AccumulateApplyAmount),0) AccumulateApplyAmount
                        ,{0}(sum(AccumulatePayAmount),0)	AccumulatePayAmount
                        ,{0}(sum(AccumulateDocNumber),0)	AccumulateDocNumber
                        ,{0}(sum(AccumulateApprovedDocNumber),0) AccumulateApprovedDocNumber ", strFun);
            // Plain Append keeps '{0}' and '{1}' as literal text so they reach GetDataBySQL as
            // placeholders; passing this part through AppendFormat would consume them. With no
            // GROUP BY, the sums fold every matching row into a single result row.
            sbQuery.Append(" from ZS_BDA_Doc_Approve where ComCode='{0}' and AnnualCode='{1}'");

            // The result's data entry is read below as an ArrayList whose items are
            // HybridDictionary rows.
            HybridDictionary data = this.GetDataBySQL(p, name, sbQuery.ToString(), lstParam, false);
            // Reshaping happens only on success with at least one row; in any other case the
            // helper's result is returned untouched. An aggregate query without GROUP BY yields
            // one row, so only index 0 is read.
            if ((bool)data["success"] && ((ArrayList)data["data"]).Count > 0) {
                HybridDictionary datarow = (HybridDictionary)((ArrayList)data["data"])[0];
                // Running totals for the four measures, carried from month to month across the
                // loop below.
                decimal docnumber_accumulate = 0;
                decimal approveddocnumber_accumulate = 0;
                decimal applyamount_accumulate = 0;
                decimal payamount_accumulate = 0;

                // Eight lists that each end up with twelve entries: the per-month value and its
                // running total for each measure, index 0 holding M01 and index 11 holding M12.
                List<decimal> docnumberList = new List<decimal>();
                List<decimal> docnumber_accumulateList = new List<decimal>();
                List<decimal> approveddocnumberList = new List<decimal>();
                List<decimal> approveddocnumber_accumulateList = new List<decimal>();
                List<decimal> applyamountList = new List<decimal>();
                List<decimal> applyamount_accumulateList = new List<decimal>();
                List<decimal> payamountList = new List<decimal>();
                List<decimal> payamount_accumulateList = new List<decimal>();
                // Column keys come from the month number padded to two digits, so i=3 gives
                // m03_docnumber for the M03_DocNumber alias, looked up in lower case. Worked
                // example: document counts 5, 3 and 0 for the first three months give docnumber
                // [5, 3, 0] and docnumber_accumulate [5, 8, 8].
                for (int i = 1; i <= 12; i++) {
                    decimal docnumber = Convert.ToDecimal(datarow["m" + i.ToString("D2") + "_docnumber"]);
                    docnumber_accumulate += docnumber;
                    docnumberList.Add(docnumber);
                    docnumber_accumulateList.Add(docnumber_accumulate);
                    decimal approveddocnumber = Convert.ToDecimal(datarow["m" + i.ToString("D2") + "_approveddocnumber"]);
                    approveddocnumber_accumulate += approveddocnumber;
                    approveddocnumberList.Add(approveddocnumber);
                    approveddocnumber_accumulateList.Add(approveddocnumber_accumulate);
                    decimal applyamount = Convert.ToDecimal(datarow["m" + i.ToString("D2") + "_applyamount"]);
                    applyamount_accumulate += applyamount;
                    applyamountList.Add(applyamount);
                    applyamount_accumulateList.Add(applyamount_accumulate);
                    decimal payamount = Convert.ToDecimal(datarow["m" + i.ToString("D2") + "_payamount"]);
                    payamount_accumulate += payamount;
                    payamountList.Add(payamount);
                    payamount_accumulateList.Add(payamount_accumulate);
                }

                // The single SQL row is replaced by a dictionary of eight lists, so after a
                // successful call with rows data is a HybridDictionary, not an ArrayList.
                HybridDictionary datarow2 = new HybridDictionary();
                datarow2.Add("docnumber", docnumberList);
                datarow2.Add("docnumber_accumulate", docnumber_accumulateList);
                datarow2.Add("approveddocnumber", approveddocnumberList);
                datarow2.Add("approveddocnumber_accumulate", approveddocnumber_accumulateList);
                datarow2.Add("applyamount", applyamountList);
                datarow2.Add("applyamount_accumulate", applyamount_accumulateList);
                datarow2.Add("payamount", payamountList);
                datarow2.Add("payamount_accumulate", payamount_accumulateList);
                data["data"] = datarow2;
            }
            return data;
        }

        #endregion

        #region 分单据统计此单位年度指定单据的月份提交数量、审批数量、申请金额、支付金额
        /// <summary>
        /// 读取单位年度选定单据月度审批情况对比统计数据
        /// </summary>
        [HttpPost]
        public HybridDictionary GetDocApprovalStatDataMonthly(JObject p) {
            // As in the all-documents endpoint, decryption comes before any key is read or
            // written.
            p = this.DecryptoParam(p);
            string name = " 读取单位年度选定单据月度审批情况对比统计数据";
            // Indexes 0 and 1 are fixed; the document-type placeholders added below start at 2.
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            // Collects the IN list of quoted placeholders, one per requested document type.
            StringBuilder sbDocTypes = new StringBuilder();
            // docTypes is a comma-separated string; when it is absent, splitting the empty string
            // still yields one empty item, so one placeholder is always generated and the IN list
            // is never empty.
            string[] docTypeItems = (p["docTypes"] == null ? string.Empty : p["docTypes"].ToString()).Split(',');
            for (int i = 0; i < docTypeItems.Length; i++) {
                string key = "docTypes_" + i.ToString();
                // Each item is written back into p under a generated key such as docTypes_0, after
                // stripping spaces and surrounding single quotes, so it is listed in lstParam the
                // same way as the fixed parameters. Example: "'A', 'B'" gives docTypes_0=A and
                // docTypes_1=B, and the IN list becomes '{2}','{3}'.
                p[key] = docTypeItems[i].Trim().Trim('\'');
                lstParam.Add(new Tuple<int, string, TypeCode>(2 + i, key, TypeCode.String));
                if (i > 0) sbDocTypes.Append(",");
                sbDocTypes.Append("'{").Append(2 + i).Append("}'");
            }

            // Same database-dependent null replacement as in the all-documents monthly query.
            string strFun = "isnull";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE) { strFun = "nvl"; }
            StringBuilder sbQuery = new StringBuilder();
            // DocType is selected so each grouped row can be keyed by its type after reshaping.
            sbQuery.AppendFormat(@"select 
                         DocType
                        ,{0}(sum(M01_ApplyAmount),0) M01_ApplyAmount
                        ,{0}(sum(M02_ApplyAmount),0)	M02_ApplyAmount
                        ,{0}(sum(M03_ApplyAmount),0)	M03_ApplyAmount
                        ,{0}(sum(M04_ApplyAmount),0)	M04_ApplyAmount
                        ,{0}(sum(M05_ApplyAmount),0)	M05_ApplyAmount
                        ,{0}(sum(M06_ApplyAmount),0)	M06_ApplyAmount
                        ,{0}(sum(M07_ApplyAmount),0)	M07_ApplyAmount
                        ,{0}(sum(M08_ApplyAmount),0)	M08_ApplyAmount
                        ,{0}(sum(M09_ApplyAmount),0)	M09_ApplyAmount
                        ,{0}(sum(M10_ApplyAmount),0)	M10_ApplyAmount
                        ,{0}(sum(M11_ApplyAmount),0)	M11_ApplyAmount
                        ,{0}(sum(M12_ApplyAmount),0) M12_ApplyAmount
                        ,{0}(sum(M01_PayAmount),0) M01_PayAmount
                        ,{0}(sum(M02_PayAmount),0) M02_PayAmount
                        ,{0}(sum(M03_PayAmount),0) M03_PayAmount
                        ,{0}(sum(M04_PayAmount),0) M04_PayAmount
                        ,{0}(sum(M05_PayAmount),0) M05_PayAmount
                        ,{0}(sum(M06_PayAmount),0) M06_PayAmount
                        ,{0}(sum(M07_PayAmount),0) M07_PayAmount
                        ,{0}(sum(M08_PayAmount),0) M08_PayAmount
                        ,{0}(sum(M09_PayAmount),0) M09_PayAmount
                        ,{0}(sum(M10_PayAmount),0) M10_PayAmount
                        ,{0}(sum(M11_PayAmount),0) M11_PayAmount
                        ,{0}(sum(M12_PayAmount),0) M12_PayAmount
                        ,{0}(sum(M01_DocNumber),0) M01_DocNumber
                        ,{0}(sum(M02_DocNumber),0) M02_DocNumber
                        ,{0}(sum(M03_DocNumber),0) M03_DocNumber
                        ,{0}(sum(M04_DocNumber),0) M04_DocNumber
                        ,{0}(sum(M05_DocNumber),0) M05_DocNumber
                        ,{0}(sum(M06_DocNumber),0) M06_DocNumber
                        ,{0}(sum(M07_DocNumber),0) M07_DocNumber
                        ,{0}(sum(M08_DocNumber),0) M08_DocNumber
                        ,{0}(sum(M09_DocNumber),0) M09_DocNumber
                        ,{0}(sum(M10_DocNumber),0) M10_DocNumber
                        ,{0}(sum(M11_DocNumber),0) M11_DocNumber
                        ,{0}(sum(M12_DocNumber),0) M12_DocNumber
                        ,{0}(sum(M01_ApprovedDocNumber),0) M01_ApprovedDocNumber
                        ,{0}(sum(M02_ApprovedDocNumber),0) M02_ApprovedDocNumber
                        ,{0}(sum(M03_ApprovedDocNumber),0) M03_ApprovedDocNumber
                        ,{0}(sum(M04_ApprovedDocNumber),0) M04_ApprovedDocNumber
                        ,{0}(sum(M05_ApprovedDocNumber),0) M05_ApprovedDocNumber
                        ,{0}(sum(M06_ApprovedDocNumber),0) M06_ApprovedDocNumber
                        ,{0}(sum(M07_ApprovedDocNumber),0) M07_ApprovedDocNumber
                        ,{0}(sum(M08_ApprovedDocNumber),0) M08_ApprovedDocNumber
                        ,{0}(sum(M09_ApprovedDocNumber),0) M09_ApprovedDocNumber
                        ,{0}(sum(M10_ApprovedDocNumber),0) M10_ApprovedDocNumber
                        ,{0}(sum(M11_ApprovedDocNumber),0) M11_ApprovedDocNumber
                        ,{0}(sum(M12_ApprovedDocNumber),0) M12_ApprovedDocNumber
                        ,{0}(sum(AccumulateApplyAmount),0) AccumulateApplyAmount
                        ,{0}(sum(AccumulatePayAmount),0)	AccumulatePayAmount
                        ,{0}(sum(AccumulateDocNumber),0)	AccumulateDocNumber
                        ,{0}(sum(AccumulateApprovedDocNumber),0) AccumulateApprovedDocNumber ", strFun);
            // Grouping by DocType returns one row per requested type that has data; types with no
            // rows are absent from the result rather than zero-filled. Append keeps the
            // placeholders literal here as well.
            sbQuery.Append(" from ZS_BDA_Doc_Approve where ComCode='{0}' and AnnualCode='{1}' and DocType in (" + sbDocTypes.ToString() + ") group by DocType ");

            HybridDictionary data = this.GetDataBySQL(p, name, sbQuery.ToString(), lstParam, false);
            // Same guard as the all-documents endpoint: on failure or with no rows the result goes
            // back unchanged.
            if ((bool)data["success"] && ((ArrayList)data["data"]).Count > 0) {
                HybridDictionary datareturn = new HybridDictionary();
                foreach (HybridDictionary datarow in (ArrayList)data["data"]) {
                    // Totals restart at zero for every document type, so each type's running
                    // totals cover only its own months.
                    decimal docnumber_accumulate = 0;
                    decimal approveddocnumber_accumulate = 0;
                    decimal applyamount_accumulate = 0;
                    decimal payamount_accumulate = 0;

                    List<decimal> docnumberList = new List<decimal>();
                    List<decimal> docnumber_accumulateList = new List<decimal>();
                    List<decimal> approveddocnumberList = new List<decimal>();
                    List<decimal> approveddocnumber_accumulateList = new List<decimal>();
                    List<decimal> applyamountList = new List<decimal>();
                    List<decimal> applyamount_accumulateList = new List<decimal>();
                    List<decimal> payamountList = new List<decimal>();
                    List<decimal> payamount_accumulateList = new List<decimal>();
                    // Identical month loop to the all-documents endpoint; e.g. pay amounts 100, 0,
                    // 50 give payamount [100, 0, 50] and payamount_accumulate [100, 100, 150].
                    for (int i = 1; i <= 12; i++) {
                        decimal docnumber = Convert.ToDecimal(datarow["m" + i.ToString("D2") + "_docnumber"]);
                        docnumber_accumulate += docnumber;
                        docnumberList.Add(docnumber);
                        docnumber_accumulateList.Add(docnumber_accumulate);
                        decimal approveddocnumber = Convert.ToDecimal(datarow["m" + i.ToString("D2") + "_approveddocnumber"]);
                        approveddocnumber_accumulate += approveddocnumber;
                        approveddocnumberList.Add(approveddocnumber);
                        approveddocnumber_accumulateList.Add(approveddocnumber_accumulate);
                        decimal applyamount = Convert.ToDecimal(datarow["m" + i.ToString("D2") + "_applyamount"]);
                        applyamount_accumulate += applyamount;
                        applyamountList.Add(applyamount);
                        applyamount_accumulateList.Add(applyamount_accumulate);
                        decimal payamount = Convert.ToDecimal(datarow["m" + i.ToString("D2") + "_payamount"]);
                        payamount_accumulate += payamount;
                        payamountList.Add(payamount);
                        payamount_accumulateList.Add(payamount_accumulate);
                    }

                    // Key names match the all-documents endpoint, so each per-type entry has the
                    // same eight-list shape as that endpoint's data.
                    HybridDictionary datarow2 = new HybridDictionary();
                    datarow2.Add("docnumber", docnumberList);
                    datarow2.Add("docnumber_accumulate", docnumber_accumulateList);
                    datarow2.Add("approveddocnumber", approveddocnumberList);
                    datarow2.Add("approveddocnumber_accumulate", approveddocnumber_accumulateList);
                    datarow2.Add("applyamount", applyamountList);
                    datarow2.Add("applyamount_accumulate", applyamount_accumulateList);
                    datarow2.Add("payamount", payamountList);
                    datarow2.Add("payamount_accumulate", payamount_accumulateList);
                    // Entries are keyed by the row's doctype value; GROUP BY keeps these keys
                    // distinct, which matters because HybridDictionary.Add throws on a duplicate
                    // key.
                    datareturn.Add(datarow["doctype"].ToString(), datarow2);

                }
                // data becomes a dictionary from document type to its eight monthly lists.
                data["data"] = datareturn;
            }
            return data;
        }

        #endregion

        #region 选分类看单据概要情况  --- 页面日期过滤 年份：annualCode
        /// <summary>
        /// 读取单位年度所有单据审批情况概要统计数据
        /// </summary>
        [HttpPost]
        public HybridDictionary GetDocApprovalStatDataGeneral(JObject p) {
            // Parameters are decrypted before the two fixed keys are read.
            p = this.DecryptoParam(p);
            string name = " 读取单位年度所有单据审批情况概要统计数据";
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            string strFun = "isnull";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE) { strFun = "nvl"; }
            StringBuilder sbQuery = new StringBuilder();
            // One aggregated row with blocked and warned document counts, plus the summed
            // Accumulate columns renamed DocNumber and ApprovedDocNumber.
            sbQuery.AppendFormat(@"select 
                         {0}(sum(BlockedDocNumber),0) BlockedDocNumber
                        ,{0}(sum(WarnedDocNumber),0)	WarnedDocNumber
                        ,{0}(sum(AccumulateDocNumber),0)	DocNumber
                        ,{0}(sum(AccumulateApprovedDocNumber),0) ApprovedDocNumber", strFun);
            sbQuery.Append(" from ZS_BDA_Doc_Approve where ComCode='{0}' and AnnualCode='{1}'");
            // The row is returned as the helper produced it, and this call omits the false
            // argument that the reshaping endpoints pass.
            return this.GetDataBySQL(p, name, sbQuery.ToString(), lstParam);
        }

        #endregion

        #region 分类统计此单位年度单据审批分布情况（各分类累计提交数量占比 -- 饼图）
        /// <summary>
        /// 读取单位年度各分类单据审批统计数据，并且按分类嵌套各单据的审批统计数据
        /// </summary>
        [HttpPost]
        public HybridDictionary GetDocApprovalStatDataForPie(JObject p) {
            // The decrypted parameters are reused for every per-category child query below.
            p = this.DecryptoParam(p);
            string name = " 读取按分类嵌套的单据审批情况统计数据";
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            // One row per Category with that category's summed totals; unlike the monthly queries,
            // no null replacement wraps these sums.
            string strSQL = @"select 
                            Category
                            ,sum(AccumulateDocNumber) DocNumber
                            ,sum(AccumulateApprovedDocNumber) ApprovedDocNumber
                            ,sum(AccumulateApplyAmount)	ApplyAmount
                            ,sum(AccumulatePayAmount)  PayAmount
                            from ZS_BDA_Doc_Approve 
                            where ComCode='{0}' and AnnualCode='{1}' 
                            group by Category";
            HybridDictionary data = this.GetDataBySQL(p, name, strSQL, lstParam, false);

            // Each category row becomes a slice: name is the category, value is its document count
            // (repeated as docnumber), plus the other totals and the category's nested document
            // rows.
            if ((bool)data["success"] && ((ArrayList)data["data"]).Count > 0) {
                ArrayList datanew = new ArrayList();
                ArrayList dataArray = (ArrayList)data["data"];
                for (int i = 0; i < dataArray.Count; i++) {
                    HybridDictionary datarow = new HybridDictionary();
                    HybridDictionary datarowTemp = (HybridDictionary)dataArray[i];
                    datarow.Add("name", datarowTemp["category"].ToString());
                    datarow.Add("value", Convert.ToDecimal(datarowTemp["docnumber"]));
                    datarow.Add("docnumber", Convert.ToDecimal(datarowTemp["docnumber"]));
                    datarow.Add("approveddocnumber", Convert.ToDecimal(datarowTemp["approveddocnumber"]));
                    datarow.Add("applyamount", Convert.ToDecimal(datarowTemp["applyamount"]));
                    datarow.Add("payamount", Convert.ToDecimal(datarowTemp["payamount"]));
                    // Each category gets its own deep copy of the parameters, so adding category
                    // never touches p; adding it to p itself would fail on the second category,
                    // because JObject.Add throws when the property already exists.
                    JObject newP = (JObject)p.DeepClone();
                    newP.Add("category", datarowTemp["category"].ToString());
                    // needDecryp is false because newP is cloned from parameters that are already
                    // decrypted.
                    HybridDictionary tempData = this.GetDocApprovalStatDataByCategory(newP, false);
                    // A failed child query yields an empty childs list, so that category's slice
                    // is still returned.
                    if ((bool)tempData["success"]) datarow.Add("childs", tempData["data"]); else datarow.Add("childs", new ArrayList());
                    // Only the first slice is flagged selected; the category query has no ORDER
                    // BY, so which category comes first is left to the database.
                    if (i == 0) datarow.Add("selected", true);
                    datanew.Add(datarow);
                }
                // data becomes an ArrayList of slice dictionaries replacing the raw category rows.
                data["data"] = datanew;
            }
            return data;
        }

        /// <summary>
        /// 读取单位年度某分类下的单据审批统计数据
        /// </summary>
        [HttpPost]
        public HybridDictionary GetDocApprovalStatDataByCategory(JObject p, bool needDecryp = true) {
            // HTTP callers get decryption by default; GetDocApprovalStatDataForPie passes false
            // together with parameters it has already decrypted.
            if (needDecryp) {
                p = this.DecryptoParam(p);
            }
            string name = " 读取某分类下的单据审批统计数据";
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            // category, added by the caller or posted directly, fills Category='{2}'.
            lstParam.Add(new Tuple<int, string, TypeCode>(2, "category", TypeCode.String));
            // An inner join to ad_menutree on doctype supplies the display name: showname when it
            // is neither null nor empty, otherwise the raw doctype. Document types without a
            // matching menu row are left out, and rows come smallest DocNumber first.
            string strSQL = @"select 
                            (case when b.showname is null then b.doctype when b.showname='' then b.doctype else b.showname end) doctype
                            ,AccumulateDocNumber DocNumber
                            ,AccumulateApprovedDocNumber ApprovedDocNumber
                            ,AccumulateApplyAmount	ApplyAmount
                            ,AccumulatePayAmount  PayAmount
                            from ZS_BDA_Doc_Approve a,ad_menutree b
                            where a.doctype=b.doctype and ComCode='{0}' and AnnualCode='{1}' and Category='{2}'
                            order by DocNumber asc  ";
            HybridDictionary data = this.GetDataBySQL(p, name, strSQL, lstParam, false);
            // Reshaping runs only on success with rows; otherwise the caller sees the helper's
            // result, which the pie endpoint turns into an empty childs list when success is
            // false.
            if ((bool)data["success"] && ((ArrayList)data["data"]).Count > 0) {
                ArrayList datanew = new ArrayList();
                ArrayList dataArray = (ArrayList)data["data"];
                // Each row becomes name, value, docnumber, approveddocnumber, applyamount and
                // payamount, the same keys as a category slice without childs and selected.
                for (int i = 0; i < dataArray.Count; i++) {
                    HybridDictionary datarow = new HybridDictionary();
                    HybridDictionary datarowTemp = (HybridDictionary)dataArray[i];
                    datarow.Add("name", datarowTemp["doctype"].ToString());
                    datarow.Add("value", Convert.ToDecimal(datarowTemp["docnumber"]));
                    datarow.Add("docnumber", Convert.ToDecimal(datarowTemp["docnumber"]));
                    datarow.Add("approveddocnumber", Convert.ToDecimal(datarowTemp["approveddocnumber"]));
                    datarow.Add("applyamount", Convert.ToDecimal(datarowTemp["applyamount"]));
                    datarow.Add("payamount", Convert.ToDecimal(datarowTemp["payamount"]));
                    datanew.Add(datarow);
                }
                data["data"] = datanew;
            }
            return data;
        }
        #endregion

        #region 选单据看单据审批效率概要情况  --- 页面参数 年份：annualCode、单据类型：doctype
        /// <summary>
        /// 读取单位年度某单据的审批效率情况
        /// </summary>
        [HttpPost]
        public HybridDictionary GetDocApprovalStatData(JObject p) {
            p = this.DecryptoParam(p);
            string name = " 读取单位年度某单据的审批效率情况";
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            // docType at index 2 fills DocType='{2}'.
            lstParam.Add(new Tuple<int, string, TypeCode>(2, "docType", TypeCode.String));
            // top 1 limits the SQL Server-style query to one row for the unit, year and document
            // type.
            string strSQL = @"select top 1 DocType
                                ,ApproveTime_Avg
                                ,ApproveTime_Min
                                ,ApproveTime_Max
                                ,ApprovalTimes_Avg
                                from ZS_BDA_Doc_Approve where ComCode='{0}' and AnnualCode='{1}' and DocType='{2}'";
            // Oracle has no top, so the same query is wrapped in a subquery and limited with
            // rownum<=1.
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE) {
                strSQL = @"select * from(select DocType
                                ,ApproveTime_Avg
                                ,ApproveTime_Min
                                ,ApproveTime_Max
                                ,ApprovalTimes_Avg
                                from ZS_BDA_Doc_Approve where ComCode='{0}' and AnnualCode='{1}' and DocType='{2}') where rownum<=1";
            }
            // The efficiency row is returned without reshaping.
            return this.GetDataBySQL(p, name, strSQL, lstParam);
        }

        /// <summary>
        /// 读取并按节点嵌套单位年度某单据的节点审批效率情况
        /// </summary>
        [HttpPost]
        public HybridDictionary GetDocApprovalStatDataNode(JObject p) {
            p = this.DecryptoParam(p);
            string name = " 读取单位年度某单据的节点审批效率情况";
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(2, "docType", TypeCode.String));
            // Node rows for one document type come back in NODECODE order.
            string strSQL = @"select *  from ZS_BDA_Doc_Approve_Node where ComCode='{0}' and AnnualCode='{1}' and DocType='{2}' order by NODECODE ASC";
            // The node rows are read below as an ArrayList of HybridDictionary entries.
            HybridDictionary data = this.GetDataBySQL(p, name, strSQL, lstParam, false);
            var datanodes = (ArrayList)data["data"];
            // Each node row gets its own approver query, so a document type with N nodes costs N+1
            // queries.
            for (int i = 0; i < datanodes.Count; i++) {
                HybridDictionary datanodesrow = (HybridDictionary)datanodes[i];
                // Values come from the returned node row, not from p; single quotes are doubled,
                // the standard SQL escape inside a quoted literal, because they are interpolated
                // straight into the approver query text.
                string annualcode = datanodesrow["annualcode"].ToString().Replace("'", "''");
                string comcode = datanodesrow["comcode"].ToString().Replace("'", "''");
                string doctype = datanodesrow["doctype"].ToString().Replace("'", "''");
                string nodecode = datanodesrow["nodecode"].ToString().Replace("'", "''");
                // This query is built as finished SQL text and run through
                // GetSQLDataToJsonArrayList rather than through the placeholder list.
                ArrayList datanodeapprovers = GetSQLDataToJsonArrayList($"select *  from ZS_BDA_Doc_Approver where ComCode='{comcode}' and AnnualCode='{annualcode}' and DocType='{doctype}' and NodeCode='{nodecode}'");
                // The approvers list is added into the node's own row dictionary, so data keeps
                // its ArrayList shape with one extra key per node.
                datanodesrow.Add("approvers", datanodeapprovers);
            }
            return data;
        }

        /// <summary>
        /// 读取单位年度某单据的节点审批人的审批效率情况
        /// </summary>
        [HttpPost]
        public HybridDictionary GetDocApprovalStatDataNodeApprover(JObject p) {
            // Parameters are decrypted before the four keys are read.
            p = this.DecryptoParam(p);
            string name = " 读取单位年度某单据的节点审批人的审批效率情况";
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(2, "docType", TypeCode.String));
            // nodeCode at index 3 selects the single node whose approver rows
            // GetDocApprovalStatDataNode would otherwise nest under that node.
            lstParam.Add(new Tuple<int, string, TypeCode>(3, "nodeCode", TypeCode.String));
            string strSQL = @"select *  from ZS_BDA_Doc_Approver where ComCode='{0}' and AnnualCode='{1}' and DocType='{2}' and NodeCode='{3}'";
            // The approver rows are returned without reshaping.
            return this.GetDataBySQL(p, name, strSQL, lstParam);
        }

        #endregion

        #region 资产管理统计 --- 页面参数 年份：annualCode
        /// <summary>
        /// 读取单位年度资产管理情况统计数据
        /// </summary>
        [HttpPost]
        public HybridDictionary GetAssetStatData(JObject p) {
            // Every column of ZS_BDA_Asset for the unit and year is returned as the helper
            // produced it.
            p = this.DecryptoParam(p);
            string name = " 读取单位年度资产管理情况统计数据";
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            string strSQL = @"select *  from ZS_BDA_Asset where ComCode='{0}' and AnnualCode='{1}'";
            return this.GetDataBySQL(p, name, strSQL, lstParam);
        }
        #endregion

        #region 合同管理统计 --- 页面参数 年份：annualCode
        /// <summary>
        /// 读取单位年度合同管理情况统计数据
        /// </summary>
        [HttpPost]
        public HybridDictionary GetContractStatData(JObject p) {
            // Every column of ZS_BDA_Contract for the unit and year is returned as the helper
            // produced it, with the same two fixed parameters as the asset endpoint.
            p = this.DecryptoParam(p);
            string name = " 读取单位年度合同管理情况统计数据";
            List<Tuple<int, string, TypeCode>> lstParam = new List<Tuple<int, string, TypeCode>>();
            lstParam.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            lstParam.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            string strSQL = @"select *  from ZS_BDA_Contract where ComCode='{0}' and AnnualCode='{1}'";
            return this.GetDataBySQL(p, name, strSQL, lstParam);
        }
        #endregion
    }
}
