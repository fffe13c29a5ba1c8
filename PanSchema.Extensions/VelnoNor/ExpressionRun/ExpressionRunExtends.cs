/*
 * Supplies two extension predicates for expression functions: one treats null, empty and
 * whitespace-only strings as blank, and the other treats null and DBNull alike.
 */
namespace VelnoNor.ExpressionRun
{
    /// <summary>
    /// 表达式函数用的空值判断扩展方法
    /// </summary>
    public static class ExpressionRunExtends
    {
        /// <summary>
        /// 字符串为null、空或只含空白
        /// </summary>
        public static bool IsNullOrBlank(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// 值为null（含无值的可空类型）或DBNull
        /// </summary>
        public static bool IsNullOrDBNull(this object val)
        {
            return val == null || val is System.DBNull;
        }
    }
}
