/*
 * Serializable AbstractDomainObject whose non-key numbers and dates are Nullables types, so a new
 * instance has every reference and time unset and only ID, at 0, holds a value; options such as
 * IsPaused and IsUrge are kept as strings.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHECKDOC 的实体(表 AD_CHECKDOC)
    /// </summary>
    [Serializable]
    public class AD_CHECKDOC : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string CheckTicket { get; set; }
        public NullableDecimal CreateByUserName_xID { get; set; }
        public NullableDecimal CredenceMan_xID { get; set; }
        public string Description { get; set; }
        public NullableDateTime DocCreateTime { get; set; }
        public string DocTableName { get; set; }
        public string DocType { get; set; }
        public NullableDecimal DocumentID { get; set; }
        public NullableDecimal FinanceLeader_xID { get; set; }
        public string IsPaused { get; set; }
        public string IsUrge { get; set; }
        public NullableDateTime LastCheckTime { get; set; }
        public NullableDecimal MainCheckDocID { get; set; }
        public NullableDecimal NextNode_xID { get; set; }
        /// <summary>
        /// TimeOutDays is a NullableDecimal, so fractional values can be stored and an unset value
        /// stays distinct from 0.
        /// </summary>
        public NullableDecimal TimeOutDays { get; set; }
        public NullableDecimal WorkFlow_xID { get; set; }
    }
}
