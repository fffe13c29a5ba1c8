// Stand-in for the BJCA SVS client COM component: verifies a Base64 RSA signature (SHA1withRSA, PKCS#1) of the data with
// the public key of the given Base64 certificate, locally instead of through a BJCA SVS server. 0 = valid.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BJCA_SVS_CLIENTCOMLib
{
    public class BJCASVSEngine : IBJCASVSEngine
    {
        public int VerifySignedData(string base64Cert, string inData, string signValue)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(base64Cert));
                using (RSA rsa = cert.GetRSAPublicKey())
                {
                    return rsa != null && rsa.VerifyData(Encoding.UTF8.GetBytes(inData), Convert.FromBase64String(signValue),
                        HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1) ? 0 : -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
