using PanServerExternalFunction;

namespace govServerFunction
{
    /// <summary>
    /// 资产入库（在PlugInConfiguration中注册的服务函数对象；代码中没有调用它的成员）
    /// </summary>
    public class AssetManager : SyviVo
    {
    }
}
