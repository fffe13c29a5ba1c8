/*
 * Carries one supplier row as plain properties, mostly free text plus a few nullable decimals and
 * dates. It is serializable and keeps no rules between its fields.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 PUR_GOVESUPPLIER 的实体(表 PUR_GOVESUPPLIER)
    /// </summary>
    [Serializable]
    public class PUR_GOVESUPPLIER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BankName { get; set; }
        public string BankNo { get; set; }
        public string BillCode { get; set; }
        /// <summary>
        /// BillCode_xID is independent of the BillCode text, and ProjectName_xID is likewise
        /// independent of ProjectName. Code that changes one must update its partner itself.
        /// </summary>
        public NullableDecimal BillCode_xID { get; set; }
        public NullableDecimal ChargerName_xID { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// CreateDate and InsertSuuTime are nullable, so a new instance has no dates until they are
        /// assigned.
        /// </summary>
        public NullableDateTime CreateDate { get; set; }
        public NullableDateTime InsertSuuTime { get; set; }
        /// <summary>
        /// Invalid, IsEnd and the five asset-kind flags below are unchecked strings, so several can
        /// be set at once or hold any text.
        /// </summary>
        public string Invalid { get; set; }
        public string IsEnd { get; set; }
        public string IsFixedAssets { get; set; }
        public string IsInvisibleAssets { get; set; }
        public string IsMaterial { get; set; }
        public string IsMedicine { get; set; }
        public string IsTranche { get; set; }
        public string Name { get; set; }
        public string OppositeComAddress { get; set; }
        public string OppositeMan { get; set; }
        public string OppositeTele { get; set; }
        public string CharterCode { get; set; }
        public string PostCode { get; set; }
        public string ProjectCode { get; set; }
        public string ProjectName { get; set; }
        public NullableDecimal ProjectName_xID { get; set; }
    }
}
