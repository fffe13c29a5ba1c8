using System.Collections.Generic;
namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// Department IDs are passed as strings, and results come back through the list passed by
    /// reference.
    /// </summary>
    public interface OrganizationInterface : ServiceBaseInterface
    {
        /// <summary>
        /// 获得部门的所有下属部门的id，不通过企业微信
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="pdepids"></param>
        void GetChildDeptIDs(string orgID, ref List<string> pdepids, bool isOnlyChild = true);



        /// <summary>
        /// 根据部门ID获取所有上级部门ID
        /// </summary>
        /// <param name="orgID"></param>
        /// <param name="pdepids"></param>
        void GetParentDeptIDs(string orgID, ref List<string> pdepids);
    }
}
