/*
 * Holds every card window element in a registry keyed by ID, plus a separate name-keyed,
 * lowercased lookup of PanCardWindow objects. Loading parses an XML document whose child elements
 * are named after types in SelvaNo.Base, uses the serializers that PanBaseData builds for them,
 * and fills both stores. Saving writes every registered element back as PanCardWindow.xml under
 * PanBaseData's model path. Elements added with AddCardWindowElement go only into the ID registry,
 * so GetCardWindowByName finds only windows that came from a load. GenerateSumSelect derives a
 * totals query from a window query.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using SelvaNo.Base;

namespace SelvaNo
{
	#region PanCardWindowStructure section
	/// <summary>
	/// Summary description for PanCardWindowStructure.
	/// </summary>
	public static class PanCardWindowStructure
	{
        /// <summary>
        /// Keyed by element ID, exactly as given, with no trimming or case folding.
        /// </summary>
        public static Hashtable PanCardWindowElements = new Hashtable();

		public static int ElementCount
		{
			get{return PanCardWindowElements.Count;}
        }

        public static PanElementInterface GetElement(string ID)
        {
            // A null or blank ID gives null without a lookup; other IDs are used untrimmed.
            if (ID != null && ID.Trim().Length != 0)
                return (PanElementInterface)PanCardWindowElements[ID];

            return null;
        }

        /// <summary>
        /// Stamps the object as belonging to a card window and assigns its ID; when the ID is
        /// already registered, the first object is kept, but Parent is still set on the new one.
        /// </summary>
        public static void AddCardWindowElement(string ID, object obj,PanElementInterface Parent)
        {
            PanElementInterface PanBase = (PanElementInterface)obj;
            PanBase.BelongTo = BelongToType.CardWindow;
            PanBase.ID = ID;

            if (PanBase != null)
            {
                string key = PanBase.ID;

                if (!PanCardWindowElements.ContainsKey(key))
                    PanCardWindowElements.Add(key, obj);

                if (Parent != null)
                {
                    PanBase.Parent = Parent;
                }
            }
        }

        /// <summary>
        /// 根据窗体筛选生成合计表的查询
        /// </summary>
        /// <param name="sumSelect"></param>
        /// <param name="windowSelect"></param>
        /// <param name="cardWindow"></param>
        public static void GenerateSumSelect(PanSelect sumSelect, PanSelect windowSelect, PanCardWindow cardWindow)
        {
            //原查询之中的字段-真实-角色
            Hashtable Fields = new Hashtable();
            foreach (string Field in windowSelect.SelectField)
            {
                // Each field must look like "expr ... alias"; the text before the first space is
                // the real expression and the text after the last space is the alias, so "T1.Qty
                // As Qty" gives "T1.Qty" and "Qty". A field without a space makes Substring throw.
                string realName = Field.Substring(0, Field.IndexOf(" ")).Trim();
                string roleName = Field.Substring(Field.LastIndexOf(" ")).Trim();
                // Hashtable.Add throws if two fields share an alias.
                Fields.Add(roleName, realName);
            }

            //生成新的筛选字段
            foreach (PanDispUnit disUint in cardWindow.DispUnits)
            {
                if (disUint.DoesAddUp)
                {
                    // An added-up unit whose field name is not an alias yields "Sum() As Name",
                    // because the lookup returns null.
                    sumSelect.SelectField.Add("Sum(" + Fields[disUint.CardField.Name] + ") As " + disUint.CardField.Name);
                }
            }

            //合计表的查询 与窗体筛选的查询一模一样

            sumSelect.Filter = windowSelect.Filter;
        }

        public static string[] GetAllWindowName()
        {
            PanCardWindow[] ss = GetAllCardWindow();
            int len = ss.Length;
            string[] result = new string[len];
            for (int i = 0; i < len; i++)
            {
                // The order follows GetAllCardWindow, which is the Hashtable's unspecified
                // enumeration order.
                result[i] = ss[i].Name;
            }

            return result;
        }

        public static void SaveAllPanCardWindow()
        {
            XmlDocument doc = new XmlDocument();
            // Builds an empty PanCardWindows root that the elements are appended to.
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><" + "PanCardWindows></" + "PanCardWindows>");
            XmlNode root = doc.DocumentElement;

            // Every registered value must derive from PanElementBase, or this loop's cast fails.
            foreach (PanElementBase value in PanCardWindowElements.Values)
            {
                //先序列化为XML节点
                StringBuilder XMLData = new StringBuilder();

                using (XmlWriter writer = XmlWriter.Create(XMLData))
                {
                    XmlSerializer serializer = new XmlSerializer(value.GetType());
                    serializer.Serialize(writer, value, null);
                    writer.Flush();
                    writer.Close();
                }

                XmlDocument nodeDoc = new XmlDocument();
                nodeDoc.LoadXml(XMLData.ToString());
                XmlNode _node = nodeDoc.DocumentElement;
                //再从XML节点转换为XMLElement
                XmlNode node = doc.CreateNode(XmlNodeType.Element, value.GetType().Name, "");

                // Skips prefixed attributes such as the xmlns:xsi declarations that XmlSerializer
                // writes, so only plain data attributes are copied.
                foreach (XmlAttribute att in _node.Attributes)
                {
                    if (!att.Name.Contains(":"))
                    {
                        XmlAttribute a = doc.CreateAttribute(att.Name);
                        a.Value = att.Value;
                        node.Attributes.Append(a);
                    }
                }

                // The element is named by the short runtime type name, which the loader prefixes
                // with "SelvaNo.Base." to find the type again.
                node.InnerXml = _node.InnerXml;

                root.AppendChild(node);
            }

            doc.Save(PanBaseData.GetSaveXMLPath("PanCardWindow.xml"));
        }

        public static bool LoadAllPanCardWindowFromFile(string FilePath)
        {
            try
            {
                // Both stores are emptied before parsing, so a failed load leaves them empty or
                // partly filled and the method returns false.
                PanCardWindowElements.Clear();
                ClearElementDictionary();
                return LoadAllPanCardWindow(FilePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        private static bool LoadAllPanCardWindow(string FilePath)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver set, external DTDs and entities referenced by the file are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(FilePath);
            return LoadPanCardWindow(doc);
        }

        /// <summary>
        /// 加载XML文档（文件或数据库中的模型）中的卡片窗口元素，同ID的元素被替换
        /// </summary>
        public static bool LoadPanCardWindow(XmlDocument doc)
        {
            string ID = "";
            try
            {
                XmlNode root = doc.DocumentElement;

                XmlNodeList NodeList = root.ChildNodes;

                // Must run before the loop so that GetSerializer finds a serializer for every node
                // type in this document.
                PanBaseData.GenerateSerializers(NodeList);

                foreach (XmlNode node in NodeList)
                {
                    string NodeType = "SelvaNo.Base." + node.Name;
                    XmlSerializer Serializer = PanBaseData.GetSerializer(NodeType);
                    // Each node is parsed alone as an element fragment.
                    XmlTextReader Reader = new XmlTextReader(node.OuterXml, XmlNodeType.Element, null);
                    object value = Serializer.Deserialize(Reader);

                    PanElementInterface PanBase = (PanElementInterface)value;
                    ID = PanBase.ID;
                    // Indexer assignment replaces any element with the same ID, unlike
                    // AddCardWindowElement, which keeps the first one.
                    PanCardWindowElements[PanBase.ID] = value;

                    if (PanBase is SelvaNo.Base.PanCardWindow)
                    {
                        SelvaNo.Base.PanCardWindow _cardWindow = (SelvaNo.Base.PanCardWindow)(PanBase);
                        //PanBase为通过从XML文件秒序列化获取的PanCardWindow的对象
                        AllCardWindowDictionary[_cardWindow.Name.ToLower()] = _cardWindow;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void ClearElementDictionary()
        {
            // Clears the name lookup only; the ID registry is cleared separately by the caller.
            if (AllCardWindowDictionary.Count != 0)
                AllCardWindowDictionary.Clear();
        }

        /// <summary>
        /// Keys are lowercased window names, so a later window with the same name replaces the
        /// earlier one.
        /// </summary>
        private static Dictionary<string, SelvaNo.Base.PanCardWindow> AllCardWindowDictionary = new Dictionary<string, SelvaNo.Base.PanCardWindow>();

        public static PanCardWindow GetCardWindowByName(string cardWindowName)
        {
            if (cardWindowName != null && cardWindowName.Trim().Length != 0)
            {
                // The name is trimmed and lowercased to match how LoadPanCardWindow stores keys,
                // so "  Orders " finds "orders".
                if (AllCardWindowDictionary.ContainsKey(cardWindowName.Trim().ToLower()))
                {
                    return AllCardWindowDictionary[cardWindowName.Trim().ToLower()];
                }
            }

            return null;
        }

        public static PanCardWindow[] GetAllCardWindow()
        {
            Hashtable hash = new Hashtable();

            Type winType = typeof(PanCardWindow);

            foreach (PanElementBase value in PanCardWindowElements.Values)
            {
                // An exact type match, so subclasses of PanCardWindow are left out.
                if (value.GetType() == winType)
                {
                    PanCardWindow win = (PanCardWindow)(object)value;
                    hash.Add(win, win);
                }
            }

            int len = hash.Count;
            PanCardWindow[] Wins = new PanCardWindow[len];
            int index = 0;

            foreach (PanCardWindow win in hash.Values)
            {
                Wins[index] = win;
                index++;
            }

            return Wins;
        }
    }
	#endregion
}
