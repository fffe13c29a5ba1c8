namespace PanSchemaSimpleExpression
{
    public enum PanExpressionRunType
    {
        DB,
        DBWhere,
        Client,
        Server
    }
}
