/*
 * Finds approver user ids, and answers yes/no business checks, for approval workflows over budget,
 * payment, research-topic and contract documents. Each public method reads the current document
 * through the inherited CardName (used as its table name) and CurrentRecordID, and returns either
 * a comma-separated id string or a bool. The budget-based pickers share GetBudgetID, which turns a
 * docType code into budget account ids taken from the apply or pay link tables. The approver
 * pickers resolve responsible organizations or topic classes, load candidate rows, remove the
 * creator, travelers or earlier approvers, and prefer A-role over B-role candidates. Several
 * branch on PanEnvironment.SystemName, and every call rebuilds its SQL from the current record.
 */
using Nullables;
using PanSchema.DomainObject;
using AlveLix;
using PanServerExternalFunction;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BudgetManChecker
{
    /// <summary>
    /// The class carries PanExpressionClassAttr. Every public method below carries
    /// PanExpressionFunctionAttr with a category, a description and a string array of parameter
    /// labels; the private helpers carry no attribute.
    /// </summary>
    [PanExpressionClassAttr()]
    public class BudgetManagerChecker : SyviVo
    {
        #region 获取需要找预算归口部门负责人的预算

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, for
            // example O'Neil becomes O''Neil. A null input comes back as null. Only the parameters
            // passed through this helper get this treatment; ids and CardName are concatenated as
            // they are.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 根据支付单获取对应预算
        /// </summary>
        /// <returns></returns>
        private string GetBudgetIDByPay()
        {
            // Works in three lookups: the fund document type row configured for this record, then
            // the linking column on the current document, then the budget_xid on the linked source
            // document. The result is a single budget id, not a list.
            try
            {
                // The filter compares paycardname with CurrentRecordID as text, and only the first
                // matching row's cardname and RelationField are used.
                string Sql = "select cardname,RelationField from Rate_FundDocType where paycardname='" + CurrentRecordID.ToString() + "'";
                DataTable dtDocumentInfo = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
                if (dtDocumentInfo.Rows.Count == 0)
                {
                    // With no configuration row there is no way to find the linking column, so the
                    // method stops here with a message naming CardName.
                    throw new Exception(CardName + "未找到付款单据定义配置");
                }
                string cardname = dtDocumentInfo.Rows[0]["cardname"].ToString();
                string RelationField = dtDocumentInfo.Rows[0]["RelationField"].ToString();

                // The link column name is built by appending _xid to the configured RelationField;
                // for example, RelationField "ApplyDoc" reads column ApplyDoc_xid from the current
                // document's row.
                string Sql1 = "select " + RelationField + "_xid from " + CardName + " where id=" + CurrentRecordID.ToString();
                object obj = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, Sql1);

                // The id read in the previous step selects the row in the source table named by
                // the configuration's cardname. A null id is concatenated as empty text, which
                // leaves the where clause without a value.
                string Sql2 = "select budget_xid from " + cardname + " where id=" + (obj != null ? obj.ToString() : null);
                object objBudgetID = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, Sql2);
                return objBudgetID.ToString();
            }
            catch (Exception ex)
            {
                // Any failure in the lookups above is thrown again unchanged to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Collects the budgets reached through pay link rows. Each rate_docbudgetPay row that
        /// belongs to the current document (id plus table name) points to a rate_docbudgetApply
        /// row, and that row's budgetid_XID is taken. There is no grouping, so a budget referenced
        /// by two pay rows appears twice.
        /// </summary>
        private string GetBudgetIDByPay_NEW()
        {
            string budgets = "";
            // Both the record id and the table name must match, because record ids alone can
            // repeat across document tables.
            string Sql2 = "select a.* from rate_docbudgetApply a,rate_docbudgetPay b where a.id=b.docbudgetapplyid_XID and b.paymaindocid=" + CurrentRecordID.ToString() + " and b.paymaindoctablename='" + CardName + "'";
            DataTable dtBudget = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql2).Tables[0];
            for (int i = 0; i < dtBudget.Rows.Count; i++)
            {
                // Each id is followed by a comma; for example, budgets 11 and 12 build "11,12,".
                budgets += dtBudget.Rows[i]["budgetid_XID"].ToString() + ",";
            }
            // Trim then TrimEnd removes the trailing comma, giving "11,12". With no rows the
            // result is the empty string.
            budgets = budgets.Trim().TrimEnd(',');
            return budgets;
        }

        /// <summary>
        /// Maps a docType code to a comma-separated budget id list. "0" reads apply rows owned
        /// directly by the document; "1", "2" and "3" all read the pay-side links through
        /// GetBudgetIDByPay_NEW. Any other code throws. Callers put the result inside an SQL
        /// in(...) list and treat an empty result as an error.
        /// </summary>
        private string GetBudgetID(string docType)
        {
            string budgets = "";
            switch (docType)
            {
                case "0":
                    // The group by makes each budget appear once, unlike the pay path. For
                    // example, three apply rows on budgets 7, 7 and 9 yield "7,9".
                    string Sql = "select budgetid_XID from rate_docbudgetapply where MainDocID=" + CurrentRecordID.ToString() + " and MainDocTableName='" + CardName + "' group by budgetid_XID";
                    DataTable dtBudget = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
                    for (int i = 0; i < dtBudget.Rows.Count; i++)
                    {
                        // Column 0 is used because the query selects only budgetid_XID.
                        budgets += dtBudget.Rows[i][0].ToString() + ",";
                    }
                    break;
                case "1":
                    budgets = GetBudgetIDByPay_NEW();
                    break;
                case "2":
                    budgets = GetBudgetIDByPay_NEW();
                    break;
                case "3":
                    budgets = GetBudgetIDByPay_NEW();
                    break;
                default:
                    throw new Exception("输入参数不正确！");
            }
            // Trimming here covers the "0" branch, whose loop leaves a trailing comma. For the pay
            // branches the value is already trimmed, so this step changes nothing.
            budgets = budgets.Trim().TrimEnd(',');
            return budgets;
        }

        #region 预算相关选人

        /// <summary>
        /// 找到预算归口部门负责人，归口部门负责人审核、核定（多人）
        /// </summary>
        [PanExpressionFunctionAttr("预算审批人-预算", "根据单据处理方式找到预算归口部门负责人", new string[] { "处理方式(0:申请1:支付2:其他付款3:集中付款)" })]
        public string BMOrgCheckers(string docType)
        {
            // Returns the managers of the upper organizations (UpOrgName_xID) of every budget on
            // the document, joined with commas. Both "no budgets" and "no managers" throw instead
            // of returning empty text.
            string users = "";
            string BudgetID = GetBudgetID(docType);
            BudgetID = BudgetID.Trim().TrimEnd(',');
            if (BudgetID == "")
            {
                throw new Exception("未获取到单据预算信息！");
            }
            // The budget ids go straight into in(...), so they must be a comma-separated list of
            // numbers. Two budgets under the same upper organization produce that manager twice in
            // the result.
            string Sql = "select  b.manager_xid from Rate_BudgetAccount a,d_organization b where a.UpOrgName_xID=b.id and a.id in(" + BudgetID + ")";
            DataTable dtUsers = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
            for (int i = 0; i < dtUsers.Rows.Count; i++)
            {
                users += dtUsers.Rows[i]["manager_xid"].ToString() + ",";
            }
            users = users.Trim().TrimEnd(',');
            if (users == "")
            {
                throw new Exception("未获取到预算归口部门审批人！");
            }
            return users;
        }
        #endregion

        #region  预算相关指定审定人

        /// <summary>
        /// 找到预算归口负责人（多人）
        /// </summary>
        [PanExpressionFunctionAttr("指定审批人-预算", "找到预算归口负责人（多人）", new string[] { })]
        public string BudgetGKCheckers()
        {
            // SystemName selects the extra traveler rules used further down; every other value
            // gets the plain creator exclusion.
            string BUSINESSTYPE = AlveLix.PanEnvironment.SystemName;
            string users = "";
            string Code = "0";
            // Holds the responsible organization ids whose GKContrast rows supply the candidates.
            // It always gets at least one entry, and more only in the centralized-payment case.
            List<string> GkOrgName = new List<string>();

            //查找发起人
            string Sql_Applyman = "select * from " + CardName + " where  id=" + CurrentRecordID.ToString();
            // Row 0 of the current document is read without a count check, so the record must
            // exist. Its CreateCode_xid is the creator excluded from multi-person results.
            DataTable dtApplyman = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Applyman).Tables[0];
            Code = dtApplyman.Rows[0]["CreateCode_xid"].ToString();

            //找到审批表
            string Sql_Pay = "select id,CARDNAME,USETYPE,RELATIONFIELD from Rate_FundDocType where  PAYCARDNAME='" + CardName + "'";
            // The configuration is looked up with the current table as the pay card. No row means
            // the document is not a payment, and its own GkOrg_xID is used.
            DataTable dtPay = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Pay).Tables[0];
            if (dtPay.Rows.Count > 0)
            {
                //(CardName)审批表
                //找到审批表的使用类型--判断是否是集中付款
                string usetype = dtPay.Rows[0]["USETYPE"].ToString();
                // Centralized payment is detected by the configured usage type text. In that case
                // one payment covers many application documents, each with its own responsible
                // organization.
                if (usetype == "集中付款")
                {
                    string DocType_xIDID = dtApplyman.Rows[0]["DocType_xID"].ToString();
                    // The document's DocType_xID must match an id among the configuration rows
                    // just loaded for this pay card, otherwise datarows[0] has nothing to read.
                    DataRow[] datarows = dtPay.Select("id=" + DocType_xIDID);
                    string CardNameCN = datarows[0]["CARDNAME"].ToString();
                    // Every application row recorded in Rate_FundHistory against this payment
                    // contributes its GkOrg_xID, so the candidate organizations can be several.
                    string sqlFundHistory = "select a.* from " + CardNameCN + " a,Rate_FundHistory b  where a.id=b.ApplyDocID and b.sheetpointer_xid=" + CurrentRecordID.ToString();
                    DataTable datatablefundhistory = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlFundHistory).Tables[0];
                    for (int i = 0; i < datatablefundhistory.Rows.Count; i++)
                    {
                        GkOrgName.Add(datatablefundhistory.Rows[i]["GkOrg_xID"].ToString());
                    }
                }
                else
                {
                    // For a single-source payment, the column named by RELATIONFIELD plus _xID
                    // holds the linked application id. When it is empty the payment was made
                    // without an application, and the payment's own GkOrg_xID is used.
                    string RELATIONFIELD_ID = dtPay.Rows[0]["RELATIONFIELD"].ToString() + "_xID";
                    string RELATIONFIELD_VALUE = dtApplyman.Rows[0][RELATIONFIELD_ID].ToString();
                    if (RELATIONFIELD_VALUE == "")
                    {
                        GkOrgName.Add(dtApplyman.Rows[0]["GkOrg_xID"].ToString());
                    }
                    else
                    {
                        string CARDNAMECN = dtPay.Rows[0]["CARDNAME"].ToString();
                        // The linked application row is read from the configured CARDNAME table,
                        // and its GkOrg_xID replaces the payment's own.
                        string sql = "select * from " + CARDNAMECN + " where  id=" + RELATIONFIELD_VALUE;
                        DataTable dt1 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                        GkOrgName.Add(dt1.Rows[0]["GkOrg_xID"].ToString());
                    }
                }
            }
            else
            {
                GkOrgName.Add(dtApplyman.Rows[0]["GkOrg_xID"].ToString());
            }
            //查出业务归口
            string Sql_Com = "select  usercode_xid from GKContrast where orgcode_xid in (" + string.Join(",", GkOrgName) + ")";
            DataTable dtCom = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Com).Tables[0];
            // A single configured person is taken as is, even when that person is the creator, so
            // the step is never left without an approver.
            if (dtCom.Rows.Count == 1)
            {
                users += dtCom.Rows[0]["usercode_xid"].ToString() + ",";
            }
            else
            {
                for (int i = 0; i < dtCom.Rows.Count; i++)
                {
                    // The system name test sits inside the loop, so it is re-evaluated for each
                    // candidate row.
                    if (BUSINESSTYPE == "velrilia")
                    {
                        //找到发起人和人员是否相同
                        string travelerid = "";

                        //查询出所有的人员
                        switch (CardName)
                        {
                            case "Before_Engage":
                                // The traveler list is queried again for each candidate row. Only
                                // the two engage card names load travelers; any other table leaves
                                // travelerid empty.
                                travelerid = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select TravelerIDs from Before_EngageCL where sheetpointer_xid=" + CurrentRecordID.ToString()).ToString();
                                break;
                            case "After_Engage":
                                travelerid = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select TravelerIDs from After_EngageCL where sheetpointer_xid=" + CurrentRecordID.ToString()).ToString();
                                break;
                            default:
                                break;
                        }
                        // Splitting an empty string gives one empty element, so for non-engage
                        // documents the traveler check below excludes only candidates whose id is
                        // empty.
                        string[] travelers = travelerid.Split(',');
                        //应用一个还是第二个，制单人与负责领导相同，取下一个
                        if (!travelers.Contains(dtCom.Rows[i]["usercode_xid"].ToString()))
                        {
                            if (Code != dtCom.Rows[i]["usercode_xid"].ToString())
                            {
                                //取人
                                if (!users.Split(',').Contains(dtCom.Rows[i]["usercode_xid"].ToString()))
                                {
                                    users += dtCom.Rows[i]["usercode_xid"].ToString() + ",";
                                }
                            }
                        }
                    }
                    else
                    {
                        //取人
                        if (Code != dtCom.Rows[i]["usercode_xid"].ToString())
                        {
                            // Outside the special system, duplicates are not filtered, so a person
                            // mapped to two organizations is listed twice.
                            users += dtCom.Rows[i]["usercode_xid"].ToString() + ",";
                        }
                    }
                }
            }
            users = users.Trim().TrimEnd(',');
            //判断是否取到人
            if (users == "")
            {
                // Unlike BudgetGKCheckers2, this method throws instead of returning empty text
                // when every candidate was excluded.
                throw new Exception("未获取到预算归口部门审批人！");
            }
            return users;
        }


        /// <summary>
        /// 找到预算归口负责领导（多人）
        /// </summary>
        [PanExpressionFunctionAttr("指定审批人-预算", "找到预算归口负责领导（多人）", new string[] { })]
        public string BudgetGKCheckers2()
        {
            // Resolves the responsible organizations exactly as BudgetGKCheckers does, then reads
            // leaders from GKYZContrast, sorting them into an A-role list and a B-role list. The A
            // list wins when it is not empty. An empty result is returned as empty text instead of
            // throwing.
            string BUSINESSTYPE = AlveLix.PanEnvironment.SystemName;
            string users = "";
            string Code = "0";
            List<string> GkOrgName = new List<string>();
            #region 查询制单人，--找到B制单人如果相同则返回A制单人
            //查询出制单人
            string Sql_Applyman = "select * from " + CardName + " where  id=" + CurrentRecordID.ToString();
            DataTable dtApplyman = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Applyman).Tables[0];
            Code = dtApplyman.Rows[0]["CreateCode_xid"].ToString();
            #endregion
            #region --找到审批表
            string Sql_Pay = "select id,CARDNAME,USETYPE,RELATIONFIELD from Rate_FundDocType where  PAYCARDNAME='" + CardName + "'";
            DataTable dtPay = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Pay).Tables[0];
            if (dtPay.Rows.Count > 0)
            {
                //(CardName)审批表
                //找到审批表的使用类型--判断是否是集中付款
                string usetype = dtPay.Rows[0]["USETYPE"].ToString();
                if (usetype == "集中付款")
                {
                    string DocType_xIDID = dtApplyman.Rows[0]["DocType_xID"].ToString();
                    DataRow[] datarows = dtPay.Select("id=" + DocType_xIDID);
                    string CardNameCN = datarows[0]["CARDNAME"].ToString();
                    string sqlFundHistory = "select a.* from " + CardNameCN + " a,Rate_FundHistory b  where a.id=b.ApplyDocID and b.sheetpointer_xid=" + CurrentRecordID.ToString();
                    DataTable datatablefundhistory = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlFundHistory).Tables[0];
                    for (int i = 0; i < datatablefundhistory.Rows.Count; i++)
                    {
                        GkOrgName.Add(datatablefundhistory.Rows[i]["GkOrg_xID"].ToString());
                    }
                }
                else
                {
                    string RELATIONFIELD_ID = dtPay.Rows[0]["RELATIONFIELD"].ToString() + "_xID";
                    string RELATIONFIELD_VALUE = dtApplyman.Rows[0][RELATIONFIELD_ID].ToString();
                    if (RELATIONFIELD_VALUE == "")
                    {
                        GkOrgName.Add(dtApplyman.Rows[0]["GkOrg_xID"].ToString());
                    }
                    else
                    {
                        string CARDNAMECN = dtPay.Rows[0]["CARDNAME"].ToString();
                        string sql = "select * from " + CARDNAMECN + " where  id=" + RELATIONFIELD_VALUE;
                        DataTable dt1 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                        GkOrgName.Add(dt1.Rows[0]["GkOrg_xID"].ToString());
                    }
                }
            }
            else
            {
                GkOrgName.Add(dtApplyman.Rows[0]["GkOrg_xID"].ToString());
            }
            #endregion
            //查出归口负责领导
            List<string> users1 = new List<string>();
            List<string> users2 = new List<string>();
            string Sql_Com = "select  usercode_xid,IsARole,IsBRole from  GKYZContrast where orgcode_xid  in (" + string.Join(",", GkOrgName) + ")";
            DataTable dtCom = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Com).Tables[0];
            // With one configured leader, that leader is placed by role and the creator is not
            // excluded.
            if (dtCom.Rows.Count == 1)
            {
                if (dtCom.Rows[0]["IsARole"].ToString() == "Y")
                {
                    users1.Add(dtCom.Rows[0]["usercode_xid"].ToString());
                }
                else
                {
                    users2.Add(dtCom.Rows[0]["usercode_xid"].ToString());
                }
            }
            else
            {
                //需要注意A角与B角的区分
                for (int i = 0; i < dtCom.Rows.Count; i++)
                {
                    switch (BUSINESSTYPE)
                    {
                        case "velrilia":
                            //找到发起人和人员是否相同
                            //如果相同
                            //取下一个B角
                            if (Code != dtCom.Rows[i]["usercode_xid"].ToString())
                            {
                                string travelerid = "";
                                switch (CardName)
                                {
                                    case "Before_Engage":
                                        travelerid = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select TravelerIDs from Before_EngageCL where sheetpointer_xid=" + CurrentRecordID.ToString()).ToString();
                                        break;
                                    case "After_Engage":
                                        travelerid = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select TravelerIDs from After_EngageCL where sheetpointer_xid=" + CurrentRecordID.ToString()).ToString();
                                        break;
                                    default:
                                        break;
                                }
                                if (travelerid != "")
                                {
                                    string[] travelers = travelerid.Split(',');
                                    for (int j = 0; j < travelers.Length; j++)
                                    {
                                        // Each traveler's organization is looked up with one query
                                        // per traveler, and repeated for every candidate row. The
                                        // candidate is added only when some traveler's orgname_xid
                                        // equals the fixed value in the comparison below.
                                        string name = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select orgname_xid from d_user where id=" + travelers[j]).ToString();
                                        if (name == "100000422")
                                        {
                                            // A candidate is added only if it is not a traveler
                                            // and is not already in either list, which keeps both
                                            // lists free of duplicates.
                                            if (!travelers.Contains(dtCom.Rows[i]["usercode_xid"].ToString()) && !users1.Contains(dtCom.Rows[i]["usercode_xid"].ToString()) && !users2.Contains(dtCom.Rows[i]["usercode_xid"].ToString()))
                                            {
                                                if (dtCom.Rows[i]["IsARole"].ToString() == "Y")
                                                {

                                                    users1.Add(dtCom.Rows[i]["usercode_xid"].ToString());
                                                }
                                                else
                                                {

                                                    users2.Add(dtCom.Rows[i]["usercode_xid"].ToString());
                                                }
                                            }
                                        }
                                    }
                                    // The A-role and B-role users are taken from the first
                                    // matching rows of the whole table, not from the current row,
                                    // so this adjustment gives the same answer on every loop pass.
                                    DataRow[] datarowsARole = dtCom.Select(" IsARole='Y' ");
                                    DataRow[] datarowsBRole = dtCom.Select(" IsBRole='Y' ");
                                    string aRoleUser = datarowsARole.Length > 0 ? datarowsARole[0]["usercode_xid"].ToString() : "";
                                    // When the A-role leader is a traveler, all A candidates are
                                    // dropped and the first B-role leader is used, unless that
                                    // leader is the creator or is already present.
                                    if (aRoleUser != "" && travelers.Contains(aRoleUser))
                                    {
                                        users1.Clear();
                                        if (datarowsBRole.Length > 0 && Code != datarowsBRole[0]["usercode_xid"].ToString() && !users2.Contains(datarowsBRole[0]["usercode_xid"].ToString()))
                                        {
                                            users2.Add(datarowsBRole[0]["usercode_xid"].ToString());
                                        }
                                    }
                                    else if (aRoleUser != "" && aRoleUser != Code)
                                    {
                                        users2.Clear();
                                        if (!users1.Contains(aRoleUser))
                                        {
                                            users1.Add(aRoleUser);
                                        }
                                    }
                                }
                                else
                                {
                                    // With no travelers, each non-creator leader is sorted by
                                    // role. This inner creator check repeats the outer one and
                                    // changes nothing.
                                    if (Code != dtCom.Rows[i]["usercode_xid"].ToString())
                                    {
                                        if (dtCom.Rows[i]["IsARole"].ToString() == "Y")
                                        {

                                            users1.Add(dtCom.Rows[i]["usercode_xid"].ToString());
                                        }
                                        else
                                        {

                                            users2.Add(dtCom.Rows[i]["usercode_xid"].ToString());
                                        }
                                    }
                                }

                            }
                            break;
                        default:
                            #region 取人

                            // Outside the special system, only the creator is excluded. For
                            // example, rows U1(A) and U2(B) with creator U1 give users1=[] and
                            // users2=[U2].
                            if (Code != dtCom.Rows[i]["usercode_xid"].ToString())
                            {
                                //取人
                                if (dtCom.Rows[i]["IsARole"].ToString() == "Y")
                                {

                                    users1.Add(dtCom.Rows[i]["usercode_xid"].ToString());
                                }
                                else
                                {

                                    users2.Add(dtCom.Rows[i]["usercode_xid"].ToString());
                                }
                            }
                            #endregion
                            break;
                    }

                }
            }
            //有A角取A角，否则取B角
            if (users1.Count > 0)
            {
                // A-role candidates take priority. B-role candidates are returned only when no A
                // candidate survived; if both lists are empty the result is empty text.
                users = string.Join(",", users1.ToArray());
            }
            else
            {
                users = string.Join(",", users2.ToArray());
            }
            return users;
        }

        /// <summary>
        /// 财务主任审批过滤
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人", "财务主任审批过滤", new string[] { })]
        public string TreasurerCheck()
        {
            // Returns the members of the finance-director workflow role. With several members, the
            // document's creator and the most recent approver at the responsible-department head
            // review node are left out.
            List<string> users = new List<string>();
            //取业务制单人
            string CreateField = "CreateCode_xid";
            // Budget transmit documents store their originator in ApplyCode_xID instead of
            // CreateCode_xid.
            if (CardName == "Rate_BudgetTransmit")
            {
                CreateField = "ApplyCode_xID";
            }
            string Sql_Applyman = "select " + CreateField + " from " + CardName + " where  id=" + CurrentRecordID.ToString();
            DataTable dt_Comman = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Applyman).Tables[0];
            string Code = dt_Comman.Rows[0][CreateField].ToString();
            //取归口部门负责人审核环节最近的审批人
            string GKChecker = "0";
            // The inner query orders check records by id descending, and rownum<2 keeps only the
            // top row, so only the latest approver at that named node counts.
            string Sql_GK = "select * from (select b.APPROVEDUSER_XID  from ad_checkdoc a left join ad_checkinfo b on a.id = b.SHEETPOINTER_XID left join ad_node c on b.NODE_XID = c.id where c.NODENAME = '归口部门负责人审核' and a.DOCTABLENAME='" + CardName + "' and a.DOCUMENTID=" + CurrentRecordID.ToString() + " order  by  b.id desc) where rownum<2";
            DataTable dtGK = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_GK).Tables[0];
            if (dtGK.Rows.Count > 0)
            {
                // When the node has no record, GKChecker stays "0", which matches no real user id,
                // so only the creator is filtered.
                GKChecker = dtGK.Rows[0]["APPROVEDUSER_XID"].ToString();
            }
            string Sql = @"select a.UserCode_xID from AD_WorkFlowRole a,AD_WorkFlowRelation b where a.RelationName_xid=b.id and b.RELATIONNAME='财务主任'";
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
            //取特定角色的人，如果只有一个人则直接返回，不需要判断制单人与审核人
            if (dt.Rows.Count == 1)
            {
                // A single role member is returned even if that member is the creator or the
                // previous approver.
                users.Add(dt.Rows[0]["UserCode_xID"].ToString());
            }
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Both exclusions use exact string comparison of the id text. If every member
                    // is excluded, the method returns empty text.
                    if (Code != dt.Rows[i]["UserCode_xID"].ToString() && dt.Rows[i]["UserCode_xID"].ToString() != GKChecker)
                    {
                        users.Add(dt.Rows[i]["UserCode_xID"].ToString());
                    }
                }
            }
            return string.Join(",", users.ToArray());
        }


        /// <summary>
        /// 课题归口审批人审批
        /// </summary>
        [PanExpressionFunctionAttr("指定审批人-课题分类", "课题分类归口审批人审批", new string[] { })]
        public string TopicGKChecker()
        {
            // Resolves the document's topic classification, creator and topic charger, then reads
            // the responsible-checker rows for that classification. A/B and traveler rules apply
            // only when there is more than one checker and the special system name is set. Finally
            // the creator is removed from any list longer than one.
            string BUSINESSTYPE = AlveLix.PanEnvironment.SystemName;
            List<string> users = new List<string>();
            string CreateCode = "0";
            string TopicCode = "0";
            string TopicClassfiy = "0";
            // TopicChargeID keeps "0" on the two branches that read the classification directly,
            // so the charger check below then compares against "0".
            string TopicChargeID = "0";

            DataTable dtBill;
            // The split and the ZXJFJHBB cards store the classification on the document itself.
            // Their column names differ in spelling (Classfiy and Classify), which is why there
            // are two branches.
            if (CardName == "Rate_BudgetSplit")
            {
                dtBill = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicClassfiy_xID,CreateCode_xID from " + CardName + " where  id=" + CurrentRecordID.ToString()).Tables[0];
                CreateCode = dtBill.Rows[0]["CreateCode_xID"].ToString();
                TopicClassfiy = dtBill.Rows[0]["TopicClassfiy_xID"].ToString();
            }
            else if (CardName == "Rate_ZXJFJHBB")
            {
                dtBill = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicClassify_xID,CreateCode_xID from " + CardName + " where  id=" + CurrentRecordID.ToString()).Tables[0];
                CreateCode = dtBill.Rows[0]["CreateCode_xID"].ToString();
                TopicClassfiy = dtBill.Rows[0]["TopicClassify_xID"].ToString();
            }
            else
            {
                if (CardName == "Rate_BudgetTopicWBDZ")
                {
                    // The WBDZ card reaches its topic through a chain: WBDZ row, then split
                    // account, then split line TopicCode_xID, then the topic's BillCode, then the
                    // cost item line whose FCostsItemLC equals that bill code. The id of that cost
                    // item line becomes TopicCode.
                    DataTable dttopicid = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicCode_xID from Rate_BudgetSplitL where id=(select a.SplitID_xID from Rate_BudgetSplitAccount a,Rate_BudgetTopicWBDZ b where a.id=b.SplitCode_xID and b.id=" + CurrentRecordID.ToString() + ")").Tables[0];
                    string topicid = dttopicid.Rows[0]["TopicCode_xID"].ToString();
                    DataTable dtcostsid = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from D_FinanceCostsItemL where FCostsItemLC=(select BillCode from Rate_BudgetTopic where id=" + topicid + ")").Tables[0];
                    TopicCode = dtcostsid.Rows[0]["id"].ToString();
                    CreateCode = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select CreateCode_xID from Rate_BudgetTopicWBDZ where id=" + CurrentRecordID.ToString()).ToString();
                }
                else
                {
                    // Other cards hold the cost item id in a topic column whose name depends on
                    // the card: AfterTopicName_xID for After_ResearchFunds, TopicCode_xID for
                    // Rate_BudgetTopicPTPF, and TopicName_xID otherwise.
                    string TopicName_xID = "TopicName_xID";
                    if (CardName == "After_ResearchFunds")
                    {
                        TopicName_xID = "AfterTopicName_xID";
                    }
                    else if (CardName == "Rate_BudgetTopicPTPF")
                    {
                        TopicName_xID = "TopicCode_xID";
                    }
                    dtBill = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select " + TopicName_xID + ",CreateCode_xID from " + CardName + " where  id=" + CurrentRecordID.ToString()).Tables[0];
                    TopicCode = dtBill.Rows[0][TopicName_xID].ToString();
                    CreateCode = dtBill.Rows[0]["CreateCode_xID"].ToString();
                }
                // The cost item line supplies both the classification used to find checkers and
                // the topic charger used for the A/B switch.
                DataTable dtTopic = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicClassify_xID,TopicCharger_xID from D_FinanceCostsItemL where  id=" + TopicCode).Tables[0];
                TopicClassfiy = dtTopic.Rows[0]["TopicClassify_xID"].ToString();
                TopicChargeID = dtTopic.Rows[0]["TopicCharger_xID"].ToString();
            }

            string sql = "select * from GKContrast_Topic where  TopicClassfiy_xID=" + TopicClassfiy;
            DataTable dtUserChecker = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            for (int i = 0; i < dtUserChecker.Rows.Count; i++)
            {
                users.Add(dtUserChecker.Rows[i]["CheckName_xID"].ToString());
            }
            //取特定角色的人，如果只有一个人则直接返回，不需要判断制单人与审核人
            if (users.Count > 1)
            {
                // In the special system, the candidate list is rebuilt from A-role rows only. It
                // switches to B-role rows when the creator or the topic charger is among the
                // A-role checkers.
                if (BUSINESSTYPE == "velrilia")
                {
                    users.Clear();
                    DataRow[] datarows = dtUserChecker.Select(" IsARole='Y' ");
                    for (int i = 0; i < datarows.Length; i++)
                    {
                        users.Add(datarows[i]["CheckName_xID"].ToString());
                    }
                    if (users.Contains(CreateCode) || users.Contains(TopicChargeID))
                    {
                        users.Clear();
                        DataRow[] datarows1 = dtUserChecker.Select(" IsBRole='Y' ");
                        for (int i = 0; i < datarows1.Length; i++)
                        {
                            users.Add(datarows1[i]["CheckName_xID"].ToString());
                        }
                    }
                    //判断费用报销
                    switch (CardName)
                    {
                        // Only research-fund reimbursement cards load travelers. Both card names
                        // share one branch, and the nested switch then picks the matching detail
                        // table.
                        case "Before_ResearchFunds":
                        case "After_ResearchFunds":
                            string tID = "";
                            DataTable dtbd = new DataTable();
                            switch (CardName)
                            {
                                case "Before_ResearchFunds":
                                    dtbd = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TravelerIDs from Before_ResearchFundsCL where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                                    break;
                                case "After_ResearchFunds":
                                    dtbd = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TravelerIDs from After_ResearchFundsCL where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                                    break;
                                default:
                                    break;
                            }
                            if (dtbd.Rows.Count > 0)
                            {
                                tID = dtbd.Rows[0][0].ToString();
                            }
                            if (tID != "")
                            {
                                string[] Test = tID.Split(',');
                                for (int z = 0; z < Test.Length; z++)
                                {
                                    string name = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select orgname_xid from d_user where id=" + Test[z]).ToString();
                                    if (name == "100000422")
                                    {
                                        // If a traveler in the organization matched by the fixed
                                        // value below is a current candidate, the list is replaced
                                        // by all B-role checkers.
                                        if (users.Contains(Test[z]))
                                        {
                                            users.Clear();
                                            DataRow[] datarows1 = dtUserChecker.Select(" IsBRole='Y' ");
                                            for (int m = 0; m < datarows1.Length; m++)
                                            {
                                                users.Add(datarows1[m]["CheckName_xID"].ToString());
                                            }
                                        }
                                    }
                                }
                                DataRow[] ss = dtUserChecker.Select(" IsARole='Y' ");
                                // This step expects at least one A-role and one B-role row. If the
                                // first A-role checker is any traveler, the result becomes only
                                // the first B-role checker.
                                if (Test.Contains(ss[0]["CheckName_xID"].ToString()))
                                {
                                    users.Clear();
                                    users.Add(dtUserChecker.Select(" IsBRole='Y' ")[0]["CheckName_xID"].ToString());
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            if (users.Count > 1)
            {
                // List.Remove drops only the first occurrence of the creator, and only when more
                // than one candidate remains, so a sole checker is kept even if it is the creator.
                users.Remove(CreateCode);
            }
            return string.Join(",", users.ToArray());
        }

        /// <summary>
        /// 指定审批人方法
        /// </summary>
        /// <param name="nodeid">环节id</param>
        /// <param name="userrole">流程角色</param>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人", "过滤审批通过人", new string[] { })]
        public string SpecialCheck(string nodeid, string userrole)
        {
            // Returns members of the workflow role named by userrole, excluding the document's
            // creator and everyone already recorded as approved at node nodeid. For example, role
            // members A, B and C, creator A and approver B give "C".
            List<string> users = new List<string>();
            List<string> userCheckers = new List<string>();
            List<string> userCheckersall = new List<string>();

            string CreateField = "CreateCode_xid";
            if (CardName == "Rate_BudgetTransmit")
            {
                CreateField = "ApplyCode_xID";
            }
            string sql1 = "select " + CreateField + " from " + CardName + " where  id=" + CurrentRecordID.ToString();
            DataTable dtuserCheckers = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
            string userchecker = dtuserCheckers.Rows[0][CreateField].ToString();
            string checkuser = "0";
            // The creator is seeded into the exclusion list before the approvers are added.
            userCheckers.Add(userchecker);
            // nodeid is inserted without quotes, so it must be a numeric node id. Rows come newest
            // first, but the order does not affect the exclusion list.
            string sql = "select b.APPROVEDUSER_XID,b.ISAPPROVED,B.ISUSING  from ad_checkdoc a left join ad_checkinfo b on a.id = b.SHEETPOINTER_XID left join ad_node c on b.NODE_XID = c.id where c.id = " + nodeid + " and a.DOCTABLENAME='" + CardName + "' and a.DOCUMENTID=" + CurrentRecordID.ToString() + " order  by  b.id desc";
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Only records that are both approved and still in use (both flags "Y") count.
                    // Rejected or superseded records do not exclude anyone.
                    if ((dt.Rows[i]["ISAPPROVED"].ToString() == "Y") && (dt.Rows[i]["ISUSING"].ToString() == "Y"))
                    {
                        checkuser = dt.Rows[i]["APPROVEDUSER_XID"].ToString();
                        userCheckers.Add(checkuser);
                    }
                }
            }

            DataTable Leaders = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select a.USERCODE_XID from AD_WorkFlowRole a left join AD_WorkFlowRelation b on b.id=a.RELATIONNAME_XID where b.RELATIONNAME='" + EscapeSqlText(userrole) + "'").Tables[0];
            // A single role member is returned without any exclusion.
            if (Leaders.Rows.Count == 1)
            {
                users.Add(Leaders.Rows[0]["UserCode_xID"].ToString());
            }
            else
            {
                for (int i = 0; i < Leaders.Rows.Count; i++)
                {
                    userCheckersall.Add(Leaders.Rows[i]["UserCode_xID"].ToString());
                }
                // The set difference keeps the role's own order, and the result can be empty text
                // when every member is excluded.
                string[] differentlist = userCheckersall.Where(c => !userCheckers.Contains(c)).ToArray();
                for (int j = 0; j < differentlist.Length; j++)
                {
                    users.Add(differentlist[j].ToString());
                }
            }
            return string.Join(",", users.ToArray());
        }

        /// <summary>
        /// 课题归口分管领导审批
        /// </summary>
        [PanExpressionFunctionAttr("指定审批人-课题分类", "课题分类归口分管领导审批", new string[] { })]
        public string TopicGKLeaderChecker()
        {
            // Follows TopicGKChecker with three differences: there is no ZXJFJHBB branch,
            // candidates come from GKYZContrast_Topic, and the A/B and traveler rules run whenever
            // the special system name is set, even with a single candidate.
            string BUSINESSTYPE = AlveLix.PanEnvironment.SystemName;
            List<string> users = new List<string>();
            string CreateCode = "0";
            string TopicCode = "0";
            string TopicClassfiy = "0";
            string TopicChargeID = "0";

            DataTable dtBill;
            if (CardName == "Rate_BudgetSplit")
            {
                dtBill = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicClassfiy_xID,CreateCode_xID from " + CardName + " where  id=" + CurrentRecordID.ToString()).Tables[0];
                CreateCode = dtBill.Rows[0]["CreateCode_xID"].ToString();
                TopicClassfiy = dtBill.Rows[0]["TopicClassfiy_xID"].ToString();
            }
            else
            {
                if (CardName == "Rate_BudgetTopicWBDZ")
                {
                    DataTable dttopicid = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicCode_xID from Rate_BudgetSplitL where id=(select a.SplitID_xID from Rate_BudgetSplitAccount a,Rate_BudgetTopicWBDZ b where a.id=b.SplitCode_xID and b.id=" + CurrentRecordID.ToString() + ")").Tables[0];
                    string topicid = dttopicid.Rows[0]["TopicCode_xID"].ToString();
                    DataTable dtcostsid = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from D_FinanceCostsItemL where FCostsItemLC=(select BillCode from Rate_BudgetTopic where id=" + topicid + ")").Tables[0];
                    TopicCode = dtcostsid.Rows[0]["id"].ToString();
                    CreateCode = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select CreateCode_xID from Rate_BudgetTopicWBDZ where id=" + CurrentRecordID.ToString()).ToString();
                }
                else
                {
                    string TopicName_xID = "TopicName_xID";
                    if (CardName == "After_ResearchFunds")
                    {
                        TopicName_xID = "AfterTopicName_xID";
                    }
                    else if (CardName == "Rate_BudgetTopicPTPF")
                    {
                        TopicName_xID = "TopicCode_xID";
                    }
                    dtBill = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select " + TopicName_xID + ",CreateCode_xID from " + CardName + " where  id=" + CurrentRecordID.ToString()).Tables[0];
                    TopicCode = dtBill.Rows[0][TopicName_xID].ToString();
                    CreateCode = dtBill.Rows[0]["CreateCode_xID"].ToString();
                }
                DataTable dtTopic = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TopicClassify_xID,TopicCharger_xID from D_FinanceCostsItemL where  id=" + TopicCode).Tables[0];
                TopicClassfiy = dtTopic.Rows[0]["TopicClassify_xID"].ToString();
                TopicChargeID = dtTopic.Rows[0]["TopicCharger_xID"].ToString();
            }

            // This table's classification column is spelled TopicClassify_xID, unlike the
            // TopicClassfiy_xID used in GKContrast_Topic.
            string sql = "select * from GKYZContrast_Topic where  TopicClassify_xID=" + TopicClassfiy;
            DataTable dtUserChecker = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            for (int i = 0; i < dtUserChecker.Rows.Count; i++)
            {
                users.Add(dtUserChecker.Rows[i]["CheckName_xID"].ToString());
            }
            // No candidate-count guard precedes this block, so in the special system a single
            // configured leader without the A-role flag is dropped here.
            if (BUSINESSTYPE == "velrilia")
            {
                users.Clear();
                DataRow[] datarows = dtUserChecker.Select(" IsARole='Y' ");
                for (int i = 0; i < datarows.Length; i++)
                {
                    users.Add(datarows[i]["CheckName_xID"].ToString());
                }
                if (users.Contains(CreateCode) || users.Contains(TopicChargeID))
                {
                    users.Clear();
                    DataRow[] datarows1 = dtUserChecker.Select(" IsBRole='Y' ");
                    for (int i = 0; i < datarows1.Length; i++)
                    {
                        users.Add(datarows1[i]["CheckName_xID"].ToString());
                    }
                }
                //判断费用报销
                switch (CardName)
                {
                    case "Before_ResearchFunds":
                    case "After_ResearchFunds":
                        string tID = "";
                        DataTable dtbd = new DataTable();
                        switch (CardName)
                        {
                            case "Before_ResearchFunds":
                                dtbd = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TravelerIDs from Before_ResearchFundsCL where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                                break;
                            case "After_ResearchFunds":
                                dtbd = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select TravelerIDs from After_ResearchFundsCL where sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
                                break;
                            default:
                                break;
                        }
                        if (dtbd.Rows.Count > 0)
                        {
                            tID = dtbd.Rows[0][0].ToString();
                        }
                        if (tID != "")
                        {
                            string[] Test = tID.Split(',');
                            for (int z = 0; z < Test.Length; z++)
                            {
                                string name = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select orgname_xid from d_user where id=" + Test[z]).ToString();
                                if (name == "100000422")
                                {
                                    if (users.Contains(Test[z]))
                                    {
                                        users.Clear();
                                        DataRow[] datarows1 = dtUserChecker.Select(" IsBRole='Y' ");
                                        for (int m = 0; m < datarows1.Length; m++)
                                        {
                                            users.Add(datarows1[m]["CheckName_xID"].ToString());
                                        }
                                    }
                                }
                            }
                            DataRow[] ss = dtUserChecker.Select(" IsARole='Y' ");
                            // As in TopicGKChecker, a traveling first A-role leader is replaced by
                            // the first B-role leader only. Both selections expect at least one
                            // matching row.
                            if (Test.Contains(ss[0]["CheckName_xID"].ToString()))
                            {
                                users.Clear();
                                users.Add(dtUserChecker.Select(" IsBRole='Y' ")[0]["CheckName_xID"].ToString());
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            if (users.Count > 1)
            {
                // The creator is removed only while more than one leader remains.
                users.Remove(CreateCode);
            }
            return string.Join(",", users.ToArray());
        }

        /// <summary>
        /// 预算项目负责人
        /// </summary>
        [PanExpressionFunctionAttr("预算审批人-预算", "根据单据处理方式找到预算项目负责人", new string[] { "处理方式(0:申请1:支付2:其他付款3:集中付款)" })]
        public string BMLeadCheckers(string docType)
        {
            // Returns the project leaders of every budget on the document. Each budget account
            // links to a cost item line, that line to project user sheets, and their detail rows
            // flagged IsLeader 'Y' supply the users.
            string users = "";
            string BudgetID = GetBudgetID(docType);
            BudgetID = BudgetID.Trim().TrimEnd(',');
            if (BudgetID == "")
            {
                throw new Exception("未获取到单据预算信息！");
            }
            // A leader on several of the document's budgets is repeated once per budget. An empty
            // outcome throws instead of returning blank text.
            string Sql = @"select d.USERNAME_XID from RATE_BUDGETACCOUNT a,D_FINANCECOSTSITEML b,D_BUDGETPROJUSER c,D_BUDGETPROJUSERL d where a.FCostsItemL_XID = b.id and c.FCostsItemLN_XID = b.id and c.id = d.SHEETPOINTER_XID and d.IsLeader='Y' and a.id in(" + BudgetID + @") ";
            DataTable dtUsers = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
            for (int i = 0; i < dtUsers.Rows.Count; i++)
            {
                users += dtUsers.Rows[i]["USERNAME_XID"].ToString() + ",";
            }
            users = users.Trim().TrimEnd(',');
            if (users == "")
            {
                throw new Exception("未获取到预算项目负责人！");
            }
            return users;
        }






        /// <summary>
        /// 获取特定部门
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人", "根据部门id找部门负责人", new string[] { "部门id，多个id请用逗号分隔" })]
        public string BMDeptManager(string deptid)
        {
            // deptid must be a comma-separated list of numeric organization ids, because it goes
            // straight into in(...). For example, "3,7" returns the managers of organizations 3
            // and 7.
            string users = "";
            try
            {
                deptid = deptid.Trim();
                string Sql = "select a.MANAGER_XID from D_ORGANIZATION  a  where  a.id in(" + deptid + ")";
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Organizations without a manager are skipped. If none has one, the exception
                    // message includes the ids that were searched.
                    if (dt.Rows[i]["MANAGER_XID"].ToString() != "")
                    {
                        users += dt.Rows[i]["MANAGER_XID"].ToString() + ",";
                    }
                }
                users = users.Trim().TrimEnd(',');
                if (users == "")
                {
                    throw new Exception("未找到" + deptid + "部门负责人");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return users;
        }


        /// <summary>
        /// 获取特定部门的分管领导
        /// </summary>
        /// <param name="deptid">部门xid</param>
        /// <param name="relationName">角色名称，一般是分管部门领导、分管临床领导、分管医教研领导、分管行政后勤领导</param>
        /// <returns>如果有该部门，且该部门对应角色下存在该角色，那么返回角色用户ID；有一个人就返回一个人ID（字符串类型），有多个人就返回多个人ID（字符串类型，逗号分割）</returns>
        [PanExpressionFunctionAttr("指定审批人", "获取特定部门的特定分管领导", new string[] { "部门xid和角色名称" })]
        public string BMFenGuanManager(string deptid, string relationName)
        {
            // Returns the users who hold the named workflow role for the given departments. It
            // also includes users mapped to descendant departments, but only where that mapping
            // allows child use.
            string users = "";
            try
            {
                //分管领导需要添加当前部门下级部门及其下级部门再下级部门数据（按规格表所讲，只做两级）
                deptid = deptid.Trim();//记录发起人科室ID，用于加载并配置科室同名的角色

                string[] deptids = deptid.Split(',');//拆分字符串，用于Sql语句in的查询
                List<string> childdept = new List<string>();//记录发起人科室及其下级科室下级科室ID
                for (int i = 0; i < deptids.Length; i++)
                {
                    // GetChildDeptIDs is called once per listed department and appends into the
                    // shared childdept list through ref, so children of all inputs accumulate
                    // together.
                    RunServerFunction.OrganizationFunction.GetChildDeptIDs(deptids[i], ref childdept, true);
                }

                // Mappings on the given departments always match. Mappings on child departments
                // match only with ChildCanUse 'Y'. When no children were found, the or clause is
                // omitted so no empty in() is produced.
                string Sql = string.Format(@"select a.USERCODE_XID from AD_WorkFlowRole a
                                left join AD_WorkFlowRoleDepart b on b.SHEETPOINTER_XID=a.ID
                                left join AD_WorkFlowRelation c on c.ID = a.RELATIONNAME_XID
                                where (b.ORGNAME_XID in({0}) {1}) and c.RELATIONNAME = '{2}'", deptid, childdept.Count > 0 ? "or (b.ORGNAME_XID in(" + string.Join(",", childdept) + ") and ChildCanUse='Y')" : "", EscapeSqlText(relationName));
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Blank user codes are ignored, and users matched through several departments
                    // are listed once per match.
                    if (!string.IsNullOrWhiteSpace(dt.Rows[i]["USERCODE_XID"].ToString()))
                    {
                        users += dt.Rows[i]["USERCODE_XID"].ToString() + ",";
                    }
                }
                users = users.Trim().TrimEnd(',');
                //判断是否取到人
                if (string.IsNullOrWhiteSpace(users))
                {
                    throw new Exception("未找到部门ID为(" + deptid + "," + string.Join(",", childdept) + ")，且流程角色为(" + relationName + ")的审批人，请检查流程定义");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return users;
        }

        /// <summary>
        /// 获取预算归口部门的流程角色中的特定角色
        /// </summary>
        /// <param name="docType">处理类型</param>
        /// <param name="relationName">流程角色名称</param>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人", "获取使用预算归口部门的流程角色中的特定角色", new string[] { "处理方式(0:申请1:支付2:其他付款3:集中付款),流程角色名称" })]
        public string BudgetGKOrgWorkFlowRole(string docType, string relationName)
        {
            // Returns members of the named workflow role who are mapped to the upper organizations
            // of the document's budgets. docType selects the budget source exactly as in
            // GetBudgetID.
            string users = "";
            try
            {
                string Sql = "";
                string budgetIDs = GetBudgetID(docType);
                budgetIDs = budgetIDs.Trim().TrimEnd(',');
                if (budgetIDs == "")
                {
                    throw new Exception("未获取到单据预算信息！");
                }
                List<string> upOrgNameID = new List<string>();
                //查询预算单据中科研归口部门
                DataTable dtbudget = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from rate_budgetaccount where id in(" + budgetIDs + ")").Tables[0];
                for (int i = 0; i < dtbudget.Rows.Count; i++)
                {
                    // Budgets without an upper organization contribute nothing. Repeated
                    // organizations stay in the list, which has no effect inside in(...).
                    if (dtbudget.Rows[i]["UpOrgName_xID"].ToString() != "")//判断当前预算单据中是否存在科研归口部门
                        upOrgNameID.Add(dtbudget.Rows[i]["UpOrgName_xID"].ToString());
                }
                Sql = @"select a.USERCODE_XID from AD_WorkFlowRole a
                                left join AD_WorkFlowRoleDepart b on b.SHEETPOINTER_XID=a.ID
                                left join AD_WorkFlowRelation c on c.ID = a.RELATIONNAME_XID
                                where b.ORGNAME_XID in(" + string.Join(",", upOrgNameID) + @")  and c.RELATIONNAME = '" + EscapeSqlText(relationName) + @"'";
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i]["USERCODE_XID"].ToString() != "")
                    {
                        users += dt.Rows[i]["USERCODE_XID"].ToString() + ",";
                    }
                }
                users = users.Trim().TrimEnd(',');
                //判断是否取到人
                if (users == "")
                {
                    throw new Exception("未找到审批人");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return users;
        }

        /// <summary>
        /// 获取特定部门的特定分管领导
        /// </summary>
        /// <param name="deptid">指定归口部门ID（逗号分割）</param>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人", "获取指定归口部门的非科研分管领导（已过滤AB角）", new string[] { "部门xid（字符串、多个用逗号分割）" })]
        public string GKBMFenGuanManager(string deptid)
        {
            // Picks responsible-organization leaders from GKYZCONTRAST for the given organization
            // ids. It splits them into A-role and B-role lists, then prefers leaders who have not
            // yet approved this document; in the special system it returns the A list or the B
            // list directly.
            string users = "";
            try
            {
                deptid = deptid.Trim();
                string Sql = "select USERCODE_XID,ISAROLE,ISBROLE from GKYZCONTRAST where ORGCODE_XID in (" + deptid + ")";
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
                // An organization list with no configured leaders stops the method immediately
                // with a message naming the ids.
                if (dt.Rows.Count == 0)
                {
                    throw new Exception("未找到部门ID为" + deptid + "的分管领导，请检查配置！");
                }
                List<string> users1 = new List<string>();
                List<string> users2 = new List<string>();
                // A sole leader is placed by role without loading the creator, so that leader is
                // never excluded as creator.
                if (dt.Rows.Count == 1)
                {
                    if (dt.Rows[0]["IsARole"].ToString() == "Y")
                    {

                        users1.Add(dt.Rows[0]["usercode_xid"].ToString());
                    }
                    else
                    {

                        users2.Add(dt.Rows[0]["usercode_xid"].ToString());
                    }
                }
                else
                {
                    #region 屏蔽分类
                    // The creator is read only when there are several leaders, and matching
                    // leaders are skipped before any other rule.
                    DataTable dtCom = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select CREATECODE_XID from " + CardName + " where ID=" + CurrentRecordID.ToString()).Tables[0];
                    string Code = dtCom.Rows[0]["CREATECODE_XID"].ToString();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i]["usercode_xid"].ToString().Equals(Code))
                        {
                            continue;
                        }
                        switch (AlveLix.PanEnvironment.SystemName)
                        {
                            case "velrilia":
                                //找到发起人和人员是否相同
                                //如果相同
                                //取下一个B角
                                string travelerid = "";
                                switch (CardName)
                                {
                                    case "Before_Engage":
                                        travelerid = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select TravelerIDs from Before_EngageCL where sheetpointer_xid=" + CurrentRecordID.ToString()).ToString();
                                        break;
                                    case "After_Engage":
                                        travelerid = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select TravelerIDs from After_EngageCL where sheetpointer_xid=" + CurrentRecordID.ToString()).ToString();
                                        break;
                                    default:
                                        break;
                                }
                                if (travelerid != "")
                                {
                                    string[] travelers = travelerid.Split(',');
                                    for (int j = 0; j < travelers.Length; j++)
                                    {
                                        string name = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select orgname_xid from d_user where id=" + travelers[j]).ToString();
                                        if (name == "100000422")
                                        {
                                            // Inside the traveler scan, a leader is added only
                                            // when some traveler belongs to the organization
                                            // matched by the fixed value, and the leader is
                                            // neither a traveler nor already listed.
                                            if (!travelers.Contains(dt.Rows[i]["USERCODE_XID"].ToString()) && !users1.Contains(dt.Rows[i]["USERCODE_XID"].ToString()) && !users2.Contains(dt.Rows[i]["USERCODE_XID"].ToString()))
                                            {
                                                if (dt.Rows[i]["IsARole"].ToString() == "Y")
                                                {
                                                    users1.Add(dt.Rows[i]["USERCODE_XID"].ToString());
                                                }
                                                else
                                                {
                                                    users2.Add(dt.Rows[i]["USERCODE_XID"].ToString());
                                                }
                                            }
                                        }
                                    }
                                    DataRow[] datarowsARole = dt.Select(" IsARole='Y' ");
                                    string aRoleUser = datarowsARole.Length > 0 ? datarowsARole[0]["USERCODE_XID"].ToString() : "";
                                    if (aRoleUser != "" && travelers.Contains(aRoleUser))
                                    {
                                        users1.Clear();
                                        // Unlike BudgetGKCheckers2, a traveling A-role leader here
                                        // brings in every B-role leader, with only duplicates
                                        // filtered.
                                        foreach (DataRow d in dt.Select(" IsBRole='Y' "))
                                        {
                                            if (!users2.Contains(d["USERCODE_XID"].ToString()))
                                            {
                                                users2.Add(d["USERCODE_XID"].ToString());
                                            }
                                        }
                                    }
                                    else if (aRoleUser != "" && aRoleUser != Code)
                                    {
                                        users2.Clear();
                                        if (!users1.Contains(aRoleUser))
                                        {
                                            users1.Add(aRoleUser);
                                        }
                                    }
                                }
                                else
                                {
                                    if (dt.Rows[i]["IsARole"].ToString() == "Y")
                                    {
                                        users1.Add(dt.Rows[i]["USERCODE_XID"].ToString());
                                    }
                                    else
                                    {
                                        users2.Add(dt.Rows[i]["USERCODE_XID"].ToString());
                                    }
                                }
                                break;
                            default:
                                if (dt.Rows[i]["IsARole"].ToString() == "Y")
                                {
                                    users1.Add(dt.Rows[i]["USERCODE_XID"].ToString());
                                }
                                else
                                {
                                    users2.Add(dt.Rows[i]["USERCODE_XID"].ToString());
                                }
                                break;
                        }
                    }
                    #endregion
                }
                // The special system returns at this point and skips the earlier-approver check
                // below. The result can be empty text.
                if (AlveLix.PanEnvironment.SystemName == "velrilia")
                {
                    if (users1.Count > 0)
                    {

                        foreach (string user in users1)
                        {
                            users += user + ",";
                        }
                    }
                    else
                    {
                        foreach (string user in users2)
                        {
                            users += user + ",";
                        }
                    }
                    users = users.Trim().TrimEnd(',');
                    return users;
                }
                #region 验证是否划过
                // Prior approvals are matched by the document's DocType and id, not by its table
                // name, and only records with ISAPPROVED 'Y' are loaded.
                string Code2 = string.Format(@"select b.APPROVEDUSER_XID,b.ISAPPROVED from ad_checkdoc a
                        left join ad_checkinfo b on a.ID=b.SHEETPOINTER_XID
                        where a.DOCTYPE='{0}' and DOCUMENTID = {1} and ISAPPROVED ='Y'", DocType, CurrentRecordID);
                dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Code2).Tables[0];
                if (users1.Count > 0)
                {
                    foreach (string user in users1)
                    {
                        // The DataTable filter compares APPROVEDUSER_XID with the user id as a
                        // bare number. An A-role leader is kept only if no approved record carries
                        // that id.
                        if (dt.Select(" APPROVEDUSER_XID =" + user).Length == 0)
                        {
                            users = users + user + ",";
                        }
                    }
                }
                users = users.Trim().TrimEnd(',');
                // A-role leaders who have not approved yet are returned first. For example, with
                // A=[U1] and B=[U2,U3], a prior approval by U1 moves the search to B.
                if (users.Length > 0)
                {
                    return users;
                }
                else
                {
                    foreach (string user in users2)
                    {
                        // Continuing that example, if U2 has also approved, only U3 remains and
                        // "U3" is returned.
                        if (dt.Select(" APPROVEDUSER_XID =" + user).Length == 0)
                        {
                            users = users + user + ",";
                        }
                    }
                    if (users.Length > 0)
                    {
                        return users.Trim().TrimEnd(',');
                    }
                }
                // When every candidate has already approved, all A-role and then all B-role
                // leaders are returned, for example "U1,U2,U3", so the result is never empty here.
                List<string> usersAll = new List<string>();
                usersAll.AddRange(users1);
                usersAll.AddRange(users2);
                foreach (string user in usersAll)
                {
                    users = users + user + ",";
                }
                return users.Trim().TrimEnd(',');
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取指定科研课题的分管领导
        /// </summary>
        /// <param name="ktID">课题分类ID</param>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人", "获取指定科研课题的分管领导（已过滤AB角）", new string[] { "课题xid（字符串、多个用逗号分割）" })]
        public string KYGKBMFenGuanManager(string ktID)
        {
            // Picks topic-class leaders from GKYZCONTRAST_TOPIC for the given classification ids,
            // splits them by role, and prefers those who have not yet approved this document.
            // There is no system-name or traveler rule in this method.
            string users = "";
            try
            {
                ktID = ktID.Trim();
                string Sql = "select CHECKNAME_XID,ISAROLE,ISBROLE from GKYZCONTRAST_TOPIC where TOPICCLASSIFY_XID in (" + ktID + ")";
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    throw new Exception("未找到课题ID为" + ktID + "的分管领导，请检查配置！");
                }
                List<string> users1 = new List<string>();
                List<string> users2 = new List<string>();
                if (dt.Rows.Count == 1)
                {
                    if (dt.Rows[0]["IsARole"].ToString() == "Y")
                    {
                        users1.Add(dt.Rows[0]["CHECKNAME_XID"].ToString());
                    }
                    else
                    {
                        users2.Add(dt.Rows[0]["CHECKNAME_XID"].ToString());
                    }
                }
                else
                {
                    #region 屏蔽分类
                    DataTable dtCom = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select CREATECODE_XID from " + CardName + " where ID=" + CurrentRecordID.ToString()).Tables[0];
                    string Code = dtCom.Rows[0]["CREATECODE_XID"].ToString();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // With several leaders, the creator is skipped; a sole leader is kept even
                        // if it is the creator.
                        if (dt.Rows[i]["CHECKNAME_XID"].ToString().Equals(Code))
                        {
                            continue;
                        }
                        if (dt.Rows[i]["IsARole"].ToString() == "Y")
                        {
                            users1.Add(dt.Rows[i]["CHECKNAME_XID"].ToString());
                        }
                        else
                        {
                            users2.Add(dt.Rows[i]["CHECKNAME_XID"].ToString());
                        }
                    }
                    #endregion
                }
                #region 判断是否划过
                string Code2 = string.Format(@"select b.APPROVEDUSER_XID,b.ISAPPROVED from ad_checkdoc a
                        left join ad_checkinfo b on a.ID=b.SHEETPOINTER_XID
                        where a.DOCTYPE='{0}' and DOCUMENTID = {1} and ISAPPROVED ='Y'", DocType, CurrentRecordID);
                // The approval history is loaded by DocType and document id, as in
                // GKBMFenGuanManager.
                dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Code2).Tables[0];
                if (users1.Count > 0)
                {
                    foreach (string user in users1)
                    {
                        if (dt.Select(" APPROVEDUSER_XID =" + user).Length == 0)
                        {
                            users = users + user + ",";
                        }
                    }
                }
                users = users.Trim().TrimEnd(',');
                if (users.Length > 0)
                {
                    return users;
                }
                else
                {
                    foreach (string user in users2)
                    {
                        if (dt.Select(" APPROVEDUSER_XID =" + user).Length == 0)
                        {
                            users = users + user + ",";
                        }
                    }
                    if (users.Length > 0)
                    {
                        return users.Trim().TrimEnd(',');
                    }
                }
                // When every candidate has already approved, users is empty at this point, so the
                // result is empty text. GKBMFenGuanManager instead falls back to all candidates.
                return users.Trim().TrimEnd(',');
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 根据支付方式指定审批人
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人", "根据支付方式不同，返回不同的流程角色定义下的人", new string[] { })]
        public string GetUserByPayWay()
        {
            string users = "";
            try
            {
                // The CASE maps the settlement's pay-way name to one of three fixed workflow roles
                // (transfer, cash or official-card review). Each subquery must return at most one
                // user. Any other pay way yields 0.
                string Sql = string.Format(@"select 
	                                case l.VALUENAME 
		                                when '转账'   then (select w.USERCODE_XID from AD_WorkFlowRole w left join AD_WorkFlowRelation c on c.ID = w.RELATIONNAME_XID where c.RELATIONNAME = '转账业务审核') 
		                                when '现金' then (select w.USERCODE_XID from AD_WorkFlowRole w left join AD_WorkFlowRelation c on c.ID = w.RELATIONNAME_XID where c.RELATIONNAME = '现金业务审核') 
		                                when '公务卡' then (select w.USERCODE_XID from AD_WorkFlowRole w left join AD_WorkFlowRelation c on c.ID = w.RELATIONNAME_XID where c.RELATIONNAME = '公务卡业务审核') 
		                                else 0
	                                end 
                                from After_SettlementInfo a
                                left join D_PARAMETER_LINE l on a.PAYWAY_XID = l.ID
                                where a.DOCTABLENAME = '{0}' and a.DOCID= {1}", CardName, CurrentRecordID);
                // ExecuteScalar reads only the first row, so a document with several settlement
                // rows is judged by whichever row comes first.
                users = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, Sql).ToString();
                // A result of "0" from an unmapped pay way is not blank, so it is returned as the
                // user id rather than raising this error.
                if (string.IsNullOrWhiteSpace(users))
                {
                    throw new Exception("未找到合适的审批人");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return users;
        }

        #endregion
        #endregion

        #region 【业务判断】
        /// <summary>
        /// 单据是否包含某预算
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("业务判断", "单据是否包含某预算", new string[] { })]
        public bool IsHasSomeBudget()
        {
            // The target budget is fixed by three literal names: project category, cost item line
            // and finance account. The first matching budget account row supplies the id.
            string FCostsItemN = "业务类项目支出";
            string FCostsItemLN = "其他商品服务支出-提取医疗风险基金";
            string name = "按比例提取（含医疗赔偿）（质量控制办公室）";
            string Sql1 = "select a.* from rate_budgetaccount a ";
            Sql1 += " left join D_FinanceCostsItem b on a.FCostsItem_xID=b.id ";
            Sql1 += " left join D_FinanceCostsItemL c on a.FCostsItemL_xID=c.id ";
            Sql1 += " left join D_FinanceAccount d on a.FinanceAccount_xID=d.id ";
            Sql1 += " where b.FCostsItemN='" + FCostsItemN + "' and c.FCostsItemLN='" + FCostsItemLN + "' and d.Name='" + name + "'";
            DataTable dtBudget = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql1).Tables[0];
            string BudgetID = dtBudget.Rows[0]["id"].ToString();
            //查询出制单人
            string Sql_Applyman = "select * from " + CardName + " where  id=" + CurrentRecordID.ToString();
            DataTable dtApplyman = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Applyman).Tables[0];
            string Sql2 = "";
            //找到审批表
            string Sql_Pay = "select CARDNAME,USETYPE,RELATIONFIELD from Rate_FundDocType where  PAYCARDNAME='" + CardName + "'";
            DataTable dtPay = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql_Pay).Tables[0];
            // The pay-side link table is searched for centralized payments and for payments linked
            // to an application. Documents that are not payments, or payments without a linked
            // application, are searched in the apply table by main document.
            if (dtPay.Rows.Count > 0)
            {
                //(CardName)审批表
                //找到审批表的使用类型--判断是否是集中付款
                string usetype = dtPay.Rows[0]["USETYPE"].ToString();
                if (usetype == "集中付款")
                {
                    Sql2 = "select a.* from RATE_DOCBUDGETAPPLY a,RATE_DOCBUDGETPAY b where a.id=b.DOCBUDGETAPPLYID_XID and b.PAYMAINDOCTABLENAME='" + CardName + "' and b.PAYMAINDOCID=" + CurrentRecordID.ToString() + " and a.budgetid_xid=" + BudgetID;
                }
                else
                {
                    string RELATIONFIELD_ID = dtPay.Rows[0]["RELATIONFIELD"].ToString() + "_xID";
                    string RELATIONFIELD_VALUE = dtApplyman.Rows[0][RELATIONFIELD_ID].ToString();
                    if (RELATIONFIELD_VALUE == "")
                    {
                        Sql2 = "select * from RATE_DOCBUDGETAPPLY where maindoctablename='" + CardName + "' and maindocid=" + CurrentRecordID.ToString() + " and budgetid_xid=" + BudgetID + " ";
                    }
                    else
                    {
                        Sql2 = "select a.* from RATE_DOCBUDGETAPPLY a,RATE_DOCBUDGETPAY b where a.id=b.DOCBUDGETAPPLYID_XID and b.PAYMAINDOCTABLENAME='" + CardName + "' and b.PAYMAINDOCID=" + CurrentRecordID.ToString() + " and a.budgetid_xid=" + BudgetID;
                    }
                }
            }
            else
            {
                Sql2 = "select * from RATE_DOCBUDGETAPPLY where maindoctablename='" + CardName + "' and maindocid=" + CurrentRecordID.ToString() + " and budgetid_xid=" + BudgetID + " ";
            }
            // The method returns true as soon as at least one matching link row exists; the number
            // of rows does not matter.
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql2).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return true;
            }

            return false;
        }

        [PanExpressionFunctionAttr("用于在集中付款中，根据明细来返回明细单据制单人", "审批用户", new string[] { })]
        public string getSPUserNameFromMX()
        {
            // Lists the ApplyMan_xid of every fund-history row under the current centralized
            // payment, in query order and without removing duplicates. The result is empty text
            // when there are no rows.
            string sprqr = "";
            string Sql = "select ApplyMan_xid from RATE_FUNDHISTORY where SHEETPOINTER_XID = " + CurrentRecordID.ToString();
            DataTable dtBudget = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
            foreach (DataRow Row in dtBudget.Rows)
            {
                sprqr += Row["ApplyMan_xid"].ToString() + ",";
            }
            return sprqr.TrimEnd(',');
        }



        /// <summary>
        /// 合同审批使用部门负责人
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人", "合同审批使用部门负责人", new string[] { })]
        public string ContractApprovalUserOrgPeo()
        {
            //定义一个集合
            List<string> users = new List<string>();
            // UseOrgID holds a comma-separated list of organization ids on the current contract
            // row, and it is inserted directly into in(...).
            DataTable dtApplyman = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from " + CardName + " where  id=" + CurrentRecordID.ToString()).Tables[0];
            string UseOrgID = dtApplyman.Rows[0]["UseOrgID"].ToString();
            if (UseOrgID != "")
            {
                string sql = "select * from D_Organization where id in(" + UseOrgID + ")";
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Managers are added once each and blank ones are skipped, so two
                    // organizations sharing a manager yield one id.
                    if (!users.Contains(dt.Rows[i]["Manager_xID"].ToString()) && (dt.Rows[i]["Manager_xID"].ToString() != ""))
                        users.Add(dt.Rows[i]["Manager_xID"].ToString());
                }
                return string.Join(",", users.ToArray());
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 申请单据是否使用某预算
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("申请单据是否使用某预算", "根据预算编码查询单据是否使用", new string[] { "预算编码" })]
        public bool IsHasBudgetByCode(string budgetCode)
        {
            bool flag = false;
            // The code is quoted after escaping. An unknown code throws instead of returning
            // false.
            object objbudget = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select id from rate_budgetaccount where budgetcode='" + EscapeSqlText(budgetCode) + "'");
            if (objbudget == null) throw new Exception("预算编码【" + budgetCode + "】不存在");
            string Sql1 = "select * from rate_docbudgetapply where maindoctablename='" + CardName + "' and maindocid=" + CurrentRecordID.ToString() + " and BUDGETID_XID=" + (objbudget != null ? objbudget.ToString() : null);
            DataTable dt1 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql1).Tables[0];
            string Sql2 = "select a.* from rate_docbudgetpay a,rate_docbudgetapply b where a.DOCBUDGETAPPLYID_XID=b.id and paymaindoctablename='" + CardName + "' and paymaindocid=" + CurrentRecordID.ToString() + " and b.BUDGETID_XID=" + (objbudget != null ? objbudget.ToString() : null);
            DataTable dt2 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql2).Tables[0];
            // A budget counts as used if it appears either in the document's own apply rows or in
            // apply rows reached through its pay links.
            if (dt1.Rows.Count > 0 || dt2.Rows.Count > 0)
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 合同采购明细部门负责人
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("合同采购明细部门负责人", "查询合同中采购明细的部门负责人", new string[] { "合同使用" })]
        public string ContractApprovalPurManager()
        {
            //定义一个集合
            List<string> users = new List<string>();
            // The first purchase detail row decides: its purchase application's organization
            // supplies the manager. Contracts without detail rows fall back to the contract's own
            // department.
            DataTable dtDocBudgetApply = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from XZ_HTCGSQMX where  sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
            if (dtDocBudgetApply.Rows.Count > 0)
            {
                DataRow dr = dtDocBudgetApply.Rows[0];
                // PurBillCode_xID must parse as a decimal, and OrgCode_xID.Value needs a value, so
                // the detail row must reference a purchase application that has an organization.
                PUR_BUYAPPLY buyApply = RunServerFunction.DBFunction.SelectEntity<PUR_BUYAPPLY>(decimal.Parse(dr["PurBillCode_xID"].ToString()));
                D_ORGANIZATION org = RunServerFunction.DBFunction.SelectEntity<D_ORGANIZATION>(buyApply.OrgCode_xID.Value);
                return org.Manager_xID.ToString();
            }
            else
            {
                C_CONTRACTAPPROVAL contractapproval = RunServerFunction.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(CurrentRecordID);
                D_ORGANIZATION org = RunServerFunction.DBFunction.SelectEntity<D_ORGANIZATION>(contractapproval.ContractDepartCode_xID.Value);
                return org.Manager_xID.ToString();
            }
        }

        /// <summary>
        /// 合同采购明细的归口部门
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("合同采购明细的归口部门", "查询合同采购明细的归口部门", new string[] { })]
        public string GetContractApprovalPurGKName()
        {
            // Uses the same first-detail-or-contract path as ContractApprovalPurManager, but
            // returns the organization's Name instead of its manager.
            DataTable dtDocBudgetApply = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from XZ_HTCGSQMX where  sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
            if (dtDocBudgetApply.Rows.Count > 0)
            {
                DataRow dr = dtDocBudgetApply.Rows[0];
                PUR_BUYAPPLY buyApply = RunServerFunction.DBFunction.SelectEntity<PUR_BUYAPPLY>(decimal.Parse(dr["PurBillCode_xID"].ToString()));
                D_ORGANIZATION org = RunServerFunction.DBFunction.SelectEntity<D_ORGANIZATION>(buyApply.OrgCode_xID.Value);
                return org.Name;
            }
            else
            {
                C_CONTRACTAPPROVAL contractapproval = RunServerFunction.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(CurrentRecordID);
                D_ORGANIZATION org = RunServerFunction.DBFunction.SelectEntity<D_ORGANIZATION>(contractapproval.ContractDepartCode_xID.Value);
                return org.Name;
            }
        }

        /// <summary>
        /// 合同采购明细制单人
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("合同采购明细制单人", "查询合同中采购明细的制单人", new string[] { "合同使用" })]
        public string ContractApprovalPurCreate()
        {
            //定义一个集合
            List<string> users = new List<string>();
            // Only the first detail row is considered, and a contract without purchase detail
            // returns empty text.
            DataTable dtDocBudgetApply = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from XZ_HTCGSQMX where  sheetpointer_xid=" + CurrentRecordID.ToString()).Tables[0];
            if (dtDocBudgetApply.Rows.Count > 0)
            {
                DataRow dr = dtDocBudgetApply.Rows[0];
                PUR_BUYAPPLY buyApply = RunServerFunction.DBFunction.SelectEntity<PUR_BUYAPPLY>(decimal.Parse(dr["PurBillCode_xID"].ToString()));
                return buyApply.CreateCode_xID.ToString();
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// 根据合同单据编号查询采购明细制单人
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("合同采购明细制单人", "查询合同中采购明细的制单人", new string[] { "合同单据编号" })]
        public string ContractApprovalPurCreatebill(string billcode)
        {
            //定义一个集合
            List<string> users = new List<string>();
            // The left join keeps contracts that have no detail rows, so the first row may carry
            // an empty PurBillCode_xID. That case is handled below by returning empty text.
            string sql = "select * from C_ContractApproval a\r\nleft join XZ_HTCGSQMX b on a.id=b.SHEETPOINTER_XID\r\nwhere a.billcode = '" + EscapeSqlText(billcode) + "'";
            DataTable dtDocBudgetApply = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dtDocBudgetApply.Rows.Count > 0)
            {
                DataRow dr = dtDocBudgetApply.Rows[0];
                string pid = dr["PurBillCode_xID"].ToString();
                if (pid == "")
                {
                    return "";
                }
                else
                {
                    // A purchase application id that no longer resolves to an entity also yields
                    // empty text.
                    PUR_BUYAPPLY buyApply = RunServerFunction.DBFunction.SelectEntity<PUR_BUYAPPLY>(decimal.Parse(pid));
                    if (buyApply == null)
                    {
                        return "";
                    }
                    else
                    {
                        return buyApply.CreateCode_xID.ToString();
                    }
                }
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// 调减科室审批流程
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("调减科室审批流程", "查询预算调整调减科室审批流程", new string[] { "调减科室" })]
        public string ReduceApproval(string DepartmentId, string grade)
        {
            // A third-level department is approved by the second-level head role, and a
            // second-level one by the first-level head role. Any other grade leaves RelationName
            // empty, so the query only matches a role with an empty name.
            string RelationName = "";
            if (grade == "三级")
            {
                RelationName = "二级科室负责人";
            }
            else if (grade == "二级")
            {
                RelationName = "一级科室负责人";
            }
            //定义一个集合
            List<string> CombineId = new List<string>();
            // Descendant departments are gathered so that role mappings on children with
            // ChildCanUse 'Y' also match. The given department itself matches by quoted id.
            RunServerFunction.OrganizationFunction.GetChildDeptIDs(DepartmentId, ref CombineId, true);
            string Sql = string.Format(@"select distinct w.USERCODE_XID from AD_WorkFlowRelation wr 
                            join AD_WorkFlowRole w on wr.id= w.RELATIONNAME_XID 
                            join AD_WorkFlowRoleDepart wd on w.ID= wd.SHEETPOINTER_XID 
                            where wr.RELATIONNAME='{0}' and (wd.ORGNAME_XID='{1}' {2})", RelationName, EscapeSqlText(DepartmentId), CombineId.Count > 0 ? "or (wd.ORGNAME_XID in(" + string.Join(",", CombineId) + ") and ChildCanUse='Y')" : "");
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
            if (dt.Rows.Count > 0)
            {
                string User = "";
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    User += dt.Rows[i][0]?.ToString() + ",";
                }
                // distinct in the query removes repeated users. Removing the last character drops
                // the trailing comma, for example "U1,U2," becomes "U1,U2".
                return User.Remove(User.Length - 1, 1);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 报销单据的支付方式是否仅有某类
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("业务判断", "当前单据的报销支付方式是否仅有某类", new string[] { })]
        public bool IsOnlyHasSomePayway(string payWayName)
        {
            // A blank pay-way name answers false without querying.
            if (string.IsNullOrWhiteSpace(payWayName))
            {
                return false;
            }
            else
            {
                //查询领款信息中包含的支付方式
                string Sql = string.Format(@"select distinct pl.VALUENAME PayWayName from After_SettlementInfo a
                            join D_PARAMETER_LINE pl on a.PAYWAY_XID = pl.ID
                            where  DOCID={0} and DOCTABLENAME='{1}'", CurrentRecordID, CardName);
                DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, Sql).Tables[0];
                // Exactly one distinct pay way must exist. For example, a document settled by
                // transfer and cash has two rows and returns false, and a document with no
                // settlement rows also returns false.
                if (dt.Rows.Count != 1)
                {
                    return false;
                }
                // The comparison is exact and case-sensitive against the parameter value's name.
                return payWayName.Equals(dt.Rows[0]["PayWayName"].ToString());
            }
        }
        #endregion
    }
}
