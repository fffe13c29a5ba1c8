/*
 * Turns an ownership name for a permission factor into an integer code. parse compares the text
 * against four fixed names and returns the matching constant, and returns PAN_UNDEFINED for
 * anything else.
 */
using System;
using System.Security.Cryptography;
using System.Web;

namespace VelnoNor.Utils
{
    /// <summary>
    /// 权限因子隶属
    /// </summary>
    public sealed class BelongTo
    {
        /// <summary>
        /// The codes do not follow declaration order, with card 1, card window 0, role 2 and other
        /// window 3, so callers should compare against the constants by name.
        /// </summary>
        public const int PAN_CARD = 1;

        /// <summary>
        /// 隶属卡片窗口
        /// </summary>
        public const int PAN_CARDWINDOW = 0;

        /// <summary>
        /// 隶属其他窗口
        /// </summary>
        public const int PAN_OTHERWINDOW = 3;

        /// <summary>
        /// 隶属角色
        /// </summary>
        public const int PAN_ROLE = 2;

        /// <summary>
        /// 未定义
        /// </summary>
        public const int PAN_UNDEFINED = -1;


        /// <summary>
        /// 转换成int
        /// </summary>
        /// <param name="belongTo"></param>
        /// <returns></returns>
        public static int parse(string belongTo)
        {
            // Null or empty input skips every comparison and returns -1. Equals here is exact and
            // case-sensitive, so "card" or " Card" also returns -1.
            if (!string.IsNullOrEmpty(belongTo))
            {
                if (belongTo.Equals("CardWindow"))
                {
                    return PAN_CARDWINDOW;
                }
                else if (belongTo.Equals("Card"))
                {
                    return PAN_CARD;
                }
                else if (belongTo.Equals("Role"))
                {
                    return PAN_ROLE;
                }
                else if(belongTo.Equals("OtherWindow"))
                {
                    return PAN_OTHERWINDOW;
                }
            }

            return PAN_UNDEFINED;
        }
    }
}
