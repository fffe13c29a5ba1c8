namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 外部函数服务接口的基接口
    /// </summary>
    public interface ServiceBaseInterface
    {
    }
}
