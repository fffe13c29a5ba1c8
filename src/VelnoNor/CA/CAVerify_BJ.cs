/*
 * Checks a signature with the BJCA SVS COM engine. Both the PC and APP entry points share one
 * routine, which returns true only when the engine returns 0. On any other code it logs the code,
 * original data, signature and certificate under "CA" and returns false.
 */
namespace VelnoNor.CA
{
  using System.Web;

  class CAVerify_BJ : ICAVerify
  {
    public bool VerifyPC(string Input, string Signature, string Certificate)
    {
      return VerifySignedData_BJ(Input, Signature, Certificate);
    }

    public bool VerifyAPP(string Input, string Signature, string Certificate)
    {
      return VerifySignedData_BJ(Input, Signature, Certificate);
    }

    /// <summary>
    /// 验证签名
    /// </summary>
    /// <param name="dataVal">需要解密的信息</param>
    /// <param name="signData">待验证签名数据。base64编码，带换行。</param>
    /// <param name="userCert">签名方的签名证书，base64编码，带换行</param>
    /// <returns>验证签名成功与否。true 验证签名成功， false 验证签名失败</returns>
    private bool VerifySignedData_BJ(string dataVal, string signData, string userCert)
    {
      BJCA_SVS_CLIENTCOMLib.BJCASVSEngine ezCert = new BJCA_SVS_CLIENTCOMLib.BJCASVSEngine();
      // The engine takes its arguments in a different order from this method: certificate first,
      // then original data, then signature.
      int iRet = ((BJCA_SVS_CLIENTCOMLib.IBJCASVSEngine)ezCert).VerifySignedData(userCert, dataVal, signData);
      if (0 == iRet)
      {
        return true;
      }
      else
      {
        // The logged text includes the full certificate and signature.
        AlveLix.LogHelper.TextLogger.WriteLog("CA", "加密失败：" + iRet.ToString() + "\r\n原值：" + dataVal + "\r\n 加密值：" + signData + "\r\n 证书" + userCert);
        return false;
      }
    }
  }

}
