/*
 * Row describing a node by NodeID, NodeCode and NodeName, placed by LineNumber under
 * SheetPointer_xID and DocID, with AD_CHANGENODECHECKER_LOG held as one string.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 EXT_NODE 的实体(表 EXT_NODE)
    /// </summary>
    [Serializable]
    public class EXT_NODE : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string AD_CHANGENODECHECKER_LOG { get; set; }
        public NullableDecimal DocID { get; set; }
        public NullableDecimal LineNumber { get; set; }
        public string NodeCode { get; set; }
        public NullableDecimal NodeID { get; set; }
        public string NodeName { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
    }
}
