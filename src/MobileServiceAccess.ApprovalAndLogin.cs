/*
 * Serves a mobile approval client: it renders one data row as Rows/Row XML, sends single or batch
 * approval and rejection requests through PanServerAccess.DriveDocument, registers and checks
 * mobile devices in AD_AppLoginCheck, and moves attachment bytes between the request, the upload
 * folder and the database. When a rejection arrives without a target node, ProcessDocument first
 * calls GetBackNodeID. Both drive methods then read the same two-level JSON result, Success and
 * Result.Succeed. Failures are written through Writlog, which reads the user from
 * RunServerFunctionObject.UserSession, the same shared session that LoginCheck replaces with an
 * admin identity. UploadAttacher and downloadFile build disk paths with one pattern,
 * UploadPath/card/yyyyMM/name_yyyyMMddHHmmss.
 */
using System;
using System.Xml;
using System.Collections.Specialized;
using System.Data;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Web.Services;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Nullables;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using AlveLix;
using AlveLix.LogHelper;
using VelnoNor.Core;
using VelnoNor;
using PanSchema.DomainObject;
using SelvaNo;
using SelvaNo.Base;
using PanServerExternalFunction;
using VelnoNor.Utils;
using VelnoNor.Models.Accessory;
using VelnoNor.Server;
using System.Web.UI;


public partial class MobileServiceAccess : PanWebBase
{
    /// <summary>
    /// 创建刷新显示DataRow的详细信息
    /// </summary>
    /// <param name="cardName">卡片名</param>
    /// <param name="xmlTableDic">记录每个区域对应的xml</param>
    /// <param name="row">要生成明细列表信息的行</param>
    /// <returns>明细列表</returns>
    string CreateDetailPage2(string cardName, Dictionary<string, string> xmlTableDic, DataRow row)
    {
        // Each key in xmlTableDic is handled in one of three ways. The key equal to cardName
        // supplies the title text. "IsMessage" is skipped. Every other key must name both a column
        // of row.Table and a field of the card, and its dictionary value becomes the row heading.
        // The result is
        // <Rows><ContentTitle>…</ContentTitle><ContentBody><Row>…</Row>…</ContentBody></Rows>, or
        // "" when no data key was present.
        string title = "";
        StringBuilder rows = new StringBuilder();
        foreach (var xmlTableKey in xmlTableDic.Keys)
        {
            if (xmlTableKey == cardName)
            {
                title = xmlTableDic[xmlTableKey];
            }
            else
            {
                if (xmlTableKey == "IsMessage") { continue; }
                string rowHead = xmlTableDic[xmlTableKey];
                // The card and field are resolved again for every key and feed the generic display
                // conversion; a Decimal column's value may then be replaced just below.
                PanCard card = PanCardStructure.GetCardByName(cardName);
                PanCardField field = card.GetFieldByName(xmlTableKey);
                string value = PanCardFieldValueToShowString(row[xmlTableKey], field);
                // Decimal columns drop the generic text and always show two fixed decimals. For
                // example, 12.5 becomes "12.50" and DBNull becomes "0.00", so an amount never
                // shows as blank.
                if (row.Table.Columns[xmlTableKey].DataType.Name == "Decimal")
                {
                    value = (DBNull.Value.Equals(row[xmlTableKey]) ? 0 : Convert.ToDecimal(row[xmlTableKey])).ToString("F2");
                }

                //银行卡脱敏处理，末4位替换为*
                if (cardName.Equals("After_SettlementInfo") && ("userbankno").ToLower().Equals(xmlTableKey.ToLower()) ||
                    !cardName.Equals("After_SettlementInfo") && ("bankno").ToLower().Equals(xmlTableKey.ToLower()))
                {
                    // Which column is masked depends on the card. For After_SettlementInfo only
                    // userbankno is masked, and for every other card only bankno; the key match
                    // ignores case. Example: "6222001234" (10 chars) keeps its first 6 and becomes
                    // "622200****". Any 1–4 character value becomes "****", and an empty value
                    // stays empty.
                    if (value != null && value.Length > 0)
                    {
                        value = value.Length > 4 ? value.Substring(0, value.Length - 4) + "****" : "****";
                    }
                }
                // Both branches emit a Row, so every non-title key keeps its heading in the
                // output; a null or empty value just yields an empty ContentValue.
                if (value != null && value.Length > 0)
                {
                    rows.Append("<Row><ContentHead>");
                    rows.Append(rowHead);
                    rows.Append("</ContentHead><ContentValue>");
                    rows.Append(value);
                    rows.Append("</ContentValue></Row>");
                }
                else
                {
                    rows.Append("<Row><ContentHead>");
                    rows.Append(rowHead);
                    rows.Append("</ContentHead><ContentValue>");
                    rows.Append("");
                    rows.Append("</ContentValue></Row>");
                }

            }
        }
        // rows is non-empty whenever at least one data key existed. An empty return therefore
        // means the dictionary held only the title key and/or "IsMessage".
        StringBuilder Rows = new StringBuilder();
        if (rows.Length > 0)
        {
            Rows.Append("<Rows><ContentTitle>");
            Rows.Append(title);
            Rows.Append("</ContentTitle><ContentBody>");
            Rows.Append(rows.ToString());
            Rows.Append("</ContentBody></Rows>");
        }
        return Rows.ToString();
    }

    //获取字段类型所对应的业务类型
    PanCommonValueType GetPanDataTypeByDBType(Type t)
    {
        // The match is on the simple Type.Name. Boolean maps to PanCvtBoolean, DateTime to
        // PanCvtDateTime, and Double and Decimal to PanCvtFloat. Any name not listed, such as
        // Int32 or Int64, keeps the PanCvtString default.
        PanCommonValueType fieldType = PanCommonValueType.PanCvtString;
        switch (t.Name)
        {
            case "String":
                fieldType = PanCommonValueType.PanCvtString;
                break;
            case "Boolean":
                fieldType = PanCommonValueType.PanCvtBoolean;
                break;
            case "DateTime":
                fieldType = PanCommonValueType.PanCvtDateTime;
                break;
            case "Date":
                fieldType = PanCommonValueType.PanCvtDateTime;
                break;
            case "Time":
                fieldType = PanCommonValueType.PanCvtDateTime;
                break;
            case "Double":
                fieldType = PanCommonValueType.PanCvtFloat;
                break;
            case "Decimal":
                fieldType = PanCommonValueType.PanCvtFloat;
                break;
            case "Float":
                fieldType = PanCommonValueType.PanCvtFloat;
                break;
            case "Integer":
                fieldType = PanCommonValueType.PanCvtFloat;
                break;
            default:
                break;
        }
        return fieldType;
    }

    public string GetBackNodeID(string checkDocId)
    {
        // Asks the platform which nodes the check document can go back to; the reply is JSON with
        // Success and Result. Success is accepted only as "Y" or "True". Any other value, a
        // missing Result, an empty array, or a last entry without NodeId gives "". Example: Result
        // [{"NodeId":"11"},{"NodeId":"17"}] returns "17".
        var getObj = new PanServerAccess();
        string myValue = getObj.GetCanBackNodes(checkDocId);
        JObject checkResultJObj = JObject.Parse(myValue);
        JToken jTokenSucceed;
        if (checkResultJObj.TryGetValue("Success", out jTokenSucceed))
        {
            string strSucceed = jTokenSucceed.ToObject<string>();
            if (strSucceed == "Y" || strSucceed == "True")
            {
                //返回结果有退回节点时，返回最后一个节点作为退回节点
                JToken jTokenResult;
                if (checkResultJObj.TryGetValue("Result", out jTokenResult))
                {
                    JArray jResult = jTokenResult.ToObject<JArray>();
                    if (jResult == null || jResult.Count == 0)
                    {
                        return "";
                    }
                    // Only the final array entry is inspected; earlier entries are ignored even if
                    // the last one lacks NodeId.
                    JToken jObj = jResult[jResult.Count - 1];
                    JObject checkObj = jObj.ToObject<JObject>();
                    JToken jTokenNodeId;
                    if (checkObj.TryGetValue("NodeId", out jTokenNodeId))
                    {
                        string nodeId = jTokenNodeId.ToObject<string>();
                        return nodeId;
                    }
                }
            }
        }
        return "";
    }
    /// <summary>
    /// 单据退回及审批
    /// </summary>
    /// <param name="checkDocXML">单据信息</param>
    /// <param name="checkInfo">审批意见</param>
    /// <param name="isApprove">是否是审批Y为是，N为否</param>
    /// <param name="backNodeId">退回节点</param>
    /// <param name="errMsg">错误信息</param>
    /// <param name="returnXML">返回结果XML</param>
    /// <returns>如果成功返回true；如果失败返回false</returns>
    public bool ProcessDocument(string checkDocXML, string checkInfo, bool isApprove, string CAInfo, string isSupervise, out string errMsg, out string returnXML, string backNodeId = "")
    {
        checkInfo = SqlHelper.getSafeParam(checkInfo);
        // Declared outside the try so the catch can include the id in its log line; it stays "" if
        // the XML fails to parse before the id is read.
        string checkDocId = "";
        try
        {
            // checkDocXML must have a root whose CheckDocId, NodeId and DocTableName children
            // exist. A missing child makes SelectSingleNode return null, and reading its InnerXml
            // throws into the catch below.
            XmlDocument xmlDocParam = new XmlDocument();
            xmlDocParam.LoadXml(checkDocXML);
            XmlNode root = xmlDocParam.DocumentElement;

            checkDocId = root.SelectSingleNode("CheckDocId").InnerXml;
            string nodeId = root.SelectSingleNode("NodeId").InnerXml;
            string tableName = root.SelectSingleNode("DocTableName").InnerXml;
            //标记重点关注
            if (isSupervise == "Y")
            {
                // The table name is formatted straight into SQL, so only word characters are
                // accepted. "BX_Doc" passes, while "a;b" or "x y" throws. The update sets
                // IsSupervise='Y' on rows of that table whose id is the documentid recorded in
                // ad_checkdoc for this check id with the same doctablename.
                if (!Regex.IsMatch(tableName, @"^\w+$"))
                {
                    throw new Exception("单据表名无效");
                }
                // Convert.ToDecimal makes the id numeric before it enters the SQL, so non-numeric
                // text throws a FormatException and goes to the catch.
                string superviseSQL = string.Format("update  a set IsSupervise='Y' from {0} a where exists(select 1 from ad_checkdoc where id={1} and doctablename='{0}' and documentid=a.id )", tableName, Convert.ToDecimal(checkDocId));
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, superviseSQL);
            }

            if ("" == checkDocId || null == checkDocId)
            {
                throw new Exception("单据ID为空");
            }
            //获取退回节点
            if (!isApprove)
            {
                // A rejection needs a target node. When the caller sends null, "" or the literal
                // text "undefined", the last returnable node from GetBackNodeID is used, and that
                // node may itself be "". Approvals keep whatever backNodeId was passed, "" by
                // default.
                if (backNodeId == null || backNodeId == "undefined" || backNodeId.Length == 0)
                {
                    backNodeId = GetBackNodeID(checkDocId);
                }
            }

            //通过单据ID查询单据类型
            string docType = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select doctype from ad_checkdoc where id=" + Convert.ToDecimal(checkDocId)).ToString();

            // Ends up as "True" for success, otherwise "False" or the platform's message text;
            // isOK below is derived only from this string.
            string returnStr;

            //构造action
            string driveAction = "Reject";//审批是Approve 退回是Reject
            if (isApprove)
            {
                driveAction = "Approve";
            }
            else
            {
                driveAction = "Reject";
            }

            //构造parmaXml
            XmlDocument checkDocXMLDoc = new XmlDocument();
            // The request is one empty DriveDocument element carrying everything as attributes:
            // DocType from ad_checkdoc, the filtered checkInfo, empty AssignUsers, BackNodeId,
            // CaInfo, and CheckType "4".
            checkDocXMLDoc.LoadXml("<DriveDocument />");
            XmlNode unitRoot = checkDocXMLDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("DocType", docType, unitRoot, checkDocXMLDoc);
            XmlOperateCollection.AddXmlAttribute("CheckInfo", checkInfo, unitRoot, checkDocXMLDoc);
            XmlOperateCollection.AddXmlAttribute("AssignUsers", "", unitRoot, checkDocXMLDoc);
            XmlOperateCollection.AddXmlAttribute("BackNodeId", backNodeId, unitRoot, checkDocXMLDoc);
            XmlOperateCollection.AddXmlAttribute("CaInfo", CAInfo, unitRoot, checkDocXMLDoc);
            XmlOperateCollection.AddXmlAttribute("CheckType", "4", unitRoot, checkDocXMLDoc);//客户端处理

            //调用共享平台接口，开始驱动和审批
            PanServerAccess pAccess = new PanServerAccess();
            // DriveDocument returns JSON text. JObject.Parse throws on anything else, and that
            // exception is logged and rethrown by the catch.
            string executeResult = pAccess.DriveDocument(driveAction, checkDocId, checkDocXMLDoc.OuterXml);

            JObject driveDocumentJObj = JObject.Parse(executeResult);
            JToken jTokenSucceed;
            driveDocumentJObj.TryGetValue("Success", out jTokenSucceed);
            JToken jTokenResult;
            driveDocumentJObj.TryGetValue("Result", out jTokenResult);

            //判断返回结果
            if (jTokenSucceed != null)
            {
                // Success has two levels. The outer Success says the call ran, and Result.Succeed
                // says the document itself passed. Both must be "True" or "Y" for returnStr to
                // become "True". If outer Success is missing, returnStr is "False".
                bool isSucceed = false;
                string strSucceed = jTokenSucceed.ToObject<string>();
                if (strSucceed == "True" || strSucceed == "Y")
                    isSucceed = true;
                //处理返回消息
                bool checkSucceed = false;
                // The failure text is Result.Message followed by each CheckNullable entry, each
                // ending in a newline. Example: Message "M" with CheckNullable ["A","B"] gives
                // "MA\nB\n".
                string checkMessage = "";
                if (jTokenResult != null)
                {
                    JObject jObj = JObject.FromObject(jTokenResult);
                    JToken jTokenCheckSucceed;
                    jObj.TryGetValue("Succeed", out jTokenCheckSucceed);
                    JToken jTokenMessage;
                    jObj.TryGetValue("Message", out jTokenMessage);
                    JToken jTokenCheckNullable;
                    jObj.TryGetValue("CheckNullable", out jTokenCheckNullable);

                    string strCheckSucceed = jTokenCheckSucceed.ToObject<string>();
                    if (jTokenMessage != null)
                        checkMessage = jTokenMessage.ToObject<string>();
                    if (jTokenCheckNullable != null)
                    {
                        JArray jCheckNullable = JArray.FromObject(jTokenCheckNullable);
                        if (jCheckNullable != null && jCheckNullable.Count > 0)
                        {
                            foreach (JToken item in jCheckNullable)
                            {
                                checkMessage = checkMessage + item.ToObject<string>() + "\n";
                            }
                        }
                    }
                    if (strCheckSucceed == "True" || strCheckSucceed == "Y")
                        checkSucceed = true;
                }

                // On any failure the assembled message is used, and it may be empty when the
                // platform sent neither Message nor CheckNullable.
                if (isSucceed && checkSucceed)
                    returnStr = true.ToString();
                else
                    returnStr = checkMessage;
            }
            else
                returnStr = false.ToString();
            //如果返回结果存在true，则表示成功
            bool isOK = false;
            // Only an exact "True" (bool.ToString()) counts, so a failure message is never
            // mistaken for success unless it is literally "True".
            if (returnStr == true.ToString())
            {
                isOK = true;
            }
            // The prefix follows isApprove. An approval success gives "审批成功", and a rejection
            // failing with message "M" gives "退回失败，M". When outer Success is missing, the text
            // ends in "False".
            errMsg = (isApprove ? "审批" : "退回") + (isOK ? "成功" : "失败，" + returnStr);
            //生成公共的返回XML
            XmlDocument returnXMLDoc = new XmlDocument();
            // returnXML is the OuterXml of the NewDataSet element alone, so the XML declaration is
            // not part of it. It carries only the short CheckResult text, never the failure
            // message, which travels in errMsg.
            returnXMLDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode root2 = returnXMLDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("CheckResult", (isApprove ? "审批" : "退回") + (isOK ? "成功" : "失败"), root2, returnXMLDoc);
            returnXML = root2.OuterXml;

            return isOK;
        }
        catch (Exception ex)
        {
            // Every failure is logged together with the check document id and rethrown, so callers
            // get an exception instead of errMsg or returnXML.
            Writlog("ProcessDocument", "checkDocId:" + checkDocId + "; " + ex.Message);
            throw ex;
        }
    }
    /// <summary>
    /// 单据批量审批
    /// </summary>
    /// <param name="checkDocXML">单据信息</param>
    /// <param name="checkInfo">审批意见</param>
    /// <param name="isApprove">是否是审批Y为是，N为否</param>
    /// <param name="errMsg">错误信息</param>
    /// <param name="returnXML">返回结果XML</param>
    /// <returns>如果成功返回true；如果失败返回false</returns>
    public bool BatchProcessDocument(string checkDocXML, string checkInfo, bool isApprove, string CAInfo, out string errMsg, out string returnXML)
    {
        try
        {
            // Collects every Row of the input, each with CheckDocId and NodeId, into one
            // BatchDriveDocument whose DriveWorkFlow entries carry CheckDocID, NodeID and
            // CheckType "4"; DocType on the batch root is left empty.
            XmlDocument batchDoc = new XmlDocument();
            batchDoc.LoadXml("<BatchDriveDocument />");
            XmlNode batchRoot = batchDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("DocType", "", batchRoot, batchDoc);
            XmlDocument xmlDocParam = new XmlDocument();
            xmlDocParam.LoadXml(checkDocXML);
            XmlNodeList rows = xmlDocParam.DocumentElement.SelectNodes("Row");
            if (rows != null && rows.Count > 0)
            {
                foreach (XmlNode row in rows)
                {
                    string checkDocId = row.SelectSingleNode("CheckDocId").InnerXml;
                    string nodeId = row.SelectSingleNode("NodeId").InnerXml;
                    XmlNode node = XmlOperateCollection.AddXmlChildNode("DriveWorkFlow", "", batchRoot, batchDoc);
                    XmlOperateCollection.AddXmlAttribute("CheckDocID", checkDocId, node, batchDoc);
                    XmlOperateCollection.AddXmlAttribute("NodeID", nodeId, node, batchDoc);
                    XmlOperateCollection.AddXmlAttribute("CheckType", "4", node, batchDoc);//客户端处理
                }
            }
            else
            {
                // Input with no Row children at all ends here; the catch logs the message and
                // rethrows.
                throw new Exception("未选择任何待审批单据");
            }


            //构造parmaXml
            XmlDocument checkDocXMLDoc = new XmlDocument();
            // The shared settings, CheckInfo, CaInfo and CheckType "4", sit on the outer
            // DriveDocument root. The whole batch XML is passed to AddXmlChildNode as the content
            // of a BatchDriveDocument child.
            checkDocXMLDoc.LoadXml("<DriveDocument />");
            XmlNode driveRoot = checkDocXMLDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("CheckInfo", checkInfo, driveRoot, checkDocXMLDoc);
            XmlOperateCollection.AddXmlAttribute("CaInfo", CAInfo, driveRoot, checkDocXMLDoc);
            XmlOperateCollection.AddXmlAttribute("CheckType", "4", driveRoot, checkDocXMLDoc);//客户端处理
            XmlOperateCollection.AddXmlChildNode("BatchDriveDocument", batchDoc.OuterXml, driveRoot, checkDocXMLDoc);

            string returnStr;

            //构造action
            string driveAction = "BatchApprove";

            //调用共享平台接口，开始驱动和审批
            PanServerAccess pAccess = new PanServerAccess();
            // The document id argument is empty because the individual ids travel inside the batch
            // XML; the action is always BatchApprove.
            string executeResult = pAccess.DriveDocument(driveAction, "", checkDocXMLDoc.OuterXml);

            JObject driveDocumentJObj = JObject.Parse(executeResult);
            JToken jTokenSucceed;
            driveDocumentJObj.TryGetValue("Success", out jTokenSucceed);
            JToken jTokenResult;
            driveDocumentJObj.TryGetValue("Result", out jTokenResult);

            //判断返回结果
            if (jTokenSucceed != null)
            {
                // Uses the same two-level success rule and the same Message/CheckNullable assembly
                // as ProcessDocument: outer Success and Result.Succeed must both be "True" or "Y".
                bool isSucceed = false;
                string strSucceed = jTokenSucceed.ToObject<string>();
                if (strSucceed == "True" || strSucceed == "Y")
                    isSucceed = true;
                //处理返回消息
                bool checkSucceed = false;
                string checkMessage = "";
                if (jTokenResult != null)
                {
                    JObject jObj = JObject.FromObject(jTokenResult);
                    JToken jTokenCheckSucceed;
                    jObj.TryGetValue("Succeed", out jTokenCheckSucceed);
                    JToken jTokenMessage;
                    jObj.TryGetValue("Message", out jTokenMessage);
                    JToken jTokenCheckNullable;
                    jObj.TryGetValue("CheckNullable", out jTokenCheckNullable);
                    string strCheckSucceed = jTokenCheckSucceed.ToObject<string>();
                    if (jTokenMessage != null)
                        checkMessage = jTokenMessage.ToObject<string>();
                    if (jTokenCheckNullable != null)
                    {
                        JArray jCheckNullable = JArray.FromObject(jTokenCheckNullable);
                        if (jCheckNullable != null && jCheckNullable.Count > 0)
                        {
                            foreach (JToken item in jCheckNullable)
                            {
                                checkMessage = checkMessage + item.ToObject<string>() + "\n";
                            }
                        }
                    }
                    if (strCheckSucceed == "True" || strCheckSucceed == "Y")
                        checkSucceed = true;
                }

                if (isSucceed && checkSucceed)
                    returnStr = true.ToString();
                else
                    returnStr = checkMessage;
            }
            else
                returnStr = false.ToString();
            //如果返回结果存在true，则表示成功
            bool isOK = false;
            if (returnStr == true.ToString())
            {
                isOK = true;
            }
            // The batch wording is always approval ("审批成功" or "审批失败，" plus the message), whatever
            // isApprove holds.
            errMsg = isOK ? "审批成功" : "审批失败，" + returnStr;
            //生成公共的返回XML
            XmlDocument returnXMLDoc = new XmlDocument();
            returnXMLDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode root2 = returnXMLDoc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("CheckResult", (isOK ? "审批成功" : "审批失败"), root2, returnXMLDoc);
            returnXML = root2.OuterXml;

            return isOK;
        }
        catch (Exception ex)
        {
            // Unlike the single-document path, the log line carries no document id, because a
            // batch spans many documents.
            Writlog("BatchProcessDocument", ex.Message);
            throw ex;
        }
    }

    /// <summary>
    /// 获取节点的审批意见
    /// </summary>
    /// <param name="nodeId">节点Id</param>
    /// <returns>里面的审批意见</returns>
    public string GetDUTYDES(string nodeId)
    {
        // Returns the node's DUTYDES text, or the fixed prompt "请输入审批意见" when the node has no row
        // or the text is empty. A non-numeric nodeId throws from Convert.ToDecimal, and there is
        // no catch here.
        string rtn = string.Empty;

        string strDutydes = string.Empty;

        string sqlStr = "select DUTYDES from ad_node where ID=" + Convert.ToDecimal(nodeId);

        DataSet allDataSet = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlStr);

        if (allDataSet != null && allDataSet.Tables.Count > 0 && allDataSet.Tables[0].Rows.Count > 0)
        {
            strDutydes = allDataSet.Tables[0].Rows[0]["DUTYDES"].ToString();
            if (strDutydes != "")
            {
                rtn = strDutydes;
            }
            else
            {
                rtn = "请输入审批意见";
            }
        }
        else
        {
            rtn = "请输入审批意见";
        }
        return rtn;
    }

    /// <summary>
    /// 改变当前用户IsPushMsg的状态
    /// </summary>
    /// <param name="status">消息推送状态</param>
    /// <returns>返回xml格式，表示成功还是失败</returns>
    public string ChangeIsPushStatus(string status)
    {
        // Writes the filtered status into ISPUSHMSG for every AD_APPLOGINCHECK row of the current
        // user. The affected-row count i is not checked, so Succeed="Y" only means no exception
        // occurred; a user with no row still gets it. Errors are rethrown with a prefix.
        status = SqlHelper.getSafeParam(status);
        XmlDocument rtnDoc = new XmlDocument();
        rtnDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Result></Result>");
        try
        {
            XmlNode root = rtnDoc.DocumentElement;
            decimal userID = RunServerFunctionObject.CurrentUserID;
            int i = RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_APPLOGINCHECK set ISPUSHMSG='" + status + "' where USERCODE_XID=" + userID.ToString());
            XmlOperateCollection.AddXmlAttribute("Succeed", "Y", root, rtnDoc);
            return root.OuterXml;

        }
        catch (Exception ex)
        {
            throw new Exception("更新是否推送消息失败：" + ex.Message);
        }
    }

    /// <summary>
    /// 客户端登录审批检测
    /// </summary>
    /// <param name="userCode">用户</param>
    /// <param name="emNo">客户唯一标识</param>
    /// <param name="emType">登录平台类型</param>
    /// <returns>登录成功与否</returns>
    public Dictionary<string, string> LoginCheck(string userCode, string password, string emNo, string emType)
    {
        // The result always holds "code". "1" means the device is approved, "3" means it is
        // waiting for approval, and "2" means the user is unknown, a refresh failed, or an error
        // occurred. Depending on the branch, it also holds push keys and CA keys.
        Dictionary<string, string> result = new Dictionary<string, string>();
        try
        {
            //设置Mobile服务匿名管理员身份
            RunServerFunctionObject.UserSession = new PanSession("admin", "0", "admin", "001", "0", "001", "", DateTime.Now);
            string dateTimeStr = DateTime.Now.ToString();
            // Single quotes in the user code are doubled so the value stays one SQL literal, and
            // null is treated as "". An unknown code leads to code "2".
            DataSet dataUser = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text,
                "select ID,CA,CAEquipNo,ISCANCELCA from D_user where code ='" + (userCode ?? "").Replace("'", "''") + "'");
            if (dataUser != null && dataUser.Tables.Count > 0 && dataUser.Tables[0].Rows.Count > 0)
            {
                string userId = dataUser.Tables[0].Rows[0]["ID"].ToString();
                // DBNull values stringify to "", so a missing CA, CAEquipNo or ISCANCELCA comes
                // through as empty text.
                string caEquipNo = dataUser.Tables[0].Rows[0]["CAEquipNo"].ToString() == null ? "" : dataUser.Tables[0].Rows[0]["CAEquipNo"].ToString();
                string caInfo = dataUser.Tables[0].Rows[0]["CA"].ToString() == null ? "" : dataUser.Tables[0].Rows[0]["CA"].ToString();
                string isCanCelCa = dataUser.Tables[0].Rows[0]["ISCANCELCA"].ToString() == null ? "" : dataUser.Tables[0].Rows[0]["ISCANCELCA"].ToString();
                // A device is identified by the user id plus the EmNo and EmType the client sends;
                // the same user on another device gets a separate row.
                DataSet dataAppCheck = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text,
                    "select * from AD_AppLoginCheck where UserCode_XID='" + userId + "' and EmNo='" + (emNo ?? "").Replace("'", "''") + "' and EmType='" + (emType ?? "").Replace("'", "''") + "'");
                if (dataAppCheck != null && dataAppCheck.Tables.Count > 0 && dataAppCheck.Tables[0].Rows.Count > 0)//验证失败，还在验证中
                {
                    // Status "N" means pending. ApplyDate is refreshed, and the result is "3" when
                    // a row was updated, otherwise "2". Any other status counts as approved and
                    // gives "1".
                    if (dataAppCheck.Tables[0].Rows[0]["Status"].ToString() == "N")
                    {
                        int i = RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text,
                            "update AD_AppLoginCheck set Applydate =" + GetDateTimeFormatSQLByDBType(DateTime.Now) + " where usercode_xid='" + userId + "' and EmNo='" + (emNo ?? "").Replace("'", "''") + "' and EmType='" + (emType ?? "").Replace("'", "''") + "'");
                        if (i > 0)
                        {
                            result.Add("code", "3");
                        }
                        else
                        {
                            result.Add("code", "2");
                        }
                    }
                    else
                    {
                        result.Add("code", "1");
                        // Push keys are added only when the IsPush setting is "Y". pusysname joins
                        // SystemName and the user id, so system "SYS" with user 42 gives "SYS_42".
                        // ispushmsg comes from the device row, and pushtype falls back to "XGPush"
                        // when unset.
                        string ispush = ConfigurationManager.AppSettings["IsPush"] == null ? "N" : ConfigurationManager.AppSettings["IsPush"].ToString();
                        if (ispush == "Y")
                        {
                            string ispushmsg = dataAppCheck.Tables[0].Rows[0]["IsPushMsg"] == null ? "" : dataAppCheck.Tables[0].Rows[0]["IsPushMsg"].ToString();
                            string pushType = ConfigurationManager.AppSettings["PushType"] == null ? "XGPush" : ConfigurationManager.AppSettings["PushType"].ToString();//推送应用类型配置，根据应用类型决定是百度推送还是信鸽推送
                            string pusysName = PanEnvironment.SystemName + "_" + userId;
                            result.Add("pusysname", pusysName);
                            result.Add("ispushmsg", ispushmsg);
                            result.Add("pushtype", pushType);
                        }
                    }
                    // Unless ISCANCELCA is "Y", the flag is normalised to "N" and the CA text is
                    // rewritten: every "S=SD" becomes "ST=SD" and all spaces are removed. A "Y"
                    // flag leaves the CA text untouched.
                    if (isCanCelCa != "Y")
                    {
                        isCanCelCa = "N";
                        if (caInfo.Length > 0)
                        {
                            caInfo = caInfo.Replace("S=SD", "ST=SD").Replace(" ", "");
                        }
                    }

                    // These four CA keys are added for every existing device row, so pending ("3")
                    // and failed-refresh ("2") answers carry them as well as approved ones.
                    result.Add("cainfo", caInfo);
                    result.Add("CAType", PanEnvironment.PanCAType);

                    result.Add("caEquipNo", caEquipNo);
                    result.Add("iscancelca", isCanCelCa);

                }
                else//增加到验证中
                {
                    // For a first login from this device, a row is inserted into AD_AppLoginCheck.
                    // Its Status comes from the IsAppLoginAutoAudit setting: any value other than
                    // Y or N (in any case) becomes "N", and it is stored upper-case.
                    NameValueCollection newValues = new NameValueCollection();
                    newValues.Add("UserCode_xID", userId);
                    newValues.Add("EmNo", emNo);
                    newValues.Add("EmType", emType);
                    //配置文件中设置是否应用自动登录，默认为N，如果是Y则自动登录
                    string isAppLoginAutoAudit = ConfigurationManager.AppSettings["IsAppLoginAutoAudit"] == null ? "N" : ConfigurationManager.AppSettings["IsAppLoginAutoAudit"].ToString();
                    if (isAppLoginAutoAudit.ToUpper() != "Y" && isAppLoginAutoAudit.ToUpper() != "N")
                    {
                        isAppLoginAutoAudit = "N";
                    }
                    newValues.Add("Status", isAppLoginAutoAudit.ToUpper());
                    newValues.Add("ApplyDate", dateTimeStr);
                    // Auto-approved rows are stamped as confirmed at the same moment they are
                    // applied and have push messages switched on.
                    if (isAppLoginAutoAudit.ToUpper() == "Y")
                    {
                        newValues.Add("ConfirmDate", dateTimeStr);
                        newValues.Add("IsPushMsg", "Y");
                    }
                    AbstractDomainObject appOBj = RunServerFunctionObject.DBFunction.CreateSingle("AD_AppLoginCheck", newValues);//增加到移动端登录鉴权表
                    if (isAppLoginAutoAudit == "Y")
                    {
                        // An auto-approved new device gets the same payload as an approved
                        // existing one, except that ispushmsg is fixed to "Y" because the row was
                        // just inserted that way.
                        result.Add("code", "1");
                        string ispush = ConfigurationManager.AppSettings["IsPush"] == null ? "N" : ConfigurationManager.AppSettings["IsPush"].ToString();
                        if (ispush == "Y")
                        {
                            string ispushmsg = "Y";
                            string pushType = ConfigurationManager.AppSettings["PushType"] == null ? "XGPush" : ConfigurationManager.AppSettings["PushType"].ToString();//推送应用类型配置，根据应用类型决定是百度推送还是信鸽推送
                            string pusysName = PanEnvironment.SystemName + "_" + userId;
                            result.Add("pusysname", pusysName);
                            result.Add("ispushmsg", ispushmsg);
                            result.Add("pushtype", pushType);
                        }
                        if (isCanCelCa != "Y")
                        {
                            isCanCelCa = "N";
                            if (caInfo.Length > 0)
                            {
                                caInfo = caInfo.Replace("S=SD", "ST=SD").Replace(" ", "");
                            }
                        }
                        result.Add("cainfo", caInfo);
                        result.Add("CAType", PanEnvironment.PanCAType);

                        result.Add("caEquipNo", caEquipNo);
                        result.Add("iscancelca", isCanCelCa);
                    }
                    else
                    {
                        // A new pending device gets only code "3", with no push or CA keys.
                        result.Add("code", "3");
                    }
                }
            }
            else
            {
                // Only the lookup query text is logged for an unknown user; the password is never
                // part of it.
                TextLogger.WriteLog("mobile", "sql:select ID from D_user where code ='" + userCode + "'");
                result.Add("code", "2");
            }
            return result;
        }
        catch (Exception ex)
        {
            // Any exception forces code "2", and keys that were added before the failure stay in
            // the dictionary.
            TextLogger.WriteLog("mobile", ex.Message);
            if (result.ContainsKey("code")) result["code"] = "2";
            else result.Add("code", "2");
            return result;
        }
    }

    /// <summary>
    /// 是否登录成功。登录失败将抛出相应的异常。
    /// </summary>
    /// <param name="usercode">用户号</param>
    /// <param name="password">密码</param>
    /// <returns>如果成功返回true</returns>
    public bool Login2(string usercode, string password, out string token)
    {
        // Delegates to RunServerFunctionObject.Login2 and passes its result and token through
        // unchanged; the method's own doc says failures are reported by exceptions from that call.
        token = "";
        if (RunServerFunctionObject.Login2(usercode, password, out token))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获取当前用户的用户号和用户名
    /// </summary>
    /// <param name="userId">用户Id</param>
    /// <param name="userName">用户姓名</param>
    /// <returns>获取是成功</returns>
    bool getCurrentUserInfo(ref string userId, ref string userName)
    {
        try
        {
            // Both values come from the shared session. Any exception is rethrown with its message
            // only, and true is returned otherwise.
            userId = RunServerFunctionObject.UserSession.UserID;
            userName = RunServerFunctionObject.UserSession.UserName;
        }
        catch (Exception err)
        {
            throw new Exception(err.Message);
        }
        return true;
    }

    /// <summary>
    /// 修改密码
    /// </summary>
    /// <param name="httpContext">http上下文环境</param>
    /// <param name="oldPwd">原密码</param>
    /// <param name="newPwd">新密码</param>
    /// <returns>修改密码结果</returns> 
    public String ModifyPassword(HttpContext httpContext, string oldPwd, string newPwd)
    {
        // Both passwords go through getSafeParam before ChangePassword, so the old-password check
        // and the stored new password use the filtered text. The result is "true" or "false"; on
        // an exception it is a short prefix, a bar, and the error message.
        oldPwd = SqlHelper.getSafeParam(oldPwd);
        newPwd = SqlHelper.getSafeParam(newPwd);
        XmlDocument rtnDoc = new XmlDocument();
        rtnDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Result></Result>");
        try
        {
            bool result = RunServerFunctionObject.authorityStub.ChangePassword(RunServerFunctionObject.UserSession, oldPwd, newPwd);
            if (result) return "true";
            return "false";
        }
        catch (Exception err)
        {
            return "fasle|" + err.Message;
        }
    }

    /// <summary>
    /// 产生一个日志
    /// </summary>
    /// <param name="whichMethod">方法名</param>
    /// <param name="message">日志内容</param>
    void Writlog(string whichMethod, string message)
    {
        try
        {
            // The log line has the form " [Method] ", then the user id and name parts, then two
            // spaces and the message. The empty catch below keeps logging from ever disturbing a
            // caller, including the catch blocks that log before rethrowing.
            string loginInfo = "";
            if (!ISNullString(whichMethod))
            {
                loginInfo = " [" + whichMethod + "] ";
            }
            string userId = "";
            string userName = "";

            // The user lookup can throw when the session is missing; that exception is swallowed
            // by the outer empty catch and the line is then not written.
            getCurrentUserInfo(ref userId, ref userName);
            if (!ISNullString(userId))
            {
                userId = "userID:" + userId + ";";
            }
            if (!ISNullString(userName))
            {
                userName = "userID:" + userName + ";";
            }

            TextLogger.WriteLog("mobile", loginInfo + userId + userName + "  " + message);
        }
        catch { }
    }

    /// <summary>
    /// 判断一个字符串是否为空
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    bool ISNullString(string str)
    {
        try
        {
            // Returns true only for null or ""; whitespace-only text counts as non-empty.
            if ("" != str && null != str)
            {
                return false;
            }

        }
        catch (Exception err)
        {
            Writlog("ISNullString", err.Message);
        }
        return true;
    }

    /// <summary>
    /// Base64解密
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    string Base64Decode(string str)
    {
        string resultStr;
        try
        {
            // Encoding.Default is the process's default code page on .NET Framework, so
            // EncodeBase64 and Base64Decode round-trip non-ASCII text only when both run under the
            // same setting. Invalid Base64 is rethrown with a prefixed message.
            byte[] bt = Convert.FromBase64String(str);
            resultStr = Encoding.Default.GetString(bt);
        }
        catch (Exception ex)
        {
            throw new Exception("base64解密出错：" + ex.Message);
        }
        return resultStr;
    }

    /// <summary>
    /// Base64加密
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    string EncodeBase64(string str)
    {
        string resultStr;
        try
        {
            // This mirrors Base64Decode with the same Encoding.Default, and any failure is
            // rethrown with a prefixed message.
            byte[] strArr = Encoding.Default.GetBytes(str);
            resultStr = Convert.ToBase64String(strArr);
        }
        catch (Exception ex)
        {
            throw new Exception("base64加密出错：" + ex.Message);
        }
        return resultStr;
    }

    /// <summary>
    /// 获取App的最新版本
    /// </summary>
    /// <returns>返回更新包的路径和版本</returns>
    public string GetAppLastVersion()
    {
        try
        {
            // Reads MobileApp/Config/AppVersion.xml under the application path and uses the first
            // APP element anywhere in it. The result is the NewDataSet element with Path and
            // Version. Without APP, a fixed Response text with Code "01" is returned. A missing
            // Path or Version child throws, and that is rethrown with its message.
            XmlDocument doc = new XmlDocument();
            string currentPath = HttpContext.Current.Request.ApplicationPath.ToString();
            doc.Load(HttpContext.Current.Server.MapPath(currentPath + "/MobileApp/Config/AppVersion.xml"));
            XmlNode root = doc.SelectSingleNode("//APP");
            if (root != null)
            {
                //App的路径（地址）       
                string Path = root.SelectSingleNode("Path").InnerText;
                //App的版本    
                string Version = root.SelectSingleNode("Version ").InnerText;
                XmlDocument rtnDoc = new XmlDocument();
                rtnDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
                XmlNode rootRtn = rtnDoc.DocumentElement;
                XmlOperateCollection.AddXmlAttribute("Path", Path, rootRtn, rtnDoc);
                XmlOperateCollection.AddXmlAttribute("Version", Version, rootRtn, rtnDoc);
                return rootRtn.OuterXml;
            }
            else
            {
                return "<?xml version=\"1.0\" encoding=\"utf-8\" ?><Response Code=\"01\" Message=\"失败\">";
            }
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// 通过附件ID下载图片
    /// </summary>
    /// <param name="AttacherId">附件Id</param>
    /// <returns>附件流</returns>
    public byte[] downloadFile(string AttacherId)
    {
        HttpResponse response = HttpContext.Current.Response;
        AttacherId = SqlHelper.getSafeParam(AttacherId);

        //物理归档的附件ID为"$_"+文章ID，返回文章内容
        if (AttacherId.StartsWith("$_"))
        {
            // Example: "$_105" gives article id "105". Only published articles (IsPublish=1) are
            // served; "$_" alone, a missing article, or an unpublished one returns null.
            string articalId = AttacherId.Substring(2);
            if (articalId.Length > 0)
            {
                string sqlStr = string.Format(@"SELECT 
	                        A.Id,A.Title,A.ContentText
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and ID={0}", Convert.ToDecimal(articalId));
                // Both database types run the same query text, so the result does not depend on
                // DBType.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sqlStr = string.Format(@"SELECT 
	                        A.Id,A.Title,A.ContentText
                        FROM ZS_InstRepo_Article A                       
                        where IsPublish=1 and  ID={0}", Convert.ToDecimal(articalId));
                }
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlStr).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    string title = dt.Rows[0]["Title"].ToString();
                    string contentText = dt.Rows[0]["ContentText"].ToString();
                    StringBuilder html = new StringBuilder();
                    // The article becomes a minimal HTML page, with the title in <title> and
                    // ContentText as the body, and is returned as UTF-8 bytes.
                    html.Append("<html><head><title>").Append(title)
                        .Append("</title><head><body>").Append(contentText)
                        .Append("</body>");
                    byte[] bt = System.Text.Encoding.UTF8.GetBytes(html.ToString());
                    return bt;
                }
            }
            return null;
        }

        // When AttacherByte is enabled, DocData is read from the AttacherByte table first. With
        // the extra-database option, OracleHelper or MSSQLHelper is chosen by the main DBType;
        // otherwise the main connection is used. A hit returns at once, and no row falls through
        // to the disk lookup.
        bool canReadAttacherByte = AppConfigUtil.appConfigXML.AttacheManager.AttacherByte;
        bool canReadAttacherByteInOtherDB = AppConfigUtil.appConfigXML.AttacheManager.AttacherByteInExtraDB;
        byte[] fileByte = null;
        if (canReadAttacherByte)//需要从Attacher表读取附件
        {
            //取得附件的byte数据;
            object resultObj = null;
            string sqlStr = "select DocData from AttacherByte where id =" + Convert.ToDecimal(AttacherId);
            if (canReadAttacherByteInOtherDB)
            {
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    resultObj = OracleHelper.GetScalar(sqlStr);
                else
                    resultObj = MSSQLHelper.ExecuteScalar(sqlStr);
            }
            else
                resultObj = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sqlStr);
            if (resultObj != null)
            {
                fileByte = (byte[])resultObj;
                if (fileByte != null) return fileByte;
            }
        }

        // The disk fallback needs the Attacher record; a missing record throws "附件不存在！", which
        // reaches the caller because this method has no catch.
        ATTACHER attacher = (ATTACHER)RunServerFunctionObject.DBFunction.Select("Attacher", Convert.ToDecimal(AttacherId));
        if (attacher == null) throw new Exception("附件不存在！");
        if (fileByte == null)
        {
            // DateMark must be exactly "yyyy-MM-dd HH:mm:ss". It becomes a 14-digit stamp whose
            // first six digits, year and month, name the folder, and the whole stamp suffixes the
            // file: UploadPath/CardName/yyyyMM/DocName_yyyyMMddHHmmss.
            string dateMask = DateTime.ParseExact(attacher.DateMark, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
            string path = Path.Combine(UploadAttacherModel.UploadPath, attacher.CardName, dateMask.Substring(0, 6), attacher.DocName + "_" + dateMask);
            // A missing file returns null rather than throwing, so callers must handle a null
            // result.
            if (File.Exists(path))
            {
                FileStream fs = new FileStream(path, FileMode.OpenOrCreate);
                fileByte = new byte[fs.Length];
                BinaryReader br = new BinaryReader((Stream)fs);
                fileByte = br.ReadBytes((int)fs.Length);
                br.Close();
                br = null;
                fs.Close();
                if (fileByte != null)
                    return fileByte;
            }
        }
        return null;
    }

    /// <summary>
    /// 上传附件
    /// </summary>
    /// <param name="cardName">卡片名</param>
    /// <param name="docID">单据ID</param>
    /// <param name="nodeID">节点ID</param>
    /// <param name="msg">返回消息</param>
    /// <returns>上传是否成功</returns>
    public bool UploadAttacher(string cardName, decimal docID, decimal nodeID, out string msg, out decimal attacherID)
    {
        // Any failure is caught. msg then explains it, false is returned, and attacherID keeps -1,
        // so callers test the bool rather than catching exceptions.
        msg = "";
        attacherID = -1;
        try
        {
            //读取请求中上传的文件信息
            HttpPostedFile hpf = HttpContext.Current.Request.Files["FileData"];

            //保存附件文件时使用的时间标识
            string dateMark = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            //获取附件名、类型等信息
            string fileType = Path.GetExtension(hpf.FileName);
            // dateMark is parsed back into yyyyMMddHHmmss, the same conversion downloadFile
            // applies to the stored DateMark, so both compute the same yyyyMM folder and file
            // suffix.
            string oldFileName = Path.GetFileName(hpf.FileName);
            string newFileName = DateTime.ParseExact(dateMark, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");

            //构造存储路径
            string filePathTemp = oldFileName + "_" + newFileName;//暂时构造的服务器本地文件名
            // cardName must stay inside UploadPath. For example, "Expense" passes, while
            // "..\\..\\x" resolves outside it and throws "卡片名无效". The root keeps a trailing
            // separator, so a sibling folder whose name merely starts with the upload folder's
            // name does not match.
            string filePathTempDir = Path.Combine(UploadAttacherModel.UploadPath, cardName, newFileName.Substring(0, 6));//暂时构造的服务器本地路径
            string uploadRoot = Path.GetFullPath(UploadAttacherModel.UploadPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(filePathTempDir).StartsWith(uploadRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("卡片名无效");
            }
            string filePathTempAll = Path.Combine(filePathTempDir, filePathTemp);//附件在服务器上的存储路径

            // The directory created here comes from AccessoryFunction.GetFilePath, and that same
            // path is what SaveAttacherInfo records for the attachment.
            string DirectoryPath = RunServerFunctionObject.AccessoryFunction.GetFilePath(cardName, dateMark, oldFileName);
            IoFileAndDirectory.CreateDirectory(Path.GetDirectoryName(DirectoryPath), true);
            //上传文件
            hpf.SaveAs(filePathTempAll);
            // The upload stream is released once SaveAs has written the bytes, before the database
            // record is created.
            hpf.InputStream.Dispose();

            //存储附件信息
            ATTACHER attacher = SaveAttacherInfo(cardName, dateMark, oldFileName, fileType, docID, DirectoryPath, false, "", "", nodeID);
            // On success the new record's ID is returned, replacing the -1 default.
            attacherID = attacher.ID;
            return true;
        }
        catch (Exception ex)
        {
            msg = "上传文件时发生错误：" + ex.Message;
            return false;
        }
    }
}
