using PanServerExternalFunction;

namespace govServerFunction
{
    /// <summary>
    /// 文档状态更新（在PlugInConfiguration中注册的服务函数对象；代码中没有调用它的成员）
    /// </summary>
    public class BDAServerFunction : SyviVo
    {
    }
}
