/*
 * Lets a PanCardFieldType or PanExpressionValueType convert itself to the other as an extension
 * call, such as fieldType.PanCardFieldTypeToExpressionValueType(), by forwarding to
 * PanEnumStringType's static converters.
 */
using PanSchemaSimpleExpression;
using SelvaNo.Base;

namespace VelnoNorFunctionExtension
{
    /// <summary>
    /// 卡片字段类型与表达式值类型互转的扩展方法
    /// </summary>
    public static class PanEnumExtension
    {
        public static PanCardFieldType ExpressionValueTypeToPanCardFieldType(this PanExpressionValueType valueType)
        {
            return PanEnumStringType.ExpressionValueTypeToPanCardFieldType(valueType);
        }

        public static PanExpressionValueType PanCardFieldTypeToExpressionValueType(this PanCardFieldType fieldType)
        {
            return PanEnumStringType.PanCardFieldTypeToExpressionValueType(fieldType);
        }
    }
}
