namespace VelnoNor.Service
{
  using AlveLix;

  /// <summary>
  /// System administration for roles and their permissions: menus, function permissions, operation
  /// permissions and data permissions. Every method takes the caller's PanSession first and returns
  /// a string. The Save methods take a single XML string describing the changes instead of typed
  /// arguments. GetDownList builds a list from any table name and its ID and name field names
  /// passed in by the caller.
  /// </summary>
  public interface ISysFuncServiceStub
  {

    /// <summary>
    /// 获取角色XML
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psMenuID"></param>
    /// <returns></returns>
    string GetAllRoleListXML(PanSession panSession, string psMenuID);

    /// <summary>
    /// 取得角色的菜单XML
    /// </summary>
    /// <param name="psRoleID"></param>
    /// <returns></returns>
    string GetMenuXML(PanSession panSession, string psRoleID);

    /// <summary>
    /// 保存角色的菜单,psXML记录角色对菜单的操作信息
    /// </summary>
    /// <param name="psXML"></param>
    /// <returns></returns>
    string SaveRoleMenu(PanSession panSession, string psXML);

    /// <summary>
    /// 取得某个角色的子角色
    /// </summary>
    /// <param name="psRoleID"></param>
    /// <returns></returns>
    string GetAllChildRole(PanSession panSession, string psRoleID);

    /// <summary>
    /// 获取一个角色的功能权限
    /// 功能权限 系统管理
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psRoleID"></param>
    /// <returns></returns>
    string GetAllFunctionPurview(PanSession panSession, string psRoleID);

    /// <summary>
    /// 获取一个功能权限的可行操作
    /// 功能权限 系统管理
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psExecutive"></param>
    /// <returns></returns>
    string GetFunctionPurviewByExecutive(PanSession panSession, string psExecutive);

    /// <summary>
    /// 保存角色的功能权限 系统管理
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psXML"></param>
    /// <returns></returns>
    string SaveFunctionPurview(PanSession panSession, string psXML);

    /// <summary>
    /// 获取一个角色的已有的操作权限
    /// 操作权限 系統管理
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psRoleID"></param>
    /// <returns></returns>
    string GetOperationPurviewList(PanSession panSession, string psRoleID);

    /// <summary>
    /// 获取一个窗口的已有的权限
    /// 操作权限 系統管理
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psWindow"></param>
    /// <returns></returns>
    string GetOperationPurviewByWindow(PanSession panSession, string psWindow);

    /// <summary>
    /// 保存角色的操作权限 系统管理
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psXML"></param>
    /// <returns></returns>
    string SaveOperationPurview(PanSession panSession, string psXML);

    /// <summary>
    /// 获取一个角色对数据权限中的可操作因子
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psRoleID"></param>
    /// <param name="psFactor"></param>
    /// <returns></returns>
    string GetDataPurview(PanSession panSession, string psRoleID, string psFactor);

    /// <summary>
    /// 保存数据权限
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psXML"></param>
    /// <returns></returns>
    string SaveDataPurview(PanSession panSession, string psXML);

    /// <summary>获取下拉列表
    /// 
    /// </summary>
    /// <param name="panSession"></param>
    /// <param name="psTableName"></param>
    /// <param name="psIDFieldName"></param>
    /// <param name="psNameFieldName"></param>
    /// <returns></returns>
    string GetDownList(PanSession panSession, string psTableName, string psIDFieldName, string psNameFieldName);
  }
}
