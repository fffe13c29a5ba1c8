using PanServerExternalFunction;

namespace SpecifyCheckUser
{
    /// <summary>
    /// 指定审批人（在PlugInConfiguration中注册的服务函数对象；代码中没有调用它的成员）
    /// </summary>
    public class CheckUser : SyviVo
    {
    }
}
