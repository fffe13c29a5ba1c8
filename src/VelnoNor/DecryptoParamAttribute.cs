/*
 * Before the action runs, the filter replaces every JObject action argument with the result of
 * Decrypto, passing throwOnError true so that undecryptable input stops the request with an
 * exception. Arguments of other types are left as they are. Decrypto is public and static, so it
 * can also be called directly with throwOnError false.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelnoNor.Utils;

namespace VelnoNor
{
    /// <summary>
    /// 解密请求参数。appSettings 中 bEncrypt 为 true 时，前台把参数 JSON 用 RSA 公钥加密后以 {"data":"密文"} 提交，
    /// 这里用 appSettings 中 RSAPrivateKey（XML 格式私钥）解密还原为 JObject；bEncrypt 为 false 时参数原样返回。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class DecryptoParamAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // The keys are copied first because the loop writes back into ActionArguments, and
            // changing a dictionary while enumerating its keys throws.
            foreach (string key in actionContext.ActionArguments.Keys.ToList())
            {
                JObject p = actionContext.ActionArguments[key] as JObject;
                if (p != null)
                {
                    actionContext.ActionArguments[key] = Decrypto(p, true);
                }
            }
            base.OnActionExecuting(actionContext);
        }

        /// <summary>
        /// 解密参数
        /// </summary>
        /// <param name="p">前台提交的参数</param>
        /// <param name="throwOnError">解密失败时是否抛出异常（否则原样返回）</param>
        public static JObject Decrypto(JObject p, bool throwOnError)
        {
            // A missing bEncrypt setting converts to false. A value that is neither true nor false
            // throws FormatException.
            if (p == null || !Convert.ToBoolean(ConfigurationManager.AppSettings.Get("bEncrypt")))
            {
                return p;
            }
            JToken data = p["data"];
            // Only an object whose single property is a string named data is treated as
            // ciphertext; for example, {"data":"...","x":1} passes through unchanged.
            if (p.Count != 1 || data == null || data.Type != JTokenType.String)
            {
                return p;
            }
            string json = RSACryption.RSADecrypt(ConfigurationManager.AppSettings.Get("RSAPrivateKey"), data.ToString());
            JObject result = null;
            try
            {
                // Empty plaintext or text that is not a JSON object leaves result null. Exceptions
                // raised inside RSADecrypt are not caught here and propagate whatever throwOnError
                // is.
                result = string.IsNullOrEmpty(json) ? null : JObject.Parse(json);
            }
            catch (JsonReaderException)
            {
            }
            if (result == null)
            {
                if (throwOnError)
                {
                    throw new Exception("参数解密失败");
                }
                return p;
            }
            return result;
        }
    }
}
