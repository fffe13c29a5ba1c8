/*
 * Declares loading of card windows, sheet windows and document types from the database.
 */
namespace VelnoNor.Server
{
  /// <summary>
  /// 从数据库加载模型（卡片窗口、表单窗口、单据类型）的服务接口
  /// </summary>
  public interface IModelService
  {
    bool initCardWindowFromDB();

    bool initCardWindowFromDB(string cardWindowName);

    bool initSheetWindowFromDB(string sheetWindowName);

    bool LoadDocTypeFormDB();
  }
}
