/*
 * Records a field-by-field change log for edits to a budget report detail row. BeforeUpdate reads
 * the row, writes selected columns as a comma-separated list of "label:value" pairs, and inserts
 * that list as ContenQ in a new Rate_YSBBSJDZB record tied to this record id. AfterUpdate builds
 * the same list from the row again and finds that newest log record. If nothing changed it deletes
 * the record; otherwise it rewrites it so ContenQ keeps only the changed old pairs and ContenH the
 * matching new pairs. When only the "编报依据" field changed, it may set isbbyj on the parent
 * Rate_BudgetReportAgain record, depending on the latest approval entry. The hooks must run in
 * that order, because AfterUpdate reads the record BeforeUpdate inserted; the system name picks
 * one of two field layouts, and any other name makes both hooks do nothing.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using AlveLix;
using VelnoNor;
using VelnoNor.Core;
using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;
using PanSchema.DomainObject;
namespace ValteRen {
   /// <summary>
   /// Holds no state of its own; each hook reads the current record through CardName,
   /// CurrentRecordID and CurrentUserID from the base type and reports failure through Message.
   /// </summary>
   [ValteRenClass("Rate_BudgetReportAgainLTwo")]
   public class Rate_BudgetReportAgainLTwo:PanServerExternalFunction.SyviVo {
      	/// <summary>
      	/// 触发事件 - 更新前
      	/// </summary>
      	/// <returns>布尔型</returns>
      	public bool BeforeUpdate()
      	 {
      	  // Builds the pre-update list and logs it. Any failure inside lands in the catch and
      	  // makes the method return false, for example a missing card row, an empty FCostsItem_xID
      	  // that decimal.Parse rejects, or a failed cast.
      	  try {
                              // The name selects the branch. The two branches differ only in how
                              // the project name is found and in whether quantity and unit price
                              // are logged.
                              string systemName = PanEnvironment.SystemName;//获取当前项目名称
                              if (systemName == "velnenex")
                         {
                         // Rows[0] expects the card query to return the current record; with no
                         // rows it throws and the method returns false.
                         DataRow row = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];

                         // The parent report is loaded through sheetpointer_xid only so that its
                         // BillCode can be copied into the log record.
                         RATE_BUDGETREPORTAGAIN role = (RATE_BUDGETREPORTAGAIN)RunServerFunction.DBFunction.Select("Rate_BudgetReportAgain", decimal.Parse(row["sheetpointer_xid"].ToString()));

                         string costsType = row["FCostsItem_xID"].ToString();
                         // In this layout the project name is the FCostsItemL column text itself,
                         // logged as it is without a lookup.
                         string costsTypeThree = row["FCostsItemL"].ToString();
                         string computerCode = row["EconomicsAn_xID"].ToString();
                         string fundsSource = row["BudgetSource_xID"].ToString();

                         string eco = ""; // 经济科目
                         string fundsResource = ""; // 资金来源

                         // This lookup always runs, so an empty FCostsItem_xID makes decimal.Parse
                         // throw; the entity's FCostsItemN is logged as the project category.
                         D_FINANCECOSTSITEM costsTypeEntity = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(costsType));
                         if (computerCode != "")
                         {
                             D_ECONOMICSACCOUNT computerCodeEntity = (D_ECONOMICSACCOUNT)RunServerFunction.DBFunction.Select("D_EconomicsAccount", decimal.Parse(computerCode));
                         }
                         if (fundsSource != "")
                         {
                             D_PARAMETER_LINE fundsSourceEntity = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(fundsSource));
                         }

                         // Joins the fields as label:value pairs, separated by ASCII commas in a
                         // fixed order, with 15 pairs in this layout. AfterUpdate splits on those
                         // commas and compares by position, so the labels, their order and their
                         // count must match the string it builds in the same branch. The Note text
                         // has its ASCII commas turned into full-width ones so it stays one pair;
                         // a note "a,b" is stored as "a，b".
                         string xryj = "预算代码:" + row["YSDM"]
                             + ",项目类别:" + costsTypeEntity.FCostsItemN
                             + ",项目名称:" + costsTypeThree
                             + ",资金用途:" + row["FinanceAccount"]
                             + ",经济科目:" + eco
                             + ",二上金额:" + row["BudgetAmount"]
                             + ",以前年度项目本年支出金额:" + row["AgoAmount"]
                             + ",本年支出采购金额:" + row["BNCGAmount"]
                             + ",本年采购以后年度支出金额:" + row["BNCGYHAmount"]
                             + ",资金来源:" + fundsResource
                             + ",是否政府采购:" + row["IsZFCG"]
                             + ",政府采购金额:" + row["ZFCGAmount"]
                             + ",编报依据:" + row["Note"].ToString().Replace(",", "，")
                             + ",数量:" + row["Amount"]
                             + ",单项金额:" + row["UnitPrice"];

                             // BBID and Type let AfterUpdate find this record again. ContenQ holds
                             // the full list, and ContenH stays empty until AfterUpdate fills it
                             // with the changed new values.
                             NameValueCollection dic = new NameValueCollection();
                             dic.Add("BBID", CurrentRecordID.ToString());
                             dic.Add("ContenH", "");
                             dic.Add("ContenQ", xryj);
                             dic.Add("Man_xID", CurrentUserID.ToString());
                             dic.Add("Type", "Rate_BudgetReportAgainLTwo");
                             dic.Add("TableName", "预算编报二上");
                             // BillCode is taken from the parent report loaded through
                             // sheetpointer_xid.
                             dic.Add("BillCode", role.BillCode);
                             dic.Add("XGDate", DateTime.Now.ToString());

                             AbstractDomainObject obj= RunServerFunction.DBFunction.CreateSingle("Rate_YSBBSJDZB", dic);

                }
                else if (systemName == "velrilia")
                {
                     // Same steps as the first branch, except the project name comes from a
                     // D_FinanceCostsItemL lookup and quantity and unit price are left out.
                     DataRow row = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];

                     RATE_BUDGETREPORTAGAIN role = (RATE_BUDGETREPORTAGAIN)RunServerFunction.DBFunction.Select("Rate_BudgetReportAgain", decimal.Parse(row["sheetpointer_xid"].ToString()));

                     string costsType = row["FCostsItem_xID"].ToString();
                     // This layout reads the id column FCostsItemL_xID, which must parse as a
                     // decimal, instead of the name text.
                     string costsTypeThree = row["FCostsItemL_xID"].ToString();
                     string computerCode = row["EconomicsAn_xID"].ToString();
                     string fundsSource = row["BudgetSource_xID"].ToString();

                     string eco = ""; // 经济科目
                     string fundsResource = ""; // 资金来源

                     D_FINANCECOSTSITEM costsTypeEntity = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(costsType));
                     // The FCostsItemLN of this entity is what gets logged as the project name.
                     D_FINANCECOSTSITEML costsTypeThreeEntity = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Select("D_FinanceCostsItemL", decimal.Parse(costsTypeThree));

                     if (computerCode != "")
                     {
                         D_ECONOMICSACCOUNT computerCodeEntity = (D_ECONOMICSACCOUNT)RunServerFunction.DBFunction.Select("D_EconomicsAccount", decimal.Parse(computerCode));
                     }
                     if (fundsSource != "")
                     {
                         D_PARAMETER_LINE fundsSourceEntity = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(fundsSource));
                     }

                     // This layout has 13 pairs, ending with the note; AfterUpdate's second branch
                     // must rebuild the same labels in the same order.
                     string xryj = "预算代码:" + row["YSDM"]
                         + ",项目类别:" + costsTypeEntity.FCostsItemN
                         + ",项目名称:" + costsTypeThreeEntity.FCostsItemLN
                         + ",资金用途:" + row["FinanceAccount"]
                         + ",经济科目:" + eco
                         + ",二上金额:" + row["BudgetAmount"]
                         + ",以前年度项目本年支出金额:" + row["AgoAmount"]
                         + ",本年支出采购金额:" + row["BNCGAmount"]
                         + ",本年采购以后年度支出金额:" + row["BNCGYHAmount"]
                         + ",资金来源:" + fundsResource
                         + ",是否政府采购:" + row["IsZFCG"]
                         + ",政府采购金额:" + row["ZFCGAmount"]
                         + ",编报依据:" + row["Note"].ToString().Replace(",", "，");


                     NameValueCollection dic = new NameValueCollection();
                     dic.Add("BBID", CurrentRecordID.ToString());
                     dic.Add("ContenH", "");
                     dic.Add("ContenQ", xryj);
                     dic.Add("Man_xID", CurrentUserID.ToString());
                     dic.Add("Type", "Rate_BudgetReportAgainLTwo");
                     dic.Add("TableName", "预算编报二上");
                     dic.Add("BillCode", role.BillCode);
                     dic.Add("XGDate", DateTime.Now.ToString());

                     AbstractDomainObject obj = RunServerFunction.DBFunction.CreateSingle("Rate_YSBBSJDZB", dic);
                }

      	 	// Also reached when the system name matches neither branch, in which case nothing is
      	 	// logged.
      	 	return true;
      	  } catch(Exception ex) {
      	    // The exception text goes back to the caller through Message, together with the false
      	    // result.
      	    Message = ex.Message;
      	    return false;
      	  } 
      	}

      	/// <summary>
      	/// 触发事件 - 更新后
      	/// </summary>
      	/// <returns>布尔型</returns>
      	public bool AfterUpdate()
      	 {
      	  // Rebuilds the list from the updated row and reduces the log record to the changed
      	  // fields, or removes it when nothing changed.
      	  try {
                              // Stays empty when the system name matches neither branch, and the
                              // method then does no database work.
                              string strQ = "";//前

                              string systemName = PanEnvironment.SystemName;//获取当前项目名称
                              if (systemName == "velnenex")
                         {
                             // Mirrors BeforeUpdate's first branch so that the two strings line up
                             // pair for pair.
                             DataRow row = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];


                             string costsType = row["FCostsItem_xID"].ToString();
                             string costsTypeThree = row["FCostsItemL"].ToString();
                             string computerCode = row["EconomicsAn_xID"].ToString();
                             string fundsSource = row["BudgetSource_xID"].ToString();

                             string eco = ""; // 经济科目
                             string fundsResource = ""; // 资金来源

                             D_FINANCECOSTSITEM costsTypeEntity = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(costsType));
                             if (computerCode != "")
                             {
                                 D_ECONOMICSACCOUNT computerCodeEntity = (D_ECONOMICSACCOUNT)RunServerFunction.DBFunction.Select("D_EconomicsAccount", decimal.Parse(computerCode));
                             }
                             if (fundsSource != "")
                             {
                                 D_PARAMETER_LINE fundsSourceEntity = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(fundsSource));
                             }

                             // Must produce the same labels in the same order as BeforeUpdate's
                             // first branch; only the values may differ.
                             strQ = "预算代码:" + row["YSDM"]
                                 + ",项目类别:" + costsTypeEntity.FCostsItemN
                                 + ",项目名称:" + costsTypeThree
                                 + ",资金用途:" + row["FinanceAccount"]
                                 + ",经济科目:" + eco
                                 + ",二上金额:" + row["BudgetAmount"]
                                 + ",以前年度项目本年支出金额:" + row["AgoAmount"]
                                 + ",本年支出采购金额:" + row["BNCGAmount"]
                                 + ",本年采购以后年度支出金额:" + row["BNCGYHAmount"]
                                 + ",资金来源:" + fundsResource
                                 + ",是否政府采购:" + row["IsZFCG"]
                                 + ",政府采购金额:" + row["ZFCGAmount"]
                                 + ",编报依据:" + row["Note"].ToString().Replace(",", "，")
                                 + ",数量:" + row["Amount"]
                                 + ",单项金额:" + row["UnitPrice"];

                        // Fetches the newest log record of this type for this record, meant to be
                        // the one BeforeUpdate just inserted; the highest id wins.
                        string sql = @"select top 1 * from Rate_YSBBSJDZB where type='Rate_BudgetReportAgainLTwo' and bbid=" + CurrentRecordID.ToString() + " order by id desc";
                        if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {
                            // Oracle has no TOP, so the ordered query is wrapped and ROWNUM keeps
                            // the first row after sorting; filtering by ROWNUM inside the inner
                            // query would cut rows before they are ordered.
                            sql = @"select * from (select * from Rate_YSBBSJDZB where type='Rate_BudgetReportAgainLTwo' and bbid=" + CurrentRecordID.ToString() + " order by id desc) where rownum<=1";
                        }
                        DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                        // Rows[0] throws when no log record exists, for example when BeforeUpdate
                        // did not run or failed, and the method then returns false.
                        string dc_q = dt.Rows[0]["ContenQ"].ToString();

                        // Equal strings mean the update changed none of the logged fields, so the
                        // else branch deletes the log record instead of keeping an entry with no
                        // changes.
                        if (strQ != dc_q)
                        {
                            string q = "";
                            string q1 = "";
                            // sValue1 holds the new pairs and sValue2 the stored old ones, each at
                            // the same position for the same label.
                            string[] sValue1 = strQ.Split(',');
                            string[] sValue2 = dc_q.Split(',');
                            // Loops over the old pair count and reads the new array at the same
                            // index, so both strings need the same layout.
                            for (int i = 0; i < sValue2.Length; i++)
                            {
                                // The label is the text before the first colon; Split(':')[1]
                                // takes the text between the first and second colon as the value.
                                var q1s = sValue2[i].Split(':')[0];
                                var q2s = sValue2[i].Split(':')[1];

                                var h1s = sValue1[i].Split(':')[0];
                                var h2s = sValue1[i].Split(':')[1];

                                // Keeps only pairs whose values differ, with old pairs collected
                                // in q and new ones in q1, each followed by a comma. If only 二上金额
                                // changed from 100 to 120, then after trimming q is "二上金额:100" and
                                // q1 is "二上金额:120".
                                if (q2s != h2s)
                                {
                                    q = q + q1s + ":" + q2s + ",";
                                    q1 = q1 + h1s + ":" + h2s + ",";
                                }
                            }

                            q = q.TrimEnd(',');
                            q1 = q1.TrimEnd(',');
                            // Replaces the full list with the changed old pairs in ContenQ and the
                            // changed new pairs in ContenH; single quotes are doubled so the
                            // values fit inside the SQL string literals.
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_YSBBSJDZB set ContenQ='" + q.Replace("'", "''") + "',ContenH='" + q1.Replace("'", "''") + "' where id=" + dt.Rows[0]["id"].ToString());

                            string qw = q1;
                            // Counts the changed fields by splitting the new-side list; a single
                            // element labelled 编报依据 means the note was the only change.
                            string[] values = qw.Split(',');

                            if (values.Length == 1 && values[0].Split(':')[0] == "编报依据")
                            {
                                // The parent report id, used both to find its approval entries and
                                // to update its isbbyj flag.
                                var bbid = row["sheetpointer_xid"].ToString();

                                // Picks the latest ad_checkinfo entry whose AD_CHECKDOC points at
                                // the parent report with document type 预算编报二上, newest id first.
                                string sql111 = "select top 1 a.* from ad_checkinfo a left join AD_CHECKDOC b on b.id = a.SHEETPOINTER_XID where b.DOCUMENTID = " + bbid + " and b.DOCTYPE = '预算编报二上' order by a.id desc";
                                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                                {
                                    sql111 = "select * from (select a.* from ad_checkinfo a left join AD_CHECKDOC b on b.id = a.SHEETPOINTER_XID where b.DOCUMENTID = " + bbid + " and b.DOCTYPE = '预算编报二上' order by a.id desc) where rownum <= 1";
                                }
                                DataTable dt111 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql111).Tables[0];

                                // With no approval entry, nothing changes. Otherwise isbbyj
                                // becomes Y only when the latest entry has IsApproved N and its
                                // title is not 本人提交.
                                if (dt111.Rows.Count > 0)
                                {
                                    if (dt111.Rows[0]["IsApproved"].ToString() == "N" &&
                                        dt111.Rows[0]["APPROVEDTITLE"].ToString() != "本人提交")
                                    {
                                        RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetReportAgain set isbbyj='Y' where id=" + bbid);
                                    }
                                }
                            }
                        }

                        else
                        {
                            // Nothing logged changed, so the log record inserted by BeforeUpdate
                            // is removed.
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete Rate_YSBBSJDZB  where id=" + dt.Rows[0]["id"].ToString());
                        }
                    }
                    else if (systemName == "velrilia")
                    {
                         // Mirrors BeforeUpdate's second branch so that the two lists align pair
                         // for pair.
                         DataRow row = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID).Rows[0];



                         string costsType = row["FCostsItem_xID"].ToString();
                         string costsTypeThree = row["FCostsItemL_xID"].ToString();
                         string computerCode = row["EconomicsAn_xID"].ToString();
                         string fundsSource = row["BudgetSource_xID"].ToString();

                         string eco = ""; // 经济科目
                         string fundsResource = ""; // 资金来源

                         D_FINANCECOSTSITEM costsTypeEntity = (D_FINANCECOSTSITEM)RunServerFunction.DBFunction.Select("D_FinanceCostsItem", decimal.Parse(costsType));
                         // Uses the same lookup as BeforeUpdate's second branch, so the logged and
                         // rebuilt project names come from FCostsItemLN.
                         D_FINANCECOSTSITEML costsTypeThreeEntity = (D_FINANCECOSTSITEML)RunServerFunction.DBFunction.Select("D_FinanceCostsItemL", decimal.Parse(costsTypeThree));

                         if (computerCode != "")
                         {
                             D_ECONOMICSACCOUNT computerCodeEntity = (D_ECONOMICSACCOUNT)RunServerFunction.DBFunction.Select("D_EconomicsAccount", decimal.Parse(computerCode));
                         }
                         if (fundsSource != "")
                         {
                             D_PARAMETER_LINE fundsSourceEntity = (D_PARAMETER_LINE)RunServerFunction.DBFunction.Select("D_Parameter_Line", decimal.Parse(fundsSource));
                         }

                         strQ = "预算代码:" + row["YSDM"]
                             + ",项目类别:" + costsTypeEntity.FCostsItemN
                             + ",项目名称:" + costsTypeThreeEntity.FCostsItemLN
                             + ",资金用途:" + row["FinanceAccount"]
                             + ",经济科目:" + eco
                             + ",二上金额:" + row["BudgetAmount"]
                             + ",以前年度项目本年支出金额:" + row["AgoAmount"]
                             + ",本年支出采购金额:" + row["BNCGAmount"]
                             + ",本年采购以后年度支出金额:" + row["BNCGYHAmount"]
                             + ",资金来源:" + fundsResource
                             + ",是否政府采购:" + row["IsZFCG"]
                             + ",政府采购金额:" + row["ZFCGAmount"]
                             + ",编报依据:" + row["Note"].ToString().Replace(",", "，");

                         string sql = @"select top 1 * from Rate_YSBBSJDZB where type='Rate_BudgetReportAgainLTwo' and bbid=" + CurrentRecordID.ToString() + " order by id desc";
                         if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                         {
                             sql = @"select * from (select * from Rate_YSBBSJDZB where type='Rate_BudgetReportAgainLTwo' and bbid=" + CurrentRecordID.ToString() + " order by id desc) where rownum<=1";
                         }
                         DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                         string dc_q = dt.Rows[0]["ContenQ"].ToString();

                         if (strQ != dc_q)
                         {
                             string q = "";
                             string q1 = "";
                             string[] sValue1 = strQ.Split(',');
                             string[] sValue2 = dc_q.Split(',');
                             // Same positional comparison as the first branch, over the 13 pairs
                             // of this layout.
                             for (int i = 0; i < sValue2.Length; i++)
                             {
                                 var q1s = sValue2[i].Split(':')[0];
                                 var q2s = sValue2[i].Split(':')[1];

                                 var h1s = sValue1[i].Split(':')[0];
                                 var h2s = sValue1[i].Split(':')[1];

                                 if (q2s != h2s)
                                 {
                                     q = q + q1s+ ":" + q2s + ",";
                                     q1 = q1 + h1s + ":" + h2s+ ",";
                                                                       }
                             }

                             q = q.TrimEnd(',');
                             q1 = q1.TrimEnd(',');
                             RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_YSBBSJDZB set ContenQ='" + q.Replace("'", "''") + "',ContenH='" + q1.Replace("'", "''") + "' where id=" + dt.Rows[0]["id"].ToString());
                                                      
                             #region 删除责任人意见时，将编报首页的编报依据置为Y 开始
                             string qw = q1;
                             string[] values = qw.Split(',');
                                      
                             // Unlike the first branch, any change set that is not exactly the
                             // note sets isbbyj to N in the else part. For example, changing both
                             // 二上金额 and the note gives two elements and leads to N.
                             if (values.Length == 1 && values[0].Split(':')[0] == "编报依据")
                             {
                                 var bbid = row["sheetpointer_xid"].ToString();


                                 string sql111 = "select top 1 a.* from ad_checkinfo a left join AD_CHECKDOC b on b.id = a.SHEETPOINTER_XID where b.DOCUMENTID = " + bbid + " and b.DOCTYPE = '预算编报二上' order by a.id desc";
                                 if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                                 {
                                     sql111 = "select * from (select a.* from ad_checkinfo a left join AD_CHECKDOC b on b.id = a.SHEETPOINTER_XID where b.DOCUMENTID = " + bbid + " and b.DOCTYPE = '预算编报二上' order by a.id desc) where rownum <= 1";
                                 }
                                 DataTable dt111 = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql111).Tables[0];

                                 if (dt111.Rows.Count > 0)
                                 {
                                     // Y is set only when the latest entry is unapproved
                                     // (IsApproved N) and not titled 本人提交; with no entry or other
                                     // values, isbbyj keeps its current value.
                                     if (dt111.Rows[0]["IsApproved"].ToString() == "N" &&
                                         dt111.Rows[0]["APPROVEDTITLE"].ToString() != "本人提交")
                                     {
                                         RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetReportAgain set isbbyj='Y' where id=" + bbid);
                                     }
                                 }
                             }
                             else
                             {
                                 // Any other change set, including several fields changed
                                 // together, sets the parent report's flag to N.
                                 var bbid = row["sheetpointer_xid"].ToString();
                                 RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_BudgetReportAgain set isbbyj='N' where id=" + bbid);
                             }
                             #endregion 删除责任人意见时，将编报首页的编报依据置为Y 结束
                         }

                         else
                         {
                             // Same cleanup as the first branch when the rebuilt list equals the
                             // logged one.
                             RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete Rate_YSBBSJDZB  where id=" + dt.Rows[0]["id"].ToString());
                         }
                     }



                      // Also reached for unrecognised system names, with no database work done.
                      return true;
      	  } catch(Exception ex) {
      	    Message = ex.Message;
      	    return false;
      	  } 
      	}

      	/// <summary>
      	/// 构造方法
      	/// </summary>
      	public Rate_BudgetReportAgainLTwo() {
      	}
   }
}
