/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, nullable BBID
 * and Man_xID, a nullable XGDate, and string columns including TableName and Type.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_YSBBSJDZB 的实体(表 RATE_YSBBSJDZB)
    /// </summary>
    [Serializable]
    public class RATE_YSBBSJDZB : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BBID { get; set; }
        public string BillCode { get; set; }
        /// <summary>
        /// ContenH and ContenQ are plain strings, and their spelling must be kept as written.
        /// </summary>
        public string ContenH { get; set; }
        public string ContenQ { get; set; }
        public NullableDecimal Man_xID { get; set; }
        public string TableName { get; set; }
        public string Type { get; set; }
        public NullableDateTime XGDate { get; set; }
    }
}
