namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 菜单服务接口
    /// </summary>
    public interface IMenuService
    {
    }
}
