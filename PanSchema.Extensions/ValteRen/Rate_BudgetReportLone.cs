/*
 * Keeps a change log for one budget-report line record in the Rate_YSBBSJDZB table. BeforeUpdate
 * inserts a snapshot row whose ContenQ holds label:value pairs built from the card data, with
 * ContenH left empty. AfterUpdate builds the same snapshot again and reads back the newest log row
 * for this record. If the two snapshots are identical it deletes that row; otherwise it rewrites
 * the row so it holds only the fields that differ. The work is done only when
 * PanEnvironment.SystemName is "velnenex" or "velrilia", and the two branches build the snapshot
 * differently. The "velrilia" branch also sets the isbbyj flag on the parent Rate_BudgetReport.
 */
using System; 
using System.Data;
using System.Data.OleDb;
using PanServerExternalFunction;
using AlveLix;
using VelnoNor.Attributes;
using VelnoNor.Core;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace ValteRen
{
    [ValteRenClass("Rate_BudgetReportLone")]
	public class Rate_BudgetReportLone: SyviVo 
  {
      /// <summary>
      /// Does no work and returns true, because the try block cannot reach its catch.
      /// </summary>
      public bool AfterInsert()

        {

            try
            {
                return true;
            }
            catch (System.Exception e)
            {
                // The exception text goes into the inherited Message, and false signals failure to
                // the caller.
                Message = e.Message;
                return false;
            }
        }
        public bool BeforeUpdate()
        {
            try
            {

                //数据变更记录
                string SystemName = PanEnvironment.SystemName;
                // Any system name other than these two skips logging entirely and returns true.
                if(SystemName == "velnenex")
                {
                    // Only the first row of the card data is used. An empty result throws on
                    // Rows[0], and the catch turns that into a false return.
                    DataRow contractdatarow = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];//编报建议主表
                    // The parent report is loaded only to copy its BillCode into the log row.
                    // decimal.Parse throws if sheetpointer_xid is empty or not numeric.
                    RATE_BUDGETREPORT sheetpointer = (RATE_BUDGETREPORT)RunServerFunction.DBFunction.Select("Rate_BudgetReport", decimal.Parse(contractdatarow["sheetpointer_xid"].ToString()));
                    string FCostsItem_xID = contractdatarow["FCostsItem_xID"].ToString();
                    string EconomicsAn_xID = contractdatarow["EconomicsAn_xID"].ToString();
                    string BudgetSource_xID = contractdatarow["BudgetSource_xID"].ToString();
                    // These two values are never assigned, so the 经济科目 and 资金来源 pairs are always
                    // recorded with an empty value.
                    string SubjectInformation_xID = "";
                    string BudgetFinanceChan = "";
                    D_FINANCECOSTSITEM d_financecostsitem = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(FCostsItem_xID));
                    // The lookup runs only for a non-empty ID, because decimal.Parse("") would
                    // throw and abort the hook.
                    if (EconomicsAn_xID != "")
                    {
                        D_ECONOMICSACCOUNT d_economicsaccount = (D_ECONOMICSACCOUNT)RunServerFunction.DBFunction.Select("D_EconomicsAccount", decimal.Parse(EconomicsAn_xID));
                    }
                    if (BudgetSource_xID != "")
                    {
                        D_PARAMETER_LINE d_parameter_line = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(BudgetSource_xID));
                    }


                    //预算编报一上数据变动记录
                    string ContenQ = "";
                    // Builds thirteen label:value pairs joined by ','. The item name is taken
                    // directly from the row's FCostsItemL column. AfterUpdate compares this as one
                    // whole string, so its format must stay identical to the snapshot built there.
                    ContenQ = "预算代码:" + contractdatarow["YSDM"].ToString() + ",项目类别:" + d_financecostsitem.FCostsItemN + ",项目名称:" + contractdatarow["FCostsItemL"].ToString() + ",资金用途:" + contractdatarow["FinanceAccount"].ToString() + ",经济科目:" + SubjectInformation_xID + ",以前年度项目本年支出金额:" + contractdatarow["AgoAmount"].ToString() + ",本年支出采购金额:" + contractdatarow["BNCGAmount"].ToString() + ",本年采购以后年度支出金额:" + contractdatarow["BNCGYHAmount"].ToString() + ",编报金额:" + contractdatarow["BudgetAmount"].ToString() + ",资金来源:" + BudgetFinanceChan + ",是否政府采购:" + contractdatarow["IsZFCG"].ToString() + ",政府采购金额:" + contractdatarow["ZFCGAmount"].ToString() + ",编报依据:" + contractdatarow["Notes"].ToString() + "";
                    NameValueCollection contractvalues = new NameValueCollection();
                    // BBID ties the log row to this record, and AfterUpdate later filters on it
                    // together with Type.
                    contractvalues.Add("BBID", CurrentRecordID.ToString());
                    contractvalues.Add("ContenH", "");//替换旧值–空，代表新建修改记录
                    contractvalues.Add("ContenQ", ContenQ);
                    contractvalues.Add("Man_xID", CurrentUserID.ToString());
                    contractvalues.Add("Type", "Rate_BudgetReportLone");
                    contractvalues.Add("TableName", "预算编报一上");
                    contractvalues.Add("BillCode", sheetpointer.BillCode);
                    // DateTime.Now.ToString() stores the server's local time in the current
                    // culture's format.
                    contractvalues.Add("XGDate", DateTime.Now.ToString());
                    // This inserted row is the one AfterUpdate later finds as the highest id for
                    // this BBID and Type.
                    AbstractDomainObject function = RunServerFunction.DBFunction.CreateSingle("Rate_YSBBSJDZB", contractvalues, null);//记录数据变动记录历史-写入临时表

                }
                else if (SystemName == "velrilia")
                {
                    // The "velrilia" branch follows the same flow with two differences. The item
                    // name comes from a D_FinanceCostsItemL lookup, and the pairs are separated by
                    // '^'.
                    DataRow contractdatarow = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];//编报建议主表

                    RATE_BUDGETREPORT sheetpointer = (RATE_BUDGETREPORT)RunServerFunction.DBFunction.Select("Rate_BudgetReport", decimal.Parse(contractdatarow["sheetpointer_xid"].ToString()));
                    string FCostsItem_xID = contractdatarow["FCostsItem_xID"].ToString();
                    string FCostsItemL_xID = contractdatarow["FCostsItemL_xID"].ToString();
                    string EconomicsAn_xID = contractdatarow["EconomicsAn_xID"].ToString();
                    string BudgetSource_xID = contractdatarow["BudgetSource_xID"].ToString();
                    string SubjectInformation_xID = "";
                    string BudgetFinanceChan = "";
                    D_FINANCECOSTSITEM d_financecostsitem = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(FCostsItem_xID));
                    // Unlike the "velnenex" branch, an empty FCostsItemL_xID makes decimal.Parse
                    // throw here, so the update is rejected.
                    D_FINANCECOSTSITEML d_financecostsiteml = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Select("D_FinanceCostsItemL", decimal.Parse(FCostsItemL_xID));
                    if (EconomicsAn_xID != "")
                    {
                        D_ECONOMICSACCOUNT d_economicsaccount = (D_ECONOMICSACCOUNT)RunServerFunction.DBFunction.Select("D_EconomicsAccount", decimal.Parse(EconomicsAn_xID));
                    }
                    if (BudgetSource_xID != "")
                    {
                        D_PARAMETER_LINE d_parameter_line = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(BudgetSource_xID));
                    }


                    //预算编报一上数据变动记录
                    string ContenQ = "";
                    // The '^' separator lets values contain commas without breaking the later
                    // split in AfterUpdate.
                    ContenQ = "预算代码:" + contractdatarow["YSDM"].ToString() + "^项目类别:" + d_financecostsitem.FCostsItemN + "^项目名称:" + d_financecostsiteml.FCostsItemLN + "^资金用途:" + contractdatarow["FinanceAccount"].ToString() + "^经济科目:" + SubjectInformation_xID + "^以前年度项目本年支出金额:" + contractdatarow["AgoAmount"].ToString() + "^本年支出采购金额:" + contractdatarow["BNCGAmount"].ToString() + "^本年采购以后年度支出金额:" + contractdatarow["BNCGYHAmount"].ToString() + "^编报金额:" + contractdatarow["BudgetAmount"].ToString() + "^资金来源:" + BudgetFinanceChan + "^是否政府采购:" + contractdatarow["IsZFCG"].ToString() + "^政府采购金额:" + contractdatarow["ZFCGAmount"].ToString() + "^编报依据:" + contractdatarow["Notes"].ToString() + "";
                    NameValueCollection contractvalues = new NameValueCollection();
                    contractvalues.Add("BBID", CurrentRecordID.ToString());
                    contractvalues.Add("ContenH", "");//替换旧值–空，代表新建修改记录
                    contractvalues.Add("ContenQ", ContenQ);
                    contractvalues.Add("Man_xID", CurrentUserID.ToString());
                    contractvalues.Add("Type", "Rate_BudgetReportLone");
                    contractvalues.Add("TableName", "预算编报一上");
                    contractvalues.Add("BillCode", sheetpointer.BillCode);
                    contractvalues.Add("XGDate", DateTime.Now.ToString());
                    AbstractDomainObject function = RunServerFunction.DBFunction.CreateSingle("Rate_YSBBSJDZB", contractvalues, null);//记录数据变动记录历史-写入临时表

                }

                
                return true;
            }
            catch (System.Exception e)
            {
                Message = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Must run after BeforeUpdate for the same record, because it reads back the row that
        /// BeforeUpdate inserted.
        /// </summary>
        public bool AfterUpdate()
        {

            try
            {

                string SystemName = PanEnvironment.SystemName;
                if(SystemName == "velnenex")
                {
                    DataRow contractdatarow = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];//编报建议主表
                    string FCostsItem_xID = contractdatarow["FCostsItem_xID"].ToString();
                    string EconomicsAn_xID = contractdatarow["EconomicsAn_xID"].ToString();
                    string BudgetSource_xID = contractdatarow["BudgetSource_xID"].ToString();
                    string SubjectInformation_xID = "";
                    string BudgetFinanceChan = "";
                    D_FINANCECOSTSITEM d_financecostsitem = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(FCostsItem_xID));
                    if (EconomicsAn_xID != "")
                    {
                        D_ECONOMICSACCOUNT d_economicsaccount = (D_ECONOMICSACCOUNT)RunServerFunction.DBFunction.Select("D_EconomicsAccount", decimal.Parse(EconomicsAn_xID));
                    }
                    if (BudgetSource_xID != "")
                    {
                        D_PARAMETER_LINE d_parameter_line = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(BudgetSource_xID));
                    }


                    //预算编报一上数据变动记录
                    string ContenQ = "";
                    ContenQ = "预算代码:" + contractdatarow["YSDM"].ToString() + ",项目类别:" + d_financecostsitem.FCostsItemN + ",项目名称:" + contractdatarow["FCostsItemL"].ToString() + ",资金用途:" + contractdatarow["FinanceAccount"].ToString() + ",经济科目:" + SubjectInformation_xID + ",以前年度项目本年支出金额:" + contractdatarow["AgoAmount"].ToString() + ",本年支出采购金额:" + contractdatarow["BNCGAmount"].ToString() + ",本年采购以后年度支出金额:" + contractdatarow["BNCGYHAmount"].ToString() + ",编报金额:" + contractdatarow["BudgetAmount"].ToString() + ",资金来源:" + BudgetFinanceChan + ",是否政府采购:" + contractdatarow["IsZFCG"].ToString() + ",政府采购金额:" + contractdatarow["ZFCGAmount"].ToString() + ",编报依据:" + contractdatarow["Notes"].ToString() + "";

                    // Takes the log row with the highest id for this record and type. On SQL
                    // Server this uses TOP 1.
                    string sql = "select top 1 * from Rate_YSBBSJDZB where type='Rate_BudgetReportLone' and bbid=" + CurrentRecordID.ToString() + " order by id desc";
                    if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        // Oracle has no TOP. The ordered subquery is wrapped so that rownum<=1 is
                        // applied after sorting, not before.
                        sql = "select * from (select * from Rate_YSBBSJDZB where type='Rate_BudgetReportLone' and bbid=" + CurrentRecordID.ToString() + " order by id desc) where rownum<=1";
                    }

                    DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

                    // The stored snapshot. If no log row exists, Rows[0] throws and the hook
                    // returns false.
                    string ContenH = dt.Rows[0]["ContenQ"].ToString();

                    // Equal snapshots mean nothing changed, so the log row is deleted. Otherwise
                    // it is reduced to the differing fields only.
                    if (ContenQ != ContenH)
                    {
                        string sql_ContenQ = "";
                        string sql_ContenH = "";
                        // The split happens only at a comma that is followed by a label and a
                        // colon, so a comma inside a value stays put. For example,
                        // "编报依据:a,b,编报金额:5" splits into "编报依据:a,b" and "编报金额:5".
                        string[] Contentlist_ContenQ = Regex.Split(ContenQ, ",(?=[^,:]+:)");
                        string[] Contentlist_ContenH = Regex.Split(ContenH, ",(?=[^,:]+:)");
                        // Only positions present in both arrays are compared, so segments past the
                        // shorter array are ignored.
                        for (int a = 0; a < Math.Min(Contentlist_ContenH.Length, Contentlist_ContenQ.Length); a++)
                        {
                            // The label is the text before the first colon. The value is the text
                            // between the first and second colon; anything after a second colon is
                            // dropped.
                            string ch_hua = Contentlist_ContenH[a].Split(':')[0];
                            string ch = Contentlist_ContenH[a].Split(':')[1];
                            string cq_hua = Contentlist_ContenQ[a].Split(':')[0];
                            string cq = Contentlist_ContenQ[a].Split(':')[1];
                            // Example: stored "编报金额:100" against current "编报金额:120" adds
                            // "编报金额:100," and "编报金额:120," to the two result strings.
                            if (ch != cq)
                            {
                                sql_ContenQ = sql_ContenQ + ch_hua + ":" + ch+",";
                                sql_ContenH = sql_ContenH + cq_hua + ":" + cq + ",";
                            }
                        }
                        sql_ContenQ = sql_ContenQ.TrimEnd(',');
                        sql_ContenH = sql_ContenH.TrimEnd(',');
                        // Single quotes are doubled so each value stays inside its SQL literal.
                        // Afterwards ContenQ holds the values from the stored snapshot and ContenH
                        // holds the values read now.
                        string sql1 = "update Rate_YSBBSJDZB set ContenQ='" + sql_ContenQ.Replace("'", "''") + "',ContenH='" + sql_ContenH.Replace("'", "''") + "' where id=" + dt.Rows[0]["id"].ToString();
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql1);
                    }
                    else
                    {
                        //内容未变更时删掉本次临时数据
                        string sql2 = "delete Rate_YSBBSJDZB  where id=" + dt.Rows[0]["id"].ToString();
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql2);
                    }
                }
                else if (SystemName == "velrilia")
                {
                    // Same comparison as above, except the snapshot uses '^' separators and the
                    // isbbyj flag on the parent report is updated afterwards.
                    DataRow contractdatarow = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];//编报建议主表
                    string FCostsItem_xID = contractdatarow["FCostsItem_xID"].ToString();
                    string FCostsItemL_xID = contractdatarow["FCostsItemL_xID"].ToString();
                    string EconomicsAn_xID = contractdatarow["EconomicsAn_xID"].ToString();
                    string BudgetSource_xID = contractdatarow["BudgetSource_xID"].ToString();
                    string SubjectInformation_xID = "";
                    string BudgetFinanceChan = "";
                    D_FINANCECOSTSITEM d_financecostsitem = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(FCostsItem_xID));
                    D_FINANCECOSTSITEML d_financecostsiteml = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Select("D_FinanceCostsItemL", decimal.Parse(FCostsItemL_xID));
                    if (EconomicsAn_xID != "")
                    {
                        D_ECONOMICSACCOUNT d_economicsaccount = (D_ECONOMICSACCOUNT)RunServerFunction.DBFunction.Select("D_EconomicsAccount", decimal.Parse(EconomicsAn_xID));
                    }
                    if (BudgetSource_xID != "")
                    {
                        D_PARAMETER_LINE d_parameter_line = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(BudgetSource_xID));
                    }


                    //预算编报一上数据变动记录
                    string ContenQ = "";
                    ContenQ = "预算代码:" + contractdatarow["YSDM"].ToString() + "^项目类别:" + d_financecostsitem.FCostsItemN + "^项目名称:" + d_financecostsiteml.FCostsItemLN + "^资金用途:" + contractdatarow["FinanceAccount"].ToString() + "^经济科目:" + SubjectInformation_xID + "^以前年度项目本年支出金额:" + contractdatarow["AgoAmount"].ToString() + "^本年支出采购金额:" + contractdatarow["BNCGAmount"].ToString() + "^本年采购以后年度支出金额:" + contractdatarow["BNCGYHAmount"].ToString() + "^编报金额:" + contractdatarow["BudgetAmount"].ToString() + "^资金来源:" + BudgetFinanceChan + "^是否政府采购:" + contractdatarow["IsZFCG"].ToString() + "^政府采购金额:" + contractdatarow["ZFCGAmount"].ToString() + "^编报依据:" + contractdatarow["Notes"].ToString() + "";

                    string sql = "select top 1 * from Rate_YSBBSJDZB where type='Rate_BudgetReportLone' and bbid=" + CurrentRecordID.ToString() + " order by id desc";
                    if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        sql = "select * from (select * from Rate_YSBBSJDZB where type='Rate_BudgetReportLone' and bbid=" + CurrentRecordID.ToString() + " order by id desc) where rownum<=1";
                    }

                    DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

                    string ContenH = dt.Rows[0]["ContenQ"].ToString();

                    if (ContenQ != ContenH)
                    {
                        string sql_ContenQ = "";
                        string sql_ContenH = "";
                        // Splits on '^' only, which is the separator both snapshots in this branch
                        // use.
                        string[] Contentlist_ContenQ = ContenQ.Split('^');
                        string[] Contentlist_ContenH = ContenH.Split('^');
                        // Loops over the stored segments and indexes the current array at the same
                        // position. The two snapshots line up because both are built from the same
                        // thirteen labels.
                        for (int a = 0; a < Contentlist_ContenH.Length; a++)
                        {
                            string ch_hua = Contentlist_ContenH[a].Split(':')[0];
                            string ch = Contentlist_ContenH[a].Split(':')[1];
                            string cq_hua = Contentlist_ContenQ[a].Split(':')[0];
                            string cq = Contentlist_ContenQ[a].Split(':')[1];
                            if (ch != cq)
                            {
                                // The rewritten columns use ',' between the differing pairs even
                                // in this branch.
                                sql_ContenQ = sql_ContenQ + ch_hua + ":" + ch+",";
                                sql_ContenH = sql_ContenH + cq_hua + ":" + cq + ",";
                            }
                        }
                        sql_ContenQ = sql_ContenQ.TrimEnd(',');
                        sql_ContenH = sql_ContenH.TrimEnd(',');
                        string sql1 = "update Rate_YSBBSJDZB set ContenQ='" + sql_ContenQ.Replace("'", "''") + "',ContenH='" + sql_ContenH.Replace("'", "''") + "' where id=" + dt.Rows[0]["id"].ToString();
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql1);

                        // Counts the changed fields. If the strings differed but no segment did,
                        // sql_ContenH is empty, Split gives one empty piece, and the else branch
                        // runs.
                        string[] split_contenH=sql_ContenH.Split(',');
                        // True only when 编报依据 is the sole changed field.
                        if (split_contenH.Length == 1 && split_contenH[0].Split(':')[0]=="编报依据")
                        {
                            string documentID = contractdatarow["sheetpointer_xid"].ToString();

                            // Finds the newest approval entry for the parent report under DOCTYPE
                            // '预算编报一上', with an Oracle rownum variant below.
                            string sql3 = "select top 1 a.* from ad_checkinfo a left join AD_CHECKDOC b on b.id = a.SHEETPOINTER_XID where b.DOCUMENTID = "+documentID+" and b.DOCTYPE = '预算编报一上' order by a.id desc";
                            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                            {
                                sql3 = "select * from (select a.* from ad_checkinfo a left join AD_CHECKDOC b on b.id = a.SHEETPOINTER_XID where b.DOCUMENTID = "+documentID+" and b.DOCTYPE = '预算编报一上' order by a.id desc) where rownum <= 1";
                            }
                            DataTable datatable = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql3).Tables[0];

                            if(datatable.Rows.Count > 0)
                            {
                                // isbbyj is set only when the latest entry is not approved and its
                                // title is not '本人提交'. If no entry exists, the flag is left
                                // untouched.
                                if(datatable.Rows[0]["IsApproved"].ToString() == "N" && datatable.Rows[0]["APPROVEDTITLE"].ToString() != "本人提交")
                                {
                                    RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetReport set " + "isbbyj" + "='Y' where id=" + documentID);
                                }
                            }

                        }
                        else
                        {
                            string documentID = contractdatarow["sheetpointer_xid"].ToString();
                            // Any other set of changed fields clears the flag on the parent
                            // report.
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetReport set isbbyj='N' where id=" + documentID);
                        }
                    }
                    else
                    {
                        //内容未变更时删掉本次临时数据
                        string sql2 = "delete Rate_YSBBSJDZB  where id=" + dt.Rows[0]["id"].ToString();
                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql2);
                    }
                }
                // Reached with no work done when the system name matches neither branch.
                return true;
            }
            catch (System.Exception e)
            {
                Message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Does no work and returns true, so deletes are never blocked here.
        /// </summary>
        public bool BeforeDelete()
        {
            try
            {
                return true;
            }
            catch (System.Exception e)
            {
                Message = e.Message;
                return false;
            }
        }

    }

}
