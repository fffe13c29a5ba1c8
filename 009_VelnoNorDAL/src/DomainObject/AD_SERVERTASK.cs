using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_SERVERTASK 的实体(表 AD_SERVERTASK)
    /// </summary>
    [Serializable]
    public class AD_SERVERTASK : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime EditTime { get; set; }
        public string EnableRun { get; set; }
    }
}
