/*
 * Converts between typed values and strings.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;

namespace AlveLix
{
    /// <summary>
    /// 值与字符串的互转（系统参数、单据行数据转表达式值）
    /// </summary>
    public static class TransferValue
    {
        public static object FromString(TransferValueType valueType, string value)
        {
            switch (valueType)
            {
                case TransferValueType.Decimal:
                    // Blank text gives 0; otherwise parsing uses the invariant culture, so "1.5"
                    // reads as 1.5 on any server and malformed text throws.
                    return StringProecss.IsTrimBlankOrNull(value) ? 0m : decimal.Parse(value, CultureInfo.InvariantCulture);
                case TransferValueType.XmlRow:
                    // Reads the XML into a new DataSet and returns the first row of the first
                    // table, or null when the text is blank or holds no rows.
                    if (StringProecss.IsTrimBlankOrNull(value)) return null;
                    DataSet ds = new DataSet();
                    ds.ReadXml(new StringReader(value));
                    return (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) ? ds.Tables[0].Rows[0] : null;
                default:
                    // String and IntlString pass the text through unchanged, turning null into an
                    // empty string.
                    return value ?? "";
            }
        }

        /// <summary>
        /// 数据库值转字符串：空为""，布尔为Y/N，日期为yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string ToString(TransferValueType valueType, object value)
        {
            // valueType is ignored: the value's runtime type picks the format, and other values
            // use invariant formatting, so 1.5m becomes "1.5".
            if (Check.IsNullOrDBNull(value)) return "";
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            if (value is bool) return ((bool)value) ? "Y" : "N";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
