/*
 * Serves POST actions that read contract, settlement, budget and expense figures from the database
 * and shape them into Hashtable or list results. Results are wrapped in R.Success, or in R.Error
 * carrying the exception message when a step throws. GetDataFqfk differs: it reports failure
 * inside its R.Success payload. Each action reads its arguments from the JObject body and builds
 * SQL text, with SQL Server and Oracle variants chosen by SystemFunction.DBType, then runs it
 * through DBFunction. Identifiers passed to SqlNumber or SqlNumberList must be integers, otherwise
 * ArgumentException ends the action in R.Error. The actions that return xlist, llist and ylist
 * keep each ylist series at one value per xlist entry, and two of them share GetBudgetDataByYears
 * for per-year budget totals.
 */
using System;
using System.Data;
using SelvaNo;
using SelvaNo.Base;
using AlveLix;
using VelnoNor.Server;
using System.Web.Http;
using System.Collections;
using System.Web.Http.Results;
using System.Collections.Generic;
using System.Net.Http.Formatting;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Linq;
using System.Globalization;

namespace VelnoNor.Controllers
{
    public partial class NkController : BaseApiController
    {
        #region 中标系统

        /// <summary>
        /// 获取申请单资金使用信息
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetDataFqfk(JObject o)
        {
            // doctype selects the card table and filters the history query, while applyCode is
            // matched against BillCode and APPLYCODE.
            string appcode = o.Value<string>("applyCode");
            string doctype = o.Value<string>("doctype");
            // On success this map holds success, budget, PaidMoney and history; on failure it
            // holds success false and message. Either way it goes back inside R.Success, so
            // callers must read the success flag.
            Hashtable data = new Hashtable();
            try
            {
                //获取申请单数据
                var applydoc = SelvaNo.PanRoleStructure.GetDocType(doctype);
                // An unknown doctype becomes an exception, so the catch reports it through the
                // success flag instead of the next line dereferencing null.
                if (applydoc == null) throw new Exception("未查询到单据类型" + doctype + "的单据信息！");
                // The main sheet's card name serves as the table name passed to GetCardData.
                string tablename = applydoc.Sheet.GetMainPartSheet().Card.Name;
                // Single quotes are doubled because both values are spliced inside quoted SQL
                // literals; a null value becomes an empty string.
                string appcodesql = (appcode ?? "").Replace("'", "''");
                string doctypesql = (doctype ?? "").Replace("'", "''");

                DataTable applydata = DBFunction.GetCardData(tablename, "BillCode='" + appcodesql + "'");
                // Only the first matching apply row supplies the two budget identifiers; no row at
                // all ends in success false with this message.
                if (applydata.Rows.Count == 0) throw new Exception("未查询到申请单据信息！");
                Hashtable budgetdata = new Hashtable();
                budgetdata.Add("Budget_xID", applydata.Rows[0]["Budget_xID"].ToString());
                budgetdata.Add("BudgetOrgID", applydata.Rows[0]["BudgetOrgID"].ToString());
                //获取该申请单资金使用信息
                string dosql = @"select BillCode,u.NAME CreateMan,acc.PaymentAmount,a.ID DocID,convert(varchar(20),acc.billdate,120 ) CreateDate from Rate_Installment a 
left join D_USER u on u.ID = a.CREATECODE_XID
left join Rate_InstallmentAccount acc on acc.billcode_xid=a.ID
left join Rate_FundDocType t on t.ID = a.docname_xid 
left join AD_MENUTREE d on d.ID = t.CODE_XID 
where d.DOCTYPE = '{0}' and a.APPLYCODE = '{1}' and acc.BILLCODE_XID is not null ";
                // Only installments that have an account row, and whose fund document type maps to
                // the requested doctype, are listed. The Oracle text differs only in using to_char
                // where SQL Server uses convert style 120, and both render billdate as
                // year-month-day hour:minute:second text.
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    dosql = @"select BillCode,u.NAME CreateMan,acc.PaymentAmount,a.ID DocID,to_char(acc.billdate,'yyyy-mm-dd hh24:mi:ss') CreateDate from Rate_Installment a 
left join D_USER u on u.ID = a.CREATECODE_XID
left join Rate_InstallmentAccount acc on acc.billcode_xid=a.ID
left join Rate_FundDocType t on t.ID = a.docname_xid 
left join AD_MENUTREE d on d.ID = t.CODE_XID 
where d.DOCTYPE = '{0}' and a.APPLYCODE = '{1}' and acc.BILLCODE_XID is not null ";
                }
                // doctype fills {0} and applyCode fills {1} of the chosen template.
                DataTable dodata = DBFunction.DataSetCreate(CommandType.Text, string.Format(dosql, doctypesql, appcodesql)).Tables[0];
                decimal moneytotal = 0;
                List<Hashtable> list = new List<Hashtable>();
                foreach (DataRow row in dodata.Rows)
                {
                    // PaidMoney is the plain sum of every history row's PaymentAmount, e.g. rows
                    // of 120.50 and 300 give 420.50; each row is also echoed with its amount as
                    // text.
                    moneytotal += decimal.Parse(row["PaymentAmount"].ToString());
                    Hashtable map = new Hashtable();
                    map.Add("BillCode", row["BillCode"].ToString());
                    map.Add("CreateDate", row["CreateDate"].ToString());
                    map.Add("CreateMan", row["CreateMan"].ToString());
                    map.Add("PaymentAmount", row["PaymentAmount"].ToString());
                    map.Add("DocID", row["DocID"].ToString());
                    list.Add(map);
                }
                data.Add("success", true);
                data.Add("budget", budgetdata);
                data.Add("PaidMoney", moneytotal);
                data.Add("history", list);
            }
            catch (Exception ex)
            {
                // Every failure lands here, including the two explicit not-found exceptions, and
                // keeps only its message.
                data.Add("success", false);
                data.Add("message", ex.Message);
            }
            return R.Success(data);
        }

        /// <summary>
        /// 获取合同信息
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetContractInfo(JObject o)
        {
            // accountid is a C_ContractAccount id; a non-integer value makes SqlNumber throw,
            // which the catch returns as R.Error.
            string accountid = o.Value<string>("accountid");
            try
            {
                // Returns all approval columns for the account plus the contract source
                // parameter's code as valuecode.
                string sql = @"select l.*,d.valuecode from C_ContractAccount c 
left join  C_ContractApproval l on l.id=c.billcode_xid 
left join d_parameter_line d on l.ContractSource_xid=d.id  
 where c.id = " + SqlNumber(accountid);
                DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    return R.Success(DataTableToClient(dt));
                }
                // Reached only when no row matched; the catch turns it into R.Error.
                throw new Exception("未查询到合同信息！");
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取合同验收数据
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetContractVal(JObject o)
        {
            // id names one settlement application to leave out of both the paid total and the
            // history list; contractId is the contract account id.
            string DocID = o.Value<string>("id");
            string contractId = o.Value<string>("contractId");
            try
            {
                // isnull on SQL Server and nvl on Oracle turn a sum over no ledger rows into 0, so
                // decimal.Parse receives 0 instead of an empty value.
                string isnull = "isnull";
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    isnull = "nvl";
                }
                string sql = string.Format(@"select {0}(sum(ApplicationAmount),0) from 
 C_ContractSettleLedger l 
left join C_CONTRACTSETTLEAPPLY y on y.ID = l.BILLCODE_XID 
left join C_ContractAccount t on l.CONTRACTCODE_XID = t.ID 
where t.id = {1}"
, isnull
, SqlNumber(contractId));
                // The exclusion is appended only when id is present; an empty or missing id counts
                // every settlement of the contract.
                if (!string.IsNullOrEmpty(DocID))
                {
                    sql += " and y.id != " + SqlNumber(DocID);
                }
                decimal paid = decimal.Parse(DBFunction.ExecuteScalar(CommandType.Text, sql).ToString());
                sql = "select contractamount,AuditMoney,IsAudit  from C_ContractAccount t left join C_CONTRACTAPPROVAL l on t.BILLCODE_XID=l.ID where t.ID=" + SqlNumber(contractId);
                DataTable contractset = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                DataRow dr = contractset.Rows[0];
                decimal amount = 0;
                // An audited contract (IsAudit equal to Y) is measured against AuditMoney, any
                // other value against contractamount. With no contract row, Rows[0] throws and the
                // action returns R.Error.
                if (dr["IsAudit"].ToString() == "Y")
                {
                    amount = decimal.Parse(dr["AuditMoney"].ToString());
                }
                else
                {
                    amount = decimal.Parse(dr["contractamount"].ToString());
                }
                Hashtable map = new Hashtable();
                map.Add("amount", amount);
                map.Add("paid", paid);
                // unpaid is not clamped, e.g. amount 10000 with paid 12500 gives -2500.
                map.Add("unpaid", amount - paid);
                // The history uses the same ledger joins as the paid total, plus the approval
                // record to show CONTRACTCODE, so the listed rows match what was summed.
                sql = @"select y.BILLCODE,y.APPLICATIONAMOUNT,c.CONTRACTCODE,y.CREATEDATE from 
 C_ContractSettleLedger l 
left join C_CONTRACTSETTLEAPPLY y on y.ID = l.BILLCODE_XID 
left join C_ContractAccount t on l.CONTRACTCODE_XID = t.ID 
left join C_CONTRACTAPPROVAL c on c.ID = t.BILLCODE_XID 
where  t.ID = " + SqlNumber(contractId);
                if (!string.IsNullOrEmpty(DocID))
                {
                    sql += " and y.id != " + SqlNumber(DocID);
                }
                contractset = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                map.Add("data", DataTableToClient(contractset));
                return R.Success(map);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取合同审批申请明细
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetCGSQMXInfo(JObject o)
        {
            string accountid = o.Value<string>("accountid");
            try
            {
                string sql = @" select l.* from C_ContractApproval c 
left join C_ContractAccount t on c.id=t.BILLCODE_XID 
left join D_Parameter_Line l on l.id= c.ContractSource_xID where t.id=" + SqlNumber(accountid);
                DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                // Only a contract source with ValueCode 001 has detail rows read from XZ_HTCGSQMX;
                // any other code returns an empty list. With no matching account row, Rows[0]
                // throws and the catch returns R.Error.
                if (dt.Rows[0]["ValueCode"].ToString() == "001")
                {
                    sql = @"select l.* from C_ContractApproval c 
left join C_ContractAccount t on c.id=t.BILLCODE_XID 
left join  XZ_HTCGSQMX l on l.SHEETPOINTER_XID=c.id
where t.id = " + SqlNumber(accountid);
                    DataTable detail = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    if (detail.Rows.Count > 0)
                    {
                        return R.Success(DataTableToClient(detail));
                    }
                    else
                    {
                        throw new Exception("未查询到合同审批申请明细信息！");
                    }
                }
                else
                {
                    return R.Success(new List<string>());
                }
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取政府采购信息
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetGovDetail(JObject o)
        {
            string accountid = o.Value<string>("accountid");
            try
            {
                string sql = @"select l.*,d.valuecode from C_ContractAccount c 
left join  C_ContractApproval l on l.id=c.billcode_xid 
left join d_parameter_line d on l.ContractSource_xid=d.id  
 where c.id = " + SqlNumber(accountid);
                DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> detail = new List<Hashtable>();
                // An unknown account yields an empty list, not an error.
                if (dt.Rows.Count == 0) return R.Success(detail);
                //合同来源  001-采购申请单 002-单位采购计划   
                string valuecode = dt.Rows[0]["valuecode"].ToString();
                string DetailId = dt.Rows[0]["applyid"].ToString();
                // Source 001 must carry an applyid, because that id becomes the Sheetpointer_xid
                // filter below.
                if(valuecode=="001" && string.IsNullOrEmpty(DetailId))
                {
                    throw new Exception("合同审批信息中申请单不能为空！");
                }
                string SupplierID = dt.Rows[0]["OppositeComName_xID"].ToString();
                string cardname = "";
                // The source code picks the detail card: 001 reads Pur_BuyApplyL and 002 reads
                // Pur_UnitApplyL.
                switch (valuecode)
                {
                    case "001":
                        cardname = "Pur_BuyApplyL";
                        break;
                    case "002":
                        cardname = "Pur_UnitApplyL";
                        break;
                }
                // Detail lines are those whose Sheetpointer_xid equals the approval's applyid.
                dt = DBFunction.GetCardData(cardname, $"{cardname}.Sheetpointer_xid={DetailId}");
                // OppositeComName_xID holds comma-separated supplier ids; empty entries are
                // dropped before matching.
                string[] splitsup = SupplierID.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (DataRow row in dt.Rows)
                {
                    if (row["SupplierID"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Intersect(splitsup).Any())
                    {
                        Hashtable map = new Hashtable();
                        foreach (DataColumn header in dt.Columns)
                        {
                            map.Add(header.ColumnName, row[header.ColumnName].ToString());
                        }
                        detail.Add(map);
                    }
                }
                return R.Success(detail);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取年份
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetYears(JObject o)
        {
            string comid = o.Value<string>("comid");
            try
            {
                // Years are the parameter lines under parameter code R_Annual, newest first by
                // VALUECODE, returned as their VALUENAME text.
                string sql = " select l.VALUENAME year from D_PARAMETER_LINE l left join D_PARAMETER p on p.ID=l.SHEETPOINTER_XID where p.PARAMETERCODE='R_Annual' order by l.VALUECODE desc ";
                DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<string> years = new List<string>();
                foreach (DataRow row in dt.Rows)
                {
                    years.Add(row["year"].ToString());
                }
                return R.Success(years);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取支出
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetExpenses(JObject o)
        {
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            try
            {
                // Each row of GetExpenseDoc supplies one doctype; one subquery is built per
                // doctype and all are joined with union all.
                DataTable doctypes = GetExpenseDoc("");
                List<string> sqllist = new List<string>();
                // The year of the check document's creation time is computed with year() on SQL
                // Server or to_char 'yyyy' on Oracle. It is used both as the output column and in
                // the year filter.
                string yearsql = "year(d.DOCCREATETIME)";
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    yearsql = "to_char(d.DOCCREATETIME,'yyyy')";
                }
                foreach (DataRow doc in doctypes.Rows)
                {
                    // The document type's main card table is the l side of the join to AD_CHECKDOC
                    // on DOCUMENTID.
                    PanReceiptType doctype = PanRoleStructure.GetDocType(doc["doctype"].ToString());
                    string tablename = doctype.Sheet.GetMainPartSheet().Card.Name;
                    // Only documents whose next node has nodetype End count, and PayAmount is
                    // divided by 10000. The year must be one of the requested years, each
                    // validated by SqlNumberList.
                    string appsql = @" select " + yearsql + " year, m.PayAmount/10000  amount from  " + tablename + @" l
left join  AD_CHECKDOC d on l.ID = d.DOCUMENTID 
left join  ZS_EXT_DOCDATA m on m.CheckDocID=d.ID 
left join ad_menutree t on t.doctype=d.doctype
left join AD_NODE n on n.ID = d.NEXTNODE_XID 
where d.DOCTYPE = '" + doc["doctype"]?.ToString() + @"' and n.nodetype = 'End' and " + yearsql + " in ( " + SqlNumberList(year) + ") ";
                    sqllist.Add(appsql);
                }
                // The outer query sums all subquery rows per year and rounds to two decimals;
                // Oracle uses CAST to NUMBER(10,2) in place of convert.
                string sql = "select t.year,convert(decimal(18,2),sum(t.amount)) amount from (" + string.Join(" union all ", sqllist.ToArray()) + ")t group by t.year";
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = "select t.year,CAST(sum(t.amount) AS NUMBER (10, 2)) amount from (" + string.Join(" union all ", sqllist.ToArray()) + ")t group by t.year";
                }
                DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                // The requested years are sorted as strings, so 2024,2022 gives 2022 then 2024;
                // with four-digit years this is chronological.
                string[] reqyears = year.Split(',');
                List<string> reqlist = new List<string>();
                reqlist.AddRange(reqyears);
                reqlist.Sort();
                List<string> xlist = new List<string>();
                List<string> llist = new List<string>();
                List<List<string>> yzhou = new List<List<string>>();
                Hashtable map = new Hashtable();
                llist.Add("支出金额");
                List<string> yzhouitems = new List<string>();
                foreach (string y in reqlist)
                {
                    xlist.Add(y);
                    // A year with no completed documents gets 0, keeping the single series the
                    // same length as xlist.
                    DataRow[] datarows = dt.Select("year=" + y);
                    if (datarows.Length > 0)
                        yzhouitems.Add(datarows[0]["amount"].ToString());
                    else
                    {
                        yzhouitems.Add("0");
                    }
                }
                yzhou.Add(yzhouitems);
                map.Add("xlist", xlist);
                map.Add("llist", llist);
                map.Add("ylist", yzhou);
                return R.Success(map);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取执行情况表信息
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetBudgeExpenses(JObject o)
        {
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            Hashtable ret = new Hashtable();
            try
            {
                string[] years = year.Split(',');
                List<string> reqlist = new List<string>();
                reqlist.AddRange(years);
                // Sorting puts xlist and both series in ascending year order whatever order the
                // request used.
                reqlist.Sort();

                DataTable dt = GetBudgetDataByYears(comid, year);
                List<string> ysje = new List<string>();
                List<string> zfje = new List<string>();
                List<string> llist = new List<string>();
                List<string> xlist = new List<string>();
                for (int i = 0; i < reqlist.Count; i++)
                {
                    // GetBudgetDataByYears groups by year name, so at most one row matches. Each
                    // year therefore adds exactly one value to ysje and to zfje, and both stay
                    // aligned with xlist.
                    DataRow[] rows = dt.Select("mc='" + reqlist[i] + "'");
                    xlist.Add(reqlist[i]);
                    if (rows.Length == 0)
                    {
                        ysje.Add("0");
                        zfje.Add("0");
                    }
                    foreach (DataRow row in rows)
                    {
                        ysje.Add(row["ysje"].ToString());
                        zfje.Add(row["zfje"].ToString());
                    }
                }
                // Legend order matches ylist: budget totals first, then the used amounts from
                // zfje.
                llist.Add("预算总额");
                llist.Add("支出总额");
                List<List<string>> ylist = new List<List<string>>();
                ylist.Add(ysje);
                ylist.Add(zfje);
                ret.Add("xlist", xlist);
                ret.Add("llist", llist);
                ret.Add("ylist", ylist);
                return R.Success(ret);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// Sums one company's budget accounts per year into mc (year name), ysje (budgetamount),
        /// sqje (frozenamount), sqsy (frozenremain), zfje (isusedamount) and zfsy (isusedremain).
        /// Each value is divided by 10000 and rounded to two decimals, so a budgetamount total of
        /// 1234567 becomes 123.46. The years form a quoted IN list, 2022,2023 giving
        /// ('2022','2023').
        /// </summary>
        private DataTable GetBudgetDataByYears(string comid, string years)
        {
            string sql = @"select p.valuename mc, Convert(decimal(18,2),sum(b.budgetamount)/10000)   ysje,Convert(decimal(18,2),sum(b.frozenamount)/10000)  sqje,Convert(decimal(18,2),sum(b.frozenremain)/10000) sqsy,Convert(decimal(18,2),sum(b.isusedamount)/10000)   zfje,Convert(decimal(18,2),sum(b.isusedremain)/10000) zfsy
from rate_budgetaccount b 
left join d_parameter_line p on p.id = b.annual_xid
where b.comcode_xid=" + SqlNumber(comid)
+ " and p.valuename in ('" + string.Join("','", years.Replace("'", "''").Split(',')) + "') group by p.valuename order by p.valuename";
            // Same columns and grouping, with Oracle's CAST to NUMBER(10,2) in place of convert.
            if (SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sql = @"select p.valuename mc, CAST(sum(b.budgetamount)/10000 AS NUMBER (10, 2))  ysje,CAST(sum(b.frozenamount)/10000 AS NUMBER (10, 2)) sqje,CAST(sum(b.frozenremain)/10000 AS NUMBER (10, 2)) sqsy,CAST(sum(b.isusedamount)/10000 AS NUMBER (10, 2))  zfje,CAST(sum(b.isusedremain)/10000 AS NUMBER (10, 2)) zfsy
            from rate_budgetaccount b 
            left join d_parameter_line p on p.id = b.annual_xid
            where b.comcode_xid=" + SqlNumber(comid)
                + " and p.valuename in ('" + string.Join("','", years.Replace("'", "''").Split(',')) + "') group by p.valuename order by p.valuename";
            }
            DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            return dt;
        }

        /// <summary>
        /// Accepts only an integer string, with optional surrounding whitespace and a leading sign,
        /// and re-renders it in invariant form. So ' 007 ' becomes 7 and -3 stays -3, while null,
        /// empty, 4.5 or 1,000 throw ArgumentException. Parsing into decimal admits values beyond
        /// long range.
        /// </summary>
        private static string SqlNumber(string value)
        {
            decimal number;
            if (!decimal.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                throw new ArgumentException("参数格式不正确：" + value);
            }
            return number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Validates each comma-separated item with SqlNumber and rejoins them, e.g. '2022, 2023'
        /// gives 2022,2023; null or any empty item, such as one left by a trailing comma, throws.
        /// </summary>
        private static string SqlNumberList(string values)
        {
            return string.Join(",", (values ?? "").Split(',').Select(v => SqlNumber(v)));
        }

        /// <summary>
        /// 获取查询单据的支出月份分布
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GetMonthExpensesDoc(JObject o)
        {
            string year = o.Value<string>("year");
            string dataid = o.Value<string>("dataid");
            try
            {
                // Document types come from GetExpenseDoc called with dataid; each contributes one
                // subquery to the union.
                DataTable doctypes = GetExpenseDoc(dataid);
                List<string> sqllist = new List<string>();
                foreach (DataRow doc in doctypes.Rows)
                {
                    PanReceiptType doctype = PanRoleStructure.GetDocType(doc["doctype"].ToString());
                    string tablename = doctype.Sheet.GetMainPartSheet().Card.Name;
                    // Each subquery already groups one doctype's completed documents by month and
                    // divides by 10000; the outer query then re-sums each month across doctypes.
                    string appsql = @" select month(d.DOCCREATETIME) month,convert(decimal(18,2),sum(m.PayAmount)/10000) amount from  " + tablename + @" l
left join  AD_CHECKDOC d on l.ID = d.DOCUMENTID 
left join  ZS_EXT_DOCDATA m on m.CheckDocID=d.ID 
left join ad_menutree t on t.doctype=d.doctype
left join AD_NODE n on n.ID = d.NEXTNODE_XID 
where d.DOCTYPE = '" + doc["doctype"]?.ToString() + @"' and n.nodetype = 'End' and year(d.DOCCREATETIME)=" + SqlNumber(year) + " group by month(d.DOCCREATETIME) ";
                    // Oracle extracts month and year with to_char wrapped in to_number, so month
                    // stays numeric and the month=n lookups below still match.
                    if (SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        appsql = @" select to_number(to_char(d.DOCCREATETIME,'mm')) month,CAST(sum(m.PayAmount)/10000 AS NUMBER (10, 2)) amount from  " + tablename + @" l
left join  AD_CHECKDOC d on l.ID = d.DOCUMENTID 
left join  ZS_EXT_DOCDATA m on m.CheckDocID=d.ID 
left join ad_menutree t on t.doctype=d.doctype
left join AD_NODE n on n.ID = d.NEXTNODE_XID 
where d.DOCTYPE = '" + doc["doctype"]?.ToString() + @"' and n.nodetype = 'End' and to_number(to_char(d.DOCCREATETIME,'yyyy'))=" + SqlNumber(year) + " group by to_number(to_char(d.DOCCREATETIME,'mm')) ";
                    }
                    sqllist.Add(appsql);
                }
                string sql = "select t.month,convert(decimal(18,2),sum(t.amount)) amount from (" + string.Join(" union all ", sqllist.ToArray()) + ")t group by t.month";
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = "select t.month,CAST(sum(t.amount) AS NUMBER (10, 2)) amount from (" + string.Join(" union all ", sqllist.ToArray()) + ")t group by t.month";
                }
                DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

                List<string> ydata = new List<string>();
                List<List<string>> yzhou = new List<List<string>>();
                List<string> xlist = new List<string>();
                // Always twelve points, months 1 to 12, with 0 for a month that has no rows.
                for (int i = 1; i <= 12; i++)
                {
                    DataRow[] rows = dt.Select("month=" + i.ToString());
                    xlist.Add(i.ToString());
                    if (rows.Length == 0)
                        ydata.Add("0");
                    else
                        ydata.Add(rows[0]["amount"].ToString());
                }
                yzhou.Add(ydata);
                List<string> llist = new List<string>();
                llist.Add("支出金额");
                Hashtable map = new Hashtable();
                map.Add("xlist", xlist);
                map.Add("llist", llist);
                map.Add("ylist", yzhou);
                return R.Success(map);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        [DecryptoParamAttribute]
        [HttpPost]
        public R GetBudgeExpensesPie(JObject o)
        {
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            Hashtable ret = new Hashtable();
            try
            {
                // Years are used in the order given, not sorted.
                string[] years = year.Split(',');

                List<string> xlist = new List<string>();

                DataTable dt = GetBudgetDataByYears(comid, year);
                List<NameValue> sqlist = new List<NameValue>();
                List<NameValue> zfslist = new List<NameValue>();
                List<string> legends = new List<string>();
                List<NameData> data = new List<NameData>();
                for (int i = 0; i < years.Length; i++)
                {
                    // Each matching year appends two pairs to the applied list and two to the paid
                    // list, so several years put their pairs one after another in the same lists;
                    // years 2022,2023 give four entries in each.
                    DataRow[] rows = dt.Select("mc='" + years[i] + "'");
                    xlist.Add(years[i]);
                    foreach (DataRow row in rows)
                    {
                        sqlist.Add(new NameValue("已申请金额", row["sqje"].ToString()));
                        sqlist.Add(new NameValue("已申请剩余", row["sqsy"].ToString()));
                        zfslist.Add(new NameValue("已支付金额", row["zfje"].ToString()));
                        zfslist.Add(new NameValue("已支付剩余", row["zfsy"].ToString()));
                    }
                }
                // Two groups are returned, applied amounts with their remainder and paid amounts
                // with their remainder.
                data.Add(new NameData { name = "已申请", value = sqlist });
                data.Add(new NameData { name = "已支付", value = zfslist });
                ret.Add("legends", legends);
                ret.Add("dataList", data);
                return R.Success(ret);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        [DecryptoParamAttribute]
        [HttpPost]
        public R GetBudgeExpensesMonth(JObject o)
        {
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            try
            {
                List<string> months = new List<string>();
                List<string> xlist = new List<string>();
                // xlist and the month keys used for lookups both run 1 to 12.
                for (int i = 1; i <= 12; i++)
                {
                    months.Add(i.ToString());
                    xlist.Add(i.ToString());
                }
                string max = (int.Parse(year) - 1).ToString();
                List<string> llist = new List<string>();
                List<List<string>> ylist = new List<List<string>>();
                // Sums ledger lines of one company's budget accounts for the year named in {1} and
                // the operation category in {2}, divided by 10000 and grouped by month of
                // inserttime. The two union branches split lines on whether parentdoctype is empty
                // and together take each line once.
                string sql = @"select datamonth, convert(decimal(18, 2), sum(amount)) amount from(
              select l.amount/ 10000 amount,month(l.inserttime) datamonth
             from rate_budgetaccountl l
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            where i.comcode_xid = {0}
            and d.valuename = '{1}'  and isnull(l.parentdoctype,'')= '' and l.opcategory = '{2}'
                union all
            select l.amount/10000 amount, month(l.inserttime) datamonth
            from rate_budgetaccountl l
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
             where i.comcode_xid = {0}
            and d.valuename = '{1}'   and isnull(l.parentdoctype,'')!= ''  and l.opcategory = '{2}'
             ) t group by datamonth order by datamonth";
                // Oracle takes the month with to_number(to_char(...,'mm')) and tests parentdoctype
                // with IS NULL in place of isnull.
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = @"select datamonth, CAST(sum(amount) AS NUMBER (10, 2)) amount from(
                              select l.amount/ 10000 amount,to_number(to_char(l.inserttime,'mm')) datamonth
                             from rate_budgetaccountl l
                            left join rate_budgetaccount i on l.budgetid = i.id
                            left join d_parameter_line d on i.annual_xid = d.id
                            where i.comcode_xid = {0}
                            and d.valuename = '{1}'  and l.parentdoctype is null and l.opcategory = '{2}'
                                union all
                            select l.amount/10000 amount, to_number(to_char(l.inserttime,'mm')) datamonth
                            from rate_budgetaccountl l
                            left join rate_budgetaccount i on l.budgetid = i.id
                            left join d_parameter_line d on i.annual_xid = d.id
                             where i.comcode_xid = {0}
                            and d.valuename = '{1}'   and l.parentdoctype is not null  and l.opcategory = '{2}'
                             ) t group by datamonth order by datamonth";
                }
                //申请
                string query = string.Format(sql, SqlNumber(comid), year, "申请");
                // The same template runs twice, first with category 申请 and then with 支付, giving
                // one table per series.
                DataTable sqtable = DBFunction.DataSetCreate(CommandType.Text, query).Tables[0];
                //本年支付
                query = string.Format(sql, SqlNumber(comid), year, "支付");
                DataTable zftable = DBFunction.DataSetCreate(CommandType.Text, query).Tables[0];
                //显示列表
                List<string> sqlist = new List<string>();
                List<string> zflist = new List<string>();
                // Each month takes its matching row or 0, keeping both series at twelve values
                // aligned with xlist.
                for (int i = 0; i < months.Count; i++)
                {
                    DataRow[] rows = sqtable.Select("datamonth=" + months[i]);
                    if (rows.Length > 0)
                    {
                        sqlist.Add(rows[0]["amount"].ToString());
                    }
                    else
                    {
                        sqlist.Add("0");
                    }
                    rows = zftable.Select("datamonth=" + months[i]);
                    if (rows.Length > 0)
                    {
                        zflist.Add(rows[0]["amount"].ToString());
                    }
                    else
                    {
                        zflist.Add("0");
                    }
                }
                // ylist order matches llist: the 申请 series first, the 支付 series second.
                ylist.Add(sqlist);
                ylist.Add(zflist);

                llist.Add("已申请");
                llist.Add("已支付");
                Hashtable ret = new Hashtable();
                ret.Add("xlist", xlist);
                ret.Add("llist", llist);
                ret.Add("ylist", ylist);
                return R.Success(ret);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        #endregion

    }
}
