/*
 * Serializable AbstractDomainObject pairing a decimal ID with a description, an ExecuteStatus
 * string and a nullable ExecuteTime that stays unset until a caller assigns it.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHANGECHECKER 的实体(表 AD_CHANGECHECKER)
    /// </summary>
    [Serializable]
    public class AD_CHANGECHECKER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string Des { get; set; }
        public string ExecuteStatus { get; set; }
        public NullableDateTime ExecuteTime { get; set; }
    }
}
