/*
 * Serializable AbstractDomainObject that stores a DocID and NodeID together with a RelID, RelCode
 * and RelName triple, a UserID, UserCode and UserName triple, and a TypeName; every ID except the
 * key is NullableDecimal and may be unset.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_CHANGENODECHECKER_LOG 的实体(表 AD_CHANGENODECHECKER_LOG)
    /// </summary>
    [Serializable]
    public class AD_CHANGENODECHECKER_LOG : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal DocID { get; set; }
        public NullableDecimal NodeID { get; set; }
        public string RelCode { get; set; }
        public NullableDecimal RelID { get; set; }
        public string RelName { get; set; }
        public string TypeName { get; set; }
        public string UserCode { get; set; }
        public NullableDecimal UserID { get; set; }
        public string UserName { get; set; }
    }
}
