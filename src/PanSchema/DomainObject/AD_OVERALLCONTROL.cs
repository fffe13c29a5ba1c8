/*
 * Serializable AbstractDomainObject with a NullableDecimal BudgetThreshold, which may be unset
 * rather than 0, and an IsAlert flag stored as a string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_OVERALLCONTROL 的实体(表 AD_OVERALLCONTROL)
    /// </summary>
    [Serializable]
    public class AD_OVERALLCONTROL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BudgetThreshold { get; set; }
        public string IsAlert { get; set; }
    }
}
