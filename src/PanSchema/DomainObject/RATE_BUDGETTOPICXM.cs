/*
 * Holds one row of three text codes and names plus a decimal ID. XMJointName is stored as given,
 * not built from XMCode and XMName.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_BUDGETTOPICXM 的实体(表 RATE_BUDGETTOPICXM)
    /// </summary>
    [Serializable]
    public class RATE_BUDGETTOPICXM : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string XMCode { get; set; }
        public string XMJointName { get; set; }
        public string XMName { get; set; }
    }
}
