/*
 * Base class for domain models: it fills its own public properties by reflection from an XML
 * string, a NameValueCollection or a string dictionary, and turns them back into a flat XML
 * fragment or a dictionary. Every lookup tries the exact property name, then the upper-cased name,
 * then the lower-cased name. An optional card, set through SetCard, marks string fields that are
 * encrypted on the way in through the setValue overloads and decrypted on the way out through
 * toXml. Each setValue call starts a fresh record of the keys it received, which
 * getInXmlPropertyList returns.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using SelvaNo.Base;
using VelnoNor.FileManipuLation;


namespace VelnoNor.Core
{
    /// <summary>
    /// Subclasses supply the public properties; every method here discovers them at run time
    /// through GetType(), so it acts on the concrete subclass and not on this base type.
    /// </summary>
    [Serializable]
    public class AbstractDomainObject
    {
        /// <summary>
        /// Holds the names or keys seen by the most recent setValue call, including those that
        /// matched no property; it stays null until a setValue overload runs.
        /// </summary>
        private IList inXmlPropertyList = null;

        //卡片定义
        private SelvaNo.Base.PanCard _card=null;
        
        /// <summary>
        /// Treats a type as a leaf value when its assembly-qualified name starts with "System" or
        /// "Nullables". For example, System.Decimal and System.String are leaves, while a model
        /// type from another namespace is walked into by toXml. A null type gives false.
        /// </summary>
        private bool isBuiltInType(Type type)
        {
            //使用类型的全名判断属性是否为系统类型
            if (type != null && type.AssemblyQualifiedName.IndexOf("System") == 0)
            {
                return true;
            }
            //使用类型的全名判断属性是否为可空类型
            if (type != null && type.AssemblyQualifiedName.IndexOf("Nullables") == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Serialises one property into CDATA-wrapped elements, one line each. seq is the nesting
        /// depth: at depth 0 the tag is the bare property name, and deeper tags carry the depth as
        /// a suffix. For example, a property Name on an object one level down becomes
        /// &lt;Name1&gt;. Null values and values whose ToString() is empty produce no element at
        /// all.
        /// </summary>
        private string toXml(object obj, PropertyInfo pi, int seq)
        {
            if (obj == null || pi == null)
            {
                return string.Empty;
            }
            StringBuilder xmlsb = new StringBuilder();
            //原型属性名称
            string strPropertyName = pi.Name;
            //原型的类型
            Type propertyType = pi.PropertyType;
            //类型名称
            string typeName = propertyType.Name;

            //属性值
            object propertyValue = pi.GetValue(obj,null);
            if(propertyValue==null)  return string.Empty;     

            // A non-leaf value is expanded through the properties of its runtime type. Unlike the
            // top-level call, this does not filter by CanWrite.
            if (!isBuiltInType(propertyType))
            {//不是内置类型，循环遍历子属性
                seq += 1;
                PropertyInfo[] subPis = propertyValue.GetType().GetProperties();
                foreach (PropertyInfo subPi in subPis)
                {
                    xmlsb.Append(toXml(propertyValue, subPi, seq));
                }
            }
            else
            {
                string strPropertyValue = string.Empty;

                if (propertyValue != null) {
                   
                    strPropertyValue = propertyValue.ToString();
                  
                }
                // Empty text is dropped, so an empty string round-trips as an absent element.
                if (strPropertyValue == string.Empty) return string.Empty;
                switch (typeName)
                {
                    case "String":
                        // String fields flagged as encrypted on the card are decrypted here, so
                        // the XML carries plain text while the property holds the encrypted form.
                        strPropertyValue = StringDesEncrypt(strPropertyName, strPropertyValue);
                        break;
                    case "Decimal":
                        break;
                    case "DateTime":
                        break;
                    case "Boolean":
                        break;
                    default:
                        break;
                }
                if (seq == 0)
                {
                    xmlsb.Append("<").Append(strPropertyName)
                            .Append(">").Append("<![CDATA[").Append(strPropertyValue).Append("]]>")
                            .Append("</").Append(strPropertyName).Append(">")
                            .Append("\n");
                }
                else
                {
                    xmlsb.Append("<").Append(strPropertyName).Append(seq)
                            .Append(">").Append("<![CDATA[").Append(strPropertyValue).Append("]]>")
                            .Append("</").Append(strPropertyName).Append(seq).Append(">")
                            .Append("\n");
                   
                }
            }
            return xmlsb.ToString();
        }

        /// <summary>
        /// Adds one entry keyed by property name. A null value is stored as null; any other value
        /// is stored as its ToString() text, so numbers and dates reach the dictionary as strings.
        /// </summary>
        private void toDic(object obj, PropertyInfo pi, ref Dictionary<string, object> dic)
        {
            if (obj == null || pi == null)
            {
                return ;
            }
            //原型属性名称
            string strPropertyName = pi.Name;

            //属性值
            object propertyValue = pi.GetValue(obj, null);
            if (propertyValue == null)
            {
                dic.Add(strPropertyName, propertyValue);
            }
            else
            {
                dic.Add(strPropertyName, propertyValue.ToString());
            }
        }

        /**
         * 通过解析xml字符串设值
         * */
        public void setValue(string xml ,XmlNodeList NodeList)
        {
            // The list is replaced on every call, so it only reflects this call's NodeList.
            inXmlPropertyList = new ArrayList();

            //加载解析xml字符串
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // input.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            // NodeList drives the loop, not the XML: each node must carry a "name" attribute, and
            // that name is looked up as a child element of the XML root.
            foreach (XmlNode node in NodeList)
            {
                string name = node.Attributes["name"].Value;
				string value="";
				
                XmlNode childNode = xmlDoc.DocumentElement.SelectSingleNode(name);
				
                // The name is recorded before any property match is attempted. Names with no
                // matching property are therefore still listed, although this overload skips them
                // silently.
                inXmlPropertyList.Add(name);
			    if (childNode != null)
                {
                    // A missing element leaves value as "", which the parse branches below treat
                    // as unparsable.
                    value = childNode.InnerText;
                }

                object obj = null;
                PropertyInfo pi = GetType().GetProperty(name);

                if (pi == null)
                {
                    pi = GetType().GetProperty(name.ToUpper());
                }
                if (pi == null)
                {
                    pi = GetType().GetProperty(name.ToLower());
                }
                if (pi != null)
                {
                    // The branch is chosen by the property type's simple name. For example, if
                    // "12.5" goes to a Decimal property, TryParse gives 12.5m. If "abc" goes to a
                    // Decimal or DateTime property, the parse fails and obj stays null, and that
                    // null is what gets passed to SetValue.
                    switch (pi.PropertyType.Name)
                    {
                        case "Decimal":
                            decimal outDec = 0;
                            if (Decimal.TryParse(value, out outDec))
                            {
                                obj = outDec;
                            }
                            break;
                        case "NullableDecimal":
                            obj = Nullables.NullableDecimal.Parse(value);
                            break;
                        case "DateTime":
                            DateTime outDateTime = new DateTime();
                            if (DateTime.TryParse(value, out outDateTime))
                            {
                                obj = outDateTime;
                            }
                            break;
                        case "NullableDateTime":
                            obj = Nullables.NullableDateTime.Parse(value);
                            break;
                        case "String":
                            // Strings are encrypted before assignment when the card marks this
                            // field, using the incoming name as the card field name.
                            obj = StringEncrypt(name, value);
                            break;
                        default:
                            obj = value;
                            break;
                    }
                    try
                    {
                        // Only ArgumentOutOfRangeException from the setter is rewrapped, with a
                        // message pointing at a model length that may be too small. Other setter
                        // exceptions pass through unchanged.
                        pi.SetValue(this, obj, null);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        throw new Exception("请检查模型定义长度是否过小:" + e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// 从键值集合中取模型值
        /// </summary>
        /// <param name="Collection"></param>
        public void setValue(NameValueCollection Collection)
        {
            // This overload converts values the same way as the XML one. Unlike the XML overload,
            // though, it throws on any key that matches no property, by any of the three casings.
            inXmlPropertyList = new ArrayList();

            foreach (String key in Collection.Keys)
            {
                string value = Collection[key];

                inXmlPropertyList.Add(key);

                object obj =  null;
                PropertyInfo pi = GetType().GetProperty(key);

                if (pi == null)
                {
                    pi = GetType().GetProperty(key.ToUpper());
                }
                if (pi == null)
                {
                    pi = GetType().GetProperty(key.ToLower());
                }

                if (pi != null)
                {
                    switch (pi.PropertyType.Name)
                    {
                        case "Decimal":
                            decimal outDec = 0;
                            if (Decimal.TryParse(value, out outDec))
                            {
                                obj = outDec;
                            }
                            break;
                        case "NullableDecimal":
                            obj = Nullables.NullableDecimal.Parse(value);
                            break;
                        case "DateTime":
                            DateTime outDateTime = new DateTime();
                            if (DateTime.TryParse(value, out outDateTime))
                            {
                                obj = outDateTime;
                            }
                            break;
                        case "NullableDateTime":
                            obj = Nullables.NullableDateTime.Parse(value);
                            break;
                        case "String":
                            obj = StringEncrypt(key, value);
                            break;
                        default:
                            obj = value;
                            break;
                    }
                    try
                    {
                        pi.SetValue(this, obj, null);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        throw new Exception("请检查模型定义长度是否过小:" + e.Message);
                    }
                }
                else
                {
                    // Keys processed before the failing key have already been assigned, so a
                    // failure leaves the object partly updated.
                    throw new Exception("not find '" + key + "'");
                }
            }
        }

        /// <summary>
        /// 从字典中取模型值
        /// </summary>
        /// <param name="Collection"></param>
        public void setValue(Dictionary<string, string> Collection)
        {
            // This overload behaves like the NameValueCollection overload, but its values come
            // from a Dictionary<string, string>. It also stops with "not find" on the first
            // unknown key, after assigning the keys before it.
            inXmlPropertyList = new ArrayList();

            foreach (String key in Collection.Keys)
            {
                string value = Collection[key];

                inXmlPropertyList.Add(key);

                object obj = null;
                PropertyInfo pi = GetType().GetProperty(key);

                if (pi == null)
                {
                    pi = GetType().GetProperty(key.ToUpper());
                }
                if (pi == null)
                {
                    pi = GetType().GetProperty(key.ToLower());
                }

                if (pi != null)
                {
                    switch (pi.PropertyType.Name)
                    {
                        case "Decimal":
                            decimal outDec = 0;
                            if (Decimal.TryParse(value, out outDec))
                            {
                                obj = outDec;
                            }
                            break;
                        case "NullableDecimal":
                            obj = Nullables.NullableDecimal.Parse(value);
                            break;
                        case "DateTime":
                            DateTime outDateTime = new DateTime();
                            if (DateTime.TryParse(value, out outDateTime))
                            {
                                obj = outDateTime;
                            }
                            break;
                        case "NullableDateTime":
                            obj = Nullables.NullableDateTime.Parse(value);
                            break;
                        case "String":
                            obj = StringEncrypt(key, value);
                            break;
                        default:
                            obj = value;
                            break;
                    }
                    try
                    {
                        pi.SetValue(this, obj, null);
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        throw new Exception("请检查模型定义长度是否过小:" + e.Message);
                    }
                }
                else
                {
                    throw new Exception("not find '" + key + "'");
                }
            }
        }
        
        /// <summary>
        /// Returns the DES-encrypted value only when a card is set, the card reports encrypted
        /// fields, and the named field exists with DoesEncrypt true. In every other case the value
        /// is returned unchanged.
        /// </summary>
        private string StringEncrypt(string cardFieldName, string value)
        {
            if (_card != null&&_card.HasEncryptField)
            {
                
                PanCardField cardField = _card.GetFieldByName(cardFieldName);
                if (cardField != null && cardField.DoesEncrypt)
                    return StringDesEncryptDecrypt.DesEncrypt(value);
            }
                return value;
        }
        /// <summary>
        /// Mirror of StringEncrypt, applying DesDecrypt under the same three conditions. toXml uses
        /// it to emit stored values in plain form.
        /// </summary>
        private string StringDesEncrypt(string cardFieldName, string value)
        {
            if (_card != null && _card.HasEncryptField)
            {

                PanCardField cardField = _card.GetFieldByName(cardFieldName);
                if (cardField!=null&&cardField.DoesEncrypt)
                    return StringDesEncryptDecrypt.DesDecrypt(value);
            }
            return value;
        }
        /// <summary>
        /// Call this before setValue or toXml for field encryption to take effect. It also changes
        /// which property GetIdValue reads.
        /// </summary>
        public void SetCard(PanCard card)
        {
            _card = card;
        }
        /// <summary>
        /// Reads "ID" when no card is set, or otherwise the card's IdField name, using the same
        /// three-casing lookup. The result is passed to ToString(), so that property must exist and
        /// hold a non-null value.
        /// </summary>
        public string GetIdValue()
        {
            if(_card==null)
               return getValue("ID").ToString();
            return getValue(_card.IdField.Name).ToString();
        }
        /// <summary>
        /// 转为Xml格式
        /// </summary>
        /// <returns></returns>
        public string toXml()
        {
            //通过反射得到属性
            PropertyInfo[] pis = this.GetType().GetProperties();

            //拿到结构名称
            string strObjName = this.GetType().Name;
            //定义模型的xml
            StringBuilder xmlsb = new StringBuilder();
            // The root element is the concrete class name, which setValue(xml, ...) does not check
            // when it reads XML back.
            xmlsb.AppendLine("<" + strObjName + ">");

            foreach (PropertyInfo pi in pis)
            {
                // Read-only properties at the top level are left out of both toXml and ToDic.
                if (pi.CanWrite)
                {
                    // A depth of 0 keeps top-level tag names free of any suffix.
                    xmlsb.Append(toXml(this, pi,0));
                }
            }

            xmlsb.AppendLine("</" + strObjName + ">");

            return xmlsb.ToString();
        }

        /// <summary>
        /// 转为dictionary格式
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> ToDic()
        {
            //通过反射得到属性
            PropertyInfo[] pis = this.GetType().GetProperties();

            // Nested objects are not expanded here; they appear as their ToString() text.
            Dictionary<string, object> dic = new Dictionary<string, object>();

            foreach (PropertyInfo pi in pis)
            {
                if (pi.CanWrite)
                {
                    toDic(this, pi, ref dic);
                }
            }
            return dic;
        }

        /// <summary>
        /// Returns the live list, not a copy, and it is null before any setValue call.
        /// </summary>
        public IList getInXmlPropertyList()
        {
            return inXmlPropertyList;
        }

        /// <summary>
        /// Tries the exact name, then upper case, then lower case. It returns null both when no
        /// property matches and when the property's value is null, so callers cannot tell the two
        /// apart.
        /// </summary>
        public object getValue(String FieldName)
        {
            PropertyInfo pi = GetType().GetProperty(FieldName);
            if (pi == null)
            {
                pi = GetType().GetProperty(FieldName.ToUpper());
            }
            if (pi == null)
            {
                pi = GetType().GetProperty(FieldName.ToLower());
            }
            
            if (pi != null)
            {
               return  pi.GetValue(this, null);
            }
            return null;
        }
    }
}
