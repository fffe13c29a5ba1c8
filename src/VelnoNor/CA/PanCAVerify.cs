/*
 * Picks one ICAVerify provider per process and caches it. CAType parses PanEnvironment.PanCAType
 * and falls back to SDCA if parsing throws. On first use, VerifySignedData builds the matching
 * provider under a lock, then sends each call to the PC or APP check according to verifyType.
 */
namespace VelnoNor.CA
{
  using System;
  using AlveLix;
  using Common.Logging;
  using System.Web;

  public enum CAType
  {
    Undefined = 0,
    SDCA = 1,
    BJCA = 2
  }

  public enum CAVerifyType
  {
    PC = 0,
    APP = 1,
    /// <summary>
    /// The aliases share values, so PKCS7Verify equals PC, and Mobile and TrustPKCS7Verify both
    /// equal APP.
    /// </summary>
    PKCS7Verify = PC,
    Mobile = APP,
    TrustPKCS7Verify = APP
  }

  public interface ICAVerify
  {
    bool VerifyPC(string Input, string Signature, string Certificate);
    bool VerifyAPP(string Input, string Signature, string Certificate);
  }

  public abstract class PanCAVerify
  {
    #region private
    private static readonly ILog LOG = LogManager.GetLogger(typeof(PanCAVerify));
    private static CAType _CAType = CAType.Undefined;
    private static readonly Object _lock = new object();
    private static ICAVerify _ca = null;
    #endregion

    /// <summary>
    /// 获取当前使用的CA密钥提供商类型
    /// </summary>
    public static CAType CAType
    {
      get
      {
        // Undefined means "not read yet", so the setting is parsed once and the result is kept
        // after that.
        if (_CAType == CAType.Undefined)
        {
          try
          {
            _CAType = (CAType)Enum.Parse(typeof(CAType), PanEnvironment.PanCAType);
          }
          catch (Exception e)
          {
            LOG.Fatal("转化CA类型出错,已使用默认SDCA.ERROR:" + e.Message);
            _CAType = CAType.SDCA;
          }
        }
        return _CAType;
      }
    }

    /// <summary>
    /// 验证签名
    /// </summary>
    /// <param name="CertInfo">加密证书</param>
    /// <param name="SignData">待验证签名数据。base64编码，带换行</param>
    /// <param name="InData">需要解密的信息</param>
    /// <returns></returns>
    public static bool VerifySignedData(string CertInfo, string InData, string SignData, CAVerifyType verifyType)
    {
      // The lock means only one provider instance is created when several callers arrive first at
      // the same time.
      lock (_lock)
      {
        if (_ca == null)
        {
          if (CAType == CAType.SDCA)
          {
            _ca = new CAVerify_SD();
          }
          else if (CAType == CAType.BJCA)
          {
            _ca = new CAVerify_BJ();
          }
        }
      }

      // _ca stays null when the parsed type is neither SDCA nor BJCA, for example "Undefined" or a
      // number such as "7", which Enum.Parse accepts. In that case every call throws.
      if (_ca == null)
        throw new Exception("不支持的CA类型：" + _CAType.ToString());

      // Any value other than PC, meaning APP or one of its aliases, goes to VerifyAPP.
      if (verifyType == CAVerifyType.PC)
        return _ca.VerifyPC(InData, SignData, CertInfo);
      else
        return _ca.VerifyAPP(InData, SignData, CertInfo);
    }

  }
}
