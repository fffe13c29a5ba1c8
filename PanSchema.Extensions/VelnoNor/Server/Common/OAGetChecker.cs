/*
 * Builds comma-separated user ID lists for approver assignment from the organization and user
 * tables, exposed as workflow expression functions. GetALLManager and GetALLUserByOrg take the
 * first column of every row a query returns and join the values with commas, which gives an empty
 * string when no rows match. GetMyOrgManager reads a single scalar for the current user.
 */
using System.Data;
using AlveLix.DBOperation;
using AlveLix;
using PanServerExternalFunction;
using System.Collections.Generic;

namespace VelnoNor.Server.Common
{
    /// <summary>
    /// 指定审批人-OA
    /// </summary>
    [PanExpressionClassAttr]
    public class OAGetChecker : SyviVo
    {
        /// <summary>
        /// 获取所有部门负责人。
        /// </summary>
        /// <returns>所有部门负责人用逗号分隔。</returns>
        [PanExpressionFunctionAttr("指定审批人-OA", "获取所有部门负责人", new string[] { })]
        public string GetALLManager()
        {
            List<string> managerList = new List<string>();
            // Only organizations that are not companies, have INVALID='N' and have a manager are
            // included, so a manager heading several departments appears once per department.
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select MANAGER_XID from D_ORGANIZATION where ISCOMPANY='N'   and INVALID='N' and MANAGER_XID is not null").Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                managerList.Add(row[0].ToString());
            }
            return string.Join(",", managerList.ToArray());
        }

        /// <summary>
        /// 获取本部门的所有员工
        /// </summary>
        /// <returns></returns>
        [PanExpressionFunctionAttr("指定审批人-OA", "获取本部门所有员工", new string[] { })]
        public string GetALLUserByOrg()
        {
            List<string> userList = new List<string>();
            // The self-join finds users who share the current user's ORGNAME_XID and leaves out
            // the current user, so a department with three other people yields three IDs.
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "   select r1.id from D_USER r1, D_USER r2 where r1.ORGNAME_XID = r2.ORGNAME_XID and r2.id = " + RunServerFunction.CurrentUserID.ToString() + " and r1.id != " + RunServerFunction.CurrentUserID.ToString()).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                userList.Add(row[0].ToString());
            }
            return string.Join(",", userList.ToArray());
        }

        /// <summary>
        /// 获取本部门负责人。
        /// </summary>
        /// <returns>本部门负责人。</returns>
        [PanExpressionFunctionAttr("指定审批人-OA", "获取本部门负责人", new string[] { })]
        public string GetMyOrgManager()
        {
            object value = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select MANAGER_XID from D_ORGANIZATION n,D_USER r where n.id = r.ORGNAME_XID and r.id = " + RunServerFunction.CurrentUserID.ToString());
            // A null scalar becomes an empty string, so callers get "" instead of null when no
            // manager is found.
            return value==null? "":value.ToString();
        }
    }
}
