namespace VelnoNor.Service
{
  using AlveLix;

  /// <summary>
  /// Single entry point; the CheckType argument selects the approval operation.
  /// </summary>
  public interface ICheckInfoService
  {
    /// <summary>
    /// 操作审批
    /// </summary>
    /// <param name="CheckType">操作类型</param>
    /// <returns>结果</returns>
    string changCheckInfo(CheckType CheckType);
  }
}
