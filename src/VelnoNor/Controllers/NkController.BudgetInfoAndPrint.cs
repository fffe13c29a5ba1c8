/*
 * Web API actions that feed budget-execution charts and keep print bookkeeping for documents. The
 * budget actions build SQL text over the budget ledger tables, pick SQL Server or Oracle functions
 * from SystemFunction.DBType, run it through DBFunction, and reshape the DataTable rows into
 * Hashtables or lists returned in R. The print actions read the overall-control settings and
 * D_PRINTRECORD, and InsertPrintTime writes a new print record and refreshes the running total.
 * Numeric inputs go through ToSqlNumber and text inputs through ToSqlText before they are spliced
 * into SQL. Most actions wrap their work in try/catch and return R.Error with the exception
 * message.
 */
using System;
using System.Web;
using System.Web.Http;
using System.Data;
using AlveLix;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using PanSchemaSimpleExpression;
using PanSchema.DomainObject;
using System.Data.SqlTypes;
using System.Globalization;
using System.Net.Http;
using System.Net.Mail;
using System.Web.UI;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace VelnoNor.Controllers
{
    public partial class NkController : BaseApiController
    {
        /// <summary>
        /// 查询某个比较年份以及前一年的累计预算支付数据 可用于预算执行情况 图形反馈   
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetBudgetTotalByYear(JObject o)
        {
            // Missing keys give null; a null or non-numeric year makes int.Parse below throw, and
            // the catch turns that into R.Error.
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            string category = o.Value<string>("category");
            try
            {
                string optype = category == "1" ? "支付" : "申请";

                // Two parallel lists of the month numbers "1" to "12": monthlydistribution tells
                // GetBudgetInfoByYear which buckets to fill, and llist becomes the chart's x axis.
                List<string> monthlydistribution = new List<string>();
                List<string> llist = new List<string>();
                for (int i = 1; i <= 12; i++)
                {
                    monthlydistribution.Add(i.ToString());
                    llist.Add(i.ToString());
                }
                // For example, year "2024" gives "2023", so the chart compares the requested year
                // with the one before it.
                string lastYear = (int.Parse(year) - 1).ToString();
                List<List<string>> ylist = new List<List<string>>();
                List<string> info = new List<string>();


                // Each call returns twelve amount strings in month order, so ylist[0] lines up
                // with info[0] (the requested year) and ylist[1] with info[1] (the prior year).
                List<string> yearData = GetBudgetInfoByYear(comid, year, monthlydistribution);
                ylist.Add(yearData);
                info.Add(year);

                List<string> lastYearData = GetBudgetInfoByYear(comid, lastYear, monthlydistribution);
                ylist.Add(lastYearData);
                info.Add(lastYear);
                // Response shape: xlist holds the month labels, llist the series names (years),
                // and ylist one twelve-value series per year in the same order.
                Hashtable ht = new Hashtable();
                ht.Add("xlist", llist);
                ht.Add("llist", info);
                ht.Add("ylist", ylist);
                return R.Success(ht);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }
        /// <summary>
        /// Returns one summed paid amount per entry of list, in the same order, using "0" for
        /// months with no ledger rows; it is called once per year by GetBudgetTotalByYear.
        /// </summary>
        public List<string> GetBudgetInfoByYear(string comid, string year, List<string> list)
        {
            // Dialect fragments: on SQL Server isnull/year()/month() are used, and on Oracle nvl
            // with to_char. to_number makes the Oracle month numeric so that the DataTable filter
            // "datemonth=3" below matches.
            string isnull = "isnull";
            string dbyear = "year(inserttime)";
            string dbmonth = "month(inserttime)";
            if (SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                isnull = "nvl";
                dbyear = "to_char(inserttime,'yyyy')";
                dbmonth = "to_number(to_char(inserttime,'mm'))";
            }
            List<string> data = new List<string>();
            // This is the year after the budget year, not the one before. Ledger lines inserted in
            // that following calendar year are put into the month-12 bucket. For budget year 2024,
            // a line inserted in March 2025 counts toward month 12 rather than month 3.
            string lastYear = (int.Parse(year) + 1).ToString();
            // The union covers two kinds of ledger line. Lines with no parent doctype are matched
            // to ad_checkdoc by their own doctype and docid. Lines with a parent are matched by
            // parentdoctype and parentdocid. Because c.documentid is tested in WHERE, lines
            // without a matching ad_checkdoc row drop out. The nullif/isnull pair treats an empty
            // and a null parentdoctype alike as "no parent".
            string sql = @"select datemonth,sum(amount) amount from (
            select l.doctype doctype, amount, case when {dbyear}={dbvalue} then 12 else {dbmonth} end datemonth
            from rate_budgetaccountl l
            left join ad_checkdoc c on l.doctype = c.doctype
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            where i.comcode_xid = {0} and d.valuename = '{1}' and c.documentid = l.docid and {dbisnull}(nullif(l.parentdoctype,''),' ')=' '  and l.opcategory = '支付'
                union all
            select l.parentdoctype doctype, amount,case when {dbyear}={dbvalue} then 12 else {dbmonth} end datemonth
            from rate_budgetaccountl l
            left join ad_checkdoc c on l.parentdoctype = c.doctype
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            where i.comcode_xid ={0} and d.valuename = '{1}' and c.documentid = l.parentdocid and {dbisnull}(nullif(l.parentdoctype,''),' ')!=' '  and l.opcategory = '支付' ) t group by datemonth ";
            // The named placeholders are replaced first, so only {0} (company id) and {1} (annual
            // parameter value, the year) are left for string.Format.
            string sqlStr = string.Format(sql.Replace("{dbisnull}", isnull).Replace("{dbyear}", dbyear).Replace("{dbvalue}", lastYear).Replace("{dbmonth}", dbmonth),
                ToSqlNumber(comid), year);
            DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sqlStr).Tables[0];
            List<string> cc = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                // The DataTable filter picks the summed row for that month; the SQL groups by
                // datemonth, so there is at most one row per month.
                DataRow[] rows = dataTable.Select("datemonth=" + list[i]);
                if (rows.Length != 0)
                {
                    data.Add(rows[0]["amount"].ToString());
                }
                else
                {
                    data.Add("0");
                }

            }

            return data;
        }

        /// <summary>
        /// 根据类型 预算的执行情况调整接口,支出情况调整这个
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetBudgeByYwsx(JObject o)
        {
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            try
            {
                string isnull = "isnull";
                if (SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    isnull = "nvl";
                }
                // Sums paid ('支付') ledger amounts per menu-tree name for one company and year. A
                // child line is charged to the menu entry of its parent doctype, so its amount
                // lands under the parent document's name.
                string sql = @"select name,sum(amount) amount from (
            select m.name,l.amount from rate_budgetaccountl l
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            left join ad_menutree m on m.doctype = l.doctype
            where i.comcode_xid = {0} and d.valuename = '{1}' and {isnull}(nullif(l.parentdoctype,''),' ') = ' ' and l.opcategory = '支付'
                union all
            select m.name,l.amount amount from rate_budgetaccountl l
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            left join ad_menutree m on m.doctype = l.parentdoctype
            where i.comcode_xid = {0} and d.valuename = '{1}' and {isnull}(nullif(l.parentdoctype,''),' ')!= ' '  and l.opcategory = '支付') t group by name";
                // Lines whose doctype has no ad_menutree entry group under a null name, which
                // row["name"].ToString() below turns into an empty string.
                string sqlStr = string.Format(sql.Replace("{isnull}", isnull), ToSqlNumber(comid), ToSqlText(year));
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sqlStr).Tables[0];
                List<string> names = new List<string>();
                List<NameValue> valule = new List<NameValue>();
                string keyValuStr = "{name:'{0}',value{1}}";
                // dataList and legends are filled in the same row order, so the i-th legend names
                // the i-th NameValue.
                foreach (DataRow row in dataTable.Rows)
                {
                    NameValue nameValue = new NameValue(row["name"].ToString(), row["amount"].ToString());
                    valule.Add(nameValue);
                    names.Add(row["name"].ToString());
                }
                Hashtable ht = new Hashtable();
                ht.Add("dataList", valule);
                ht.Add("legends", names);
                return R.Success(ht);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 根据类型 预算某个月支出情况
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetBudgeMonthInfo(JObject o)
        {
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            string month = o.Value<string>("month");
            string category = o.Value<string>("category");
            try
            {
                // Same as GetBudgeByYwsx but limited to one insertion month of inserttime, with
                // the operation category chosen by the caller.
                string isnull = "isnull";
                string dbmonth = "month(l.inserttime)";
                if (SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    isnull = "nvl";
                    dbmonth = "to_char(l.inserttime,'mm')";
                }
                // Only "1" selects paid lines; any other value, including a missing category,
                // selects '申请' lines.
                string optype = category == "1" ? "支付" : "申请";
                string sql = @"select name,sum(amount) amount from (
            select m.name,l.amount from rate_budgetaccountl l
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            left join ad_menutree m on m.doctype = l.doctype
            where i.comcode_xid = {0} and d.valuename = '{1}' and {dbmonth}={2} and {isnull}(nullif(l.parentdoctype,''),' ')=' ' and l.opcategory = '{3}'
                union all
            select m.name,l.amount amount from rate_budgetaccountl l
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            left join ad_menutree m on m.doctype = l.parentdoctype
            where i.comcode_xid = {0} and d.valuename = '{1}' and {dbmonth}={2}  and {isnull}(nullif(l.parentdoctype,''),' ')!=' '  and l.opcategory = '{3}') t group by name";
                // ToSqlNumber(month) throws on a missing or non-numeric month, which the catch
                // returns as R.Error.
                string sqlStr = string.Format(sql.Replace("{dbmonth}", dbmonth).Replace("{isnull}", isnull), ToSqlNumber(comid), ToSqlText(year), ToSqlNumber(month), optype);
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sqlStr).Tables[0];
                List<string> names = new List<string>();
                List<NameValue> valule = new List<NameValue>();
                string keyValuStr = "{name:'{0}',value{1}}";
                foreach (DataRow row in dataTable.Rows)
                {
                    NameValue nameValue = new NameValue(row["name"].ToString(), row["amount"].ToString());
                    valule.Add(nameValue);
                    names.Add(row["name"].ToString());
                }
                Hashtable ht = new Hashtable();
                ht.Add("dataList", valule);
                ht.Add("legends", names);
                return R.Success(ht);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }



        }

        /// <summary>
        /// 根据类型 预算执行每月 执行情况 线形接口
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetBudgeYwsxByMonth(JObject o)
        {
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            string name = o.Value<string>("name");
            string category = o.Value<string>("category");
            try
            {
                List<string> monthlydistribution = new List<string>();
                List<string> llist = new List<string>();
                for (int i = 1; i <= 12; i++)
                {
                    monthlydistribution.Add(i.ToString());
                    llist.Add(i.ToString());
                }
                string lastYear = (int.Parse(year) - 1).ToString();

                List<List<string>> ylist = new List<List<string>>();
                List<string> info = new List<string>();

                string isnull = "isnull";
                string dbmonth = "month(l.inserttime)";
                if (SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    isnull = "nvl";
                    dbmonth = "to_number(to_char(l.inserttime,'mm'))";
                }
                // Monthly paid totals for one named menu entry. In the union the second branch
                // aliases its month as mon, but a union takes its column names from the first
                // select, so the outer query still sees datamonth.
                string sql = @"select name,datamonth,sum(amount) amount from (
            select m.name,l.amount,{dbmonth} datamonth from rate_budgetaccountl l
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            left join ad_menutree m on m.doctype = l.doctype
            where i.comcode_xid = {0} and d.valuename = '{1}'  and {isnull}(nullif(l.parentdoctype,''),' ')=' ' and l.opcategory = '支付'
                union all
            select m.name,l.amount amount,{dbmonth} mon from rate_budgetaccountl l
            left join rate_budgetaccount i on l.budgetid = i.id
            left join d_parameter_line d on i.annual_xid = d.id
            left join ad_menutree m on m.doctype = l.parentdoctype
            where i.comcode_xid = {0} and d.valuename = '{1}'  and {isnull}(nullif(l.parentdoctype,''),' ')!=' '  and l.opcategory = '支付') t where name='{2}' group by name,datamonth";

                // {1} receives year as given, and {2} the escaped name that the outer WHERE
                // compares against the menu name.
                string sqlStr = string.Format(sql.Replace("{isnull}", isnull).Replace("{dbmonth}", dbmonth), ToSqlNumber(comid), year, ToSqlText(name));
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sqlStr).Tables[0];
                List<string> cc = new List<string>();
                // Builds a single twelve-value series, with "0" where no row exists for a month,
                // so ylist holds only the requested year.
                for (int i = 0; i < monthlydistribution.Count; i++)
                {
                    DataRow[] rows = dataTable.Select("datamonth=" + monthlydistribution[i]);
                    if (rows.Length != 0)
                    {
                        cc.Add(rows[0]["amount"].ToString());
                    }
                    else
                    {
                        cc.Add("0");
                    }

                }
                ylist.Add(cc);
                info.Add(year);
                Hashtable ht = new Hashtable();
                ht.Add("xlist", monthlydistribution);
                ht.Add("llist", info);
                ht.Add("ylist", ylist);
                return R.Success(ht);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }

        }

        /// <summary>
        /// 查询是否配置了总控管理，以确定是否可以打印
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetOveralPrint(JObject param)
        {
            try
            {
                // A missing comname or comid key makes ToString throw; the catch turns this into
                // R.Error.
                var comname = param["comname"].ToString();
                var comid = param["comid"].ToString();
                var falg = false;
                string sql = @"select a.IsCreatePrint,a.IsNotCreatePrint,b.CHILDCANUSE,o.name from AD_OverallControl a
                left join AD_OverallControlOrg b on b.SHEETPOINTER_XID = a.id
left join D_ORGANIZATION o on o.id = b.ORGCODE_XID
where 1 = 1 and o.name = '" + ToSqlText(comname) + "' and o.id = " + ToSqlNumber(comid);
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<HybridDictionary> tmpList = new List<HybridDictionary>();
                // The result is true only when the join yields exactly one control row for this
                // organisation and its IsNotCreatePrint is "Y". No rows or several rows both give
                // false.
                if (dataTable.Rows.Count == 1)
                {
                    foreach (DataRow item in dataTable.Rows)
                    {
                        if (item["IsNotCreatePrint"].ToString().Equals("Y")) falg = true;
                    }
                }
                return R.Success(falg);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 查询出行人员的干部级别是否高于基层
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetCCSQTravelerCadreRank(JObject param)
        {
            try
            {
                var falg = false;
                // travelerids is a comma-separated id list; each id is normalised by ToSqlNumber,
                // so an empty or non-numeric entry throws and R.Error is returned. For example,
                // "12, 7" becomes "12,7".
                var ids = string.Join(",", Array.ConvertAll(param["travelerids"].ToString().Split(','), ToSqlNumber));
                string sql = @"select * from d_user a
left join D_Parameter_Line b on b.id=a.CadreRank_xid 
where a.id in (" + ids + ")";
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Any traveler whose rank value is not exactly "基层" sets the flag, including
                    // travelers with no rank (DBNull gives an empty string).
                    if (dataTable.Rows[i]["valuename"].ToString() != "基层")
                    {
                        falg = true;
                    }
                }
                return R.Success(falg);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 查询单据类型和扩展单据类型
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetDoctypeAndExtByID(JObject param)
        {
            try
            {
                // A missing id key throws before the blank check; both cases end in R.Error
                // through the catch.
                var id = param["id"].ToString();
                if (string.IsNullOrWhiteSpace(id))
                {
                    throw new Exception("单据类型Id获取失败！");
                }
                string sql = @"select t.DOCTYPE,d.APPLYORGIDFIELD from AD_MENUTREE t
                                left join ZS_EXT_DOC_FCONTRAST d on t.DOCTYPE = d.DOCTYPE
                                where t.id = " + ToSqlNumber(id);
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                if (dataTable.Rows.Count < 1)
                {
                    throw new Exception("没有找到ID为【" + id + "】的单据类型相关数据！");
                }
                Hashtable hashtable = new Hashtable();
                hashtable.Add("DOCTYPE", dataTable.Rows[0]["DOCTYPE"]);
                // If the extension table has several rows for the doctype, only the first row's
                // field is used.
                var APPLYORGIDFIELD = dataTable.Rows[0]["APPLYORGIDFIELD"];
                // When the extension table has no row or a blank field, the apply-org field name
                // falls back to OrgCode_xid.
                if (DBNull.Value.Equals(APPLYORGIDFIELD) || string.IsNullOrWhiteSpace(dataTable.Rows[0]["APPLYORGIDFIELD"].ToString()))
                {
                    APPLYORGIDFIELD = "OrgCode_xid";
                }
                hashtable.Add("APPLYORGIDFIELD", APPLYORGIDFIELD);
                return R.Success(hashtable);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }


        /// <summary>
        /// 审核后再打印的判断
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R CheckPrint(JObject param)
        {
            string sql = @"select  IsCheckPrint from  AD_OverallControl ";
            // Takes the IsCheckPrint value from the first row returned; only the exact string "Y"
            // gives true.
            var result = DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
            return R.Success(result.Equals("Y"));
        }

        /// <summary>
        /// 打印前判断是否超次进行打印
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R CheckPrintTime(JObject param)
        {
            string doctype = param["DocType"].ToString();//单据类型
            // This action has no try/catch, so parse or query failures propagate instead of being
            // returned as R.Error.
            decimal docId = decimal.Parse(param["docid"].ToString());//单据记录ID

            string sql = string.Format(@"select count(0) from  D_PRINTRECORD where doctype ='{0}' and DocumentID = {1}", ToSqlText(doctype), docId);
            // Convert.ToBoolean of the count gives false for 0 and true for any positive count, so
            // the result means "printed at least once for this doctype and document".
            bool isEffective = Convert.ToBoolean(DBFunction.ExecuteScalar(CommandType.Text, sql));
            return R.Success(isEffective);
        }

        /// <summary>
        /// 打印按钮触发一次加1
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R InsertPrintTime(JObject param)
        {
            decimal docid = decimal.Parse(param["docid"].ToString());//主键ID
            // The table name is spliced into several statements below, so it is upper-cased and
            // must be an identifier with an optional single schema prefix. "DBO.ZS_BILL" passes;
            // "BILL;X" or a name with spaces throws.
            string doctablename = param["doctablename"].ToString().ToUpper();//从前台获取被打印单据所在的表名
            if (!Regex.IsMatch(doctablename, @"^[A-Z_][A-Z0-9_]*(\.[A-Z_][A-Z0-9_]*)?$"))
            {
                throw new Exception("单据表名【" + doctablename + "】不合法！");
            }
            string doctype = param["doctype"].ToString();//单据类型
            string name = RunServerFunctionObject.CurrentUserName;
            string code = RunServerFunctionObject.CurrentUserCode;

            bool flag = false;

            //获取打印操作人的相关信息（操作人、单位和部门）
            string userInfoSql = @"select u.NAME,u.ORGNAME_XID , o.NAME ORGNAME,u.COMPANY_XID, c.NAME COMPANYNAME
                                from D_USER u
                                         join D_ORGANIZATION o on u.ORGNAME_XID = o.ID
                                         join D_ORGANIZATION c on u.COMPANY_XID = c.ID
                                where u.CODE='" + ToSqlText(code) + "'";
            // These are inner joins, so a user whose department or company row is missing returns
            // no rows and the print is refused.
            DataTable userTable = DBFunction.DataSetCreate(CommandType.Text, userInfoSql).Tables[0];
            if (userTable.Rows.Count == 0)
            {
                throw new Exception("当前用户【" + name + "】的部门、单位信息不存在，请核实！");
            }

            //获取单据编号
            string billDocSql = @"select * from " + doctablename + " where id=" + docid.ToString();
            // The document table must have a Billcode column; the first row's value is copied into
            // the print record.
            DataTable billDocTable = DBFunction.DataSetCreate(CommandType.Text, billDocSql).Tables[0];
            if (billDocTable.Rows.Count == 0)
            {
                throw new Exception($"未查询到ID为【{docid}】的【{doctype}】单据信息！");
            }

            //获取单据已被打印的总次数
            string totalNumSql = string.Format(@"select count(0) count from D_PRINTRECORD where DocTableName ='{0}' and DocumentID = {1}", doctablename, docid);
            // Counts earlier prints by table name and document id, not by doctype as
            // CheckPrintTime does.
            string totalNum = DBFunction.ExecuteScalar(CommandType.Text, totalNumSql).ToString();
            // With 2 earlier records the new print is number 3 and its label reads "第3次打印".
            int CurrentTimes = Convert.ToInt32(totalNum) + 1;
            D_PRINTRECORD printrecord = new D_PRINTRECORD();
            printrecord.Billcode = billDocTable.Rows[0]["Billcode"].ToString();
            printrecord.ComNameID = userTable.Rows[0]["COMPANY_XID"].ToString();
            printrecord.ComName = userTable.Rows[0]["COMPANYNAME"].ToString();
            printrecord.CurrentTimes = "第" + CurrentTimes.ToString() + "次打印";
            printrecord.DocTableName = doctablename;
            printrecord.DocType = doctype;
            printrecord.DocumentID = docid.ToString();
            printrecord.OrgNameID = userTable.Rows[0]["ORGNAME_XID"].ToString();
            printrecord.OrgName = userTable.Rows[0]["ORGNAME"].ToString();
            printrecord.PrintDate = DateTime.Now;
            printrecord.UserName = name;
            printrecord.UserNameID = RunServerFunctionObject.CurrentUserID.ToString();
            DBFunction.Insert(printrecord);
            //修改打印总次数
            string total_sql = "update D_PRINTRECORD set TotalNum =" + CurrentTimes.ToString() + " where DocTableName ='" + doctablename + "' and DocumentID = " + docid.ToString();
            // Runs after the insert, so every record of this document, including the new one,
            // carries the same latest TotalNum.
            DBFunction.ExecuteNonQuery(CommandType.Text, total_sql);

            //修改打印状态
            string sql = @"Select name from syscolumns Where ID=OBJECT_ID('" + doctablename + "')";
            // Lists the document table's columns from syscolumns on SQL Server or USER_TAB_COLUMNS
            // on Oracle; the ISPRINTUP flag is set only if that column exists.
            if (DBFunction.getDbDialet() == PanDataBaseType.ORACLE)
            {
                sql = @"select COLUMN_NAME name from USER_TAB_COLUMNS where TABLE_NAME='" + doctablename + "'";
            }
            DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // The match is exact and case-sensitive on "ISPRINTUP".
                if (dataTable.Rows[i]["name"].ToString() == "ISPRINTUP")
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                string updateSql = "update " + doctablename + " set ISPRINTUP='Y' where id=" + docid.ToString();
                DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
            }
            return R.Success(true);
        }

        /// <summary>
        /// 根据工作流编码表ID删除主表信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R DeleteCPConfigByWorkflowcodeXid(JObject param)
        {
            try
            {
                decimal workflowcode_xid = Convert.ToDecimal(param["workflowcode_xid"].ToString());
                int resultNum = 0;
                // Ids of zero or below skip the delete and return 0; otherwise the number of
                // deleted CP_Config rows is returned.
                if (workflowcode_xid > 0)
                {
                    resultNum = DBFunction.ExecuteNonQuery(CommandType.Text, string.Format("delete CP_Config where WORKFLOWCODE_XID={0}", workflowcode_xid));
                }
                return R.Success(resultNum);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// 根据输入内容匹配知识库文章的关键字
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R CheckMessage(JObject param)
        {
            // Matches the input against every knowledge-base article's keyword list and returns
            // the id and Title of each article with at least one keyword contained in the input.
            String input = param["input"].ToString();
            String sql = @"select id,keyword,Title from ZS_InstRepo_Article";
            DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            string s;
            bool flag = false;
            List<Hashtable> list = new List<Hashtable>();
            for (int i=0;i<dt.Rows.Count;i++) {
                s = dt.Rows[i]["keyword"].ToString();
                Hashtable hashtable = new Hashtable();
                // Articles with no keywords are skipped.
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }
                else
                {
                    // Full-width commas become ASCII commas and trailing commas are dropped. For
                    // example, "报销，发票," becomes "报销,发票" and splits into two keywords. Spaces
                    // around keywords are kept.
                    String keys=s.Replace("，",",").TrimEnd(',');
                    string[] numsStr = keys.Split(',');
                    foreach (string strNum in numsStr)
                    {
                        // The first matching keyword adds the article once and stops its loop. An
                        // empty entry left between two commas matches any input, because
                        // Contains("") is true.
                        flag = input.Contains(strNum);
                        if (flag)
                        {
                            hashtable.Add("id", dt.Rows[i]["id"].ToString());
                            hashtable.Add("name", dt.Rows[i]["Title"].ToString());
                            list.Add(hashtable);
                            break;
                        }
                    }
                }
            }
            // The matches are returned under the key "data", in article row order.
            return R.Success().Put("data",list);
        }

        /// <summary>
        /// Parses with the invariant culture and formats the value back, so " 3.50 " becomes "3.50"
        /// and "1,000" becomes "1000". Non-numeric text throws FormatException and null throws
        /// ArgumentNullException.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            return decimal.Parse(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal: "O'Neil" becomes
        /// "O''Neil". Null stays null, which string.Format and concatenation render as empty.
        /// </summary>
        private static string ToSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
