/*
 * Serves three read-only admin queries over workflow data. Each action receives a JObject through
 * the DecryptoParam attribute, builds SQL text and runs it through DBFunction. It then returns the
 * rows, converted by DataTableToClient, inside R.Success(). queryCheckDoc lists the 20 newest
 * checked documents, optionally filtered by bill code. queryWorkFlow returns one page of workflows
 * plus a total count, and queryNode returns the nodes of one workflow.
 */
using Newtonsoft.Json.Linq;
using VelnoNor;
using AlveLix;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    public class AdminController : BaseApiController
    {
        #region HttpPost

        [HttpPost]
        [DecryptoParam]
        public R queryCheckDoc(
            JObject param)
        {
           string billCode = param["billCode"].ToString();
           // Left joins keep documents that have no matching workflow, node, user or document-data
           // row, leaving those columns null; "where 1=1" lets the optional filter be appended
           // with a leading "and".
           string strSql = "select top 20 a.*,b.NAME as workFlowName,c.NODENAME ,d.CODE as userCode,d.NAME as userName,e.BILLCODE,e.CHECKINFOUSERNAMELIST,e.NEXTNODECHECKUSERNAMELIST from ad_checkdoc a left join AD_WORKFLOW b on a.WORKFLOW_XID=b.ID left join AD_NODE c on a.NEXTNODE_XID= c.id left join D_USER d on a.CREATEBYUSERNAME_XID=d.ID left join ZS_EXT_DOCDATA e on a.ID=e.CHECKDOCID  where 1=1 ";
            if (billCode!="")
            {
                // Doubling single quotes keeps the value inside the string literal; the
                // surrounding % signs match the code anywhere within e.billcode.
                strSql += "and e.billcode like '%" + billCode.Replace("'", "''") + "%' ";
            }
            strSql += "order by a.id desc";

            var table = DBFunction.DataSetCreate(CommandType.Text, strSql)
                .Tables[0];
            return R.Success().Put("list", DataTableToClient(table));
        }

        [HttpPost]
        [DecryptoParam]
        public R queryWorkFlow(
            JObject param)
        {
            int currentPage = int.Parse(param["currentPage"].ToString());
            int pageSize = int.Parse(param["pageSize"].ToString());
            // Pages are 1-based: currentPage 3 with pageSize 10 gives offset 20, so rows 21 to 30
            // in id order come back.
            int offSet = (currentPage - 1) * pageSize;

            string sql1 = string.Format(@"select a.ID,a.NAME,a.ISACTIVE,a.NOTUSING,a.DOCTYPENAME,b.NAME as ORGANIZATION  from AD_WORKFLOW a 
left join D_ORGANIZATION b on a.ORGANIZATION_XID = b.id
order by a.id offset {0} rows fetch next {1} rows only",
                offSet, pageSize);

            // Counts every workflow with no filter, matching the unfiltered page query.
            string sql2 = "select count(1) from AD_WORKFLOW";

            var table = DBFunction.DataSetCreate(CommandType.Text, sql1).Tables[0];
            var total = DBFunction.ExecuteScalar(CommandType.Text, sql2);
            return R.Success().Put("list", DataTableToClient(table)).Put("total", total);
        }

        /// <summary>
        /// 查询一个流程的节点
        /// </summary>
        [HttpPost]
        [DecryptoParam]
        public R queryNode(
            JObject param)
        {
            string workFlowId = param["workFlowId"].ToString();
            string sSql = "select  * from ad_node where SHEETPOINTER_XID='" + workFlowId.Replace("'", "''") + "'  order by nodey";
            var table = DBFunction.DataSetCreate(CommandType.Text, sSql).Tables[0];
            return R.Success().Put("list", DataTableToClient(table));          

        }

        #endregion
    }
}
