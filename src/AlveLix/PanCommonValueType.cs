/*
 * Enumerates five value kinds, each with several alias names that share its number. Because the
 * aliases are equal values, a switch can list only one of them per case, and ToString may return
 * any alias; MainName returns a single name.
 */
namespace AlveLix
{
    /// <summary>
    /// 通用值类型（各处写法不同的成员为同一值）
    /// </summary>
    public enum PanCommonValueType
    {
        Boolean = 0,
        Date = 1,
        Decimal = 2,
        String = 3,
        Time = 4,
        BoolExpression = Boolean,
        CommonBoolType = Boolean,
        PanCvtBoolean = Boolean,
        DateExpression = Date,
        CommonDateType = Date,
        NumberExpression = Decimal,
        CommonNumberType = Decimal,
        Number = Decimal,
        PanCvtFloat = Decimal,
        StringExpression = String,
        CommonStringType = String,
        PanCvtString = String,
        TimeExpression = Time,
        CommonTimeType = Time,
        PanCvtDateTime = Time
    }
}
