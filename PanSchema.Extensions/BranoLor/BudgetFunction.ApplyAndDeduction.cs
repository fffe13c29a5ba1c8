/*
 * Moves amounts between budget definitions and their execution ledgers when a document is approved
 * or reversed. Each public entry point sets procName and, through DBFunction.ExecTx, calls
 * BudgetDeductionTrue with a category ("0" for the apply stage, "1" for the payment stage) and a
 * return flag. BudgetDeductionTrue picks the c_budgetconfig row for the document type. By that
 * row's calculation code it finds the rows that carry the amounts and the budget_xid/BudgetOrgId
 * links, then hands each row to BudgetTrue, the record methods, the validity checks or
 * InvalidAccount according to operatetype. Values such as mainTable, applyField, payField,
 * parentDocID and the budget balances pass between these methods through instance fields, so each
 * call overwrites what the previous one left.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using SelvaNo;
using AlveLix;
using AlveLix.DBOperation;
using PanServerExternalFunction;
using PanSchema.DomainObject;
using PanSchemaSimpleExpression;
namespace BranoLor
{
    //external server class
    [PanPluginClassAttr]
    public partial class BudgetFunction : SyviVo
    {

        /// <summary>
        /// Ledger table paired with budgetTable; budgets that are not split by department get their
        /// APPLY and PAY rows here.
        /// </summary>
        private const string accountTable = "Rate_BudgetAccountL";//预算执行台账表名

        /// <summary>
        /// Ledger table paired with budgetTableOrg; it is used only when the budget's BudgeType is
        /// 按部门分解, and it is also the table the OTM validity check reads in that case.
        /// </summary>
        private const string accountTableOrg = "Rate_BudgetAccountOrgL";//预算部门执行台账表名
        /// <summary>
        /// Budget definition table; every path loads the budget row from it by the data row's
        /// budget_xid and branches on its BudgeType column.
        /// </summary>
        private const string budgetTable = "Rate_BudgetAccount";//预算表名

        /// <summary>
        /// Department share table; a row is loaded from it by the data row's BudgetOrgId only on
        /// the 按部门分解 paths.
        /// </summary>
        private const string budgetTableOrg = "Rate_BudgetResolveL";//预算部门表名

        /// <summary>
        /// APPLY and PAY are the record-type labels written to and looked up in the ledger tables;
        /// RecordAccountMutil finds the apply record under APPLY and inserts, detects and cancels
        /// payment records under PAY.
        /// </summary>
        private const string APPLY = "申请";//事前

        private const string PAY = "支付";//支付


        #region 预算申请扣减(参与方法名为预算加粗-仅供参考,方便定位前端预算扣减方式)
        //预算申请扣减
        public bool BudgetApply() {
            // Category "0" selects the apply stage and isreturn=false the deduction direction;
            // operatetype 0 means record rather than validate (1) or invalidate (2).
            string category = "0";
            // procName prefixes the exception messages and the log line written by
            // RecordAccountMutil, so it must be set before BudgetDeductionTrue runs.
            procName = "预算申请扣减";
            // The budget work runs inside the delegate handed to ExecTx; this method itself
            // returns true in every case, so a refusal reaches the caller only as an exception
            // thrown by the budget code.
            this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, category, false, 0);
                return true;
            });
            return true;
        }

        //预算申请返还
        public bool BudgetReturn()
        {
            // Same apply stage as BudgetApply, with isreturn=true to reverse it.
            string category = "0";
            procName = "预算申请返还";
            this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, category, true, 0);
                return true;
            });
            return true;
        }

        //预算支付扣减
        public bool BudgetDeduction() {
            // Category "1" selects the payment stage for every way except OTM, which ignores
            // category and always works with PAY records.
            string category = "1";
            bool isreturn = false;
            procName = "预算支付扣减";
            this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, category, isreturn, 0);
                return true;
            });
            return true;
        }
        //预算支付返还
        public bool BudgetDeductionReturn()
        {
            // Payment-stage reversal; in RecordAccountMutil this cancels the PAY record and gives
            // its amount back to the apply record.
            string category = "1";
            bool isreturn = true;
            procName = "预算支付返还";
            this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, category, isreturn, 0);
                return true;
            });
            return true;
        }

        //预算申请/支付扣减(事后单据-报销借款、资金支付申请单)
        //只进行支付扣减，并反写申请扣减(事前和事后)
        public bool BudgetAll() {
            // Combined entry for documents that carry both stages; BudgetAllDeduction sets isAll
            // and runs both categories in one delegate.
            bool isreturn = false;
            procName = "预算申请支付扣减";
            this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                BudgetAllDeduction(isreturn);
                return true;
            });
            return true;
        }
        //预算申请/支付返还
        //只进行支付返还，并反写申请返还(事前和事后)
        public bool BudgetAllReturn()
        {
            bool isreturn = true;
            procName = "预算申请支付返还";
            this.RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                BudgetAllDeduction(isreturn);
                return true;
            });
            return true;
        }

        /// <summary>
        /// Runs both stages for the current document, in an order that depends on the direction.
        /// </summary>
        private void BudgetAllDeduction(bool isreturn) {
            // isAll makes RecordAccountMutil look up the APPLY record under this document's own ID
            // and type instead of the related document's; it is not reset in this method.
            this.isAll = true;
            if (isreturn)
            {
                // Reversal handles the payment stage before the apply stage, the mirror of the
                // deduction order below, so the payment record drawn from the apply record is
                // undone first.
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, "1", isreturn, 0);
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, "0", isreturn, 0);
            }
            else
            {
                // Deduction records the apply stage first, so an APPLY ledger row for this
                // document already exists when the payment stage looks it up (as
                // RecordAccountMutil does when isAll is set).
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, "0", isreturn, 0);
                BudgetDeductionTrue(base.DocType, base.CurrentRecordID, "1", isreturn, 0);
            }
        }




        #endregion


        /// <summary>
        /// Central dispatcher. It resolves the budget configuration for doctype and returns early
        /// when the control expression says so. Then, for the configured way, it collects the
        /// source rows and for each one records (operatetype 0), checks (1, BudgetValidTrue or
        /// BudgetValidMutilTrue) or invalidates (2, InvalidAccount). Along the way it sets
        /// mainTable, way, IsMultiple and the field, table, relation and parent fields that the
        /// called methods read. It returns true whenever it does not throw.
        /// </summary>
        private bool BudgetDeductionTrue(string doctype, decimal docid, string category, bool isreturn, int operatetype)
        {
            SelvaNo.Base.PanReceiptType receipttype = this.RunServerFunction.CardFunction.GetReceiptTypeByDocType(doctype);//当前单据类型
            // mainTable is stored in a field; the GLMXKJ, GLKJ, MXKJ, JZFK, QTZC and default
            // branches build their queries or loads from it.
            mainTable = receipttype.Sheet.GetMainPartSheet().Card.Name;
            // docData is used only to evaluate the configuration's condition and control
            // expressions.
            DataTable docData = this.RunServerFunction.DBFunction.GetCardData(mainTable, docid);//当前单据数据

            //获取预算扣减配置信息
            string sql = "select a.name,a.doctype,g.*,l.valuecode from c_budgetconfig g left join ad_menutree a on g.code_xid=a.id left join d_parameter_line l on g.category_xid = l.id  where doctype = '" + SqlText(doctype) + "'";
            // doctype is passed through SqlText before being concatenated; the join to
            // d_parameter_line supplies valuecode, which becomes the calculation way.
            DataTable bdtable = GetDataTableBySql(sql);
            // Only a null result is caught here; an empty table falls through to the dr == null
            // check below.
            if (bdtable == null) {
                throw new Exception(base.DocType + "：未查询到预算配置信息！");
            }
            DataRow dr = null;
            // Selection rule: the first row whose DocConditionPSM evaluates true wins and stops
            // the loop. Rows without a condition are taken but the loop continues, so a later
            // unconditional row replaces an earlier one, and a later matching conditional row
            // overrides both. Example: rows A (no condition), B (condition false), C (no
            // condition) give C; rows A (no condition), B (condition true) give B.
            foreach (DataRow row in bdtable.Rows) {
                if (!string.IsNullOrEmpty(row["DocConditionPSM"].ToString())) {
                    // The stored expression is evaluated with its parameter string against the
                    // current document's data.
                    bool flag = this.RunServerFunction.DBFunction.DealBoolExpression(docData, row["DocConditionPSM"].ToString(), row["DocConditionParam"].ToString());
                    if (flag) {
                        dr = row;
                        break;
                    }
                }
                else {
                    dr = row;
                }
            }
            // Reached when the configuration table is empty or every row has a condition that
            // evaluated false.
            if (dr == null)
            {
                throw new Exception(doctype + "：未查询到预算配置信息！");
            }
            // way is the valuecode from d_parameter_line and drives the switch below; IsMultiple
            // is stored in a field and nothing below reads it.
            way = dr["valuecode"].ToString();
            IsMultiple = dr["IsMultiple"].ToString();
            // When a control expression is configured and evaluates true for this document, the
            // method returns before any budget work, so nothing is recorded, checked or
            // invalidated for it.
            string psm = dr["IsCtlBudgetPSM"].ToString();//单据类型下控制表达式
            if (!string.IsNullOrEmpty(psm)) {
                object args = dr["IsCtlBudgetParam"].ToString();
                bool flag = this.RunServerFunction.DBFunction.DealBoolExpression(docData, dr["IsCtlBudgetPSM"].ToString(), args);
                if (flag) {
                    return true;
                }
            }    

            DataRow detailrow = null;//明细数据
            DataRow relationrow = null; //关联单据主表数据（行）
            DataTable relationtable = null;//关联单据明细表数据（表）
            DataRow reldetailrow = null;//关联单据明细表数据（行）
            SelvaNo.Base.PanReceiptType recRT = null;
            string way1 = way;

            // Each way decides where the amounts and the budget links come from: the document's
            // own main or detail rows, a related document's main or detail rows, a payment
            // application, an expense application, or a contract's application record.
            switch (way1)//way:预算核算方法
            {
                // OTM: each detail line of this document is joined to the related document's
                // detail line it points at through RelationDField; the related line supplies
                // budget_xid, BudgetOrgId and its parent document ID.
                case "OTM": //关联明细扣减
                    relationDocType = dr["RelationDocType"].ToString();//关联单据类型 
                    recRT = this.RunServerFunction.CardFunction.GetReceiptTypeByDocType(relationDocType);
                    if (recRT == null)
                        throw new Exception("未查询到关联单据信息");

                    relationTable = recRT.Sheet.GetMainPartSheet().Card.Name;//关联单据主表名
                    // relationDTable and relationDField are declared in this switch section; C#
                    // switch sections share one scope, so the GLMXKJ section assigns the same
                    // variables without redeclaring them.
                    string relationDTable = dr["RelationDTable"].ToString();//关联单据明细表名(合同执行登记单：C_ContractAccountL)
                    string relationDField = dr["RelationDField"].ToString();//关联单据明细关联字段（物资进销存单：SOURCESHEET_XID）
                    relationField = dr["RelationField"].ToString();
                    applyField = dr["ApplyField"].ToString();
                    payField = dr["PayField"].ToString();
                    detailTable = dr["DocDetailTable"].ToString();
                    // These configured names are concatenated into SQL, so all three must be
                    // present; relationField, applyField and payField are not checked.
                    if (string.IsNullOrEmpty(detailTable)) {
                        throw new Exception("当前单据明细表表名未维护！");
                    }
                    if (string.IsNullOrEmpty(relationDTable)) {
                        throw new Exception("关联单据明细表表名未维护！");
                    }
                    if (string.IsNullOrEmpty(relationDField)) {
                        throw new Exception("当前单据明细表记录关联事前明细字段未维护！");
                    }
                    // Aliases give each row docid (this document's detail line), id and applyid
                    // (both the related detail line), parentdocid (the related document),
                    // budget_xid and budgetorgid.
                    sql = "select d.id docid,r.id,d." + applyField + ",d." + payField + ",r.id applyid,r.sheetpointer_xid parentdocid,r.budget_xid,r.budgetorgid from " + detailTable + " d " +
                        " left join " + relationDTable + " r on r.id=d." + relationDField + " where d.sheetpointer_xid=" + docid.ToString();
                    bdtable = GetDataTableBySql(sql);
                    // parentDocID and parentDocType name this document as the parent of the ledger
                    // rows RecordAccountMutil inserts.
                    parentDocID = docid.ToString();
                    parentDocType = doctype;

                    if (bdtable == null)
                        throw new Exception("未查询到预算相关信息！");


                    // relationDocID and applyid are overwritten for each line, so they always
                    // describe the line being processed.
                    foreach (DataRow r in bdtable.Rows)
                    {
                        relationDocID = r["parentdocid"].ToString();
                        applyid = r["applyid"].ToString();
                        DataRow budget = this.GetSingeCardData(budgetTable, r["budget_xid"].ToString());//预算
                        // Only 按总额控制 and 按部门分解 are handled; any other BudgeType leaves the line
                        // untouched.
                        switch (budget["BudgeType"].ToString())
                        {
                            case "按总额控制":
                                // OTM lines are recorded under their own detail ID (docid) through
                                // RecordAccountMutil, and InvalidAccount always receives PAY
                                // whatever the category.
                                if (operatetype == 0)
                                    RecordAccountMutil(budgetTable, accountTable, r["docid"].ToString(), doctype, relationDocType, r, budget, isreturn);
                                else if (operatetype == 1)
                                    BudgetValidMutilTrue(accountTable, r, r["budget_xid"].ToString(), doctype);
                                else if (operatetype == 2)
                                    InvalidAccount(doctype, decimal.Parse(r["docid"].ToString()), r, PAY);
                                break;
                            case "按部门分解":

                                // For a department split, RecordOrgAccountMutil charges both the
                                // department share and the overall budget, and the validity check
                                // reads the department ledger table.
                                DataRow budgetorg = this.GetSingeCardData(budgetTableOrg, r["BudgetOrgId"].ToString());//预算部门
                                if (operatetype == 0)
                                    RecordOrgAccountMutil(r["docid"].ToString(), doctype, relationDocType, r, budget, budgetorg, isreturn);
                                else if (operatetype == 1)
                                    BudgetValidMutilTrue(accountTableOrg, r, r["budget_xid"].ToString(), doctype);
                                else if (operatetype == 2)
                                    InvalidAccount(doctype, decimal.Parse(r["docid"].ToString()), r, PAY);

                                break;
                        }

                    }
                    break;
                // GLMXKJ: same line-to-line link as OTM, but queried from the main table outward
                // and recorded through RecordAccount, which receives category, so the apply and
                // payment stages are kept apart.
                case "GLMXKJ": //关联明细扣减
                    relationDocType = dr["RelationDocType"].ToString();//关联单据类型 
                    recRT = this.RunServerFunction.CardFunction.GetReceiptTypeByDocType(relationDocType);
                    if (recRT == null)
                        throw new Exception("关联明细扣减：未查询到关联单据信息");

                    relationTable = recRT.Sheet.GetMainPartSheet().Card.Name;//关联单据主表名
                    relationDTable = dr["RelationDTable"].ToString();//关联单据明细表名(合同执行登记单：C_ContractAccountL)
                    relationDField = dr["RelationDField"].ToString();//关联单据明细关联字段（物资进销存单：SOURCESHEET_XID）
                    relationField = dr["RelationField"].ToString();
                    applyField = dr["ApplyField"].ToString();
                    payField = dr["PayField"].ToString();
                    detailTable = dr["DocDetailTable"].ToString();
                    if (string.IsNullOrEmpty(detailTable)) {
                        throw new Exception("当前单据明细表表名未维护！");
                    }
                    if (string.IsNullOrEmpty(relationDTable)) {
                        throw new Exception("关联单据明细表表名未维护！");
                    }
                    if (string.IsNullOrEmpty(relationDField)) {
                        throw new Exception("当前单据明细表记录关联事前明细字段未维护！");
                    }
                    // Here the rows expose id (this document's detail line) rather than docid, and
                    // that id becomes the document ID passed to RecordAccount and InvalidAccount.
                    sql = "select d.id,d." + applyField + ",d." + payField + ",r.id applyid,r.sheetpointer_xid parentdocid,r.budget_xid,r.budgetorgid from " + mainTable + " m " +
                        " left join " + detailTable + " d on m.id=d.sheetpointer_xid" + " left join " + relationDTable + " r on r.id=d." + relationDField + " where m.id=" + docid.ToString();
                    bdtable = GetDataTableBySql(sql);
                    parentDocID = docid.ToString();
                    parentDocType = doctype;
                    foreach (DataRow r in bdtable.Rows)
                    {
                        relationDocID = r["parentdocid"].ToString();
                        applyid = r["applyid"].ToString();
                        DataRow budget = this.GetSingeCardData(budgetTable, r["budget_xid"].ToString());//预算
                        switch (budget["BudgeType"].ToString())
                        {
                            case "按总额控制":
                                if (operatetype == 0)
                                    RecordAccount(budgetTable, accountTable, r["id"].ToString(), this.DocType, relationDocType, r, budget, category, isreturn);
                                else if (operatetype == 1)
                                    BudgetValidTrue(r, r["budget_xid"].ToString(), category);
                                else if (operatetype == 2)
                                    InvalidAccount(doctype, decimal.Parse(r["id"].ToString()), r, PAY);
                                break;
                            case "按部门分解":
                                // The department branch loads the share by BudgetOrgId; validation
                                // uses BudgetValidTrue with the category for both budget types.
                                DataRow budgetorg = this.GetSingeCardData(budgetTableOrg, r["BudgetOrgId"].ToString());//预算部门
                                if (operatetype == 0)
                                    RecordOrgAccount(r["id"].ToString(), this.DocType, relationDocType, r, budget, budgetorg, category, isreturn);
                                else if (operatetype == 1)
                                    BudgetValidTrue(r, r["budget_xid"].ToString(), category);
                                else if (operatetype == 2)
                                    InvalidAccount(doctype, decimal.Parse(r["id"].ToString()), r, PAY);
                                break;
                        }

                    }
                    break;
                // GLKJ: this document's main record points at the related document's main record
                // through relationField; the apply amount is read from the related record, the
                // payment amount from this one.
                case "GLKJ":  //关联扣减

                    relationDocType = dr["RelationDocType"].ToString();//关联单据类型 
                    recRT = this.RunServerFunction.CardFunction.GetReceiptTypeByDocType(relationDocType);
                    if (recRT == null)
                        throw new Exception("关联扣减：未查询到关联单据信息");

                    relationTable = recRT.Sheet.GetMainPartSheet().Card.Name;//关联单据主表名
                    relationField = dr["RelationField"].ToString();
                    applyField = dr["ApplyField"].ToString();
                    payField = dr["PayField"].ToString();
                    sql = " select  m.id,r.id applyid,r." + applyField + ",m." + payField + ",r.budget_xid,r.budgetorgid from " + mainTable + " m" +
                                " left join " + relationTable + " r on  m." + relationField + " =r.id where m.id=" + docid.ToString() + "";
                    bdtable = GetDataTableBySql(sql);
                    // Both a null and an empty result throw, and only the first row is used after
                    // that.
                    if (bdtable == null || bdtable.Rows.Count < 1)
                    {
                        throw new Exception(procName + "：未查询到关联单据信息！");
                    }
                    relationrow = bdtable.Rows[0];
                    // Recorded under this document's ID; InvalidAccount gets APPLY for category
                    // "0" and "付款" otherwise.
                    if (operatetype == 0)
                        BudgetTrue(doctype, relationDocType, docid.ToString(), relationrow, category, isreturn);
                    else if (operatetype == 1)
                        BudgetValidTrue(relationrow, relationrow["budget_xid"].ToString(), category);
                    else if (operatetype == 2)
                        InvalidAccount(doctype, docid, relationrow, category == "0" ? APPLY : "付款");

                    break;
                // MXKJ: each of this document's own detail rows carries budget_xid and both amount
                // fields, and is recorded under its own detail ID.
                case "MXKJ": //明细扣减
                    detailTable = dr["DocDetailTable"].ToString();
                    applyField = dr["ApplyField"].ToString();
                    payField = dr["PayField"].ToString();

                    sql = "select d.* from " + mainTable + " m" +
                        " left join " + detailTable + " d  on m.id=d.sheetpointer_xid  where m.id=" + docid.ToString() + "";
                    bdtable = GetDataTableBySql(sql);
                    parentDocType = doctype;
                    parentDocID = docid.ToString();
                    if (bdtable == null || bdtable.Rows.Count < 1)
                    {
                        throw new Exception(procName + "：未查询到明细单据信息！");
                    }
                    foreach (DataRow r in bdtable.Rows)
                    {
                        if (operatetype == 0)
                        {
                            // relationDocType is read from configuration on every pass and has the
                            // same value each time.
                            relationDocType = dr["RelationDocType"].ToString();
                            BudgetTrue(doctype, relationDocType, r["id"].ToString(), r, category, isreturn);
                        }
                        else if (operatetype == 1)
                            BudgetValidTrue(r, r["budget_xid"].ToString(), category);
                        else if (operatetype == 2)
                            InvalidAccount(doctype, decimal.Parse(r["id"].ToString()), r, category == "0" ? APPLY : "付款");
                    }
                    break;
                // JZFK: the detail lines are matched to payment application records by billcode,
                // and each match supplies the budget links.
                case "JZFK": //借支付款
                    detailTable = dr["DocDetailTable"].ToString();
                    payField = dr["PayField"].ToString();
                    applyField = dr["ApplyField"].ToString();
                    DataRow parentdoc = GetSingeCardData(mainTable, docid.ToString());
                    // The fund type is found through the document's DocType_xid; its doctype
                    // column gives the payment application type, which is also kept in
                    // fundSetPayApplyDocType.
                    DataRow fundSet = this.RunServerFunction.DBFunction.GetCardData("Rate_FundDocType", decimal.Parse(parentdoc["DocType_xid"].ToString())).Rows[0];
                    string paydoctype = fundSet["doctype"].ToString();
                    fundSetPayApplyDocType = paydoctype;
                    SelvaNo.Base.PanReceiptType payDoc = this.RunServerFunction.CardFunction.GetReceiptTypeByDocType(paydoctype);
                    string payTable = payDoc.Sheet.GetMainPartSheet().Card.Name;//资金支付申请单主表名
                    parentDocType = doctype;
                    parentDocID = docid.ToString();
                    sql = "select  p.id,d." + payField + ",d." + applyField + ",p.budget_xid,p.budgetorgid from " + mainTable + " m" +
                        " left join " + detailTable + " d  on m.id=d.sheetpointer_xid" +
                        " left join " + payTable + " p on p.billcode=d.billcode" + "   where m.id=" + docid.ToString() + "";
                    bdtable = GetDataTableBySql(sql);
                    if (bdtable == null || bdtable.Rows.Count < 1)
                    {
                        throw new Exception(procName + "：未查询到关联单据信息！");
                    }
                    foreach (DataRow r in bdtable.Rows)
                    {
                        if (operatetype == 0)
                            BudgetTrue(paydoctype, "", r["id"].ToString(), r, category, isreturn);
                        else if (operatetype == 1)
                            BudgetValidTrue(r, r["budget_xid"].ToString(), category);
                        else if (operatetype == 2)
                            InvalidAccount(doctype, docid, r, category == "0" ? APPLY : "付款");
                    }
                    break;
                // QTZC: when IsSJSQ is Y, the other-cost document is linked to an expense
                // application that supplies the budget links and the apply amount, while this
                // document supplies PaymentAmount; otherwise the main row supplies everything.
                case "QTZC": //其他支出
                    DataRow pdRow = this.RunServerFunction.DBFunction.GetCardData(mainTable, docid).Rows[0];
                    if (pdRow["IsSJSQ"].ToString() == "Y")
                    {
                        applyField = "ApplyAmount";
                        payField = "PaymentAmount";
                        string relationDocType1 = "其他支出申请";
                        // ApplyCode_xID links the two records; the application's id comes back as
                        // id and the same link value as applyid.
                        sql = " select  r.id,r." + applyField + ",m." + payField + ",r.budget_xid,r.budgetorgid,m.applycode_xid as applyid from Rate_OtherCosts m" +
                                        " left join Fund_ExpendApply r on  m.ApplyCode_xID =r.id" +
                                        " where m.id=" + docid.ToString() + "";
                        // The query runs directly through DataSetCreate, and only its first row is
                        // used.
                        bdtable = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                        relationrow = bdtable.Rows[0];
                        DataRow applyBudget = this.GetSingeCardData(budgetTable, relationrow["budget_xid"].ToString());//预算
                        switch (applyBudget["BudgeType"].ToString())
                        {
                            case "按总额控制":
                                if (operatetype == 0)
                                    this.RecordAccount(budgetTable, accountTable, docid.ToString(), doctype, relationDocType1, relationrow, applyBudget, category, isreturn);
                                else if (operatetype == 1)
                                    BudgetValidTrue(relationrow, relationrow["budget_xid"].ToString(), category);
                                else if (operatetype == 2)
                                    InvalidAccount(doctype, docid, pdRow, category == "0" ? APPLY : "付款");
                                break;
                            case "按部门分解":
                                if (operatetype == 0)
                                {
                                    DataRow budgetorg = this.GetSingeCardData(budgetTableOrg, relationrow["BudgetOrgId"].ToString());//预算部门
                                    this.RecordOrgAccount(docid.ToString(), doctype, relationDocType1, relationrow, applyBudget, budgetorg, category, isreturn);
                                }
                                else if (operatetype == 1)
                                    BudgetValidTrue(relationrow, relationrow["budget_xid"].ToString(), category);
                                else if (operatetype == 2)
                                    InvalidAccount(doctype, docid, pdRow, category == "0" ? APPLY : "付款");
                                break;
                        }
                    }
                    else
                    {
                        // With no linked application, the apply and payment amounts are both read
                        // from PaymentAmount.
                        applyField = "PaymentAmount";
                        payField = "PaymentAmount";
                        if (operatetype == 0)
                            BudgetTrue(doctype, "", docid.ToString(), pdRow, category, isreturn);
                        else if (operatetype == 1)
                            BudgetValidTrue(pdRow, pdRow["budget_xid"].ToString(), category);
                        else if (operatetype == 2)
                            InvalidAccount(doctype, docid, pdRow, category == "0" ? APPLY : "付款");
                    }
                    break;
                // QTCLHT: from this contract document the code follows ContractCode_xID to
                // C_ContractAccount and its billcode_xid to C_ContractApproval; ContractSource
                // then picks the query that finds the RATE_OTHERAPPLY record carrying budget_xid
                // and BudgetOrgId.
                case "QTCLHT":  //合同结算
                    payField = dr["PayField"].ToString();
                    applyField = dr["ApplyField"].ToString();
                    // The contract document is read from base.CardName by docid, not from
                    // mainTable.
                    DataRow cot = this.RunServerFunction.DBFunction.GetCardData(base.CardName, docid).Rows[0];
                    if (cot == null)
                    {
                        throw new Exception(procName + "：单据信息查询出错");
                    }
                    DataTable cotAccount = this.RunServerFunction.DBFunction.GetCardData("C_ContractAccount", decimal.Parse(cot["ContractCode_xID"].ToString()));
                    DataRow cotApproval = this.RunServerFunction.DBFunction.GetCardData("C_ContractApproval", decimal.Parse(cotAccount.Rows[0]["billcode_xid"].ToString())).Rows[0];
                    sql = "";
                    // Only these three source values build a query.
                    switch (cotApproval["ContractSource"].ToString())
                    {
                        case "其他支出":
                            sql = "select a.* from RATE_OTHERAPPLY a where a.billcode = '" + SqlText(cotApproval["ApplyCode"].ToString()) + "'";
                            break;
                        case "自行采购":
                            sql = "select o.* from Rate_ComSelfApply a left join RATE_OTHERAPPLY o on o.ID=a.APPLYCODE_XID where a.billcode = '" + SqlText(cotApproval["ApplyCode"].ToString()) + "'";
                            break;
                        case "委托招标":
                            sql = " select  o.* from Rate_ComBiddingApply a left join RATE_OTHERAPPLY o on o.ID=a.APPLYCODE_XID where a.billcode ='" + SqlText(cotApproval["ApplyCode"].ToString()) + "'";
                            break;
                    }
                    DataTable cotDt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    if (cotDt.Rows.Count == 0)
                    {
                        throw new Exception(procName + "：未查询到其他支出申请信息！");
                    }
                    // relationrow holds the budget definition row here, not a related document;
                    // the document row cot is passed as the data row to record.
                    relationrow = this.GetSingeCardData(budgetTable, cotDt.Rows[0]["budget_xid"].ToString());
                    if (operatetype == 0)
                    {
                        switch (relationrow["BudgeType"].ToString())
                        {
                            case "按总额控制":
                                this.RecordAccount(budgetTable, accountTable, docid.ToString(), doctype, "", cot, relationrow, category, isreturn);
                                break;
                            case "按部门分解":
                                DataRow budgetorg = this.GetSingeCardData(budgetTableOrg, cotDt.Rows[0]["BudgetOrgId"].ToString());//预算部门
                                this.RecordOrgAccount(docid.ToString(), doctype, "", cot, relationrow, budgetorg, category, isreturn);
                                break;
                        }
                    }
                    else if (operatetype == 1)
                        BudgetValidTrue(cot, cotDt.Rows[0]["budget_xid"].ToString(), category);
                    else if (operatetype == 2)
                        InvalidAccount(doctype, docid, cot, category == "0" ? APPLY : "付款");
                    break;
                // QTHTLY: same contract chain as QTCLHT, but the source is read as a
                // D_Parameter_Line value code; only 001 and 003 build queries, and any other code
                // leaves bdtable null so the check below throws.
                case "QTHTLY": //合同领用
                    payField = dr["PayField"].ToString();
                    applyField = dr["ApplyField"].ToString();
                    // cot, cotAccount and cotApproval are the variables declared in the QTCLHT
                    // section, reused through the shared switch scope.
                    cot = this.RunServerFunction.DBFunction.GetCardData(base.CardName, docid).Rows[0];
                    if (cot == null)
                    {
                        throw new Exception(procName + "：单据信息查询出错");
                    }
                    cotAccount = this.RunServerFunction.DBFunction.GetCardData("C_ContractAccount", decimal.Parse(cot["ContractCode_xID"].ToString()));
                    cotApproval = this.RunServerFunction.DBFunction.GetCardData("C_ContractApproval", decimal.Parse(cotAccount.Rows[0]["billcode_xid"].ToString())).Rows[0];
                    var contsource = (PanSchema.DomainObject.D_PARAMETER_LINE)this.RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(cotApproval["ContractSource_XID"].ToString()));
                    bdtable = null;
                    switch (contsource.ValueCode)
                    {
                        case "001":

                            detailTable = dr["DocDetailTable"].ToString();
                            applyField = "PaymentAmount";
                            payField = "PaymentAmount";
                            // Lines come from the purchase request detail reached through
                            // approval, contract account and settlement, where ly.id is this
                            // document; PaymentAmount is also returned under the name ApplyAmount.
                            sql = @"  select d.id,d.PaymentAmount ApplyAmount,d.PaymentAmount,d.budget_xid,d.budgetorgid from 
                                     Pur_BuyApply m left join Pur_BuyApplyL d  on m.id = d.sheetpointer_xid left join C_ContractApproval ht on m.id = ht.applyid
                                     left join C_CONTRACTACCOUNT t on t.BILLCODE_XID = ht.id
                                     left join C_ContractSettleApply ly on ly.CONTRACTCODE_XID = t.id where ly.id = " + docid.ToString();
                            bdtable = GetDataTableBySql(sql);
                            parentDocType = doctype;
                            parentDocID = docid.ToString();
                            break;
                        case "003":
                            parentDocType = doctype;
                            parentDocID = docid.ToString();
                            // The settlement record itself supplies both amounts, with the budget
                            // links taken from the contract approval.
                            sql = "select  m.id,m.applicationamount,m.paymentamount,l.budget_xid,l.budgetorgid from C_CONTRACTSETTLEAPPLY m left join c_contractaccount t on t.id = m.contractcode_xid left join c_contractapproval l on t.billcode_xid = l.id  where m.id = " + docid.ToString();
                            bdtable = GetDataTableBySql(sql);
                            applyField = "applicationamount";
                            payField = "paymentamount";
                            break;
                    }


                    if (bdtable == null || bdtable.Rows.Count < 1)
                    {
                        throw new Exception(procName + "：未查询到明细单据信息！");
                    }
                    foreach (DataRow r in bdtable.Rows)
                    {
                        if (operatetype == 0)
                            BudgetTrue(doctype, "", r["id"].ToString(), r, category, isreturn);
                        else if (operatetype == 1)
                            BudgetValidTrue(cot, r["budget_xid"].ToString(), category);
                        else if (operatetype == 2)
                            InvalidAccount(doctype, docid, cot, category == "0" ? APPLY : "付款");
                    }
                    break;
                // default: the document's main row is both the amount source and the budget link,
                // and is recorded under the document ID.
                default:
                    applyField = dr["ApplyField"].ToString();
                    payField = dr["PayField"].ToString();
                    DataRow dataRow = this.GetSingeCardData(mainTable, docid.ToString());
                    if (operatetype == 0)
                        BudgetTrue(doctype, "", docid.ToString(), dataRow, category, isreturn);
                    else if (operatetype == 1)
                        BudgetValidTrue(dataRow, dataRow["budget_xid"].ToString(), category);
                    else if (operatetype == 2)
                        InvalidAccount(doctype, docid, dataRow, category == "0" ? APPLY : "付款");
                    break;
            }
            return true;
        }


        /// <summary>
        /// Payment-stage recording against one budget row (overall or department share) for one
        /// data row. It loads the budget's frozen and used balances into fields, finds the matching
        /// APPLY ledger record, and moves the payment amount between that record's FrozenRemain and
        /// the budget's IsUsedAmount and IsUsedRemain. A repeat call is skipped when IsExistsAcc or
        /// IsExistsReturn reports an existing record.
        /// </summary>
        private void RecordAccountMutil(string budgetTable, string accountTable, string docid, string doctype, string relationDoctype, DataRow docrow, DataRow budget, bool isreturn)
        {

            //接收数据
            FrozenRemain = decimal.Parse(budget["FrozenRemain"].ToString());
            FrozenAmount = decimal.Parse(budget["FrozenAmount"].ToString());
            IsUsedAmount = decimal.Parse(budget["IsUsedAmount"].ToString());
            IsUsedRemain = decimal.Parse(budget["IsUsedRemain"].ToString());
            AjustAmount = 0;//调整金额 

            DataRow hasRow = null;//是否已存在当前支付或返还记录
            DataTable dAcc = null;//是否已存在当前支付或返还记录(台账表明细)
            decimal Amount = 0, dFrozenRemain = 0;
            AlveLix.LogHelper.TextLogger.WriteLog("Budget", "单据类型：" + doctype + ", 单据ID" + docid + ",操作" + procName);
            // Parsed before the branch, so a blank or non-numeric pay amount throws a
            // FormatException even on a return, where p is not used.
            decimal p = decimal.Parse(docrow[payField].ToString());//扣减支付金额
            if (isreturn)//支付返还
            {

                // When IsExistsReturn reports true, the reversal is skipped, so running it again
                // changes nothing.
                if (IsExistsReturn(accountTable, docid, doctype, budget["id"].ToString(), PAY, out dAcc))
                {
                    return;
                }
                // The APPLY record is looked up under this document when isAll is set or no
                // relation type is given; otherwise under docrow["id"] and the relation type,
                // which in OTM is the related document's detail line.
                if (isAll)
                {
                    hasRow = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), APPLY);//事前记录
                }
                else
                {
                    if (!string.IsNullOrEmpty(relationDoctype))
                    {

                        hasRow = GetAccountData(accountTable, docrow["id"].ToString(), relationDoctype, budget["id"].ToString(), APPLY);//事前记录
                    }
                    else
                    {

                        hasRow = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), APPLY);//事前记录
                    }
                }
                Amount = decimal.Parse(hasRow["amount"].ToString());
                dFrozenRemain = decimal.Parse(hasRow["FrozenRemain"].ToString());

                // Reversal cancels this document's PAY record and gives its amount back. Example:
                // apply FrozenRemain 300, PAY amount 200, budget IsUsedAmount 1000 and
                // IsUsedRemain 4000 become 500, 800 and 4200; FrozenAmount and FrozenRemain are
                // written back as read.
                DataRow pp = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), PAY);//事后记录
                CnacelAccount(accountTable, pp["id"].ToString());//事后的作废
                dFrozenRemain += decimal.Parse(pp["amount"].ToString());//事前的冻结剩余加上事后的支付金额或返还金额
                IsUsedAmount -= decimal.Parse(pp["amount"].ToString());
                IsUsedRemain += decimal.Parse(pp["amount"].ToString());
                //刷新事前
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + accountTable + " set FrozenRemain=" + dFrozenRemain.ToString() + "  where id=" + hasRow["id"].ToString());

                //刷新预算定义
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + budgetTable + " set FrozenAmount=" + FrozenAmount.ToString() + ",FrozenRemain=" + FrozenRemain.ToString() + ",IsUsedAmount=" + IsUsedAmount.ToString() + ",IsUsedRemain = " + IsUsedRemain.ToString() + " where id=" + budget["id"].ToString());
            }
            else
            {

                // Deduction is skipped when IsExistsAcc finds a PAY record for this document and
                // budget, so running it again does not charge twice.
                if (IsExistsAcc(accountTable, docid, doctype, budget["id"].ToString(), PAY, out dAcc))
                {
                    return;
                }
                // Two limits apply: the amount may exceed neither the budget's IsUsedRemain nor
                // the APPLY record's FrozenRemain checked below.
                if (p > IsUsedRemain)
                {
                    throw new Exception(procName + ":单据支付金额大于预算已支付剩余金额,无法完成支付操作!");
                }

                if (isAll)
                {
                    hasRow = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), APPLY);//事前记录
                }
                else
                {
                    if (!string.IsNullOrEmpty(relationDoctype))
                    {

                        hasRow = GetAccountData(accountTable, docrow["id"].ToString(), relationDoctype, budget["id"].ToString(), APPLY);//事前记录
                    }
                    else
                    {

                        hasRow = GetAccountData(accountTable, docid, doctype, budget["id"].ToString(), APPLY);//事前记录
                    }
                }
                Amount = decimal.Parse(hasRow["amount"].ToString());
                dFrozenRemain = decimal.Parse(hasRow["FrozenRemain"].ToString());
                if (p > dFrozenRemain)
                {
                    throw new Exception(procName + ":单据支付金额大于事前申请剩余金额,无法完成支付操作!");
                }

                // Example: p 200 with FrozenRemain 500 and IsUsedRemain 4000 passes both checks;
                // the APPLY record drops to 300, a 200 PAY row is inserted with the parent
                // document and budget id, IsUsedAmount rises from 1000 to 1200, and IsUsedRemain
                // falls to 3800.
                dFrozenRemain -= p;
                //刷新事前记录
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + accountTable + " set  FrozenRemain =  " + dFrozenRemain.ToString() + " where id=" + hasRow["id"].ToString());
                //插入事后记录

                InsertAccount(accountTable, docid, doctype, p, PAY, "N", "N", "", parentDocID, parentDocType, "0", budget["id"].ToString());
                IsUsedAmount += p;
                IsUsedRemain -= p;
                //刷新台账定义
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + budgetTable + " set IsUsedAmount=" + IsUsedAmount.ToString() + ",IsUsedRemain =  " + IsUsedRemain.ToString() + " where id=" + budget["id"].ToString());
            }

        }
        /// <summary>
        /// Charges the department share first, then the overall budget, with the same line and
        /// amounts; each call runs its own existence checks and limits. The share row is passed in
        /// as the budget, so its id keys the department ledger rows.
        /// </summary>
        private void RecordOrgAccountMutil(string docid, string doctype, string relationDoctype, DataRow docrow, DataRow budget, DataRow budgetorg, bool isreturn)

        {
            RecordAccountMutil(budgetTableOrg, accountTableOrg, docid, doctype, relationDoctype, docrow, budgetorg, isreturn);
            RecordAccountMutil(budgetTable, accountTable, docid, doctype, relationDoctype, docrow, budget, isreturn);
        }

        /// <summary>
        /// Sends one data row to RecordAccount or RecordOrgAccount according to the BudgeType of
        /// the budget named in its budget_xid; 按总额控制 and 按项目控制 share the non-department path, and
        /// any other type records nothing. It returns true whenever it does not throw.
        /// </summary>
        private bool BudgetTrue(string doctype, string relationDoctype, string docid, DataRow docrow, string category, bool isreturn)
        {
            if (docrow == null)
            {
                throw new Exception(procName + "：单据信息查询出错");
            }
            var budget = this.GetSingeCardData(budgetTable, docrow["budget_xid"].ToString());//预算
            switch (budget["BudgeType"].ToString())
            {
                case "按总额控制":
                case "按项目控制":
                    this.RecordAccount(budgetTable, accountTable, docid, doctype, relationDoctype, docrow, budget, category, isreturn);
                    break;
                case "按部门分解":

                    DataRow budgetorg = this.GetSingeCardData(budgetTableOrg, docrow["BudgetOrgId"].ToString());//预算部门
                    this.RecordOrgAccount(docid, doctype, relationDoctype, docrow, budget, budgetorg, category, isreturn);
                    break;
            }
            return true;
        }

    }
}
