/*
 * Supplies the data behind mobile approval pages: paged to-do, done, my-documents and notice
 * lists, a document's detail record with its approval history and attachments, roll-back node
 * choices, and evaluation of configured expressions against a document's main card. Every query
 * goes through RunServerFunctionObject, which only the parameterised constructor sets, and SQL
 * text is chosen per database dialect by checking DBType. Detail display is driven by an XML field
 * template: LoadXmlTableName turns it into a name-to-label map, CreateDetailPageInfo turns that
 * map into title and column headers, and CreateDetailPageList turns one data row into display
 * strings. Each list method pairs with a TotalNum method whose count the caller passes back in to
 * size the row window.
 */
using SelvaNo;
using SelvaNo.Base;
using Nullables;
using PanSchema.DomainObject;
using VelnoNor.Framework;
using VelnoNor.Models.Accessory;
using VelnoNor.Server;
using VelnoNor.Utils;
using VelnoNor.WeChatWork.Models;
using VelnoNorSimpleExpression = PanSchemaSimpleExpression;
using AlveLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace VelnoNor.WeChatWork
{
    /// <summary>
    /// The injected function object is the only instance state; database access, the current user's
    /// id and roles, and the dialect checks all read it.
    /// </summary>
    public class WeChatWorkAccess
    {
        /// <summary>
        /// 用于处理数据的实现类
        /// </summary>
        private PanServerExternalFunction.InterfaceRunServerFunction RunServerFunctionObject;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public WeChatWorkAccess()
        {

        }

        /// <summary>
        /// 带参构造函数。
        /// </summary>
        /// <param name="runServerFunction">用于处理数据的实现类</param>
        public WeChatWorkAccess(PanServerExternalFunction.InterfaceRunServerFunction runServerFunction)
        {
            // Methods that query the database dereference this object, so an instance built with
            // the parameterless constructor can still use the template and formatting helpers,
            // which never touch it, but not the query methods.
            RunServerFunctionObject = runServerFunction;
        }

        /// <summary>
        /// 将数据对象转换为界面显示的字符串
        /// </summary>
        /// <param name="Obj">数据对象</param>
        /// <param name="field">列项</param>
        /// <returns></returns>
        public static string PanCardFieldValueToShowString(object Obj, PanCardField field)
        {
            // Null and DBNull both yield this empty string, so callers cannot tell a missing value
            // from an empty text value.
            string ValueStr = "";
            if (!AlveLix.Check.IsNullOrDBNull(Obj))
            {
                // The field's declared type, not the runtime type of Obj, picks the formatting. A
                // value whose runtime type does not match, such as a string stored in a Date
                // field, fails at the cast below.
                switch (field.Type)
                {
                    case PanCardFieldType.BitOption: //FBitOption;//0-选择

                        // Only a value matching "Y" under StringProecss.IsSame (called with true
                        // as its third argument) shows as 是. Every other non-null value, including
                        // "N" and an empty string, shows as 否.
                        if (AlveLix.StringProecss.IsSame(Obj.ToString(), "Y", true))
                        {
                            ValueStr = "是";
                        }
                        else
                        {
                            ValueStr = "否";
                        }

                        break;
                    case PanCardFieldType.Date: //FDate;

                        // Date fields drop the time part and Time fields keep it to the second.
                        // Both casts throw InvalidCastException when Obj is not a DateTime.
                        ValueStr = ((DateTime)Obj).ToString("yyyy-MM-dd");
                        break;
                    case PanCardFieldType.Time: //FTime;

                        ValueStr = ((DateTime)Obj).ToString("yyyy-MM-dd HH:mm:ss");
                        break;

                    // String has no statements of its own, so it falls through to the Int case and
                    // is shown by plain ToString.
                    case PanCardFieldType.String://FString;
                        

                    case PanCardFieldType.Int://FInt;
                        ValueStr = Obj.ToString();
                        break;

                    case PanCardFieldType.Decimal://FDecimal;                      
                    case PanCardFieldType.Option://FOption;
                    case PanCardFieldType.Binary://FBinary;
                        // When field.Decimal is positive the value is parsed back from its text
                        // and shown with exactly two places, whatever positive number Decimal
                        // holds: 3.456 becomes "3.46" and 5 becomes "5.00". With Decimal zero or
                        // less the raw text is kept.
                        if (field.Decimal > 0)
                            ValueStr = Convert.ToDecimal(Obj.ToString()).ToString("F2");
                        else
                            ValueStr = Obj.ToString();
                        break;

                    // The Null field type and any type not listed above also use plain ToString.
                    case PanCardFieldType.Null://FNull,
                    default:
                        ValueStr = Obj.ToString();
                        break;
                }
            }
            return ValueStr;
        }

        /// <summary>
        /// 根据CARD和XML模板中的字段定义，创建PageContent对象
        /// </summary>
        /// <param name="card">CARD对象</param>
        /// <param name="xmlFieldList">XML模板</param>
        /// <param name="pageContent">PageContent对象</param>
        public void CreateDetailPageInfo(PanCard card,string xmlFieldList,ref PageDocContent pageContent)
        {
            // The card's Name is both the XPath key into the template and the key of the map entry
            // that carries the section title.
            string cardName = card.Name;

            // With an empty or "undefined" template, or no matching card element, the map is
            // empty: the title is left as it was and no columns are added.
            Dictionary<string, string> cardXmlTableDic = LoadXmlTableName(xmlFieldList, cardName);
            foreach (string fieldName in cardXmlTableDic.Keys)
            {
                // LoadXmlTableName adds the card entry first, with the card's display name as its
                // value; that value becomes the section title here instead of a column.
                if (fieldName == cardName) //第一个放表头信息
                {
                    pageContent.title = cardXmlTableDic[fieldName];
                    continue;
                }
                else if(fieldName=="IsMessage")  //第一个值是判断是否消息的值，不用判断要去掉
                {
                    continue;
                }

                // Every remaining entry becomes a header keyed by field name with its label as
                // value, in the order the map enumerates. CreateDetailPageList emits row values
                // with the same keys, so headers and cells line up by name.
                string xDes = cardXmlTableDic[fieldName];

                /*如果安全要求什么都不给客户看，但还是需要表头输出，那么可以在此处加判断，读权限的根据配置解析，这样就不需要去重新生产XML模板*/
                pageContent.cols.Add(fieldName,xDes);
            }
        }

        //模板在PC显示，微信不做处理
        public void CreateDetailPageInfo(string cardName, Dictionary<string, string> xmlTableDic, ref PageDocContent pageContent)
        {
            // Used by the budget, receipt and settlement builders, which pass hand-built maps
            // whose first entry is keyed by the section's card name to carry its title.
            foreach (string fieldName in xmlTableDic.Keys)
            {
                HybridDictionary fieldInfo = new HybridDictionary();
                if (fieldName == cardName) //第一个放表头信息
                {
                    pageContent.title = xmlTableDic[fieldName];
                    continue;
                }
                else if (fieldName == "IsMessage")  //第一个值是判断是否消息的值，不用判断要去掉
                {
                    continue;
                }

                string xDes = xmlTableDic[fieldName];

                /*如果安全要求什么都不给客户看，但还是需要表头输出，那么可以在此处加判断，读权限的根据配置解析，这样就不需要去重新生产XML模板*/
                pageContent.cols.Add(fieldName, xDes);
            }
        }

        /// <summary>
        /// 根据模板定义，传入模板，字段和数据，生成PageData
        /// </summary>
        /// <param name="card">CARD</param>
        /// <param name="xmlFieldList">xml模板</param>
        /// <param name="row">Data数据</param>
        /// <param name="isMainCard">是否主CARD，主CARD没有数据不显示</param>
        /// <returns>生成页面需要显示的数据</returns>
        public PageDocData CreateDetailPageList(PanCard card,string xmlFieldList, DataRow row, bool isMainCard)
        {
            // Builds one display row for a data row, keyed by template field name. It uses the
            // same title and IsMessage skipping rules as CreateDetailPageInfo, so row keys match
            // that method's headers.
            PageDocData dic = new PageDocData();
            string cardName = card.Name;
            Dictionary<string, string> cardXmlTableDic = LoadXmlTableName(xmlFieldList,cardName);
            //遍历字段
            foreach (String fieldName in cardXmlTableDic.Keys)
            {
                if (fieldName == cardName) //第一个放表头信息
                {
                    continue;
                }
                else if(fieldName=="IsMessage")
                {
                    continue;
                }

                // Each template field must also be a column of row, because DataRow's string
                // indexer throws ArgumentException for an unknown column name.
                PanCardField objField = card.GetFieldByName(fieldName);
                // For the main card a DBNull value drops the field from the row entirely, so only
                // filled fields are shown. For child rows (isMainCard false) the same value
                // becomes an empty string through PanCardFieldValueToShowString.
                if(isMainCard && DBNull.Value.Equals(row[fieldName]))
                {//主CARD没有数据不显示

                    continue;
                }
               // Formatting is delegated to the static formatter, so yes/no labels, date patterns
               // and two-place decimals follow its rules.
               String colValue = PanCardFieldValueToShowString(row[fieldName],objField);
                //特殊处理员工工资银行卡
                if((cardName == "After_SettlementInfo" && fieldName.ToLower()=="userbankno")     
                    || (cardName != "After_SettlementInfo" && fieldName.ToLower() == "bankno"))
                {
                    // Empty values stay empty. Otherwise the last four characters are replaced:
                    // "6222123456" becomes "622212****", and any value of four characters or fewer
                    // becomes just "****".
                    if (colValue != null && colValue.Length > 0)
                    {
                        string newColValue=colValue;
                        if(newColValue.Length>4)
                        {
                            newColValue = newColValue.Substring(0, newColValue.Length - 4) + "****";
                        }
                        else
                        {
                            newColValue = "****";
                        }
                        colValue = newColValue;
                    }
                }
                dic.Add(fieldName, colValue);
            }  

            // A row with no fields, for example a main-card row whose template fields are all
            // null, yields null instead of an empty object. CreateChildShow skips null rows, while
            // CreateMainRecordShow appends the result as it is.
            if (dic.Keys.Count == 0)
            {
                return null;
            }
            return dic;
        }

        //模板在PC显示，微信不做处理
        public PageDocData CreateDetailPageList(string cardName, Dictionary<string, string> xmlTableDic, DataRow row)
        {
            // The card is looked up only to get field types for formatting. The map's keys are SQL
            // column aliases, so each key must be a column of row.
            PanCard card = PanCardStructure.GetCardByName(cardName);
            PageDocData dic = new PageDocData();
            //遍历字段
            foreach (String fieldName in xmlTableDic.Keys)
            {
                HybridDictionary fieldInfo = new HybridDictionary();
                if (fieldName == cardName) //第一个放表头信息
                {
                    continue;
                }
                else if (fieldName == "IsMessage")
                {
                    continue;
                }

                PanCardField objField = card.GetFieldByName(fieldName);
                String colValue = PanCardFieldValueToShowString(row[fieldName], objField);
                // Columns whose DataTable type is Decimal are formatted again here, overriding the
                // formatter's result: 1200.5 becomes "1200.50" and DBNull becomes "0.00". Unlike
                // the template overload, no null field is dropped.
                if (row.Table.Columns[fieldName].DataType.Name == "Decimal")
                {
                    colValue = (DBNull.Value.Equals(row[fieldName]) ? 0.0m : Convert.ToDecimal(row[fieldName])).ToString("F2");
                }
                //特殊处理员工工资银行卡
                if((cardName == "After_SettlementInfo" && fieldName.ToLower()=="userbankno")
                    || (cardName != "After_SettlementInfo" && fieldName.ToLower() == "bankno"))
                {
                    if (colValue != null && colValue.Length > 0)
                    {
                        string newColValue = colValue;
                        if(newColValue.Length>4)
                        {
                            newColValue=newColValue.Substring(0, newColValue.Length-4)+"****";
                        }
                        else
                        {
                            newColValue = "****";
                        }
                        colValue = newColValue;
                    }
                }
                dic.Add(fieldName, colValue);
            }

            if (dic.Keys.Count == 0)
            {
                return null;
            }
            return dic;
        }

        /// <summary>
        /// 读取附件URL
        /// </summary>
        /// <param name="AttacherId">AttacherId</param>
        /// <returns></returns>
        public string GetAttacherHtml(string AttacherId)
        {
            // Ids beginning with "$_" are knowledge-base articles: GetNewNKZDList builds their
            // attachment ids with this prefix, and the rest of the id is the article's numeric Id.
            if(AttacherId.StartsWith("$_"))
            {
                string ArticleID = AttacherId.Substring(2);
                decimal articleNumber;
                // The text after the prefix must parse as a decimal. The query then receives the
                // parsed number's own ToString text rather than the caller's string.
                if(ArticleID.Length>0 && decimal.TryParse(ArticleID, out articleNumber))
                {
                    string oSql = string.Format(@"SELECT 
	                        A.Id,A.Title,A.ContentText
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and ID={0}", articleNumber.ToString());
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        oSql = string.Format(@"SELECT 
	                        A.Id,A.Title,A.ContentText
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and  ID={0}", articleNumber.ToString());
                    }
                    // Only published articles (IsPublish=1) match. The first row of the first
                    // result table supplies the title and the stored body.
                    DataTable dataTable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, oSql).Tables[0];
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        string title = dataTable.Rows[0]["Title"].ToString();
                        string ContentText = dataTable.Rows[0]["ContentText"].ToString();
                        StringBuilder sb = new StringBuilder();
                        // The title goes into the head and the stored ContentText is placed in the
                        // body unchanged, giving a small HTML page the caller can show directly.
                        sb.Append("<html><head><title>").Append(title).Append("</title><head><body>").Append(ContentText).Append("</body>");
                        return sb.ToString();
                    }
                }
            }
            // An empty string covers ids without the prefix, a prefix with no number after it, and
            // numbers that match no published article.
            return "";
        }

        /// <summary>
        /// 获取附件信息，显示用
        /// </summary>
        /// <param name="AttacherId">AttacherId</param>
        /// <returns></returns>
        public HybridDictionary GetAttachForApp(string AttacherId)
        {
            // The result holds a single "size" entry with the attachment's length in bytes. Which
            // store is read depends on the two AttacheManager flags from the application config.
            HybridDictionary dic = new HybridDictionary();
            //新增根据附件配置判断，如果附件存在数据库中则读取数据库，如果在本地则读取本地，如果存在其他数据库，则读取其他数据库
            bool AttacherByte = AppConfigUtil.appConfigXML.AttacheManager.AttacherByte;
            bool AttacherByteInExtraDB = AppConfigUtil.appConfigXML.AttacheManager.AttacherByteInExtraDB;

            //查询是否存在数据库中
            //通过查询二进制表达查询出附件大小->页面上显示附件大小
            if (AttacherByte)
            {
                Object objColume = null;
                decimal attacherNumber;
                // In the byte-storage mode a non-numeric id returns null before any query is sent.
                if (!decimal.TryParse(AttacherId, out attacherNumber))
                    return null;
                string sql = "select DocData from AttacherByte where id =" + attacherNumber.ToString();
                //是否二进制文件不保存在本地数据库，而保存在另一个数据库中
                if (AttacherByteInExtraDB)
                {
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                        objColume = OracleHelper.GetScalar(sql);
                    else
                        objColume = MSSQLHelper.ExecuteScalar(sql);
                }
                else
                    objColume = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql);

                // A missing row and a null DocData column both return null, so callers must treat
                // null as "no stored bytes".
                if (objColume == null || objColume == DBNull.Value)
                    return null;
                // The size is the length of the stored byte array, for example 20480 for a 20 KB
                // file.
                byte[] DocData = (byte[])objColume;
                dic.Add("size", DocData.Length);
                return dic;
            }
            else
            {

                // In the disk mode the id goes through Convert.ToDecimal, so a non-numeric id
                // throws FormatException here instead of returning null as in the byte mode.
                ATTACHER objATTACHER = (ATTACHER)RunServerFunctionObject.DBFunction.Select("Attacher", Convert.ToDecimal(AttacherId));
                ///Upload/Remark/201409/ADTASK_20140924163829
                string DateMark = DateTime.ParseExact(objATTACHER.DateMark, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
                // The file path is UploadsPath, then the attacher's CardName, then the yyyyMM
                // folder, then DocName followed by "_" and the fourteen-digit stamp. It has to
                // match the name used when the file was saved.
                string FileDeleteName = Path.Combine(PanEnvironment.UploadsPath, objATTACHER.CardName, DateMark.Substring(0, 6), objATTACHER.DocName + "_" + DateMark);
                //查询是否存在磁盘上
                if (File.Exists(FileDeleteName))
                {
                    // The recorded size is the stream's length, read through a buffer sized to
                    // that length.
                    FileStream fis = new FileStream(FileDeleteName, FileMode.OpenOrCreate);
                    //和附件存在数据库中处理类似
                    byte[] byteInfo = new byte[fis.Length];
                    fis.Close();
                    dic.Add("size", byteInfo.Length);
                    return dic;
                }
                // If the file is not on disk the dictionary comes back empty, with no "size" key.
                // This differs from the byte mode, which returns null.
                return dic;
            }
        }

        /// <summary>
        /// 获取回退的节点选项
        /// </summary>
        /// <param name="CheckDocId">处理表单ID</param>
        /// <returns></returns>
        public List<Dictionary<string,string>> GetCanBackNodes(string CheckDocId)
        {
            // The id must be numeric; decimal.Parse throws FormatException otherwise. Only
            // approved, in-use check records are read, newest first by ID.
            decimal docid = decimal.Parse( CheckDocId);
            Dictionary<decimal, string> CanBackNodeList = new Dictionary<decimal, string>();
            DataRow[] nextNodeList = RunServerFunctionObject.DBFunction.GetCardData("AD_CheckInfo",
                "AD_CheckInfo.SheetPointer_xID = " + docid.ToString() + " and AD_CheckInfo.IsApproved = 'Y' and AD_CheckInfo.IsUsing = 'Y'")
                .Select("", "ID desc");
            // "1" is both the default when there are no check records and the GroupIndex that
            // sends the document back to the workflow's start node below.
            string parentGroupIndex = "1";
            string currentGroupIndex = "";
            int itemIndex = 0;
            if (nextNodeList != null && nextNodeList.Length != 0)
            {
                // The newest record's GroupIndex defines the current group. The loop walks records
                // while they share that group and stops at the first record from another group.
                parentGroupIndex = nextNodeList[0]["GroupIndex"].ToString();
                for (int itemIndex1 = 0; itemIndex1 < nextNodeList.Length; itemIndex1++)
                {
                    currentGroupIndex = nextNodeList[itemIndex1]["GroupIndex"].ToString();
                    if (currentGroupIndex == parentGroupIndex)
                    {
                        // itemIndex ends at the last record of the group in ID-descending order,
                        // which is the oldest check record of that group.
                        itemIndex = itemIndex1;
                        // Within the current group every node marked CanBackIn = 'Y' is offered
                        // once. The ContainsKey check stops a node visited twice from being added
                        // again.
                        if (Convert.ToString(nextNodeList[itemIndex1]["CanBackIn"]) == "Y" && !CanBackNodeList.ContainsKey(Convert.ToDecimal(nextNodeList[itemIndex1]["Node_xID"])))
                        {
                            CanBackNodeList.Add(Convert.ToDecimal(nextNodeList[itemIndex1]["Node_xID"]), Convert.ToString(nextNodeList[itemIndex1]["Node"]));
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            // For group "1", or when there are no records, the workflow's Start node is added.
            // This needs the check document and a Start node row; Rows[0] throws
            // IndexOutOfRangeException when no Start node exists.
            if (parentGroupIndex == "1")
            {
                AD_CHECKDOC CheckDoc = (AD_CHECKDOC)RunServerFunctionObject.DBFunction.Select("AD_CheckDoc", docid);
                DataTable startNode = RunServerFunctionObject.DBFunction.GetCardData("AD_Node",
                "AD_Node.SheetPointer_xID = " + CheckDoc.WorkFlow_xID.Value.ToString() + " and AD_Node.NodeType='Start'");
                if (!CanBackNodeList.ContainsKey(Convert.ToDecimal(startNode.Rows[0]["ID"])))
                    CanBackNodeList.Add(Convert.ToDecimal(startNode.Rows[0]["ID"]), Convert.ToString(startNode.Rows[0]["NodeName"]));
            }
            else
            {
                // For other groups, the node of the group's oldest record is added even if it is
                // not marked CanBackIn. Example: GroupIndex 3, 3, 2 in ID-descending order
                // collects the two group-3 records, stops at 2, and adds record index 1's node.
                if (!CanBackNodeList.ContainsKey(Convert.ToDecimal(nextNodeList[itemIndex]["Node_xID"])))
                    CanBackNodeList.Add(Convert.ToDecimal(nextNodeList[itemIndex]["Node_xID"]), Convert.ToString(nextNodeList[itemIndex]["Node"]));
            }
            // Each node becomes a NodeId/NodeName pair, in the order the map enumerates its keys.
            List<Dictionary<string, string>> canBackList = new List<Dictionary<string,string>>();

            foreach(decimal NodeId in CanBackNodeList.Keys)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                item.Add("NodeId", NodeId.ToString());
                item.Add("NodeName", CanBackNodeList[NodeId]);
                canBackList.Add(item);
            }

            return canBackList;
        }

        /// <summary>
        /// 获取单据处理记录
        /// </summary>
        /// <param name="CheckDocId">处理表单ID</param>
        /// <param name="IsTodoList">是否代办任务</param>
        /// <returns></returns>
        public PageRecord GetPageRecord(string CheckDocId, bool IsTodoList)
        {
            // Builds the full detail view for a pending check document: main and child card data,
            // budget sections, approval history, attachments, related articles, duty text and
            // flags. The order matters because later sections reuse the ids and template read
            // first.
            PageRecord record = new PageRecord();

            //取得该待办的WorkflowCode，DocumentId，DocType
            AD_CHECKDOC docChecked = (AD_CHECKDOC)RunServerFunctionObject.DBFunction.Select("AD_CheckDoc", decimal.Parse(CheckDocId));
            decimal documentId = (decimal)docChecked.DocumentID;
            string docType = docChecked.DocType;
            decimal nodeId = (decimal)docChecked.NextNode_xID;
            decimal workflowId = (decimal)docChecked.WorkFlow_xID;

            // The document type resolves to its sheet. The sheet's name is the card name whose
            // data set is loaded, and its main part sheet drives the main display.
            PanReceiptType objDocType = PanRoleStructure.GetDocType(docType);
            string objCardName = objDocType.Sheet.Name;
            DataSet objDs = null;
            try
            {
                objDs = RunServerFunctionObject.DBFunction.GetSheetData(objCardName, (decimal)documentId);
            }
            catch
            {
                objDs = RunServerFunctionObject.DBFunction.GetSheetData(objCardName, (decimal)documentId);
            }

            //是否需现场办理
            string sqlNeedCa = "select isneedca from ad_node where id=" + nodeId.ToString();
            object obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sqlNeedCa);
            string isNeedCa = obj.ToString();
            //判断是否取消现场办理
            if (isNeedCa == "Y")
            {
                string cancelCaSql = "";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    cancelCaSql = "select  nvl(iscancelca,'N')  from d_user where id="+RunServerFunctionObject.CurrentUserID.ToString();
                }
                else
                {
                    cancelCaSql = "select  isnull(iscancelca,'N')  from d_user where id=" + RunServerFunctionObject.CurrentUserID.ToString();
                }
                string IsCancelCa=((object)RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, cancelCaSql)).ToString();
                if(IsCancelCa=="Y")
                {
                    isNeedCa = "N";
                }
            }
            //取得fieldList
            string sqlFieldList = "select fieldList,IsSupervise from cp_config where nodecode_xid = " + nodeId.ToString();
            DataSet dsField = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlFieldList);
            string upFieldList = "";
            string isSupervise = "";
            if (dsField.Tables.Count > 0)
            {
                if (dsField.Tables[0].Rows.Count > 0)
                {
                    upFieldList = dsField.Tables[0].Rows[0][0].ToString();//条线管的
                    isSupervise = dsField.Tables[0].Rows[0][1].ToString();//是否监督案件
                }
            }

            #region 主卡信息
            //主卡信息
            /*将xml定义模板，数据关系进行了分离，可以用模板直接过滤输出，输出结果用PageDocContent对象来保存键值对*/
            PanPartSheets objPartSheet = objDocType.Sheet.GetMainPartSheet();
            // The template read just above is applied to the main card, its child part sheets and
            // the budget, settlement and receipt sections in one call.
            record.PageDoc = this.CreateMainRecordShow(objPartSheet, objDs, upFieldList);
            #endregion

            #region 处理记录

            //处理记录
            string checkInfosql = "select case n.NODETYPE when 'Start' then '制单' when 'End' then '审批结束' else n.NODENAME end as NODENAME,i.*,u.name as username "
                + "from ad_checkinfo i,ad_checkdoc d, d_user u,AD_NODE n "
                + "where i.approveduser_xid=u.id and i.sheetpointer_xid=d.id and n.ID=i.NODE_XID and d.doctype='" + docType + "' and d.documentid = '" + documentId.ToString() + "' order by approvedtime";

            DataSet dsCheckInfo = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, checkInfosql);

            if (dsCheckInfo.Tables.Count > 0)
            {
                // Each history entry carries the node title, approver name, check result text and
                // approval time formatted to the second.
                foreach (DataRow dr in dsCheckInfo.Tables[0].Rows)
                {
                    HybridDictionary dic = new HybridDictionary();
                    String CheckTitle = dr["NODENAME"].ToString();
                    string CheckUser = dr["username"].ToString();
                    string CheckResult = dr["checkresult"].ToString();

                    StringBuilder sbCheckResult = new StringBuilder();
                    sbCheckResult.Append(CheckResult);

                    dic.Add("CheckTitle", CheckTitle);
                    dic.Add("CheckUser", CheckUser);
                    dic.Add("CheckResult", sbCheckResult.ToString());
                    string CheckTime = Convert.ToDateTime(dr["approvedtime"]).ToString("yyyy-MM-dd HH:mm:ss");
                    dic.Add("CheckTime", CheckTime);
                    record.CheckInfo.Add(dic);
                }
            }
            #endregion

            #region 相关附件
            StringBuilder sb = new StringBuilder();
            //附件
            sb.Append("<Attacher>");
            // Attachments are matched to the main card's record by record id and card name, and
            // discarded ones are excluded.
            string checkfilesql = "select id,docname,doctype,recordid,systemupload   from Attacher  where recordid='" + documentId
                + "' and cardname='" + objPartSheet.Card.Name + "' and discard='N'";
            DataSet dsCheckfile = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, checkfilesql);
            if (dsCheckfile.Tables.Count > 0)
            {
                foreach (DataRow drCheckDoc in dsCheckfile.Tables[0].Rows)
                {
                    HybridDictionary doc = new HybridDictionary();
                    doc.Add("RecordId", drCheckDoc["recordid"].ToString());
                    doc.Add("AttacherID", drCheckDoc["ID"].ToString());
                    doc.Add("AttacherName", drCheckDoc["DocName"].ToString());
                    doc.Add("DocType", drCheckDoc["docType"].ToString());
                    doc.Add("SystemUpload", drCheckDoc["systemupload"].ToString());
                    record.Attacher.Add(doc);
                }
            }
            sb.Append("</Attacher>");
            #endregion

            #region N课知道相关资料.以及流程附件
            //流程附件
            string checkfilesql1 = "select id,docname,doctype,recordid   from Attacher  where recordid='" 
                + workflowId.ToString() + "' and cardname='AD_WorkFlow' and discard='N'";
            DataSet dsCheckfile1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, checkfilesql1);
            if (dsCheckfile1.Tables.Count > 0)
            {
                foreach (DataRow drCheckDoc in dsCheckfile1.Tables[0].Rows)
                {
                    HybridDictionary doc = new HybridDictionary();
                    doc.Add("RecordId", drCheckDoc["recordid"].ToString());
                    doc.Add("AttacherID", drCheckDoc["ID"].ToString());
                    doc.Add("AttacherName", drCheckDoc["DocName"].ToString());
                    doc.Add("DocType", drCheckDoc["docType"].ToString());
                    record.Nkzd.Add(doc);
                }
            }
            //N课知道
            record.Nkzd.AddRange(GetNewNKZDList(documentId, workflowId));
            #endregion

            #region 岗位责任书
            //读取岗位责任书
            string sqlDuty = "select DUTYDES from ad_node where ID=" + nodeId.ToString();
            // The duty description comes from the next node's row, the same node used for the
            // signature and template lookups.
            DataSet dsDuty = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlDuty);
            if (dsDuty.Tables.Count > 0)
            {
                record.DutyDes = dsDuty.Tables[0].Rows[0]["DUTYDES"].ToString();
            }
            #endregion
            
            #region 下一环节是否要数字签名
            record.ISNeedCa = isNeedCa;
            #endregion

            #region 是否需要监督
            record.IsSupervise = isSupervise;
            #endregion
            return record;
        }

        /// <summary>
        /// 获取代办任务List
        /// </summary>
        /// <param name="totalNum">数据总数</param>
        /// <param name="PageIndex">页码</param>
        /// <param name="PageSize">每页数量</param>
        /// <param name="DocType">单据类型</param>
        /// <returns></returns>
        public List<HybridDictionary> GetToDoList(int totalNum, int PageIndex, int PageSize, string DocType)
        {
            // The comma list of document types is normalised into the quoted form used inside
            // in('...'). An empty or whitespace value passes through unchanged and turns the
            // filter off below.
            DocType = ToSqlInList(DocType);
            string roleId = RunServerFunctionObject.CurrentUserID.ToString();

            /* 计算总数 */
            int PageCount = 0;
            int FromIndex = 0;
            int ToIndex = 0;
            //分页计算
            if (totalNum > 0)
            {
                // Example: totalNum 23 with PageSize 10 gives 3 pages. A PageIndex of 5 is clamped
                // to 3, giving FromIndex 20 and ToIndex 23, so rows 21 to 23 are returned. With
                // totalNum 0 the first PageSize rows are requested. A PageSize of 0 makes the
                // division infinite, and Convert.ToInt32 then throws OverflowException.
                PageCount = Convert.ToInt32(Math.Ceiling((double)totalNum / (double)PageSize));
                if (PageIndex > PageCount)
                    PageIndex = PageCount;
                FromIndex = (PageSize * (PageIndex - 1));
                if (FromIndex + PageSize > totalNum)
                    ToIndex = totalNum;
                else
                    ToIndex = FromIndex + PageSize;
            }
            else
            {
                PageCount = 0;
                PageIndex = 1;
                FromIndex = 0;
                ToIndex = PageSize;
            }

            string sql = "";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {


                // Oracle variant. A check document is a candidate when the user is one of its
                // AD_CHECKUSER recipients, or when the user created it and ZS_EXT_DOCDATA marks it
                // returned to start. The inner join to CP_CONFIG keeps only documents whose
                // workflow and next node have a config row. Rows are numbered by LastCheckTime
                // descending and cut to the FromIndex..ToIndex window.
                sql = @"select * from
                    (
		                    SELECT 
			                    * 
		                    FROM 
			                    (
			                    select 	
				                    ROW_NUMBER() OVER ( ORDER BY LastCheckTime DESC ) AS ""rownum""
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
					                    ,checkDoc.DocType AS DocType
                                        ,menutree.SHOWNAME as ShowName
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
					                    LEFT OUTER JOIN ad_nodeUser nodeUser ON Node.ID = nodeUser.SheetPointer_Xid 
					                    LEFT OUTER JOIN D_User SubmitUser ON SubmitUser.ID = checkDoc.CreateByUserName_Xid
                                        left outer join AD_MENUTREE menutree on menutree.DOCTYPE=checkDoc.DOCTYPE
					                    inner JOIN CP_CONFIG g ON checkDoc.workflow_xid  = g.workflowcode_xid AND checkDoc.Nextnode_xid = g.nodecode_xid
				                    WHERE checkDoc.ID in
					                    (
                                            select a.id as id from AD_CHECKDOC a left join ZS_EXT_DOCDATA b
                                            on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
                                            on c.CHECKDOCID_XID=a.ID
                                            where c.TOUSER_XID=" + roleId + @" or (a.CREATEBYUSERNAME_XID=" + roleId + @" and b.ISRETURNEDSTART='Y')
					                    )
					                    " + (!string.IsNullOrWhiteSpace(DocType) ? " and checkDoc.DocType in('" + DocType + "') " : "") + @"
		                          order by doctype desc, checkDoc.DocCreateTime desc
			                    ) temp
		                    ) t
		                    WHERE t.""rownum"" <=" + ToIndex.ToString() + @"
                     ) where ""rownum"" > " + FromIndex.ToString() + " order by doctype desc ";

            }
            else
            {
                // SQL Server variant with the same candidate rule. The ids from tema are
                // left-joined to the detail subquery temb, then numbered and windowed by rownum.
                sql = @"SELECT 
			                * 
		                FROM 
			                (
			                select 	
				                ROW_NUMBER() OVER ( ORDER BY LastCheckTime DESC ) AS rownum
				                ,temp.*
			                FROM 
				                (SELECT temb.* from (
                select a.id as id from CP_CONFIG g left join AD_CHECKDOC a on a.workflow_xid  = g.workflowcode_xid AND a.Nextnode_xid = g.nodecode_xid  
                left join ZS_EXT_DOCDATA b on a.ID=b.CHECKDOCID 
                left join AD_CHECKUSER c   on c.CHECKDOCID_XID=a.ID
                     where c.TOUSER_XID="+roleId+@" or (a.CREATEBYUSERNAME_XID="+roleId+@" and b.ISRETURNEDSTART='Y'))tema 
                    left join ( SELECT
					                DISTINCT checkDoc.ID AS Id
					                ,checkDoc.DocumentID AS DocumentId
					                ,checkDoc.LastCheckTime AS LastCheckTime
					                ,checkDoc.Nextnode_xid AS NodeID
					                ,checkDoc.workflow_xid AS WorkFlowID
					                ,SubmitUser.NAME AS UserName
					                ,Node.DocStatus AS DocStatus
					                ,checkDoc.DocType AS DocType
                                    ,menutree.SHOWNAME as ShowName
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
					                LEFT OUTER JOIN ad_node Node ON checkDoc.NextNode_Xid = Node.ID 
					                LEFT OUTER JOIN ad_nodeUser nodeUser ON Node.ID = nodeUser.SheetPointer_Xid 
					                LEFT OUTER JOIN D_User SubmitUser ON SubmitUser.ID = checkDoc.CreateByUserName_Xid
                                    left outer join AD_MENUTREE menutree on menutree.DOCTYPE=checkDoc.DOCTYPE
					                inner JOIN CP_CONFIG g ON checkDoc.workflow_xid  = g.workflowcode_xid AND checkDoc.Nextnode_xid = g.nodecode_xid
		                            where 1=1 " + (!string.IsNullOrWhiteSpace(DocType) ? " and checkDoc.DocType in('" + DocType + "') " : "") + @"
		 )temb on tema.id=temb.id
			                ) temp
		                ) t
		                WHERE 
			                t.rownum > " + FromIndex.ToString() + " AND t.rownum <=" + ToIndex.ToString();
            }

            DataTable dt = GetDataTable(sql);

            //条件列表
            int i = 1;
            Dictionary<string, string> typeList = new Dictionary<string, string>();
            List<HybridDictionary> list = new List<HybridDictionary>();
            // Every row is converted and appended, even when no prompt text could be derived; such
            // rows come back as empty dictionaries, so the list length always equals the row
            // count.
            foreach (DataRow row in dt.Rows)
            {
                //判断是否存在提示信息，如果存在的话不允许显示在界面上
                list.Add(ToDoListAddRowToTable(row, ref typeList, i));
                i += 1;
            }

            return list;
        }

        /// <summary>
        /// 获取待办任务列表总数量
        /// </summary>
        /// <param name="DocType">单据类型</param>
        /// <returns></returns>
        public int GetToDoListTotalNum(string DocType="")
        {
            string roleId = RunServerFunctionObject.CurrentUserID.ToString();
   
            // The count uses the same recipient-or-returned-creator condition and CP_CONFIG match
            // as the to-do list query, with the user id inserted by string.Format.
            string countSql = string.Format(@"select count(1) from cp_config cf left join AD_CHECKDOC a 
                                                    on cf.workflowcode_xid=a.workflow_xid and cf.nodecode_xid=a.nextnode_xid left join ZS_EXT_DOCDATA b
                                                    on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
                                                    on c.CHECKDOCID_XID=a.ID
                                                    where (c.TOUSER_XID={0} or (a.CREATEBYUSERNAME_XID={0} and b.ISRETURNEDSTART='Y'))", roleId);

            if (!string.IsNullOrWhiteSpace(DocType))
            {
                // A filter written as "where doctype in('A','B')" is first stripped to "A','B",
                // and ToSqlInList then yields "A','B" again, so the clause ends up as in('A','B').
                if (DocType.ToLower().IndexOf("where doctype in") >= 0)
                {
                    DocType = StripDocTypeFilter(DocType);
                }
                countSql += " and a.DocType in('" + ToSqlInList(DocType) + "') ";
            }
            // The scalar's type depends on the provider. GetExecuteScalar converts it to decimal
            // before it is narrowed to int.
            int TotalNum = Convert.ToInt32(GetExecuteScalar<decimal>(countSql));

            return TotalNum;
        }

        /// <summary>
        /// 根据xml和表名获取key-value字典
        /// </summary>
        /// <param name="xmlString">xml定义</param>
        /// <param name="tableName">cardName</param>
        /// <returns>map</returns>
        public Dictionary<string, string> LoadXmlTableName(String xmlString, String tableName)
        {
            // Callers may pass "undefined" or an empty string for "no template"; both give an
            // empty map, which the display methods treat as "show nothing".
            Dictionary<string, string> map = new Dictionary<string, string>();
            if (xmlString != "undefined" && xmlString != "")
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(xmlString);
                // The XPath matches the first card element anywhere in the document whose enname
                // attribute equals tableName exactly.
                System.Xml.XmlNode cardNode = doc.DocumentElement.SelectSingleNode("//card[@enname='" + tableName + "']");
                // A card element with no children also yields an empty map, without even the title
                // entry.
                if (cardNode != null && cardNode.ChildNodes.Count > 0)
                {
                    // The card entry goes in first, keyed by its enname (equal to tableName), with
                    // its name attribute as the section title. The display methods recognise it by
                    // that key.
                    map.Add(cardNode.Attributes["enname"].Value, cardNode.Attributes["name"].Value);
                    foreach (System.Xml.XmlNode node in cardNode.ChildNodes)
                    {
                        // Each child must carry enname and chname attributes. A repeated enname,
                        // or a child whose enname equals the card's, makes Dictionary.Add throw
                        // ArgumentException. Example: a card X with children Amount and Remark
                        // gives {X: title, Amount: label, Remark: label}.
                        map.Add(node.Attributes["enname"].Value, node.Attributes["chname"].Value);
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// 执行arrt规则
        /// </summary>
        /// <param name="sheetWindowName">表单名称</param>
        /// <param name="expression">规则</param>
        /// <param name="recordId">记录ID</param>
        /// <param name="useEnName">字段使用英文名称还是中文名称</param>
        /// <param name="resultValue">返回值</param>
        /// <param name="resultType">返回值类型</param>
        /// <param name="message">返回值描述</param>
        /// <returns></returns>
        public bool RunExpressionBySheetWindowMainCard(string sheetWindowName, string expression, string recordId, bool useEnName, ref object resultValue, ref VelnoNorSimpleExpression.PanExpressionValueType resultType, ref string message)
        {
            //取出SheetWindow
            PanSheetWindow sheetWindow = PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);
            // The sheet window is looked up by name, and an unknown name throws, so callers must
            // pass a name PanOtherWindowStructure knows.
            if (sheetWindow == null)
            {
                throw new Exception("None sheet window named " + sheetWindowName);
            }
            //计算表达式的运行参数
            VelnoNorSimpleExpression.ExpressionRunParameterCollection runParameters = new VelnoNorSimpleExpression.ExpressionRunParameterCollection();
            // useEnName picks whether the expression refers to session values and fields by
            // English names or by Chinese descriptions; the field and card names below follow the
            // same choice. recordId must be numeric for Convert.ToDecimal.
            if (useEnName)
            {
                runParameters.InitializeCommonParametersByEnName(RunServerFunctionObject.UserSession.User, Convert.ToDecimal(RunServerFunctionObject.UserSession.UserID), RunServerFunctionObject.UserSession.UserName, RunServerFunctionObject.UserSession.RoleCode, Convert.ToDecimal(RunServerFunctionObject.UserSession.RoleID), RunServerFunctionObject.UserSession.RoleName, Convert.ToDecimal(recordId),
                    "", "");
            }
            else
            {
                runParameters.InitializeCommonParametersByCnName(RunServerFunctionObject.UserSession.User, Convert.ToDecimal(RunServerFunctionObject.UserSession.UserID), RunServerFunctionObject.UserSession.UserName, RunServerFunctionObject.UserSession.RoleCode, Convert.ToDecimal(RunServerFunctionObject.UserSession.RoleID), RunServerFunctionObject.UserSession.RoleName, Convert.ToDecimal(recordId),
                    "", "");
            }

            //计算字段值对照

            //取主卡
            PanCard mainCard = sheetWindow.MainPartWindow.CardWindow.Card;

            // Only the first row of the record's main-card data is used. A record id with no row
            // makes Rows[0] throw.
            DataTable data = RunServerFunctionObject.DBFunction.GetCardData(mainCard.Name, Convert.ToDecimal(recordId));
            DataRow row = data.Rows[0];

            //构造数据字段
            VelnoNorSimpleExpression.FieldToValueCollection fieldToValues = new VelnoNorSimpleExpression.FieldToValueCollection(GetCardName(mainCard, useEnName));

            PanCardField[] cardFields = mainCard.CardFields;
            foreach (PanCardField field in cardFields)
            {
                object objValue = null;
                switch (field.Type)
                {
                    case PanCardFieldType.BitOption: //FBitOption;//0-选择

                        // A BitOption field becomes true only for the exact text "Y". Unlike
                        // GetFieldToValueCollection, lowercase "y" is false here.
                        objValue = row[field.Name].ToString() == "Y" ? true : false;
                        break;
                    case PanCardFieldType.Option: //FOption;//0-选择
                    default:
                        // Option and all other types pass the raw column value, including DBNull,
                        // to the expression engine.
                        objValue = row[field.Name];
                        break;
                }

                VelnoNorSimpleExpression.FieldToValue fieldToValue = new VelnoNorSimpleExpression.FieldToValue(GetFieldName(field, useEnName), VelnoNorSimpleExpression.PanEnumStringType.PanCardFieldTypeToExpressionValueType(field.Type),
                    objValue);
                fieldToValues.Add(fieldToValue);

                //不管枚举值是否是Y，但只要xID有值存在，则都计算xID的值，


                bool isOptionXID = field.DependentField != null && field.ValueSet != null;
                // A field with both DependentField and ValueSet also exposes its key column: the
                // row must contain <name>_xID, which is offered as a decimal under the field's
                // name plus "_Xid".
                if (isOptionXID)
                {
                    VelnoNorSimpleExpression.FieldToValue fieldToValue_xID = new VelnoNorSimpleExpression.FieldToValue(GetFieldName(field, useEnName) + "_Xid", VelnoNorSimpleExpression.PanExpressionValueType.Decimal,
                    row[field.Name + "_xID"]);
                    fieldToValues.Add(fieldToValue_xID);
                }
            }

            // The return value reports whether evaluation succeeded. The computed value, its type
            // and any message come back through the ref parameters.
            return RunServerFunctionObject.SystemFunction.RunServerExpression(expression, runParameters, fieldToValues, VelnoNorSimpleExpression.PanExpressionRunType.SideExpression, ref resultValue, ref resultType, ref message);
        }

        /// <summary>
        /// 代办任务页面提示信息
        /// </summary>
        /// <param name="documentId">单据Id</param>
        /// <param name="nodeId">节点Id</param>
        /// <param name="docTypeName">单据名称</param>
        /// <returns></returns>
        public string ToDoListGetPromptInfo(string documentId, string nodeId, string docTypeName)
        {
            // The prompt expression comes from the CP_CONFIG row of the given node, and only the
            // first row is used. nodeId is inserted into the SQL text as given.
            DataSet cpConfigds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, " select cp.PromptExpression from CP_CONFIG cp left join ad_node node on cp.nodecode_xid=node.id where cp.NodeCode_xID = " + nodeId);
            DataTable table = cpConfigds.Tables[0];
            if (table.Rows.Count > 0)
            {
                DataRow cpConfigRow = table.Rows[0];
                string PromptExpression = Convert.ToString(cpConfigRow["PromptExpression"]);

                // The configured expression is appended after the text ' '+ so the result is built
                // as a concatenation that starts with a one-space literal.
                PromptExpression = "' '+" + PromptExpression;
                // The document type's sheet name is the sheet window name, so the expression runs
                // against that sheet's main-card record.
                PanReceiptType objDocType = PanRoleStructure.GetDocType(docTypeName);
                string objCardName = objDocType.Sheet.Name;
                object result = null;
                VelnoNorSimpleExpression.PanExpressionValueType resultType = VelnoNorSimpleExpression.PanExpressionValueType.Null;
                string message = "";

                // Outcomes: success with no message returns the result as text; success with a
                // message returns the message; failure with no message returns an empty string;
                // failure with a message returns the result type's main name, "：" and the message.
                if (RunExpressionBySheetWindowMainCard(objCardName, PromptExpression, documentId, false, ref result, ref resultType, ref message))
                {
                    if (message == "")
                    {
                        return Convert.ToString(result);
                    }
                    else
                    {
                        return message;
                    }
                }
                else
                {
                    if (message == "")
                    {
                        return Convert.ToString(message);
                    }
                    else
                    {
                        return resultType.MainName() + "：" + message;
                    }
                }
            }
            else
                return "";
        }

        /// <summary>
        /// 根据partSheet和xml模板创建子集主页面输出对象PageDocContent
        /// </summary>
        /// <param name="partSheet">partSheet对象</param>
        /// <param name="ds">取出的数据集</param>
        /// <param name="xmlFieldList">xml模板</param>
        /// <param name="parentRecordId">父卡片的ID</param>
        /// <returns></returns>
        private PageDocContent CreateChildShow(PanPartSheets partSheet, DataSet ds,string xmlFieldList,decimal parentRecordId)
        {
            // The child card's table is taken from the same data set as the main card.
            // DataTableCollection's string indexer returns null for a missing table, which leaves
            // the content empty.
            PageDocContent pageContent = new PageDocContent();
            DataTable cardData = ds.Tables[partSheet.Card.Name];
            if (cardData != null)
            {
                // Child rows are filtered by sheetpointer_xid, the column that points at the
                // parent record's id.
                string filter = "sheetpointer_xid = " + parentRecordId.ToString();
                DataRow[] drs = cardData.Select(filter);
                // The headers are filled even when no child row matches, but the method then
                // returns null below, so callers never see a header-only section.
                this.CreateDetailPageInfo(partSheet.Card, xmlFieldList, ref pageContent);
                foreach (DataRow dr in drs)
                {
                    // Child rows are built with isMainCard false, so their null fields show as
                    // empty strings instead of being dropped.
                    PageDocData pageData = this.CreateDetailPageList(partSheet.Card, xmlFieldList, dr, false);
                    if (pageData != null)
                    {
                        pageContent.list.AddLast(pageData);
                    }
                }
            }

            if(pageContent.list.Count==0)
            {
                return null;
            }
            return pageContent;
        }

        /// <summary>
        /// 根据xml和DocID生成数据集-预算申请信息
        /// </summary>
        /// <param name="card">card</param>
        /// <param name="docID">ＮＯ</param>
        /// <returns></returns>
        private PageDocContent CreateDocApplyCardDataPage(PanCard card, string docID)
        {
            PageDocContent pageContent = new PageDocContent();

            // Budget application lines are tied to the main document by its card name and numeric
            // id, in line-ID order. The lookups only turn foreign keys into display names.
            string sql = @"select c.budgetcode, c.ysdm,c.budgetamount,c.frozenremain,d.applyamount, i.fcostsitemn as fcostsitem,il.fcostsitemln as fcostsiteml ,fc.name as financeaccount,pl.valuename budgetsource,c.isczzj,c.iscenter,c.isprovince,c.fiscalbudgetid
from rate_docbudgetapply d 
left join Rate_Budgetaccount c on c.id=d.budgetid_xid
left join d_Financecostsitem i on i.id=c.fcostsitem_xid
left join d_financecostsiteml il on il.id=c.fcostsiteml_xid
left join d_financeaccount fc on fc.id=c.financeaccount_xid
left join d_parameter_line pl on pl.id=c.budgetsource_xid
where d.maindoctablename='" + card.Name + "' and d.maindocid=" + docID + " order by d.ID asc";
            DataTable dtData = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            if(dtData!=null && dtData.Rows.Count>0)
            {
                // Each key in this hand-written map is a column alias from the query above. The
                // first entry, keyed by the card name, becomes the section title.
                string cardName = "Rate_DocBudgetApply";
                Dictionary<string, string> xmlTableDic = new Dictionary<string, string>();
                xmlTableDic.Add(cardName, "预算申请信息");
                xmlTableDic.Add("budgetcode", "预算编号");
                xmlTableDic.Add("ysdm", "预算代码");
                xmlTableDic.Add("budgetamount", "预算金额");
                xmlTableDic.Add("frozenremain", "可用余额");
                xmlTableDic.Add("applyamount", "用款金额");
                xmlTableDic.Add("fcostsitem", "项目类别");
                xmlTableDic.Add("fcostsiteml", "项目名称");
                xmlTableDic.Add("financeaccount", "资金用途");
                xmlTableDic.Add("budgetsource", "资金来源");
                xmlTableDic.Add("isczzj", "财政");
                xmlTableDic.Add("iscenter", "中央");
                xmlTableDic.Add("isprovince", "省级");
                xmlTableDic.Add("fiscalbudgetid", "指标文号");


                CreateDetailPageInfo(cardName, xmlTableDic, ref pageContent);

                foreach (DataRow dr in dtData.Rows)
                {
                    // The name-based overload shows decimal columns such as budgetamount and
                    // applyamount with two places, and a null amount as "0.00".
                    PageDocData pageData = this.CreateDetailPageList(cardName, xmlTableDic, dr);
                    if (pageData != null)
                    {
                        pageContent.list.AddLast(pageData);
                    }
                }
            }
            if (pageContent.list.Count == 0)
            {
                return null;
            }
            else
            {
                return pageContent;
            }
        }

        /// <summary>
        /// 根据xml和DocID生成数据集-预算支付信息
        /// </summary>
        /// <param name="card">card</param>
        /// <param name="docID">ＮＯ</param>
        /// <returns></returns>
        private PageDocContent CreateDocPayCardDataPage(PanCard card, string docID)
        {
            PageDocContent pageContent = new PageDocContent();

            // Payment lines are tied to the main document through paymaindoctablename and
            // paymaindocid. Each line also carries the main document of its own application line,
            // which the loop below checks.
            string sql = @"select d.maindoctablename,d.maindocid,c.budgetcode, c.ysdm,c.budgetamount,d.applyamount,p.payamount,p.ispayall, i.fcostsitemn as fcostsitem,il.fcostsitemln as fcostsiteml ,fc.name as financeaccount,pl.valuename budgetsource,c.isczzj,c.iscenter,c.isprovince,c.fiscalbudgetid
from rate_docbudgetpay p 
left join rate_docbudgetapply d on d.id  =p.docbudgetapplyid_xid
left join Rate_Budgetaccount c on c.id=d.budgetid_xid
left join d_Financecostsitem i on i.id=c.fcostsitem_xid
left join d_financecostsiteml il on il.id=c.fcostsiteml_xid
left join d_financeaccount fc on fc.id=c.financeaccount_xid
left join d_parameter_line pl on pl.id=c.budgetsource_xid
where p.paymaindoctablename='" + card.Name + "' and p.paymaindocid=" + docID + " order by p.ID asc";

            DataTable dtData = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            if (dtData != null && dtData.Rows.Count > 0)
            {
                string cardName = "Rate_DocBudgetPay";
                Dictionary<string, string> xmlTableDic = new Dictionary<string, string>();
                xmlTableDic.Add(cardName, "预算支付信息");
                xmlTableDic.Add("budgetcode", "预算编号");
                xmlTableDic.Add("ysdm", "预算代码");
                xmlTableDic.Add("budgetamount", "预算总额");
                xmlTableDic.Add("applyamount", "事前申请金额");
                xmlTableDic.Add("payamount", "本次报销金额");
                xmlTableDic.Add("ispayall", "是否末次报销");
                xmlTableDic.Add("fcostsitem", "项目类别");
                xmlTableDic.Add("fcostsiteml", "项目名称");
                xmlTableDic.Add("financeaccount", "资金用途");
                xmlTableDic.Add("budgetsource", "资金来源");
                xmlTableDic.Add("isczzj", "财政");
                xmlTableDic.Add("iscenter", "中央");
                xmlTableDic.Add("isprovince", "省级");
                xmlTableDic.Add("fiscalbudgetid", "指标文号");


                CreateDetailPageInfo(cardName, xmlTableDic, ref pageContent);

                foreach (DataRow dr in dtData.Rows)
                {
                    // When a payment line's application belongs to the same main document (table
                    // name compared without case, id compared as text), the payment rows are
                    // discarded and the application view is returned instead.
                    if(dr["maindoctablename"].ToString().ToUpper()==card.Name.ToUpper() && dr["maindocid"].ToString()==docID)
                    {
                        //套打
                        return this.CreateDocApplyCardDataPage(card, docID);
                    }
                    PageDocData pageData = this.CreateDetailPageList(cardName, xmlTableDic, dr);
                    if (pageData != null)
                    {
                        pageContent.list.AddLast(pageData);
                    }
                }
            }
            else
            {
                //套打
                return this.CreateDocApplyCardDataPage(card, docID);
            }
            return pageContent;
        }

        /// <summary>
        /// 根据xml和DocID生成数据集-报销票据信息
        /// </summary>
        /// <param name="card">card</param>
        /// <param name="docID">ＮＯ</param>
        /// <returns></returns>
        private PageDocContent CreateDocReceiptInfoCardDataPage(PanCard card, string docID)
        {
            PageDocContent pageContent = new PageDocContent();

            // Receipt lines for the main document are listed in line-ID order. receiptamount is
            // formatted with two places by the name-based row builder.
            string sql = @"select i.receiptno,i.receiptamount,i.remark
from after_receiptinfo i
where i.doctablename='" + card.Name + "' and i.docid=" + docID + " order by i.ID asc";
            DataTable dtData = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            if (dtData != null && dtData.Rows.Count > 0)
            {
                string cardName = "After_ReceiptInfo";
                Dictionary<string, string> xmlTableDic = new Dictionary<string, string>();
                xmlTableDic.Add(cardName, "报销票据信息");
                xmlTableDic.Add("receiptno", "票据号码");
                xmlTableDic.Add("receiptamount", "票据金额");
                xmlTableDic.Add("remark", "备注说明");


                CreateDetailPageInfo(cardName, xmlTableDic, ref pageContent);

                foreach (DataRow dr in dtData.Rows)
                {
                    PageDocData pageData = this.CreateDetailPageList(cardName, xmlTableDic, dr);
                    if (pageData != null)
                    {
                        pageContent.list.AddLast(pageData);
                    }
                }
            }

            if (pageContent.list.Count == 0)
            {
                return null;
            }
            else
            {
                return pageContent;
            }
        }

        /// <summary>
        /// 根据xml和DocID生成数据集-报销支付信息
        /// </summary>
        /// <param name="card">card</param>
        /// <param name="docID">ＮＯ</param>
        /// <returns></returns>
        private PageDocContent CreateDocSettlmentInfoCardDataPage(PanCard card, string docID)
        {
            PageDocContent pageContent = new PageDocContent();

            // Settlement lines show both the employee bank fields (userbankname, userbankno) and
            // the payee bank fields (bankname, bankno). The payment way is shown by its parameter
            // label.
            string sql = @"select pl.valuename as payway,i.amount,i.bankaccount,i.userbankname,i.userbankno,i.payee, i.bankname,i.bankno
from after_settlementinfo i
left join d_parameter_line pl on pl.id=i.payway_xid
left join d_user u on u.id=i.financecode_xid
left join d_payee e on e.id=i.payeecode_xid
where i.doctablename='" + card.Name + "' and i.docid=" + docID + " order by i.ID asc";

            DataTable dtData = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            if (dtData != null && dtData.Rows.Count > 0)
            {
                string cardName = "After_SettlementInfo";
                Dictionary<string, string> xmlTableDic = new Dictionary<string, string>();
                xmlTableDic.Add(cardName, "报销支付信息");
                xmlTableDic.Add("payway", "支付方式");
                xmlTableDic.Add("amount", "支付金额");
                xmlTableDic.Add("bankaccount", "收款人");
                xmlTableDic.Add("userbankname", "开户行");
                xmlTableDic.Add("userbankno", "银行账号");
                xmlTableDic.Add("payee", "单位名称");
                xmlTableDic.Add("bankname", "开户行");
                xmlTableDic.Add("bankno", "银行账号");


                CreateDetailPageInfo(cardName, xmlTableDic, ref pageContent);

                foreach (DataRow dr in dtData.Rows)
                {
                    PageDocData pageData = this.CreateDetailPageList(cardName, xmlTableDic, dr);
                    if (pageData != null)
                    {
                        pageContent.list.AddLast(pageData);
                    }
                }
            }

            if (pageContent.list.Count == 0)
            {
                return null;
            }
            else
            {
                return pageContent;
            }
        }

        /// <summary>
        /// 根据撩起对象构建界面对象
        /// </summary>
        /// <param name="partSheet">partsheet对象</param>
        /// <param name="ds">查询得到的数据集合</param>
        /// <param name="xmlFieldList">模板xmlString</param>
        /// <returns></returns>
        private PageDoc CreateMainRecordShow(PanPartSheets partSheet, DataSet ds,string xmlFieldList)
        {
            // Fills pageDoc.main with the main card's first row, then adds child sections and the
            // payment, settlement and receipt sections. All of them read from the data set loaded
            // by GetPageRecord.
            PageDoc pageDoc = new PageDoc();
            DataTable cardData = ds.Tables[partSheet.Card.Name];
            if (cardData != null)
            {
                // Select("") returns every row in table order. The first row is taken as the main
                // record, and an empty table makes drs[0] throw IndexOutOfRangeException.
                DataRow[] drs = cardData.Select("");
                DataRow dr = drs[0];
                // pageDoc.main is passed by ref, so the headers are written straight into the
                // PageDoc's own content; C# only allows this when main is a field.
                this.CreateDetailPageInfo(partSheet.Card, xmlFieldList, ref pageDoc.main);
                pageDoc.main.list.AddLast(this.CreateDetailPageList(partSheet.Card, xmlFieldList, dr,true));
                List<PanPartSheets> childSheets = partSheet.GetChildPartSheets();
                // Child rows are matched to the value of the card's IdField column, while the
                // three budget sections below use the column named ID.
                decimal recordId = Convert.ToDecimal(dr[partSheet.Card.IdField.Name]);
                foreach (PanPartSheets item in childSheets)
                {
                    PageDocContent detailContent = CreateChildShow(item, ds, xmlFieldList, recordId);
                    if (detailContent != null)
                    {
                        pageDoc.child.Add(detailContent);
                    }
                }

                pageDoc.Pay = this.CreateDocPayCardDataPage(partSheet.Card, dr["ID"].ToString());
                pageDoc.SettlmentInfo = this.CreateDocSettlmentInfoCardDataPage(partSheet.Card, dr["ID"].ToString());
                pageDoc.ReceiptInfo = this.CreateDocReceiptInfoCardDataPage(partSheet.Card, dr["ID"].ToString());

            }
            return pageDoc;
        }

        /// <summary>
        /// 将单据定义对象根据模板添加到HybridDictionary中
        /// </summary>
        /// <param name="row">Data数据</param>
        /// <param name="typeList">单据类型列表</param>
        /// <param name="i">第几页</param>
        /// <returns></returns>
        private HybridDictionary DoneListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i)
        {
            // The row dictionary is filled only when a prompt text can be derived; otherwise it
            // stays empty. The columns read here are the aliases of the done-list query, such as
            // CheckDocId.
            HybridDictionary apply = new HybridDictionary();
            string content = "";
            //推导出摘要则返回至界面上
            content = DoneListGetPromptInfo(row["DocumentId"].ToString(), row["NodeId"].ToString(), row["DocType"].ToString()); //果是这个才加入，就不存在多余的问题

            if (content != "")
            {
                apply.Add("DocType", row["DocType"].ToString());
                apply.Add("ShowName", row["ShowName"].ToString());
                apply.Add("CheckDocId", row["CheckDocId"].ToString());
                apply.Add("DocumentId", row["DocumentId"].ToString());
                apply.Add("NodeId", row["NodeId"].ToString());
                apply.Add("Content", content);
                string DocCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                apply.Add("DocCreateTime", DocCreateTime);
                apply.Add("DocTableName", row["DocTableName"].ToString());

            }
            return apply;
        }

        /// <summary>
        /// 根据单据ID和当前用户ID查询的结构构建每一行代办任务的对象
        /// </summary>
        /// <param name="documentId">单据ID</param>
        /// <param name="nodeId">当前节点Id</param>
        /// <param name="docTypeName">单据类型</param>
        /// <returns></returns>
        private string DoneListGetPromptInfo(string documentId, string nodeId, string docTypeName)
        {
            DataTable table = RunServerFunctionObject.DBFunction.GetCardData("CP_Config", "CP_Config.NodeCode_xID = " + nodeId);
            if (table.Rows.Count > 0)
            {
                DataRow cpConfigRow = table.Rows[0];
                string PromptExpression = Convert.ToString(cpConfigRow["PromptExpression"]);

                // The same ' '+ prefix is applied so done-list prompts are built the same way as
                // to-do prompts.
                PromptExpression = "' '+" + PromptExpression;
                PanReceiptType objDocType = PanRoleStructure.GetDocType(docTypeName);
                string objCardName = objDocType.Sheet.Name;
                object result = null;
                VelnoNorSimpleExpression.PanExpressionValueType resultType = VelnoNorSimpleExpression.PanExpressionValueType.Null;
                string message = "";

                if (RunExpressionBySheetWindowMainCard(objCardName, PromptExpression, documentId, false, ref result, ref resultType, ref message))
                {
                    if (message == "")
                    {
                        return Convert.ToString(result);
                    }
                    else
                    {
                        return message;
                    }
                }
                else
                {
                    if (message == "")
                    {
                        return Convert.ToString(message);
                    }
                    else
                    {
                        return resultType.MainName() + "：" + message;
                    }
                }
            }
            else
                return "";
        }

        /// <summary>
        /// 检查是否已经提交过审批
        /// </summary>
        /// <param name="checkDocId">审批单Id</param>
        /// <returns></returns>
        private bool GetCheckState(string checkDocId)
        {
            // Reads isapproved from the most recent check record: top 1 on SQL Server, a
            // rownum-limited ordered subquery on Oracle. The result is true only when that value
            // is 'Y'.
            string applyResult = string.Format("select top 1 isapproved from ad_checkinfo  where SHEETPOINTER_XID ={0} order by approvedtime desc", checkDocId);
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                applyResult = string.Format(@"select a.* from(select isapproved from ad_checkinfo  where SHEETPOINTER_XID ={0} order by approvedtime desc)a
                                    where rownum <=1", checkDocId);
            }
            string IsSubmit = Convert.ToString(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, applyResult));

            return IsSubmit == "Y" ? true : false;
        }

        /// <summary>
        /// 去掉单据类型条件中的“where doctype in”（不分大小写）及括号引号，单据类型本身保持原样
        /// </summary>
        /// <param name="docType">含“where doctype in”的单据类型条件</param>
        /// <returns></returns>
        internal static string StripDocTypeFilter(string docType)
        {
            // The phrase is found case-insensitively, removed, and every "('" and "')" is dropped.
            // "where doctype in('A','B')" becomes "A','B". The phrase must be present: IndexOf
            // returns -1 otherwise and Remove throws, which is why every caller checks for it
            // first.
            int at = docType.ToLower().IndexOf("where doctype in");
            return docType.Remove(at, "where doctype in".Length).Replace("('", "").Replace("')", "").Trim();
        }

        /// <summary>
        /// 将单据类型列表转换为SQL in条件中使用的字符串
        /// </summary>
        /// <param name="values">单据类型列表</param>
        /// <returns></returns>
        internal static string ToSqlInList(string values)
        {
            // Null or whitespace input comes back as it is, and callers use that to skip the
            // filter.
            if (string.IsNullOrWhiteSpace(values))
                return values;
            // Each comma-separated item is trimmed, stripped of surrounding quotes, and has inner
            // quotes doubled; the items are then joined with "','". Example: "A, 'B' ,C'D" becomes
            // "A','B','C''D", which callers wrap as in('...').
            string[] parts = values.Split(',');
            for (int k = 0; k < parts.Length; k++)
                parts[k] = parts[k].Trim().Trim('\'').Replace("'", "''");
            return string.Join("','", parts);
        }

        /// <summary>
        /// 获取DataTable的wrapped函数
        /// </summary>
        /// <param name="sql">Query SQL</param>
        /// <returns></returns>
        private DataTable GetDataTable(string sql)
        {
            // Null comes back when the call yields no data set or a data set with no tables;
            // otherwise the first table is used.
            DataSet dsManual = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
            if (dsManual != null && dsManual.Tables.Count > 0)
            {
                return dsManual.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// 获取给定object的value
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="sql">sql语句</param>
        /// <returns></returns>
        private T GetExecuteScalar<T>(string sql)
        {
            // A value already of type T is cast directly. Any other value is converted with
            // Convert.ChangeType to the runtime type of default(T), so T has to be a value type;
            // every caller here uses decimal.
            T returnValue = default(T);
            object obj = null;
            obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql);
            if (obj is T)
            {
                returnValue = (T)obj;
            }
            else
            {
                returnValue = (T)Convert.ChangeType(obj, returnValue.GetType());
            }
            return returnValue;
        }

        /// <summary>
        /// 获取已办任务列表
        /// </summary>
        /// <param name="totalNum">数据总数</param>
        /// <param name="PageIndex">页码</param>
        /// <param name="PageSize">每页数量</param>
        /// <param name="FromTime">从时间(这个参数以后需要调整，取从date到系统时间)</param>
        /// <param name="DocType">单据类型</param>
        /// <returns></returns>
        public List<HybridDictionary> GetDoneList(int totalNum, int PageIndex, int PageSize, string FromTime, string DocType)
        {
            // A null or whitespace DocType turns the document-type filter off. An old-style "where
            // doctype in(...)" filter is stripped to a bare list before ToSqlInList is applied
            // inside the SQL.
            FromTime = SqlHelper.getSafeParam(FromTime);
            bool IsQueryByDocType = false;
            if (string.IsNullOrWhiteSpace(DocType))
                IsQueryByDocType = false;
            else
                IsQueryByDocType = true;
            decimal UserID = RunServerFunctionObject.CurrentUserID;

            //处理单据类型
            if (IsQueryByDocType && DocType.ToLower().IndexOf("where doctype in") >= 0)
            {
                DocType = StripDocTypeFilter(DocType);
            }

            /* 计算总数 */
            int PageCount = 0;
            int FromIndex = 0;
            int ToIndex = 0;
            //分页计算
            if (totalNum > 0)
            {
                // Same window rule as the to-do list. Example: totalNum 7 with PageSize 5 gives 2
                // pages; PageIndex 2 gives FromIndex 5 and ToIndex 7, so rows 6 and 7 are
                // returned.
                PageCount = Convert.ToInt32(Math.Ceiling((double)totalNum / (double)PageSize));
                if (PageIndex > PageCount)
                    PageIndex = PageCount;
                FromIndex = (PageSize * (PageIndex - 1));
                if (FromIndex + PageSize > totalNum)
                    ToIndex = totalNum;
                else
                    ToIndex = FromIndex + PageSize;
            }
            else
            {
                PageCount = 0;
                PageIndex = 1;
                FromIndex = 0;
                ToIndex = PageSize;
            }

            /* 构造Sql语句 */
            string sql = "";        //构造Sql语句。
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // Oracle variant. A document qualifies when the current user has a check record on
                // or after FromTime. The ROW_NUMBER partition picks that user's latest record per
                // document, which supplies CheckTime and NodeID. FromTime is compared as
                // yyyy-mm-dd text, so it must be given in that form.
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
                            ,(case when menutree.ShowName is null or length(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS ShowName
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
                    ) where ""rownum"" > {4}"
                    , RunServerFunctionObject.CurrentUserID.ToString(), FromTime
                    , IsQueryByDocType ? " and AD_CheckDoc.DocType in('" + ToSqlInList(DocType) + "') " : " "
                    , ToIndex.ToString(), FromIndex.ToString());
            }
            else
            {
                // SQL Server variant with the same rule. Dates are compared on the first ten
                // characters of style 121 text (yyyy-mm-dd), and the final ordering is by
                // CheckTime descending.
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
                            ,(case when menutree.ShowName is null or len(menutree.ShowName)=0 then AD_CheckDoc.DocType else menutree.ShowName end) AS ShowName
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
                         order by CheckTime desc"
                    , RunServerFunctionObject.CurrentUserID.ToString(), FromTime
                    , IsQueryByDocType ? " and AD_CheckDoc.DocType in('" + ToSqlInList(DocType) + "') " : ""
                    , FromIndex.ToString(), ToIndex.ToString());
            }

            DataTable dt = GetDataTable(sql);

            //条件列表
            int i = 1;
            Dictionary<string, string> typeList = new Dictionary<string, string>();
            List<HybridDictionary> list = new List<HybridDictionary>();
            // Each row goes through DoneListAddRowToTable, which evaluates the prompt expression
            // for that row's node and document.
            foreach (DataRow row in dt.Rows)
            {
                //判断是否存在提示信息，如果存在的话不允许显示在界面上
                list.Add(DoneListAddRowToTable(row, ref typeList, i));
                i += 1;
            }

            return list;
        }

        /// <summary>
        /// 获取已办任务列表总数
        /// </summary>
        /// <param name="PageIndex">页码</param>
        /// <param name="PageSize">每页数量</param>
        /// <param name="FromTime">从时间(这个参数以后需要调整，取从date到系统时间)</param>
        /// <param name="DocType">单据类型</param>
        /// <returns>总数</returns>
        public int GetDoneListTotalNum(int PageIndex, int PageSize, string FromTime, string DocType)
        {
            // The count uses the same user, FromTime and document-type filters as GetDoneList,
            // counting distinct check documents joined to CP_CONFIG by workflow. PageIndex and
            // PageSize do not change it.
            FromTime = SqlHelper.getSafeParam(FromTime);
            bool IsQueryByDocType = false; 
            if (string.IsNullOrWhiteSpace(DocType))
                IsQueryByDocType = false;
            else
                IsQueryByDocType = true;
            decimal UserID = RunServerFunctionObject.CurrentUserID;

            //处理单据类型
            if (IsQueryByDocType && DocType.ToLower().IndexOf("where doctype in") >= 0)
            {
                DocType = StripDocTypeFilter(DocType);
            }

            string countSql = "";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // FromTime is compared as yyyy-mm-dd text on Oracle, as in the list query.
                countSql = string.Format(@"SELECT 
			                    count(distinct AD_CheckDoc.ID)
		                    FROM AD_CheckDoc AD_CheckDoc
			                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
		                    WHERE AD_CheckDoc.ID in(
                                  select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0} 
                                    AND to_char(ApprovedTime,'yyyy-mm-dd') >= '{1}'){2}", UserID.ToString(), FromTime, IsQueryByDocType ? 
                                    " and AD_CheckDoc.DocType in('" + ToSqlInList(DocType) + "') " : "");

            }
            else
            {
                // On SQL Server both sides are cut to the first ten characters of style 121 text
                // before comparison.
                countSql = string.Format(@"
                    SELECT count(distinct AD_CheckDoc.ID)
                    FROM AD_CheckDoc AD_CheckDoc
                    JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 
                    WHERE AD_CheckDoc.ID in(select distinct SheetPointer_xid from Ad_CheckInfo where ApprovedUser_Xid = {0}
					    AND SubString(convert(VARCHAR, ApprovedTime, 121), 1, 10) >= SubString(convert(VARCHAR, '{1}', 121), 1, 10)) {2}",
                    UserID.ToString(), FromTime, IsQueryByDocType ?
                        " and AD_CheckDoc.DocType in('" + ToSqlInList(DocType) + "') " : " ");
            }

            int TotalNum = Convert.ToInt32(GetExecuteScalar<decimal>(countSql));

            return TotalNum;
        }

        /// <summary>
        /// 获取我拟的单据列表
        /// </summary>
        /// <param name="totalNum">数据总数</param>
        /// <param name="PageIndex">页码</param>
        /// <param name="PageSize">每页数量</param>
        /// <param name="FromTime">从时间(这个参数以后需要调整，取从date到系统时间)</param>
        /// <param name="DocType">单据类型</param>
        /// <returns></returns>
        public List<HybridDictionary> GetMyDocList(int totalNum, int PageIndex, int PageSize, string FromTime, string DocType)
        {
            // Lists check documents created by the current user, newest creation first. The
            // FromTime parameter is cleaned but not used in either query.
            FromTime = SqlHelper.getSafeParam(FromTime);
            bool IsQueryByDocType = false;
            if (string.IsNullOrWhiteSpace(DocType))
                IsQueryByDocType = false;
            else
                IsQueryByDocType = true;
            decimal UserID = RunServerFunctionObject.CurrentUserID;

            //处理单据类型
            if (IsQueryByDocType && DocType.ToLower().IndexOf("where doctype in") >= 0)
            {
                DocType = StripDocTypeFilter(DocType);
            }

            /* 计算总数 */
            int PageCount = 0;
            int FromIndex = 0;
            int ToIndex = 0;
            //分页计算
            if (totalNum > 0)
            {
                // Same window arithmetic as the other lists. Example: totalNum 40 with PageSize 15
                // and PageIndex 3 gives FromIndex 30 and ToIndex 40.
                PageCount = Convert.ToInt32(Math.Ceiling((double)totalNum / (double)PageSize));
                if (PageIndex > PageCount)
                    PageIndex = PageCount;
                FromIndex = (PageSize * (PageIndex - 1));
                if (FromIndex + PageSize > totalNum)
                    ToIndex = totalNum;
                else
                    ToIndex = FromIndex + PageSize;
            }
            else
            {
                FromIndex = 0;
                ToIndex = PageSize;
            }


            /* 构造Sql语句 */
            string sql = "";        //构造Sql语句。
            // Normalised once here and inserted into both dialect variants inside in('...').
            DocType = ToSqlInList(DocType);
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // Oracle variant. NodeType and EditAttacher of the next node are selected so each
                // row can report whether its attachments may be edited.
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
                                        ,AD_CheckDoc.DocType AS DocType
                                         ,menutree.SHOWNAME as ShowName
                                        ,AD_CheckDoc.DocumentID AS DocumentID
                                        ,d_user.NAME AS CreateByUserName
                                        ,ad_node.DocStatus AS DocStatus
                                        ,ad_node.NodeType AS NodeType 
                                        ,ad_node.EditAttacher AS EditAttacher
                                        ,AD_CheckDoc.DocCreateTime as DocCreateTime
                                        ,AD_CheckDoc.DocTableName as DocTableName
                                    FROM AD_CheckDoc AD_CheckDoc
                                        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
                                        LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid
                                        LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid
                                        left outer join AD_MENUTREE menutree on menutree.DOCTYPE=AD_CheckDoc.DOCTYPE
                                    WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @" 
                                        " + (IsQueryByDocType ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"
                                    order by AD_CheckDoc.DocCreateTime desc
                                ) temp
                            ) t
                        WHERE ""rownum"" <= " + ToIndex.ToString() + @"
                 ) where ""rownum"" > " + FromIndex.ToString();
            }
            else
            {
                // SQL Server variant, windowed by rownum between FromIndex and ToIndex and ordered
                // by DocCreateTime descending.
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
						                ,AD_CheckDoc.DocType AS DocType
                                        ,menutree.SHOWNAME as ShowName
						                ,AD_CheckDoc.DocumentID AS DocumentID
						                ,d_user.NAME AS CreateByUserName
						                ,ad_node.DocStatus AS DocStatus 
                                        ,ad_node.NodeType AS NodeType 
                                        ,ad_node.EditAttacher AS EditAttacher
						                ,AD_CheckDoc.DocCreateTime as DocCreateTime
						                ,AD_CheckDoc.DocTableName as DocTableName
					                FROM AD_CheckDoc AD_CheckDoc
						                JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 		
						                LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid
						                LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid
                                        left outer join AD_MENUTREE menutree on menutree.DOCTYPE=AD_CheckDoc.DOCTYPE
					                WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @"
                                        " + (IsQueryByDocType ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"
			                ) temp
		                ) t
		                WHERE 
			                t.rownum > " + FromIndex.ToString() + " AND t.rownum <=" + ToIndex.ToString() + @"
		                order by DocCreateTime desc";
            }
            DataTable dt = GetDataTable(sql);

            //条件列表
            int i = 1;
            Dictionary<string, string> typeList = new Dictionary<string, string>();
            List<HybridDictionary> list = new List<HybridDictionary>();
            // Rows go through MyDocListAddRowToTable, which may fall back to another configured
            // node of the workflow when the current node has no prompt config.
            foreach (DataRow row in dt.Rows)
            {
                //判断是否存在提示信息，如果存在的话不允许显示在界面上
                list.Add(MyDocListAddRowToTable(row, ref typeList, i));
                i += 1;
            }

            return list;
        }

        /// <summary>
        /// 获取我拟的单据列表总数
        /// </summary>
        /// <param name="PageIndex">页码</param>
        /// <param name="PageSize">每页数量</param>
        /// <param name="FromTime">从时间(这个参数以后需要调整，取从date到系统时间)</param>
        /// <param name="DocType">单据类型</param>
        /// <returns>总数</returns>
        public int GetMyDocListTotalNum(int PageIndex, int PageSize, string FromTime, string DocType)
        {
            // The count uses the same creator and document-type filters as GetMyDocList, counting
            // distinct check documents joined to CP_CONFIG by workflow.
            FromTime = SqlHelper.getSafeParam(FromTime);
            bool IsQueryByDocType = false;
            if (string.IsNullOrWhiteSpace(DocType))
                IsQueryByDocType = false;
            else
                IsQueryByDocType = true;
            decimal UserID = RunServerFunctionObject.CurrentUserID;

            //处理单据类型
            if (IsQueryByDocType && DocType.ToLower().IndexOf("where doctype in") >= 0)
            {
                DocType = StripDocTypeFilter(DocType);
            }

            string countSql = "";
            // The list is normalised once and used in whichever dialect query is built below.
            DocType = ToSqlInList(DocType);
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                countSql = @"SELECT count(distinct AD_CheckDoc.ID)
                    FROM AD_CheckDoc AD_CheckDoc
                        JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid
                    WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @" 
                        " + (IsQueryByDocType ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "") + @"
                    ";


            }
            else
            {
                countSql = @"SELECT count( distinct AD_CheckDoc.ID)
					FROM AD_CheckDoc AD_CheckDoc 
						JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid 				
					WHERE AD_CheckDoc.CreateByUserName_xid = " + UserID.ToString() + @"
                        " + (IsQueryByDocType ? " and AD_CheckDoc.DocType in('" + DocType + "') " : "");
            }
            int TotalNum = Convert.ToInt32(GetExecuteScalar<decimal>(countSql));

            return TotalNum;
        }

        /// <summary>
        /// 判断是否已经提交到下一环节
        /// </summary>
        /// <param name="CheckDocId">checkdocid</param>
        /// <param name="nodeId">nodeid</param>
        /// <returns></returns>
        public bool getPageCanCheck(string CheckDocId,string nodeId)
        {
            // CheckDocId must be numeric. A document can be checked from the page only while its
            // NextNode_xID, turned into text, equals nodeId exactly, so nodeId must be written the
            // same way NextNode_xID.ToString() writes it.
            AD_CHECKDOC checkdoc = (AD_CHECKDOC)RunServerFunctionObject.DBFunction.Select("AD_CheckDoc", decimal.Parse(CheckDocId));
            //判断是否可提交，如果已经提交过，到下一节点的操作，则不允许打开
            if (checkdoc.NextNode_xID.ToString() == nodeId)
            { return true; }
            else { return false; }
        }

        /// <summary>
        /// 判断单据是否已退回到开始节点
        /// </summary>
        /// <param name="checkDocId">审批单Id</param>
        /// <returns></returns>
        private bool GetIsReturnedStart(string checkDocId)
        {
            // Counts rows where the document's next node is a Start node and it has been checked
            // since it was created. The result is true only when that count is exactly 1.
            string returnedSql = string.Format(@"select count(1)
                                        from ad_node n left join ad_checkdoc d
                                        on n.id=d.nextnode_xid 
                                        where d.lastchecktime>d.doccreatetime and n.nodetype='Start' and d.ID={0}", checkDocId);
            object obj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, returnedSql);
            int count = 0;
            count = Convert.ToInt32(obj);
            if (count == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断单据是否已有审批记录
        /// </summary>
        /// <param name="checkDocId">审批单Id</param>
        /// <returns></returns>
        private bool GetIsSubmit(string checkDocId)
        {
            // ExecuteScalar returns the first column of the first row. With no check records the
            // scalar is null, Convert.ToInt32 turns null into 0, and the result is false.
            string submitSql = string.Format("select count(ID) from ad_checkinfo where SHEETPOINTER_XID ={0} group by ID,approvedtime order by approvedtime desc", checkDocId);
            int count = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, submitSql));
            return count > 0 ? true : false;
        }

        /// <summary>
        /// 获取流程相关的N课知道资料
        /// </summary>
        /// <param name="documentID">单据ID</param>
        /// <param name="workflowID">流程ID</param>
        /// <returns></returns>
        private List<HybridDictionary> GetNewNKZDList(decimal documentID, decimal workflowID)
        {
            List<HybridDictionary> list = new List<HybridDictionary>();
            // Published articles are linked to a workflow through their FlowIds text. Matching is
            // plain substring containment of the workflow id's text, using CHARINDEX on SQL Server
            // and instr on Oracle.
            string sql = string.Format(@"SELECT 
	                        A.Id,A.Title
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and CHARINDEX('{0}',FlowIds) >0", workflowID.ToString());
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sql = string.Format(@"SELECT 
	                        A.Id,A.Title
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and instr(FlowIds,'{0}') >0", workflowID.ToString());
            }
            DataSet dsArticle = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
            DataTable dataTable = dsArticle.Tables[0];
            foreach (DataRow dr in dataTable.Rows)
            {
                HybridDictionary doc = new HybridDictionary();
                doc.Add("RecordId", documentID.ToString());
                // Articles are shaped like attachments. The "$_" id prefix sends GetAttacherHtml
                // to the article table, and the ".htm" name and ".HTM" type tell the client to
                // show them as HTML.
                doc.Add("AttacherID", "$_" + dr["id"].ToString());
                doc.Add("AttacherName", dr["title"].ToString() + ".htm");
                doc.Add("DocType", ".HTM");
                list.Add(doc);
            }
            return list;
        }

        /// <summary>
        /// 根据我拟的单据列表数据构建每一行的对象
        /// </summary>
        /// <param name="row">Data数据</param>
        /// <param name="typeList">单据类型列表</param>
        /// <param name="i">第几条</param>
        /// <returns></returns>
        private HybridDictionary MyDocListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i)
        {
            // nodeId is passed by ref because MyDocListGetPromptInfo may replace it with another
            // configured node of the same workflow.
            HybridDictionary apply = new HybridDictionary();
            string content = "";
            string nodeId = row["NodeId"].ToString();

            //推导出摘要则返回至界面上
            content = MyDocListGetPromptInfo(row["DocumentId"].ToString(), row["WorkFlowID"].ToString(), ref nodeId, row["DocType"].ToString());
            if (content != "")
            {
                apply.Add("DocType", row["DocType"].ToString());
                apply.Add("ShowName", row["ShowName"].ToString());
                apply.Add("CheckDocId", row["CheckDocId"].ToString());
                apply.Add("DocumentId", row["DocumentId"].ToString());
                apply.Add("NodeId", nodeId);
                apply.Add("Content", content);
                string DocCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                apply.Add("DocCreateTime", DocCreateTime);
                apply.Add("DocTableName", row["DocTableName"].ToString());

                //开始节点或允许编辑附件的节点可以编辑附件
                string nodeType = DBNull.Value.Equals(row["NodeType"]) ? "" : row["NodeType"].ToString();
                string editAttacher = DBNull.Value.Equals(row["EditAttacher"]) ? "N" : row["EditAttacher"].ToString();
                string canEditAttacher = "N";
                if (nodeType.ToUpper() == "START" || editAttacher == "Y")
                {
                    canEditAttacher = "Y";
                }
                apply.Add("CanEditAttacher", canEditAttacher);
                // When the fallback node was used, NodeId holds the configured node whose prompt
                // was evaluated and WorkNodeID keeps the document's real next node.
                if (nodeId != row["NodeId"].ToString())
                {
                    apply.Add("WorkNodeID", row["NodeId"].ToString());
                }
            }

            return apply;
        }

        /// <summary>
        /// 我拟的单据提示信息，当前节点无配置时取流程中已配置的节点
        /// </summary>
        /// <param name="documentId">单据ID</param>
        /// <param name="workFlowID">流程ID</param>
        /// <param name="nodeId">节点ID，改用已配置节点时返回该节点</param>
        /// <param name="docTypeName">单据类型</param>
        /// <returns></returns>
        private string MyDocListGetPromptInfo(string documentId, string workFlowID, ref string nodeId, string docTypeName)
        {
            // When the current node has no CP_Config row, the lowest configured node id is taken
            // for each NodeType of the workflow. Grouped rows are sorted by NodeType text
            // descending, and the first is used, so a configured 'Start' node comes before an
            // 'End' one.
            DataTable table = RunServerFunctionObject.DBFunction.GetCardData("CP_Config", "Cp_Config.NodeCode_xID = " + nodeId);
            if (table.Rows.Count == 0)
            {
                string sqlNode = "select min(nodecode_xid) as nodeid,b.NodeType from cp_config a,ad_node b where  a.nodecode_xid = b.id and a.workflowcode_xid = " + workFlowID + " group by b.NodeType order by b.NodeType desc";
                DataSet dsNode = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlNode);
                // A workflow with no configured node at all, or a chosen node that still has no
                // config row, gives an empty prompt, and the row is left empty.
                if (dsNode.Tables.Count == 0 || dsNode.Tables[0].Rows.Count == 0)
                {
                    return "";
                }
                nodeId = dsNode.Tables[0].Rows[0]["nodeid"].ToString();
                table = RunServerFunctionObject.DBFunction.GetCardData("CP_Config", "CP_Config.NodeCode_xID = " + nodeId);
                if (table.Rows.Count == 0)
                {
                    return "";
                }
            }

            DataRow cpConfigRow = table.Rows[0];
            string PromptExpression = Convert.ToString(cpConfigRow["PromptExpression"]);

            // From here on the prompt is evaluated exactly as in the to-do and done variants,
            // against the chosen node's expression.
            PromptExpression = "' '+" + PromptExpression;
            PanReceiptType objDocType = PanRoleStructure.GetDocType(docTypeName);
            string objCardName = objDocType.Sheet.Name;
            object result = null;
            VelnoNorSimpleExpression.PanExpressionValueType resultType = VelnoNorSimpleExpression.PanExpressionValueType.Null;
            string message = "";

            if (RunExpressionBySheetWindowMainCard(objCardName, PromptExpression, documentId, false, ref result, ref resultType, ref message))
            {
                if (message == "")
                {
                    return Convert.ToString(result);
                }
                else
                {
                    return message;
                }
            }
            else
            {
                if (message == "")
                {
                    return Convert.ToString(message);
                }
                else
                {
                    return resultType.MainName() + "：" + message;
                }
            }
        }

        /// <summary>
        /// 根据CheckDocID和Node得到下一节点和审批人
        /// </summary>
        /// <param name="docType">单据类型</param>
        /// <param name="checkDocId">审批ID</param>
        /// <param name="nodeId">节点ID</param>
        /// <param name="nextNode">下一节点</param>
        /// <returns></returns>
        private Tuple<string, string> GetNextNodeAndApprover(string docType, string checkDocId, string nodeId, out AD_NODE nextNode)
        {
            // Returns approver ids and names, each joined with "|", and the next node through the
            // out parameter. Failures do not propagate: they are reported in the names slot
            // instead.
            string approverIds = "";
            string approverNames = "";
            nextNode = null;
            try
            {
                AD_NODE currentNode = (AD_NODE)RunServerFunctionObject.DBFunction.Select("AD_Node", Convert.ToDecimal(nodeId));

                //获取下一个节点和审批者
                DataTable table = GetNextNodeInfo(docType, checkDocId, nodeId.ToString());
                //读指定的用户
                if (table != null && table.Rows != null && table.Rows.Count > 0)
                {
                    DataRow nextNodeInfo = table.Rows[0];
                    // When the current node is marked IsAssign = 'Y', no ids are returned and the
                    // names slot gets a fixed label that stands for a chosen approver.
                    if ((currentNode != null) && (currentNode.IsAssign == "Y"))
                    {
                        approverNames = "指定审批人";
                        //不提示审批人
                    }
                    else
                    {
                        List<string> approverNameList = new List<string>();
                        // Approver ids come from the workflow engine for the next node. A user id
                        // with no D_User record is left out of the names, so the two joined lists
                        // can differ in length.
                        List<string> approverList = RunServerFunctionObject.WorkFlowFunction.GetChecker(checkDocId, nextNodeInfo["id"].ToString());

                        //预制收件人
                        if (approverList != null && approverList.Count > 0)
                        {
                            approverList.ForEach((string f) =>
                            {
                                D_USER curUser = (D_USER)RunServerFunctionObject.DBFunction.Select("D_User", Convert.ToDecimal(f));
                                if (curUser != null)
                                {
                                    approverNameList.Add(curUser.Name);
                                }
                            });
                            approverIds = String.Join("|", approverList);
                            approverNames = String.Join("|", approverNameList);
                        }
                    }
                    // The next node is reloaded as a typed AD_NODE only when GetNextNodeInfo found
                    // one; otherwise it stays null.
                    nextNode = (AD_NODE)RunServerFunctionObject.DBFunction.Select("AD_Node", Convert.ToDecimal(nextNodeInfo["id"].ToString()));
                }
                return new Tuple<string, string>(approverIds, approverNames);
            }
            catch (System.Exception ex)
            {
                nextNode = null;
                return new Tuple<string, string>(approverIds, ex.Message);
            }
        }

        /// <summary>
        /// 获取下一节点信息
        /// </summary>
        /// <param name="doctype">单据类型</param>
        /// <param name="checkDocId">审批ID</param>
        /// <param name="nodeId">节点ID</param>
        /// <returns></returns>
        private DataTable GetNextNodeInfo(string doctype, string checkDocId, string nodeId)
        {
            // Returns the AD_Node data of the node the document moves to from nodeId, or null when
            // the document type is unknown or no edge applies.
            DataTable retTable = null;
            //读取当前材料类型
            PanReceiptType docType = PanRoleStructure.GetDocType(doctype);
            if (docType == null)
                return retTable;
            string cardName = docType.Sheet.GetMainPartSheet().Card.Name;
            // Edges (ad_condition rows) of the document's workflow that start at nodeId are read
            // together with the document's id and type. Both ids are inserted as given.
            string sqlCondition = "select con.id as sideid, con.conditionpim,con.conditionpsm,con.ConditionParameters,con.nodeto_xid,doc.documentid as DocumentId,doc.doctype as DocType from ad_checkdoc doc,ad_condition con " +
                "where doc.workflow_xid=con.sheetpointer_xid  and doc.id=" + checkDocId + " and con.nodefrom_xid =" + nodeId;
            DataTable criterions = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlCondition).Tables[0];
            // Rows[0] throws when the node has no outgoing edge; GetNextNodeAndApprover catches
            // that.
            string curDoctype = (string)criterions.Rows[0]["DocType"];
            string curDocumentId = criterions.Rows[0]["DocumentId"].ToString();
            string NodeToID = "";
            foreach (DataRow row in criterions.Rows)
            {
                // An edge with an expression is taken as soon as its expression is true, and the
                // loop stops there. An edge without one is remembered but can be replaced by a
                // later edge. Example: edges [A no condition, B false, C true] give C, and [A no
                // condition, B false] give A.
                if (row["conditionpim"] != null && row["conditionpim"] != DBNull.Value && row["conditionpim"].ToString() != "")
                {
                    string sideExpression = (string)row["conditionpim"];
                    bool isSuccessed = GetSideExpressionResult(sideExpression, curDoctype, cardName, checkDocId, curDocumentId, nodeId);
                    if (isSuccessed)
                    {
                        //若满足条件，读取下一节点
                        NodeToID = row["nodeto_xid"].ToString();
                        break;
                    }
                }
                else
                {
                    NodeToID = row["nodeto_xid"].ToString();
                }
            }
            // No usable edge gives null, so callers must check before reading Rows.
            if (NodeToID == "")
                return retTable;
            else
                retTable = RunServerFunctionObject.DBFunction.GetCardData("AD_Node", decimal.Parse(NodeToID));

            return retTable;
        }

        /// <summary>
        /// 计算根据单据ID计算字段取值
        /// </summary>
        /// <param name="cardName">卡片名</param>
        /// <param name="documentId">单据ID</param>
        /// <returns>取值集合</returns>
        private VelnoNorSimpleExpression.FieldToValueCollection GetFieldToValueCollection(string cardName,
            string documentId)
        {
            // documentId must be numeric. Fields are named by their Description, so side
            // expressions refer to fields by their Chinese names, and the collection itself is
            // named by the card's Description.
            decimal id = decimal.Parse(documentId);
            DataTable data = RunServerFunctionObject.DBFunction.GetCardData(cardName, id);
            //构造程序需要的数据
            PanCard mainCard = PanCardStructure.GetCardByName(cardName);
            VelnoNorSimpleExpression.FieldToValueCollection fieldToValues = new VelnoNorSimpleExpression.FieldToValueCollection(mainCard.Description);
            //data可能会返回多条数据，只取第一条
            DataRow row = data.Rows[0];
            foreach (PanCardField field in mainCard.CardFields)
            {
                // Values are turned into back-end text by TransferValue first, and then typed by
                // field type in the switch below.
                string colValue = TransferValue.ToString(TransferValueType.BackEnd, row[field.Name]);
                switch (field.Type)
                {
                    case PanCardFieldType.Null:
                    case PanCardFieldType.String:
                        fieldToValues.Add(new VelnoNorSimpleExpression.FieldToValue(field.Description, VelnoNorSimpleExpression.PanExpressionValueType.String, colValue));
                        break;
                    case PanCardFieldType.Decimal:
                    case PanCardFieldType.Option:
                    case PanCardFieldType.Int:
                    case PanCardFieldType.Binary:
                        fieldToValues.Add(new VelnoNorSimpleExpression.FieldToValue(field.Description, VelnoNorSimpleExpression.PanExpressionValueType.Decimal, colValue));
                        break;
                    case PanCardFieldType.BitOption:
                        // Both "Y" and "y" count as true here.
                        fieldToValues.Add(new VelnoNorSimpleExpression.FieldToValue(field.Description, VelnoNorSimpleExpression.PanExpressionValueType.Boolean, colValue == "Y" || colValue == "y"));
                        break;
                    case PanCardFieldType.Date:
                        fieldToValues.Add(new VelnoNorSimpleExpression.FieldToValue(field.Description, VelnoNorSimpleExpression.PanExpressionValueType.Date, colValue));
                        break;
                    case PanCardFieldType.Time:
                        fieldToValues.Add(new VelnoNorSimpleExpression.FieldToValue(field.Description, VelnoNorSimpleExpression.PanExpressionValueType.Time, colValue));
                        break;
                }
                //将下拉列表转化为Key列
                bool isOptionXID = field.DependentField != null && field.ValueSet != null;

                // As in RunExpressionBySheetWindowMainCard, option fields also expose their key
                // column, here named Description plus "_xID" and typed as decimal.
                if (isOptionXID)
                {
                    string field_xID = field.Name + "_xID";
                    string colValue_xID = TransferValue.ToString(TransferValueType.BackEnd, row[field_xID]);

                    fieldToValues.Add(new VelnoNorSimpleExpression.FieldToValue(field.Description + "_xID", VelnoNorSimpleExpression.PanExpressionValueType.Decimal, colValue_xID));
                }
            }
            return fieldToValues;
        }

        /// <summary>
        /// 计算边的表达式
        /// </summary>
        /// <param name="sideExpression">边的表达式</param>
        /// <param name="docType">单据类型</param>
        /// <param name="cardName">CARD名称</param>
        /// <param name="checkDocId">审批ID</param>
        /// <param name="documentId">单据ID</param>
        /// <param name="nodeId">节点ID</param>
        /// <returns>表达式是否成立</returns>
        private bool GetSideExpressionResult(string sideExpression, string docType, string cardName, string checkDocId,
            string documentId, string nodeId)
        {
            VelnoNorSimpleExpression.FieldToValueCollection fieldToValues = GetFieldToValueCollection(cardName, documentId);   //计算表达式运行参数

            //计算表达式
            object resultValue = false;  //变量值
            string message = ""; //运行结果信息
            VelnoNorSimpleExpression.PanExpressionValueType resultType = VelnoNorSimpleExpression.PanExpressionValueType.Null;  //返回值类型
            // The run parameters use Chinese names with no record id. The current document type is
            // added separately as CurrentDocType so expressions can branch on it.
            VelnoNorSimpleExpression.ExpressionRunParameterCollection runParameters = new VelnoNorSimpleExpression.ExpressionRunParameterCollection();
            runParameters.InitializeCommonParametersByCnName(RunServerFunctionObject.UserSession.User, decimal.Parse(RunServerFunctionObject.UserSession.UserID), RunServerFunctionObject.UserSession.UserName, RunServerFunctionObject.UserSession.RoleCode, decimal.Parse(RunServerFunctionObject.UserSession.RoleID), RunServerFunctionObject.UserSession.RoleName, null,
                docType, "");
            //单据类型在运行参数中
            runParameters.Add(new VelnoNorSimpleExpression.ExpressionRunParameter("CurrentDocType", VelnoNorSimpleExpression.PanExpressionValueType.String, docType));

            // This overload also receives the document type, card name, document id and check
            // document id, and both ids must parse as decimals.
            bool runResult = RunServerFunctionObject.SystemFunction.RunServerExpression(sideExpression, runParameters, fieldToValues, VelnoNorSimpleExpression.PanExpressionRunType.SideExpression,
            "", docType, cardName, decimal.Parse(documentId), decimal.Parse(checkDocId),
            ref resultValue,
            ref resultType,
            ref message);
            if (runResult)
            {
                // A successful run must produce a boolean; any other result type makes this cast
                // throw InvalidCastException. A failed run throws with the engine's message and
                // the expression text.
                return (bool)resultValue;
            }
            else
                throw new Exception("运行边表达式错误" + message + "\r\nSide Expression = " + sideExpression + ".");
        }

        /// <summary>
        /// 根据TODOLIST获取数据后构建每一行的DOC
        /// </summary>
        /// <param name="row">Data数据</param>
        /// <param name="typeList">单据类型列表</param>
        /// <param name="i">第几条</param>
        /// <returns></returns>
        private HybridDictionary ToDoListAddRowToTable(DataRow row, ref Dictionary<string, string> typeList, int i)
        {
            // The row dictionary is filled only when the node's prompt evaluates to non-empty
            // text. The CheckDocId value comes from the to-do query's Id column.
            HybridDictionary apply = new HybridDictionary();
            string content = "";

            //推导出摘要则返回至界面上
            content = ToDoListGetPromptInfo(row["DocumentId"].ToString(), row["NodeId"].ToString(), row["DocType"].ToString());
            if (content != "")
            {
                // typeList is shared across all rows of one GetToDoList call and records each
                // document type seen once, always with the value "1".
                if (!typeList.ContainsKey(row["DocType"].ToString()))
                {
                    typeList.Add(row["DocType"].ToString(), "1");
                }
                apply.Add("DocType", row["DocType"].ToString());
                apply.Add("ShowName", row["ShowName"].ToString());
                apply.Add("CheckDocId", row["Id"].ToString());
                apply.Add("DocumentId", row["DocumentId"].ToString());
                apply.Add("NodeId", row["NodeId"].ToString());
                apply.Add("Content", content);
                string DocCreateTime = Convert.ToDateTime(row["DocCreateTime"]).ToString("yyyy-MM-dd HH:mm:ss");
                apply.Add("DocCreateTime", DocCreateTime);
                apply.Add("IsNeedCa", row["IsNeedCa"].ToString());
                apply.Add("DocTableName", row["DocTableName"].ToString());
                // The urge, timeout and return flags are passed through as the 'Y'/'N' text
                // computed in the to-do SQL.
                apply.Add("IsUrge", row["IsUrge"].ToString());
                apply.Add("IsTimeout", row["IsTimeout"].ToString());

                apply.Add("IsReturn", row["IsReturn"].ToString());
            }

            return apply;
        }
        /// <summary>
        /// 我的公示列表
        /// </summary>
        /// <param name="totalCount">数据总数</param>
        /// <param name="catalog">栏目</param>
        /// <param name="theme">标题检索</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页数量</param>
        /// <returns></returns>
        public List<HybridDictionary> GetMyNoticeList(int totalCount, string catalog = "", string theme = "", int pageIndex = 1, int pageSize = 15)
        {
            // A notice is visible when a publish row targets all users, the user's id, one of the
            // user's organisations, or one of the user's roles. Optional catalog and title filters
            // narrow the list, and rows are numbered by notice id descending.
            List<HybridDictionary> retList = new List<HybridDictionary>();
            //保存需要输出的内容
            PanDataBaseType dbtype = RunServerFunctionObject.DBFunction.getDbDialet();
            string nowDate = DateTime.Now.ToString("yyyy-MM-dd");
            string UserId = RunServerFunctionObject.CurrentUserID.ToString();
            //Oracle的系统时间需要转换才行
            if (dbtype == PanDataBaseType.Oracle)
                nowDate = "to_date('" + nowDate + "' , 'yyyy-mm-dd hh24:mi:ss')";
            else
                nowDate = "'" + nowDate + "'";
            //处理部门
            StringCollection orgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
            StringBuilder sbOrg = new StringBuilder();
            for (int i = 0; i < orgList.Count; i++)
            {
                sbOrg.Append(orgList[i] + ",");
            }
            if (sbOrg.Length > 0 && sbOrg[sbOrg.Length - 1] == ',')
            {
                sbOrg.Remove(sbOrg.Length - 1, 1);
            }
            string strOrg = sbOrg.ToString();

            //获取当前登录人角色列表
            RoleList roleList = RunServerFunctionObject.UserSession.RoleList;
            StringBuilder sb = new StringBuilder();
            if (roleList != null)
            {
                foreach (RoleClass role in roleList)
                    sb.Append(role.RoleId + ",");

                if (sb.Length > 0 && sb[sb.Length - 1] == ',')
                {
                    sb.Remove(sb.Length - 1, 1);
                }
            }
            else
            {
                sb.Append(RunServerFunctionObject.CurrentRoleID);
            }

            StringBuilder sbFilter = new StringBuilder();


            //增加栏目限制
            if (!string.IsNullOrEmpty(catalog))
            {
                // catalog must equal noticetype exactly, and theme is matched as a substring with
                // LIKE. Single quotes in either are doubled before they are inserted.
                sbFilter.Append(string.Format(" and noticetype='{0}' ", catalog.Replace("'", "''")));
            }
            //增加标题检索信息
            if (!string.IsNullOrEmpty(theme))
            {
                sbFilter.Append(string.Format(" and theme like '%{0}%' ", theme.Replace("'", "''")));
            }


            // SQL Server form. Dates are shown as yyyy-mm-dd through style 23, and null dates or
            // document types become empty strings.
            string mainSql = " select row_number() over(order by id desc) as number,notice,isnull(convert(varchar(100), begindate, 23),'') as begindate,isnull(convert(varchar(100), enddate, 23),'') as enddate, id,theme, eventname, eventtype, recordid, noticetype,isnull(doctype,'')as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime from ad_notice n where "

                + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id "
                + " and (np.toalluser = 'Y' "
                + " or np.to_usercode_xid = " + UserId 
                + (strOrg != "" ? (" or np.to_departname_xid in (" + strOrg + ")") : "")
                + " or np.to_rolename_xid in (" + sb.ToString() + ")"
                + ") ) " + sbFilter.ToString();
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                mainSql = " select row_number() over(order by id desc) as \"number\",notice,nvl(to_char(begindate, 'yyyy-mm-dd'),'') begindate,nvl(to_char(enddate, 'yyyy-mm-dd'),'') enddate, id,theme, eventname, eventtype, recordid, noticetype,nvl(doctype,'') doctype,nvl(to_char(publishtime,'yyyy-mm-dd'),'') publishtime from ad_notice n where "

                + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id "
                + " and (np.toalluser = 'Y' "
                + " or np.to_usercode_xid = " + UserId
                + (strOrg != "" ? (" or np.to_departname_xid in (" + strOrg + ")") : "")
                + " or np.to_rolename_xid in (" + sb.ToString() + ")"
                + ") ) " + sbFilter.ToString();
            }
            // SQL Server pages with top: pageIndex 3 and pageSize 15 keep rows numbered 31 to 45.
            // Oracle gets the same window from number <= 45 and number > 30.
            string sql = string.Format(" select top {0} * from({1})temp where number>{2} ", pageSize, mainSql, (pageIndex - 1) * pageSize);

            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sql = string.Format(" select * from (select * from({1}) temp where \"number\" <={0} ) where \"number\" > {2} ", pageIndex * pageSize, mainSql, (pageIndex - 1) * pageSize);
            }
            DataTable dataTable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            if (dataTable.Rows != null && dataTable.Rows.Count > 0)
            {
                int pageCount = totalCount / pageSize + (totalCount % pageSize > 0 ? 1 : 0);
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    HybridDictionary hash = new HybridDictionary();
                    // Each row becomes a map keyed by lowercased column name. DBNull values are
                    // stored as they are, not converted to empty strings.
                    foreach (DataColumn dataColumn in dataTable.Columns)
                    {
                        hash.Add(dataColumn.ColumnName.ToLower(), dataRow[dataColumn]);
                    }
                    retList.Add(hash);
                }
            }
            return retList;
        }

        /// <summary>
        /// 我的公示列表总数
        /// </summary>
        /// <param name="catalog">栏目</param>
        /// <param name="theme">标题检索</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页数量</param>
        /// <returns></returns>
        public int GetMyNoticeListTotalNum(string catalog = "", string theme = "", int pageIndex = 1, int pageSize = 15)
        {
            //保存需要输出的内容
            HybridDictionary retHash = new HybridDictionary();
            PanDataBaseType dbtype = RunServerFunctionObject.DBFunction.getDbDialet();
            string nowDate = DateTime.Now.ToString("yyyy-MM-dd");
            string UserId = RunServerFunctionObject.CurrentUserID.ToString();
            //Oracle的系统时间需要转换才行
            if (dbtype == PanDataBaseType.Oracle)
                nowDate = "to_date('" + nowDate + "' , 'yyyy-mm-dd hh24:mi:ss')";
            else
                nowDate = "'" + nowDate + "'";
            //处理部门
            StringCollection orgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
            StringBuilder sbOrg = new StringBuilder();
            for (int i = 0; i < orgList.Count; i++)
            {
                sbOrg.Append(orgList[i] + ",");
            }
            if (sbOrg.Length > 0 && sbOrg[sbOrg.Length - 1] == ',')
            {
                sbOrg.Remove(sbOrg.Length - 1, 1);
            }
            string strOrg = sbOrg.ToString();

            //获取当前登录人角色列表
            RoleList roleList = RunServerFunctionObject.UserSession.RoleList;
            StringBuilder sb = new StringBuilder();
            if (roleList != null)
            {
                foreach (RoleClass role in roleList)
                    sb.Append(role.RoleId + ",");

                if (sb.Length > 0 && sb[sb.Length - 1] == ',')
                {
                    sb.Remove(sb.Length - 1, 1);
                }
            }
            else
            {
                sb.Append(RunServerFunctionObject.CurrentRoleID);
            }

            StringBuilder sbFilter = new StringBuilder();

           

            //增加栏目限制
            if (!string.IsNullOrEmpty(catalog))
            {
                sbFilter.Append(string.Format(" and noticetype='{0}' ", catalog.Replace("'", "''")));
            }
            //增加标题检索信息
            if (!string.IsNullOrEmpty(theme))
            {
                sbFilter.Append(string.Format(" and theme like '%{0}%' ", theme.Replace("'", "''")));
            }
            

            //这里得到数据库的记录总数
            string sql = " select count(1) from ad_notice n where "
                + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id "
                + " and (np.toalluser = 'Y' " 
                + " or np.to_usercode_xid = " + UserId
                + (strOrg != "" ? (" or np.to_departname_xid in (" + strOrg + ")") : "")
                + " or np.to_rolename_xid in (" + sb.ToString() + "))) "+sbFilter.ToString();
            int totalCount = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql));

            return totalCount;
        }

        /// <summary>
        /// 根据CARD定义得到Model
        /// </summary>
        /// <param name="cardName">输入的CARD名称</param>
        /// <param name="useEnName">控制卡片中的字段及卡片以英文名称或中文名称返回</param>
        /// <returns>返回Model</returns>
        private HybridDictionary GetCardModel(string cardName, bool useEnName)
        {
            // An unknown card name throws instead of returning an empty model.
            PanCard card = PanCardStructure.GetCardByName(cardName);
            if (card == null)
            {
                throw new Exception("None card named " + cardName);
            }
            return GetCardModel(card, useEnName);
        }

        /// <summary>
        /// 根据CARD定义生成模型（如果字段是主字段，那么创建主键字段，如果Option型字段，则创建一个对应的字段）
        /// </summary>
        /// <param name="card">输入的CARD</param>
        /// <param name="useEnName">控制卡片中的字段及卡片以英文名称或中文名称返回</param>
        /// <returns>返回卡片</returns>
        private HybridDictionary GetCardModel(PanCard card, bool useEnName)
        {
            // Name always holds the English card name, while CName follows useEnName, so a client
            // can key on Name and display CName.
            HybridDictionary hasCard = new HybridDictionary();
            hasCard.Add("Name", GetCardName(card, true));
            hasCard.Add("CName", GetCardName(card, useEnName));
            hasCard.Add("Description", card.Description);
            List<HybridDictionary> hasFields = new List<HybridDictionary>();

            //遍历卡片中所有的字段
            PanCardField[] fields = card.CardFields;
            foreach (PanCardField field in fields)
            {
                HybridDictionary hasField = new HybridDictionary();
                hasField.Add("Name", GetFieldName(field, true));
                hasField.Add("CName", GetFieldName(field, useEnName));
                hasField.Add("Type", field.Type.MainName());
                hasField.Add("Description", field.Description);
                hasFields.Add(hasField);

                //如果下拉选择器，那么要将最后的一个字段变成下拉选择器名称，将枚举值替换成String型，将其他类型增加标识，与字段集合中的名称中有标识
                //注意这里不是主数据引用型
                bool referField = field.DependentField != null && field.ValueSet != null;

                // Option fields with a value set get a second entry for their key column, named
                // with "_Xid" and described with a "Key:" prefix. It is typed String here,
                // although the expression helpers pass the same column as a decimal.
                if (referField)
                {
                    HybridDictionary hasField_xID = new HybridDictionary();
                    hasField_xID.Add("Name", GetFieldName(field, true) + "_Xid");
                    hasField_xID.Add("CName", GetFieldName(field, useEnName) + "_Xid");
                    hasField_xID.Add("Type", PanCardFieldType.String.MainName());
                    hasField_xID.Add("Description", "Key:" + field.Description);
                    hasFields.Add(hasField_xID);

                }
            }
            hasCard.Add("Fields", hasFields);
            return hasCard;
        }

        /// <summary>
        /// 获取后端SCHEMA文件中字段的中文名称或英文名称
        /// </summary>
        /// <param name="field">输入的字段</param>
        /// <param name="useEnName">取决定定义的中文名称或英文名称</param>
        /// <returns>中文或英文字段</returns>
        private string GetFieldName(PanCardField field, bool useEnName)
        {
            // The English name is the schema field name and the Chinese name is its Description;
            // the expression and model helpers both depend on this choice.
            string name = null;
            if (useEnName)
            {
                name = field.Name;
            }
            else
            {
                name = field.Description;
            }
            return name;
        }

        /// <summary>
        /// 获取后端SCHEMA文件中CARD名称的中文或英文名
        /// </summary>
        /// <param name="card">卡片</param>
        /// <param name="useEnName">决定返回的中文名称或英文名称</param>
        /// <returns>字段名称</returns>
        private string GetCardName(PanCard card, bool useEnName)
        {
            // Same rule for cards: Name when useEnName is true, otherwise Description.
            string name = null;
            if (useEnName)
            {
                name = card.Name;
            }
            else
            {
                name = card.Description;
            }
            return name;
        }
    }
}
