/*
 * Describes a filter or return value. Filter nests another instance, and both dictionaries start
 * empty: one maps parameter IDs to values and the other maps window fields to parameter IDs.
 */
using System.Collections.Generic;

namespace AlveLix
{
    /// <summary>
    /// 过滤器/返回值及其参数值
    /// </summary>
    public class ReturnValueDTO
    {
        public string ID;
        public string BelongTo;
        public string FieldName;
        public ReturnValueDTO Filter;
        public Dictionary<string, string> ParameId2Value = new Dictionary<string, string>();
        public Dictionary<string, string> winValueField2ParameId = new Dictionary<string, string>();
    }
}
