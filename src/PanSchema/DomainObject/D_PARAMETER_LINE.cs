/*
 * Holds one parameter line: a required decimal ID and a ValueCode string that may be null.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_PARAMETER_LINE 的实体(表 D_PARAMETER_LINE)
    /// </summary>
    [Serializable]
    public class D_PARAMETER_LINE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string ValueCode { get; set; }
    }
}
