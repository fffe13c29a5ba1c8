/*
 * Payee row with a bank name and number plus the lower-case properties payee and payeecode; C# is
 * case-sensitive, so those exact names must be used.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_PAYEE 的实体(表 D_PAYEE)
    /// </summary>
    [Serializable]
    public class D_PAYEE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BankName { get; set; }
        public string BankNo { get; set; }
        public string payee { get; set; }
        public string payeecode { get; set; }
    }
}
