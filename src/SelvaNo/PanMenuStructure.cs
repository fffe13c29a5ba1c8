/*
 * Keeps the menu items in one shared static list and moves them to and from XML. Saving serializes
 * each item with XmlSerializer, re-creates it under a PanMenus root named by its runtime type, and
 * writes to the path PanBaseData gives for PanMenu.xml. Loading maps each child element name to a
 * SelvaNo.Base serializer key and refills the list in file order.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using SelvaNo.Base;

namespace SelvaNo
{
	/// <summary>
	/// PanMenuStructure 起始档
	/// </summary>
	public class PanMenuStructure
	{
        /// <summary>
        /// Shared by save and load; loading replaces its contents, and saving writes them in list
        /// order.
        /// </summary>
        public static List<PanMenuItem> AllMenuItemDictionary = new List<PanMenuItem>() ;
        #region 保存

        /// <summary>
        /// 保存 PanMenu 资源
        /// </summary>
        public static void SaveAllPanMenu()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><PanMenus></PanMenus>");
            XmlNode nodeElements = xmlDoc.DocumentElement;
            foreach (PanMenuItem element in AllMenuItemDictionary)
            {
                StringBuilder buffer = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(buffer))
                {
                    XmlSerializer serializer = new XmlSerializer(element.GetType());
                    serializer.Serialize(writer, element, null);
                    writer.Flush();
                    writer.Close();
                }

                XmlDocument document = new XmlDocument();
                document.LoadXml(buffer.ToString());
                XmlNode root = document.DocumentElement;
                // The element is named after the item's runtime class, which loading prefixes with
                // SelvaNo.Base. to find a serializer, so saved items must be types of that
                // namespace.
                XmlNode tempNode = xmlDoc.CreateNode(XmlNodeType.Element, element.GetType().Name, "");
                foreach (XmlAttribute attribute in root.Attributes)
                {
                    // Namespace declarations written by the serializer, and any other colon-named
                    // attribute, are dropped.
                    if (attribute.Name.Contains(":"))
                        continue;

                    XmlAttribute tempAttribute = xmlDoc.CreateAttribute(attribute.Name);
                    tempAttribute.Value = attribute.Value;
                    tempNode.Attributes.Append(tempAttribute);
                }

                tempNode.InnerXml = root.InnerXml;
                nodeElements.AppendChild(tempNode);
            }
            xmlDoc.Save(PanBaseData.GetSaveXMLPath("PanMenu.xml"));
        }
        #endregion

        #region 加载
        public static bool LoadAllPanMenuFromFile(string FilePath)
        {
            try
            {
                // Cleared before parsing, so a failure part-way leaves only the items read before
                // the error.
                AllMenuItemDictionary.Clear();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(FilePath);
                XmlNode nodeElements = xmlDoc.DocumentElement;
                XmlNodeList ChildNodeList = nodeElements.ChildNodes;
                PanBaseData.GenerateSerializers(ChildNodeList);

                foreach (XmlNode node in ChildNodeList)
                {
                    // Example: an element named PanMenuItem maps to the key
                    // SelvaNo.Base.PanMenuItem.
                    string strSerializerKey = "SelvaNo.Base." + node.Name;
                    XmlSerializer serializer = PanBaseData.GetSerializer(strSerializerKey);
                    XmlTextReader reader = new XmlTextReader(node.OuterXml, XmlNodeType.Element, null);
                    object obj = serializer.Deserialize(reader);

                    // A node that does not deserialize to a PanMenuItem makes this cast throw, and
                    // the exception leaves the method.
                    PanMenuItem elementObject = (PanMenuItem)obj;
                    AllMenuItemDictionary.Add(elementObject);
                }
                return true;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

	}
}
