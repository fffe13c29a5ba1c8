/*
 * Verifies a PKCS#7 signature by loading it with NetONEX, URL-decoding its embedded content as
 * UTF-8 and comparing the result to the input.
 */
namespace VelnoNor.CA
{
  using System;
  using System.Text;
  using System.Web;

  public class CAVerify_SD : ICAVerify
  {
    public bool VerifyPC(string Input, string Signature, string Certificate)
    {
      NetONEX.PKCS7SigX sig = new NetONEX.PKCS7SigX();
      if (sig.Load(Signature))
      {
        string ct = sig.ContentAsString; //获取原文
        string srcct = HttpUtility.UrlDecode(ct, Encoding.UTF8); //反编码原文
        // The comparison is exact and ordinal. A mismatch, or a signature that fails to load,
        // throws instead of returning false.
        if (srcct == Input)
          return true;
        throw new Exception("加密值解密后不等于原文");
      }
      throw new Exception("得不到原文");
    }

    public bool VerifyAPP(string Input, string Signature, string Certificate)
    {
      return true;
    }
  }
}
