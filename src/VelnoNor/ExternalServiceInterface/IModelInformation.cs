/*
 * Declares one service that returns current user information looked up by name.
 */
namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 系统相关的服务
    /// </summary>
    public interface ModelInformationInterface : ServiceBaseInterface
    {
        string GetCurrentUserInfo(string Name);
    }
}
