using System;

namespace AlveLix
{
    /// <summary>
    /// 标记插件类（PanSchemaHttpModule 据此注册其插件函数）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PanPluginClassAttr : Attribute
    {
    }
}
