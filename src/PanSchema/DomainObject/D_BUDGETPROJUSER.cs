/*
 * Row keyed by a required decimal ID that ties Annual_xID, Company_xID and FCostsItemLN_xID
 * together; each link may hold no value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_BUDGETPROJUSER 的实体(表 D_BUDGETPROJUSER)
    /// </summary>
    [Serializable]
    public class D_BUDGETPROJUSER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Annual_xID { get; set; }
        public NullableDecimal Company_xID { get; set; }
        public NullableDecimal FCostsItemLN_xID { get; set; }
    }
}
