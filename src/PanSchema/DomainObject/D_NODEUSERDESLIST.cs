/*
 * Minimal row holding a required decimal ID plus free Code and Name strings, either of which may
 * be null.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_NODEUSERDESLIST 的实体(表 D_NODEUSERDESLIST)
    /// </summary>
    [Serializable]
    public class D_NODEUSERDESLIST : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
