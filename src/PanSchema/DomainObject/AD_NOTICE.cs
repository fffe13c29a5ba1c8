/*
 * Serializable AbstractDomainObject whose BeginDate, EndDate, OperationDate and PublishTime are
 * NullableDateTime and whose operator, department and publisher references are NullableDecimal, so
 * all of them may stay unset.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_NOTICE 的实体(表 AD_NOTICE)
    /// </summary>
    [Serializable]
    public class AD_NOTICE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        /// <summary>
        /// BeginDate and EndDate are independent values; nothing here keeps BeginDate before
        /// EndDate.
        /// </summary>
        public NullableDateTime BeginDate { get; set; }
        public string BillCode { get; set; }
        public string CreateBySystem { get; set; }
        public string DocType { get; set; }
        public NullableDateTime EndDate { get; set; }
        public string Notice { get; set; }
        public string NoticeType { get; set; }
        public NullableDateTime OperationDate { get; set; }
        public NullableDecimal OperatorCode_xID { get; set; }
        public NullableDecimal OperatorDepartment_xID { get; set; }
        public NullableDecimal PublishMan_xID { get; set; }
        public NullableDateTime PublishTime { get; set; }
        /// <summary>
        /// Sign and CreateBySystem are strings, not booleans, so their accepted values come from
        /// callers.
        /// </summary>
        public string Sign { get; set; }
        public string Theme { get; set; }
        public NullableDecimal RecordID { get; set; }
        public string EventName { get; set; }
        public string EventType { get; set; }
    }
}
