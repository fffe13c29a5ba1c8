namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 预算服务接口
    /// </summary>
    public interface IBudgetService
    {
    }
}
