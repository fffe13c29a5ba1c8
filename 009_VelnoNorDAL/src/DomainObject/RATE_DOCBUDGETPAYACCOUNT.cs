using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_DOCBUDGETPAYACCOUNT 的实体(表 RATE_DOCBUDGETPAYACCOUNT)
    /// </summary>
    [Serializable]
    public class RATE_DOCBUDGETPAYACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
    }
}
