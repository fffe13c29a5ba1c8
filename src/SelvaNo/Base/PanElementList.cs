/*
 * Turns a collection of ID strings into a typed array using a lookup supplied by the caller; the
 * ID-list properties of these element types share this step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SelvaNo.Base
{
    /// <summary>
    /// 按 ID 列表取元素
    /// </summary>
    internal static class PanElementList
    {
        /// <summary>
        /// A null collection gives an empty array. Duplicate IDs give duplicate entries. A lookup
        /// result that is null or of another type is skipped, since is T is false for it.
        /// </summary>
        public static T[] Get<T>(StringCollection ids, Func<string, PanElementInterface> getElement)
        {
            List<T> result = new List<T>();
            if (ids != null)
            {
                foreach (string id in ids)
                {
                    object element = getElement(id);
                    if (element is T)
                    {
                        result.Add((T)element);
                    }
                }
            }
            return result.ToArray();
        }
    }
}
