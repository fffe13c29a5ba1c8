/*
 * A thin static wrapper over the ASP.NET application cache, HttpRuntime.Cache, so every caller in
 * the process shares one store keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;

namespace VelnoNor.Utils
{
    public class CacheUtil
    {
        public static object Get(string key)
        {
            return HttpRuntime.Cache.Get(key);
        }

        /// <summary>
        /// An entry gets either absolute or sliding expiry, never both. With isAbsulute true it
        /// expires the given seconds after now, one hour by default; with false it expires after
        /// that many seconds without access. Insert replaces any entry already stored under the
        /// key.
        /// </summary>
        public static void Set(string key, object value, double seconds = 3600, bool isAbsulute = true)
        {
            Set(key, value, null, isAbsulute ? DateTime.Now.AddSeconds(seconds) : Cache.NoAbsoluteExpiration, isAbsulute ? Cache.NoSlidingExpiration : TimeSpan.FromSeconds(seconds), CacheItemPriority.Normal, null);
        }

        public static void Set(string key, object value, CacheDependency cacheDependency, DateTime dateTime, TimeSpan timeSpan, CacheItemPriority cacheItemPriority, CacheItemRemovedCallback cacheItemRemovedCallback)
        {
            HttpRuntime.Cache.Insert(key, value, cacheDependency, dateTime, timeSpan, cacheItemPriority, cacheItemRemovedCallback);
        }

        public static void Remove(string key)
        {
            HttpRuntime.Cache.Remove(key);
        }

        /// <summary>
        /// Each key is removed in turn, and a key that is not in the cache is simply skipped by
        /// Cache.Remove; a null collection throws when enumerated.
        /// </summary>
        public static void RemoveAll(ICollection<string> keys)
        {
            foreach(string key in keys)
            {
                Remove(key);
            }
        }
    }
}
