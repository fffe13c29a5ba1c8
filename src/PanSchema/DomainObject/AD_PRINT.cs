/*
 * Serializable AbstractDomainObject with a PrintName string, an IsNew string flag and a decimal ID
 * defaulting to 0.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_PRINT 的实体(表 AD_PRINT)
    /// </summary>
    [Serializable]
    public class AD_PRINT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string IsNew { get; set; }
        public string PrintName { get; set; }
    }
}
