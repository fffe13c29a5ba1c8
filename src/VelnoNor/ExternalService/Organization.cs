/*
 * Walks the department tree in organization_node, where a node's parentid points to its parent
 * node's id and recordid carries the D_Organization record id. GetChildDeptIDs recurses downward
 * depth-first, and GetParentDeptIDs climbs upward. Both append to the caller's list, which also
 * serves as the visited set, so a loop in the data ends the walk. ids pass through ToNumber before
 * they are compared or placed into SQL.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using VelnoNor.Service;

namespace VelnoNor.ExternalService
{
    /// <summary>
    /// 组织机构服务：按 Organization_Node 中 D_Organization 的树查找上下级部门
    /// </summary>
    public class Organization : ExternalServiceBase, VelnoNor.ExternalServiceInterface.OrganizationInterface
    {
        public Organization(RunServerFunctionClass serverFunctionObject)
            : base(serverFunctionObject)
        {

        }

        /// <summary>
        /// 获得部门的所有下属部门的id（逐级向下）；isOnlyChild为false时包含部门本身
        /// </summary>
        public void GetChildDeptIDs(string orgID, ref List<string> pdepids, bool isOnlyChild = true)
        {
            string id = ToNumber(orgID);
            // The list is only appended to, never replaced, so it must be non-null; when
            // isOnlyChild is false, the starting department is added first.
            if (!isOnlyChild && !pdepids.Contains(id))
            {
                pdepids.Add(id);
            }
            string sql = "select c.recordid from organization_node p, organization_node c where c.parentid=p.id and p.cardname='D_Organization' and c.cardname='D_Organization' and p.recordid=" + id;
            foreach (DataRow row in Select(sql).Rows)
            {
                string childID = ToNumber(row[0].ToString());
                // A child already in the list is skipped along with its subtree. Order is
                // depth-first: a child, then its descendants, then the next sibling.
                if (!pdepids.Contains(childID))
                {
                    pdepids.Add(childID);
                    GetChildDeptIDs(childID, ref pdepids, true);
                }
            }
        }

        /// <summary>
        /// 根据部门ID获取所有上级部门ID（由近及远）
        /// </summary>
        public void GetParentDeptIDs(string orgID, ref List<string> pdepids)
        {
            string sql = "select p.recordid from organization_node c, organization_node p where c.parentid=p.id and c.cardname='D_Organization' and p.cardname='D_Organization' and c.recordid=" + ToNumber(orgID);
            DataTable dt = Select(sql);
            // Only the first parent row is followed. A null recordid reads as "" and ends the
            // climb.
            if (dt.Rows.Count > 0 && dt.Rows[0][0].ToString() != "")
            {
                string parentID = ToNumber(dt.Rows[0][0].ToString());
                if (!pdepids.Contains(parentID))
                {
                    pdepids.Add(parentID);
                    // The list grows nearest first: for department 5 under 3 under 1, it gains 3
                    // and then 1.
                    GetParentDeptIDs(parentID, ref pdepids);
                }
            }
        }

        private DataTable Select(string sql)
        {
            return ServerFunctionObject.serviceStub.DomainDao.selectSqlWithoutCheck(sql, null).Tables[0];
        }

        private static string ToNumber(string id)
        {
            // Non-numeric input throws FormatException before any query runs. Leading zeros and
            // group separators are dropped, so "0012" becomes "12" and "1,200" becomes "1200".
            return decimal.Parse(id, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
