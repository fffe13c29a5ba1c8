/*
 * Answers XML requests that name a card, a sheet window or a part window, and returns JSON
 * describing the card's fields, or the result of evaluating an expression against one record of a
 * sheet window's main card. Each public entry reads attributes from the root element, resolves the
 * structure through PanOtherWindowStructure or PanCardStructure, and hands the card to a private
 * GetCardModel overload or to the typed RunExpressionBySheetWindowMainCard. Evaluation combines
 * session parameters from the current HTTP request with the record's column values. The useEnName
 * flag picks Name or Description for every card and field label, and Wrapper serializes each
 * reply.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Common.Logging;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Xml;
using PanSchemaSimpleExpression;
using AlveLix;
using SelvaNo;
using SelvaNo.Base;
using VelnoNor.ExternalServiceInterface;
using VelnoNorFunctionExtension;
using Spring.Data.Common;
using Spring.Data.Core;
using VelnoNor.FileManipuLation;
using VelnoNor.Service;


namespace VelnoNor.WeChatWork
{
    public class ModelExpression
    {
        public static readonly ILog LOG = LogManager.GetLogger("ModelExpression");


        /// <summary>
        /// Reads CardName and UseEnName from the root element. A missing attribute throws
        /// NullReferenceException, and UseEnName must parse as true or false in any letter case.
        /// Unlike the sheet-window variant, errors here reach the caller instead of being wrapped.
        /// </summary>
        public string GetCardModel(String requestXml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(requestXml);
            XmlNode root = xmlDoc.DocumentElement;
            var cardName = root.Attributes["CardName"].Value;
            var useEnName = Boolean.Parse(root.Attributes["UseEnName"].Value);
            var card = GetCardModel(cardName, useEnName);
            return Wrapper(card);
        }

        public string GetSheetWindowMainCardModel(String requestXml)
        {
            // Every failure, including XML parse errors and an unknown window, is caught and
            // returned through Wrapper with Success "N" and the exception as Result.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(requestXml);
                XmlNode root = xmlDoc.DocumentElement;
                var sheetWindowName = root.Attributes["SheetWindowName"].Value;
                var useEnName = Boolean.Parse(root.Attributes["UseEnName"].Value);
                var sheetWindowStructure = PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);
                if (sheetWindowStructure == null)
                {
                    throw new Exception("None sheet window named " + sheetWindowName);
                }
                // Only the card of the window's main part window is described.
                var card = sheetWindowStructure.MainPartWindow.CardWindow.Card;
                var result = GetCardModel(card, useEnName);
                return Wrapper(result);
            }
            catch (System.Exception ex)
            {
                return Wrapper(ex, "N");
            }
        }

        /**
         * 通过对象窗体ID和界面空间ID，返回对用数据卡结构
         */
        public string GetPartSheetWindowAllParentCardModel(String requestXml)
        {
            // This does the same lookup as GetSheetWindowMainCardModel and also needs
            // PartWindowName, but exceptions here are not caught.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(requestXml);
            XmlNode root = xmlDoc.DocumentElement;
            var sheetWindowName = root.Attributes["SheetWindowName"].Value;
            var partWindowName = root.Attributes["PartWindowName"].Value;
            var useEnName = Boolean.Parse(root.Attributes["UseEnName"].Value);
            var sheetWindowStructure = PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);
            if (sheetWindowStructure == null)
            {
                throw new Exception("None sheet window named " + sheetWindowName);
            }
            var allPartSheetWindows = sheetWindowStructure.GetAllPartSheetWindow();
            PanPartSheetWindow partSheetWindow = null;
            // The first part window whose Name equals partWindowName exactly wins; string ==
            // compares ordinally and is case-sensitive.
            foreach (var psw in allPartSheetWindows)
            {
                if (psw.Name == partWindowName)
                {
                    partSheetWindow = psw;
                    break;
                }
            }
            if (partSheetWindow == null)
            {
                throw new Exception("None part window named " + partWindowName + " in " + sheetWindowName);
            }
            var parentCard = partSheetWindow;
            var result = new HybridDictionary();
            if (parentCard != null)
            {
                var card = parentCard.CardWindow.Card;
                result = GetCardModel(card, useEnName);
                // These two keys are added after the card model's Name, CName, Description and
                // Fields. HybridDictionary.Add throws on a duplicate key, and none of these names
                // collide.
                result.Add("PartWindowName", partSheetWindow.Name);
                result.Add("CardWindowName", partSheetWindow.CardWindow.Name);
            }
            return Wrapper(result);
        }

        public String RunExpressionBySheetWindowMainCard(String requestXml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(requestXml);
            XmlNode root = xmlDoc.DocumentElement;
            var sheetWindowName = root.Attributes["SheetWindowName"].Value;
            var expression = root.Attributes["Expression"].Value;
            var recordId = root.Attributes["RecordId"].Value;
            var useEnName = Boolean.Parse(root.Attributes["UseEnName"].Value);
            object resultValue = null;
            PanExpressionValueType resultType = PanExpressionValueType.NullType;
            String message = "";
            // The ref arguments start as null, NullType and empty text and are passed for the
            // evaluation to fill.
            var result = RunExpressionBySheetWindowMainCard(sheetWindowName, expression, recordId, useEnName, ref resultValue,
                ref resultType, ref message);
            var extResult = new HybridDictionary();
            // Value and Type are empty strings when the evaluation reports failure. On success,
            // Type maps the expression value type back to a card field type name.
            extResult.Add("Succeed", result);
            extResult.Add("Value", result ? ProcessValueType.ToString(resultValue) : "");
            extResult.Add("Type", result ? resultType.ExpressionValueTypeToPanCardFieldType().MainName() : "");
            extResult.Add("Message", message);
            return Wrapper(extResult);
        }

        public bool RunExpressionBySheetWindowMainCard1(String sheetWindowName, String expression, String recordId, ref object resultValue,
                ref PanExpressionValueType resultType, ref String message)
        {
            // Fixes useEnName to true, so fields are exposed by their Name rather than their
            // Description.
            return RunExpressionBySheetWindowMainCard(sheetWindowName, expression, recordId, true, ref resultValue,
                ref resultType, ref message);
        }

        public bool RunExpressionBySheetWindowMainCard(String sheetWindowName, String expression, String recordId, bool useEnName, ref object resultValue,
                ref PanExpressionValueType resultType, ref String message)
        {
            // An unknown sheet window throws instead of returning false.
            var sheetWindowStructure = PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);

            if (sheetWindowStructure == null)
            {
                throw new Exception("None sheet window named " + sheetWindowName);
            }
            // Built from HttpContext.Current, so the session user and role values come from the
            // ambient web request.
            RunServerFunctionClass classInstance = new RunServerFunctionClass(HttpContext.Current);
            // 构造表达式执行环境。
            ExpressionRunParameterCollection criterionParas = new ExpressionRunParameterCollection();
            // The same session values and record id are registered under the EnName or the CnName
            // parameter set, matching how field names are chosen below. A non-numeric recordId
            // makes Convert.ToDecimal throw here.
            if (useEnName)
            {
                criterionParas.InitializeCommonParametersByEnName(
                    classInstance.UserSession.User, Convert.ToDecimal(classInstance.UserSession.UserID), classInstance.UserSession.UserName,
                    classInstance.UserSession.RoleCode, Convert.ToDecimal(classInstance.UserSession.RoleID), classInstance.UserSession.RoleName,
                    Convert.ToDecimal(recordId), "", "");
            }
            else
            {
                criterionParas.InitializeCommonParametersByCnName(
                    classInstance.UserSession.User, Convert.ToDecimal(classInstance.UserSession.UserID), classInstance.UserSession.UserName,
                    classInstance.UserSession.RoleCode, Convert.ToDecimal(classInstance.UserSession.RoleID), classInstance.UserSession.RoleName,
                    Convert.ToDecimal(recordId), "", "");
            }
            // 从数据库取主件卡数据
            var card = sheetWindowStructure.MainPartWindow.CardWindow.Card;
            // The record must exist: an empty table makes Rows[0] throw IndexOutOfRangeException.
            DataTable dataTable = classInstance.DBFunction.GetCardData(card.Name, Convert.ToDecimal(recordId));
            DataRow dataRow = dataTable.Rows[0];
            // 构造传递给表达式执行环境的数据
            var fieldValues = new FieldToValueCollection(GetCardName(card, useEnName));
            var cardFields = card.CardFields;
            foreach (var cardField in cardFields)
            {
                object o = null;
                switch (cardField.Type)
                {
                    case PanCardFieldType.BooleanType:
                        // Boolean columns hold text flags. Only the string "Y" maps to true, so
                        // "N", "y" or DBNull all become false.
                        o = "Y".Equals(dataRow[cardField.Name]);
                        break;
                    default:
                        o = dataRow[cardField.Name];
                        break;
                }
                // Each field is registered under its Name or Description, following useEnName, and
                // its card type is mapped to an expression value type.
                var fieldValue = new FieldToValue(GetFieldName(cardField, useEnName), cardField.Type.PanCardFieldTypeToExpressionValueType(), o);
                fieldValues.Add(fieldValue);
                // 生成字段加上"_Xid"后缀的字段取值
                if (cardField.DependentField != null && cardField.ValueSet != null)
                {
                    // This happens only when the field has both a DependentField and a ValueSet.
                    // For a field Dept, column Dept_xID is read and exposed as Dept_Xid of integer
                    // type, matching the extra entry GetCardModel lists.
                    var tempFieldValue = new FieldToValue(GetFieldName(cardField, useEnName) + "_Xid", PanExpressionValueType.IntegerType,
                        dataRow[cardField.Name + "_xID"]);
                    fieldValues.Add(tempFieldValue);
                }
            }

            // The evaluation runs as a ClientLineChange run. The bool result is the success flag,
            // and the value, its type and any message come back through the refs.
            return classInstance.SystemFunction.RunServerExpression(expression, criterionParas, fieldValues, PanExpressionRunType.ClientLineChange, ref resultValue,
                ref resultType, ref message);
        }

        /// <summary>
        /// An unknown card name throws instead of producing an empty model.
        /// </summary>
        private HybridDictionary GetCardModel(String cardName, bool useEnName)
        {
            var card = PanCardStructure.GetCardByName(cardName);
            if (card == null)
            {
                throw new Exception("None card named " + cardName);
            }
            return GetCardModel(card, useEnName);
        }

        private HybridDictionary GetCardModel(PanCard card, bool useEnName)
        {
            var result = new HybridDictionary();
            // Name always uses the card's Name, while CName follows useEnName. With useEnName
            // false, a card named Order described as Order form gives Name Order and CName Order
            // form.
            result.Add("Name", GetCardName(card, true));
            result.Add("CName", GetCardName(card, useEnName));
            result.Add("Description", card.Description);
            var fields = new List<HybridDictionary>();
            var cardFields = card.CardFields;
            // Fields keep the order of card.CardFields, and each one is followed directly by its
            // key companion when it has one.
            foreach (var cardField in cardFields)
            {
                var field = new HybridDictionary();
                field.Add("Name", GetFieldName(cardField, true));
                field.Add("CName", GetFieldName(cardField, useEnName));
                field.Add("Type", cardField.Type.MainName());
                field.Add("Description", cardField.Description);
                fields.Add(field);
                // 生成字段加上"_Xid"后缀的字段取值
                if (cardField.DependentField != null && cardField.ValueSet != null)
                {
                    var tempField = new HybridDictionary();
                    tempField.Add("Name", GetFieldName(cardField, true) + "_Xid");
                    tempField.Add("CName", GetFieldName(cardField, useEnName) + "_Xid");
                    // The companion is always typed IntegerType, and its description is the
                    // field's with a Key: prefix, e.g. Department becomes Key:Department.
                    tempField.Add("Type", PanCardFieldType.IntegerType.MainName());
                    tempField.Add("Description", "Key:" + cardField.Description);
                    fields.Add(tempField);
                }
            }
            result.Add("Fields", fields);
            return result;
        }

        private String GetFieldName(PanCardField field, bool useEnName)
        {
            // With useEnName false, the Description serves as the display label; GetCardName
            // applies the same rule to cards.
            return useEnName ? field.Name : field.Description;
        }
        private String GetCardName(PanCard card, bool useEnName)
        {
            return useEnName ? card.Name : card.Description;
        }

        /// <summary>
        /// 包装结果转换成json
        /// </summary>
        public String Wrapper(Object obj, String success = "Y")
        {
            // The reply is a Hashtable with Success (default "Y") and Result. DateTime values
            // anywhere in Result serialize in the yyyy-MM-dd HH:mm:ss format set below.
            var ret = new Hashtable();
            ret.Add("Success", success);
            ret.Add("Result", obj);
            var setting = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd HH:mm:ss"
            };
            return JsonConvert.SerializeObject(ret, setting);
        }
    }
}
