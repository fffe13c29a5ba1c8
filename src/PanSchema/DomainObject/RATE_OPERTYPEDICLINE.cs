/*
 * Plain get/set row holder with no logic. Apart from the decimal ID, which defaults to 0, every
 * column is a nullable decimal whose name ends in _xID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_OPERTYPEDICLINE 的实体(表 RATE_OPERTYPEDICLINE)
    /// </summary>
    [Serializable]
    public class RATE_OPERTYPEDICLINE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal Annual_xID { get; set; }
        public NullableDecimal FCostItemName_xID { get; set; }
        public NullableDecimal FCostsCategory_xID { get; set; }
        public NullableDecimal FinanceAccount_xID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        /// <summary>
        /// Subject_xID and SubjectL_xID are separate columns whose names differ only by the
        /// trailing L.
        /// </summary>
        public NullableDecimal Subject_xID { get; set; }
        public NullableDecimal SubjectL_xID { get; set; }
    }
}
