namespace VelneVo
{
    /// <summary>
    /// runExpression2方法自定义函数（在PlugInConfiguration中注册；代码和函数目录中没有调用它的成员）
    /// </summary>
    public class ExpressionRunAggregationFunction
    {
    }
}
