/*
 * Keeps a process-wide registry of card definition elements keyed by ID, and answers lookups over
 * it. LoadAllPanCardFromFile fills PanCardElements from an XML file, and SaveAllPanCard writes
 * every element back to one file. Name-keyed lookups for cards, sheets and trees, the list of
 * cards, and the per-field data-purview flags are all built lazily from the registry on first use.
 * ClearElementDictionary discards them so they rebuild after a reload. Other helpers resolve
 * "card.field" names, follow DependentField chains, order a card's fields for expression
 * evaluation, and join SQL where and from fragments.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Text;
using System.Collections.Generic;
using SelvaNo.Base;

namespace SelvaNo
{
    /// <summary>
    /// this class deal with static variable of panCardStructure
    /// </summary>
    public static class PanCardStructure
    {
        /// <summary>
        /// Registry of every loaded element, keyed by element ID and holding cards, card fields,
        /// sheets, trees and part sheets alike, so each lookup below filters it by runtime type.
        /// </summary>
        public static Hashtable PanCardElements = new Hashtable();

        #region CardField UseDataPurview
        /// <summary>
        /// Lazily built map from "card.field" (both lower-cased) to the field's UseDataPurview
        /// flag; null means not yet built or discarded by ClearElementDictionary.
        /// </summary>
        private static Hashtable _AllCardFieldDataPurviewFactors = null;
        //get the cardField UseDataPurview factor
        private static Hashtable AllCardFieldDataPurviewFactors
        {
            get
            {
                // Built once from whatever PanCardElements holds at first access; elements added
                // afterwards are not seen until ClearElementDictionary resets this to null.
                if (_AllCardFieldDataPurviewFactors==null)
                {
                    Type CardFieldType = typeof(PanCardField);
                    _AllCardFieldDataPurviewFactors = new Hashtable();
                    foreach (PanElementInterface panEle in PanCardElements.Values)
                    {
                        // Exact type comparison, so only PanCardField itself is collected and
                        // subclasses of it are not.
                        if (panEle.GetType() == CardFieldType)
                        {
                            PanCardField field=(PanCardField)panEle;
                            PanCard parentCard=(PanCard)field.Parent;
                            // Key example: card "Order" with field "Amount" gives "order.amount".
                            // Hashtable.Add throws if two fields produce the same lower-cased key,
                            // so the first access fails on duplicates.
                            _AllCardFieldDataPurviewFactors.Add(parentCard.Name.ToLower()+"."+field.Name.ToLower(), field.UseDataPurview);
                        }
                    }
                }
                return _AllCardFieldDataPurviewFactors;
            }
        }
        /// <summary>
        /// Get the UseDataPurview value according to the CardFieldName
        /// </summary>
        /// <param name="FieldFullName"></param>
        /// <returns></returns>
        public static Boolean GetDoesUsePurview(string FieldFullName)
        {
            try
            {
                // Lookup is case-insensitive because both the keys and the argument are
                // lower-cased, and a null name becomes "". A missing key yields null from the
                // Hashtable, and unboxing null to Boolean throws.
                return (Boolean)AllCardFieldDataPurviewFactors[FieldFullName == null ? "" : FieldFullName.ToLower()];
            }
            catch (Exception ex)
            {
                // Any failure, including an unknown field name, is rethrown as one exception whose
                // message carries the requested name, with the original as inner exception.
                throw new Exception("没有找到字段 " + FieldFullName + " 对应的数据权限设置", ex);
            }
        }
        #endregion
        /// <summary>
        /// number of elements
        /// </summary>
        public static int ElementCount
        {
            get
            {
                // Counts elements of every kind in the registry, not just cards.
                return PanCardElements.Count;
            }
        }
        /// <summary>
        /// according the ID to get the Child Element
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static PanElementInterface GetElement(string ID)
        {
            // Null, empty or whitespace-only IDs return null without touching the table; other IDs
            // are used untrimmed and compared case-sensitively.
            if (ID != null && ID.Trim().Length > 0)
            {
                // Hashtable returns null for an unknown key, so a missing ID also yields null
                // rather than throwing.
                return (PanElementInterface)(PanCardElements[ID]);
            }
            return null;
        }
        /// <summary>
        /// get the card name
        /// </summary>
        /// <param name="Card"></param>
        /// <returns></returns>
        public static string GetCardName(PanCard Card)
        {
            if (Card != null)
            {
                return Card.Name;
            }
            return "";
        }
        /// <summary>
        /// add element
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="obj"></param>
        /// <param name="Parent"></param>
        public static void AddCardElement(string ID, object obj, PanElementInterface Parent)
        {
            // obj must implement PanElementInterface or this cast throws; the ID and BelongTo are
            // stamped on the element before it is registered.
            PanElementInterface element = (PanElementInterface)obj;
            element.ID = ID;
            element.BelongTo = BelongToType.Card;
            if (element != null)
            {
                string elementID = element.ID;
                // If the ID is already registered, the existing entry is kept and obj is not
                // stored, although obj itself still gets its ID, BelongTo and Parent set.
                if (!PanCardElements.ContainsKey(elementID))
                {
                    PanCardElements.Add(elementID, obj);
                }
                // A null Parent leaves the element's current parent ID unchanged rather than
                // clearing it.
                if (Parent != null)
                {
                    element.Parent=Parent;
                }
            }
        }
        
        /// <summary>
        /// get the collection of fields whith the expression sequence
        /// </summary>
        /// <param name="Card"></param>
        /// <returns></returns>
        public static StringCollection GetExpressionRunSequence(PanCard Card, Type CheckType)
        {
            // Without a card window, PanDefault ordering always uses each field's own Default.
            return GetExpressionRunSequence(Card, CheckType, null);
        }

        /// <summary>
        /// get the collection of fields whith the expression sequence
        /// </summary>
        /// <param name="Card"></param>
        /// <returns></returns>
        public static StringCollection GetExpressionRunSequence(PanCard Card, Type CheckType,PanCardWindow cardWindow)
        {
            // Maps each field to the full names it reads through "WINVALUE" expression parameters
            // (Param3); the loop below then emits fields whose dependency list has become empty.
            Hashtable DependentStructure = new Hashtable();
            PanCardField[] Fields = Card.CardFields;
            int FieldCount = Fields.Length;
            StringCollection FieldSequence = new StringCollection();
            foreach (PanCardField Field in Fields)
            {
                StringCollection DependentCollection = new StringCollection();
                DependentStructure.Add(Field, DependentCollection);
                PanReturnValue retValue=null;
                // Only PanDefault and PanValueExpression are recognised; for any other CheckType
                // no field gets dependencies and the result is just the fields in table order.
                if (CheckType == typeof(PanDefault))
                {
                    // A display unit from the card window, when found for the field, supplies the
                    // default in place of the field's own Default.
                    PanDispUnit dispUnit = cardWindow == null ? null : cardWindow.GetDispUnit(Field);
                    retValue = dispUnit == null ? Field.Default : dispUnit.Default;
                }
                else if (CheckType == typeof(PanValueExpression))
                {
                    retValue = Field.ValueExpression;
                }
                if (retValue != null)
                {
                    // Parameter types are compared upper-cased, so "WinValue" and "WINVALUE" both
                    // count; each referenced name is recorded once per field.
                    PanExpressionParam[] Params = retValue.Params;
                    foreach (PanExpressionParam expPa in Params)
                    {
                        if (expPa.ParamType.ToUpper() == "WINVALUE")
                        {
                            if (!DependentCollection.Contains(expPa.Param3))
                            {
                                DependentCollection.Add(expPa.Param3);
                            }
                        }
                    }

                    PanExpressionParam[] ValueFilterParams = retValue.Params;
                    foreach (PanExpressionParam expPa in ValueFilterParams)
                    {
                        if (expPa.ParamType.ToUpper() == "WINVALUE")
                        {
                            if (!DependentCollection.Contains(expPa.Param3))
                            {
                                DependentCollection.Add(expPa.Param3);
                            }
                        }
                    }
                }
            }

            // One field is emitted per pass, so after FieldCount passes every field of the card
            // appears exactly once.
            for (int i = 0; i < FieldCount; i++)
            {
                string FullName = "";
                PanCardField Field = null;
                ICollection tmpCName = DependentStructure.Keys;
                // Picks the first field, in Hashtable enumeration order, whose dependencies are
                // all emitted already; among several ready fields the order is therefore not
                // fixed.
                foreach (PanCardField tmp in tmpCName)
                {
                    if (((StringCollection)DependentStructure[tmp]).Count == 0)
                    {
                        FieldSequence.Add(tmp.ID);//when load the data of a card,just need the field's ID. for performance
                        Field = tmp;
                        FullName = Card.Name + "." + tmp.Name;
                        break;
                    }
                }
                // When no field is free, as with a dependency cycle or a reference to a name never
                // emitted from this card, the first remaining field is emitted anyway so the loop
                // still ends.
                if (Field == null)
                {
                    foreach (PanCardField tmp in tmpCName)
                    {
                        FieldSequence.Add(tmp.ID);
                        Field = tmp;
                        FullName = Card.Name + "." + tmp.Name;
                        break;
                    }
                }
                // Example: B reads "Order.A" and C reads "Order.B". Pass 1 emits A and removes
                // "Order.A" from B's list, pass 2 emits B, pass 3 emits C, giving the IDs A, B, C.
                DependentStructure.Remove(Field);
                ICollection tmpCollection = DependentStructure.Values;
                foreach (StringCollection tmp in tmpCollection)
                {
                    // StringCollection.Remove compares case-sensitively, so Param3 must spell
                    // "Card.Field" exactly as the card and field names do for the dependency to
                    // clear.
                    tmp.Remove(FullName);
                }
            }
            return FieldSequence;
        }

        /// <summary>
        /// Combine 2 StringCollection if not exist
        /// </summary>
        /// <param name="FirstCollection"></param>
        /// <param name="SecondCollection"></param>
        /// <returns></returns>
        public static StringCollection CombineCollection(StringCollection FirstCollection, StringCollection SecondCollection)
        {
            // Union in first-seen order that also drops duplicates inside each input; a null input
            // counts as empty. Example: {a, b, a} and {b, c} give {a, b, c}.
            StringCollection Results = new StringCollection();
            if (FirstCollection != null)
            {
                foreach (string str in FirstCollection)
                {
                    if (!Results.Contains(str))
                    {
                        Results.Add(str);
                    }
                }
            }

            if (SecondCollection != null)
            {
                foreach (string str in SecondCollection)
                {
                    if (!Results.Contains(str))
                    {
                        Results.Add(str);
                    }
                }
            }
            return Results;
        }
        /// <summary>
        /// Combine the StringCollection of a complete part of a Sql InWhereClause
        /// </summary>
        /// <param name="WhereClause">StringCollection type, the collection of conditions of a complete part of a Sql InWhereClause(without keyword "where" and logical operator "and", such as IntCommandType.InDataPurview) </param>
        /// <returns></returns>
        public static string GenerateWhereClauseFromWhereCaluseCollection(StringCollection WhereClause)
        {
            // WhereClause must not be null; an empty collection yields "".
            if (WhereClause.Count > 0)
            {
                StringBuilder result = new StringBuilder();
                foreach (string str in WhereClause)
                {

                    // Example: {"x=1", "y=2"} gives "x=1 And y=2". An empty first entry leaves the
                    // builder empty, so the next entry is appended without a leading " And ".
                    result.Append(result.Length == 0 ? str : " And " + str);
                }
                return result.ToString();
            }
            return "";
        }
        /// <summary>
        /// add before the from
        /// </summary>
        /// <param name="FromClause"></param>
        /// <returns></returns>
        public static string GenerateFromClauseFromFromCaluseCollection(StringCollection FromClause)
        {
            // FromClause must not be null; an empty collection yields "".
            if (FromClause.Count > 0)
            {
                StringBuilder result = new StringBuilder();
                foreach (string str in FromClause)
                {

                    // Example: {"Order", "Customer"} gives "Order, Customer".
                    result.Append(result.Length == 0 ? str : ", " + str);
                }
                return result.ToString();
            }
            return "";
        }

        /// <summary>
        /// Combine 2 SQL Where Clause to one where clause
        /// </summary>
        /// <param name="FirstWhereClause"></param>
        /// <param name="SecondWhereClause"></param>
        /// <returns></returns>
        public static string CombineSQLWhereClauseWithoutWhere(string FirstWhereClause, string SecondWhereClause)
        {
            // Both arguments must be non-null, since Trim is called on each.
            FirstWhereClause = FirstWhereClause.Trim();
            SecondWhereClause = SecondWhereClause.Trim();

            // Example: "a=1" and "b=2" give " (a=1) and (b=2)"; the parentheses keep an "or"
            // inside either part from binding across the "and".
            if (FirstWhereClause.Length > 0 && SecondWhereClause.Length > 0)
            {
                return " (" + FirstWhereClause + ") and (" +  SecondWhereClause+")";
            }
            else
            {
                if (FirstWhereClause.Length == 0 && SecondWhereClause.Length == 0)
                {
                    return "";
                }
                // With one side empty the other is returned alone, e.g. "" and "b=2" give " b=2";
                // the leading space lets the result follow a keyword directly.
                return " " + (FirstWhereClause.Length == 0 ? SecondWhereClause : FirstWhereClause);
            }
        }


        /// <summary>
        /// save all panCard definition to file
        /// </summary>
        public static void SaveAllPanCard()
        {
            // Every registered element becomes one child of a PanCards root, in registry
            // enumeration order.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><PanCards></PanCards>");
            XmlNode Root = doc.DocumentElement;

            foreach (PanElementBase ele in PanCardElements.Values)
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(sb))
                {
                    // Each element is serialized by its own runtime type, so the per-type fields
                    // of cards, fields, sheets and trees are all written.
                    XmlSerializer ser = new XmlSerializer(ele.GetType());
                    ser.Serialize(writer, ele, null);

                    writer.Flush();
                    writer.Close();
                }
                XmlDocument subDoc = new XmlDocument();
                subDoc.LoadXml(sb.ToString());
                XmlNode subNode = subDoc.DocumentElement;
                // The child element is named after the runtime type name, which LoadAllPanCard
                // later reads back to choose a serializer.
                XmlNode newNode = doc.CreateNode(XmlNodeType.Element, ele.GetType().Name, "");

                // Attributes whose names contain a colon, such as the namespace declarations
                // XmlSerializer adds, are skipped; only the element's own attributes are copied.
                foreach (XmlAttribute attrib in subNode.Attributes)
                {
                    if (!attrib.Name.Contains(":"))
                    {
                        XmlAttribute newAttrib = doc.CreateAttribute(attrib.Name);
                        newAttrib.Value = attrib.Value;
                        newNode.Attributes.Append(newAttrib);
                    }
                }
                // The serialized child markup is copied verbatim under the renamed element.
                newNode.InnerXml = subNode.InnerXml;
                Root.AppendChild(newNode);
            }
            // Overwrites the file at the path PanBaseData resolves for "PanCard.xml".
            doc.Save(PanBaseData.GetSaveXMLPath("PanCard.xml"));
        }

        /// <summary>
        /// load all panCard definition from file
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static bool LoadAllPanCardFromFile(string FilePath)
        {
            try
            {
                // The registry is emptied first, so a failed load leaves it partly filled or empty
                // rather than holding the previous definitions.
                PanCardElements.Clear();
                return LoadAllPanCard(FilePath);
            }
            catch (Exception exp)
            {
                // On failure the exception message goes to PanBaseData.Log and the caller only
                // sees false; ClearElementDictionary has not run in that case, so the lazily built
                // lookups keep what they held before.
                PanBaseData.Log = exp.Message;
                return false;
            }
        }

        private static bool LoadAllPanCard(string FilePath)
        {
            try
            {
                XmlDocument Doc = new XmlDocument();
                // A null resolver stops the document from fetching external resources such as DTDs
                // or entities while loading.
                Doc.XmlResolver = null;
                Doc.Load(FilePath);
                XmlNode Root = Doc.DocumentElement;
                XmlNodeList ChildNodes = Root.ChildNodes;
                // Serializers are prepared from the full child list before GetSerializer is asked
                // for any single type below.
                PanBaseData.GenerateSerializers(ChildNodes);
                foreach (XmlNode Child in ChildNodes)
                {
                    // Each child's element name is taken as a type name in the SelvaNo.Base
                    // namespace, matching the type-name elements SaveAllPanCard writes.
                    string tmpType = "SelvaNo.Base." + Child.Name;
                    XmlSerializer xmlSer = PanBaseData.GetSerializer(tmpType);
                    // Parses the child's markup as a standalone element fragment so the serializer
                    // sees it as a document root.
                    XmlTextReader reader = new XmlTextReader(Child.OuterXml, XmlNodeType.Element, null);
                    object obj = xmlSer.Deserialize(reader);
                    PanElementInterface ele = (PanElementInterface)obj;
                    // Hashtable.Add throws on a repeated ID, which aborts the whole load.
                    PanCardElements.Add(ele.ID,obj);
                }
                // Drops all derived lookups so they rebuild from the newly loaded elements on next
                // use.
                ClearElementDictionary();
                return true;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        //clear the all element dictionary
        public static void ClearElementDictionary()
        {
            // Resets all five lazily built caches to null so each rebuilds from PanCardElements on
            // next access. Lookups built before a change to PanCardElements keep their old
            // contents until this runs, and AddCardElement does not call it.
            if (_AllCardDictionary != null)
            {
                _AllCardDictionary.Clear();
                _AllCardDictionary = null;
            }

            if (_AllCardFieldDataPurviewFactors != null)
            {
                _AllCardFieldDataPurviewFactors.Clear();
                _AllCardFieldDataPurviewFactors = null;
            }

            if (_AllCards != null)
            {
                _AllCards.Clear();
                _AllCards = null;
            }

            if (_AllSheetDictionary != null)
            {
                _AllSheetDictionary.Clear();
                _AllSheetDictionary = null;
            }

            if (_AllTreeDictionary != null)
            {
                _AllTreeDictionary.Clear();
                _AllTreeDictionary = null;
            }
        }

        /// <summary>
        /// Lazily built list of every PanCard in the registry, including subclasses since it uses
        /// "is"; the cached list itself is returned, so changes a caller makes to it persist until
        /// the cache is cleared.
        /// </summary>
        public static List<PanCard> AllCards
        {
            get
            {
                if (_AllCards == null)
                {
                    _AllCards = new List<PanCard>();
                    foreach (PanElementBase ele in PanCardElements.Values)
                    {
                        if (ele is PanCard)
                        {
                            _AllCards.Add((PanCard)ele);
                        }
                    }
                }
                return _AllCards;
            }
        }

        private static List<PanCard> _AllCards = null;

        private static object CardDictionaryLock = new object();
        private static Dictionary<string, PanCard> _AllCardDictionary = null;

        /// <summary>
        /// The lock covers only the build step, so two threads reaching a null cache at once still
        /// build it a single time.
        /// </summary>
        private static Dictionary<string, PanCard> AllCardDictionary
        {
            get
            {
                lock (CardDictionaryLock)
                {
                    if (_AllCardDictionary == null)
                    {
                        _AllCardDictionary = new Dictionary<string, PanCard>();
                        foreach (PanElementBase ele in PanCardElements.Values)
                        {
                            if (ele is PanCard)
                            {
                                PanCard card = (PanCard)ele;
                                // Keys are lower-cased card names; two cards whose names differ
                                // only by case make Add throw during the build.
                                _AllCardDictionary.Add(card.Name.ToLower(), card);
                            }
                        }
                    }
                }
                return _AllCardDictionary;
            }
        }

        public static PanCard GetCardByName(string cardName)
        {
            if (cardName != null && cardName.Trim().Length > 0)
            {
                // Names are trimmed and lower-cased before lookup, so "  Order " finds the card
                // named "order" or "ORDER".
                if (AllCardDictionary.ContainsKey(cardName.Trim().ToLower()))
                {
                    return AllCardDictionary[cardName.Trim().ToLower()];
                }
            }
            return null;
        }

        public static List<PanCard> GetAllCards()
        {
            // Returns a fresh list, so callers can change it without touching the cached
            // dictionary; the order follows dictionary enumeration.
            List<PanCard> _cards = new List<PanCard>();
            foreach (PanCard card in AllCardDictionary.Values)
            {
                _cards.Add(card);
            }
            return _cards;
        }

        public static List<PanSheets> GetAllSheets()
        {
            List<PanSheets> _sheets = new List<PanSheets>();
            foreach (PanSheets s in AllSheetDictionary.Values)
            {
                _sheets.Add(s);
            }
            return _sheets;
        }

        public static List<PanTrees> GetAllTrees()
        {
            List<PanTrees> _trees = new List<PanTrees>();
            foreach (PanTrees t in AllTreeDictionary.Values)
            {
                _trees.Add(t);
            }
            return _trees;
        }

        public static PanCardField GetCardFieldByName(string cardFieldFullName)
        {
            if (cardFieldFullName != null && cardFieldFullName.Trim().Length > 0)
            {
                Type CardFieldType = typeof(PanCard);
                cardFieldFullName = cardFieldFullName.Trim().ToLower();
                // Splits at the first dot only, so "order.customer.name" looks for field
                // "customer.name" on card "order". A missing dot or a leading dot (index 0)
                // returns null.
                int index = cardFieldFullName.IndexOf(".");
                if (index > 0)
                {
                    string cardName = cardFieldFullName.Substring(0, index);
                    string fieldName = cardFieldFullName.Substring(index + 1, cardFieldFullName.Length - index - 1);
                    PanCard card = GetCardByName(cardName);
                    // The field name is passed to GetFieldByName already trimmed and lower-cased.
                    return card == null ? null : card.GetFieldByName(fieldName);
                }
            }
            return null;
        }

        public static PanCardField GetLowestDependentCardField(PanCardField cardField)
        {
            // Returns null when the field has no DependentField at all, not the field itself;
            // cardField must not be null.
            PanCardField tempCardField = cardField.DependentField;
            // Walks to the end of the chain, e.g. A→B→C returns C, and relies on the chain ending
            // rather than looping back.
            while (tempCardField != null && tempCardField.DependentField != null)
            {
                tempCardField = tempCardField.DependentField;
            }
            return tempCardField;
        }

        public static PanCardField GetLowestDependentCardField(string cardFieldFullName)
        {
            // An unknown or malformed name yields null here, and the overload above then throws
            // when it reads DependentField.
            PanCardField cardField = GetCardFieldByName(cardFieldFullName);
            return GetLowestDependentCardField(cardField);
        }

        public static string GetLowestDependentCardFieldFullName(string cardFieldFullName)
        {
            PanCardField cardField = GetCardFieldByName(cardFieldFullName);
            PanCardField targetCardField = GetLowestDependentCardField(cardField);
            // Builds "Card.Field" with the names' original case, or "" when the field has no
            // dependent.
            return targetCardField == null ? "":((PanCard)targetCardField.Parent).Name + "." + targetCardField.Name;
        }

        private static Dictionary<string, PanTrees> AllTreeDictionary
        {
            get
            {
                // Same lazy, locked build as the card dictionary, restricted to PanTrees elements.
                lock (TreeDictionaryLock)
                {
                    if (_AllTreeDictionary == null)
                    {
                        _AllTreeDictionary = new Dictionary<string, PanTrees>();
                        foreach (PanElementBase ele in PanCardElements.Values)
                        {
                            if (ele is PanTrees)
                            {
                                PanTrees tree = (PanTrees)ele;
                                // Tree names are keyed lower-cased; a case-only duplicate makes
                                // Add throw during the build.
                                _AllTreeDictionary.Add(tree.Name.ToLower(), tree);
                            }
                        }
                    }
                }
                return _AllTreeDictionary;
            }
        }


        private static object TreeDictionaryLock = new object();
        private static Dictionary<string, PanTrees> _AllTreeDictionary = null;

        public static PanTrees GetTreeByName(string treeName)
        {
            if (treeName != null && treeName.Trim().Length > 0)
            {
                if (AllTreeDictionary.ContainsKey(treeName.Trim().ToLower()))
                {
                    return AllTreeDictionary[treeName.Trim().ToLower()];
                }
            }
            return null;
        }

        private static Dictionary<string, PanSheets> AllSheetDictionary
        {
            get
            {
                // Same lazy, locked build as the card dictionary, restricted to PanSheets
                // elements.
                lock (SheetDictionaryLock)
                {
                    if (_AllSheetDictionary == null)
                    {
                        _AllSheetDictionary = new Dictionary<string, PanSheets>();
                        foreach (PanElementBase ele in PanCardElements.Values)
                        {
                            if (ele is PanSheets)
                            {
                                PanSheets sheet = (PanSheets)ele;
                                _AllSheetDictionary.Add(sheet.Name.ToLower(), sheet);
                            }
                        }
                    }
                }
                return _AllSheetDictionary;
            }
        }

        #region SheetPart

        private static object SheetDictionaryLock = new object();
        private static Dictionary<string, PanSheets> _AllSheetDictionary = null;
        public static PanSheets GetSheetByName(string sheetName)
        {
            // Trimmed, case-insensitive lookup, as with cards and trees.
            if (sheetName != null && sheetName.Trim().Length > 0)
            {
                if (AllSheetDictionary.ContainsKey(sheetName.Trim().ToLower()))
                {
                    return AllSheetDictionary[sheetName.Trim().ToLower()];
                }
            }
            return null;
        }

        public static PanSheets GetSheetByCardName(string cardName)
        {
            if (cardName != null && cardName.Trim().Length > 0)
            {
                Type PanSheetsType = typeof(PanSheets);
                cardName = cardName.Trim().ToLower();
                foreach(PanSheets sheet in AllSheetDictionary.Values)
                {
                    // Linear scan comparing each sheet's main part card name case-insensitively;
                    // the first match in dictionary order is returned.
                    if(sheet.GetMainPartSheet().Card.Name.ToLower() == cardName)
                    {
                        return sheet;
                    }
                }
            }
            return null;
        }

        public static PanPartSheets GetPartSheetByCardName(string cardName)
        {
            if (cardName != null && cardName.Trim().Length > 0)
            {
                Type PanPartSheetsType = typeof(PanPartSheets);
                cardName = cardName.Trim().ToLower();
                foreach (PanElementInterface ele in PanCardElements.Values)
                {
                    // Scans the whole registry and matches the exact PanPartSheets type, so
                    // subclasses are skipped; the first part sheet whose card name matches
                    // case-insensitively is returned.
                    if (ele.GetType() == PanPartSheetsType)
                    {
                        PanPartSheets partSheets = (PanPartSheets)ele;
                        if (partSheets.Card.Name.ToLower() == cardName)
                        {
                            return partSheets;
                        }
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
