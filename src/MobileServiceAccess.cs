using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System.Security;
using System.Collections.Generic;

using AlveLix;
using AlveLix.DBOperation;
using SelvaNo.Base;
using SelvaNo;

public partial class MobileServiceAccess : PanWebBase
{
    /// <summary>
    /// The database kind is read from the shared system function object on each access. Every
    /// dialect-specific query branches on it, treating dtOracle one way and any other value as
    /// T-SQL.
    /// </summary>
    private PanDataBaseType DBType
    {
        get
        {
            return RunServerFunctionObject.SystemFunction.DBType;
        }
    }

    /// <summary>
    /// Relies on PanWebBase's own parameterless constructor.
    /// </summary>
    public MobileServiceAccess()
    {
    }

    /// <summary>
    /// Passes isCheckSession through to PanWebBase, which decides whether the session is checked.
    /// </summary>
    public MobileServiceAccess(bool isCheckSession)
        : base(isCheckSession)
    {

    }

    /// <summary>
    /// Runs a scalar text query, with parameters when given, and returns the value as T; every
    /// caller in this class uses decimal.
    /// </summary>
    private T GetExecuteScalar<T>(string sql, IPanExternalDbParameters dbParameters = null)
    {
        T value = default(T);
        object result = null;
        result = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql, dbParameters);
        // A result that is already a T is unboxed directly; anything else goes through
        // Convert.ChangeType.
        if (result is T)
        {
            value = (T)result;
        }
        else
        {
            // The target type comes from default(T) at run time. For decimal that is 0m, so a
            // count the provider returns as, for example, an Int32 or Int64 is converted to
            // decimal here.
            value = (T)Convert.ChangeType(result, value.GetType());
        }
        return value;
    }

    /// <summary>
    /// Returns the first table of the query's DataSet, or null when no DataSet or no table comes
    /// back.
    /// </summary>
    private DataTable GetDataTable(string sql)
    {
        DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
        if (ds != null && ds.Tables.Count > 0)
            return ds.Tables[0];
        else return null;
    }

    /// <summary>
    /// Counts to-do entries for one user and returns them as the MobileToDoListCount attribute. A
    /// negative cuserID (the default -1) means the logged-in user, while zero or more overrides it;
    /// cuserID 42 counts for user 42.
    /// </summary>
    public string GetToDoListCount(decimal cuserID = -1)
    {
        try
        {
            int value = 0;
            decimal userID = RunServerFunctionObject.CurrentUserID;
            if (cuserID >= 0) userID = cuserID;

            // A row matches when an AD_CHECKUSER entry is addressed to the user, or when the user
            // created the document and ZS_EXT_DOCDATA has ISRETURNEDSTART = 'Y'. Because the WHERE
            // tests columns of the joined tables, only check documents whose workflow and next
            // node match a cp_config row can qualify. The count is taken over joined rows, without
            // DISTINCT.
            string sql = String.Format(@"select count(1) from cp_config cf left join AD_CHECKDOC a 
                                                    on cf.workflowcode_xid=a.workflow_xid and cf.nodecode_xid=a.nextnode_xid left join ZS_EXT_DOCDATA b
                                                    on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
                                                    on c.CHECKDOCID_XID=a.ID
                                                    where c.TOUSER_XID={0} or (a.CREATEBYUSERNAME_XID={0} and b.ISRETURNEDSTART='Y')", userID);

            // The scalar is read as decimal, then narrowed to int for the attribute text.
            value = Convert.ToInt32(GetExecuteScalar<decimal>(sql));

            // Reply wrapper: an empty NewDataSet root gets a single attribute holding the value,
            // and the root's OuterXml is returned. The other public methods build their replies
            // the same way.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode xn = xmlDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("MobileToDoListCount", value.ToString(), xn, xmlDoc);
            return xn.OuterXml;
        }
        catch (Exception e)
        {
            // Only the message is carried over; the original exception type and stack trace are
            // not kept in the new exception.
            throw new Exception(e.Message);
        }
    }

    /// <summary>
    /// Looks up a user by code and returns that user's to-do count in the same XML form as
    /// GetToDoListCount.
    /// </summary>
    public string GetToDoListCount_ForAttention(string userCode)
    {
        try
        {
            string value = "0";//消息数量
            // Runs first, before the user lookup below.
            VLoginWithoutHttpContext();

            string sql = "select ID from d_user where code = @userCode";
            // The query is written with the @ parameter marker, and for Oracle it is rewritten to
            // the : marker, giving "where code = :userCode". The parameter name added below stays
            // userCode without a prefix in both cases.
            if (DBType == PanDataBaseType.dtOracle)
            {
                sql = sql.Replace("@", ":");
            }
            IPanExternalDbParameters dbParameters = RunServerFunctionObject.DBFunction.CreateParameters();
            dbParameters.AddWithValue("userCode", userCode);
            // The found ID is passed on as cuserID, so any ID of zero or more replaces the current
            // user inside GetToDoListCount.
            decimal userId = GetExecuteScalar<decimal>(sql, dbParameters);
            return GetToDoListCount(userId);
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
    }

    /// <summary>
    /// Returns one page of the current user's to-do entries under MobileToDoList, as a Table
    /// element with a pageTotalNum attribute and one Rows group per document type. PageIndex counts
    /// from 1, and a non-blank DocType restricts the list to those types.
    /// </summary>
    public string GetToDoList(int PageIndex, int PageSize, string DocType)
    {
        try
        {
            string userId = RunServerFunctionObject.CurrentUserID.ToString();
            int totalNum = 0;
            int fromRow = 0;
            int toRow = 0;

            // Uses the same matching rule as GetToDoListCount but selects ids. The condition is
            // parenthesised so that an appended DocType filter applies to both branches of the OR.
            string idSql = String.Format(@"select a.id from cp_config cf left join AD_CHECKDOC a 
                                                    on cf.workflowcode_xid=a.workflow_xid and cf.nodecode_xid=a.nextnode_xid left join ZS_EXT_DOCDATA b
                                                    on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
                                                    on c.CHECKDOCID_XID=a.ID
                                                    where (c.TOUSER_XID={0} or (a.CREATEBYUSERNAME_XID={0} and b.ISRETURNEDSTART='Y'))", userId);
            if (!String.IsNullOrWhiteSpace(DocType))
            {
                // A DocType string that contains a full "where doctype in" clause is first reduced
                // by StripDocTypeFilter, before the split below.
                if (DocType.ToLower().IndexOf("where doctype in") >= 0)
                {
                    DocType = VelnoNor.WeChatWork.WeChatWorkAccess.StripDocTypeFilter(DocType);
                }
                // DocType is a list joined by ','. Each piece has its single quotes doubled and
                // the pieces are rejoined, so A','B'C becomes A','B''C, giving in('A','B''C'). The
                // same processed value is reused in the detail query.
                DocType = String.Join("','", DocType.Split(new string[] { "','" }, StringSplitOptions.None).Select(t => t.Replace("'", "''")));
                idSql = idSql + " and a.DocType in('" + DocType + "') ";
            }

            DataTable dt = GetDataTable(idSql);
            List<string> idList = new List<string>();
            // idList keeps every returned id, repeats included, and becomes the IN list of the
            // detail query.
            for (int k = 0; k < dt.Rows.Count; k++)
            {
                idList.Add(dt.Rows[k]["id"].ToString());
            }

            int rowCount = dt.Rows.Count;
            if (rowCount > 0)
            {
                // totalNum is the page count. With 23 ids and PageSize 10 there are ceil(2.3) = 3
                // pages, and a PageIndex of 5 is lowered to 3. That gives fromRow = 20, and since
                // 20 + 10 exceeds 23, toRow = 23, which selects row numbers 21 to 23.
                totalNum = Convert.ToInt32(Math.Ceiling(rowCount * 1.0 / PageSize));
                if (PageIndex > totalNum)
                    PageIndex = totalNum;
                fromRow = PageSize * (PageIndex - 1);
                if (fromRow + PageSize <= rowCount)
                    toRow = fromRow + PageSize;
                else
                    toRow = rowCount;
            }
            else
            {
                // With no ids the page resets to the first, and the detail query's IN list falls
                // back to the single value 0.
                totalNum = 0;
                PageIndex = 1;
                fromRow = 0;
                toRow = PageSize;
            }

            string sql = "";
            if (DBType == PanDataBaseType.dtOracle)
            {
                // Oracle form. Row numbers follow DocCreateTime ascending, so page 1 holds the
                // oldest entries, and the alias is quoted as "rownum" to keep it apart from
                // Oracle's ROWNUM pseudo-column. The window is cut in two levels, first <= toRow,
                // then > fromRow. DocTypeShowName falls back to DocType when the show name is
                // null, empty or literally 'N'. IsUrge is 'N' for a null or empty ISURGE, and
                // IsTimeout is 'Y' for a positive TIMEOUTDAYS. IsReturn is 'N' only when the
                // newest ad_checkinfo row has isapproved 'Y'.
                sql = @"select * from
                    (
		                    SELECT 
			                    * 
		                    FROM 
			                    (
			                    select 	
				                    ROW_NUMBER() OVER ( ORDER BY DocCreateTime ASC ) AS ""rownum""
				                    ,temp.*
			                    FROM 
				                    (SELECT
					                    DISTINCT checkDoc.ID AS Id
					                    ,checkDoc.DocumentID AS DocumentId
					                    ,checkDoc.LastCheckTime AS LastCheckTime
					                    ,checkDoc.Nextnode_xid AS NodeID
					                    ,checkDoc.workflow_xid AS WorkFlowID
					                    ,SubmitUser.NAME AS UserName
					                    ,Node.DocStatus AS DocStatus
                                        ,checkDoc.DocType as DocType
					                    ,(case  when  nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then checkDoc.DocType else menutree.ShowName end) AS DocTypeShowName
					                    ,Node.ProcessName AS ProcessName
					                    ,checkDoc.IsPaused AS IsPaused
					                    ,node.IsNeedCa AS IsNeedCa
					                    ,node.processvoucher AS ClientFunctionBeforeCheck 
					                    ,checkDoc.DocCreateTime as DocCreateTime
					                    ,checkDoc.DocTableName as DocTableName
					                    ,(case when(nvl(checkDoc.ISURGE,'N')='') then 'N' else nvl(checkDoc.ISURGE,'N') end) as IsUrge
					                    ,(case when(nvl(checkDoc.TIMEOUTDAYS,0)>0) then 'Y' else 'N' end) as IsTimeout
					                    ,(case when(
                                     (select nvl(isapproved,'N') from (select isapproved,SHEETPOINTER_XID from ad_checkinfo order by approvedtime desc) where SHEETPOINTER_XID =checkDoc.ID and rownum <= 1)
                                     --(select nvl(isapproved,'N') from (select isapproved from ad_checkinfo where SHEETPOINTER_XID = 1 order by approvedtime desc) where rownum <= 1)
                                ='Y') then 'N' else 'Y' end) as IsReturn
				                    FROM ad_checkDoc checkDoc 
                                        LEFT OUTER JOIN ad_menutree menutree ON checkDoc.DocType = menutree.DocType 
					                    LEFT OUTER JOIN ad_node Node ON checkDoc.NextNode_Xid = Node.ID 
					                    LEFT OUTER JOIN ad_nodeUser nodeUser ON Node.ID = nodeUser.SheetPointer_Xid 
					                    LEFT OUTER JOIN D_User SubmitUser ON SubmitUser.ID = checkDoc.CreateByUserName_Xid
					                    inner JOIN CP_CONFIG g ON checkDoc.workflow_xid  = g.workflowcode_xid AND checkDoc.Nextnode_xid = g.nodecode_xid
				                    WHERE checkDoc.ID in
					                    (
                                        " + (idList.Count > 0 ? string.Join(",", idList) : "0") + @")" + (!String.IsNullOrWhiteSpace(DocType) ? " and checkDoc.DocType in('" + DocType + @"') " : "") + @"
		                          order by doctype desc, checkDoc.DocCreateTime desc
			                    ) temp
		                    ) t
		                    WHERE t.""rownum"" <=" + toRow.ToString() + @"
                     ) where ""rownum"" > " + fromRow.ToString() + @" order by doctype desc ";
            }
            else
            {
                // T-SQL form with the same columns and rules, written with isnull, len and TOP 1.
                // The window rownum > fromRow and <= toRow is applied in one WHERE over ROW_NUMBER
                // ordered by DocCreateTime ascending, and here the show-name fallback applies only
                // to a null or empty name.
                sql = @"SELECT 
			                * 
		                FROM 
			                (
			                select 	
				                ROW_NUMBER() OVER ( ORDER BY DocCreateTime ASC ) AS rownum
				                ,temp.*
			                FROM 
				                (SELECT
					                DISTINCT checkDoc.ID AS Id
					                ,checkDoc.DocumentID AS DocumentId
					                ,checkDoc.LastCheckTime AS LastCheckTime
					                ,checkDoc.Nextnode_xid AS NodeID
					                ,checkDoc.workflow_xid AS WorkFlowID
					                ,SubmitUser.NAME AS UserName
					                ,Node.DocStatus AS DocStatus
                                    ,checkDoc.DocType as DocType
					                ,(case  when  menutree.ShowName is null or len(menutree.ShowName)=0 then checkDoc.DocType else menutree.ShowName end) AS DocTypeShowName
					                ,Node.ProcessName AS ProcessName
					                ,checkDoc.IsPaused AS IsPaused
					                ,node.IsNeedCa AS IsNeedCa
					                ,node.processvoucher AS ClientFunctionBeforeCheck 
					                ,checkDoc.DocCreateTime as DocCreateTime
					                ,checkDoc.DocTableName as DocTableName
					                ,(case when(isnull(checkDoc.ISURGE,'N')='') then 'N' else isnull(checkDoc.ISURGE,'N') end) as IsUrge
					                ,(case when(isnull(checkDoc.TIMEOUTDAYS,0)>0) then 'Y' else 'N' end) as IsTimeout
					                ,(case when(isnull((select top 1 isapproved from ad_checkinfo where SHEETPOINTER_XID =checkDoc.ID order by approvedtime desc),'N')='Y') then 'N' else 'Y' end) as IsReturn
				                FROM ad_checkDoc checkDoc 
                                    LEFT OUTER JOIN ad_menutree menutree ON checkDoc.DocType = menutree.DocType 
					                LEFT OUTER JOIN ad_node Node ON checkDoc.NextNode_Xid = Node.ID 
					                LEFT OUTER JOIN ad_nodeUser nodeUser ON Node.ID = nodeUser.SheetPointer_Xid 
					                LEFT OUTER JOIN D_User SubmitUser ON SubmitUser.ID = checkDoc.CreateByUserName_Xid
					                inner JOIN CP_CONFIG g ON checkDoc.workflow_xid  = g.workflowcode_xid AND checkDoc.Nextnode_xid = g.nodecode_xid
				                WHERE checkDoc.ID in
					                    (
                                        " + (idList.Count > 0 ? string.Join(",", idList) : "0") + @")" + (!String.IsNullOrWhiteSpace(DocType) ? " and checkDoc.DocType in('" + DocType + @"') " : "") + @"
			                ) temp
		                ) t
		                WHERE 
			                t.rownum > " + fromRow.ToString() + @" AND t.rownum <=" + toRow.ToString() + @"
		                order by DocCreateTime desc";
            }
            DataTable dataTable = GetDataTable(sql);

            StringBuilder sb = new StringBuilder();
            // pageTotalNum comes from the id query's row count, so it still includes entries later
            // dropped for having no prompt text.
            sb.Append("<Table pageTotalNum ='" + totalNum.ToString() + "'>");
            int idx = 1;//显示的index
            Dictionary<string, string> typeList = new Dictionary<string, string>();

            // Rows are re-sorted in memory by DocType, then DocCreateTime, both descending. The
            // grouping depends on this: a new Rows element opens only the first time a DocType is
            // seen, so each type must arrive as one contiguous run.
            foreach (DataRow row in dataTable.Select("", "DocType DESC, DocCreateTime DESC"))
            {
                sb.Append(ToDoListAddRowToTable(row, ref typeList, idx));
                idx++;
            }

            // The last open group is closed here. When no row was emitted, no group was opened, so
            // no closing tag is written.
            if (typeList.Count > 0)
            {
                sb.Append("</Rows>");
            }

            sb.Append("</Table>");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode xn = xmlDoc.DocumentElement;
            // The whole Table markup is handed to AddXmlAttribute as the text of the
            // MobileToDoList attribute, not added as child elements.
            XmlOperateCollection.AddXmlAttribute("MobileToDoList", sb.ToString(), xn, xmlDoc);
            return xn.OuterXml;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
    }

    /// <summary>
    /// Renders one detail row as a Row element. When the row's DocType has not been seen, it first
    /// closes the previous Rows group and opens a new one. When the row's prompt text is empty, it
    /// returns an empty string and leaves typeList unchanged.
    /// </summary>
    private string ToDoListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i)
    {
        StringBuilder sb = new StringBuilder();

        string content = "";

        content = ToDoListGetPromptInfo(row["DocumentId"].ToString(), row["NodeId"].ToString(), row["DocType"].ToString());
        if (content != "")
        {
            if (!typeList.ContainsKey(row["DocType"].ToString()))
            {
                if (typeList.Count > 0)
                {
                    sb.Append("</Rows>");
                }
                typeList.Add(row["DocType"].ToString(), "1");
                sb.Append("<Rows Name=\"" + row["DocType"].ToString() + "\" >");
            }

            // DocCreateTime is read as a date and written as year-month-day hour:minute:second on
            // a 24-hour clock.
            string DocCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");

            // Each field is an empty element whose value sits in a single-quoted Name attribute.
            // Text fields go through SecurityElement.Escape, which turns &, <, >, " and ' into
            // entities so that a quote inside a value does not end the attribute.
            sb.Append("<Row>");
            sb.Append("<DocTypeShowName Name='");
            sb.Append(SecurityElement.Escape(row["DocTypeShowName"].ToString()));
            sb.Append("'/>");
            sb.Append("<CheckDocId Name='");
            sb.Append(row["Id"].ToString());
            sb.Append("'/>");
            sb.Append("<DocumentId Name='");
            sb.Append(SecurityElement.Escape(row["DocumentId"].ToString()));
            sb.Append("'/>");
            sb.Append("<NodeId Name='");
            sb.Append(row["NodeId"].ToString());
            sb.Append("'/>");
            sb.Append("<Content Name='");
            sb.Append(SecurityElement.Escape(content));
            sb.Append("'/>");
            sb.Append("<DocCreateTime Name='");
            sb.Append(DocCreateTime);
            sb.Append("'/>");
            sb.Append("<IsNeedCa Name='");
            sb.Append(row["IsNeedCa"].ToString());
            sb.Append("'/>");
            sb.Append("<DocTableName Name='");
            sb.Append(SecurityElement.Escape(row["DocTableName"].ToString()));
            sb.Append("'/>");
            sb.Append("<IsUrge Name='").Append(row["IsUrge"].ToString()).Append("'/>");

            sb.Append("<IsTimeout Name='").Append(row["IsTimeout"].ToString()).Append("'/>");
            // The lower-case "isReturn" still finds the IsReturn column, because DataRow matches
            // column names case-insensitively when there is no exact match; the element itself is
            // written as isReturn.
            sb.Append("<isReturn Name='").Append(row["isReturn"].ToString()).Append("'/>");

            sb.Append("</Row>");

        }
        return sb.ToString();
    }

    /// <summary>
    /// Evaluates the prompt expression configured for a workflow node against one document and
    /// returns its text. It returns "" when the node has no CP_CONFIG row.
    /// </summary>
    public string ToDoListGetPromptInfo(string documentId, string nodeId, string docTypeName)
    {
        // nodeId is inserted into the SQL text as given, and only the first returned row is used.
        DataTable promptExpressionDataTable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, " select cp.PromptExpression from CP_CONFIG cp left join ad_node node on cp.nodecode_xid=node.id where cp.NodeCode_xID = " + nodeId).Tables[0];
        if (promptExpressionDataTable.Rows.Count > 0)
        {
            DataRow row = promptExpressionDataTable.Rows[0];
            string promptExpression = Convert.ToString(row["PromptExpression"]);
            // The configured expression is prefixed with ' '+ before it is evaluated.
            promptExpression = "' '+" + promptExpression;
            // The document type's sheet name selects the sheet the expression runs against, for
            // the given documentId.
            PanReceiptType docType = PanRoleStructure.GetDocType(docTypeName);
            string sheetName = docType.Sheet.Name;

            VelnoNor.WeChatWork.ModelExpression expression = new VelnoNor.WeChatWork.ModelExpression();
            object expValue = null;
            PanSchemaSimpleExpression.PanExpressionValueType valueType = PanSchemaSimpleExpression.PanExpressionValueType.ivtNone;
            string _err = "";
            // There are four outcomes. Success with no error text returns the value as text, and
            // success with error text returns that text. Failure with no error text returns "", so
            // the caller drops the row. Failure with error text returns the value type's MainName,
            // a full-width colon and the error.
            if (expression.RunExpressionBySheetWindowMainCard(sheetName, promptExpression, documentId, false, ref expValue, ref valueType, ref _err))
            {
                if (_err == "")
                {
                    return Convert.ToString(expValue);
                }
                else
                {
                    return _err;
                }
            }
            else
            {
                if (_err == "")
                {
                    return Convert.ToString(_err);

                }
                else
                {
                    return valueType.MainName() + "：" + _err;
                }
            }
        }
        else return "";
    }

    /// <summary>
    /// Lists the distinct document types, with their show names, that have entries waiting for the
    /// current user. Each is a self-closing Rows element under MobileAllToDoListDocType.
    /// </summary>
    public string GetAllToDoListDocType()
    {
        try
        {
            string userId = RunServerFunctionObject.CurrentUserID.ToString();
            string sql = "";
            if (DBType == PanDataBaseType.dtOracle)
            {
                // Oracle form. A document counts when the user is in AD_NodeUser for its next node
                // and either OnlyDepartmentManager is not 'Y' or the user is Manager_Xid of the
                // submitter's organization; a null OnlyDepartmentManager fails the NOT test. A
                // document also counts when an Ad_CheckUser row sends it to the user from its
                // current next node. This selection differs from the one GetToDoList uses.
                sql = @"SELECT distinct t.DocType,t.DocTypeShowName
                        FROM (
                            SELECT DISTINCT checkDoc.ID AS Id
		                        ,checkDoc.DocumentID AS DocumentId
		                        ,checkDoc.LastCheckTime AS LastCheckTime
		                        ,checkDoc.Nextnode_xid AS NodeID
		                        ,checkDoc.workflow_xid AS WorkFlowID
		                        ,SubmitUser.NAME AS UserName
		                        ,Node.DocStatus AS DocStatus
                                ,checkDoc.DocType as DocType
		                        ,(case  when  nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then checkDoc.DocType else menutree.ShowName end) AS DocTypeShowName
		                        ,Node.ProcessName AS ProcessName
		                        ,checkDoc.IsPaused AS IsPaused
		                        ,node.IsNeedCa AS IsNeedCa
		                        ,node.processvoucher AS ClientFunctionBeforeCheck 
		                        ,checkDoc.DocCreateTime as DocCreateTime
                            FROM ad_checkDoc checkDoc 
                                LEFT OUTER JOIN ad_menutree menutree ON checkDoc.DocType = menutree.DocType 
		                        LEFT OUTER JOIN ad_node Node ON checkDoc.NextNode_Xid = Node.ID 
		                        LEFT OUTER JOIN ad_nodeUser nodeUser ON Node.ID = nodeUser.SheetPointer_Xid 
		                        LEFT OUTER JOIN D_User SubmitUser ON SubmitUser.ID = checkDoc.CreateByUserName_Xid 
		                        JOIN CP_CONFIG g ON checkDoc.workflow_xid = g.workflowcode_xid AND checkDoc.Nextnode_xid = g.nodecode_xid
                            WHERE checkDoc.ID IN
                                (
                                SELECT DISTINCT CheckDoc.id AS id
                                FROM AD_CheckDoc CheckDoc
                                    LEFT OUTER JOIN ad_node node ON node.ID = CheckDoc.NextNode_Xid
                                    LEFT OUTER JOIN AD_NodeUser NodeUser ON NodeUser.SheetPointer_Xid = CheckDoc.NextNode_Xid
                                    LEFT OUTER JOIN D_User D_User ON D_User.ID = NodeUser.UserName_Xid
                                    LEFT OUTER JOIN D_user SubmitUser ON SubmitUser.ID = CheckDoc.CreateByUserName_Xid
                                    LEFT OUTER JOIN D_Organization Org ON SubmitUser.OrgName_Xid = Org.ID
                                WHERE (" + userId + " = NodeUser.UserName_Xid AND ((NOT (node.OnlyDepartmentManager = 'Y')) OR ((SubmitUser.ID = CheckDoc.CreateByUserName_Xid) AND (SubmitUser.OrgName_Xid = Org.ID) AND (Org.Manager_Xid = " + userId + ")))) \r\n" +
                                @"                                UNION
                                SELECT DISTINCT CheckDoc.id AS id
                                FROM AD_CheckDoc CheckDoc
                                    LEFT OUTER JOIN Ad_CheckUser checkuser ON (checkuser.CheckDocID_Xid = CheckDoc.ID) AND (checkuser.FromNodeID_Xid = CheckDoc.NextNode_Xid) AND (checkuser.Touser_xid = " + userId + @")
                                WHERE checkuser.Touser_xid = " + userId + @" 
                                )       
                        ) t";
            }
            else
            {
                // T-SQL form of the same query, using isnull and len, so here the show-name
                // fallback applies only to a null or empty name.
                sql = @"SELECT distinct t.DocType,t.DocTypeShowName
                        FROM (
		                        SELECT DISTINCT checkDoc.ID AS Id
			                        ,checkDoc.DocumentID AS DocumentId
			                        ,checkDoc.LastCheckTime AS LastCheckTime
			                        ,checkDoc.Nextnode_xid AS NodeID
			                        ,checkDoc.workflow_xid AS WorkFlowID
			                        ,SubmitUser.NAME AS UserName
			                        ,Node.DocStatus AS DocStatus
                                    ,checkDoc.DocType as DocType
			                        ,(case  when  menutree.ShowName is null or len(menutree.ShowName)=0 then checkDoc.DocType else menutree.ShowName end) AS DocTypeShowName
			                        ,Node.ProcessName AS ProcessName
			                        ,checkDoc.IsPaused AS IsPaused
			                        ,node.IsNeedCa AS IsNeedCa
			                        ,node.processvoucher AS ClientFunctionBeforeCheck 
			                        ,checkDoc.DocCreateTime as DocCreateTime
		                        FROM ad_checkDoc checkDoc 
                                    LEFT OUTER JOIN ad_menutree menutree ON checkDoc.DocType = menutree.DocType 
			                        LEFT OUTER JOIN ad_node Node ON checkDoc.NextNode_Xid = Node.ID 
			                        LEFT OUTER JOIN ad_nodeUser nodeUser ON Node.ID = nodeUser.SheetPointer_Xid 
			                        LEFT OUTER JOIN D_User SubmitUser ON SubmitUser.ID = checkDoc.CreateByUserName_Xid 
			                        JOIN CP_CONFIG g ON checkDoc.workflow_xid = g.workflowcode_xid AND checkDoc.Nextnode_xid = g.nodecode_xid
		                        WHERE checkDoc.ID IN
			                        (
					                        SELECT DISTINCT CheckDoc.id AS id
					                        FROM AD_CheckDoc CheckDoc
						                        LEFT OUTER JOIN ad_node node ON node.ID = CheckDoc.NextNode_Xid
						                        LEFT OUTER JOIN AD_NodeUser NodeUser ON NodeUser.SheetPointer_Xid = CheckDoc.NextNode_Xid
						                        LEFT OUTER JOIN D_User D_User ON D_User.ID = NodeUser.UserName_Xid
						                        LEFT OUTER JOIN D_user SubmitUser ON SubmitUser.ID = CheckDoc.CreateByUserName_Xid
						                        LEFT OUTER JOIN D_Organization Org ON SubmitUser.OrgName_Xid = Org.ID
					                        WHERE (" + userId + " = NodeUser.UserName_Xid AND ((NOT (node.OnlyDepartmentManager = 'Y')) OR ((SubmitUser.ID = CheckDoc.CreateByUserName_Xid) AND (SubmitUser.OrgName_Xid = Org.ID) AND (Org.Manager_Xid = " + userId + @"))))
					                        UNION
					                        SELECT DISTINCT CheckDoc.id AS id
					                        FROM AD_CheckDoc CheckDoc
						                        LEFT OUTER JOIN Ad_CheckUser checkuser ON (checkuser.CheckDocID_Xid = CheckDoc.ID) AND (checkuser.FromNodeID_Xid = CheckDoc.NextNode_Xid) AND (checkuser.Touser_xid = " + userId + @")
					                        WHERE checkuser.Touser_xid = " + userId + @"
				                        ) 			
	                        ) t";
            }

            DataTable dt = GetDataTable(sql);

            StringBuilder sb = new StringBuilder();

            sb.Append("<Table>");

            Dictionary<string, string> typeList = new Dictionary<string, string>();

            // Writes one element per distinct pair, so a document type with more than one
            // menu-tree show name appears once per name.
            foreach (DataRow row in dt.Rows)
            {
                sb.Append("<Rows Name=\"");
                sb.Append(row["DocType"].ToString());
                sb.Append("\" ");
                sb.Append("ShowName=\"");
                sb.Append(row["DocTypeShowName"].ToString());
                sb.Append("\" />");
            }

            sb.Append("</Table>");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode xn = xmlDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("MobileAllToDoListDocType", sb.ToString(), xn, xmlDoc);
            return xn.OuterXml;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
    }

    /// <summary>
    /// Counts the distinct check documents the current user has an approval record for on or after
    /// FromTime, and returns the count as MobileDoneListCount.
    /// </summary>
    public string GetDoneListCount(string FromTime)
    {
        try
        {
            // FromTime passes through SqlHelper.getSafeParam before it is placed in the SQL text.
            FromTime = SqlHelper.getSafeParam(FromTime);//过滤参数
            string value = "0";
            decimal userID = RunServerFunctionObject.CurrentUserID;

            string sql = "";
            if (DBType == PanDataBaseType.dtOracle)
            {
                // Oracle compares the approval date as 'yyyy-mm-dd' text against FromTime, so
                // FromTime must use the same zero-padded order for the text comparison to follow
                // the dates. Only documents whose workflow has a CP_CONFIG row count, and DISTINCT
                // keeps several config rows for one workflow from inflating the count.
                sql = String.Format(@"SELECT 
			                    count(distinct AD_CheckDoc.ID)
		                    FROM AD_CheckDoc AD_CheckDoc
			                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		                    WHERE AD_CheckDoc.ID in(
                                  select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0} 
                                    AND to_char(ApprovedTime,'yyyy-mm-dd') >= '{1}')", userID.ToString(), FromTime);
            }
            else
            {
                // T-SQL form. Style 121 renders ApprovedTime as yyyy-mm-dd hh:mi:ss.mmm, and its
                // first 10 characters are the date. FromTime is already a string, so only its
                // first 10 characters are compared and any time part after them is ignored.
                sql = String.Format(@"SELECT 
			                    count(distinct AD_CheckDoc.ID)
		                    FROM AD_CheckDoc AD_CheckDoc
			                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		                    WHERE AD_CheckDoc.ID in(
                                  select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0} 
                                    AND SubString(convert(VARCHAR, ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '{1}', 121), 1, 10))", userID.ToString(), FromTime);
            }
            // The decimal count is turned into text with decimal's ToString for the attribute.
            value = GetExecuteScalar<decimal>(sql).ToString();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode xn = xmlDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("MobileDoneListCount", value, xn, xmlDoc);
            return xn.OuterXml;
        }
        catch (Exception e)
        {
            throw new Exception(e.Message);
        }
    }

}
