/*
 * Describes one variable that an expression may use (a field, XID field, global, parameter or
 * function) and turns it into text for run strings. PanExpressionName adds "G." only in front of
 * globals. ConvertToRunStringWithoutAt builds a name by variable kind; in filter mode it returns
 * the PSM name for fields and TrueName for everything else. ConvertToRunString adds the database
 * parameter marker in front, except for functions and in filter mode. The marker is worked out
 * from PanRoleStructure.GetDBType and cached in a static field that all instances share.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using SelvaNo;
using System.Windows.Forms;
using AlveLix;

namespace PanSchemaSimpleExpression
{
    public class PanExpressionVariable
    {
        /// <summary>
        /// A cache shared by all instances. It starts empty, meaning the marker has not been worked
        /// out yet.
        /// </summary>
        private static String _ParameterPrefix = "";

        private String _Name = "";

        /// <summary>
        /// For fields this has the form "DataSet.Field", as built by
        /// PanExpressionVariableCollection.Add(PanExpressionDataSet).
        /// </summary>
        private String _TrueName = "";

        private String _ShortName = "";

        /// <summary>
        /// Set only for dataset fields. Stays empty for the other kinds.
        /// </summary>
        private String _PsmName = "";

        private PanExpressionValueType _ValueType = PanExpressionValueType.StringExpression;

        private PanExpressionVariableType _VariableType = PanExpressionVariableType.Field;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PanExpressionVariable()
        {            
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        [XmlAttribute]
        public String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// 真实名称
        /// </summary>
        [XmlAttribute]
        public String TrueName
        {
            get
            {
                return _TrueName;
            }
            set
            {
                _TrueName = value;
            }
        }

        [XmlAttribute]
        public String ShortName
        {
            get
            {
                return _ShortName;
            }
            set
            {
                _ShortName = value;
            }
        }

        /// <summary>
        /// PSM名称
        /// </summary>
        [XmlAttribute]
        public String PsmName
        {
            get
            {
                return _PsmName;
            }
            set
            {
                _PsmName = value;
            }
        }


        /// <summary>
        /// 表达式显示名称
        /// </summary>
        [XmlIgnore]
        public String PanExpressionName
        {
            get
            {
                // Example: a global with Name "X" gives "G.X". A field named "A.B" comes back
                // unchanged.
                return GetPrefix() + Name;
            }
        }

        /// <summary>
        /// 获得字段的名称，如果是过滤器时，此字段可能为数据库中缺失字段，调用前应加判断
        /// </summary>
        public string GetFieldName()
        {
            String resultName = "";
            // Only field kinds have a dataset part. Any other kind returns the empty string.
            if (VariableType == PanExpressionVariableType.Field || VariableType == PanExpressionVariableType.Field_Xid)
            {
                Char[] chars = { '.' };
                // TrueName must contain a dot, or results[1] throws IndexOutOfRangeException.
                // Example: "Orders.Amount" gives "Amount", and "A.B.C" gives "B".
                String[] results = TrueName.Split(chars);
                resultName = results[1];
            }
            return resultName;
        }

        /// <summary>
        /// 转化为运算需要的字符串，不包含@等前缀字符,，onlyGetName时，为防止SQL语句中字段重复，如果是布尔型，将增加值匹配
        /// </summary>
        public String ConvertToRunStringWithoutAt(bool onlyGetName,bool isFilter)
        {
            if (!isFilter)
            {
                switch (VariableType)
                {
                    case PanExpressionVariableType.Field:
                    case PanExpressionVariableType.Field_Xid:
                        {
                            //去掉可能存在的前缀
                            String[] results = StringProecss.SplitByOneDot(TrueName);
                            // Example: a bool field with TrueName "T.Flag" gives "Field_Flag='Y'"
                            // when onlyGetName is false, and "Field_Flag" when it is true.
                            if (!onlyGetName && ValueType == PanExpressionValueType.BoolExpression)
                            {
                                return "Field_" + results[1] + "=" + "'Y'";
                            }
                            else
                            {
                                return "Field_" + results[1];
                            }
                        }
                    case PanExpressionVariableType.Global:
                        {
                            // Globals and parameters take a fixed text prefix in front of
                            // TrueName, spelled exactly as written here.
                            return "Globals_" + TrueName;
                        }
                    case PanExpressionVariableType.Parameter:
                        {
                            return "Paramete_" + TrueName;
                        }
                    case PanExpressionVariableType.Function:
                    default:
                        {
                            // Functions, and any unlisted kind, use TrueName as it is.
                            return TrueName; ;
                        }
                }
            }
            //否则按过滤器处理
            else
            {
                switch (VariableType)
                {
                    case PanExpressionVariableType.Field:
                    case PanExpressionVariableType.Field_Xid:
                        // Filter mode uses the PSM name for fields, which is empty unless the
                        // variable came from a dataset.
                        return PsmName;
                    case PanExpressionVariableType.Global:
                    case PanExpressionVariableType.Parameter:
                    case PanExpressionVariableType.Function:
                    default:
                        {
                            return TrueName; ;
                        }
                }
            }
        }

        /// <summary>
        /// 转化为运算需要的字符串，包含@等前缀字符
        /// </summary>
        public String ConvertToRunString(bool isFilter)
        {
            switch (VariableType)
            {
                // A function never gets the parameter marker, in either mode.
                case PanExpressionVariableType.Function:
                    {
                        return ConvertToRunStringWithoutAt(false, isFilter);
                    }
                case PanExpressionVariableType.Field:
                case PanExpressionVariableType.Field_Xid:
                case PanExpressionVariableType.Global:
                case PanExpressionVariableType.Parameter:
                default:
                    {
                        // onlyGetName is always false here, so bool fields include the "='Y'"
                        // comparison. Example: a parameter "P1" on SQLSERVER2005 gives
                        // "@Paramete_P1", on Oracle11 ":Paramete_P1", and in filter mode "P1".
                        String prefix = isFilter ? "" : ParameterPrefix;
                        return prefix + ConvertToRunStringWithoutAt(false, isFilter);
                    }
            }
        }

        public static String ParameterPrefix
        {
            get
            {
                // The database type is asked for only while the cache is blank. After one success
                // the marker is fixed for the rest of the run.
                if (StringProecss.IsNullOrBlank(_ParameterPrefix))
                {
                    // Only Oracle11 and SQLSERVER2005 set a marker. For any other type the cache
                    // stays as it was, the getter returns it, and the next read asks again.
                    switch (PanRoleStructure.GetDBType())
                    {
                        case AlveLix.PanDataBaseType.Oracle11:
                            {
                                _ParameterPrefix = ":";
                                break;
                            }
                        case AlveLix.PanDataBaseType.SQLSERVER2005:
                            {
                                _ParameterPrefix = "@";
                                break;
                            }
                    }
                }
                return _ParameterPrefix;
            }
        }

        #region 私有方法
        /// <summary>
        /// Only globals get a display prefix. All other kinds show their Name unchanged.
        /// </summary>
        private String GetPrefix()
        {
            switch (VariableType)
            {
                case PanExpressionVariableType.Field:
                case PanExpressionVariableType.Field_Xid:
                    return "";
                case PanExpressionVariableType.Global:
                    return "G.";
                case PanExpressionVariableType.Parameter:
                    return "";
                case PanExpressionVariableType.Function:
                default:
                    return "";
            }
        }
        #endregion

        /// <summary>
        /// 数据类型
        /// </summary>
        [XmlAttribute]
        public PanExpressionValueType ValueType
        {
            get
            {
                return _ValueType;
            }
            set
            {
                _ValueType = value;
            }
        }


        /// <summary>
        /// 变量类型
        /// </summary>
        [XmlAttribute]
        public PanExpressionVariableType VariableType
        {
            get
            {
                return _VariableType;
            }
            set
            {
                _VariableType = value;
            }
        }    
    }
}
