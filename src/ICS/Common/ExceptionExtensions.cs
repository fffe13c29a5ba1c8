/*
 * Turns an exception into one text: its own ToString output, plus, when it is a
 * ReflectionTypeLoadException, the text of each non-null loader exception on a new line.
 */
using System;
using System.Reflection;
using System.Text;

namespace ICS.Common
{
    /// <summary>
    /// 异常的完整描述（含内部异常、类型加载异常）
    /// </summary>
    public static class ExceptionExtensions
    {
        public static string ToFullString(this Exception e)
        {
            StringBuilder sb = new StringBuilder(e.ToString());
            ReflectionTypeLoadException loadException = e as ReflectionTypeLoadException;
            // Any other exception type yields just e.ToString().
            if (loadException != null)
                foreach (Exception loaderException in loadException.LoaderExceptions)
                    if (loaderException != null) sb.AppendLine().Append(loaderException.ToString());
            return sb.ToString();
        }
    }
}
