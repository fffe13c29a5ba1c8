/*
 * Builds the XML lists a mobile client pages through: documents the current user has approved
 * (done list), the document types found among them, and documents the current user created. Each
 * public method reads the current user ID, picks an Oracle or SQL Server query by DBType, runs it
 * through GetExecuteScalar or GetDataTable, and appends elements into a StringBuilder. That text
 * is handed to XmlOperateCollection.AddXmlAttribute on a fresh NewDataSet root. The two paged
 * lists first run a count query to fix the page window, then fetch only that window, and pass each
 * row to a row writer that asks a prompt helper for a content text and skips rows whose text is
 * empty. Filter values are spliced into the SQL text, so FromTime is expected as yyyy-mm-dd and
 * DocType as one name or several joined by ','.
 */
using System;
using System.Text;
using System.Data;
using System.Xml;
using AlveLix;
using SelvaNo.Base;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Web;
using VelnoNor.Server;
using System.Xml.Serialization;
using System.Linq;
using System.Web.Security;
using SelvaNo;
using System.Web.Hosting;
using PanSchema.DomainObject;
using VelnoNor;
using System.Web.Services.Protocols;
using VelnoNor.Cards;
using VelnoNor.WeChatWork;

/// <summary>
/// 提供WF_Service以外的Service
/// </summary>
public partial class MobileServiceAccess : PanWebBase
{
    #region 已办事务前台功能:(待办已合并到了MoblieService中)

    /// <summary>
    /// 取已办事务列表
    /// </summary>
    /// <param name="PageIndex">页码</param>
    /// <param name="PageSize">每页大小</param>
    /// <param name="FromTime">从什么时间开始查询(yyyy-mm-dd)</param>
    /// <returns>已办列表</returns>
    public string GetDoneList(int PageIndex, int PageSize, string FromTime, string DocType)
    {
        // Any exception in the body is caught at the end and rethrown as a new Exception that
        // carries only the original message.
        try
        {
            // FromTime goes through getSafeParam and is then placed inside quoted literals in both
            // queries. It is compared as text, so it needs the yyyy-mm-dd form to order correctly
            // against the formatted approval dates.
            FromTime = AlveLix.SqlHelper.getSafeParam(FromTime);
            // A null, empty or whitespace DocType turns the type filter off. Anything else adds an
            // AD_CheckDoc.DocType in(...) clause to both the count query and the page query.
            bool IsFiterDocType = false;
            if (string.IsNullOrWhiteSpace(DocType))
                IsFiterDocType = false;
            else
                IsFiterDocType = true;

            decimal userId = this.RunServerFunctionObject.CurrentUserID;


            // A DocType that contains the phrase where doctype in, in any letter case, is replaced
            // by what WeChatWorkAccess.StripDocTypeFilter returns for it before quoting.
            if (IsFiterDocType && DocType.ToLower().IndexOf("where doctype in") >= 0)
            {
                DocType = VelnoNor.WeChatWork.WeChatWorkAccess.StripDocTypeFilter(DocType);

            }
            // Splits the list on the ',' separator, doubles the single quotes inside each name and
            // rejoins the parts, so the result fits between the in(' and ') that the queries wrap
            // around it. For example, A','B'C becomes A','B''C. A null DocType becomes an empty
            // string here, but the filter is off in that case anyway.
            DocType = string.Join("','", (DocType ?? "").Split(new string[] { "','" }, StringSplitOptions.None).Select(t => t.Replace("'", "''")));

            string count = "";
            if (DBType == PanDataBaseType.Oracle)
            {
                // Oracle count: distinct documents that the user approved on or after FromTime and
                // whose workflow has a CP_CONFIG row. It uses the same conditions as the page
                // query, so pageTotalNum and the window agree. With an empty FromTime the to_char
                // comparison matches nothing, since Oracle treats '' as NULL.
                count = string.Format(@"
                    SELECT count(distinct AD_CheckDoc.ID)
                    FROM AD_CheckDoc AD_CheckDoc
                    JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 
                    WHERE AD_CheckDoc.ID in(select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0}
                        AND to_char(ApprovedTime,'yyyy-mm-dd') >='{1}'){2}", userId.ToString(), FromTime, IsFiterDocType?" and AD_CheckDoc.DocType in('"+DocType+"') ":" ");
            }
            else
            {
                // SQL Server count: style 121 renders ApprovedTime as yyyy-mm-dd hh:mi:ss.mmm, and
                // the first 10 characters keep the date. The FromTime literal is already text, so
                // SubString simply takes its first 10 characters. An empty FromTime here lets
                // every approval through.
                count = string.Format(@"
                    SELECT count(distinct AD_CheckDoc.ID)
                    FROM AD_CheckDoc AD_CheckDoc
                    JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 
                    WHERE AD_CheckDoc.ID in(select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0}
					    AND SubString(convert(VARCHAR, ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '{1}', 121), 1, 10)) {2}", userId.ToString(), FromTime, IsFiterDocType?" and AD_CheckDoc.DocType in('"+DocType+"') ":" ");
            }
            // The page window is the row range above firstIndex and up to lastIndex over the
            // ranked results, which are numbered from 1.
            int pageTotalNum = 0;
            int firstIndex = 0;
            int lastIndex = 0;
            int rowCount = Convert.ToInt32(GetExecuteScalar<Decimal>(count));
            if (rowCount > 0)
            {
                // Example: 23 rows with PageSize 10 give 3 pages. A PageIndex of 5 is clamped to
                // 3, firstIndex becomes 20 and lastIndex stops at 23, so rows 21 to 23 come back.
                // A PageSize of 0 makes the division infinite, and Convert.ToInt32 throws.
                pageTotalNum = Convert.ToInt32(Math.Ceiling((rowCount * 1.0) / PageSize));                  //页数
                if (PageIndex > pageTotalNum)
                    PageIndex = pageTotalNum;
                firstIndex = PageSize * (PageIndex - 1);

                if (firstIndex + PageSize <= rowCount)
                    lastIndex = firstIndex + PageSize;
                else
                    lastIndex = rowCount;
            }
            else
            {
                // With no rows the window still spans one page, so the query keeps the same shape.
                // It returns nothing, and pageTotalNum is reported as 0.
                pageTotalNum = 0;
                PageIndex = 1;
                firstIndex = 0;
                lastIndex = PageSize;
            }
            string sql = "";
            if (DBType == PanDataBaseType.Oracle)
            {
                // Oracle page query. topInfo ranks each document's approvals by this user since
                // FromTime, newest first, and keeps rank 1, so each document appears once with its
                // latest approval's ID, node and time. The outer ROW_NUMBER is aliased as the
                // quoted name rownum to avoid Oracle's ROWNUM keyword, and two nested filters cut
                // the result to the window. DocTypeShowName falls back to DocType when the menu
                // tree name is missing or empty.
                sql = string.Format(@"
                    select * from
                    (
                        SELECT 
                        * 
                        FROM 
                        (
                        select 	
                            ROW_NUMBER() OVER ( ORDER BY CheckTime DESC ) AS ""rownum""
                            ,temp.*
                        FROM
                            (SELECT distinct    
                            topInfo.ID AS CheckInfoId
                            ,topInfo.NODE_XID AS NodeID
                            ,AD_CheckDoc.workflow_xid AS WorkFlowID
                            ,topInfo.APPROVEDTIME AS CheckTime
                            ,AD_CheckDoc.ID AS CheckDocId
                            ,AD_CheckDoc.DocType as DocType
                            ,(case when menutree.ShowName is null or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
                            ,AD_CheckDoc.DocumentID AS DocumentID
                            ,m.APPLYUSERNAME AS CreateByUserName
                            ,ad_node.DocStatus AS DocStatus
                            ,AD_CheckDoc.DocCreateTime as DocCreateTime
                            ,AD_CheckDoc.DocTableName as DocTableName
                            ,m.BILLCODE 
                            ,m.APPLYORGNAME 
                            FROM AD_CheckDoc AD_CheckDoc 
                            LEFT JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType
                            LEFT JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid 
                            left join zs_ext_docdata m on m.checkdocid=AD_CheckDoc.id
                            JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid	
		                    join (
			                    select 
					                    ROW_NUMBER() over(partition by SHEETPOINTER_XID order by APPROVEDTIME desc) as ""rnum""
					                    ,ID,NODE_XID,APPROVEDTIME,SHEETPOINTER_XID	
				                    from Ad_CheckInfo
				                    where ApprovedUser_Xid = {0} AND to_char(Ad_CheckInfo.ApprovedTime,'yyyy-mm-dd') >= '{1}'
		                    ) topInfo on topInfo.""rnum""=1 and topInfo.SHEETPOINTER_XID = AD_CheckDoc.ID
                            WHERE AD_CheckDoc.ID in(
			                    select distinct SHEETPOINTER_XID from Ad_CheckInfo where ApprovedUser_Xid = {0} AND to_char(Ad_CheckInfo.ApprovedTime,'yyyy-mm-dd') >= '{1}'
		                    ) {2}
                            order by CheckTime desc
                        ) temp
                        ) t WHERE t.""rownum"" <= {3}
                    ) where ""rownum"" > {4}", userId.ToString(), FromTime, IsFiterDocType?" and AD_CheckDoc.DocType in('"+DocType+"') ":" ", lastIndex.ToString(), firstIndex.ToString());
            }
            else
            {
                // SQL Server page query, with the same topInfo latest-approval ranking and
                // show-name fallback. Both window bounds sit in one WHERE, and the final ORDER BY
                // restores newest-first order. The arguments run in the opposite order to the
                // Oracle call: {3} is firstIndex and {4} is lastIndex.
                sql = string.Format(@"
                    SELECT 
                          * 
                         FROM 
                          (
                          select 	
                           ROW_NUMBER() OVER ( ORDER BY CheckTime DESC ) AS rownum
                           ,temp.*
                          FROM 
                           (SELECT distinct
                            topInfo.ID AS CheckInfoId
                            ,topInfo.NODE_XID AS NodeID
                            ,AD_CheckDoc.workflow_xid AS WorkFlowID
                            ,topInfo.APPROVEDTIME AS CheckTime
                            ,AD_CheckDoc.ID AS CheckDocId
                            ,AD_CheckDoc.DocType as DocType
                            ,(case when menutree.ShowName is null or len(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
                            ,AD_CheckDoc.DocumentID AS DocumentID
                            ,m.APPLYUSERNAME AS CreateByUserName
                            ,ad_node.DocStatus AS DocStatus 
                            ,AD_CheckDoc.DocCreateTime as DocCreateTime
                            ,AD_CheckDoc.DocTableName as DocTableName
            	            ,m.BILLCODE 
                            ,m.APPLYORGNAME 
                           FROM AD_CheckDoc AD_CheckDoc 
                           LEFT JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
                           LEFT JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid 
                           left join zs_ext_docdata m on m.checkdocid=AD_CheckDoc.id
                           JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		                   join (
			                   select 
					                   ROW_NUMBER() over(partition by SHEETPOINTER_XID order by APPROVEDTIME desc) rnum
					                   ,ID,NODE_XID,APPROVEDTIME,SHEETPOINTER_XID	
				                   from Ad_CheckInfo
				                   where ApprovedUser_Xid = {0} AND SubString(convert(VARCHAR, ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '{1}', 121), 1, 10)
		                   ) topInfo on topInfo.rnum=1 and topInfo.SHEETPOINTER_XID = AD_CheckDoc.ID
                           WHERE AD_CheckDoc.ID in(
			                    select distinct SHEETPOINTER_XID from Ad_CheckInfo where ApprovedUser_Xid = {0} AND SubString(convert(VARCHAR, ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '{1}', 121), 1, 10)
		                    ) {2}
                          ) temp
                         ) t
                         WHERE 
                          t.rownum > {3} AND t.rownum <= {4}
                         order by CheckTime desc", userId.ToString(), FromTime, IsFiterDocType?" and AD_CheckDoc.DocType in('"+DocType+"') ":"", firstIndex.ToString(), lastIndex.ToString());

                }

            // The row writer reads the aliases above. DataTable column lookup ignores case, so
            // DocumentId matches DocumentID and NodeId matches NodeID.
            System.Data.DataTable dtDone = GetDataTable(sql);

            System.Text.StringBuilder xmlIdSum = new StringBuilder();

            // pageTotalNum comes from the count query, not from the rows written below, so it
            // stays the same even when rows are dropped for an empty prompt.
            xmlIdSum.Append("<Table><pageTotalNum>");
            xmlIdSum.Append(pageTotalNum);
            xmlIdSum.Append("</pageTotalNum>");
            int n = 1;
            System.Collections.Generic.Dictionary<string, string> typeList = new System.Collections.Generic.Dictionary<string, string>();

            // Rows are written in query order, newest approval first. Each kept row becomes its
            // own Rows element holding a single Row.
            foreach (System.Data.DataRow row in dtDone.Rows)
            {
                DoneListAddRowToTable(row, ref typeList, n, ref xmlIdSum);
                n++;
            }

            xmlIdSum.Append("</Table>");

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            System.Xml.XmlNode root = doc.DocumentElement;
            // The assembled Table text is handed to AddXmlAttribute under the name MobileDoneList
            // on the empty NewDataSet root, and the root's outer XML is what the caller receives.
            XmlOperateCollection.AddXmlAttribute("MobileDoneList", xmlIdSum.ToString(), root, doc);
            return root.OuterXml;
        }
        catch (Exception ex) { throw new Exception(ex.Message); }
    }

    /// <summary>
    /// Appends one done-list entry to xmlIdSum. The entry is written only when
    /// DoneListGetPromptInfo returns a non-empty text, so a page can hold fewer entries than
    /// PageSize.
    /// </summary>
    private void DoneListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i, ref System.Text.StringBuilder xmlIdSum)
    {
        string txtPrompt = "";

        // NodeId here is the node of the user's latest approval, as chosen by topInfo, so the
        // prompt expression used is the one configured for that node.
        txtPrompt = DoneListGetPromptInfo(row["DocumentId"].ToString(), row["NodeId"].ToString(), row["DocType"].ToString());

        if (txtPrompt != "")            //显示的的内容不为空的情况下才可以加载（因为有时候doclist中的单据的单据类型(doctype)在cp_config下不存在，这样的话，就取得不到其提示信息，则要进行剔除）
        {
            xmlIdSum.Append("<Rows Name=\"");
            xmlIdSum.Append(row["DocType"].ToString());
            xmlIdSum.Append("\" >");
            // A DBNull DocCreateTime makes Convert.ToDateTime throw, which ends the whole list
            // call through the caller's catch.
            string docCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
            xmlIdSum.Append("<Row>");
            xmlIdSum.Append("<DocTypeShowName Name='");
            // DocTypeShowName and Content pass through SecurityElement.Escape, which turns quotes,
            // angle brackets and ampersands into entities so these values stay inside the
            // single-quoted Name attribute.
            xmlIdSum.Append(System.Security.SecurityElement.Escape(row["DocTypeShowName"].ToString()));
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<CheckDocId Name='");
            xmlIdSum.Append(row["CheckDocId"].ToString());
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<DocumentId Name='");
            xmlIdSum.Append(row["DocumentId"].ToString());
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<NodeId Name='");
            xmlIdSum.Append(row["NodeId"].ToString());
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<Content Name='");
            xmlIdSum.Append(System.Security.SecurityElement.Escape(txtPrompt));
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<DocCreateTime Name='");
            xmlIdSum.Append(docCreateTime);
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<DocTableName Name='");
            xmlIdSum.Append(row["DocTableName"].ToString());
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("</Row>");
            xmlIdSum.Append("</Rows>");
        }
    }

    /// <summary>
    /// Computes the text shown for a document. It looks up the CP_Config row for nodeId, evaluates
    /// that row's prompt expression against the document's main card, and returns the value, an
    /// error text, or an empty string.
    /// </summary>
    private string DoneListGetPromptInfo(string documentId, string nodeId, string docTypeName)
    {
        string txtPrompt = "";

        // A new RunServerFunctionClass is built on HttpContext.Current for each call. This runs
        // once per listed row and needs a current HTTP request.
        VelnoNor.Service.RunServerFunctionClass rsf = new VelnoNor.Service.RunServerFunctionClass(HttpContext.Current);
        DataTable dtConfig = rsf.DBFunction.GetCardData("CP_Config", "Cp_Config.NodeCode_xID = " + nodeId); //取得当前节点的表达式.

        if (dtConfig.Rows.Count > 0)
        {
            // When several config rows match the node, only the first one is used.
            DataRow row = dtConfig.Rows[0];
            string expression = Convert.ToString(row[CP_CONFIG.Field_PromptExpression]);
            expression = "' '+" + expression;             //加空格是为了用表达式算出来的text能够强制转换为string

            // The document type name resolves to its receipt type, and that type's Sheet name is
            // the entity the expression is evaluated on.
            PanReceiptType receiptType = PanRoleStructure.GetDocType(docTypeName);
            string entityName = receiptType.Sheet.Name;

            VelnoNor.WeChatWork.ModelExpression m = new ModelExpression();
            object validValue = null;
            PanSchemaSimpleExpression.PanExpressionValueType validDataType = PanSchemaSimpleExpression.PanExpressionValueType.Unknown;
            string errorMessage = "";
            // There are four outcomes. Success with no error message returns the value as text.
            // Success with a message returns the message. Failure with no message returns an empty
            // string, which makes the caller skip the row. Failure with a message returns the
            // value type's MainName, a full-width colon and the message.
            if (m.RunExpressionBySheetWindowMainCard(entityName, expression, documentId, false, ref validValue, ref validDataType, ref errorMessage))
            {
                if (errorMessage == "")
                    txtPrompt = Convert.ToString(validValue);
                else
                    txtPrompt = errorMessage;                //表达式取值有错误的话则显示错误信息
            }
            else
            {
                if (errorMessage == "")
                {
                    txtPrompt = Convert.ToString(errorMessage);
                }
                else
                {
                    txtPrompt = validDataType.MainName() + "：" + errorMessage;        //获得用表达式计算出的错误时的提示
                }
            }
            return txtPrompt;
        }
        // When there is no CP_Config row for the node, the result is an empty string, so the row
        // is left out of the list.
        return "";
    }

    /// <summary>
    /// 取得一定时间内已办列表所包含的单据类型（页面左上角下拉可选列表）
    /// </summary>
    /// <returns></returns>
    public string GetAllDoneListDocType(string FromTime)
    {
        // Errors are rethrown as a new Exception that carries only the original message.
        try
        {
            FromTime = AlveLix.SqlHelper.getSafeParam(FromTime);

            decimal userId = this.RunServerFunctionObject.CurrentUserID;

            string sql = "";
            if (DBType == PanDataBaseType.Oracle)
            {
                // Oracle: distinct types among documents this user approved since FromTime. Unlike
                // GetDoneList, CP_CONFIG is joined on both the workflow and the approval's node,
                // so a document counts only when the node it was approved at has a config row. A
                // ShowName that is NULL, or exactly N, falls back to DocType.
                sql = @"  SELECT distinct 
                        AD_CheckDoc.DocType 
                        ,(case when nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
                        FROM Ad_CheckInfo Ad_CheckInfo 
                          LEFT OUTER JOIN AD_CheckDoc AD_CheckDoc ON ad_checkdoc.ID = Ad_CheckInfo.SheetPointer_xid 
                          LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType
                          LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid 
                          LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid 
                          JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid AND Ad_CheckInfo.node_xid = g.nodecode_xid 
                        WHERE Ad_CheckInfo.ApprovedUser_Xid = " + userId.ToString() + @"
                          AND to_char(Ad_CheckInfo.ApprovedTime,'yyyy-mm-dd') >= '" + FromTime + "'";
            }
            else
            {
                // SQL Server version, with the same joins and the same 10-character date
                // comparison. Here only a NULL or empty ShowName falls back to DocType.
                sql = @"	SELECT distinct 
                        AD_CheckDoc.DocType
                        ,(case when menutree.ShowName is null or len(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
		                FROM Ad_CheckInfo Ad_CheckInfo 
			                LEFT OUTER JOIN AD_CheckDoc AD_CheckDoc ON ad_checkdoc.ID = Ad_CheckInfo.SheetPointer_xid
                            LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType
			                LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid 
			                LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid 
			                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid AND Ad_CheckInfo.node_xid = g.nodecode_xid 
		                WHERE Ad_CheckInfo.ApprovedUser_Xid = " + userId.ToString() + @"
			                AND SubString(convert(VARCHAR, Ad_CheckInfo.ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '" + FromTime + @"', 121), 1, 10)";

            }
            System.Data.DataTable dtDone = GetDataTable(sql);

            //取单据类型

            System.Text.StringBuilder xmlIdSum = new StringBuilder();

            xmlIdSum.Append("<Table>");
            System.Collections.Generic.Dictionary<string, string> typeList = new System.Collections.Generic.Dictionary<string, string>();

            // Each distinct type becomes a self-closing Rows element with Name and ShowName
            // attributes. No page count is written for this list.
            foreach (System.Data.DataRow row in dtDone.Rows)
            {
                xmlIdSum.Append("<Rows Name=\"");
                xmlIdSum.Append(row["DocType"].ToString());
                xmlIdSum.Append("\" ");
                xmlIdSum.Append("ShowName=\"");
                xmlIdSum.Append(row["DocTypeShowName"].ToString());
                xmlIdSum.Append("\" />");
            }

            xmlIdSum.Append("</Table>");

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            System.Xml.XmlNode root = doc.DocumentElement;
            // The result is wrapped under MobileAllDoneListDocType on a NewDataSet root, like the
            // other lists.
            XmlOperateCollection.AddXmlAttribute("MobileAllDoneListDocType", xmlIdSum.ToString(), root, doc);
            return root.OuterXml;
        }
        catch (Exception ex) { throw new Exception(ex.Message); }
    }

    #endregion

    #region 我的单据(此功能为我的申请，现在应该改为，登录者发起的所有单据的列表)

    /// <summary>
    /// 获取我的单据列表中的条数
    /// </summary>
    /// <returns></returns>
    public string GetMyDocListCount(string FromTime)
    {
        // FromTime is cleaned before the try, so an exception from getSafeParam reaches the caller
        // without being rewrapped.
        FromTime = AlveLix.SqlHelper.getSafeParam(FromTime);
        try
        {
            string returnValue = "0";
            decimal userId = this.RunServerFunctionObject.CurrentUserID;
            AlveLix.DBOperation.IPanExternalDbParameters pedp = this.RunServerFunctionObject.DBFunction.CreateParameters();
            string sql = "";
            if (DBType == PanDataBaseType.Oracle)
            {
                // Counts distinct documents created by this user that have at least one
                // AD_CheckInfo row approved on or after FromTime. The join to AD_CheckInfo can
                // match many rows per document, and count(distinct) collapses them into one.
                sql = @"SELECT  
			            count(distinct AD_CheckDoc.id)
		            FROM AD_CheckDoc AD_CheckDoc
			        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid JOIN AD_CheckInfo Ad_CheckInfo ON Ad_CheckInfo.SheetPointer_xID = AD_CheckDoc.ID
		            WHERE AD_CheckDoc.CreateByUserName_xid = " + userId.ToString() + @"
			            AND to_char(Ad_CheckInfo.ApprovedTime,'yyyy-mm-dd') >= '" + FromTime + "'";
            }
            else
            {
                sql = @"SELECT  
			            count(distinct AD_CheckDoc.id)
		            FROM AD_CheckDoc AD_CheckDoc 
			        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid JOIN AD_CheckInfo Ad_CheckInfo ON Ad_CheckInfo.SheetPointer_xID = AD_CheckDoc.ID
		            WHERE AD_CheckDoc.CreateByUserName_xid = " + userId.ToString() + @" AND SubString(convert(VARCHAR, Ad_CheckInfo.ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '" + FromTime + @"', 121), 1, 10)";

            }

            // The decimal count is turned into text with ToString and stored under
            // MobileMyDocListCount.
            returnValue = GetExecuteScalar<Decimal>(sql).ToString();

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            System.Xml.XmlNode root = doc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("MobileMyDocListCount", returnValue, root, doc);
            return root.OuterXml;
        }
        catch (Exception ex) { throw new Exception(ex.Message); }
    }

    /// <summary>
    /// 取得一定时间内单据的查询条数
    /// </summary>
    /// <param name="FromTime">要从哪一天开始查(可以为空)</param>
    /// <returns></returns>
    public string GetMyDocList(int PageIndex, int PageSize, string FromTime, string DocType)
    {
        try
        {
            FromTime = AlveLix.SqlHelper.getSafeParam(FromTime);
            bool IsFiterDocType = false;
            if (string.IsNullOrWhiteSpace(DocType))
                IsFiterDocType = false;
            else
                IsFiterDocType = true;
            //登录者ID
            decimal userId = this.RunServerFunctionObject.CurrentUserID;

            // Same DocType cleanup as in GetDoneList: strip the filter when the where doctype in
            // phrase is present, then double the quotes inside each ','-separated name.
            if (IsFiterDocType && DocType.ToLower().IndexOf("where doctype in") >= 0)
            {
                DocType = VelnoNor.WeChatWork.WeChatWorkAccess.StripDocTypeFilter(DocType);

            }
            DocType = string.Join("','", (DocType ?? "").Split(new string[] { "','" }, StringSplitOptions.None).Select(t => t.Replace("'", "''")));
            string count = "";
            if (DBType == PanDataBaseType.Oracle)
            {
                // Counts distinct documents created by this user whose workflow has a CP_CONFIG
                // row, with the optional type filter. This set matches the page query, so the
                // window stays consistent.
                count = @"SELECT count(distinct AD_CheckDoc.ID)
                    FROM AD_CheckDoc AD_CheckDoc
                        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
                    WHERE AD_CheckDoc.CreateByUserName_xid = " + userId.ToString() + @" 
                        " + (IsFiterDocType ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"
                    ";
            }
            else
            {
                count = @"SELECT count( distinct AD_CheckDoc.ID)
					FROM AD_CheckDoc AD_CheckDoc 
						JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 				
					WHERE AD_CheckDoc.CreateByUserName_xid = " + userId.ToString() + @"
                        " + (IsFiterDocType ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"";

            }
            int pageTotalNum = 0;
            int firstIndex = 0;
            int lastIndex = 0;
            // Paging follows GetDoneList. The page count is rounded up, PageIndex is clamped to
            // the last page, and an empty result still asks for rows 1 to PageSize.
            int rowCount = Convert.ToInt32(GetExecuteScalar<Decimal>(count));

            if (rowCount > 0)
            {
                pageTotalNum = Convert.ToInt32(Math.Ceiling((rowCount * 1.0) / PageSize));                  //页数
                if (PageIndex > pageTotalNum)
                    PageIndex = pageTotalNum;
                firstIndex = PageSize * (PageIndex - 1);

                if (firstIndex + PageSize <= rowCount)
                    lastIndex = firstIndex + PageSize;
                else
                    lastIndex = rowCount;
            }
            else
            {
                pageTotalNum = 0;
                PageIndex = 1;
                firstIndex = 0;
                lastIndex = PageSize;
            }

            string sql = "";
            if (DBType == PanDataBaseType.Oracle)
            {
                // Oracle page query over the user's own documents, newest creation first. NodeID
                // is the document's next node, and NodeType and EditAttacher from that node feed
                // the CanEditAttacher flag. Both are NULL when no ad_node row matches.
                sql = @"select * from(
		                SELECT * 
		                FROM 
			                (select 	
				                ROW_NUMBER() OVER ( ORDER BY DocCreateTime DESC ) AS ""rownum""
                                ,temp.*
                            FROM
                                (   SELECT  distinct
                                         AD_CheckDoc.nextnode_xid as NodeID
                                        ,AD_CheckDoc.workflow_xid as WorkFlowID
                                        ,AD_CheckDoc.id as CheckDocId
                                        ,AD_CheckDoc.DocType as DocType
                                        ,(case  when  nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
                                        ,AD_CheckDoc.DocumentID AS DocumentID
                                        ,d_user.NAME AS CreateByUserName
                                        ,ad_node.DocStatus AS DocStatus
                                        ,ad_node.NodeType AS NodeType 
                                        ,ad_node.EditAttacher AS EditAttacher
                                        ,AD_CheckDoc.DocCreateTime as DocCreateTime
                                        ,AD_CheckDoc.DocTableName as DocTableName
                                    FROM AD_CheckDoc AD_CheckDoc
                                        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
                                        LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
                                        LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid
                                        LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid
                                    WHERE AD_CheckDoc.CreateByUserName_xid = " + userId.ToString() + @" 
                                        " + (IsFiterDocType ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") +
                                    @" order by AD_CheckDoc.DocCreateTime desc
                                ) temp
                            ) t
                        WHERE ""rownum"" <= " + lastIndex.ToString() + @"
                 ) where ""rownum"" > " + firstIndex.ToString();
            }
            else
            {
                // SQL Server page query with the same columns. The window bounds and the final
                // ORDER BY work as in GetDoneList.
                sql = @"SELECT * 
		                FROM 
			                (
			                select 	
				                ROW_NUMBER() OVER ( ORDER BY DocCreateTime DESC ) AS rownum
				                ,temp.*
			                FROM 
				                (	SELECT  distinct 
						                 AD_CheckDoc.nextnode_xid as NodeID
						                ,AD_CheckDoc.workflow_xid as WorkFlowID
						                ,AD_CheckDoc.id as CheckDocId
                                        ,AD_CheckDoc.DocType as DocType
						                ,(case  when  menutree.ShowName is null or len(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
						                ,AD_CheckDoc.DocumentID AS DocumentID
						                ,d_user.NAME AS CreateByUserName
						                ,ad_node.DocStatus AS DocStatus 
                                        ,ad_node.NodeType AS NodeType 
                                        ,ad_node.EditAttacher AS EditAttacher
						                ,AD_CheckDoc.DocCreateTime as DocCreateTime
						                ,AD_CheckDoc.DocTableName as DocTableName
					                FROM AD_CheckDoc AD_CheckDoc
						                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 	
                                        LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
						                LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid
						                LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid		
					                WHERE AD_CheckDoc.CreateByUserName_xid = " + userId.ToString() + @"
                                        " + (IsFiterDocType ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"
			                ) temp
		                ) t
		                WHERE 
			                t.rownum > " + firstIndex.ToString() + @" AND t.rownum <=" + lastIndex.ToString() + @"
		                order by DocCreateTime desc";
                }
            DataTable dtMyDoc = GetDataTable(sql);

            System.Text.StringBuilder xmlIdSum = new StringBuilder();

            xmlIdSum.Append("<Table><pageTotalNum>");
            xmlIdSum.Append(pageTotalNum);
            xmlIdSum.Append("</pageTotalNum>");
            int n = 1;
            System.Collections.Generic.Dictionary<string, string> typeList = new System.Collections.Generic.Dictionary<string, string>();

            // Rows are written newest first. MyDocListAddRowToTable may skip any of them, while
            // pageTotalNum still reflects the count query.
            foreach (System.Data.DataRow row in dtMyDoc.Rows)
            {
                MyDocListAddRowToTable(row, ref typeList, n, ref xmlIdSum);
                n++;
            }

            xmlIdSum.Append("</Table>");

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            System.Xml.XmlNode root = doc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("MobileMyDocList", xmlIdSum.ToString(), root, doc);
            return root.OuterXml;
        }
        catch (Exception ex) { throw new Exception(ex.Message); }
    }

    /// <summary>
    /// Appends one my-documents entry. Unlike the done list, it lets the prompt helper replace the
    /// node ID, and it adds CanEditAttacher and, when the node ID changed, WorkNodeID.
    /// </summary>
    private void MyDocListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i, ref System.Text.StringBuilder xmlIdSum)
    {
        string txtPrompt = "";
        // nodeId starts as the document's next node and is passed by reference, so
        // MyDocListGetPromptInfo can return a different node to report.
        string nodeId = row["NodeId"].ToString();

        txtPrompt = MyDocListGetPromptInfo(row["DocumentId"].ToString(), row["WorkFlowID"].ToString(), ref nodeId, row["DocType"].ToString());

        if (txtPrompt != "")            //显示的的内容不为空的情况下才可以加载（因为有时候doclist中的单据的单据类型(doctype)在cp_config下不存在，这样的话，就取得不到其提示信息，则要进行剔除）
        {
            xmlIdSum.Append("<Rows Name=\"");
            xmlIdSum.Append(row["DocType"].ToString());
            xmlIdSum.Append("\" >");
            // As in the done list, a DBNull DocCreateTime throws here.
            string docCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");

            xmlIdSum.Append("<Row>");
            xmlIdSum.Append("<DocTypeShowName Name='");
            xmlIdSum.Append(System.Security.SecurityElement.Escape(row["DocTypeShowName"].ToString()));
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<CheckDocId Name='");
            xmlIdSum.Append(row["CheckDocId"].ToString());
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<DocumentId Name='");
            xmlIdSum.Append(row["DocumentId"].ToString());
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<NodeId Name='");
            xmlIdSum.Append(nodeId);
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<Content Name='");
            xmlIdSum.Append(System.Security.SecurityElement.Escape(txtPrompt));
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<DocCreateTime Name='");
            xmlIdSum.Append(docCreateTime);
            xmlIdSum.Append("'/>");
            xmlIdSum.Append("<DocTableName Name='");
            xmlIdSum.Append(row["DocTableName"].ToString());
            xmlIdSum.Append("'/>");
            // A missing node gives an empty NodeType and an EditAttacher of N, so only an explicit
            // Y or a START node enables editing.
            string nodeType = DBNull.Value.Equals(row["NodeType"]) ? "" : row["NodeType"].ToString();
            string editAttacher = DBNull.Value.Equals(row["EditAttacher"]) ? "N" : row["EditAttacher"].ToString();
            xmlIdSum.Append("<CanEditAttacher Name='");
            // START is compared case-insensitively, while EditAttacher must be an uppercase Y. For
            // example, NodeType start with EditAttacher N yields Y, while NodeType approve with
            // EditAttacher y yields N.
            if (nodeType.ToUpper() == "START" || editAttacher == "Y")
            {
                xmlIdSum.Append("Y");
            }
            else
            {
                xmlIdSum.Append("N");
            }
            xmlIdSum.Append("'/>");
            // When the prompt helper changed nodeId, the NodeId element above carries the new
            // value, and WorkNodeID keeps the document's original next node from the row.
            if(nodeId != row["NodeId"].ToString())
            {
                xmlIdSum.Append("<WorkNodeID Name='");
                xmlIdSum.Append(row["NodeId"].ToString());
                xmlIdSum.Append("' />");
            }
            xmlIdSum.Append("</Row>");
            xmlIdSum.Append("</Rows>");
        }
    }
    #endregion
}
