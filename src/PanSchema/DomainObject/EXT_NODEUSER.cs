/*
 * Row under SheetPointer_xID at a LineNumber that names one user three ways: UserID, UserCode and
 * UserName. This class does not keep the three consistent.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 EXT_NODEUSER 的实体(表 EXT_NODEUSER)
    /// </summary>
    [Serializable]
    public class EXT_NODEUSER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal LineNumber { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public string UserCode { get; set; }
        public NullableDecimal UserID { get; set; }
        public string UserName { get; set; }
    }
}
