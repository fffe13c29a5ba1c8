/*
 * Serializable row object that pairs a required decimal ID with an optional BeforeCLID, which may
 * be left without a value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AFTER_ENGAGECL 的实体(表 AFTER_ENGAGECL)
    /// </summary>
    [Serializable]
    public class AFTER_ENGAGECL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BeforeCLID { get; set; }
    }
}
