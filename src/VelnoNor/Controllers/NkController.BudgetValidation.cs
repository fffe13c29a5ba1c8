/*
 * Serves mobile chart data on document expenses and validates documents against budget accounts
 * and budget-change sheets. The two chart endpoints build one aggregate subquery per expense
 * document type, combine them with union all, and return x, legend and y lists. BudgetValidTrue
 * picks the budget configuration row for a document type, then by the configuration's category
 * code finds the rows that carry the amount fields and the budget account ID. The row-level
 * overload then compares each amount with the account's frozen or used remainder and throws with a
 * message when it is exceeded. The endpoints turn exceptions into a "success" of "N" with a
 * message, while BudgetValidCommon hands validation to a server-side executive function.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Web;
using System.Web.Http;
using BaseHelper;
using SelvaNo;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Newtonsoft.Json.Linq;
using PanSchema.DomainObject;
using AlveLix;
using AlveLix.LogHelper;
using PanSchemaSimpleExpression;
using SelvaNo.Base;
using Newtonsoft.Json;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// 移动端接口
    /// </summary>
    public partial class NkController : BaseApiController
    {
        /// <summary>
        /// 每月的支出情况
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetExpensesMonth([FromBody]JObject o)
        {
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            try
            {
                // Each comma-separated year is parsed as an integer and rewritten, so "0012,13"
                // becomes "12,13" and only plain numbers reach the IN list. A non-numeric entry
                // throws a FormatException, which the catch returns as R.Error.
                year = string.Join(",", year.Split(',').Select(y => int.Parse(y).ToString()).ToArray());
                // Each row of the returned table supplies a doctype column, and the loop builds
                // one subquery per document type.
                DataTable doc = GetExpenseDoc("");
                List<string> strs = new List<string>();
                foreach (DataRow row in doc.Rows)
                {
                    // The main table of each document type's sheet is looked up by its card name
                    // and joined on its ID to the workflow check document.
                    PanReceiptType docType = PanRoleStructure.GetDocType(row["doctype"].ToString());
                    string tablename = docType.Sheet.GetMainPartSheet().Card.Name;
                    // PayAmount is summed per year and month and divided by 10000, so the chart
                    // shows amounts in units of ten thousand. Only documents whose next node is of
                    // type End are included.
                    string sql =
                    " select year(d.DOCCREATETIME) year,month(d.DOCCREATETIME) month,convert(decimal(18,2),sum(m.PayAmount)/10000) amount from  " +
                        tablename
                        +
                        " l left join  AD_CHECKDOC d on l.ID = d.DOCUMENTID " +
                        " left join ZS_EXT_DOCDATA m on m.CheckDocID=d.ID " +
                        " left join ad_menutree t on t.doctype=d.doctype" +
                        " left join AD_NODE n on n.ID = d.NEXTNODE_XID" +
                        " where d.DOCTYPE = '" +
                        row["doctype"] +
                        "' and n.nodetype = 'End' and year(d.DOCCREATETIME) in (" +
                        year +
                        ") group by month(d.DOCCREATETIME),year(d.DOCCREATETIME) ";
                    // The Oracle form extracts the year and month with to_char/to_number and casts
                    // to NUMBER(10,2) in place of decimal(18,2).
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        sql = " select to_number(to_char(d.DOCCREATETIME,'yyyy')) year,to_number(to_char(d.DOCCREATETIME,'mm')) month,CAST(sum(m.PayAmount)/10000 AS NUMBER (10, 2)) amount from  " +
                        tablename
                        + " l left join  AD_CHECKDOC d on l.ID = d.DOCUMENTID " +
                        " left join ZS_EXT_DOCDATA m on m.CheckDocID=d.ID" +
                        " left join ad_menutree t on t.doctype=d.doctype" +
                        " left join AD_NODE n on n.ID = d.NEXTNODE_XID" +
                        " where d.DOCTYPE = '" +
                            row["doctype"] +
                            "' and n.nodetype = 'End' and to_number(to_char(d.DOCCREATETIME,'yyyy')) in (" +
                            year +
                            ") group by to_number(to_char(d.DOCCREATETIME,'mm')),to_number(to_char(d.DOCCREATETIME,'yyyy')) ";
                    }
                    strs.Add(sql);
                }
                // The outer query groups again by year and month, so the same month from different
                // document types is added into one amount. With no document types the union is
                // empty, the statement fails, and the catch returns R.Error.
                doc =
                    RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select t.year,t.month,sum(t.amount) amount from (" + string.Join(" union all ", strs.ToArray()) + ")t group by t.year,t.month").Tables
                        [0];
                // Years are sorted as strings, so "9,10" gives the order "10","9".
                string[] years = year.Split(',');
                List<string> rows = new List<string>();
                rows.AddRange(years.ToList());
                rows.Sort();
                List<string> cells = null;
                List<List<string>> data = new List<List<string>>();
                List<string> months = new List<string>();
                List<string> ys = new List<string>();
               
                foreach (string row in rows)
                {
                    cells = new List<string>();
                    ys.Add(row);
                    // Every year gets exactly 12 cells, and a month with no row in the result is
                    // filled with "0".
                    for (int i = 1; i <= 12; i++)
                    {
                        // The DataTable filter compares month and year as numbers against the
                        // grouped result.
                        DataRow[] cs = doc.Select("month=" + i + " and year=" + row);
                        // The month labels "1" to "12" are added only on the first year's pass, so
                        // xlist always holds 12 entries.
                        if (!months.Contains(i.ToString())) months.Add(i.ToString());
                        if (cs.Length > 0)
                            cells.Add(cs[0]["amount"].ToString());
                        else
                        {
                            cells.Add("0");
                        }
                    }
                    data.Add(cells);
                }
                
                
                // xlist holds the month labels, llist the years, and ylist one list of 12 amounts
                // per year, in the same order as llist.
                Hashtable r = new Hashtable();
                r.Add("xlist", months);
                r.Add("llist", ys);
                r.Add("ylist", data);
                return R.Success(r);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }

        }

        /// <summary>
        /// 单位的支出情况
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R GetDocExpensesMonth([FromBody]JObject o)
        {
            // This endpoint has no try/catch, so a bad month or year fails int.Parse and the
            // exception goes to the framework.
            string comid = o.Value<string>("comid");
            string year = o.Value<string>("year");
            string month = o.Value<string>("month");
            DataTable doc = GetExpenseDoc("");
            List<string> strs = new List<string>();
            foreach (DataRow row in doc.Rows)
            {
                PanReceiptType docType = PanRoleStructure.GetDocType(row["doctype"].ToString());
                string tablename = docType.Sheet.GetMainPartSheet().Card.Name;
                // The subquery groups by the menu name of the document type instead of by month,
                // filtered to one month and year.
                string sql =
                    " select  t.name,convert(decimal(18,2),sum(m.PayAmount)/10000) amount from  " +
                    tablename
                    +
                    " l left join  AD_CHECKDOC d on l.ID = d.DOCUMENTID" +
                    " left join ZS_EXT_DOCDATA m on m.CheckDocID=d.ID" +
                    " left join ad_menutree t on t.doctype=d.doctype" +
                    " left join AD_NODE n on n.ID = d.NEXTNODE_XID" +
                    " where d.DOCTYPE = '" +
                    row["doctype"] +
                    "' and n.nodetype = 'End' and month(d.DOCCREATETIME)=" + int.Parse(month) + " and " +
                    " year(d.DOCCREATETIME)  =" + int.Parse(year) + " group by t.name ";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    
                    sql = " select t.name,CAST(sum(m.PayAmount)/10000 AS NUMBER (10, 2)) amount from  " +
                                tablename
                                + " l left join  AD_CHECKDOC d on l.ID = d.DOCUMENTID" +
                                " left join ZS_EXT_DOCDATA m on m.CheckDocID=d.ID" +
                                " left join ad_menutree t on t.doctype=d.doctype" +
                                " left join AD_NODE n on n.ID = d.NEXTNODE_XID" +
                                " where d.DOCTYPE = '" +
                                row["doctype"] +
                                "' and n.nodetype = 'End' and to_number(to_char(d.DOCCREATETIME,'mm'))=" + int.Parse(month) + " and to_number(to_char(d.DOCCREATETIME,'yyyy')) =" + int.Parse(year) + " group by t.name ";
                }

                strs.Add(sql);
            }
            // No outer regrouping is done here, so one menu name coming from two document types
            // would appear as two separate bars.
            doc =
                RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Join(" union all ", strs.ToArray())).Tables
                    [0];
            List<string> names = null;
            List<List<string>> data = new List<List<string>>();
            List<string> cells = new List<string>();
            List<string> months = new List<string>();
            names = new List<string>();
            // There is one legend entry and so one series, and ylist holds that single list of
            // cells.
            months.Add("支出金额");
            for (int i = 0; i < doc.Rows.Count; i++)
            {
                // "申请" and "报销" are removed from the menu names to shorten the chart labels.
                names.Add(doc.Rows[i]["name"].ToString().Replace("申请", "").Replace("报销", ""));
                cells.Add(doc.Rows[i]["amount"].ToString());
            }
            data.Add(cells);
            Hashtable r = new Hashtable();
            r.Add("xlist", names);
            r.Add("llist", months);
            r.Add("ylist", data);
            return R.Success(r);
        }

        /// <summary>
        /// 预算验证
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R BudgetValid([FromBody]JObject o)
        {
            string doctype = o.Value<string>("doctype");//单据类型
            string docid = o.Value<string>("docid");//表单ID
            // Type "0" checks the apply amount against FrozenRemain. Any other value, including a
            // missing type, checks the pay amount against IsUsedRemain.
            string type = o.Value<string>("type");// 0 申请金额验证
            Hashtable r = new Hashtable();
            try
            {
                // Validation failures come back as exceptions, and the catch turns their messages
                // into the response.
                if (BudgetValidTrue(doctype, docid, type))
                {
                    r.Add("success", "Y");
                }
                else
                {
                    r.Add("success", "N");
                    r.Add("Message", "验证失败！");
                }
            }
            catch (Exception ex)
            {
                r.Add("success", "N");
                r.Add("Message", ex.Message);
            }

            // The call always returns R.Success, so the result is carried only in the payload's
            // "success" field.
            return R.Success(r);
        }

        /// <summary>
        /// 预算验证
        /// </summary>
        /// <param name="doctype"></param>
        /// <param name="mdocid"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool BudgetValidTrue(string doctype, string mdocid, string type)
        {
            // A non-numeric document ID throws here, and BudgetValid reports that exception's
            // message.
            decimal docid = decimal.Parse(mdocid);
            PanReceiptType docType = RunServerFunctionObject.CardFunction.GetReceiptTypeByDocType(doctype);
            string table = docType.Sheet.GetMainPartSheet().Card.Name;
            // 获取单据信息
            DataTable doc = RunServerFunctionObject.DBFunction.GetCardData(table, docid);
            // 获取预算配置信息
            string sql = @" select a.name,a.doctype,g.*,l.valuecode from c_budgetconfig g left join ad_menutree a on g.code_xid=a.id left join d_parameter_line l on g.category_xid = l.id  where doctype = '" +
                         (doctype ?? string.Empty).Replace("'", "''") + "'";
            // GetDataTableBySql returns null for an empty result, so this null check is also the
            // check for a document type with no configuration rows.
            DataTable bgc = GetDataTableBySql(sql);
            if (bgc == null) //如果没有查询到预算配置信息，则提示“该单据未启用预估算”
            {
                throw new Exception(doctype + "：未查询到预算配置信息！");
            }
            //去配置文件的 IsCtlBudgetPIM 是否控制预算字段
            DataRow cof = null;
            // A row with a condition is chosen, and the loop stops, only when its condition is
            // true for the document. A row without a condition is taken but the scan goes on, so a
            // later matching conditional row, or a later unconditional row, replaces it. For
            // example, with rows [plain A, conditional B false, plain C], row C is used.
            foreach (DataRow row in bgc.Rows)
            {
                if (!string.IsNullOrEmpty(row["DocConditionPSM"].ToString()))
                {
                    bool issuc = RunServerFunctionObject.DBFunction.DealBoolExpression(doc, row["DocConditionPSM"].ToString(),
                        row["DocConditionParam"].ToString());
                    if (issuc)
                    {
                        cof = row;
                        break;
                    }
                }
                else {
                    cof = row;
                }
            }

            // When IsCtlBudgetPIM is filled in and the IsCtlBudgetPSM expression is true for the
            // document, the budget is treated as uncontrolled and validation passes with no amount
            // check.
            if (cof != null && !string.IsNullOrEmpty(cof["IsCtlBudgetPIM"].ToString()))
            {
                object perJectData = cof["IsCtlBudgetParam"].ToString();
                bool result = RunServerFunctionObject.DBFunction.DealBoolExpression(doc, cof["IsCtlBudgetPSM"].ToString(), perJectData);
                if (result)
                {
                    return true;
                }
            }
            
            //申请验证和执行验证调用服务一样，只是参数不一样 ， 传过来的类型来判断是申请验证还是执行验证，申请验证和支付验证的不同点在于，申请验证是验证余额，执行验证验证的是可用余额
            // 如果为null 提示没有查询到预算配置信息
            if (cof == null)
            {
                throw new Exception(doctype + "：未查询到预算配置信息！");
            }

            // The budget category code from the parameter line decides how the amounts and the
            // budget ID are located below. Any code not listed falls to the default branch.
            string budgetTypeCode = cof["valuecode"].ToString();
            // 获取预算账信息

            DataRow row0 = null;
            DataRow row1 = null;
            DataTable doc1 = null;
            DataTable bzj = null;
            DataRow doc2 = null;

            bool isSucc = true; // 预算是否成功 默认成功
            string applyField = "";
            string payField = "";
            string detailTable = "";
            string relationField = "";
            string relationTableName = "";
            string datafield3 = "";
            string datafield4 = "";
            string rdoctype = "";

            // Each branch ends by returning or throwing. In all of them the row passed on must
            // contain columns named by applyField and payField, because the row-level overload
            // reads the amount by field name.
            switch (budgetTypeCode)
            {
                // In related deduction, the apply amount and the budget come from the related
                // document named by RelationField, and the pay amount comes from this document.
                case "GLKJ": //支付关联扣减  货款的金额是扣减的
                    rdoctype = cof["RelationDocType"].ToString();
                    PanReceiptType relationDocType = RunServerFunctionObject.CardFunction.GetReceiptTypeByDocType(rdoctype);
                    if (relationDocType == null)
                    {
                        throw new Exception("关联扣减：未查询到关联单据信息");
                    }
                    relationTableName = relationDocType.Sheet.GetMainPartSheet().Card.Name;
                    // 关联字段
                    relationField = cof["RelationField"].ToString();
                    applyField = cof["ApplyField"].ToString(); //申请字段名称
                    payField = cof["PayField"].ToString();
                    sql = " select  r.id,r." + applyField + ",m." + payField + ",r.budget_xid,r.budgetorgid from " +
                          table + " m left join " + relationTableName + " r on  m." + relationField + " =r.id where m.id=" + docid.ToString();
                    bgc = GetDataTableBySql(sql);
                    // An empty result, or the null that GetDataTableBySql returns for no rows,
                    // means the related document could not be joined.
                    if (bgc == null || bgc.Rows.Count < 1)
                    {
                        throw new Exception("未查询到关联单据信息！");
                    }
                    row0 = bgc.Rows[0];
                    return BudgetValidTrue(row0, row0["budget_xid"].ToString(), type, applyField, payField);
                // In detail control, each detail line carries its own budget_xid and amounts, and
                // every line must pass. The first line that exceeds its budget throws.
                case "MXKJ": // 支出申请类 明细控制
                    detailTable = cof["DocDetailTable"].ToString();
                    applyField = cof["ApplyField"].ToString();
                    payField = cof["PayField"].ToString();
                    sql = @"select d.id,d." + applyField + ",d." + payField + ",d.budget_xid,d.budgetorgid from " +
                          table + " m left join " + detailTable + " d " +
                          " on m.id=d.sheetpointer_xid  where m.id=" + docid.ToString();
                    bgc = GetDataTableBySql(sql);
                    datafield3 = doctype;
                    datafield4 = docid.ToString();
                    if (bgc== null || bgc.Rows.Count < 1)
                    {
                        throw new Exception("未查询到明细单据信息！");
                    }
                    foreach (DataRow row in bgc.Rows)
                    {
                        isSucc = isSucc && BudgetValidTrue(row, row["budget_xid"].ToString(), type, applyField, payField);
                    }
                    return isSucc;
                // In benchmark fee, the document's DocType_xid leads to a Rate_FundDocType record,
                // whose doctype gives the related table. Detail lines are joined to that table by
                // billcode, and the budget comes from the related record while the amounts come
                // from the detail line.
                case "JZFK": // 基准费用类
                    detailTable = cof["DocDetailTable"].ToString();
                    payField = cof["PayField"].ToString();
                    applyField = cof["ApplyField"].ToString();
                    //利用单据类型查找业务检查单据ID
                    row0 = GetSingeCardData(table, docid.ToString());
                    // Rows[0] throws when the fund document type record is missing, and that
                    // exception surfaces as the validation message.
                    doc2 = RunServerFunctionObject.DBFunction.GetCardData("Rate_FundDocType", decimal.Parse(row0["DocType_xid"].ToString())).Rows[0];

                    rdoctype = doc2["doctype"].ToString();
                    PanReceiptType relationDocType2 = RunServerFunctionObject.CardFunction.GetReceiptTypeByDocType(rdoctype);

                    relationTableName = relationDocType2.Sheet.GetMainPartSheet().Card.Name;

                    datafield3 = doctype;
                    datafield4 = docid.ToString();

                    sql = @"select  p.id,d." + payField + ",d." + applyField + ",p.budget_xid,p.budgetorgid from " +
                          table + " m left join " + detailTable + " d " +
                          " on m.id=d.sheetpointer_xid " +
                          " left join " + relationTableName + " p " +
                          " on p.billcode=d.billcode " +
                          "  where m.id=" + docid.ToString();
                    bzj = GetDataTableBySql(sql);

                    if (bzj == null || bzj.Rows.Count < 1)
                    {
                        throw new Exception("未查询到关联单据信息！");
                    }

                    foreach (DataRow row4 in bzj.Rows)
                    {
                        isSucc = isSucc && BudgetValidTrue(row4, row4["budget_xid"].ToString(), type, applyField, payField);

                    }
                    return isSucc;
                // In this contract branch, the document's contract account leads to the contract
                // approval, and ContractSource selects the table holding the application that
                // carries the budget. The amounts come from this document's own row.
                case "QTCLHT": //其他材料采购合同类
                    payField = cof["PayField"].ToString();
                    applyField = cof["ApplyField"].ToString();

                    row0 = RunServerFunctionObject.DBFunction.GetCardData(table, docid).Rows[0];
                    if (row0 == null)
                    {
                        throw new Exception("单据信息查询出错");
                    }
                    bzj = RunServerFunctionObject.DBFunction.GetCardData("C_ContractAccount", decimal.Parse(row0["ContractCode_xID"].ToString()));
                    doc2 = RunServerFunctionObject.DBFunction.GetCardData("C_ContractApproval", decimal.Parse(bzj.Rows[0]["billcode_xid"].ToString())).Rows[0];
                    string applySql = "";
                    // Only these three sources are handled, so any other ContractSource leaves
                    // applySql empty for the query below.
                    switch (doc2["ContractSource"].ToString())
                    {
                        case "其他支出":
                            applySql = "select a.* from RATE_OTHERAPPLY a where a.billcode = '" + doc2["ApplyCode"].ToString().Replace("'", "''") + "'";
                            break;
                        case "自行采购":
                            applySql = "select o.* from Rate_ComSelfApply a left join RATE_OTHERAPPLY o on o.ID=a.APPLYCODE_XID where a.billcode = '" + doc2["ApplyCode"].ToString().Replace("'", "''") + "'";
                            break;
                        case "委托招标":
                            applySql = " select  o.* from Rate_ComBiddingApply a left join RATE_OTHERAPPLY o on o.ID=a.APPLYCODE_XID where a.billcode ='" + doc2["ApplyCode"].ToString().Replace("'", "''") + "'";
                            break;
                    }
                    doc1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, applySql).Tables[0];
                    // When no application is found the method throws, because there is no budget
                    // ID to validate against.
                    if (doc1.Rows.Count == 0)
                    {
                        throw new Exception("未查询到其他支出申请信息！");
                    }
                    return BudgetValidTrue(row0, doc1.Rows[0]["budget_xid"].ToString(), type, applyField, payField);
                // In this branch the contract source is read through the parameter line's
                // ValueCode: "001" validates the purchase-apply detail lines tied to this
                // settlement, and "003" validates the settlement's own amounts against the
                // approval's budget. Any other code leaves bgc null and throws below.
                case "QTHTLY":
                    payField = cof["PayField"].ToString();
                    applyField = cof["ApplyField"].ToString();
                    row0 = RunServerFunctionObject.DBFunction.GetCardData(table, docid).Rows[0];
                    if (row0 == null)
                    {
                        throw new Exception("单据信息查询出错");
                    }
                    bzj = RunServerFunctionObject.DBFunction.GetCardData("C_ContractAccount", decimal.Parse(row0["ContractCode_xID"].ToString()));
                    doc2 = RunServerFunctionObject.DBFunction.GetCardData("C_ContractApproval", decimal.Parse(bzj.Rows[0]["billcode_xid"].ToString())).Rows[0];
                    D_PARAMETER_LINE contractSource = (D_PARAMETER_LINE)RunServerFunctionObject.DBFunction.Select("D_Parameter_Line", decimal.Parse(doc2["ContractSource_xID"].ToString()));
                    bgc = null;
                    switch (contractSource.ValueCode)
                    {
                        case "001":
                            detailTable = cof["DocDetailTable"].ToString();
                            applyField = "ApplyAmount";
                            payField = "ApplyAmount";
                            // ApplyAmount is selected twice because both field names are set to
                            // ApplyAmount, so apply and pay checks read the same column.
                            sql = " select d.id,d.ApplyAmount,d.ApplyAmount,d.budget_xid,d.budgetorgid from  Pur_BuyApply m left join Pur_BuyApplyL d " +
                                  " on m.id=d.sheetpointer_xid left join C_ContractApproval ht on m.id=ht.applyid" +
                                  " left join C_ContractSettleApply ly on ly.CONTRACTCODE_XID=ht.id where ly.id=" + docid.ToString();
                            bgc = GetDataTableBySql(sql);
                            break;
                        case "003":
                            datafield3 = doctype;
                            datafield4 = docid.ToString();
                            sql = "select  m.id,m.applicationamount,m.paymentamount,l.budget_xid,l.budgetorgid from C_CONTRACTSETTLEAPPLY m" +
                                  " left join c_contractaccount t on t.id = m.contractcode_xid" +
                                  " left join c_contractapproval l on t.billcode_xid = l.id  where m.id = " + docid.ToString();
                            bgc = GetDataTableBySql(sql);
                            applyField = "applicationamount";
                            payField = "paymentamount";
                            break;
                    }
                    // The empty-id test catches a left-joined result row whose columns are all
                    // null.
                    if (bgc == null || bgc.Rows.Count < 1 || bgc.Rows[0]["id"].ToString() == "")
                    {
                        throw new Exception("未查询到明细单据信息！");
                    }
                    foreach (DataRow detailRow in bgc.Rows)
                    {
                        isSucc = isSucc && BudgetValidTrue(detailRow, detailRow["budget_xid"].ToString(), type, applyField, payField);
                    }
                    return isSucc;
                // When IsSJSQ is "Y", the budget and its organization come from the linked
                // Fund_ExpendApply. The organization narrows the department-breakdown lookup in
                // the row-level check. Otherwise the document's own budget_xid is used with no
                // organization.
                case "QTZC": // 其他支出类
                    row0 = RunServerFunctionObject.DBFunction.GetCardData(table, docid).Rows[0];
                    if (row0["IsSJSQ"].ToString() == "Y")
                    {
                        applyField = "ApplyAmount";
                        payField = "PaymentAmount";
                        DataRow appDoc = RunServerFunctionObject.DBFunction.GetCardData("Fund_ExpendApply", decimal.Parse(row0["ApplyCode_xID"].ToString())).Rows[0];
                        row1 = GetSingeCardData("Rate_BudgetAccount", appDoc["budget_xid"].ToString());

                        return BudgetValidTrue(row0, appDoc["budget_xid"].ToString(), type, applyField, payField, appDoc["ORGCODE_XID"].ToString());
                    }
                    else
                    {
                        applyField = "ApplyAmount";
                        payField = "PaymentAmount";
                        return BudgetValidTrue(row0, row0["budget_xid"].ToString(), type, applyField, payField);
                    }
                // The default branch reads both amounts and the budget ID from the document's own
                // row, using the configured field names.
                default:
                    applyField = cof["ApplyField"].ToString();
                    payField = cof["PayField"].ToString();
                    row0 = GetSingeCardData(table, docid.ToString());
                    return BudgetValidTrue(row0, row0["budget_xid"].ToString(), type, applyField, payField);
            }
        }

        /// <summary>
        /// 预算验证
        /// </summary>
        /// <param name="docrow"></param>
        /// <param name="budgetid"></param>
        /// <param name="type"></param>
        /// <param name="applyField"></param>
        /// <param name="payField"></param>
        /// <param name="budgetOrgId"></param>
        /// <returns></returns>
        private bool BudgetValidTrue(DataRow docrow, string budgetid, string type, string applyField, string payField, string budgetOrgId = "")
        {
            // This overload does the actual comparison, returns true when it passes and throws
            // otherwise. An empty budget ID or a null row is rejected before any lookup.
            if (string.IsNullOrEmpty(budgetid))
            {
                throw new Exception("预算信息不能为空！");
            }
            if (docrow == null)
            {
                throw new Exception("单据信息查询出错");
            }
            // This throws when the budget account does not exist, since GetSingeCardData never
            // returns null.
            DataRow budge = GetSingeCardData("Rate_BudgetAccount", budgetid);

            string feild = ""; //申请的字段
            string budgeField = ""; // 预算字段
            string ovTitle = ""; //提示消息
            if (type == "0")
            {
                feild = applyField;
                budgeField = "FrozenRemain";
                ovTitle = "申请金额";

            }
            else
            {
                feild = payField;
                budgeField = "IsUsedRemain";
                ovTitle = "支付金额";
            }
            //预算控制方式
            switch (budge["BudgeType"].ToString())
            {
                case "按总额控制":
                    // Amounts are parsed from their string forms. For example, an apply amount of
                    // 500 against a FrozenRemain of 300 throws "申请金额【500】大于预算余额【300】".
                    if (decimal.Parse(docrow[feild].ToString()) > decimal.Parse(budge[budgeField].ToString()))
                        throw
                            new Exception(ovTitle + "【" + docrow[feild].ToString() + "】大于预算余额【" + budge[budgeField].ToString() + "】");
                    break;
                case "按部门分解":
                    // For apply checks the first breakdown line under the budget is used, filtered
                    // by organization when one is given, and its FrozenRemain is the limit. When
                    // there is no breakdown line, the whole account's remainder is the limit.
                    if (type == "0")
                    {
                        //查询预算分解表
                        object id = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select id from RATE_BUDGETRESOLVEL where sheetpointer_xid =" + decimal.Parse(budgetid) + (budgetOrgId == "" ? "" : " and orgcode_xid=" + decimal.Parse(budgetOrgId)));
                        DataRow asd = id == null ? budge : GetSingeCardData("Rate_BudgetResolveL", id.ToString());
                        if (decimal.Parse(docrow[feild].ToString()) >
                            decimal.Parse(asd[budgeField].ToString()))
                            throw
                                new Exception(ovTitle + "【" + docrow[feild].ToString() + "】大于预算余额【" + asd[budgeField].ToString() + "】");
                    }
                    else
                    {
                        //执行控制：控制执行时的支付总金额小于预算科目的已支付余额
                        if (decimal.Parse(docrow[feild].ToString()) > decimal.Parse(budge[budgeField].ToString()))
                            throw
                                new Exception(ovTitle + "【" + docrow[feild].ToString() + "】大于已支付余额【" + budge[budgeField].ToString() + "】");
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// 根据SQL获取DataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable GetDataTableBySql(string sql) {
            // A missing table and an empty table both give null, so callers test for null rather
            // than counting rows.
            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
            if (ds == null || ds.Tables.Count < 1)
            {
                return null;
            }
            else if (ds.Tables[0].Rows.Count < 1)
            {
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// 获取单条卡片数据
        /// </summary>
        /// <param name="cardname"></param>
        /// <param name="docid"></param>
        /// <returns></returns>
        private DataRow GetSingeCardData(string cardname, string docid) {
            // The card name and ID are logged before throwing, because the exception message does
            // not include them.
            DataTable doc = RunServerFunctionObject.DBFunction.GetCardData(cardname, decimal.Parse(docid));
            if (doc == null || doc.Rows.Count == 0)
            {
                AlveLix.LogHelper.TextLogger.WriteLog("Budget", "卡片名称 :" + cardname + " 数据ID:" + docid);
                throw new Exception("未查询到卡片数据信息");
                
            }
            return doc.Rows[0];
        }
        /// <summary>
        /// 预算验证
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R BudgetValidCommon([FromBody]JObject o)
        {
            string doctype = o.Value<string>("doctype");//单据类型
            string docid = o.Value<string>("docid");//表单ID
            // Type "0" means apply validation, as in BudgetValid.
            string type = o.Value<string>("type");// 0 申请金额验证
            Hashtable r = new Hashtable();
            try
            {
                if (BudgetValidCommonTrue(doctype, docid, type))
                {
                    r.Add("success", "Y");
                }
                else
                {
                    r.Add("success", "N");
                    r.Add("Message", "验证失败！");
                }

            }
            catch (Exception ex)
            {
                r.Add("success", "N");
                r.Add("Message", ex.Message);
            }
            // As in BudgetValid, the response is always R.Success and carries "Y" or "N" in its
            // payload.
            return R.Success(r);
        }

        /// <summary>
        /// 预算验证
        /// </summary>
        /// <param name="doctype"></param>
        /// <param name="mdocid"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool BudgetValidCommonTrue(string doctype, string mdocid, string type)
        {
            HybridDictionary outparams = new HybridDictionary();
            try
            {
                string big = "";
                string revStr = "";
                // pmIn passes the document type, ID and check type to the executive function, and
                // big receives a message. A non-empty message means validation failed with that
                // text.
                object[] pm = { revStr };
                object[] pmIn = { doctype, mdocid, type };

                // A true return with an empty message passes. A false return means the function
                // itself failed to run, and that is reported with a fixed message.
                if (RunServerFunctionObject.SystemFunction.RunExecutive("预算验证提交前通用", ref pmIn, ref pm, ref big))
                {
                    if (big != "")
                    {
                        throw new Exception(big);
                    }

                    return true;
                }
                else
                {
                    throw new Exception("处理功能预算验证提交前通用执行失败");
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown so BudgetValidCommon can put its message into the
                // response.
                throw ex;
            }
        }

        /// <summary>
        /// 预算调整单中针对项目类的预算调整（新增）是否在项目中存在的校验
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public HybridDictionary BudgetChangeCheck([FromBody] JObject p)
        {
            // A missing "id" leaves docid null, so ToObject throws, and nothing in this method
            // catches it.
            JToken docid;
            p.TryGetValue("id", out docid);

            string id = docid.ToObject<string>();
            // A decimal round-trip normalizes the ID, so "0012" becomes "12", and a non-numeric
            // value throws.
            id = decimal.Parse(id).ToString();

            HybridDictionary htb = new HybridDictionary();
            // The change type's display name is joined from D_Parameter_Line. Rows[0] throws when
            // the change sheet is not found.
            DataTable newdt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select a.*,b.valuename budgetChangeType from Rate_BudgetChange a,D_Parameter_Line b where a.ChangeType_xID=b.id and a.id=" + id).Tables[0];

            string budgetChangeType = newdt.Rows[0]["budgetChangeType"].ToString();
            string lineTable = "";
            // "追调预算" sheets keep their lines in the A table, and every other change type uses the
            // M table.
            if (budgetChangeType == "追调预算")
                lineTable = "Rate_BudgetChangeA";
            else
                lineTable = "Rate_BudgetChangeM";

            string gainChangeLine = "select a.*,b.valuename type from "+ lineTable + " a,D_Parameter_Line b where a.Type_xid=b.id and a.sheetpointer_xid="+id;
            DataTable rows = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, gainChangeLine).Tables[0];


            string xmmc = "";
            for (int i = 0; i < rows.Rows.Count; i++)
            {
                DataRow row = rows.Rows[i];
                string type = row["type"].ToString();
                // Only lines typed "新增" are checked. Each one fails when its category already has
                // an item line with the same name.
                if (type == "新增")
                {
                        string proId = row["FCostsItem_xID"].ToString();
                        string proNamer = row["FCostsItemL"].ToString();

                        DataTable proLinetable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where  sheetpointer_xid=" + proId + "  order by FCostsItemLC desc")
                            .Tables[0];
                        // The name is compared exactly against FCostsItemLN, and the ORDER BY in
                        // the query has no effect on the match.
                        DataRow[] haveProNamer = proLinetable.Select("FCostsItemLN='" + proNamer + "'");
                        if (haveProNamer.Length != 0)
                        {
                            // Matches are gathered into a comma list, so items "X" and "Y" give
                            // "X,Y" once the trailing comma is trimmed.
                            xmmc = xmmc + proNamer + ",";
                        }
                    
                }
            }
            xmmc = xmmc.TrimEnd(',');
            // success is always true here, and isHas tells the caller whether any new item name
            // already exists.
            if (xmmc != "")
            {
                htb.Add("success", true);
                htb.Add("isHas", true);
                htb.Add("xmmc", xmmc);

            }
            else
            {
                htb.Add("success", true);
                htb.Add("isHas", false);
            }


            return htb;
        }

        /// <summary>
        /// 预算调整单提交前校验预算明细调整金额
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R CheckBeforeSubmitYstz([FromBody] JObject o)
        {
            string id = o.Value<string>("id");

            try
            {
                List<string> Messgaes = new List<string>();
                // A missing sheet throws, and the catch returns it as R.Error instead of a message
                // list.
                DataTable doc = RunServerFunctionObject.DBFunction.GetCardData("Rate_BudgetChange", decimal.Parse(id));
                if (doc.Rows.Count < 1)
                    throw new Exception("未查询到单据信息！");
                // The addition lines are read in ID order, and each one carries its budget
                // account's control type name so the breakdown check can be skipped per line.
                string gainChangeLine = "select a.*,r.BudgetCode,t.NAME typename from RATE_BUDGETCHANGEA a " +
                                        " left join RATE_BUDGETACCOUNT r on a.BUDGETCODE_XID = r.ID " +
                                        " left join RATE_BUDGETTYPE t on t.ID = r.BUDGETYPE_XID" +
                                        " where sheetpointer_xid=" + id + "  order by a.id";
                DataTable chls = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, gainChangeLine).Tables[0];
                //预算分解查询
                DataTable allowRowsDT = null;
                string sql0 = "";

                // aa_amount is the current line's amount and ra_amount is the sum of that line's
                // breakdown rows. aa_a_amount is the net of all lines across both tables, and
                // positive and negative amounts are also totalled apart.
                decimal aa_amount = 0;
                decimal ra_amount = 0;
                decimal a_amount = 0;
                decimal aa_a_amount = 0;
                decimal ra_a_amount = 0;
                if (chls.Rows.Count > 0)
                {
                    // The 1-based row number in the messages restarts at 1 for each of the two
                    // tables.
                    int i = 0;
                    foreach (DataRow row in chls.Rows)
                    {
                        i++;
                        aa_amount = decimal.Parse(row["amount"].ToString());
                        ra_amount = 0;
                        aa_a_amount += aa_amount;
                        if (aa_amount > 0)
                            ra_a_amount += aa_amount;
                        else
                            a_amount += aa_amount;
                        // Lines under total control or project control need no breakdown. They are
                        // skipped only after their amount has been added to the net total, so they
                        // still count in the sum-to-zero check.
                        if (row["typename"].ToString() == "按总额控制" || row["typename"].ToString() == "按课题控制")
                        {
                            continue;
                        }
                        // The breakdown rows point to their change line through sheet_xid.
                        sql0 = @" select * from RATE_BUDGETCHANGERSVA where sheet_xid=" + row["id"].ToString();
                        allowRowsDT = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql0).Tables[0];
                        foreach (System.Data.DataRow row21 in allowRowsDT.Rows)
                        {
                            ra_amount += decimal.Parse(row21["amount"].ToString());
                        }

                        // For example, a line of 100 whose breakdown rows total 60 + 30 = 90 adds
                        // a message that names 90 and 100.
                        if (aa_amount != ra_amount)
                        {
                            Messgaes.Add("行号【" + i.ToString() + "】，该预算为“部门分解”，需填写预算明细，当前预算明细汇总调整金额【" + ra_amount.ToString() + "】不等于总追加金额【" + aa_amount.ToString() + "】，请修改！");
                        }
                    }

                }
                

                // The adjustment table is checked the same way, and aa_a_amount carries over from
                // the first pass so the net total covers both tables.
                gainChangeLine = "select a.*,r.BudgetCode,t.NAME typename from RATE_BUDGETCHANGEM a " +
                                       " left join RATE_BUDGETACCOUNT r on a.BUDGETCODE_XID = r.ID " +
                                      " left join RATE_BUDGETTYPE t on t.ID = r.BUDGETYPE_XID" +
                                       " where sheetpointer_xid=" + id + " order by a.id";
                chls = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, gainChangeLine).Tables[0];
                aa_amount = 0;
                ra_amount = 0;
                if (chls.Rows.Count > 0)
                {
                    int i = 0;
                    foreach (DataRow row in chls.Rows)
                    {
                        i++;
                        aa_amount = decimal.Parse(row["amount"].ToString());
                        ra_amount = 0;
                        aa_a_amount += aa_amount;
                        if (aa_amount > 0)
                            ra_a_amount += aa_amount;
                        else
                            a_amount += aa_amount;
                        if (row["typename"].ToString() == "按总额控制" || row["typename"].ToString() == "按课题控制")
                        {
                            continue;
                        }

                        sql0 = @" select * from RATE_BUDGETCHANGERSVM where sheet_xid=" + row["id"].ToString();
                        allowRowsDT = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql0).Tables[0];
                        foreach (System.Data.DataRow row21 in allowRowsDT.Rows)
                        {
                            ra_amount += decimal.Parse(row21["amount"].ToString());
                        }

                        if (aa_amount != ra_amount)
                        {
                            Messgaes.Add("行号【" + i.ToString() + "】，该预算为“部门分解”，需填写预算明细，当前预算明细汇总调整金额【" + ra_amount.ToString() + "】不等于总调整金额【" + aa_amount.ToString() + "】，请修改！");
                        }
                    }
                }
                //调整预算分录项之和为0的校验
                if (doc.Rows[0]["ChangeType"].ToString() == "调整预算")
                {
                    if (aa_a_amount != 0)
                    {
                        Messgaes.Add("调整预算：预算间调剂金额之和不为 0.00，请核实并修改！");
                    }
                }
                // The response succeeds even when there are messages, and an empty list means
                // every check passed.
                return R.Success().Put("list", Messgaes);
            }
            catch (Exception e)
            {
                return R.Error(e.Message);
            }
        }

    }
}
