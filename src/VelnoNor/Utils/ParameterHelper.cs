/*
 * Static helpers that connect the session, card metadata and generated SQL parameters.
 * DealExpression parses an XML list of side parameters and passes it to GetSideParameters. That
 * method takes each value from the first row of a document table or, when no field is named, from
 * the session through GetCurrentUserInfo, and types it with QueryTypeToDbType. The two
 * GetDescriptionForInvalidDoc overloads work the other way, turning parameters left without a
 * value into readable field descriptions. The other methods look up cards, fields, sequences and
 * document types by name.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;
using SelvaNo;
using SelvaNo.Base;
using AlveLix;
using Spring.Data.Common;

namespace VelnoNor.Utils
{
    public static class ParameterHelper
    {
        #region const string variables

        /// <summary>
        /// GetCurrentUserInfo lowercases the requested name before matching, so these constants
        /// must stay lowercase to match.
        /// </summary>
        private const string UserCodeParamName = "paramete_currentusercode";
        private const string UserIDParamName = "paramete_currentuserid";
        private const string UserNameParamName = "paramete_currentusername";
        private const string UserRoleCodeParamName = "paramete_currentuserrolecode";
        private const string UserRoleIDParamName = "paramete_currentuserroleid";
        private const string UserRoleParamName = "paramete_currentuserrole";
        private const string DocTypeParamName = "paramete_currentdoctype";
        private const string DocStatusParamName = "paramete_currentdocstatus";

        #endregion const string variables

        /// <summary>
        ///  边参数赋值.
        /// </summary>
        /// <param name="panSession">会话对象</param>
        /// <param name="DTDocInfo">单据DataTable</param>
        /// <param name="Parameter">边参数</param>
        /// <returns>编译后的DbParameters</returns>
        public static IDbParameters DealExpression(AlveLix.PanSession panSession, DataTable DTDocInfo, object Parameter)
        {
            XmlDocument xmlDom = new XmlDocument();
            // Null, DBNull or an empty string means there are no side parameters; the XmlDocument
            // then has no root and nothing is added. Malformed XML makes LoadXml throw an
            // XmlException.
            if (Parameter != null && Parameter != DBNull.Value && Parameter.ToString() != "")
            {
                xmlDom.LoadXml(Parameter.ToString());
            }
            IDbParameters paramArr = ParamUtil.getDbParameters();
            if (xmlDom.DocumentElement != null)
            {
                GetSideParameters(panSession, xmlDom, ref paramArr, DTDocInfo);
            }
            return paramArr;
        }

        /// <summary>
        /// 根据卡片名称获取Id Field的全名
        /// </summary>
        /// <param name="cardName">卡片名称</param>
        /// <returns>卡片名称.Id列名</returns>
        public static string GetCardIDFieldFullName(string cardName)
        {
            PanCard card = PanCardStructure.GetCardByName(cardName);
            // Example: a card named Order whose Id field is ID gives "Order.ID".
            return card.Name + "." + card.IdField.Name;
        }

        /// <summary>
        /// 根据卡片名称获取Id Field的名称
        /// </summary>
        /// <param name="cardName">卡片名称</param>
        /// <returns>Id列名</returns>
        public static string GetCardIDFieldName(string cardName)
        {
            return PanCardStructure.GetCardByName(cardName).IdField.Name;
        }

        /// <summary>
        ///  获取当前会话用户信息.
        /// </summary>
        /// <param name="panSession">会话对象</param>
        /// <param name="Name">Parameters Key Name</param>
        /// <returns>value</returns>
        public static string GetCurrentUserInfo(AlveLix.PanSession panSession, string Name)
        {
            // Matching ignores case, so "Paramete_CurrentUserName" returns the session's UserName.
            // Any name not listed returns an empty string rather than null.
            switch (Name.ToLower())
            {
                case UserNameParamName: return panSession.UserName;
                case UserIDParamName: return panSession.UserID;
                case UserCodeParamName: return panSession.User;
                case UserRoleIDParamName: return panSession.RoleID;
                case UserRoleParamName: return panSession.RoleName;
                case UserRoleCodeParamName: return panSession.RoleCode;
                default: return "";
            }
        }

        /// <summary>
        /// 获取缺失的参数的描述.
        /// </summary>
        /// <param name="dbParameters">sql Command's DbParameters</param>
        /// <param name="ReceiptType">CurrentReceiptType</param>
        /// <returns>缺失的参数的描述</returns>
        public static string GetDescriptionForInvalidDoc(IDbParameters dbParameters, PanReceiptType ReceiptType)
        {
            string ParameterName = "";
            StringBuilder stb = new StringBuilder();
            // Walks every parameter but handles only those whose value is null or renders as an
            // empty string.
            for (int i = 0; i < dbParameters.DataParameterCollection.Count; i++)
            {
                object o = ((System.Data.Common.DbParameter)((IList)dbParameters.DataParameterCollection)[i]).Value;
                if (o == null || o.ToString() == "")
                {
                    // Relies on the parameter's ToString giving its name with the dialect prefix.
                    // Oracle names start with ":Field_" and others with "@Field_", so
                    // "@Field_Amount" becomes "Amount".
                    if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.ORACLE)
                    {
                        ParameterName = ((IList)dbParameters.DataParameterCollection)[i].ToString().Replace(":Field_", "");
                    }
                    else
                    {
                        ParameterName = ((IList)dbParameters.DataParameterCollection)[i].ToString().Replace("@Field_", "");
                    }
                    if (ReceiptType != null)
                    {
                        PanCard card = ReceiptType.Sheet.GetMainPartSheet().Card;
                        PanCardField field = card.GetFieldByName(ParameterName);
                        if (field == null)
                        {
                            // Reference fields may carry an "_Xid" suffix, so "Customer_Xid" is
                            // tried again as "Customer".
                            field = card.GetFieldByName(ParameterName.Replace("_Xid", ""));
                        }
                        if (field != null)
                        {
                            stb.Append(field.Description + " ");
                            // The first parameter that maps to a card field adds its description
                            // and ends the loop, so at most one description appears. Earlier
                            // parameters with no matching field, or all of them when ReceiptType
                            // is null, add their bare names instead.
                            break;
                        }
                    }
                    stb.Append(ParameterName + " ");
                }
            }
            return stb.ToString();
        }
        /// <summary>
        /// 获取缺失的参数的描述
        /// </summary>
        /// <param name="dbParameters">sql Command's DbParameters</param>
        /// <param name="ReceiptType"> CurrentReceiptType</param>
        /// <param name="ParamXml">Xparam 字符串</param>
        /// <returns>缺失的参数的描述</returns>
        public static string GetDescriptionForInvalidDoc(IDbParameters dbParameters, PanReceiptType ReceiptType, string ParamXml)
        {
            string ParameterName = "";
            StringBuilder stb = new StringBuilder();
            XmlDocument xmlDom = new XmlDocument();
            // ParamXml must be well-formed XML with a root element, because DocumentElement is
            // used below.
            xmlDom.LoadXml(ParamXml);
            for (int i = 0; i < dbParameters.DataParameterCollection.Count; i++)
            {
                object o = ((System.Data.Common.DbParameter)((IList)dbParameters.DataParameterCollection)[i]).Value;
                if (o == null || o.ToString() == "")
                {
                    if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.ORACLE)
                    {
                        // Unlike the other overload, this keeps the "Field_" part, so
                        // "@Field_Amount" becomes "Field_Amount". That is the Name attribute
                        // searched for in the XML below.
                        ParameterName = ((IList)dbParameters.DataParameterCollection)[i].ToString().Replace(":Field_", "Field_");
                    }
                    else
                    {
                        ParameterName = ((IList)dbParameters.DataParameterCollection)[i].ToString().Replace("@Field_", "Field_");
                    }
                    // A matching Parameter node maps the parameter to its FieldName attribute.
                    // Without one, the "Field_" name is used for the card lookup and the message.
                    var Param = xmlDom.DocumentElement.SelectSingleNode("//Parameter[@Name='" + ParameterName + "']");
                    if (Param != null)
                        ParameterName = Param.Attributes["FieldName"].Value;
                    if (ReceiptType != null)
                    {
                        PanCard card = ReceiptType.Sheet.GetMainPartSheet().Card;
                        PanCardField field = card.GetFieldByName(ParameterName);
                        if (field == null)
                        {
                            field = card.GetFieldByName(ParameterName.Replace("_Xid", ""));
                        }
                        if (field != null)
                        {
                            stb.Append(field.Description + " ");
                            // As in the other overload, the first parameter that maps to a card
                            // field ends the scan.
                            break;
                        }
                    }
                    stb.Append(ParameterName + " ");
                }
            }
            return stb.ToString();
        }


        /// <summary>
        /// 根据一个卡片,创建其所有字段的过滤参数
        /// </summary>
        /// <param name="cardName">卡片名称</param>
        /// <returns>ReadDTO</returns>
        public static ReadDTO GetReadParameter(string cardName)
        {
            PanCard card = PanCardStructure.GetCardByName(cardName);
            StringBuilder stb = new StringBuilder();
            ReadDTO rDTO = new ReadDTO();
            // The ReadDTO points at the card's own select and one filter, both marked as belonging
            // to "Card". The card must have a Select with a Filter, or this step throws.
            rDTO.Select = new BaseElementDTO(card.Select.ID, "Card");
            ReturnValueDTO filterDTO = new ReturnValueDTO();
            filterDTO.ID = card.Select.Filter.ID;
            filterDTO.BelongTo = "Card";
            rDTO.Filter = new ReturnValueDTOList();
            rDTO.Filter.Add(filterDTO);
            return rDTO;
        }

        /// <summary>
        /// 根据DocType 获取ReceiptType
        /// </summary>
        /// <param name="DocType">DocType名称</param>
        /// <returns>PanReceiptType</returns>
        public static PanReceiptType GetReceiptTypeByDocType(string DocType)
        {
            return PanRoleStructure.GetDocType(DocType);
        }
        /// <summary> 
        /// 根据卡片名称与列名返回产生唯一编号所需的参数 
        /// </summary> 
        /// <param name="cardName">卡片名称</param> 
        /// <param name="cardFieldName">列名</param> 
        /// <returns>返回产生唯一编号所需的参数</returns> 
        public static string GetSeq(string cardName, string cardFieldName)
        {
            // The named field must define a Sequence, whose ID goes into the XML below.
            string SeqID = PanCardStructure.GetCardByName(cardName).GetFieldByName(cardFieldName).Sequence.ID;
            StringBuilder stb = new StringBuilder();
            stb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            stb.Append("<SequenceParamXml>");
            // The Sequence element has an empty Prefix and a Postfix of one space.
            stb.Append("<Sequence ID=\"" + SeqID + "\" Prefix=\"\" Postfix=\" \" /></SequenceParamXml>");
            return stb.ToString();
        }


        /// <summary>
        ///  塞入SideParameters. 
        /// </summary>
        /// <param name="panSession">会话对象</param>
        /// <param name="SideParameterXml">所需消息来源列表</param>
        /// <param name="dbParameters">编译后的Parameters</param>
        /// <param name="DocTable">所有Document 信息</param>
        public static void GetSideParameters(AlveLix.PanSession panSession, XmlDocument SideParameterXml, ref IDbParameters dbParameters, DataTable DocTable)
        {
            // Each child node must carry FieldName, Name and Type attributes. A missing attribute
            // makes the lookup return null, and reading Value then throws.
            foreach (XmlNode node in SideParameterXml.DocumentElement.ChildNodes)
            {
                object value = null;
                string FieldName = node.Attributes["FieldName"].Value;
                string Name = node.Attributes["Name"].Value;
                if (FieldName != "")
                {
                    // A missing column means the card model no longer matches the side-parameter
                    // XML. This is reported as an exception rather than passed on as an empty
                    // value.
                    if (!DocTable.Columns.Contains(FieldName))
                    {
                        throw new Exception("模型已改动:不存在字段" + FieldName);
                    }
                    // Only the first row is read, so DocTable must hold at least one row.
                    value = DocTable.Rows[0][FieldName];
                }
                else
                {
                    value = GetCurrentUserInfo(panSession, Name);
                }
                // A DataTable cell with no value yields DBNull.Value, not null, so this check only
                // catches a null coming from the session properties.
                if (value == null)
                {
                    throw new Exception("边参数:'" + Name + "' 为Null");
                }

                // The parameter is registered under the node's Name with the DbType mapped from
                // its Type attribute; for example, Type "date" gives DbType.Date.
                dbParameters.Add(node.Attributes["Name"].Value, QueryTypeToDbType(node.Attributes["Type"].Value)).Value = value;
            }
        }


        /// <summary>
        /// 判断FieldName是否存在例如某一卡片中
        /// </summary>
        /// <param name="FieldName">字段名称</param>
        /// <param name="CardName">卡片名称</param>
        /// <returns>bool</returns>
        public static bool InCard(string FieldName, string CardName)
        {
            foreach (PanCardField cardField in PanCardStructure.GetCardByName(CardName).CardFields)
            {
                // Both names are lowercased before comparing, so "Amount" matches a field named
                // "AMOUNT".
                if (cardField.Name.ToLower() == FieldName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取该参数的类型 string,integer,decimal,date
        /// </summary>
        /// <param name="type">参数类型字符串</param>
        /// <returns>DbType</returns>
        public static DbType QueryTypeToDbType(string type)
        {
            // Matching ignores case, so "Integer" maps to DbType.Int32. Any unrecognised type
            // falls back to DbType.String.
            switch (type.ToLower())
            {
                case "string": return DbType.String;
                case "integer": return DbType.Int32;
                case "decimal": return DbType.Decimal;
                case "date": return DbType.Date;
                case "time": return DbType.Time;
                default:
                    return DbType.String;
            }
        }
    }
}
