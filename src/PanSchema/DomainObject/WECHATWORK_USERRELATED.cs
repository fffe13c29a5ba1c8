/*
 * Plain get/set row holder with no logic. It has a decimal ID that starts at 0, a nullable
 * userCode_xID and a string weChatWorkUserId.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 WECHATWORK_USERRELATED 的实体(表 WECHATWORK_USERRELATED，用户与企业微信账号绑定；属性名同调用方 userCode_xID、weChatWorkUserId)
    /// </summary>
    [Serializable]
    public class WECHATWORK_USERRELATED : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal userCode_xID { get; set; }
        public string weChatWorkUserId { get; set; }
    }
}
