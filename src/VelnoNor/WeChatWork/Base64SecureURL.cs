/*
 * Converts between standard Base64 and a URL-safe form by swapping + and / with - and _; Encode
 * also drops the padding and Decode restores it from the length.
 */
using System;

namespace VelnoNor.WeChatWork
{
    /// <summary>
    /// Base64与URL安全格式互转
    /// </summary>
    public class Base64SecureURL
    {
        public Base64SecureURL()
        {
        }

        /// <summary>
        /// 转换为URL安全格式，传到后台时，需要将/用_替换掉
        /// </summary>
        public static string Encode(string text)
        {
            // Every trailing = is trimmed, e.g. "QQ==" becomes "QQ".
            return text.Replace('+', '-').Replace('/', '_').TrimEnd(new char[]
            {
                '='
            });
        }

        /// <summary>
        /// 还原为标准Base64格式
        /// </summary>
        public static string Decode(string secureUrlBase64)
        {
            secureUrlBase64 = secureUrlBase64.Replace('-', '+').Replace('_', '/');
            // Padding is rebuilt from length mod 4: "QQ" (remainder 2) gets ==, remainder 3 gets
            // one =, and remainders 0 and 1 are returned without padding.
            switch (secureUrlBase64.Length % 4)
            {
                case 2:
                    {
                        secureUrlBase64 += "==";
                        break;
                    }
                case 3:
                    {
                        secureUrlBase64 += "=";
                        break;
                    }
            }
            return secureUrlBase64;
        }
    }
}
