/*
 * Generates contract due-date warnings as system notices. ShowContractWarning picks a date query
 * for the database type and hands it to GetWarningInfo. GetWarningInfo reads the enabled warning
 * definition tied to the 合同期限预警 server task and runs the query once per day count in its DEADLINE.
 * For every contract found, it creates an AD_NOTICE whose text comes from evaluating the
 * definition's content expression against the contract's main card. Recipients are then written as
 * AD_NOTICEPUBLISH rows, first from fixed sendees and then from recipient expressions evaluated
 * through GetWarningContent, which wraps RunExpressionBySheetWindowMainCard.
 */
using System;
using System.Linq;
using PanSchema.DomainObject;
using PanServerExternalFunction;
using AlveLix;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Core;
using System.Data;
using PanSchemaSimpleExpression;
using SelvaNo;
using SelvaNo.Base;
using System.Collections.Specialized;

namespace ICSServerFunction
{
    /// <summary>
    /// 业务预警
    /// </summary>
    [PanPluginClassAttr()]
    public class BussinessWarning : SyviVo
    {
        /// <summary>
        /// 合同期限预警
        /// </summary>
        [PanPlugInFunctionAttr("合同期限预警", "", PlugInFunctionType.RunFunction, new string[] { })]
        public bool ShowContractWarning()
        {
            bool result = true;

            try
            {

                // {0} is replaced with a number of days from DEADLINE, selecting settlement lines
                // whose PayDate falls between now and now plus that many days. The query keeps
                // only contracts whose approval's next node is of type End. It also skips
                // contracts that already have an ad_notice row whose RECORDID is their ID.
                string warningSql = " select distinct(b.id) as mxid,a.id,a.billcode from  C_ContractApproval a\r\n" +
                                   "    left join  C_ContractSettleMoney b on b.sheetpointer_xid=a.id\r\n" +
                                   "    left join AD_CHECKDOC c on c.DOCUMENTID=a.ID\r\n" +
                                   "    left join AD_NODE n on c.NEXTNODE_XID=n.ID\r\n" +
                                   "    where b.PayDate between getdate()\r\n" +
                                   "    and  getdate()+{0}\r\n" +
                                   "    and n.NodeType = 'End' and c.doctablename='C_ContractApproval' and not exists(select 1 from ad_notice where  RECORDID=a.ID)";

                // Oracle compares yyyymmdd strings, so with {0} = 7 the window covers whole days
                // from today to seven days ahead. The SQL Server text instead compares full
                // datetimes starting from the current moment.
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    warningSql =   "select distinct(b.id) as mxid,a.id,a.billcode from  C_ContractApproval a\r\n" +
                                   "    left join  C_ContractSettleMoney b on b.sheetpointer_xid=a.id\r\n" +
                                   "    left join AD_CHECKDOC c on c.DOCUMENTID=a.ID\r\n" +
                                   "    left join AD_NODE n on c.NEXTNODE_XID=n.ID\r\n" +
                                   "    where to_char(b.PayDate,'yyyymmdd') between to_char(sysdate,'yyyymmdd')\r\n" +
                                   "    and  to_char(sysdate+{0},'yyyymmdd')\r\n" +
                                   "    and n.NodeType = 'End' and c.doctablename='C_ContractApproval' and not exists(select 1 from ad_notice where  RECORDID=a.ID)";
                }

                result = GetWarningInfo(warningSql);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception type and stack are replaced by
                // a plain Exception.
                throw new Exception(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 收文预警
        /// </summary>
        public bool ShowReceiveDocWarning()
        {
            bool result = true;

            return result;
        }

        /// <summary>
        /// /获取预警
        /// </summary>
        /// <param name="bussinessSql"></param>
        public bool GetWarningInfo(string bussinessSql)
        {
            // The task filter is fixed to the 合同期限预警 expression, so any query passed in is paired
            // with that definition. Only the first row returned is read below.
            string sql = " select WARNINGTITLE,WARNINGCONTENT,DEADLINE,u.NAME,e.ID,e.DOCUMENTTYPE,e.SHEETWINDOWNAME \r\n" +
                         " from AD_EARLYWARNING e\r\n" +
                         " left join D_USER u on u.ID=e.OPERATORCODE_XID  \r\n" +
                         " left join AD_SERVERTASK s on e.TASKNAME_XID=s.ID\r\n" +
                         " where s.RUNEXPRESSION='合同期限预警' and s.ENABLERUN='Y'";

            using (DataSet dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql))
            {
                bool TableBool = dt != null && dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0;
                if (TableBool)
                {
                    DataTable warningDataTable = dt.Tables[0];

                    string warningTitle = warningDataTable.Rows[0]["WARNINGTITLE"].ToString();
                    string warningContent = warningDataTable.Rows[0]["WARNINGCONTENT"].ToString();
                    string deadLine = warningDataTable.Rows[0]["DEADLINE"].ToString();
                    string doctype = warningDataTable.Rows[0]["DOCUMENTTYPE"].ToString();
                    string sheetWindowName = warningDataTable.Rows[0]["SHEETWINDOWNAME"].ToString();
                    string warnid = warningDataTable.Rows[0]["ID"].ToString();
                    // DEADLINE holds day counts separated by '|'. For 30|7, the query runs with 30
                    // and then with 7, each piece substituted unchanged into {0}.
                    string[] yjArray = deadLine.Split('|');
                    for (int i=0;i<yjArray.Length;i++)
                    {
                        string querySql = string.Format(bussinessSql, yjArray[i]);
                        DataTable tempXmTab = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, querySql).Tables[0];
                        bool tableBool = tempXmTab.Rows.Count > 0;
                        if (tableBool)
                        { 
                            for (int j = 0; j < tempXmTab.Rows.Count; j++)
                            {
                                string mainID = tempXmTab.Rows[j]["ID"].ToString();
                                string billcode = tempXmTab.Rows[j]["billcode"].ToString();

                                // Each notice is valid from today through 15 days later, and
                                // OperationDate reuses today's date.
                                string beginDate = DateTime.Now.ToString("yyyy-MM-dd");

                                string endDate = DateTime.Now.AddDays(15).ToString("yyyy-MM-dd");
                                // The content expression is evaluated on the contract's main card
                                // from the definition's sheet window. If evaluation fails, the
                                // text returned is the error message, prefixed with the result
                                // type.
                                string notice = GetWarningContent(sheetWindowName, warningContent, mainID);

                                NameValueCollection initValue = new NameValueCollection();
                                initValue.Add("Theme", warningTitle);
                                initValue.Add("Notice", notice);
                                initValue.Add("BeginDate", beginDate);
                                initValue.Add("EndDate", endDate);
                                initValue.Add("OperationDate", beginDate);
                                initValue.Add("Sign", "Y");
                                initValue.Add("NoticeType", "预警信息");
                                initValue.Add("PublishMan_xID", "0");
                                initValue.Add("CreateBySystem", "Y");
                                // RecordID ties the notice to the contract, which is what the
                                // warning query's not-exists clause checks.
                                initValue.Add("RecordID", mainID.ToString());
                                initValue.Add("DocType", doctype);
                                initValue.Add("BillCode", billcode);
                                initValue.Add("OperatorCode_xID", "0");
                                initValue.Add("EventType", "6");
                                initValue.Add("EventName", "ShowWarnings");
                                initValue.Add("PublishTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                                // The created object is cast with as, so if CreateSingle returns
                                // another type, noticeObj is null and the recipient calls below
                                // throw.
                                AbstractDomainObject o = RunServerFunction.DBFunction.CreateSingle("AD_NOTICE", initValue,null);

                                //添加数据成功后，消息内容传入
                                AD_NOTICE noticeObj = o as AD_NOTICE;

                                ///写入预警接收人（组织机构）
                                bool resultOrg = GetReicUserByOrg(noticeObj.ID.ToString(), warnid);

                                ///写入接收人员（条件）
                                bool resultExp = GetReicUserByExp(noticeObj.ID.ToString(), warnid, sheetWindowName, mainID);

                                // Either helper returning false aborts the run with an exception,
                                // which also stops notices for the remaining contracts and
                                // deadlines.
                                if (resultOrg == false || resultExp == false)
                                {
                                    throw new Exception("获取预警接收人员错误！");
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        public bool GetReicUserByOrg(string parentdocid, string parentwarnid)
        {
            // parentwarnid is the warning definition ID and is concatenated into the SQL unquoted
            // as a number.
            string sql = "select SENDEE_XID  from AD_EARLYWARNINGRIGHTS where SHEETPOINTER_XID=" + parentwarnid+"";
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            bool tableBool = dt.Rows.Count > 0;
            if (tableBool)
            {
                for (int com = 0; com < dt.Rows.Count; com++)
                {
                    ///写入接收人
                    NameValueCollection publishUser = new NameValueCollection();
                    // One unconfirmed (ConfirmSign N) publish row is written per configured
                    // sendee, linked to the notice through SheetPointer_xID.
                    publishUser.Add("SheetPointer_xID", parentdocid);
                    publishUser.Add("To_UserCode_xID", dt.Rows[com]["SENDEE_XID"].ToString());
                    publishUser.Add("ConfirmSign", "N");

                    AbstractDomainObject noticeUserObj = RunServerFunction.DBFunction.CreateSingle("AD_NOTICEPUBLISH", publishUser, null);
                }
            }

            // The method returns true even when no sendee is configured.
            return true;
        }

        public bool GetReicUserByExp(string parentdocid, string parentwarnid, string sheetwinname,string recordID)
        {
            string sql = "select EXPRESSION  from AD_EarlyWarnRigExp where SHEETPOINTER_XID=" + parentwarnid + "";
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            bool tableBool = dt.Rows.Count > 0;
            if (tableBool)
            {
                for (int com = 0; com < dt.Rows.Count; com++)
                {
                    //写入人员预警
                    bool expBool = (dt.Rows[com]["EXPRESSION"].ToString().Length) > 0;
                    if (expBool)
                    {
                        string strPerson = GetWarningContent(sheetwinname, dt.Rows[com]["EXPRESSION"].ToString(), recordID);
                        ///写入接收人
                        NameValueCollection rightsuser = new NameValueCollection();
                        rightsuser.Add("SheetPointer_xID", parentdocid);
                        rightsuser.Add("To_UserCode_xID", strPerson);
                        rightsuser.Add("ConfirmSign", "N");

                        AbstractDomainObject noticeUserObj = RunServerFunction.DBFunction.CreateSingle("AD_NOTICEPUBLISH", rightsuser, null);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 通过表达式生成短信内容
        /// </summary>
        /// <param name="sheetWindowName">要取卡片主件的名称，在预警中获取</param>
        /// <param name="expression">短信模板表达式,类似这样：姓名是:XM,##!预算号是:YSH,##。</param>
        /// <param name="recordId">给定的卡片主件ID</param>
        /// <returns>生成的消息内容，如果生成通过短信表达式生成失败，返回短信表达式的内容。</returns>
        public string GetWarningContent(string sheetWindowName, string expression, string recordId)
        {
            PanExpressionValueType resultType = PanExpressionValueType.String;
            string message = "";
            object resultValue = null;
            var blResult = RunExpressionBySheetWindowMainCard(sheetWindowName, expression, recordId, ref resultValue, ref resultType, ref message);
            if (blResult)
            {
                // A non-empty message wins in both branches. On success it replaces the result
                // value. On failure it is prefixed with the result type's MainName and a
                // full-width colon, and a failure with no message yields an empty string.
                message = message == "" ? Convert.ToString(resultValue) : message;
            }
            else
            {
                message = message == "" ? Convert.ToString(message) : resultType.MainName() + "：" + message;
            }

            return message;
        }

        /// <summary>
        /// 使用一个给定了卡片主件ID的卡片显示控件表达式的方法，注意这是一个不用打开UI的计算表达式的方法。由于没有界面信息，
        /// 在表达式中使用@fieldName引用字段内容的表达式是不能使用的。
        /// </summary>
        /// <param name="sheetWindowName">要取卡片主件的名称</param>
        /// <param name="expression">表达式。</param>
        /// <param name="recordId">给定的卡片主件ID</param>
        /// <param name="resultValue">表达式计算结果，为对象类型</param>
        /// <param name="resultType">表达式计算完毕的结果类型</param>
        /// <param name="message">如果计算出错返回的信息</param>
        /// <returns>计算表达式是否正确。</returns>
        public bool RunExpressionBySheetWindowMainCard(string sheetWindowName, string expression, string recordId, ref object resultValue, ref PanSchemaSimpleExpression.PanExpressionValueType resultType, ref string message)
        {
            // A misconfigured sheet window name throws here and so stops the whole warning run.
            SelvaNo.Base.PanSheetWindow sheetWindow = SelvaNo.PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);
            if (sheetWindow == null)
                throw new Exception("None sheet window named " + sheetWindowName);
            ExpressionRunParameterCollection runLoginParameters = new ExpressionRunParameterCollection();
            // recordId must parse as a decimal. It is passed as the current record, together with
            // the running user's and role's codes, IDs and names.
            runLoginParameters.InitializeCommonParametersByCnName(RunServerFunction.CurrentUserCode, RunServerFunction.CurrentUserID, RunServerFunction.CurrentUserName, RunServerFunction.CurrentRoleCode, RunServerFunction.CurrentRoleID, RunServerFunction.CurrentRoleName, System.Convert.ToDecimal(recordId), "", "");

            // Only the main part's card is loaded, and Rows[0] requires the record to exist on it.
            PanCard card = sheetWindow.MainPartWindow.CardWindow.Card;
            DataTable dt1 = RunServerFunction.DBFunction.GetCardData(card.Name, Convert.ToDecimal(recordId));
            DataRow dr1 = dt1.Rows[0];
            FieldToValueCollection fieldAndValues = new FieldToValueCollection(card.Description);
            foreach (PanCardField cardfield in card.CardFields)
            {
                // Fields of type B become true only when the stored text is Y. Other fields pass
                // their raw column value, including DBNull.
                object value = PanCardFieldType.B == cardfield.Type ? (dr1[cardfield.Name].ToString() == "Y") : dr1[cardfield.Name];
                // Expressions address fields by their description, not by their column name.
                FieldToValue fieldToValue = new FieldToValue(cardfield.Description, PanEnumStringType.PanCardFieldTypeToExpressionValueType(cardfield.Type), value);
                fieldAndValues.Add(fieldToValue);
                // Fields with both DependentField and ValueSet also expose their <Name>_Xid column
                // as a Float value named <Description>_Xid.
                if (cardfield.DependentField != null && cardfield.ValueSet != null)
                {
                    if (cardfield.Name == "CreateCode")//出单人取当前制单人
                    {
                        FieldToValue fieldToBillID = new FieldToValue(cardfield.Description + "_Xid", PanExpressionValueType.Float, dr1[cardfield.Name + "_Xid"]);
                        fieldAndValues.Add(fieldToBillID);
                    }
                    else
                    {
                        FieldToValue fieldToBillID = new FieldToValue(cardfield.Description + "_Xid", PanExpressionValueType.Float, dr1[cardfield.Name + "_Xid"]);
                        fieldAndValues.Add(fieldToBillID);
                    }
                }
            }

            // Results and errors come back through the ref parameters, and the bool reports
            // whether evaluation succeeded.
            return RunServerFunction.SystemFunction.RunServerExpression(expression, runLoginParameters, fieldAndValues, PanExpressionRunType.InterfaceExpress, ref resultValue, ref resultType, ref message);
        }
    }
}
