/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, a nullable
 * CreateDate, menu strings, and nullable MenuItemId and UserId.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 WORKHELPINFO 的实体(表 WORKHELPINFO)
    /// </summary>
    [Serializable]
    public class WORKHELPINFO : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime CreateDate { get; set; }
        /// <summary>
        /// IsPrefix is a string flag, not a bool.
        /// </summary>
        public string IsPrefix { get; set; }
        public string MenuCode { get; set; }
        public string MenuExecutiveid { get; set; }
        public NullableDecimal MenuItemId { get; set; }
        public NullableDecimal UserId { get; set; }
    }
}
