/*
 * Forms a condition tree: children starts as an empty list, so a leaf needs no null check before
 * it is iterated.
 */
using System.Collections.Generic;

namespace AlveLix
{
    /// <summary>
    /// 结构化查询条件：字段条件，或以 ClauseType（And/Or）连接的子条件
    /// </summary>
    public class QueryFieldData
    {
        public string Name;
        public string Type;
        public string Value;
        public string Operator;
        public string ClauseType;
        public List<QueryFieldData> children = new List<QueryFieldData>();
    }
}
