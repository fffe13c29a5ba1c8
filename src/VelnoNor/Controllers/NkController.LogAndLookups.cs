/*
 * Shared helpers for the partial NkController: an operation-log writer called from a filter,
 * organisation-tree lookups and code generation, expense document-type lookup, field-mapping
 * lookup, database-specific date literals, and the steps that carry out a workflow disable
 * request. SQL is built by concatenation; numeric IDs go through decimal.Parse and are re-emitted
 * as numbers, so a non-numeric ID throws FormatException before any query runs. Database access
 * goes through RunServerFunctionObject and its login check, except in InsertLog.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using AlveLix;
using Newtonsoft.Json;
using PanSchema.DomainObject;
using VelnoNor.Service;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// NkController 中各部分共用的方法
    /// </summary>
    public partial class NkController : BaseApiController
    {
        /// <summary>
        /// 记录单据操作日志（AD_LOG），由 ActionExecutFilter 调用；按本次请求的令牌取操作人
        /// </summary>
        /// <param name="operation">操作名称</param>
        /// <param name="actionContext">本次请求</param>
        [NonAction]
        public void InsertLog(string operation, HttpActionContext actionContext)
        {
            // A fresh entry object is used instead of RunServerFunctionObject, so no login check
            // or anonymous fallback takes place here.
            RunServerFunctionClass rf = new RunServerFunctionClass(HttpContext.Current);
            // The timestamp comes from the database clock: sysdate on Oracle, getdate() on any
            // other type.
            string getdate = rf.SystemFunction.DBType == PanDataBaseType.Oracle ? "sysdate" : "getdate()";
            decimal id = rf.DBFunction.GetSequence("AD_LOG");
            // Every action argument is stored as JSON; its single quotes are doubled rather than
            // passed through getSafeParam.
            string detail = JsonConvert.SerializeObject(actionContext.ActionArguments);
            string sql = "insert into ad_log (id,IP,OperatingDate,Operation,OperationDetail,UserId) values(" + id.ToString() + ",'"
                + SqlHelper.getSafeParam(HttpContext.Current.Request.UserHostAddress) + "'," + getdate + ",'" + SqlHelper.getSafeParam(operation) + "','"
                + detail.Replace("'", "''") + "'," + rf.CurrentUserID.ToString() + ")";
            rf.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
        }

        /// <summary>
        /// 取机构所属的单位（向上查找第一个 ISCOMPANY='Y' 的机构），返回 id、code、name；找不到返回 null
        /// </summary>
        private HybridDictionary GetCompanyOrg(string orgId)
        {
            string id = orgId;
            // Each pass reads one organisation and its parent's record ID from the tree, walking
            // upward until a company is found.
            while (!string.IsNullOrEmpty(id))
            {
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text,
                    "select o.ID,o.CODE,o.NAME,o.ISCOMPANY,p.RECORDID PARENTORGID from D_ORGANIZATION o left join ORGANIZATION_NODE n on n.RECORDID=o.ID left join ORGANIZATION_NODE p on p.ID=n.PARENTID where o.ID="
                    + decimal.Parse(id).ToString()).Tables[0];
                if (dt.Rows.Count == 0)
                {
                    return null;
                }
                DataRow dr = dt.Rows[0];
                if (dr["ISCOMPANY"].ToString() == "Y")
                {
                    HybridDictionary company = new HybridDictionary();
                    company.Add("id", dr["ID"]);
                    company.Add("code", dr["CODE"]);
                    company.Add("name", dr["NAME"]);
                    return company;
                }
                // At the root the left join gives no parent, the value reads as an empty string,
                // and the loop stops with null. Example: org 12 (not a company) under org 3 (a
                // company) returns id 3 with its code and name.
                id = dr["PARENTORGID"].ToString();
            }
            return null;
        }

        /// <summary>
        /// 有支付金额的（已支出的）单据类型，列 doctype；dataid 非空时只取该菜单（AD_MENUTREE.ID）的单据类型
        /// </summary>
        private DataTable GetExpenseDoc(string dataid)
        {
            // Only document types with a nonzero PayAmount are listed, each once.
            string sql = "select distinct d.DOCTYPE doctype from ZS_EXT_DOCDATA m join AD_CHECKDOC d on m.CheckDocID=d.ID where m.PayAmount<>0";
            if (!string.IsNullOrEmpty(dataid))
            {
                // The menu filter narrows the list to the document types of one AD_MENUTREE row.
                sql += " and d.DOCTYPE in (select t.DOCTYPE from AD_MENUTREE t where t.ID=" + decimal.Parse(dataid).ToString() + ")";
            }
            return RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// 取机构（D_Organization 的 ID）在组织树中的节点
        /// </summary>
        private ORGANIZATION_NODE GetNodeById(decimal orgId)
        {
            object nodeId = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,
                "select ID from ORGANIZATION_NODE where CARDNAME='D_Organization' and RECORDID=" + orgId.ToString());
            // Both no row and a NULL ID are treated as the organisation missing from the tree.
            if (nodeId == null || nodeId == DBNull.Value)
            {
                throw new Exception("机构不存在于组织树中");
            }
            return (ORGANIZATION_NODE)RunServerFunctionObject.DBFunction.Select("ORGANIZATION_NODE", Convert.ToDecimal(nodeId));
        }

        /// <summary>
        /// 按上级机构生成新的机构编码：上级编码加三位序号（同级最大编码加一）
        /// </summary>
        private string GenerateCodeByParent(string parentOrgId)
        {
            decimal pid = decimal.Parse(parentOrgId);
            string parentCode = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select CODE from D_ORGANIZATION where ID=" + pid.ToString()).ToString();
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text,
                "select o.CODE from D_ORGANIZATION o join ORGANIZATION_NODE n on n.RECORDID=o.ID join ORGANIZATION_NODE p on p.ID=n.PARENTID where p.RECORDID=" + pid.ToString()).Tables[0];
            int max = 0;
            foreach (DataRow dr in dt.Rows)
            {
                string code = dr["CODE"].ToString();
                int no;
                // Only child codes of exactly parent length plus three characters, starting with
                // the parent code and numeric in those three, count toward the maximum.
                if (code.Length == parentCode.Length + 3 && code.StartsWith(parentCode) && int.TryParse(code.Substring(parentCode.Length), out no) && no > max)
                {
                    max = no;
                }
            }
            // Example: parent "01" with children "01001", "01007" and "01A12" gives "01008"; with
            // no children it gives "01001".
            return parentCode + (max + 1).ToString("000");
        }

        /// <summary>
        /// 取导入字段映射（ext_wordsmap）中扩展字段对应的数据库字段
        /// </summary>
        private string GetImpMapWords(string field, string table)
        {
            object dbField = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,
                "select DBField from ext_wordsmap where imptabname='" + SqlHelper.getSafeParam(table) + "' and Field='" + SqlHelper.getSafeParam(field) + "'");
            // An unmapped field is an error rather than a fallback to the field name itself.
            if (dbField == null || dbField == DBNull.Value)
            {
                throw new Exception("未配置" + table + "." + field + "的字段映射");
            }
            return dbField.ToString();
        }

        /// <summary>
        /// 时间在SQL中的写法
        /// </summary>
        private string GetDBDateTimeString(DateTime t)
        {
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // Oracle needs to_date with a matching 24-hour mask; other databases get a quoted
                // literal in the same yyyy-MM-dd HH:mm:ss text.
                return "to_date('" + t.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')";
            }
            return "'" + t.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>
        /// 执行流程作废申请（AD_WorkFlowDisable）：停用流程并记录日志
        /// </summary>
        private bool InvalidWorkFlowTrue(string id)
        {
            AD_WORKFLOWDISABLE log = (AD_WORKFLOWDISABLE)RunServerFunctionObject.DBFunction.Select("AD_WorkFlowDisable", decimal.Parse(id));
            // FlowID must have a value; .Value on an empty one throws InvalidOperationException.
            AD_WORKFLOW workflow = (AD_WORKFLOW)RunServerFunctionObject.DBFunction.Select("AD_WorkFlow", log.FlowID.Value);
            // The workflow is switched off first, then the request is marked done and stamped with
            // the workflow's name.
            workflow.NotUsing = "Y";
            RunServerFunctionObject.DBFunction.Update(workflow);
            log.Operate = "作废流程";
            log.HasDo = "Y";
            log.CreateTime = DateTime.Now;
            log.FlowName = workflow.Name;
            RunServerFunctionObject.DBFunction.Update(log);
            AD_WORKFLOWDISABLELOG logss = new AD_WORKFLOWDISABLELOG();
            logss.CreateTime = DateTime.Now;
            // Both FlowCode_xID and BillId point at the request record, not at the workflow.
            logss.FlowCode_xID = log.ID;
            logss.Operate = "作废流程";
            logss.BillId = log.ID;
            RunServerFunctionObject.DBFunction.Insert(logss);
            // Unlike InsertLog, this entry takes the application server's clock through
            // GetDBDateTimeString and records no detail text.
            string defalutlog = "insert into ad_log (id,IP,OperatingDate,Operation,UserId)values(" + RunServerFunctionObject.DBFunction.GetSequence("AD_LOG").ToString() + ",'"
                + SqlHelper.getSafeParam(HttpContext.Current.Request.UserHostAddress) + "'," + GetDBDateTimeString(DateTime.Now) + ",'作废流程'," + RunServerFunctionObject.CurrentUserID.ToString() + ")";
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, defalutlog);
            // The result is always true; failures surface only as exceptions.
            return true;
        }
    }
}
