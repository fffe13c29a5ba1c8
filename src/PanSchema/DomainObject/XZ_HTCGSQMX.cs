/*
 * Minimal row holder with no logic. It has a decimal ID that starts at 0 and two nullable decimal
 * columns, PurBillCode_xID and SheetPointer_xID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 XZ_HTCGSQMX 的实体(表 XZ_HTCGSQMX)
    /// </summary>
    [Serializable]
    public class XZ_HTCGSQMX : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal PurBillCode_xID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
