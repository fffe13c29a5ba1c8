using System;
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
            if (!Check.IsNullOrDBNull(obj) && decimal.TryParse(obj.ToString(), out result))
                return result;
            return default(NullableDecimal);
        }
    }
}
