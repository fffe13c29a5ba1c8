using PanServerExternalFunction;

namespace govServerFunction
{
    /// <summary>
    /// 资产服务函数（在PlugInConfiguration中注册的服务函数对象；代码中没有调用它的成员）
    /// </summary>
    public class AssetServerFunction : SyviVo
    {
    }
}
