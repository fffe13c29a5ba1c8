using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 C_BUDGETCONFIG 的实体(表 C_BUDGETCONFIG)
    /// </summary>
    [Serializable]
    public class C_BUDGETCONFIG : AbstractDomainObject
    {
        /// <summary>
        /// Only the identifier is declared here, and a new instance holds 0.
        /// </summary>
        public decimal ID { get; set; }
    }
}
