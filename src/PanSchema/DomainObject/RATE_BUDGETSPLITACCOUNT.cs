/*
 * Holds one RATE_BUDGETSPLITACCOUNT row: a string IsSplit flag and two nullable ids, with no logic
 * tying the flag to the ids.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETSPLITACCOUNT 的实体(表 RATE_BUDGETSPLITACCOUNT)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETSPLITACCOUNT : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string IsSplit { get; set; }
        public NullableDecimal SplitID_xID { get; set; }
        public NullableDecimal TransferID_xID { get; set; }
    }
}
