/*
 * Provides string helpers for HTML output. One method escapes text for display in a page, and two
 * methods double or undouble quote characters in attribute values.
 */
using System;

namespace AlveLix
{
    public static class ProcessHtml
    {
        /// <summary>
        /// HTML特殊符号转换
        /// </summary>
        /// <param name="sourceString"></param>
        /// <returns></returns>
        public static string ReplaceKeyWord(string sourceString)
        {
            // Spaces become &nbsp; and a null sourceString throws NullReferenceException here.
            sourceString = sourceString.Replace(" ", "&nbsp;");
            // The angle brackets are escaped before line breaks are turned into <BR>, so the
            // inserted tags stay as markup.
            sourceString = sourceString.Replace("<", "&lt;");
            sourceString = sourceString.Replace(">", "&gt;");
            // \r\n is replaced before a lone \r or \n, so one Windows line break becomes one <BR>,
            // not two.
            sourceString = sourceString.Replace("\r\n", "<BR>");
            sourceString = sourceString.Replace("\r", "<BR>");
            sourceString = sourceString.Replace("\n", "<BR>");
            sourceString = sourceString.Replace("\"", "&quot;");
            sourceString = sourceString.Replace("®", "&reg;");
            sourceString = sourceString.Replace("™", "&trade;");
            sourceString = sourceString.Replace("©", "&copy;");
            return sourceString;
        }

        /// <summary>
        /// Value格式设定
        /// </summary>
        /// <param name="sourceString"></param>
        /// <returns></returns>
        public static string SetPanValueAttribute(string sourceString)
        {
            // Doubles each quote, so a"b becomes a""b. GetPanValueAttribute reverses this.
            return sourceString.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Value格式ValueAttribute取得
        /// </summary>
        /// <param name="attributeValueString"></param>
        /// <returns></returns>
        public static string GetPanValueAttribute(string attributeValueString)
        {
            return attributeValueString.Replace("\"\"", "\"");
        }
    }
}
