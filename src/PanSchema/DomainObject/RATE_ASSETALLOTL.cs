/*
 * Holds a two-column row: a decimal ID that reads 0 until set and a nullable AssetNo_xID. The
 * class has no logic.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 RATE_ASSETALLOTL 的实体(表 RATE_ASSETALLOTL)
    /// </summary>
    [Serializable]
    public class RATE_ASSETALLOTL : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal AssetNo_xID { get; set; }
    }
}
