/*
 * Serves HTTP POST endpoints for topic budget data. The data actions decrypt their JObject through
 * DecryptoParam, read one or two keys, and run SQL through RunServerFunctionObject.DBFunction.
 * They answer with a HybridDictionary holding "success" and either "data" or "message". Where SQL
 * Server and Oracle differ in how they take a single row, the query text is switched on
 * SystemFunction.DBType between TOP 1 and a rownum subquery. GetTopicXmNameFullPath loads the item
 * table joined to its node tree and uses the recursive FindFather helper to collect names up to
 * the root.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VelnoNor;
using VelnoNor.Server;
using VelnoNor.ExternalServiceInterface;

using System.Collections.Specialized;
using AlveLix;

namespace VelnoNor.Framework.Controllers
{
    /// <summary>
    /// 项目设置
    /// </summary>
    public class TopicController : BaseApiController
    {
        [HttpPost]
        public HybridDictionary Test()
        {
            // Reads no input and returns an empty dictionary.
            HybridDictionary dicIn = new HybridDictionary();
            

            return dicIn;
        }


        [HttpPost]
        public HybridDictionary GetTopicFJMX(JObject p)
        {
            // msg stays empty, so failure messages here carry only the fixed text or the exception
            // message.
            string msg = "";
            HybridDictionary result = new HybridDictionary();
            try
            {
                p = base.DecryptoParam(p, false);
                p.TryGetValue("splitaccid", out JToken splitaccid);

                // Only a missing key is rejected, and the message echoes the whole decrypted
                // parameter object; a present value that cannot convert to decimal throws in
                // ToObject and is reported by the catch.
                if (splitaccid == null)
                {
                    result.Add("success", false);
                    result.Add("message", msg + "传递参数不正确。" + p.ToString());
                    return result;
                }
                decimal theSplitaccid = splitaccid.ToObject<decimal>();
                // Finds the topic of the split line that owns the given split account, then lists
                // that topic's uncancelled breakdown rows with their amount, percentage and item
                // columns; TOP 1 keeps the subquery to one value when the join returns several.
                String sql = string.Format(@"select fj.AMOUNT,fj.PERCENTAGE,xm.*
                                                                                                                  from Rate_BudgetTopicFJ fj
                                                                                                                  left join Rate_BudgetTopicXM xm on xm.ID = fj.XMCODE_XID
                                                                                                                 where IsCancel = 'N'
                                                                                                                   and SHEETPOINTER_XID = (select top 1 TOPICCODE_XID from Rate_BudgetSplitL a left join Rate_BudgetSplitAccount b on a.ID = b.SPLITID_XID where b.ID = {0})",
                        theSplitaccid);
                // Oracle has no TOP, so the same subquery is wrapped and limited with rownum<=1.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = string.Format(@"select fj.AMOUNT,fj.PERCENTAGE,xm.*
                                                                                                                  from Rate_BudgetTopicFJ fj
                                                                                                                  left join Rate_BudgetTopicXM xm on xm.ID = fj.XMCODE_XID
                                                                                                                 where IsCancel = 'N'
                                                                                                                    and SHEETPOINTER_XID = (select * from (select TOPICCODE_XID from Rate_BudgetSplitL a left join Rate_BudgetSplitAccount b on a.ID = b.SPLITID_XID where b.ID = {0}) where rownum<=1)",
                        theSplitaccid);
                }
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql.ToString()).Tables[0];
                ArrayList arryList = new ArrayList();
                foreach (DataRow dr in dt.Rows)
                {
                    Hashtable ht = new Hashtable();
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        // Keys are the DataColumn objects themselves, not their names, and every
                        // value is stored in its string form, with DBNull becoming an empty
                        // string.
                        ht.Add(dt.Columns[i], dr[dt.Columns[i]].ToString());
                    }
                    arryList.Add(ht);
                }
                result.Add("data", arryList);

                // The second query returns the split line and split account columns for the same
                // account plus the topic's ISLSDR flag, under "data_splitl".
                String sql_1 = String.Format(@"select a.*,b.*,c.ISLSDR from Rate_BudgetSplitL a left join Rate_BudgetSplitAccount b on a.ID = b.SPLITID_XID left join Rate_BudgetTopic c on a.TOPICCODE_XID=c.id where b.ID = {0}", theSplitaccid);
                DataTable dt_1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql_1.ToString()).Tables[0];
                ArrayList arryList_1 = new ArrayList();
                foreach (DataRow dr in dt_1.Rows)
                {
                    Hashtable ht = new Hashtable();
                    for (int i = 0; i < dt_1.Columns.Count; i++)
                    {
                        ht.Add(dt_1.Columns[i], dr[dt_1.Columns[i]].ToString());
                    }
                    arryList_1.Add(ht);
                }
                result.Add("data_splitl", arryList_1);
                result.Add("success", true);
                result.Add("message", msg + "已读取课题资金分解明细数据。");
                return result;
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", msg + ex.Message);
                return result;
            }
        }


        [HttpPost]
        /// <summary>
        /// 返回当前项目的完整名称路径(包含当前项目名称)
        /// </summary>
        /// <param name="p">项目Id jaon</param>
        /// <returns></returns>
        public HybridDictionary GetTopicXmNameFullPath(JObject p)
        {
            HybridDictionary rs = new HybridDictionary();

            string errorFlag = "返回当前项目的完整名称路径异常,";
            
            try
            {
                p = base.DecryptoParam(p, false);

                // Only a missing key is rejected; a blank or non-numeric topicXmId fails in
                // decimal.Parse and is reported by the catch.
                if (!p.TryGetValue("topicXmId", out JToken topicXmJtoken))
                {
                    rs.Add("success", false);
                    rs.Add("message", errorFlag + "缺少项目Id。");
                    return rs;
                }

                string topicXmId = topicXmJtoken.ToString();

                // The left join keeps items that have no node row; their PARENTID is then null,
                // which ends the climb.
                string sql = @"select a.ID,a.XMCODE,a.XMNAME,b.PARENTID
                    from Rate_BudgetTopicXM a
                    left join TOPICXM_NODE b on a.id = b.RECORDID";
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

                ArrayList NameList = new ArrayList();

                DataRow[] selectRows = dt.Select("ID = " + decimal.Parse(topicXmId).ToString());
                // The name chain is built only when exactly one row matches; an unknown id, or an
                // item with more than one node row, returns success with an empty string.
                if (selectRows.Length == 1)
                {
                    NameList.Add(selectRows[0]["XMNAME"].ToString());
                    if (!System.DBNull.Value.Equals(selectRows[0]["PARENTID"]))
                    {
                        FindFather(selectRows[0]["PARENTID"].ToString(), dt, ref NameList);
                    }
                }

                // Names are collected from the item up to the root, so reversing puts the root
                // first; for example item C under B under root A gives "A-B-C".
                NameList.Reverse();

                rs.Add("success", true);
                rs.Add("data", string.Join("-", NameList.ToArray()));
            }
            catch (Exception ex)
            {
                rs.Add("success", false);
                rs.Add("message", errorFlag + ex.Message);
            }

            return rs;
        }

        /// <summary>
        /// Adds the name of row id and recurses to its parent; the climb stops at a null PARENTID
        /// or at an id that does not match exactly one row.
        /// </summary>
        private void FindFather(string id, DataTable dt, ref ArrayList NameList)
        {
            DataRow[] selectRows = dt.Select("ID = " + id);
            if (selectRows.Length == 1)
            {
                NameList.Add(selectRows[0]["XMNAME"].ToString());
                if (!System.DBNull.Value.Equals(selectRows[0]["PARENTID"]))
                {
                    FindFather(selectRows[0]["PARENTID"].ToString(), dt, ref NameList);
                }
            }
        }

        /// <summary>
        /// 判断一个课题支出项目是不是叶子节点
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary isLeafTopic(JObject p)
        {
            //[{"topicXmId":"104"}]
            HybridDictionary rs = new HybridDictionary();

            string errorFlag = "判断一个课题支出项目是不是叶子节点,";

            try
            {
                p = base.DecryptoParam(p, false);

                // As in GetTopicXmNameFullPath, only a missing key is rejected here, and a
                // non-numeric value fails in decimal.Parse.
                if (!p.TryGetValue("topicXmId", out JToken topicXmJtoken))
                {
                    rs.Add("success", false);
                    rs.Add("message", errorFlag + "缺少项目Id。");
                    return rs;
                }

                string topicXmId = topicXmJtoken.ToString();

                // Counts the node rows that name this item as parent; an id with no node rows at
                // all also counts zero and is reported as a leaf.
                string sql = @"select count(0) from TOPICXM_NODE where PARENTID = " + decimal.Parse(topicXmId).ToString();
                int childCount = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql));

                rs.Add("success", true);
                rs.Add("data", childCount == 0);
            }
            catch (Exception ex)
            {
                rs.Add("success", false);
                rs.Add("message", errorFlag + ex.Message);
            }

            return rs;
        }

        [HttpPost]
        public HybridDictionary updateFinanceCostsItemLName(JObject p)
        {
            //[{"FCOSTSITEMLC":"0001", "FCOSTSITEMLN":"1111панллдлфрідлжјдлджп"}]
            HybridDictionary rs = new HybridDictionary();

            string errorFlag = "修改预算项目名称失败,";

            try
            {
                p = base.DecryptoParam(p, false);

                // Both the code and the new name are required and must be non-blank.
                if (!p.TryGetValue("FCOSTSITEMLC", out JToken theFCOSTSITEMLCJtoken) || string.IsNullOrWhiteSpace(theFCOSTSITEMLCJtoken.ToString()))
                {
                    rs.Add("success", false);
                    rs.Add("message", errorFlag + "缺少要修改的项目编码。");
                    return rs;
                }
                if (!p.TryGetValue("FCOSTSITEMLN", out JToken theFCOSTSITEMLNJtoken) || string.IsNullOrWhiteSpace(theFCOSTSITEMLNJtoken.ToString()))
                {
                    rs.Add("success", false);
                    rs.Add("message", errorFlag + "缺少要修改的项目名称。");
                    return rs;
                }

                // Both values are embedded as quoted literals with single quotes doubled. The
                // update is limited to lines whose header has FCOSTSITEMC '001'; if several
                // headers carry that code, the database rejects the scalar subquery and the catch
                // reports it.
                string sql = string.Format(@"update D_FinanceCostsItemL
	                set FCOSTSITEMLN='{0}'
	                where FCOSTSITEMLC='{1}' and SHEETPOINTER_XID=(select ID from D_FinanceCostsItem where FCOSTSITEMC='001' )", theFCOSTSITEMLNJtoken.ToString().Replace("'", "''"), theFCOSTSITEMLCJtoken.ToString().Replace("'", "''"));
                int childCount = RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);

                rs.Add("success", true);
                // The affected row count is returned as data, so an unknown code gives success
                // with 0.
                rs.Add("data", childCount);
            }
            catch (Exception ex)
            {
                rs.Add("success", false);
                rs.Add("message", errorFlag + ex.Message);
            }

            return rs;
        }

        [HttpPost]
        public HybridDictionary IsOldTopic(JObject p)
        {
            // Decryption and the key lookup sit outside the try, so a missing projectId leaves the
            // token null and ToObject throws a NullReferenceException out of the action; a
            // non-numeric value is caught below.
            p = base.DecryptoParam(p, false);
            p.TryGetValue("projectId", out JToken theProjectIdJtoken);
            string theProjectId = theProjectIdJtoken.ToObject<string>();
            HybridDictionary dicIn = new HybridDictionary();
            try
            {
                //查询该项目是否为老库项目
                string sql = string.Format(@"select islsdr from rate_budgettopic where billcode=(
select top 1 fcostsitemlc from d_financecostsiteml where id={0})", decimal.Parse(theProjectId).ToString());
                // The finance cost line with the given id supplies the code matched against the
                // topic's billcode; for Oracle the TOP 1 form is replaced by a rownum subquery.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = string.Format(@"select islsdr from rate_budgettopic where billcode=(
select * from (select fcostsitemlc from d_financecostsiteml where id={0}) where rownum<=1)", decimal.Parse(theProjectId).ToString());
                }
                // Convert.ToString turns a null or DBNull result into an empty string, so a topic
                // that is not found reads as false.
                string islsdr = Convert.ToString(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql));
                dicIn.Add("success", true);
                // Only an ISLSDR value of exactly "Y" gives true.
                dicIn.Add("data", islsdr == "Y" ? true : false);
                return dicIn;
            }
            catch (Exception ex)
            {
                dicIn.Add("success", false);
                dicIn.Add("message", ex.Message);
                return dicIn;
            }
        }
    }
}
