/*
 * Holds one node row as settable properties with no logic; Id reads 0 until set, while ParentId
 * and RecordId can be left without a value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 ORGANIZATION_NODE 的实体(表 ORGANIZATION_NODE)
    /// </summary>
    [Serializable]
    public class ORGANIZATION_NODE : AbstractDomainObject
    {
        public decimal Id { get; set; }
        public string CardName { get; set; }
        public NullableDecimal ParentId { get; set; }
        public NullableDecimal RecordId { get; set; }
    }
}
