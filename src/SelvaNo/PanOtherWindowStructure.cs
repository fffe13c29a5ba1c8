/*
 * Holds PanSheetWindow, PanTreeWindow, PanPopWindows and other window elements in one static
 * Hashtable keyed by ID, with lookup, listing, sorting and XML save and load over it. Name lookups
 * use three lazily built, lock-guarded dictionaries keyed by lower-cased name, which
 * ClearElementDictionary resets after each load. Saving writes every element under a
 * PanOtherWindows root, named by runtime type, to the path PanBaseData gives for
 * PanOtherWindow.xml. Loading maps element names to SelvaNo.Base serializers and stores results by
 * ID, overwriting same-ID entries.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using SelvaNo.Base;

namespace SelvaNo
{
	/// <summary>
	/// PanOtherWindowData 起始檔
	/// </summary>
	public class PanOtherWindowStructure
	{
		/// <summary>
		/// PanOtherWindow 集合
		/// </summary>
		public static Hashtable PanOtherWindowElements = new Hashtable();

		#region 查資料集合
		/// <summary>
		/// Name caches are built from PanOtherWindowElements on first use and reset only by
		/// ClearElementDictionary; until that reset, elements added or removed later are not
		/// reflected in name lookups.
		/// </summary>
		private static Dictionary<string, PanSheetWindow> _AllSheetWindowDictionary = null;
		private static object SheetWindowDictionaryLock = new object();
		#region AllSheetPanel
		/// <summary>
		/// Built once under its lock, keyed by lower-cased Name; the is test also takes subclasses
		/// of PanSheetWindow. Two windows whose names match after ToLower make Add throw, as does a
		/// null Name.
		/// </summary>
		static Dictionary<string, PanSheetWindow> AllSheetWindowDictionary
		{
			get
			{
				lock (SheetWindowDictionaryLock)
				{
					if (_AllSheetWindowDictionary == null)
					{
						_AllSheetWindowDictionary = new Dictionary<string, PanSheetWindow>();
						foreach (PanElementBase element in PanOtherWindowElements.Values)
						{
							if (element is PanSheetWindow)
							{
								PanSheetWindow SheetWindow = (PanSheetWindow)element;
								_AllSheetWindowDictionary.Add(SheetWindow.Name.ToLower(), SheetWindow);
							}
						}
					}
				}
				return _AllSheetWindowDictionary;
			}
		}
		/// <summary>
		/// Trims and lower-cases the argument, so " Main " finds a window named "main" or "MAIN";
		/// null, empty or blank names return null without building the cache.
		/// </summary>
		public static PanSheetWindow GetSheetWindowByName(string sheetWindowName)
		{
			if (sheetWindowName != null && sheetWindowName.Trim().Length > 0)
			{
				if (AllSheetWindowDictionary.ContainsKey(sheetWindowName.Trim().ToLower()))
				{
					return AllSheetWindowDictionary[sheetWindowName.Trim().ToLower()];
				}
			}
			return null;
		}
		#endregion

		private static Dictionary<string, PanPopWindows> _AllPopWindowDictionary = null;
		private static object PopWindowDictionaryLock = new object();
		#region All PopPanel
		/// <summary>
		/// Same lazy build as the sheet cache, for PanPopWindows under its own lock.
		/// </summary>
		static Dictionary<string, PanPopWindows> AllPopWindowDictionary
		{
			get
			{
				lock (PopWindowDictionaryLock)
				{
					if (_AllPopWindowDictionary == null)
					{
						_AllPopWindowDictionary = new Dictionary<string, PanPopWindows>();
						foreach (PanElementBase element in PanOtherWindowElements.Values)
						{
							if (element is PanPopWindows)
							{
								PanPopWindows popWindow = (PanPopWindows)element;
								_AllPopWindowDictionary.Add(popWindow.Name.ToLower(), popWindow);
							}
						}
					}
				}
				return _AllPopWindowDictionary;
			}
		}

		public static PanPopWindows GetPopWindowByName(string popWindowName)
		{
			if (popWindowName != null && popWindowName.Trim().Length > 0)
			{
				if (AllPopWindowDictionary.ContainsKey(popWindowName.Trim().ToLower()))
				{
					return AllPopWindowDictionary[popWindowName.Trim().ToLower()];
				}
			}
			return null;
		}

		#endregion
		#endregion

		#region  省略

		/// <summary>
		/// 总数量
		/// </summary>
		public static int ElementCount
		{
			get { return PanOtherWindowElements.Count; }
		}

		/// <summary>
		/// 根据ID获取具体的实体
		/// </summary>
		/// <param name="ID">实体的ID</param>
		/// <returns>实体类</returns>
		public static PanElementInterface GetElement(string ID)
		{
			// A blank ID returns null; otherwise the untrimmed ID is the key, and the Hashtable
			// indexer gives null for a missing one.
			if (ID!=null && ID.Trim().Length > 0)
			{
				return (PanElementInterface)PanOtherWindowElements[ID];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// newly added method.
		/// </summary>
		/// <param name="ID"></param>
		/// <param name="obj"></param>
		public static void AddOtherWindowElement(string ID, object obj, PanElementInterface Parent)
		{
			// The object is marked as OtherWindow and stamped with the given ID before storing, so
			// its key always equals element.ID.
			PanElementInterface element = (PanElementInterface)obj;
			element.BelongTo = BelongToType.OtherWindow;
			element.ID = ID;
			if (element != null)
			{
				string key = element.ID;
				// An ID already present keeps its first object; the new object is still stamped
				// and given its parent, but not stored.
				if( !PanOtherWindowElements.ContainsKey(key ))
				{
					  PanOtherWindowElements.Add(key, obj);
				}
				if (Parent != null)
				{
					element.Parent = Parent;
				}
			}
		}

	
		#endregion

		#region 保存

		/// <summary>
		/// 保存 PanOtherWindow 数据
		/// </summary>
		public static void SaveAllPanOtherWindow()
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><PanOtherWindows></PanOtherWindows>");
			XmlNode nodeElements = xmlDoc.DocumentElement;
			// Written in Hashtable enumeration order, which need not match insertion order.
			foreach (PanElementBase element in PanOtherWindowElements.Values)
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
				// Same shape as the menu save: runtime type name as element name, colon-named
				// attributes dropped, child XML copied, so loading can map each name back to a
				// SelvaNo.Base type.
				XmlNode tempNode = xmlDoc.CreateNode(XmlNodeType.Element, element.GetType().Name, "");
				foreach (XmlAttribute attribute in root.Attributes)
				{
					if (!attribute.Name.Contains(":"))
					{
						XmlAttribute tempAttribute = xmlDoc.CreateAttribute(attribute.Name);
						tempAttribute.Value = attribute.Value;
						tempNode.Attributes.Append(tempAttribute);
					}
				}

				tempNode.InnerXml = root.InnerXml;
				nodeElements.AppendChild(tempNode);
			}
			xmlDoc.Save(PanBaseData.GetSaveXMLPath("PanOtherWindow.xml"));
		}
		#endregion

		#region 加载
		/// <summary>
		/// SheetWindow 或其他类型数据
		/// </summary>
		/// <param name="FilePath"></param>
		/// <returns></returns>
		public static bool LoadAllPanOtherWindowFromFile(string FilePath)
		{
			try
			{
                // Emptied before loading; on any exception the message goes to the console and
                // false comes back, possibly with only part of the file loaded.
                PanOtherWindowElements.Clear();
				return LoadAllPanOtherWindow(FilePath);

			}
			catch (Exception exception)
			{
				System.Console.WriteLine(exception.Message);
				return false;
			}
		}

		/// <summary>
		/// 加载 PanOtherWindow 节点
		/// </summary>
		/// <param name="FilePath"></param>
		/// <returns></returns>
		private static bool LoadAllPanOtherWindow(string FilePath)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, DTDs or external entities named in the file are not fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(FilePath);
			return LoadPanOtherWindow(xmlDoc);
		}

		/// <summary>
		/// 加载XML文档（文件或数据库中的模型）中的 PanOtherWindow 节点，同ID的元素被替换
		/// </summary>
		public static bool LoadPanOtherWindow(XmlDocument xmlDoc)
		{
			try
			{
				XmlNode nodeElements = xmlDoc.DocumentElement;
				XmlNodeList ChildNodeList = nodeElements.ChildNodes;
				PanBaseData.GenerateSerializers(ChildNodeList);

				foreach (XmlNode node in ChildNodeList)
				{
					string strSerializerKey = "SelvaNo.Base." + node.Name;
					XmlSerializer serializer = PanBaseData.GetSerializer( strSerializerKey );
					XmlTextReader reader = new XmlTextReader(node.OuterXml, XmlNodeType.Element, null); 
					object obj = serializer.Deserialize(reader);

					PanElementInterface elementObject = (PanElementInterface)obj;
					  // Keyed by the deserialized ID, so a later node with the same ID overwrites
					  // an earlier one.
					  PanOtherWindowElements[elementObject.ID] = obj;
				}
				// Drops the name caches so the next lookup rebuilds them from the loaded elements;
				// a failing node skips this, because the exception leaves first.
				ClearElementDictionary();
				return true;

			}
			catch (Exception ex)
			{
				// Exceptions reach the caller here; only LoadAllPanOtherWindowFromFile turns them
				// into false.
				throw ex;
			}
		}
		#endregion

		public static void ClearElementDictionary()
		{
			if (_AllPopWindowDictionary != null)
			{
				_AllPopWindowDictionary.Clear();
				_AllPopWindowDictionary = null;
			}

			if (_AllSheetWindowDictionary != null)
			{
				_AllSheetWindowDictionary.Clear();
				_AllSheetWindowDictionary = null;
			}

			if (_AllTreeWindowDictionary != null)
			{
				_AllTreeWindowDictionary.Clear();
				_AllTreeWindowDictionary = null;
			}
		}

		#region All TreePanel
		/// <summary>
		/// Matches the exact type only, unlike the name cache, so subclasses are left out; the
		/// Hashtable keyed by the window itself yields the array in its own order.
		/// </summary>
		public static PanSheetWindow[] GetAllSheetWindow()
		{
			Hashtable hashtable = new Hashtable();
			Type SheetWindowType = typeof(PanSheetWindow);
			foreach (PanElementBase element in PanOtherWindowElements.Values)
			{
				if (element.GetType() == SheetWindowType)
				{
					PanSheetWindow SheetWindow = (PanSheetWindow)element;
					hashtable.Add(SheetWindow, SheetWindow);
				}
			}
			PanSheetWindow[] array = new PanSheetWindow[hashtable.Count];
			int index = 0;
			foreach (PanSheetWindow SheetWindow in hashtable.Values)
			{
				array[index] = SheetWindow;
				index++;
			}
			return array;
		}		

		/// <summary>
		/// Exact-type match as well, keeping the element table's enumeration order.
		/// </summary>
		public static PanTreeWindow[] GetAllTreeWindow()
		{
			List<PanTreeWindow> list = new List<PanTreeWindow>();
			Type treeWindowType = typeof(PanTreeWindow);
			foreach (PanElementBase element in PanOtherWindowElements.Values)
			{
				if (element.GetType() == treeWindowType)
				{
					list.Add((PanTreeWindow)element);
				}
			}
			return list.ToArray();
		}

		private static Dictionary<string, PanTreeWindow> _AllTreeWindowDictionary = null;
		private static object TreeWindowDictionaryLock = new object();
		/// <summary>
		/// Tree cache with the same keying, locking and duplicate-name rules as the sheet cache.
		/// </summary>
		static Dictionary<string, PanTreeWindow> AllTreeWindowDictionary
		{
			get
			{
				lock (TreeWindowDictionaryLock)
				{
					if (_AllTreeWindowDictionary == null)
					{
						_AllTreeWindowDictionary = new Dictionary<string, PanTreeWindow>();
						foreach (PanElementBase element in PanOtherWindowElements.Values)
						{
							if (element is PanTreeWindow)
							{
								PanTreeWindow TreeWindow = (PanTreeWindow)element;
								_AllTreeWindowDictionary.Add(TreeWindow.Name.ToLower(), TreeWindow);
							}
						}
					}
				}
				return _AllTreeWindowDictionary;
			}
		}
		/// <summary>
		/// Same trimming, lower-casing and blank-name rules as GetSheetWindowByName.
		/// </summary>
		public static PanTreeWindow GetTreeWindowByName(string treeWindowName)
		{
			if (treeWindowName != null && treeWindowName.Trim().Length > 0)
			{
				if (AllTreeWindowDictionary.ContainsKey(treeWindowName.Trim().ToLower()))
				{
					return AllTreeWindowDictionary[treeWindowName.Trim().ToLower()];
				}
			}
			return null;
		}
		#endregion

		#region 查找	

		#region 根据名字获取 SheetWindow
		/// <summary>
		/// 根据名字获取 SheetWindow
		/// </summary>
		/// <param name="SheetWindowName"></param>
		/// <returns></returns>
		private static PanWindowInterface GetOhterWindowByName(string SheetWindowName, System.Type OtherWindowType)
		{
			// Linear scan without the caches: exact type match, case-insensitive name via ToLower,
			// and the first hit in table order wins.
			if (SheetWindowName != null && SheetWindowName.Trim().Length > 0)
			{
				SheetWindowName = SheetWindowName.Trim().ToLower();
				foreach (PanElementBase element in PanOtherWindowElements.Values)
				{
					if (element.GetType() == OtherWindowType)
					{
						PanWindowInterface win = (PanWindowInterface)element;
						if (win.Name.ToLower() == SheetWindowName)
						{
							return win;
						}
					}
				}
			}
			return null;
		}
		#endregion
	

		/// <summary>
		/// 根据顺序号对所有的 PartSheetWindow 进行排序
		/// </summary>
		/// <param name="OldPartWindows"></param>
		/// <returns></returns>
		public static PanPartSheetWindow[] SortPartSheetWindows(PanPartSheetWindow[] OldPartWindows)
		{ 
			// Stays null for a null or empty input array.
			PanPartSheetWindow[] NewPartWindows = null;
			if (OldPartWindows != null)
			{
				int DataCount = OldPartWindows.Length;
				if (DataCount > 0)
				{
					int j;
					NewPartWindows = new PanPartSheetWindow[DataCount];
					// Insertion sort by Sequence into a new array; the input array is only read.
					for (int i = 0; i < DataCount; i++)
					{
						// j becomes the first placed slot whose Sequence is at least the new one,
						// or i if none; with ties the later input goes first.
						for (j = 0; j < i; j++)
						{
							if (OldPartWindows[i].Sequence <= NewPartWindows[j].Sequence)
							{
								break;
							}
						}
						// Shifts slots from j one place right; the last slot is still empty here,
						// so nothing is lost. Example: sequences 3,1,2 give [3], then [1,3], then
						// 2 stops at j=1 and yields [1,2,3].
						for (int k = DataCount - 2; k >= j; k--)
						{
							NewPartWindows[k + 1] = NewPartWindows[k];
						}
						NewPartWindows[j] = OldPartWindows[i];
					}
				}
			}
			return NewPartWindows;
		}

		#endregion
	}
}
