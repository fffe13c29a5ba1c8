/*
 * Lists where an expression runs. There are four distinct values, DB=0, DBWhere=1, Client=2 and
 * Server=3, and every other member is an alias of one of them.
 */
namespace PanSchemaSimpleExpression
{
    public enum PanExpressionRunType
    {
        DB,
        DBWhere,
        Client,
        Server,

        // 调用方使用的其它写法（同值）
        SQLExp = DB, Sql = DB,
        ClientExp = Client, ClientLineChange = Client,
        /// <summary>
        /// Since many names share one value, ToString on Server returns only one of those names.
        /// </summary>
        ServerExp = Server, SERVERFUNCTION = Server, Server_BizFunc = Server, SideExpression = Server, RunDocSideExpression = Server,
        InterfaceExpress = Server, ReportCellExression = Server, 解析表达式 = Server
    }
}
