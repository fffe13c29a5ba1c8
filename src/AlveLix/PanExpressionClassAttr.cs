using System;

namespace AlveLix
{
    /// <summary>
    /// 标记自定义表达式函数类（PanSchemaHttpModule 据此注册其表达式函数）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PanExpressionClassAttr : Attribute
    {
    }
}
