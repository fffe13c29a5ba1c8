/*
 * Serializable AbstractDomainObject with a nullable OrgID and CreateTime, a Name, and HasDo and
 * Operate strings like those on AD_ORGLOG.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_ORGMANAGE 的实体(表 AD_ORGMANAGE)
    /// </summary>
    [Serializable]
    public class AD_ORGMANAGE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime CreateTime { get; set; }
        public string HasDo { get; set; }
        public string Name { get; set; }
        public string Operate { get; set; }
        public NullableDecimal OrgID { get; set; }
    }
}
