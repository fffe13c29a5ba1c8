/*
 * Gathers small value helpers: null checks built on Check, lenient decimal conversion and enum
 * naming.
 */
using System;
using System.Reflection;
using Nullables;

namespace AlveLix
{
    /// <summary>
    /// 常用值处理
    /// </summary>
    public static class Extends
    {
        public static bool IsNotNullAndDBNull(object obj)
        {
            return !Check.IsNullOrDBNull(obj);
        }

        /// <summary>
        /// 转为数值，不能转换时为空
        /// </summary>
        public static NullableDecimal TryToDecimal(object obj)
        {
            decimal result;
            // Parsing uses the value's ToString under the current culture; null, DBNull or
            // unparsable text all give an empty NullableDecimal instead of throwing.
            if (!Check.IsNullOrDBNull(obj) && decimal.TryParse(obj.ToString(), out result))
                return result;
            return default(NullableDecimal);
        }

        /// <summary>
        /// 枚举值的名称：同值的几种写法中取首先声明的名称（Enum.ToString 在同值的成员中得到哪一个不确定）
        /// </summary>
        public static string MainName(this Enum value)
        {
            // Returns the name of the first public static field whose value equals the argument; a
            // value that matches no member falls back to ToString.
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetValue(null).Equals(value))
                    return field.Name;
            }
            return value.ToString();
        }
    }
}
