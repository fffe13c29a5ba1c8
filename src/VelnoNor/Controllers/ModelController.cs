/*
 * Exposes HTTP POST endpoints that read the in-memory model of cards, card windows, sheet windows,
 * tree windows, document types and executives, and return the parts a client needs as
 * dictionaries, lists or R results. Most endpoints carry DecryptoParam and read one named key from
 * the JObject body. They then look the element up through the static structure classes
 * (PanCardWindowStructure, PanOtherWindowStructure, PanRoleStructure, PanCardStructure) and copy
 * selected properties into string-keyed maps. The two executive endpoints share GetExecutiveXml,
 * which dispatches on the event type through GetExecutiveValue and, for external-function
 * processes, through GetExternalFunctionModel and its parameter helpers. A few endpoints query
 * database tables directly, two hand a window name to a ModelService, and the IsInCard overloads
 * resolve a qualified field name outward from the current card to its parent cards and then to all
 * other cards.
 */
using SelvaNo;
using SelvaNo.Base;
using SelvaNoReportDescription;
using Newtonsoft.Json.Linq;
using VelnoNor.Framework;
using VelnoNor.Server;
using VelnoNor.Utils;
using AlveLix;
using PanSchemaSimpleExpression;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// Declares no instance fields, so each endpoint builds a fresh result from the shared model
    /// structures on every request.
    /// </summary>
    public class ModelController : BaseApiController
    {
        [DecryptoParam]
        [HttpPost]
        public HybridDictionary GetCardWindowLayout(JObject param)
        {
            // The body must contain cardWindowName in this exact lower-camel spelling; a missing
            // key makes the ToString call fail before any lookup happens.
            string name = param["cardWindowName"].ToString();
            PanCardWindow cardWindow = PanCardWindowStructure.GetCardWindowByName(name);
            Dictionary<string, object> layout = ModelUtil.GetCardWindowLayout(cardWindow);
            StringBuilder externalFuncStr = ModelUtil.GetCardWindowModel(cardWindow);
            Dictionary<string,string> vueFunc = ModelUtil.GetVueCardWindowModel(cardWindow);
            // The capacity of 2 is only a starting size for the HybridDictionary, which grows as
            // needed; three entries are added below.
            HybridDictionary result = new HybridDictionary(2);
            result.Add("layout", layout);
            // The external function model is built as a StringBuilder and stored as plain text,
            // while layout and vueFunc stay dictionaries and serialize as nested objects.
            result.Add("externalFunc", externalFuncStr.ToString());
            result.Add("vueFunc", vueFunc);

            return result;
        }

        [DecryptoParam]
        [HttpPost]
        public SheetWindowLayout GetSheetWindowLayout(JObject param)
        {
            string sheetWindowName = param["sheetWindowName"].ToString();
            PanSheetWindow sheetWindow = PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);

            // Id, Name and Divide are copied from the sheet window before the part-window walk,
            // because the walk fills PartWindow and IsAllInnerChildWindow on the same object
            // through the ref parameter.
            SheetWindowLayout result = new SheetWindowLayout();
            result.Id = sheetWindow.ID;
            result.Name = sheetWindow.Name;
            result.Divide = sheetWindow.Divide;
            ModelUtil.GetPartSheetWindowLayout(sheetWindow.MainPartWindow,true,ref result);
            // Divide survives only when the walk yields exactly two part windows and they are not
            // all inner child windows. For example, three part windows turn Divide off, and so do
            // two part windows that are both inner children, even if the sheet window had Divide
            // set.
            if (result.PartWindow.Count != 2)
            {
                result.Divide = false;
            }
            else if (result.IsAllInnerChildWindow)
            {
                result.Divide = false;
            }

            return result;
        }

        [DecryptoParam]
        [HttpPost]
        public Dictionary<string,object> GetTreeWindowLayout(JObject param)
        {
            string treeWindowName = param["treeWindowName"].ToString();
            PanTreeWindow treeWindow = PanOtherWindowStructure.GetTreeWindowByName(treeWindowName);
            // All shaping of the tree window is done in ModelUtil; the dictionary is returned
            // unchanged.
            Dictionary<string, object>  layout = ModelUtil.GetTreeWindowLayout(treeWindow);
            return layout;
        }

        [DecryptoParam]
        [HttpPost]
        public List<HybridDictionary> GetGridWindowLayout(JObject param)
        {
            // This endpoint reads CardWindowName with a capital C, unlike GetCardWindowLayout,
            // which reads cardWindowName.
            string cardWindowName = param["CardWindowName"].ToString();
            List<HybridDictionary> gridWindowLayout = new List<HybridDictionary>();
            PanCardWindow cardWindow = PanCardWindowStructure.GetCardWindowByName(cardWindowName);
            // Produces one entry per display unit, in the card window's DispUnits order. Hidden
            // units are kept and reported through HideInGrid instead of being dropped, so the
            // grid's column count matches the unit count.
            foreach (PanDispUnit item in cardWindow.DispUnits)
            {
                HybridDictionary gridInfo = new HybridDictionary();
                gridInfo.Add("ID", item.ID);
                gridInfo.Add("Name", item.Name);
                gridInfo.Add("ColumnWidth", item.WidthOfColumn);
                // HideInGrid combines both flags, so a unit marked AlwaysHidden is reported hidden
                // even when its own HideInGrid is false.
                gridInfo.Add("HideInGrid", item.HideInGrid || item.AlwaysHidden);
                gridInfo.Add("IsAddUp", item.DoesAddUp);

                // Units without a bound card field get only the first five keys. A consumer
                // therefore cannot assume that DoesEncrypt, Field, FieldFraction, IsQueryField and
                // ValueType are present in every entry.
                if (item.CardField != null)
                {
                    gridInfo.Add("DoesEncrypt", item.CardField.DoesEncrypt);
                    gridInfo.Add("Field", item.CardField.Name);
                    gridInfo.Add("FieldFraction", item.CardField.Decimal);
                    gridInfo.Add("IsQueryField", item.CardField.IsQueryWord);
                    gridInfo.Add("ValueType", item.CardField.Type.MainName());
                }
                gridWindowLayout.Add(gridInfo);
            }

            return gridWindowLayout;
        }

        [DecryptoParam]
        [HttpPost]
        public Dictionary<string, object> GetExecutiveById(JObject param)
        {
            string executiveId = param["executiveId"].ToString();
            // GetElement returns a general element that is cast to PanExecutive. An element of
            // another type would make the cast throw InvalidCastException before the null check
            // runs, while a missing id reaches the null check.
            PanExecutive executive = (PanExecutive)PanRoleStructure.GetElement(executiveId);
            if (executive == null)
            {
                // The message carries the requested id, so the failing lookup can be identified
                // from the error alone.
                throw new Exception("None executive id is " + executiveId);
            }
            Dictionary<string, object> result = GetExecutiveXml(executive);
            return result;
        }

        [DecryptoParam]
        [HttpPost]
        public Dictionary<string, object> GetExecutiveByName(JObject param)
        {
            string executiveName = param["executiveName"].ToString();
            // Resolves the executive by name rather than by id; the result is then shaped exactly
            // as in GetExecutiveById.
            PanExecutive executive = PanRoleStructure.GetExecutive(executiveName);
            if (executive == null)
            {
                throw new Exception("None executive named " + executiveName);
            }
            Dictionary<string, object> result = GetExecutiveXml(executive);
            return result;
        }

        /// <summary>
        /// 获取规格对象信息
        /// </summary>
        /// <param name="executive"></param>
        /// <returns></returns>
        private Dictionary<string,object> GetExecutiveXml(PanExecutive executive)
        {
            // The result always holds the four keys executiveId, executiveType, executiveValue and
            // executiveName. For a null executive each stays an empty string, although both public
            // callers throw before they would pass null.
            var result = new Dictionary<string, object>();
            string executiveId ="";
            string executiveType = "";
            object executiveValue = "";
            string executiveName = "";

            if (executive != null)
            {
                executiveId = executive.ID;
                // executiveType is the PanExecutiveEventType member name as text, the same value
                // that GetExecutiveValue switches on.
                executiveType = executive.ExecutiveEvent.ToString();
                executiveValue = GetExecutiveValue(executive);
                executiveName = executive.Name;
            }

            result.Add("executiveId", executiveId);
            result.Add("executiveType", executiveType);
            result.Add("executiveValue", executiveValue);
            result.Add("executiveName", executiveName);
            return result;
        }

        private object GetExecutiveValue(PanExecutive executive)
        {
            // Starts as an empty dictionary, so event types without a case, and AppProcesses
            // executives whose procedure is not an external function, yield an empty map instead
            // of null.
            var result = new Dictionary<string, object>();
            switch (executive.ExecutiveEvent)
            {
                case PanExecutiveEventType.AppProcesses:
                    PanAppProcesses process = executive.AppProcesses;
                    PanProcedure procedure = process.Procedure;
                    switch (procedure.Type)
                    {
                        case ProcedureType.ExternalFunction:
                            // The external-function model replaces the empty dictionary rather
                            // than being merged into it, so its keys are the only ones returned
                            // for this case.
                            result = GetExternalFunctionModel(executive, process);
                            break;
                    }
                    break;
                case PanExecutiveEventType.CardWindow:
                    result.Add("name", executive.CardWindow.Name);
                    break;
                case PanExecutiveEventType.Receipt:
                    string docType = executive.ReceiptOperation.ReceiptType.Name;
                    string operateType = executive.ReceiptOperation.ReceiptOperation.ToString();
                    result.Add("docType", docType);
                    result.Add("operateType", operateType);
                    break;
                case PanExecutiveEventType.Report:
                    // reportName is always added. name and popWindowExecutive are added only when
                    // the report description knows the report, so for an unknown report the map
                    // holds reportName alone.
                    string reportName = executive.ReportName;
                    result.Add("reportName", reportName);
                    Report report = ReportInfo.ReportDescription.GetReport(reportName);
                    if (report != null)
                    {
                        string popExecutive = report.PopWindowExecutive;
                        result.Add("name",reportName);
                        result.Add("popWindowExecutive", popExecutive);
                    }
                    break;
                case PanExecutiveEventType.SheetWindow:
                    // The card, sheet and tree window cases each return only the window's name
                    // under the key name, which matches the key used by the known-report case.
                    result.Add("name", executive.SheetWindow.Name);
                    break;
                case PanExecutiveEventType.TreeWindow:
                    result.Add("name", executive.TreeWindow.Name);
                    break;
            }
            return result;
        }

        /// <summary>
        /// 获取外部函数
        /// </summary>
        /// <param name="executive"></param>
        /// <param name="process"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetExternalFunctionModel(PanExecutive executive,PanAppProcesses process)
        {
            // Flattens the executive and the location of its external function into single values.
            // isServerFunction goes through bool.ToString, so it reads True or False rather than a
            // JSON boolean.
            Dictionary<string, object> result = new Dictionary<string, object>();
            PanProcedure procedure = process.Procedure;
            result.Add("type", "ExternalFunction");
            result.Add("executive",executive.ID);
            result.Add("executiveName", executive.Name);
            result.Add("procedure", procedure.ID);
            result.Add("assembly", procedure.ExternalFunction.DLLName);
            result.Add("class", procedure.ExternalFunction.ClassName);
            result.Add("namespace", procedure.ExternalFunction.Namespace);
            result.Add("function", procedure.ExternalFunction.FunctionName);
            result.Add("isServerFunction", procedure.ExternalFunction.IsServerFunction.ToString());
            // parameter holds the list built by GetReportParameters, with input parameters first
            // and output parameters after them.
            result.Add("parameter", GetReportParameters(procedure));
            return result;
        }

        private List<Dictionary<string, string>> GetReportParameters(PanProcedure procedure)
        {
           
            // Input parameters come first and output parameters second, and each side keeps its
            // array order. A null array on either side is skipped, so a procedure with no
            // parameters yields an empty list rather than null.
            List<Dictionary<string, string>> parameters = new List<Dictionary<string, string>>();
            PanParameters[] inputParameters = procedure.InputParameters;
            if (inputParameters != null)
            {
                foreach (PanParameters parameter in inputParameters)
                {
                    parameters.Add(GetReportParameter(parameter, "in"));
                }
            }
            PanParameters[] outputParameters = procedure.OutputParameters;
            if (outputParameters != null)
            {
                foreach (PanParameters parameter in outputParameters)
                {
                    parameters.Add(GetReportParameter(parameter, "out"));
                }
            }

            return parameters;
        }
        private Dictionary<string,string> GetReportParameter(PanParameters parameter,string directionType)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();    
            result.Add("name", parameter.Name);
            result.Add("direction",directionType);
            // valueType maps the parameter type's name through ProcessValueType into the common
            // value type and takes its MainName, which is the same naming used for card field
            // types elsewhere in this controller.
            result.Add("valueType", ProcessValueType.ToPanCommonValueType(parameter.Type.ToString()).MainName());
            result.Add("length", parameter.Length.ToString());
            result.Add("fraction", parameter.Decimal.ToString());
            result.Add("defaultValue", parameter.Value);
            // Linked objects are flattened to their names, with an empty string when the link is
            // absent, so these keys are present whether or not the linked object exists.
            result.Add("sameGroupParameter", parameter.SameGroupParameter == null ? "" : parameter.SameGroupParameter.Name);
            // isPopCardWindow and isPopTreeWindow come from whether the linked window exists. Like
            // threeState and multiValue, they are sent as True or False text.
            result.Add("isPopCardWindow", (parameter.CardWindow != null).ToString());
            result.Add("cardWindowName", parameter.CardWindow == null ? "" : parameter.CardWindow.Name);
            result.Add("isPopTreeWindow", (parameter.TreeWindow != null).ToString());
            result.Add("treeWindowName", parameter.TreeWindow == null ? "" : parameter.TreeWindow.Name);
            result.Add("returnCard", parameter.Card == null ? "" : parameter.Card.Name);
            result.Add("returnField", parameter.FieldName);
            result.Add("threeState", parameter.IsThreeState.ToString());
            result.Add("multiValue", parameter.MultiValue.ToString());
           return result;
        }
        /// <summary>
        ///  取卡片窗口配置
        /// </summary>
        /// <param name="obj">卡片窗口名字</param>
        /// <returns>显示名</returns>
        [DecryptoParam]
        [HttpPost]
        public Dictionary<string, object> GetCardWindowConfig(JObject obj)
        {
            // Returns only ShowName, which may be empty; the capacity of 4 is just a sizing hint.
            // The sheet and tree window config endpoints below follow the same pattern with their
            // own lookups.
            var result = new Dictionary<string, object>(4);
            string cardWindowName = obj["CardWindowName"].ToString();
            PanCardWindow cw = PanCardWindowStructure.GetCardWindowByName(cardWindowName);
            result.Add("ShowName", cw.ShowName);
            return result;
        }
        [DecryptoParam]
        [HttpPost]
        public Dictionary<string, object> GetSheetWindowConfig(JObject obj)
        {
            var result = new Dictionary<string, object>(4);
            // Reads SheetWindowName with capital letters; the lowercase spelling used by
            // GetSheetInfoForApp is a different key.
            string sheetWindowName = obj["SheetWindowName"].ToString();
            PanSheetWindow cw = PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);
            result.Add("ShowName", cw.ShowName);
            return result;
        }
        [DecryptoParam]
        [HttpPost]
        public Dictionary<string, object> GetTreeWindowConfig(JObject obj)
        {
            var result = new Dictionary<string, object>(4);
            // Reads TreeWindowName; GetTreeWindowLayout reads treeWindowName instead, so the two
            // endpoints expect different body keys.
            string treeWindowName = obj["TreeWindowName"].ToString();
            PanTreeWindow tw = PanOtherWindowStructure.GetTreeWindowByName(treeWindowName);
            result.Add("ShowName", tw.ShowName);
            return result;
        }

        [DecryptoParam]
        [HttpPost]
        public Dictionary<string, object> GetDocumentConfig(JObject obj)
        {
            var result = new Dictionary<string, object>(4);
            // The document type is resolved by name to a receipt type, and its sheet window
            // supplies all four mode entries built below.
            string receiptTypeName = obj["docType"].ToString();
            PanReceiptType receiptType = PanRoleStructure.GetDocType(receiptTypeName);
            PanSheetWindow sheetWindow = receiptType.SheetWindow;
            // The display name falls back to the sheet window's Name only when ShowName is exactly
            // empty. For example, a window named Order with an empty ShowName gives Order followed
            // by each mode's suffix.
            string showName = sheetWindow.Name;
            if (sheetWindow.ShowName != "")
            {
                showName = sheetWindow.ShowName;
            }
            //制单
            var createModel = new Dictionary<string, string>(3);
            // All four entries point at the same sheet window and use the receipt type's ID as
            // ExecutiveId. They differ only in their result key (Create, Check, Find, Review) and
            // in the ShowName suffix.
            createModel.Add("SheetWindowName", sheetWindow.Name);
            createModel.Add("ExecutiveId", receiptType.ID);
            createModel.Add("ShowName", showName + "-制单");
            result.Add("Create", createModel);
            //审批
            var checkModel = new Dictionary<string, string>(3);
            checkModel.Add("SheetWindowName", sheetWindow.Name);
            checkModel.Add("ExecutiveId", receiptType.ID);
            checkModel.Add("ShowName", showName + "-审批");
            result.Add("Check", checkModel);
            //查询
            var findModel = new Dictionary<string, string>(3);
            findModel.Add("SheetWindowName", sheetWindow.Name);
            findModel.Add("ExecutiveId", receiptType.ID);
            findModel.Add("ShowName", showName + "-查询");
            result.Add("Find", findModel);
            //回顾
            var reviewModel = new Dictionary<string, string>(3);
            reviewModel.Add("SheetWindowName", sheetWindow.Name);
            reviewModel.Add("ExecutiveId", receiptType.ID);
            reviewModel.Add("ShowName", showName + "-回顾");
            result.Add("Review", reviewModel);

            return result;

        }

        [DecryptoParam]
        [HttpPost]
        public List<string> GetWindowNameByDocType(JObject obj)
        {
            // Returns at most one name: the document type's sheet window name, or an empty list
            // when the type is unknown. Callers can therefore test for emptiness instead of
            // catching an error.
            string docType = obj["docType"].ToString();
            List<string> list = new List<string>
            {
            };
            PanReceiptType receiptType = PanRoleStructure.GetDocType(docType);
            if (receiptType != null)
            {
                list.Add(receiptType.SheetWindow.Name);
            }

            return list;
        }

        [DecryptoParam]
        [HttpPost]
        public List<string> GetMainCardWindowNameByDocType(JObject obj)
        {
            string docType = obj["docType"].ToString();
            List<string> list = new List<string>
            {
            };
            PanReceiptType receiptType = PanRoleStructure.GetDocType(docType);
            if (receiptType != null)
            {
                // Follows the receipt type to its sheet window, then to its main part window and
                // that part's card window. Only the receipt type itself is checked for null.
                list.Add(receiptType.SheetWindow.MainPartWindow.CardWindow.Name);
            }

            return list;
        }

        [HttpPost]
        public List<string> GetDocTypeList()
        {
            List<string> list = new List<string>
            {
            };
            // Names come back in the order of GetAllDocTypes; a null list from the structure
            // yields an empty list.
            List<PanReceiptType> receiptTypes = PanRoleStructure.GetAllDocTypes();
            if (receiptTypes != null)
            {
                foreach (PanReceiptType receiptType in receiptTypes)
                {
                    list.Add(receiptType.Name);
                }
            }

            return list;
        }



        [HttpPost]
        public HybridDictionary GetExecutiveName()
        {
            HybridDictionary dic = new HybridDictionary();
            Dictionary<string, bool> sheetWindowExs = new Dictionary<string, bool>();
            Dictionary<string, bool> procedureExs = new Dictionary<string, bool>();
            PanExecutive[] executives = PanRoleStructure.GetAllExecutives();
            // Keeps only procedures whose type is ExternalFunction, in GetAll order.
            List<AlveLix.ProcedureData> procedures = new List<AlveLix.ProcedureData>(
                from x in PanSchemaProcedure.GetAll()
                where x.Type == PlugInFunctionType.ExternalFunction
                select x);
            List<string> names = new List<string>();

            foreach (AlveLix.ProcedureData procedure in procedures)
            {
                // Each procedure name is mapped to false. Dictionary.Add throws ArgumentException
                // if two external-function procedures share a name.
                procedureExs.Add(procedure.Name, false);
            }

            // The response has the single key ProcedureName.
            dic.Add("ProcedureName", procedureExs);
            return dic;
        }

        [DecryptoParam]
        [HttpPost]
        public List<HybridDictionary> GetSheetInfoForApp(JObject param)
        {
            string windowName = param["windowName"].ToString();
            // The body key is windowName, which must name a sheet window; the grouping itself is
            // done in GetGroupHashTable.
            List<HybridDictionary> groupList = GetGroupHashTable(windowName);
            return groupList;
        }


        /// <summary>
        /// Builds one entry per part sheet window of the named sheet window. Each entry holds the
        /// card display name, the card table name and the display-unit groups, where each group is
        /// a list of lines and each line is an array of the visible, field-bound units. An unknown
        /// window name gives an empty list.
        /// </summary>
        public List<HybridDictionary> GetGroupHashTable(string windowName)
        {
            PanSheetWindow xmlSheet = PanOtherWindowStructure.GetSheetWindowByName(windowName);
            List<HybridDictionary> returnList = new List<HybridDictionary>();
            if (xmlSheet != null)
            {
                List<PanPartSheetWindow> items = xmlSheet.GetAllPartSheetWindow();
                //遍历所有PartSheetWindow
                foreach (PanPartSheetWindow item in items)
                {
                    HybridDictionary returnMid = new HybridDictionary();
                    PanCardWindow cardWindow = item.CardWindow;
                    PanDispUnitGroup[] dispUnitGroups = cardWindow.DispUnitGroups;
                    // 卡片中文名，卡片英文名，卡片对应单据名
                    string cardName = cardWindow.ShowName == "" ? cardWindow.Name : cardWindow.ShowName;
                    // cardTable is the name of the card bound to the card window, not the card
                    // window's own name.
                    string cardTableName = cardWindow.Card.Name;
                    List<HybridDictionary> groupList = new List<HybridDictionary>();
                    foreach (PanDispUnitGroup group in dispUnitGroups)
                    {
                        string groupName = group.Name;
                        PanDispUnitLine[] lines = group.DispUnitLines;
                        HybridDictionary groupHash = new HybridDictionary();
                        List<HybridDictionary[]> lineList = new List<HybridDictionary[]>();
                        foreach (PanDispUnitLine line in lines)
                        {
                            List<HybridDictionary> hybridDictionarySheet = new List<HybridDictionary>();
                            var dispUnits = line.DispUnits;
                            foreach (PanDispUnit item1 in dispUnits)
                            {
                                HybridDictionary tmp = new HybridDictionary();
                                // 过滤掉隐藏的显示单元
                                if (item1.CardField != null && !item1.AlwaysHidden)
                                {
                                    tmp.Add("fieldName", item1.CardField.Name);
                                    tmp.Add("Name", item1.Name);
                                    hybridDictionarySheet.Add(tmp);
                                }
                            }
                            // Lines that keep no unit are dropped, so a line made only of hidden
                            // or unbound units leaves no empty array behind.
                            if (hybridDictionarySheet.Count > 0)
                            {
                                lineList.Add(hybridDictionarySheet.ToArray());
                            }
                        }
                        // Groups of non-main parts get the part window name as a prefix. For
                        // example, part Detail with group Basic becomes Detail-Basic, so groups of
                        // different parts can be told apart.
                        if (!item.IsMainPart)
                        {
                            groupName = item.Name + "-" + groupName;
                        }
                        // A group whose lines were all dropped is itself left out. The card entry
                        // is still added even when its groupList ends up empty.
                        if (lineList.Count > 0)
                        {
                            groupHash.Add("groupName", groupName);
                            groupHash.Add("groupInfo", lineList);
                            groupList.Add(groupHash);
                        }
                    }
                    returnMid.Add("cardName", cardName);
                    returnMid.Add("cardTable", cardTableName);
                    returnMid.Add("groupList", groupList);
                    returnList.Add(returnMid);
                }
            }
            return returnList;
        }

        [DecryptoParam]
        [HttpPost]
        public string GetSheetNameByDoctype(JObject obj)
        {
            // Reads the lowercase key doctype through dynamic member access on the JObject and
            // converts the returned token to string.
            string docType = (obj as dynamic).doctype;
            PanReceiptType receiptType = PanRoleStructure.GetDocType(docType);
            if (receiptType == null)
            {
                throw new Exception("单据类型不正确");
            }
            // Returns the name of the receipt type's Sheet. The other document-type endpoints in
            // this controller return the sheet window instead.
            return receiptType.Sheet.Name;
        }

        /// <summary>
        /// 验证单据总额控制
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public string ValidationDoctype(JObject obj)
        {
            string docType =  (obj as dynamic).doctype;
            // Single quotes in the doc type are doubled inside the SQL literal, and a null doc
            // type becomes an empty string. For example, O'Rder is sent as O''Rder.
            string sql = @"select * from AD_AmountValidation a
left join AD_MenuTree b on b.id=a.doctype_xid
where b.DOCTYPE='" + (docType ?? "").Replace("'", "''") + "'";
            DataTable dt = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            // Only the presence of rows matters. Any row in AD_AmountValidation joined to a menu
            // tree entry with this doctype gives Y, and no rows give N.
            string returnValue = "N";
            if (dt.Rows.Count > 0)
            {
                returnValue = "Y";
            }
            return returnValue;
        }

        /// <summary>
        /// 获取卡片窗口(子表)卡片模型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public HybridDictionary GetSheetWindowMainCardModel(JObject obj)
        {
            string sheetWindowName= (obj as dynamic).SheetWindowName;
            // UseEnName must be present, and its text must parse as a bool ignoring case.
            // bool.Parse throws FormatException for anything else, such as 1 or an empty string.
            bool useEnName = bool.Parse((obj as dynamic).UseEnName.ToString());

            PanSheetWindow sheetWindow = PanOtherWindowStructure.GetSheetWindowByName(sheetWindowName);
            if (sheetWindow == null)
            {
                throw new Exception("None sheet window named " + sheetWindowName);
            }
            // The model covers the main part window's card only, not the cards of child part
            // windows.
            PanCard card = sheetWindow.MainPartWindow.CardWindow.Card;
            HybridDictionary model = GetCardModel(card,useEnName);
            return model;
        }

        /// <summary>
        /// 获取卡片模型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public HybridDictionary GetCardModel(JObject obj)
        {
            string cardName = (obj as dynamic).CardName;
            // Uses the same UseEnName rule as GetSheetWindowMainCardModel; the card is resolved by
            // CardName instead of through a sheet window.
            bool useEnName = bool.Parse((obj as dynamic).UseEnName.ToString());

            PanCard card = PanCardStructure.GetCardByName(cardName);
            HybridDictionary model = GetCardModel(card,useEnName);
            return model;
        }


        /// <summary>
        /// 获取卡片英文(中文)模型
        /// </summary>
        /// <param name="card"></param>
        /// <param name="useEnName">是否使用英文，否则使用中文名</param>
        /// <returns></returns>
        private HybridDictionary GetCardModel(PanCard card,bool useEnName)
        {
            HybridDictionary result = new HybridDictionary();
            // Name always uses the English name because true is passed, while CName follows
            // useEnName. With useEnName true both entries hold card.Name; with false, CName holds
            // card.Description.
            result.Add("Name", GetCardName(card,true));
            result.Add("CName", GetCardName(card,useEnName));
            result.Add("Description", card.Description);

            List<HybridDictionary> fields = new List<HybridDictionary>();
            PanCardField[] cardFields = card.CardFields;
            // Fields are emitted in CardFields order, each with the same Name and CName rule as
            // the card.
            foreach (PanCardField item in cardFields)
            {
                HybridDictionary field = new HybridDictionary();
                field.Add("Name", GetFieldName(item,true));
                field.Add("CName", GetFieldName(item,useEnName));
                field.Add("Type", item.Type.MainName());
                field.Add("Description", item.Description);

                fields.Add(field);

                // A field that both depends on another field and has a value set is followed by an
                // extra STRING entry with the suffix _Xid. For example, field Material gives
                // Material_Xid, with its Description prefixed by Key:.
                if (item.DependentField != null && item.ValueSet != null)
                {
                    HybridDictionary refField = new HybridDictionary();
                    refField.Add("Name", GetFieldName(item, true) + "_Xid");
                    refField.Add("CName", GetFieldName(item, useEnName) + "_Xid");
                    refField.Add("Type", PanCardFieldType.STRING.MainName());
                    refField.Add("Description", "Key:" + item.Description);
                    fields.Add(refField);
                }
            }
            result.Add("Fields", fields);
            return result;
        }

        private string GetCardName(PanCard card,bool useEnName)
        {
            // true selects Name and false selects Description; GetFieldName applies the same rule
            // to fields.
            return useEnName ? card.Name : card.Description;
        }
        private string GetFieldName(PanCardField field, bool useEnName)
        {
            return useEnName ? field.Name : field.Description;
        }

        [DecryptoParam]
        [HttpPost]
        public List<Dictionary<string, object>> getAllCard()
        {
            // Unlike GetCardModel, this returns every card with its raw field settings, including
            // the underscore-prefixed members. It does not filter hidden fields and does not add
            // _Xid entries.
            var list = new List<Dictionary<string, object>>();

            PanCardStructure.AllCards.ForEach(card =>
            {
                Dictionary<string, object> modelCard = new Dictionary<string, object>();
                modelCard.Add("ID", card.ID);
                modelCard.Add("Name", card.Name);
                modelCard.Add("AreThereAttch", card.AreThereAttch);//有无附件
                modelCard.Add("Description", card.Description);

                var list2 = new List<Dictionary<string, object>>();

                for (int i = 0; i < card.CardFields.Length; i++)
                {
                    var modelField = new Dictionary<string, object>();
                    var field = card.CardFields[i];
                    modelField.Add("ID", field.ID);
                    modelField.Add("Name", field.Name);
                    modelField.Add("LowerMoneyNumber", field.LowerMoneyNumber);
                    modelField.Add("Type", field.Type.MainName());
                    modelField.Add("Length", field.Length);
                    modelField.Add("Decimal", field.Decimal);//小数点
                    modelField.Add("IsRecordId", field.IsRecordId);
                    modelField.Add("DoesEncrypt", field.DoesEncrypt);
                    modelField.Add("Nullable", field.Nullable);
                    modelField.Add("IsQueryWord", field.IsQueryWord);

                    // DependentField is written as card.field, taking the card from the dependent
                    // field's Parent cast to PanCard. The DependentField and DependentGroup keys
                    // exist only for fields that have a dependent field.
                    if (field.DependentField != null)
                    {
                        PanCardField pCardField = field.DependentField;
                        PanCard pCard = (PanCard)pCardField.Parent;
                        modelField.Add("DependentField", pCard.Name + "." + pCardField.Name);
                        modelField.Add("DependentGroup", field.DependentGroup);
                    }

                    modelField.Add("Brief", field.Brief);
                    modelField.Add("Description", field.Description);//属性需求描述
                    modelField.Add("UseDataPurview", field._UseDataPurview);//UseDataPurview
                    modelField.Add("Default", field._Default);
                    modelField.Add("ValueExpression", field._ValueExpression);//数值表达式
                    modelField.Add("UpperLimit", field._UpperLimit);//上限

                    modelField.Add("LowerLimit", field._LowerLimit);//下限

                    modelField.Add("Sequence", field._Sequence);//序号
 
                    modelField.Add("SumToField", field._SumToField);//级联相加
        
                    modelField.Add("ValueSet", field._ValueSet);
                    list2.Add(modelField);
                }
                modelCard.Add("cardFields", list2);
                list.Add(modelCard);
            });

            return list;
        }


        [DecryptoParam]
        [HttpPost]
        public R getAllDocMainCardWindowName()
        {
            List<PanReceiptType> list1 = PanRoleStructure.GetAllDocTypes();
            List<string> list2 = new List<string>();
            string name = "";
            // Names are deduplicated in first-seen order, so a main card window shared by several
            // document types appears once.
            list1.ForEach(a =>
            {
                name = a.SheetWindow.MainPartWindow.CardWindow.Name;
                if (!list2.Contains(name))
                    list2.Add(name);
            });
            return R.Success().Put("list", list2);
        }

        [HttpPost]
        public R getAllWindows()
        {
            List<string> cardWindows = new List<string>();
            List<string> sheetWindows = new List<string>();
            List<string> treeWindows = new List<string>();
            List<string> docTypes = new List<string>();
            List<string> reports = new List<string>();
            List<string> newReports = new List<string>();
            List<string> references = new List<string>();

            PanCardWindow[] cardWindowArr = PanCardWindowStructure.GetAllCardWindow();
            PanSheetWindow[] sheetWindowArr = PanOtherWindowStructure.GetAllSheetWindow();
            PanTreeWindow[] treeWindowArr = PanOtherWindowStructure.GetAllTreeWindow();
            List<PanReceiptType> receiptTypes = PanRoleStructure.GetAllDocTypes();
            // App processes feed the references list, not the reports list.
            List<PanAppProcesses> reportArr = PanRoleStructure.GetAllAppProcesses();

            for (int i = 0; i < cardWindowArr.Length; i++)
            {
                cardWindows.Add(cardWindowArr[i].Name);
            }
            for (int i = 0; i < sheetWindowArr.Length; i++)
            {
                sheetWindows.Add(sheetWindowArr[i].Name);
            }

            for (int i = 0; i < treeWindowArr.Length; i++)
            {
                treeWindows.Add(treeWindowArr[i].Name);
            }
            for (int i = 0; i < receiptTypes.Count; i++)
            {
                docTypes.Add(receiptTypes[i].Name);
            }
            for (int i = 0; i < reportArr.Count; i++)
            {
                references.Add(reportArr[i].Name);
            }
            // reports comes from the report description, while newReports comes from the ZS_REPORT
            // table below, so the two lists are filled independently.
            ArrayList reportList = ReportInfo.ReportDescription.Reports;
            foreach (Report repot in reportList)
            {
                reports.Add(repot.ReportName);
            }

            // Excludes Print reports. Rows with a null reportType are included explicitly because
            // the != comparison alone never matches NULL in SQL.
            DataTable dt = DBFunction.DataSetCreate(CommandType.Text, "select id,name from ZS_REPORT where reportType!='Print' or reportType is null").Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                newReports.Add(dr["name"].ToString());
            }

            return R.Success().Put("cardWindows", cardWindows).Put("sheetWindows", sheetWindows)
                .Put("treeWindows", treeWindows).Put("docTypes", docTypes).Put("reports", reports).Put("newReports", newReports).Put("references", references);
        }

        [HttpPost]
        public R getCardData()
        {
            List<PanCard> list = PanCardStructure.GetAllCards();
            List<HybridDictionary> list1 = new List<HybridDictionary>();
            HybridDictionary hybrid = null;
            // hybrid is reassigned for each card, so every list entry is a separate dictionary
            // even though the variable is shared.
            list.ForEach(a => {
                hybrid = new HybridDictionary();
                hybrid.Add("Name", a.Name);
                hybrid.Add("Description", a.Description);
                list1.Add(hybrid);
            });

            return R.Success().Put("list", list1);
        }

        [HttpPost]
        public R getCardWindow()
        {
            // Returns every AD_CardWindow row as shaped by DataTableToClient, read from the
            // database rather than from the in-memory model.
            DataTable dt = DBFunction.DataSetCreate(CommandType.Text, "select * from AD_CardWindow").Tables[0];
            return R.Success().Put("list", DataTableToClient(dt));
        }

        [HttpPost]
        public R getModelCardWindow()
        {
            PanCardWindow[] cardWindowArr = PanCardWindowStructure.GetAllCardWindow();
            List<HybridDictionary> list = new List<HybridDictionary>();
            HybridDictionary hybrid = null;
            // Each entry pairs the card window with the name of its bound card under CardName.
            foreach (PanCardWindow cardWindow in cardWindowArr)
            {
                hybrid = new HybridDictionary();
                hybrid.Add("Code", cardWindow.Code);
                hybrid.Add("Name", cardWindow.Name);
                hybrid.Add("CardName", cardWindow.Card.Name);
                hybrid.Add("Description", cardWindow.Description);
                list.Add(hybrid);
            }
            hybrid = null;
            return R.Success().Put("list", list);
        }

        [HttpPost]
        public R getModelSheetWindow()
        {
            PanSheetWindow[] sheetWindowArr = PanOtherWindowStructure.GetAllSheetWindow();
            List<HybridDictionary> list = new List<HybridDictionary>();
            HybridDictionary hybrid = null;
            foreach (PanSheetWindow sheetWindow in sheetWindowArr)
            {
                hybrid = new HybridDictionary();
                hybrid.Add("Name", sheetWindow.Name);
                // SheetName is read from the sheet window as its own property and may differ from
                // Name.
                hybrid.Add("SheetName", sheetWindow.SheetName);
                list.Add(hybrid);
            }
            hybrid = null;
            return R.Success().Put("list", list);
        }

        private static object LockLoader = new object();

        /// <summary>
        /// 在DB配置卡片窗口
        /// </summary>
        /// <param name="param"> 卡片窗口名字</param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R deployCardWindowFormDB(JObject param)
        {
            //目前的方式是 访问db
            string name = param["CardWindowName"].ToString();
            // The service is looked up by the name ModelService from PanEnvironment on each call
            // and cast to IModelService. Success is returned once initCardWindowFromDB returns
            // without throwing.
            IModelService modelService = (IModelService)PanEnvironment.GetObjectDef("ModelService");
            modelService.initCardWindowFromDB(name);
            return R.Success();
        }

        /// <summary>
        /// 在DB配置表窗口
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R deploySheetWindowFormDB(JObject param)
        {
            //目前的方式是 访问db
            string name = param["SheetWindowName"].ToString();
            // Same flow as deployCardWindowFormDB, but for sheet windows through
            // initSheetWindowFromDB.
            IModelService modelService = (IModelService)PanEnvironment.GetObjectDef("ModelService");
            modelService.initSheetWindowFromDB(name);
            return R.Success();
        }

        /// <summary>
        /// 中文表达式转换为英文表达式
        /// </summary>
        /// <param name="cardName"> 卡片名</param>
        /// <param name="expression">中文表达式</param>
        /// <param name="psm">英文表达式</param>
        /// <param name="allExpressionParams">使用表达式字段的参数类的集合</param>
        private bool exp(string cardName, string expression, ref string psm, ref List<ExpressionParamClass> allExpressionParams)
        {
            // isPM is fixed to true, so the field-special-process form of the expression is the
            // one written to psm.
            bool isPM = true;
            List<string> fieldList = null;
            string paramXmlString = "";
            List<PanExpressionDataSet> DataSets = new List<PanExpressionDataSet>();

            // Validation sees a single data set built from the card's database name. The
            // expression is checked as returning a numeric value and running on the server.
            PanExpressionDataSet dataSet = SimpleExpressionStaticFunction.GetDataSetWithDBName(cardName);
            DataSets.Add(dataSet);
            PanExpressionValueType returnType = PanExpressionValueType.Numeric;
            PanExpressionRunType runType = PanExpressionRunType.Server;

            ValidateExpression ve = new ValidateExpression();
            var flag = false;
            // psm and allExpressionParams are assigned only when validation passes. On failure
            // both keep the caller's values and false is returned.
            if (ve.ValidateExpressionByType(expression, DataSets, returnType, runType))
            {
                psm = isPM ? ve.ToExpressionWithFieldSpecialProcess() : ve.ToExpression();

                paramXmlString = ve.ParameterXmlString();
                fieldList = ve.GetUsedFields();
                flag = true;

                allExpressionParams = GetParamClass(fieldList, cardName);//参数类集合
            }
            return flag;
        }

        /// <summary>
        /// 判断字段及相关数据
        /// </summary>
        /// <param name="fieldList"></param>
        /// <param name="cardName"></param>
        /// <returns></returns>
        public static List<ExpressionParamClass> GetParamClass(List<string> fieldList, string cardName)
        {
            // Each used field becomes one ExpressionParamClass with a zero initial value, the
            // parameter type chosen by IsInCard, and the field's ID and type name. A null field
            // list yields an empty result.
            List<ExpressionParamClass> result = new List<ExpressionParamClass>();
            PanCard pcard = PanCardStructure.GetCardByName(cardName);
            if (fieldList != null)
            {
                foreach (string item in fieldList)
                {
                    string paraType = "";
                    PanCardField pField = null;
                    bool isInCard = IsInCard(item, pcard, ref paraType, ref pField);

                    ExpressionParamClass pParam = new ExpressionParamClass(paraType, pField.ID, decimal.Zero, item, pField.Type.MainName());
                    result.Add(pParam);
                }
            }
            return result;
        }

        /// <summary>
        /// 判断当前卡片
        /// </summary>
        /// <param name="fieldName">要检查的字段 卡片.字段</param>
        /// <param name="card">当前卡片</param>
        /// <param name="sourceField">字段</param>
        /// <returns></returns>
        public static bool IsInCard(string fieldName, PanCard card, ref PanCardField sourceField)
        {
            // The name is resolved once for the whole model, and the result is matched by
            // reference against this card's own fields.
            PanCardField pField = PanCardStructure.GetCardFieldByName(fieldName);
            // A null card, or a card without a field array, gives false and leaves sourceField
            // unchanged.
            if (card != null && card.CardFields != null)
            {
                foreach (PanCardField item in card.CardFields)
                {
                    if (item == pField)
                    {
                        sourceField = item;
                        return true;
                    }
                    // A dependent field with a value set also matches its key column name
                    // card.field_xID, compared ignoring case. For example, Order.Material_XID
                    // matches field Material on card Order, which is the same key column that
                    // GetCardModel names with _Xid.
                    PanCardField dependentField = item.DependentField;
                    if (dependentField != null && dependentField.ValueSet != null)
                    {
                        //判断依赖 比如材料明细 刻度级关联
                        if (string.Compare(fieldName, card.Name + "." + item.Name + "_xID", true) == 0)
                        {
                            sourceField = item;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 判断当前卡片
        /// </summary>
        /// <param name="fieldName">要检查的字段 卡片.字段</param>
        /// <param name="card">当前卡片</param>
        /// <param name="paramType">参数类型 字段在当前卡片 WINVALUE
        /// 字段在与当前卡片属于一个单据下的其他卡片 PARENTVALUE
        /// 字段在当前单据之前的单据里 PREWINVALUE</param>
        /// <param name="sourceField">字段</param>
        /// <returns></returns>
        public static bool IsInCard(string fieldName, PanCard card, ref string paramType, ref PanCardField sourceField)
        {
            PanCardField pField = PanCardStructure.GetCardFieldByName(fieldName);
            // The search widens in three steps and stops at the first hit: first the card itself
            // (WINVALUE), then the parent cards of this card in any sheet (PARENTVALUE), and then
            // every other card (PREWINVALUE).
            if (IsInCard(fieldName, card, ref sourceField))
            {
                paramType = "WINVALUE";
                return true;
            }

            // parentCards starts with the card itself so that the final sweep over all cards skips
            // it. The parent loop skips it with continue because it has already been checked.
            List<PanCard> parentCards = new List<PanCard>();//当前卡片的父卡片
            parentCards.Add(card);
            List<PanSheets> allSheets = PanCardStructure.GetAllSheets();
            foreach (PanSheets item in allSheets)
            {
                foreach (PanPartSheets item1 in item.PartSheets)
                {
                    // A card used in several sheets adds the parent card from each of them, so the
                    // same parent may appear more than once; a duplicate only repeats a check.
                    if (item1.Card == card)
                    {
                        if (item1.ParentPartSheet != null)
                        {
                            parentCards.Add(item1.ParentPartSheet.Card);
                        }
                    }
                }
            }
            foreach (PanCard item in parentCards)
            {
                if (item == card)
                {
                    continue;
                }
                if (IsInCard(fieldName, item, ref sourceField))
                {
                    paramType = "PARENTVALUE";
                    return true;
                }
            }
            // When nothing matches, paramType keeps its incoming value and false is returned.
            List<PanCard> allCards = PanCardStructure.GetAllCards();
            foreach (PanCard item in allCards)
            {
                if (!parentCards.Contains(item))
                {
                    if (IsInCard(fieldName, item, ref sourceField))
                    {
                        paramType = "PREWINVALUE";
                        return true;
                    }

                }
            }
            return false;
        }
    }
}
