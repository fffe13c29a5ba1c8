/*
 * Web API checks for overlapping business-trip records and for repeated reimbursement months, plus
 * a lookup of a trip application's latest finished change. Each endpoint builds SQL text from
 * request values, runs it through RunServerFunctionObject.DBFunction and wraps the answer in R.
 * Request values reach the SQL through the private helpers: SqlId re-renders a parsed number,
 * SqlText doubles single quotes, SqlName accepts only identifier-shaped table names, and
 * TravelerMatch finds one ID inside the comma-separated TravelerIDs column. Two trip rows conflict
 * when they share a place code and a traveler and their date ranges intersect.
 */
using SelvaNo;
using SelvaNo.Base;
using PanSchema.DomainObject;
using VelnoNor.Models;
using VelnoNor.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlveLix;
using PanSchemaSimpleExpression;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    public class DocumentController : BaseApiController
    {
        /// <summary>
        /// Checks every detail row of document docID, and every traveler on each row, against rows
        /// of other documents in the same detail table. The answer holds one message per
        /// conflicting traveler and row in "msg", and the distinct bill codes of the conflicting
        /// main documents in "repeatBillCodeList".
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R CheckRepeatEngageByDoc(JObject obj)
        {
            // A missing key makes ToString throw before the blank check below runs, so that check
            // only catches keys that are present but blank.
            string docID = obj["docID"].ToString();
            string CLTableName = obj["CLTableName"].ToString();
            string MainTableName = obj["MainTableName"].ToString();


            if (string.IsNullOrWhiteSpace(docID) || string.IsNullOrWhiteSpace(CLTableName) || string.IsNullOrWhiteSpace(MainTableName))
            {
                throw new Exception("CheckRepeatEngageByDoc：参数缺失！");
            }
            Hashtable msgObj = new Hashtable();
            List<string> res = new List<string>();
            List<string> repeatBillCodeList = new List<string>();
            // SqlName throws on a table name that is not identifier-shaped, and SqlId throws
            // FormatException on a non-numeric docID. This query only supplies row IDs; each row
            // is reloaded through GetCardData below.
            DataTable dtCl = this.RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text,
                  $"select ID,TravelerIDs,TravelSDate,TravelEDate,TravelPlace_Code,TravelPlace from {SqlName(CLTableName)} where sheetpointer_xid={SqlId(docID)}").Tables[0];
            // Oracle compares the date columns against to_date values, and other databases get
            // plain quoted text, so the condition is built in two forms.
            bool isOracle = this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.oracle;

            for (int i = 0; i < dtCl.Rows.Count; i++)
            {

                DataTable dtThisCl = this.RunServerFunctionObject.DBFunction.GetCardData(CLTableName, decimal.Parse(dtCl.Rows[i]["id"].ToString()));
                DataRow ThisClRow = dtThisCl.Rows[0];
                string TravelerIDs = ThisClRow["TravelerIDs"].ToString();
                // The dates are converted to yyyy-MM-dd text so they fit the 'yyyy-mm-dd' pattern
                // in the Oracle to_date call.
                string TravelSDate = ThisClRow["TravelSDate"].ToString().ToDate("yyyy-MM-dd");
                string TravelEDate = ThisClRow["TravelEDate"].ToString().ToDate("yyyy-MM-dd");
                string TravelPlace_Code = ThisClRow["TravelPlace_Code"].ToString();
                string TravelPlace = ThisClRow["TravelPlace"].ToString();
                // Each traveler is checked separately. For example, "12,34" gives "12" and "34".
                string[] peo = TravelerIDs.Split(',');
                for (int j = 0; j < peo.Length; j++)
                {
                    // Overlap test: the other row starts no later than this row ends, and it ends
                    // no earlier than this row starts. A trip from day 5 to day 8 and one from day
                    // 8 to day 10 conflict, because 8 <= 8 and 10 >= 5, so sharing one end day
                    // counts.
                    string dateCond = isOracle
                        ? $"TravelSDate <= to_date('{SqlText(TravelEDate)}','yyyy-mm-dd') and TravelEDate >= to_date('{SqlText(TravelSDate)}','yyyy-mm-dd')"
                        : $"TravelSDate <= '{SqlText(TravelEDate)}' and TravelEDate >= '{SqlText(TravelSDate)}'";
                    // Excluding rows whose sheetpointer_xid equals docID keeps a document's own
                    // rows, including its sibling rows, from matching themselves.
                    string sql = $@"select SHEETPOINTER_XID from {SqlName(CLTableName)} where sheetpointer_xid!={SqlId(docID)} and TravelPlace_Code='{SqlText(TravelPlace_Code)}' and {TravelerMatch(peo[j])} and {dateCond}";

                    DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first matching row is used, so each traveler on each row
                        // reports at most one conflicting document.
                        decimal SHEETPOINTER_XID = decimal.Parse(dt.Rows[0]["SHEETPOINTER_XID"].ToString());
                        sql = string.Format("select BILLCODE from {0} where ID = {1}", SqlName(MainTableName), SHEETPOINTER_XID);
                        string repeatBillCode = this.RunServerFunctionObject.DBFunction.ExecuteScalar(System.Data.CommandType.Text, sql).ToString();
                        if (!string.IsNullOrWhiteSpace(repeatBillCode))
                        {
                            // Bill codes are kept unique, but a message is still added each time,
                            // so "msg" can name the same bill several times.
                            if (!repeatBillCodeList.Exists(delegate (string b)
                            {
                                return b.Equals(repeatBillCode);
                            }))
                            {
                                repeatBillCodeList.Add(repeatBillCode);
                            }
                            // The traveler ID is parsed as a decimal to load the user name for the
                            // message; a non-numeric entry throws here.
                            var user = this.RunServerFunctionObject.DBFunction.SelectEntity<D_USER>(decimal.Parse(peo[j]));
                            string m = "出差人:" + user.Name + "，目的地：" + TravelPlace + "，在单据" + repeatBillCode + "中存在重复时间、地点的行程数据。";
                            res.Add(m);
                        }
                    }
                }
            }
            // When nothing overlaps, both lists are empty and the call still returns success.
            msgObj.Add("msg", res);
            msgObj.Add("repeatBillCodeList", repeatBillCodeList);
            return R.Success(msgObj);
        }

        /// <summary>
        /// 检查出差人员在指定时间段是否存在重复
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool DoCheckBusinessPeo(JObject obj, string childTableName, string parentTableName, out string msg)
        {
            // Checks each traveler in peoIDs against childTableName for the same place code and an
            // overlapping date range in any document other than docID. It returns true if any
            // traveler conflicts. msg is overwritten on each hit, so it ends with the message for
            // the last conflicting traveler in list order, and it stays empty when none conflict.
            bool res = false;
            msg = "";
            string peoIDs = obj["peoIDs"].ToString();
            string sDate = obj["sDate"].ToDate("yyyy-MM-dd");
            string eDate = obj["eDate"].ToDate("yyyy-MM-dd");
            string placeCode = obj["placeCode"].ToString();
            string placeName = obj["placeName"].ToString();
            string docID = obj["docID"].ToString();
            string[] peo = peoIDs.Split(',');
            bool isOracle = base.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.oracle;
            for (int i = 0; i < peo.Length; i++)
            {
                //开始日期小于自己的结束日期 并且 结束日期大于自己的开始日期
                string sql = $@"select SHEETPOINTER_XID from {childTableName} 
                            where {TravelerMatch(peo[i])} and TravelPlace_Code='{SqlText(placeCode)}' and SHEETPOINTER_XID!={SqlId(docID)} 
                            and TravelSDate <= '{SqlText(eDate)}' and   TravelEDate >= '{SqlText(sDate)}'";
                // For Oracle the query is rebuilt so that the request dates go through to_date.
                if (isOracle)
                {
                    sql = $@"select SHEETPOINTER_XID from {childTableName} 
                    where {TravelerMatch(peo[i])} and TravelPlace_Code='{SqlText(placeCode)}' and SHEETPOINTER_XID!={SqlId(docID)} 
                    and (TravelSDate <= to_date('{SqlText(eDate)}','yyyy-mm-dd') and TravelEDate >= to_date('{SqlText(sDate)}','yyyy-mm-dd'))";
                }
                DataTable dt = base.RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    res = true;
                    
                    // Only the first conflicting row's parent document is named in the message.
                    decimal SHEETPOINTER_XID = decimal.Parse(dt.Rows[0]["SHEETPOINTER_XID"].ToString());
                    var billCode = base.RunServerFunctionObject.DBFunction.ExecuteScalar(System.Data.CommandType.Text, $"select BillCode from {parentTableName} where ID = {SHEETPOINTER_XID}").ToString();

                    var user = base.RunServerFunctionObject.DBFunction.SelectEntity<D_USER>(decimal.Parse(peo[i]));
                    msg =  "出差人：" + user.Name + "，出差目的地：" + placeName + "，在单据" + (billCode != null ? billCode.ToString() : "主单据不存在") + "中存在重复行程数据，无法完成申请，请确认并修改！";
                    
                }
            }
            return res;
        }

        [DecryptoParam]
        [HttpPost]
        public R CheckBusinessPeo(JObject obj)
        {
            // The detail table depends on the deployment's system name: Before_EngageL when it
            // equals "calmevex", otherwise Before_EngageCL. The parent table is BEFORE_ENGAGE in
            // both cases. "isHas" is true on any conflict.
            bool res = false;
            string msg;
            string childTableName = "Before_EngageCL";
            if (AlveLix.PanEnvironment.SystemName == "calmevex") 
            {
                childTableName = "Before_EngageL";
            }
            res = DoCheckBusinessPeo(obj, childTableName, "BEFORE_ENGAGE", out msg);
            return R.Success().Put("isHas", res).Put("msg", msg);
        }
        [DecryptoParam]
        [HttpPost]
        public R CheckResearchBusinessPeo(JObject obj)
        {
            // This is the same overlap check run against the research-funds detail and parent
            // tables.
            bool res = false;
            string msg;
            res = DoCheckBusinessPeo(obj, "Before_ResearchFundsCL", "BEFORE_RESEARCHFUNDS", out msg);
            return R.Success().Put("isHas", res).Put("msg", msg);
        }

        /// <summary>
        /// 校验是否报销哺乳费用月份是否存在过
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R CheckTEFBX(JObject obj)
        {
            // "month" must be a JSON array, because otherwise the cast gives null and month.Count
            // throws. For each month, the loop looks for another bill, one whose id differs from
            // billID, that the same creator made and that has a detail line with that PayMonth.
            JArray month = obj["month"] as JArray;
            string billID = obj["id"].ToString();
            string userID = obj["userid"].ToString();
            List<string> msg = new List<string>();
            for (int i = 0; i < month.Count; i++)
            {
                // The detail lines are joined to their header through sheetpointer_xid. PayMonth
                // is compared as exact text, so the request must use the stored month format.
                string sql = "select b.billcode from After_ChildCareFeeL a,After_ChildCareFee b " +
                    "where a.sheetpointer_xid=b.id and b.CreateCode_xID=" + SqlId(userID) + " and  a.PayMonth='" + SqlText(month[i]?.ToString()) + "' and b.id!=" + SqlId(billID);

                DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    msg.Add("您所申请报销的月份[" + month[i]?.ToString() + "]已经存在报销数据，请勿重复申请。");
                }
            }
            // An empty list means no requested month was reimbursed before.
            return R.Success().Put("msg", msg);
        }

        /// <summary>
        /// 获取修改出差信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [DecryptoParam]
        [HttpPost]
        public R CCChangeGetInfo(JObject obj)
        {
            // The parsed ccid serves both as the SQID of change records and as the id of the
            // original Before_Engage record.
            string ccid = SqlId(obj["ccid"].ToString());
            bool isSourceChange = true;
            // Selects change records of this application whose check document points to a node of
            // type End. Ordering by id desc puts the newest finished change in Rows[0].
            string sql = @"select a.* from Before_EngageChange a,ad_checkdoc b,ad_node c 
                where a.id=b.documentid and b.doctablename='Before_EngageChange' and b.nextnode_xID=c.id and c.nodetype='End' 
                and SQID=" + ccid +
                @" order by a.id desc";
            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql).Tables[0];
            string sqlSource = "select * from Before_Engage where id=" + ccid;
            DataTable dtSource = this.RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sqlSource).Tables[0];
            // CreateDate always comes from the original application, even when a change record is
            // returned, and it is empty if the application is missing.
            string CreateDate = dtSource.Rows.Count > 0 ? dtSource.Rows[0]["CreateDate"].ToString() : "";
            
            // With no finished change, the original application is used instead. isSourceChange
            // becomes false, and changeID and changeBillCode then carry the application's own id
            // and billcode.
            if (dt.Rows.Count == 0)
            {
                isSourceChange = false;
                dt = dtSource;
            }
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                HybridDictionary dic = new HybridDictionary();
                dic.Add("ApplyReason", row["ApplyReason"].ToString());
                dic.Add("CLTrafficMoney", row["CLTrafficMoney"].ToString());
                dic.Add("CLHotelMoney", row["CLHotelMoney"].ToString());
                dic.Add("RoadAmount", row["RoadAmount"].ToString());
                dic.Add("CLTravelAllowance", row["CLTravelAllowance"].ToString());
                dic.Add("CLFoodAllowance", row["CLFoodAllowance"].ToString());
                dic.Add("CLMeetingMoney", row["CLMeetingMoney"].ToString());
                dic.Add("CLOtherMoney", row["CLOtherMoney"].ToString());
                dic.Add("isSourceChange", isSourceChange);
                dic.Add("changeID", row["id"].ToString());
                dic.Add("changeBillCode", row["billcode"].ToString());
                dic.Add("createDate", CreateDate);
                dic.Add("CLReasonType_xID", row["CLReasonType_xID"].ToString());
                // The reason-type name is read from D_Parameter_Line by the row's
                // CLReasonType_xID.
                string CLReasonType = this.RunServerFunctionObject.DBFunction.ExecuteScalar(System.Data.CommandType.Text, "select valuename from D_Parameter_Line where id=" + row["CLReasonType_xID"].ToString()).ToString();

                dic.Add("CLReasonType", CLReasonType);

                return R.Success(dic);
            }
            else
            {
                // This error is returned only when neither a finished change nor the original
                // application exists.
                return R.Error("差旅信息不存在！");
            }
            


        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, for example
        /// a'b becomes a''b. A null input stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The four patterns match the ID as the only entry, the first, the last, or a middle entry
        /// of the list. For example, ID 7 matches "7", "7,9", "3,7" and "3,7,9", but not "17,9" or
        /// "3,17", because each pattern is anchored on a comma or the end of the text.
        /// </summary>
        private static string TravelerMatch(string id)
        {
            string v = SqlText(id);
            return $"(TravelerIDs = '{v}' or TravelerIDs like '{v},%' or TravelerIDs like '%,{v}' or TravelerIDs like '%,{v},%')";
        }

        /// <summary>
        /// Parses with the invariant culture and renders the number again, so only numeric text
        /// reaches the SQL. For example, " 42 " becomes "42". Non-numeric input throws
        /// FormatException, and null throws ArgumentNullException.
        /// </summary>
        private static string SqlId(string value)
        {
            return decimal.Parse(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts a letter or underscore followed by letters, digits or underscores.
        /// "Before_EngageCL" passes, while "dbo.T" fails on the dot and throws with the rejected
        /// name in the message.
        /// </summary>
        private static string SqlName(string value)
        {
            if (!Regex.IsMatch(value, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                throw new Exception("非法的表名：" + value);
            }
            return value;
        }


    }
}
