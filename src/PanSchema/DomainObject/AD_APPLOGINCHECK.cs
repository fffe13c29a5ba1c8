/*
 * Serializable AbstractDomainObject whose decimal ID is 0 until assigned, while UserCode_xID and
 * both dates use Nullables types and can be left without a value; Status and IsPushMsg are free
 * strings with no fixed value set here.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_APPLOGINCHECK 的实体(表 AD_APPLOGINCHECK，移动端登录设备鉴权)
    /// </summary>
    [Serializable]
    public class AD_APPLOGINCHECK : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal UserCode_xID { get; set; }
        public string EmNo { get; set; }
        public string EmType { get; set; }
        public string Status { get; set; }
        public NullableDateTime ApplyDate { get; set; }
        public NullableDateTime ConfirmDate { get; set; }
        public string IsPushMsg { get; set; }
    }
}
