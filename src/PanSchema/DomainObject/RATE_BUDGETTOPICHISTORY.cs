/*
 * Holds one history row of tax figures with a bill code, a date and a sheet pointer.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETTOPICHISTORY 的实体(表 RATE_BUDGETTOPICHISTORY)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETTOPICHISTORY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        /// <summary>
        /// BeforeTax, Tax and AfterTax are stored separately. For example, 100 before tax and 13
        /// tax does not fill in AfterTax.
        /// </summary>
        public NullableDecimal AfterTax { get; set; }
        public NullableDecimal BeforeTax { get; set; }
        public string BillCode { get; set; }
        public NullableDateTime InDate { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal Tax { get; set; }
    }
}
