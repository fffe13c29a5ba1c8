/*
 * Builds XML by appending attributes and child elements to a parent node.
 */
using System;
using System.Xml;

namespace AlveLix
{
    /// <summary>
    /// XML节点、属性的添加
    /// </summary>
    public static class XmlOperateCollection
    {
        public static XmlAttribute AddXmlAttribute(string name, object value, XmlNode parentNode, XmlDocument xmlDoc)
        {
            // xmlDoc must be the document that owns parentNode, because a node created by one
            // document cannot be appended into another.
            XmlAttribute attribute = xmlDoc.CreateAttribute(name);
            // Convert.ToString turns a null value into an empty string, and appending an attribute
            // with an existing name replaces the old one.
            attribute.Value = Convert.ToString(value);
            parentNode.Attributes.Append(attribute);
            return attribute;
        }

        public static XmlNode AddXmlChildNode(string name, XmlNode parentNode, XmlDocument xmlDoc)
        {
            return parentNode.AppendChild(xmlDoc.CreateElement(name));
        }

        public static XmlNode AddXmlChildNode(string name, string innerText, XmlNode parentNode, XmlDocument xmlDoc)
        {
            XmlNode node = AddXmlChildNode(name, parentNode, xmlDoc);
            node.InnerText = innerText;
            return node;
        }
    }
}
