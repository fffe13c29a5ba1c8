/*
 * Plain get/set row holder with no logic. It has a decimal ID that defaults to 0, two budget
 * strings, a nullable DocID and InsertDate, and a string IsPaid flag.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_FUNDACCOUNT 的实体(表 RATE_FUNDACCOUNT)
    /// </summary>
    [Serializable]
    public class RATE_FUNDACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BudgetCode { get; set; }
        public string BudgetDoctype { get; set; }
        public NullableDecimal DocID { get; set; }
        public NullableDateTime InsertDate { get; set; }
        public string IsPaid { get; set; }
    }
}
