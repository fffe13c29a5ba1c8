// Stand-in for the NetONEX COM component (PKCS7SigX): loads a Base64 PKCS#7 signed message, checks its signature and
// gives the signed content, with .NET's SignedCms.
using System;
using System.Security.Cryptography.Pkcs;
using System.Text;

namespace NetONEX
{
    public class PKCS7SigX
    {
        private string _content;

        /// <summary>载入Base64的PKCS#7签名，签名验证通过时返回true</summary>
        public bool Load(string signature)
        {
            try
            {
                SignedCms cms = new SignedCms();
                cms.Decode(Convert.FromBase64String(signature));
                cms.CheckSignature(true);
                _content = Encoding.UTF8.GetString(cms.ContentInfo.Content);
                return true;
            }
            catch (Exception)
            {
                _content = null;
                return false;
            }
        }

        /// <summary>签名的原文</summary>
        public string ContentAsString { get { return _content; } }
    }
}
