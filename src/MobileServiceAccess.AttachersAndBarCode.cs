/*
 * Serves mobile clients in four areas: attachment upload and deletion, lookup of a workflow
 * document by its bill code, and download of a per-user certificate file. An upload decodes a
 * base64 string of the form "header,payload" and writes it to disk. SaveAttacherInfo then inserts
 * an ATTACHER row, may copy the bytes into the AttacherByte table, and refreshes the owning
 * record's attachment count. DeleteAttacher either flags the row as discarded or removes the
 * files, the byte copy and the row, and then refreshes the same count. A bill-code lookup resolves
 * the bill code to a check-document ID and hands it to one of three list builders, each of which
 * returns an XML string. The dateMark text, always in "yyyy-MM-dd HH:mm:ss" form, links the upload
 * path to the path that later steps rebuild.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;

using PanSchema.DomainObject;
using VelnoNor.Core;
using VelnoNor.Utils;

using AlveLix;
using AlveLix.DBOperation;



using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// 手机服务提供者
/// </summary>
public partial class MobileServiceAccess : PanWebBase
{
    /// <summary>
    /// 上传文件
    /// </summary>
    /// <param name="cardName">卡片名称</param>
    /// <param name="docID">单据ID</param>
    /// <param name="fileName">文件全名</param>
    /// <param name="nodeID"></param>
    /// <param name="fileData">文件的字符串</param>
    /// <param name="attacherID">返回附件ID</param>
    /// <param name="msg">返回结果</param>
    /// <returns>true表示成功，false表示失败</returns>
    public bool UploadAttacherBase64(string cardName, decimal docID, decimal nodeID, string fileName, string fileData, out string msg, out decimal attacherID)
    {
        // Both out values are set first, so every failure return leaves msg with a reason and
        // attacherID at -1.
        msg = "";
        attacherID = decimal.MinusOne;

        try
        {
            // The mark is taken once and handed to both GetFilePath and SaveAttacherInfo.
            // SaveAttacherInfo and DeleteAttacher parse it back with ParseExact in exactly this
            // format, so changing the format string breaks both.
            string dateMark = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Catches an empty string. A non-empty string without a comma is caught by the
            // split-length check below, and a null fileData throws here and ends up in the catch
            // block.
            if (fileData.Length == 0 && !fileData.Contains(','))
            {
                msg = "上传文件BASE64格式不正确。";
                return false;
            }

            string headstr = "";
            string fileStr = "";

            // A data-URL style value such as "data:image/png;base64,AAAA" splits into the header
            // "data:image/png;base64" and the payload "AAAA". If there are further commas, only
            // the second segment is decoded.
            string[] sArray = fileData.Split(new char[] { ',' });

            if (sArray.Length >= 2)
            {
                headstr = sArray[0];
                // CRLF pairs are stripped from the payload before it reaches
                // Convert.FromBase64String.
                fileStr = sArray[1].Replace("\r\n", "");
            }
            else
            {

                msg = "上传文件BASE64格式不正确。";
                return false;
            }

            // Drops any directory part sent by the client, so "photos/a.png" becomes "a.png"
            // before it is used in paths and stored as DocName.
            fileName = Path.GetFileName(fileName);

            // Gives an upper-cased extension including the dot, such as ".PNG", or an empty string
            // when the name has no extension.
            string extName = Path.GetExtension(fileName).ToUpper();

            // SaveAttacherInfo copies the file into AttacherByte only when a file exists at the
            // path it rebuilds itself. The layout produced here and that rebuilt layout must
            // match, or the byte copy is skipped without notice.
            string filePath = RunServerFunctionObject.AccessoryFunction.GetFilePath(cardName, dateMark, fileName);

            // File.Create cannot create missing folders, so the target directory is created first.
            IoFileAndDirectory.CreateDirectory(Path.GetDirectoryName(filePath), true);

            //把Base64字符传转换成Byte字符传
            byte[] bytes = Convert.FromBase64String(fileStr);

            //生成物理文件
            using (FileStream fs = File.Create(filePath))
            {
                // The stream is fully written and closed before SaveAttacherInfo runs, because
                // that method may reopen the same file to copy its bytes.
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush();
                fs.Close();
            }
            // A client upload is recorded as not system-uploaded, with an empty filter type and
            // value. nodeID is stored only when it is greater than zero.
            ATTACHER attacher = SaveAttacherInfo(cardName, dateMark, fileName, extName, docID, filePath,
                false, "", "", nodeID);
            // The ID comes from the object returned by Insert, not from the object built before
            // the insert.
            attacherID = attacher.ID;
            return true;
        }
        catch (Exception ex)
        {
            // Any failure is reported through msg and false, including bad base64
            // (FormatException), I/O errors and database errors. If the insert fails, the file
            // written above stays on disk.
            msg = "上传文件时出现错误：" + ex.Message;
            return false;
        }
    }

    #region 辅助方法

    /// <summary>
    /// 保存附件信息
    /// </summary>
    /// <param name="cardName"></param>
    /// <param name="dateMark"></param>
    /// <param name="fileName"></param>
    /// <param name="extName"></param>
    /// <param name="recordId"></param>
    /// <param name="filePath"></param>
    /// <param name="isSystemUpload"></param>
    /// <param name="filterType"></param>
    /// <param name="filterValue"></param>
    /// <param name="nodeId"></param>
    /// <returns></returns>
    private ATTACHER SaveAttacherInfo(string cardName, string dateMark, string fileName, string extName, decimal recordId, string filePath,
        bool isSystemUpload, string filterType, string filterValue, decimal nodeId = 0)
    {
        // Builds the attachment record from the upload details, inserts it, then runs the optional
        // byte copy and the count refresh in that order.
        ATTACHER attacher = new ATTACHER();

        attacher.CardName = cardName;
        attacher.DateMark = dateMark;
        // A new attachment starts as deletable, not discarded, downloadable, visible to everyone
        // and previewable.
        attacher.DeleteAble = "Y";
        attacher.Discard = "N";
        attacher.DocName = fileName;
        attacher.DocType = extName;
        attacher.DownloadAble = "Y";
        attacher.EveryoneVisible = "Y";
        attacher.PreviewAble = "Y";
        attacher.RecordId = recordId;
        // With the default nodeId of 0, or any negative value, Node_xID is left unset.
        if (nodeId > 0)
        {
            attacher.Node_xID = nodeId;
        }
        attacher.SystemUpload = "N";
        attacher.SystemUpload = isSystemUpload ? "Y" : "N";
        attacher.FilterType = filterType;
        attacher.FilterValue = filterValue;
        // The session user ID is parsed as a decimal. Non-numeric text throws FormatException,
        // which reaches the caller's catch block.
        attacher.UploadUserCode_xID = decimal.Parse(RunServerFunctionObject.UserSession.UserID);

        // Insert returns the stored object with its ID filled in, and that ID becomes the key of
        // the AttacherByte row.
        attacher = (ATTACHER)RunServerFunctionObject.DBFunction.Insert(attacher);

        decimal id = attacher.ID;

        // Turns the mark into a 14-digit stamp, yyyyMMddHHmmss. The first six digits (year and
        // month) name the folder, and the whole stamp is appended to the file name.
        string newRenameDateString = DateTime.ParseExact(dateMark, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
        string orignalPath = Path.Combine(UploadAttacherModel.UploadPath, cardName, newRenameDateString.Substring(0, 6)); //按年月分文件夹
        // The rebuilt name is the original name, an underscore and the stamp, for example "a.png_"
        // followed by the 14 digits.
        string attacherFilePath = Path.Combine(orignalPath, fileName + "_" + newRenameDateString);
        // If no file exists at the rebuilt path, the byte copy is skipped. The bool returned by
        // SaveAttacherFileToDB is not checked either way.
        if (File.Exists(attacherFilePath))
        {
            SaveAttacherFileToDB(attacherFilePath, extName, id, fileName);
        }

        // The count is refreshed after the insert, so the new row is included.
        UpdateAttacherCount(cardName, recordId);

        return attacher;
    }

    /// <summary>
    /// 保存附件到数据库表中
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="extName"></param>
    /// <param name="id"></param>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private bool SaveAttacherFileToDB(string filePath, string extName, decimal id, string fileName)
    {
        // Everything depends on the AttacherByte config flag. When it is off, nothing is read and
        // false is returned.
        if (VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByte)
        {
            // FileMode.Open throws if the file is missing, which is why the caller checks
            // File.Exists first.
            using (System.IO.Stream input = File.Open(filePath, FileMode.Open))
            {
                byte[] Bits = null;

                // Image extensions are matched case-insensitively and stored after
                // AlveLix.ImageHelper.CompressImage. Every other type is stored with its raw
                // bytes.
                if (extName.ToUpper() == ".JPG" || extName.ToUpper() == ".PNG" || extName.ToUpper() == ".JPEG" || extName.ToUpper() == ".GIF" || extName.ToUpper() == ".BMP")
                {
                    using (System.IO.Stream resizeStream = AlveLix.ImageHelper.CompressImage(input))
                    {
                        // Rewinds the compressed stream so the read starts at its first byte,
                        // wherever CompressImage left the position.
                        resizeStream.Seek(0, System.IO.SeekOrigin.Begin);
                        Bits = new byte[resizeStream.Length];
                        resizeStream.Read(Bits, 0, Bits.Length);
                        resizeStream.Close();
                    }
                }
                else
                {
                    Bits = new byte[input.Length];
                    input.Read(Bits, 0, Bits.Length);
                    input.Close();
                }

                // Single quotes are doubled so the name and extension cannot end the quoted SQL
                // literals early. A null becomes an empty string.
                string safeExtName = (extName ?? "").Replace("'", "''");
                string safeFileName = (fileName ?? "").Replace("'", "''");

                // The decimal id goes into all three statements as plain text.
                string strCheckSql = string.Format("select count(*) from AttacherByte where id={0}", id);
                // Only DocData is bound as a parameter, because it is binary.
                string insertSql = string.Format("insert into AttacherByte(id,DocType,DocName,DocData)values({0},'{1}','{2}',@DocData)", id, safeExtName, safeFileName);
                string updateSql = string.Format("update AttacherByte set DocData =@DocData where id={0}", id);

                // Oracle uses ":" as its bind-variable prefix, so "@" is swapped for ":" in the
                // statements that carry the parameter.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    insertSql = insertSql.Replace("@", ":");
                    updateSql = updateSql.Replace("@", ":");
                }

                //附件库存放数据
                if (VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByteInExtraDB)
                {
                    Dictionary<string, object> argsDic = new Dictionary<string, object>();
                    argsDic.Add("DocData", Bits);

                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        // The Oracle helper's count is cast straight to decimal, while the SQL
                        // Server branch converts its result with Convert.ToInt32.
                        decimal strExistsResult = (decimal)VelnoNor.Models.Accessory.OracleHelper.GetScalar(strCheckSql);
                        // A row is inserted only when none exists for this id. An existing row is
                        // left untouched and true is still returned, so saving twice never
                        // replaces the stored bytes.
                        if (strExistsResult == 0)
                        {
                            return VelnoNor.Models.Accessory.OracleHelper.InsertDataWithBlobField(insertSql, argsDic);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        object strExistsResult = VelnoNor.Models.Accessory.MSSQLHelper.ExecuteScalar(strCheckSql);
                        if (Convert.ToInt32(strExistsResult) == 0)
                        {
                            return VelnoNor.Models.Accessory.MSSQLHelper.InsertDataWithBlobField(insertSql, argsDic);
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else
                {

                    // On the main-database path the DocData parameter is created through
                    // DBFunction rather than through a dictionary.
                    IPanExternalDbParameters paras;
                    paras = RunServerFunctionObject.DBFunction.CreateParameters();

                    paras.AddWithValue("DocData", Bits);

                    object strExistsResult = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, strCheckSql);
                    if (Convert.ToInt32(strExistsResult) == 0)
                    {
                        // Returns true after the insert without looking at the affected-row count.
                        RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, insertSql, paras);
                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 更新附件数量
    /// </summary>
    /// <param name="cardName"></param>
    /// <param name="recordId"></param>
    private void UpdateAttacherCount(string cardName, decimal recordId)
    {
        // The refresh runs only when PanEnvironment.SystemName equals the literal below. For any
        // other system this method does nothing.
        string customProject = PanEnvironment.SystemName;

        if (customProject == "velnenex")
        {
            // Exceptions are swallowed so a failed count refresh never turns a finished upload or
            // delete into a failure.
            try
            {
                // cardName is inserted as a table name, so only letters, digits and underscores
                // are accepted, and any other name returns without updating. An empty name passes
                // this check, its statement fails, and the catch absorbs the error.
                if (!cardName.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                {
                    return;
                }

                // Sets the ATTACHER column of the card-table row whose ID is recordId to the
                // number of non-discarded attachments for that card and record. For example, three
                // attachments with one discarded give 2.
                string updateSql = string.Format(
                                                @"update {0} set ATTACHER=(
                                                                select count(1) as totalCount from ATTACHER 
                                                                where CARDNAME='{0}' and RECORDID={1} and DISCARD='N')
                                                                where ID={1}",
                                                cardName, recordId);

                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, updateSql);
            }
            catch (Exception)
            {

            }
        }
    }

    #endregion

    /// <summary>
    /// 删除附件
    /// </summary>
    /// <param name="attacherID"></param>
    /// <param name="reallyDelete"></param>
    /// <param name="msg"></param>
    /// <returns></returns>
    public bool DeleteAttacher(decimal attacherID, bool reallyDelete, out string msg)
    {
        try
        {

            // Loads the attachment by ID. A missing row comes back as null and is reported as
            // already deleted.
            ATTACHER attacher = (ATTACHER)RunServerFunctionObject.DBFunction.Select("Attacher", attacherID);


            if (attacher == null)
            {
                msg = "附件信息不存在或已删除。";
                return false;
            }

            // Anyone whose user code is not "admin" (compared after ToLower) may delete only
            // attachments they uploaded.
            if (RunServerFunctionObject.CurrentUserCode.ToLower() != "admin")
                if (RunServerFunctionObject.CurrentUserID != attacher.UploadUserCode_xID)
                {
                    msg = "暂不允许删除他人上传的附件，如有疑问，请咨询系统管理员。";
                    return false;
                }

            // A soft delete only sets Discard to "Y". The file, the byte copy and the row all
            // stay, but the count refresh below stops counting the attachment.
            if (!reallyDelete)
            {
                //一般为软删
                attacher.Discard = "Y";
                RunServerFunctionObject.DBFunction.Update(attacher);
            }
            else
            {
                //真实删除
                //1.删除物理文件
                string DateMark = attacher.DateMark;
                // The file path is rebuilt with the same rules SaveAttacherInfo used. If DateMark
                // is not exactly in "yyyy-MM-dd HH:mm:ss" form, ParseExact throws and the delete
                // is reported as an error.
                string cardName = attacher.CardName;
                string fileName = attacher.DocName;
                string newRenameDateString = DateTime.ParseExact(DateMark, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
                string orignalPath = Path.Combine(UploadAttacherModel.UploadPath, cardName, newRenameDateString.Substring(0, 6)); //按年月分文件夹
                string attacherFilePath = Path.Combine(orignalPath, fileName + "_" + newRenameDateString);

                // Also targets a sibling file that has the same stamp but a ".pdf" extension. For
                // example, "a.docx" gives "a.pdf_" followed by the stamp.
                string attacherFilePDFPath = Path.Combine(orignalPath, Path.GetFileNameWithoutExtension(fileName) + ".pdf_" + newRenameDateString);
                // The existence checks let a delete go ahead when either file is already gone.
                if (File.Exists(attacherFilePath))
                    File.Delete(attacherFilePath);
                if (File.Exists(attacherFilePDFPath))
                    File.Delete(attacherFilePDFPath);
                //2.删除附件库中的数据
                if (VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByte)
                {
                    // Removal order is the physical files, then the AttacherByte row (only when
                    // that feature is enabled, using the same store choice as
                    // SaveAttacherFileToDB), then the ATTACHER row itself.
                    string strCheckSql = "delete from AttacherByte where id=" + attacherID.ToString();
                    //附件库存放数据
                    if (VelnoNor.Utils.AppConfigUtil.appConfigXML.AttacheManager.AttacherByteInExtraDB)
                    {
                        if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                        {
                            VelnoNor.Models.Accessory.OracleHelper.ExecuteNonQuery(strCheckSql);
                        }
                        else
                        {
                            VelnoNor.Models.Accessory.MSSQLHelper.ExecuteNonQuery(strCheckSql);
                        }
                    }
                    else
                        RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, strCheckSql);
                }


                //3.删除数据库的附件记录
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from ATTACHER where id=" + attacherID.ToString());
            }


            // msg is set before the count refresh, which swallows its own errors and so cannot
            // undo the reported success.
            msg = "success";

            // Runs for both soft and hard deletes, using the record loaded before the delete. A
            // null RecordId throws at .Value and is reported through the catch block.
            UpdateAttacherCount(attacher.CardName, attacher.RecordId.Value);

            return true;
        }
        catch (Exception ex)
        {
            msg = "删除附件时出现错误：" + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// 根据单据编号获取单据信息
    /// </summary>
    /// <param name="billCode"></param>
    /// <param name="listType"></param>
    /// <returns></returns>
    public string GetDocListByBarCode(string billCode, string listType)
    {
        // The bill code passes through SqlHelper.getSafeParam before it is placed inside the
        // quoted literal.
        billCode = AlveLix.SqlHelper.getSafeParam(billCode);

        string returnStr = "";

        //查询单据编号下的单据信息
        string sql = "select  checkdocId from ZS_EXT_DocData where billcode='" + billCode + "'";

        // Only the first result table is read.
        DataTable table = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
        if (table.Rows.Count > 0)
        {
            // If several rows share the bill code, only the first is used. The column is read as
            // "CheckDocID" while the query selects "checkdocId", which works because DataRow name
            // lookup falls back to a case-insensitive match.
            string tCheckdocId = table.Rows[0]["CheckDocID"].ToString();

            switch (listType.ToLower())
            {
                case "todolist":
                    returnStr = GetToDoListByBarCode(tCheckdocId);
                    break;
                case "donelist":
                    returnStr = GetDoneListByBarCode(tCheckdocId);
                    break;
                default:
                    returnStr = GetMyDocListByBarCode(tCheckdocId);
                    break;
            }

            return returnStr;
        }
        else
        {
            // When no row matches, an exception carrying the bill code is thrown instead of an
            // empty result being returned.
            throw new Exception("未查询到编号为 '" + billCode + "' 的单据信息！");
        }
    }

    /// <summary>
    /// 获取我的单据
    /// </summary>
    /// <param name="checkDocID"></param>
    /// <returns></returns>
    public string GetMyDocListByBarCode(string checkDocID)
    {
        try
        {
            // Round-trips the ID through decimal so only numeric text reaches the SQL. For
            // example, " 15 " becomes "15", while non-numeric text throws FormatException, which
            // is rethrown below.
            checkDocID = decimal.Parse(checkDocID, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

            //返回表
            string sql = "";

            // The two dialects differ only in their null and length functions (nvl/length versus
            // is null/len). In both, DocTypeShowName falls back to DocType when the menu show name
            // is missing or empty.
            if (DBType == PanDataBaseType.Oracle)
            {
                // Returns the document only if the current user created it. The inner join to
                // CP_CONFIG also drops documents whose workflow has no configuration row.
                sql = @" SELECT  distinct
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
                                    WHERE AD_CheckDoc.CreateByUserName_xid = " + RunServerFunctionObject.CurrentUserID.ToString() +
                      " and AD_CheckDoc.ID=" + checkDocID;

            }
            else
            {
                sql = @"SELECT  distinct 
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
					                WHERE AD_CheckDoc.CreateByUserName_xid = " + RunServerFunctionObject.CurrentUserID.ToString()
                      + " and AD_CheckDoc.ID=" + checkDocID;
            }

            DataTable dt = GetDataTable(sql);

            StringBuilder sb = new StringBuilder();
            // The output has the shape <NewDataSet
            // MobileMyDocList=""><Table><pageTotalNum>n</pageTotalNum>rows</Table></NewDataSet>,
            // where n is the number of distinct rows, 0 or more.
            sb.Append("<Table><pageTotalNum>");
            sb.Append(dt.Rows.Count);
            sb.Append("</pageTotalNum>");

            //行数
            int rowsIndex = 1;

            //附件字典
            Dictionary<string, string> dicAttacher = new Dictionary<string, string>();

            foreach (DataRow row in dt.Rows)
            {
                // The row helper appends to the same builder through ref, with a 1-based row index
                // and an attachment dictionary shared across rows.
                MyDocListAddRowToTable(row, ref dicAttacher, rowsIndex, ref sb);
                rowsIndex++;
            }


            sb.Append(@"</Table>");

            return @"<NewDataSet MobileMyDocList="""">" + sb?.ToString() + "</NewDataSet>";
        }
        catch (Exception ex)
        {
            // The rethrow keeps only the message, so callers get a plain Exception without the
            // original type or stack trace.
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// 获取领导之前已办
    /// </summary>
    /// <param name="checkDocID"></param>
    /// <returns></returns>
    public string GetDoneListByBarCode(string checkDocID)
    {
        try
        {
            checkDocID = decimal.Parse(checkDocID, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

            decimal CurrentUserID = RunServerFunctionObject.CurrentUserID;

            string sql = "";


            if (DBType == PanDataBaseType.Oracle)
            {
                // Reads every approval record for the document whose node is configured in
                // CP_CONFIG for its workflow, ordered by approval time from oldest to newest.
                sql = @"SELECT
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
                                    ,Ad_CheckInfo.ApprovedUser_Xid
                                  FROM Ad_CheckInfo Ad_CheckInfo
                                  LEFT OUTER JOIN AD_CheckDoc AD_CheckDoc ON ad_checkdoc.ID = Ad_CheckInfo.SheetPointer_xid
                                  LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
                                  LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid
                                  LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid AND Ad_CheckInfo.node_xid = g.nodecode_xid
                                  WHERE AD_CheckDoc.ID=" + checkDocID + " order by Ad_CheckInfo.APPROVEDTIME asc";
            }
            else
            {
                sql = @"SELECT 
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
                                        ,Ad_CheckInfo.ApprovedUser_Xid
				                    FROM Ad_CheckInfo Ad_CheckInfo 
				                    LEFT OUTER JOIN AD_CheckDoc AD_CheckDoc ON ad_checkdoc.ID = Ad_CheckInfo.SheetPointer_xid
                                    LEFT OUTER JOIN ad_menutree menutree ON AD_CheckDoc.DocType = menutree.DocType 
				                    LEFT OUTER JOIN d_user d_user ON d_user.id = AD_CheckDoc.CreateByUserName_xid 
				                    LEFT OUTER JOIN ad_node ad_node ON ad_node.id = AD_CheckDoc.nextnode_xid JOIN CP_CONFIG g ON AD_CheckDoc.workflow_xid = g.workflowcode_xid AND Ad_CheckInfo.node_xid = g.nodecode_xid 
				                    WHERE AD_CheckDoc.ID=" + checkDocID + " order by Ad_CheckInfo.APPROVEDTIME asc";
            }

            DataTable dt = GetDataTable(sql);

            // Keeps only the current user's approval records. Because ApprovedUser_Xid is numeric,
            // the filter compares numbers.
            DataRow[] row1 = dt.Select("ApprovedUser_Xid=" + CurrentUserID.ToString());

            // If the user approved nothing, only the newest record is kept. For example, with
            // three records and none by the user, only the third is returned. If there are no
            // records at all, the array stays empty and the total is 0.
            if (row1.Length == 0 && dt.Rows.Count > 0)
            {
                //赋初始为最后一条
                row1 = new DataRow[] { dt.Rows[dt.Rows.Count - 1] };
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<Table><pageTotalNum>");
            // The total counts the filtered rows, not all rows returned by the query.
            sb.Append(row1.Length);
            sb.Append("</pageTotalNum>");

            //行数
            int rowsIndex = 1;

            //附件字典
            Dictionary<string, string> dicAttacher = new Dictionary<string, string>();

            foreach (DataRow row in row1)
            {
                // Each selected row is written by the done-list row helper, which shares the
                // builder and the attachment dictionary by ref.
                DoneListAddRowToTable(row, ref dicAttacher, rowsIndex, ref sb);
                rowsIndex++;
            }


            sb.Append(@"</Table>");

            return @"<NewDataSet MobileDoneList="""">" + sb?.ToString() + "</NewDataSet>";

        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// 获取代办单据
    /// </summary>
    /// <param name="checkDocID"></param>
    /// <returns></returns>
    public string GetToDoListByBarCode(string checkDocID)
    {
        try
        {
            // The same decimal round-trip as in the other builders keeps non-numeric IDs out of
            // the SQL.
            checkDocID = decimal.Parse(checkDocID, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

            #region sql
            string CurrentUserID = RunServerFunctionObject.CurrentUserID.ToString();

            string sql = "";

            if (DBType == PanDataBaseType.Oracle)
            {

                // The document qualifies if the current user is a recipient in AD_CHECKUSER, or
                // created it and ZS_EXT_DOCDATA marks it as returned to the starter. IsUrge turns
                // null or empty into "N", and IsTimeout is "Y" when TIMEOUTDAYS is positive.
                // IsReturn is "N" only when the newest check record has isapproved = 'Y', so it is
                // "Y" when there are no records at all.
                sql = @"SELECT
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
                                            where c.TOUSER_XID=" + CurrentUserID + @" or (a.CREATEBYUSERNAME_XID=" + CurrentUserID + @" and b.ISRETURNEDSTART='Y')
					                    )
					                    and checkDoc.ID=" + checkDocID;
            }
            else
            {
                // This SQL Server version gets the newest check record with "top 1 ... order by"
                // where the Oracle version uses an ordered subquery with rownum.
                sql = @"SELECT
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
                                        where c.TOUSER_XID=" + CurrentUserID + @" or (a.CREATEBYUSERNAME_XID=" + CurrentUserID + @" and b.ISRETURNEDSTART='Y')
					                )
					                and checkDoc.ID=" + checkDocID;
            }

            #endregion

            DataTable dt = GetDataTable(sql);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Unlike the other two builders, this one writes the total as an attribute of Table
            // rather than as a child element.
            sb.Append("<Table pageTotalNum ='" + dt.Rows.Count.ToString() + "'>");

            //附件字典
            Dictionary<string, string> dicAttacher = new Dictionary<string, string>();

            //行数
            int rowsIndex = 1;

            foreach (DataRow row in dt.Rows)
            {
                // This row helper returns a string for the caller to append instead of writing
                // into the builder by ref.
                sb.Append(ToDoListAddRowToTable(row, ref dicAttacher, rowsIndex));
                rowsIndex++;
            }

            if (dicAttacher.Count > 0)
            {
                sb.Append("</Rows>");
            }
            sb.Append(@"</Table>");

            return @"<NewDataSet MobileToDoList="""">" + sb?.ToString() + "</NewDataSet>";
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// 下载CA证书
    /// </summary>
    /// <param name="usercode">用户编码</param>
    public byte[] DownoadCA(string usercode)
    {
        // Returns null unless usercode is non-empty, matches the current user's code ignoring
        // case, and has no directory part. For example, "../x" fails because GetFileName turns it
        // into "x".
        if (string.IsNullOrEmpty(usercode)
            || !string.Equals(usercode, RunServerFunctionObject.CurrentUserCode, StringComparison.OrdinalIgnoreCase)
            || usercode != Path.GetFileName(usercode))
        {
            return null;
        }

        usercode = AlveLix.SqlHelper.getSafeParam(usercode);

        byte[] Bits = null;

        // The certificate is looked up as "<usercode>.pfx" under MobileApp/CA in the application's
        // base directory.
        string path = System.AppDomain.CurrentDomain.BaseDirectory + "MobileApp/CA/" + usercode + ".pfx";

        // A missing file also returns null.
        if (File.Exists(path))
        {
            // The file is known to exist here, so OpenOrCreate simply opens it.
            FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate);
            Bits = new byte[fileStream.Length];

            BinaryReader br = new BinaryReader(fileStream);


            // The whole file is read in one call. The int cast limits this to files under 2 GB.
            Bits = br.ReadBytes((int)fileStream.Length);
            br.Close();
            br = null;

            fileStream.Close();
        }
        return Bits;

    }

}
