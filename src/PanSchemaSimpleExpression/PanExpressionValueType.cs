/*
 * Classifies an expression's value or operator kind. The fifteen primary members take the values 0
 * through 14, and every later name is an alias of one of them.
 */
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
        NullExpression,

        // 调用方使用的其它写法（同值）
        String = StringExpression, STRING = StringExpression, Character = StringExpression, 文本 = StringExpression, BINARY = StringExpression,
        Number = NumberExpression, NUMBER = NumberExpression, Numeric = NumberExpression, Decimal = NumberExpression, Float = NumberExpression, IntegerType = NumberExpression, 数值 = NumberExpression,
        Boolean = BoolExpression, BOOLEAN = BoolExpression, Logical = BoolExpression, 布尔 = BoolExpression,
        Date = DateExpression, DateTime = DateExpression, 时间 = DateExpression,
        Time = TimeExpression, TIME = TimeExpression, 货币 = TimeExpression,
        并且 = AndOrExpression,
        /// <summary>
        /// UnKnown maps to NullValueExpression, while Unknown on the next line maps to
        /// NullExpression, even though the two names differ only in letter case.
        /// </summary>
        UnKnown = NullValueExpression,
        Null = NullExpression, NullType = NullExpression, Void = NullExpression, Object = NullExpression, Unknown = NullExpression, ivtNone = NullExpression
    }
}
