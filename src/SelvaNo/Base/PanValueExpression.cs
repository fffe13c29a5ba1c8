namespace SelvaNo.Base
{
    /// <summary>
    /// 字段值表达式
    /// </summary>
    public class PanValueExpression : PanReturnValue
    {
    }
}
