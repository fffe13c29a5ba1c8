/*
 * Provides null and blank tests, comparison and splitting for strings.
 */
using System;

namespace AlveLix
{
    /// <summary>
    /// 字符串处理
    /// </summary>
    public static class StringProecss
    {
        public static bool IsNullOrBlank(string str)
        {
            // Unlike the expression extension of the same name, this method treats whitespace such
            // as " " as not blank; IsTrimBlankOrNull covers that case.
            return str == null || str.Length == 0;
        }

        public static bool IsTrimBlankOrNull(string str)
        {
            return str == null || str.Trim().Length == 0;
        }

        public static bool IsNullOrDBNull(object obj)
        {
            return Check.IsNullOrDBNull(obj);
        }

        public static bool IsSame(string str1, string str2, bool ignoreCase)
        {
            // Uses culture-sensitive string.Compare, so two nulls compare equal and null sorts
            // before any string.
            return string.Compare(str1, str2, ignoreCase) == 0;
        }

        /// <summary>
        /// 按分隔串拆分（去掉空段，keepEmpty 时保留），空串返回null
        /// </summary>
        public static string[] SplitBy(string str, string separator, bool keepEmpty)
        {
            // Returns null for null or empty input but splits " " normally; "a,,b" gives a and b,
            // or a, empty and b with keepEmpty.
            if (IsNullOrBlank(str)) return null;
            return str.Split(new string[] { separator }, keepEmpty ? StringSplitOptions.None : StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// 按第一个点拆成两段（前缀,名称），无点时前缀为空
        /// </summary>
        public static string[] SplitByOneDot(string str)
        {
            int i = str.IndexOf('.');
            // "A.B.C" splits into "A" and "B.C"; a null string throws.
            return i < 0 ? new string[] { "", str } : new string[] { str.Substring(0, i), str.Substring(i + 1) };
        }
    }
}
