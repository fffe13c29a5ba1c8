/*
 * Converts between card field types and expression value types, and gives Chinese display labels
 * for each. The numeric card types SMALLINT, INT, FLOAT, DECIMAL and BIGINT all collapse to one
 * number type and one label. The reverse mapping sends numbers back to BIGINT, so a round trip
 * from INT returns BIGINT. Each mapping has a fallback for values without a case: an unknown-type
 * label, ErrorExpression, or STRING.
 */
using System;
using SelvaNo;
using SelvaNo.Base;
namespace PanSchemaSimpleExpression
{
    public static class PanEnumStringType
    {
        /// <summary>
        /// Used by the help tree to label card fields; any field type not listed returns the
        /// unknown-type label.
        /// </summary>
        public static string PanCardFieldTypeToName(PanCardFieldType FieldType)
        {
            switch (FieldType)
            {
                case PanCardFieldType.BOOL:
                    return "是/否";
                case PanCardFieldType.DATETIME:
                    return "日期";
                case PanCardFieldType.SMALLINT:
                // Five numeric types share one label, so the label alone cannot tell integer
                // fields from decimal ones.
                case PanCardFieldType.INT:
                case PanCardFieldType.FLOAT:
                case PanCardFieldType.DECIMAL:
                case PanCardFieldType.BIGINT:
                    return "数字";
                case PanCardFieldType.STRING:
                    return "字符串";
                case PanCardFieldType.TIME:
                    return "时间";
            }
            return "未知类型";
        }

        /// <summary>
        /// Field types without a case map to ErrorExpression.
        /// </summary>
        public static PanExpressionValueType PanCardFieldTypeToExpressionValueType(PanCardFieldType FieldType)
        {
            switch (FieldType)
            {
                case PanCardFieldType.BOOL:
                    return PanExpressionValueType.BoolExpression;

                case PanCardFieldType.DATETIME:
                    return PanExpressionValueType.DateExpression;
                case PanCardFieldType.SMALLINT:
                case PanCardFieldType.INT:
                case PanCardFieldType.FLOAT:
                case PanCardFieldType.DECIMAL:
                case PanCardFieldType.BIGINT:
                    return PanExpressionValueType.NumberExpression;
                case PanCardFieldType.STRING:
                    return PanExpressionValueType.StringExpression;
                case PanCardFieldType.TIME:
                    return PanExpressionValueType.TimeExpression;

            }
            return PanExpressionValueType.ErrorExpression;
        }
        /// <summary>
        /// Not an exact inverse of the method above: NumberExpression always becomes BIGINT, and
        /// every value type without a case, ErrorExpression included, becomes STRING.
        /// </summary>
        public static PanCardFieldType ExpressionValueTypeToPanCardFieldType(PanExpressionValueType expType)
        {
            switch (expType)
            {
                case PanExpressionValueType.BoolExpression:
                    return PanCardFieldType.BOOL;                    
                case PanExpressionValueType.DateExpression:
                    return PanCardFieldType.DATETIME;                    
                // BIGINT is chosen for every number, so a DECIMAL or FLOAT field converted there
                // and back comes out as an integer field type.
                case PanExpressionValueType.NumberExpression:
                    return PanCardFieldType.BIGINT;                    
                case PanExpressionValueType.StringExpression:
                    return PanCardFieldType.STRING;                    
                case PanExpressionValueType.TimeExpression:
                    return PanCardFieldType.TIME;
                default:
                    return PanCardFieldType.STRING;
            }
            
        }

        /// <summary>
        /// Covers operator and structural kinds such as AndOr, comma, plus and minus as well as
        /// data types; anything else falls through to the unknown-type label.
        /// </summary>
        public static string PanExpressionValueTypeToName(PanExpressionValueType ValueType)
        {
            switch(ValueType)
            {
                case PanExpressionValueType.AndOrExpression:
                    return "布尔类型连接";
                case PanExpressionValueType.BoolExpression:
                    return "是/否";
                 case PanExpressionValueType.CommaExpression:
                    return "逗号";
                 case PanExpressionValueType.DateExpression:
                    return "日期";
                 case PanExpressionValueType.EqualUnequalExpression:
                    return "等式/不等式";
                 case PanExpressionValueType.ErrorExpression:
                    return "类型错误";
                 case PanExpressionValueType.MinusExpression:
                    return "减";
                 case PanExpressionValueType.MultiplyDivideExpression:
                    return "乘除";
                    case PanExpressionValueType.NullExpression:
                    return "空";
                case PanExpressionValueType.NullValueExpression:
                    return "空值";
                case PanExpressionValueType.NumberExpression:
                    return "数字";
                    case PanExpressionValueType.PlusExpression:
                    return "加";
                case PanExpressionValueType.StringExpression:
                    return "字符串";
                case PanExpressionValueType.TimeExpression:
                    return "时间";
                case PanExpressionValueType.WhetherEqualExpression:
                    return "大于/小于";
                
            }
            return "未知类型";
        }
    }
}
