using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETREPORTLONE 的实体(表 RATE_BUDGETREPORTLONE)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETREPORTLONE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BillCodeList_xID { get; set; }
    }
}
