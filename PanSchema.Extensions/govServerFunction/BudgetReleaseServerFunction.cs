/*
 * Server-side plugin methods for a budget and reimbursement system: batch jobs that post notices
 * about documents still waiting at an invoice-return node, work-meal orders and contracts nearing
 * their end date, and per-document handlers that validate budget changes, raise topic usage
 * totals, copy declared projects into RATE_BUDGETDECLARELIST and create government procurement
 * records. Every public entry point hands a private worker to RunServerFunction.DBFunction.ExecTx
 * as a delegate; on any exception it logs a message through LogHelper.TextLogger and rethrows a
 * new Exception built from that message. Per-document workers read the target through the
 * inherited CurrentRecordID (and CardName), while the batch jobs query for all matching rows.
 * Notices are always written as one AD_NOTICE row first, then one AD_NOTICEPUBLISH row per
 * recipient pointing at the notice's ID through SheetPointer_xID.
 */
using System;
using System.Data;
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using PanSchemaSimpleExpression;
using AlveLix.DBOperation;
using System.Collections.Specialized;
using System.Linq;
using VelnoNor;
using VelnoNor.Core;
using PanSchema.DomainObject;
using PanServerExternalFunction;

namespace govServerFunction
{
    /// <summary>
    /// The class declares no fields; every method works from inherited members such as
    /// CurrentRecordID, CurrentUserID and CardName and from the static RunServerFunction services,
    /// so nothing is carried between calls.
    /// </summary>
    [PanPluginClassAttr]
    public class BudgetReleaseServerFunction : SyviVo
    {
        /// <summary>
        /// 需预付款交回发票预警
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("需预付款交回发票预警", "", PlugInFunctionType.Transaction)]
        public bool YJKTimeOut()
        {
            // message is declared before the try so the catch can build, log and rethrow it; the
            // same layout repeats in every public method below.
            string message;
            try
            {
                // The anonymous delegate ignores its object[] parameter; any exception thrown by
                // the worker, including from the insert calls, surfaces in the catch below.
                RunServerFunction.DBFunction.ExecTx(delegate(object[] Params)
                {
                    return YJKTimeOutTrue();
                });
            }
            catch (Exception ex)
            {
                message = ex.Message;
                LogHelper.TextLogger.WriteLog("YJKTimeOut", message);
                // The new Exception keeps only the message text; the original exception type and
                // stack trace are not attached as an inner exception, so callers see a plain
                // Exception.
                throw new Exception(message);
            }
            // ExecTx's own return value is not inspected; success here means only that no
            // exception escaped from the worker.
            return true;
        }

        /// <summary>
        /// Walks every AD_MenuTree entry flagged ISYFK 'Y', treats its DOCTYPE as a document type,
        /// resolves the table of that type's main card, and finds documents in that table whose
        /// next workflow node is named 交回并上传发票 (return and upload invoices) and whose YFK flag is
        /// 'Y'. Each match gets one notice addressed to the user who created its approval record.
        /// The query has no date condition, so each run notices every document currently waiting at
        /// that node.
        /// </summary>
        private bool YJKTimeOutTrue()
        {
            DateTime dt = DateTime.Now;
            // An empty result leaves both loops idle and the method returns true with nothing
            // written.
            DataTable dt_Type = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from AD_MenuTree where ISYFK='Y'").Tables[0];
            for (int i = 0; i < dt_Type.Rows.Count; i++)
            {
                string DocType = dt_Type.Rows[i]["DOCTYPE"].ToString();
                SelvaNo.Base.PanReceiptType NowReceiptType = RunServerFunction.CardFunction.GetReceiptTypeByDocType(DocType);
                // The main card's name serves both as the table in the FROM clause and as the
                // value matched against ad_checkdoc.doctablename, which ties each document to its
                // own approval rows.
                string _strCardName = NowReceiptType.Sheet.GetMainPartSheet().Card.Name;
                // The left joins to b and c act as inner joins because the WHERE clause tests
                // b.doctablename and c.nodename, which are NULL on unmatched rows; documents with
                // no approval record drop out.
                string sql = "select b.DocCreateTime,b.CreateByUserName_xID UserID,a.BillCode from " + _strCardName + " a left join ad_checkdoc b on a.id = b.DOCUMENTID left join ad_node c on b.NEXTNODE_XID = c.id where b.doctablename = '" + _strCardName + "' and c.nodename = '交回并上传发票' and a.YFK='Y' ";
                DataTable dt_Data = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                for (int j = 0; j < dt_Data.Rows.Count; j++)
                {
                    DateTime endDate = Convert.ToDateTime(dt_Data.Rows[j]["DocCreateTime"].ToString());
                        AD_NOTICE NoticeInfo = new AD_NOTICE();
                        // BeginDate is today at midnight, made by formatting the run time with a
                        // fixed 00:00:00.000 and parsing it back: a run at 14:35 gives 00:00 of
                        // the same day. EndDate, OperationDate and PublishTime keep the exact run
                        // time.
                        NoticeInfo.BeginDate = Convert.ToDateTime(dt.ToString("yyyy-MM-dd 00:00:00.000"));
                        NoticeInfo.CreateBySystem = "N";
                        NoticeInfo.EndDate = dt;
                        // The text embeds the document type and bill code in full-width brackets,
                        // e.g. type X and bill 0012 give 【X-0012】.
                        NoticeInfo.Notice = "您的预借款办理的业务【" + DocType + "-" + dt_Data.Rows[j]["BillCode"].ToString() + "】已超过票据欠单交回期限，请尽快将发票上传至系统，并将原件交至财务处，以免影响其他报销业务。";
                        NoticeInfo.NoticeType = "系统通知";
                        NoticeInfo.OperationDate = dt;
                        NoticeInfo.OperatorCode_xID = 0;
                        NoticeInfo.OperatorDepartment_xID = 100000000;
                        NoticeInfo.PublishMan_xID = 0;
                        NoticeInfo.PublishTime = dt;
                        NoticeInfo.Sign = "Y";
                        NoticeInfo.Theme = "预借款发票未交回预警";
                        NoticeInfo.DocType = DocType;
                        NoticeInfo.BillCode = dt_Data.Rows[j]["BillCode"].ToString();
                        // Insert returns the stored object, and its ID is what the publish row
                        // below points to, which is why the notice must be inserted before the
                        // publish row is built.
                        AD_NOTICE Single = (AD_NOTICE)RunServerFunction.DBFunction.Insert(NoticeInfo);
                        AD_NOTICEPUBLISH publishInfo = new AD_NOTICEPUBLISH();
                        publishInfo.ConfirmSign = "N";
                        // The recipient is the approval record's CreateByUserName_xID; a NULL
                        // there reads as an empty string, decimal.Parse throws FormatException,
                        // and the whole run ends in the catch of YJKTimeOut.
                        publishInfo.To_UserCode_xID = decimal.Parse(dt_Data.Rows[j]["UserID"].ToString());
                        publishInfo.ToAllUser = "N";
                        publishInfo.SheetPointer_xID = Single.ID;
                        RunServerFunction.DBFunction.Insert(publishInfo);    

                }
            }
            return true;
        }
        /// <summary>
        /// 非科研收款入账定时任务
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("非科研收款入账定时任务", "", PlugInFunctionType.Transaction)]
        public bool FKYSRSendMsg()
        {
            string message;
            try
            {
                RunServerFunction.DBFunction.ExecTx(delegate(object[] Params)
                {
                    return FKYSRSendMsgTrue();
                });
            }
            catch (Exception ex)
            {
                message = ex.Message;
                LogHelper.TextLogger.WriteLog("YJKTimeOut", message);
                throw new Exception(message);
            }
            return true;
        }

        /// <summary>
        /// Same notice pattern as YJKTimeOutTrue, but for the single table After_Payee, whose flag
        /// column is IsYFK; the text names the bill as 非科研收款入账报销 (non-research receipt
        /// reimbursement), and no DocType or BillCode is set on the notice itself.
        /// </summary>
        private bool FKYSRSendMsgTrue()
        {
            DateTime dt = DateTime.Now;
            // Only the node name and the flag filter rows; there is no time condition, so repeated
            // runs notice the same documents again while they remain at that node.
            string sql = "select b.DocCreateTime,b.CreateByUserName_xID UserID,a.BillCode from After_Payee a left join ad_checkdoc b on a.id = b.DOCUMENTID left join ad_node c on b.NEXTNODE_XID = c.id where b.doctablename = 'After_Payee' and c.nodename = '交回并上传发票' and a.IsYFK='Y' ";
            DataTable dt_Data = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            for (int j = 0; j < dt_Data.Rows.Count; j++)
            {
                    AD_NOTICE NoticeInfo = new AD_NOTICE();
                    NoticeInfo.BeginDate = Convert.ToDateTime(dt.ToString("yyyy-MM-dd 00:00:00.000"));
                    NoticeInfo.CreateBySystem = "N";
                    NoticeInfo.EndDate = dt;
                    NoticeInfo.Notice = "您的【" + "非科研收款入账报销-" + dt_Data.Rows[j]["BillCode"].ToString() + "】已超过票据欠单交回期限，请尽快将发票上传至系统，并将原件交至财务处，以免影响其他报销业务。";
                    NoticeInfo.NoticeType = "系统通知";
                    NoticeInfo.OperationDate = dt;
                    NoticeInfo.OperatorCode_xID = 0;
                    NoticeInfo.OperatorDepartment_xID = 100000000;
                    NoticeInfo.PublishMan_xID = 0;
                    NoticeInfo.PublishTime = dt;
                    NoticeInfo.Sign = "Y";
                    NoticeInfo.Theme = "预借款发票未交回预警";
                    AD_NOTICE Single = (AD_NOTICE)RunServerFunction.DBFunction.Insert(NoticeInfo);
                    AD_NOTICEPUBLISH publishInfo = new AD_NOTICEPUBLISH();
                    publishInfo.ConfirmSign = "N";
                    // A NULL creator id reads as an empty string here, decimal.Parse throws, and
                    // the run ends in the catch of FKYSRSendMsg.
                    publishInfo.To_UserCode_xID = decimal.Parse(dt_Data.Rows[j]["UserID"].ToString());
                    publishInfo.ToAllUser = "N";
                    publishInfo.SheetPointer_xID = Single.ID;
                    RunServerFunction.DBFunction.Insert(publishInfo);    


            }
            return true;
        }
        /// <summary>
        /// 工作用餐申请 发送订餐消息
        /// </summary>
        /// <returns></returns>
        #region
        public bool WorkMealSendMsg()
        {
            // Unlike the invoice jobs this method carries no PanPlugInFunctionAttr; its failure
            // message is prefixed with 工作用餐申请-发送订餐消息 (work meal application, send order message)
            // before logging and rethrowing.
            string message;
            try
            {
                RunServerFunction.DBFunction.ExecTx(delegate(object[] Params)
                {
                    return WorkMealSendMsgTrue();
                });
            }
            catch (Exception ex)
            {
                message = " 工作用餐申请-发送订餐消息：" + ex.Message;
                LogHelper.TextLogger.WriteLog("WorkMealSendMsg", message);
                throw new Exception(message);
            }
            return true;
        }
        /// <summary>
        /// Builds one notice for the work-meal application identified by CurrentRecordID and
        /// addresses it to every user whose code appears in the ReceiveMsgUserCode app setting.
        /// When the setting is missing or empty nothing is written and the method still returns
        /// true.
        /// </summary>
        private bool WorkMealSendMsgTrue()
        {
            // Select loads the header by id; CreateCode_xID and OrgCode_xID are read with .Value
            // further down, which throws InvalidOperationException if either is null.
            BEFORE_WORKMEAL workmeal = (BEFORE_WORKMEAL)RunServerFunction.DBFunction.Select("Before_WorkMeal", CurrentRecordID);
            string billcode = workmeal.BillCode;
            string Theme = workmeal.ApplyReason;
            // ReceiveMsgUserCode is a comma-separated list of user codes read from the application
            // configuration, e.g. "u01,u02".
            string user = System.Configuration.ConfigurationManager.AppSettings["ReceiveMsgUserCode"];
            if (!string.IsNullOrEmpty(user))
            {
                D_USER DOperator = (D_USER)RunServerFunction.DBFunction.Select("D_User", workmeal.CreateCode_xID.Value);
                D_ORGANIZATION organization = (D_ORGANIZATION)RunServerFunction.DBFunction.Select("D_Organization", workmeal.OrgCode_xID.Value);
                string DocCreateperson = DOperator.Name;
                string OrgName = organization.Name;
                string mealInfo = string.Empty;
                // Each detail row appends "date,count;" to mealInfo, so two lines with 5 and 3
                // diners give "<date1>,5;<date2>,3;"; the date part is whatever ToString yields
                // for the stored value.
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Before_WorkMealL where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    string mealDate = dr["MealDate"].ToString();
                    string dinerNum = dr["DinerNum"].ToString();
                    mealInfo = mealInfo + mealDate + "," + dinerNum + ";";
                }
                // Unlike the invoice jobs, this composed summary goes into Theme, while Notice
                // holds the application's ApplyReason.
                string noticeTheme = "【工作用餐申请-" + billcode + "】,申请人:" + DocCreateperson + " 申请部门:" + OrgName + " 用餐时间及人数:" + mealInfo + "  用餐金额:" + workmeal.ApplyAmount.ToString() + " 请尽快处理！";
                DateTime now = DateTime.Now;
                AD_NOTICE noticeInfo = new AD_NOTICE();
                noticeInfo.BeginDate = Convert.ToDateTime(now.ToString("yyyy-MM-dd 00:00:00.000"));
                noticeInfo.CreateBySystem = "N";
                noticeInfo.EndDate = now;
                noticeInfo.Notice = Theme;
                noticeInfo.NoticeType = "系统通知";
                noticeInfo.OperationDate = now;
                noticeInfo.OperatorCode_xID = 0;
                noticeInfo.OperatorDepartment_xID = 100000000;
                noticeInfo.PublishMan_xID = 0;
                noticeInfo.PublishTime = now;
                noticeInfo.Sign = "Y";
                noticeInfo.Theme = noticeTheme;
                AD_NOTICE single = (AD_NOTICE)RunServerFunction.DBFunction.Insert(noticeInfo);
                // Each code is quoted for the IN list: "u01,u02" becomes 'u01','u02'. Spaces
                // around commas are kept, so "u01, u02" yields ' u02', which matches no code.
                string[] users = user.Split(new char[] { ',' });
                string users_after = "'" + string.Join("','", users) + "'";
                // Codes with no d_user row are dropped silently, and a code listed twice still
                // yields its user once because IN matches each row a single time.
                DataTable dud = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from d_user where code in(" + users_after + ")").Tables[0];
                for (int m = 0; m < dud.Rows.Count; m++)
                {
                    AD_NOTICEPUBLISH publishInfo = new AD_NOTICEPUBLISH();
                    publishInfo.ConfirmSign = "N";
                    publishInfo.To_UserCode_xID = decimal.Parse(dud.Rows[m]["id"].ToString());
                    publishInfo.ToAllUser = "N";
                    publishInfo.SheetPointer_xID = single.ID;
                    RunServerFunction.DBFunction.Insert(publishInfo);
                }
            }
            return true;
        }
        #endregion
        /// <summary>
        /// 更新课题的外拨已报销金额
        /// </summary>
        /// <returns></returns>
        public bool updateBudgetTopicWBIsUsed()
        {
            try
            {
                // The worker reads CurrentRecordID, so this must be called with a
                // Rate_BudgetTopicWBDZ record as the current record.
                RunServerFunction.DBFunction.ExecTx(delegate (object[] s) { return Delegate_updateBudgetTopicWBIsUsed(); }); 
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("updateBudgetTopicWBIsUsed", "更新BudgetTopicWB.WBIsUsed异常：" + ex.Message);
                throw new Exception("更新课题的外拨已报销金额异常：" + ex.Message);

            }
            return true;
        }
        /// <summary>
        /// Adds the transfer amount of the split line linked to the current Rate_BudgetTopicWBDZ
        /// record to the topic's WBIsUsed total, then recomputes WBUsedRemain as TopicPlanW minus
        /// the new total.
        /// </summary>
        private bool Delegate_updateBudgetTopicWBIsUsed()
        {
            // The joins go from the record to its split account and on to the split line holding
            // TRANSFERAMOUNT and TOPICCODE_XID; being left joins, a record with no split yields
            // one row of NULLs rather than none.
            string sql = @"select splitL.TRANSFERAMOUNT,splitL.TOPICCODE_XID
                            from Rate_BudgetTopicWBDZ wbdz
                            left join Rate_BudgetSplitAccount splitAcc on splitAcc.ID= wbdz.SPLITCODE_XID
                            left join Rate_BudgetSplitL splitL on splitL.ID=splitAcc.SPLITID_XID
                            where wbdz.ID="+ this.CurrentRecordID.ToString();
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            // Only the first row is used when the joins return several.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new Exception("未查询到课题到账及分解中的相关数据，单据ID: " + CurrentRecordID.ToString()+ "！");
            }
            else
            {
                // Convert.ToDecimal throws on a DBNull TRANSFERAMOUNT, so a record with no linked
                // split line fails here and is reported through the catch in the public method.
                Decimal billAmount = Convert.ToDecimal(dt.Rows[0]["TRANSFERAMOUNT"]);
                string Topicid = dt.Rows[0]["TOPICCODE_XID"].ToString();
                // A zero or negative amount, or an empty topic id, skips both updates and the
                // method still returns true.
                if (billAmount > 0 && string.IsNullOrWhiteSpace(Topicid) == false)
                {
                    // The += form is SQL Server's compound assignment; every other database type
                    // gets the equivalent WBIsUsed = WBIsUsed + amount. Example: WBIsUsed 300 plus
                    // an amount of 200 leaves 500.
                    sql = string.Format("update RATE_BUDGETTOPIC set WBIsUsed += {0} where ID = {1}", billAmount, Topicid);
                    if (RunServerFunction.SystemFunction.DBType != PanDataBaseType.SqlServer)
                    {
                        sql = string.Format("update RATE_BUDGETTOPIC set WBIsUsed = WBIsUsed + {0} where ID = {1}", billAmount, Topicid);
                    }
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    // Runs after the increment so the remainder reflects the new total: with
                    // TopicPlanW 1000 and WBIsUsed now 500, WBUsedRemain becomes 500.
                    sql = string.Format("update RATE_BUDGETTOPIC set WBUsedRemain = TopicPlanW - WBIsUsed where id={0}", Topicid);
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                }              
            }
            return true;
        }
        /// <summary>
        /// 更新课题的配套已报销金额
        /// </summary>
        /// <returns></returns>
        public bool updateBudgetTopicPTIsUsed()
        {
            try
            {
                // CurrentRecordID must be a Rate_BudgetTopicPTPF record id; the worker throws when
                // no such record is found.
                RunServerFunction.DBFunction.ExecTx(delegate (object[] s) { return Delegate_updateBudgetTopicPTIsUsed(); });
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("updateBudgetTopicPTIsUsed", "更新BudgetTopicWB.PTIsUsed异常：" + ex.Message);
                throw new Exception("更新课题的配套已报销金额异常：" + ex.Message);

            }
            return true;
        }
        /// <summary>
        /// Same flow as the WB variant, but PFAmount and TOPICCODE_XID come straight from the
        /// Rate_BudgetTopicPTPF record, and PTIsUsed and PTUsedRemain are the columns updated.
        /// </summary>
        private bool Delegate_updateBudgetTopicPTIsUsed()
        {
            string sql = @"select PFAmount,TOPICCODE_XID from Rate_BudgetTopicPTPF where ID=" + this.CurrentRecordID.ToString();
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new Exception("未查询到配套资金下达及分解中的相关数据，单据ID: " + CurrentRecordID.ToString() + "！");
            }
            else
            {
                // A NULL PFAmount makes Convert.ToDecimal throw; a non-positive amount or an empty
                // topic id leaves the topic untouched.
                Decimal billAmount = Convert.ToDecimal(dt.Rows[0]["PFAmount"]);
                string Topicid = dt.Rows[0]["TOPICCODE_XID"].ToString();
                if (billAmount > 0 && string.IsNullOrWhiteSpace(Topicid) == false)
                {
                    sql = string.Format("update RATE_BUDGETTOPIC set PTIsUsed += {0} where ID = {1}", billAmount, Topicid);
                    if (RunServerFunction.SystemFunction.DBType != PanDataBaseType.SqlServer)
                    {
                        sql = string.Format("update RATE_BUDGETTOPIC set PTIsUsed = PTIsUsed + {0} where ID = {1}", billAmount, Topicid);
                    }
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    // Runs after the increment; e.g. TopicPlanP 800 and PTIsUsed raised from 100
                    // to 250 leave PTUsedRemain at 550.
                    sql = string.Format("update RATE_BUDGETTOPIC set PTUsedRemain = TopicPlanP - PTIsUsed where id={0}", Topicid);
                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                }             
            }
            return true;
        }
        /// <summary>
        /// 预算调整判断必须钩选政府采购
        /// </summary>
        /// <returns></returns>
        /// 
        [PanPlugInFunctionAttr("预算调整判断是否勾选政府采购", "预算管理", PlugInFunctionType.End)]
        public bool CheckBugdtChangeChecked()
        {
            string message;
            try
            {
                // The worker only reads data; its exceptions reach the caller prefixed with text
                // saying government and in-house procurement must be chosen one of two.
                RunServerFunction.DBFunction.ExecTx(delegate(object[] Params)
                {
                    return CheckBugdtChangeCheckedTrue();
                });
            }
            catch (Exception ex)
            {
                message = "预算调整某节点验证政府采购和院内采购必须二选一：" + ex.Message;
                LogHelper.TextLogger.WriteLog("CheckBugdtChangeChecked", message);
                throw new Exception(message);
            }
            return true;
        }
        /// <summary>
        /// Rejects a budget change when any added line has both purchase flags 'N', or when added
        /// and reduced lines together mix government-procurement lines with others. count tallies
        /// lines with IsGovBuy 'Y' and otherCount every other line, across both tables.
        /// </summary>
        private bool CheckBugdtChangeCheckedTrue()
        {
            int count = 0;
            int otherCount = 0;
            //追加的
            string Sql1 = "select * from Rate_BudgetChangeAdd  where sheetpointer_xid=" + CurrentRecordID.ToString();   
            DataTable dsA = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql1).Tables[0];
            for (int j = 0; j < dsA.Rows.Count; j++)
            {
                DataRow drA = dsA.Rows[j];
                string govBuy = drA["IsGovBuy"].ToString();
                string purBuy = drA["IsPurBuy"].ToString();
                // The test is for both flags equal to 'N'; an empty or NULL flag reads as "" and
                // passes. The error names the line by its 1-based position in the query result.
                if (govBuy == "N" && purBuy == "N")
                {
                    throw new Exception("第" + (j + 1).ToString() + "条追加预算，院内采购和政府采购必须钩选其一，请核实！");
                }
                // A line with only IsPurBuy 'Y', or with no flags set, counts as other.
                if (govBuy == "Y") count++;else otherCount++;
            }
            //调减的
            string Sql2 = "select * from Rate_BudgetChangeMinus  where sheetpointer_xid=" + CurrentRecordID.ToString(); 
            // Reduced lines are not checked for the purchase flags here; they only add to the two
            // tallies.
            DataTable dsA2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql2).Tables[0];
            for (int j = 0; j < dsA2.Rows.Count; j++)
            {
                DataRow drA = dsA2.Rows[j];
                string govBuy = drA["IsGovBuy"].ToString();
                if (govBuy == "Y") count++; else otherCount++;
            }
            // Example: two added lines with IsGovBuy 'Y' and one reduced line with IsGovBuy 'N'
            // give count 2 and otherCount 1, so the change is rejected; all-government, all-other,
            // or no lines at all pass.
            if (count > 0 && otherCount > 0)
            {
                throw new Exception("政采和非政采预算不能一起调整，请修改！");    
            }
            return true;
        }
        
        /// <summary>
        /// 申报项目 写入项目对照库
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("申报项目写入项目对照库", "预算管理", PlugInFunctionType.End)]
        public bool BudgetXMBB()
        {

            string message;
            try
            {
                // The current record id is passed explicitly as docID; the worker always inserts a
                // new declare-list row, so invoking it twice for the same project creates two
                // entries.
                RunServerFunction.DBFunction.ExecTx(delegate (object[] Params)
                {
                    return BudgetXMBBTrue(CurrentRecordID);
                });
            }
            catch (Exception ex)
            {
                message = "操作失败：" + ex.Message;
                LogHelper.TextLogger.WriteLog("BudgetOneUp", message);
                throw new Exception(message);
            }
            return true;
        }

        /// <summary>
        /// Copies a Budget_ProjectLX project into RATE_BUDGETDECLARELIST as a new entry with XMLY
        /// 'SB', first making sure a D_FinanceCostsItemL line exists under the project's cost item
        /// with the project's FCostsItemL text as its name. The new entry points to that line by
        /// id.
        /// </summary>
        private bool BudgetXMBBTrue(decimal docID)
        {
            //单据
            BUDGET_PROJECTLX BudgetNow = (BUDGET_PROJECTLX)RunServerFunction.DBFunction.Select("Budget_ProjectLX", docID);
            //单号
            string today = "XMDZ" + DateTime.Now.ToString("yyyy") + "-";
            // The bill code comes from GetSequence for RATE_BUDGETDECLARELIST.BILLCODE under a
            // per-year prefix of the form XMDZ<yyyy>-.
            string billCode = RunServerFunction.DBFunction.GetSequence("RATE_BUDGETDECLARELIST", "BILLCODE", today, "");
            //收支项目名称ID
            string FCostsItemLCode = BudgetNow.FCostsItemL;

            //收支项目科目
            D_PARAMETER_LINE financeAccount = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", BudgetNow.FinanceAccount_xID.Value);

            //收支项目名称
            string fCostsItemLC = "0";
            // Lines are read newest id first, so Rows[0] below is the highest-id line under the
            // cost item.
            DataTable FCostsItemLNDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where  sheetpointer_xid=" + BudgetNow.FCostsItem_xID.ToString() + " order by id desc ").Tables[0];
            // DataTable.Select filters use single-quoted literals, so quotes in the name are
            // doubled; a null name is matched as an empty string, and only the first match's id is
            // used.
            DataRow[] dtArr = FCostsItemLNDt.Select(" FCostsItemLN='" + (FCostsItemLCode ?? "").Replace("'", "''") + "' ");
            if (dtArr.Length != 0)
            {
                fCostsItemLC = dtArr[0]["id"].ToString();
            }
            else
            {
                string FCostsItemLC = "";
                if (FCostsItemLNDt.Rows.Count > 0)
                {
                   
                    // The new code is the highest-id line's code plus one, padded to at least six
                    // digits: 000123 becomes 000124. A seven-digit code such as 2301001 keeps its
                    // width since the format sets only a minimum, giving 2301002; int.Parse throws
                    // if the code is not numeric.
                    int FCostsItemLCInt = int.Parse(FCostsItemLNDt.Rows[0]["FCostsItemLC"].ToString());
                    FCostsItemLC = (FCostsItemLCInt + 1).ToString("000000");
                }
                else
                {
                    D_FINANCECOSTSITEM fCostsItemMC = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", BudgetNow.FCostsItem_xID.Value);
                    // With no lines yet, the first code is the parent item's code followed by 001,
                    // e.g. parent 2301 gives 2301001.
                    FCostsItemLC = fCostsItemMC.FCostsItemC + "001";
                }
                //收支项目名称插入
                D_FINANCECOSTSITEML fCostsItemLInfo = new D_FINANCECOSTSITEML();
                fCostsItemLInfo.FCostsItemLC = FCostsItemLC;
                fCostsItemLInfo.FCostsItemLN = FCostsItemLCode;
                fCostsItemLInfo.SheetPointer_xID = BudgetNow.FCostsItem_xID;
                D_FINANCECOSTSITEML fCostsItemLSingle = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Insert(fCostsItemLInfo);
                // fCostsItemLC holds a line id in both branches, never a code, and is parsed as
                // decimal for FCostsItemL_xID below.
                fCostsItemLC = fCostsItemLSingle.ID.ToString();
            }

            //插入对应的项目存储
            RATE_BUDGETDECLARELIST decLareInfo = new RATE_BUDGETDECLARELIST();
            // Amount comes from the project's Num and InitialAmount from its InitialAmount;
            // AgoAmount, BNCGAmount and BNCGYHAmount start at 0 and Name_xID records the current
            // user.
            decLareInfo.AddDate = DateTime.Now;
            decLareInfo.AgoAmount = 0;
            decLareInfo.Amount =BudgetNow.Num;
            decLareInfo.ApplyOrg_xID = BudgetNow.OrgCode_xID;
            decLareInfo.Billcode = billCode;
            decLareInfo.BNCGAmount = 0;
            decLareInfo.BNCGYHAmount = 0;
            decLareInfo.DateTime = DateTime.Now;
            decLareInfo.FCostsItem_xID = BudgetNow.FCostsItem_xID;
            decLareInfo.FCostsItemL_xID = decimal.Parse(fCostsItemLC);
            decLareInfo.FinanceAccount = BudgetNow.FCostsItemL;
            decLareInfo.FL_xID = BudgetNow.FinanceAccount_xID;
            decLareInfo.Gain = BudgetNow.Notes;
            decLareInfo.InitialAmount =  BudgetNow.InitialAmount;
            decLareInfo.Name_xID = CurrentUserID;
            decLareInfo.Orgname_xID = BudgetNow.GkOrg_xID;
            decLareInfo.UnitPrice = BudgetNow.UnitPrice;
            decLareInfo.XMLY = "SB";
            decLareInfo.Year_xID = BudgetNow.Annual_xID;
            decLareInfo.Projectid = docID;

            //插入
            RunServerFunction.DBFunction.Insert(decLareInfo);
            return true;
        }

        /// <summary>
        /// 编报一上增改项目同步到项目对照库
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("增改项目同步到项目对照库_一上", "预算管理", PlugInFunctionType.End)]
        public bool BudgetOneUpZL()
        {

            string message;
            try
            {
                RunServerFunction.DBFunction.ExecTx(delegate (object[] Params)
                {
                    return BudgetOneUpZLTrue(CurrentRecordID);
                });
            }
            catch (Exception ex)
            {
                message = "预算编报一上失败：" + ex.Message;
                LogHelper.TextLogger.WriteLog("BudgetOneUp", message);
                throw new Exception(message);
            }
            return true;
        }

        /// <summary>
        /// Copies each line of a first-round budget report (Rate_BudgetReportLone) into
        /// RATE_BUDGETDECLARELIST. A line that already carries BillCodeList_xID updates the entry
        /// it points to; a line without one gets a new entry, whose id is written back to the line
        /// so a later run updates instead of inserting again. Annual_xID is cast from a nullable,
        /// which throws if the report has no year.
        /// </summary>
        private bool BudgetOneUpZLTrue(decimal docID)
        {
            //单据
            RATE_BUDGETREPORT RateReport = (RATE_BUDGETREPORT)RunServerFunction.DBFunction.Select("Rate_BudgetReport", docID);
            //年份
            decimal Year_xid = (decimal)RateReport.Annual_xID;
            //当前增加数量
            int addNum = 0;
            DataTable dtAdd = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetReportLone where  sheetpointer_xid='" + RateReport.ID.ToString() + "'").Tables[0];
            if (dtAdd.Rows.Count > 0)
            {

                for (int i = 0; i < dtAdd.Rows.Count; i++)
                {
                    //更新--以前存在,此次修改的
                    DataRow dr = dtAdd.Rows[i];
                    string _billcodeListxID = dr["BillCodeList_xID"].ToString();
                    // An empty BillCodeList_xID, which is also what a NULL reads as, decides
                    // insert versus update.
                    if (_billcodeListxID != "")
                    {
                        string fCostsItemLC = "0";
                        //收支项目名称
                        string FCostsItemLCode = dr["FCostsItemL"].ToString();
                        DataTable FCostsItemLNDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where  sheetpointer_xid='" + dr["FCostsItem_xID"].ToString() + "' order by id desc ").Tables[0];
                        DataRow[] dtArr = FCostsItemLNDt.Select(" FCostsItemLN='" + FCostsItemLCode.Replace("'", "''") + "' ");
                        if (dtArr.Length != 0)
                        {
                            fCostsItemLC = dtArr[0]["id"].ToString();
                        }
                        else
                        {
                            // 不存在
                            RATE_BUDGETDECLARELIST camInfo = (RATE_BUDGETDECLARELIST)RunServerFunction.DBFunction.Select("Rate_budgetDeclareList", decimal.Parse(dr["BillCodeList_xID"].ToString()));
                            // When the edited name is not found under the cost item, the line this
                            // entry already points to is renamed in place instead of a new line
                            // being added, so the entry keeps the same FCostsItemL_xID.
                            D_FINANCECOSTSITEML flInfo = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Select("D_FinanceCostsItemL", (decimal)camInfo.FCostsItemL_xID);
                            flInfo.FCostsItemLN = FCostsItemLCode;
                            RunServerFunction.DBFunction.Update(flInfo);
                            fCostsItemLC = flInfo.ID.ToString();
                        }
                        //更新
                        RATE_BUDGETDECLARELIST updateInfo = (RATE_BUDGETDECLARELIST)RunServerFunction.DBFunction.Select("Rate_budgetDeclareList", decimal.Parse(_billcodeListxID));
                        updateInfo.DateTime = DateTime.Now;
                        if (dr["EconomicsAn_xID"].ToString() != "")
                        {
                            updateInfo.EconomicsAC_xID = decimal.Parse(dr["EconomicsAn_xID"].ToString());
                        }
                        updateInfo.FCostsItem_xID = (decimal)decimal.Parse(dr["FCostsItem_xID"].ToString());
                        updateInfo.FCostsItemL_xID = (decimal)decimal.Parse(fCostsItemLC);
                        updateInfo.FinanceAccount = dr["FinanceAccount"].ToString();
                        if (dr["FunctionAN_xID"].ToString() != "")
                        {
                            updateInfo.FunctionAN_xID = decimal.Parse(dr["FunctionAN_xID"].ToString());
                        }
                        updateInfo.Gain = dr["Notes"].ToString();
                        updateInfo.YSDM = dr["YSDM"].ToString();//预算代码
                        RunServerFunction.DBFunction.Update(updateInfo);
                    }
                    else
                    {
                        addNum++;
                        //增加--新增的
                        string _today = "XMDZ" + DateTime.Now.ToString("yyyy") + "-";
                        // Each new line draws its own bill code from the sequence, in loop order.
                        string _billCode = RunServerFunction.DBFunction.GetSequence("RATE_BUDGETDECLARELIST", "BILLCODE", _today, "");
                        string fCostsItemLC = "0";
                        //收支项目名称
                        string FCostsItemLCode = dr["FCostsItemL"].ToString();
                        DataTable FCostsItemLNDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where  sheetpointer_xid='" + dr["FCostsItem_xID"].ToString() + "' order by id desc ").Tables[0];
                        DataRow[] dtArr = FCostsItemLNDt.Select(" FCostsItemLN='" + FCostsItemLCode.Replace("'", "''") + "' ");
                        if (dtArr.Length != 0)
                        {
                            fCostsItemLC = dtArr[0]["id"].ToString();
                        }
                        else
                        {
                            string FCostsItemLC = "";
                            //不存在
                            if (FCostsItemLNDt.Rows.Count > 0)
                            {

                                // Same next-code rule as in BudgetXMBBTrue: the highest-id line's
                                // code plus one, or the parent code plus 001 when the item has no
                                // lines.
                                int FCostsItemLCInt = int.Parse(FCostsItemLNDt.Rows[0]["FCostsItemLC"].ToString());
                                FCostsItemLC = (FCostsItemLCInt + 1).ToString("000000");
                            }
                            else
                            {
                                D_FINANCECOSTSITEM fCostsItemMC = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(dr["FCostsItem_xID"].ToString()));
                                FCostsItemLC = fCostsItemMC.FCostsItemC + "001";
                            }
                            D_FINANCECOSTSITEML fCostsItemLInfo = new D_FINANCECOSTSITEML();
                            fCostsItemLInfo.FCostsItemLC = FCostsItemLC;
                            fCostsItemLInfo.FCostsItemLN = FCostsItemLCode;
                            fCostsItemLInfo.SheetPointer_xID = decimal.Parse(dr["FCostsItem_xID"].ToString());
                            D_FINANCECOSTSITEML fCostsItemLSingle = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Insert(fCostsItemLInfo);
                            fCostsItemLC = fCostsItemLSingle.ID.ToString();
                        }
                        //插入对应的项目存储
                        RATE_BUDGETDECLARELIST decLareInfo = new RATE_BUDGETDECLARELIST();
                        decLareInfo.AgoAmount = 0;
                        decLareInfo.Billcode = _billCode;
                        decLareInfo.BNCGAmount = 0;
                        decLareInfo.BNCGYHAmount = 0;
                        decLareInfo.DateTime = DateTime.Now;
                        if (dr["EconomicsAn_xID"].ToString() != "")
                        {
                            decLareInfo.EconomicsAC_xID = decimal.Parse(dr["EconomicsAn_xID"].ToString());
                        }
                        decLareInfo.FCostsItem_xID = decimal.Parse(dr["FCostsItem_xID"].ToString());
                        decLareInfo.FCostsItemL_xID = decimal.Parse(fCostsItemLC);
                        decLareInfo.FinanceAccount = dr["FinanceAccount"].ToString();
                        decLareInfo.Gain = dr["Notes"].ToString();
                        decLareInfo.YSDM = dr["YSDM"].ToString();
                        decLareInfo.Orgname_xID = RateReport.GKOrg_xID;
                        decLareInfo.Year_xID = Year_xid;
                        // Name_xID is set to 0 here, whereas BudgetXMBBTrue records the current
                        // user.
                        decLareInfo.Name_xID = 0;

                        if (dr["FL_xID"].ToString() != "")
                        {
                            decLareInfo.FL_xID = decimal.Parse(dr["FL_xID"].ToString());
                        }
                        // FL_xID is optional, but Amount, UnitPrice and BudgetAmount are parsed
                        // unconditionally, so an empty value in any of them throws FormatException
                        // and ends the run in the catch.
                        decLareInfo.Amount = decimal.Parse(dr["Amount"].ToString());
                        decLareInfo.UnitPrice = decimal.Parse(dr["UnitPrice"].ToString());
                        decLareInfo.InitialAmount= decimal.Parse(dr["BudgetAmount"].ToString());
                       
                        // XMLY 'XZ' marks entries created from report lines, as against 'SB' from
                        // BudgetXMBBTrue.
                        decLareInfo.XMLY = "XZ";
                        RATE_BUDGETDECLARELIST _single = (RATE_BUDGETDECLARELIST)RunServerFunction.DBFunction.Insert(decLareInfo);

                        //插入之后修改 单号
                        RATE_BUDGETREPORTLONE Reportlone = (RATE_BUDGETREPORTLONE)RunServerFunction.DBFunction.Select("Rate_BudgetReportLone", decimal.Parse(dr["id"].ToString()));
                        Reportlone.BillCodeList_xID = _single.id;
                        RunServerFunction.DBFunction.Update(Reportlone);

                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// 编报二上增改项目同步到项目对照库
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("增改项目同步到项目对照库_二上", "预算管理", PlugInFunctionType.End)]
        public bool BudgetTwoUpZL()
        {

            string message;
            try
            {
                RunServerFunction.DBFunction.ExecTx(delegate (object[] Params)
                {
                    return BudgetTwoUpZLTrue(CurrentRecordID);
                });
            }
            catch (Exception ex)
            {
                message = "预算编报一上失败：" + ex.Message;
                LogHelper.TextLogger.WriteLog("BudgetOneUp", message);
                throw new Exception(message);
            }
            return true;
        }

        /// <summary>
        /// Copies second-round report lines (Rate_BudgetReportAgainLTwo) into
        /// RATE_BUDGETDECLARELIST. Only lines with an empty OneDownMXID are handled; of those,
        /// lines without BillCodeList_xID insert a new entry and the rest update the linked one,
        /// here also overwriting Amount, UnitPrice and InitialAmount. Bill codes are built from the
        /// ad_sequence row directly rather than through GetSequence, and that row's currentnext is
        /// written back once after the loop.
        /// </summary>
        private bool BudgetTwoUpZLTrue(decimal docID)
        {
            //单据
            RATE_BUDGETREPORTAGAIN RateReport = (RATE_BUDGETREPORTAGAIN)RunServerFunction.DBFunction.Select("Rate_BudgetReportAgain", docID);
            //年份
            decimal Year_xid = (decimal)RateReport.Annual_xID;
            //单号
            string today = "XMDZ" + DateTime.Now.ToString("yyyy") + "-";
            // The next line's Rows[0] needs an ad_sequence row named
            // RATE_BUDGETDECLARELIST_BILLCODE with this year's prefix; with none, indexing throws
            // and the handler fails.
            DataTable dtBillCode = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from ad_sequence where name='RATE_BUDGETDECLARELIST_BILLCODE' and prefix='" + today + "'").Tables[0];
            decimal currentNext = decimal.Parse(dtBillCode.Rows[0]["currentnext"].ToString());
            //当前增加数量
            int addNum = 0;
            DataTable QueryInfo = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetReportAgainLTwo where  sheetpointer_xid='" + RateReport.ID.ToString() + "'").Tables[0];
            if (QueryInfo.Rows.Count > 0)
            {
                for (int i = 0; i < QueryInfo.Rows.Count; i++)
                {
                    DataRow dr = QueryInfo.Rows[i];
                    string _OneDownMXID = dr["OneDownMXID"].ToString();
                    if (_OneDownMXID == "")
                    {
                        //再本次新增的项目预算中   其他详情字段
                        string _billcodeListxID = dr["BillCodeList_xID"].ToString();
                        if (_billcodeListxID == "")
                        {
                            //更新金额
                            currentNext = currentNext + addNum;
                            addNum++;
                            
                            string fCostsItemLC = "0";
                            //收支项目名称
                            string FCostsItemLCode = dr["FCostsItemL"].ToString();
                            DataTable FCostsItemLNDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where  sheetpointer_xid='" + dr["FCostsItem_xID"].ToString() + "' order by id desc ").Tables[0];
                            DataRow[] dtArr = FCostsItemLNDt.Select(" FCostsItemLN='" + FCostsItemLCode.Replace("'", "''") + "' ");
                            if (dtArr.Length != 0)
                            {
                                fCostsItemLC = dtArr[0]["id"].ToString();
                            }
                            else
                            {
                                string FCostsItemLC = "";
                                //不存在
                                if (FCostsItemLNDt.Rows.Count > 0)
                                {

                                    int FCostsItemLCInt = int.Parse(FCostsItemLNDt.Rows[0]["FCostsItemLC"].ToString());
                                    FCostsItemLC = (FCostsItemLCInt + 1).ToString("000000");
                                }
                                else
                                {
                                    D_FINANCECOSTSITEM fCostsItemMC = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(dr["FCostsItem_xID"].ToString()));
                                    FCostsItemLC = fCostsItemMC.FCostsItemC + "001";
                                }
                                D_FINANCECOSTSITEML fCostsItemLInfo = new D_FINANCECOSTSITEML();
                                fCostsItemLInfo.FCostsItemLC = FCostsItemLC;
                                fCostsItemLInfo.FCostsItemLN = FCostsItemLCode;
                                fCostsItemLInfo.SheetPointer_xID = decimal.Parse(dr["FCostsItem_xID"].ToString());
                                D_FINANCECOSTSITEML fCostsItemLSingle = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Insert(fCostsItemLInfo);
                                fCostsItemLC = fCostsItemLSingle.ID.ToString();
                            }
                            //插入对应的项目存储
                            RATE_BUDGETDECLARELIST decLareInfo = new RATE_BUDGETDECLARELIST();
                            decLareInfo.AgoAmount = 0;
                            // The code is the prefix plus currentNext padded to four digits, e.g.
                            // XMDZ<yyyy>-0006.
                            decLareInfo.Billcode = today + currentNext.ToString("0000");
                            decLareInfo.BNCGAmount = 0;
                            decLareInfo.BNCGYHAmount = 0;
                            decLareInfo.DateTime = DateTime.Now;
                            if (dr["EconomicsAn_xID"].ToString() != "")
                            {
                                decLareInfo.EconomicsAC_xID = decimal.Parse(dr["EconomicsAn_xID"].ToString());
                            }
                            decLareInfo.FCostsItem_xID = decimal.Parse(dr["FCostsItem_xID"].ToString());
                            decLareInfo.FCostsItemL_xID = decimal.Parse(fCostsItemLC);
                            decLareInfo.FinanceAccount = dr["FinanceAccount"].ToString();
                            // This table's notes column is Note, not Notes as in the first-round
                            // lines.
                            decLareInfo.Gain = dr["Note"].ToString();
                            decLareInfo.YSDM = dr["YSDM"].ToString();
                            decLareInfo.Orgname_xID = RateReport.GKOrg_xID;
                            decLareInfo.Year_xID = Year_xid;
                            decLareInfo.Name_xID = 0;

                            decLareInfo.Amount = decimal.Parse(dr["Amount"].ToString());
                            decLareInfo.UnitPrice = decimal.Parse(dr["UnitPrice"].ToString());
                            decLareInfo.InitialAmount = decimal.Parse(dr["BudgetAmount"].ToString());
                            decLareInfo.XMLY = "XZ";
                            RunServerFunction.DBFunction.Insert(decLareInfo);
                        }
                        else
                        {
                            //更新
                            string fCostsItemLC = "0";
                            //收支项目名称
                            string FCostsItemLCode = dr["FCostsItemL"].ToString();
                            DataTable FCostsItemLNDt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where  sheetpointer_xid='" + dr["FCostsItem_xID"].ToString() + "' order by id desc ").Tables[0];
                            DataRow[] dtArr = FCostsItemLNDt.Select(" FCostsItemLN='" + FCostsItemLCode.Replace("'", "''") + "' ");
                            if (dtArr.Length != 0)
                            {
                                fCostsItemLC = dtArr[0]["id"].ToString();
                            }
                            else
                            {
                                RATE_BUDGETDECLARELIST camInfo = (RATE_BUDGETDECLARELIST)RunServerFunction.DBFunction.Select("Rate_budgetDeclareList", decimal.Parse(dr["BillCodeList_xID"].ToString()));
                                D_FINANCECOSTSITEML flInfo = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Select("D_FinanceCostsItemL", (decimal)camInfo.FCostsItemL_xID);
                                flInfo.FCostsItemLN = FCostsItemLCode;
                                RunServerFunction.DBFunction.Update(flInfo);
                                fCostsItemLC = flInfo.ID.ToString();
                            }
                            //更新
                            RATE_BUDGETDECLARELIST updateInfo = (RATE_BUDGETDECLARELIST)RunServerFunction.DBFunction.Select("Rate_budgetDeclareList", decimal.Parse(_billcodeListxID));
                            updateInfo.DateTime = DateTime.Now;
                            if (dr["EconomicsAn_xID"].ToString() != "")
                            {
                                updateInfo.EconomicsAC_xID = decimal.Parse(dr["EconomicsAn_xID"].ToString());
                            }
                            updateInfo.FCostsItem_xID = decimal.Parse(dr["FCostsItem_xID"].ToString());
                            updateInfo.FCostsItemL_xID = decimal.Parse(fCostsItemLC);
                            updateInfo.FinanceAccount = dr["FinanceAccount"].ToString();
                            if (dr["FunctionAN_xID"].ToString() != "")
                            {
                                updateInfo.FunctionAN_xID = decimal.Parse(dr["FunctionAN_xID"].ToString());
                            }
                            updateInfo.Gain = dr["Note"].ToString();
                            updateInfo.YSDM = dr["YSDM"].ToString();
                            updateInfo.Amount = decimal.Parse(dr["Amount"].ToString());
                            updateInfo.UnitPrice = decimal.Parse(dr["UnitPrice"].ToString());
                            updateInfo.InitialAmount = decimal.Parse(dr["BudgetAmount"].ToString());
                            RunServerFunction.DBFunction.Update(updateInfo);
                        }
                    }
                }
                // The stored currentnext becomes currentNext + addNum: after the three inserts
                // traced above it goes from 5 to 11. This runs whenever the query returned lines;
                // with no inserts it writes back the same value.
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update ad_sequence set currentnext=" + (currentNext + addNum).ToString() + " where id='" + dtBillCode.Rows[0]["id"].ToString() + "'");
            }
            return true;
        }

        /// <summary>
        /// 预算调整中间节点金额验证
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("预算调整中间节点金额验证", "预算管理", PlugInFunctionType.End)]
        public bool BudgetChangeCheckZCOrYN()
        {
            string message;
            try
            {
                // Validation only: nothing is written, and a failure reaches the caller prefixed
                // with 错误 (error).
                RunServerFunction.DBFunction.ExecTx(delegate (object[] Params)
                {
                    return BudgetChangeCheckZCOrYNTrue();
                });
            }
            catch (Exception ex)
            {
                message = "错误：" + ex.Message;
                LogHelper.TextLogger.WriteLog("CreateHTBH", message);
                throw new Exception(message);
            }
            return true;
        }

        /// <summary>
        /// Validates a mixed budget change (IsMixBudgetChange 'Y') against the year's fund pool:
        /// every reduced and added line must have a purchase flag set to 'Y', and for
        /// government-procurement lines and other lines separately, the added total may not exceed
        /// the reduced total plus the pool's FROZENREMAIN for the matching account. Documents with
        /// any other flag value pass untouched.
        /// </summary>
        private bool BudgetChangeCheckZCOrYNTrue()
        {

            // GetCardData loads the document through CardName; Rows[0] assumes the record exists,
            // and only Annual_xID and IsMixBudgetChange are used below.
            DataTable queryInfo = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);
            string annual = queryInfo.Rows[0]["Annual_xID"].ToString();
            string company = queryInfo.Rows[0]["Company_xID"].ToString();
            string creatCode = queryInfo.Rows[0]["CreateCode_xID"].ToString();
            string gkOrgCode = queryInfo.Rows[0]["GkOrg_xID"].ToString();
            string IsMixBudgetChange = queryInfo.Rows[0]["IsMixBudgetChange"].ToString();
            if (IsMixBudgetChange == "Y")
            {

                //调减表：“政采”或者“院内采购”至少钩选一个
                DataTable _queryInfo1 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetChangeMinus where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                for (int i = 0; i < _queryInfo1.Rows.Count; i++)
                {
                    DataRow _dr1 = _queryInfo1.Rows[i];
                    // A flag counts only when exactly 'Y', so empty or NULL flags fail, which is
                    // stricter than the 'N' test in CheckBugdtChangeCheckedTrue.
                    if (_dr1["IsGovBuy"].ToString() != "Y" && _dr1["IsPurBuy"].ToString() != "Y")
                    {
                        throw new Exception("调减预算明细中，政府采购或院内采购必须勾选其一，请核实并修改！");
                    }
                }

                //调加表：“政采”或者“院内采购”至少钩选一个
                DataTable _queryInfo2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_BudgetChangeAdd where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                for (int i = 0; i < _queryInfo2.Rows.Count; i++)
                {
                    DataRow _dr1 = _queryInfo2.Rows[i];
                    if (_dr1["IsGovBuy"].ToString() != "Y" && _dr1["IsPurBuy"].ToString() != "Y")
                    {
                        throw new Exception("调加预算明细中，政府采购或院内采购必须勾选其一，请核实并修改！");
                    }
                }

                //从已冻结金额中获取资金池可调配金额
                object queryInfo3 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceCostsItem where FCostsItemN='资金池' and Annual_xID=" + annual);
                if (queryInfo3 == null) throw new Exception("项目类别【资金池】不存在！");
                DataTable queryInfo4 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_FinanceCostsItemL where FCostsItemLN='资金池' and sheetpointer_xid=" + queryInfo3.ToString()).Tables[0];
                if (queryInfo4.Rows.Count == 0) throw new Exception("项目名称【资金池】不存在！");
                decimal resultResidueZC = 0;
                object queryInfo5 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceAccount where Name='资金池_政采' and sheetpointer_xid=" + queryInfo4.Rows[0]["id"].ToString());
                if (queryInfo5 != null)
                {
                    object queryResidueZC = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select FROZENREMAIN from rate_budgetaccount where Annual_xID=" + annual + " and FCostsItem_xID=" + queryInfo3.ToString() + " and FCostsItemL_xID=" + queryInfo4.Rows[0]["id"].ToString() + " and FinanceAccount_xID=" + queryInfo5.ToString());
                    if (queryResidueZC != null)
                    {
                        resultResidueZC = decimal.Parse(queryResidueZC.ToString());//资金池的政采剩余金额
                    }
                }

                //从调减表中获取政采总额
                decimal needBCZC = 0;
                // Reduced amounts may be stored negative, so each is made positive before summing:
                // -300 and 200 give 500.
                DataRow[] _dt_costLine = _queryInfo1.Select("IsGovBuy='Y'");
                for (int i = 0; i < _dt_costLine.Length; i++)
                {
                    decimal _amount = decimal.Parse(_dt_costLine[i]["amount"].ToString());
                    if (_amount < 0) _amount = -_amount;
                    needBCZC += _amount;
                }
                decimal sumbudgetZC = 0;
                DataRow[] _dt_budLine = _queryInfo2.Select("IsGovBuy='Y'");
                for (int i = 0; i < _dt_budLine.Length; i++)
                {
                    sumbudgetZC += decimal.Parse(_dt_budLine[i]["amount"].ToString());
                }

                // Example: reductions of 500 and a pool remainder of 200 allow 700; added
                // government lines of 800 are rejected, 700 would pass.
                if (sumbudgetZC > needBCZC + resultResidueZC)
                {
                    throw new Exception("您本次预算调整追加的政府采购项目总金额为" + sumbudgetZC.ToString() + "元，已超过资金池中可调配剩余金额，请修改或与管理员进行联系确认！");
                }

                //政采校验部分完成

                //院内采购相关部分开始
                decimal resultResidueYN = 0;
                object queryInfo6 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceAccount where Name='资金池_非政采' and sheetpointer_xid=" + queryInfo4.Rows[0]["id"].ToString());
                if (queryInfo6 != null)
                {
                    object queryResidueYN = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select FROZENREMAIN from rate_budgetaccount where Annual_xID=" + annual + " and FCostsItem_xID=" + queryInfo3.ToString() + " and FCostsItemL_xID=" + queryInfo4.Rows[0]["id"].ToString() + " and FinanceAccount_xID=" + queryInfo6.ToString());
                    if (queryResidueYN != null)
                    {
                        resultResidueYN = decimal.Parse(queryResidueYN.ToString());//资金池的非政采剩余金额
                    }
                }

                //非政采
                //从调减表中获取非政采总额
                decimal needBCYN = 0;
                // IsGovBuy<>'Y' selects the non-government lines for the same calculation against
                // the 资金池_非政采 account.
                DataRow[] _dt_costLine2 = _queryInfo1.Select("IsGovBuy<>'Y'");
                for (int i = 0; i < _dt_costLine2.Length; i++)
                {
                    decimal _amount = decimal.Parse(_dt_costLine2[i]["amount"].ToString());
                    if (_amount < 0) _amount = -_amount;
                    needBCYN += _amount;
                }
                decimal sumbudgetYN = 0;
                DataRow[] _dt_budLine2 = _queryInfo2.Select("IsGovBuy<>'Y'");
                for (int i = 0; i < _dt_budLine2.Length; i++)
                {
                    sumbudgetYN += decimal.Parse(_dt_budLine2[i]["amount"].ToString());
                }
                if (sumbudgetYN > needBCYN + resultResidueYN)
                {
                    throw new Exception("您本次预算调整追加的非政府采购项目总金额为" + sumbudgetYN.ToString() + "元，已超过资金池中可调配剩余金额，请修改或与管理员进行联系确认！");
                }
            }

            return true;
        }
        /// <summary>
        /// 生成政府采购预算信息
        /// </summary>
        /// <returns></returns>
        [PanPlugInFunctionAttr("自动生成政府采购预算信息", "预算管理", PlugInFunctionType.End)]
        public bool CreateZFCGBugdte()
        {
            string message;
            try
            {
                RunServerFunction.DBFunction.ExecTx(delegate (object[] Params)
                {
                    return CreateZFCGBugdteTrue();
                });
            }
            catch (Exception ex)
            {
                message = "错误：" + ex.Message;
                LogHelper.TextLogger.WriteLog("CreateZFCGBugdte", message);
                throw new Exception(message);
            }
            return true;
        }

        /// <summary>
        /// For every first-round report line of the same year that has reached an End node, is not
        /// marked ISOUT 'Y' and has a government-procurement detail linked through mxid, finds the
        /// matching rate_budgetaccount and creates a Rate_GovBuyInfo record for it if that account
        /// has none yet. Existing records are left alone, so running it again only fills gaps.
        /// </summary>
        private bool CreateZFCGBugdteTrue()
        {
            DataTable docInfo = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);
            DataRow docRow = docInfo.Rows[0];
            string annual = docRow["Annual_xID"].ToString();

            // The WHERE clause tests j and k, so lines whose report has no check record at an End
            // node drop out despite the left joins, and a NULL ISOUT also fails a.ISOUT<>'Y' under
            // SQL comparison rules. iszc is the Rate_BudgetReportGovL row id and stays empty when
            // no detail is linked.
            string Sql = @"  select d.VALUENAME zjly,e.NAME jjkm,e.CODE jjkmbm,f.FCOSTSITEMN xmlb,f.FCOSTSITEMC xmlbbm,f.ID xmlbid,b.FCostsItemL xmmc,b.FinanceAccount zjyt,a.TwoUpAmount amount,
            a.IsCollege,a.IsCZZJ,g.id iszc,h.NAME orgname,h.CODE orgcode,i.NAME gkorgname,i.CODE gkorgcode
            from RATE_BUDGETREPORTLONERL a
            left join RATE_BUDGETREPORTLONER b on a.SHEETPOINTER_XID=b.id
            left join Rate_BudgetReportR c on b.SHEETPOINTER_XID=c.id
            left join D_PARAMETER_LINE d on b.BUDGETSOURCE_XID=d.ID
            left join D_EconomicsAccount e on a.ECONOMICSAN_XID=e.ID
            left join D_FinanceCostsItem f on b.FCOSTSITEM_XID=f.ID
            left join Rate_BudgetReportGovL g on g.mxid=b.ID
            left join D_Organization h on c.APPLYORGCODE_XID=h.ID
            left join D_Organization i on c.ORGNAME_XID=i.ID
            left join AD_CHECKDOC j on c.id=j.DOCUMENTID
            left join ad_node k on k.ID=j.NEXTNODE_XID
            where c.ANNUAL_XID=" + docRow["Annual_xID"].ToString() + " and a.ISOUT<>'Y' and j.DOCTABLENAME='Rate_BudgetReportR' and k.NODETYPE = 'End'";

            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                string iszc = dr["iszc"].ToString();
                if (iszc != "")
                {
                    string xmlbbm = dr["xmlbbm"].ToString();
                    string xmmc = dr["xmmc"].ToString();
                    string zjyt = dr["zjyt"].ToString();
                    // Each hop resolves an id by code or name: item code within the year, line
                    // name within the item, account name within the line, then the budget account
                    // for all four; any missing hop throws with the offending value.
                    object queryInfo2 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceCostsItem where FCostsItemC='" + xmlbbm.Replace("'", "''") + "' and Annual_xID=" + annual);
                    if (queryInfo2 == null) throw new Exception("项目类别编码" + xmlbbm + "不存在！");
                    object queryInfo3 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceCostsItemL where FCostsItemLN='" + xmmc.Replace("'", "''") + "' and sheetpointer_xid=" + queryInfo2.ToString());
                    if (queryInfo3 == null) throw new Exception("项目名称" + xmmc + "不存在！");
                    object queryInfo4 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from D_FinanceAccount where name='" + zjyt.Replace("'", "''") + "' and sheetpointer_xid=" + queryInfo3.ToString());
                    if (queryInfo4 == null) throw new Exception("资金用途" + zjyt + "不存在！");
                    object queryInfo5 = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from rate_budgetaccount where Annual_xID=" + annual + " and FCostsItem_xID=" + queryInfo2.ToString() + " and FCostsItemL_xID=" + queryInfo3.ToString() + " and FinanceAccount_xID=" + queryInfo4.ToString());
                    if (queryInfo5 == null) throw new Exception("生成对应政府采购预算出错：对应预算不存在，请联系管理员核对信息");
                    DataTable queryInfo6 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_GovBuyInfo where BudgetID_xID=" + queryInfo5.ToString()).Tables[0];
                    // A budget account that already has a Rate_GovBuyInfo row is skipped, so
                    // PurAmount comes from the first linked detail that reaches the account.
                    if (queryInfo6.Rows.Count == 0)
                    {
                        //获取政采SheetPointer
                        DataRow sqInfo = RunServerFunction.DBFunction.GetCardData("Rate_BudgetReportGovL", decimal.Parse(iszc)).Rows[0];
                        DataRow slInfo = RunServerFunction.DBFunction.GetCardData("Rate_BudgetReportGovPM", decimal.Parse(sqInfo["sheetpointer_xid"].ToString())).Rows[0];
                        DataRow slInfo1 = RunServerFunction.DBFunction.GetCardData("Rate_BudgetReportGov", decimal.Parse(slInfo["sheetpointer_xid"].ToString())).Rows[0];

                        NameValueCollection newCardValues = new NameValueCollection();
                        newCardValues.Add("Annual_xID", annual);
                        newCardValues.Add("BudgetID_xID", queryInfo5.ToString());
                        newCardValues.Add("PurAgentOrgCode_xID", slInfo["AgentOrg_xID"].ToString());
                        //政采清单中写入分项政采金额
                        newCardValues.Add("PurAmount", sqInfo["PurAmount"].ToString());
                        newCardValues.Add("PurForm_xID", slInfo["PurchaseForm_xID"].ToString());
                        newCardValues.Add("PurMode_xID", slInfo["PurchaseMode_xID"].ToString());
                        // PurPaidAmount starts at 0 for a new record.
                        newCardValues.Add("PurPaidAmount", "0");
                        newCardValues.Add("PurPlace_xID", slInfo["PurchasePlace_xID"].ToString());
                        newCardValues.Add("PurPMCode_xID", slInfo["ShoppingC_xID"].ToString());
                        newCardValues.Add("PurPolicy", slInfo["PurchasePolicy"].ToString());
                        newCardValues.Add("PurProjectName", slInfo1["ProjectName"].ToString());
                        newCardValues.Add("PurSupplierNature_xID", slInfo["SupplierNature_xID"].ToString());
                        RunServerFunction.DBFunction.CreateSingle("Rate_GovBuyInfo", newCardValues, null);

                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 合同续签预警定时提醒
        /// </summary>
        /// <returns></returns>
        public bool ContractAlert()
        {
            string message;
            try
            {
                // This method has no plugin attribute and uses no current record; the worker scans
                // all contracts.
                RunServerFunction.DBFunction.ExecTx(delegate (object[] Params)
                {
                    return ContractAlertTrue();
                });
            }
            catch (Exception ex)
            {
                message = "错误：" + ex.Message;
                LogHelper.TextLogger.WriteLog("ContractAlert", message);
                throw new Exception(message);
            }
            return true;
        }

        /// <summary>
        /// Takes the first enabled early-warning definition tied to a server task whose
        /// RUNEXPRESSION is 合同续签预警 (contract renewal warning) and, for each day offset in its
        /// DEADLINE, creates a notice for every approved contract ending within that many days that
        /// has no notice yet. Notice text and extra recipients come from expressions evaluated
        /// against the contract's main card.
        /// </summary>
        private bool ContractAlertTrue()
        {
            #region
            // {0} is filled with a day count; getdate()+N adds N days in SQL Server, so the window
            // runs from now to N days ahead. A contract that already has a notice with its id as
            // RECORDID is not selected again.
            string sql = @"select a.id from  C_ContractApproval a
                    left join AD_CHECKDOC c on c.DOCUMENTID = a.ID
                    left join AD_NODE n on c.NEXTNODE_XID = n.ID
                    where a.EndDate between getdate()
                    and getdate()+{0}
                    and n.NodeType = 'End' and c.doctablename='C_ContractApproval' and not exists(select 1 from ad_notice where RECORDID = a.ID)";
            // Only the first row is used when several warning definitions match.
            string s = @" select WARNINGTITLE,WARNINGCONTENT,DEADLINE,u.NAME,e.ID,e.DOCUMENTTYPE,e.SHEETWINDOWNAME 
 from AD_EARLYWARNING e
 left join D_USER u on u.ID=e.OPERATORCODE_XID  
 left join AD_SERVERTASK s on e.TASKNAME_XID=s.ID
 where s.RUNEXPRESSION='合同续签预警' and s.ENABLERUN='Y'";
            #endregion
            using (DataSet ds = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, s))
            {
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    string warningTitle = dt.Rows[0]["WARNINGTITLE"].ToString();
                    string warningContent = dt.Rows[0]["WARNINGCONTENT"].ToString();
                    string deadLine = dt.Rows[0]["DEADLINE"].ToString();
                    string docType = dt.Rows[0]["DOCUMENTTYPE"].ToString();
                    string sheetName = dt.Rows[0]["SHEETWINDOWNAME"].ToString();
                    string warningId = dt.Rows[0]["ID"].ToString();
                    // DEADLINE holds offsets separated by '|', e.g. "30|7" runs the contract query
                    // twice, with 30 and with 7 days.
                    string[] Tlines = deadLine.Split('|');
                    for (int i = 0; i < Tlines.Length; i++)
                    {
                        string querySql = string.Format(sql, Tlines[i]);
                        DataTable queryData = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, querySql).Tables[0];
                        if (queryData.Rows.Count > 0)
                        {
                            //有合同需要续签
                            for (int j = 0; j < queryData.Rows.Count; j++)
                            {
                                string id = queryData.Rows[j]["ID"].ToString();
                                //插入预警信息
                                {
                                    // The notice is visible from today until 15 days ahead; dates
                                    // are passed as formatted strings.
                                    String t_today = DateTime.Now.ToString("yyyy-MM-dd");
                                    String endDate = DateTime.Now.AddDays(15).ToString("yyyy-MM-dd");
                                    string _notice = GetWarningContent(sheetName, warningContent, id);
                                    NameValueCollection newCardValues = new NameValueCollection();
                                    newCardValues.Add("Theme", warningTitle);
                                    newCardValues.Add("Notice", _notice);
                                    newCardValues.Add("BeginDate", t_today);
                                    newCardValues.Add("EndDate", endDate);
                                    newCardValues.Add("OperationDate", t_today);
                                    newCardValues.Add("Sign", "Y");
                                    newCardValues.Add("NoticeType", "预警信息");
                                    newCardValues.Add("PublishMan_xID", "0");
                                    newCardValues.Add("CreateBySystem", "Y");
                                    // RecordID ties the notice to the contract, which is what the
                                    // NOT EXISTS in the contract query checks on later runs.
                                    newCardValues.Add("RecordID", id.ToString());
                                    newCardValues.Add("DocType", docType);
                                    newCardValues.Add("OperatorCode_xID", "0");
                                    newCardValues.Add("EventType", "6");
                                    newCardValues.Add("EventName", "ShowWarnings");
                                    newCardValues.Add("PublishTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                    AbstractDomainObject newCard = RunServerFunction.DBFunction.CreateSingle("AD_NOTICE", newCardValues, null);
                                    AD_NOTICE _newCard = null;
                                    // CreateSingle returns the base type; the cast to AD_NOTICE
                                    // gives the new ID that both recipient helpers attach their
                                    // publish rows to.
                                    if (newCard is AD_NOTICE) _newCard = newCard as AD_NOTICE;
                                    //绑定人员
                                    //1、根据角色指派的
                                    bool result1 = GetReicUserByOrg(_newCard.ID.ToString(), warningId);
                                    //2、根据表达式指派的
                                    bool result2 = GetReicUserByExp(_newCard.ID.ToString(), warningId, sheetName, id.ToString());
                                    // Recipients come from two passes, the warning's fixed sendee
                                    // list and its expressions; a false from either aborts the run
                                    // with an exception.
                                    if (!(result1 && result2))
                                    {
                                        throw new Exception("获取预警接收人员错误！");
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        #region
        /// <summary>
        /// Evaluates expression against the main card of recordId and returns text. On success a
        /// non-empty evaluator message takes precedence over the value; on failure an empty message
        /// yields "" and otherwise the result type's MainName() and the message joined by a
        /// full-width colon.
        /// </summary>
        private string GetWarningContent(string sheetWindowName, string expression, string recordId)
        {
            PanExpressionValueType pevt = PanExpressionValueType.String;
            string message = "";
            object retValue = null;
            bool isSuccess = RunExpressionBySheetWindowMainCard(sheetWindowName, expression, recordId, ref retValue, ref pevt, ref message);
            if (isSuccess)
            {
                if (message == "")
                {
                    return Convert.ToString(retValue);
                }
                else
                    return message;
            }
            else
            {
                if (message == "")
                {
                    return Convert.ToString(message);
                }
                else
                    return pevt.MainName() + "：" + message;
            }
        }

        private bool RunExpressionBySheetWindowMainCard(string sheetWindowName, string expression, string recordId, ref object resultValue, ref PanExpressionValueType resultType, ref string message)
        {
            // The window is found by name, and its main card supplies both the table to read and
            // the field list exposed to the expression.
            SelvaNo.Base.PanSheetWindow sheetWindow = SelvaNo.PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);
            if (sheetWindow == null) { throw new Exception("None sheet window named " + sheetWindowName); }

            ExpressionRunParameterCollection erpc = new ExpressionRunParameterCollection();
            // The run parameters carry the current user and role from RunServerFunction plus the
            // record id; Convert.ToDecimal throws if recordId is not numeric.
            erpc.InitializeCommonParametersByCnName(RunServerFunction.CurrentUserCode, RunServerFunction.CurrentUserID, RunServerFunction.CurrentUserName, RunServerFunction.CurrentRoleCode, RunServerFunction.CurrentRoleID, RunServerFunction.CurrentRoleName, Convert.ToDecimal(recordId), "", "");

            SelvaNo.Base.PanCard card = sheetWindow.MainPartWindow.CardWindow.Card;
            DataTable dtData = RunServerFunction.DBFunction.GetCardData(card.Name, Convert.ToDecimal(recordId));
            // Rows[0] assumes the record exists.
            DataRow dr = dtData.Rows[0];

            FieldToValueCollection fvc = new FieldToValueCollection(card.Description);
            // Fields are exposed under their Description, not their column Name; Bool fields
            // become true only for 'Y', and every other field passes the raw column value, DBNull
            // included.
            foreach (var field in card.CardFields)
            {
                object fieldvalue;
                if (field.Type == SelvaNo.Base.PanCardFieldType.Bool)
                {
                    fieldvalue = dr[field.Name].ToString() == "Y";
                }
                else
                {
                    fieldvalue = dr[field.Name];
                }
                FieldToValue fv = new FieldToValue(field.Description, PanEnumStringType.PanCardFieldTypeToExpressionValueType(field.Type), fieldvalue);
                fvc.Add(fv);

                // Fields with both a DependentField and a ValueSet also expose their id column
                // <Name>_Xid as a numeric value named <Description>_Xid.
                if (field.DependentField != null && field.ValueSet != null)
                {
                    if (field.Name == "CreateCode")
                    {
                        FieldToValue tempFV = new FieldToValue(field.Description + "_Xid", PanExpressionValueType.Numeric, dr[field.Name + "_Xid"]);
                        fvc.Add(tempFV);
                    }
                    else
                    {
                        FieldToValue tempFV = new FieldToValue(field.Description + "_Xid", PanExpressionValueType.Numeric, dr[field.Name + "_Xid"]);
                        fvc.Add(tempFV);
                    }
                }
            }
            // resultValue, resultType and message are passed by ref, so whatever the evaluator
            // writes reaches GetWarningContent.
            return RunServerFunction.SystemFunction.RunServerExpression(expression, erpc, fvc, PanExpressionRunType.Server_BizFunc, ref resultValue, ref resultType, ref message);
        }
        /// <summary>
        /// Creates one AD_NOTICEPUBLISH row per SENDEE_XID listed for the warning in
        /// AD_EARLYWARNINGRIGHTS, each pointing at the notice parentdocid; no rows means no
        /// recipients from this source. Returns true on every path.
        /// </summary>
        private bool GetReicUserByOrg(string parentdocid, string parentwarnid)
        {
            string sql = "select SENDEE_XID  from AD_EARLYWARNINGRIGHTS where SHEETPOINTER_XID=" + parentwarnid;
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    NameValueCollection newCardValues = new NameValueCollection();
                    newCardValues.Add("SheetPointer_xID", parentdocid);
                    newCardValues.Add("To_UserCode_xID", dt.Rows[i]["SENDEE_XID"].ToString());
                    newCardValues.Add("ConfirmSign", "N");
                    AbstractDomainObject newCard = RunServerFunction.DBFunction.CreateSingle("AD_NOTICEPUBLISH", newCardValues, null);
                }
            }
            return true;
        }

        /// <summary>
        /// For each non-empty recipient expression of the warning, evaluates it against the
        /// contract and uses the resulting text as To_UserCode_xID. When evaluation fails, the text
        /// passed on is the error string built by GetWarningContent. Returns true on every path.
        /// </summary>
        private bool GetReicUserByExp(string parentdocid, string parentwarnid, string sheetwinname, string recordID)
        {
            string sql = "select EXPRESSION  from AD_EarlyWarnRigExp where SHEETPOINTER_XID=" + parentwarnid;
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i]["EXPRESSION"].ToString().Length > 0)
                    {
                        string _tempUser = GetWarningContent(sheetwinname, dt.Rows[i]["EXPRESSION"].ToString(), recordID);
                        NameValueCollection newCardValues = new NameValueCollection();
                        newCardValues.Add("SheetPointer_xID", parentdocid);
                        newCardValues.Add("To_UserCode_xID", _tempUser);
                        newCardValues.Add("ConfirmSign", "N");
                        AbstractDomainObject newCard = RunServerFunction.DBFunction.CreateSingle("AD_NOTICEPUBLISH", newCardValues, null);
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
