/*
 * Row under SheetPointer_xID that names a user through UserName_xID, with IsLeader kept as a
 * string rather than a boolean.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_BUDGETPROJUSERL 的实体(表 D_BUDGETPROJUSERL)
    /// </summary>
    [Serializable]
    public class D_BUDGETPROJUSERL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string IsLeader { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal UserName_xID { get; set; }
    }
}
