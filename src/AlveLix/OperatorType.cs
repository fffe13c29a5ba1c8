namespace AlveLix
{
    /// <summary>
    /// 审批操作人类型
    /// </summary>
    public enum OperatorType
    {
    }
}
