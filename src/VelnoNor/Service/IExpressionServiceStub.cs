namespace VelnoNor.Service
{
  using AlveLix;
  using PanSchemaSimpleExpression;

  /// <summary>
  /// 表达式服务方法接口类
  /// 
  /// </summary>
  internal interface IExpressionServiceStub
  {
    /// <summary>描述:运行服务器端表达式
    /// 参数 expression 为表达式
    /// 参数 parameters 为参数
    /// 
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="parameters"></param>
    /// <param name="fieldToValues"></param>
    /// <param name="runType"></param>
    /// <param name="resultValue"></param>
    /// <param name="resultType"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    bool RunServerExpression(string expression, ExpressionRunParameterCollection parameters,
                             FieldToValueCollection fieldToValues,
                             PanExpressionRunType runType, ref object resultValue, ref PanExpressionValueType resultType,
                             ref string message);
  }
}
