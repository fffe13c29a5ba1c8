/*
 * Department record with its code and name, superior department code and name, subordinate
 * department name, staff code and name, an IsOperation flag, OType and notes. Every property
 * except ID and UPDATE_DATE is a string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 MDM_DEPT_MANNUAL 的实体(表 MDM_DEPT_MANNUAL)
    /// </summary>
    [Serializable]
    public class MDM_DEPT_MANNUAL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string DEPT_CODE { get; set; }
        public string DEPT_NAME { get; set; }
        public string IsOperation { get; set; }
        public string Notes { get; set; }
        public string OType { get; set; }
        public string STAFF_CODE { get; set; }
        public string STAFF_NAME { get; set; }
        public string SUBOR_DEPT_NAME { get; set; }
        public string SUPERIOR_DEPT_CODE { get; set; }
        public string SUPERIOR_DEPT_NAME { get; set; }
        public NullableDateTime UPDATE_DATE { get; set; }
    }
}
