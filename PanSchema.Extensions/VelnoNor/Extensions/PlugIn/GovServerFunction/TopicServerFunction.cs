/*
 * Server plug-in functions for research-topic (课题) budgets, each bound to a document type and run
 * against the current record id. Most public entry points wrap a private worker in
 * DBFunction.ExecTx, then log and rethrow any failure as a new Exception that carries only the
 * message. The workers look up dictionary rows (the 'R_Annual' year, the 'YSZJLY' funds source,
 * budget type 'xmkz', cost-item class '001'), then create or add to rate_budgetaccount rows for
 * the topic's cost-item line. New budget codes come from the 'yyyy-' prefixed
 * RATE_BUDGETACCOUNT_BUDGETCODE row in ad_sequence, reserved up front by row count. Other
 * functions keep the topic's planned, used and remaining totals, split ledger rows, history,
 * notices and project-user authorization in step. SqlText doubles single quotes in values spliced
 * into SQL literals.
 */
using System;
using System.Linq;
using AlveLix.DBOperation;
using PanServerExternalFunction;
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using System.Data;
using VelnoNor;

using PanSchema.DomainObject;
using Nullables;
using System.Collections.Specialized;
using PanServerExternalFunction.Business;
using VelnoNor.ExternalServiceInterface;

using System.Web;

namespace VelnoNor.Extensions.PlugIn.GovServerFunction
{
    /// <summary>
    /// 课题管理功能
    /// </summary>
    [PanPluginClassAttr]
    public class TopicServerFunction : SyviVo
    {
        #region 课题管理
        /// <summary>
        /// 课题新增，创建结算单位信息，创建资金用途对照信息
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("写入预算项目维护_001课题", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool CreateTopicAssociatedBudgetFinanceCostsItemLAndFinanceAccountInfo()
        {
            // The document type is checked before the transaction opens, so a mismatched document
            // fails with no database write. The throw sits inside the try, so its message also
            // gets the prefix and the log entry added in the catch below.
            try
            {
                if (this.DocType != "课题新增维护")
                {
                    throw new Exception("不能非课题新增维护单据挂此处理功能！");
                }
                // ExecTx runs the worker through a transaction delegate. The lambda ignores its
                // object[] argument and returns the worker's bool. Any exception from the worker
                // reaches the catch block of this method.
                base.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return Delegate_CreateTopicAssociatedBudgetFinanceCostsItemLAndFinanceAccountInfo();
                }));
            }
            catch (Exception e)
            {

                // Failures get a prefix, go to the 'BudgetTopic' text log, and are rethrown as a
                // plain Exception built from the message only. The original exception type and
                // stack trace are not passed to the caller.
                string err = " 创建课题对应的预算项目和资金用途对照关系失败：" + e.Message;
                LogHelper.TextLogger.WriteLog("BudgetTopic", err);
                throw new Exception(err);
            }
            // Success is reported only by reaching this line. Every failure path throws instead of
            // returning false.
            return true;
        }

        /// <summary>
        /// Worker for topic creation. It reads the current topic and makes sure a cost-item line
        /// exists under the charger company's class-'001' cost item, keyed by the topic's BillCode.
        /// It creates the project-user header and leader row with a new line. It then creates or
        /// refreshes one finance account per expense item in the topic's rate_budgettopicfj rows.
        /// Later release, usage and authorization functions find the topic through this line's code
        /// and id.
        /// </summary>
        bool Delegate_CreateTopicAssociatedBudgetFinanceCostsItemLAndFinanceAccountInfo()
        {
            // SystemName switches deployment-specific columns further down: 'velnenex' writes
            // Financecode and 'velrilia' writes IsInvalid on a new line.
            string systemName = PanEnvironment.SystemName;

            // Select loads the entity by table name and id. The null check turns a missing topic
            // into an exception that carries the id.
            RATE_BUDGETTOPIC topic = (RATE_BUDGETTOPIC)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopic", this.CurrentRecordID);
            if (topic == null)
            {
                throw new Exception("未获取到课题信息！" + this.CurrentRecordID.ToString());
            }


            decimal topicId = topic.ID;
            string topicCode = topic.BillCode;
            string topicName = topic.TopicName;
            // The charger id and the four topic dates are read through .Value, so the topic is
            // expected to have all of them filled in before this runs. They are copied onto a new
            // cost-item line only.
            decimal topicChargerName_xID = topic.TopicChargerName_xID.Value;
            DateTime topicSDate = topic.TopicSDate.Value;
            DateTime topicEDate = topic.TopicEDate.Value;
            DateTime topicDate = topic.TopicDate.Value;
            // The classify id is read through getValue rather than a typed property and kept as a
            // string. It defaults to "0" when the topic returns null for the field.
            string TopicClassify_xID = "0";
            if (topic.getValue("TopicClassify_xID") != null)
            {
                TopicClassify_xID = topic.getValue("TopicClassify_xID").ToString();
            }
            DateTime topicPayDate = topic.PayDate.Value;
            //创建结算单位对应的资金用途信息

            //获取预算年度
            decimal annual_xId;
            // The year dictionary takes two lookups: the D_Parameter header coded 'R_Annual', then
            // the D_Parameter_Line under it whose VALUENAME is the four-digit year text. Only the
            // first row of each result is used.
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter where PARAMETERCODE = 'R_Annual'").Tables[0];
            if (dt1 == null || dt1.Rows.Count == 0) throw new Exception("未获取到预算年度“R_Annual”字典信息！");
            annual_xId = Convert.ToDecimal(dt1.Rows[0]["ID"]);

            //获取预算年度行信息
            decimal annualLine_xId;
            // The year comes from the topic's CreateDate, or from the server clock when CreateDate
            // is empty. A topic created late in one year but processed in the next is still booked
            // to its creation year.
            string yearstr = topic.CreateDate.HasValue ? topic.CreateDate.Value.ToString("yyyy") : DateTime.Now.ToString("yyyy");
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where SHEETPOINTER_XID=" + annual_xId.ToString() + " and VALUENAME='" + yearstr + "'").Tables[0];
            if (dt == null || dt.Rows.Count == 0) throw new Exception("未获取到预算年度“" + yearstr + "”的字典信息！");
            annualLine_xId = Convert.ToDecimal(dt.Rows[0]["ID"]);

            //获取项目管理人相关结算单位信息
            decimal comCode_xId;
            // The company on the charger's D_User record decides which class-'001' cost item the
            // line sits under. Topics whose chargers belong to different companies therefore land
            // under different cost items.
            D_USER userPerson = (D_USER)this.RunServerFunction.DBFunction.Select("D_User", topic.TopicChargerName_xID.Value);
            if (userPerson == null)
            {
                throw new Exception("未查询到课题负责人相关信息！" + topic.TopicChargerName_xID.Value.ToString());
            }
            comCode_xId = userPerson.Company_xID.Value;

            //获取预算项目类别-科研基金
            string FCostsItemC = "001";
            decimal FCostsItem_xID;
            // The class code '001' is looked up per company. If the charger's company has no such
            // cost item, the whole creation fails here before anything is inserted.
            DataTable dt2 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, string.Format("select * from D_FinanceCostsItem where ComName_xID={0} and FCOSTSITEMC='{1}'", comCode_xId, FCostsItemC)).Tables[0];
            if (dt2 == null || dt2.Rows.Count == 0)
            {
                throw new Exception("未获取到预算项目类别“科研基金”的字典信息！");
            }
            DataRow dr2 = dt2.Rows[0];
            FCostsItem_xID = Convert.ToDecimal(dr2["ID"]);

            //获取预算项目名称
            decimal FCostsItemL_xID;
            // Existence test for the topic's cost-item line: FCOSTSITEMLC equal to the topic
            // BillCode under the company's cost item. SqlText doubles single quotes before the
            // code is spliced into the literal.
            DataTable dt3 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, string.Format("select * from d_financecostsiteml where sheetpointer_xid={0} and fcostsitemlc='{1}'", FCostsItem_xID, SqlText(topicCode))).Tables[0];

            // Only when no line exists are the line, its project-user header and the leader row
            // created. On a rerun the existing line id is reused and no further user rows are
            // added.
            if (dt3 == null || dt3.Rows.Count == 0)
            {
                //----新增一笔预算项目名称
                D_FINANCECOSTSITEML finanniaitml = new D_FINANCECOSTSITEML();
                finanniaitml.SheetPointer_xID = FCostsItem_xID;
                finanniaitml.FCostsItemLC = topicCode;
                finanniaitml.FCostsItemLN = topicName;
                finanniaitml.IsItem = "Y";
                finanniaitml.TopicCharger_xID = topicChargerName_xID;
                finanniaitml.TopicSDate = topicSDate;
                finanniaitml.TopicEDate = topicEDate;
                finanniaitml.TopicDate = topicDate;
                finanniaitml.TopicPayDate = topicPayDate;
                // The deployment-specific columns are written through setValue with a
                // NameValueCollection instead of typed properties. Each branch builds its own
                // collection.
                if (systemName == "velnenex")
                {
                    NameValueCollection valueset = new NameValueCollection();
                    valueset.Add("Financecode", topic.FinanceCode);
                    finanniaitml.setValue(valueset);
                }
                if (systemName == "velrilia")
                {
                    NameValueCollection valueset = new NameValueCollection();
                    valueset.Add("IsInvalid", "N");
                    finanniaitml.setValue(valueset);
                }
                // The condition tests getValue on the new line entity, not on the topic, so the
                // classify id is copied only when the new line already reports a non-null value
                // for that field.
                if (finanniaitml.getValue("TopicClassify_xID") != null)
                {
                    NameValueCollection valueset = new NameValueCollection();
                    valueset.Add("TopicClassify_xID", TopicClassify_xID);
                    finanniaitml.setValue(valueset);
                }
                // Insert returns the saved entity. Its ID becomes the line id used below for the
                // finance accounts and for the project-user header.
                finanniaitml = (D_FINANCECOSTSITEML)this.RunServerFunction.DBFunction.Insert(finanniaitml);
                FCostsItemL_xID = finanniaitml.ID;

                //预算项目下的预算项目人员信息
                D_BUDGETPROJUSER buprus = new D_BUDGETPROJUSER();
                // The D_BUDGETPROJUSER header links the year line, the company and the new
                // cost-item line. Its ID becomes the SheetPointer_xID of the user row below and
                // the target of BudgetTopicAuthorizeTrue.
                buprus.Annual_xID = annualLine_xId;
                buprus.Company_xID = comCode_xId;
                buprus.FCostsItemLN_xID = finanniaitml.ID;
                buprus = (D_BUDGETPROJUSER)this.RunServerFunction.DBFunction.Insert(buprus);

                D_BUDGETPROJUSERL buprusl = new D_BUDGETPROJUSERL();
                buprusl.SheetPointer_xID = buprus.ID;
                // The topic charger is registered as leader ('Y'). BudgetTopicAuthorizeTrue later
                // adds non-leader rows, or deletes listed users, under the same header.
                buprusl.IsLeader = "Y";

                buprusl.UserName_xID = topic.TopicChargerName_xID.Value;
                this.RunServerFunction.DBFunction.Insert(buprusl);
            }
            else
            {
                // For an existing line only its id is needed. None of its stored fields are
                // refreshed from the topic.
                FCostsItemL_xID = Convert.ToDecimal(dt3.Rows[0]["ID"]);
            }

            //获取课题资金分析信息
            DataTable dt4 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, string.Format("select a.*,b.xmcode,b.xmname from rate_budgettopicfj a left join rate_budgettopicxm b on a.xmcode_xid=b.id where sheetpointer_xid={0}", topicId)).Tables[0];
            // dt4 joins each rate_budgettopicfj row to its rate_budgettopicxm expense item to get
            // xmcode and xmname. A topic with no such rows produces no finance accounts and still
            // succeeds.
            if (dt4 != null && dt4.Rows.Count > 0)
            {
                foreach (DataRow xmdr in dt4.Rows)
                {
                    // 新增支出项目对应的资金用途
                    DataTable dt5 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, string.Format("select * from d_financeaccount where sheetpointer_xid={0} and code='{1}'", FCostsItemL_xID, SqlText(xmdr["xmcode"]))).Tables[0];
                    // Finance accounts are keyed by (line id, xmcode). A missing one is inserted.
                    // An existing one is reloaded and overwritten with the same code and the
                    // item's current name, so rerunning after an item rename updates the stored
                    // name.
                    if (dt5 == null || dt5.Rows.Count == 0)
                    {
                        //---新增一笔预算资金用途名称

                        D_FINANCEACCOUNT finaccount = new D_FINANCEACCOUNT();
                        finaccount.SheetPointer_xID = FCostsItemL_xID;
                        finaccount.Code = xmdr["xmcode"].ToString();
                        finaccount.Name = xmdr["xmname"].ToString();
                        this.RunServerFunction.DBFunction.Insert(finaccount);
                    }
                    else
                    {
                        // Select by id may return null, and in that case the row is skipped
                        // without error.
                        D_FINANCEACCOUNT finaccount = (D_FINANCEACCOUNT)this.RunServerFunction.DBFunction.Select("D_FinanceAccount", Convert.ToDecimal(dt5.Rows[0]["ID"]));
                        if (finaccount != null)
                        {
                            finaccount.SheetPointer_xID = FCostsItemL_xID;
                            finaccount.Code = xmdr["xmcode"].ToString();
                            finaccount.Name = xmdr["xmname"].ToString();
                            this.RunServerFunction.DBFunction.Update(finaccount);
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region 预算到账通知

        /// <summary>
        /// 预算到账通知
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("课题负责人消息提示", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool YSZJDDToMsg()
        {
            // No document-type check is made here. The worker's join alone decides which split
            // lines produce notices.
            try
            {
                // The notice inserts run inside one ExecTx call, in the same shape as the other
                // wrappers.
                base.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return YSZJDDToMsgTrue();
                }));
            }
            catch (Exception e)
            {
                // Only the original message is logged under 'YSZJDDToMsg' and rethrown, with no
                // prefix added.
                string errStr = e.Message;
                LogHelper.TextLogger.WriteLog("YSZJDDToMsg", errStr);
                throw new Exception(errStr);
            }
            return true;
        }

        /// <summary>
        /// Sends one notice per split line of the current Rate_BudgetSplit document to the charger
        /// of that line's topic. The notice text includes the line's direct (ZJAmount), indirect
        /// (JJAmount) and total (TransferAmount) amounts.
        /// </summary>
        private bool YSZJDDToMsgTrue()
        {
            DateTime now = System.DateTime.Now;
            // The inner join on TopicCode_xID drops split lines with no matching topic, so those
            // get no notice. A document with no matching lines sends nothing and still succeeds.
            String sql = "select a.*,b.TopicChargerName_xID,b.TopicName from Rate_BudgetSplitL a,Rate_BudgetTopic b where a.TopicCode_xID=b.id and a.sheetpointer_xid=" + this.CurrentRecordID.ToString();

            DataTable dtl = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            for (int i = 0; i < dtl.Rows.Count; i++)
            {
                String userCode = dtl.Rows[i]["TopicChargerName_xID"].ToString();
                AD_NOTICE AD = new AD_NOTICE();
                // BeginDate is truncated to midnight by formatting and reparsing the current time,
                // while EndDate keeps the time of day. A run at 15:20 therefore gives a window
                // from 00:00 to 15:20 of the same day.
                AD.BeginDate = Convert.ToDateTime(now.ToString("yyyy-MM-dd 00:00:00.000"));
                AD.CreateBySystem = "N";
                AD.EndDate = now;
                // Amounts are joined as DataRow ToString text, so their format follows the column
                // type and current culture. A DBNull amount appears as an empty string.
                AD.Notice = "您的课题【" + dtl.Rows[i]["TopicName"].ToString() + "】已到账直接经费" + dtl.Rows[i]["ZJAmount"].ToString() + "，间接经费" + dtl.Rows[i]["JJAmount"].ToString() + "，总到账金额" + dtl.Rows[i]["TransferAmount"].ToString() + "，请及时确认并进行分解！";
                AD.NoticeType = "系统通知";
                AD.OperationDate = now;
                // The operator and publisher ids are zero and the department is the literal
                // 100000000. None of these fields come from the user running the function.
                AD.OperatorCode_xID = decimal.Zero;
                AD.OperatorDepartment_xID = 100000000;
                AD.PublishMan_xID = decimal.Zero;
                AD.PublishTime = now;
                AD.Sign = "Y";
                AD.Theme = "预算资金到账拆分提醒";

                // The notice is inserted first because the publish row needs its generated ID as
                // SheetPointer_xID.
                AD_NOTICE ad_notice = (AD_NOTICE)this.RunServerFunction.DBFunction.Insert(AD);

                AD_NOTICEPUBLISH NOTICEPUBLISH = new AD_NOTICEPUBLISH();
                NOTICEPUBLISH.ConfirmSign = "N";
                // decimal.Parse of the charger id text throws on an empty string, which is what a
                // DBNull charger gives. That aborts the whole run, including notices already
                // inserted in this call.
                NOTICEPUBLISH.To_UserCode_xID = decimal.Parse(userCode);
                // ToAllUser 'N' together with To_UserCode_xID addresses the notice to that one
                // user only.
                NOTICEPUBLISH.ToAllUser = "N";
                NOTICEPUBLISH.SheetPointer_xID = ad_notice.ID;

                this.RunServerFunction.DBFunction.Insert(NOTICEPUBLISH);
            }

            return true;
        }

        #endregion


        #region 课题配套资金下达及分解插入预算信息和课题负责人预算信息
        /// <summary>
        /// 课题配套资金下达及分解插入预算信息和课题负责人预算信息
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("预算下达_配套资金到账分解", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool TopicBudgetPTPFRelease()
        {
            try
            {
                // Only the '配套资金下达及分解' document type may use this function. The guard throws
                // before the transaction starts.
                if (this.DocType != "配套资金下达及分解")
                {
                    throw new Exception("非配套资金下达及分解单据不能使用此处理功能！");
                }
                base.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    // The current record id is passed in explicitly as docID. The worker uses it
                    // for both the header and its Rate_BudgetTopicPTPFL detail lines.
                    return Delegate_TopicBudgetPTPFRelease(this.CurrentRecordID);
                }));
            }
            catch (Exception e)
            {

                // Failures are handled as in the topic-creation wrapper: a prefix is added, the
                // message is logged to 'BudgetTopic', and a plain Exception is rethrown.
                string err = " 课题（配套）资金下达及分解生成预算信息失败：" + e.Message;
                LogHelper.TextLogger.WriteLog("BudgetTopic", err);
                throw new Exception(err);
            }
            return true;
        }

        /// <summary>
        /// Worker for matching-funds release. Each detail line of a Rate_BudgetTopicPTPF document
        /// becomes money on a budget account for the topic's cost-item line. The money is either
        /// added to one matching account or put on a newly numbered one. The cost item, funds
        /// source, year, budget type, responsible org and sequence numbers are all resolved before
        /// the loop, so a missing dictionary entry fails before any budget account is written.
        /// </summary>
        bool Delegate_TopicBudgetPTPFRelease(decimal docID)
        {
            string systemName = PanEnvironment.SystemName;
            RATE_BUDGETTOPICPTPF rate_btopicptpfmain = (RATE_BUDGETTOPICPTPF)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopicPTPF", docID);
            if (rate_btopicptpfmain == null) throw new Exception("未获取到课题（配套）资金下达及分解单据信息！" + docID.ToString());

            // The document must point to a topic. A missing pointer and a missing topic row raise
            // the same message, which includes the document's bill code.
            if (!rate_btopicptpfmain.TopicCode_xID.HasValue) throw new Exception("未获取到课题（配套）资金到账及分解单据“" + rate_btopicptpfmain.BillCode + "”关联的课题信息！");

            RATE_BUDGETTOPIC topicModel = (RATE_BUDGETTOPIC)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopic", rate_btopicptpfmain.TopicCode_xID.Value);
            if (topicModel == null) throw new Exception("未获取到课题（配套）资金到账及分解单据“" + rate_btopicptpfmain.BillCode + "”关联的课题信息！");


            string topicCode = topicModel.BillCode;
            string topicName = topicModel.TopicName;

            #region ~~1.获取固定基本信息

            //预算项目类别
            string FCostsItemC = "001";
            decimal FCostsItem_xID;
            // Here the class-'001' cost item is found by the presence of the topic's code under
            // it, not by company. It finds the item that holds the line made at topic creation.
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItem where FCOSTSITEMC='" + FCostsItemC + "' and ID in (select SHEETPOINTER_XID from D_FinanceCostsItemL where FCOSTSITEMLC='" + SqlText(topicCode) + "')").Tables[0];
            if (dt == null || dt.Rows.Count == 0) throw new Exception("未获取到预算项目类别“科研基金”的信息！");
            FCostsItem_xID = Convert.ToDecimal(dt.Rows[0]["ID"]);

            //预算项目名称
            decimal FCostsItemL_xID;
            // The cost-item line is read again by topic code under that item. If topic creation
            // never ran for this topic, both lookups fail here.
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where SHEETPOINTER_XID=" + FCostsItem_xID.ToString() + " and FCOSTSITEMLC='" + SqlText(topicCode) + "'").Tables[0];
            if (dt1 == null || dt1.Rows.Count == 0) throw new Exception("未获取到课题关联的预算项目名称“" + topicName + "”的信息！");
            FCostsItemL_xID = Convert.ToDecimal(dt1.Rows[0]["ID"]);


            //预算资金来源
            decimal YSZJLYParameter_xID, YSZJLYParameterLine_xID;
            DataTable dt2 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter where PARAMETERCODE = 'YSZJLY'").Tables[0];
            if (dt2 == null || dt2.Rows.Count == 0) throw new Exception("未获取到预算资金来源“YSZJLY”字典信息！");
            YSZJLYParameter_xID = Convert.ToDecimal(dt2.Rows[0]["ID"]);
            //~~配套资金的预算资金来源：值编码“自筹资金”
            string YSZJLYLValueCode = "012";
            // The funds-source value code defaults to '012'. A document whose FundsNature_xID
            // equals the literal 100000245 switches it to '011'. The chosen code then selects the
            // line under the 'YSZJLY' dictionary.
            if (rate_btopicptpfmain.FundsNature_xID == new decimal(100000245))
            {
                YSZJLYLValueCode = "011";
            }
            DataTable dt3 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where SHEETPOINTER_XID=" + YSZJLYParameter_xID.ToString() + " and VALUECODE='" + YSZJLYLValueCode + "'").Tables[0];
            if (dt3 == null || dt3.Rows.Count == 0) throw new Exception("未获取到预算资金来源“外拨资金”的信息！");
            YSZJLYParameterLine_xID = Convert.ToDecimal(dt3.Rows[0]["ID"]);

            //财政ID
            string fiscalID = rate_btopicptpfmain.PFCode;

            //预算年度
            decimal annual_xID, annualL_xID;
            DataTable dt4 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter where PARAMETERCODE = 'R_Annual'").Tables[0];
            if (dt4 == null || dt4.Rows.Count == 0) throw new Exception("未获取到预算年度“R_Annual”字典信息！");
            annual_xID = Convert.ToDecimal(dt4.Rows[0]["ID"]);
            // The year text comes from the document's CreateDate, or from the server clock when it
            // is empty. It is used for the year dictionary line, the sequence prefix and every new
            // BudgetCode.
            string yearstr = rate_btopicptpfmain.CreateDate.HasValue ? Convert.ToDateTime(rate_btopicptpfmain.CreateDate.Value).ToString("yyyy") : DateTime.Now.ToString("yyyy");
            DataTable dt5 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where SHEETPOINTER_XID=" + annual_xID.ToString() + " and VALUENAME='" + yearstr + "'").Tables[0];
            if (dt5 == null || dt5.Rows.Count == 0) throw new Exception("未获取到预算年度“" + yearstr + "”的字典信息！");
            annualL_xID = Convert.ToDecimal(dt5.Rows[0]["ID"]);

            //预算类别
            decimal BD_BudgetTypeID;
            // Budget type CODE 'xmkz' is assigned to every account created by this worker.
            DataTable dt6 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetType where CODE='xmkz'").Tables[0];
            if (dt6 == null || dt6.Rows.Count == 0) throw new Exception("未获取到预算类别“按课题控制”的字典信息！");
            BD_BudgetTypeID = Convert.ToDecimal(dt6.Rows[0]["ID"]);


            //预算进入单位
            DataTable dt7 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from D_FinanceCostsItemL where FCostsItemLC=(select BillCode from Rate_BudgetTopic where id=" + rate_btopicptpfmain.TopicCode_xID.ToString() + ")").Tables[0];
            // The responsible org is reached in steps: the cost-item line whose code equals the
            // topic's BillCode, that line's TopicClassify_xID, then the GKOrg_Topic row for that
            // classification with IsZF 'N'. Rows[0] of the first two results is read without a
            // count check, and only the last step has an explicit message.
            string UpOrgName_xID_Ids = dt7.Rows[0]["id"].ToString();

            DataTable dt8 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicClassify_xID from D_FinanceCostsItemL where  id=" + UpOrgName_xID_Ids).Tables[0];
            string TopicClassify_xID = dt8.Rows[0]["TopicClassify_xID"].ToString();
            DataTable dt9 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select OrgCode_xID from GKOrg_Topic where  TopicClassfiy_xID=" + TopicClassify_xID + " and IsZF='N'").Tables[0];
            if (dt9.Rows.Count == 0)
            {
                throw new Exception("课题分类归口未维护!");
            }
            string UpOrgName_xID = dt9.Rows[0]["OrgCode_xID"].ToString();

            //获取预算编码信息
            DataTable dt10 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetTopicPTPFL where SHEETPOINTER_XID=" + docID.ToString()).Tables[0];
            // An empty detail list fails the run before any sequence number is reserved.
            if (dt10 == null || dt10.Rows.Count == 0) throw new Exception("未获取到课题（配套）资金下达及分解单据 " + rate_btopicptpfmain.BillCode + " 的资金分解明细信息！");

            // Budget codes are drawn from the ad_sequence row RATE_BUDGETACCOUNT_BUDGETCODE with
            // prefix 'yyyy-'. currentnext is read once and advanced by the full detail count up
            // front. That reserves one number per line, whether or not the line later creates an
            // account.
            string sql = " select currentnext from  ad_sequence  where name = 'RATE_BUDGETACCOUNT_BUDGETCODE' and prefix = '" + yearstr + "-'";
            object result = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
            decimal currentnext = decimal.One;
            // On first use in a year the row is created with currentnext set to 1 plus the line
            // count, and this run numbers from 1: 3 lines use 0001 to 0003 and store 4. Otherwise,
            // with a stored 17 and 3 lines, this run uses 17 to 19 and stores 20.
            if (result == null)
            {
                // The new sequence row's id is a GUID with its dashes removed, written as text.
                string id = Guid.NewGuid().ToString().Replace("-", "");
                sql = " insert into AD_SEQUENCE (id,name,startno,incrementno,currentnext,prefix,description,vformat,suffix) values('{0}','{1}',{2},{3},{4},'{5}','','****','')";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(sql, id, "RATE_BUDGETACCOUNT_BUDGETCODE", 1, 1, currentnext + dt10.Rows.Count, yearstr + "-"));
            }
            else
            {
                currentnext = decimal.Parse(result.ToString());
                sql = " update ad_sequence set currentnext=currentnext+" + dt10.Rows.Count.ToString() + " where name='RATE_BUDGETACCOUNT_BUDGETCODE' and prefix='" + yearstr + "-'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            }

            #endregion
            #region ~~插入预算支出项目和预算信息
            // Each detail line names an expense item through XMCODE_XID. Its finance account under
            // the cost-item line is found or created, and then a budget account is added to or
            // inserted.
            foreach (DataRow r in dt10.Rows)
            {
                #region ~~插入预算支出项目
                decimal topicXM = Convert.ToDecimal(r["XMCODE_XID"]);
                RATE_BUDGETTOPICXM budjecXM = (RATE_BUDGETTOPICXM)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopicXM", topicXM);
                if (budjecXM == null) throw new Exception("未获取到课题关联的支出项目“" + topicXM.ToString() + "”的信息！");
                decimal finacID = 0;
                //资金用途
                DataTable dt13 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where SHEETPOINTER_XID=" + FCostsItemL_xID.ToString() + " and CODE='" + SqlText(budjecXM.XMCode) + "'").Tables[0];
                // A missing finance account for the item code is inserted here so the budget
                // account always gets a FinanceAccount_xID. Unlike topic creation, an existing
                // account is used as is and not refreshed.
                if (dt13 == null || dt13.Rows.Count == 0)
                {
                    //---新增一笔预算资金用途名称

                    D_FINANCEACCOUNT finaccount = new D_FINANCEACCOUNT();
                    finaccount.Code = budjecXM.XMCode;
                    finaccount.Name = budjecXM.XMName;
                    finaccount.SheetPointer_xID = FCostsItemL_xID;
                    finaccount = (D_FINANCEACCOUNT)this.RunServerFunction.DBFunction.Insert(finaccount);
                    finacID = finaccount.ID;


                }
                else
                {
                    finacID = Convert.ToDecimal(dt13.Rows[0]["ID"]);
                }

                #endregion
                #region ~~插入预算信息
                #region ~~保存预算
                // A DBNull AMOUNT counts as zero. A zero amount still updates an existing matching
                // account by adding nothing, but never inserts a new one because of the
                // positive-amount check further down.
                decimal budgetamount = System.DBNull.Value.Equals(r["AMOUNT"]) ? decimal.Zero : Convert.ToDecimal(r["AMOUNT"]);

                // Lines whose expense item is named '科研管理费' change no budget account. Their
                // finance account was already ensured above, and their reserved sequence number
                // goes unused.
                if (budjecXM.XMName == "科研管理费")
                {
                }
                else
                {
                    #region ~~处理非科研管理费的预算信息
                    // The match key is cost item, line, finance account, funds source and IsCZZJ
                    // 'N'. The year is added on every system except 'velrilia', so there a later
                    // year's release for the same key adds to the earlier account.
                    string condition = "select id from rate_budgetaccount where 1=1 ";

                    if (systemName != "velrilia")
                        condition += " and Annual_xID=" + annualL_xID.ToString();
                    condition += " and FCostsItem_xID=" + FCostsItem_xID.ToString();
                    condition += " and FCostsItemL_xID=" + FCostsItemL_xID.ToString();
                    condition += " and FinanceAccount_xID=" + finacID.ToString();
                    condition += " and BudgetSource_xID=" + YSZJLYParameterLine_xID.ToString();
                    condition += " and IsCZZJ='N'";
                    DataTable dt11 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, condition).Tables[0];
                    if (dt11 != null && dt11.Rows.Count > 0)
                    {
                        // More than one match aborts the whole release instead of picking one of
                        // them.
                        if (dt11.Rows.Count > 1)
                        {
                            throw new Exception("查询到多条与此课题当前分解信息有关的预算信息的信息！");
                        }
                        decimal realId = Convert.ToDecimal(dt11.Rows[0]["ID"]);
                        RATE_BUDGETACCOUNT budgeta = (RATE_BUDGETACCOUNT)this.RunServerFunction.DBFunction.Select("Rate_BudgetAccount", realId);
                        // The line amount is added to BudgetAmount and, by the same value, to
                        // BudgetRemain, FrozenRemain, IsUsedRemain and AllocateAmount. The
                        // uppercase RMB text is rebuilt from the new total: a BudgetAmount of 5000
                        // plus a line of 1200 becomes 6200, and the text is rewritten for 6200.
                        budgeta.BudgetAmount += budgetamount;
                        budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(budgeta.BudgetAmount.Value);
                        budgeta.BudgetRemain += budgetamount;

                        budgeta.FrozenRemain += budgetamount;
                        budgeta.IsUsedRemain += budgetamount;
                        budgeta.AllocateAmount += budgetamount;

                        this.RunServerFunction.DBFunction.Update(budgeta);
                    }
                    else
                    {
                        // The code number is the reserved start plus the line's position in dt10,
                        // not a count of inserts, so skipped or added-to lines leave gaps. With a
                        // start of 17, the third line (index 2) gets yyyy-0019. The "0000" format
                        // pads to four digits and grows wider past 9999.
                        int dindex = dt10.Rows.IndexOf(r);
                        decimal sqenceindex = currentnext + dindex;
                        string budgetDocCode = yearstr + "-" + sqenceindex.ToString("0000");

                        RATE_BUDGETACCOUNT budgeta = new RATE_BUDGETACCOUNT();
                        budgeta.Annual_xID = annualL_xID;
                        budgeta.BudgetCode = budgetDocCode;
                        // Abstract joins the topic name and the item's XMJointName with an
                        // underscore.
                        budgeta.Abstract = topicName + "_" + budjecXM.XMJointName;
                        budgeta.CreateDate = DateTime.Now;
                        budgeta.ComCode_xID = rate_btopicptpfmain.ComCode_xID;
                        budgeta.Creator_xID = rate_btopicptpfmain.CreateCode_xID;
                        // The org id from GKOrg_Topic is parsed from text. A DBNull value becomes
                        // an empty string and decimal.Parse then throws.
                        budgeta.UpOrgName_xID = decimal.Parse(UpOrgName_xID);

                        budgeta.IsResolve = "N";

                        budgeta.BudgeType_xID = BD_BudgetTypeID;

                        // Accounts created here are non-fiscal ('N'). Economics account, function
                        // account, funds type and funds type line are left empty through
                        // NullableDecimal.Default.
                        budgeta.EconomicsAccount_xID = Nullables.NullableDecimal.Default;
                        budgeta.FunctionAccount_xID = Nullables.NullableDecimal.Default;
                        budgeta.FCostsItem_xID = FCostsItem_xID;
                        budgeta.FCostsItemL_xID = FCostsItemL_xID;
                        budgeta.FinanceAccount_xID = finacID;
                        budgeta.BudgetSource_xID = YSZJLYParameterLine_xID;

                        budgeta.IsCZZJ = "N";

                        budgeta.FundsType_xID = Nullables.NullableDecimal.Default;
                        budgeta.FundsTypeL_xID = Nullables.NullableDecimal.Default;
                        // FiscalBudgetID takes the document's PFCode. It is not part of this
                        // worker's match key.
                        budgeta.FiscalBudgetID = fiscalID;
                        budgeta.IndexCode = "";
                        budgeta.IndexName = "";

                        // A new account starts with the line amount as budget, allocated,
                        // remaining, frozen-remain and used-remain amounts. Every initial,
                        // adjustment, forward, frozen, used and carry-over amount starts at zero.
                        budgeta.InitialAmount = decimal.Zero;
                        budgeta.InitialAmountRemain = decimal.Zero;
                        budgeta.IsCenter = "N";
                        budgeta.IsProvince = "N";

                        budgeta.BudgetAmount = budgetamount;
                        budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(budgetamount);


                        budgeta.AjustAmount = decimal.Zero;

                        budgeta.AllocateAmount = budgetamount;

                        budgeta.ForwardAmount = decimal.Zero;

                        budgeta.ForwardAmountRemain = decimal.Zero;
                        budgeta.BudgetRemain = budgetamount;

                        budgeta.FrozenAmount = decimal.Zero;
                        budgeta.FrozenRemain = budgetamount;
                        budgeta.IsUsedAmount = decimal.Zero;
                        budgeta.IsUsedRemain = budgetamount;

                        budgeta.ToNextAmount = decimal.Zero;
                        budgeta.IsForward = "N";
                        // Only positive amounts are inserted. Zero or negative lines create
                        // nothing, but their sequence number has already been consumed.
                        if (budgeta.BudgetAmount.HasValue && budgeta.BudgetAmount.Value > decimal.Zero)
                        {
                            this.RunServerFunction.DBFunction.Insert(budgeta);
                        }
                    }
                    #endregion
                }

                #endregion
                #endregion

            }

            #endregion

            return true;
        }
        #endregion

        #region 课题资金到账插入预算信息和课题负责人预算信息
        /// <summary>
        /// 课题资金到账及分解插入预算信息和课题负责人预算信息
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("预算下达_课题资金到账分解", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool TopicBudgetWBDZRelease()
        {
            try
            {
                // Only the '课题资金到账及分解' document type may use this function. The guard throws
                // before the transaction starts.
                if (this.DocType != "课题资金到账及分解")
                {
                    throw new Exception("非课题资金到账及分解单据不能使用此处理功能！");
                }
                base.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return Delegate_TopicBudgetWBDZRelease(this.CurrentRecordID);
                }));
            }
            catch (Exception e)
            {

                // The failure prefix names the external-allocation (外拨) arrival, and the message
                // is logged to the same 'BudgetTopic' log.
                string err = " 课题（外拨）资金到账及分解生成预算信息失败：" + e.Message;
                LogHelper.TextLogger.WriteLog("BudgetTopic", err);
                throw new Exception(err);
            }
            return true;
        }

        /// <summary>
        /// Worker for external-allocation arrival (WBDZ) documents. It follows the matching-funds
        /// release, but the topic, fiscal code and funds nature come from the split that the
        /// document points to. Fiscal-fund accounts are matched and created together with their
        /// funds type. Finance accounts for every item are first created or refreshed in a separate
        /// pass before any budget account is touched.
        /// </summary>
        bool Delegate_TopicBudgetWBDZRelease(decimal docID)
        {

            // ~~ 获取到账及分解单据情况
            RATE_BUDGETTOPICWBDZ rate_btopicwbmain = (RATE_BUDGETTOPICWBDZ)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopicWBDZ", docID);
            if (rate_btopicwbmain == null) throw new Exception("未获取到课题（外拨）资金到账及分解单据信息！" + docID.ToString());

            // The link runs from the document through Rate_BudgetSplitAccount (SPLITCODE_XID) to
            // the split line, then to the split header for funds code, nature and type, and to the
            // topic. All joins are left joins, so the document's row comes back even when a link
            // is missing, with null topic or split columns.
            string sql = "select t.*,split.FUNDSCODE,split.FUNDSNATURE_XID,split.FUNDSTYPE_XID,split.FUNDSTYPELINE_XID from Rate_BudgetTopicWBDZ wbdz\r\n                                            left join Rate_BudgetSplitAccount splitAcc on splitAcc.ID= wbdz.SPLITCODE_XID\r\n                                            left join Rate_BudgetSplitL splitL on splitL.ID=splitAcc.SPLITID_XID\r\n                                            left join Rate_BudgetSplit split on split.ID=splitAcc.TRANSFERID_XID\r\n                                            left join Rate_BudgetTopic t on t.ID=splitL.TOPICCODE_XID\r\n                                            where wbdz.ID=" + docID.ToString();
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt == null||dt.Rows.Count==0) throw new Exception("未获取到课题（外拨）资金到账及分解单据“" + rate_btopicwbmain.BillCode + "”关联的课题信息！");

            // BillCode and TopicName are the topic's columns from t.*. A missing link gives empty
            // strings, and the cost-item lookups below then fail with their own messages.
            string topicCode = dt.Rows[0]["BillCode"].ToString();
            string topicName = dt.Rows[0]["TopicName"].ToString();

            #region ~~1.获取固定基本信息

            //预算项目类别
            string FCostsItemC = "001";
            decimal FCostsItem_xID;
            DataTable dtf = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItem where  FCOSTSITEMC='" + FCostsItemC + "' and ID in (select SHEETPOINTER_XID from D_FinanceCostsItemL where FCOSTSITEMLC='" + SqlText(topicCode) + "')").Tables[0];
            if (dtf == null || dtf.Rows.Count == 0) throw new Exception("未获取到预算项目类别“科研基金”的信息！");
            FCostsItem_xID = Convert.ToDecimal(dtf.Rows[0]["ID"]);

            //预算项目名称
            decimal FCostsItemL_xID;
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where SHEETPOINTER_XID=" + FCostsItem_xID.ToString() + " and FCOSTSITEMLC='" + SqlText(topicCode) + "'").Tables[0];
            if (dt1 == null || dt1.Rows.Count == 0) throw new Exception("未获取到课题关联的预算项目名称“" + topicName + "”的信息！");
            FCostsItemL_xID = Convert.ToDecimal(dt1.Rows[0]["ID"]);
            
            //根据资金来源,拆出的资金性质进行判断
            //预算资金来源
            decimal YSZJLYParameter_xID, YSZJLYParameterLine_xID;
            DataTable dt2 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter where PARAMETERCODE = 'YSZJLY'").Tables[0];
            if (dt2 == null || dt2.Rows.Count == 0) throw new Exception("未获取到预算资金来源“YSZJLY”字典信息！");
            YSZJLYParameter_xID = Convert.ToDecimal(dt2.Rows[0]["ID"]);
            // Here the value code defaults to '011' and switches to '012' only when the
            // FUNDSNATURE_XID text equals "100020508". This is the reverse of the matching-funds
            // release, which defaults to '012'.
            string YSZJLYLValueCode = "011";
            if(dt.Rows[0]["FUNDSNATURE_XID"].ToString() == "100020508"){//单位自筹
                YSZJLYLValueCode = "012";
            }
            DataTable dt3 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where SHEETPOINTER_XID=" + YSZJLYParameter_xID.ToString() + " and VALUECODE='" + YSZJLYLValueCode + "'").Tables[0];
            if (dt3 == null || dt3.Rows.Count == 0) throw new Exception("未获取到预算资金来源“外拨资金”的信息！");
            YSZJLYParameterLine_xID = Convert.ToDecimal(dt3.Rows[0]["ID"]);
            // The split's FUNDSCODE becomes the fiscal id used both in the match and on new
            // accounts. A DBNull value becomes an empty string.
            string realFiscalID = dt.Rows[0]["FUNDSCODE"].ToString();
            decimal FundNature_xID;
            bool fundNatureJudge = false;//需要插入预算资金类型的资金性质
            // Convert.ToDecimal throws on DBNull, so the split must carry a funds nature for this
            // worker to run.
            FundNature_xID = Convert.ToDecimal(dt.Rows[0]["FUNDSNATURE_XID"]);//资金性质
            string  flaggg = "1001";
            D_PARAMETER_LINE fundnatureLine = (D_PARAMETER_LINE)this.RunServerFunction.DBFunction.Select("D_Parameter_Line", FundNature_xID);
            if (fundnatureLine == null) throw new Exception("未获取到字典“资金性质”的信息！");
            // A funds nature counts as fiscal only when its dictionary line's ValueCode is '1001'.
            // Only then are the split's FUNDSTYPE_XID and FUNDSTYPELINE_XID read, and both must be
            // non-null.
            if (fundnatureLine.ValueCode == flaggg)//资金性质为财政资金
            {
                fundNatureJudge = true;
            }
            decimal FundType_xID_Ids =0, FundTypeL_xID_Id = 0;//插入预算时的资金性质对应的预算资金类别Id
            if (fundNatureJudge)
            {
                FundType_xID_Ids = Convert.ToDecimal(dt.Rows[0]["FUNDSTYPE_XID"]);//预算类型,如:财政国库资金
                FundTypeL_xID_Id = Convert.ToDecimal(dt.Rows[0]["FUNDSTYPELINE_XID"]);//值词汇
            }
            //预算年度
            decimal annual_xID, annualL_xID;
            DataTable dt4 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter where PARAMETERCODE = 'R_Annual'").Tables[0];
            if (dt4 == null || dt4.Rows.Count == 0) throw new Exception("未获取到预算年度“R_Annual”字典信息！");
            annual_xID = Convert.ToDecimal(dt4.Rows[0]["ID"]);
            string yearstr = rate_btopicwbmain.CreateDate.HasValue ? rate_btopicwbmain.CreateDate.Value.ToString("yyyy") : DateTime.Now.ToString("yyyy");
            DataTable dt5 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where SHEETPOINTER_XID=" + annual_xID.ToString() + " and VALUENAME='" + yearstr + "'").Tables[0];
            if (dt5 == null || dt5.Rows.Count == 0) throw new Exception("未获取到预算年度“" + yearstr + "”的字典信息！");
            annualL_xID = Convert.ToDecimal(dt5.Rows[0]["ID"]);
            //预算类别
            decimal BD_BudgetTypeID;
            DataTable dt6 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetType where CODE='xmkz'").Tables[0];
            if (dt6 == null || dt6.Rows.Count == 0) throw new Exception("未获取到预算类别“按课题控制”的字典信息！");
            BD_BudgetTypeID = Convert.ToDecimal(dt6.Rows[0]["ID"]);
            //课题归属
            DataTable dtTopic = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicCode_xID from Rate_BudgetSplitL where id=(select a.SplitID_xID from Rate_BudgetSplitAccount a,Rate_BudgetTopicWBDZ b where a.id=b.SplitCode_xID and b.id=" + this.CurrentRecordID.ToString() + ")").Tables[0];
            string TopicCode_xID = dtTopic.Rows[0]["TopicCode_xID"].ToString();
            //预算进入单位
            DataTable dt7 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from D_FinanceCostsItemL where FCostsItemLC=(select BillCode from Rate_BudgetTopic where id=" + TopicCode_xID + ")").Tables[0];
            string UpOrgName_xID_Ids = dt7.Rows[0]["id"].ToString();
            DataTable dt8 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicClassify_xID from D_FinanceCostsItemL where  id=" + UpOrgName_xID_Ids).Tables[0];
            string TopicClassify_xID = dt8.Rows[0]["TopicClassify_xID"].ToString();
            DataTable dt9 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select OrgCode_xID from GKOrg_Topic where  TopicClassfiy_xID=" + TopicClassify_xID + " and IsZF='N'").Tables[0];
            if (dt9.Rows.Count == 0)
            {
                throw new Exception("课题分类归口未维护!");
            }
            string UpOrgName_xID = dt9.Rows[0]["OrgCode_xID"].ToString();

            //获取预算编码信息
            DataTable dt10 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetTopicWBDZL where  SHEETPOINTER_XID=" + docID.ToString()).Tables[0];
            if (dt10 == null || dt10.Rows.Count == 0) throw new Exception("未获取到课题（外拨）资金到账及分解单据 " + rate_btopicwbmain.BillCode + " 的资金分解明细信息！");
            #region ~~先增加支出项目
            if (dt10 != null && dt10.Rows.Count > 0)
            {
                // First pass: for each detail line whose expense item exists, the finance account
                // is created, or its code and name are overwritten from the item. Lines with an
                // unknown item are skipped here but fail in the second pass.
                foreach (DataRow r in dt10.Rows)
                {
                    #region ~~插入预算支出项目
                    decimal topicXM = Convert.ToDecimal(r["XMCODE_XID"]);
                    RATE_BUDGETTOPICXM budjecXM = (RATE_BUDGETTOPICXM)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopicXM", topicXM);
                    if (budjecXM != null)
                    {
                        //资金用途
                        DataTable dt13 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, string.Format("select * from d_financeaccount where sheetpointer_xid={0} and code='{1}'", FCostsItemL_xID, SqlText(budjecXM.XMCode))).Tables[0];
                        if (dt13 == null || dt13.Rows.Count == 0)
                        {
                            //---新增一笔预算资金用途名称
                            D_FINANCEACCOUNT finaccount = new D_FINANCEACCOUNT();
                            finaccount.SheetPointer_xID = FCostsItemL_xID;
                            finaccount.Code = budjecXM.XMCode;
                            finaccount.Name = budjecXM.XMName;
                            this.RunServerFunction.DBFunction.Insert(finaccount);

                        }
                        else
                        {
                            D_FINANCEACCOUNT finaccount = (D_FINANCEACCOUNT)this.RunServerFunction.DBFunction.Select("D_FinanceAccount", Convert.ToDecimal(dt13.Rows[0]["ID"]));
                            if (finaccount != null)
                            {
                                finaccount.SheetPointer_xID = FCostsItemL_xID;
                                finaccount.Code = budjecXM.XMCode;
                                finaccount.Name = budjecXM.XMName;
                                this.RunServerFunction.DBFunction.Update(finaccount);
                            }
                        }
                    }

                    #endregion
                }
            }
            #endregion

            // Codes are reserved after the finance-account pass and before any budget account is
            // written. The scheme is the same 'yyyy-' sequence as in the matching-funds release,
            // advanced by the full detail count.
            sql = " select currentnext from  ad_sequence  where name = 'RATE_BUDGETACCOUNT_BUDGETCODE' and prefix = '" + yearstr + "-'";
            object result = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
            decimal currentnext = decimal.One;
            if (result == null)
            {
                string id = Guid.NewGuid().ToString().Replace("-", "");
                sql = " insert into AD_SEQUENCE (id,name,startno,incrementno,currentnext,prefix,description,vformat,suffix) values('{0}','{1}',{2},{3},{4},'{5}','','****','')";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(sql, id, "RATE_BUDGETACCOUNT_BUDGETCODE", 1, 1, currentnext + dt10.Rows.Count, yearstr + "-"));
            }
            else
            {
                currentnext = decimal.Parse(result.ToString());
                sql = " update ad_sequence set currentnext=currentnext+" + dt10.Rows.Count.ToString() + " where name='RATE_BUDGETACCOUNT_BUDGETCODE' and prefix='" + yearstr + "-'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            }


            #endregion

            #region ~~插入预算信息

            // Second pass: each line's finance account must now exist. A missing one is an error
            // here instead of being created.
            foreach (DataRow r in dt10.Rows)
            {
                #region ~~插入预算支出项目
                decimal topicXM = Convert.ToDecimal(r["XMCODE_XID"]);
                RATE_BUDGETTOPICXM budjecXM = (RATE_BUDGETTOPICXM)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopicXM", topicXM);
                if (budjecXM == null) throw new Exception("未获取到课题关联的支出项目“" + topicXM.ToString() + "”的信息！");
                decimal finacID = 0;
                //资金用途
                DataTable dt13 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where SHEETPOINTER_XID=" + FCostsItemL_xID.ToString() + " and CODE='" + SqlText(budjecXM.XMCode) + "'").Tables[0];
                if (dt13 == null || dt13.Rows.Count == 0)
                {
                    throw new Exception("未获取到课题支出项目所关联的预算资金用途“" + budjecXM.XMName + "”的信息！");

                }
                else
                {
                    finacID = Convert.ToDecimal(dt13.Rows[0]["ID"]);
                }

                #endregion
                #region ~~插入预算信息
                #region ~~保存预算
                decimal budgetamount = System.DBNull.Value.Equals(r["AMOUNT"]) ? decimal.Zero : Convert.ToDecimal(r["AMOUNT"]);

                // As in the matching-funds release, '科研管理费' lines change no budget account and
                // leave their reserved code unused.
                if (budjecXM.XMName == "科研管理费")
                {
                }
                else
                {
                    #region ~~处理预算信息
                   //查询预算是否已存在
                    string condition = "select id from rate_budgetaccount where 1=1 ";
                    //条件1:
                    condition = condition + " and FCostsItem_xID=" + FCostsItem_xID.ToString();
                    //条件2:
                    condition = condition + " and FCostsItemL_xID=" + FCostsItemL_xID.ToString();
                    //条件3:
                    condition = condition + " and FinanceAccount_xID=" + finacID.ToString();
                    //条件4:
                    condition = condition + " and BudgetSource_xID=" + YSZJLYParameterLine_xID.ToString();
                    //条件5:
                    if (realFiscalID == "")
                    {
                        // An empty fiscal code is matched with 'is null' on Oracle, because Oracle
                        // stores empty strings as NULL and '= ''' would never match. Other
                        // databases compare against the empty string.
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {
                            condition = condition + " and FiscalBudgetID is null";
                        }
                        else
                        {
                            condition = condition + " and FiscalBudgetID='" + SqlText(realFiscalID) + "'";
                        }
                    }
                    else
                    {
                        condition = condition + " and FiscalBudgetID='" + SqlText(realFiscalID) + "'";
                    }
                    // Fiscal arrivals match only fiscal accounts ('Y') with the same funds type
                    // and type line. Other arrivals match non-fiscal accounts. No year filter is
                    // added at this point.
                    if (fundNatureJudge)
                    {
                        condition += " and IsCZZJ='Y'";
                        condition = condition + " and FundsType_xID=" + FundType_xID_Ids.ToString();
                        condition = condition + " and FundsTypeL_xID=" + FundTypeL_xID_Id.ToString();
                    }
                    else
                    {
                        condition += " and IsCZZJ='N'";
                    }
                    #region ~~1.一般预算：bdgtaccount 没有查询到的情况下所列
                    // When an object named 'SZYTopicService' is registered with PanEnvironment, it
                    // may rewrite the query through ICSTopicSql, which also receives the year line
                    // id. When none is registered, the query runs as built.
                    ICSObjectInterface objfunc1 = (ICSObjectInterface)(PanEnvironment.GetObjectDef("SZYTopicService"));
                    if (objfunc1 != null)
                    {
                        objfunc1.ICSTopicSql(condition, annualL_xID, ref condition);
                    }
                    #endregion
                    DataTable dt11 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, condition).Tables[0];
                    if (dt11 != null && dt11.Rows.Count > 0)
                    {
                        if (dt11.Rows.Count > 1)
                        {
                            // More than one match for the final query aborts the whole arrival
                            // instead of picking one.
                            throw new Exception("查询到多条与此课题当前分解信息有关的预算信息的信息！");
                        }
                        decimal realId = Convert.ToDecimal(dt11.Rows[0]["ID"]);
                        RATE_BUDGETACCOUNT budgeta = (RATE_BUDGETACCOUNT)this.RunServerFunction.DBFunction.Select("Rate_BudgetAccount", realId);
                        budgeta.BudgetAmount += budgetamount;
                        budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(budgeta.BudgetAmount.Value);
                        budgeta.BudgetRemain += budgetamount;

                        budgeta.FrozenRemain += budgetamount;
                        budgeta.IsUsedRemain += budgetamount;
                        budgeta.AllocateAmount += budgetamount;

                        this.RunServerFunction.DBFunction.Update(budgeta);
                    }
                    else
                    {
                        // Numbering again uses the line's position in dt10 added to the reserved
                        // start, so skipped, added-to or zero-amount lines leave gaps.
                        int dindex = dt10.Rows.IndexOf(r);
                        decimal sqenceindex = currentnext + dindex;
                        string budgetDocCode = yearstr + "-" + sqenceindex.ToString("0000");

                        RATE_BUDGETACCOUNT budgeta = new RATE_BUDGETACCOUNT();
                        budgeta.Annual_xID = annualL_xID;
                        budgeta.BudgetCode = budgetDocCode;
                        budgeta.Abstract = topicName + "_" + budjecXM.XMJointName;
                        budgeta.CreateDate = DateTime.Now;
                        budgeta.ComCode_xID = rate_btopicwbmain.ComCode_xID;
                        budgeta.Creator_xID = rate_btopicwbmain.CreateCode_xID;
                        budgeta.UpOrgName_xID = decimal.Parse(UpOrgName_xID);

                        budgeta.IsResolve = "N";

                        budgeta.BudgeType_xID = BD_BudgetTypeID;

                        budgeta.EconomicsAccount_xID = Nullables.NullableDecimal.Default;
                        budgeta.FunctionAccount_xID = Nullables.NullableDecimal.Default;
                        budgeta.FCostsItem_xID = FCostsItem_xID;
                        budgeta.FCostsItemL_xID = FCostsItemL_xID;
                        budgeta.FinanceAccount_xID = finacID;
                        budgeta.BudgetSource_xID = YSZJLYParameterLine_xID;

                        // Fiscal arrivals create accounts flagged 'Y' with the split's funds type
                        // and line. All others get 'N' with both left empty. This mirrors the
                        // match condition above, so a later arrival with the same key adds to this
                        // row.
                        if (fundNatureJudge)
                        {
                            //预算资金的资金性质采用财政资金
                            budgeta.IsCZZJ = "Y";
                            budgeta.FundsType_xID = FundType_xID_Ids;
                            budgeta.FundsTypeL_xID = FundTypeL_xID_Id;
                        }
                        else
                        {
                            budgeta.IsCZZJ = "N";
                            budgeta.FundsType_xID = Nullables.NullableDecimal.Default;
                            budgeta.FundsTypeL_xID = Nullables.NullableDecimal.Default;
                        }
                        // FiscalBudgetID stores the split's FUNDSCODE, the same value used in the
                        // match condition.
                        budgeta.FiscalBudgetID = realFiscalID;
                        budgeta.IndexCode = "";
                        budgeta.IndexName = "";

                        budgeta.InitialAmount = decimal.Zero;
                        budgeta.InitialAmountRemain = decimal.Zero;
                        budgeta.IsCenter = "N";
                        budgeta.IsProvince = "N";
                        //转出额

                        budgeta.ToNextAmount = decimal.Zero;
                        budgeta.IsForward = "N";

                        //调整额
                        budgeta.AjustAmount = decimal.Zero;
                        //资金额度
                        budgeta.AllocateAmount = budgetamount;
                        budgeta.ForwardAmount = decimal.Zero;
                        budgeta.ForwardAmountRemain = decimal.Zero;

                        //预算余额
                        budgeta.BudgetRemain = budgetamount;

                        //冻结额
                        budgeta.FrozenAmount = decimal.Zero;
                        //冻结余额
                        budgeta.FrozenRemain = budgetamount;

                        //已用额
                        budgeta.IsUsedAmount = decimal.Zero;
                        //已用余额
                        budgeta.IsUsedRemain = budgetamount;
                        //预计额
                        budgeta.BudgetAmount = budgetamount;
                        budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(budgetamount);

                        // Only positive amounts are inserted, so a zero or negative line leaves
                        // both the account table and its reserved code untouched.
                        if (budgeta.BudgetAmount.HasValue && budgeta.BudgetAmount.Value > decimal.Zero)
                        {
                            this.RunServerFunction.DBFunction.Insert(budgeta);
                        }
                    }
                    #endregion
                }
                #endregion
                #endregion

            }

            #endregion

            return true;
        }
        #endregion


        #region 课题资金到账验证可拆分金额是否超过课题中可拆分金额
        /// <summary>
        /// Validation for a Rate_BudgetSplit document before splitting. It opens no transaction and
        /// writes nothing. It checks that the split lines add up to the after-tax amount and that
        /// no topic's split total goes past its TopicAmount.
        /// </summary>
        [PanPlugInFunctionAttr("预算资金到账拆分_拆分时验证", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool ValidateMoneyAndRequired()
        {
            try
            {
                // GetCardData with an id returns the document as a table, and its Rows[0] holds
                // the header values used below.
                DataTable docdt = this.RunServerFunction.DBFunction.GetCardData("rate_budgetsplit", this.CurrentRecordID);
                if (docdt == null)
                {
                    throw new Exception("未获取到预算资金到账单！");
                }
                // Checks apply when the funds nature equals the literal 100000244 together with
                // funds type 100000002, or when the nature equals 100000245. Any other document
                // passes without checks.
                decimal FUNDSNATURE_xid = Convert.ToDecimal(docdt.Rows[0]["FUNDSNATURE_XID"]);
                bool IsFundSplit = false;
                if (FUNDSNATURE_xid == new decimal(100000244))
                {
                    decimal FUNDSTYPE_xid = Convert.ToDecimal(docdt.Rows[0]["FUNDSTYPE_XID"]);
                    if (FUNDSTYPE_xid == new decimal(100000002))
                        IsFundSplit = true;
                }
                if(FUNDSNATURE_xid == new decimal(100000245))
                    IsFundSplit = true;
                if (IsFundSplit)
                {
                    DataTable dtl = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetSplitL", "SHEETPOINTER_XID=" + this.CurrentRecordID.ToString());
                    // When checks apply, at least one Rate_BudgetSplitL line is required.
                    if (dtl == null || dtl.Rows.Count <= 0)
                    {
                        throw new Exception("请完善科研资金拆分明细！");
                    }
                    decimal afterTaxAmount = Convert.ToDecimal(docdt.Rows[0]["AfterTaxAmount"]);
                    // Only the after-tax total is rounded (2 places, half away from zero). Line
                    // amounts are summed unrounded, so the two must match exactly: 1000.005 rounds
                    // to 1000.01, lines of 600.00 and 400.01 pass, and lines of 600 and 400 fail.
                    afterTaxAmount = Math.Round(afterTaxAmount, 2, MidpointRounding.AwayFromZero);
                    decimal topicamounts = 0;
                    foreach (DataRow item in dtl.Rows)
                    {
                        topicamounts += Convert.ToDecimal(item["TransferAmount"]);
                    }
                    if (afterTaxAmount != topicamounts)
                    {
                        throw new Exception("总拆分金额合计【" + topicamounts.ToString() + "】不等于税后金额【" + afterTaxAmount.ToString() + "】，请检查并确认！");
                    }
                    // For each line, the topic's recorded after-tax history plus this line must
                    // not exceed TopicAmount. With a history of 80000, a line of 30000 and a
                    // TopicAmount of 100000, the total is 110000 and the check fails.
                    foreach (DataRow item in dtl.Rows)
                    {
                        // The null-replacing function is isnull by default and nvl on Oracle, so a
                        // topic with no history sums to 0.
                        string nodeName = "isnull";
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {
                            nodeName = "nvl";
                        }
                        decimal AfterTaxAmount = Convert.ToDecimal(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, string.Format("select {1}(sum(AFTERTAX),0) from Rate_BudgetTopicHistory where SHEETPOINTER_XID={0}", item["TOPICCODE_XID"], nodeName))) + Convert.ToDecimal(item["TransferAmount"]);
                        // (decimal)item["TOPICCODE_XID"] is an unboxing cast and needs the
                        // column's runtime type to be decimal.
                        RATE_BUDGETTOPIC topic = (RATE_BUDGETTOPIC)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopic", (decimal)item["TOPICCODE_XID"]);
                        if (AfterTaxAmount > topic.TopicAmount.Value)
                        {
                            throw new Exception(string.Format("您拆分的课题经费中，课题编码：{0}，课题名称：{1}，拆分总金\r\n额：{2}已超出课题剩余可拆分金额，请检查后重新拆分！", topic.BillCode, topic.TopicName, item["TransferAmount"]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the validation messages, is rethrown with the
                // '预算资金到账拆分：' prefix. Nothing is written to the text log here.
                throw new Exception("预算资金到账拆分：" + ex.Message);
            }
            return true;
        }
        #endregion


        #region 预算拆分记录插入预算拆分拆分明细表中的拆分标记表
        /// <summary>
        /// Creates the split ledger rows (RATE_BUDGETSPLITACCOUNT) for a Rate_BudgetSplit document:
        /// one per split line, each with IsSplit 'N'. External-allocation arrival documents later
        /// reach the split line and topic through these rows' ids.
        /// </summary>
        [PanPlugInFunctionAttr("预算资金到账拆分_写入台账", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool BudgetSplitLInAccount()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return Delegate_BudgetSplitLInAccount();
                }));
            }
            catch (Exception e)
            {
                LogHelper.TextLogger.WriteLog("BudgetSplit", "写入预算到账拆分台账：" + e.Message);
                throw new Exception("写入预算到账拆分台账：" + e.Message);
            }
            return true;
        }
        bool Delegate_BudgetSplitLInAccount()
        {
            DataTable dt = this.RunServerFunction.DBFunction.GetCardData("rate_budgetsplit", this.CurrentRecordID);
            if (dt == null)
            {
                throw new Exception("未获取到预算资金到账单！");
            }
            
            // Unlike the validation, this decision reads the FUNDSNATURE and FUNDSTYPE display
            // texts. Fiscal ('财政资金') documents qualify always on 'velrilia' and on 'velnenex' only
            // for three named types. Nature ids 100000245 and 100020508 qualify on any system.
            decimal FUNDSNATURE_xid = Convert.ToDecimal(dt.Rows[0]["FUNDSNATURE_XID"]);
            string FUNDSNATURE = dt.Rows[0]["FUNDSNATURE"].ToString();
            string FUNDSTYPE = dt.Rows[0]["FUNDSTYPE"].ToString();
            bool IsFundSplit = false;
            if (FUNDSNATURE == "财政资金")
            {
                decimal FUNDSTYPE_xid = Convert.ToDecimal(dt.Rows[0]["FUNDSTYPE_XID"]);
                if (PanEnvironment.SystemName == "velrilia")//所有财政资金都要拆分
                {
                    IsFundSplit = true;

                }
                if ((FUNDSTYPE == "杰出青年" || FUNDSTYPE == "万人计划" || FUNDSTYPE == "领军人才") && PanEnvironment.SystemName == "velnenex")
                    IsFundSplit = true;
            }

            if (FUNDSNATURE_xid == new decimal(100000245))
            {
                IsFundSplit = true;
            }

            if (FUNDSNATURE_xid == new decimal(100020508))
            {
                IsFundSplit = true;
            }
            // Documents that do not qualify return true with no rows written.
            if (IsFundSplit)
            {
                string splitDL_sql = "select * from rate_budgetsplitl where sheetpointer_xid=" + this.CurrentRecordID.ToString();
                DataTable splitDL_dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, splitDL_sql).Tables[0];
                if (splitDL_dt == null || splitDL_dt.Rows.Count == 0)
                {
                    throw new Exception("未查询到科研资金拆分明细，单据ID: " + this.CurrentRecordID.ToString() + "！");
                }
                for (int i = 0; i < splitDL_dt.Rows.Count; i++)
                {
                    DataRow r = splitDL_dt.Rows[i];
                    // Each ledger row points to both its split line (SplitID_xID) and the document
                    // (TransferID_xID) and starts unsplit. Nothing checks for existing rows, so a
                    // rerun adds another set.
                    RATE_BUDGETSPLITACCOUNT b = new RATE_BUDGETSPLITACCOUNT
                    {
                        IsSplit = "N",
                        SplitID_xID = Convert.ToDecimal(r["ID"]),
                        TransferID_xID = this.CurrentRecordID
                    };
                    // InsertEntity<T> is used here instead of the untyped Insert used elsewhere.
                    this.RunServerFunction.DBFunction.InsertEntity<RATE_BUDGETSPLITACCOUNT>(b);
                }
            }
            return true;
        }
        #endregion

        #region 课题外拨
        /// <summary>
        /// Adds the lines of an arrival (WBDZ) document to the topic's per-item RATE_BUDGETTOPICWB
        /// totals. It then recomputes the topic's TopicPlanW and WBUsedRemain from those totals.
        /// </summary>
        [PanPlugInFunctionAttr("写入外拨资金明细", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool InsertBudgetTopicWB()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return Delegate_InsertBudgetTopicWB();
                }));
            }
            catch (Exception e)
            {
                // The message is logged under 'InsertBudgetTopicWB' and rethrown with the same
                // prefix.
                LogHelper.TextLogger.WriteLog("InsertBudgetTopicWB", "写入BudgetTopicWB异常：" + e.Message);
                throw new Exception("写入BudgetTopicWB异常：" + e.Message);
            }
            return true;
        }
        bool Delegate_InsertBudgetTopicWB()
        {
            DataTable dt = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWBDZ", this.CurrentRecordID);
            if (dt == null && dt.Rows.Count == 0)
            {
                throw new Exception("未获取到id为 " + this.CurrentRecordID.ToString() + " 的课题资金到账分解主数据！");
            }
            DataTable dtl = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWBDZL", "SHEETPOINTER_XID=" + this.CurrentRecordID.ToString());
            if (dtl == null && dtl.Rows.Count == 0)
            {
                throw new Exception("未获取到id为 " + this.CurrentRecordID.ToString() + " 的课题资金到账分解的明细数据！");
            }
            // The topic id is found through the document's split account and split line. A DBNull
            // topic becomes an empty string through ToString and triggers the error below.
            string getSql = "select c.TOPICCODE_XID from Rate_BudgetTopicWBDZ a \r\n                left join Rate_BudgetSplitAccount b on a.SPLITCODE_XID=b.ID \r\n\t\t\t\tleft join Rate_BudgetSplitL c on b.SPLITID_XID=c.ID where a.ID=" + this.CurrentRecordID.ToString();
            string TOPICCODE_XID = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, getSql).ToString();
            if (string.IsNullOrWhiteSpace(TOPICCODE_XID))
            {
                throw new Exception("未查询到对应的课题编码");
            }
            foreach (DataRow r in dtl.Rows)
            {
                // For each detail line, the (topic, expense item) row is looked up through
                // GetCardData with a filter string. The line's xmcode_xid is spliced in as text.
                DataTable dataline = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicWB", "RATE_BUDGETTOPICWB.SheetPointer_xID = " + TOPICCODE_XID + "  and RATE_BUDGETTOPICWB.xmcode_xid=" + r["xmcode_xid"]?.ToString());
                if (dataline == null || dataline.Rows.Count == 0)
                {
                    // A new row stores the line amount as Amount. The same amount goes to CZAmount
                    // when the header's FundNature text is '财政资金' and to FCZAmount otherwise, and
                    // the other of the two is zero.
                    RATE_BUDGETTOPICWB model = new RATE_BUDGETTOPICWB
                    {
                        SheetPointer_xID = Convert.ToDecimal(TOPICCODE_XID),
                        Amount = Convert.ToDecimal(r["Amount"]),
                        CZAmount = dt.Rows[0]["FundNature"].ToString().Equals("财政资金") ? Convert.ToDecimal(r["Amount"]) : decimal.Zero,
                        XMCode_xID = Convert.ToDecimal(r["XMCode_xID"]),
                        FCZAmount = !dt.Rows[0]["FundNature"].ToString().Equals("财政资金") ? Convert.ToDecimal(r["Amount"]) : decimal.Zero
                    };
                    this.RunServerFunction.DBFunction.Insert(model);
                }
                else
                {
                    RATE_BUDGETTOPICWB model = (RATE_BUDGETTOPICWB)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopicWB", Convert.ToDecimal(dataline.Rows[0]["ID"]));
                    if (model != null)
                    {
                        // For an existing row the line amount is added to Amount and to exactly
                        // one of CZAmount or FCZAmount, decided by the same FundNature text.
                        model.Amount += Convert.ToDecimal(r["Amount"]);
                        model.CZAmount += dt.Rows[0]["FundNature"].ToString().Equals("财政资金") ? Convert.ToDecimal(r["Amount"]) : decimal.Zero;
                        model.FCZAmount += !dt.Rows[0]["FundNature"].ToString().Equals("财政资金") ? Convert.ToDecimal(r["Amount"]) : decimal.Zero;
                        this.RunServerFunction.DBFunction.Update(model);
                    }
                }
            }
            // After all lines, TopicPlanW is recomputed as the sum of every WB row for the topic
            // instead of being incremented. The second update must follow because WBUsedRemain
            // reads the new TopicPlanW: a plan of 300000 with WBIsUsed 120000 leaves 180000.
            string upd = string.Format(@"update RATE_BUDGETTOPIC
                              set TopicPlanW = (select sum(AMOUNT) from RATE_BUDGETTOPICWB where SHEETPOINTER_XID = {0})
                              where id={0}", TOPICCODE_XID);
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, upd);
            upd = string.Format(@"update RATE_BUDGETTOPIC set WBUsedRemain = TopicPlanW - WBIsUsed where id={0}", TOPICCODE_XID);
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, upd);
            return true;
        }
        #endregion

        #region 课题配套
        /// <summary>
        /// The same roll-up for matching-funds documents: per-item RATE_BUDGETTOPICPT amounts, then
        /// TopicPlanP and PTUsedRemain. No fiscal/non-fiscal split is kept.
        /// </summary>
        [PanPlugInFunctionAttr("写入配套资金明细", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool InsertBudgetTopicPT()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return Delegate_InsertBudgetTopicPT();
                }));
            }
            catch (Exception e)
            {
                // The message is logged under 'InsertBudgetTopicPT' and rethrown with the same
                // prefix.
                LogHelper.TextLogger.WriteLog("InsertBudgetTopicPT", "写入Rate_BudgetTopicPT异常：" + e.Message);
                throw new Exception("写入Rate_BudgetTopicPT异常：" + e.Message);
            }
            return true;
        }
        bool Delegate_InsertBudgetTopicPT()
        {
            DataTable dt = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicPTPF", this.CurrentRecordID);
            if (dt == null && dt.Rows.Count == 0)
            {
                throw new Exception("未获取到id为 " + this.CurrentRecordID.ToString() + " 的配套资金下达分解主数据！");
            }
            DataTable dtl = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicPTPFL", "SHEETPOINTER_XID=" + this.CurrentRecordID.ToString());
            if (dtl == null && dtl.Rows.Count == 0)
            {
                throw new Exception("未获取到id为 " + this.CurrentRecordID.ToString() + " 的配套资金下达分解的明细数据！");
            }
            // The topic id comes directly from the header's TOPICCODE_XID column; a DBNull value
            // becomes an empty string and fails the whitespace test.
            string TOPICCODE_XID = dt.Rows[0]["TOPICCODE_XID"].ToString();
            if (string.IsNullOrWhiteSpace(TOPICCODE_XID))
            {
                throw new Exception("未查询到对应的课题编码");
            }
            foreach (DataRow r in dtl.Rows)
            {
                // Rows are keyed by (topic, expense item), so several lines for the same item are
                // added into one row.
                DataTable dataline = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicPT", "RATE_BUDGETTOPICPT.SheetPointer_xID=" + TOPICCODE_XID + "  and RATE_BUDGETTOPICPT.xmcode_xid=" + r["xmcode_xid"]?.ToString());
                if (dataline == null || dataline.Rows.Count == 0)
                {
                    RATE_BUDGETTOPICPT model = new RATE_BUDGETTOPICPT
                    {
                        SheetPointer_xID = Convert.ToDecimal(TOPICCODE_XID),
                        Amount = Convert.ToDecimal(r["Amount"]),
                        XMCode_xID = Convert.ToDecimal(r["XMCode_xID"])
                    };
                    this.RunServerFunction.DBFunction.Insert(model);
                }
                else
                {
                    RATE_BUDGETTOPICPT model = (RATE_BUDGETTOPICPT)this.RunServerFunction.DBFunction.Select("Rate_BudgetTopicPT", Convert.ToDecimal(dataline.Rows[0]["ID"]));
                    if (model != null)
                    {
                        model.Amount += Convert.ToDecimal(r["Amount"]);
                        this.RunServerFunction.DBFunction.Update(model);
                    }
                }
            }
            // TopicPlanP is recomputed as the sum over all PT rows, and PTUsedRemain is derived
            // afterwards from the new value, so the two updates must run in this order.
            string upd = string.Format(@"update RATE_BUDGETTOPIC
                              set TopicPlanP = (select sum(AMOUNT) from Rate_BudgetTopicPT where SHEETPOINTER_XID = {0})
                              where id={0}", TOPICCODE_XID);
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, upd);
            upd = string.Format(@"update RATE_BUDGETTOPIC set PTUsedRemain = TopicPlanP - PTIsUsed where id={0}", TOPICCODE_XID);
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, upd);
            return true;
        }
        #endregion

        #region 下拨记录
        /// <summary>
        /// Writes one RATE_BUDGETTOPICHISTORY row per split line of a Rate_BudgetSplit document.
        /// ValidateMoneyAndRequired sums these rows' AfterTax to limit later splits of the same
        /// topic.
        /// </summary>
        [PanPlugInFunctionAttr("写入下拨资金记录", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool InsertBudgetTopicHistory()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return Delegate_InsertBudgetTopicHistory();
                }));
            }
            catch (Exception e)
            {
                LogHelper.TextLogger.WriteLog("InsertBudgetTopicHistory", "写入 RATE_BUDGETTOPICHISTORY 异常：" + e.Message);
                throw new Exception("写入 RATE_BUDGETTOPICHISTORY 异常：" + e.Message);
            }
            return true;
        }
        bool Delegate_InsertBudgetTopicHistory()
        {
            DataTable dt = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetSplit", this.CurrentRecordID);
            if (dt == null && dt.Rows.Count == 0)
            {
                throw new Exception("未获取到id为 " + this.CurrentRecordID.ToString() + " 的预算资金到账及拆分主数据！");
            }
            DataTable dtl = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetSplitL", "RATE_BUDGETSPLITL.SHEETPOINTER_XID=" + this.CurrentRecordID.ToString());
            if (dtl == null && dtl.Rows.Count == 0)
            {
                throw new Exception("未获取到id为 " + this.CurrentRecordID.ToString() + " 的预算资金到账及拆分的科研资金拆分明细！");
            }
            foreach (DataRow r in dtl.Rows)
            {
                // BeforeTax is the direct plus indirect amount and Tax is their two taxes.
                // AfterTax is copied from the line's TransferAmount, not computed from the other
                // two, and each DBNull counts as zero: ZJ 8000 plus JJ 2000 gives a BeforeTax of
                // 10000. InDate and BillCode come from the header. Nothing checks for existing
                // rows, so rerunning adds duplicates.
                RATE_BUDGETTOPICHISTORY b = new RATE_BUDGETTOPICHISTORY
                {
                    SheetPointer_xID = Convert.ToDecimal(r["TOPICCODE_XID"]),
                    InDate = Convert.ToDateTime(dt.Rows[0]["TRANSFERDATE"]),
                    BillCode = dt.Rows[0]["BILLCODE"].ToString(),
                    BeforeTax = (System.DBNull.Value.Equals(r["ZJAMOUNT"]) ? decimal.Zero : Convert.ToDecimal(r["ZJAMOUNT"])) + (System.DBNull.Value.Equals(r["JJAMOUNT"]) ? decimal.Zero : Convert.ToDecimal(r["JJAMOUNT"])),
                    Tax = (System.DBNull.Value.Equals(r["ZJTAX"]) ? decimal.Zero : Convert.ToDecimal(r["ZJTAX"])) + (System.DBNull.Value.Equals(r["JJTAX"]) ? decimal.Zero : Convert.ToDecimal(r["JJTAX"])),
                    AfterTax = System.DBNull.Value.Equals(r["TRANSFERAMOUNT"]) ? decimal.Zero : Convert.ToDecimal(r["TRANSFERAMOUNT"])
                };
                this.RunServerFunction.DBFunction.Insert(b);
            }
            return true;
        }
        #endregion

        #region  科研配套奖励经费(单独下达)
        /// <summary>
        /// 科研配套奖励经费(单独下达)
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("科研配套奖励经费下达", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool PTJLZJCreateBudget()
        {
            // ERRMSG holds only the caught message, which is logged under 'PTJLZJCreateBudget' and
            // rethrown unchanged.
            string ERRMSG;
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return PTJLZJCreateBudgetTrue();
                }));
            }
            catch (Exception e)
            {
                ERRMSG = e.Message;
                LogHelper.TextLogger.WriteLog("PTJLZJCreateBudget", ERRMSG);
                throw new Exception(ERRMSG);
            }
            return true;
        }

        /// <summary>
        /// For each line of a Rate_BudgetTopicJLPLL award batch, money is booked under the finance
        /// account named '配套奖励经费', which is created with the next numeric code when missing. It is
        /// either added to one matching account or put on a new one. The year is the server's
        /// current year, not the document's.
        /// </summary>
        private bool PTJLZJCreateBudgetTrue()
        {
            DataTable billdt = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicPTPL", this.CurrentRecordID);

            string budgetcode = DateTime.Now.ToString("yyyy");

            // The year line comes from one query joining header and line, limited to IsInvalid
            // 'N'. Rows[0][0] is read without a count check, so a missing year throws an index
            // error.
            string annual_Xid = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, " select a.id from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id and b.ParameterCode = 'R_Annual' and a.IsInvalid = 'N' and a.valuename='" + budgetcode + "'").Tables[0].Rows[0][0].ToString();

            DataTable dt6 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetType where CODE='xmkz'").Tables[0];
            if (dt6 == null || dt6.Rows.Count == 0) throw new Exception("未获取到预算类别“按课题控制”的字典信息！");
            decimal BD_BudgetTypeID = Convert.ToDecimal(dt6.Rows[0]["ID"]);

            decimal YSZJLY_Parameter_Xid = 0, YSZJLY_Line_Xid = 0;

            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter where PARAMETERCODE = 'YSZJLY'").Tables[0];
            if (dt == null || dt.Rows.Count == 0) throw new Exception("未获取到预算资金来源“YSZJLY”字典信息！");
            YSZJLY_Parameter_Xid = Convert.ToDecimal(dt.Rows[0]["ID"]);
            string value = "自筹资金";
            // The funds-source line is matched by VALUENAME '自筹资金', not by value code as in the
            // release workers.
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where SHEETPOINTER_XID=" + YSZJLY_Parameter_Xid.ToString() + " and VALUENAME='" + value + "'").Tables[0];
            if (dt1 == null || dt1.Rows.Count == 0) throw new Exception("未获取到预算资金来源“配套资金”的信息！");
            YSZJLY_Line_Xid = Convert.ToDecimal(dt1.Rows[0]["ID"]);
            // Detail lines are inner-joined to Rate_BudgetTopic so each carries TopicName.
            // IssueAmount is the amount booked.
            DataTable detaildt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.*,b.TopicName,a.IssueAmount from Rate_BudgetTopicJLPLL a,Rate_BudgetTopic b where a.TopicCode_xID=b.id and a.sheetpointer_xid=" + this.CurrentRecordID.ToString()).Tables[0];

            // Codes for the current year are reserved for every detail line before the loop, the
            // same way the release workers do it.
            string sql = " select currentnext from  ad_sequence  where name = 'RATE_BUDGETACCOUNT_BUDGETCODE' and prefix = '" + budgetcode + "-'";
            object result = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
            decimal currentnext = decimal.One;
            if (result == null)
            {
                string id = Guid.NewGuid().ToString().Replace("-", "");

                sql = " insert into AD_SEQUENCE (id,name,startno,incrementno,currentnext,prefix,description,vformat,suffix) values('{0}','{1}',{2},{3},{4},'{5}','','****','')";

                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(sql, id, "RATE_BUDGETACCOUNT_BUDGETCODE", 1, 1, currentnext + detaildt.Rows.Count, budgetcode + "-"));
            }
            else
            {
                currentnext = decimal.Parse(result.ToString());
                sql = " update ad_sequence set currentnext=currentnext+" + detaildt.Rows.Count.ToString() + " where name='RATE_BUDGETACCOUNT_BUDGETCODE' and prefix='" + budgetcode + "-'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            }

            // The cost item is found by its name '科研基金' across all companies, and the first row is
            // taken.
            DataTable FCostsItemCdt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItem where FCostsItemN='科研基金'").Tables[0];
            string FCostsItem_xid = FCostsItemCdt.Rows[0]["id"].ToString();
            string updSql = "";
            // adindex holds the current RATE_BUDGETTOPICPTDZ value. At the end that sequence is
            // set to adindex plus the detail count.
            decimal adindex = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select CURRENTNEXT from AD_SEQUENCE where name='RATE_BUDGETTOPICPTDZ'").ToString());
            for (int i = 0; i < detaildt.Rows.Count; i++)
            {
                DataRow detailDr = detaildt.Rows[i];
                // The cost-item line is matched by the topic's name (FCOSTSITEMLN), not its code.
                // Two lines with the same name resolve to whichever comes first.
                DataTable FinaceMZDT = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where FCOSTSITEMLN='" + SqlText(detailDr["TopicName"]) + "' and sheetpointer_xid=" + FCostsItem_xid).Tables[0];
                if (FinaceMZDT.Rows.Count == 0)
                {
                    throw new Exception("项目名称：【" + detailDr["TopicName"].ToString() + "】 不存在");
                }
                string FCostsItemL_id = FinaceMZDT.Rows[0]["id"].ToString();
                string FinaceAccount_id = "0";
                // The existing accounts are filtered in memory with DataTable.Select on the name,
                // and only the first match is used.
                DataTable FinaceAccountDt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where sheetpointer_xid=" + FCostsItemL_id + " order by code desc").Tables[0];
                DataRow[] dr = FinaceAccountDt.Select("name='配套奖励经费'");
                if (dr.Length > 0)
                {
                    FinaceAccount_id = dr[0]["id"].ToString();
                }
                else
                {
                    // A new code is the largest integer-parsable existing code plus one, padded to
                    // eight digits. Non-numeric codes are ignored: codes '00000003' and '010111'
                    // give a maximum of 10111 and the new code '00010112'.
                    int maxCode = 0;
                    foreach (DataRow codeRow in FinaceAccountDt.Rows)
                    {
                        int codeValue;
                        if (int.TryParse(codeRow["code"].ToString(), out codeValue) && codeValue > maxCode) maxCode = codeValue;
                    }
                    string newcode = (maxCode + 1).ToString("00000000");
                    NameValueCollection values = new NameValueCollection();
                    values.Add("Code", newcode);
                    values.Add("Name", "配套奖励经费");
                    values.Add("SheetPointer_xID", FCostsItemL_id);
                    // CreateSingle builds the account from the name/value collection. Its ID is
                    // read back through getValue and used as the finance account below.
                    D_FINANCEACCOUNT model = (D_FINANCEACCOUNT)this.RunServerFunction.DBFunction.CreateSingle("D_FINANCEACCOUNT", values);
                    FinaceAccount_id = model.getValue("ID").ToString();
                }

                // amount stays as text and is parsed with decimal.Parse at each use. That follows
                // the current culture and throws on the empty text a DBNull gives.
                string amount = detailDr["IssueAmount"].ToString();
                string sql1 = "select id from rate_budgetaccount where 1=1 ";
                //条件1:
                sql1 = sql1 + " and FCostsItem_xID=" + FCostsItem_xid;
                //条件2:
                sql1 = sql1 + " and FCostsItemL_xID=" + FCostsItemL_id;
                //条件3:
                sql1 = sql1 + " and FinanceAccount_xID=" + FinaceAccount_id;
                //条件4:
                sql1 += " and IsCZZJ='N'";
                // The match key has no year and no FiscalBudgetID, so an award for the same topic
                // in a later year adds to the earlier account.
                sql1 = sql1 + " and BudgetSource_xID=" + YSZJLY_Line_Xid.ToString();
                DataTable dtr = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
                if (dtr != null && dtr.Rows.Count > 0)
                {
                    if (dtr.Rows.Count > 1)
                    {
                        throw new Exception("查询到多条与此课题当前分解信息有关的预算信息的信息！");
                    }
                    decimal realId = Convert.ToDecimal(dtr.Rows[0]["ID"]);
                    RATE_BUDGETACCOUNT budgeta = (RATE_BUDGETACCOUNT)this.RunServerFunction.DBFunction.Select("Rate_BudgetAccount", realId);
                    budgeta.BudgetAmount += decimal.Parse(amount);
                    budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(budgeta.BudgetAmount.Value);
                    budgeta.BudgetRemain += decimal.Parse(amount);

                    budgeta.FrozenRemain += decimal.Parse(amount);
                    budgeta.IsUsedRemain += decimal.Parse(amount);
                    budgeta.AllocateAmount += decimal.Parse(amount);

                    this.RunServerFunction.DBFunction.Update(budgeta);
                }
                else
                {
                    // New codes use currentnext plus the loop index, so positions of lines that
                    // were added to an existing account leave gaps.
                    decimal sqenceindex = currentnext + (decimal)i;
                    string CreateBudgetCode = budgetcode + "-" + sqenceindex.ToString("0000");

                    RATE_BUDGETACCOUNT budgeta = new RATE_BUDGETACCOUNT();
                    budgeta.Annual_xID = decimal.Parse(annual_Xid);
                    budgeta.BudgetCode = CreateBudgetCode;
                    budgeta.CreateDate = DateTime.Now;
                    // Every account created here gets the literal company 100000000 and creator 0.
                    // No UpOrgName_xID is set.
                    budgeta.ComCode_xID = 100000000;
                    budgeta.Creator_xID = 0;
                    budgeta.IsResolve = "N";
                    budgeta.BudgeType_xID = BD_BudgetTypeID;
                    budgeta.EconomicsAccount_xID = Nullables.NullableDecimal.Default;
                    budgeta.FunctionAccount_xID = Nullables.NullableDecimal.Default;
                    budgeta.FCostsItem_xID = decimal.Parse(FCostsItem_xid);
                    budgeta.FCostsItemL_xID = decimal.Parse(FCostsItemL_id);
                    budgeta.FinanceAccount_xID = decimal.Parse(FinaceAccount_id);
                    budgeta.BudgetSource_xID = YSZJLY_Line_Xid;
                    budgeta.IsCZZJ = "N";
                    budgeta.FundsType_xID = Nullables.NullableDecimal.Default;
                    budgeta.FundsTypeL_xID = Nullables.NullableDecimal.Default;
                    budgeta.IndexCode = "";
                    budgeta.IndexName = "";
                    budgeta.InitialAmount = decimal.Zero;
                    budgeta.InitialAmountRemain = decimal.Zero;
                    budgeta.IsCenter = "N";
                    budgeta.IsProvince = "N";
                    budgeta.BudgetAmount = decimal.Parse(amount);
                    budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(decimal.Parse(amount));


                    budgeta.AjustAmount = decimal.Zero;

                    budgeta.AllocateAmount = decimal.Parse(amount);

                    budgeta.ForwardAmount = decimal.Zero;

                    budgeta.ForwardAmountRemain = decimal.Zero;
                    budgeta.BudgetRemain = decimal.Parse(amount);

                    budgeta.FrozenAmount = decimal.Zero;
                    budgeta.FrozenRemain = decimal.Parse(amount);
                    budgeta.IsUsedAmount = decimal.Zero;
                    budgeta.IsUsedRemain = decimal.Parse(amount);

                    budgeta.ToNextAmount = decimal.Zero;
                    budgeta.IsForward = "N";

                    // Accounts created here carry IsTopicMating 'Y', which the release workers
                    // above leave unset.
                    budgeta.IsTopicMating = "Y";

                    if (budgeta.BudgetAmount.HasValue && budgeta.BudgetAmount.Value > decimal.Zero)
                    {
                        this.RunServerFunction.DBFunction.Insert(budgeta);
                    }
                }

            }


            //更新AD序列
            updSql = updSql + "update AD_SEQUENCE set CURRENTNEXT=" + ((adindex + (decimal)detaildt.Rows.Count)) + "  where name='RATE_BUDGETTOPICPTDZ';";

            // updSql holds only the sequence update at this point. It runs as one text command
            // after the loop.
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updSql);
            return true;

        }

        /// <summary>
        /// Prepares a matching-funds batch (Rate_BudgetTopicPTPLL) before release. Every listed
        /// topic's cost-item line must exist, and a finance account named '其他支出' with code '010111'
        /// is created under it when missing. PTZJCreateBudgetTrue later requires that account.
        /// </summary>
        [PanPlugInFunctionAttr("配套下达验证课题", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool PTZJCreateBudgetCheck()
        {
            string ERRMSG;
            try
            {
                // It runs inside ExecTx because it may insert accounts even though it is a check.
                // An exception therefore covers any accounts already inserted by the same call.
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return PTZJCreateBudgetCheckTrue();
                }));
            }
            catch (Exception e)
            {
                ERRMSG = e.Message;
                LogHelper.TextLogger.WriteLog("PTZJCreateBudgetCheck", ERRMSG);
                throw new Exception(ERRMSG);
            }
            return true;

        }

        private bool PTZJCreateBudgetCheckTrue()
        {
            // Lines are inner-joined to Rate_BudgetTopic, so a line without a topic is not checked
            // at all.
            DataTable detaildt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.*,b.TopicName,a.IssueAmount from Rate_BudgetTopicPTPLL a,Rate_BudgetTopic b where a.TopicCode_xID=b.id and a.sheetpointer_xid=" + this.CurrentRecordID.ToString()).Tables[0];

            DataTable FCostsItemCdt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItem where FCostsItemN='科研基金'").Tables[0];
            string FCostsItem_xid = FCostsItemCdt.Rows[0]["id"].ToString();
            for (int i = 0; i < detaildt.Rows.Count; i++)
            {
                DataRow detailDr = detaildt.Rows[i];
                DataTable FinaceMZDT = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where FCOSTSITEMLN='" + SqlText(detailDr["TopicName"]) + "' and sheetpointer_xid=" + FCostsItem_xid).Tables[0];
                if (FinaceMZDT.Rows.Count == 0)
                {
                    throw new Exception("项目名称：【" + detailDr["TopicName"].ToString() + "】 不存在,请检查该课题是否已审批完成！");
                }
                string fcostsitem_id = FinaceMZDT.Rows[0]["id"].ToString();
                // Only the existence of an account named '其他支出' is tested. A different account
                // that already uses code '010111' does not stop the insert.
                DataTable faDt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where sheetpointer_xid=" + fcostsitem_id + " and name='其他支出'").Tables[0];
                if (faDt.Rows.Count == 0)
                {
                    D_FINANCEACCOUNT model = new D_FINANCEACCOUNT();
                    model.Name = "其他支出";
                    model.SheetPointer_xID = Convert.ToDecimal(fcostsitem_id);
                    model.Code = "010111";
                    this.RunServerFunction.DBFunction.Insert(model);
                }
            }
            return true;
        }
        #endregion

        #region 处理课题已报金额
        /// <summary>
        /// Adds the payments of an After_ResearchFunds document to each affected topic's used
        /// amounts. Funds-source code '012' goes into PTIsUsed and '011' into WBIsUsed, and the
        /// matching remains are then recomputed.
        /// </summary>
        [PanPlugInFunctionAttr("计算课题的已报销金额", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool updateBudgetTopicIsUsed()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return Delegate_updateBudgetTopicIsUsed();
                }));
            }
            catch (Exception e)
            {
                LogHelper.TextLogger.WriteLog("updateBudgetTopicIsUsed", "计算课题的已报销金额异常：" + e.Message);
                throw new Exception("计算课题的已报销金额异常：" + e.Message);
            }
            return true;
        }
        bool Delegate_updateBudgetTopicIsUsed()
        {
            string systemName = PanEnvironment.SystemName;
            // First step: the distinct cost-item lines touched by the document's payments, reached
            // through RATE_DOCBUDGETPAY, Rate_DocBudgetApply and Rate_BudgetAccount. Each line is
            // then handled separately.
            string sql1 = string.Format(@"select acc.FCostsItemL_xID from After_ResearchFunds a
                            left join RATE_DOCBUDGETPAY pay on a.ID=pay.PAYMAINDOCID and pay.PAYMAINDOCTABLENAME='After_ResearchFunds'
                            left join Rate_DocBudgetApply apl on pay.DOCBUDGETAPPLYID_XID = apl.ID
                            left join Rate_BudgetAccount acc on apl.BUDGETID_XID = acc.ID
                            where a.id={0}
                            group by acc.FCostsItemL_xID ", this.CurrentRecordID);
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                DataRow r = dt1.Rows[i];
                string nodeName = "isnull";
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    nodeName = "nvl";
                }
                // For each line, payments are summed by funds-source VALUECODE. Inner joins here
                // drop payments whose apply record, account or source line is missing.
                string sql = string.Format(@"SELECT p.VALUECODE,{1}(sum(pay.PayAmount),0) sum
                                    FROM After_ResearchFunds a  
                                    join RATE_DOCBUDGETPAY pay on a.ID=pay.PAYMAINDOCID and pay.PAYMAINDOCTABLENAME='After_ResearchFunds'
                                    join Rate_DocBudgetApply apl on pay.DOCBUDGETAPPLYID_XID = apl.ID
                                    join Rate_BudgetAccount acc on apl.BUDGETID_XID = acc.ID
                                    join D_Parameter_Line p on p.ID=acc.BUDGETSOURCE_XID
                                    where a.id={0} and acc.FCostsItemL_xID={2}
                                    group by p.VALUECODE", this.CurrentRecordID, nodeName, r["FCostsItemL_xID"].ToString());
                DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("未查询到任何对应的预算信息，单据ID: " + this.CurrentRecordID.ToString() + "！");
                }
                decimal caiZhengSum = 0;
                decimal otherSum = 0;
                // Only codes '011' and '012' are used and other codes are ignored. Each grouped
                // row's sum is assigned, not added, since the query returns one row per code.
                foreach (DataRow dr in dt.Rows)
                {
                    if (!System.DBNull.Value.Equals(dr["VALUECODE"]))
                    {
                        if (dr["VALUECODE"].ToString().Equals("011"))
                        {
                            caiZhengSum =Convert.ToDecimal(dr["sum"]);
                        }
                        if (dr["VALUECODE"].ToString().Equals("012"))
                        {
                            otherSum = Convert.ToDecimal(dr["sum"]);
                        }
                    }
                }
                // The topic is found by joining the line's FCOSTSITEMLC to the topic BillCode, the
                // same link made at topic creation.
                sql = "select c.ID from D_FinanceCostsItemL b join RATE_BUDGETTOPIC c on c.BILLCODE=b.FCOSTSITEMLC where b.ID=" + r["FCostsItemL_xID"].ToString();
                object ob = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
                string topicId = ob == null ? "" : ob.ToString();
                if (!string.IsNullOrWhiteSpace(topicId))
                {
                    if (otherSum > decimal.Zero)
                    {
                        // SQL Server accepts '+=' in UPDATE, while Oracle gets the expanded column
                        // = column + value form.
                        sql = string.Format("update RATE_BUDGETTOPIC set PTIsUsed += {0} where ID = {1}", otherSum, topicId);
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {
                            sql = string.Format("update RATE_BUDGETTOPIC set PTIsUsed = PTIsUsed + {0} where ID = {1}", otherSum, topicId);
                        }
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        // PTUsedRemain is recomputed right after PTIsUsed changes, from
                        // TopicPlanP, inside the same transaction.
                        sql = string.Format("update RATE_BUDGETTOPIC set PTUsedRemain = TopicPlanP - PTIsUsed where id={0}", topicId);
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        // On 'velnenex', the topic's Rate_BudgetTopicPTDZ rows for the server's
                        // current year also move otherSum from RemainAmount to PaymentAmount.
                        if (systemName == "velnenex")
                        {
                            string updatePTAmount = "update Rate_BudgetTopicPTDZ set PaymentAmount=PaymentAmount+" + otherSum.ToString() + ",RemainAmount=RemainAmount-" + otherSum.ToString() + " where sheetpointer_xid=" + topicId + " and Annual='" + System.DateTime.Now.ToString("yyyy") + "'";
                            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updatePTAmount);
                        }
                    }
                    if (caiZhengSum > decimal.Zero)
                    {
                        sql = string.Format("update RATE_BUDGETTOPIC set WBIsUsed += {0} where ID = {1}", caiZhengSum, topicId);
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {
                            sql = string.Format("update RATE_BUDGETTOPIC set WBIsUsed = WBIsUsed + {0} where ID = {1}", caiZhengSum, topicId);
                        }
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        sql = string.Format("update RATE_BUDGETTOPIC set WBUsedRemain = TopicPlanW - WBIsUsed where id={0}", topicId);
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    }
                }
                else
                {
                    // A line whose topic cannot be found aborts the whole update.
                    throw new Exception("当前单据(ID: " + this.CurrentRecordID.ToString() + ")无法找到对应课题！");
                }
            }
            return true;
        }
        #endregion

        #region 处理课题已报金额(退回时减)
        /// <summary>
        /// The reverse of updateBudgetTopicIsUsed for a returned document. The queries are the
        /// same, but the sums are subtracted from the used amounts, the remains are recomputed, and
        /// on 'velnenex' the arrival rows get the money back.
        /// </summary>
        [PanPlugInFunctionAttr("计算课题的已报销金额(退回)", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool updateBudgetTopicIsUsedreturn()
        {
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return Delegate_updateBudgetTopicIsUsedreturn();
                }));
            }
            catch (Exception e)
            {
                // The log name 'updateBudgetTopicIsUsed' is shared with the forward function, and
                // only the message text tells the two apart.
                LogHelper.TextLogger.WriteLog("updateBudgetTopicIsUsed", "计算课题的已报销金额(退回)异常：" + e.Message);
                throw new Exception("计算课题的已报销金额(退回)异常：" + e.Message);
            }
            return true;
        }
        bool Delegate_updateBudgetTopicIsUsedreturn()
        {
            string systemName = PanEnvironment.SystemName;
            string sql1 = string.Format(@"select acc.FCostsItemL_xID from After_ResearchFunds a
                            left join RATE_DOCBUDGETPAY pay on a.ID=pay.PAYMAINDOCID and pay.PAYMAINDOCTABLENAME='After_ResearchFunds'
                            left join Rate_DocBudgetApply apl on pay.DOCBUDGETAPPLYID_XID = apl.ID
                            left join Rate_BudgetAccount acc on apl.BUDGETID_XID = acc.ID
                            where a.id={0}
                            group by acc.FCostsItemL_xID ", this.CurrentRecordID);
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                DataRow r = dt1.Rows[i];
                string nodeName = "isnull";
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    nodeName = "nvl";
                }
                string sql = string.Format(@"SELECT p.VALUECODE,{1}(sum(pay.PayAmount),0) sum
                                    FROM After_ResearchFunds a  
                                    join RATE_DOCBUDGETPAY pay on a.ID=pay.PAYMAINDOCID and pay.PAYMAINDOCTABLENAME='After_ResearchFunds'
                                    join Rate_DocBudgetApply apl on pay.DOCBUDGETAPPLYID_XID = apl.ID
                                    join Rate_BudgetAccount acc on apl.BUDGETID_XID = acc.ID
                                    join D_Parameter_Line p on p.ID=acc.BUDGETSOURCE_XID
                                    where a.id={0} and acc.FCostsItemL_xID={2}
                                    group by p.VALUECODE", this.CurrentRecordID, nodeName, r["FCostsItemL_xID"].ToString());
                DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("未查询到任何对应的预算信息，单据ID: " + this.CurrentRecordID.ToString() + "！");
                }
                decimal caiZhengSum = 0;
                decimal otherSum = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    if (!System.DBNull.Value.Equals(dr["VALUECODE"]))
                    {
                        if (dr["VALUECODE"].ToString().Equals("011"))
                        {
                            caiZhengSum =Convert.ToDecimal(dr["sum"]);
                        }
                        if (dr["VALUECODE"].ToString().Equals("012"))
                        {
                            otherSum = Convert.ToDecimal(dr["sum"]);
                        }
                    }
                }
                sql = "select c.ID from D_FinanceCostsItemL b join RATE_BUDGETTOPIC c on c.BILLCODE=b.FCOSTSITEMLC where b.ID=" + r["FCostsItemL_xID"].ToString();
                object ob = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
                string topicId = ob == null ? "" : ob.ToString();
                if (!string.IsNullOrWhiteSpace(topicId))
                {
                    if (otherSum > decimal.Zero)
                    {
                        // Both database branches build the same statement here, since subtraction
                        // uses the expanded form everywhere.
                        sql = string.Format("update RATE_BUDGETTOPIC set PTIsUsed = PTIsUsed - {0} where ID = {1}", otherSum, topicId);
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {
                            sql = string.Format("update RATE_BUDGETTOPIC set PTIsUsed = PTIsUsed - {0} where ID = {1}", otherSum, topicId);
                        }
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        sql = string.Format("update RATE_BUDGETTOPIC set PTUsedRemain = TopicPlanP - PTIsUsed where id={0}", topicId);
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        if (systemName == "velnenex")
                        {
                            // The arrival row is chosen by the server's current year, so a return
                            // processed in a later year changes that year's row, not the row of
                            // the original payment.
                            string updatePTAmount = "update Rate_BudgetTopicPTDZ set PaymentAmount=PaymentAmount-" + otherSum.ToString() + ",RemainAmount=RemainAmount+" + otherSum.ToString() + " where sheetpointer_xid=" + topicId + " and Annual='" + System.DateTime.Now.ToString("yyyy") + "'";
                            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updatePTAmount);
                        }
                    }
                    if (caiZhengSum > decimal.Zero)
                    {
                        sql = string.Format("update RATE_BUDGETTOPIC set WBIsUsed = WBIsUsed - {0} where ID = {1}", caiZhengSum, topicId);
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {
                            sql = string.Format("update RATE_BUDGETTOPIC set WBIsUsed = WBIsUsed - {0} where ID = {1}", caiZhengSum, topicId);
                        }
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                        sql = string.Format("update RATE_BUDGETTOPIC set WBUsedRemain = TopicPlanW - WBIsUsed where id={0}", topicId);
                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    }
                }
                else
                {
                    throw new Exception("当前单据(ID: " + this.CurrentRecordID.ToString() + ")无法找到对应课题！");
                }
            }
            return true;
        }
        #endregion


        #region 批量下达写入配套资金预算
        /// <summary>
        /// 批量下达写入配套资金预算
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("配套资金批量下达预算写入", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool PTZJCreateBudget()
        {
            // Releases a matching-funds batch. Each Rate_BudgetTopicPTPLL line gets an arrival row
            // in Rate_BudgetTopicPTDZ and a new budget account under the topic's '其他支出' account.
            // Unlike the award release, it never adds to an existing account.
            string ERRMSG;
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return PTZJCreateBudgetTrue();
                }));
            }
            catch (Exception e)
            {
                ERRMSG = e.Message;
                LogHelper.TextLogger.WriteLog("PTZJCreateBudget", ERRMSG);
                throw new Exception(ERRMSG);
            }
            return true;
        }

        private bool PTZJCreateBudgetTrue()
        {
            // The header row supplies the bill code written into each arrival row.
            DataTable billdt = this.RunServerFunction.DBFunction.GetCardData("Rate_BudgetTopicPTPL", this.CurrentRecordID);

            string budgetcode = DateTime.Now.ToString("yyyy");

            string annual_Xid = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, " select a.id from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id and b.ParameterCode = 'R_Annual' and a.IsInvalid = 'N' and a.valuename='" + budgetcode + "'").Tables[0].Rows[0][0].ToString();

            DataTable dt6 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetType where CODE='xmkz'").Tables[0];
            if (dt6 == null || dt6.Rows.Count == 0) throw new Exception("未获取到预算类别“按课题控制”的字典信息！");
            decimal BD_BudgetTypeID = Convert.ToDecimal(dt6.Rows[0]["ID"]);

            decimal YSZJLY_Parameter_Xid = 0, YSZJLY_Line_Xid = 0;

            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter where PARAMETERCODE = 'YSZJLY'").Tables[0];
            if (dt == null || dt.Rows.Count == 0) throw new Exception("未获取到预算资金来源“YSZJLY”字典信息！");
            YSZJLY_Parameter_Xid = Convert.ToDecimal(dt.Rows[0]["ID"]);
            string value = "自筹资金";
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where SHEETPOINTER_XID=" + YSZJLY_Parameter_Xid.ToString() + " and VALUENAME='" + value + "'").Tables[0];
            if (dt1 == null || dt1.Rows.Count == 0) throw new Exception("未获取到预算资金来源“配套资金”的信息！");
            YSZJLY_Line_Xid = Convert.ToDecimal(dt1.Rows[0]["ID"]);
            DataTable detaildt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.*,b.TopicName,a.IssueAmount from Rate_BudgetTopicPTPLL a,Rate_BudgetTopic b where a.TopicCode_xID=b.id and a.sheetpointer_xid=" + this.CurrentRecordID.ToString()).Tables[0];

            string sql = " select currentnext from  ad_sequence  where name = 'RATE_BUDGETACCOUNT_BUDGETCODE' and prefix = '" + budgetcode + "-'";
            object result = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
            decimal currentnext = decimal.One;
            if (result == null)
            {
                string id = Guid.NewGuid().ToString().Replace("-", "");

                sql = " insert into AD_SEQUENCE (id,name,startno,incrementno,currentnext,prefix,description,vformat,suffix) values('{0}','{1}',{2},{3},{4},'{5}','','****','')";

                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(sql, id, "RATE_BUDGETACCOUNT_BUDGETCODE", 1, 1, currentnext + detaildt.Rows.Count, budgetcode + "-"));
            }
            else
            {
                currentnext = decimal.Parse(result.ToString());
                sql = " update ad_sequence set currentnext=currentnext+" + detaildt.Rows.Count.ToString() + " where name='RATE_BUDGETACCOUNT_BUDGETCODE' and prefix='" + budgetcode + "-'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            }

            DataTable FCostsItemCdt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItem where FCostsItemN='科研基金'").Tables[0];
            string FCostsItem_xid = FCostsItemCdt.Rows[0]["id"].ToString();
            string updSql = "";
            // Arrival row ids come from the RATE_BUDGETTOPICPTDZ sequence value read here.
            decimal adindex = decimal.Parse(this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select CURRENTNEXT from AD_SEQUENCE where name='RATE_BUDGETTOPICPTDZ'").ToString());
            for (int i = 0; i < detaildt.Rows.Count; i++)
            {
                DataRow detailDr = detaildt.Rows[i];
                DataTable FinaceMZDT = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where FCOSTSITEMLN='" + SqlText(detailDr["TopicName"]) + "' and sheetpointer_xid=" + FCostsItem_xid).Tables[0];
                if (FinaceMZDT.Rows.Count == 0)
                {
                    throw new Exception("项目名称：【" + detailDr["TopicName"].ToString() + "】 不存在");
                }
                string FCostsItemL_id = FinaceMZDT.Rows[0]["id"].ToString();
                // The '其他支出' account must already exist. PTZJCreateBudgetCheck creates it when
                // missing, so that check has to run first.
                DataTable FinaceAccountDt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where sheetpointer_xid=" + FCostsItemL_id + " and name='其他支出'").Tables[0];
                if (FinaceAccountDt.Rows.Count == 0)
                {
                    throw new Exception("项目名称：【" + detailDr["TopicName"].ToString() + "】下的资金用途：【其他支出】 不存在");
                }
                string FinaceAccount_id = FinaceAccountDt.Rows[0]["id"].ToString();
                string amount = detailDr["IssueAmount"].ToString();
                //配套资金到账
                adindex = adindex + (decimal)i;
                // adindex grows by the loop index on each pass, so ids are start, start+1,
                // start+3, start+6 and so on: a start of 50 gives 50, 51 and 53 for three lines,
                // and the sequence is then set to 53+3=56. Amount and topic id are spliced in as
                // raw text, and all inserts run together after the loop.
                updSql = updSql + "insert into Rate_BudgetTopicPTDZ (id,Amount,Annual,BillCode,PaymentAmount,RemainAmount,sheetpointer_xid)values(" + (adindex) + "," + amount + ",'" + budgetcode + "','" + SqlText(billdt.Rows[0]["billcode"]) + "',0," + amount + "," + detailDr["TopicCode_xID"].ToString() + ");";

                // Every line gets a code here, so currentnext plus i gives contiguous codes.
                decimal sqenceindex = currentnext + (decimal)i;
                string CreateBudgetCode = budgetcode + "-" + sqenceindex.ToString("0000");

                RATE_BUDGETACCOUNT budgeta = new RATE_BUDGETACCOUNT();
                budgeta.Annual_xID = decimal.Parse(annual_Xid);
                budgeta.BudgetCode = CreateBudgetCode;
                budgeta.CreateDate = DateTime.Now;
                budgeta.ComCode_xID = 100000000;
                budgeta.Creator_xID = 0;
                budgeta.IsResolve = "N";
                budgeta.BudgeType_xID = BD_BudgetTypeID;
                budgeta.EconomicsAccount_xID = Nullables.NullableDecimal.Default;
                budgeta.FunctionAccount_xID = Nullables.NullableDecimal.Default;
                budgeta.FCostsItem_xID = decimal.Parse(FCostsItem_xid);
                budgeta.FCostsItemL_xID = decimal.Parse(FCostsItemL_id);
                budgeta.FinanceAccount_xID = decimal.Parse(FinaceAccount_id);
                budgeta.BudgetSource_xID = YSZJLY_Line_Xid;
                budgeta.IsCZZJ = "N";
                budgeta.FundsType_xID = Nullables.NullableDecimal.Default;
                budgeta.FundsTypeL_xID = Nullables.NullableDecimal.Default;
                budgeta.IndexCode = "";
                budgeta.IndexName = "";
                budgeta.InitialAmount = decimal.Zero;
                budgeta.InitialAmountRemain = decimal.Zero;
                budgeta.IsCenter = "N";
                budgeta.IsProvince = "N";
                budgeta.BudgetAmount = decimal.Parse(amount);
                budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(decimal.Parse(amount));


                budgeta.AjustAmount = decimal.Zero;

                budgeta.AllocateAmount = decimal.Parse(amount);

                budgeta.ForwardAmount = decimal.Zero;

                budgeta.ForwardAmountRemain = decimal.Zero;
                budgeta.BudgetRemain = decimal.Parse(amount);

                budgeta.FrozenAmount = decimal.Zero;
                budgeta.FrozenRemain = decimal.Parse(amount);
                budgeta.IsUsedAmount = decimal.Zero;
                budgeta.IsUsedRemain = decimal.Parse(amount);

                budgeta.ToNextAmount = decimal.Zero;
                budgeta.IsForward = "N";

                budgeta.IsTopicMating = "Y";

                // A non-positive amount skips the budget account, but its arrival row was already
                // queued above.
                if (budgeta.BudgetAmount.HasValue && budgeta.BudgetAmount.Value > decimal.Zero)
                {
                    this.RunServerFunction.DBFunction.Insert(budgeta);
                }

            }


            //更新AD序列
            updSql = updSql + "update AD_SEQUENCE set CURRENTNEXT=" + ((adindex + (decimal)detaildt.Rows.Count)) + "  where name='RATE_BUDGETTOPICPTDZ';";

            // The queued arrival inserts and the sequence update run as one command after all
            // budget accounts are inserted.
            this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updSql);
            return true;
        }
        #endregion


        #region 历史课题生成预算
        /// <summary>
        /// 历史课题生成预算
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("历史课题生成预算", "课题管理", PlugInFunctionType.System, new string[] { })]
        public bool HistoryTopicToBudget()
        {
            // A system-type batch function. It does not use the current record and creates budget
            // accounts for imported historical topics.
            string ERRMSG;
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return HistoryTopicToBudgetTrue();
                }));
            }
            catch (Exception e)
            {
                ERRMSG = e.Message;
                LogHelper.TextLogger.WriteLog("HistoryTopicToBudget", ERRMSG);
                throw new Exception(ERRMSG);
            }
            return true;

        }

        /// <summary>
        /// Handles each Rate_BudgetTopicFJ row of topics flagged ISLSDR 'Y' and IsDeal 'N' whose
        /// '课题新增维护' approval has reached an End node. Each topic is then marked IsDeal 'Y' so later
        /// runs skip it.
        /// </summary>
        private bool HistoryTopicToBudgetTrue()
        {
            //预算类别
            string value;
            decimal YSZJLYParameter_xID, YSZJLYParameterLine_xID;
            DataTable dt6 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetType where CODE='xmkz'").Tables[0];
            if (dt6 == null || dt6.Rows.Count == 0) throw new Exception("未获取到预算类别“按课题控制”的字典信息！");
            decimal BD_BudgetTypeID = Convert.ToDecimal(dt6.Rows[0]["ID"]);

            DataTable dt2 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter where PARAMETERCODE = 'YSZJLY'").Tables[0];
            if (dt2 == null || dt2.Rows.Count == 0) throw new Exception("未获取到预算资金来源“YSZJLY”字典信息！");
            YSZJLYParameter_xID = Convert.ToDecimal(dt2.Rows[0]["ID"]);
            // The funds source is fixed to value code '011' for every historical account.
            value = "011";
            DataTable dt3 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_Parameter_Line where SHEETPOINTER_XID=" + YSZJLYParameter_xID.ToString() + " and VALUECODE='" + value + "'").Tables[0];
            if (dt3 == null || dt3.Rows.Count == 0) throw new Exception("未获取到预算资金来源“外拨资金”的信息！");
            YSZJLYParameterLine_xID = Convert.ToDecimal(dt3.Rows[0]["ID"]);
            string year = DateTime.Now.ToString("yyyy");
            // A topic with several FJ rows appears once per row. Each row is one budget entry, and
            // the topic is marked done after each.
            DataTable historyTopicData = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.*,b.billcode,b.id tid from Rate_BudgetTopicFJ a left join Rate_BudgetTopic b on a.SHEETPOINTER_XID = b.id left join ad_checkdoc c on b.id = c.DOCUMENTID left join ad_node d on c.NEXTNODE_XID = d.id where b.id is not null and b.ISLSDR = 'Y' and b.IsDeal = 'N' and c.DOCTYPE = '课题新增维护' and d.NODETYPE = 'End'").Tables[0];

            #region 处理生成预算的编码
            // One code is reserved per FJ row for the current year before any account is written.
            string sql = " select currentnext from  ad_sequence  where name = 'RATE_BUDGETACCOUNT_BUDGETCODE' and prefix = '" + year + "-'";
            object result = this.RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql);
            decimal currentnext = decimal.One;
            if (result == null)
            {
                string id = Guid.NewGuid().ToString().Replace("-", "");

                sql = " insert into AD_SEQUENCE (id,name,startno,incrementno,currentnext,prefix,description,vformat,suffix) values('{0}','{1}',{2},{3},{4},'{5}','','****','')";

                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(sql, id, "RATE_BUDGETACCOUNT_BUDGETCODE", 1, 1, currentnext + historyTopicData.Rows.Count, year + "-"));
            }
            else
            {
                currentnext = decimal.Parse(result.ToString());
                sql = " update ad_sequence set currentnext=currentnext+" + historyTopicData.Rows.Count.ToString() + " where name='RATE_BUDGETACCOUNT_BUDGETCODE' and prefix='" + year + "-'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            }
            #endregion

            for (int i = 0; i < historyTopicData.Rows.Count; i++)
            {
                #region 获取当前记录预算项目名称
                DataRow topicDR = historyTopicData.Rows[i];
                // The cost-item line is found by code alone, across all cost items, and its parent
                // id gives the cost item. Rows[0] of each lookup is read without a count check.
                DataTable BudgetAccountCdt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where FCOSTSITEMLC='" + SqlText(topicDR["billcode"]) + "'").Tables[0];
                string fcostsitem_id = BudgetAccountCdt.Rows[0]["sheetpointer_xid"].ToString();
                string budgetAccountId = BudgetAccountCdt.Rows[0]["id"].ToString();
                // The finance account is matched by name to the FJ row's expense item name under
                // that line.
                DataTable FinaceAccountCdt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceAccount where sheetpointer_xid=" + budgetAccountId + " and name=(select xmname from Rate_BudgetTopicXM where id=" + topicDR["xmcode_xid"].ToString() + ")").Tables[0];
                string finaceAccountId = FinaceAccountCdt.Rows[0]["id"].ToString();
                #endregion

                #region 获取当前记录的预算年度和金额
                string amount = topicDR["amount"].ToString();
                // The year line is looked up inside the loop for the current year, so it is the
                // same for every row.
                string bgtYear = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, " select a.id from D_Parameter_Line a,D_Parameter b where a.sheetpointer_xid=b.id and b.ParameterCode = 'R_Annual' and a.IsInvalid = 'N' and a.valuename='" + year + "'").Tables[0].Rows[0][0].ToString();
                #endregion

                #region ~~处理非课题管理费的预算信息

                // The match key includes the year but not the funds source.
                string sql1 = "select id from rate_budgetaccount where 1=1 ";
                //条件1:
                sql1 = sql1 + " and Annual_xID=" + bgtYear;
                //条件2:
                sql1 = sql1 + " and FCostsItem_xID=" + fcostsitem_id;
                //条件3:
                sql1 = sql1 + " and FCostsItemL_xID=" + budgetAccountId;
                //条件4:
                sql1 = sql1 + " and FinanceAccount_xID=" + finaceAccountId;
                //条件5:
                sql1 += " and IsCZZJ='N'";
                DataTable dt11 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
                if (dt11 != null && dt11.Rows.Count > 0)
                {
                    if (dt11.Rows.Count > 1)
                    {
                        throw new Exception("查询到多条与此课题当前分解信息有关的预算信息的信息！");
                    }
                    decimal realId = Convert.ToDecimal(dt11.Rows[0]["ID"]);
                    RATE_BUDGETACCOUNT budgeta = (RATE_BUDGETACCOUNT)this.RunServerFunction.DBFunction.Select("Rate_BudgetAccount", realId);
                    budgeta.BudgetAmount += decimal.Parse(amount);
                    budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(budgeta.BudgetAmount.Value);
                    budgeta.BudgetRemain += decimal.Parse(amount);

                    budgeta.FrozenRemain += decimal.Parse(amount);
                    budgeta.IsUsedRemain += decimal.Parse(amount);
                    budgeta.AllocateAmount += decimal.Parse(amount);

                    this.RunServerFunction.DBFunction.Update(budgeta);
                }
                else
                {
                    // The responsible org is resolved only when a new account is needed, through
                    // the same classification chain as the release workers.
                    DataTable dt12 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from D_FinanceCostsItemL where FCostsItemLC='" + SqlText(topicDR["billcode"]) + "'").Tables[0];
                    string UpOrgName_xID_Ids = dt12.Rows[0]["id"].ToString();

                    DataTable dt8 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicClassify_xID from D_FinanceCostsItemL where  id=" + UpOrgName_xID_Ids).Tables[0];
                    string TopicClassify_xID = dt8.Rows[0]["TopicClassify_xID"].ToString();
                    DataTable dt9 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select OrgCode_xID from GKOrg_Topic where  TopicClassfiy_xID=" + TopicClassify_xID + " and IsZF='N'").Tables[0];
                    if (dt9.Rows.Count == 0)
                    {
                        throw new Exception("课题分类归口未维护!");
                    }
                    string UpOrgName_xID = dt9.Rows[0]["OrgCode_xID"].ToString();
                    decimal sqenceindex = currentnext + (decimal)i;
                    string budgetDocCode = year + "-" + sqenceindex.ToString("0000");

                    RATE_BUDGETACCOUNT budgeta = new RATE_BUDGETACCOUNT();
                    budgeta.Annual_xID = decimal.Parse(bgtYear);
                    budgeta.BudgetCode = budgetDocCode;
                    budgeta.CreateDate = DateTime.Now;
                    budgeta.ComCode_xID = 100000000;
                    budgeta.Creator_xID = 0;

                    budgeta.UpOrgName_xID = decimal.Parse(UpOrgName_xID);
                    budgeta.IsResolve = "N";

                    budgeta.BudgeType_xID = BD_BudgetTypeID;

                    budgeta.EconomicsAccount_xID = Nullables.NullableDecimal.Default;
                    budgeta.FunctionAccount_xID = Nullables.NullableDecimal.Default;
                    budgeta.FCostsItem_xID = decimal.Parse(fcostsitem_id);
                    budgeta.FCostsItemL_xID = decimal.Parse(budgetAccountId);
                    budgeta.FinanceAccount_xID = decimal.Parse(finaceAccountId);
                    budgeta.BudgetSource_xID = YSZJLYParameterLine_xID;
                    budgeta.IsCZZJ = "N";
                    budgeta.FundsType_xID = Nullables.NullableDecimal.Default;
                    budgeta.FundsTypeL_xID = Nullables.NullableDecimal.Default;

                    budgeta.IndexCode = "";
                    budgeta.IndexName = "";

                    budgeta.InitialAmount = decimal.Zero;
                    budgeta.InitialAmountRemain = decimal.Zero;
                    budgeta.IsCenter = "N";
                    budgeta.IsProvince = "N";

                    budgeta.BudgetAmount = decimal.Parse(amount);
                    budgeta.CapBudgetAmount = CNYProcess.ToCNYUpper(decimal.Parse(amount));


                    budgeta.AjustAmount = decimal.Zero;

                    budgeta.AllocateAmount = decimal.Parse(amount);

                    budgeta.ForwardAmount = decimal.Zero;

                    budgeta.ForwardAmountRemain = decimal.Zero;
                    budgeta.BudgetRemain = decimal.Parse(amount);

                    budgeta.FrozenAmount = decimal.Zero;
                    budgeta.FrozenRemain = decimal.Parse(amount);
                    budgeta.IsUsedAmount = decimal.Zero;
                    budgeta.IsUsedRemain = decimal.Parse(amount);

                    budgeta.ToNextAmount = decimal.Zero;
                    budgeta.IsForward = "N";
                    if (budgeta.BudgetAmount.HasValue && budgeta.BudgetAmount.Value > decimal.Zero)
                    {
                        this.RunServerFunction.DBFunction.Insert(budgeta);
                    }
                }
                #endregion
                // IsDeal is set even when the amount was not positive and nothing was inserted, so
                // such rows are not tried again.
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetTopic set IsDeal='Y' where id=" + topicDR["tid"].ToString());
            }
            return true;
        }
        #endregion

        #region 课题负责人授权
        /// <summary>
        /// 课题负责人授权
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("课题负责人授权执行", "课题管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool BudgetTopicAuthorize()
        {
            // ERRMSG holds only the caught message, which is logged under 'BudgetTopicAuthorize'
            // and rethrown.
            string ERRMSG;
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return BudgetTopicAuthorizeTrue();
                }));
            }
            catch (Exception e)
            {
                ERRMSG = e.Message;
                LogHelper.TextLogger.WriteLog("BudgetTopicAuthorize", ERRMSG);
                throw new Exception(ERRMSG);
            }
            return true;

        }

        /// <summary>
        /// Applies a Rate_BudgetTopicAuthorize document to the project-user rows made at topic
        /// creation. The type's ValueName '取消授权' deletes the listed users flagged isqx 'Y'. Any
        /// other type adds each listed user as a non-leader.
        /// </summary>
        private bool BudgetTopicAuthorizeTrue()
        {
            string sql = "select a.ID,a.TopicCode_xID,b.ValueName from Rate_BudgetTopicAuthorize a,D_Parameter_Line b where a.SQType_xid=b.id  and a.id=" + this.CurrentRecordID.ToString();
            DataTable dt = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            // Rows[0] is read without a count check, so a document with no type line throws an
            // index error.
            string SQLX = dt.Rows[0]["ValueName"].ToString();
            string AutoID = dt.Rows[0]["ID"].ToString();
            string TopicID = dt.Rows[0]["TopicCode_xID"].ToString();
            // TopicCode_xID is used as FCOSTSITEMLN_XID, and the first D_BudgetProjUser row found
            // is taken as the header.
            DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select ID from D_BudgetProjUser where FCOSTSITEMLN_XID=" + TopicID).Tables[0];
            string NewAutoID = dt1.Rows[0]["ID"].ToString();
            if (SQLX == "取消授权")
            {
                // The delete is limited to this header's rows, so the same user under another
                // topic is untouched. A listed leader row is removed too.
                string sql2 = "delete D_BudgetProjUserl where sheetpointer_xid=" + NewAutoID + " and USERNAME_XID in (select usercode_xid  from Rate_BudgetTopicAuthorizeQ where sheetpointer_xid=" + AutoID + " and isqx='Y' )";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql2);
            }
            else
            {
                DataTable dt2 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select UserCode_xID from Rate_BudgetTopicAuthorizeL where sheetpointer_xid=" + AutoID).Tables[0];
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    D_BUDGETPROJUSERL line = new D_BUDGETPROJUSERL();
                    line.SheetPointer_xID = decimal.Parse(NewAutoID);
                    line.IsLeader = "N";
                    // Adding does not check for an existing row, so authorizing the same user
                    // twice gives two rows.
                    line.UserName_xID = decimal.Parse(dt2.Rows[i]["UserCode_xID"].ToString());
                    this.RunServerFunction.DBFunction.Insert(line);
                }
            }


            return true;
        }
        #endregion

        #region 预算到账通知
        /// <summary>
        /// 预算到账通知
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("预算到账通知", "预算管理", PlugInFunctionType.BusinessServer, new string[] { })]
        public bool YSZJDDToPeoMsg()
        {
            // The notice inserts run inside one ExecTx call, and only the original message is
            // logged and rethrown.
            try
            {
                this.RunServerFunction.DBFunction.ExecTx(new PanTransactionDelegate((object[] p) =>
                {
                    return YSZJDDToPeoMsgTrue();
                }));
            }
            catch (Exception e)
            {
                string errStr = e.Message;
                LogHelper.TextLogger.WriteLog("YSZJDDToPeoMsg", errStr);
                throw new Exception(errStr);
            }
            return true;
        }

        /// <summary>
        /// Notifies every user listed in Rate_TopicSplitUser that the current Rate_BudgetSplit
        /// document has been split.
        /// </summary>
        private bool YSZJDDToPeoMsgTrue()
        {
            DateTime now = System.DateTime.Now;
            String sql = "select * from Rate_BudgetSplit where id=" + this.CurrentRecordID.ToString();

            DataTable dtl = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            string BillCode = dtl.Rows[0]["billcode"].ToString();
            // TransferDate is formatted in Chinese year-month-day form. Convert.ToDateTime throws
            // on DBNull, so the date must be set.
            string TransferDate = Convert.ToDateTime(dtl.Rows[0]["TransferDate"]).ToString("yyyy年MM月dd日");
            string Amount = dtl.Rows[0]["Amount"].ToString();
            //拆分角色人员集合
            DataTable dtl1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_TopicSplitUser").Tables[0];
            // Every Rate_TopicSplitUser row gets its own notice and publish row. An empty table
            // sends nothing.
            for (int i = 0; i < dtl1.Rows.Count; i++)
            {
                String NoticeUserCode = dtl1.Rows[i]["NoticeUserCode_xID"].ToString();
                AD_NOTICE AD = new AD_NOTICE();
                AD.BeginDate = Convert.ToDateTime(now.ToString("yyyy-MM-dd 00:00:00.000"));
                AD.CreateBySystem = "N";
                AD.EndDate = now;
                AD.Notice = "到账单：" + BillCode + "（到账时间：" + TransferDate + "，到账金额：" + Amount + "），已于" + System.DateTime.Now.ToString("yyyy年MM月dd日") + "拆分完成，请确认！";
                AD.NoticeType = "系统通知";
                AD.OperationDate = now;
                AD.OperatorCode_xID = 0;
                AD.OperatorDepartment_xID = 100000000;
                AD.PublishMan_xID = decimal.Zero;
                AD.PublishTime = now;
                AD.Sign = "Y";
                AD.Theme = "预算资金到账拆分提醒";
                // Unlike the charger notice, this one also records BillCode and DocType.
                AD.BillCode = BillCode;
                AD.DocType = "预算资金到账及拆分";
                AD_NOTICE ad_notice = (AD_NOTICE)this.RunServerFunction.DBFunction.Insert(AD);
                AD_NOTICEPUBLISH NOTICEPUBLISH = new AD_NOTICEPUBLISH();
                NOTICEPUBLISH.ConfirmSign = "N";
                NOTICEPUBLISH.To_UserCode_xID = decimal.Parse(NoticeUserCode);
                NOTICEPUBLISH.ToAllUser = "N";
                NOTICEPUBLISH.SheetPointer_xID = ad_notice.ID;

                this.RunServerFunction.DBFunction.Insert(NOTICEPUBLISH);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// SQL 文本值转义
        /// </summary>
        static string SqlText(object value)
        {
            // Returns "" for null and otherwise doubles each single quote, turning a'b into a''b,
            // so the value can sit inside a '...' SQL literal. DBNull also gives "" through
            // ToString.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

    }

   
}
