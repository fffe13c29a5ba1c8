/*
 * Serves workflow and housekeeping operations over one shared InterfaceRunServerFunction gateway.
 * It covers counts and paged lists of pending, handled and self-created check documents; document
 * detail with approval history and attachments; approve, reject and batch approve; device-bound
 * login; attachment upload, download and deletion; messages, asset-check tasks and notices. The
 * paged list methods build Oracle or non-Oracle SQL text according to DBType and size a ROW_NUMBER
 * window from a preceding query. Each row is rendered through a per-list AddRowToTable helper that
 * evaluates the node's prompt expression, and the markup is wrapped in a NewDataSet document.
 * Workflow actions all pass through DriveDocument, while asset and notice methods return JSON from
 * Wrapper or plain dictionaries.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Globalization;
using PanServerExternalFunction;
using VelnoNorSimpleExpression = PanSchemaSimpleExpression;
using AlveLix;
using AlveLix.DBOperation;
using VelnoNor.Service;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.WebApplication;
using VelnoNor.Models.Accessory;
using SelvaNo;
using SelvaNo.Base;
using Newtonsoft;
using Newtonsoft.Json;
using PanSchema.DomainObject;
using Common.Logging;

namespace VelnoNor.WeChatWork
{
    /// <summary>
    /// Holds no state besides the gateway field, so methods can be called in any order once a
    /// constructor has set it. Methods that read CurrentUserID or UserSession work with whatever
    /// session the chosen constructor established.
    /// </summary>
    public class MobileServiceAccess
    {
        /// <summary>
        /// Gateway to the database, session, workflow and accessory services. Every query, the
        /// current user's ID and code, and the DBType used to choose SQL dialects come through this
        /// one object, so all methods share the session of the constructor that set it.
        /// </summary>
        private InterfaceRunServerFunction RunServerFunctionObject;
        #region 构造函数
        /// <summary>
        /// For calls inside a live request: the gateway is bound to HttpContext.Current.
        /// Construction fails with 登录超时 when CheckOnLine reports no online session, so no method
        /// runs on an object built this way without a checked login.
        /// </summary>
        public MobileServiceAccess()
        {
            this.RunServerFunctionObject = new VelnoNor.Service.RunServerFunctionClass(HttpContext.Current);//登录
            if (!RunServerFunctionObject.CheckOnLine())
            {
                throw new Exception("登录超时");
            }
        }
        /// <summary>
        /// Overload for callers without a checked login. The gateway is created without HttpContext
        /// and an anonymous session is opened at once. No online check is made here, whatever bool
        /// is passed.
        /// </summary>
        public MobileServiceAccess(bool checkSession)
        {
            this.RunServerFunctionObject = new VelnoNor.Service.RunServerFunctionClass();//不登录，只创建session
            this.RunServerFunctionObject.CreateAnonymousSession();
        }
        /// <summary>
        /// Reuses a gateway owned by the caller, so this object shares its session, user and
        /// database type. Nothing is checked or opened here.
        /// </summary>
        public MobileServiceAccess(InterfaceRunServerFunction runServerFunction)
        {
            this.RunServerFunctionObject = runServerFunction;
        }
        #endregion

        #region 数据访问
        /// <summary>
        /// 当前数据库类型
        /// </summary>
        private PanDataBaseType DBType
        {
            get
            {
                // Read on every access rather than cached. Methods compare it with
                // PanDataBaseType.ORACLE to choose the Oracle text (nvl, to_char, quoted rownum,
                // ':' parameter markers) over the other dialect (isnull, convert, top, '@'
                // parameter markers).
                return this.RunServerFunctionObject.SystemFunction.DBType;
            }
        }

        /// <summary>
        /// 执行查询并返回首行首列，转换为指定类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <param name="dbParameters"></param>
        /// <returns></returns>
        private T GetExecuteScalar<T>(string sql, IPanExternalDbParameters dbParameters = null)
        {
            T result = default(T);
            object value = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql, dbParameters);
            // If the scalar already has type T it is unboxed directly; otherwise
            // Convert.ChangeType converts it, e.g. an int count of 7 becomes 7m for T decimal. A
            // null or DBNull scalar cannot become a value type this way, so the conversion throws
            // and the caller's catch block handles it.
            if (value is T)
            {
                result = (T)value;
            }
            else
            {
                result = (T)Convert.ChangeType(value, typeof(T));
            }
            return result;
        }

        /// <summary>
        /// 执行查询并返回第一个结果表
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private DataTable GetDataTable(string sql)
        {
            // Callers get the first table of the DataSet, or null when the call yields no DataSet
            // or one without tables. Extra result tables are ignored.
            DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return null;
        }
        /// <summary>
        /// SQL字符串常量中的单引号转义
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's
            // becomes it''s. A null value is returned unchanged. Used for text placed into
            // AttacherByte inserts and asset-check statements.
            return value == null ? value : value.Replace("'", "''");
        }
        #endregion

        #region 待办任务
        /// <summary>
        /// 获得待办任务数量
        /// </summary>
        /// <param name="cuserID">指定用户ID，本参数为非必填参数，不填获取当前登录用户的待办任务数量</param>
        /// <returns></returns>
        public string GetToDoListCount(decimal cuserID = -1)
        {
            int todoListCount = 0;
            decimal UserID = this.RunServerFunctionObject.CurrentUserID;
            // The default of -1, or any negative value, keeps the session user. Zero or above
            // replaces it, which is how GetToDoListCount_ForAttention counts for a user it looked
            // up by code.
            if (cuserID >= 0) UserID=cuserID;
            //计划任务 检查 查询sql
            string sqlText = string.Format(@"select count(1) from cp_config cf left join AD_CHECKDOC a 
                                                    on cf.workflowcode_xid=a.workflow_xid and cf.nodecode_xid=a.nextnode_xid left join ZS_EXT_DOCDATA b
                                                    on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
                                                    on c.CHECKDOCID_XID=a.ID
                                                    where c.TOUSER_XID={0} or (a.CREATEBYUSERNAME_XID={0} and b.ISRETURNEDSTART='Y')",UserID);
            // A document counts when an AD_CHECKUSER row sends it to the user, or when the user
            // created it and ZS_EXT_DOCDATA marks it ISRETURNEDSTART Y. count(1) counts joined
            // rows, so a document reached through two matching AD_CHECKUSER rows adds two. The
            // decimal scalar is converted to int and returned as text.
            todoListCount = Convert.ToInt32(this.GetExecuteScalar<decimal>(sqlText, null));
            return todoListCount.ToString();
        }

        /// <summary>
        /// Counts pending tasks for a user named by code rather than for the session user. It opens
        /// an anonymous session on the shared gateway, resolves the code to a D_User ID with a
        /// bound parameter, then reuses GetToDoListCount with that ID.
        /// </summary>
        public string GetToDoListCount_ForAttention(string userCode)
        {
            try
            {
                string todoListCount = "0";
                this.RunServerFunctionObject.CreateAnonymousSession();
                string userId_sql = "select ID from d_user where code = @userCode";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // Oracle binds named parameters with a ':' prefix, so the '@' marker is
                    // swapped. The replace touches every '@' in the text, which here is only the
                    // parameter marker.
                    userId_sql = userId_sql.Replace("@", ":");
                }
                IPanExternalDbParameters parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                parameters.AddWithValue("userCode", userCode);
                // An unknown code gives no scalar value, so GetExecuteScalar's conversion throws
                // and the catch below reports its message.
                decimal uid = this.GetExecuteScalar<decimal>(userId_sql, parameters);
                return GetToDoListCount(uid);
            }
            catch (Exception ex)
            {
                // Rethrows a new Exception carrying only the message, so the original exception
                // type and stack trace are not passed on. Many public methods below end with the
                // same pattern.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 获得待办任务列表
        /// </summary>
        /// <param name="PageIndex">当前页码</param>
        /// <param name="PageSize">每一页最大条数</param>
        /// <param name="DocType">单据类型</param>
        /// <returns></returns>
        public string GetToDoList(int PageIndex,int PageSize,string DocType)
        {
            try
            {
                // Builds one page of pending tasks in two passes. The first query collects the IDs
                // of the session user's pending check documents. The second re-reads those IDs
                // with display columns inside a ROW_NUMBER window whose bounds come from the first
                // pass's row count.
                string UserID = this.RunServerFunctionObject.CurrentUserID.ToString();
                int pageCount = 0;// 总页数
                int startRowNum = 0;// 开始行数
                int toRowNum = 0;// 结束行数
                int currentRowNum = 0;// 当前行数

                #region 计算总数
                // Same pending-task condition as GetToDoListCount, but selecting a.id so the rows
                // can feed the IN list of the page query. A document reached through several
                // matching join rows appears once per join row.
                string sql = string.Format(@"select a.id from cp_config cf left join AD_CHECKDOC a 
                                                    on cf.workflowcode_xid=a.workflow_xid and cf.nodecode_xid=a.nextnode_xid left join ZS_EXT_DOCDATA b
                                                    on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
                                                    on c.CHECKDOCID_XID=a.ID
                                                    where (c.TOUSER_XID={0} or (a.CREATEBYUSERNAME_XID={0} and b.ISRETURNEDSTART='Y'))",UserID);
                // The DocType filter is optional. When the argument carries an embedded 'where
                // doctype in' clause (matched after lower-casing), StripDocTypeFilter reduces it
                // first. ToSqlInList then shapes it, and its result is placed verbatim between
                // in(' and ') in both queries.
                if (!string.IsNullOrWhiteSpace(DocType))
                {
                    if (DocType.ToLower().IndexOf("where doctype in") >= 0)
                    {
                        DocType = WeChatWorkAccess.StripDocTypeFilter(DocType);
                    }
                    DocType = WeChatWorkAccess.ToSqlInList(DocType);
                    sql = sql + " and a.DocType in('" + DocType + "') ";
                }
                DataTable beforeTable = GetDataTable(sql);
                List<string> beforeIDs = new List<string>();

                for (int i = 0; i < beforeTable.Rows.Count; i++)
                {
                    beforeIDs.Add(beforeTable.Rows[i]["id"].ToString());
                }

                // The total used for paging is the row count of the first pass, including any
                // duplicate IDs from the joins, while the page query numbers distinct documents.
                currentRowNum = beforeTable.Rows.Count;

                if (currentRowNum > 0)
                {
                    // Clamp and window example: for 23 rows and PageSize 10, pageCount is 3. A
                    // PageIndex of 5 is lowered to 3, startRowNum becomes 20 and toRowNum 23, so
                    // row numbers 21 to 23 are kept. PageIndex 0 gives startRowNum -10 and
                    // toRowNum 0, an empty page. PageSize 0 makes the division infinite and
                    // Convert.ToInt32 throws.
                    pageCount = Convert.ToInt32(Math.Ceiling((currentRowNum * 1d) / PageSize));
                    if (PageIndex > pageCount) PageIndex = pageCount;
                    startRowNum = PageSize * (PageIndex - 1);
                    if (startRowNum + PageSize > currentRowNum) toRowNum = currentRowNum;
                    else toRowNum = startRowNum + PageSize;
                }
                else
                {
                    // With no pending rows the window spans 0 to PageSize, and the ID list below
                    // falls back to the single value 0. The query still runs, returns nothing, and
                    // pageTotalNum is reported as 0.
                    pageCount = 0;
                    PageIndex = 1;
                    startRowNum = 0;
                    toRowNum = PageSize;
                }
                #endregion

                #region 获取数据
                string executeSQL = "";
                // Both dialects compute the same flag columns. DocTypeShowName falls back to
                // DocType when the menu name is missing or empty; on Oracle it also falls back
                // when the name is literally N, because of nvl(...,'N')='N'. IsUrge turns NULL or
                // empty into N. IsTimeout is Y when TIMEOUTDAYS is above 0. IsReturn is N only
                // when the newest ad_checkinfo row has isapproved Y, so documents with no check
                // record get Y.
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // Oracle form. The rownum alias is quoted so it does not clash with Oracle's
                    // ROWNUM pseudo-column. The window is applied in two nested filters, first <=
                    // toRowNum and then > startRowNum. Rows are numbered by DocCreateTime
                    // ascending, so page 1 holds the oldest pending documents; the outer order by
                    // only sorts within the page.
                    executeSQL = @"select * from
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
                                        "+(beforeIDs.Count>0?string.Join(",",beforeIDs):"0")+")"+
                                        (!string.IsNullOrWhiteSpace(DocType) ? " and checkDoc.DocType in('" + DocType + "') " : "") + @"
		                          order by doctype desc, checkDoc.DocCreateTime desc
			                    ) temp
		                    ) t
		                    WHERE t.""rownum"" <="+ toRowNum.ToString() + @"
                     ) where ""rownum"" > " + startRowNum.ToString()+" order by doctype desc ";
                }
                else
                {
                    // Non-Oracle form. One derived table numbers the rows and a single WHERE keeps
                    // rownum in the half-open range above startRowNum up to toRowNum. isnull and
                    // len replace nvl and length, and top 1 picks the newest approval for
                    // IsReturn.
                    executeSQL = @"SELECT 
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
                                        " + (beforeIDs.Count > 0 ? string.Join(",", beforeIDs) : "0") + ")" +
                                        (!string.IsNullOrWhiteSpace(DocType) ? " and checkDoc.DocType in('" + DocType + "') " : "") + @"
			                ) temp
		                ) t
		                WHERE 
			                t.rownum >" + startRowNum.ToString() + " AND t.rownum <=" + toRowNum.ToString() + @"
		                order by DocCreateTime desc";
                }

                DataTable mytable = GetDataTable(executeSQL);

                StringBuilder xmlIdSum = new StringBuilder();
                // The page count travels as the pageTotalNum attribute of <Table>. The done and
                // my-document lists write it as a child element instead.
                xmlIdSum.Append("<Table pageTotalNum ='" + pageCount.ToString() + "'>");
                int parentIndex = 1;
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                foreach (DataRow row in mytable.Select("", "DocType DESC, DocCreateTime DESC"))
                {
                    xmlIdSum.Append(ToDoListAddRowToTable(row, ref typeList, parentIndex));
                    parentIndex++;
                }
                // Closes the last open group. typeList is empty when every row was dropped for an
                // empty prompt; in that case no <Rows> was ever opened and none may be closed.
                if(typeList.Count>0)
                {
                    xmlIdSum.Append("</Rows>");                   
                }
                xmlIdSum.Append("</Table>");

                XmlDocument xmlDoc1 = new XmlDocument();
                // The XML-returning methods finish the same way. They create a fresh NewDataSet
                // document, pass the built markup to XmlOperateCollection.AddXmlAttribute under a
                // method-specific name, and reply with the root's OuterXml.
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("MobileToDoList", xmlIdSum.ToString(), root, xmlDoc1);

                return root.OuterXml;
                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Renders one pending row, or returns an empty string when its prompt text is empty.
        /// typeList is the set of DocTypes whose group has been opened; the caller keeps it across
        /// rows.
        /// </summary>
        private string ToDoListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i)
        {
            StringBuilder xmlIdSum = new StringBuilder();
            string content = "";
            // The prompt is evaluated per row from the node's configured PromptExpression. An
            // empty result drops the row entirely, so a page may hold fewer rows than the window
            // selected.
            content = ToDoListGetPromptInfo(row["DocumentId"].ToString(), row["NodeId"].ToString(), row["DocType"].ToString());
            if (content!="")
            {
                // On the first row of a new DocType, the previous group is closed if one exists
                // and <Rows Name=DocType> is opened. With sorted types B, B, A: the first B opens
                // B, the second B adds a row, and A closes B and opens A; the caller closes A
                // after the loop.
                if (!typeList.ContainsKey(row["DocType"].ToString()))
                {
                    if(typeList.Count>0)
                    {
                        xmlIdSum.Append("</Rows>");
                    }                    
                    typeList.Add(row["DocType"].ToString(), "1");
                    xmlIdSum.Append("<Rows Name=\"" + row["DocType"].ToString() + "\" >");
                }
                
                // Convert.ToDateTime on a DBNull creation time throws InvalidCastException, which
                // ends the whole list call.
                string DocCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                xmlIdSum.Append("<Row>");
                xmlIdSum.Append("<DocTypeShowName Name='");
                // SecurityElement.Escape replaces <, >, &, quote and apostrophe with entities,
                // which keeps the '...' attribute values well formed for free-text columns. The ID
                // and flag columns are appended as read.
                xmlIdSum.Append(System.Security.SecurityElement.Escape(row["DocTypeShowName"].ToString()));
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<CheckDocId Name='");
                xmlIdSum.Append(row["Id"].ToString());
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<DocumentId Name='");
                xmlIdSum.Append(System.Security.SecurityElement.Escape(row["DocumentId"].ToString()));
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<NodeId Name='");
                xmlIdSum.Append(row["NodeId"].ToString());
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<Content Name='");
                xmlIdSum.Append(System.Security.SecurityElement.Escape(content));
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<DocCreateTime Name='");
                xmlIdSum.Append(DocCreateTime);
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<IsNeedCa Name='");
                xmlIdSum.Append(row["IsNeedCa"].ToString());
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<DocTableName Name='");
                xmlIdSum.Append(System.Security.SecurityElement.Escape(row["DocTableName"].ToString()));
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<IsUrge Name='").Append(row["IsUrge"].ToString()).Append("'/>");
                xmlIdSum.Append("<IsTimeout Name='").Append(row["IsTimeout"].ToString()).Append("'/>");
                // The element name is lower-case isReturn while the query aliases IsReturn.
                // DataRow lookup falls back to a case-insensitive column match, so the value is
                // found; clients read the element by this exact spelling.
                xmlIdSum.Append("<isReturn Name='").Append(row["isReturn"].ToString()).Append("'/>");
                xmlIdSum.Append(@"</Row>");
            }

            return xmlIdSum.ToString();
        }

        /// <summary>
        /// 传入主卡片ID 单据类型名 生成待办列表显示信息
        /// </summary>
        /// <param name="documentId">主卡片ID</param>
        /// <param name="nodeId">节点ID</param>
        /// <param name="docTypeName">单据类型名</param>
        /// <returns></returns>
        public string ToDoListGetPromptInfo(string documentId,string nodeId,string docTypeName)
        {
            // Evaluates the prompt text shown for a task. It reads PromptExpression from the
            // node's CP_CONFIG row, resolves the document type's sheet, and runs the expression
            // against the document's main card through ModelExpression. nodeId is formatted into
            // the SQL as a number, and Tables[0] is read directly.
            DataTable nodeTable = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(@" select cp.PromptExpression from CP_CONFIG cp left join ad_node node on cp.nodecode_xid=node.id where cp.NodeCode_xID = {0}",nodeId)).Tables[0];//根据参数nodeId查询节点的数据
            if (nodeTable.Rows.Count > 0)// 判断ad_node节点表中是否有这个数据
            {
                DataRow nodeRow = nodeTable.Rows[0];
                // A NULL PromptExpression becomes an empty string through Convert.ToString before
                // the ' '+ prefix is put in front of it.
                string startExpression = Convert.ToString(nodeRow["PromptExpression"]);//从CP_CONFIG查询出PromptExpression任务消息提示信息表达式
                startExpression = "' '+" + startExpression; //表达式拼接 PromptExpression:任务消息提示信息表达式
                // GetDocType maps the type name to its receipt type; the name of its Sheet selects
                // the sheet window against which the expression is evaluated.
                PanReceiptType docType = PanRoleStructure.GetDocType(docTypeName);//通过参数单据类型获取单据类型对象
                string sheetName = docType.Sheet.Name;//获取该单据对应的Sheet
                // 获取查询表达式结果
                var expreObj = new ModelExpression();
                object resultValue = null;
                // resultType starts as Boolean and is passed by ref, so after the call it holds
                // whatever type the evaluator reported. It is used only to label error text.
                VelnoNorSimpleExpression.PanExpressionValueType resultType = VelnoNorSimpleExpression.PanExpressionValueType.Boolean;
                string errMessage = "";
                // There are four outcomes. Success with no error gives the value as text, and
                // success with an error message gives the message. Failure without a message gives
                // an empty string, which makes callers drop the row. Failure with a message gives
                // the type's MainName, a full-width colon and the message.
                if (expreObj.RunExpressionBySheetWindowMainCard(sheetName, startExpression, documentId, false, ref resultValue, ref resultType, ref errMessage))
                {
                    if (errMessage == "")
                    {
                        return Convert.ToString(resultValue);
                    }
                    else
                    {
                        return errMessage;
                    }
                }
                else
                {
                    if (errMessage == "")
                    {
                        return Convert.ToString(errMessage);
                    }
                    else
                    {
                        return resultType.MainName() + "：" + errMessage;
                    }
                }
            }
            // No CP_CONFIG row for the node gives an empty prompt, so tasks on unconfigured nodes
            // are left out of the lists.
            return "";
        }
        public string GetAllToDoListDocType()
        {
            try
            {
                // Lists the distinct document types, with display names, among the user's pending
                // documents. Its selection differs from GetToDoList's: it goes through AD_NodeUser
                // and Ad_CheckUser instead of the ZS_EXT_DOCDATA returned-start flag.
                string UserID = this.RunServerFunctionObject.CurrentUserID.ToString();

                string sql = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // A document qualifies through the inner union in one of two ways. In the
                    // first, the user is in AD_NodeUser for its next node, and either the node is
                    // not department-manager-only or the user manages the submitter's
                    // organization. In the second, an Ad_CheckUser row from that node targets the
                    // user. A NULL OnlyDepartmentManager makes NOT(...) unknown, so such nodes
                    // fall to the manager test. The CP_CONFIG join keeps only configured workflow
                    // nodes.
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
                                WHERE (" + UserID + @" = NodeUser.UserName_Xid AND ((NOT (node.OnlyDepartmentManager = 'Y')) OR ((SubmitUser.ID = CheckDoc.CreateByUserName_Xid) AND (SubmitUser.OrgName_Xid = Org.ID) AND (Org.Manager_Xid = " + UserID + @")))) 
                                UNION
                                SELECT DISTINCT CheckDoc.id AS id
                                FROM AD_CheckDoc CheckDoc
                                    LEFT OUTER JOIN Ad_CheckUser checkuser ON (checkuser.CheckDocID_Xid = CheckDoc.ID) AND (checkuser.FromNodeID_Xid = CheckDoc.NextNode_Xid) AND (checkuser.Touser_xid = " + UserID + @")
                                WHERE checkuser.Touser_xid = " + UserID + @" 
                                )       
                        ) t";
                }
                else
                {
                    // Same selection in the non-Oracle dialect. Here a missing display name is
                    // tested with is null and len instead of nvl and length.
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
					                        WHERE (" + UserID + @" = NodeUser.UserName_Xid AND ((NOT (node.OnlyDepartmentManager = 'Y')) OR ((SubmitUser.ID = CheckDoc.CreateByUserName_Xid) AND (SubmitUser.OrgName_Xid = Org.ID) AND (Org.Manager_Xid = " + UserID + @")))) 
					                        UNION
					                        SELECT DISTINCT CheckDoc.id AS id
					                        FROM AD_CheckDoc CheckDoc
						                        LEFT OUTER JOIN Ad_CheckUser checkuser ON (checkuser.CheckDocID_Xid = CheckDoc.ID) AND (checkuser.FromNodeID_Xid = CheckDoc.NextNode_Xid) AND (checkuser.Touser_xid = " + UserID + @")
					                        WHERE checkuser.Touser_xid = " + UserID + @"
				                        ) 			
	                        ) t";
                }

                DataTable mytable = GetDataTable(sql);
                StringBuilder docTypelistSB = new StringBuilder();
                docTypelistSB.Append("<Table>");
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                foreach (DataRow row in mytable.Rows)
                {
                    // Writes one self-closing <Rows> per type with Name and ShowName attributes.
                    // GetAllDoneListDocType uses the same attribute names, whereas
                    // GetAllMyDocListDocType names the second attribute DocTypeShowName.
                    docTypelistSB.Append(@"<Rows Name=""" + row["DocType"].ToString() + @""" ");
                    docTypelistSB.Append(@"ShowName=""" + row["DocTypeShowName"].ToString() + @""" />");
                }
                docTypelistSB.Append("</Table>");

                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("MobileAllToDoListDocType", docTypelistSB.ToString(), root, xmlDoc1);

                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 经办任务
        /// <summary>
        /// 获取经办任务总数
        /// </summary>
        /// <param name="FromTime">开始时间</param>
        /// <returns></returns>
        public string GetDoneListCount(string FromTime)
        {
            // FromTime goes through SqlHelper.getSafeParam before it is placed in a SQL literal.
            // It is compared as text with the approval date rendered as yyyy-mm-dd, so it has to
            // use the same zero-padded form for string order to match date order.
            FromTime = SqlHelper.getSafeParam(FromTime);
            string doneListCount = "0";
            decimal UserID = this.RunServerFunctionObject.CurrentUserID;

            string docListCountSQL = "";
            if (DBType == PanDataBaseType.ORACLE)
            {
                // Counts distinct check documents in configured workflows on which the session
                // user recorded an approval on or after FromTime. The CP_CONFIG join is on
                // workflow only and can multiply rows, which count(distinct ...) undoes.
                docListCountSQL = string.Format(@"SELECT 
			                    count(distinct AD_CheckDoc.ID)
		                    FROM AD_CheckDoc AD_CheckDoc
			                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		                    WHERE AD_CheckDoc.ID in(
                                  select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0} 
                                    AND to_char(ApprovedTime,'yyyy-mm-dd') >= '{1}')", UserID, FromTime);
            }
            else
            {
                // SQL Server form. Style 121 renders ApprovedTime as yyyy-mm-dd hh:mi:ss.mmm and
                // SubString keeps the first 10 characters. For FromTime, which is a string
                // literal, the style has no effect and only its first 10 characters are kept, so a
                // value with a time part still compares by date.
                docListCountSQL = string.Format(@"SELECT 
			                    count(distinct AD_CheckDoc.ID)
		                    FROM AD_CheckDoc AD_CheckDoc
			                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		                    WHERE AD_CheckDoc.ID in(
                                  select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0} 
                                    AND SubString(convert(VARCHAR, ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '{1}', 121), 1, 10))", UserID, FromTime);
            }

            // The decimal count is returned as plain text, e.g. a count of 5 gives "5".
            doneListCount = this.GetExecuteScalar<decimal>(docListCountSQL, null).ToString();

            return doneListCount;
        }
        /// <summary>
        /// 获取经办任务
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="PageSize"></param>
        /// <param name="FromTime"></param>
        /// <param name="DocType"></param>
        /// <returns></returns>
        public string GetDoneList(int PageIndex, int PageSize, string FromTime, string DocType)
        {
            try
            {
                // Returns one page of documents the user has approved since FromTime, newest
                // approval first. It follows the same count-then-window pattern as the other paged
                // lists.
                FromTime = SqlHelper.getSafeParam(FromTime);
                // exists records whether a DocType filter was given. Only then is the in(...)
                // clause added, to both the count and the page query, which keeps pageTotalNum in
                // step with the rows returned.
                bool exists = false;
                if (string.IsNullOrWhiteSpace(DocType))
                    exists = false;
                else
                    exists = true;
                decimal UserID = this.RunServerFunctionObject.CurrentUserID;

                if (exists && DocType.ToLower().IndexOf("where doctype in") >= 0)
                {
                    DocType = WeChatWorkAccess.StripDocTypeFilter(DocType);
                }
                // ToSqlInList runs even when no filter was given; its result is used only when
                // exists is true.
                DocType = WeChatWorkAccess.ToSqlInList(DocType);

                string strSQL = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // The count takes the optional type filter as {2}. It must match the page
                    // query's filter, or pageTotalNum would disagree with the rows that are
                    // listed.
                    strSQL = string.Format(@"
                    SELECT count(distinct AD_CheckDoc.ID)
                    FROM AD_CheckDoc AD_CheckDoc
                    JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 
                    WHERE AD_CheckDoc.ID in(select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0}
                        AND to_char(ApprovedTime,'yyyy-mm-dd') >='{1}'){2}", UserID.ToString(), FromTime, exists == true ? " and AD_CheckDoc.DocType in('" + DocType + "') " : " ");
                }
                else
                {
                    strSQL = string.Format(@"
                    SELECT count(distinct AD_CheckDoc.ID)
                    FROM AD_CheckDoc AD_CheckDoc
                    JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 
                    WHERE AD_CheckDoc.ID in(select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0}
					    AND SubString(convert(VARCHAR, ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '{1}', 121), 1, 10)) {2}", UserID.ToString(), FromTime, exists == true ? " and AD_CheckDoc.DocType in('" + DocType + "') " : " ");
                }


                int pageCount = 0;// 总页数
                int startRowNum = 0;// 开始行数
                int toRowNum = 0;// 结束行数
                // 当前行数
                int currentRowNum = Convert.ToInt32(this.GetExecuteScalar<decimal>(strSQL, null));

                if (currentRowNum > 0)
                {
                    // Same clamping as GetToDoList. 41 documents at PageSize 20 give 3 pages. For
                    // PageIndex 3, startRowNum is 40 and 40 plus 20 exceeds 41, so toRowNum
                    // becomes 41 and only row 41 is kept.
                    pageCount = Convert.ToInt32(Math.Ceiling((currentRowNum * 1d) / PageSize));
                    if (PageIndex > pageCount) PageIndex = pageCount;
                    startRowNum = PageSize * (PageIndex - 1);
                    if (startRowNum + PageSize > currentRowNum) toRowNum = currentRowNum;
                    else toRowNum = startRowNum + PageSize;
                }
                else
                {
                    pageCount = 0;
                    PageIndex = 1;
                    startRowNum = 0;
                    toRowNum = PageSize;
                }

                string executeSQL = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // topInfo numbers this user's approvals per document by APPROVEDTIME
                    // descending and keeps rnum 1, so each document contributes its latest
                    // approval's ID, node and time. Documents are then numbered by that CheckTime
                    // descending. In this Oracle text, format slot {3} is toRowNum and {4} is
                    // startRowNum.
                    executeSQL = string.Format(@"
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
                    ) where ""rownum"" > {4}", UserID.ToString(), FromTime, exists == true ? " and AD_CheckDoc.DocType in('" + DocType + "') " : " ", toRowNum.ToString(), startRowNum.ToString());
                }
                else
                {
                    // SQL Server form of the same query. Its format slots are reversed relative to
                    // the Oracle text: here {3} is startRowNum and {4} is toRowNum, matching the
                    // argument order at the end. Edits to either string must keep its own argument
                    // list in step.
                    executeSQL = string.Format(@"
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
                         order by CheckTime desc", UserID.ToString(), FromTime, exists == true ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "", startRowNum.ToString(), toRowNum.ToString());
                }

                DataTable mytable = GetDataTable(executeSQL);

                StringBuilder xmlIdSum = new StringBuilder();
                // pageTotalNum is a child element here, not an attribute as in the to-do list.
                xmlIdSum.Append("<Table><pageTotalNum>");
                xmlIdSum.Append(pageCount);
                xmlIdSum.Append("</pageTotalNum>");
                int parentIndex = 1;
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                // Unlike the to-do list, each kept row becomes its own <Rows Name=DocType> block
                // holding a single <Row>, so nothing needs closing after the loop.
                foreach (DataRow row in mytable.Rows)
                {
                    DoneListAddRowToTable(row, ref typeList, parentIndex, ref xmlIdSum);
                    parentIndex++;
                }

                xmlIdSum.Append("</Table>");

                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("MobileDoneList", xmlIdSum.ToString(), root, xmlDoc1);

                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Appends straight into the caller's builder. Columns are read as DocumentId and NodeId
        /// while the queries alias DocumentID and NodeID; DataRow's case-insensitive fallback
        /// resolves them. The prompt is evaluated for the node of the user's approval, not for the
        /// document's current node.
        /// </summary>
        private void DoneListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i, ref StringBuilder xmlIdSum)
        {
            string content = "";
            content = DoneListGetPromptInfo(row["DocumentId"].ToString(), row["NodeId"].ToString(), row["DocType"].ToString());
            // Rows whose prompt is empty are skipped and leave no trace in the output.
            if (content != "")
            {
                xmlIdSum.Append("<Rows Name=\"");
                xmlIdSum.Append(row["DocType"].ToString());
                xmlIdSum.Append("\" >");

                string DocCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");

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
                xmlIdSum.Append(row["NodeId"].ToString());
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<Content Name='");
                xmlIdSum.Append(System.Security.SecurityElement.Escape(content));
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<DocCreateTime Name='");
                xmlIdSum.Append(DocCreateTime);
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<DocTableName Name='");
                xmlIdSum.Append(row["DocTableName"].ToString());
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("</Row>");
                xmlIdSum.Append("</Rows>");
            }
        }

        /// <summary>
        /// 传入查询表达式 使用checkDoc关联主卡片
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="nodeId"></param>
        /// <param name="docTypeName"></param>
        /// <returns></returns>
        private string DoneListGetPromptInfo(string documentId, string nodeId, string docTypeName)
        {
            // Uses its own gateway built from HttpContext.Current rather than the field, so it
            // needs a current request; a new one is constructed for every row rendered.
            RunServerFunctionClass myRunServerFunctionObject = new RunServerFunctionClass(HttpContext.Current);
            DataTable nodeTable = myRunServerFunctionObject.DBFunction.GetCardData("CP_Config", "Cp_Config.NodeCode_xID = " + nodeId);//根据参数nodeId查询节点的数据
            if (nodeTable.Rows.Count > 0)// 判断ad_node节点表中是否有这个数据
            {
                DataRow nodeRow = nodeTable.Rows[0];
                string startExpression = Convert.ToString(nodeRow[VelnoNor.Cards.CP_CONFIG.Field_PromptExpression]);//从CP_CONFIG查询出PromptExpression任务消息提示信息表达式
                startExpression = "' '+" + startExpression; //表达式拼接 PromptExpression:任务消息提示信息表达式
                PanReceiptType docType = PanRoleStructure.GetDocType(docTypeName);//通过参数单据类型获取单据类型对象
                string sheetName = docType.Sheet.Name;//获取该单据对应的Sheet
                // 获取查询表达式结果
                var expreObj = new ModelExpression();
                object resultValue = null;
                VelnoNorSimpleExpression.PanExpressionValueType resultType = VelnoNorSimpleExpression.PanExpressionValueType.Boolean;
                string errMessage = "";
                if (expreObj.RunExpressionBySheetWindowMainCard(sheetName, startExpression, documentId, false, ref resultValue, ref resultType, ref errMessage))
                {
                    if (errMessage == "")
                    {
                        return Convert.ToString(resultValue);
                    }
                    else
                    {
                        return errMessage;
                    }
                }
                else
                {
                    if (errMessage == "")
                    {
                        return Convert.ToString(errMessage);
                    }
                    else
                    {
                        return resultType.MainName() + "：" + errMessage;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// 获取单据类型列表
        /// </summary>
        /// <returns></returns>
        public string GetAllDoneListDocType(string FromTime)
        {
            try
            {
                // Lists distinct document types among the user's approvals since FromTime. Unlike
                // GetDoneList, the CP_CONFIG join here also requires the approval's node to be a
                // configured node, so approvals on unconfigured nodes contribute no type here,
                // although GetDoneList still lists their documents.
                FromTime = SqlHelper.getSafeParam(FromTime);
                decimal UserID = this.RunServerFunctionObject.CurrentUserID;
                string sql = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    sql = @"  SELECT distinct 
                        AD_CheckDoc.DocType 
                        ,(case when nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
                        FROM Ad_CheckInfo Ad_CheckInfo 
                          LEFT OUTER JOIN AD_CheckDoc AD_CheckDoc ON ad_checkdoc.ID = Ad_CheckInfo.SheetPointer_xid 
                          LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType
                          LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid 
                          LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid 
                          JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid AND Ad_CheckInfo.node_xid = g.nodecode_xid 
                        WHERE Ad_CheckInfo.ApprovedUser_Xid = " + UserID.ToString() + @"
                          AND to_char(Ad_CheckInfo.ApprovedTime,'yyyy-mm-dd') >= '" + FromTime + "'";
                }
                else
                {
                    sql = @"	SELECT distinct 
                        AD_CheckDoc.DocType
                        ,(case when menutree.ShowName is null or len(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
		                FROM Ad_CheckInfo Ad_CheckInfo 
			                LEFT OUTER JOIN AD_CheckDoc AD_CheckDoc ON ad_checkdoc.ID = Ad_CheckInfo.SheetPointer_xid
                            LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType
			                LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid 
			                LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid 
			                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid AND Ad_CheckInfo.node_xid = g.nodecode_xid 
		                WHERE Ad_CheckInfo.ApprovedUser_Xid = " + UserID.ToString() + @"
			                AND SubString(convert(VARCHAR, Ad_CheckInfo.ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '" + FromTime + "', 121), 1, 10)";
                }

                DataTable mytable = GetDataTable(sql);
                StringBuilder docTypeSB = new StringBuilder();
                docTypeSB.Append("<Table>");
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                foreach (DataRow row in mytable.Rows)
                {
                    docTypeSB.Append(@"<Rows Name=""" + row["DocType"].ToString() + @""" ");
                    docTypeSB.Append(@"ShowName=""" + row["DocTypeShowName"].ToString() + @""" />");
                }
                docTypeSB.Append("</Table>");

                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("MobileAllDoneListDocType", docTypeSB.ToString(), root, xmlDoc1);

                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 我的单据
        /// <summary>
        /// 获得我的单据数量
        /// </summary>
        /// <param name="FromTime">开始查询时间</param>
        /// <returns></returns>
        public string GetMyDocListCount(string FromTime)
        {
            // FromTime is sanitized before the try block, so an exception from getSafeParam is not
            // rewrapped.
            FromTime = SqlHelper.getSafeParam(FromTime);
            try
            {
                string docListCount = "0";
                decimal UserID = this.RunServerFunctionObject.CurrentUserID;
                IPanExternalDbParameters parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                string docListCountSQL = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // Counts distinct documents the user created in configured workflows that have
                    // at least one approval record dated on or after FromTime. The inner join to
                    // AD_CheckInfo leaves out documents without any approval, and the date tested
                    // is the approval's, not the creation date.
                    docListCountSQL = @"SELECT  
			            count(distinct AD_CheckDoc.id)
		            FROM AD_CheckDoc AD_CheckDoc
			        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid JOIN AD_CheckInfo Ad_CheckInfo ON Ad_CheckInfo.SheetPointer_xID = AD_CheckDoc.ID
		            WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @"
			            AND to_char(Ad_CheckInfo.ApprovedTime,'yyyy-mm-dd') >= '" + FromTime + "'";
                }
                else
                {
                    docListCountSQL = @"SELECT  
			            count(distinct AD_CheckDoc.id)
		            FROM AD_CheckDoc AD_CheckDoc 
			        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid JOIN AD_CheckInfo Ad_CheckInfo ON Ad_CheckInfo.SheetPointer_xID = AD_CheckDoc.ID
		            WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @" AND SubString(convert(VARCHAR, Ad_CheckInfo.ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '" + FromTime + "', 121), 1, 10)";
                }


                // The count is stored under MobileMyDocListCount on a NewDataSet root. The to-do
                // and done counts return bare text instead.
                docListCount = this.GetExecuteScalar<decimal>(docListCountSQL, null).ToString();

                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("MobileMyDocListCount", docListCount, root, xmlDoc1);

                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 获取我的文件夹单据列表
        /// </summary>
        /// <returns></returns>
        public string GetMyDocList(int PageIndex, int PageSize, string FromTime, string DocType)
        {
            try
            {
                // Pages the documents the session user created in configured workflows, newest
                // creation first, using the count-then-window pattern. The optional DocType filter
                // is handled as in GetDoneList.
                FromTime = SqlHelper.getSafeParam(FromTime);
                bool exists = false;
                if (string.IsNullOrWhiteSpace(DocType))
                    exists = false;
                else
                    exists = true;

                decimal UserID = this.RunServerFunctionObject.CurrentUserID;


                if (exists && DocType.ToLower().IndexOf("where doctype in") >= 0)
                {
                    DocType = WeChatWorkAccess.StripDocTypeFilter(DocType);
                }
                DocType = WeChatWorkAccess.ToSqlInList(DocType);

                string strSQL = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // Counts distinct created documents, with the same optional type filter as the
                    // page query.
                    strSQL = "SELECT count(distinct AD_CheckDoc.ID)\r\n                    FROM AD_CheckDoc AD_CheckDoc\r\n                        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid\r\n                    WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + " \r\n                        " + (exists == true ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"
                    ";
                }
                else
                {
                    strSQL = @"SELECT count( distinct AD_CheckDoc.ID)
					FROM AD_CheckDoc AD_CheckDoc 
						JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 				
					WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @"
                        " + (exists == true ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "");
                }

                int pageCount = 0;// 总页数
                int startRowNum = 0;// 开始行数
                int toRowNum = 0;// 结束行数
                // 当前行数
                int currentRowNum = Convert.ToInt32(this.GetExecuteScalar<decimal>(strSQL, null));

                if (currentRowNum > 0)
                {
                    // As in the other lists, startRowNum is an exclusive lower bound and toRowNum
                    // an inclusive upper bound on the row number.
                    pageCount = Convert.ToInt32(Math.Ceiling((currentRowNum * 1d) / PageSize));
                    if (PageIndex > pageCount) PageIndex = pageCount;
                    startRowNum = PageSize * (PageIndex - 1);
                    if (startRowNum + PageSize > currentRowNum) toRowNum = currentRowNum;
                    else toRowNum = startRowNum + PageSize;
                }
                else
                {
                    pageCount = 0;
                    PageIndex = 1;
                    startRowNum = 0;
                    toRowNum = PageSize;
                }

                string executeSQL = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // Oracle text written with escaped CR LF and tab characters. Numbering is by
                    // DocCreateTime descending, and the window is applied in two nested filters on
                    // the quoted rownum alias. NodeType and EditAttacher feed the CanEditAttacher
                    // flag.
                    executeSQL = "select * from(\r\n\t\t                SELECT * \r\n\t\t                FROM \r\n\t\t\t                (select \t\r\n\t\t\t\t                ROW_NUMBER() OVER ( ORDER BY DocCreateTime DESC ) AS \"rownum\"\r\n                                ,temp.*\r\n                            FROM\r\n                                (   SELECT  distinct\r\n                                         AD_CheckDoc.nextnode_xid as NodeID\r\n                                        ,AD_CheckDoc.workflow_xid as WorkFlowID\r\n                                        ,AD_CheckDoc.id as CheckDocId\r\n                                        ,AD_CheckDoc.DocType as DocType\r\n                                        ,(case  when  nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName\r\n                                        ,AD_CheckDoc.DocumentID AS DocumentID\r\n                                        ,d_user.NAME AS CreateByUserName\r\n                                        ,ad_node.DocStatus AS DocStatus\r\n                                        ,ad_node.NodeType AS NodeType \r\n                                        ,ad_node.EditAttacher AS EditAttacher\r\n                                        ,AD_CheckDoc.DocCreateTime as DocCreateTime\r\n                                        ,AD_CheckDoc.DocTableName as DocTableName\r\n                                    FROM AD_CheckDoc AD_CheckDoc\r\n                                        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid\r\n                                        LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType \r\n                                        LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid\r\n                                        LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid\r\n                                    WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @" 
                                        " + (exists == true ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"
                                    order by AD_CheckDoc.DocCreateTime desc
                                ) temp
                            ) t
                        WHERE ""rownum"" <= " + toRowNum.ToString() + @"
                 ) where ""rownum"" > " + startRowNum.ToString() + "";
                }
                else
                {
                    // Non-Oracle form with one WHERE for the window. The final order by re-sorts
                    // the page by creation time descending, the same order as the numbering.
                    executeSQL = @"SELECT * 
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
					                WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @"
                                        " + (exists == true ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"
			                ) temp
		                ) t
		                WHERE 
			                t.rownum > " + startRowNum.ToString() + " AND t.rownum <=" + toRowNum.ToString() + @"
		                order by DocCreateTime desc";
                }

                DataTable mytable = GetDataTable(executeSQL);

                StringBuilder xmlIdSum = new StringBuilder();
                xmlIdSum.Append("<Table><pageTotalNum>");
                xmlIdSum.Append(pageCount);
                xmlIdSum.Append("</pageTotalNum>");
                int parentIndex = 1;
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                // Each kept row becomes its own <Rows> block, as in the done list.
                foreach (DataRow row in mytable.Rows)
                {
                    MyDocListAddRowToTable(row, ref typeList, parentIndex, ref xmlIdSum);
                    parentIndex++;
                }

                xmlIdSum.Append("</Table>");

                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("MobileMyDocList", xmlIdSum.ToString(), root, xmlDoc1);

                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private void MyDocListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i, ref StringBuilder xmlIdSum)
        {
            string content = "";
            // nodeId starts as the document's next node and is passed by ref to
            // MyDocListGetPromptInfo, which may replace it with a workflow node that has a
            // CP_CONFIG row. The substituted node is written as NodeId, and the original then
            // follows as WorkNodeID.
            string nodeId = row["NodeId"].ToString();
            // WorkFlowID is needed only for the fallback lookup of a configured node.
            content = MyDocListGetPromptInfo(row["DocumentId"].ToString(), row["WorkFlowID"].ToString(), ref nodeId, row["DocType"].ToString());
            if (content != "")
            {
                xmlIdSum.Append("<Rows Name=\"");
                xmlIdSum.Append(row["DocType"].ToString());
                xmlIdSum.Append("\" >");

                string DocCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");

                xmlIdSum.Append("<Row>");
                xmlIdSum.Append("<DocTypeShowName Name='");  //DocTypeName-单据类型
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
                xmlIdSum.Append(System.Security.SecurityElement.Escape(content));
                xmlIdSum.Append("'/>");
                xmlIdSum.Append("<DocCreateTime Name='");
                xmlIdSum.Append(DocCreateTime);
                xmlIdSum.Append("'/>");

                xmlIdSum.Append("<DocTableName Name='");
                xmlIdSum.Append(row["DocTableName"].ToString());
                xmlIdSum.Append("'/>");

                // DBNull NodeType counts as empty and DBNull EditAttacher as N. CanEditAttacher is
                // Y when the node type is START in any letter case or EditAttacher is exactly Y.
                // For example, a node of another type with EditAttacher Y gives Y, and the same
                // node with NULL gives N.
                string NodeType = System.DBNull.Value.Equals(row["NodeType"]) ? "" : row["NodeType"].ToString();
                string EditAttacher = System.DBNull.Value.Equals(row["EditAttacher"]) ? "N" : row["EditAttacher"].ToString();
                xmlIdSum.Append("<CanEditAttacher Name='");
                if (NodeType.ToUpper() == "START" ||
                    EditAttacher == "Y")
                {
                    xmlIdSum.Append("Y");
                }
                else
                {
                    xmlIdSum.Append("N");
                }
                xmlIdSum.Append("'/>");
                // Example: a document whose next node 57 has no CP_CONFIG row, and whose workflow
                // falls back to node 12, is written with NodeId 12 and WorkNodeID 57. When the
                // next node is configured both values are equal and WorkNodeID is omitted.
                if(nodeId!= row["NodeId"].ToString())//如果是审批中的单据
                {
                    xmlIdSum.Append("<WorkNodeID Name='");
                    xmlIdSum.Append(row["NodeId"].ToString());
                    xmlIdSum.Append("' />");
                }
                xmlIdSum.Append("</Row>");
                xmlIdSum.Append("</Rows>");
            }
        }

        /// <summary>
        /// 使用流程卡片id 经办参数节点id 单据类型名 查询表达式 右边查询条件
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="workFlowID"></param>
        /// <param name="nodeId"></param>
        /// <param name="docTypeName"></param>
        /// <returns></returns>
        private string MyDocListGetPromptInfo(string documentId, string workFlowID, ref string nodeId, string docTypeName)
        {
            // Evaluates the prompt the same way as the other prompt helpers when the document's
            // node has a CP_CONFIG row. Otherwise it falls back to a configured node of the
            // workflow and reports that node back through nodeId. Like DoneListGetPromptInfo, it
            // builds its own gateway from HttpContext.Current.
            RunServerFunctionClass myRunServerFunctionObject = new RunServerFunctionClass(HttpContext.Current);//登录
            DataTable nodeTable = myRunServerFunctionObject.DBFunction.GetCardData("CP_Config", "Cp_Config.NodeCode_xID = " + nodeId);//1)根据参数nodeId查询节点的数据
            if (nodeTable.Rows.Count > 0)// 判断ad_node节点表中是否有这个数据
            {
                DataRow nodeRow = nodeTable.Rows[0];
                string startExpression = Convert.ToString(nodeRow[VelnoNor.Cards.CP_CONFIG.Field_PromptExpression]);//2)从CP_CONFIG查询出PromptExpression任务消息提示信息表达式
                startExpression = "' '+" + startExpression; //表达式拼接 PromptExpression:任务消息提示信息表达式
                PanReceiptType docType = PanRoleStructure.GetDocType(docTypeName);//3)通过参数单据类型获取单据类型对象 
                string sheetName = docType.Sheet.Name;//获取该单据对应的Sheet
                // 获取查询表达式结果
                var expreObj = new ModelExpression();
                object resultValue = null;
                VelnoNorSimpleExpression.PanExpressionValueType resultType = VelnoNorSimpleExpression.PanExpressionValueType.Boolean;
                string errMessage = "";
                if (expreObj.RunExpressionBySheetWindowMainCard(sheetName, startExpression, documentId, false, ref resultValue, ref resultType, ref errMessage))
                {
                    if (errMessage == "")
                    {
                        return Convert.ToString(resultValue); //4)将获取到的查询表达式结果返回
                    }
                    else
                    {
                        return errMessage;
                    }
                }
                else
                {
                    if (errMessage == "")
                    {
                        return Convert.ToString(errMessage);
                    }
                    else
                    {
                        return resultType.MainName() + "：" + errMessage;
                    }
                }
            }
            else
            {
                //1)查询流程中的节点 选出最小节点号
                string nodeTableSQL = "select min(nodecode_xid) as nodeid,b.NodeType from cp_config a,ad_node b where  a.nodecode_xid = b.id and a.workflowcode_xid = " + workFlowID + " group by b.NodeType order by b.NodeType desc";

                // The fallback groups the configured nodes of workFlowID by NodeType, takes the
                // smallest node ID per type and sorts types descending. Only the first row is
                // used, so the result is the lowest node of the type that sorts last. For example,
                // with types START and TASK it is TASK's lowest node; with only START it is
                // START's lowest node.
                DataSet dsNode = myRunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, nodeTableSQL);//2)根据参数nodeId查询节点的数据
                if (dsNode.Tables.Count > 0 && dsNode.Tables[0].Rows.Count > 0)// 判断ad_node节点表中是否有这个数据
                {
                    string nodeID = dsNode.Tables[0].Rows[0]["nodeid"].ToString();
                    // nodeId is changed before the second CP_Config lookup. If that lookup finds
                    // nothing, the method returns an empty prompt and the caller drops the row
                    // anyway.
                    nodeId = nodeID;
                    DataTable nodeTable2 = myRunServerFunctionObject.DBFunction.GetCardData("CP_Config", "Cp_Config.NodeCode_xID = " + nodeID);//根据参数nodeId查询节点的数据
                    if (nodeTable2.Rows.Count > 0)// 判断ad_node节点表中是否有这个数据
                    {
                        DataRow nodeRow = nodeTable2.Rows[0];
                        string startExpression = Convert.ToString(nodeRow[VelnoNor.Cards.CP_CONFIG.Field_PromptExpression]);//从CP_CONFIG查询出PromptExpression任务消息提示信息表达式
                        startExpression = "' '+" + startExpression; //表达式拼接 PromptExpression:任务消息提示信息表达式
                        PanReceiptType docType = PanRoleStructure.GetDocType(docTypeName);//通过参数单据类型获取单据类型对象
                        string sheetName = docType.Sheet.Name;//获取该单据对应的Sheet
                        // 获取查询表达式结果
                        var expreObj = new ModelExpression();
                        object resultValue = null;
                        VelnoNorSimpleExpression.PanExpressionValueType resultType = VelnoNorSimpleExpression.PanExpressionValueType.Boolean;
                        string errMessage = "";
                        if (expreObj.RunExpressionBySheetWindowMainCard(sheetName, startExpression, documentId, false, ref resultValue, ref resultType, ref errMessage))
                        {
                            if (errMessage == "")
                            {
                                return Convert.ToString(resultValue);
                            }
                            return errMessage;
                        }
                        else
                        {
                            if (errMessage == "")
                            {
                                return Convert.ToString(errMessage);
                            }
                            return resultType.MainName() + "：" + errMessage;
                        }
                    }
                }
                // Without any fallback node the prompt is empty and the row is dropped.
                return "";
            }
        }
        /// <summary>
        /// 获取我的单据类型列表
        /// </summary>
        /// <returns></returns>
        public string GetAllMyDocListDocType(string FromTime)
        {
            try
            {
                // Lists the types of documents the user created on or after FromTime, judged by
                // DOCCREATETIME. GetMyDocListCount tests approval dates instead.
                FromTime = SqlHelper.getSafeParam(FromTime);
                decimal UserID = this.RunServerFunctionObject.CurrentUserID;
                string sql = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    sql = @"SELECT distinct 
                        AD_CheckDoc.DocType
                        ,(case  when  nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
		            FROM AD_CheckDoc AD_CheckDoc 
                        LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
			            JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		            WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @"  
                AND to_char(AD_CheckDoc.DOCCREATETIME,'yyyy-mm-dd') >='" + FromTime + "'";

                }
                else
                {
                    sql = @"SELECT distinct
                        AD_CheckDoc.DocType
                        ,(case  when  menutree.ShowName is null or len(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
		            FROM AD_CheckDoc AD_CheckDoc 
                        LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType
			            JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		            WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @"
		            AND SubString(convert(VARCHAR, AD_CheckDoc.DOCCREATETIME, 121), 1, 10) >= SubString(convert(VARCHAR, '" + FromTime + "', 121), 1, 10)";

                }

                DataTable mytable = GetDataTable(sql);
                StringBuilder docTypeSB = new StringBuilder();
                docTypeSB.Append("<Table>");
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                foreach (DataRow row in mytable.Rows)
                {
                    docTypeSB.Append(@"<Rows Name=""" + row["DocType"].ToString() + @""" ");
                    // The display-name attribute is called DocTypeShowName here, not ShowName as
                    // in the other type lists.
                    docTypeSB.Append(@"DocTypeShowName=""" + row["DocTypeShowName"].ToString() + @""" />");
                }
                docTypeSB.Append("</Table>");
                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("MobileAllMyDocListDocType", docTypeSB.ToString(), root, xmlDoc1);

                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 单据详情
        /// <summary>
        /// 获取单据详情
        /// </summary>
        /// <param name="CheckDocId"></param>
        /// <param name="NodeId"></param>
        /// <param name="IsTodoList"></param>
        /// <returns></returns>
        public string GetDocDetail(string CheckDocId, string NodeId, bool IsTodoList)
        {
            // Both IDs pass through getSafeParam before use. CheckDocId must still parse as a
            // decimal, and NodeId is either empty or a node ID.
            CheckDocId = SqlHelper.getSafeParam(CheckDocId);
            NodeId = SqlHelper.getSafeParam(NodeId);
            try
            {
                // The check document decides everything else: DocumentID locates the business
                // record, DocType the sheet, and NextNode_xID the node whose configuration, CA
                // flag and risk text are shown. DocumentID and NextNode_xID are nullable and read
                // with .Value, which throws when either is empty.
                PanSchema.DomainObject.AD_CHECKDOC oneCheckDoc = (PanSchema.DomainObject.AD_CHECKDOC)this.RunServerFunctionObject.DBFunction.Select("AD_CheckDoc", Convert.ToDecimal(CheckDocId));
                if (oneCheckDoc == null)
                {
                    throw new Exception("单据不存在！");
                }
                decimal documentID = oneCheckDoc.DocumentID.Value; //卡片ID
                string docType = oneCheckDoc.DocType;//单据类型
                decimal nodeId = oneCheckDoc.NextNode_xID.Value;//节点号
                // From the done list the client passes the node at which the user approved, so
                // fields, CA flag and risk text follow that node instead of the document's current
                // one. To-do calls, and calls with an empty NodeId, keep the current node.
                if (!IsTodoList && NodeId.Length > 0) //已办列表加载时
                {
                    nodeId = Convert.ToDecimal(NodeId);
                }
                // The receipt type's sheet provides both the data set read below and the main part
                // sheet from which rendering starts.
                PanReceiptType receiptType = PanRoleStructure.GetDocType(docType);//根据单据类型获取单据类型对象
                string sheetName = receiptType.Sheet.Name;//获取该单据对应的Sheet
                DataSet ds = null;
                // GetSheetData is retried once after any exception; a second failure propagates to
                // the outer catch.
                try
                {
                    ds = this.RunServerFunctionObject.DBFunction.GetSheetData(sheetName, documentID); //获取卡片及相关数据
                }
                catch
                {
                    ds = this.RunServerFunctionObject.DBFunction.GetSheetData(sheetName, documentID);
                }
                //是否需要传输数字证书
                string isNeedCASql = "select isneedca from ad_node where id=" + nodeId;
                // The node's isneedca value is compared with Y exactly. A user whose
                // D_user.iscancelca is Y has it turned off, and a NULL iscancelca counts as N
                // through isnull or nvl.
                string isNeedCA = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, isNeedCASql).ToString();
                if (isNeedCA == "Y")
                {
                    string isNull = "isnull";
                    if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                    {
                        isNull = "nvl";
                    }
                    //这个人被设置为取消CA
                    string isCancelCASql = "select  " + isNull + "(iscancelca,'N')  from d_user where id=" + this.RunServerFunctionObject.CurrentUserID.ToString();
                    string isCancelCA = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, isCancelCASql).ToString();
                    if (isCancelCA == "Y")
                        isNeedCA = "N";
                }
                // fieldList is the XML naming the fields to show per card, and IsSupervise is
                // passed on to the client. Both are read by position and stay empty when the node
                // has no CP_CONFIG row. An empty field list yields no field rows, though the
                // budget, settlement and receipt sections are still added.
                string xmlFieldListSql = "select fieldList,IsSupervise from cp_config where nodecode_xid = " + nodeId.ToString();//获取显示字段xml
                DataSet xmlResult = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, xmlFieldListSql);
                string xmlFieldList = "";
                string IsSupervise = "";
                if (xmlResult.Tables.Count > 0)
                {
                    if (xmlResult.Tables[0].Rows.Count > 0)
                    {
                        xmlFieldList = xmlResult.Tables[0].Rows[0][0].ToString();
                        IsSupervise = xmlResult.Tables[0].Rows[0][1].ToString();
                    }
                }

                PanPartSheets partsheet = receiptType.Sheet.GetMainPartSheet();
                StringBuilder strSB = new StringBuilder();

                strSB.Append("<DocContent>");
                // Starts from the main part sheet with no parent ID, which renders every row of
                // the main card table and recurses into child part sheets.
                CreateRecordShow(partsheet, ds, xmlFieldList, null, ref strSB);
                strSB.Append("</DocContent>");

                // Approval history is matched by DocType and DocumentID, not by CheckDocId.
                // Approvals recorded on any check document of the same business record are
                // therefore listed, oldest first.
                string sqlCheckInfo = "select i.*,u.name as username from ad_checkinfo i,ad_checkdoc d, d_user u where i.approveduser_xid=u.id and i.sheetpointer_xid=d.id and d.doctype='" + docType + "' and d.documentid = '" + documentID.ToString() + "' order by approvedtime";
                StringBuilder pp = new StringBuilder();
                pp.Append("<CheckInfo>");
                DataSet ds2 = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlCheckInfo);
                if (ds2.Tables.Count > 0)
                {
                    foreach (DataRow row in ds2.Tables[0].Rows)
                    {
                        string CheckTitle = row["approvedtitle"].ToString();
                        string CheckUser = row["username"].ToString();
                        string CheckResult = row["checkresult"].ToString();
                        // approvedtime must be non-null, because DBNull makes Convert.ToDateTime
                        // throw. Title, user and result text are escaped; the time is reformatted.
                        string CheckTime = Convert.ToDateTime(row["approvedtime"]).ToString("yyyy-MM-dd HH:mm:ss");

                        pp.Append("<Row>");
                        pp.Append("<CheckTitle>");
                        pp.Append(System.Security.SecurityElement.Escape(CheckTitle));
                        pp.Append("</CheckTitle>");
                        pp.Append("<CheckUser>");
                        pp.Append(System.Security.SecurityElement.Escape(CheckUser));
                        pp.Append("</CheckUser>");
                        pp.Append("<CheckResult>");
                        pp.Append(System.Security.SecurityElement.Escape(CheckResult));
                        pp.Append("</CheckResult>");
                        pp.Append("<CheckTime>");
                        pp.Append(CheckTime);
                        pp.Append("</CheckTime>");
                        pp.Append("</Row>");
                    }
                }
                pp.Append("</CheckInfo>");

                StringBuilder aaaa = new StringBuilder();
                aaaa.Append("<Attacher>");
                // Lists the non-discarded attachments of the main card's record; SystemUpload is
                // copied for each row.
                string sqlattacher = "select id,docname,doctype,recordid,systemupload   from Attacher  where recordid='" + documentID.ToString() + "' and cardname='" + partsheet.Card.Name + "' and discard='N'";
                DataSet ds3 = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlattacher);
                if (ds3.Tables.Count > 0)
                {
                    foreach (DataRow row3 in ds3.Tables[0].Rows)
                    {
                        aaaa.Append("<Row>");
                        aaaa.Append("<RecordId>");
                        aaaa.Append(row3["recordid"].ToString());
                        aaaa.Append("</RecordId>");
                        aaaa.Append("<AttacherID>");
                        aaaa.Append(row3["id"].ToString());
                        aaaa.Append("</AttacherID>");
                        aaaa.Append("<AttacherName>");
                        aaaa.Append(row3["docname"].ToString());
                        aaaa.Append("</AttacherName>");
                        aaaa.Append("<DocType>");
                        aaaa.Append(row3["doctype"].ToString());
                        aaaa.Append("</DocType>");
                        //添加附件类型判断是否是系统上传
                        aaaa.Append("<SystemUpload>");
                        aaaa.Append(row3["systemupload"].ToString());
                        aaaa.Append("</SystemUpload>");
                        aaaa.Append("</Row>");
                    }
                }
                aaaa.Append("</Attacher>");




                // Nkzd gathers two kinds of reference documents for the workflow. First come
                // Attacher rows stored against the AD_WorkFlow record, then published articles
                // from GetNewNKZDList, whose IDs carry a $_ prefix that downloadFile recognises.
                decimal workId = oneCheckDoc.WorkFlow_xID.Value;
                StringBuilder bbbb = new StringBuilder();
                bbbb.Append("<Nkzd>");
                string sqlNkzd = "select id,docname,doctype,recordid   from Attacher  where recordid='" + workId.ToString() + "' and cardname='AD_WorkFlow' and discard='N'";
                DataSet ds4 = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlNkzd);
                if (ds4.Tables.Count > 0)
                {
                    foreach (DataRow row in ds4.Tables[0].Rows)
                    {
                        bbbb.Append("<Row>");
                        bbbb.Append("<RecordId>");
                        bbbb.Append(row["recordid"].ToString());
                        bbbb.Append("</RecordId>");
                        bbbb.Append("<AttacherID>");
                        bbbb.Append(row["id"].ToString());
                        bbbb.Append("</AttacherID>");
                        bbbb.Append("<AttacherName>");
                        bbbb.Append(row["docname"].ToString());
                        bbbb.Append("</AttacherName>");
                        bbbb.Append("<DocType>");
                        bbbb.Append(row["doctype"].ToString());
                        bbbb.Append("</DocType>");
                        bbbb.Append("</Row>");
                    }
                }
                bbbb.Append(GetNewNKZDList(documentID, workId));
                bbbb.Append("</Nkzd>");

                //取出审批风险
                StringBuilder cccc = new StringBuilder();
                cccc.Append("<DutyDes>");
                string sql_DutyDes = "select DUTYDES from ad_node where ID=" + nodeId;
                // The risk text is read from the node in use. When the query returns a table, the
                // ApproveRisk element is written even when the text is empty.
                DataSet ds_DutyDes = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql_DutyDes);
                if (ds_DutyDes.Tables.Count > 0)
                {
                    cccc.Append("<ApproveRisk>");
                    cccc.Append(ds_DutyDes.Tables[0].Rows[0]["DUTYDES"].ToString());
                    cccc.Append("</ApproveRisk>");
                }
                cccc.Append("</DutyDes>");


                // A section whose builder is no longer than its bare wrapper is cleared, so an
                // empty section travels as an empty value; <DocContent></DocContent> is 25
                // characters, and any content exceeds it. DutyDes is not cleared once a table came
                // back, because the ApproveRisk tags alone exceed its 19 characters.
                if (strSB.Length > "<DocContent></DocContent>".Length)
                {

                }
                else
                {
                    strSB.Length = 0;
                    strSB.Append("");
                }
                if (pp.Length > "<CheckInfo></CheckInfo>".Length)
                {

                }
                else
                {
                    pp.Length = 0;
                    pp.Append("");
                }
                if (aaaa.Length > "<Attacher></Attacher>".Length)
                {

                }
                else
                {
                    aaaa.Length = 0;
                    aaaa.Append("");
                }
                if (bbbb.Length > "<Nkzd></Nkzd>".Length)
                {

                }
                else
                {
                    bbbb.Length = 0;
                    bbbb.Append("");
                }
                if (cccc.Length > "<DutyDes></DutyDes>".Length)
                {

                }
                else
                {
                    cccc.Length = 0;
                    cccc.Append("");
                }
                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                // Seven values go onto the root. ISNeedCa is Y only when the node requires CA and
                // the user is not excused.
                XmlOperateCollection.AddXmlAttribute("DocContent", strSB.ToString(), root, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("CheckInfo", pp.ToString(), root, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("Attacher", aaaa.ToString(), root, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("Nkzd", bbbb.ToString(), root, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("DutyDes", cccc.ToString(), root, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("ISNeedCa", isNeedCA, root, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("IsSupervise", IsSupervise, root, xmlDoc1);

                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 获取单据绑定的法规制度列表
        /// </summary>
        /// <param name="documentID"></param>
        /// <param name="workflowID"></param>
        /// <returns></returns>
        private string GetNewNKZDList(decimal documentID, decimal workflowID)
        {
            // Finds published articles whose FlowIds text contains the workflow ID as a substring,
            // tested with CHARINDEX or, on Oracle, instr. Each match becomes an attachment-like
            // row keyed to the document ID.
            string strSQL = string.Format(@"SELECT 
			            A.Id,A.Title
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and CHARINDEX('{0}',FlowIds) >0", workflowID.ToString());
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                strSQL = string.Format(@"SELECT 
			            A.Id,A.Title
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and instr(FlowIds,'{0}') >0", workflowID.ToString());
            }
            DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL);
            DataTable dtDocList = ds.Tables[0];
            StringBuilder xmlIdSum = new StringBuilder();
            foreach (DataRow row in dtDocList.Rows)
            {
                xmlIdSum.Append("<Row>");
                xmlIdSum.Append("<RecordId>");
                xmlIdSum.Append(documentID.ToString());
                xmlIdSum.Append("</RecordId>");
                xmlIdSum.Append("<AttacherID>");
                // The $_ prefix marks the ID as an article rather than an Attacher ID.
                // downloadFile strips it and renders the article as HTML, which is why the name
                // gets .htm and the type .HTM.
                xmlIdSum.Append("$_" + row["id"].ToString());
                xmlIdSum.Append("</AttacherID>");
                xmlIdSum.Append("<AttacherName>");
                xmlIdSum.Append(row["title"].ToString() + ".htm");
                xmlIdSum.Append("</AttacherName>");
                xmlIdSum.Append("<DocType>");
                xmlIdSum.Append(".HTM");
                xmlIdSum.Append("</DocType>");
                xmlIdSum.Append("</Row>");
            }
            return xmlIdSum.ToString();
        }
        /// <summary>
        /// 按照显示字段 获取单据详细信息
        /// </summary>
        /// <param name="partSheet"></param>
        /// <param name="ds"></param>
        /// <param name="xmlFieldList"></param>
        /// <param name="parentRecordId"></param>
        /// <param name="contentDetail"></param>
        private void CreateRecordShow(PanPartSheets partSheet, DataSet ds, string xmlFieldList, decimal? parentRecordId, ref StringBuilder contentDetail)
        {
            // The card name selects the DataTable in ds, and a card with no table contributes
            // nothing. Main-level calls take every row; child calls take only rows whose
            // sheetpointer_xid equals the parent row's ID.
            DataTable dtShow = ds.Tables[partSheet.Card.Name];
            ///每张表是否有要显示的字段.
            if (dtShow != null)
            {
                string filter = !parentRecordId.HasValue ? "" : "sheetpointer_xid = " + parentRecordId.ToString();
                DataRow[] rowshow = dtShow.Select(filter);
                foreach (DataRow row in rowshow)
                {
                    // Output order per row: the row's own fields, then each child part sheet
                    // recursively, then the payment or application, settlement and receipt
                    // sections looked up by the row's ID column. These extra lookups also run for
                    // child rows.
                    contentDetail.Append(CreateDetailPage(partSheet.Card, xmlFieldList, row, !parentRecordId.HasValue));
                    List<PanPartSheets> childPartSheets = partSheet.GetChildPartSheets();/*子表单*/
                    // The parent key for children comes from the card's IdField, while the extra
                    // sections use the column named ID.
                    decimal sheetID = Convert.ToDecimal(row[partSheet.Card.IdField.Name]);
                    foreach (var SubPartSheet in childPartSheets)
                    {
                        CreateRecordShow(SubPartSheet, ds, xmlFieldList, sheetID, ref contentDetail);
                    }
                    contentDetail.Append(CreateDocPayCardDataPage(partSheet.Card, row["ID"].ToString())); //自定义卡片特殊信息
                    contentDetail.Append(CreateDocSettlmentInfoCardDataPage(partSheet.Card, row["ID"].ToString()));
                    contentDetail.Append(CreateDocReceiptInfoCardDataPage(partSheet.Card, row["ID"].ToString()));
                }
            }
        }

        public string CreateDetailPage(PanCard card, string xmlFieldList, DataRow row, bool isMainCard)
        {
            // Renders one row as
            // <Rows><ContentTitle>…</ContentTitle><ContentBody>…</ContentBody></Rows>, with one
            // <Row> per configured field in the order LoadXmlTableName returned them. The entry
            // keyed by the card's own name supplies the title, and the IsMessage entry is skipped.
            // If no field is written the result is empty and the title is dropped too.
            string cardshowname = "";
            StringBuilder fieldName = new StringBuilder();

            string cardName = card.Name;

            Dictionary<string, string> xmlTableDic = LoadXmlTableName(xmlFieldList, cardName);

            foreach (string cardFieldName in xmlTableDic.Keys)
            {
                if (cardFieldName == cardName)
                {
                    cardshowname = xmlTableDic[cardFieldName];
                    continue;
                }
                if (cardFieldName == "IsMessage")
                {
                    continue;
                }
                string showName = xmlTableDic[cardFieldName];
                //显示控价名称列
                SelvaNo.Base.PanCardField field = card.GetFieldByName(cardFieldName);//包含查看字段
                // Main-card fields holding DBNull are left out entirely, while child-card fields
                // are always written, with an empty value when null. Every configured field name
                // must exist as a column of the row, or the DataRow indexer throws.
                if (isMainCard && DBNull.Value.Equals(row[cardFieldName]))
                    continue;

                string cellValue = PanCardFieldValueToShowString(row[cardFieldName], field); //返回卡片显示值


                // Masks account numbers: the userbankno column on After_SettlementInfo and the
                // bankno column on any other card. The last four characters become ****, e.g.
                // 12345678 becomes 1234****. A value of four characters or fewer becomes ****.
                if ((cardName == "After_SettlementInfo" && cardFieldName.ToLower() == "userbankno") || (cardName != "After_SettlementInfo" && cardFieldName.ToLower() == "bankno"))
                {
                    if (cellValue != null && cellValue.Length > 0)
                    {
                        string bank_front = cellValue;
                        if (bank_front.Length > 4) bank_front = bank_front.Substring(0, bank_front.Length - 4) + "****"; else bank_front = "****";
                        cellValue = bank_front;
                    }
                }

                if (cellValue != null && cellValue.Length > 0)
                {
                    fieldName.Append("<Row>");
                    fieldName.Append("<ContentHead>");
                    fieldName.Append(showName);
                    fieldName.Append("</ContentHead>");
                    fieldName.Append("<ContentValue>");
                    // Only the value is escaped; the heading text is taken as configured in the
                    // field-list XML.
                    fieldName.Append(System.Security.SecurityElement.Escape(cellValue));
                    fieldName.Append("</ContentValue>");
                    fieldName.Append(@"</Row>");
                }
                else
                {
                    fieldName.Append("<Row>");
                    fieldName.Append("<ContentHead>");
                    fieldName.Append(showName);
                    fieldName.Append("</ContentHead>");
                    fieldName.Append("<ContentValue>");
                    fieldName.Append("");
                    fieldName.Append("</ContentValue>");
                    fieldName.Append(@"</Row>");
                }
            }
            StringBuilder returnSB = new StringBuilder();
            if (fieldName.Length > 0)
            {
                returnSB.Append("<Rows><ContentTitle>");
                returnSB.Append(cardshowname);
                returnSB.Append("</ContentTitle><ContentBody>");
                returnSB.Append(fieldName.ToString());
                returnSB.Append("</ContentBody></Rows>");
            }
            return returnSB.ToString();
        }

        /// <summary>
        /// 取卡片显示的内容 卡片值为true false时返回是否
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public static string PanCardFieldValueToShowString(object Obj, SelvaNo.Base.PanCardField field)
        {
            // Null or DBNull gives an empty string; otherwise the field type decides. Boolean
            // shows 是 when StringProecss.IsSame matches Y and 否 otherwise. Date and Time cast the
            // value to DateTime, which fails for other runtime types. Numeric fields with Decimal
            // above 0 show exactly two decimals (3.14159 gives 3.14, 12.5 gives 12.50) in the
            // current culture, whatever scale is configured.
            string cellValue = "";
            //对传进来的值验证一下是否为空
            if (!Check.IsNullOrDBNull(Obj))
            {
                switch (field.Type)
                {
                    case PanCardFieldType.Boolean:
                        if (StringProecss.IsSame(Obj.ToString(), "Y", true))
                        {
                            cellValue = "是";
                        }
                        else
                        {
                            cellValue = "否";
                        }
                        break;
                    case PanCardFieldType.Date:
                        cellValue = ((DateTime)Obj).ToString("yyyy-MM-dd");
                        break;
                    case PanCardFieldType.Time:
                        cellValue = ((DateTime)Obj).ToString("yyyy-MM-dd HH:mm:ss");
                        break;
                    case PanCardFieldType.String:
                    case PanCardFieldType.Text:
                        cellValue = Obj.ToString();
                        break;
                    case PanCardFieldType.Decimal:
                    case PanCardFieldType.Integer:
                    case PanCardFieldType.Float:
                        //如果小数位数大于0，说明该数字字段是小数，格式化显示。
                        if (field.Decimal > 0) cellValue = Convert.ToDecimal(Obj.ToString()).ToString("F2"); else cellValue = Obj.ToString();
                        break;
                    default:
                        cellValue = Obj.ToString();
                        break;
                }
            }

            return cellValue;
        }

        public Dictionary<string, string> LoadXmlTableName(string xmlString, string tableName)
        {
            // Returns an empty map for the literal "undefined" or an empty string. Otherwise it
            // uses the first card element anywhere whose enname equals tableName, provided the
            // element has children. The card's enname maps to its name (the title), then each
            // child's enname maps to its chname label, e.g. <card enname="X" name="T"><f
            // enname="col" chname="L"/></card>. A repeated enname makes Dictionary.Add throw.
            Dictionary<string, string> xlmTable = new Dictionary<string, string>();

            if (xmlString != "undefined" && xmlString != "")
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlString);
                XmlNode xnl = xmlDoc.DocumentElement.SelectSingleNode("//card[@enname='" + tableName + "']");
                if (xnl != null && xnl.ChildNodes.Count > 0)
                {
                    xlmTable.Add(xnl.Attributes["enname"].Value, xnl.Attributes["name"].Value);
                    foreach (XmlNode node in xnl.ChildNodes)
                    {
                        xlmTable.Add(node.Attributes["enname"].Value, node.Attributes["chname"].Value);
                    }
                }
            }
            return xlmTable;
        }
        /// <summary>
        /// 获取单据财政预算申请信息  
        /// </summary>
        /// <param name="card"></param>
        /// <param name="docID"></param>
        /// <returns></returns>
        private string CreateDocApplyCardDataPage(PanCard card, string docID)
        {
            // Renders budget-application rows whose main document is this card's record, oldest ID
            // first, each through CreateDetailPage2 with fixed labels. The first dictionary entry,
            // keyed by the card name Rate_DocBudgetApply, supplies the section title.
            StringBuilder returnSB = new StringBuilder();
            string sql = "select c.budgetcode, c.ysdm,c.budgetamount,c.frozenremain,d.applyamount, i.fcostsitemn as fcostsitem,il.fcostsitemln as fcostsiteml ,fc.name as financeaccount,pl.valuename budgetsource,c.isczzj,c.iscenter,c.isprovince,c.fiscalbudgetid\r\n" +
                "from rate_docbudgetapply d \r\n" +
                "left join Rate_Budgetaccount c on c.id=d.budgetid_xid\r\n" +
                "left join d_Financecostsitem i on i.id=c.fcostsitem_xid\r\n" +
                "left join d_financecostsiteml il on il.id=c.fcostsiteml_xid\r\n" +
                "left join d_financeaccount fc on fc.id=c.financeaccount_xid\r\n" +
                "left join d_parameter_line pl on pl.id=c.budgetsource_xid\r\n" +
                "where d.maindoctablename='" + card.Name + "' and d.maindocid=" + docID + " order by d.ID asc";
            // docID is inserted as a number and card.Name as a text literal; Tables[0] is read
            // directly.
            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                string cardName = "Rate_DocBudgetApply";
                Dictionary<string, string> xlmTable = new Dictionary<string, string>();
                xlmTable.Add(cardName, "预算申请信息");
                xlmTable.Add("budgetcode", "预算编号");
                xlmTable.Add("ysdm", "预算代码");
                xlmTable.Add("budgetamount", "预算金额");
                xlmTable.Add("frozenremain", "可用余额");
                xlmTable.Add("applyamount", "用款金额");
                xlmTable.Add("fcostsitem", "项目类别");
                xlmTable.Add("fcostsiteml", "项目名称");
                xlmTable.Add("financeaccount", "资金用途");
                xlmTable.Add("budgetsource", "资金来源");
                xlmTable.Add("isczzj", "财政");
                xlmTable.Add("iscenter", "中央");
                xlmTable.Add("isprovince", "省级");
                xlmTable.Add("fiscalbudgetid", "指标文号");
                foreach (DataRow row in dt.Rows)
                {
                    returnSB.Append(CreateDetailPage2(cardName, xlmTable, row));
                }
            }
            return returnSB.ToString();
        }
        private string CreateDocPayCardDataPage(PanCard card, string docID)
        {
            // Reads the budget-payment rows for this record, each joined back to the application
            // it pays against. If any payment's application belongs to this same record (table
            // name compared upper-cased, ID as text), the payment sections built so far are
            // discarded and the record's application section is returned instead. With no payment
            // rows the application section is returned as well.
            StringBuilder returnSB = new StringBuilder();
            string sql = "select d.maindoctablename,d.maindocid,c.budgetcode, c.ysdm,c.budgetamount,d.applyamount,p.payamount,p.ispayall, i.fcostsitemn as fcostsitem,il.fcostsitemln as fcostsiteml ,fc.name as financeaccount,pl.valuename budgetsource,c.isczzj,c.iscenter,c.isprovince,c.fiscalbudgetid\r\n" +
                "from rate_docbudgetpay p \r\n" +
                "left join rate_docbudgetapply d on d.id  =p.docbudgetapplyid_xid\r\n" +
                "left join Rate_Budgetaccount c on c.id=d.budgetid_xid\r\n" +
                "left join d_Financecostsitem i on i.id=c.fcostsitem_xid\r\n" +
                "left join d_financecostsiteml il on il.id=c.fcostsiteml_xid\r\n" +
                "left join d_financeaccount fc on fc.id=c.financeaccount_xid\r\n" +
                "left join d_parameter_line pl on pl.id=c.budgetsource_xid\r\n" +
                "where p.paymaindoctablename='" + card.Name + "' and p.paymaindocid=" + docID + " order by p.ID asc";
            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                string cardName = "Rate_DocBudgetPay";
                Dictionary<string, string> xlmTable = new Dictionary<string, string>();
                xlmTable.Add(cardName, "预算支付信息");
                xlmTable.Add("budgetcode", "预算编号");
                xlmTable.Add("ysdm", "预算代码");
                xlmTable.Add("budgetamount", "预算总额");
                xlmTable.Add("applyamount", "事前申请金额");
                xlmTable.Add("payamount", "本次报销金额");
                xlmTable.Add("ispayall", "是否末次报销");
                xlmTable.Add("fcostsitem", "项目类别");
                xlmTable.Add("fcostsiteml", "项目名称");
                xlmTable.Add("financeaccount", "资金用途");
                xlmTable.Add("budgetsource", "资金来源");
                xlmTable.Add("isczzj", "财政");
                xlmTable.Add("iscenter", "中央");
                xlmTable.Add("isprovince", "省级");
                xlmTable.Add("fiscalbudgetid", "指标文号");
                foreach (DataRow row in dt.Rows)
                {
                    // Example: a record whose three payments point at another record's
                    // applications renders three payment sections. If the second payment points at
                    // this record's own application, the first section is discarded and only the
                    // application section is returned.
                    if (row["maindoctablename"].ToString().ToUpper() == card.Name.ToUpper() && row["maindocid"].ToString() == docID)
                    {
                        return CreateDocApplyCardDataPage(card, docID);
                    }
                    returnSB.Append(CreateDetailPage2(cardName, xlmTable, row));
                }
            }
            else
            {
                return CreateDocApplyCardDataPage(card, docID);
            }
            return returnSB.ToString();
        }
        /// <summary>
        /// 获取单据报销票据信息
        /// </summary>
        /// <param name="card"></param>
        /// <param name="docID"></param>
        /// <returns></returns>
        private string CreateDocReceiptInfoCardDataPage(PanCard card, string docID)
        {
            // Renders receipt rows (number, amount, remark) recorded against this card's record,
            // oldest first. If the amount column is decimal-typed, CreateDetailPage2 shows it with
            // two decimals, or 0.00 when null.
            StringBuilder returnSB = new StringBuilder();
            string sql = "select i.receiptno,i.receiptamount,i.remark\r\n" +
                "from after_receiptinfo i\r\n" +
                "where i.doctablename='" + card.Name + "' and i.docid=" + docID + " order by i.ID asc";
            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                string cardName = "After_ReceiptInfo";
                Dictionary<string, string> xlmTable = new Dictionary<string, string>();
                xlmTable.Add(cardName, "报销票据信息");
                xlmTable.Add("receiptno", "票据号码");
                xlmTable.Add("receiptamount", "票据金额");
                xlmTable.Add("remark", "备注说明");
                foreach (DataRow row in dt.Rows)
                {
                    returnSB.Append(CreateDetailPage2(cardName, xlmTable, row));
                }
            }
            return returnSB.ToString();
        }
        /// <summary>
        /// 获取单据结算信息
        /// </summary>
        /// <param name="card"></param>
        /// <param name="docID"></param>
        /// <returns></returns>
        private string CreateDocSettlmentInfoCardDataPage(PanCard card, string docID)
        {
            // Renders settlement rows, with the payment way resolved to its parameter name. Of the
            // two account columns listed, CreateDetailPage2 masks userbankno for this card name.
            StringBuilder returnSB = new StringBuilder();
            string sql = "select pl.valuename as payway,i.amount,i.bankaccount,i.userbankname,i.userbankno,i.payee, i.bankname,i.bankno\r\n" +
                "from after_settlementinfo i\r\n" +
                "left join d_parameter_line pl on pl.id=i.payway_xid\r\n" +
                "left join d_user u on u.id=i.financecode_xid\r\n" +
                "left join d_payee e on e.id=i.payeecode_xid\r\n" +
                "where i.doctablename='" + card.Name + "' and i.docid=" + docID + " order by i.ID asc";
            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                string cardName = "After_SettlementInfo";
                Dictionary<string, string> xlmTable = new Dictionary<string, string>();
                xlmTable.Add(cardName, "报销支付信息");
                xlmTable.Add("payway", "支付方式");
                xlmTable.Add("amount", "支付金额");
                xlmTable.Add("bankaccount", "收款人");
                xlmTable.Add("userbankname", "开户行");
                xlmTable.Add("userbankno", "银行账号");
                xlmTable.Add("payee", "单位名称");
                xlmTable.Add("bankname", "开户行");
                xlmTable.Add("bankno", "银行账号");
                foreach (DataRow row in dt.Rows)
                {
                    returnSB.Append(CreateDetailPage2(cardName, xlmTable, row));
                }
            }
            return returnSB.ToString();
        }

        private string CreateDetailPage2(string cardName, Dictionary<string, string> xmlTableDic, DataRow row)
        {
            // Works like CreateDetailPage but is driven by a fixed label map and a query row.
            // Fields are written even when null, and field metadata is looked up by card name
            // through PanCardStructure once per field.
            string cardshowname = "";
            StringBuilder fieldName = new StringBuilder();
            foreach (string cardFieldName in xmlTableDic.Keys)
            {
                if (cardFieldName == cardName)
                {
                    cardshowname = xmlTableDic[cardFieldName];
                    continue;
                }
                if (cardFieldName == "IsMessage")
                {
                    continue;
                }
                string showName = xmlTableDic[cardFieldName];
                //显示控价名称列
                SelvaNo.Base.PanCard card = SelvaNo.PanCardStructure.GetCardByName(cardName);
                SelvaNo.Base.PanCardField field = card.GetFieldByName(cardFieldName);//包含查看字段
                string cellValue = PanCardFieldValueToShowString(row[cardFieldName], field);
                // Decimal-typed columns are re-rendered with two decimals after the type-based
                // formatting, and DBNull becomes 0.00; e.g. 1200 becomes 1200.00. This overrides
                // the field's own Decimal setting.
                if (row.Table.Columns[cardFieldName].DataType.Name == "Decimal")
                {
                    cellValue = (DBNull.Value.Equals(row[cardFieldName]) ? 0 : Convert.ToDecimal(row[cardFieldName])).ToString("F2");
                }
                // Same masking rule as CreateDetailPage, keyed on the cardName string passed in.
                if ((cardName == "After_SettlementInfo" && cardFieldName.ToLower() == "userbankno") || (cardName != "After_SettlementInfo" && cardFieldName.ToLower() == "bankno"))
                {
                    if (cellValue != null && cellValue.Length > 0)
                    {
                        string bank_front = cellValue;
                        if (bank_front.Length > 4) bank_front = bank_front.Substring(0, bank_front.Length - 4) + "****"; else bank_front = "****";
                        cellValue = bank_front;
                    }
                }
                if (cellValue != null && cellValue.Length > 0)
                {
                    fieldName.Append("<Row>");
                    fieldName.Append("<ContentHead>");
                    fieldName.Append(showName);
                    fieldName.Append("</ContentHead>");
                    fieldName.Append("<ContentValue>");
                    fieldName.Append(System.Security.SecurityElement.Escape(cellValue));
                    fieldName.Append("</ContentValue>");
                    fieldName.Append(@"</Row>");
                }
                else
                {
                    fieldName.Append("<Row>");
                    fieldName.Append("<ContentHead>");
                    fieldName.Append(showName);
                    fieldName.Append("</ContentHead>");
                    fieldName.Append("<ContentValue>");
                    fieldName.Append("");
                    fieldName.Append("</ContentValue>");
                    fieldName.Append(@"</Row>");
                }
            }
            StringBuilder returnSB = new StringBuilder();
            if (fieldName.Length > 0)
            {
                returnSB.Append("<Rows><ContentTitle>");
                returnSB.Append(cardshowname);
                returnSB.Append("</ContentTitle><ContentBody>");
                returnSB.Append(fieldName.ToString());
                returnSB.Append("</ContentBody></Rows>");
            }
            return returnSB.ToString();
        }

        private PanCommonValueType GetPanDataTypeByDBType(Type t)
        {
            // Maps a CLR type name to a PanCommonValueType, defaulting to String. Only exact names
            // match: DateTime gives Date, and Decimal or Double gives Decimal, while Int32, whose
            // Name is Int32, falls through to String.
            PanCommonValueType panType = PanCommonValueType.String;
            switch (t.Name)
            {
                case "String":
                    panType = PanCommonValueType.String;
                    break;
                case "Boolean":
                    panType = PanCommonValueType.Boolean;
                    break;
                case "Date":
                case "Time":
                case "DateTime":
                    panType = PanCommonValueType.Date;
                    break;
                case "Decimal":
                case "Integer":
                case "Double":
                case "Float":
                    panType = PanCommonValueType.Decimal;
                    break;
            }
            return panType;
        }
        #endregion

        #region 退回/审批
        /// <summary>
        /// 获取单据可退回的节点
        /// </summary>
        /// <param name="checkDocId"></param>
        /// <returns></returns>
        public List<Dictionary<string, string>> GetCanBackNodes(string checkDocId)
        {
            // Delegates to WeChatWorkAccess with the shared gateway, so the node list reflects the
            // same session and user.
            WeChatWorkAccess wwa = new WeChatWorkAccess(this.RunServerFunctionObject);
            return wwa.GetCanBackNodes(checkDocId);
        }
        public string GetBackNodeID(string checkDocId)
        {
            WeChatWorkAccess wwa = new WeChatWorkAccess(this.RunServerFunctionObject);
            List<Dictionary<string, string>> cbNoteArray = wwa.GetCanBackNodes(checkDocId);
            // Picks the first node WeChatWorkAccess offers. An empty list gives an empty string,
            // which ProcessDocument then passes on as the BackNodeId attribute.
            if (cbNoteArray.Count > 0)
            {
                Dictionary<string, string> cbNodeOne = cbNoteArray[0];
                return cbNodeOne["NodeId"].ToString();
            }
            return "";
        }

        /// <summary>
        /// 处理单据
        /// </summary>
        /// <param name="checkDocXML"></param>
        /// <param name="checkInfo"></param>
        /// <param name="isApprove"></param>
        /// <param name="CAInfo"></param>
        /// <param name="isSupervise"></param>
        /// <param name="errMsg"></param>
        /// <param name="returnXML"></param>
        /// <param name="backNodeId"></param>
        public bool ProcessDocument(string checkDocXML, string checkInfo, bool isApprove, string CAInfo, string isSupervise, out string errMsg, out string returnXML, string backNodeId = "")
        {
            // Approves or rejects one document. It reads CheckDocId and DocTableName from
            // checkDocXML, optionally flags supervision, resolves a back node for rejections,
            // packs the request into a <DriveDocument> XML and hands it to DriveDocument. errMsg
            // gets a readable outcome and returnXML a short CheckResult; checkInfo is sanitized
            // first.
            checkInfo = SqlHelper.getSafeParam(checkInfo);
            string checkDocId = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(checkDocXML);
                XmlNode root = xmlDoc.DocumentElement;
                // checkDocXML needs CheckDocId, NodeId and DocTableName as direct children of its
                // root element. If one is absent, SelectSingleNode returns null and reading
                // .InnerXml throws.
                checkDocId = root.SelectSingleNode("CheckDocId").InnerXml;
                string nodeId = root.SelectSingleNode("NodeId").InnerXml;
                string DocTableName = root.SelectSingleNode("DocTableName").InnerXml;
                // Supervision runs before the empty-ID check, so with isSupervise Y an empty
                // CheckDocId fails in Convert.ToDecimal instead. The client's table name is
                // replaced by the one stored on the check document. The business row it points to
                // then gets IsSupervise Y through an UPDATE ... FROM statement.
                if (isSupervise == "Y")//将单据的SuperVise字段更新为Y
                {
                    decimal superviseDocId = Convert.ToDecimal(checkDocId);
                    DocTableName = Convert.ToString(this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select doctablename from ad_checkdoc where id=" + superviseDocId));
                    string sql_Supervise = "update  a set IsSupervise='Y' from " + DocTableName + " a where exists(select 1 from ad_checkdoc where id=" + superviseDocId + " and doctablename='" + DocTableName + "' and documentid=a.id )";
                    this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql_Supervise);
                }
                // Guards the approve and reject paths; checkDocId cannot be null here because
                // InnerXml returns a string.
                if ("" == checkDocId || null == checkDocId)
                {
                    throw new Exception("单据ID为空");
                }
                if (!isApprove)  //不是批准
                {
                    // A null, empty or literal undefined back node is replaced by the first node
                    // that GetCanBackNodes offers.
                    if ((backNodeId == null || backNodeId == "undefined") || backNodeId.Length == 0)//如果回退节点未知
                    {
                        backNodeId = GetBackNodeID(checkDocId);
                    }
                }

                // docType comes from the stored check document and travels as a request attribute.
                string docType = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select doctype from ad_checkdoc where id=" + Convert.ToDecimal(checkDocId)).ToString();
                string documentOperateType = isApprove ? "Approve" : "Reject";
                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<DriveDocument />");

                XmlNode driveDocument = xmlDoc1.DocumentElement;
                XmlOperateCollection.AddXmlAttribute("DocType", docType, driveDocument, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("CheckInfo", checkInfo, driveDocument, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("AssignUsers", "", driveDocument, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("BackNodeId", backNodeId, driveDocument, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("CaInfo", CAInfo, driveDocument, xmlDoc1);
                // CheckType 4 is fixed for this path; DriveDocument parses it and casts it to the
                // CheckType enum.
                XmlOperateCollection.AddXmlAttribute("CheckType", "4", driveDocument, xmlDoc1);

                string errorMessage = "";
                List<string> CheckNullable = new List<string>();
                // DriveDocument reports failure through its return value, msg and the
                // CheckNullable list rather than through exceptions. Each list entry is appended
                // to the message followed by a newline.
                bool result = DriveDocument(documentOperateType, checkDocId, xmlDoc1.OuterXml, ref errorMessage, ref CheckNullable);
                foreach (string showInfo in CheckNullable)
                {
                    errorMessage = errorMessage + showInfo + "\n";
                }
                // Example: a failed rejection with msg X and an empty list gives 退回失败，X. A success
                // gives 审批成功 or 退回成功 and ignores the collected text.
                errMsg = (isApprove ? "审批" : "退回") + (result ? "成功" : "失败，" + errorMessage);
                XmlDocument xmlDoc2 = new XmlDocument();
                xmlDoc2.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root2 = xmlDoc2.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("CheckResult", (isApprove ? "审批" : "退回") + (result ? "成功" : "失败"), root2, xmlDoc2);

                returnXML = root2.OuterXml;

                return result;
            }
            catch (Exception ex)
            {
                Writlog("ProcessDocument", "checkDocId:" + checkDocId + "; " + ex.Message);
                // Logs the document ID with the message and rethrows with throw ex, which resets
                // the exception's stack trace to this point.
                throw ex;
            }
        }
        /// <summary>
        /// 提供取回、退回、审批及批量审批操作
        /// </summary>
        /// <param name="DocumentOperateType"></param>
        /// <param name="CheckDocId"></param>
        /// <param name="requestXml"></param>
        /// <param name="msg"></param>
        /// <param name="CheckNullable"></param>
        /// <returns></returns>
        public bool DriveDocument(string DocumentOperateType, string CheckDocId, string requestXml, ref string msg, ref List<string> CheckNullable)
        {
            // Central dispatcher for workflow actions. BringBack and Reject are handled first and
            // return at once. Any other operation string is treated as approval: BatchApprove
            // selects the batch form, and everything else is a single approval of CheckDocId.
            // Failures come back as false with msg set or with check messages in CheckNullable; no
            // exception leaves the method.
            string checkInfo = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(requestXml);
                XmlNode root = xmlDoc.DocumentElement;

                if (DocumentOperateType == "BringBack")
                {
                    try
                    {
                        this.RunServerFunctionObject.WorkFlowFunction.FetchWorkFlowDoc(CheckDocId);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        msg = ex.Message;
                        return false;
                    }
                }

                if (DocumentOperateType == "Reject") //退回
                {
                    try
                    {
                        // The reject branch needs both the CheckInfo and BackNodeId attributes.
                        // &nbsp; entities in the comment text are stripped before
                        // RejectWorkFlowDoc is called.
                        string rejectCheckInfo = root.Attributes["CheckInfo"].Value.Replace("&nbsp;", "");
                        string changeBackNodeId = root.Attributes["BackNodeId"].Value;
                        this.RunServerFunctionObject.WorkFlowFunction.RejectWorkFlowDoc(CheckDocId, rejectCheckInfo, changeBackNodeId);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        msg = ex.Message;
                        return false;
                    }
                }
                // For approvals, CaInfo and CheckInfo must be present; an absent attribute makes
                // .Value throw, which is caught as a failure. AssignUsers, CheckType and
                // BackNodeId default to empty, 1 and empty, and CheckType must parse as an int.
                string assignUsers = root.Attributes["AssignUsers"] == null ? "" : root.Attributes["AssignUsers"].Value;
                string ca = root.Attributes["CaInfo"].Value;
                string checkType = root.Attributes["CheckType"] == null ? "1" : root.Attributes["CheckType"].Value;
                string checkResult = root.Attributes["CheckInfo"].Value;
                // The batch list travels as the text of a BatchDriveDocument child element and is
                // parsed as a separate XML document in the batch branch.
                string BatchDriveDocument = root.SelectSingleNode("BatchDriveDocument") == null ? "" : root.SelectSingleNode("BatchDriveDocument").InnerText;
                string backNodeId = root.Attributes["BackNodeId"] == null ? "" : root.Attributes["BackNodeId"].Value;//用于驳回，特指下一节点

                // One CheckInfoData object is shared by every document of a batch, and IsApproved
                // is set to true on all approval paths.
                CheckInfoData CheckInfo = new CheckInfoData();
                CheckInfo.IsApproved = true;
                CheckInfo.CheckResult = checkResult;
                CheckInfo.CA = ca;
                CheckInfo.AssignUsers = assignUsers;
                CheckInfo.CheckType = (CheckType)int.Parse(checkType);

                if (DocumentOperateType == "BatchApprove")//批量审核
                {
                    bool returnType = true;//用于返回总体处理情况
                    List<string> returnResult = new List<string>();
                    XmlDocument xmlDoc_Rows = new XmlDocument();
                    xmlDoc_Rows.LoadXml(BatchDriveDocument);
                    XmlNodeList rowsNodeList = xmlDoc_Rows.SelectNodes("//DriveWorkFlow");
                    // Documents are processed one at a time, and a failure does not stop the loop.
                    // Pre-check messages or an exception mark the batch as failed and are recorded
                    // with a 1-based position: two messages for the second document become two
                    // 第2条：… entries, while the first and third documents are still driven.
                    for (int i = 0; i < rowsNodeList.Count; i++)
                    {
                        XmlNode driveWorkFlow = rowsNodeList[i];
                        CheckDocId = driveWorkFlow.Attributes["CheckDocID"].Value;
                        try
                        {
                            List<string> errorInfo = this.RunServerFunctionObject.WorkFlowFunction.CheckBeforeDriveWorkFlow(CheckDocId);
                            if (errorInfo.Count > 0)
                            {
                                returnType = false;
                                foreach (string OneMes in errorInfo)
                                {
                                    returnResult.Add("第" + (i + 1).ToString() + "条：" + OneMes);
                                }
                            }
                            else
                            {
                                this.RunServerFunctionObject.WorkFlowFunction.DriveWorkFlow(this.RunServerFunctionObject.CurrentUserID.ToString(), CheckDocId, CheckInfo);
                            }
                        }
                        catch (Exception ex)
                        {
                            returnType = false;
                            returnResult.Add("第" + (i + 1).ToString() + "条：" + ex.Message);
                        }
                    }
                    // CheckNullable is replaced by this batch's messages. The result is true only
                    // if every document passed its check and was driven without an exception.
                    CheckNullable = returnResult;
                    return returnType;//批量处理
                }
                else
                {
                    try
                    {
                        //校验
                        List<string> Message = this.RunServerFunctionObject.WorkFlowFunction.CheckBeforeDriveWorkFlow(CheckDocId);
                        if (Message.Count > 0)
                        {
                            CheckNullable = Message;
                            return false;
                        }
                        this.RunServerFunctionObject.WorkFlowFunction.DriveWorkFlow(this.RunServerFunctionObject.CurrentUserID.ToString(), CheckDocId, CheckInfo);
                        return true;//单条处理
                    }
                    catch (Exception ex)
                    {
                        msg = ex.Message;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// PDA批量审批用
        /// </summary>
        /// <param name="checkDocXML"></param>
        /// <param name="checkInfo"></param>
        /// <param name="isApprove"></param>
        /// <param name="CAInfo"></param>
        /// <param name="errMsg"></param>
        /// <param name="returnXML"></param>
        public bool BatchProcessDocument(string checkDocXML, string checkInfo, bool isApprove, string CAInfo, out string errMsg, out string returnXML)
        {
            // Bulk approval: each <Row> of checkDocXML, with CheckDocId and NodeId children,
            // becomes a DriveWorkFlow element carrying CheckType 4. The whole list is nested
            // inside a <DriveDocument> request, and DriveDocument is called with the operation
            // BatchApprove.
            try
            {
                XmlDocument xmlDocBatchDriveDocument = new XmlDocument();
                xmlDocBatchDriveDocument.LoadXml("<BatchDriveDocument />");
                XmlNode BatchDriveDocumentXNode = xmlDocBatchDriveDocument.DocumentElement;
                // DocType is written empty on the batch element.
                XmlOperateCollection.AddXmlAttribute("DocType", "", BatchDriveDocumentXNode, xmlDocBatchDriveDocument);


                XmlDocument xmlDocCheckDocIDs = new XmlDocument();
                xmlDocCheckDocIDs.LoadXml(checkDocXML);
                // Only direct Row children of the root are read. If there are none, the method
                // raises 未选择任何待审批单据, which is logged and rethrown.
                XmlNodeList xmlNodeListCheckDocIDs = xmlDocCheckDocIDs.DocumentElement.SelectNodes("Row");
                if (xmlNodeListCheckDocIDs != null && xmlNodeListCheckDocIDs.Count > 0)
                {
                    foreach (XmlNode oneRow in xmlNodeListCheckDocIDs)
                    {
                        string checkDocId = oneRow.SelectSingleNode("CheckDocId").InnerXml;
                        string nodeId = oneRow.SelectSingleNode("NodeId").InnerXml;
                        XmlNode oneXNode = XmlOperateCollection.AddXmlChildNode("DriveWorkFlow", "", BatchDriveDocumentXNode, xmlDocBatchDriveDocument);
                        XmlOperateCollection.AddXmlAttribute("CheckDocID", checkDocId, oneXNode, xmlDocBatchDriveDocument);
                        XmlOperateCollection.AddXmlAttribute("NodeID", nodeId, oneXNode, xmlDocBatchDriveDocument);
                        XmlOperateCollection.AddXmlAttribute("CheckType", "4", oneXNode, xmlDocBatchDriveDocument);
                    }
                }
                else
                {
                    throw new Exception("未选择任何待审批单据");
                }

                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<DriveDocument />");
                XmlNode driveDocument = xmlDoc1.DocumentElement;
                XmlOperateCollection.AddXmlAttribute("CheckInfo", checkInfo, driveDocument, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("CaInfo", CAInfo, driveDocument, xmlDoc1);
                XmlOperateCollection.AddXmlAttribute("CheckType", "4", driveDocument, xmlDoc1);

                // The batch document is embedded as the content string of the child element.
                // DriveDocument reads the child's InnerText and parses it, so the nested markup
                // must come back out as text.
                XmlOperateCollection.AddXmlChildNode("BatchDriveDocument", xmlDocBatchDriveDocument.OuterXml, driveDocument, xmlDoc1);

                string documentOperateType = "BatchApprove";

                string errorMessage = "";
                List<string> CheckNullable = new List<string>();
                // CheckDocId is empty because each DriveWorkFlow element carries its own
                // CheckDocID.
                bool result = DriveDocument(documentOperateType, "", xmlDoc1.OuterXml, ref errorMessage, ref CheckNullable);
                foreach (string showInfo in CheckNullable)
                {
                    errorMessage = errorMessage + showInfo + "\n";
                }
                // Per-document messages, already prefixed with their position, are joined with
                // newlines into errMsg.
                errMsg = result ? "审批成功" : "审批失败，" + errorMessage;
                XmlDocument xmlDoc2 = new XmlDocument();
                xmlDoc2.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
                XmlNode root2 = xmlDoc2.DocumentElement;
                XmlOperateCollection.AddXmlAttribute("CheckResult", result ? "审批成功" : "审批失败", root2, xmlDoc2);
                returnXML = root2.OuterXml;

                return result;
            }
            catch (Exception ex)
            {
                Writlog("BatchProcessDocument", ex.Message);
                throw ex;
            }
        }

        public string GetDUTYDES(string nodeId)
        {
            // Returns the node's DUTYDES text, or 请输入审批意见 when the node is unknown or its text is
            // empty. The node ID is bound as a parameter.
            string dutydes = string.Empty;
            string returnText = string.Empty;
            string sql_DutyDes = "select DUTYDES from ad_node where ID=@nodeId";
            if (DBType == PanDataBaseType.ORACLE)
            {
                sql_DutyDes = sql_DutyDes.Replace("@", ":");
            }
            IPanExternalDbParameters parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
            parameters.AddWithValue("nodeId", nodeId);
            DataSet ds_DutyDes = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql_DutyDes, parameters);
            if (ds_DutyDes != null && ds_DutyDes.Tables.Count > 0 && ds_DutyDes.Tables[0].Rows.Count > 0)
            {
                dutydes = ds_DutyDes.Tables[0].Rows[0]["DUTYDES"].ToString();
                if (dutydes != "")
                {
                    returnText = dutydes;
                }
                else
                {
                    returnText = "请输入审批意见";
                }
            }
            else
            {
                returnText = "请输入审批意见";
            }
            return returnText;
        }
        #endregion

        #region 消息
        /// <summary>
        /// 更改消息推送状态
        /// </summary>
        /// <param name="status">推送状态</param>
        /// <returns></returns>
        public string ChangeIsPushStatus(string status)
        {
            // Sets ISPUSHMSG on every AD_APPLOGINCHECK row of the session user, so all registered
            // devices change together. The reply is <Result Succeed="Y"> whenever the update runs
            // without an exception, also when no row matched.
            status = SqlHelper.getSafeParam(status);
            XmlDocument rltDoc = new XmlDocument();
            rltDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Result></Result>");
            try
            {
                XmlNode root = rltDoc.DocumentElement;
                decimal userCode = this.RunServerFunctionObject.CurrentUserID;
                int cont = this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_APPLOGINCHECK set ISPUSHMSG='" + status + "' where USERCODE_XID=" + userCode.ToString());
                XmlOperateCollection.AddXmlAttribute("Succeed", "Y", root, rltDoc);
                return root.OuterXml;
            }
            catch (Exception ex)
            {
                // Failures are rethrown with a prefix naming the push setting.
                throw new Exception("更新是否推送消息失败：" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// 登陆（包含检查登陆授权信息）
        /// </summary>
        /// <param name="userCode">用户登陆代码</param>
        /// <param name="password">用户密码</param>
        /// <param name="emNo">手机串号</param>
        /// <param name="emType">手机型号</param>
        /// <returns></returns>
        public Dictionary<string, string> LoginCheck(string userCode, string password, string emNo, string emType)
        {
            // Device-bound login check that returns a code plus CA and push settings. Code 1 means
            // the device is registered and its Status is not N, or it was auto-approved on first
            // use. Code 3 means it awaits approval. Code 2 means the user is unknown, the
            // ApplyDate refresh updated no row, or something threw.
            Dictionary<string, string> loginResult = new Dictionary<string, string>();
            try
            {
                this.RunServerFunctionObject.CreateAnonymousSession();

                // ApplyDate uses DateTime.Now.ToString(), so its text follows the server's current
                // culture.
                string ApplyDate = DateTime.Now.ToString();
                string userInftSql = "select ID,CA,CAEquipNo,ISCANCELCA from D_user where code =@userCode";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    userInftSql = userInftSql.Replace("@", ":");
                }
                IPanExternalDbParameters userParameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                userParameters.AddWithValue("userCode", userCode);
                DataSet userInftResult = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, userInftSql, userParameters);
                // Looks up the user by code with a bound parameter; CA, CAEquipNo and ISCANCELCA
                // come from the same row.
                if (userInftResult != null && userInftResult.Tables.Count > 0 && userInftResult.Tables[0].Rows.Count > 0)//获取无设备设置的人员信息
                {
                    string userID = userInftResult.Tables[0].Rows[0]["ID"].ToString();
                    // DBNull columns give empty strings through ToString, so these values are
                    // empty rather than null when the column is not set.
                    string CAEquipNo = userInftResult.Tables[0].Rows[0]["CAEquipNo"].ToString() == null ? "" : userInftResult.Tables[0].Rows[0]["CAEquipNo"].ToString();
                    string CAInfo = userInftResult.Tables[0].Rows[0]["CA"].ToString() == null ? "" : userInftResult.Tables[0].Rows[0]["CA"].ToString();
                    string iscancelca = userInftResult.Tables[0].Rows[0]["ISCANCELCA"].ToString() == null ? "" : userInftResult.Tables[0].Rows[0]["ISCANCELCA"].ToString();
                    string appLoginCheckResultSql = "select * from AD_AppLoginCheck where UserCode_XID=@userId and EmNo=@emNo and EmType=@emType";
                    if (DBType == PanDataBaseType.ORACLE)
                    {
                        appLoginCheckResultSql = appLoginCheckResultSql.Replace("@", ":");
                    }
                    IPanExternalDbParameters checkParameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                    checkParameters.AddWithValue("userId", userID);
                    checkParameters.AddWithValue("emNo", emNo);
                    checkParameters.AddWithValue("emType", emType);
                    DataSet appLoginCheckResult = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, appLoginCheckResultSql, checkParameters);
                    // A row for this user, device number and device type means the device has been
                    // seen before.
                    if (appLoginCheckResult != null && appLoginCheckResult.Tables.Count > 0 && appLoginCheckResult.Tables[0].Rows.Count > 0)//若此前登录过
                    {
                        // Status N means the device still waits for approval: ApplyDate is
                        // refreshed with a dialect-specific timestamp literal and the result is 3,
                        // or 2 if no row was updated. Any other status, including NULL or empty,
                        // counts as approved and gives 1.
                        if (appLoginCheckResult.Tables[0].Rows[0]["Status"].ToString() == "N")//关联手机当前登录信息状态
                        {
                            string updateSql = "update AD_AppLoginCheck set Applydate =" + GetDateTimeFormatSQLByDBType(DateTime.Now) + " where usercode_xid=@userId and EmNo=@emNo and EmType=@emType";
                            if (DBType == PanDataBaseType.ORACLE)
                            {
                                updateSql = updateSql.Replace("@", ":");
                            }
                            IPanExternalDbParameters updateParameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                            updateParameters.AddWithValue("userId", userID);
                            updateParameters.AddWithValue("emNo", emNo);
                            updateParameters.AddWithValue("emType", emType);
                            int update = this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql, updateParameters);
                            if (update <= 0)
                            {
                                loginResult.Add("code", "2");
                            }
                            else
                            {
                                loginResult.Add("code", "3");
                            }
                        }
                        else
                        {
                            loginResult.Add("code", "1");
                            // Push details are added only when the IsPush app setting is exactly
                            // Y. PushType falls back to a fixed default name, and the push alias
                            // is the system name joined to the user ID with an underscore.
                            string isPush = ConfigurationManager.AppSettings["IsPush"] == null ? "N" : ConfigurationManager.AppSettings["IsPush"].ToString();
                            if (isPush == "Y")
                            {
                                string ispushmsg = appLoginCheckResult.Tables[0].Rows[0]["IsPushMsg"] == null ? "" : appLoginCheckResult.Tables[0].Rows[0]["IsPushMsg"].ToString();
                                string pushtype = ConfigurationManager.AppSettings["PushType"] == null ? "XGPush" : ConfigurationManager.AppSettings["PushType"].ToString();
                                string pusysname = PanEnvironment.SystemName + "_" + userID;
                                loginResult.Add("pusysname", pusysname);
                                loginResult.Add("ispushmsg", ispushmsg);
                                loginResult.Add("pushtype", pushtype);
                            }
                        }
                        // Runs for every previously seen device, whatever code was set above.
                        // Unless the user's ISCANCELCA is Y, it is normalised to N, and the CA
                        // text has S=SD rewritten to ST=SD and all spaces removed. A user with
                        // ISCANCELCA Y receives the CA text unchanged.
                        if (iscancelca != "Y")
                        {
                            iscancelca = "N";
                            if (CAInfo.Length > 0)
                            {
                                CAInfo = CAInfo.Replace("S=SD", "ST=SD");
                                CAInfo = CAInfo.Replace(" ", "");
                            }
                        }
                        loginResult.Add("cainfo", CAInfo);
                        loginResult.Add("CAType", PanEnvironment.PanCAType);
                        loginResult.Add("caEquipNo", CAEquipNo);
                        loginResult.Add("iscancelca", iscancelca);
                    }
                    else//首次登录
                    {
                        // On first use of this device a new AD_AppLoginCheck row is created, with
                        // a Status that follows the IsAppLoginAutoAudit setting. Values other than
                        // Y or N, in any case, fall back to N.
                        NameValueCollection newAppLoginCheckHt = new NameValueCollection();
                        newAppLoginCheckHt.Add("UserCode_xID", userID);
                        newAppLoginCheckHt.Add("EmNo", emNo);
                        newAppLoginCheckHt.Add("EmType", emType);
                        string IsApplyAutoAudit = ConfigurationManager.AppSettings["IsAppLoginAutoAudit"] == null ? "N" : ConfigurationManager.AppSettings["IsAppLoginAutoAudit"].ToString();
                        //首次登录时不论手机是否使用过  均跟据webconfig中appSetting节点的isApplyAutoAudit控制登录审核状态
                        if (IsApplyAutoAudit.ToUpper() != "Y" && IsApplyAutoAudit.ToUpper() != "N")
                        {
                            IsApplyAutoAudit = "N";
                        }
                        newAppLoginCheckHt.Add("Status", IsApplyAutoAudit.ToUpper());
                        newAppLoginCheckHt.Add("ApplyDate", ApplyDate);
                        // Auto-approval also stamps ConfirmDate with the same time and turns push
                        // messages on.
                        if (IsApplyAutoAudit.ToUpper() == "Y")
                        {
                            newAppLoginCheckHt.Add("ConfirmDate", ApplyDate);
                            newAppLoginCheckHt.Add("IsPushMsg", "Y");
                        }
                        VelnoNor.Core.AbstractDomainObject result = this.RunServerFunctionObject.DBFunction.CreateSingle("AD_AppLoginCheck", newAppLoginCheckHt, null);
                        // Auto-approved devices get code 1 with the same push and CA details as a
                        // returning device; otherwise the new device waits with code 3.
                        if (IsApplyAutoAudit == "Y")
                        {
                            loginResult.Add("code", "1");
                            string isPush = ConfigurationManager.AppSettings["IsPush"] == null ? "N" : ConfigurationManager.AppSettings["IsPush"].ToString();
                            if (isPush == "Y")
                            {
                                string ispushmsg = "Y";
                                string pushtype = ConfigurationManager.AppSettings["PushType"] == null ? "XGPush" : ConfigurationManager.AppSettings["PushType"].ToString();
                                string pusysname = PanEnvironment.SystemName + "_" + userID;
                                loginResult.Add("pusysname", pusysname);
                                loginResult.Add("ispushmsg", ispushmsg);
                                loginResult.Add("pushtype", pushtype);
                            }
                            if (iscancelca != "Y")
                            {
                                iscancelca = "N";
                                if (CAInfo.Length > 0)
                                {
                                    CAInfo = CAInfo.Replace("S=SD", "ST=SD");
                                    CAInfo = CAInfo.Replace(" ", "");
                                }
                            }
                            loginResult.Add("cainfo", CAInfo);
                            loginResult.Add("CAType", PanEnvironment.PanCAType);
                            loginResult.Add("caEquipNo", CAEquipNo);
                            loginResult.Add("iscancelca", iscancelca);
                        }
                        else
                        {
                            loginResult.Add("code", "3");
                        }
                    }
                }
                else
                {
                    // For an unknown user code, the lookup is logged together with the code and
                    // the result is 2.
                    AlveLix.LogHelper.TextLogger.WriteLog("mobile", "sql:select ID from D_user where code ='" + userCode + "'");
                    loginResult.Add("code", "2");
                }
                return loginResult;
            }
            catch (Exception ex)
            {
                AlveLix.LogHelper.TextLogger.WriteLog("mobile", ex.Message);
                // Any exception forces code 2 while keeping the entries added before the failure.
                if (loginResult.ContainsKey("code")) loginResult["code"] = "2"; else loginResult.Add("code", "2");
                return loginResult;
            }
        }
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="usercode">登录账号</param>
        /// <param name="password">登录密码</param>
        /// <param name="token">返回JSON格式的token信息</param>
        /// <returns></returns>
        public bool Login2(string usercode, string password, out string token)
        {
            AlveLix.PanSession panSession = null;
            // Authenticates through the authority service and encodes the returned session as a
            // JWT token. The token is produced whether or not the login succeeded, so callers
            // check the return value.
            bool rt = ServiceObjectFactory.GetAuthorityService().Login(usercode, password, out panSession);
            token = AlveLix.Encryption.JWTMethod.Encode(panSession);
            return rt;
        }
        /// <summary>
        /// 获取当前登录用户Id
        /// </summary>
        /// <returns></returns>
        private bool getCurrentUserInfo(ref string userId, ref string userName)
        {
            try
            {
                // Copies the user ID and name from the gateway's session; a failure is rethrown
                // with its message only, and otherwise the method returns true.
                userId = this.RunServerFunctionObject.UserSession.UserID;
                userName = this.RunServerFunctionObject.UserSession.UserName;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return true;
        }
        //修改密码
        public string ModifyPassword(string oldPwd, string newPwd)
        {
            // Both passwords go through getSafeParam before ChangePassword, so the service
            // receives the sanitized text. Replies are the strings true and false, or on exception
            // the literal fasle followed by a vertical bar and the message.
            oldPwd = SqlHelper.getSafeParam(oldPwd);
            newPwd = SqlHelper.getSafeParam(newPwd);
            XmlDocument rltDoc = new XmlDocument();
            rltDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Result></Result>");
            try
            {
                bool rst = ServiceObjectFactory.GetAuthorityService().ChangePassword(this.RunServerFunctionObject.UserSession, oldPwd, newPwd);
                if (rst)
                    return "true";//以便客户端确认是否更改成功  

                return "false";
            }
            catch (Exception ex)
            {
                return "fasle" + "|" + ex.Message;
            }
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="whichMethod"></param>
        /// <param name="message"></param>
        private void Writlog(string whichMethod, string message)
        {
            try
            {
                // Builds a line of the form " [method] userID:<id>;userID:<name>;  message" (both
                // labels read userID) and writes it to the mobile text log. Any failure, including
                // an unreadable session, is swallowed, so logging cannot break the caller.
                string methodstr = "";
                if (!ISNullString(whichMethod))
                {
                    methodstr = " [" + whichMethod + "] ";
                }
                string userid = "";
                string username = "";
                getCurrentUserInfo(ref userid, ref username);
                if (!ISNullString(userid))
                {
                    userid = "userID:" + userid + ";";
                }
                if (!ISNullString(username))
                {
                    username = "userID:" + username + ";";
                }

                AlveLix.LogHelper.TextLogger.WriteLog("mobile", methodstr + userid + username + "  " + message);
            }
            catch
            {
                //当记录日志时出错，则放弃记录
            }
        }
        /// <summary>
        /// 判断是否为空字符串或为 null
        /// </summary>
        /// <param name="str"></param>
        /// <returns>若为空则返回true，否则返回false</returns>
        private bool ISNullString(string str)
        {
            try
            {
                // True for null or the empty string; whitespace counts as content.
                if ("" != str && null != str)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Writlog("ISNullString", ex.Message);
            }
            return true;
        }
        /// <summary>
        /// base64解密
        /// </summary>
        /// <param name="str">原字符串</param>
        /// <returns>返回解密后的字符串</returns>
        private string Base64Decode(string str)
        {
            string str2;
            try
            {
                // Decodes base64 and reads the bytes with Encoding.Default, which is the system
                // ANSI code page on .NET Framework and UTF-8 on .NET Core, so the text must have
                // been encoded the same way. Errors are rethrown with a prefix.
                byte[] bytes = Convert.FromBase64String(str);
                str2 = System.Text.Encoding.Default.GetString(bytes);
            }
            catch (Exception ex)
            {
                throw new Exception("base64解密出错：" + ex.Message);
            }
            return str2;
        }
        /// <summary>
        /// base64加密
        /// </summary>
        /// <param name="str">源字符串</param>
        /// <returns>返回加密后的字符串</returns>
        private string EncodeBase64(string str)
        {
            string str2;
            try
            {
                // Mirror of Base64Decode using the same Encoding.Default, so the two round-trip on
                // one machine.
                byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
                str2 = Convert.ToBase64String(bytes);
            }
            catch (Exception ex)
            {
                throw new Exception("base64加密出错：" + ex.Message);
            }
            return str2;
        }

        #region 软件升级
        /// <summary>
        /// 获取最新版本信息
        /// </summary>
        /// <returns>HybridDictionary - path：下载路径和文件名；version：当前版本号</returns>
        public HybridDictionary GetAppLastVersion()
        {
            HybridDictionary ht = new HybridDictionary();
            XmlDocument xmldoc = new XmlDocument();
            // Reads MobileApp/Config/AppVersion.xml under the application path and returns the
            // first APP element's Path and Version texts. The dictionary is empty when there is no
            // APP element.
            string sPath = HttpContext.Current.Request.ApplicationPath.ToString();
            xmldoc.Load(HttpContext.Current.Server.MapPath(sPath + "/MobileApp/Config/AppVersion.xml"));
            XmlNode xml = xmldoc.SelectSingleNode("//APP");
            if (xml != null)
            {
                string path = xml.SelectSingleNode("Path").InnerText;
                // The XPath "Version " carries a trailing space, which XPath treats as
                // insignificant whitespace, so it still selects the Version child. If that child
                // is absent, reading InnerText throws.
                string version = xml.SelectSingleNode("Version ").InnerText;
                ht.Add("path", path);
                ht.Add("version", version);
            }
            return ht;
        }
        #endregion
        #region 附件相关 UploadAttacher
        public byte[] downloadFile(string AttacherId)
        {
            HttpResponse response = HttpContext.Current.Response;
            // Returns the bytes of an attachment or article, or null. An ID starting with $_ names
            // an article from GetNewNKZDList. Any other ID is an Attacher ID, looked up first in
            // AttacherByte when byte storage is configured and then on disk.
            AttacherId = SqlHelper.getSafeParam(AttacherId);
            //判断附件是否在"制度法规"卡片，为了在app中能够找到制度法规的附件
            if (AttacherId.StartsWith("$_")) //制度法规
            {
                // Article branch: the part after $_ is formatted into the SQL as a number, and
                // only published articles are returned. The article is wrapped in a minimal HTML
                // page encoded as UTF-8; both dialect branches build the same query text.
                string id = AttacherId.Substring(2);
                if (id.Length > 0)
                {
                    string strSQL = string.Format(@"SELECT 
			            A.Id,A.Title,A.ContentText
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and ID={0}", id);
                    if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                    {
                        strSQL = string.Format(@"SELECT 
			            A.Id,A.Title,A.ContentText
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and  ID={0}", id);
                    }
                    DataTable dt1 = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL).Tables[0];
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        string strTitle = dt1.Rows[0]["Title"].ToString();
                        string strContent = dt1.Rows[0]["ContentText"].ToString();
                        StringBuilder sbNote = new StringBuilder();
                        sbNote.Append("<html><head><title>").Append(strTitle).Append("</title><head><body>").Append(strContent).Append("</body>");
                        byte[] bytes1 = System.Text.Encoding.UTF8.GetBytes(sbNote.ToString());
                        return bytes1;
                    }
                }
                return null;
            }
            else
            {
                // AttacherByte selects database storage of file content. AttacherByteInExtraDB
                // routes that storage to a separate database through OracleHelper or MSSQLHelper
                // instead of the gateway.
                bool IsAttacherByte = VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByte;
                bool IsAttacherByteInExtraDB = VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByteInExtraDB;
                byte[] TheBytes = null;
                if (IsAttacherByte)
                {
                    object result = null;
                    string sql_attacherbyte = "select DocData from AttacherByte where id =" + AttacherId;
                    if (IsAttacherByteInExtraDB)
                    {
                        if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                            result = OracleHelper.GetScalar(sql_attacherbyte);
                        else
                            result = MSSQLHelper.ExecuteScalar(sql_attacherbyte);
                    }
                    else
                        result = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql_attacherbyte);
                    if (result != null)
                    {
                        TheBytes = (byte[])result;
                        if (TheBytes != null)
                            return TheBytes;
                    }
                }
                // Reached only when no stored bytes were found; an unknown ID throws 附件不存在！ here.
                PanSchema.DomainObject.ATTACHER oneAttacher = (PanSchema.DomainObject.ATTACHER)this.RunServerFunctionObject.DBFunction.Select("Attacher", Convert.ToDecimal(AttacherId));
                if (oneAttacher == null) throw new Exception("附件不存在！");
                if (TheBytes == null)
                {
                    // Disk layout shared with upload and delete:
                    // UploadPath/CardName/yyyyMM/DocName_yyyyMMddHHmmss. The 14-digit stamp comes
                    // from DateMark parsed as yyyy-MM-dd HH:mm:ss, and its first six digits name
                    // the folder.
                    string dateMark = DateTime.ParseExact(oneAttacher.DateMark, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
                    string yearMonth = dateMark.Substring(0, 6);
                    string cardFolderPath = Path.Combine(UploadAttacherModel.UploadPath, oneAttacher.CardName, yearMonth);
                    string filePath = Path.Combine(cardFolderPath, oneAttacher.DocName + "_" + dateMark);
                    if (File.Exists(filePath))
                    {
                        // The file was checked to exist, so OpenOrCreate opens it, and the whole
                        // file is read into memory.
                        FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate);
                        TheBytes = new byte[fs.Length];
                        BinaryReader br = new BinaryReader(fs);
                        TheBytes = br.ReadBytes((int)fs.Length);
                        br.Close();
                        br = null;
                        fs.Close();
                        if (TheBytes != null)
                            return TheBytes;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// 单个附件上传
        /// </summary>
        /// <param name="cardName">卡片名</param>
        /// <param name="docID">卡片ID</param>
        /// <param name="nodeID">节点ID</param>
        /// <param name="msg">错误信息</param>
        /// <param name="attacherID">附件ID</param>
        /// <returns></returns>
        public bool UploadAttacher(string cardName, decimal docID, decimal nodeID, out string msg, out decimal attacherID)
        {
            // Receives the posted FileData file for a card record, saves it on disk under a
            // timestamped name, records an ATTACHER row through SaveAttacherInfo and returns its
            // ID. On any failure msg carries the error, attacherID stays -1 and false is returned.
            msg = "";
            attacherID = -1;
            try
            {
                #region 接收文件
                HttpPostedFile file = HttpContext.Current.Request.Files["FileData"];
                // One timestamp string drives both the stored file name and the DateMark saved on
                // the record, so downloadFile and DeleteAttacher can rebuild the same path later.
                string dateString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string fileExtName = Path.GetExtension(file.FileName);
                // GetFileName strips any client-side directory from the posted name.
                string fileName = Path.GetFileName(file.FileName);
                string dateMark = DateTime.ParseExact(dateString, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
                string attacherFileExactName = fileName + "_" + dateMark;//文件完整名
                string yearMonth = dateMark.Substring(0, 6);
                string uploadPath = Path.Combine(UploadAttacherModel.UploadPath, cardName, yearMonth);/*存储文件目录*/
                // Rejects a cardName whose combined path resolves outside UploadPath, such as one
                // containing .. segments. It compares full paths ignoring case, with a trailing
                // separator on the root.
                if (!Path.GetFullPath(uploadPath).StartsWith(Path.GetFullPath(UploadAttacherModel.UploadPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new Exception("卡片名无效");
                string uploadFilePath = Path.Combine(uploadPath, attacherFileExactName);
                // addPath comes from AccessoryFunction.GetFilePath, and only its directory is
                // created here. The file itself is written to uploadFilePath, the path
                // SaveAttacherInfo recomputes when it copies bytes into AttacherByte.
                string addPath = this.RunServerFunctionObject.AccessoryFunction.GetFilePath(cardName, dateString, fileName);/*文件相对路径*/

                AlveLix.IoFileAndDirectory.CreateDirectory(Path.GetDirectoryName(addPath), true);
                file.SaveAs(uploadFilePath);
                file.InputStream.Dispose();
                PanSchema.DomainObject.ATTACHER attacher = SaveAttacherInfo(cardName, dateString, fileName, fileExtName, docID, addPath, false, "", "", nodeID);/*插入附件信息*/
                attacherID = attacher.ID;
                return true;
                #endregion
            }
            catch (Exception ex)
            {
                msg = "上传文件时发生错误：" + ex.Message;
                return false;
            }
        }

        public bool UploadAttacherBase64(string cardName, decimal docID, decimal nodeID, string fileName, string fileData, out string msg, out decimal attacherID)
        {
            // Same outcome as UploadAttacher for a base64 payload in data-URL form. The text after
            // the first comma is the content with CR LF pairs removed, and anything after a second
            // comma is ignored; for 'data:image/png;base64,AAAA' the decoded text is AAAA. On
            // failure msg is set and attacherID stays -1.
            msg = "";
            attacherID = -1;
            HybridDictionary hs = new HybridDictionary();
            try
            {
                #region 接收文件

                string dateString = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Only an empty string is caught here; a non-empty value without a comma is
                // rejected by the split check that follows.
                if (fileData.Length == 0 && !fileData.Contains(','))
                {
                    msg = "上传文件BASE64格式不正确。";
                    return false;
                }
                string header = "";
                string filebyte = "";
                string[] strs = fileData.Split(',');
                if (strs.Length >= 2)
                {
                    header = strs[0];
                    filebyte = strs[1].Replace("\r\n", "");
                }
                else
                {
                    msg = "上传文件BASE64格式不正确。";
                    return false;
                }

                fileName = Path.GetFileName(fileName);
                // The extension is stored upper-cased on this path, while UploadAttacher keeps the
                // posted case.
                string fileExtName = Path.GetExtension(fileName).ToUpper();
                string addPath = this.RunServerFunctionObject.AccessoryFunction.GetFilePath(cardName, dateString, fileName);/*文件相对路径*/

                AlveLix.IoFileAndDirectory.CreateDirectory(Path.GetDirectoryName(addPath), true);

                byte[] buffer = Convert.FromBase64String(filebyte);
                PanSchema.DomainObject.ATTACHER attacher;
                // The decoded bytes are written to addPath from GetFilePath. SaveAttacherInfo
                // copies them into AttacherByte only if a file also exists at its own computed
                // UploadPath location.
                using (FileStream fs = File.Create(addPath))
                {
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Flush();
                    fs.Close();
                }
                attacher = SaveAttacherInfo(cardName, dateString, fileName, fileExtName, docID, addPath, false, "", "", nodeID);/*插入附件信息*/
                attacherID = attacher.ID;
                return true;
                #endregion
            }
            catch (Exception ex)
            {
                msg = "上传文件时出现错误：" + ex.Message;
                return false;
            }
        }

        private PanSchema.DomainObject.ATTACHER SaveAttacherInfo(string cardName, string dateMark, string fileName, string extName, decimal recordId, string filePath, bool isSystemUpload, string filterType, string filterValue, decimal nodeId = 0)
        {
            // Creates the ATTACHER record with fixed flags (deletable, visible, downloadable,
            // previewable, not discarded), the session user as uploader, and nodeId only when
            // positive. After the insert it rebuilds the disk path from cardName, dateMark and
            // fileName, copies the file into AttacherByte when the file is there, and refreshes
            // the record's attachment count.
            PanSchema.DomainObject.ATTACHER attacher = new PanSchema.DomainObject.ATTACHER();
            attacher.CardName = cardName;
            attacher.DateMark = dateMark;
            attacher.DeleteAble = "Y";
            attacher.Discard = "N";
            attacher.DocName = fileName;
            attacher.DocType = extName;
            attacher.DownloadAble = "Y";
            attacher.EveryoneVisible = "Y";
            attacher.PreviewAble = "Y";
            attacher.RecordId = recordId;
            if (nodeId > 0)
            {
                attacher.Node_xID = nodeId;
            }
            attacher.SystemUpload = "N";
            attacher.SystemUpload = isSystemUpload ? "Y" : "N";
            attacher.FilterType = filterType;
            attacher.FilterValue = filterValue;
            // UserSession.UserID must parse as a decimal, or decimal.Parse throws and the upload
            // reports an error after the file has already been saved.
            attacher.UploadUserCode_xID = decimal.Parse(this.RunServerFunctionObject.UserSession.UserID);
            attacher = (PanSchema.DomainObject.ATTACHER)this.RunServerFunctionObject.DBFunction.Insert(attacher);
            decimal id = attacher.ID;
            // dateMark must be in yyyy-MM-dd HH:mm:ss form. The parse uses the current culture,
            // and the result must equal the stamp used when the file was saved.
            string data = DateTime.ParseExact(dateMark, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
            string yearMonth = data.Substring(0, 6);
            string uploadPath = Path.Combine(UploadAttacherModel.UploadPath, cardName, yearMonth);//存储文件目录
            string filePath2 = Path.Combine(uploadPath, fileName + "_" + data);
            if (File.Exists(filePath2))
            {
                SaveAttacherFileToDB(filePath2, extName, id, fileName);
            }
            UpdateAttacherCount(cardName, recordId);
            return attacher;
        }

        private bool SaveAttacherFileToDB(string filePath, string extName, decimal id, string fileName)
        {
            // Copies a saved file into AttacherByte when database storage is configured, and
            // returns false when it is not. Images by extension (.JPG, .PNG, .JPEG, .GIF, .BMP,
            // any case) go through ImageHelper.CompressImage first; other files are stored as
            // read.
            bool IsAttacherByte = VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByte;
            if (IsAttacherByte)
            {
                using (Stream putStream = System.IO.File.Open(filePath, FileMode.Open))
                {
                    byte[] byteArray = null;
                    if (extName.ToUpper() == ".JPG" || extName.ToUpper() == ".PNG" || extName.ToUpper() == ".JPEG" || extName.ToUpper() == ".GIF" || extName.ToUpper() == ".BMP")
                    {
                        using (Stream outStream = ImageHelper.CompressImage(putStream))
                        {
                            outStream.Seek(0, SeekOrigin.Begin);
                            byteArray = new byte[outStream.Length];
                            outStream.Read(byteArray, 0, byteArray.Length);
                            outStream.Close();
                        }
                    }
                    else
                    {
                        byteArray = new byte[putStream.Length];
                        putStream.Read(byteArray, 0, byteArray.Length);
                        putStream.Close();
                    }
                    // An existing AttacherByte row for the ID is left as it is; only a missing row
                    // is inserted. File type and name are escaped into the literal, and the
                    // content is bound as the DocData parameter.
                    string sql_cs = "select count(*) from AttacherByte where id=" + id.ToString();
                    string sql_insert = "insert into AttacherByte(id,DocType,DocName,DocData)values(" + id.ToString() + ",'" + EscapeSqlText(extName) + "','" + EscapeSqlText(fileName) + "',@DocData)";
                    string sql_update = "update AttacherByte set DocData =@DocData where id=" + id.ToString();
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                    {
                        sql_insert = sql_insert.Replace("@", ":");
                        sql_update = sql_update.Replace("@", ":");
                    }
                    bool IsAttacherByteInExtraDB = VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByteInExtraDB;
                    if (IsAttacherByteInExtraDB)
                    {
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        paras.Add("DocData", byteArray);
                        if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                        {
                            object result = OracleHelper.GetScalar(sql_cs);
                            // The casts expect the boxed count as a decimal from OracleHelper and
                            // an int from MSSQLHelper; an unboxing cast to any other type throws.
                            if ((decimal)result == 0)
                                return OracleHelper.InsertDataWithBlobField(sql_insert, paras);
                            return true;
                        }
                        else
                        {
                            object result = MSSQLHelper.ExecuteScalar(sql_cs);
                            if ((int)result == 0)
                                return MSSQLHelper.InsertDataWithBlobField(sql_insert, paras);
                            return true;
                        }
                    }
                    else
                    {
                        IPanExternalDbParameters dbParameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                        dbParameters.AddWithValue("DocData", byteArray);
                        object result = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql_cs);
                        // On the main database the count goes through Convert.ToInt32, which
                        // accepts int or decimal alike. The method returns true whether or not a
                        // row was inserted.
                        if (Convert.ToInt32(result) == 0)
                            this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql_insert, dbParameters);
                        return true;
                    }
                }
            }
            else
                return false;
        }

        private void UpdateAttacherCount(string cardName, decimal recordId)
        {
            // Runs only for one system name. It recounts the record's non-discarded attachments
            // into the card table's ATTACHER column, using cardName both as the table and as the
            // CARDNAME value; any failure is ignored.
            string systemName = PanEnvironment.SystemName;
            if (systemName == "velnenex")
            {
                try
                {
                    string updateSql = string.Format(@"update {0} set ATTACHER=(
                                                                select count(1) as totalCount from ATTACHER 
                                                                where CARDNAME='{0}' and RECORDID={1} and DISCARD='N')
                                                                where ID={1}", cardName, recordId);
                    this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
                }
                catch (System.Exception)
                {

                }
            }
        }

        public bool DeleteAttacher(decimal attacherID, bool reallyDelete, out string msg)
        {
            // Discards or removes an attachment. With reallyDelete false the record is only marked
            // Discard Y. With true, the stored file, its PDF sibling, any AttacherByte row and the
            // ATTACHER row are all removed. Either way the record's count is refreshed and msg
            // becomes success.
            try
            {
                PanSchema.DomainObject.ATTACHER attacher = (PanSchema.DomainObject.ATTACHER)this.RunServerFunctionObject.DBFunction.Select("Attacher", attacherID);
                if (attacher == null)
                {
                    msg = "附件信息不存在或已删除。"; return false;
                }
                // Users other than admin (compared after lower-casing the code) may delete only
                // attachments whose recorded uploader is their own user ID.
                if (this.RunServerFunctionObject.CurrentUserCode.ToLower() != "admin")
                {
                    if (this.RunServerFunctionObject.CurrentUserID != attacher.UploadUserCode_xID)
                    {
                        msg = "暂不允许删除他人上传的附件，如有疑问，请咨询系统管理员。"; return false;
                    }
                }
                if (!reallyDelete)
                {
                    attacher.Discard = "Y";
                    this.RunServerFunctionObject.DBFunction.Update(attacher);
                }
                else
                {
                    string dateString = attacher.DateMark;
                    string cardName = attacher.CardName;
                    string fileName = attacher.DocName;
                    string data = DateTime.ParseExact(dateString, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
                    string yearMonth = data.Substring(0, 6);
                    string uploadPath = Path.Combine(UploadAttacherModel.UploadPath, cardName, yearMonth);
                    string filePath = Path.Combine(uploadPath, fileName + "_" + data);
                    // The PDF sibling drops the original extension: report.docx with stamp S is
                    // stored as report.docx_S, and its PDF as report.pdf_S.
                    string pdfFilePath = Path.Combine(uploadPath, Path.GetFileNameWithoutExtension(fileName) + ".pdf_" + data);
                    // Files are deleted only if present, so an absent file does not block removal
                    // of the records.
                    if (File.Exists(filePath)) File.Delete(filePath);
                    if (File.Exists(pdfFilePath)) File.Delete(pdfFilePath);
                    //删除附件时需要一起删除数据库中存储的文件
                    if (VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByte)
                    {
                        string sql_d = "delete from AttacherByte where id=" + attacherID.ToString();
                        if (VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByteInExtraDB)
                        {
                            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                            {
                                OracleHelper.ExecuteNonQuery(sql_d);
                            }
                            else
                            {
                                MSSQLHelper.ExecuteNonQuery(sql_d);
                            }
                        }
                        else
                            this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql_d);
                    }
                    this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from ATTACHER where id=" + attacherID.ToString());
                }
                msg = "success";
                // Uses the record loaded before deletion; RecordId.Value throws if that record had
                // no RecordId.
                UpdateAttacherCount(attacher.CardName, attacher.RecordId.Value);
                return true;
            }
            catch (Exception ex)
            {
                msg = "删除附件时出现错误：" + ex.Message;
                return false;
            }
        }
        #endregion

        #region 扫码（新增）
        public string GetDocListByBarCode(string billCode, string listType)
        {
            // Looks up a document by its bill code in ZS_EXT_DocData and renders it as a
            // one-document to-do, done or my-document list. The first matching row wins, and an
            // unknown code throws with the code in the message.
            billCode = SqlHelper.getSafeParam(billCode);
            string listResult = "";
            string DocIDSQL = "select  checkdocId from ZS_EXT_DocData where billcode='"+billCode+"'" ;
            DataTable DocIDdt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, DocIDSQL).Tables[0];///判断编号是否存在
            if (DocIDdt.Rows.Count>0)
            {
                string CheckDocID = DocIDdt.Rows[0]["CheckDocID"].ToString();//查询出CheckDocID
                switch (listType.ToLower())//查询单据信息
                {
                    case "todolist":
                        listResult = GetToDoListByBarCode(CheckDocID);
                        break;
                    case "donelist":
                        listResult = GetDoneListByBarCode(CheckDocID);
                        break;
                    case "mydoclist":
                    default:
                        listResult = GetMyDocListByBarCode(CheckDocID);
                        break;
                }                
                 return listResult;
            }
            else
            {
                throw new Exception("未查询到编号为 '"+ billCode + "' 的单据信息！");
            }
        }
        public string GetMyDocListByBarCode(string checkDocID)
        {
            try
            {
                string executeSQL = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // Selects the document only if the session user created it; otherwise the
                    // table is empty and the reply holds just <pageTotalNum>0</pageTotalNum>.
                    executeSQL = @" SELECT  distinct
                                         AD_CheckDoc.nextnode_xid as NodeID
                                        ,AD_CheckDoc.workflow_xid as WorkFlowID
                                        ,AD_CheckDoc.id as CheckDocId
                                        ,AD_CheckDoc.DocType AS DocType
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
                                    WHERE AD_CheckDoc.CreateByUserName_xid = " + this.RunServerFunctionObject.CurrentUserID.ToString() + " and AD_CheckDoc.ID=" + checkDocID;
                }
                else
                {
                    executeSQL = @"SELECT  distinct 
						                 AD_CheckDoc.nextnode_xid as NodeID
						                ,AD_CheckDoc.workflow_xid as WorkFlowID
						                ,AD_CheckDoc.id as CheckDocId		
						                ,AD_CheckDoc.DocType AS DocType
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
					                WHERE AD_CheckDoc.CreateByUserName_xid = " + this.RunServerFunctionObject.CurrentUserID.ToString() + " and AD_CheckDoc.ID=" + checkDocID;
                }               

                DataTable mytable = GetDataTable(executeSQL);

                StringBuilder xmlIdSum = new StringBuilder();
                xmlIdSum.Append("<Table><pageTotalNum>");
                // pageTotalNum holds the number of rows found rather than a page count.
                xmlIdSum.Append(mytable.Rows.Count);
                xmlIdSum.Append("</pageTotalNum>");
                int parentIndex = 1;
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                foreach (DataRow row in mytable.Rows)
                {
                    MyDocListAddRowToTable(row, ref typeList, parentIndex,ref xmlIdSum);
                    parentIndex++;
                }

                xmlIdSum.Append("</Table>");

                // The reply is assembled by hand: a NewDataSet element with an empty
                // MobileMyDocList attribute and the list markup as element content.
                return "<NewDataSet MobileMyDocList=\"\">"+ xmlIdSum?.ToString()+ "</NewDataSet>";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public string GetDoneListByBarCode(string checkDocID)
        {
            try
            {
                decimal UserID = this.RunServerFunctionObject.CurrentUserID;
                string executeSQL = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    // Returns every approval the user recorded on this document at a configured
                    // node, newest check-info ID first. A document the user approved twice is
                    // rendered twice, each time with that approval's node.
                    executeSQL = @"SELECT
                                    Ad_CheckInfo.ID AS CheckInfoId
                                    ,Ad_CheckInfo.node_xid AS NodeID
                                    ,AD_CheckDoc.workflow_xid AS WorkFlowID
                                    ,Ad_CheckInfo.ApprovedTime AS CheckTime
                                    ,AD_CheckDoc.ID AS CheckDocId
                                    ,AD_CheckDoc.DocType AS DocType
                                    ,(case  when  nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
                                    ,AD_CheckDoc.DocumentID AS DocumentID
                                    ,d_user.NAME AS CreateByUserName
                                    ,ad_node.DocStatus AS DocStatus
                                    ,AD_CheckDoc.DocCreateTime as DocCreateTime
                                    ,AD_CheckDoc.DocTableName as DocTableName
                                  FROM Ad_CheckInfo Ad_CheckInfo
                                  LEFT OUTER JOIN AD_CheckDoc AD_CheckDoc ON ad_checkdoc.ID = Ad_CheckInfo.SheetPointer_xid
                                  LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
                                  LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid
                                  LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid AND Ad_CheckInfo.node_xid = g.nodecode_xid
                                  WHERE Ad_CheckInfo.ApprovedUser_Xid = " + UserID.ToString() + " and AD_CheckDoc.ID="+checkDocID+" order by CheckInfoId desc";
                }
                else
                {
                    executeSQL = @"SELECT 
					                    Ad_CheckInfo.ID AS CheckInfoId
					                    ,Ad_CheckInfo.node_xid AS NodeID
					                    ,AD_CheckDoc.workflow_xid AS WorkFlowID
					                    ,Ad_CheckInfo.ApprovedTime AS CheckTime
					                    ,AD_CheckDoc.ID AS CheckDocId
					                    ,AD_CheckDoc.DocType AS DocType
                                        ,(case  when  menutree.ShowName is null or len(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
					                    ,AD_CheckDoc.DocumentID AS DocumentID
					                    ,d_user.NAME AS CreateByUserName
					                    ,ad_node.DocStatus AS DocStatus 
					                    ,AD_CheckDoc.DocCreateTime as DocCreateTime
					                    ,AD_CheckDoc.DocTableName as DocTableName
				                    FROM Ad_CheckInfo Ad_CheckInfo 
				                    LEFT OUTER JOIN AD_CheckDoc AD_CheckDoc ON ad_checkdoc.ID = Ad_CheckInfo.SheetPointer_xid
                                    LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
				                    LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid 
				                    LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid AND Ad_CheckInfo.node_xid = g.nodecode_xid 
				                    WHERE Ad_CheckInfo.ApprovedUser_Xid = " + UserID.ToString() + " and AD_CheckDoc.ID=" + checkDocID + " order by CheckInfoId desc";
                }
                DataTable mytable = GetDataTable(executeSQL);

                StringBuilder xmlIdSum = new StringBuilder();
                xmlIdSum.Append("<Table><pageTotalNum>");
                xmlIdSum.Append(mytable.Rows.Count);
                xmlIdSum.Append("</pageTotalNum>");
                int parentIndex = 1;
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                foreach (DataRow row in mytable.Rows)
                {
                    DoneListAddRowToTable(row, ref typeList, parentIndex,ref xmlIdSum);
                    parentIndex++;
                }

                xmlIdSum.Append("</Table>");

                return "<NewDataSet MobileDoneList=\"\">" + xmlIdSum?.ToString() + "</NewDataSet>";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        public string GetToDoListByBarCode(string checkDocID)
        {
            try
            {
                string UserID = this.RunServerFunctionObject.CurrentUserID.ToString();
                string executeSQL = "";
                if (DBType == PanDataBaseType.ORACLE)
                {
                    executeSQL = @"SELECT
					                    DISTINCT checkDoc.ID AS Id
					                    ,checkDoc.DocumentID AS DocumentId
					                    ,checkDoc.LastCheckTime AS LastCheckTime
					                    ,checkDoc.Nextnode_xid AS NodeID
					                    ,checkDoc.workflow_xid AS WorkFlowID
					                    ,SubmitUser.NAME AS UserName
					                    ,Node.DocStatus AS DocStatus
					                    ,checkDoc.DocType AS DocType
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
					                    LEFT OUTER JOIN ad_node Node ON checkDoc.NextNode_Xid = Node.ID 
                                        LEFT OUTER JOIN ad_menutree menutree ON checkDoc.DocType = menutree.DocType 
					                    LEFT OUTER JOIN ad_nodeUser nodeUser ON Node.ID = nodeUser.SheetPointer_Xid 
					                    LEFT OUTER JOIN D_User SubmitUser ON SubmitUser.ID = checkDoc.CreateByUserName_Xid
					                    inner JOIN CP_CONFIG g ON checkDoc.workflow_xid  = g.workflowcode_xid AND checkDoc.Nextnode_xid = g.nodecode_xid
				                    WHERE checkDoc.ID in
					                    (
                                            select a.id as id from AD_CHECKDOC a left join ZS_EXT_DOCDATA b
                                            on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
                                            on c.CHECKDOCID_XID=a.ID
                                            where c.TOUSER_XID=" + UserID + @" or (a.CREATEBYUSERNAME_XID=" + UserID + @" and b.ISRETURNEDSTART='Y')
					                    )
					                    and checkDoc.ID=" + checkDocID;
                }
                else
                {
                    executeSQL = @"SELECT
				                DISTINCT checkDoc.ID AS Id
				                ,checkDoc.DocumentID AS DocumentId
				                ,checkDoc.LastCheckTime AS LastCheckTime
				                ,checkDoc.Nextnode_xid AS NodeID
				                ,checkDoc.workflow_xid AS WorkFlowID
				                ,SubmitUser.NAME AS UserName
				                ,Node.DocStatus AS DocStatus
				                ,checkDoc.DocType AS DocType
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
						            select a.id as id from AD_CHECKDOC a left join ZS_EXT_DOCDATA b
						            on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
						            on c.CHECKDOCID_XID=a.ID
						            where c.TOUSER_XID=" + UserID + @" or (a.CREATEBYUSERNAME_XID=" + UserID + @" and b.ISRETURNEDSTART='Y')
				                )
				                and checkDoc.ID=" + checkDocID;
                }

                DataTable mytable = GetDataTable(executeSQL);

                StringBuilder xmlIdSum = new StringBuilder();
                xmlIdSum.Append("<Table pageTotalNum ='" + mytable.Rows.Count.ToString() + "'>");

                int parentIndex = 1;
                Dictionary<string, string> typeList = new Dictionary<string, string>();
                foreach (DataRow row in mytable.Rows)
                {
                    xmlIdSum.Append(ToDoListAddRowToTable(row, ref typeList, parentIndex));
                    parentIndex++;
                }
                if (typeList.Count > 0)
                {
                    xmlIdSum.Append("</Rows>");
                }
                xmlIdSum.Append("</Table>");
                return "<NewDataSet MobileToDoList=\"\">" + xmlIdSum?.ToString() + "</NewDataSet>";
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
        #region 全量下载数字证书 DownoadCA
        public byte[] DownoadCA(string usercode)
        {
            // Serves only the session user's own certificate. The code must be non-empty, equal
            // the current user code ignoring case, and contain no path parts; otherwise the method
            // returns null. The file read is BaseDirectory/MobileApp/CA/<code>.pfx, and a file
            // that does not exist also gives null.
            if (string.IsNullOrEmpty(usercode) || !string.Equals(usercode, this.RunServerFunctionObject.CurrentUserCode, StringComparison.OrdinalIgnoreCase) || usercode != Path.GetFileName(usercode))
                return null;
            usercode = SqlHelper.getSafeParam(usercode);
            byte[] ret = null;
            string filePath = System.AppDomain.CurrentDomain.BaseDirectory + @"MobileApp/CA/" + usercode + @".pfx";
            if (File.Exists(filePath))
            {
                FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate);
                ret = new byte[fs.Length];
                BinaryReader br = new BinaryReader(fs);
                ret = br.ReadBytes((int)fs.Length);
                br.Close();
                br = null;
                fs.Close();
            }
            return ret;
        }
        #endregion

        #region 消息推送
        /// <summary>
        /// (分页)获取消息列表
        /// </summary>
        /// <param name="PageIndex"></param>
        /// <param name="PageSize"></param>
        /// <returns></returns>
        public string GetMessageList(int PageIndex, int PageSize)
        {
            // Pages the user's messages through the GetMobileMessageList stored procedure. The
            // PageCount output parameter, added last, is read back as the last entry of the
            // collection and reported only when above 0; otherwise pageCount stays 0.
            string pageCount = "0";
            XmlDocument rltDoc = new XmlDocument();
            rltDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><MsgRows />");
            XmlNode root = rltDoc.DocumentElement;
            IPanExternalDbParameters Parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
            Parameters.AddWithValue("userId", this.RunServerFunctionObject.CurrentUserID.ToString());
            Parameters.AddWithValue("PageIndex", PageIndex);
            Parameters.AddWithValue("PageSize", PageSize);
            Parameters.AddOut("PageCount", DbType.Decimal, 20);

            DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.StoredProcedure, "GetMobileMessageList", Parameters);
            // int.Parse of the output text requires a whole number.
            if (int.Parse(Parameters[Parameters.Count - 1].Value.ToString()) > 0)
            {
                pageCount = Parameters[Parameters.Count - 1].Value.ToString();
            }
            XmlOperateCollection.AddXmlAttribute("pageCount", pageCount, root, rltDoc);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataTable dtDocList = ds.Tables[0];
                StringBuilder xmlIdSum = new StringBuilder();
                for (int i = 0; i < dtDocList.Rows.Count; i++)
                {
                    // Each message becomes a self-closing Row with attributes, and title and text
                    // are escaped because they are free text. The rows are stored under content
                    // only when the procedure returned rows.
                    xmlIdSum.Append("<Row msgId=\"" + dtDocList.Rows[i]["msgId"].ToString() + "\" pushTime=\"" + dtDocList.Rows[i]["pushtime"].ToString() + "\" msgTitle=\"" + System.Security.SecurityElement.Escape(dtDocList.Rows[i]["msgTitle"].ToString()) + "\" msgInfo=\"" + System.Security.SecurityElement.Escape(dtDocList.Rows[i]["msgInfo"].ToString()) + "\" />");
                }
                XmlOperateCollection.AddXmlAttribute("content", xmlIdSum.ToString(), root, rltDoc);
            }
            return root.OuterXml;
        }
        /// <summary>
        /// 获取消息详情
        /// </summary>
        /// <param name="msgId"></param>
        /// <returns></returns>
        public string GetMessageInfo(string msgId)
        {
            XmlDocument rltDoc = new XmlDocument();
            rltDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

            XmlNode root = rltDoc.DocumentElement;
            // Returns one message of the session user by ID as a MsgData element with four
            // attributes, or an empty NewDataSet when none matches. Only log rows whose ispush is
            // not Y, with NULL counting as N, are found.
            string isnull = "isnull";
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                isnull = "nvl";
            }
            string sql = "select distinct(g.id),g.pushtime,g.pushtitle,g.content,g.createtime from app_pushlog g\r\n" +
                " where  " + isnull + "(g.ispush,'N')<>'Y' and g.PUSHUSERCODE_XID=" + this.RunServerFunctionObject.CurrentUserID.ToString() + " and g.id =@msgId";
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                sql = sql.Replace("@", ":");
            }
            IPanExternalDbParameters parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
            parameters.AddWithValue("msgId", msgId);
            DataSet dsMsg = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql, parameters);
            if (dsMsg != null && dsMsg.Tables.Count > 0 && dsMsg.Tables[0].Rows.Count > 0)
            {
                DataTable dtMsg = dsMsg.Tables[0];
                XmlNode MsgDataNode = XmlOperateCollection.AddXmlChildNode("MsgData", root, rltDoc);
                XmlOperateCollection.AddXmlAttribute("msgId", dtMsg.Rows[0]["id"].ToString(), MsgDataNode, rltDoc);
                XmlOperateCollection.AddXmlAttribute("pushTime", dtMsg.Rows[0]["pushtime"].ToString(), MsgDataNode, rltDoc);
                XmlOperateCollection.AddXmlAttribute("msgTitle", dtMsg.Rows[0]["pushtitle"].ToString(), MsgDataNode, rltDoc);
                XmlOperateCollection.AddXmlAttribute("msgInfo", dtMsg.Rows[0]["content"].ToString(), MsgDataNode, rltDoc);
            }
            return root.OuterXml;

        }

        #region 资产盘点
        /// <summary>
        /// 获得未完成的盘点计划（当前用户的）
        /// </summary>
        /// <returns></returns>
        public string GetMyAssetCheckTask()
        {
            try
            {
                // String concatenation is + on SQL Server and || on Oracle; it joins BILLPREFIX
                // and BILLCODE into the BillCode column.
                string billcode = "+";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    billcode = "||";
                }
                // Two queries cover open plans (isEnd N) for which the session user is the
                // responsible person. Rows with CHECKTYPE AP001 come from
                // rate_AssetClassCheckPlan, with range code and name from that plan; rows with
                // AP002 come from rate_AssetOrgCheckPlan, with the range taken from the
                // organization. Each query adds a fixed CheckTypeName label.
                string strSQL = @"select  
                                p.ID as MainPlanID,
                                p.BILLPREFIX " + billcode + @" p.BILLCODE as BillCode,
                                cmpy.NAME as ComName,
                                org.NAME as OrgName,
                                u.CODE as UserCode,
                                u.NAME as UserName,
                                p.CREATEDATE as CreateDate,
                                p.APPLYREASON as ApplyReason,
                                p.NOTES as Notes,
                                a.CheckType as CheckType,
                                '按类别盘点' as CheckTypeName,
                                gc.ID as PlanID,
                                gc.STARTDATE  as StartDate,
                                gc.EndDate as EndDate,
                                gc.RANGECODE as CheckRangeCode,
                                gc.CHECKRANGE as CheckRangeName,
                                gc.CHECKNUMBER as AssetCount
                                from rate_AssetCheckPlanAcc a
                                inner join rate_AssetClassCheckPlan gc on gc.ID=a.PLANID and a.CHECKTYPE='AP001'
                                inner join rate_AssetCheckPlan p on p.ID = gc.SHEETPOINTER_XID
                                inner join D_USER u on u.ID = gc.RESPONSABLEPERSON_XID
                                left outer join D_ORGANIZATION org on org.ID = p.ORGCODE_XID
                                left outer join D_ORGANIZATION cmpy on cmpy.ID = p.COMCODE_XID
                                where isEnd ='N' and u.ID={0}";
                string strSQL2 = @"select  
                                p.ID as MainPlanID,
                                p.BILLPREFIX " + billcode + @" p.BILLCODE as BillCode,
                                cmpy.NAME as ComName,
                                org.NAME as OrgName,
                                u.CODE as UserCode,
                                u.NAME as UserName,
                                p.CREATEDATE as CreateDate,
                                p.APPLYREASON as ApplyReason,
                                p.NOTES as Notes,
                                a.CHECKTYPE as CheckType,
                                '按部门盘点' as CheckTypeName,
                                gc.ID as PlanID,
                                gc.STARTDATE  as StartDate,
                                gc.EndDate as EndDate,
                                org2.CODE as CheckRangeCode,
                                org2.Name as CheckRangeName,
                                gc.CHECKNUMBER as AssetCount
                                from rate_AssetCheckPlanAcc a
                                inner join rate_AssetOrgCheckPlan gc on gc.ID=a.PLANID and a.CHECKTYPE='AP002'
                                inner join rate_AssetCheckPlan p on p.ID = gc.SHEETPOINTER_XID
                                inner join D_USER u on u.ID = gc.RESPONSABLEPERSON_XID
                                left outer join D_ORGANIZATION org on org.ID = p.ORGCODE_XID
                                left outer join D_ORGANIZATION cmpy on cmpy.ID = p.COMCODE_XID
                                left outer join D_ORGANIZATION org2 on org2.ID = gc.ORGNAME_XID
                                where isEnd ='N' and u.ID={0}";
                DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(strSQL, this.RunServerFunctionObject.UserSession.UserID));
                DataSet ds2 = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(strSQL2, this.RunServerFunctionObject.UserSession.UserID));
                DataTable dt = ds.Tables[0];
                DataTable dt2 = ds2.Tables[0];
                ArrayList al = new ArrayList();
                // Every value is converted to a string, so dates arrive in the server culture's
                // format. The Download methods instead keep raw values and let Wrapper format
                // dates as yyyy-MM-dd HH:mm:ss. Class-based plans come first, then
                // organization-based ones.
                foreach (DataRow row in dt.Rows)
                {
                    HybridDictionary oneRow = new HybridDictionary();
                    foreach (DataColumn column in dt.Columns)
                    {
                        oneRow.Add(column.ColumnName, row[column].ToString());
                    }
                    al.Add(oneRow);
                }
                foreach (DataRow row in dt2.Rows)
                {
                    HybridDictionary oneRow = new HybridDictionary();
                    foreach (DataColumn column in dt2.Columns)
                    {
                        oneRow.Add(column.ColumnName, row[column].ToString());
                    }
                    al.Add(oneRow);
                }
                return Wrapper(al);
            }
            catch (Exception ex)
            {
                // Errors are returned as JSON with Success N and the exception object as Result
                // rather than thrown.
                return Wrapper(ex, "N");
            }
        }
        /// <summary>
        /// 获取指定计划资产盘点清单
        /// </summary>
        /// <param name="planID"></param>
        /// <param name="checkType"></param>
        /// <returns></returns>
        public string DownloadAssetCheckTaskInventory(string planID, string checkType)
        {
            try
            {
                // NUM is sent as a quoted identifier on Oracle and bare elsewhere.
                string numText = "NUM";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    numText = @"""NUM""";
                }
                // Returns one row per asset listed on the plan for the given check type. Coded
                // fields are resolved to names through D_PARAMETER_LINE, users, organizations,
                // places, classes and manufacturers, and plan ID and check type are bound
                // parameters.
                string strSQL = @"  select 
	                                    a.ID,
	                                    a.PLANID,
	                                    a.CHECKTIME,
	                                    a.NOTE,
										a.ISCHECKED,
										a.ISSUCCESSFUL,
	                                    i.ASSETNO,
	                                    i.ASSETNAME,
	                                    --i.ASSETSTATE_XID,
	                                    p2.VALUENAME as ASSETSTATE,
	                                    --i.ORGNAME,
	                                    i.BRANDMODEL,
	                                    i.ASSETVALUE,
	                                    i.RECEIVEDDATE,
	                                    --i.USEPERSON_XID,
	                                    u.CODE as USERPERSONCODE,
	                                    u.NAME as USERPERSON,
	                                    i.CREATEDATE,
	                                    --i.CREATECODE_XID,
	                                    u2.CODE as CREATEPERSONCODE,
	                                    u2.NAME as CREATEPERSON,
	                                    --i.ORGCODE_XID,
	                                    o.NAME as ORGNAME,
	                                    --i.GAINWAY_XID,
	                                    p4.VALUENAME as GAINWAY,
	                                    --i.UNIT_XID,
	                                    p7.VALUENAME as UNIT,
	                                    i.UNITPRICE,
	                                    i." + numText + @",
	                                    --i.USEDIRECTION_XID,
	                                    p6.VALUENAME as USEDIRECTION,
	                                    --i.PURPOSE_XID,
	                                    p5.VALUENAME as PURPOSE,
	                                    i.USETIMES,
	                                    --i.MANAGEORG_XID,
	                                    o2.NAME as MANAGEORG,
	                                    --i.STORAGEPLACE_XID,
	                                    s.PLACENAME as STORAGEPLACE,
	                                    --i.PRODUCTFACTORY_XID,
                                        m.ManufacturerName as PRODUCTFACTORY,
	                                    --i.CREATEORG_XID,
	                                    o3.NAME as CREATEORG,
	                                    i.VEHICLEMODEL,
	                                    i.LICENSEPLATE,
	                                    i.ENGINENUMBER,
	                                    i.REGISTRATIONNO,
	                                    --i.BUILDINGSTRUCTURE_XID,
	                                    p3.VALUENAME as BUILDINGSTRUCTURE,
	                                    i.OWNERPROOF,
	                                    i.OWNERPROOFCODE,
	                                    i.HOUSEOWNER,
	                                    i.HOUSEAREA,
	                                    i.LOCATION,
	                                    i.HOUSEUSE,
	                                    i.EMISSION,
	                                    i.INSTORENO,
	                                    --i.ASSETCARDTYPE_XID,
	                                    p1.VALUENAME as ASSETCARDTYPE,
	                                    i.ASSETNAME,
	                                    i.ZJCODE,
	                                    --i.ASSETCLASSNAME_XID,
	                                    c.CLASSNAME as ASSETCLASSNAME,
	                                    i.DURABLEYEARS
                                      from rate_AssetCheckPlanAccL a
                                      inner join RATE_ASSETINFO i on i.ID=a.ASSETCODE_XID
                                      left outer join D_USER u on u.ID=i.USEPERSON_XID
                                      left outer join D_USER u2 on u2.ID=i.CREATECODE_XID
                                      left outer join D_ORGANIZATION o on o.ID=i.ORGCODE_XID
                                      left outer join D_ORGANIZATION o2 on o2.ID=i.MANAGEORG_XID
                                      left outer join D_ORGANIZATION o3 on o3.ID=i.CREATEORG_XID
                                      left outer join D_STOREDPLACE s on s.ID=i.STORAGEPLACE_XID
                                      left outer join D_ASSETCLASS c on c.ID=i.ASSETCLASSNAME_XID
                                      left outer join Rate_AssetManufacturer m on m.ID=i.PRODUCTFACTORY_XID
                                      left outer join D_PARAMETER_LINE p1 on p1.ID=i.ASSETCARDTYPE_XID
                                      left outer join D_PARAMETER_LINE p2 on p2.ID=i.ASSETSTATE_XID
                                      left outer join D_PARAMETER_LINE p3 on p3.ID=i.BUILDINGSTRUCTURE_XID
                                      left outer join D_PARAMETER_LINE p4 on p4.ID=i.GAINWAY_XID
                                      left outer join D_PARAMETER_LINE p5 on p5.ID=i.PURPOSE_XID
                                      left outer join D_PARAMETER_LINE p6 on p6.ID=i.USEDIRECTION_XID
                                      left outer join D_PARAMETER_LINE p7 on p7.ID=i.UNIT_XID
                                      where a.PLANID=@planID and a.CHECKTYPE=@checkType";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    strSQL = strSQL.Replace("@", ":");
                }
                IPanExternalDbParameters parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                parameters.AddWithValue("planID", planID);
                parameters.AddWithValue("checkType", checkType);
                DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL, parameters);
                DataTable dt = ds.Tables[0];
                ArrayList al = new ArrayList();
                foreach (DataRow row in dt.Rows)
                {
                    HybridDictionary oneRow = new HybridDictionary();
                    foreach (DataColumn column in dt.Columns)
                    {
                        // Raw column values are kept, so the JSON carries numbers as numbers and
                        // dates in Wrapper's format.
                        oneRow.Add(column.ColumnName, row[column]);
                    }
                    al.Add(oneRow);
                }
                return Wrapper(al);
            }
            catch (Exception ex)
            {
                return Wrapper(ex, "N");
            }
        }
        /// <summary>
        /// 上传资产盘点任务完成结果
        /// </summary>
        /// <param name="checkResult">
        ///                     {"mainPlanID":xx,"planID":xx,"checkType":"xx","isEnd":"Y","checkList":[{"id":xx,
        ///                     "isChecked":"Y","isSuccessful":"Y","checkTime":"xx"}]}
        ///</param>
        /// <returns></returns>
        public bool UploadAssetCheckTaskInventory(string checkResult)
        {
            string sql = "";
            try
            {
                // Applies a device's inventory results in one batch. There is one UPDATE per
                // checkList item, setting IsChecked, isSuccessful and CheckTime on
                // rate_AssetCheckPlanAccL by ID. When isEnd is Y in any case, one more UPDATE
                // closes the plan with the database's current time.
                string sysdate = "getdate()";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    sysdate = "sysdate";
                }
                Newtonsoft.Json.Linq.JObject jobj = Newtonsoft.Json.Linq.JObject.Parse(checkResult);
                decimal mainPlanID = jobj["mainPlanID"].ToObject<decimal>();
                // planID must be numeric; otherwise ToObject<decimal> throws and the method
                // returns false.
                decimal planID = jobj["planID"].ToObject<decimal>();
                string checkType = EscapeSqlText(jobj["checkType"].ToString());
                string isEnd = jobj["isEnd"].ToString();
                Newtonsoft.Json.Linq.JArray jarr = jobj["checkList"].ToObject<Newtonsoft.Json.Linq.JArray>();
                StringBuilder strSQL = new StringBuilder();
                // Each statement ends with a semicolon and a newline, and the whole text is sent
                // through a single ExecuteNonQuery call. Text values are quote-escaped and item
                // IDs parsed as decimals.
                string updateSQL = @"update rate_AssetCheckPlanAccL set IsChecked='{0}',isSuccessful='{1}',CheckTime='{2}' where ID={3};";
                for (int i = 0; i < jarr.Count; i++)
                {
                    Newtonsoft.Json.Linq.JObject jobj_checkResult = jarr[i].ToObject<Newtonsoft.Json.Linq.JObject>();
                    decimal id = jobj_checkResult["id"].ToObject<decimal>();
                    string isChecked = jobj_checkResult["isChecked"].ToObject<string>();
                    string isSuccessful = jobj_checkResult["isSuccessful"].ToObject<string>();
                    string checkTime = jobj_checkResult["checkTime"].ToObject<string>();
                    strSQL.AppendFormat(updateSQL, EscapeSqlText(isChecked), EscapeSqlText(isSuccessful), EscapeSqlText(checkTime), id)
                        .AppendLine();

                }
                if (isEnd.ToUpper() == "Y")
                {
                    strSQL.Append("update rate_AssetCheckPlanAcc set ISEND='Y',CHECKTIME=" + sysdate + " where PLANID=" + planID.ToString() + " and CHECKTYPE='" + checkType + "';")
                        .AppendLine();
                }
                // An empty checkList with isEnd other than Y sends nothing and still returns true.
                if(strSQL.Length>0)
                {
                    sql = strSQL.ToString();
                    int executeResult = this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, strSQL.ToString());
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged with the message, the original JSON and the SQL built so
                // far; the caller sees only false.
                Writlog("UploadAssetCheckTaskInventory",ex.Message+"\r\n"+checkResult+"\r\n"+sql);
                return false;
            }

        }
        /// <summary>
        /// 获取指定计划例外资产清单
        /// </summary>
        /// <param name="planID"></param>
        /// <param name="checkType"></param>
        /// <returns></returns>
        public string DownloadAssetCheckTaskAdditional(string planID,string checkType)
        {
            try
            {
                string strSQL = @"select ID as id,ASSETID as assetID,ASSETNAME as assetName,ASSETCODE as assetCode,USEORG as useOrg,USEPERSON as usePerson,STOREPLACE as storePlace,NOTE as note,CHECKTIME as checkTime from Rate_AssetCheckPlanAccP where PLANID=@planID and CHECKTYPE=@checkType";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    strSQL = strSQL.Replace("@", ":");
                }
                IPanExternalDbParameters parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                parameters.AddWithValue("planID", planID);
                parameters.AddWithValue("checkType", checkType);
                DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL, parameters);
                DataTable dt = ds.Tables[0];
                ArrayList al = new ArrayList();
                foreach (DataRow row in dt.Rows)
                {
                    HybridDictionary oneRow = new HybridDictionary();
                    foreach (DataColumn column in dt.Columns)
                    {
                        oneRow.Add(column.ColumnName, row[column]);
                    }
                    al.Add(oneRow);
                }
                return Wrapper(al);
            }
            catch (Exception ex)
            {
                return Wrapper(ex, "N");
            }
        }
        /// <summary>
        /// 上传例外资产盘点结果
        /// </summary>
        /// <param name="checkResult">
        ///                     {"planID":xx,"checkType":"xx",
        ///                     "checkList":[{"id":"NULL","assetID":"NULL","assetName":"","assetCode":"","useOrg":"","usePerson":"","storePlace":"","checkTime":"","note":""}]}
        ///</param>
        /// <returns></returns>
        public bool UploadAssetCheckTaskAdditional(string checkResult)
        {
            string sql = "";
            try
            {

                // Saves extra assets found during a check. Each checkList item is inserted into or
                // updated in Rate_AssetCheckPlanAccP, new rows take IDs from the table's sequence,
                // and the sequence row is then advanced.
                Newtonsoft.Json.Linq.JObject jobj = Newtonsoft.Json.Linq.JObject.Parse(checkResult);
                decimal planID = jobj["planID"].ToObject<decimal>();
                string checkType = EscapeSqlText(jobj["checkType"].ToString());
                Newtonsoft.Json.Linq.JArray jarr = jobj["checkList"].ToObject<Newtonsoft.Json.Linq.JArray>();
                StringBuilder strSQL = new StringBuilder();
                // updateSQL holds the INSERT template and inserSQL the UPDATE template. Their
                // placeholder orders differ: the ID comes first in the insert and last in the
                // update.
                string updateSQL = @"insert Rate_AssetCheckPlanAccP (id,AssetID,AssetName,AssetCode,UseOrg,UsePerson,StorePlace,note,CheckTime,PlanID,CheckType) values({0},{1},'{2}','{3}','{4}','{5}','{6}','{7}','{8}'," + planID.ToString() + ",'" + checkType + "');";
                string inserSQL = @"update Rate_AssetCheckPlanAccP set AssetID={0},AssetName='{1}',AssetCode='{2}',UseOrg='{3}',UsePerson='{4}',StorePlace='{5}',Note='{6}',CheckTime='{7}',CheckType='" + checkType + "',PlanID=" + planID.ToString() + " where ID={8};";
                // sushu starts at the value GetSequence returns and grows by one for each inserted
                // row.
                decimal sushu = this.RunServerFunctionObject.DBFunction.GetSequence("Rate_AssetCheckPlanAccP");
                for (int i = 0; i < jarr.Count; i++)
                {
                    Newtonsoft.Json.Linq.JObject jobj_checkResult = jarr[i].ToObject<Newtonsoft.Json.Linq.JObject>();
                    string id_tmp = jobj_checkResult["id"].ToObject<string>();
                    decimal id = decimal.MinusOne;
                    // An item ID that is NULL in any case, unparseable, or not above 0 becomes -1
                    // and means insert. assetID follows the same test but becomes the SQL NULL
                    // keyword.
                    if (id_tmp.ToUpper() == "NULL")
                    {
                        id = decimal.MinusOne;
                    }
                    else
                    {
                        decimal id_convert;
                        decimal.TryParse(id_tmp, out id_convert);
                        if (id_convert <= 0)
                        {
                            id = decimal.MinusOne;
                        }
                        else
                        {
                            id = id_convert;
                        }
                    }
                    string assetID_tmp = jobj_checkResult["assetID"].ToObject<string>();
                    string assetID = "";
                    if (assetID_tmp.ToUpper() == "NULL")
                    {
                        assetID = "NULL";
                    }
                    else
                    {
                        decimal assetID_convert;
                        decimal.TryParse(assetID_tmp, out assetID_convert);
                        if (assetID_convert <= 0)
                        {
                            assetID = "NULL";
                        }
                        else
                        {
                            assetID = assetID_convert.ToString();
                        }
                    }
                    string assetName = EscapeSqlText(jobj_checkResult["assetName"].ToObject<string>());
                    string assetCode = EscapeSqlText(jobj_checkResult["assetCode"].ToObject<string>());
                    string useOrg = EscapeSqlText(jobj_checkResult["useOrg"].ToObject<string>());
                    string usePerson = EscapeSqlText(jobj_checkResult["usePerson"].ToObject<string>());
                    string storePlace = EscapeSqlText(jobj_checkResult["storePlace"].ToObject<string>());
                    string checkTime = EscapeSqlText(jobj_checkResult["checkTime"].ToObject<string>());
                    string note = EscapeSqlText(jobj_checkResult["note"].ToObject<string>());
                    // A positive ID that exists is updated. A positive ID that does not exist is
                    // inserted under the next sequence value, not under the ID sent. With
                    // GetSequence giving 100 and items NULL, 55 (existing), 77 (not existing):
                    // insert 100, update 55, insert 101.
                    if (id > 0)
                    {
                        object idCount = this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select id from Rate_AssetCheckPlanAccP where id=" + id.ToString());
                        if (idCount != null && idCount.ToString().Length > 0)
                        {
                            strSQL.AppendFormat(inserSQL,
                               assetID, assetName, assetCode, useOrg, usePerson, storePlace, note, checkTime, id)
                            .AppendLine();
                        }
                        else
                        {
                            strSQL.AppendFormat(updateSQL,
                                sushu, assetID, assetName, assetCode, useOrg, usePerson, storePlace, note, checkTime)
                            .AppendLine();
                            sushu = sushu + 1;
                        }

                    }
                    else
                    {
                        strSQL.AppendFormat(updateSQL,
                                sushu, assetID, assetName, assetCode, useOrg, usePerson, storePlace, note, checkTime)
                            .AppendLine();
                        sushu = sushu + 1;
                    }
                }
                // The sequence row is advanced by the number of items, updates included; in the
                // example above currentnext rises by 3 while two IDs were used.
                strSQL.AppendLine("update ad_sequence set currentnext=currentnext+" + jarr.Count.ToString() + " where name='Rate_AssetCheckPlanAccP';");
                if (strSQL.Length > 0)
                {
                    sql = strSQL.ToString();
                    int executeResult = this.RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, strSQL.ToString());
                }
                return true;
            }
            catch (Exception ex)
            {
                Writlog("UploadAssetCheckTaskAdditional", ex.Message + "\r\n" + checkResult + "\r\n" + sql);
                return false;
            }
        }
        /// <summary>
        /// 根据资产编码获取指定资产的详细信息
        /// </summary>
        /// <param name="AssetNo"></param>
        /// <returns></returns>
        public string GetAssetInfo(string AssetNo)
        {
            try
            {
                // Same asset columns as the inventory download, for the single asset whose ASSETNO
                // equals the bound value. No match gives an empty Result list.
                string numText = "NUM";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    numText = @"""NUM""";
                }
                string strSQL = @"  select 
	                                    i.ID,
										i.ASSETNO,
	                                    i.ASSETNAME,
	                                    --i.ASSETSTATE_XID,
	                                    p2.VALUENAME as ASSETSTATE,
	                                    --i.ORGNAME,
	                                    i.BRANDMODEL,
	                                    i.ASSETVALUE,
	                                    i.RECEIVEDDATE,
	                                    --i.USEPERSON_XID,
	                                    u.CODE as USERPERSONCODE,
	                                    u.NAME as USERPERSON,
	                                    i.CREATEDATE,
	                                    --i.CREATECODE_XID,
	                                    u2.CODE as CREATEPERSONCODE,
	                                    u2.NAME as CREATEPERSON,
	                                    --i.ORGCODE_XID,
	                                    o.NAME as ORGNAME,
	                                    --i.GAINWAY_XID,
	                                    p4.VALUENAME as GAINWAY,
	                                    --i.UNIT_XID,
	                                    p7.VALUENAME as UNIT,
	                                    i.UNITPRICE,
	                                    i." + numText + @",
	                                    --i.USEDIRECTION_XID,
	                                    p6.VALUENAME as USEDIRECTION,
	                                    --i.PURPOSE_XID,
	                                    p5.VALUENAME as PURPOSE,
	                                    i.USETIMES,
	                                    --i.MANAGEORG_XID,
	                                    o2.NAME as MANAGEORG,
	                                    --i.STORAGEPLACE_XID,
	                                    s.PLACENAME as STORAGEPLACE,
	                                    --i.PRODUCTFACTORY_XID,
                                        m.ManufacturerName as PRODUCTFACTORY,
	                                    --i.CREATEORG_XID,
	                                    o3.NAME as CREATEORG,
	                                    i.VEHICLEMODEL,
	                                    i.LICENSEPLATE,
	                                    i.ENGINENUMBER,
	                                    i.REGISTRATIONNO,
	                                    --i.BUILDINGSTRUCTURE_XID,
	                                    p3.VALUENAME as BUILDINGSTRUCTURE,
	                                    i.OWNERPROOF,
	                                    i.OWNERPROOFCODE,
	                                    i.HOUSEOWNER,
	                                    i.HOUSEAREA,
	                                    i.LOCATION,
	                                    i.HOUSEUSE,
	                                    i.EMISSION,
	                                    i.INSTORENO,
	                                    --i.ASSETCARDTYPE_XID,
	                                    p1.VALUENAME as ASSETCARDTYPE,
	                                    i.ASSETNAME,
	                                    i.ZJCODE,
	                                    --i.ASSETCLASSNAME_XID,
	                                    c.CLASSNAME as ASSETCLASSNAME,
	                                    i.DURABLEYEARS
                                      from RATE_ASSETINFO i 
                                      left outer join D_USER u on u.ID=i.USEPERSON_XID
                                      left outer join D_USER u2 on u2.ID=i.CREATECODE_XID
                                      left outer join D_ORGANIZATION o on o.ID=i.ORGCODE_XID
                                      left outer join D_ORGANIZATION o2 on o2.ID=i.MANAGEORG_XID
                                      left outer join D_ORGANIZATION o3 on o3.ID=i.CREATEORG_XID
                                      left outer join D_STOREDPLACE s on s.ID=i.STORAGEPLACE_XID
                                      left outer join D_ASSETCLASS c on c.ID=i.ASSETCLASSNAME_XID
                                      left outer join Rate_AssetManufacturer m on m.ID=i.PRODUCTFACTORY_XID
                                      left outer join D_PARAMETER_LINE p1 on p1.ID=i.ASSETCARDTYPE_XID
                                      left outer join D_PARAMETER_LINE p2 on p2.ID=i.ASSETSTATE_XID
                                      left outer join D_PARAMETER_LINE p3 on p3.ID=i.BUILDINGSTRUCTURE_XID
                                      left outer join D_PARAMETER_LINE p4 on p4.ID=i.GAINWAY_XID
                                      left outer join D_PARAMETER_LINE p5 on p5.ID=i.PURPOSE_XID
                                      left outer join D_PARAMETER_LINE p6 on p6.ID=i.USEDIRECTION_XID
                                      left outer join D_PARAMETER_LINE p7 on p7.ID=i.UNIT_XID
                                      where i.ASSETNO =@assetNo";
                if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    strSQL = strSQL.Replace("@", ":");
                }
                IPanExternalDbParameters parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                parameters.AddWithValue("assetNo", AssetNo);
                DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL, parameters);
                DataTable dt = ds.Tables[0];
                ArrayList al = new ArrayList();
                foreach (DataRow row in dt.Rows)
                {
                    HybridDictionary oneRow = new HybridDictionary();
                    foreach (DataColumn column in dt.Columns)
                    {
                        oneRow.Add(column.ColumnName, row[column]);
                    }
                    al.Add(oneRow);
                }
                return Wrapper(al);
            }
            catch (Exception ex)
            {
                return Wrapper(ex, "N");
            }
        }
        #endregion
        #endregion

        #region 移动加签
        /// <summary>
        /// 模糊查询可加签人信息
        /// </summary>
        /// <param name="searchKey">查询关键字</param>
        /// <returns></returns>
        public List<HybridDictionary> GetUserList_ByFluzzyName(string searchKey)
        {
            // Returns visible users whose name contains searchKey, sorted by name. The id key
            // carries the user CODE, not the numeric ID, and an empty key matches every visible
            // user.
            List<HybridDictionary> getObject = new List<HybridDictionary>();
            searchKey = SqlHelper.getSafeParam(searchKey);
            // searchKey is sanitized before being placed between the % wildcards.
            DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select CODE,NAME from D_User where ISVISIABLE ='Y' and NAME like '%" + searchKey + "%' order by NAME");
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    HybridDictionary user = new HybridDictionary();
                    user.Add("id", dr["CODE"]);
                    user.Add("name", dr["NAME"]);
                    getObject.Add(user);
                }
            }
            return getObject;
        }
        /// <summary>
        /// 获取可加签部门信息
        /// </summary>
        /// <returns></returns>
        public List<HybridDictionary> GetAssignDepts()
        {
            // Returns organizations paired with their parent through organization_node. c.INVALID
            // != 'Y' is unknown when there is no parent row or INVALID is NULL, so organizations
            // without a parent, or with a NULL flag, are left out.
            List<HybridDictionary> getObject = new List<HybridDictionary>();
            DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, " select o.ID,o.NAME,o.shotname oshotname,c.ID pid,c.NAME pname,o.ISCOMPANY,c.shotname pshotname  from d_organization o left join organization_node n on o.id=n.recordid left join organization_node p on p.ID=n.PARENTID left join D_ORGANIZATION c on c.ID=p.RECORDID where o.INVALID != 'Y' and c.INVALID != 'Y'");
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    HybridDictionary user = new HybridDictionary();
                    user.Add("id", dr["id"].ToString());
                    user.Add("name", dr["NAME"].ToString());
                    user.Add("oshotname", dr["oshotname"].ToString());
                    user.Add("iscompany", dr["iscompany"].ToString());
                    user.Add("pid", dr["pid"].ToString());
                    user.Add("pname", dr["pname"].ToString());
                    user.Add("pshotname", dr["pshotname"].ToString());

                    getObject.Add(user);
                }
            }
            return getObject;
        }

        //UsePerson (用户ID),UsePersonCode(用户名称),UseOrgID(用户部门ID),UseOrgName(用户部门名称),UseOrgShotName(部门简称)
        /// <summary>
        /// 获取加签人信息
        /// </summary>
        /// <param name="depid">部门ID</param>
        /// <returns></returns>
        public List<HybridDictionary> GetAssignUsers(string depid)
        {
            // Returns visible users with their organization, optionally limited to one
            // organization ID. The id key here is the numeric user ID, unlike in
            // GetUserList_ByFluzzyName.
            List<HybridDictionary> getObject = new List<HybridDictionary>();
            string sql = @" select u.ID uid, u.NAME uname,u.code ucode,o.ID orgid, o.NAME orgname, o.SHOTNAME orgshotname from D_USER u left join D_ORGANIZATION o on u.ORGNAME_XID = o.id where ISVISIABLE = 'Y' ";
            if (!string.IsNullOrEmpty(depid))
            {
                // depid is sanitized and appended as a bare number.
                sql += " and ORGNAME_XID =" + SqlHelper.getSafeParam(depid);
            }
            DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    HybridDictionary user = new HybridDictionary();
                    user.Add("id", dr["uid"].ToString());
                    user.Add("name", dr["uname"].ToString());
                    user.Add("code", dr["ucode"].ToString());
                    user.Add("orgid", dr["orgid"].ToString());
                    user.Add("orgname", dr["orgname"].ToString());
                    user.Add("orgshotname", dr["orgshotname"].ToString());

                    getObject.Add(user);
                }
            }
            return getObject;
        }



        #endregion

        #region 制度推送
        /// <summary>
        /// 获取当前用户可见的公告列表
        /// </summary>
        /// <param name="catalog">类型</param>
        /// <param name="theme">标题关键字</param>
        /// <param name="pageIndex">当前第几页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns></returns>
        public HybridDictionary GetMyNoticeList(string catalog = "", string theme = "", int pageIndex = 1, int pageSize = 15)
        {
            // Pages notices visible to the session user. A notice is visible when any of its
            // ad_noticepublish rows targets all users, the user, one of the user's organizations
            // from GetOrg, or one of the user's roles. catalog and theme narrow the result through
            // bound parameters, and the dictionary stays empty when the requested page has no
            // rows.
            HybridDictionary hybridXmlResult = new HybridDictionary();
            //获取当前时间，形如：yyyy-MM-dd
            PanDataBaseType dbType = this.RunServerFunctionObject.DBFunction.getDbDialet();
            string strDate = DateTime.Now.ToString("yyyy-MM-dd");
            string userId = this.RunServerFunctionObject.CurrentUserID.ToString();
            if (dbType == PanDataBaseType.ORACLE)
                strDate = "to_date('" + strDate + "' , 'yyyy-mm-dd hh24:mi:ss')";
            else
                strDate = "'" + strDate + "'";
            //获取用户当前部门信息
            StringCollection orgCollection = ServiceObjectFactory.GetpanService().GetOrg(this.RunServerFunctionObject.UserSession, this.RunServerFunctionObject.CurrentUserCode);
            //拼接字符串
            StringBuilder sb = new StringBuilder();
            // Organization IDs and role IDs are joined into comma lists for IN clauses. A user
            // without organizations gets no department condition at all.
            for (int i = 0; i < orgCollection.Count; i++)
            {
                sb.Append("" + orgCollection[i] + ",");
            }
            if (sb.Length > 0 && sb[sb.Length - 1] == ',')
            {
                sb.Remove(sb.Length - 1, 1);
            }
            string departmentName = sb.ToString();

            //获取用户当前角色信息
            RoleList rolsInfo = this.RunServerFunctionObject.UserSession.RoleList;
            StringBuilder sbrs = new StringBuilder();
            // Without a RoleList, the single CurrentRoleID stands in for the role list.
            if (rolsInfo != null)
            {
                foreach (var vitem in rolsInfo)
                {
                    sbrs.Append("" + vitem.RoleId + ",");
                }
                if (sbrs.Length > 0 && sbrs[sbrs.Length - 1] == ',')
                {
                    sbrs.Remove(sbrs.Length - 1, 1);
                }
            }
            else
                sbrs.Append(this.RunServerFunctionObject.CurrentRoleID);

            string conditions = "";
            IPanExternalDbParameters countParameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
            IPanExternalDbParameters listParameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
            // Each query gets its own parameter set holding the same values, one for the count and
            // one for the page.
            if (!string.IsNullOrEmpty(catalog))//类型
            {
                conditions += " and noticetype=@catalog ";
                countParameters.AddWithValue("catalog", catalog);
                listParameters.AddWithValue("catalog", catalog);
            }

            if (!string.IsNullOrEmpty(theme))//标题
            {
                conditions += " and theme like @theme ";
                countParameters.AddWithValue("theme", "%" + theme + "%");
                listParameters.AddWithValue("theme", "%" + theme + "%");
            }
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                conditions = conditions.Replace("@", ":");
            }

            string str_msg = " select row_number() over(order by id desc) as number,notice,isnull(convert(varchar(100), begindate, 23),'') as begindate,isnull(convert(varchar(100), enddate, 23),'') as enddate, id,theme, eventname, eventtype, recordid, noticetype,isnull(doctype,'')as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime from ad_notice n where "
                + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id "
                + " and (np.toalluser = 'Y' or np.to_usercode_xid = " + userId + ((departmentName != "") ? " or np.to_departname_xid in (" + departmentName + ")" : "") + @" or np.to_rolename_xid in (" + sbrs.ToString() + "))) " + conditions;
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                str_msg = " select row_number() over(order by id desc) as \"number\",notice,nvl(to_char(begindate, 'yyyy-mm-dd'),'') begindate,nvl(to_char(enddate, 'yyyy-mm-dd'),'') enddate, id,theme, eventname, eventtype, recordid, noticetype,nvl(doctype,'') doctype,nvl(to_char(publishtime,'yyyy-mm-dd'),'') publishtime from ad_notice n where "
                + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id "
                + " and (np.toalluser = 'Y' or np.to_usercode_xid = " + userId + ((departmentName != "") ? " or np.to_departname_xid in (" + departmentName + ")" : "") + @" or np.to_rolename_xid in (" + sbrs.ToString() + "))) " + conditions;

            }

            //查询总数
            string str_count = " select count(1) from ad_notice n where "
               + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id "
               + "and (np.toalluser = 'Y' or np.to_usercode_xid = " + userId + ((departmentName != "") ? " or np.to_departname_xid in (" + departmentName + ")" : "") + @" or np.to_rolename_xid in (" + sbrs.ToString() + "))) " + conditions;


            //分页查询
            string str_limit = string.Format(
                       @" select top {0} * from({1})temp where number>{2} ", pageSize, str_msg, (pageIndex - 1) * pageSize);
            // Window on row numbers ordered by ID descending. Page 2 of size 15 keeps numbers 16
            // to 30: top 15 above 15 on SQL Server, and above 15 and up to 30 on Oracle, where
            // number is a quoted alias.
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                str_limit = string.Format(@" select * from (select * from({1}) temp where ""number"" <={0} ) where ""number"" > {2} ", pageIndex * pageSize, str_msg, (pageIndex - 1) * pageSize);
            }
            //得到总数
            int recordCount = Convert.ToInt32(this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, str_count, countParameters));

            //根据条件查询
            DataTable dt_msg = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, str_limit, listParameters).Tables[0];
            if (dt_msg.Rows != null && dt_msg.Rows.Count > 0)
            {
                // Ceiling division: 31 notices at size 15 give 2 full pages plus 1, so 3. The
                // paging keys are added only together with a non-empty dataList.
                int pageCount = recordCount / pageSize + (recordCount % pageSize > 0 ? 1 : 0);
                hybridXmlResult.Add("pageIndex", pageIndex);
                hybridXmlResult.Add("pageSize", pageSize);
                hybridXmlResult.Add("pageCount", pageCount);
                hybridXmlResult.Add("recordCount", recordCount);
                List<HybridDictionary> listoneOrganization = new List<HybridDictionary>();
                foreach (DataRow node in dt_msg.Rows)
                {
                    HybridDictionary oneOrganization = new HybridDictionary();
                    foreach (DataColumn column in dt_msg.Columns)
                    {
                        // Column names are lower-cased as keys, so Oracle's upper-case names and
                        // the SQL Server aliases arrive in the same form.
                        oneOrganization.Add(column.ColumnName.ToLower(), node[column]);
                    }
                    listoneOrganization.Add(oneOrganization);
                }
                hybridXmlResult.Add("dataList", listoneOrganization);
            }



            return hybridXmlResult;
        }
        #endregion


        #region 初始化方法
        #region SQL语句 GetFormatSQLByDBType
        /// <summary>
        /// 根据数据库类型设置sql语句
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private string GetFormatSQLByDBType(StringBuilder b)
        {
            // For Oracle, wraps a batch of semicolon-terminated statements in begin ... end; so it
            // runs as one anonymous block. Other databases get the text unchanged, and the builder
            // passed in is modified in place.
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                b.Insert(0, "begin \r\n");
                b.AppendLine(" end;");
            }
            return b.ToString();
        }
        #endregion
        #region 获取当前时间格式字符串
        /// <summary>
        /// 描述：返回时间类型数据格式化后的字符串
        /// </summary>
        /// <param name="t">时间类型数据</param>
        /// <returns></returns>
        private string GetDateTimeFormatSQLByDBType(DateTime t)
        {
            string strDbTime = "";
            // Renders a time as a SQL literal at second precision: to_date with an explicit mask
            // on Oracle, a quoted yyyy-MM-dd HH:mm:ss string elsewhere. LoginCheck uses it to
            // refresh ApplyDate.
            if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                strDbTime = "to_date('" + t.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS')";
            }
            else
            {
                strDbTime = "'" + t.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
            return strDbTime;
        }
        #endregion

        #region 公共
        /// <summary>
        /// 获取全局变量 包含用户信息部分
        /// </summary>
        /// <param name="DocType"></param>
        /// <returns></returns>
        public string GetGlobalVar(string DocType)
        {
            try
            {
                // Returns an empty <Table> except for one system name. There, DocType
                // ExcludeDocType lists the menu entries referenced by D_AttacherNDoc as
                // DocTypeName and DocTypeID attributes. Any error while reading them is swallowed,
                // keeping whatever rows were added so far.
                StringBuilder xmlIdSum = new StringBuilder();
                xmlIdSum.Append("<Table>");
                try
                {
                    if (PanEnvironment.SystemName.ToLower() == "sdzydfy")
                    {
                        if (DocType == "ExcludeDocType")
                        {
                            string strSql = "select b.* from D_AttacherNDoc a,ad_menutree b where a.docname_xid=b.id ";
                            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSql).Tables[0];
                            foreach (DataRow node in dt.Rows)
                            {
                                xmlIdSum.Append(@"<Rows DocTypeName=""" + node["doctype"].ToString() + @""" DocTypeID=""" + node["id"].ToString() + @"""></Rows>");
                            }
                        }
                    }
                }
                catch
                {
                }
                xmlIdSum.Append("</Table>");

                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;
                XmlOperateCollection.AddXmlAttribute("GetGlobalVar", xmlIdSum.ToString(), root, xmlDoc1);
                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region 需要查看附件的用户 IsNeedViewAttacher
        /// <summary>
        /// 需要查看附件的用户
        /// </summary>
        /// <param name="usercode"></param>
        /// <returns></returns>
        public string IsNeedViewAttacher(string usercode)
        {
            try
            {
                // Code stays 00 when the card structure has no AD_OverallControl.IsMan field, or
                // when IsMan is Y and the user code is listed in D_AttacherNMan. It becomes 01
                // when IsMan is anything but Y, or when IsMan is Y and the user is not listed. The
                // field check reads the first row of AD_OverallControl, so that table needs a row.
                string code = "00";
                DataTable prtptc = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from AD_OverallControl").Tables[0]; ;

                object v1 = SelvaNo.PanCardStructure.GetCardFieldByName("AD_OverallControl.IsMan");
                if (v1 != null)
                {
                    string IsMan = prtptc.Rows[0]["IsMan"].ToString();
                    if (IsMan == "Y")
                    {
                        string manSql = "select * from D_AttacherNMan where code=@usercode";
                        if (DBType == PanDataBaseType.ORACLE)
                        {
                            manSql = manSql.Replace("@", ":");
                        }
                        IPanExternalDbParameters parameters = this.RunServerFunctionObject.DBFunction.CreateParameters();
                        parameters.AddWithValue("usercode", usercode);
                        DataTable orgTable = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, manSql, parameters).Tables[0];
                        if (orgTable.Rows.Count == 0)
                        {
                            code = "01";
                        }
                    }
                    else
                    {
                        code = "01";
                    }
                }

                XmlDocument xmlDoc1 = new XmlDocument();
                xmlDoc1.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");

                XmlNode root = xmlDoc1.DocumentElement;

                XmlOperateCollection.AddXmlAttribute("Code", code, root, xmlDoc1);

                return root.OuterXml;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion


        #region JSON包装器
        /// <summary>
        /// Hashtable二步包装
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="success">成功标志：Y 成功，N 失败</param>
        /// <returns></returns>
        public string Wrapper(object obj, string success = "Y")
        {
            // Serialises a Success and Result pair with Json.NET, formatting every DateTime as
            // yyyy-MM-dd HH:mm:ss. Success is Y by default and N for the asset methods' error
            // replies. Hashtable key order in the output is not fixed.
            Hashtable hs = new Hashtable();
            hs.Add("Success",success);
            hs.Add("Result",obj);
            Newtonsoft.Json.JsonSerializerSettings settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.DateFormatString = "yyyy-MM-dd HH:mm:ss";
            return Newtonsoft.Json.JsonConvert.SerializeObject(hs,settings);
        }
        #endregion
        #endregion 
    }
}
