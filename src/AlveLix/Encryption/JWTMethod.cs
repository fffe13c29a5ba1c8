/*
 * Issues and checks HS256 JSON Web Tokens. A payload is serialised to JSON, joined to a fixed
 * header as base64url text, and signed with an HMAC keyed by a configured secret. Decoding
 * recomputes the signature over the first two segments and deserialises the payload only when it
 * matches.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace AlveLix.Encryption
{
    /// <summary>
    /// JWT（HS256）令牌，密钥取 appSettings 中的 JWTSecret
    /// </summary>
    public static class JWTMethod
    {
        private static string Sign(string data)
        {
            // The secret is read on every call, so Encode and Decode both throw when it is absent.
            string secret = ConfigurationManager.AppSettings["JWTSecret"];
            if (string.IsNullOrEmpty(secret)) throw new Exception("未配置JWTSecret");
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
            {
                return ToBase64Url(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        private static string ToBase64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            // Restores the padding that ToBase64Url strips: a 6-character segment gets two '=' and
            // an 8-character segment gets none.
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        public static string Encode<T>(T payload)
        {
            string data = ToBase64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "."
                + ToBase64Url(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload)));
            return data + "." + Sign(data);
        }

        /// <summary>
        /// 验证签名并取出内容，失败时返回默认值，message 为原因
        /// </summary>
        public static T Decode<T>(string token, out string message)
        {
            message = "";
            // A null token becomes an empty string, which splits into one part and fails the
            // three-part check.
            string[] parts = (token ?? "").Split('.');
            if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2])
            {
                message = "令牌无效";
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
        }
    }
}
