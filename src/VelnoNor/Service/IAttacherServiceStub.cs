namespace VelnoNor.Service
{
  using AlveLix;

  /// <summary>
  /// Every attachment call takes a PanSession first and returns an int. Deletion is keyed either by
  /// accessory ID or by card name, date mark and file name. The two InsertAttacher overloads
  /// likewise target either a directory ID or a card name, record ID and date mark.
  /// </summary>
  public interface IAttacherServiceStub
  {
    /// <summary>
    /// 删除附件
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="accessoryID"></param>
    /// <returns></returns>
    int DeleteAccessory(PanSession panSession, decimal accessoryID);

    /// <summary>
    /// 删除附件
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CardName"></param>
    /// <param name="DateMark"></param>
    /// <param name="FileName"></param>
    /// <returns></returns>
    int DeleteFromAttacher(PanSession panSession, string CardName, string DateMark, string FileName);

    /// <summary>
    /// 上传附件，用于上传临时目录
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="DirectoryID"></param>
    /// <param name="FileName"></param>
    /// <param name="FilterValue"></param>
    /// <param name="FilterType"></param>
    /// <returns></returns>
    int InsertAttacher(PanSession panSession, string DirectoryID, string FileName, string FilterValue, string FilterType);

    /// <summary>
    /// 上传附件，用于上传临时目录
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="CardName"></param>
    /// <param name="RecordID"></param>
    /// <param name="DateMark"></param>
    /// <param name="FileName"></param>
    /// <param name="FilterValue"></param>
    /// <param name="FilterType"></param>
    /// <returns></returns>
    int InsertAttacher(PanSession panSession, string CardName, string RecordID, string DateMark, string FileName, string FilterValue, string FilterType);
  }

} // namespace VelnoNor.Service
