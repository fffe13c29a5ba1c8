/*
 * Converts values between raw objects, stored database text, display text and .NET types for five
 * value kinds: Boolean, Date, Decimal, String and Time. Type-name strings map to a
 * PanCommonValueType or a Type through switches on the lowercased name. ToDBString and
 * FromDBString are inverses that use fixed patterns (Y/N, yyyy-MM-dd and yyyy-MM-dd HH:mm:ss).
 * ListToString and StringToList reuse that pair to store a list as a small XML element.
 * CanConvertTo and CheckDefaultValue test text without throwing, so a caller can check it before
 * ConvertTo or GetValue, which throw. The class has no fields and every member is static.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;

namespace AlveLix
{
    /// <summary>
    /// 对PanCommonValueType的基本操作。
    /// </summary>
    public class ProcessValueType
    {
        #region ToXXXX
        /// <summary>
        /// Null or DBNull gives DefaultValue. Anything else goes through Convert.ToDecimal, which
        /// reads strings with the current culture and throws for values that don't convert; for
        /// example, "abc" gives a FormatException.
        /// </summary>
        public static decimal ToDecimal(object Obj, decimal DefaultValue)
        {
            if (!Check.IsNullOrDBNull(Obj))
            {
                return Convert.ToDecimal(Obj);
            }
            else
            {
                return DefaultValue;
            }
        }

        public static int ToInt(object Obj, int DefaultValue)
        {
            // Goes through ToDecimal, so text such as "3.7" is accepted. decimal.ToInt32 truncates
            // toward zero, so 3.7 gives 3 and -3.7 gives -3. Values outside the int range throw an
            // OverflowException.
            return decimal.ToInt32(ToDecimal(Obj, Convert.ToDecimal(DefaultValue)));
        }

        /// <summary>
        /// Follows the same null/DBNull rule as ToDecimal. Strings are parsed by Convert.ToDateTime
        /// under the current culture.
        /// </summary>
        public static DateTime ToDateTime(object Obj, DateTime DefaultValue)
        {
            if (!Check.IsNullOrDBNull(Obj))
            {
                return Convert.ToDateTime(Obj);
            }
            else
            {
                return DefaultValue;
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts bools, numbers (any non-zero value is true) and the strings
        /// "True"/"False". Text such as "Y" throws a FormatException here, unlike the Y/N handling
        /// in FromDBString.
        /// </summary>
        public static Boolean ToBoolean(object Obj, Boolean DefaultValue)
        {
            if (!Check.IsNullOrDBNull(Obj))
            {
                return Convert.ToBoolean(Obj);
            }
            else
            {
                return DefaultValue;
            }
        }


        public static string ToString(object Obj, string DefaultValue)
        {
            if (!Check.IsNullOrDBNull(Obj))
            {
                return Obj.ToString();
            }
            else
            {
                return DefaultValue;
            }
        }

        public static string ToString(object Obj)
        {
            // A null or DBNull Obj becomes an empty string instead of null.
            return ProcessValueType.ToString(Obj, "");
        }
        #endregion

        #region 数据库存储格式及本地显示格式的相互转换

        /// <summary>
        /// Produces the stored text form that FromDBString reads back. It returns null for null or
        /// DBNull input, and for any commonValueType that none of the cases below handles.
        /// </summary>
        public static string ToDBString(object Obj, PanCommonValueType commonValueType)
        {
            if (!Check.IsNullOrDBNull(Obj))
            {
                switch (commonValueType)
                {

                    //如果是Boolean类型 值转换为Y或N
                    case PanCommonValueType.Boolean:
                        // A bool true or false maps directly. Among strings, only the exact text
                        // "Y" becomes Y, because Equals is case-sensitive. Every other value,
                        // including "y" or a number, falls through to N.
                        if (true.Equals(Obj))
                        {
                            return "Y";
                        }

                        if (false.Equals(Obj))
                        {
                            return "N";
                        }

                        if ("Y".Equals(Obj))
                        {
                            return "Y";
                        }

                        return "N";
                    case PanCommonValueType.Date:
                        // An empty-string object stays empty. Any other object must be a DateTime,
                        // or the cast throws an InvalidCastException. The time of day is dropped,
                        // so FromDBString reads the value back as midnight.
                        return (Obj.Equals("")) ? "" : ((DateTime)Obj).ToString("yyyy-MM-dd");
                    case PanCommonValueType.Decimal:
                        // decimal.ToString depends on the current culture. FromDBString parses
                        // with decimal.Parse under the current culture, so the text round-trips
                        // only when it is written and read under the same culture.
                        return Obj.ToString();
                    case PanCommonValueType.String:
                        return Obj.ToString();
                    case PanCommonValueType.Time:
                        // Keeps whole seconds only, so milliseconds are lost when the value goes
                        // through FromDBString and back.
                        return ((DateTime)Obj).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            return null;
        }

        /// <summary>
        /// Produces the display text for a stored value. For Boolean it expects the stored Y/N text
        /// rather than a bool. It returns null for null or DBNull input and for kinds with no case.
        /// </summary>
        public static string ToShowString(object Obj, PanCommonValueType commonValueType)
        {
            if (!Check.IsNullOrDBNull(Obj))
            {
                switch (commonValueType)
                {
                    case PanCommonValueType.Boolean:
                        // The object's text is compared with "Y" through StringProecss.IsSame. A
                        // match shows 是; every other value shows 否.
                        return (StringProecss.IsSame(Obj.ToString(), "Y", true)) ? "是" : "否";
                    case PanCommonValueType.Date:
                        return ((DateTime)Obj).ToString("yyyy-MM-dd");
                    case PanCommonValueType.Decimal:
                        return Obj.ToString();
                    case PanCommonValueType.String:
                        // Needs a string object; any other type throws an InvalidCastException at
                        // this cast.
                        return (string)Obj;
                    case PanCommonValueType.Time:
                        return ((DateTime)Obj).ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            return null;
        }

        /// <summary>
        /// Inverse of ToDBString: blank text returns null before any parsing is tried.
        /// </summary>
        public static object FromDBString(string DBString, PanCommonValueType commonValueType)
        {

            object returnValue = null;
            if (StringProecss.IsNullOrBlank(DBString)) return returnValue;

            try
            {
                switch (commonValueType)
                {

                    //如果是Boolean类型 值转换为true或false
                    case PanCommonValueType.Boolean:
                        // Text that matches neither Y nor N leaves returnValue null; the method
                        // returns it rather than throwing.
                        if (StringProecss.IsSame(DBString, "Y", true))
                            returnValue = true;
                        if (StringProecss.IsSame(DBString, "N", true))
                            returnValue = false;
                        break;
                    case PanCommonValueType.Date:
                        // ParseExact needs the whole text to match the pattern. A value that also
                        // carries a time part fails here and is rethrown by the catch below.
                        returnValue = DateTime.ParseExact(DBString, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture);
                        break;
                    case PanCommonValueType.Decimal:
                        // decimal.Parse uses the current culture, which matches the text
                        // ToDBString wrote under that same culture.
                        returnValue = decimal.Parse(DBString);
                        break;
                    case PanCommonValueType.String:
                        returnValue = DBString;
                        break;
                    case PanCommonValueType.Time:
                        returnValue = DateTime.ParseExact(DBString, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
                        break;
                }
            }
            catch (Exception)
            {
                // Every parse failure is replaced by a plain Exception naming the input and the
                // kind's MainName. The original exception is not attached as an inner exception.
                throw new Exception("Can not convert " + DBString + " to " + commonValueType.MainName());
            }
            return returnValue;

        }
        #endregion

        /// <summary>
        /// Switches on the lowercased name, so "String" and "STRING" both resolve. Every integer
        /// and floating-point name collapses to Decimal, and "time" and "datetime" both give Time.
        /// </summary>
        public static PanCommonValueType ToPanCommonValueType(string typeName)
        {
            if (!StringProecss.IsNullOrBlank(typeName))
            {
                switch (typeName.ToLower())
                {
                    case "string":
                        return PanCommonValueType.String;
                    case "int":
                    case "long":
                    case "int16":
                    case "int32":
                    case "int64":
                    case "number":
                    case "float":
                    case "decimal":
                    case "double":
                    case "integer":
                    case "longinteger":
                    case "sbyte":
                    case "size":
                        return PanCommonValueType.Decimal;
                    case "time":
                    case "datetime":
                        return PanCommonValueType.Time;
                    case "date":
                        return PanCommonValueType.Date;
                    case "bool":
                    case "boolean":
                        return PanCommonValueType.Boolean;
                }
            }

            // 卡片字段类型的其它写法（同值，ToString可能得到其中任一个）按其首个声明的名称识别
            Type fieldType = typeof(SelvaNo.Base.PanCardFieldType);
            // Enum.IsDefined and Enum.Parse match member names case-sensitively, unlike the switch
            // above. The null check is needed because IsDefined throws an ArgumentNullException
            // for null.
            if (typeName != null && Enum.IsDefined(fieldType, typeName))
            {
                string name = ((Enum)Enum.Parse(fieldType, typeName)).MainName();
                // Recurses only when the main name differs from the input. A name that is already
                // its own main name therefore drops to the throw instead of recursing forever.
                if (name != typeName)
                {
                    return ToPanCommonValueType(name);
                }
            }
           // Blank names, null, and names that neither the switch nor the enum recognises all end
           // here.
           throw new Exception("Unrecognized Type: '" + typeName + "' /r/n " + "should be " + "'string','longinteger','integer','int','decimal','double','float','long','double','size','time','datatime','date','bool','boolean'.");
        }


        /// <summary>
        /// 将typeName转成实际的类型
        /// </summary>
        public static Type ToType(string typeName)
        {
            // Uses the same lowercase name table as ToPanCommonValueType but returns the CLR type.
            // "date", "time", "datetime" and "datatime" all give DateTime. There is no enum
            // fallback, so blank or unknown names throw.
            if (!StringProecss.IsNullOrBlank(typeName))
            {
                switch (typeName.ToLower())
                {
                    case "string":
                        return typeof(string);
                    case "int":
                    case "long":
                    case "int16":
                    case "int32":
                    case "int64":
                    case "number":
                    case "float":
                    case "decimal":
                    case "double":
                    case "integer":
                    case "longinteger":
                    case "sbyte":
                    case "size":
                        return typeof(decimal);
                    case "time":
                    case "datatime":
                    case "datetime":
                    case "date":
                        return typeof(DateTime);
                    case "bool":
                    case "boolean":
                        return typeof(bool);
                }
            }
            throw new Exception("Unrecognized Type: '" + typeName + "' /r/n " + "should be" +
                                "'string','longinteger','integer','int','decimal','double','float','long','double','size','time','datatime','date','bool','boolean'.");

        }

        /// <summary>
        /// Numeric names use decimal.TryParse under the current culture, and the time and date
        /// names use exact patterns. A failed parse stores a message in errorMsg and breaks out to
        /// the single throw at the end.
        /// </summary>
        public static object ConvertTo(string value, string typeName)
        {
            string errorMsg = "";
            if (!StringProecss.IsNullOrBlank(typeName))
            {
                switch (typeName.ToLower())
                {
                    case "string":
                        // The value is returned unchanged, including null.
                        return value;
                    case "int":
                    case "long":
                    case "number":
                    case "float":
                    case "decimal":
                    case "double":
                    case "integer":
                    case "longinteger":
                    case "size":
                        decimal result;
                        if (decimal.TryParse(value, out result))
                        {
                            return result;
                        }
                        else
                        {
                            errorMsg = "Can not convert '" + value + "' to numeric.";
                            break;
                        }
                    case "time":
                    case "datatime":
                    case "datetime":
                        DateTime resultTime;
                        // DateTimeStyles.None allows no leading or trailing whitespace, so padded
                        // text fails the exact pattern.
                        if (DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out resultTime))
                        {
                            return resultTime;
                        }
                        else
                        {
                            errorMsg = "Can not convert '" + value + "' to datetime, formate should be" + "'yyyy-MM-dd HH:mm:ss'.";
                            break;
                        }
                    case "date":
                        DateTime resultDateTime;
                        if (DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out resultDateTime))
                        {
                            return resultDateTime;
                        }
                        else
                        {
                            errorMsg = "Can not convert '" + value + "' to datetime , formate should be " + "'yyyy-MM-dd'.";
                            break;
                        }

                    case "bool":
                    case "boolean":
                        // The text is lowercased first, so "Y", "TRUE" and "1" all give true.
                        // Other words, such as "yes", fall through to the error message.
                        switch (value.ToLower())
                        {
                            case "y":
                            case "true":
                            case "1":
                                return true;
                            case "n":
                            case "false":
                            case "0":
                                return false;
                        }
                        errorMsg = "Can not convert  '" + value + "' to boolean, should be " + "'y' or 'true' or '1'" + "," + "'n' or 'false' or '0'" + ",case-insensitive.";
                        break;

                }
            }
            else
            {
                errorMsg = "Type can not be blank";
            }
            // Reached for failed parses, for a blank type name, and for names that no case
            // matches.
            throw new Exception(errorMsg);
        }

        /// <summary>
        /// Passes the enum's MainName text on. It resolves only if that text matches one of the
        /// case labels once lowercased.
        /// </summary>
        public static object ConvertTo(string value, PanCommonValueType typeName)
        {
            return ConvertTo(value, typeName.MainName());
        }

        /// <summary>
        /// Uses the same cases and patterns as ConvertTo but only reports success. errorMsg is
        /// written only on failure and is left untouched on success, so a reused variable can still
        /// hold an older message.
        /// </summary>
        public static bool CanConvertTo(string value, string typeName, ref string errorMsg)
        {
            if (!StringProecss.IsNullOrBlank(typeName))
            {
                switch (typeName.ToLower())
                {
                    case "string":
                        return true;
                    case "int":
                    case "long":
                    case "number":
                    case "float":
                    case "decimal":
                    case "double":
                    case "integer":
                    case "longinteger":
                    case "size":
                        decimal result;
                        if (decimal.TryParse(value, out result))
                        {
                            return true;
                        }
                        else
                        {
                            errorMsg = "Can not convert '" + value + "' to numeric.";
                            break;
                        }
                    case "time":
                    case "datatime":
                    case "datetime":
                        DateTime resultTime;
                        if (DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out resultTime))
                        {
                            return true;
                        }
                        else
                        {
                            errorMsg = "Can not convert '" + value + "' to datetime, formate should be " + " 'yyyy-MM-dd HH:mm:ss'.";
                            break;
                        }
                    case "date":
                        DateTime resultDateTime;
                        if (DateTime.TryParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out resultDateTime))
                        {
                            return true;
                        }
                        else
                        {
                            errorMsg = "Can not convert  '" + value + "'to datetime, format should be " + " 'yyyy-MM-dd'.";
                            break;
                        }
                    case "bool":
                    case "boolean":
                        switch (value.ToLower())
                        {

                            case "y":
                            case "n":
                            case "true":
                            case "false":
                            case "1":
                            case "0":
                                return true;
                        }
                        errorMsg = "Can not convert '" + value + "'to boolean, should be " + "'y' or 'true' or '1'" + ",should be " + "'n' or 'false' or '0'" + ",case-insensitive.";
                        break;
                }
                // Also reached for type names that no case matches; errorMsg is left as it was in
                // that case.
                return false;
            }
            else
            {
                errorMsg = "Type can not be null";
                return false;
            }
        }

        /// <summary>
        /// Parses a default-value text for a field type name. The type is trimmed and lowercased
        /// first, so " Int " resolves like "int". A null or empty DefaultValue yields null. The
        /// parse calls throw on bad text; CheckDefaultValue tests the same text without throwing.
        /// </summary>
        public static object GetValue(string FieldType, string DefaultValue)
        {
            FieldType = FieldType.Trim().ToLower();
            if (!Check.IsNullOrDBNull(DefaultValue))
            {
                if (DefaultValue.Length != 0)
                {
                    switch (FieldType)
                    {
                        case "string":
                            return DefaultValue;

                        case "size":
                        case "integer":
                        case "decimal":
                        case "number":
                        case "double":
                        case "longinteger":
                        case "float":
                        case "int":
                            // decimal.Parse throws a FormatException for non-numeric text such as
                            // "12a".
                            return decimal.Parse(DefaultValue);

                        case "boolean":
                        case "bool":
                            // bool.Parse accepts only "True" or "False" in any case, plus
                            // surrounding whitespace. It does not accept Y/N or 1/0 the way
                            // ConvertTo does.
                            return bool.Parse(DefaultValue);

                        case "date":
                            // Parses with CurrentUICulture, not the CurrentCulture that
                            // FromDBString and ConvertTo use.
                            return DateTime.ParseExact(DefaultValue, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentUICulture);

                        case "time":
                            return DateTime.ParseExact(DefaultValue, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentUICulture);

                    }
                    // Names that other methods recognise but this switch lacks, such as "long" or
                    // "datetime", return null here.
                    return null;
                }
                else if (FieldType == "FieldType")
                {
                    return "";
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when GetValue would parse the same text without throwing. A null or empty
        /// default counts as valid for any type. A non-empty default for a type name this switch
        /// lacks returns false, although GetValue returns null for it.
        /// </summary>
        public static bool CheckDefaultValue(string FieldType, string DefaultValue)
        {
            FieldType = FieldType.Trim().ToLower();
            if (!Check.IsNullOrDBNull(DefaultValue))
            {
                if (DefaultValue.Length != 0)
                {
                    switch (FieldType)
                    {
                        case "string":
                            return true;

                        case "size":
                        case "integer":
                        case "decimal":
                        case "number":
                        case "double":
                        case "longinteger":
                        case "float":
                        case "int":
                            Decimal d;
                            return Decimal.TryParse(DefaultValue, out d);

                        case "boolean":
                        case "bool":
                            Boolean b = false;
                            // Boolean.TryParse accepts the same texts as bool.Parse in GetValue,
                            // so this check and GetValue agree. The starting values of b, dtDate
                            // and dtTime are overwritten by the out parameter.
                            return Boolean.TryParse(DefaultValue, out b);

                        case "date":
                            DateTime dtDate = DateTime.Now;
                            // NoCurrentDateDefault has no effect here, because both patterns
                            // always contain a date part.
                            return DateTime.TryParseExact(DefaultValue, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentUICulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dtDate);

                        case "time":
                            DateTime dtTime = DateTime.Now;
                            return DateTime.TryParseExact(DefaultValue, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentUICulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dtTime);

                    }
                    return false;
                }
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary> 依据参数commonType信息，得到返回运行时的标准.Net类型。
        /// </summary> 
        public static Type GetRuntimeType(PanCommonValueType commonType, bool isRef)
        {
            // Passes false for isMultiValue, so this overload never returns a list type.
            return GetRuntimeType(commonType, isRef, false);
        }

        /// <summary> 依据参数commonType信息，得到返回运行时的标准.Net类型。
        /// </summary> 
        public static Type GetRuntimeType(PanCommonValueType commonType, bool isRef, bool isMultiValue)
        {
            // Multi-value kinds map to List<T>, and isRef is ignored for them. Boolean has no list
            // form, so it falls through to the final null.
            if (isMultiValue)
            {
                switch (commonType)
                {
                    case PanCommonValueType.Decimal:
                        return typeof(List<decimal>);
                    case PanCommonValueType.String:
                        return typeof(List<string>);
                    case PanCommonValueType.Date:
                    case PanCommonValueType.Time:
                        return typeof(List<DateTime>);
                }
            }
            else
            {
                switch (commonType)
                {
                    case PanCommonValueType.Boolean:
                        // Appending "&" asks Type.GetType for the by-reference type. For example,
                        // "System.Decimal&" gives the same Type as
                        // typeof(decimal).MakeByRefType().
                        return Type.GetType("System.Boolean" + (isRef ? "&" : ""));
                    case PanCommonValueType.Decimal:
                        return Type.GetType("System.Decimal" + (isRef ? "&" : ""));
                    case PanCommonValueType.String:
                        return Type.GetType("System.String" + (isRef ? "&" : ""));
                    case PanCommonValueType.Date:
                    case PanCommonValueType.Time:
                        return Type.GetType("System.DateTime" + (isRef ? "&" : ""));
                }
            }

            // Reached for a multi-value Boolean and for any kind not listed above.
            return null;
        }

        /// <summary>
        /// 得到typeName对应的Convert方法名
        /// </summary>
        public static string GetConvertToMethodName(string typeName)
        {
            // Looks the name up in lowercase. Names that are not listed, such as "bool", "number"
            // or "date", return an empty string. "float" maps to ToSingle.
            switch (typeName.ToLower())
            {
                case "string":
                    return "Convert.ToString";
                case "boolean":
                    return "Convert.ToBoolean";
                case "int":
                    return "Convert.ToInt32";
                case "long":
                    return "Convert.ToInt64";
                case "int16":
                    return "Convert.ToInt16";
                case "sbyte":
                    return "Convert.ToSByte";
                case "int32":
                    return "Convert.ToInt32";
                case "int64":
                    return "Convert.ToInt64";
                case "float":
                    return "Convert.ToSingle";
                case "decimal":
                    return "Convert.ToDecimal";
                case "double":
                    return "Convert.ToDouble";
                case "datetime":
                    return "Convert.ToDateTime";
            }
            return "";
        }

        #region ListToString复合属性序列化为便于存储的字符串，StringToList字符串反序列化为列表

        public static string ListToString(object values, PanCommonValueType valueType)
        {
            // Builds an element of the form <VS Type="..."><V>item</V>...</VS>. The Type attribute
            // holds the kind's MainName in lowercase, which StringToList passes back through
            // ToPanCommonValueType.
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml("<VS></VS>");
            XmlNode rootNode = xDoc.DocumentElement;

            XmlOperateCollection.AddXmlAttribute("Type", valueType.MainName().ToLower(), rootNode, xDoc);

            // Null or DBNull values give only the root element with its Type attribute and no V
            // children.
            if (!Check.IsNullOrDBNull(values))
            {
                switch (valueType)
                {
                    case PanCommonValueType.Date:
                    case PanCommonValueType.Time:
                        {
                            // values must be exactly the list type that GetRuntimeType returns for
                            // the multi-value kind, or the cast throws an InvalidCastException.
                            // Boolean has no case, so only the Type attribute is written for it.
                            List<DateTime> list = (List<DateTime>)values;

                            foreach (DateTime obj in list)
                            {
                                // Each item goes through ToDBString, so Date items lose their time
                                // of day and Time items keep whole seconds.
                                string DBString = ToDBString(obj, valueType);
                                XmlOperateCollection.AddXmlChildNode("V", DBString, rootNode, xDoc);
                            }

                            break;
                        }
                    case PanCommonValueType.Decimal:
                        {
                            List<decimal> list = (List<decimal>)values;

                            foreach (decimal obj in list)
                            {
                                // With "." as the culture's decimal separator, the decimals 1.5
                                // and 2 become two V children with the texts "1.5" and "2".
                                string DBString = ToDBString(obj, valueType);
                                XmlOperateCollection.AddXmlChildNode("V", DBString, rootNode, xDoc);
                            }

                            break;
                        }
                    case PanCommonValueType.String:
                        {
                            List<string> list = (List<string>)values;

                            foreach (string obj in list)
                            {
                                string DBString = ToDBString(obj, valueType);
                                XmlOperateCollection.AddXmlChildNode("V", DBString, rootNode, xDoc);
                            }

                            break;
                        }
                }
            }

            return xDoc.DocumentElement.OuterXml;
        }

        public static string ListToString(object values, string typeName)
        {
            // The name is resolved by ToPanCommonValueType, so an unknown name throws before any
            // XML is built.
            return ListToString(values, ToPanCommonValueType(typeName));
        }


        public static IList StringToList(string xmlString)
        {
            XmlDocument xDoc = new XmlDocument();
            // LoadXml throws an XmlException for malformed text. The root element must carry a
            // Type attribute; otherwise Attributes["Type"] is null and reading its Value throws a
            // NullReferenceException.
            xDoc.LoadXml(xmlString);

            XmlNode rootNode = xDoc.DocumentElement;
            PanCommonValueType valueType = ToPanCommonValueType(rootNode.Attributes["Type"].Value);

            // Only Date, Time, Decimal and String create a list, matching the kinds that
            // ListToString writes children for.
            IList result = null;
            switch (valueType)
            {
                case PanCommonValueType.Date:
                case PanCommonValueType.Time:
                    result = new List<DateTime>();
                    break;
                case PanCommonValueType.Decimal:
                    result = new List<decimal>();
                    break;
                case PanCommonValueType.String:
                    result = new List<string>();
                    break;
            }

            // Every child node is read, whatever its name. Its text is parsed with FromDBString
            // for the root's kind, so the list's element type matches the multi-value type from
            // GetRuntimeType.
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                string DBString = node.InnerText;

                // Adding through the non-generic IList checks the item's type at runtime, so the
                // boxed value from FromDBString must match the list's element type.
                result.Add(ProcessValueType.FromDBString(DBString, valueType));
            }

            return result;
        }

        #endregion
    }

}
