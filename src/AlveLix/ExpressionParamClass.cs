/*
 * Holds one expression parameter as five public fields that the constructor sets together; Param2
 * is the only numeric field.
 */
namespace AlveLix
{
    /// <summary>
    /// 表达式参数（读入元素时转为 PanExpressionParam）
    /// </summary>
    public class ExpressionParamClass
    {
        public string ParamType;
        public string Param1;
        public decimal Param2;
        public string Param3;
        public string ValueType;

        public ExpressionParamClass(string paramType, string param1, decimal param2, string param3, string valueType)
        {
            ParamType = paramType;
            Param1 = param1;
            Param2 = param2;
            Param3 = param3;
            ValueType = valueType;
        }
    }
}
