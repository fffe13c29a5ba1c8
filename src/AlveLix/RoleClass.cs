/*
 * Holds one role's ID, code and display name.
 */
namespace AlveLix
{
    /// <summary>
    /// 用户的一个角色
    /// </summary>
    public class RoleClass
    {
        public string RoleId;
        public string RoleCode;
        public string RoleName;
    }
}
