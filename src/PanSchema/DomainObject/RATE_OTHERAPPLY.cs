/*
 * Minimal row holder with no logic: only a decimal ID, which starts at 0, and a BillCode string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_OTHERAPPLY 的实体(表 RATE_OTHERAPPLY)
    /// </summary>
    [Serializable]
    public class RATE_OTHERAPPLY : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string BillCode { get; set; }
    }
}
