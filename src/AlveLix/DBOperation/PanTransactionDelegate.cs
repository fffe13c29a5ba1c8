namespace AlveLix.DBOperation
{
    /// <summary>
    /// 在事务中执行的处理（DBOperationInterface.ExecTx）
    /// </summary>
    public delegate object PanTransactionDelegate(params object[] inputParams);
}
