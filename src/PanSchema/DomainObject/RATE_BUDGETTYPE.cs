/*
 * Holds a two-property row: a decimal ID that reads 0 until set, and a Name string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETTYPE 的实体(表 RATE_BUDGETTYPE)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETTYPE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string Name { get; set; }
    }
}
