namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 表单相关的服务
    /// </summary>
    public interface SheetInterface : ServiceBaseInterface
    {
    }
}
