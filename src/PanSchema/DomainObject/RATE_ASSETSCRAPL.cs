/*
 * Has the same two properties and types as RATE_ASSETALLOTL. The two classes share no code, so a
 * change to one does not reach the other.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_ASSETSCRAPL 的实体(表 RATE_ASSETSCRAPL)
    /// </summary>
    [Serializable]
    public class RATE_ASSETSCRAPL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal AssetNo_xID { get; set; }
    }
}
