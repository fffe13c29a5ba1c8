  /*
   * Builds the current year's asset statistics for each company and serves lookups of years,
   * companies and budget summaries. updBDAStatsDataAsset loads every asset and the valid
   * organization tree, and getCompanyInfo walks each asset's node up to its owning company. It
   * then totals count, value and depreciation per company and runs per-company aggregate queries
   * for additions, scrapping, check-plan differences and changes. It queues a delete and an insert
   * for each company and runs all deletes as one batch and all inserts as another. The read
   * endpoints build SQL, with an Oracle variant where date functions differ, pass it to
   * GetDataBySQL, and some reshape the rows into name/code/value trees.
   */
  using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using Newtonsoft.Json.Linq;
using AlveLix;
using PanSchema.DomainObject;
using System.Linq;
using System.Web.Http;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VelnoNor.Controllers {
    /// <summary>
    /// 工程管理 预算统计相关接口
    /// </summary>
    public partial class BDAController : BaseApiController {
        #region 计划管理
        /// <summary>
        /// 按照年度，单位更新新增/处置的数量，价值信息
        /// </summary>
        /// <returns></returns>
        /// 
        [HttpGet]
        [HttpPost]
        public HybridDictionary updBDAStatsDataAsset() {
            // Every outcome is reported through this dictionary's "success" and "error" keys,
            // because the catch below turns any exception into success false.
            HybridDictionary ret = new HybridDictionary();
            try {
                // These defaults use SQL Server syntax, and the switch below swaps in Oracle
                // forms. There are three year expressions because the queries refer to CREATEDATE
                // with the alias a., with no alias, and with the alias p.
                var PanIsnull = "isnull(sum(MILEAGE),0)";
                var PanIsnullYear = "DatePart(yyyy,a.CREATEDATE)";
                var PanIsnullYear2 = "DatePart(yyyy,CREATEDATE)";
                var PanIsnullYear3 = "DatePart(yyyy,p.CREATEDATE)";
                var PanIsnullDate = "getdate()";
                var DBPanIsnull = "isnull";
                // Only Oracle changes the fragments, so any other database type keeps the SQL
                // Server forms set above.
                switch (RunServerFunctionObject.SystemFunction.DBType) {
                    case PanDataBaseType.Oracle:
                        PanIsnull = "nvl(sum(MILEAGE),0)";
                        PanIsnullYear = "to_char(a.CREATEDATE,'yyyy')";
                        PanIsnullYear2 = "to_char(CREATEDATE,'yyyy')";
                        PanIsnullYear3 = "to_char(p.CREATEDATE,'yyyy')";
                        PanIsnullDate = "sysdate";
                        DBPanIsnull = "nvl";
                        break;
                }

                // All asset rows are loaded with no filter and matched to companies in memory, not
                // in SQL.
                var dtNums = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select ID,AssetValue,ORGCODE_XID,AccumulatedDepreciation from RATE_ASSETINFO");
                var dt_assets = dtNums.Tables[0];
                // Only nodes with INVALID='N' are loaded, so an asset whose node, or any ancestor
                // of it, is invalid resolves to no company in getCompanyInfo.
                dtNums = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select RECORDID,PARENTID,ISCOMPANY,CODE,NAME from D_ORGANIZATION o join ORGANIZATION_NODE n on o.ID=n.RECORDID where INVALID='N'");
                var dt_orgNode = dtNums.Tables[0];

                // The current year row is read later as Rows[0]. If no active year parameter
                // matches the server's year, that access throws and the catch reports success
                // false before anything is written.
                var dtAnnualCurrent = getCurrentYearDataTable();

                // Each company row gets exactly one delete and one insert below. A company with no
                // assets still gets a row with zero totals.
                var dtCom = getDtCompanyDataTable();

                //设备信息
                ArrayList arrassets = new ArrayList();
                // Each asset becomes a dictionary of its columns plus the owning company's fields.
                // When getCompanyInfo returns an empty dictionary, the HybridDictionary indexer
                // yields null for Com_xID, ComCode and ComName.
                foreach (DataRow r in dt_assets.Rows) {
                    HybridDictionary dic = new HybridDictionary();
                    foreach (DataColumn c in dt_assets.Columns) {
                        dic.Add(c.ColumnName, r[c]);
                    }
                    // A DBNull ORGCODE_XID becomes an empty string here, which getCompanyInfo
                    // treats as no company.
                    HybridDictionary dic_com = getCompanyInfo(r["ORGCODE_XID"].ToString(), dt_orgNode);
                    dic.Add("Com_xID", dic_com["Com_xID"]);
                    dic.Add("ComCode", dic_com["ComCode"]);
                    dic.Add("ComName", dic_com["ComName"]);

                    arrassets.Add(dic);

                }

                // Deletes and inserts go into separate builders so that every delete runs before
                // any insert for the same year and company.
                StringBuilder sbBuilder = new StringBuilder();
                StringBuilder sbBuilder2 = new StringBuilder();


                // This holds the same null-function name as DBPanIsnull. It is used by the
                // change-count query and by the ID subquery of each insert.
                var DBPanIsnull1 = RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle ? "nvl" : "isnull";


                // Each company scans the whole asset list, so the work grows as companies ×
                // assets.
                foreach (DataRow r in dtCom.Rows) {
                    int count = 0;
                    decimal assetValue = 0;//资产原值
                    decimal AccumulatedDepreciation = 0;//累计折旧
                    int ChangeCnt = 0;
                    foreach (HybridDictionary dic in arrassets) {
                        // Assets are matched by company code string. A null ComCode converts to
                        // "", so unresolved assets are counted only under a company whose code is
                        // empty.
                        if (Convert.ToString(dic["ComCode"]).Equals(r["ComCode"].ToString())) {
                            count++;
                            // A DBNull AssetValue or AccumulatedDepreciation makes
                            // Convert.ToDecimal throw, which aborts the whole run through the
                            // catch.
                            assetValue += Convert.ToDecimal(dic["AssetValue"]);
                            AccumulatedDepreciation += Convert.ToDecimal(dic["AccumulatedDepreciation"]);
                        }
                    }

                    //新增


                    DataRow row = dtAnnualCurrent.Rows[0];
                        // This removes any existing row for this year and company so the insert
                        // below replaces it. AnnualName is formatted without quotes, so the
                        // database compares it as a number.
                        sbBuilder.AppendFormat("delete from ZS_BDA_Asset where AnnualName = "+ "{0}" + " and Com_xID="+ "{1}" +";", row["AnnualName"], r["Com_xID"]).AppendLine();


                        // Additions sum Num and Amount from put-in lines whose sheet has a check
                        // record whose next node is of type End, for this company and creation
                        // year. The NODETYPE='End' test in the WHERE clause drops sheets with no
                        // check record, even though the join is a left join.
                        string sqlAddCnt = string.Format(@"select
	                    {0}(sum(l.{4}),0) totalAddCnt, {0}(sum(l.Amount),0) totalAddAmount 
                    from RATE_ASSETPUTIN a 
                    join RATE_ASSETPUTINL l on l.SHEETPOINTER_XID=a.ID 
                    left join AD_CHECKDOC b on a.ID=b.DOCUMENTID and b.DOCTABLENAME='RATE_ASSETPUTIN'
                    left join AD_NODE c on b.NEXTNODE_XID=c.ID 
                    where c.NODETYPE='End' and COMCODE_XID={1} and {3} = {2}", DBPanIsnull, r["Com_xID"].ToString(), row["AnnualName"], PanIsnullYear2, "Num");
                        // An aggregate without GROUP BY returns one row even when nothing matches,
                        // and the null wrapper turns empty sums into 0. That is why Rows[0] can be
                        // read without a count check.
                        DataTable dtAddCnt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlAddCnt).Tables[0];


                        //报废
                        string sqlScrap = string.Format(@"select
	                    {0}(sum(i.{4}),0) totalCnt, {0}(sum(i.AssetValue),0) totalAmount 
                    from RATE_ASSETSCRAP a 
                    join RATE_ASSETSCRAPL l on l.SHEETPOINTER_XID=a.ID 
                    join RATE_ASSETINFO i on l.ASSETNO_XID = i.ID
                    left join AD_CHECKDOC b on a.ID=b.DOCUMENTID and b.DOCTABLENAME='RATE_ASSETSCRAP'
                    left join AD_NODE c on b.NEXTNODE_XID=c.ID
                    where c.NODETYPE='End' and COMCODE_XID={1} and {3} = {2}", DBPanIsnull, r["Com_xID"].ToString(), row["AnnualName"], PanIsnullYear, "Num");
                        // Scrap totals take each asset's value from RATE_ASSETINFO, not from the
                        // scrap line, and filter on the scrap sheet's creation year through the a.
                        // alias.
                        DataTable dtscrap = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlScrap).Tables[0];


                        //盘盈
                        string sqlKeep1 = string.Format(@"select 
	                    {0}(sum(i.{4}),0) totalCnt, {0}(sum(i.AssetValue),0) totalAmount 
                    from Rate_AssetCheckPlanAccL al
                    join RATE_ASSETCLASSCHECKPLAN clp on al.PLANID=clp.ID
                    join RATE_ASSETCHECKPLAN p on clp.SHEETPOINTER_XID=p.ID
                    join RATE_ASSETINFO i on al.ASSETCODE_XID=i.ID
                    left join AD_CHECKDOC b on p.ID=b.DOCUMENTID and b.DOCTABLENAME='RATE_ASSETCHECKPLAN'
                    left join AD_NODE c on b.NEXTNODE_XID=c.ID
                    where al.CHECKTYPE='AP001' and al.ISSUCCESSFUL = 'N' and c.NODETYPE='End' and COMCODE_XID={1} and {3} = {2}", DBPanIsnull, r["Com_xID"].ToString(), row["AnnualName"], PanIsnullYear3, "Num");
                        // This sums AP001 account lines marked unsuccessful that belong to class
                        // check plans. The insert below adds it into MissedNumber and MissedAmount
                        // together with the AP002 org-plan lines from the next query.
                        DataTable dtkeep1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlKeep1).Tables[0];

                        //盘亏
                        string sqlKeep2 = string.Format(@"select 
	                    {0}(sum(i.{4}),0) totalCnt, {0}(sum(i.AssetValue),0) totalAmount 
                    from Rate_AssetCheckPlanAccL al
                    join RATE_ASSETORGCHECKPLAN clp on al.PLANID=clp.ID
                    join RATE_ASSETCHECKPLAN p on clp.SHEETPOINTER_XID=p.ID
                    join RATE_ASSETINFO i on al.ASSETCODE_XID=i.ID
                    left join AD_CHECKDOC b on p.ID=b.DOCUMENTID and b.DOCTABLENAME='RATE_ASSETCHECKPLAN'
                    left join AD_NODE c on b.NEXTNODE_XID=c.ID
                    where al.CHECKTYPE='AP002' and al.ISSUCCESSFUL = 'N' and c.NODETYPE='End' and COMCODE_XID={1} and {3} = {2}", DBPanIsnull, r["Com_xID"].ToString(), row["AnnualName"], PanIsnullYear3, "Num");
                        // This sums AP002 account lines marked unsuccessful under org check plans.
                        // In the insert, its total plus the previous query's total becomes the
                        // missed figures.
                        DataTable dtkeep2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlKeep2).Tables[0];




                        //账多卡少
                        string sqlOverKeep = string.Format(@"select 
	                    {0}(sum(i.{4}),0) totalCnt, {0}(sum(i.AssetValue),0) totalAmount  
                    from Rate_AssetCheckPlanAccP a
                    join RATE_ASSETCLASSCHECKPLAN clp on a.PLANID=clp.ID
                    join RATE_ASSETCHECKPLAN p on clp.SHEETPOINTER_XID=p.ID
                    join RATE_ASSETINFO i on a.ASSETID=i.ID
                    left join AD_CHECKDOC b on p.ID=b.DOCUMENTID and b.DOCTABLENAME='RATE_ASSETCHECKPLAN'
                    left join AD_NODE c on b.NEXTNODE_XID=c.ID
                    where a.CHECKTYPE='AP001' and c.NODETYPE='End' and COMCODE_XID={1} and {3} = {2}", DBPanIsnull, r["Com_xID"].ToString(), row["AnnualName"], PanIsnullYear3, "Num");
                        // This reads from Rate_AssetCheckPlanAccP with no ISSUCCESSFUL filter,
                        // using AP001 class plans. In the insert it is added to the next query's
                        // AP002 result to give FoundNumber and FoundAmount.
                        DataTable dtOkeep = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlOverKeep).Tables[0];

                        //账少卡多
                        string sqlLessKeep = string.Format(@"select 
	                    {0}(sum(i.{4}),0) totalCnt, {0}(sum(i.AssetValue),0) totalAmount  
                    from Rate_AssetCheckPlanAccP a
                    join RATE_ASSETORGCHECKPLAN clp on a.PLANID=clp.ID
                    join RATE_ASSETCHECKPLAN p on clp.SHEETPOINTER_XID=p.ID
                    join RATE_ASSETINFO i on a.ASSETID=i.ID
                    left join AD_CHECKDOC b on p.ID=b.DOCUMENTID and b.DOCTABLENAME='RATE_ASSETCHECKPLAN'
                    left join AD_NODE c on b.NEXTNODE_XID=c.ID
                    where a.CHECKTYPE='AP002' and c.NODETYPE='End' and COMCODE_XID={1} and {3} = {2}", DBPanIsnull, r["Com_xID"].ToString(), row["AnnualName"], PanIsnullYear3, "Num");
                        // This is the AP002 org-plan counterpart of the previous query. The two
                        // are summed into the found figures.
                        DataTable dtLkeep = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlLessKeep).Tables[0];

                        //账实不符
                        var sql123456 =  string.Format(@"select 
	                    {0}(sum(i.{4}),0) totalCnt
                    from Rate_AssetChange a
                    join Rate_AssetChangeL al on al.SHEETPOINTER_XID = a.ID
                    join RATE_ASSETINFO i on i.ID= al.ASSETCODE_XID
                    left join AD_CHECKDOC b on a.ID=b.DOCUMENTID and b.DOCTABLENAME='Rate_AssetChange'
                    left join AD_NODE c on b.NEXTNODE_XID=c.ID
                    where  c.NODETYPE='End' and COMCODE_XID={1} and {3} = {2}", DBPanIsnull1, r["Com_xID"].ToString(), row["AnnualName"], PanIsnullYear, "Num");

                        // ChangedNumber is the summed Num of assets on finished change sheets,
                        // filtered on the change sheet's creation year. The null wrapper keeps the
                        // scalar at 0 when nothing matches.
                        ChangeCnt = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql123456));
                        // The placeholders do not follow column order: ID takes {19}, a subquery
                        // of the current maximum ID plus 1 that defaults to 99999999 and so gives
                        // 100000000 on an empty table. UpateTime takes {18}, the database's
                        // current-time function. FoundNumber takes {13}, the sum of the two AccP
                        // counts, and MissedNumber takes {14}, the sum of the two AccL counts.
                        string sqlDr = string.Format(@"
INSERT INTO ZS_BDA_Asset(
Annual_xID,AnnualCode,AnnualName,Com_xID,ComCode,ComName,
UpateTime,TotalNumber,AddedNumber,DisposedNumber,FoundNumber,MissedNumber,ChangedNumber,TotalAmount,AddedAmount,DisposedAmount,FoundAmount,MissedAmount,DepreciatedAmount,ID)VALUES({0},'{1}','{2}',{3},'{4}','{5}',{18},{6},{9},{11},{13},{14},{17},{7},{10},{12},{15},{16},{8},{19});",
                                    row["Annual_xID"], row["AnnualCode"], row["AnnualName"], r["Com_xID"], r["ComCode"], r["ComName"], count, assetValue, AccumulatedDepreciation, dtAddCnt.Rows[0]["totalAddCnt"], dtAddCnt.Rows[0]["totalAddAmount"], dtscrap.Rows[0]["totalCnt"], dtscrap.Rows[0]["totalAmount"], Convert.ToInt32(dtLkeep.Rows[0]["totalCnt"])+ Convert.ToInt32(dtOkeep.Rows[0]["totalCnt"]), Convert.ToInt32(dtkeep2.Rows[0]["totalCnt"]) + Convert.ToInt32(dtkeep1.Rows[0]["totalCnt"]), Convert.ToDecimal(dtLkeep.Rows[0]["totalAmount"]) + Convert.ToDecimal(dtOkeep.Rows[0]["totalAmount"]), Convert.ToDecimal(dtkeep2.Rows[0]["totalAmount"]) + Convert.ToDecimal(dtkeep1.Rows[0]["totalAmount"]), ChangeCnt, PanIsnullDate, "(select "+ DBPanIsnull1 + "(max(id),99999999) + 1 from ZS_BDA_Asset)"
                                 );
                        // Inserts are only queued here, so a failure in any later company's
                        // queries means nothing is inserted.
                        sbBuilder2.AppendLine(sqlDr);
                }

                // Deletes run first, then SortToTable on the same table, then the inserts, so a
                // new row never meets the old row for the same year and company.
                if (sbBuilder.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(sbBuilder));
                SortToTable("ZS_BDA_Asset");
                if (sbBuilder2.Length > 0)
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(sbBuilder2));
                // Success is recorded only after both batches have executed without throwing.
                ret.Add("success", true);
                ret.Add("error", "");

            } catch (Exception e) {

                // The exception message goes back to the caller as the error text.
                ret.Add("success", false);
                ret.Add("error", e.Message);
            }
            return ret;

        }


        /// <summary>
        /// This walks up the organization tree. A node with no PARENTID or with ISCOMPANY 'Y' is
        /// the company; otherwise the method recurses on its parent. For example, an asset on team
        /// 30 under department 20 under company 10 (ISCOMPANY 'Y') returns company 10's ID, code
        /// and name. A blank ID, or a node missing from dt_orgNode, gives an empty dictionary.
        /// </summary>
        private HybridDictionary getCompanyInfo(string ORGCODE_XID, DataTable dt_orgNode) {
            HybridDictionary dic = new HybridDictionary();
            if (!string.IsNullOrWhiteSpace(ORGCODE_XID)) {

                // The ID is concatenated into a DataTable filter expression, so it is compared as
                // a number against RECORDID.
                DataRow[] rs = dt_orgNode.Select("RECORDID=" + ORGCODE_XID);
                if (rs.Length > 0) {
                    DataRow dr = rs[0];
                    // A root node counts as a company even when its ISCOMPANY flag is not 'Y'.
                    if (DBNull.Value.Equals(dr["PARENTID"]) || "Y".Equals(dr["ISCOMPANY"].ToString())) {
                        dic.Add("Com_xID", dr["RECORDID"].ToString());
                        dic.Add("ComCode", dr["CODE"].ToString());
                        dic.Add("ComName", dr["NAME"].ToString());
                    } else {
                        dic = getCompanyInfo(dr["PARENTID"].ToString(), dt_orgNode);
                    }
                }
            }
            return dic;
        }


        /// <summary>
        /// 获取所有有效单位列表
        /// </summary>
        /// <returns></returns>
        private DataTable getDtCompanyDataTable() {
            // Only valid organizations flagged as companies are returned. An empty DataTable
            // stands in when no table comes back, so callers loop zero times.
            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, @"select o.ID as Com_xID,o.Code as ComCode,o.NAME as ComName  from D_ORGANIZATION o where o.INVALID='N' and o.ISCOMPANY='Y'  ");
            DataTable dt = new DataTable();
            if (ds.Tables.Count > 0) {
                dt = ds.Tables[0];
            }
            return dt;
        }

        /// <summary>
        /// 获取当前年度信息
        /// </summary>
        /// <returns></returns>
        private DataTable getCurrentYearDataTable() {
            // The active year line is matched by its VALUENAME against the server year formatted
            // with four digits, so a year below 1000 would be zero-padded, as in "0987".
            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, @"select l.ID as Annual_xID,l.VALUECODE as AnnualCode,l.VALUENAME as AnnualName from D_PARAMETER_LINE l left join   D_PARAMETER p  on l.SHEETPOINTER_XID=p.ID where p.PARAMETERCODE='R_Annual' and ISINVALID!='Y' and VALUENAME='" + DateTime.Now.Year.ToString("D4") + "'");
            DataTable dt = new DataTable();
            if (ds.Tables.Count > 0) {
                dt = ds.Tables[0];
            }
            return dt;
        }

        #region 基本信息
        /// <summary>
        /// 读取年度字典列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HttpPost]
        public HybridDictionary GetAnnualInfo()
        {
            // This label is passed to GetDataBySQL along with the SQL.
            var internalPanMark = " 读取年度字典";
            // IsCurrent is 'Y' on the line whose name equals the current year. DatePart returns an
            // integer here, while the Oracle variant compares against a string from to_char.
            // Ordering by name puts four-digit years in chronological order.
            var sql = "select l.ID as Annual_xID,l.VALUECODE as AnnualCode,l.VALUENAME as AnnualName ,case when l.VALUENAME = DatePart(yyyy,getdate()) then 'Y' else 'N' end IsCurrent from D_PARAMETER_LINE l left join   D_PARAMETER p  on l.SHEETPOINTER_XID=p.ID where p.PARAMETERCODE='R_Annual' and ISINVALID!='Y' order by AnnualName asc";

            switch (RunServerFunctionObject.SystemFunction.DBType) {
                case PanDataBaseType.Oracle:
                    sql = "select l.ID as Annual_xID,l.VALUECODE as AnnualCode,l.VALUENAME as AnnualName ,case when l.VALUENAME = to_char(sysdate,'yyyy') then 'Y' else 'N' end IsCurrent from D_PARAMETER_LINE l left join   D_PARAMETER p  on l.SHEETPOINTER_XID=p.ID where p.PARAMETERCODE='R_Annual' and ISINVALID!='Y' order by AnnualName asc";
                    break;
            }

            // Unlike the parameterized endpoints below, this uses the two-argument GetDataBySQL
            // overload with a finished SQL string.
            return GetDataBySQL(internalPanMark, sql);
        }

        /// <summary>
        /// 读取年度字典列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HttpPost]
        public HybridDictionary GetBudgetAnnualListData() {
            // This returns every active year line with no ordering. It passes a null parameter
            // object and an empty placeholder list because the SQL has no placeholders.
            var sql = "select l.ID as Annual_xID,l.VALUECODE as AnnualCode,l.VALUENAME  as AnnualName  from D_PARAMETER_LINE l left join   D_PARAMETER p  on l.SHEETPOINTER_XID=p.ID where p.PARAMETERCODE='R_Annual' and ISINVALID!='Y'";
            return GetDataBySQL(null, "读取预算年度字典信息", sql, new List<Tuple<int, string, TypeCode>>(), false);
        }

        /// <summary>
        /// 读取当前所在年度字典信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HttpPost]
        public HybridDictionary GetCurrentAnnualInfo() {
            var internalPanMark = " 读取当前所在年度字典信息";
            // The filter is the same as in getCurrentYearDataTable, but the result goes out
            // through GetDataBySQL. A year with no active line gives an empty result, not an
            // exception.
            var sql = "select l.ID as Annual_xID,l.VALUECODE as AnnualCode,l.VALUENAME as AnnualName from D_PARAMETER_LINE l left join   D_PARAMETER p  on l.SHEETPOINTER_XID=p.ID where p.PARAMETERCODE='R_Annual' and ISINVALID!='Y' and VALUENAME='" + DateTime.Now.Year.ToString("D4") + "'"; ;

            return GetDataBySQL(internalPanMark, sql);
        }

        /// <summary>
        /// 读取当前登录人所在单位字典
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HttpPost]
        public HybridDictionary GetCurrentComporationInfo() {
            var internalPanMark = " 读取当前登录人所在单位字典信息";
            // The logged-in user's company is found through D_USER.COMPANY_XID, and the user ID is
            // concatenated into the SQL.
            var sql = "select o.ID as Com_xID,o.CODE as ComCode,o.NAME as ComName from D_ORGANIZATION o left join D_USER u on u.COMPANY_XID = o.ID where u.ID = " + RunServerFunctionObject.UserSession.UserID;
            return GetDataBySQL(internalPanMark, sql);
        }

        /// <summary>
        /// 读取当前系统中所有的单位信息
        /// </summary>
        /// <returns></returns>
        [DecryptoParam]
        [HttpGet]
        [HttpPost]
        public HybridDictionary GetAllComporationInfoList(JObject p) {
            // A missing CompanyId key makes ToString throw on a null token. Nothing catches that
            // here.
            var CompanyId = p["CompanyId"].ToString();
            var UserCode=RunServerFunctionObject.UserSession.User;
            var internalPanMark = " 读取当前系统中所有单位字典信息";
            var sql = "select o.ID as Com_xID,o.Code as ComCode,o.NAME as ComName from D_ORGANIZATION o where INVALID='N' and   o.ISCOMPANY='Y'  order by o.SECTORSORT ";
            // A login name containing "admin" anywhere, compared case-sensitively, gets every
            // valid company. Any other user is limited to the single company in CompanyId.
            if (UserCode.IndexOf("admin") == -1) {
                long companyIdValue;
                // When CompanyId is not a valid integer, TryParse leaves 0, so the filter becomes
                // o.id=0 and normally returns no rows.
                long.TryParse(CompanyId, out companyIdValue);
                sql = "select o.ID as Com_xID,o.Code as ComCode,o.NAME as ComName from D_ORGANIZATION o where INVALID='N' and   o.ISCOMPANY='Y' and o.id=" + companyIdValue + "  order by o.SECTORSORT ";
            }
            return GetDataBySQL(internalPanMark, sql);
        }
        #endregion
        #region 年度预算统计
        /// <summary>
        /// 读取预算项目类别统计数据列表
        /// </summary>
        /// <param name="p">{'Startrow':'第一条行数','RowCount':'每页显示的行数',"comCode":"单位代码编码","annualCode":"年度编码"}</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetBudgetFCostsItemListData(JObject p)
        {
            // This endpoint has no DecryptoParam attribute, so it decrypts p itself before reading
            // the placeholder values.
            p = DecryptoParam(p, false);
            string internalPanMark = " 读取预算项目类别统计数据列表";

            // Tuple index 0 lines up with {0} (comCode) and index 1 with {1} (annualCode) in the
            // SQL below. Each value is read from p as a string.
            List<Tuple<int, string, TypeCode>> internalParams = new List<Tuple<int, string, TypeCode>>();
            internalParams.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            internalParams.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            // Item lines are summed per category, so each row is one cost category with its totals
            // across its items.
            var sql = @"select 
                            FCosstItem_xID
                            ,FCostsItemCode
                            ,FCostsItemName
                            ,sum(BudgetAmount) BudgetAmount 
                            ,sum(FrozenRemain) FrozenRemain
                            ,sum(IsUsedRemain) IsUsedRemain
                            ,sum(FrozenAmount) FrozenAmount
                            ,sum(IsUsedAmount) IsUsedAmount
                            ,sum(AccumulatePlanAmount) AccumulatePlanAmount
                            ,sum(AccumulateApplyAmount)	AccumulateApplyAmount
                            ,sum(AccumulatePayAmount)  AccumulatePayAmount
                            from ZS_BDA_Budget_FCostsItemL 
                            where ComCode='{0}' and AnnualCode='{1}' 
                            group by FCosstItem_xID,FCostsItemCode,FCostsItemName";
            HybridDictionary ret = GetDataBySQL(p, internalPanMark, sql, internalParams, false);
            // The reshape runs only on a successful non-empty result, and the keys are read in
            // lower case. A failed or empty result is returned unchanged.
            if ((bool)ret["success"] && ((ArrayList)ret["data"]).Count > 0)
            {
                ArrayList newdata = new ArrayList();
                ArrayList data = (ArrayList)ret["data"];
                for (int i = 0; i < data.Count; i++)
                {
                    HybridDictionary hd = new HybridDictionary();
                    HybridDictionary hd_from = (HybridDictionary)data[i];
                    hd.Add("name", hd_from["fcostsitemname"].ToString());
                    hd.Add("code", hd_from["fcostsitemcode"].ToString());
                    // Budget amounts are formatted with two decimals, so 1234.5 becomes "1234.50".
                    hd.Add("value", Convert.ToDecimal(hd_from["budgetamount"]).ToString("F2"));
                    // Each category gets its own clone because JObject.Add throws on a duplicate
                    // key. Adding fCostsItemCode to p itself would fail on the second category.
                    JObject param = (JObject)p.DeepClone();
                    param.Add("fCostsItemCode", hd_from["fcostsitemcode"].ToString());
                    // The child lookup is told not to decrypt, because p was already decrypted
                    // above.
                    HybridDictionary childList = GetBudgetFCostsItemLListDataByFCostsItemCode(param, false);
                    if ((bool)childList["success"])
                        hd.Add("childs", childList["data"]);
                    else
                        hd.Add("childs", new ArrayList());

                    // Only the first category is flagged as selected. The others have no
                    // "selected" key at all.
                    if (i == 0)
                        hd.Add("selected", true);
                    newdata.Add(hd);
                }
                // The raw rows are replaced by the tree of name, code, value and childs entries.
                ret["data"] = newdata;

            }
            return ret;

        }

        /// <summary>
        /// 根据类别编编码读取预算项目统计数据列表
        /// </summary>
        /// <param name="p">{'Startrow':'第一条行数','RowCount':'每页显示的行数',"comCode":"单位代码编码","annualCode":"年度编码"}</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetBudgetFCostsItemLListDataByFCostsItemCode(JObject p,bool needDecryp=true) {
            // Decryption is skipped when another method passes an already decrypted object, as
            // GetBudgetFCostsItemListData does.
            if (needDecryp) {
                p = DecryptoParam(p, false);
            }
            string internalPanMark = " 读取某类别下的预算项目统计数据列表";

            List<Tuple<int, string, TypeCode>> internalParams = new List<Tuple<int, string, TypeCode>>();
            internalParams.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            internalParams.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            internalParams.Add(new Tuple<int, string, TypeCode>(2, "fCostsItemCode", TypeCode.String));

            // Rows are one category's items in ascending budget order. Placeholder {2} takes
            // fCostsItemCode from tuple index 2.
            var sql = @"select 
                            [FCostsItemL_xID]
                            ,[FCostsItemLCode]
                            ,[FCostsItemLName]
                            ,[BudgetAmount]
                            ,[FrozenRemain]
                            ,[IsUsedRemain]
                            ,[FrozenAmount]
                            ,[IsUsedAmount]
                            ,[AccumulatePlanAmount]
                            ,[AccumulateApplyAmount]
                            ,[AccumulatePayAmount]
                            from ZS_BDA_Budget_FCostsItemL
                            where ComCode='{0}' and AnnualCode='{1}' and FCostsItemCode='{2}'
                            order by BudgetAmount asc  ";

            // This reshapes the rows into flat name, code and value entries with no children,
            // formatted as in the category method.
            HybridDictionary ret = GetDataBySQL(p, internalPanMark, sql, internalParams, false);
            if ((bool)ret["success"] && ((ArrayList)ret["data"]).Count > 0) {
                ArrayList newdata = new ArrayList();
                ArrayList data = (ArrayList)ret["data"];
                for (int i = 0; i < data.Count; i++) {
                    HybridDictionary hd = new HybridDictionary();
                    HybridDictionary hd_from = (HybridDictionary)data[i];
                    hd.Add("name", hd_from["fcostsitemlname"].ToString());
                    hd.Add("code", hd_from["fcostsitemlcode"].ToString());
                    hd.Add("value", Convert.ToDecimal(hd_from["budgetamount"]).ToString("F2"));
                    newdata.Add(hd);
                }
                ret["data"] = newdata;
            }
            return ret;
        }

        /// <summary>
        /// 读取已加入执行计划的预算项目统计数据列表
        /// </summary>
        /// <param name="p">{'Startrow':'第一条行数','RowCount':'每页显示的行数',"comCode":"单位代码编码","annualCode":"年度编码"}</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetBudgetFCostsItemLListData(JObject p,bool needDecryp=true) {
            // The needDecryp flag works the same way as in
            // GetBudgetFCostsItemLListDataByFCostsItemCode.
            if (needDecryp) {
                p = DecryptoParam(p, false);
            }
            string internalPanMark = " 读取已加入执行计划的预算项目统计数据列表";

            List<Tuple<int, string, TypeCode>> internalParams = new List<Tuple<int, string, TypeCode>>();
            internalParams.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            internalParams.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            // ExecPercentage is payments over budget × 100, rounded to 2 places, so 30 paid on 120
            // budgeted gives 25.00. A budget of 0 or below yields 0 and avoids a division by zero.
            // Rows are listed with the most executed first and then by name.
            var sql = @"select AnnualCode
                                ,Annual_xID
                                ,AnnualName
                                ,FCosstItem_xID
                                ,FCostsItemCode
                                ,FCostsItemName
                                ,FCostsItemL_xID
                                ,FCostsItemLCode
                                ,FCostsItemLName
                                ,UpdateTime
                                ,BudgetAmount
                                ,FrozenRemain
                                ,IsUsedRemain
                                ,FrozenAmount
                                ,IsUsedAmount
                                ,Com_xID
                                ,ComName
                                ,ComCode
                                ,AccumulatePlanAmount
                                ,AccumulateApplyAmount
                                ,AccumulatePayAmount
                                ,(case when BudgetAmount>0 then Round(AccumulatePayAmount/BudgetAmount*100,2) else 0 end) ExecPercentage
                                from ZS_BDA_Budget_FCostsItemL where ComCode='{0}' and AnnualCode='{1}' order by ExecPercentage desc,FCostsItemLName asc ";


             
            // The rows are returned as GetDataBySQL produced them, with no reshaping.
            return GetDataBySQL(p, internalPanMark, sql, internalParams, false);
        }

        /// <summary>
        /// 工程管理年度预算总体统计数据
        /// </summary>
        /// <param name="p">{'comCode":"单位代码编码","annualCode":"年度编码"}</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetBudgetAnnualStatData(JObject p) {
            p = DecryptoParam(p, false);
            string internalPanMark = " 读取年度预算总体统计数据";

            List<Tuple<int, string, TypeCode>> internalParams = new List<Tuple<int, string, TypeCode>>();
            internalParams.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            internalParams.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));

            // This is the only query here passing true as the last GetDataBySQL argument.
            var sql = "select *  from ZS_BDA_Budget_Annual where ComCode='{0}' and AnnualCode='{1}'";
            return GetDataBySQL(p, internalPanMark, sql, internalParams, true);
        }

        /// <summary>
        /// 年度预算项目下资金统计数据列表
        /// </summary>
        /// <param name="p">{"comCode":"单位代码编码","annualCode":"年度编码","fCostsItemLCode":"预算项目编码"}</param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary GetBudgetFinanceAccountStatData(JObject p) {
            p = DecryptoParam(p, false);
            string internalPanMark = " 读取年度预算项目下的所有资金用途统计数据列表";

            List<Tuple<int, string, TypeCode>> internalParams = new List<Tuple<int, string, TypeCode>>();
            internalParams.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            internalParams.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            internalParams.Add(new Tuple<int, string, TypeCode>(2, "fCostsItemLCode", TypeCode.String));

            // Placeholder {2} takes the item code from tuple index 2 (fCostsItemLCode).
            var sql = "select *  from ZS_BDA_Budget_FinanceAcc where ComCode='{0}' and AnnualCode='{1}' and FCOSTSITEMLCODE='{2}'";
            return GetDataBySQL(p, internalPanMark, sql, internalParams, false);
        }

        #endregion

        #endregion
    }
}
