/*
 * Serializable AbstractDomainObject with a nullable ExecuteTime; WorkFlowID is a plain decimal, so
 * it cannot be left empty and reads 0 until assigned.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHANGENODECHECKER 的实体(表 AD_CHANGENODECHECKER)
    /// </summary>
    [Serializable]
    public class AD_CHANGENODECHECKER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDateTime ExecuteTime { get; set; }
        public decimal WorkFlowID { get; set; }
    }
}
