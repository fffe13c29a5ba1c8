using System;
using System.Web;

/// <summary>
/// 创建 Base64 类
/// </summary>
public class Base64SecureURL
{
    public static string Encode(string text)
    {
        // 把 Base64 中的 +/= 替换成 URL 中可用的 -_
        // 因为末尾的 = 不需要所以删掉末尾的 = 。
        return text.Replace('+', '-').Replace('/', '_').TrimEnd('=');
    }

    public static string Decode(string secureUrlBase64)
    {
        String urlBase64 = secureUrlBase64.Replace('-', '+').Replace('_', '/');
        // Restores the padding Encode trimmed, e.g. length 6 gets "==" to reach 8; a remainder of
        // 0 needs none.
        switch (urlBase64.Length % 4)
        {
            case 2: urlBase64 += "=="; break;
            case 3: urlBase64 += "="; break;
        }
        return urlBase64;
    }
} 
