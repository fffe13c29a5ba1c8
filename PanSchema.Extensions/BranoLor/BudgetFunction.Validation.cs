/*
 * Validates document amounts against budget balances and creates or tops up budget accounts when a
 * subsidised training budget is released. BudgetValidPay, BudgetValidApply and BudgetValid all
 * call BudgetDeductionTrue and report any exception through base.Message. BudgetValidTrue and
 * BudgetValidMutilTrue choose a budget row or department breakdown row from the BudgeType text and
 * compare one amount column of the document row against that row's remaining balance. Both read
 * shared instance fields such as applyField, payField, IsMultiple, relationDocType and procName,
 * so whatever sets those fields has to run first. ReturnAndInvalid and AddBudgetXM run their work
 * inside a single ExecTx delegate.
 */
#region using

using System;
using System.Data;
using System.Linq;
using System.Collections.Specialized;
using AlveLix;
using AlveLix.DBOperation;
using VelnoNor.Core;
using SelvaNo.Base;
using System.Data.Common;
#endregion
namespace BranoLor
{
    public partial class BudgetFunction : PanServerExternalFunction.SyviVo
    {
        #region 变量

        /// <summary>
        /// Compared case-insensitively with "rate_fundsetpay" to decide how the over-ratio rule is
        /// found; in every other case it is matched against Rate_FundDocType.paycardname.
        /// </summary>
        private string mainTable = "";
        private string detailTable = "";
        /// <summary>
        /// Doctype used to find the Rate_FundDocType row through ad_menutree, but only when
        /// mainTable is rate_fundsetpay.
        /// </summary>
        private string fundSetPayApplyDocType = "";
        private string relationTable = "";
        private string relationField = "";
        /// <summary>
        /// Passed to GetAccountDataRela when the application-remaining check looks up the related
        /// account row.
        /// </summary>
        private string relationDocType = "";
        private string relationDocID = "";
        /// <summary>
        /// Column name in the document row that holds the application amount; it is also the base
        /// amount for the payment over-ratio rule.
        /// </summary>
        private string applyField = "";
        /// <summary>
        /// Column name in the document row that holds the amount being paid.
        /// </summary>
        private string payField = "";
        private string parentDocID = "";
        private string parentDocType = "";
        private string applyid = "";
        private string way = "";
        /// <summary>
        /// Only the value "Y" turns on the application-remaining check during payment in
        /// BudgetValidTrue.
        /// </summary>
        private string IsMultiple = "N";
        /// <summary>
        /// Prefix for several error messages; ReturnAndInvalid assigns it, and the value stays in
        /// the field after that call.
        /// </summary>
        private string procName = "";
        private decimal FrozenRemain = 0;
        private decimal FrozenAmount = 0;
        private decimal IsUsedAmount = 0;
        private decimal IsUsedRemain = 0;
        private decimal AjustAmount = 0;
        private bool isAll = false;
        #endregion

        /// <summary>
        /// 预算支付
        /// </summary>
        /// <returns></returns>
        public bool BudgetValidPay()
        {
            // Type "1" selects payment handling. An exception from the deduction produces false,
            // with the text copied into base.Message.
            try
            {
                string type = "1";
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, type, false, 1);
                return true;
            }
            catch (Exception ex)
            {
                base.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 预算申请
        /// </summary>
        /// <returns></returns>
        public bool BudgetValidApply()
        {
            try
            {
                // Type "0" selects application handling; the other arguments are the same as in
                // BudgetValidPay.
                string type = "0";
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, type, false, 1);
                return true;
            }
            catch (Exception ex)
            {
                base.Message = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// [预算]步骤校验
        /// 传入参数：
        /// P1：当前单据类型
        /// P2：当前单据主键
        /// P3：行政预算申请、行政预算支付、挂账预算申请、挂账预算支付
        /// </summary>
        /// <returns></returns>
        public bool BudgetValid(string doctype, string docid, string category, ref string returninfo)
        {
            // Decimal.Parse(docid) sits inside the try, so a non-numeric id is caught like any
            // deduction error. Callers learn the outcome only from base.Message, because the
            // method returns true on both paths and never writes returninfo.
            try
            {
                BudgetDeductionTrue(doctype, Decimal.Parse(docid), category, false, 1);
            }
            catch (Exception ex)
            {
                base.Message = ex.Message;
            }
            return true;
        }
        /// <summary>
        /// 步骤校验，申请不可大于预算余额 支付不可大于申请余额
        /// </summary>
        /// <param name="docrow"></param>
        /// <param name="type">0：申请 1：支付</param>
        /// <returns></returns>
        private bool BudgetValidTrue(DataRow docrow, string budgetid, string type)
        {
            // Both guards run before any lookup, so a missing budget id or a missing document row
            // fails with a message that includes procName.
            if (string.IsNullOrEmpty(budgetid))
            {
                throw new Exception(procName + "：预算信息不能为空！");
            }
            if (docrow == null)
            {
                throw new Exception(procName + "：单据信息查询出错");
            }
            // The BudgeType text on this row picks the branch below. Text that matches neither
            // case skips the balance checks.
            DataRow budget = GetSingeCardData(budgetTable, budgetid);

            string compareField = "";
            string remain = "";//预算余额
            string typeName = "";
            DataRow dr = null;
            decimal applyAmount = 0;
            //预算申请
            if (type == "0")
            {
                // Application is checked against FrozenRemain. Any type other than "0" is treated
                // as payment.
                compareField = applyField;//对比字段为“预申请金额”
                remain = "FrozenRemain";
                typeName = "申请金额";
            }
            //预算支付
            else
            {
                // Payment is checked against IsUsedRemain and uses payField as the compared
                // amount.
                compareField = payField;//对比字段为“实付金额（预算字段）”
                remain = "IsUsedRemain";//预算支付的时候按可使用余额控制
                typeName = "支付金额";
            }

            //按总额控制
            switch (budget["BudgeType"].ToString())
            {
                // The comparison is strict. With FrozenRemain 1000, an application of 1000 passes
                // and 1000.01 throws.
                case "按总额控制":
                    if (Decimal.Parse(docrow[compareField].ToString()) > Decimal.Parse(budget[remain].ToString()))
                    {
                        throw new Exception(typeName + "【" + docrow[compareField].ToString() + "】大于预算余额【" + budget[remain].ToString() + "】");
                    }

                    //判断是否可一对多，即：所有申请者申请或者支付总和不可以超过最开始申请金额
                    if (IsMultiple == "Y" && type != "0")
                    {
                        // For a payment with IsMultiple "Y", the related application account row
                        // is fetched with APPLY. The payment may not exceed that row's
                        // FrozenRemain.
                        dr = GetAccountDataRela(accountTable, docrow["id"].ToString(), relationDocType, budget["id"].ToString(), APPLY);
                        applyAmount = decimal.Parse(dr["FrozenRemain"].ToString());//直接使用申请余额
                        if (Decimal.Parse(docrow[compareField].ToString()) > applyAmount)
                        {
                            throw new Exception(typeName + "【" + docrow[compareField].ToString() + "】大于事前申请余额【" + applyAmount.ToString() + "】");
                        }
                    }

                    break;
                // This row is looked up by the document's BudgetOrgId, not by budgetid, in
                // budgetTableOrg. Its checks mirror the total-control branch but use
                // accountTableOrg.
                case "按部门分解":
                    DataRow budgetOrg = GetSingeCardData(budgetTableOrg, docrow["BudgetOrgId"].ToString()); //以前是BudgetOrgId预算项目ID 有问题 应该是所分解到的部门ID
                    if (Decimal.Parse(docrow[compareField].ToString()) > Decimal.Parse(budgetOrg[remain].ToString()))
                    {
                        throw new Exception(typeName + "【" + docrow[compareField].ToString() + "】大于预算余额【" + budgetOrg[remain].ToString() + "】");
                    }

                    //判断是否可一对多，即：所有申请者申请或者支付总和不可以超过最开始申请金额
                    if (IsMultiple == "Y" && type != "0")
                    {
                        dr = GetAccountDataRela(accountTableOrg, docrow["id"].ToString(), relationDocType, docrow["BudgetOrgId"].ToString(), APPLY);
                        applyAmount = decimal.Parse(dr["FrozenRemain"].ToString());//直接使用申请余额

                        if (Decimal.Parse(docrow[compareField].ToString()) > applyAmount)
                        {
                            throw new Exception(typeName + "【" + docrow[compareField].ToString() + "】大于事前申请余额【" + applyAmount.ToString() + "】");
                        }
                    }

                    break;
                // Other BudgeType values skip the balance checks, but a payment still goes through
                // the over-ratio check below.
                default:
                    break;
            }
            //只在支付的时候做超额比例验证
            if (type == "1")
            {
                DataTable dt = new DataTable();
                // For fund settlement, the rule row is found through the application doctype
                // joined to ad_menutree. Single quotes in the value are doubled before
                // concatenation.
                if (mainTable.ToLower() == "rate_fundsetpay")
                {
                    //资金结算的时候按照（申请书）确定超过比例
                    dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "  select a.* from Rate_FundDocType a,ad_menutree b where a.code_xid = b.id and b.doctype = '" + fundSetPayApplyDocType.Replace("'", "''") + "'").Tables[0];
                }
                else
                {
                    dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_FundDocType where paycardname='" + mainTable.Replace("'", "''") + "'").Tables[0];
                }
                // Only the first matching rule row is used. No matching row makes every payment
                // fail with "付款单据定义未配置".
                if (dt.Rows.Count > 0)
                {
                    // Both amounts come from the same document row: the paid amount from payField
                    // and the base amount from applyField.
                    decimal appAmount = decimal.Parse(docrow[compareField].ToString());
                    decimal oldAmount = decimal.Parse(docrow[applyField].ToString());//根据申请书
                    string isOver = dt.Rows[0]["IsOver"].ToString();
                    // With IsOver "Y", the limit is the application amount plus overRatio percent,
                    // rounded to 2 places. For example, 1000 with ratio 10 gives 1100, so 1100
                    // passes and 1100.01 throws. An empty overRatio sets no limit at all.
                    if (isOver == "Y")
                    {

                        string overRatio = dt.Rows[0]["overRatio"].ToString();
                        if (overRatio != "")
                        {
                            decimal overRatioDecimal = decimal.Parse(overRatio);
                            decimal overAmout = decimal.Round(oldAmount + oldAmount * (overRatioDecimal / 100), 2);
                            if (appAmount > overAmout)
                            {
                                throw new Exception(procName + "单据支付金额【" + appAmount.ToString() + "】已超出事前申请金额【" + oldAmount.ToString() + "】的百分之" + overRatioDecimal.ToString() + "!");
                            }
                        }

                    }
                    else
                    {
                        // Without the over flag, the payment may not exceed the application
                        // amount.
                        if (appAmount > oldAmount)
                        {
                            throw new Exception(procName + "单据支付金额【" + appAmount.ToString() + "】大于事前申请金额【" + oldAmount.ToString() + "】!");
                        }
                    }
                }
                else
                {
                    throw new Exception("付款单据定义未配置！");
                }
            }
            // Reaching this line means every check passed; failures are reported only by the
            // exceptions above.
            return true;
        }
        /// <summary>
        /// 支付的时候除了步骤控制，需要把申请的勾稽预算验证
        /// </summary>
        /// <param name="docrow"></param>
        /// <returns></returns>
        private bool BudgetValidMutilTrue(string accountTable, DataRow docrow, string budgetid, string doctype)
        {
            // Always uses payment semantics. Unlike BudgetValidTrue, the application-remaining
            // check here does not depend on IsMultiple, and there is no over-ratio check.
            if (string.IsNullOrEmpty(budgetid))
            {
                throw new Exception(procName + "：预算信息不能为空！");
            }
            if (docrow == null)
            {
                throw new Exception(procName + "：单据信息查询出错");
            }
            DataRow budget = GetSingeCardData(budgetTable, budgetid);

            string compareField = "";
            string remain = "";//预算余额
            string typeName = "";
            DataRow dr = null;

            //预算支付

            compareField = payField;//对比字段为“实付金额（预算字段）”
            remain = "IsUsedRemain";//预算支付的时候按可使用余额控制
            typeName = "支付金额";


            decimal applyAmount = 0;
            switch (budget["BudgeType"].ToString())
            {
                case "按总额控制":
                    // In this branch the accountTable parameter is used for the relation lookup;
                    // the department branch below uses accountTableOrg instead.
                    if (Decimal.Parse(docrow[compareField].ToString()) > Decimal.Parse(budget["IsUsedRemain"].ToString()))
                    {
                        throw new Exception(typeName + "【" + docrow[compareField].ToString() + "】大于预算余额【" + budget[remain].ToString() + "】");
                    }
                    dr = GetAccountDataRela(accountTable, docrow["id"].ToString(), relationDocType, budget["id"].ToString(), APPLY);
                    applyAmount = decimal.Parse(dr["FrozenRemain"].ToString());//直接使用申请余额
                    if (Decimal.Parse(docrow[compareField].ToString()) > applyAmount)
                    {
                        throw new Exception(typeName + "【" + docrow[compareField].ToString() + "】大于事前申请余额【" + applyAmount.ToString() + "】");
                    }

                    break;
                case "按部门分解":
                    DataRow budgetOrg = GetSingeCardData(budgetTableOrg, docrow["BudgetOrgId"].ToString()); //以前是BudgetOrgId预算项目ID 有问题 应该是所分解到的部门ID
                    if (Decimal.Parse(docrow[compareField].ToString()) > Decimal.Parse(budgetOrg["IsUsedRemain"].ToString()))
                    {
                        throw new Exception(typeName + "【" + docrow[compareField].ToString() + "】大于预算余额【" + budgetOrg[remain].ToString() + "】");
                    }
                    dr = GetAccountDataRela(accountTableOrg, docrow["id"].ToString(), relationDocType, docrow["BudgetOrgId"].ToString(), APPLY);
                    applyAmount = decimal.Parse(dr["FrozenRemain"].ToString());//直接使用申请余额
                    if (Decimal.Parse(docrow[compareField].ToString()) > applyAmount)
                    {
                        throw new Exception(typeName + "【" + docrow[compareField].ToString() + "】大于事前申请余额【" + applyAmount.ToString() + "】");
                    }

                    break;
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// 判断库中是否存在某个字段名
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="colname"></param>
        /// <returns></returns>
        private bool ExistsCol(DataTable dt, string colname)
        {
            // Column names are compared after ToUpper, so "amount" matches "Amount". A table with
            // no columns returns false.
            foreach (DataColumn dc in dt.Columns)
            {
                if (dc.ColumnName.ToUpper() == colname.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 判断单据头部是否存在该字段
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private bool ExistsField(string cardName, string field)
        {
            // Passes the field first and the card name second to InCard.
            return RunServerFunction.CardFunction.InCard(field, cardName);
        }
        /// <summary>
        /// 生效前返还
        /// </summary>
        /// <param name="docid"></param>
        /// <param name="doctype"></param>
        /// <param name="otherInfo"></param>
        /// <returns></returns>
        public bool ReturnAndInvalid(string docid, string doctype, ref string otherInfo)
        {
            string infostr = "";
            try
            {
                // Both deductions run inside one ExecTx delegate, with mode 0 first and then mode
                // 2. An exception from either leaves the delegate and reaches the catch below.
                RunServerFunction.DBFunction.ExecTx(delegate(Object[] args)
                {
                    string type = "0";
                    // Set before the deductions so that any message they build carries this name.
                    procName = "预算申请返还";
                    //预算申请返还(调整金额也要一起返还)
                    BudgetDeductionTrue(doctype, Decimal.Parse(docid), type, true, 0);
                    //预算重分配返还
                    BudgetDeductionTrue(doctype, Decimal.Parse(docid), type, true, 2);
                    return true;
                }, null);
                // infostr is never changed from its initial value, so on success otherInfo and
                // Message receive that same value.
                otherInfo = infostr;
                base.Message = infostr;
                return true;
            }
            catch (Exception ex)
            {
                // Failures are reported only through otherInfo and Message; the method still
                // returns true.
                otherInfo = ex.Message;
                base.Message = ex.Message;
                return true;
            }
        }
        /// <summary>
        /// 预算下达生成预算项目维护_规培
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("写入预算项目维护_预算下达_002规培", "预算下达", PlugInFunctionType.AFTER)]
        public bool AddBudgetXM()
        {
            // Registered as an AFTER plugin step. Exceptions from AddBudgetXMTrue are not caught
            // here, so they leave this method.
            RunServerFunction.DBFunction.ExecTx(delegate(Object[] args)
            {
                AddBudgetXMTrue();
                return true;
            });
            return true;
        }

        /// <summary>
        /// 预算下达生成预算项目维护_规培
        /// </summary>
        private void AddBudgetXMTrue()
        {
            // The main card name of the document's receipt type tells GetCardData which table
            // holds the release row.
            string doctype = base.DocType;
            decimal docid = base.CurrentRecordID;
            PanReceiptType receipttype = base.RunServerFunction.CardFunction.GetReceiptTypeByDocType(doctype);
            string cardname = receipttype.Sheet.GetMainPartSheet().Card.Name;
            //预算下达单
            DataRow dr = base.RunServerFunction.DBFunction.GetCardData(cardname, docid).Rows[0];
            string fundsNature_xid = dr["FundsNature_xid"].ToString();
            // Fund nature is resolved to its display name. Any nature other than "财政资金" ends the
            // method without changes.
            DataTable dt0 = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where id=" + fundsNature_xid).Tables[0];
            string fundsNature = dt0.Rows[0]["valuename"].ToString();
            if (fundsNature != "财政资金") return;
            string fundsType_xid = dr["FundsType_xid"].ToString();
            //课题主类型 
            string fundsTypeTitle = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_BudgetTopicType where id=" + fundsType_xid).Tables[0].Rows[0]["valuename"].ToString();
            if (fundsTypeTitle != "规培资金") return;
            // Cost item category code '002' must already exist; the first matching row is used.
            DataTable dtxmlb = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItem where FCostsItemC='002'").Tables[0];
            if (dtxmlb.Rows.Count == 0) throw new Exception("项目类别002未维护！");
            string fCostsItem_xid = dtxmlb.Rows[0]["id"].ToString();
            string createCode_xid = dr["CreateCode_xid"].ToString();
            string comCode_xid = dr["ComCode_xid"].ToString();
            string orgCode_xid = dr["OrgCode_xid"].ToString();
            // The executing department comes from the current user's OrgName_xid, not from the
            // release row.
            string upOrgName_xid = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from d_user where id=" + base.CurrentUserID).Tables[0].Rows[0]["OrgName_xid"].ToString();
            string amount = dr["Amount"].ToString();
            string annual = DateTime.Now.ToString("yyyy");
            // The current calendar year must exist as an active R_Annual parameter line. Rows[0]
            // is read directly, so a missing year throws.
            string annual_xid = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, @" select a.id from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id and b.ParameterCode = 'R_Annual' and a.IsInvalid = 'N' and a.valuename='" + annual + "'").Tables[0].Rows[0][0].ToString();
            string fiscalBudgetID = dr["FundsCode"].ToString();
            string fundsTypeL_xid = dr["FundsTypeLine_xid"].ToString();
            // Four amount columns feed the four accounts: GPSZJXAmount for central student
            // subsidy, GPSJAmount for provincial student subsidy, GPQTAmount for teaching
            // performance, and GPTQAmount for other costs.
            string gpzjxamount = dr["GPSZJXAmount"].ToString();
            string gpsjamount = dr["GPSJAmount"].ToString();
            string gpqtamount = dr["GPQTAmount"].ToString();
            string gptqamount = dr["GPTQAmount"].ToString();
            string fCostsItemL_xid = "";
            string fCostsItemLC = "";
            // Sorted by code in descending order, so row 0 holds the highest existing line code
            // under category 002.
            DataTable dtxmzclb = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where sheetpointer_xid=" + fCostsItem_xid + " order by FCostsItemLC desc").Tables[0];
            // An existing line whose name equals the topic type is reused, along with its id and
            // code.
            if (dtxmzclb.Select("FCOSTSITEMLN='" + fundsTypeTitle + "'").Length != 0)
            {
                fCostsItemL_xid = dtxmzclb.Select("FCOSTSITEMLN='" + fundsTypeTitle + "'")[0]["id"].ToString();
                fCostsItemLC = dtxmzclb.Select("FCOSTSITEMLN='" + fundsTypeTitle + "'")[0]["FCostsItemLC"].ToString();
            }
            else
            {
                //项目主类型不存在，创建项目主类型列表
                string FCostsItemLC = "002001";
                // A new line code is the highest code plus one, padded to six digits. For example,
                // "002003" becomes 2004 and then "002004". With no lines yet, the code is
                // "002001".
                if (dtxmzclb.Rows.Count > 0)
                {
                    FCostsItemLC = (int.Parse(dtxmzclb.Rows[0]["FCostsItemLC"].ToString()) + 1).ToString("000000");
                }
                NameValueCollection foutnm = new NameValueCollection();
                foutnm.Add("FCostsItemLC", FCostsItemLC);
                foutnm.Add("FCostsItemLN", fundsTypeTitle);
                foutnm.Add("SheetPointer_xID", fCostsItem_xid);
                foutnm.Add("IsItem", "N");
                // The new category line is written at once, and its ID is read back for the
                // accounts below.
                AbstractDomainObject resox = base.RunServerFunction.DBFunction.CreateSingle("D_FinanceCostsItemL", foutnm);
                fCostsItemL_xid = resox.getValue("ID").ToString();
                fCostsItemLC = FCostsItemLC;
            }
            //生成预算账户的编号
            DataTable dtyscode = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from rate_budgetaccount where Annual_xID=" + annual_xid + " order by budgetcode desc").Tables[0];
            string budgetCodeB = annual + "-0000";
            if (dtyscode.Rows.Count > 0)
            {
                budgetCodeB = dtyscode.Rows[0]["budgetcode"].ToString();
            }
            //预算来源
            DataTable dtysly = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.* from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id  and b.ParameterCode='YSZJLY' and valuename='外拨资金'").Tables[0];
            // The budget source "外拨资金" must already exist, otherwise the method throws.
            if (dtysly.Rows.Count == 0) throw new Exception("外拨资金不存在！");
            string budgetSource_xid = dtysly.Rows[0]["id"].ToString();
            //插入经费来源类别列表FinanceAccount_xID
            string[] names = new string[] { "学生补助", "师资绩效", "其他费用" };
            // Slots 0 to 2 are filled by the loop. Each finance account is reused by name, or
            // created with the line code plus 001 to 003; for example, "002004" with k = 1 gives
            // "002004002".
            string[] names_xids = new string[4];
            for (int k = 0; k < names.Length; k++)
            {
                DataTable dtfinacc = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where sheetpointer_xid=" + fCostsItemL_xid + " and name='" + names[k] + "'").Tables[0];
                if (dtfinacc.Rows.Count > 0)
                {
                    names_xids[k] = dtfinacc.Rows[0]["id"].ToString();
                }
                else
                {
                    string code = fCostsItemLC + (k + 1).ToString("000");
                    NameValueCollection fout = new NameValueCollection();
                    fout.Add("Code", code);
                    fout.Add("Name", names[k]);
                    fout.Add("SheetPointer_xID", fCostsItemL_xid);
                    AbstractDomainObject res = base.RunServerFunction.DBFunction.CreateSingle("D_FinanceAccount", fout);
                    names_xids[k] = res.getValue("ID").ToString();
                }
            }
            // Slot 3 reuses slot 0, so the provincial student subsidy account shares the "学生补助"
            // finance account with the central one. The order of names_tile matches these four
            // slots.
            names_xids[3] = names_xids[0];
            string[] names_tile = { "学生补助中央", "师资绩效", "其他费用", "学生补助省级" };
            //查询预算账户类型 中央 并且是项目的属性
            DataTable dtys = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from rate_budgetaccount where FCostsItem_xid=" + fCostsItem_xid + " and FCostsItemL_xid=" + fCostsItemL_xid + " and FundsTypeL_xid=" + fundsTypeL_xid + " and Annual_xID=" + annual_xid + " and IsCZZJ='Y'").Tables[0];
            // Existing subsidised-fund accounts for the same category, line, topic line and year
            // are topped up. Only when none exist are four new accounts created.
            if (dtys.Rows.Count > 0)
            {
                // Later checks overwrite earlier ones, so a row with IsCenter "Y" and finance
                // account "师资绩效" ends up with GPQTAmount. A row matching no check keeps the amount
                // from the previous iteration, or the release Amount on the first row.
                for (int i = 0; i < dtys.Rows.Count; i++)
                {
                    DataRow dtysdr = dtys.Rows[i];
                    string FinanceAccount = base.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select name from D_FinanceAccount where id=" + dtysdr["FinanceAccount_xid"].ToString()).ToString();
                    if (dtysdr["IsCenter"].ToString() == "Y")
                    {
                        amount = gpzjxamount;
                    }
                    if (dtysdr["IsProvince"].ToString() == "Y")
                    {
                        amount = gpsjamount;
                    }
                    if (FinanceAccount == "师资绩效")
                    {
                        amount = gpqtamount;
                    }
                    if (FinanceAccount == "其他费用")
                    {
                        amount = gptqamount;
                    }
                    //修改预算账户已经有的数据
                    base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update rate_budgetaccount set AllocateAmount=AllocateAmount+" + amount + ",BudgetAmount=BudgetAmount+" + amount + ",BudgetRemain=BudgetRemain+" + amount + ",FrozenRemain=FrozenRemain+" + amount + ",InitialAmount=InitialAmount+" + amount + ",InitialAmountRemain=InitialAmountRemain+" + amount + ",IsUsedRemain=IsUsedRemain+" + amount + " where id=" + dtysdr["id"].ToString());
                    base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetResolveL set BudgetAmount=BudgetAmount+" + amount + ",FrozenRemain=FrozenRemain+" + amount + ",IsUsedRemain=IsUsedRemain+" + amount + ",RemainAmount=RemainAmount+" + amount + " where sheetpointer_xid=" + dtysdr["id"].ToString());
                }
            }
            else//生成预算账户
            {
                for (int j = 0; j < names_tile.Length; j++)
                {
                    // Codes continue from the highest existing code. For example, if the highest
                    // ends in 0007, then j = 0 to 3 produce 0008 to 0011.
                    string budgetcode = budgetCodeB.Split('-')[0] + "-" + (int.Parse(budgetCodeB.Split('-')[1]) + (j + 1)).ToString("0000");
                    NameValueCollection foutys = new NameValueCollection();
                    //前端界面先预估计这个值传到后台
                    if (names_tile[j] == "学生补助中央")
                    {
                        // Only the central student subsidy account is flagged IsCenter together
                        // with the GPSZJXAmount; the provincial one gets IsProvince, and the other
                        // two also get IsCenter.
                        amount = gpzjxamount;
                        foutys.Add("IsCenter", "Y");
                    }
                    else if (names_tile[j] == "学生补助省级")
                    {
                        amount = gpsjamount;
                        foutys.Add("IsProvince", "Y");
                    }
                    else if (names_tile[j] == "师资绩效")
                    {
                        amount = gpqtamount;
                        foutys.Add("IsCenter", "Y");
                    }
                    else if (names_tile[j] == "其他费用")
                    {
                        amount = gptqamount;
                        foutys.Add("IsCenter", "Y");
                    }

                    // All applied, used, adjusted and carried-forward amounts start at 0, and
                    // every remaining column starts at the full amount.
                    foutys.Add("AjustAmount", "0"); //调整额
                    foutys.Add("AllocateAmount", amount); //分配额
                    foutys.Add("Annual_xID", annual_xid); //年度
                    foutys.Add("BudgetAmount", amount);  //预算总额
                    foutys.Add("BudgetCode", budgetcode);  //预算账户编号 预算年度-0001
                    foutys.Add("BudgetRemain", amount);   //预算余额
                    foutys.Add("BudgetSource_xID", budgetSource_xid); //预算来源
                    foutys.Add("BudgeType_xID", "100000000");   //预算类型 总额控制
                    foutys.Add("ComCode_xID", comCode_xid);
                    foutys.Add("CreateDate", DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00"); //创建时期
                    foutys.Add("Creator_xID", "0");
                    foutys.Add("FCostsItem_xID", fCostsItem_xid); //项目大类别
                    foutys.Add("FCostsItemL_xID", fCostsItemL_xid); //项目类别
                    foutys.Add("FinanceAccount_xID", names_xids[j]); //经费来源类别
                    foutys.Add("FiscalBudgetID", fiscalBudgetID); //财政匹配预算编号
                    foutys.Add("ForwardAmount", "0"); //结转额
                    foutys.Add("ForwardAmountRemain", "0"); //结转余额
                    foutys.Add("FrozenAmount", "0"); //申请额
                    foutys.Add("FrozenRemain", amount); //申请余额
                    foutys.Add("FundsType_xID", fundsType_xid); //课题主类型
                    foutys.Add("FundsTypeL_xID", fundsTypeL_xid); //课题类别
                    foutys.Add("InitialAmount", amount); //初始额
                    foutys.Add("InitialAmountRemain", amount); //初始余额
                    foutys.Add("IsCZZJ", "Y"); //是否财政资金
                    foutys.Add("IsForward", "N"); //是否需要结转
                    foutys.Add("IsUsedAmount", "0"); //实际使用额
                    foutys.Add("IsUsedRemain", amount); //实际余额
                    foutys.Add("UpOrgName_xID", upOrgName_xid); //执行部门
                    // The account row has to be created first, because its new ID becomes
                    // SheetPointer_xID on the breakdown row created right after it.
                    AbstractDomainObject resoxys = base.RunServerFunction.DBFunction.CreateSingle(budgetTable, foutys);

                    //预算明细表也创建一条数据
                    NameValueCollection foutmx = new NameValueCollection();
                    foutmx.Add("AjustAmount", "0"); //调整金额
                    foutmx.Add("BudgetAmount", amount);  //预算金额
                    foutmx.Add("ChildCanUse", "N"); //允许使用
                    foutmx.Add("FrozenAmount", "0"); //申请金额
                    foutmx.Add("FrozenRemain", amount); //申请余额
                    foutmx.Add("IsUsedAmount", "0"); //支付金额
                    foutmx.Add("IsUsedRemain", amount); //支付余额
                    // The breakdown row's department is the current user's department, the same
                    // value stored as UpOrgName_xID on the account.
                    foutmx.Add("OrgCode_xID", upOrgName_xid); //执行部门
                    foutmx.Add("RemainAmount", amount); //预算余额
                    foutmx.Add("SheetPointer_xID", resoxys.getValue("ID").ToString()); //账户明细建主表
                    AbstractDomainObject resoxmx = base.RunServerFunction.DBFunction.CreateSingle(budgetTableOrg, foutmx);
                }
            }
        }
    }
}
