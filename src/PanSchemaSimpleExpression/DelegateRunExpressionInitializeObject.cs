/*
 * Declares the callback signature that takes a RunExpression and an object instance.
 */
namespace PanSchemaSimpleExpression
{
    public delegate void DelegateRunExpressionInitializeObject(RunExpression runExp, object instanceObj);
}
