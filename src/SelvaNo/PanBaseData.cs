/*
 * Keeps the shared type tables for the PAN model: it builds and caches one XmlSerializer per
 * element type named by XML nodes, resolves where model XML files are written, and maps card field
 * types to C# types, common value types and server type names. It also turns expression parameter
 * definitions into PanExpressionParam elements. These are registered in the structure registry
 * matching the owning element's BelongTo, and their IDs are stored on that element. The caches are
 * static and only grow. GenerateSerializers must run for a node name before GetSerializer can
 * return anything for it, which LoadPanCardWindow does before deserializing.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using AlveLix;
using SelvaNo.Base;
using System.Collections.Specialized;
using System.IO;

namespace SelvaNo
{
    /// <summary>
    /// PAN 系统基础数据
    /// </summary>
    public static class PanBaseData
    {
        /// <summary>
        /// Serializers keyed by the type's full name, such as "SelvaNo.Base.PanCardWindow"; filled
        /// only by GenerateSerializers, never cleared.
        /// </summary>
        private static Hashtable _SerializerHash = new Hashtable();
        /// <summary>
        /// Every type name already resolved, keyed by the prefixed node name; it stops a type from
        /// being resolved or given a serializer twice across loads.
        /// </summary>
        private static Hashtable _AllTypes = new Hashtable();

        /// <summary>
        /// Empty by default, so GetSaveXMLPath returns the bare file name and files land relative
        /// to the current directory.
        /// </summary>
        private static string _GenerateXMLModelPath = "";

        public static string Log = "";

        /// <summary>
        /// 根据类型名获取序列化器
        /// </summary>
        /// <param name="TypeName"></param>
        /// <returns></returns>
        public static XmlSerializer GetSerializer(string TypeName)
        {
            // Returns null when GenerateSerializers has not yet handled a node with this type
            // name.
            return (XmlSerializer)_SerializerHash[TypeName];
        }

        /// <summary>
        /// 根据类型生成序列化器
        /// </summary>
        /// <param name="nodeList"></param>
        public static void GenerateSerializers(XmlNodeList nodeList)
        {
            // Holds only the types new to this call, so the serializer array below lines up with
            // it by index.
            List<Type> AllTypes = new List<Type>();
            Assembly assembly = PanSchemaAssembly;
            foreach (XmlNode node in nodeList)
            {
                // Node names are short type names; the element type must live in the SelvaNo.Base
                // namespace of PanSchemaAssembly.
                string NodeType = "SelvaNo.Base." + node.Name;

                // The check also covers repeats inside the same node list, because the type is
                // recorded as soon as it is first seen.
                if (!_AllTypes.ContainsKey(NodeType))
                {
                    Type type = assembly.GetType(NodeType);
                    _AllTypes.Add(NodeType, type);

                    AllTypes.Add(type);
                }
            }


            // FromTypes returns serializers in the same order as the given types, so index i pairs
            // each type with its own serializer.
            XmlSerializer[] Serializers = XmlSerializer.FromTypes(AllTypes.ToArray());

            int Count = AllTypes.Count;
            for (int i = 0; i < Count; i++)
            {
                // Keyed by FullName, which for a found type equals NodeType; that is the key the
                // loader passes to GetSerializer.
                _SerializerHash.Add(AllTypes[i].FullName, Serializers[i]);
            }
        }

        /// <summary>
        /// 生成代码实体类的Model的代码的文件路径
        /// </summary>
        public static string GenerateXMLModelPath
        {
            get { return _GenerateXMLModelPath; }
            set { _GenerateXMLModelPath = value; }
        }

        public static string GetSaveXMLPath(string FileName)
        {
            // For example, with the path "C:\Model" and "PanCardWindow.xml", this gives
            // "C:\Model\PanCardWindow.xml".
            return Path.Combine(GenerateXMLModelPath, FileName);
        }

        public static void SetPanAssemblyPath(string AssemblyRoot)
        {
        }

        /// <summary>
        /// Lazily set to the assembly holding this class, so every schema type that is looked up by
        /// name must be compiled into it.
        /// </summary>
        private static Assembly _PanSchemaAssembly = null;
        public static Assembly PanSchemaAssembly
        {
            get
            {
                if (_PanSchemaAssembly == null)
                {
                    _PanSchemaAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                }
                return _PanSchemaAssembly;
            }
        }



        /// <summary>
        /// 转换为C#的类型,可以用于Widget字段以及Card字段在编辑界面的类型
        /// </summary>
        /// <param name="CardFieldType"></param>
        /// <returns></returns>
        public static Type GetCSharpDataType(PanCardFieldType CardFieldType)
        {
            // Every numeric field type maps to Decimal so one editor type fits them all; field
            // types not listed get null, so callers must handle a null type.
            switch (CardFieldType)
            {
                case PanCardFieldType.Boolean:
                    return typeof(Boolean);

                case PanCardFieldType.Time:
                case PanCardFieldType.Date:
                    return typeof(DateTime);

                case PanCardFieldType.Size:
                case PanCardFieldType.Integer:
                case PanCardFieldType.Double:
                case PanCardFieldType.Float:
                case PanCardFieldType.LongInteger:
                    return typeof(Decimal);

                case PanCardFieldType.String:
                    return typeof(string);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Collapses the five numeric types into Number; any unlisted field type falls back to
        /// String rather than failing.
        /// </summary>
        public static PanCommonValueType CardFieldTypeToCommonType(PanCardFieldType cardFieldType)
        {
            switch (cardFieldType)
            {
                case PanCardFieldType.Boolean:
                    return PanCommonValueType.Boolean;

                case PanCardFieldType.String:
                    return PanCommonValueType.String;

                case PanCardFieldType.Date:
                    return PanCommonValueType.Date;

                case PanCardFieldType.Integer:
                case PanCardFieldType.LongInteger:
                case PanCardFieldType.Double:
                case PanCardFieldType.Float:
                case PanCardFieldType.Size:
                    return PanCommonValueType.Number;

                case PanCardFieldType.Time:
                    return PanCommonValueType.Time;

                default:
                    return PanCommonValueType.String;
            }
        }

        public static string ToServerValue(PanCardFieldType cardFieldType, object value)
        {
            // The value is formatted through its common type, so, for example, an Integer and a
            // Double field are both passed as Number.
            PanCommonValueType valueType = CardFieldTypeToCommonType(cardFieldType);
            return ProcessValueType.ToDBString(value, valueType);
        }

        /// <summary>
        /// Boolean is sent to the server as "string", and unlisted types also default to "string".
        /// </summary>
        public static string CardFieldTypeToServerType(PanCardFieldType cardFieldType)
        {
            switch (cardFieldType)
            {
                case PanCardFieldType.String:
                case PanCardFieldType.Boolean:
                    return "string";

                case PanCardFieldType.Date:
                    return "date";

                case PanCardFieldType.Integer:
                case PanCardFieldType.LongInteger:
                case PanCardFieldType.Double:
                case PanCardFieldType.Float:
                case PanCardFieldType.Size:
                    return "decimal";

                case PanCardFieldType.Time:
                    return "time";

                default:
                    return "string";
            }
        }

        #region 为各个组件增加组件参数

        //-------- 向组件增加参数 ---------------

        public static void AddParamsToElement(Hashtable ExpressionParams, PanReadOnly ReadOnly, int ShiftPosition)
        {
            // Each public overload has the same pattern: it replaces the element's _Params with
            // the IDs of newly created parameter elements, or with an empty collection when there
            // are no parameters.
            ReadOnly._Params = AddParamsToElement(ExpressionParams, (PanElementBase)ReadOnly, ShiftPosition);
        }

        public static void AddParamsToElement(Hashtable ExpressionParams, PanReturnValue ReturnValue, int ShiftPosition)
        {
            ReturnValue._Params = AddParamsToElement(ExpressionParams, (PanElementBase)ReturnValue, ShiftPosition);
        }

        public static void AddParamsToElement(Hashtable ExpressionParams, PanFilter Filter, int ShiftPosition)
        {
            Filter._Params = AddParamsToElement(ExpressionParams, (PanElementBase)Filter, ShiftPosition);
        }

        public static void AddParamsToElement(Hashtable ExpressionParams, PanNullAble NullAble, int ShiftPosition)
        {
            NullAble._Params = AddParamsToElement(ExpressionParams, (PanElementBase)NullAble, ShiftPosition);
        }

        public static void AddParamsToElement(Hashtable ExpressionParams, PanDispCondition DispCondition, int ShiftPosition)
        {
            DispCondition._Params = AddParamsToElement(ExpressionParams, (PanElementBase)DispCondition, ShiftPosition);
        }

        /// <summary>
        /// Builds one PanExpressionParam per definition, registers it with the structure named by
        /// the element's BelongTo, copies the definition's values onto it, and returns the
        /// collected parameter IDs in index order.
        /// </summary>
        private static StringCollection AddParamsToElement(Hashtable ExpressionParams, PanElementBase ElementBase, int ShiftPosition)
        {
            try
            {
                if (ExpressionParams != null)
                {
                    // The Hashtable is read by the integer keys 0 to Count-1 below, so definitions
                    // must be stored under those consecutive keys.
                    int Count = ExpressionParams.Count;
                    if (Count > 0)
                    {
                        StringCollection Params = new StringCollection();

                        for (int i = 0; i < Count; i++)
                        {
                            // Looking up an integer key that is absent returns null, and the cast
                            // and the member reads that follow then fail.
                            ExpressionParamClass ParamClass = (ExpressionParamClass)ExpressionParams[i];
                            PanExpressionParam Param = new PanExpressionParam();

                            switch (ElementBase.BelongTo)
                            {
                                case BelongToType.Card:
                                    // The ID is "Param_" plus the element ID plus the index; for
                                    // element "W1" and index 2 this gives "Param_W12".
                                    PanCardStructure.AddCardElement("Param_" + ElementBase.ID + i.ToString(), Param, ElementBase);
                                    break;

                                case BelongToType.CardWindow:
                                    // AddCardWindowElement sets the new parameter's ID and
                                    // BelongTo and makes the element its Parent; Params.Add below
                                    // reads that ID.
                                    PanCardWindowStructure.AddCardWindowElement("Param_" + ElementBase.ID + i.ToString(), Param, ElementBase);
                                    break;

                                case BelongToType.OtherWindow:
                                    PanOtherWindowStructure.AddOtherWindowElement("Param_" + ElementBase.ID + i.ToString(), Param, ElementBase);
                                    break;

                                case BelongToType.Role:
                                    PanRoleStructure.AddRoleElement("Param_" + ElementBase.ID + i.ToString(), Param, ElementBase);
                                    break;
                            }
                            //在赋值之前增加这两个引用

                            Param.Param1 = ParamClass.Param1;
                            // The type is matched without regard to case, so "winvalue" and
                            // "WinValue" take the same branch.
                            Param.ParamType = ParamClass.ParamType;

                            switch (ParamClass.ParamType.ToUpper())
                            {
                                case "WINVALUE":
                                case "PARENTVALUE":
                                case "PREWINVALUE":
                                    // Only the three window-value types have ShiftPosition applied
                                    // to Param2, moving the referenced position along with the
                                    // element.
                                    Param.Param2 = ParamClass.Param2 + ShiftPosition;
                                    break;

                                case "SYS":
                                    // SYS, CURRENTID and PARAM copy Param2 unchanged; any other
                                    // type leaves Param2 at its default.
                                    Param.Param2 = ParamClass.Param2;
                                    break;

                                case "CURRENTID":
                                    Param.Param2 = ParamClass.Param2;
                                    break;

                                case "PARAM":
                                    Param.Param2 = ParamClass.Param2;
                                    break;
                            }

                            Param.Param3 = ParamClass.Param3;
                            Param._ValueType = ParamClass.ValueType;

                            Params.Add(Param.ID);
                        }

                        return Params;
                    }
                }

                // Reached when ExpressionParams is null or empty, so callers always get a
                // collection, never null.
                return new StringCollection();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Reads a type name without regard to case; null or unknown names become String, and every
        /// numeric name, "integer" included, becomes Size.
        /// </summary>
        public static PanCardFieldType GetValueType(string ValueType)
        {
            if (ValueType != null)
            {
                switch (ValueType.ToLower())
                {
                    case "string":
                        return PanCardFieldType.String;

                    case "boolean":
                    case "bool":
                        return PanCardFieldType.Boolean;

                    case "date":
                        return PanCardFieldType.Date;

                    case "time":
                        return PanCardFieldType.Time;

                    case "integer":
                    case "decimal":
                    case "longinteger":
                    case "number":
                    case "double":
                    case "size":
                    case "float":
                        return PanCardFieldType.Size;
                }
            }

            return PanCardFieldType.String;
        }


        #region 判断类型相关函数

        /// <summary>
        /// Recognizes the same five numeric types that the converters above group together.
        /// </summary>
        public static bool IsNumber(PanCardFieldType fieldType)
        {
            switch (fieldType)
            {
                case PanCardFieldType.Integer:
                case PanCardFieldType.LongInteger:
                case PanCardFieldType.Double:
                case PanCardFieldType.Float:
                case PanCardFieldType.Size:
                    return true;

                default:
                    break;
            }

            return false;
        }

        public static bool IsDateTime(PanCardFieldType fieldType)
        {
            switch (fieldType)
            {
                case PanCardFieldType.Date:
                case PanCardFieldType.Time:
                    return true;

                default:
                    break;
            }

            return false;
        }

        #endregion
    }
}
