/*
 * Holds one RATE_BUDGETCHANGE header row as plain properties. Property casing is mixed, for
 * example ChangeType_xID beside ANNUAL_XID, and the names are kept exactly as they stand.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETCHANGE 的实体(表 RATE_BUDGETCHANGE)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETCHANGE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal ChangeType_xID { get; set; }
        public NullableDecimal ANNUAL_XID { get; set; }
        public NullableDecimal COMPANY_XID { get; set; }
        public NullableDecimal CREATECODE_XID { get; set; }
        public NullableDecimal GKORG_XID { get; set; }
        /// <summary>
        /// ISMIXBUDGETCHANGE is an unchecked string flag. BillCode is text, with no companion id
        /// property in this class.
        /// </summary>
        public string ISMIXBUDGETCHANGE { get; set; }
        public string BillCode { get; set; }
    }
}
