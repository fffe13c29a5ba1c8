/*
 * Serves HTTP POST endpoints for research-fund documents. Most actions decrypt the incoming
 * JObject through the base controller's DecryptoParam, check for required keys, and query tables
 * through RunServerFunctionObject.DBFunction. They answer with a HybridDictionary holding a
 * "success" flag plus either data keys or a failure text; GenerateOnWayInfo instead writes rows
 * and returns an R built from R.Success(). Ids are run through decimal.Parse before going into SQL
 * or DataTable filter text, so a non-numeric id raises an exception, which the surrounding catch,
 * where one exists, turns into a failure message. IsBothInOneOrgTree loads the whole organization
 * node table and hands the parent walk to the recursive find helper.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web;
using System.Text;
using System.Web.Http;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelnoNor;
using VelnoNor.ExternalServiceInterface;
using System.Collections.Specialized;
using AlveLix;

namespace VelnoNor.Framework.Controllers
{
    /// <summary>
    /// Failure keys differ between actions: most put the text under "message", while
    /// IsBothInOneOrgTree uses "msg".
    /// </summary>
    public class ResearchFundsController : BaseApiController
    {

        [HttpPost]
        /// <summary>
        /// 测试
        /// </summary>
        /// <returns></returns>
        public HybridDictionary Test()
        {
            // Reads no input and returns an empty dictionary.
            HybridDictionary dicIn = new HybridDictionary();


            return dicIn;
        }



        /// <summary>
        /// 科研申请子表
        /// </summary>
        /// <param name="p">传入参数</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary getSQHYChild(JObject p)
        {
            HybridDictionary result = new HybridDictionary();
            // Prefix put in front of every failure message from this action, including exception
            // text from the catch.
            string errorFlag = "获取研经费申请下的会议相关明细失败,";
            try
            {
                // The keys are read from the decrypted object, so this reassignment has to come
                // before the lookup.
                p = base.DecryptoParam(p, false);

                // A missing key and a blank value both fail here; a present non-numeric value
                // passes and fails later in decimal.Parse.
                if (!p.TryGetValue("id", out JToken id) || string.IsNullOrWhiteSpace(id.ToString()))
                {
                    result.Add("success", false);
                    result.Add("message", errorFlag + "缺少科研经费申请编号。");
                    return result;
                }

                // Round-trips the id through decimal so only a number reaches the filter text; for
                // example " 42 " becomes "42", while "abc" throws FormatException and lands in the
                // catch.
                string safeId = decimal.Parse(id.ToString()).ToString();

                List<HybridDictionary> list_sz = new List<HybridDictionary>();
                List<HybridDictionary> list_zh = new List<HybridDictionary>();

                // Child rows linked to the application through Sheetpointer_xid fill list_sz; the
                // second query fills list_zh the same way from the other child table.
                DataTable dt = RunServerFunctionObject.DBFunction.GetCardData("Before_ResearchFundsHYSZ", "BEFORE_RESEARCHFUNDSHYSZ.Sheetpointer_xid=" + safeId);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    HybridDictionary dic = new HybridDictionary();
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        // Each row becomes a dictionary keyed by column name, so the client sees
                        // the table's column names unchanged; an empty table gives an empty list,
                        // not a failure.
                        dic.Add(dt.Columns[j].ColumnName, dt.Rows[i][dt.Columns[j].ColumnName]);
                    }
                    list_sz.Add(dic);
                }

                dt = RunServerFunctionObject.DBFunction.GetCardData("Before_ResearchFundsHYXY", "Before_ResearchFundsHYXY.Sheetpointer_xid=" + safeId);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    HybridDictionary dic = new HybridDictionary();
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        dic.Add(dt.Columns[j].ColumnName, dt.Rows[i][dt.Columns[j].ColumnName]);
                    }
                    list_zh.Add(dic);
                }

                result.Add("success", true);
                result.Add("list_sz", list_sz);
                result.Add("list_zh", list_zh);
                return result;
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", errorFlag + ex.Message);
                return result;
            }
        }

        [HttpPost]
        /// <summary>
        /// 根据用户Id获取岗位code
        /// </summary>
        /// <returns></returns>
        public HybridDictionary getUserPostCodeByUserId(JObject p)
        {
            HybridDictionary result = new HybridDictionary();
            string errorFlag = "根据用户Id获取岗位code失败,";
            try
            {
                p = base.DecryptoParam(p, false);

                if (!p.TryGetValue("id", out JToken id) || string.IsNullOrWhiteSpace(id.ToString()))
                {
                    result.Add("success", false);
                    result.Add("message", errorFlag + "缺少人员编号。");
                    return result;
                }

                // SQL Server's ISNULL and Oracle's nvl play the same role, so the function name is
                // picked from the configured database type and slotted into {0}.
                string isNullFlag = "ISNULL";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    isNullFlag = "nvl";
                };

                string sql = @"select  {0}(r2.VALUECODE,'') POSTCODE
                            from d_user a 
                            left join D_PARAMETER_LINE r2 on a.POST_XID=r2.id
							where a.ID={1}";
                // The id is normalized through decimal.Parse before filling {1}; a user whose
                // POST_XID matches no parameter line gets the null-replacing function's fallback
                // instead of the join's null.
                sql = string.Format(sql, isNullFlag, decimal.Parse(id.ToString()).ToString());
                string postcode = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
                result.Add("success", true);
                result.Add("postcode", postcode);
                return result;
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", errorFlag + ex.Message);
                return result;
            }
        }

        /// <summary>
        /// 科研单据预算使用模式检查
        /// </summary>
        /// <param name="p">传入参数</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary checkBudgetUsePattern(JObject p)
        {
            HybridDictionary result = new HybridDictionary();

            string errorFlag = "科研单据预算使用情况检查,";
            try
            {
                p = base.DecryptoParam(p, false);

                // Both tablename and docid are required; each missing or blank one returns its own
                // message before any query runs.
                if (!p.TryGetValue("tablename", out JToken tablename) || string.IsNullOrWhiteSpace(tablename.ToString()))
                {
                    result.Add("success", false);
                    result.Add("message", errorFlag + "缺少 tablename 参数。");
                    return result;
                }

                if (!p.TryGetValue("docid", out JToken docid) || string.IsNullOrWhiteSpace(docid.ToString()))
                {
                    result.Add("success", false);
                    result.Add("message", errorFlag + "缺少 docid 参数。");
                    return result;
                }

                // From here errorFlag changes role: it collects the validation messages for the
                // budget lines, and any non-empty text at the end means the check failed. An
                // exception after this point is reported with the messages collected so far in
                // front of it.
                errorFlag = "";

                string version = AlveLix.PanEnvironment.SystemName;
                if (version == "velnenex")
                {
                    //getCardData
                    DataTable tempDt = RunServerFunctionObject.DBFunction.GetCardData(tablename.ToString(), decimal.Parse(docid.ToString()));
                    string theTopicNameId = "";
                    if (tablename.ToString() == "Before_ResearchFunds")
                    {
                        theTopicNameId = tempDt.Rows[0]["TopicName_xID"].ToString();
                    }
                    else
                    {
                        theTopicNameId = tempDt.Rows[0]["AfterTopicName_xID"].ToString();
                    }
                }

                // Pulls every budget line this document applies for, joined to its budget account,
                // that account's budget source code (VALUECODE) and the finance account name.
                string sql = @"select b.BUDGETCODE,b.FCOSTSITEML_XID,b.FINANCEACCOUNT_XID,d.APPLYAMOUNT,s.VALUECODE,b.FrozenRemain,f.NAME FINANCEACCOUNT
                                from RATE_DOCBUDGETAPPLY d 
                                left join RATE_BUDGETACCOUNT b on b.ID=d.BUDGETID_XID
                                left join D_PARAMETER_LINE s on s.ID=b.BUDGETSOURCE_XID
                                left join D_FinanceAccount f on f.ID=b.FINANCEACCOUNT_XID
                                where MAINDOCTABLENAME='{0}' and MAINDOCID={1}";
                // The table name is embedded as a quoted literal, so single quotes are doubled;
                // docid is normalized through decimal.Parse as elsewhere.
                sql = string.Format(sql, tablename.ToString().Replace("'", "''"), decimal.Parse(docid.ToString()).ToString());
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                foreach (DataRow dr in dt.Rows)
                {
                    var theAMT = Convert.ToDecimal(dr["APPLYAMOUNT"]);
                    var theCode = dr["BUDGETCODE"].ToString();
                    var theFINANCEACCOUNT = dr["FINANCEACCOUNT"].ToString();
                    var theYearValueCode = dr["VALUECODE"].ToString();
                    // Only lines whose budget source code is "012" are checked; lines with any
                    // other code pass without a message.
                    if (theYearValueCode == "012")
                    {
                        var theCostSiteml = decimal.Parse(dr["FCOSTSITEML_XID"].ToString());
                        var theFinanceAccountXid = decimal.Parse(dr["FINANCEACCOUNT_XID"].ToString());

                        // Searches the whole budget account table for accounts with source code
                        // "011" on the same cost item and finance account as the line being
                        // checked.
                        string sql2 = @"select b.* from RATE_BUDGETACCOUNT b
                                        left join D_PARAMETER_LINE s on s.ID = b.BUDGETSOURCE_XID
                                        where s.VALUECODE = '011' and FCOSTSITEML_XID = " + theCostSiteml.ToString() + " and FINANCEACCOUNT_XID = " + theFinanceAccountXid.ToString();
                        DataTable tempDt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                        if (tempDt.Rows.Count == 0)
                        {
                            // Having no such account at all is itself a failure, and the message
                            // names the line's finance account.
                            errorFlag += "未找到所申请的支出项目【" + theFINANCEACCOUNT + "】关联的外拨资金预算!";
                        }
                        else
                        {
                            //优先找外拨资金的预算
                            DataRow[] aRows = dt.Select(@"VALUECODE = '011' and FCOSTSITEML_XID = " + theCostSiteml.ToString() + " and FINANCEACCOUNT_XID = " + theFinanceAccountXid.ToString());
                            // If the document's own rows already include a matching "011" account,
                            // those rows are checked against the amount applied for them, instead
                            // of the database rows.
                            if (aRows.Length != 0)
                            {
                                foreach (DataRow theRow in aRows)
                                {
                                    var theRemain = Convert.ToDecimal(theRow["FrozenRemain"]);
                                    var applyAMT = Convert.ToDecimal(theRow["APPLYAMOUNT"]);
                                    // Only a frozen remainder strictly larger than this document's
                                    // applied amount is flagged; for example FrozenRemain 500 and
                                    // APPLYAMOUNT 200 report 300 unused, while 200 and 200 pass.
                                    if (theRemain > applyAMT)
                                    {
                                        errorFlag += "您本次所申请的支出项目【" + theFINANCEACCOUNT + "】，其外拨资金仍有 " + (theRemain - applyAMT).ToString() + " 未使用，请优先使用外拨资金！";
                                    }
                                }
                            }
                            else
                            {
                                // Without such a row in the document, every matching database
                                // account with a positive frozen remainder is reported, with the
                                // full remainder as the unused amount.
                                foreach (DataRow theRow in tempDt.Rows)
                                {
                                    var theRemain = Convert.ToDecimal(theRow["FrozenRemain"]);
                                    if (theRemain > 0)
                                    {
                                        errorFlag += "您本次所申请的支出项目【" + theFINANCEACCOUNT + "】，其外拨资金仍有 " + theRemain.ToString() + " 未使用，请优先使用外拨资金！";
                                    }
                                }
                            }
                        }
                    }
                }

                // Several messages can be joined here, one per flagged account, and they are
                // returned together as a single failure.
                if (!string.IsNullOrWhiteSpace(errorFlag))
                {
                    result.Add("success", false);
                    result.Add("message", errorFlag);
                    return result;
                }

                result.Add("success", true);
                result.Add("data", "验证成功！");
                return result;
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("message", errorFlag + ex.Message);
                return result;
            }
        }


        /// <summary>
        /// 判断两个组织机构节点是不是在一棵树上
        /// </summary>
        /// <param name="p">传入参数</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary IsBothInOneOrgTree(JObject p)
        {
            // Unlike the other dictionary actions here, there is no try/catch, so a decryption
            // failure or a non-numeric youngerOrgId raises an exception out of the action instead
            // of producing a failure dictionary.
            p = base.DecryptoParam(p, false);

            HybridDictionary result = new HybridDictionary();

            p.TryGetValue("youngerOrgId", out JToken youngerOrgJtoken);
            p.TryGetValue("elderOrgId", out JToken elderOrgJtoken);

            if (youngerOrgJtoken == null || string.IsNullOrWhiteSpace(youngerOrgJtoken.ToString()))
            {
                result.Add("success", false);
                result.Add("msg", "缺少 youngerOrgId 参数。");
                return result;
            }
            if (elderOrgJtoken == null || string.IsNullOrWhiteSpace(elderOrgJtoken.ToString()))
            {
                result.Add("success", false);
                result.Add("msg", "缺少 elderOrgId 参数。");
                return result;
            }

            string youngerOrgId = youngerOrgJtoken.ToString();
            string elderOrgId = elderOrgJtoken.ToString();

            // Identical ids count as one tree without any query; the comparison is on raw text, so
            // "7" and "07" are not treated as equal.
            if (youngerOrgId.Equals(elderOrgId))
            {
                result.Add("success", true);
                result.Add("ishave", true);
                return result;
            }

            // The whole node table is read once, and the parent chain is then walked in memory
            // through DataTable.Select.
            string sql = @"select ID,PARENTID from ORGANIZATION_NODE";
            DataTable tempDt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            bool shaveFather = false;
            if (tempDt.Rows.Count == 0)
            {
                shaveFather = false;
            }
            else
            {
                bool isFinish = false;
                // A youngerOrgId that matches no node, or whose node has a null PARENTID, gives
                // false.
                DataRow[] selectRows = tempDt.Select("ID = " + decimal.Parse(youngerOrgId).ToString());
                if (selectRows.Count() > 0)
                {
                    if (System.DBNull.Value.Equals(selectRows[0]["PARENTID"]))
                    {
                        shaveFather = false;
                        isFinish = true;
                    }
                    else
                    {
                        // elderOrgId is compared as text with the string form of PARENTID, so it
                        // has to be written the way the column value prints.
                        if (selectRows[0]["PARENTID"].ToString().Equals(elderOrgId))
                        {
                            shaveFather = true;
                            isFinish = true;
                        }
                        else
                        {
                            // Ancestors above the direct parent are checked by find, which writes
                            // the answer back through the ref flag.
                            find(tempDt, selectRows[0]["PARENTID"].ToString(), elderOrgId, ref shaveFather, isFinish);
                        }
                    }
                }
                else
                {
                    shaveFather = false;
                    isFinish = true;
                }
            }

            result.Add("success", true);
            result.Add("ishave", shaveFather);
            return result;
        }

        /// <summary>
        /// Moves one step up from youngerOrgId per call: a row without a parent or an id that
        /// matches no row ends the walk with false, a parent equal to elderOrgId ends it with true,
        /// and any other parent recurses. Example: for chain 5→3→1 and elderOrgId "1", the caller
        /// finds parent 3 for node 5, then this call finds node 3's parent 1 and sets rs to true.
        /// </summary>
        private void find(DataTable dt, string youngerOrgId, string elderOrgId, ref bool rs, bool isFinish)
        {
            if (!isFinish || !rs)
            {
                // youngerOrgId here is the parent id text taken from the previous row, placed
                // directly into the filter expression.
                DataRow[] selectRows = dt.Select("ID = " + youngerOrgId);
                if (selectRows.Count() > 0)
                {
                    if (System.DBNull.Value.Equals(selectRows[0]["PARENTID"]))
                    {
                        rs = false;
                        isFinish = true;
                    }
                    else
                    {
                        if (selectRows[0]["PARENTID"].ToString().Equals(elderOrgId))
                        {
                            rs = true;
                            isFinish = true;
                        }
                        else
                        {
                            find(dt, selectRows[0]["PARENTID"].ToString(), elderOrgId, ref rs, isFinish);
                        }
                    }
                }
                else
                {
                    rs = false;
                    isFinish = true;
                }
            }
        }

        /// <summary>
        /// 生成在途信息
        /// </summary>
        /// <param name="obj">单据Id 当前登录所在所</param>
        /// <returns></returns>
        [DecryptoParamAttribute]
        [HttpPost]
        public R GenerateOnWayInfo(JObject obj)
        {
            // Keys are read by indexer straight off obj, so a missing DocTableName, BeforeCLID or
            // AfterEngageCLID ends in an exception rather than a failure result; the table name
            // passes through SqlHelper.getSafeParam before it is stored.
            string tablename = obj["DocTableName"].ToString();
            tablename = AlveLix.SqlHelper.getSafeParam(tablename);
            decimal beofCLId = decimal.Parse(obj["BeforeCLID"].ToString());//关联事前出差单
            decimal afterECLId = decimal.Parse(obj["AfterEngageCLID"].ToString());

            // Existing in-transit rows for this pre-trip document are deleted before new ones are
            // written, so calling again for the same BeforeCLID replaces the rows instead of
            // adding duplicates.
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete   from After_EngageOnWayInfo where BeforeDocTableName='Before_EngageCL' and BeforeDocID=" + beofCLId);
            DataTable dtCL = RunServerFunctionObject.DBFunction.GetCardData("Before_EngageCL", "Before_EngageCL.SheetPointer_xID=" + beofCLId);
            // The origin place is the first area flagged IsMainCity = 'Y'; with no such area it
            // stays an empty string.
            DataTable dtCity = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select name from Rate_AllCountryArea where IsMainCity = 'Y'").Tables[0];
            string cityName = "";
            if (dtCity.Rows.Count > 0)
            {
                cityName = dtCity.Rows[0][0].ToString();
            }
            StringBuilder bb = new StringBuilder();
            double houtrs = 0;
            foreach (DataRow dr in dtCL.Rows)
            {
                NameValueCollection nc = new NameValueCollection();
                // The date columns are cast straight to DateTime, so a row with a null travel date
                // throws.
                DateTime start = (DateTime)dr["TravelSDate"];
                DateTime end = (DateTime)dr["TravelEDate"];
                // The in-transit time is the whole span from start to end in fractional hours; for
                // example 08:00 on one day to 14:00 the next gives 30.
                TimeSpan ts = new TimeSpan(end.Ticks - start.Ticks);
                houtrs = ts.TotalHours;
                nc.Add("ArrivalPlace", dr["TravelPlace"].ToString());//目的地
                nc.Add("AfterEngageCLID", afterECLId.ToString());//关联事后差旅申请单ID
                nc.Add("ArrivalTime", dr["TravelEDate"].ToString());//抵达时间
                nc.Add("BeforeDocID", beofCLId.ToString());
                nc.Add("BeforeDocTableName", "Before_EngageCL");
                nc.Add("CreateUserID", RunServerFunctionObject.CurrentUserID.ToString());
                nc.Add("DocTableName", tablename);
                nc.Add("OnWaySpend", houtrs.ToString());//在途时间
                nc.Add("OriginPlace", cityName);//来源地
                nc.Add("OriginTime", dr["TravelSDate"].ToString());//出发时间
                // Each travel row becomes one After_EngageOnWayInfo record built from the
                // collected name/value pairs.
                RunServerFunctionObject.DBFunction.CreateSingle("After_EngageOnWayInfo", nc);
                // The summary gains one segment per row in the form
                // origin--destination,在途<hours>小时; and is returned under "info"; with no travel
                // rows it is empty.
                bb.Append(cityName);
                bb.Append("--" + dr["TravelPlace"].ToString());
                bb.Append(",在途");
                bb.Append(houtrs);
                bb.Append("小时;");
            };
            return R.Success().Put("info", bb.ToString());
        }
    }
}
