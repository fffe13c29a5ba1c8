namespace VelnoNor.Service
{
  using System.Collections.Generic;
  using System.Web.SessionState;
  using AlveLix;

  /// <summary>
  /// Login hands back the PanSession through an out parameter, which any normal return must assign.
  /// Logout alone takes the ASP.NET HttpSessionState and an IP string instead of a PanSession.
  /// </summary>
  public interface IAuthorityServiceStub
  {

    /// <summary>
    /// 
    /// </summary>
    /// <param name="usercode"></param>
    /// <param name="password"></param>
    /// <param name="session"></param>
    /// <returns></returns>
    bool Login(string usercode, string password, out PanSession session);


    /// <summary>
    /// 
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="oldPwd"></param>
    /// <param name="newPwd"></param>
    /// <returns></returns>
    bool ChangePassword(PanSession panSession, string oldPwd, string newPwd);

    /// <summary>
    /// 退出系统
    /// </summary>
    /// <param name="session">会话</param>
    /// <param name="ip">IP</param>
    void Logout(HttpSessionState session, string ip);

    /// <summary>
    /// been used in server executive function.
    /// </summary>
    /// <param name="UserSession"></param>
    /// <returns></returns>
    Dictionary<string, object> GetSessionValue(PanSession UserSession);
  }
} // namespace VelnoNor.Service
