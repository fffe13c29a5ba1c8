using System.Collections.Generic;

namespace AlveLix
{
    /// <summary>
    /// 用户的角色列表
    /// </summary>
    public class RoleList : List<RoleClass>
    {
    }
}
