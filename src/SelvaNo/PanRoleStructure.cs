/*
 * Keeps every role-structure element in one static table keyed by ID and answers lookups from it.
 * Elements arrive either one at a time through AddRoleElement or in bulk from an XML document,
 * where each child element's tag names a type in SelvaNo.Base that is deserialized and stored
 * under its own ID. Typed queries scan the whole table and keep the elements of the wanted type,
 * so their order follows the hashtable, not the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using AlveLix;
using SelvaNo.Base;
using VelnoNor.Utils;

namespace SelvaNo
{
    /// <summary>
    /// 角色结构：单据类型、执行程序、应用过程、数据权限因素等元素（PanRole.xml）
    /// </summary>
    public static class PanRoleStructure
    {
        /// <summary>
        /// Shared by all callers; values are the element objects, keys their IDs as given,
        /// untrimmed.
        /// </summary>
        public static Hashtable PanRoleElements = new Hashtable();

        public static PanElementInterface GetElement(string ID)
        {
            // A null or all-blank ID yields null; any other ID is looked up exactly, so
            // surrounding spaces are part of the key.
            if (ID != null && ID.Trim().Length > 0)
            {
                return (PanElementInterface)PanRoleElements[ID];
            }
            return null;
        }

        public static void AddRoleElement(string ID, object obj, PanElementInterface Parent)
        {
            PanElementInterface element = (PanElementInterface)obj;
            element.ID = ID;
            element.BelongTo = BelongToType.Role;
            // An existing entry under the same ID is kept, yet the passed object still gets its
            // ID, owner and parent set.
            if (!PanRoleElements.ContainsKey(ID))
            {
                PanRoleElements.Add(ID, obj);
            }
            if (Parent != null)
            {
                element.Parent = Parent;
            }
        }

        /// <summary>
        /// 服务的数据库类型（取自当前数据库方言）
        /// </summary>
        public static PanDataBaseType GetDBType()
        {
            return ParamUtil.getDbDialect().ServiceDBType;
        }

        private static List<T> GetAll<T>()
        {
            List<T> result = new List<T>();
            foreach (object ele in PanRoleElements.Values)
            {
                if (ele is T)
                {
                    result.Add((T)ele);
                }
            }
            return result;
        }

        /// <summary>
        /// 按名称（忽略大小写、首尾空格）查找，没有时为 null
        /// </summary>
        private static T GetByName<T>(string name, Func<T, string> nameOf) where T : class
        {
            // Only the searched name is trimmed; matching ignores case, and with duplicate names
            // whichever the hashtable yields first wins.
            return GetAll<T>().Find(x => string.Equals(nameOf(x), name == null ? null : name.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static PanExecutive[] GetAllExecutives()
        {
            return GetAll<PanExecutive>().ToArray();
        }

        public static PanExecutive GetExecutive(string executiveName)
        {
            return GetByName<PanExecutive>(executiveName, e => e.Name);
        }

        public static List<PanReceiptType> GetAllDocTypes()
        {
            return GetAll<PanReceiptType>();
        }

        public static PanReceiptType GetDocType(string docTypeName)
        {
            return GetByName<PanReceiptType>(docTypeName, d => d.Name);
        }

        public static List<PanAppProcesses> GetAllAppProcesses()
        {
            return GetAll<PanAppProcesses>();
        }

        public static PanPurviewFactor[] GetAllPurviewFactors()
        {
            return GetAll<PanPurviewFactor>().ToArray();
        }

        /// <summary>
        /// 从文件加载全部角色结构元素
        /// </summary>
        public static bool LoadAllPanRoleFromFile(string FilePath)
        {
            try
            {
                // Clearing comes first, so a failed load leaves the table empty or only partly
                // filled.
                PanRoleElements.Clear();
                XmlDocument Doc = new XmlDocument();
                // With no resolver the document cannot fetch external DTDs or entities while
                // loading.
                Doc.XmlResolver = null;
                Doc.Load(FilePath);
                return LoadPanRole(Doc);
            }
            catch (Exception exp)
            {
                // Errors are reported only through this log text and the false result.
                PanBaseData.Log = exp.Message;
                return false;
            }
        }

        /// <summary>
        /// 加载XML文档（文件或数据库中的模型）中的角色结构元素，同ID的元素被替换
        /// </summary>
        public static bool LoadPanRole(XmlDocument Doc)
        {
            XmlNodeList ChildNodes = Doc.DocumentElement.ChildNodes;
            PanBaseData.GenerateSerializers(ChildNodes);
            foreach (XmlNode Child in ChildNodes)
            {
                XmlSerializer xmlSer = PanBaseData.GetSerializer("SelvaNo.Base." + Child.Name);
                object obj = xmlSer.Deserialize(new XmlTextReader(Child.OuterXml, XmlNodeType.Element, null));
                // The indexer replaces an element with the same ID; unlike AddRoleElement,
                // BelongTo and Parent are left as deserialized.
                PanRoleElements[((PanElementInterface)obj).ID] = obj;
            }
            return true;
        }
    }
}
