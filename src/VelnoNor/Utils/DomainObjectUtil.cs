/*
 * Turns a short class name into a Type by prefixing a fixed namespace and assembly name and
 * loading it case-insensitively. Results are cached in a static dictionary; every read and write
 * of the cache is done under a lock on it.
 */
using System;
using System.Collections.Generic;

namespace VelnoNor.Utils
{
    /// <summary>
    /// 实体辅助类
    /// </summary>
    public static class DomainObjectUtil
    {
        private const string DOMAINOBJECT_ASSEMBLY = "PanSchema.WebApplication";
        private const string DOMAINOBJECT_NAMESPACE = "PanSchema.DomainObject";
        /// <summary>
        /// Cache of resolved types, keyed by the name exactly as passed, so "Foo" and "foo" get
        /// separate entries even though the lookup ignores case.
        /// </summary>
        private static Dictionary<string, Type> dic = new Dictionary<string, Type>();
        /// <summary>
        /// 根据类名字，创建对象
        /// </summary>
        /// <param name="cardName">名字</param>
        /// <returns>类</returns>
        public static Type GetCardType(string cardName)
        {
            if (String.IsNullOrEmpty(cardName))
            {
                return null;
            }
            // The lock is released while the type is resolved, so two callers may resolve the same
            // name at once; the indexer write further down then just replaces the entry instead of
            // throwing on a duplicate key.
            lock (dic)
            {
                if (dic.ContainsKey(cardName))
                {
                    return dic[cardName];
                }
            }
            String cardNamespace = DOMAINOBJECT_NAMESPACE + "." + cardName;
            // The third argument ignores case, and the second keeps Type.GetType from throwing, so
            // the explicit check below raises the error.
            Type type = Type.GetType(cardNamespace + "," + DOMAINOBJECT_ASSEMBLY, false, true);
            if (type == null)
            {
                throw new ArgumentException("Not Exist This Card:" + cardName);
            }
            else
            {
                lock (dic)
                {
                    dic[cardName] = type;
                }
                return type;
            }
        }

    }
}
