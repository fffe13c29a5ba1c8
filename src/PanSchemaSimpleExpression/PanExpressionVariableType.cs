/*
 * Names the kind of variable an expression refers to, from Parameter=0 through Other=8.
 */
namespace PanSchemaSimpleExpression
{
    public enum PanExpressionVariableType
    {
        Parameter,
        FieldAlias,
        Field,
        Field_Xid,
        Global,
        Function,
        Operator,
        Exective,
        Other
    }
}
