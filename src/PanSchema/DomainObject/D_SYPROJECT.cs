/*
 * Project row with code and name pairs, bank and counterparty contact details, a ChargerName_xID
 * link, an insert time, and the string flags Invalid and IsTranche.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_SYPROJECT 的实体(表 D_SYPROJECT)
    /// </summary>
    [Serializable]
    public class D_SYPROJECT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BankName { get; set; }
        public string BankNo { get; set; }
        public NullableDecimal ChargerName_xID { get; set; }
        public string Code { get; set; }
        public NullableDateTime InsertSuuTime { get; set; }
        public string Invalid { get; set; }
        public string IsTranche { get; set; }
        public string Name { get; set; }
        public string OppositeComAddress { get; set; }
        public string OppositeMan { get; set; }
        public string OppositeTele { get; set; }
        /// <summary>
        /// ProjectCode and ProjectName are separate from Code and Name, and the class copies
        /// nothing between them.
        /// </summary>
        public string ProjectCode { get; set; }
        public string ProjectName { get; set; }
    }
}
