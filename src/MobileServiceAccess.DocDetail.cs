/*
 * Builds the XML that a mobile client shows for an approval document: the list of document types a
 * user has created, and the detail view of one document. GetDocDetail loads the AD_CheckDoc row,
 * picks the workflow node whose cp_config settings apply, and assembles five XML fragments (field
 * content, approval history, attachments, Nkzd items, node duty text) plus two flags into one
 * NewDataSet root. The content fragment comes from CreateRecordShow, which walks the main part
 * sheet and its child sheets depth-first. For each record it uses CreateDetailPage for the card's
 * own fields and the CreateDoc*CardDataPage methods for budget, settlement and receipt rows.
 * MyDocListGetPromptInfo separately evaluates a node's configured prompt expression against a
 * document, falling back to another node of the same workflow when the given node has no cp_config
 * row.
 */
using System;
using System.Web;
using System.Text;
using System.Data;
using System.Xml;
using System.Web.Services;
using System.Collections.Generic;
using Newtonsoft.Json;

using VelnoNor.WeChatWork;
using VelnoNor;
using PanSchema.DomainObject;
using VelnoNor.Cards;
using VelnoNor.ExternalServiceInterface;
using AlveLix;
using PanSchemaSimpleExpression;
using SelvaNo.Base;
using SelvaNo;

public partial class MobileServiceAccess : PanWebBase
{
    /// <summary>
    /// 获取当前结点上的提示信息
    /// </summary>
    /// <param name="documentId">单据内码id</param>
    /// <param name="workFlowID">流程内码</param>
    /// <param name="nodeId">结点内码</param>
    /// <param name="docTypeName">单据英文名</param>
    /// <returns></returns>
    private string MyDocListGetPromptInfo(string documentId, string workFlowID, ref string nodeId, string docTypeName)
    {
        // Database access for this method goes through this one object; each query below is
        // assembled as SQL text with the node or workflow id appended.
        VelnoNor.Service.RunServerFunctionClass runServerFunction = new VelnoNor.Service.RunServerFunctionClass(HttpContext.Current);
        ////如果当前结点有定义，就执行当前结点的提示
        DataTable dt = runServerFunction.DBFunction.GetCardData("CP_Config", "Cp_Config.NodeCode_xID = " + nodeId);
        // Only the first cp_config row for the node is used; any further rows for the same node
        // are ignored.
        if (dt.Rows.Count > 0)
        {
            DataRow drNodeCode = dt.Rows[0];
            string prompt = System.Convert.ToString(drNodeCode[CP_CONFIG.Field_PromptExpression]);
            // The stored expression is prefixed with ' '+ so it is evaluated as a concatenation
            // that starts from a one-space literal.
            prompt = "' '+" + prompt;


            // The expression is run against the document type's sheet (its main card), so
            // docTypeName must name a type known to PanRoleStructure.
            PanReceiptType drdocType = PanRoleStructure.GetDocType(docTypeName);
            string tableName = drdocType.Sheet.Name;

            ModelExpression o_Model = new ModelExpression();
            object outValue = null;            
            PanExpressionValueType valueType = PanExpressionValueType.Object;
            string strExpErrContent = "";

            // On success outValue holds the result; strExpErrContent may still be filled, and if
            // so the error text is returned instead of the value.
            if (o_Model.RunExpressionBySheetWindowMainCard(tableName,prompt, documentId, false, ref outValue, ref valueType, ref strExpErrContent))
            {
                if (strExpErrContent == "")
                {
                    return System.Convert.ToString(outValue);
                }
                else 
                {
                    return strExpErrContent;             
                }

            }
            else
            {
                // A failed run with no error text returns an empty string, because converting the
                // empty strExpErrContent gives "".
                if (strExpErrContent == "")
                {
                    return System.Convert.ToString(strExpErrContent);
                }
                else
                {
                    // A failed run with error text is reported as the value type's main name, a
                    // full-width colon, then the message.
                    return valueType.MainName() + "：" + strExpErrContent;
                }
            }
        }
        else
        {
            ////如果当前结点没做设置，就取下一结点中最大的一个结点的提示
            string strSQLNodeId = "select min(nodecode_xid) as nodeid,b.NodeType from cp_config a,ad_node b where  a.nodecode_xid = b.id and a.workflowcode_xid = " + workFlowID + " group by b.NodeType order by b.NodeType desc";

            // Among nodes of this workflow that have a cp_config row, the query takes the smallest
            // node id per NodeType and orders the groups by NodeType descending. Example: NodeType
            // 3 with node ids 41 and 44 and NodeType 1 with id 40 gives first row 41.
            DataSet dsnodeid = runServerFunction.DBFunction.DataSetCreate(CommandType.Text, strSQLNodeId);


            // If the workflow has no configured node at all, both branches are skipped and the
            // method ends with an empty string.
            if (dsnodeid.Tables.Count > 0 && dsnodeid.Tables[0].Rows.Count > 0)
            {
                string nodeId2 = dsnodeid.Tables[0].Rows[0]["nodeid"].ToString();
                // nodeId is passed by ref, so the caller receives the substituted node id and can
                // use it for later lookups on this prompt.
                nodeId = nodeId2;//提示信息要用到结点内码，传最大的结点内码
                ////如果当前结点有定义，就执行当前结点的提示
                DataTable dt2 = runServerFunction.DBFunction.GetCardData("CP_Config", "Cp_Config.NodeCode_xID = " + nodeId2);
                // The branch below evaluates the prompt exactly as the first branch does, only for
                // the substituted node.
                if (dt2.Rows.Count > 0)
                {
                    DataRow drNodeCode = dt2.Rows[0];
                    string prompt = System.Convert.ToString(drNodeCode[CP_CONFIG.Field_PromptExpression]);
                    prompt = "' '+" + prompt;
                    PanReceiptType drdocType = PanRoleStructure.GetDocType(docTypeName);
                    string tableName = drdocType.Sheet.Name;
                    ModelExpression o_Model = new ModelExpression();
                    object outValue = null;            
                    PanExpressionValueType valueType = PanExpressionValueType.Object;
                    string strExpErrContent = "";

                    if (o_Model.RunExpressionBySheetWindowMainCard(tableName,prompt, documentId, false, ref outValue, ref valueType, ref strExpErrContent))
                    {
                        if (strExpErrContent == "")
                        {
                            return System.Convert.ToString(outValue);                            
                        }
                        else
                        {
                            return strExpErrContent;                         
                        }
                    }
                    else
                    {
                        if (strExpErrContent =="" )
                        {
                            return System.Convert.ToString(strExpErrContent);
                        }
                        else
                        {
                            return valueType.MainName() + "：" + strExpErrContent;
                        }

                    }
                }
            }
        }
        // Reached only when the fallback query finds a node but its cp_config lookup returns no
        // rows, or finds no node.
        return "";
    }



    #region 单据信息查询

    /// <summary>
    /// 待办箱获取我的单据的单据类型和名称
    /// </summary>
    /// <param name="FromTime">起始日期</param>
    /// <returns></returns>
    public string GetAllMyDocListDocType(string FromTime)
    {
        // Any failure is rethrown as a plain Exception carrying only the original message, so
        // callers cannot catch by the original exception type.
        try
        {
            // FromTime is passed through SqlHelper.getSafeParam before being concatenated into the
            // date filter text.
            FromTime = SqlHelper.getSafeParam(FromTime); 
            decimal uId = RunServerFunctionObject.CurrentUserID;

            string strSQL = "";
            // The two SQL texts differ only in dialect: nvl/length with to_char on Oracle,
            // isnull-style test/len with convert to style 121 otherwise. Both compare the creation
            // date as a 'yyyy-mm-dd' string against FromTime.
            if (DBType == PanDataBaseType.Oracle)
            {
                // The inner join to CP_CONFIG keeps only documents whose workflow has a cp_config
                // row, and DISTINCT collapses the repeats that several config rows per workflow
                // would produce. A missing or empty menu ShowName falls back to the DocType code.
                strSQL = @"SELECT distinct 
                        AD_CheckDoc.DocType
                        ,(case  when  nvl(menutree.ShowName,'N')='N' or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
		                FROM AD_CheckDoc AD_CheckDoc 
                        LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
			            JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		            WHERE AD_CheckDoc.CreateByUserName_xid = " + uId.ToString()+"  \r\n                AND to_char(AD_CheckDoc.DOCCREATETIME,'yyyy-mm-dd') >='"+FromTime+"'";
            }
            else
            {
                strSQL = @"SELECT distinct
                        AD_CheckDoc.DocType
                        ,(case  when  menutree.ShowName is null or len(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS DocTypeShowName
		                FROM AD_CheckDoc AD_CheckDoc 
                        LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType
			            JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		            WHERE AD_CheckDoc.CreateByUserName_xid = " + uId.ToString() + @"
		            AND SubString(convert(VARCHAR, AD_CheckDoc.DOCCREATETIME, 121), 1, 10) >= SubString(convert(VARCHAR, '" + FromTime + "', 121), 1, 10)";
            }

            // Each result row becomes one Rows element with Name and DocTypeShowName attributes;
            // with no rows the fragment is just an empty Table element.
            DataTable dtSheet = GetDataTable(strSQL);

            StringBuilder contentDetail = new StringBuilder();

            contentDetail.Append("<Table>");
            foreach (DataRow drSheet in dtSheet.Rows)
            {
                contentDetail.Append("<Rows Name=\"" + drSheet["DocType"].ToString() + "\" ");
                contentDetail.Append("DocTypeShowName=\"" + drSheet["DocTypeShowName"].ToString() + "\" ");
                contentDetail.Append("/>");
            }
            contentDetail.Append("</Table>");

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode xmlNodeDocument = xmlDocument.DocumentElement;

            // The Table fragment is handed to XmlOperateCollection.AddXmlAttribute under the name
            // MobileAllMyDocListDocType on the NewDataSet root, and the root's outer XML is the
            // return value.
            XmlOperateCollection.AddXmlAttribute("MobileAllMyDocListDocType", contentDetail.ToString(), xmlNodeDocument, xmlDocument);

            return xmlNodeDocument.OuterXml;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }



    /// <summary>
    /// 单据查询
    /// </summary>
    /// <returns></returns>
    public string GetDocDetail(string CheckDocId, string NodeId, bool IsTodoList)
    {
        // Both ids pass through SqlHelper.getSafeParam before use; CheckDocId must then parse as a
        // decimal, or Convert.ToDecimal throws and the outer catch rethrows the message.
        CheckDocId = SqlHelper.getSafeParam(CheckDocId);
        NodeId = SqlHelper.getSafeParam(NodeId);
        try
        {

            // The CheckDoc id addresses the approval record; the business record is reached
            // through its DocumentID and DocType, and DocumentID, NextNode_xID and WorkFlow_xID
            // are read with .Value, so they must be set.
            AD_CHECKDOC checkdoc = (AD_CHECKDOC)RunServerFunctionObject.DBFunction.Select("AD_CheckDoc", Convert.ToDecimal(CheckDocId));
            if (checkdoc == null) { throw new Exception("单据不存在！"); }

            decimal recordid = checkdoc.DocumentID.Value;
            string cardname = checkdoc.DocType;
            decimal nodeCode = checkdoc.NextNode_xID.Value;
            // By default the node is the document's next node; outside the to-do list a non-empty
            // NodeId replaces it, so field lists, the CA flag and duty text come from that node
            // instead.
            if (!IsTodoList && NodeId.Length > 0)
            {
                nodeCode = Convert.ToDecimal(NodeId);//快速打印只打印当前结点
            }

            PanReceiptType drdocType = PanRoleStructure.GetDocType(cardname);
            string tableName = drdocType.Sheet.Name;
            DataSet ds = null;

            // A failed first load of the sheet data is tried once more with the same arguments; a
            // second failure propagates to the outer catch.
            try
            {
                ds = RunServerFunctionObject.DBFunction.GetSheetData(tableName, recordid);
            }
            catch
            {
                ds = RunServerFunctionObject.DBFunction.GetSheetData(tableName, recordid);

            }
            // ad_node.isneedca decides the ISNeedCa flag sent to the client; ExecuteScalar must
            // return a value here because ToString is called on it directly.
            string qs_yuliu = "select isneedca from ad_node where id=" + nodeCode;
            string iscaValue = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, qs_yuliu).ToString();
            // A node needing CA still yields "N" when the current user's d_user.iscancelca is "Y";
            // a null iscancelca is read as "N" through isnull on other databases and nvl on
            // Oracle.
            if (iscaValue == "Y")
            {
                string fifIsNull = "isnull";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    fifIsNull = "nvl";
                }
                string qs_yuliu2 = "select  " + fifIsNull + "(iscancelca,'N')  from d_user where id=" + RunServerFunctionObject.CurrentUserID.ToString();
                string isCancelCAValue = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, qs_yuliu2).ToString();
                if (isCancelCAValue == "Y")
                    iscaValue = "N";
            }

            // fieldList holds the node's XML field configuration and IsSupervise a flag; when the
            // node has no cp_config row both stay empty, and an empty field list makes every card
            // render no fields.
            string strField = "select fieldList,IsSupervise from cp_config where nodecode_xid = "+ nodeCode.ToString();
            DataSet dsField = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strField);
            string xmlFieldList = "";
            string isSupervise = "";
            if (dsField.Tables.Count > 0)
            {
                if (dsField.Tables[0].Rows.Count > 0)
                {
                    xmlFieldList = dsField.Tables[0].Rows[0][0].ToString();
                    isSupervise = dsField.Tables[0].Rows[0][1].ToString();
                }
            }

            // The content starts from the main part sheet with no parent id, so all of its rows
            // are rendered, each followed by its child sheets.
            PanPartSheets partSheetMain = drdocType.Sheet.GetMainPartSheet();
            StringBuilder contentDetail = new StringBuilder();
            contentDetail.Append("<DocContent>");
            CreateRecordShow(partSheetMain, ds, xmlFieldList, null, ref contentDetail);
            contentDetail.Append("</DocContent>");

            // Approval history for every CheckDoc of this document type and record, ordered by
            // approval time; title, user and result are escaped with SecurityElement.Escape, and
            // the time is formatted as yyyy-MM-dd HH:mm:ss.
            string strCheck = "select i.*,u.name as username from ad_checkinfo i,ad_checkdoc d, d_user u where i.approveduser_xid=u.id and i.sheetpointer_xid=d.id and d.doctype='" + cardname + "' and d.documentid = '" + recordid + "' order by approvedtime";
            StringBuilder checkInfo = new StringBuilder();
            checkInfo.Append("<CheckInfo>");
            DataSet dsCheck = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strCheck);
            if (dsCheck.Tables.Count > 0)
            {
                foreach (DataRow drCheck in dsCheck.Tables[0].Rows)
                {
                    string checkTitle = drCheck["approvedtitle"].ToString();
                    string checkUser = drCheck["username"].ToString();
                    string checkResult = drCheck["checkresult"].ToString();
                    string checkTime = Convert.ToDateTime(drCheck["approvedtime"]).ToString("yyyy-MM-dd HH:mm:ss");
                    checkInfo.Append("<Row><CheckTitle>" + System.Security.SecurityElement.Escape(checkTitle) + "</CheckTitle><CheckUser>" + System.Security.SecurityElement.Escape(checkUser) + "</CheckUser><CheckResult>" + System.Security.SecurityElement.Escape(checkResult) + "</CheckResult><CheckTime>" + checkTime + "</CheckTime></Row>");
                }

                // After the history, one pending row is added when the document currently has
                // assigned approvers: its title is the next node's DOCSTATUS and its user is all
                // assigned names joined with commas, e.g. "Li,Wang" from rows Li and Wang.
                string waitSql = string.Format(@"select n.DOCSTATUS,u.NAME from AD_CHECKDOC cd
                                join AD_NODE n on cd.NEXTNODE_XID = n.ID
                                join AD_CHECKUSER cu on cu.CHECKDOCID_XID=cd.ID
                                join D_USER u on cu.TOUSER_XID = u.ID
                                where cd.DOCUMENTID={0} and cd.doctype='{1}'", recordid, cardname);
                // Only the first row's DOCSTATUS is used for the title, since every row comes from
                // the same CheckDoc join.
                DataTable waitCheck = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, waitSql).Tables[0];
                
                if (waitCheck.Rows.Count > 0)
                {
                    string waitUser = "";
                    foreach (DataRow dr in waitCheck.Rows)
                    {
                        waitUser += dr["NAME"]+",";
                    }
                    // The pending row's result is the fixed text 待审 and its time is left empty.
                    checkInfo.Append("<Row><CheckTitle>" + waitCheck.Rows[0]["DOCSTATUS"].ToString() + "</CheckTitle><CheckUser>" + waitUser.TrimEnd(',') + "</CheckUser><CheckResult>" + "待审"  + "</CheckResult><CheckTime>" + "" + "</CheckTime></Row>");
                }
                
            }
            checkInfo.Append("</CheckInfo>");
            StringBuilder attacher = new StringBuilder();
            attacher.Append("<Attacher>");
            // Attachments of the main card's record that are not discarded; the SQL replaces & in
            // docname with &amp; so the name can sit inside the XML text.
            string strAttacher = "select id,replace(docname,'&','&amp;') docname,doctype,recordid,systemupload   from Attacher  where recordid='" + recordid + "' and cardname='" + partSheetMain.Card.Name + "' and discard='N'";
            DataSet dsAttacher = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strAttacher);
            if (dsAttacher.Tables.Count > 0)
            {
                foreach (DataRow drAttacher in dsAttacher.Tables[0].Rows)
                {
                    attacher.Append("<Row><RecordId>" + drAttacher["recordid"].ToString() + "</RecordId><AttacherID>" + drAttacher["id"].ToString() + "</AttacherID><AttacherName>" + drAttacher["docname"].ToString() + "</AttacherName><DocType>" + drAttacher["doctype"].ToString() + "</DocType><SystemUpload>" + drAttacher["systemupload"].ToString() + "</SystemUpload></Row>");
                }
            }
            attacher.Append("</Attacher>");

            decimal WorkFlowID = checkdoc.WorkFlow_xID.Value;

            StringBuilder nkzd = new StringBuilder();
            nkzd.Append("<Nkzd>");
            // Nkzd rows start with non-discarded attachments stored against the workflow record
            // (cardname AD_WorkFlow), followed by published articles from GetNewNKZDList.
            string strnkzd = "select id,docname,doctype,recordid   from Attacher  where recordid='" + WorkFlowID + "' and cardname='AD_WorkFlow' and discard='N'";
            DataSet dsnkzd = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strnkzd);
            if (dsnkzd.Tables.Count > 0)
            {
                foreach (DataRow drnkzd in dsnkzd.Tables[0].Rows)
                {
                    nkzd.Append("<Row><RecordId>" + drnkzd["recordid"].ToString() + "</RecordId><AttacherID>" + drnkzd["id"].ToString() + "</AttacherID><AttacherName>" + drnkzd["docname"].ToString() + "</AttacherName><DocType>" + drnkzd["doctype"].ToString() + "</DocType></Row>");
                }
            }
            nkzd.Append(GetNewNKZDList(recordid, WorkFlowID));
            nkzd.Append("</Nkzd>");

            StringBuilder dutyDes = new StringBuilder();
            dutyDes.Append("<DutyDes>");
            // The duty description of the chosen node is wrapped as ApproveRisk inside DutyDes.
            string strdutyDes = "select DUTYDES from ad_node where ID=" + nodeCode;
            DataSet dsdutyDes = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strdutyDes);
            if (dsdutyDes.Tables.Count > 0)
            {
                dutyDes.Append("<ApproveRisk>" + dsdutyDes.Tables[0].Rows[0]["DUTYDES"].ToString() + "</ApproveRisk>");
            }
            dutyDes.Append("</DutyDes>");
            // Each section left holding only its opening and closing tags is cleared to an empty
            // string. Example: "<DocContent></DocContent>" is 25 characters, so content of length
            // 25 means no records were rendered.
            if (contentDetail.Length > "<DocContent></DocContent>".Length)
            {
            }
            else
            {
                contentDetail.Length = 0;
                contentDetail.Append("");
            }
            // An empty CheckInfo section is 23 characters, an empty Attacher section 21, Nkzd 13
            // and DutyDes 19; any section at exactly that length is emptied.
            if (checkInfo.Length > "<CheckInfo></CheckInfo>".Length)
            {
            }
            else
            {
                checkInfo.Length = 0;
                checkInfo.Append("");
            }
            if (attacher.Length > "<Attacher></Attacher>".Length)
            {
            }
            else
            {
                attacher.Length = 0;
                attacher.Append("");
            }
            if (nkzd.Length > "<Nkzd></Nkzd>".Length)
            {
            }
            else
            {
                nkzd.Length = 0;
                nkzd.Append("");
            }
            if (dutyDes.Length > "<DutyDes></DutyDes>".Length)
            {
            }
            else
            {
                dutyDes.Length = 0;
                dutyDes.Append("");
            }

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode xmlNodeDocument = xmlDocument.DocumentElement;

            // The seven values are added to the NewDataSet root in a fixed order through
            // XmlOperateCollection.AddXmlAttribute; empty sections are still added, with an empty
            // string.
            XmlOperateCollection.AddXmlAttribute("DocContent", contentDetail.ToString(), xmlNodeDocument, xmlDocument);
            XmlOperateCollection.AddXmlAttribute("CheckInfo", checkInfo.ToString(), xmlNodeDocument, xmlDocument);
            XmlOperateCollection.AddXmlAttribute("Attacher", attacher.ToString(), xmlNodeDocument, xmlDocument);
            XmlOperateCollection.AddXmlAttribute("Nkzd", nkzd.ToString(), xmlNodeDocument, xmlDocument);
            XmlOperateCollection.AddXmlAttribute("DutyDes", dutyDes.ToString(), xmlNodeDocument, xmlDocument);
            XmlOperateCollection.AddXmlAttribute("ISNeedCa", iscaValue, xmlNodeDocument, xmlDocument);
            XmlOperateCollection.AddXmlAttribute("IsSupervise", isSupervise, xmlNodeDocument, xmlDocument);

            return xmlNodeDocument.OuterXml;
        }
        catch (Exception ex)
        {
            // As in the type list query, any failure reaches the caller as a new Exception holding
            // only the message.
            throw new Exception(ex.Message);
        }
    }



    /// <summary>
    /// Returns Row elements for published ZS_InstRepo_Article entries linked to the workflow, in
    /// the same RecordId/AttacherID/AttacherName/DocType shape as the attachment rows, so
    /// GetDocDetail can append them inside Nkzd.
    /// </summary>
    private string GetNewNKZDList(decimal documentID, decimal workflowID)
    {
        // FlowIds is searched as text for the workflow id, CHARINDEX on other databases and instr
        // on Oracle; for example FlowIds "5,12" matches workflow 12.
        string strSQL = string.Format(@"SELECT 
	                        A.Id,A.Title
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and CHARINDEX('{0}',FlowIds) >0", workflowID.ToString());

        if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
        {
            strSQL = string.Format(@"SELECT 
	                        A.Id,A.Title
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and instr(FlowIds,'{0}') >0", workflowID.ToString());
            
        }
        DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL);

        // Tables[0] is read directly, so the query must return a result table.
        DataTable dt = ds.Tables[0];
        StringBuilder detail = new StringBuilder();

        foreach (DataRow dr in dt.Rows)
        {
            // RecordId carries the document id rather than the article id; the article id goes
            // into AttacherID behind a $_ prefix, the title gets .htm appended, and DocType is
            // fixed to .HTM. For article 7 titled Rules this gives AttacherID $_7 and name
            // Rules.htm.
            detail.Append("<Row><RecordId>" + documentID.ToString() + "</RecordId><AttacherID>" + "$_" + dr["id"].ToString() + "</AttacherID><AttacherName>" + dr["title"].ToString() + ".htm</AttacherName><DocType>" + ".HTM" + "</DocType></Row>");
        }
        return detail.ToString();
    }



    /// <summary>
    /// 生成界面显示内容
    /// </summary>
    /// <param name="partSheet"></param>
    /// <param name="ds"></param>
    /// <param name="xmlFieldList"></param>
    /// <param name="parentRecordId"></param>
    /// <param name="contentDetail"></param>
    private void CreateRecordShow(PanPartSheets partSheet, DataSet ds, string xmlFieldList,
        decimal? parentRecordId, ref StringBuilder contentDetail)
    {
        // A part sheet whose card has no table in the DataSet adds nothing, and neither do its
        // children.
        DataTable dt = ds.Tables[partSheet.Card.Name];

        if (dt != null)
        {
            // The main sheet is called with a null parent and takes every row; child sheets keep
            // only rows whose sheetpointer_xid equals the parent record's id.
            string filter = parentRecordId == null ? "" : "sheetpointer_xid = " + parentRecordId.ToString();
            DataRow[] rows = dt.Select(filter);
            foreach (DataRow row in rows)
            {
                // Only the main sheet's rows are rendered with isMainCard true, which makes
                // CreateDetailPage drop fields whose value is DBNull.
                contentDetail.Append(CreateDetailPage(partSheet.Card, xmlFieldList, row, parentRecordId == null));

                List<PanPartSheets> childPartSheets = partSheet.GetChildPartSheets();
                decimal recordId = Convert.ToDecimal(row[partSheet.Card.IdField.Name]);
                // Children are rendered right after their parent row and before its budget,
                // settlement and receipt blocks, so the output is depth-first: parent, its
                // children (recursively), then the parent's extra pages.
                foreach (PanPartSheets ps in childPartSheets)
                {
                    CreateRecordShow(ps, ds, xmlFieldList, recordId, ref contentDetail);
                }
                // The extra pages are keyed by the row's ID column, while the child filter uses
                // the card's IdField name.
                contentDetail.Append(CreateDocPayCardDataPage(partSheet.Card, row["ID"].ToString()));
                contentDetail.Append(CreateDocSettlmentInfoCardDataPage(partSheet.Card, row["ID"].ToString()));
                contentDetail.Append(CreateDocReceiptInfoCardDataPage(partSheet.Card, row["ID"].ToString()));
            }
        }
    }

    /// <summary>
    /// 创建EXT详细内容表单
    /// </summary>
    /// <param name="card"></param>
    /// <param name="xmlFieldList"></param>
    /// <param name="row"></param>
    /// <param name="isMainCard"></param>
    /// <returns></returns>
    public string CreateDetailPage(PanCard card, string xmlFieldList, DataRow row, bool isMainCard)
    {
        // Produces one Rows element (title plus ContentBody) for a record, or an empty string when
        // no field produced a row.
        string contentTitleName = "";
        StringBuilder contentDetailBody = new StringBuilder();

        string tableName = card.Name;
        // The configured fields for this card come from the node's field-list XML; the entry keyed
        // by the card name is the section title, not a field.
        Dictionary<string, string> dicFiledList = LoadXmlTableName(xmlFieldList, tableName);

        foreach (var filedKey in dicFiledList.Keys)
        {
            if (filedKey == tableName)
            {
                contentTitleName = dicFiledList[filedKey];
                continue;
            }
            // An IsMessage entry is never rendered as a field.
            if (filedKey == "IsMessage") { continue; }
            string strFieldChName = dicFiledList[filedKey];
            PanCardField field = card.GetFieldByName(filedKey);
            // On the main card a DBNull field is left out entirely; on child cards it still
            // produces a row with an empty value.
            if (isMainCard && DBNull.Value.Equals(row[filedKey])) { continue; }
            string fieldShowValue = PanCardFieldValueToShowString(row[filedKey], field);
            // Bank numbers are masked: on After_SettlementInfo the userbankno field, on every
            // other table the bankno field, compared case-insensitively.
            if ((tableName == "After_SettlementInfo" && filedKey.ToLower() == "userbankno") || (tableName != "After_SettlementInfo" && filedKey.ToLower() == "bankno"))
            {
                if (fieldShowValue != null && fieldShowValue.Length > 0)
                {
                    string fieldShowValue2 = fieldShowValue;
                    // All but the last four characters are kept and the last four replaced by
                    // ****, e.g. 6222001234 becomes 622200****; a value of four characters or
                    // fewer becomes just ****.
                    if (fieldShowValue2.Length > 4)
                        fieldShowValue2 = fieldShowValue2.Substring(0, fieldShowValue2.Length - 4) + "****";
                    else
                        fieldShowValue2 = "****";
                    fieldShowValue = fieldShowValue2;
                }
            }


            if (fieldShowValue != null && fieldShowValue.Length > 0)
            {
                // Non-empty values are escaped with SecurityElement.Escape; the heading text is
                // inserted as given.
                contentDetailBody.Append("<Row><ContentHead>" + strFieldChName + "</ContentHead><ContentValue>" + System.Security.SecurityElement.Escape(fieldShowValue) + "</ContentValue></Row>");

                // When a MobileSvr object is registered in PanEnvironment, it may append more
                // content for this field after its row.
                MobileInterface o_mobileInterface = (MobileInterface)PanEnvironment.GetObjectDef("MobileSvr");
                if (o_mobileInterface != null)
                {
                    o_mobileInterface.CreateDetailPage_AppendContent(tableName, filedKey, row, card, ref contentDetailBody);
                }
            }
            else
            {
                // An empty converted value still yields a row with the heading and an empty
                // ContentValue.
                contentDetailBody.Append("<Row><ContentHead>" + strFieldChName + "</ContentHead><ContentValue>" + "" + "</ContentValue></Row>");
            }
        }
        StringBuilder contentDetail = new StringBuilder();
        // If the field list named no fields for this card, or every field was skipped, no Rows
        // element is produced, even when a title was found.
        if (contentDetailBody.Length > 0)
        {
            contentDetail.Append("<Rows><ContentTitle>" + contentTitleName + "</ContentTitle><ContentBody>" + contentDetailBody.ToString() + "</ContentBody></Rows>");
        }
        return contentDetail.ToString();
    }

    /// <summary>
    /// 将字段值翻译为用于UI显示的字符串
    /// </summary>
    /// <param name="Obj">字段值</param>
    /// <param name="field">字段定义</param>
    /// <returns>用于UI显示的字符串</returns>
    public static string PanCardFieldValueToShowString(object Obj, PanCardField field)
    {
        // Null and DBNull values give an empty string without looking at the field type; field
        // must not be null otherwise.
        string retValue = "";

        if (!Check.IsNullOrDBNull(Obj))
        {
            switch (field.Type)
            {
                case PanCardFieldType.LogicalValue:
                    // A logical value is compared with "Y" through StringProecss.IsSame and shown
                    // as 是; anything else is shown as 否.
                    if (StringProecss.IsSame(Obj.ToString(), "Y", true))
                    {
                        retValue = "是";
                    }
                    else
                    {
                        retValue = "否";
                    }
                    break;
                case PanCardFieldType.Date:
                    // Date and date-time values are cast straight to DateTime, so the column must
                    // already hold a DateTime object.
                    retValue = ((DateTime)Obj).ToString("yyyy-MM-dd");
                    break;
                case PanCardFieldType.DateAndTime:
                    retValue = ((DateTime)Obj).ToString("yyyy-MM-dd HH:mm:ss");
                    break;

                case PanCardFieldType.AsciiString:
                case PanCardFieldType.WideCharString:
                    retValue = Obj.ToString();
                    break;
                case PanCardFieldType.Integer:
                case PanCardFieldType.Decimal:
                case PanCardFieldType.ObjectReference:
                    // Any positive scale prints exactly two decimals, e.g. a field with Decimal 4
                    // holding 3.14159 shows 3.14; with scale 0 the raw ToString text is kept.
                    if (field.Decimal > 0) retValue = Convert.ToDecimal(Obj.ToString()).ToString("F2");
                    else retValue = Obj.ToString();
                    break;
                case PanCardFieldType.SingleLineBlob:
                default:
                    retValue = Obj.ToString();
                    break;
            }
        }

        return retValue;
    }
    /// <summary>
    /// 对XML内容处理，只获取表相关部分
    /// </summary>
    /// <param name="xmlString"></param>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public Dictionary<string, string> LoadXmlTableName(string xmlString, string tableName)
    {
        // Returns an empty dictionary for an empty or "undefined" input, or when no matching card
        // element or no child elements are found.
        Dictionary<string, string> FieldList = new Dictionary<string, string>();

        if (xmlString != "undefined" && xmlString != "")
        {
            XmlDocument xmldoc = new XmlDocument();
            // With XmlResolver set to null the parser resolves no external resources while loading
            // the field list.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(xmlString);
            // The XPath finds the first card element anywhere in the document whose enname equals
            // the table name.
            XmlNode xmlNode = xmldoc.DocumentElement.SelectSingleNode("//card[@enname='" + tableName + "']");
            if (xmlNode != null && xmlNode.ChildNodes.Count > 0)
            {
                // The card's enname maps to its name (used as the section title), and each child's
                // enname maps to its chname; Dictionary.Add throws if two children share an enname
                // or a child reuses the card's enname.
                FieldList.Add(xmlNode.Attributes["enname"].Value, xmlNode.Attributes["name"].Value);
                foreach (XmlNode node in xmlNode.ChildNodes)
                {
                    FieldList.Add(node.Attributes["enname"].Value, node.Attributes["chname"].Value);
                }
            }
        }
        return FieldList;

    }


    /// <summary>
    /// 创建EXT详细内容表单
    /// </summary>
    /// <param name="card"></param>
    /// <param name="docID"></param>
    /// <returns></returns>
    private string CreateDocApplyCardDataPage(PanCard card, string docID)
    {
        // Renders each budget application row of this document through CreateDetailPage2 with a
        // fixed column-to-heading map under the Rate_DocBudgetApply name; no rows give an empty
        // string. In this code it is reached only from CreateDocPayCardDataPage.
        StringBuilder contentDetail = new StringBuilder();
        string tableName = card.Name;
        // Applications are matched by the main document's table name and id, and the joins bring
        // in budget account, cost item, finance account and funding source names, in ID order.
        string strSQL = @"select c.budgetcode, c.ysdm,c.budgetamount,d.frozenremain,d.applyamount, i.fcostsitemn as fcostsitem,il.fcostsitemln as fcostsiteml ,fc.name as financeaccount,pl.valuename budgetsource,c.isczzj,c.iscenter,c.isprovince,c.fiscalbudgetid
from rate_docbudgetapply d 
left join Rate_Budgetaccount c on c.id=d.budgetid_xid
left join d_Financecostsitem i on i.id=c.fcostsitem_xid
left join d_financecostsiteml il on il.id=c.fcostsiteml_xid
left join d_financeaccount fc on fc.id=c.financeaccount_xid
left join d_parameter_line pl on pl.id=c.budgetsource_xid
where d.maindoctablename='" + tableName + "' and d.maindocid=" + docID + " order by d.ID asc";

        DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL).Tables[0];
        if (dt != null && dt.Rows.Count > 0)
        {
            string enname = "Rate_DocBudgetApply";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(enname, "预算申请信息");
            dic.Add("budgetcode", "预算编号");
            dic.Add("ysdm", "预算代码");
            dic.Add("budgetamount", "预算金额");
            dic.Add("frozenremain", "可用余额");
            dic.Add("applyamount", "用款金额");
            dic.Add("fcostsitem", "项目类别");
            dic.Add("fcostsiteml", "项目名称");
            dic.Add("financeaccount", "资金用途");
            dic.Add("budgetsource", "资金来源");
            dic.Add("isczzj", "财政");
            dic.Add("iscenter", "中央");
            dic.Add("isprovince", "省级");
            dic.Add("fiscalbudgetid", "指标文号");
            foreach (DataRow dr in dt.Rows)
            {
                contentDetail.Append(CreateDetailPage2(enname, dic, dr));
            }
        }
        return contentDetail.ToString();

    }

    /// <summary>
    /// 创建EXT详细内容表单
    /// </summary>
    /// <param name="card"></param>
    /// <param name="docID"></param>
    /// <returns></returns>
    private string CreateDocPayCardDataPage(PanCard card, string docID)
    {
        // Renders budget payment rows for this document; when there are none, it returns the
        // budget application view for the same document instead.
        StringBuilder contentDetail = new StringBuilder();
        string tableName = card.Name;
        string strSQL = @"select d.maindoctablename,d.maindocid,c.budgetcode, c.ysdm,c.budgetamount,d.applyamount,p.payamount,p.ispayall, i.fcostsitemn as fcostsitem,il.fcostsitemln as fcostsiteml ,fc.name as financeaccount,pl.valuename budgetsource,c.isczzj,c.iscenter,c.isprovince,c.fiscalbudgetid
from rate_docbudgetpay p 
left join rate_docbudgetapply d on d.id  =p.docbudgetapplyid_xid
left join Rate_Budgetaccount c on c.id=d.budgetid_xid
left join d_Financecostsitem i on i.id=c.fcostsitem_xid
left join d_financecostsiteml il on il.id=c.fcostsiteml_xid
left join d_financeaccount fc on fc.id=c.financeaccount_xid
left join d_parameter_line pl on pl.id=c.budgetsource_xid
where p.paymaindoctablename='" + tableName + "' and p.paymaindocid=" + docID + " order by p.ID asc";

        DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL).Tables[0];
        if (dt != null && dt.Rows.Count > 0)
        {
            string enname = "Rate_DocBudgetPay";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(enname, "预算支付信息");
            dic.Add("budgetcode", "预算编号");
            dic.Add("ysdm", "预算代码");
            dic.Add("budgetamount", "预算总额");
            dic.Add("applyamount", "事前申请金额");
            dic.Add("payamount", "本次报销金额");
            dic.Add("ispayall", "是否末次报销");
            dic.Add("fcostsitem", "项目类别");
            dic.Add("fcostsiteml", "项目名称");
            dic.Add("financeaccount", "资金用途");
            dic.Add("budgetsource", "资金来源");
            dic.Add("isczzj", "财政");
            dic.Add("iscenter", "中央");
            dic.Add("isprovince", "省级");
            dic.Add("fiscalbudgetid", "指标文号");
            foreach (DataRow dr in dt.Rows)
            {
                // A payment row whose application belongs to this same document, compared
                // case-insensitively on table name and exactly on id, makes the method return the
                // application view, discarding payment rows rendered so far.
                if (dr["maindoctablename"].ToString().ToUpper() == card.Name.ToUpper() && dr["maindocid"].ToString() == docID)
                {
                    return CreateDocApplyCardDataPage(card, docID);
                }
                contentDetail.Append(CreateDetailPage2(enname, dic, dr));
            }
        }
        else
        {
            return CreateDocApplyCardDataPage(card, docID);
        }
        return contentDetail.ToString();

    }

    /// <summary>
    /// 报销票据信息
    /// </summary>
    /// <param name="card"></param>
    /// <param name="docID"></param>
    /// <returns></returns>
    private string CreateDocReceiptInfoCardDataPage(PanCard card, string docID)
    {
        // Renders the receipt numbers, amounts and remarks recorded against this document, in ID
        // order, through CreateDetailPage2; no receipts give an empty string.
        StringBuilder contentDetail = new StringBuilder();
        string tableName = card.Name;
        string strSQL = @"select i.receiptno,i.receiptamount,i.remark
from after_receiptinfo i
where i.doctablename='" + tableName + "' and i.docid=" + docID + " order by i.ID asc";

        DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL).Tables[0];
        if (dt != null && dt.Rows.Count > 0)
        {
            string enname = "After_ReceiptInfo";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(enname, "报销票据信息");
            dic.Add("receiptno", "票据号码");
            dic.Add("receiptamount", "票据金额");
            dic.Add("remark", "备注说明");
            foreach (DataRow dr in dt.Rows)
            {
                contentDetail.Append(CreateDetailPage2(enname, dic, dr));
            }
        }

        return contentDetail.ToString();

    }

    /// <summary>
    /// 创建EXT详细内容表单
    /// </summary>
    /// <param name="card"></param>
    /// <param name="docID"></param>
    /// <returns></returns>
    private string CreateDocSettlmentInfoCardDataPage(PanCard card, string docID)
    {
        // Renders the settlement rows of this document: payment method name, amount, payee and
        // both bank name/number pairs, each through CreateDetailPage2 with fixed headings; no rows
        // give an empty string.
        StringBuilder contentDetail = new StringBuilder();
        string tableName = card.Name;
        // The payment method shown is the parameter line's valuename looked up through payway_xid.
        string strSQL = @"select pl.valuename as payway,i.amount,i.bankaccount,i.userbankname,i.userbankno,i.payee, i.bankname,i.bankno
from after_settlementinfo i
left join d_parameter_line pl on pl.id=i.payway_xid
left join d_user u on u.id=i.financecode_xid
left join d_payee e on e.id=i.payeecode_xid
where i.doctablename='" + tableName + "' and i.docid=" + docID + " order by i.ID asc";

        DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSQL).Tables[0];
        if (dt != null && dt.Rows.Count > 0)
        {
            // The section is labelled After_SettlementInfo, the same table name CreateDetailPage
            // checks when choosing which bank number field to mask.
            string enname = "After_SettlementInfo";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add(enname, "报销支付信息");
            dic.Add("payway", "支付方式");
            dic.Add("amount", "支付金额");
            dic.Add("bankaccount", "收款人");
            dic.Add("userbankname", "开户行");
            dic.Add("userbankno", "银行账号");
            dic.Add("payee", "单位名称");
            dic.Add("bankname", "开户行");
            dic.Add("bankno", "银行账号");
            foreach (DataRow dr in dt.Rows)
            {
                contentDetail.Append(CreateDetailPage2(enname, dic, dr));
            }
        }

        return contentDetail.ToString();
    }
    #endregion
}
