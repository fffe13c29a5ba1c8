/*
 * Rebuilds ZS_DocMiddleTable as a summary of workflow documents. A single SQL batch empties the
 * table and inserts one row for each AD_CHECKDOC row with a non-null ID. Each row carries
 * '|'-joined approver, opinion and attachment lists. GenDocInfoIntoMiddleTable then reads every
 * row back and calls GetDocFieldData, which queries the document's own business table for bill
 * code, notes, amount and organisation, and uses GetExpressionValue for the summary when it comes
 * back empty. Results are written back row by row with UPDATE statements, and a row that cannot be
 * filled gets its ErrorMessage set instead of stopping the loop. SQL text branches on the
 * configured database type in several places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PanServerExternalFunction;
using System.Data;
using System.Data.Common;
using AlveLix;
using System.IO;
using Newtonsoft.Json;

namespace govServerFunction
{
    /// <summary>
    /// 单据查询服务方法
    /// </summary>
    public class DocSearchServerFunction : SyviVo
    {
        /// <summary>
        /// 生成单据中间表基础数据
        /// </summary>
        public bool GenDocInfoIntoMiddleTable()
        {
            // The outer try turns any error that escapes the steps below (the initial batch, the
            // budget read, reading the table back, or an unguarded fallback update) into a log
            // entry and a false return. Errors for a single document are handled inside the loop.
            try
            {
                // Only used to report how many rows were processed in the success log.
                int dataCount = 0;
                //清空单据中间表数据，生成基础数据
                string sql = @"truncate table ZS_DocMiddleTable;
                            insert into ZS_DocMiddleTable
                            select 
	                            '' as BillCode,
	                            doc.DOCUMENTID as DocumentID,
	                            doc.ID as CheckDocID,
	                            doc.DOCTABLENAME as DocTableName,
	                            doc.DOCTYPE as DocType,
	                            doc.CREATEBYUSERNAME_XID as ApplyUserID,
	                            duser.NAME as ApplyUserName,
	                            doc.DOCCREATETIME as ApplyDate,
	                            0 as ApplyOrgID,
	                            '' as ApplyOrgName,
	                            (select top 1 ApprovalUserID = (stuff((select '|' +  Convert(varchar(20), b.APPROVEDUSER_XID) from AD_CHECKINFO b where SHEETPOINTER_XID = a.SHEETPOINTER_XID for xml path('')),1,1,'')) from AD_CHECKINFO a where SHEETPOINTER_XID=doc.ID group by SHEETPOINTER_XID,a.APPROVEDTIME order by a.APPROVEDTIME asc) as CheckUserIDList,
	                            (select top 1 ApprovalUserName = (stuff((select '|' + u.NAME from AD_CHECKINFO b left join D_USER u on b.APPROVEDUSER_XID=u.ID where SHEETPOINTER_XID = a.SHEETPOINTER_XID for xml path('')),1,1,'')) from AD_CHECKINFO a left join D_USER u on a.APPROVEDUSER_XID=u.ID where SHEETPOINTER_XID=doc.ID group by SHEETPOINTER_XID,a.APPROVEDTIME order by a.APPROVEDTIME asc) as CheckUserIDList,
	                            (select top 1 ApprovalResult = (stuff((select '|' + '[' + APPROVEDTITLE + ']' + u.NAME + ':' + CHECKRESULT from AD_CHECKINFO b left join D_USER u on b.APPROVEDUSER_XID=u.ID where SHEETPOINTER_XID = a.SHEETPOINTER_XID for xml path('')),1,1,'')) from AD_CHECKINFO a left join D_USER u on a.APPROVEDUSER_XID=u.ID where SHEETPOINTER_XID=doc.ID group by SHEETPOINTER_XID,a.APPROVEDTIME order by a.APPROVEDTIME asc) as CheckSuggestList,
	                            doc.LastCheckTime as LastCheckDate,
	                            ''as Notes,
	                            (select top 1 AttacherID = (stuff((select '|' + Convert(varchar(20),ID) from ATTACHER  where RECORDID=a.RECORDID for xml path('')),1,1,'')) from ATTACHER a where SYSTEMUPLOAD='N' and DISCARD='N' and RECORDID=doc.DOCUMENTID group by RECORDID,DATEMARK order by DATEMARK asc) as AttachIDList,
	                            (select top 1  AttacherName = (stuff((select '|' + DOCNAME from ATTACHER  where RECORDID=a.RECORDID for xml path('')),1,1,'')) from ATTACHER a where SYSTEMUPLOAD='N' and DISCARD='N'and RECORDID=doc.DOCUMENTID group by RECORDID,DATEMARK order by DATEMARK asc) as AttachNameList,
	                            '' as DocDesc,
	                            0 as BudgetAmount,
	                            n.NODETYPE as WorkflowState,
	                            GetDate() as CreateDate,
                                '' as ErrorMessage
                            from  AD_CHECKDOC doc
	                            left join AD_NODE n on doc.NEXTNODE_XID=n.ID
	                            left join d_user duser on doc.CREATEBYUSERNAME_XID=duser.ID
                            where not(doc.ID is null)
                            order by doc.ID asc";

                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Orcale11)
                {
                    //oracle下兼容处理
                }

                // The truncate and insert run as one command. The insert has no column list, so
                // values map by position and the repeated alias CheckUserIDList does not matter.
                // BillCode, Notes, DocDesc, ApplyOrg and BudgetAmount start empty or zero and are
                // filled by the loop. In each list, STUFF(...,1,1,'') removes the leading
                // separator: approvers 5 and 7 give '|5|7', which becomes '5|7'. The inner FOR XML
                // PATH covers all check rows of the document; the GROUP BY and TOP 1 only reduce
                // the output to one value.
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);


                //生成业务单据其他信息
                System.Text.StringBuilder sbError = new System.Text.StringBuilder();

                //1、读取表单据关联的预算金额信息 C_BudgetConfig
                DataTable dtBudget;
                // A failure here is rethrown with context and reaches the outer catch, so the
                // whole run returns false.
                try
                {
                    // Yields a DOCTYPE to column-name map. When ISPAY is 'N' the apply field is
                    // used; any other value, including NULL, falls to the pay field.
                    dtBudget = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, @"select t.DOCTYPE,(case t.ISPAY when 'N' then c.APPLYFIELD else c.PAYFIELD end) AmountField from C_BUDGETCONFIG 	c left join AD_MENUTREE t on t.ID=c.CODE_XID").Tables[0];
                }
                catch (Exception err)
                {
                    throw (new Exception("读取表单据关联预算信息 C_BudgetConfig 时出现错误：" + err.Message));
                }

                //2、读取单据表
                string strSql = @"select * from ZS_DocMiddleTable ";
                // ID is read below but is not produced by the insert, so its value comes from the
                // table itself.
                DataTable dtCheckDoc = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, strSql).Tables[0];

                for (int i = 0; i < dtCheckDoc.Rows.Count; i++)
                {
                    DataRow dr = dtCheckDoc.Rows[i];
                    // Convert.ToDecimal throws on DBNull, and that exception ends the whole run
                    // through the outer catch.
                    decimal id = Convert.ToDecimal(dr["ID"]);
                    string docType = dr["DocType"].ToString();
                    string docTableName = dr["DocTableName"].ToString();
                    decimal documentID = Convert.ToDecimal(dr["DocumentID"]);

                    //获取业务单据其他信息
                    DocExtInfo info = null;
                    string errVal = "";
                    // dtBudget is only read by GetDocFieldData, where it drives the choice of
                    // amount column.
                    bool bHas = GetDocFieldData(docType, docTableName, documentID, ref dtBudget, out info, out  errVal);

                    if (bHas)
                    {
                        // String values have single quotes doubled before formatting, so "it's" is
                        // stored as 'it''s'. Numeric values are inserted as they are.
                        string updateSql = @"update ZS_DocMiddleTable set BillCode='{0}',Notes='{1}',DocDesc='{2}',BudgetAmount={3},ApplyOrgID={4},ApplyOrgName='{5}' where ID={6};";
                        updateSql = string.Format(updateSql, (info.BillCode ?? "").Replace("'", "''"), (info.Notes ?? "").Replace("'", "''"), (info.DocDesc ?? "").Replace("'", "''"), info.BudgetAmount, info.ApplyOrgID, (info.ApplyOrgName ?? "").Replace("'", "''"), id);
                        try
                        {
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
                        }
                        catch (Exception err2)
                        {
                            // Stores the database message together with the failing SQL for later
                            // analysis. This update is not guarded, so if it throws, the outer
                            // catch ends the run.
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format("update ZS_DocMiddleTable set ErrorMessage='{1}' where ID={0};", id, (err2.Message + "SQL:" + updateSql).Replace("'", "''")));
                        }
                    }
                    else
                    {
                        //生成单据其他信息的时候发生错误，记录下来，准备分析
                        try
                        {
                            // errVal comes from GetDocFieldData and describes either a missing
                            // document row or the exception with its SQL.
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format("update ZS_DocMiddleTable set ErrorMessage='{1}' where ID={0};", id, errVal.Replace("'", "''")));
                        }
                        catch (Exception err2)
                        {
                            // Falls back to the shorter exception message when the full error text
                            // could not be written.
                            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format("update ZS_DocMiddleTable set ErrorMessage='{1}' where ID={0};", id, err2.Message.Replace("'", "''")));
                        }

                    }
                }
                // Counts every row processed, including those that only received an ErrorMessage.
                dataCount = dtCheckDoc.Rows.Count;

                AlveLix.LogHelper.TextLogger.WriteLog("task", "DocSearchServerFunction,GenDocInfoIntoMiddleTable():执行成功,共生成" + dataCount.ToString() + "条记录。");
                return true;
            }
            catch (Exception err)
            {
                AlveLix.LogHelper.TextLogger.WriteLog("task", "DocSearchServerFunction,GenDocInfoIntoMiddleTable():执行过程中出现错误：" + err.Message + err.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 获取业务单据其他信息
        /// </summary>
        private bool GetDocFieldData(string docType, string docTableName, decimal documentID, ref DataTable dtX, out DocExtInfo v, out string error)
        {
            // Both out parameters are assigned before the try, so every return path leaves them
            // set. On failure v keeps its default field values.
            v = new DocExtInfo();
            error = "";
            // Declared outside the try so the catch can append the SQL that failed.
            string strSql = "";

            try
            {
                //单据编号  
                string billCode = "";
                // These variables first hold SQL column expressions for building the query; notes
                // and docDesc are later overwritten with the fetched values.
                string notes = "";
                string docDesc = "";
                string amountField = "";
                string orgId = "";
                string orgName = "";

                //以下字段可能为空，需要特殊处理一下
                billCode = "doctable.billcode";
                notes = "doctable.notes";
                // The literal 0 is used when no budget config matches, so such documents get
                // amount 0.
                amountField = "0";
                docDesc = "''";
                // The default organisation column is OrgCode_XID. Contract approval and contract
                // change tables use ContractDepartCode_XID, and Rate_BudgetChange uses
                // OrgName_XID. Names are compared case-insensitively through ToUpper.
                orgId = "doctable.OrgCode_XID";
                if (docTableName.ToUpper() == "C_ContractApproval".ToUpper() || docTableName.ToUpper() == "C_ContractAlter".ToUpper())
                {
                    orgId = "doctable.ContractDepartCode_XID";
                }
                if (docTableName.ToUpper() == "Rate_BudgetChange".ToUpper())
                {
                    orgId = "doctable.OrgName_XID";
                }

                //从C_BudgetConfig表读取
                if (dtX != null)
                {
                    // Only the first config row for the document type is used.
                    DataRow[] rows = dtX.Select("DOCTYPE='" + docType + "'");
                    if (rows.Length > 0)
                    {
                        // For example, an AmountField value X gives the column expression
                        // doctable.X in the query.
                        amountField = "doctable." + rows[0]["AmountField"].ToString();
                    }
                }

                //准备获取原始值的SQL
                strSql = @"declare @sql varchar(1000)
                            if (select col_length('" + docTableName + @"', 'Notes')) IS NULL  
                                begin
			                        set @sql ='select " + billCode + @" as billcode,'''' as notes,'''' as docDesc," + amountField + @" as amount,o.ID as orgid,o.Name as orgname 
                                    from " + docTableName + @" doctable
                                    left outer join D_ORGANIZATION o on " + orgId + @"=o.ID 
                                    where doctable.id=" + documentID.ToString() + @"'
                                end
                                else    
                                begin
                                    set @sql ='select " + billCode + @" as billcode," + notes + @" as notes,'''' as docDesc," + amountField + @" as amount,o.ID as orgid,o.Name as orgname 
                                    from " + docTableName + @" doctable
                                    left outer join D_ORGANIZATION o on " + orgId + @"=o.ID 
                                    where doctable.id=" + documentID.ToString() + @"'
                                end
		                    exec (@sql)";
                //oracle数据库
                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Orcale11)
                {
                    // The default query above is a T-SQL batch: col_length returns NULL when the
                    // table has no Notes column, and the dynamic SQL then selects an empty literal
                    // instead. Doubled quotes in the batch become single quotes inside @sql. For
                    // Oracle, the same check uses user_tab_columns with the table name
                    // upper-cased.
                    object param_exist = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select count(*) from user_tab_columns where table_name='" + docTableName.ToUpper() + "' and COLUMN_NAME='NOTES'");
                    // A count of 0 means the table has no NOTES column, so an empty literal
                    // replaces doctable.notes.
                    strSql = "select " + billCode + " as billcode," + (Convert.ToInt32(param_exist) == 0 ? "''" : notes) + @" as notes,'' as docDesc," + amountField + @" as amount,o.ID as orgid,o.Name as orgname 
                                          from " + docTableName + @" doctable
                                          left outer join D_ORGANIZATION o on " + orgId + @"=o.ID 
                                          where doctable.id = " + documentID.ToString();
                }

                // These two special cases replace the query chosen above for either database type.
                if (docTableName.ToUpper() == "Rate_EquipmentApply".ToUpper())
                {
                    // The inner query keeps budget rows only when the cost item matches
                    // BUDGETCOSTSITEML. The right join back to the plain row keeps BILLCODE and
                    // xmmc even when nothing matches; notes2, org and amount are then NULL. Column
                    // names differ in case from those read below, which DataTable lookup
                    // tolerates.
                    strSql = string.Format(@"select b.BILLCODE,b.notes1,a.notes2,a.OrgID,a.OrgName,a.amount
                                                    from( select a.billcode as billcode, c.NAME as notes2,o.ID as orgid,o.Name as orgname ,a.APPLYAMOUNT as amount
                                                            from Rate_EquipmentApply a 
                                                            left join Rate_BudgetAccount b on a.BUDGET_XID=b.ID 
                                                            left join D_FinanceAccount c on b.FINANCEACCOUNT_XID = c.ID
                                                            left join D_FinanceCostsItemL d on b.FCOSTSITEML_XID =d.id
                                                            left join D_ORGANIZATION o on a.ORGCODE_XID=o.ID 
                                                            where a.BUDGETCOSTSITEML=d.fcostsitemlN and a.ID={0}) a
                                                    right join (select BILLCODE as billcode,xmmc as notes1 from Rate_EquipmentApply where id={0}) b on a.BILLCODE=b.billcode", documentID);
                }
                else if (docTableName.ToUpper() == "C_ContractSettleApply".ToUpper()
                    || docTableName.ToUpper() == "C_ContractRenewal".ToUpper()
                    )
                {
                    // Notes come from the linked contract's name through c_contractaccount.
                    // docDesc is the empty literal, so the summary falls through to
                    // GetExpressionValue.
                    strSql = string.Format(@"select doctable.billcode, c.contractname as notes ,{2} as amount,{3} as docDesc,o.ID as orgid,o.Name as orgname 
                                                    from {1} doctable 
                                                    left join c_contractaccount b on doctable.contractcode_xid=b.id 
                                                    left join c_contractapproval c on b.billcode_xid=c.id
                                                    left join D_ORGANIZATION o on doctable.ORGCODE_XID=o.ID
                                                    where doctable.id={0}", documentID, docTableName, amountField, docDesc);
                }

                //获取基础数据
                DataTable dtDoc = null;
                try
                {
                    // The rethrown message names the table; the method's own catch then appends
                    // the SQL to the error text.
                    dtDoc = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, strSql).Tables[0];
                }
                catch (Exception err)
                {
                    throw (new Exception("读取表：" + docTableName + "数据时出现错误：" + err.Message));
                }

                // No row yields a not-found error and false, so the caller records ErrorMessage
                // instead of updating the row.
                if (dtDoc != null && dtDoc.Rows.Count > 0)
                {
                    DataRow drDoc = dtDoc.Rows[0];
                    billCode = Convert.ToString(drDoc["billcode"]);
                    // NULL amount and organisation ID map to 0 so the numeric UPDATE values stay
                    // valid.
                    decimal amount = Convert.ToDecimal(DBNull.Value.Equals(drDoc["amount"]) ? 0 : drDoc["amount"]);
                    decimal reOrgID = Convert.ToDecimal(DBNull.Value.Equals(drDoc["orgid"]) ? 0 : drDoc["orgid"]);
                    // Convert.ToString turns DBNull into an empty string, so NULL text columns
                    // become empty strings.
                    string reOrgName = Convert.ToString(drDoc["orgname"]);

                    if (docTableName.ToUpper() == "Rate_EquipmentApply".ToUpper())
                    {
                        // xmmc (notes1) is preferred; when it is empty, the finance account name
                        // (notes2) is used. The summary copies the chosen note.
                        string noteNew = Convert.ToString(drDoc["notes1"]);
                        if (!string.IsNullOrEmpty(noteNew))
                        {
                            notes = Convert.ToString(drDoc["notes1"]);
                        }
                        else
                        {
                            notes = Convert.ToString(drDoc["notes2"]);
                        }
                        docDesc = notes;
                    }
                    else
                    {
                        notes = Convert.ToString(drDoc["notes"]);
                        docDesc = Convert.ToString(drDoc["docDesc"]);
                    }

                    v.BillCode = billCode;
                    v.Notes = notes;
                    v.BudgetAmount = amount;
                    v.DocDesc = docDesc;
                    v.ApplyOrgID = reOrgID;
                    v.ApplyOrgName = reOrgName;

                    //取右侧摘要
                    //如果摘要为空，从RATE_BILLPREFIX找到特殊的计算公式
                    if (v.DocDesc.Length == 0)
                    {
                        // Default queries always return an empty docDesc, so for those tables the
                        // summary always comes from this lookup.
                        v.DocDesc = GetExpressionValue(docType, docTableName, documentID.ToString());
                    }

                    return (true);
                }
                error = "未找到该单据！SQL：" + strSql.Replace("'", "''");
                return (false);
            }
            catch (Exception err)
            {
                // The SQL is appended with its quotes left as they are; the caller doubles them
                // before storing.
                error = err.Message + " SQL：" + strSql;
                return (false);
            }
        }

        /// <summary>
        /// 读取单据表配置表
        /// </summary>
        private List<DocTableJson> AnalysisJson()
        {
            // A missing or unreadable file throws out of this method.
            string strJson = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "WebPage//DocTable.json");
            // Json.NET binds each entry to DocTableJson by property name, case-insensitively by
            // default.
            return JsonConvert.DeserializeObject<List<DocTableJson>>(strJson);
        }

        /// <summary>
        /// 表字段格式化,合并多个字段
        /// </summary>
        private string FormatToFieldSqlString(string fields)
        {
            // The empty literal and single field names are returned unchanged.
            if (fields != "''")
            {
                // Empty items are dropped, so 'a,,b' is treated as two fields.
                var temp = fields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (temp.Length > 1)
                {
                    fields = "";
                    foreach (var f in temp)
                    {
                        // On SQL Server, 'a,b' becomes
                        // Convert(varchar(200),a)+Convert(varchar(200),b), joining the fields into
                        // one text value.
                        string k = "Convert(varchar(200)," + f + ")+";
                        if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Orcale11)
                        {
                            k = "to_char(" + f + ")||";
                        }
                        fields += k;
                    }
                    // Removes the '+' left after the last field.
                    fields = fields.TrimEnd('+');
                }
            }
            return fields;
        }

        /// <summary>
        /// 处理特殊的摘要
        /// </summary>
        private string GetExpressionValue(string docType, string tableName, string documentId)
        {
            string exString = "";

            // Only the first RATE_BILLPREFIX row for the document type is used.
            string sqlGT = string.Format(@"select CustomizedExpression as expression,CUSTOMIZEDEXPRESSIONPSM as psm, CustomizedExpressionParam as para 
                                        from RATE_BILLPREFIX a left join AD_MENUTREE b on a.TYPENAME_XID=b.ID 
                                        where b.DOCTYPE='{0}'", (docType ?? "").Replace("'", "''"));

            // Errors from this query are not caught here; GetDocFieldData's catch marks the whole
            // row as failed.
            DataTable dtGT = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlGT).Tables[0];
            if (dtGT != null && dtGT.Rows.Count > 0)
            {
                DataRow rowGT = dtGT.Rows[0];
                // Only a non-blank expression triggers evaluation. The document's full row, the
                // psm text and the para value are then passed to the expression engine.
                if (rowGT != null && rowGT["expression"] != null && !string.IsNullOrWhiteSpace(rowGT["expression"].ToString()))
                {
                    //自定义表达式
                    DataTable dtValue = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, string.Format(@"select * from {0} where id={1}", tableName, documentId)).Tables[0];
                    try
                    {
                        exString = RunServerFunction.DBFunction.GetExpressionValue(dtValue, rowGT["psm"].ToString(), rowGT["para"]);

                    }
                    catch (Exception err)
                    {
                        // An evaluation error is returned as the text, so the message ends up
                        // stored as the summary.
                        exString = err.Message;
                    }
                }
            }
            // An empty string is returned when no expression is configured.
            return exString;
        }

        /// <summary>
        /// 取单据编码
        /// </summary>
        private string GetBillCode(string tableName, string documentId)
        {
            // The direct cast needs the scalar result to be a string; a DBNull or numeric billcode
            // would throw.
            return (string)RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, string.Format(@"select billcode from {0} where id={1}", tableName, documentId));
        }

        /// <summary>
        /// 取退回状态
        /// </summary>
        private bool GetReturn(string checkDocId)
        {
            // Takes the most recent check entry for the document.
            string strSql = string.Format(@"select top 1 isapproved from ad_checkinfo where SHEETPOINTER_XID ={0} order by approvedtime desc", checkDocId);
            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Orcale11)
            {
                // Oracle has no TOP, so ROWNUM over an ordered subquery picks the latest row
                // instead.
                strSql = string.Format(@"select * from (select isapproved from ad_checkinfo where SHEETPOINTER_XID ={0} order by approvedtime desc) where rownum <= 1", checkDocId);
            }
            string sIsApproved = Convert.ToString(RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, strSql));
            // True only when the latest entry's isapproved is "N". An empty result becomes "" and
            // gives false.
            return (sIsApproved == "N" ? true : false);
        }
    }

    /// <summary>
    /// Describes one entry of DocTable.json, mapping a document type to its table and column names.
    /// </summary>
    public class DocTableJson
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public string doctype { get; set; }
        /// <summary>
        /// 数据表
        /// </summary>
        public string table { get; set; }
        public string billcode { get; set; }
        public string account { get; set; }
        public string notes { get; set; }
        public string docdesc { get; set; }
        public string orgid { get; set; }
    }
}
