/*
 * Plain get/set row holder with no logic. Besides the decimal ID, which defaults to 0, it has two
 * nullable dates, a nullable TotalAmount and sixteen strings.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_PORTUP 的实体(表 RATE_PORTUP)
    /// </summary>
    [Serializable]
    public class RATE_PORTUP : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BusinessCode { get; set; }
        /// <summary>
        /// BusinessID and DocId are strings here, unlike the decimal ID of the row itself.
        /// </summary>
        public string BusinessID { get; set; }
        public string CostCode { get; set; }
        public string CostName { get; set; }
        public NullableDateTime CreateDate { get; set; }
        public string CreatorCode { get; set; }
        public string CreatorName { get; set; }
        public string DocCode { get; set; }
        public string DocId { get; set; }
        public string DocType { get; set; }
        /// <summary>
        /// ErrorMes and ResFlag are free strings, so this type does not limit their values.
        /// </summary>
        public string ErrorMes { get; set; }
        public NullableDateTime InsertTime { get; set; }
        public string Notes { get; set; }
        public string ResFlag { get; set; }
        public NullableDecimal TotalAmount { get; set; }
        public string TypeCode { get; set; }
        public string TypeName { get; set; }
        public string UnitCode { get; set; }
        public string UnitName { get; set; }
    }
}
