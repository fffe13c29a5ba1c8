/*
 * Lists the three kinds of procedure: server, client and external function.
 */
namespace SelvaNo.Base
{
    /// <summary>
    /// 过程类型
    /// </summary>
    public enum ProcedureType
    {
        Server,
        Client,
        ExternalFunction
    }
}
