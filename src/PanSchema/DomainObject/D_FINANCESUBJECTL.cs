/*
 * Row under SheetPointer_xID that repeats the flags of D_FINANCESUBJECT, holds FCostsItemLC and
 * FCostsItemLN text, and adds an IsPurBuy flag; every flag is a string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_FINANCESUBJECTL 的实体(表 D_FINANCESUBJECTL)
    /// </summary>
    [Serializable]
    public class D_FINANCESUBJECTL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public string FCostsItemLC { get; set; }
        public string FCostsItemLN { get; set; }
        public string IsInvalid { get; set; }
        public string IsJJG { get; set; }
        public string IsOther { get; set; }
        public string IsPurBuy { get; set; }
        public string IsSJSQ { get; set; }
    }
}
