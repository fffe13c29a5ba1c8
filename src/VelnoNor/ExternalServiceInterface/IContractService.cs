namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 合同服务接口
    /// </summary>
    public interface IContractService
    {
    }
}
