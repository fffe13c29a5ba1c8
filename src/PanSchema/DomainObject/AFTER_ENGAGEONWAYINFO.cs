/*
 * Holds one leg of a trip: origin and arrival place and time, OnWaySpend, the creating user, and
 * links to an AfterEngageCLID and to a before document given by table name and ID.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 After_EngageOnWayInfo 的实体(表 AFTER_ENGAGEONWAYINFO，差旅在途信息)
    /// </summary>
    [Serializable]
    public class AFTER_ENGAGEONWAYINFO : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal AfterEngageCLID { get; set; }
        public string ArrivalPlace { get; set; }
        public NullableDateTime ArrivalTime { get; set; }
        /// <summary>
        /// BeforeDocID and BeforeDocTableName are two independent properties, and nothing in this
        /// class ties one to the other.
        /// </summary>
        public NullableDecimal BeforeDocID { get; set; }
        public string BeforeDocTableName { get; set; }
        public NullableDecimal CreateUserID { get; set; }
        public string DocTableName { get; set; }
        /// <summary>
        /// OnWaySpend is stored on its own; no duration or cost is derived from OriginTime and
        /// ArrivalTime.
        /// </summary>
        public NullableDecimal OnWaySpend { get; set; }
        public string OriginPlace { get; set; }
        public NullableDateTime OriginTime { get; set; }
    }
}
