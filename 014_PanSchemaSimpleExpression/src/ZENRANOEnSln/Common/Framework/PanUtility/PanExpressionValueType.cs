namespace PanSchemaSimpleExpression
{
    public enum PanExpressionValueType
    {
        StringExpression,
        DateExpression,
        TimeExpression,
        NumberExpression,
        BoolExpression,
        CommaExpression,
        PlusExpression,
        MinusExpression,
        MultiplyDivideExpression,
        WhetherEqualExpression,
        EqualUnequalExpression,
        AndOrExpression,
        ErrorExpression,
        NullValueExpression,
        NullExpression
    }
}
