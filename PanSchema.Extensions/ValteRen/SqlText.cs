/*
 * Doubles single quotes so a value can sit inside a quoted SQL literal; null passes through.
 */
namespace ValteRen
{
    internal static class SqlText
    {
        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        public static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
