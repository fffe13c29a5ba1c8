using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_FINANCESUBJECTL 的实体(表 D_FINANCESUBJECTL)
    /// </summary>
    [Serializable]
    public class D_FINANCESUBJECTL : AbstractDomainObject
    {
        public decimal ID { get; set; }
    }
}
