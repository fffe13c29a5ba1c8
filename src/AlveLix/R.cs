/*
 * Builds uniform response dictionaries holding Code ("S" for success, "E" for error), Message and
 * Result. Extra keys can be added through Put only while Result is null.
 */
using System;
using System.Collections.Specialized;

namespace AlveLix
{
    /// <summary>
    ///  封装设计标准的返回对象
    /// </summary>
    public class R : HybridDictionary
    {
        public R() { }

        public static R Success()
        {
            return Success(null);
        }

        public static R Success(object Result)
        {
            R r = new R();
            r.Add("Code", "S");
            r.Add("Message", "");
            r.Add("Result", Result);
            return r;
        }

        public static R Error(String msg, object errObj = null)
        {
            R r = new R();
            r.Add("Code", "E");
            r.Add("Message", msg);
            r.Add("Result", errObj);

            return r;
        }

        public R Put(String key, Object value)
        {
            // Put works on Success() because Result is null there. Add throws on a duplicate key,
            // such as a second Code.
            if (this["Result"] != null) { throw new Exception("Put 与 Result 不能同时使用"); }
            this.Add(key, value);
            return this;
        }
    }
}
