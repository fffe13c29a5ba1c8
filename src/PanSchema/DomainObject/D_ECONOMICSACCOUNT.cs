using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_ECONOMICSACCOUNT 的实体(表 D_ECONOMICSACCOUNT)
    /// </summary>
    [Serializable]
    public class D_ECONOMICSACCOUNT : AbstractDomainObject
    {
        /// <summary>
        /// Only the identifier is declared, and an unassigned instance reads 0.
        /// </summary>
        public decimal ID { get; set; }
    }
}
