/*
 * Exposes three POST actions over close-account (封账) records: a check for overlapping periods,
 * unsealing a record, and a lock-status lookup for the current company and user. Each action
 * decrypts its JObject with DecryptoParam, reads its keys, builds SQL text with string.Format
 * (switching syntax when DBType is Oracle) and returns a HybridDictionary that always carries
 * "success", plus either result keys or an "error" text prefixed with the action name.
 * ExistSameTime loads overlapping open records and the company tree once, then checks the org
 * itself, walks up the ancestors with ExistSameTimeByOrgIdForParent and, when requested, down the
 * descendants with ExistSameTimeByOrgIdForChildren, all by in-memory DataTable.Select filters. The
 * status action passes the company's cache rows to isClose.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlveLix;
using VelnoNor.Core;
using VelnoNor.Framework;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using BaseHelper;


namespace VelnoNor.Controllers
{
    /// <summary>
    /// Has no fields of its own; each action builds all its state per request from the decrypted
    /// parameters and fresh database reads.
    /// </summary>
    public class CloseAccountController : BaseApiController
    {


        /// <summary>
        /// 检查当前录入的数据时间是否同存在的封账单存（无论单位）。
        /// p参数传递：orgId：单位id，beginDate：开始时间，endDate：结束时间，isJunior，currentCloseAccId
        /// </summary>
        /// 时间有交集即提醒
        /// <param name="p"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public HybridDictionary ExistSameTime(JObject p)
        {
            // Single response object; every return path, including the catch, fills it, so callers
            // always get "success".
            HybridDictionary dic = new HybridDictionary();
            try
            {
                // p is replaced by the decrypted object, so every later TryGetValue reads the
                // decrypted keys.
                p = DecryptoParam(p, false);
                JToken orgId;
                p.TryGetValue("orgId", out orgId);
                JToken beginDate;
                p.TryGetValue("beginDate", out beginDate);
                JToken endDate;
                p.TryGetValue("endDate", out endDate);
                JToken isJunior;
                p.TryGetValue("isJunior", out isJunior);
                JToken currentCloseAccId;
                p.TryGetValue("currentCloseAccId", out currentCloseAccId);
                // Only absent keys are rejected: TryGetValue leaves the token null when a key is
                // missing, while a key sent with a JSON null yields a non-null JValue and passes
                // this check.
                if (orgId == null || beginDate == null || endDate == null || isJunior == null || currentCloseAccId == null)
                {
                    throw new Exception("传递参数不正确。");
                }
                //将当前存在的封账记录读出来。
                string strSql = string.Format(@"SELECT 
	                BEGINDATE,ENDDATE,BILLCODE,CLOSEORGNAME_XID,ISJUNIOR
                FROM D_CLOSEACCOUNTS where ID!={0} and OPENTIME is null and BEGINDATE <= '{1}' and ENDDATE >= '{2}'", currentCloseAccId.ToObject<int>(), endDate.ToString().Replace("'", "''"), beginDate.ToString().Replace("'", "''"));
                // The query keeps a stored record when it overlaps the input range: stored
                // BEGINDATE <= input end and stored ENDDATE >= input begin. With days as numbers,
                // stored 1–31 and input 15–45 match, stored 1–10 and input 15–45 do not. The
                // record being edited is excluded by ID, and unsealed records (OPENTIME set) are
                // skipped. The Oracle form parses the dates with yyyy/mm/dd, so inputs must use
                // that layout there.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    strSql = string.Format(@"SELECT 
	                BEGINDATE,ENDDATE,BILLCODE,CLOSEORGNAME_XID,ISJUNIOR
                FROM D_CLOSEACCOUNTS where ID!={0} and OPENTIME is null and BEGINDATE <= to_date('{1}','yyyy/mm/dd') and ENDDATE >= to_date('{2}','yyyy/mm/dd')", currentCloseAccId.ToObject<int>(), endDate.ToString().Replace("'", "''"), beginDate.ToString().Replace("'", "''"));
                }
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSql);
                DataTable dt_closeAccount = ds.Tables[0];
                // With no overlapping record for any org there is nothing to match, so the company
                // tree is never loaded.
                if (dt_closeAccount.Rows.Count == 0)
                {
                    dic.Add("success", true);
                    dic.Add("existOne", false);
                    dic.Add("existBillCode", "");
                    return dic;//没有对应的封账单。
                }
                ///根据orgId找到父id。
                string isNull = "ISNULL";
                // Picks the null-replacement function of the current database so a missing parent
                // becomes -1 in both dialects.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    isNull = "nvl";
                }
                // Each valid company gets PARENTID set to the RECORDID of its parent node, or -1
                // when there is none; -1 marks the top of the tree and ends the upward walk.
                strSql = string.Format(@"SELECT 
                        o.ID,o.CODE,o.NAME,{0}((select p.RECORDID from ORGANIZATION_NODE p where p.ID=r.PARENTID),-1) PARENTID
                      FROM D_ORGANIZATION o 
                      join ORGANIZATION_NODE r on o.ID=r.RECORDID
                      where ISCOMPANY='Y' and INVALID='N'", isNull); //将单位读出。
                ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSql);
                DataTable dt_orgList = ds.Tables[0];
                int orgIdValue = orgId.ToObject<int>();
                // The requested org must be one of the loaded valid companies, otherwise the
                // request fails.
                DataRow[] drs = dt_orgList.Select(string.Format("ID={0}", orgIdValue));
                if (drs.Length == 0)
                {
                    throw new Exception("单位不存在！");
                }
                //1、判断自身是否存在（自身可能隶属XX中心，但是公共账务中心了结时的自动生成的数据中，可能使用的是单位id而不是上级结构隶属单位。）
                string strWhere = string.Format(@"CLOSEORGNAME_XID = {0} and [BEGINDATE] <= '{2}' and  [ENDDATE] >= '{1}'", orgIdValue, EscapeFilterLiteral(beginDate.ToString()), EscapeFilterLiteral(endDate.ToString()));
                DataRow[] drs_existOne = dt_closeAccount.Select(strWhere);
                if (drs_existOne.Length != 0)
                {
                    dic.Add("success", true);
                    dic.Add("existOne", true);
                    dic.Add("existBillCode", drs_existOne[0]["BILLCODE"].ToString());
                    return dic;//已存在。
                }
                // PARENTID is the ID of the parent company, or -1 for the top company.
                int parentId = Convert.ToInt32(drs[0]["PARENTID"]);
                //2、查看上级是否存在（自身可能隶属XX中心，但是公共账务中心了结时的自动生成的数据中，使用的可能去是上级结构隶属单位。）
                if (parentId != -1) //不是集团。因没有上级。
                {
                    // Ancestor records count only when they also sealed their juniors
                    // (ISJUNIOR='Y'); the helper enforces that and recurses to the top.
                    string billCode = ExistSameTimeByOrgIdForParent(parentId, dt_orgList, dt_closeAccount, beginDate.ToString(), endDate.ToString());
                    if (!string.IsNullOrWhiteSpace(billCode))
                    {
                        dic.Add("success", true);
                        dic.Add("existOne", true);
                        dic.Add("existBillCode", billCode);
                        return dic;//已存在。
                    }
                }
                //3、如果是下级一并封账。
                if (isJunior.ToString().Equals("Y"))
                {
                    // Direct children only; deeper levels are reached by recursion in
                    // ExistSameTimeByOrgIdForChildren.
                    DataRow[] dr_children = dt_orgList.Select(string.Format("PARENTID={0}", orgIdValue));
                    if (dr_children.Length == 0)
                    {
                        dic.Add("success", true);
                        dic.Add("existOne", false);
                        dic.Add("existBillCode", "");
                        return dic;//没有对应的下级单位。
                    }
                    string billCode;
                    // The first child subtree that has a hit wins; later children are not
                    // examined.
                    foreach (DataRow row in dr_children)
                    {
                        int childOrgId = Convert.ToInt32(row["ID"]);

                        //查看具体下级时是否存在。
                        billCode = ExistSameTimeByOrgIdForChildren(childOrgId, dt_orgList, dt_closeAccount, beginDate.ToString(), endDate.ToString());
                        if (!string.IsNullOrWhiteSpace(billCode))
                        {
                            dic.Add("success", true);
                            dic.Add("existOne", true);
                            dic.Add("existBillCode", billCode);
                            return dic;//已存在。
                        }
                    }
                }
                dic.Add("success", true);
                dic.Add("existOne", false);
                dic.Add("existBillCode", "");
                return dic;//通过了。
            }

            catch (Exception ex)
            {
                // existOne is false on error too, so callers must read success before trusting
                // existOne; existBillCode is absent on this path.
                dic.Add("success", false);
                dic.Add("error", "CloseAccount/ExistSameTime:" + ex.Message);
                //重复时，为true。
                dic.Add("existOne", false);
                return dic;
            }
        }

        /// <summary>
        /// 查看orgId对应的结构向上的关系，自身和上级结构树中是否有封账的。
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="dt_orgList"></param>
        /// <param name="dt_closeAccount"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns>单号。</returns>
        private string ExistSameTimeByOrgIdForParent(int orgId, DataTable dt_orgList, DataTable dt_closeAccount, string beginDate, string endDate)
        {
            // Returned unchanged when no ancestor up to the top has a matching record.
            string billCode = "";
            // Requires ISJUNIOR='Y', so a parent record that did not seal its juniors does not
            // block this org.
            string strWhere = string.Format(@"CLOSEORGNAME_XID = {0} and ISJUNIOR='Y' and [BEGINDATE] <= '{2}' and  [ENDDATE] >= '{1}'", orgId, EscapeFilterLiteral(beginDate), EscapeFilterLiteral(endDate));
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // Same conditions as above, written without square brackets around the column
                // names.
                strWhere = string.Format(@"CLOSEORGNAME_XID = {0} and ISJUNIOR='Y' and BEGINDATE <= '{2}' and  ENDDATE >= '{1}'", orgId, EscapeFilterLiteral(beginDate), EscapeFilterLiteral(endDate));
            }
            //1、找下级列表。如果存在相同的且isJunior为Y，则返回。否则（没有找到对应记录或isJunior为N）：
            //2、继续找该结构树中上级是否存在。
            DataRow[] drs_existOne = dt_closeAccount.Select(strWhere);
            // When several rows match, the code of the first in table order is returned.
            if (drs_existOne.Length != 0)
            {
                return drs_existOne[0]["BILLCODE"].ToString();
            }
            // An ancestor that is not among the loaded valid companies stops the whole check with
            // an error, which the caller reports as success=false.
            DataRow[] drs = dt_orgList.Select(string.Format("ID={0}", orgId));
            if (drs.Length == 0)
            {
                throw new Exception(string.Format("亲属单位(id={0})不存在！", orgId));
            }
            int parentId = Convert.ToInt32(drs[0]["PARENTID"]);
            // Recursion climbs one level per call and stops at the company whose PARENTID is -1.
            if (parentId != -1)
            {
                //递归
                billCode = ExistSameTimeByOrgIdForParent(parentId, dt_orgList, dt_closeAccount, beginDate, endDate);
            }
            return billCode;
        }

        /// <summary>
        /// 查看orgId这个xid和下级的组织是否存在相同的封账单。
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="dt_orgList"></param>
        /// <param name="dt_closeAccount"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        private string ExistSameTimeByOrgIdForChildren(int orgId, DataTable dt_orgList, DataTable dt_closeAccount, string beginDate, string endDate)
        {
            string billCode = "";
            // Unlike the ancestor check there is no ISJUNIOR filter: any open overlapping record
            // on a descendant blocks the range.
            string strWhere = string.Format(@"CLOSEORGNAME_XID = {0} and [BEGINDATE] <= '{2}' and  [ENDDATE] >= '{1}'", orgId, EscapeFilterLiteral(beginDate), EscapeFilterLiteral(endDate));
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                strWhere = string.Format(@"CLOSEORGNAME_XID = {0} and BEGINDATE <= '{2}' and ENDDATE >= '{1}'", orgId, EscapeFilterLiteral(beginDate), EscapeFilterLiteral(endDate));
            }
            //1、自身存在封账单，则返回。否则：
            //2、继续找该结构树中下级是否存在。
            DataRow[] drs_existOne = dt_closeAccount.Select(strWhere);
            if (drs_existOne.Length != 0)
            {
                return drs_existOne[0]["BILLCODE"].ToString();
            }
            // Depth-first search: each child's whole subtree is searched before the next child.
            DataRow[] drs = dt_orgList.Select(string.Format("PARENTID={0}", orgId));
            if (drs.Length == 0) //说明没有下级了。
            {
                return "";
            }
            else
            {
                foreach (DataRow row in drs)
                {
                    int childId = Convert.ToInt32(row["ID"]);
                    billCode = ExistSameTimeByOrgIdForChildren(childId, dt_orgList, dt_closeAccount, beginDate, endDate);
                    if (!string.IsNullOrWhiteSpace(billCode))
                    {
                        //有了，表示已存在，直接返回。
                        return billCode;
                    }
                }
                // Always empty here, because any non-empty code returned inside the loop.
                return billCode;//最后一个billCode。
            }
        }

        /// <summary>
        /// 将值转为DataTable筛选表达式中的字符串文字（单引号加倍）。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeFilterLiteral(string value)
        {
            // Doubles single quotes so the value stays one literal in a DataTable filter
            // expression, for example a'b becomes a''b; null is passed through unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 封账单解封
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public HybridDictionary OpenCloseAccount(JObject p)
        {
            HybridDictionary dic = new HybridDictionary();
            try
            {
                p = DecryptoParam(p, false);
                JToken id;
                p.TryGetValue("id", out id);
                if (id == null)
                {
                    throw new Exception("传递参数不正确。");
                }
                // Pre-check so that a record that is already unsealed (or absent) gets a specific
                // error message instead of a silent no-op.
                string strSql = string.Format(@"select count(0) from D_CLOSEACCOUNTS where ID={0} and OPENMANCODE_XID is null", System.Convert.ToInt32(id));
                if (System.Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, strSql)) < 1)
                {
                    throw new Exception("该数据已被解封，不能重复解封！");
                }

                // The update repeats the "OPENMANCODE_XID is null" condition, so if another
                // request unseals the record between the check and this statement, zero rows
                // change and the error below is raised. Setting OPENTIME is what makes
                // ExistSameTime ignore this record afterwards.
                strSql = string.Format(@"update [D_CLOSEACCOUNTS] set [ENABLE]='N',OPENTIME=GETDATE(),OPENMANCODE_XID={1} where ID={0} and OPENMANCODE_XID is null", System.Convert.ToInt32(id), RunServerFunctionObject.CurrentUserID);
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    strSql = string.Format(@"update D_CLOSEACCOUNTS set ENABLE='N',OPENTIME=sysdate,OPENMANCODE_XID={1} where ID={0} and OPENMANCODE_XID is null", System.Convert.ToInt32(id), RunServerFunctionObject.CurrentUserID);
                }
                // Zero affected rows is treated as a failure and reported as success=false.
                if (RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, strSql) < 1)
                {
                    throw new Exception("没有更新任何数据！");
                }
                dic.Add("success", true);
                return dic;
            }
            catch (Exception ex)
            {
                dic.Add("success", false);
                dic.Add("error", "CloseAccount/OpenCloseAccount:" + ex.Message);
                return dic;
            }
        }

        /// <summary>
        /// 判断当前单位、当前用户的docType是否被封账。
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public HybridDictionary getCloseAccountStatusCatchByOrgIdDocId(JObject p)
        {
            HybridDictionary dic = new HybridDictionary();
            try
            {
                p = DecryptoParam(p, false);

                JToken docType;
                p.TryGetValue("docType", out docType);
                if (docType == null)
                {
                    throw new Exception("传递参数不正确。");
                }

                // Company and user come from the session, not from p, so only docType is
                // client-supplied.
                string _orgId = RunServerFunctionObject.UserSession.CompanyId;
                string _empoyeeId = RunServerFunctionObject.UserSession.UserID;

                // Loads every cache row of the company; isClose decides which of them lock
                // docType.
                string strSql = "select ID,orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,noPeople from ZS_CloseAccountCatch where orgId =" + _orgId.ToString();
                DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, strSql);
                DataTable dt_catch = ds.Tables[0];
                bool bClose = false;
                bClose = isClose(dt_catch, docType.ToString(), _empoyeeId);

                dic.Add("success", true);
                dic.Add("isClose", bClose);
                if (bClose)
                {
                    // The reason text uses the dates of the first loaded cache row.
                    dic.Add("CloseReason", string.Format("封账时间为：【{0}】到【{1}】", dt_catch.Rows[0]["BEGINDATE"], dt_catch.Rows[0]["ENDDATE"]));
                }
                return dic;
            }
            catch (Exception ex)
            {
                dic.Add("success", false);
                dic.Add("error", "CloseAccount/getCloseAccountStatusCatchByOrgIdDocId:" + ex.Message);
                return dic;
            }
        }

        /// <summary>
        /// 判断docType是否被ZS_CloseAccountCatch表中的数据锁上
        /// </summary>
        /// <param name="dt_catch"></param>
        /// <param name="DocType"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private bool isClose(DataTable dt_catch, string DocType, string userId)
        {

            // Stays false when no row locks, including when the company has no cache rows.
            bool bIsClose = false;
            foreach (DataRow row in dt_catch.Rows)
            {
                // type selects the rule; values outside the three handled CloseAccountType cases
                // are ignored.
                int closeType = Convert.ToInt32(row["type"]);
                string noPeople = row["noPeople"].ToString();
                switch (closeType)
                {
                    // CloseDoc locks every doc type unless the user is exempted in this row.
                    case (int)CloseAccountType.CloseDoc:
                        if (noPeople != "")
                        {
                            // noPeople is a comma-separated list matched exactly against the user
                            // id, with no trimming: "1, 2" does not exempt user "2".
                            string[] arrNoPeople = noPeople.Split(',');
                            if (System.Array.IndexOf(arrNoPeople, userId) > -1) //说明跳过
                            {
                                // Exemption applies only to this row; the loop goes on, and
                                // another row can still lock the user.
                                continue;
                            }
                        }
                        return true;
                    // ExceptDocs locks every doc type not listed in docXid: with docXid "A,B", doc
                    // type C is locked and A is not.
                    case (int)CloseAccountType.ExceptDocs:
                        if (noPeople != "")
                        {
                            string[] arrNoPeople = noPeople.Split(',');
                            if (System.Array.IndexOf(arrNoPeople, userId) > -1) //说明跳过
                            {
                                continue;
                            }
                        }
                        string[] arrExceptDocXid = row["docXid"].ToString().Split(',');
                        if (System.Array.IndexOf(arrExceptDocXid, DocType) < 0)
                        {
                            //不存在，说明被锁上。
                            return true;
                        }
                        // A listed doc type does not lock here; the loop moves on to the next row.
                        break;
                    // ExceptDocsIfPeople locks only the doc types listed in docXid: with docXid
                    // "A,B", A is locked and C is not.
                    case (int)CloseAccountType.ExceptDocsIfPeople:
                        if (noPeople != "")
                        {
                            string[] arrNoPeople = noPeople.Split(',');
                            if (System.Array.IndexOf(arrNoPeople, userId) > -1) //说明跳过
                            {
                                continue;
                            }
                        }
                        string[] arrExceptDocXid_1 = row["docXid"].ToString().Split(',');
                        // Reached only by users not exempted above, so the inner exemption check
                        // finds no match and the row locks.
                        if (System.Array.IndexOf(arrExceptDocXid_1, DocType) > -1)
                        {
                            //存在，说明被锁上。
                            if (noPeople != "")
                            {
                                string[] arrNoPeople = noPeople.Split(',');
                                if (System.Array.IndexOf(arrNoPeople, userId) > -1) //说明跳过
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                        break;
                }
            }
            // Reached only when no row returned true.
            return bIsClose;
        }
    }


}
