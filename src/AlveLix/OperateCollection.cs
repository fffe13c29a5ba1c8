/*
 * Adds strings to a StringCollection, with optional duplicate suppression.
 */
using System.Collections.Specialized;

namespace AlveLix
{
    /// <summary>
    /// 集合操作
    /// </summary>
    public static class OperateCollection
    {
        /// <summary>
        /// 向集合中加入值，noRepeat时已有（ignoreCase比较）则不加
        /// </summary>
        public static void AddCollection(string value, StringCollection collection, bool noRepeat, bool ignoreCase)
        {
            // The duplicate check is a linear scan using IsSame, so with ignoreCase, "Abc" is
            // skipped when "ABC" is already present.
            if (noRepeat)
                foreach (string item in collection)
                    if (StringProecss.IsSame(item, value, ignoreCase)) return;
            collection.Add(value);
        }
    }
}
