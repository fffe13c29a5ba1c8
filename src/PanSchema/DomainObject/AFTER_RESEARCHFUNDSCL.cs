/*
 * Has the same shape as AFTER_ENGAGECL: a required decimal ID and a BeforeCLID that can be left
 * without a value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AFTER_RESEARCHFUNDSCL 的实体(表 AFTER_RESEARCHFUNDSCL)
    /// </summary>
    [Serializable]
    public class AFTER_RESEARCHFUNDSCL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BeforeCLID { get; set; }
    }
}
