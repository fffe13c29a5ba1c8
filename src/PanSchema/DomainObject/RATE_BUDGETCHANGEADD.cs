/*
 * Holds one RATE_BUDGETCHANGEADD row as properties. Its names are all upper case, unlike the
 * mixed-case names of RATE_BUDGETCHANGEMINUS, which otherwise has a similar set.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETCHANGEADD 的实体(表 RATE_BUDGETCHANGEADD)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETCHANGEADD : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal SHEETPOINTER_XID { get; set; }
        public NullableDecimal TYPE_XID { get; set; }
        public NullableDecimal AMOUNT { get; set; }
        public NullableDecimal BUDGETID { get; set; }
        public NullableDecimal BUDGETORGID { get; set; }
        /// <summary>
        /// ISGOVBUY is an unchecked string. GKORG_XID is a separate nullable decimal.
        /// </summary>
        public string ISGOVBUY { get; set; }
        public NullableDecimal GKORG_XID { get; set; }
    }
}
