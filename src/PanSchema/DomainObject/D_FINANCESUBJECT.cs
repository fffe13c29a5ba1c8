/*
 * Finance subject row with FCostsItemC and FCostsItemN text and the string flags IsInvalid, IsJJG,
 * IsOther and IsSJSQ, none of them typed as bool.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_FINANCESUBJECT 的实体(表 D_FINANCESUBJECT)
    /// </summary>
    [Serializable]
    public class D_FINANCESUBJECT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string FCostsItemC { get; set; }
        public string FCostsItemN { get; set; }
        public string IsInvalid { get; set; }
        public string IsJJG { get; set; }
        public string IsOther { get; set; }
        public string IsSJSQ { get; set; }
    }
}
