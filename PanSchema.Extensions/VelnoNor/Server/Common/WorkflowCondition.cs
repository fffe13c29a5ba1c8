/*
 * Holds workflow routing conditions. CheckCreatorIsOrgManager decides whether a document's creator
 * manages an organization by joining organizations, users and check documents and testing whether
 * any row comes back.
 */
using System.Data;
using AlveLix.DBOperation;
using AlveLix;
using PanServerExternalFunction;

namespace VelnoNor.Server.Common
{
    /// <summary>
    /// 工作流的路由条件
    /// </summary>
    public class WorkflowCondition : SyviVo
    {
        #region 办公自动化工作流条件

        /// <summary>
        /// 校验制单人是否是组织部门的负责人
        /// </summary>
        /// <param name="docType">单据类型</param>
        /// <param name="documentId">单据ID</param>
        /// <returns>制单人是否是组织部门的负责人</returns>
        public bool CheckCreatorIsOrgManager(string docType, decimal? documentId)
        {
            string prefix = "";
            // The placeholder prefix depends on the database type: ":" on Oracle and "@" on SQL
            // Server; any other type leaves it empty.
            switch (RunServerFunction.SystemFunction.DBType)
            {
                case PanDataBaseType.ORACLE:
                    prefix = ":";
                    break;
                case PanDataBaseType.MSSQL:
                    prefix = "@";
                    break;
            }
            // The first join matches only a user who is both in the organization and its manager,
            // and the where clause keeps only rows where that user created this document.
            string sql = @"select org.Id as orgId
                                    from D_ORGANIZATION org 
                                    left outer join d_user d_user on d_user.OrgName_xID=org.id and d_user.Id= org.Manager_xID
                                    left outer join ad_checkDoc checkDoc on  checkDoc.CreateByUserName_xID = d_user.Id
                                    where checkDoc.DocumentId =" + prefix + "DocumentId and checkDoc.DocType=" + prefix + "DocType";

            IPanExternalDbParameters dbParameters = RunServerFunction.DBFunction.CreateParameters();
            dbParameters.AddWithValue("DocType", docType);
            dbParameters.AddWithValue("DocumentId", documentId);
            DataSet ds = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql, dbParameters);

            // True when at least one row exists; a creator who manages two organizations gives two
            // rows, which is still true.
            return ds != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0;
        }
        #endregion
    }
}
