namespace AlveLix
{
    /// <summary>
    /// 单据查询限制：日期范围（DatePeriodType 名）、操作类型（PanReceiptOperationType 名）
    /// </summary>
    public class DocLimitData
    {
        /// <summary>
        /// Both fields hold enum names as text, not numbers, and start empty rather than null.
        /// </summary>
        public string DatePeriod = "";
        public string OperateType = "";
    }
}
