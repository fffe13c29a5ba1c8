/*
 * Operation kinds for a receipt; Preparation is 0 and therefore the default.
 */
namespace SelvaNo.Base
{
    /// <summary>
    /// 单据操作类型
    /// </summary>
    public enum PanReceiptOperationType
    {
        Preparation,
        Modify,
        Audit,
        ReAudit
    }
}
