/*
 * Builds candidate budget rows for two temporary tables by composing SQL text, running it and
 * inserting one record per result row. CreateBudgetSelectDataNormal and CreateBudgetSelectDataProj
 * fill Rate_BudgetTmp for the budget drop-down: the first handles every budget type except 'xmkz',
 * the second only 'xmkz'. Both first resolve the company of the organisation, then read the global
 * alert settings from AD_OVERALLCONTROL, then attach a warning threshold to each row whose
 * frozenremain is positive. CreateBudgetSelectDataNormal2 is an HTTP POST endpoint that empties
 * Rate_BudgetForwardTmp and refills it with that year's budgets that have not yet been forwarded.
 * Every numeric value spliced into SQL here passes through NumericSqlValue, and text values pass
 * through SqlHelper.getSafeParam.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using PanSchema.DomainObject;
using AlveLix;

namespace VelnoNor.Controllers
{
    
  public partial class NkController:BaseApiController
    {
        /// <summary>
        /// Adds Rate_BudgetTmp rows for non-project budgets the given organisation may choose for
        /// doctype and year. When busid is set, the choice narrows to that cost item line. subject
        /// and subjectl may narrow the choice further. gkselect and gkorg go only into
        /// getGKWhereStr. The method adds rows and deletes none.
        /// </summary>
        public void CreateBudgetSelectDataNormal(string userid, string doctype, string year,string busid, string subject, string subjectl, string orgid, string gkselect,
            string gkorg)
    {
        var system = PanEnvironment.SystemName;
        string strWhere = "";
        string comcode_xid = orgid;
        string org_xid = orgid;
        if (system == "calmevex" && doctype == "出差申请") { org_xid = orgid.Split(',')[0]; }
        // Rows[0] throws when no organisation has this id, and NumericSqlValue throws a
        // FormatException when org_xid is not numeric, so a bad org stops the method before any
        // insert.
        var objDr = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, " select o.id,o.IsParentBudget,o.iscompany  from  d_organization o  where o.id=" + NumericSqlValue(org_xid)).Tables[0].Rows[0];
        if (objDr["iscompany"].ToString() == "Y")
        {
            comcode_xid = objDr["id"].ToString();;
        }
        else
        {
            // A non-company organisation takes its company from GetCompanyOrg. A null result ends
            // the method with an exception whose message says the owning company was not found.
            HybridDictionary hs = GetCompanyOrg(org_xid);
            if (hs == null)
            {
                throw new Exception("未查询到所属单位信息");
            }
            comcode_xid = hs["id"].ToString();
        }
        // comcode keeps the raw orgid, possibly a comma list, for the budget-organisation filter.
        // comcode_xid holds the single company id used for the i.comname_xid and dd.comcode_xid
        // filters.
        var comcode = orgid;
        // The more specific subjectl wins when some dictionary line for this doctype is configured
        // with it. Otherwise subject is used, but only if a line exists with that subject and no
        // subjectl. If neither count is above zero, strWhere stays empty and the budget lines are
        // not narrowed by subject.
        if (!string.IsNullOrEmpty(subject))
        {
            
            // When subjectl is empty the literal null is compared with '=', which matches no row
            // under standard SQL null rules. The count is then 0 and the subject check below
            // decides.
            string sql = @" select count(1) from Rate_OperTypeDicLine c left join Rate_OperTypeDic d on d.id = c.sheetpointer_xid left join AD_MenuTree e on d.CODE_XID=e.ID where e.doctype='" + SqlHelper.getSafeParam(doctype) + "' and   c.subjectl_xid= " + (string.IsNullOrEmpty(subjectl) ? "null" : NumericSqlValue(subjectl));
            var cschecksubjectl = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
            var cschecksubject = "";
            if (cschecksubjectl != "0")
            {
                // strWhere refers to alias c, so it is only valid inside query parts where c is
                // Rate_OperTypeDicLine. Every part of sqlNolle keeps that alias.
                strWhere = " and c.subjectl_xid=" + NumericSqlValue(subjectl) + " ";
            }
            else
            {
                sql = @" select count(1) from Rate_OperTypeDicLine c left join Rate_OperTypeDic d on d.id = c.sheetpointer_xid left join AD_MenuTree e on d.CODE_XID=e.ID where  c.subjectl_xid is null and e.doctype='" + SqlHelper.getSafeParam(doctype) + "'  and c.subject_xid= " + NumericSqlValue(subject);
                cschecksubject = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
                if (cschecksubject != "0")
                {
                    strWhere = " and c.subject_xid=" + NumericSqlValue(subject) + " ";
                }
            }
          
        }
        // Reads the record id of the parent node of org_xid in organization_node. An empty result
        // becomes -1, so the value spliced into SQL by getGKWhereStr is never blank.
        var OrganizationNodeRecordID = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, @"    select p.recordid from organization_node n  left join organization_node p on n.parentid = p.id where n.recordid = " +  NumericSqlValue(org_xid)).ToString();
        if (OrganizationNodeRecordID == "")
            OrganizationNodeRecordID = "-1";
        // Ids gathered by GetParentDeptIDs are joined into a comma list. If it returns none, -1
        // keeps the list from being empty when it is passed on.
        var recordids = "-1";
        System.Collections.Generic.List<string> guidlist = new System.Collections.Generic.List<string>();
        RunServerFunctionObject.OrganizationFunction.GetParentDeptIDs(org_xid, ref guidlist);
        if (guidlist.Count > 0)
            recordids = string.Join(",", guidlist);
        var sqlNolle = "";
        var isnullstr = "isnull";
        if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
        {
            isnullstr = "nvl";
        }

        // The budget-org condition is an equality for one org and an IN list in the "calmevex"
        // case. For example, comcode "12,15" becomes " in(12,15) ".
        var chooseBudgetOrgwhere = " =" + NumericSqlValue(comcode) + " ";
        if (system == "calmevex" && doctype == "出差申请") chooseBudgetOrgwhere = " in(" + NumericSqlValue(comcode) + ") ";
        // With busid, two matching routes are combined. One matches a budget whose cost item line
        // is configured directly for doctype and year. The other matches a budget whose cost
        // category is configured without an item name.
        if (!string.IsNullOrEmpty(busid))
        {
            busid = NumericSqlValue(busid);
            // UNION removes rows found by both routes. t.code<>'xmkz' leaves project budgets to
            // CreateBudgetSelectDataProj. Rows with a ForwardType are dropped, and so are rows
            // whose cost item is not marked isusing='Y'.
            sqlNolle = @"  select  tt.id,tt.uporgname_xid ,tt.rid," + isnullstr + "(tt.budgetamount,0) budgetamount," + isnullstr + @"(tt.isusedremain,0) isusedremain," + isnullstr + @"(tt.frozenremain,0) frozenremain," + isnullstr + @"(tt.frozenamount,0) frozenamount," + isnullstr + @"(tt.isusedamount,0) isusedamount,FCostsItemL_xID,financeaccount_xid,budgetorgid from (
                            " + getPrefixSql() + @"
                             left join D_FinanceCostsItemL c on c.id=dd.FCostsItemL_xid
                             left join d_financeaccount f on f.id=dd.FinanceAccount_xid
                             where t.code<>'xmkz' and (dd.ForwardType is null or dd.ForwardType='') and i.isusing='Y' and i.comname_xid=" + SqlHelper.getSafeParam(comcode_xid) + " and  c.id=" + SqlHelper.getSafeParam(busid) + "  and dd.comcode_xid=" + SqlHelper.getSafeParam(comcode_xid) + @" and exists(select 1 from Rate_OperTypeDicLine c left join Rate_OperTypeDic d on d.id = c.sheetpointer_xid left join ad_menutree m on m.id=d.code_xid left join D_Parameter_Line l on l.id=c.Annual_xid where dd.FCostsItemL_xid = c.fcostitemname_xid   and m.doctype = '" + SqlHelper.getSafeParam(doctype) + @"' and l.ValueName='" + SqlHelper.getSafeParam(year) + "'" + strWhere + @"  ) 
                              and " + getGKWhereStr(gkselect, gkorg, orgid, chooseBudgetOrgwhere, recordids, OrganizationNodeRecordID) + @"  
                            union
                            " + getPrefixSql() + @"
                             left join D_FinanceCostsItemL c on c.id = dd.FCostsItemL_xid
                             left join d_financeaccount f on f.id = dd.FinanceAccount_xid
                             where t.code <> 'xmkz' and (dd.ForwardType is null or dd.ForwardType='') and i.isusing = 'Y' and i.comname_xid = " + SqlHelper.getSafeParam(comcode_xid) + @" and c.id = " + SqlHelper.getSafeParam(busid) + @" and dd.comcode_xid = " + SqlHelper.getSafeParam(comcode_xid) + @" and
                             exists(select 1 from Rate_OperTypeDicLine c  left join Rate_OperTypeDic d on d.id = c.sheetpointer_xid left join ad_menutree m on m.id = d.code_xid left join D_Parameter_Line l on l.id = c.Annual_xid where dd.FCostsItem_xid = c.fcostscategory_xid and c.FCostItemName_xid is null and m.doctype = '" + SqlHelper.getSafeParam(doctype) + @"' and l.ValueName = '" + SqlHelper.getSafeParam(year) + "'" + strWhere + @") and 
                              " + getGKWhereStr(gkselect, gkorg, orgid, chooseBudgetOrgwhere, recordids, OrganizationNodeRecordID) + @")tt";
        }
        else
        {
            // The default year condition keeps only dictionary lines whose Annual parameter value
            // equals year.
            var lineWhere = " l.ValueName='" + SqlHelper.getSafeParam(year) + "' ";
            // For system "elrera", the two doctypes listed below skip the year condition. For
            // other doctypes, a row with ISLSYS='Y' compares ValueName with itself, so any year
            // passes unless ValueName is null.
            if (system == "elrera")
            {
                if (doctype == "专项经费申请" || doctype == "专项经费报销")
                    lineWhere = " 1=1 ";
                else
                    lineWhere = " l.ValueName=case when ISLSYS='Y' then l.ValueName else '" + SqlHelper.getSafeParam(year) + "' end ";
            }
            // With no busid, three routes are combined: by finance account, by cost item line
            // where the line has no account, and by cost category where the line has no item name.
            // Each route repeats the company, doctype, strWhere and year filters.
            sqlNolle = @"  select tt.id,tt.uporgname_xid,tt.rid," + isnullstr + @"(tt.budgetamount, 0) budgetamount," + isnullstr + @"(tt.isusedremain, 0) isusedremain," + isnullstr + @"(tt.frozenremain, 0) frozenremain," + isnullstr + @"(tt.frozenamount, 0) frozenamount," + isnullstr + @"(tt.isusedamount, 0) isusedamount,FCostsItemL_xID,financeaccount_xid,budgetorgid  from(
                                 " + getPrefixSql() + @"
                             left join Rate_OperTypeDicLine c on dd.financeaccount_xid = c.financeaccount_xid
                             left join Rate_OperTypeDic d on d.id = c.sheetpointer_xid
                             left join D_Parameter_Line l on l.id=c.Annual_xid 
                             left join ad_menutree m on m.id=d.code_xid
                             where t.code<>'xmkz' and (dd.ForwardType is null or dd.ForwardType='') and i.isusing='Y' and i.comname_xid=" + SqlHelper.getSafeParam(comcode_xid) + @" and  m.doctype = '" + SqlHelper.getSafeParam(doctype) + @"' " + strWhere + @" and dd.comcode_xid=" + SqlHelper.getSafeParam(comcode_xid) + @" and " + lineWhere + @"
                            and  " + getGKWhereStr(gkselect, gkorg, orgid, chooseBudgetOrgwhere, recordids, OrganizationNodeRecordID) + @" 
                            union
                            " + getPrefixSql() + @"
                             left join Rate_OperTypeDicLine c on dd.FCostsItemL_xid = c.fcostitemname_xid
                             left join Rate_OperTypeDic d on d.id = c.sheetpointer_xid
                             left join D_Parameter_Line l on l.id=c.Annual_xid 
                             left join ad_menutree m on m.id=d.code_xid
                            where t.code<>'xmkz' and  (dd.ForwardType is null or dd.ForwardType='') and  i.isusing='Y' and i.comname_xid=" + SqlHelper.getSafeParam(comcode_xid) + @" and m.doctype = '" + SqlHelper.getSafeParam(doctype) + @"' " + strWhere + @"  and dd.comcode_xid=" + SqlHelper.getSafeParam(comcode_xid) + @" and " + lineWhere + @" and c.financeaccount_xid is null 
                            and  " + getGKWhereStr(gkselect, gkorg, orgid, chooseBudgetOrgwhere, recordids, OrganizationNodeRecordID) + @"
                            union
                            " + getPrefixSql() + @"                             
                             left join Rate_OperTypeDicLine c on dd.FCostsItem_xid = c.fcostscategory_xid
                             left join Rate_OperTypeDic d on d.id = c.sheetpointer_xid
                             left join D_Parameter_Line l on l.id=c.Annual_xid 
                             left join ad_menutree m on m.id=d.code_xid
                            where t.code<>'xmkz' and (dd.ForwardType is null or dd.ForwardType='') and i.isusing='Y' and i.comname_xid=" + SqlHelper.getSafeParam(comcode_xid) + @" and  m.doctype = '" + SqlHelper.getSafeParam(doctype) + @"' " + strWhere + @"  and dd.comcode_xid=" + SqlHelper.getSafeParam(comcode_xid) + @" and " + lineWhere + @" and c.FCostItemName_xid is null 
                            and  " + getGKWhereStr(gkselect, gkorg, orgid, chooseBudgetOrgwhere, recordids, OrganizationNodeRecordID) + @" )tt";
        }

        var structable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlNolle).Tables[0];
        var isShow = false;
        decimal CostsBurdenPercent = 0;
        // Global alerting applies only when the AD_OVERALLCONTROL.IsAlert field exists in the card
        // structure. If that field is absent, isShow stays false and no percentage fallback is
        // used.
        SelvaNo.Base.PanCardField Field = SelvaNo.PanCardStructure.GetCardFieldByName("AD_OVERALLCONTROL.IsAlert");
        if (Field != null)
        {
            // Reads the single control record with the fixed id 100000001. With alerting on and no
            // BudgetThreshold, an exception is thrown before any row is inserted.
            AD_OVERALLCONTROL entity = RunServerFunctionObject.DBFunction.SelectEntity<AD_OVERALLCONTROL>(100000001);
            isShow = entity.IsAlert == "Y" ? true : false;
            if (isShow)
            {
                if(entity.BudgetThreshold.HasValue)
                CostsBurdenPercent = entity.BudgetThreshold.Value;
                else throw new Exception("预警阈值设定比例未维护！");
            }
        }
        foreach (System.Data.DataRow dr in structable.Rows)
        {
            // Only budgets with a positive frozen remainder become selectable. Zero or negative
            // rows are skipped.
            if (Convert.ToDecimal(dr["frozenremain"]) > 0)
            {
                        // The keys are Rate_BudgetTmp field names that CreateSingle receives.
                        // Values are copied as text from the query row, and userid and doctype
                        // come from the call.
                        System.Collections.Specialized.NameValueCollection param = new System.Collections.Specialized.NameValueCollection();
                        param.Add("BudgetAmount", dr["budgetamount"].ToString());
                        param.Add("BudgetFrozen", dr["frozenamount"].ToString());
                        param.Add("IsUsedRemain", dr["isusedremain"].ToString());
                        param.Add("FrozenRemain", dr["frozenremain"].ToString());
                        param.Add("BudgetUsed", dr["isusedamount"].ToString());
                        param.Add("Doctype", doctype);
                        param.Add("Budget_xID", dr["id"].ToString());
                        param.Add("OrgBudgetID", dr["rid"].ToString());
                        param.Add("FCostsItemL_xID", dr["FCostsItemL_xID"].ToString());
                        param.Add("FinanceAccount_xID", dr["FinanceAccount_xID"].ToString());
                        // The organisation recorded is the budgetorgid returned by the query for
                        // each row. It is not the caller's orgid.
                        param.Add("OrgName_xID", dr["budgetorgid"].ToString());
                        param.Add("UserName_xID", userid);
                        param.Add("UpOrgName_XID", dr["UpOrgName_XID"].ToString());
                        // A threshold is stored only when Rate_BudgetTmp has a BudgetThreshold
                        // field. Without that field the key is simply not added.
                        SelvaNo.Base.PanCardField AbstractEntityFieldDescriptions = SelvaNo.PanCardStructure.GetCardFieldByName("Rate_BudgetTmp.BudgetThreshold");
                        if(AbstractEntityFieldDescriptions!=null)
                        {
                              // Order of precedence: the resolve line's non-zero threshold, then
                              // the account's threshold, then, with alerting on, a percentage of
                              // the budget amount. A value of 0 at any level counts as not set.
                              decimal BudgetThreshold = 0;
                            RATE_BUDGETACCOUNT entity = (RATE_BUDGETACCOUNT)
                      RunServerFunctionObject.DBFunction.Select("RATE_BUDGETACCOUNT", decimal.Parse(dr["id"].ToString()));
                     if (entity.BudgetThreshold.HasValue)
                         BudgetThreshold = entity.BudgetThreshold.Value;
                            // rid is empty when the left join found no resolve line, and then only
                            // the account threshold applies.
                            if(dr["rid"].ToString()!="")
                            {
                                 RATE_BUDGETRESOLVEL entity1 = (RATE_BUDGETRESOLVEL)
                          RunServerFunctionObject.DBFunction.Select("RATE_BUDGETRESOLVEL", decimal.Parse(dr["rid"].ToString()));
                                    if (entity1.BudgetThreshold.HasValue&&entity1.BudgetThreshold.Value!=0)
                                     {
                                     if (entity1.BudgetThreshold.HasValue)
                                         BudgetThreshold = entity1.BudgetThreshold.Value;
                                    }

                                }
                                if(BudgetThreshold==0)
                                {
                                    if (isShow)
                                    {
                                        // Worked example: budgetamount 50000 with
                                        // CostsBurdenPercent 80 gives 50000 * 0.8 = 40000. With
                                        // alerting off, the threshold stays 0.
                                        BudgetThreshold = decimal.Parse(dr["budgetamount"].ToString()) * (CostsBurdenPercent / 100);
                                    }
                                }
                             param.Add("BudgetThreshold", BudgetThreshold.ToString());
                        }
                        // Inserts one Rate_BudgetTmp record per qualifying budget row.
                        var dobj = RunServerFunctionObject.DBFunction.CreateSingle("Rate_BudgetTmp", param, null);
            }

        }
    }
    /// <summary>
    /// Adds Rate_BudgetTmp rows for project budgets (type code 'xmkz'). It uses the same company
    /// lookup and threshold rules as CreateBudgetSelectDataNormal, but the query is limited to
    /// budgets the current user is assigned to.
    /// </summary>
    public void CreateBudgetSelectDataProj(string userid, string doctype, string year, string busid, string subject, string subjectl, string orgid)
    {
            var system = PanEnvironment.SystemName;
            string comcode_xid ="";
            string org_xid = orgid;
            if (system == "calmevex" && doctype == "出差申请") { org_xid = orgid.Split(',')[0]; }
            var objDr = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, " select o.id,o.IsParentBudget,o.iscompany  from  d_organization o  where o.id=" + NumericSqlValue(org_xid)).Tables[0].Rows[0];
            if (objDr["iscompany"].ToString() == "Y")
            {
                comcode_xid = objDr["id"].ToString();
            }
            else
            {
                HybridDictionary hs = GetCompanyOrg(org_xid);
                if (hs == null)
                {
                    throw new Exception("未查询到所属单位信息");
                }
                comcode_xid = hs["id"].ToString();
            }
            // comcode is the raw orgid and becomes OrgName_xID on every inserted row, whatever the
            // budget's own organisation is.
            var comcode = orgid;
      
        
        string sql="";
        
        // Without busid, the query takes every 'xmkz' budget where the current user appears in
        // D_BUDGETPROJUSERL for the same year, cost item line and company. The item line must also
        // be configured for doctype in the same company.
        if (string.IsNullOrEmpty(busid))
        {
            sql = @"       select dd.id,r.id rid,dd.FCostsItemL_xID,dd.financeaccount_xid,
  dd.budgetamount   budgetamount,
   dd.frozenamount   frozenamount,
   dd.frozenremain   frozenremain,
   dd.isusedamount   isusedamount,
   dd.isusedremain   isusedremain,
dd.UpOrgName_XID 
 from  RATE_BUDGETACCOUNT dd
 left join  RATE_BUDGETRESOLVEL r on dd.id=r.sheetpointer_xid 
 left join Rate_BudgetType t on t.id=dd.BudgeType_xID
 where t.code='xmkz' and  exists ( select 1 from D_BUDGETPROJUSER  LEFT join D_BUDGETPROJUSERL on D_BUDGETPROJUSER.id=D_BUDGETPROJUSERL.sheetpointer_Xid where  D_BUDGETPROJUSER.ANNUAL_XID=dd.ANNUAL_XID and D_BUDGETPROJUSER.FCOSTSITEMLN_XID=dd.FCOSTSITEML_XID and D_BUDGETPROJUSER.COMPANY_XID=dd.COMCODE_XID and D_BUDGETPROJUSERL.USERNAME_XID="+RunServerFunctionObject.CurrentUserID.ToString()+@")  and exists(select 1 from Rate_OperTypeDicLine c left join Rate_OperTypeDic d on c.SHEETPOINTER_XID=d.ID left join AD_MENUTREE tt on tt.ID=d.CODE_XID where c.FCOSTITEMNAME_XID=dd.FCOSTSITEML_XID   and d.COMNAME_XID=dd.COMCODE_XID and tt.DOCTYPE='"+SqlHelper.getSafeParam(doctype)+@"')";
        }
       
        else
        {
            // With busid, an object registered as BudgetTmpSvr may supply the SQL. Its query must
            // return the columns the loop below reads: id, rid, the amount columns,
            // FCostsItemL_xID, FinanceAccount_xID and UpOrgName_XID.
            PanServerExternalFunction.Business.BudgetTmpInterface businessObj = (PanServerExternalFunction.Business.BudgetTmpInterface)PanEnvironment.GetObjectDef("BudgetTmpSvr");
            if (businessObj != null)
            {
                sql = businessObj.customCreateBudgetSelectDataProjSQL(system, userid, doctype, year, busid, subject, subjectl, orgid, RunServerFunctionObject.CurrentUserID.ToString());
            }
            else
            {
                // Without that object, the default query adds a filter on the cost item line id
                // l.id = busid.
                busid = NumericSqlValue(busid);
                sql = @"       select dd.id,r.id rid,dd.FCostsItemL_xID,dd.financeaccount_xid,
  dd.budgetamount   budgetamount,
   dd.frozenamount   frozenamount,
   dd.frozenremain   frozenremain,
   dd.isusedamount   isusedamount,
   dd.isusedremain   isusedremain,
dd.UpOrgName_XID 
 from  RATE_BUDGETACCOUNT dd
 left join  RATE_BUDGETRESOLVEL r on dd.id=r.sheetpointer_xid 
 left join Rate_BudgetType t on t.id=dd.BudgeType_xID

left join D_FinanceCostsItemL l on l.id=dd.FCostsItemL_xid

 where t.code='xmkz' and l.id=" + SqlHelper.getSafeParam(busid) + @" and  exists ( select 1 from D_BUDGETPROJUSER  LEFT join D_BUDGETPROJUSERL on D_BUDGETPROJUSER.id=D_BUDGETPROJUSERL.sheetpointer_Xid where  D_BUDGETPROJUSER.ANNUAL_XID=dd.ANNUAL_XID and D_BUDGETPROJUSER.FCOSTSITEMLN_XID=dd.FCOSTSITEML_XID and D_BUDGETPROJUSER.COMPANY_XID=dd.COMCODE_XID and D_BUDGETPROJUSERL.USERNAME_XID=" + RunServerFunctionObject.CurrentUserID.ToString() + @")  and exists(select 1 from Rate_OperTypeDicLine c left join Rate_OperTypeDic d on c.SHEETPOINTER_XID=d.ID left join AD_MENUTREE tt on tt.ID=d.CODE_XID where c.FCOSTITEMNAME_XID=dd.FCOSTSITEML_XID   and d.COMNAME_XID=dd.COMCODE_XID and tt.DOCTYPE='" + SqlHelper.getSafeParam(doctype) + @"')";
            }
        }
        // The alert settings are read before the query runs here, so a missing control threshold
        // fails before any database query for budgets.
        var isShow = false;
        decimal CostsBurdenPercent = 0;
        SelvaNo.Base.PanCardField Field = SelvaNo.PanCardStructure.GetCardFieldByName("AD_OVERALLCONTROL.IsAlert");
        if (Field != null)
        {
            AD_OVERALLCONTROL entity = RunServerFunctionObject.DBFunction.SelectEntity<AD_OVERALLCONTROL>(100000001);
            isShow = entity.IsAlert == "Y" ? true : false;
            if (isShow)
            {
                if (entity.BudgetThreshold.HasValue)
                    CostsBurdenPercent = entity.BudgetThreshold.Value;
                else throw new Exception("预警阈值设定比例未维护！");
            }
        }
        System.Data.DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
        if (dt.Rows.Count > 0)
        {
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                // As in the normal path, only budgets with a positive frozen remainder are
                // inserted.
                if (Convert.ToDecimal(dr["frozenremain"]) > 0)
                {
                    System.Collections.Specialized.NameValueCollection paramProj = new System.Collections.Specialized.NameValueCollection();
                    
                    paramProj.Add("BudgetAmount", dr["budgetamount"].ToString());
                    paramProj.Add("BudgetFrozen", dr["frozenamount"].ToString());
                    paramProj.Add("IsUsedRemain", dr["isusedremain"].ToString());
                    paramProj.Add("FrozenRemain", dr["frozenremain"].ToString());
                    paramProj.Add("BudgetUsed", dr["isusedamount"].ToString());
                    paramProj.Add("Doctype", doctype);
                    paramProj.Add("Budget_xID", dr["id"].ToString());
                    paramProj.Add("OrgBudgetID", dr["rid"].ToString());
                    paramProj.Add("FCostsItemL_xID",dr["FCostsItemL_xID"].ToString());
                    paramProj.Add("FinanceAccount_xID",dr["FinanceAccount_xID"].ToString());
                    paramProj.Add("OrgName_xID", comcode);
                    paramProj.Add("UserName_xID",userid);
                    paramProj.Add("UpOrgName_XID", dr["UpOrgName_XID"].ToString());
                    SelvaNo.Base.PanCardField AbstractEntityFieldDescriptions = SelvaNo.PanCardStructure.GetCardFieldByName("Rate_BudgetTmp.BudgetThreshold");
                    if (AbstractEntityFieldDescriptions != null)
                    {
                        // Threshold precedence and the percentage fallback match
                        // CreateBudgetSelectDataNormal.
                        decimal BudgetThreshold = 0;
                        RATE_BUDGETACCOUNT entity = (RATE_BUDGETACCOUNT)
                  RunServerFunctionObject.DBFunction.Select("RATE_BUDGETACCOUNT", decimal.Parse(dr["id"].ToString()));
                        if (entity.BudgetThreshold.HasValue)
                            BudgetThreshold = entity.BudgetThreshold.Value;
                        if (dr["rid"].ToString() != "")//按部门按项目预算如果存在关系就取部门
                        {
                            RATE_BUDGETRESOLVEL entity1 = (RATE_BUDGETRESOLVEL)
                     RunServerFunctionObject.DBFunction.Select("RATE_BUDGETRESOLVEL", decimal.Parse(dr["rid"].ToString()));
                            if (entity1.BudgetThreshold.HasValue && entity1.BudgetThreshold.Value != 0)
                            {
                                if (entity1.BudgetThreshold.HasValue)
                                    BudgetThreshold = entity1.BudgetThreshold.Value;
                            }

                        }
                        if (BudgetThreshold == 0)
                        {
                            if (isShow)
                            {
                                // Worked example: budgetamount 20000 with CostsBurdenPercent 90
                                // gives 18000.
                                BudgetThreshold = decimal.Parse(dr["budgetamount"].ToString()) * (CostsBurdenPercent / 100);
                            }
                        }
                        paramProj.Add("BudgetThreshold", BudgetThreshold.ToString());
                    }
                    var dobj = RunServerFunctionObject.DBFunction.CreateSingle("Rate_BudgetTmp", paramProj, null);
                }

            }
        }
    }
    
    
        ////====以上提取预算的方法是 选择预算下拉框时接口
        ////====以下是 预处理。提取需要结转的预算 接口
         [DecryptoParam]
    [System.Web.Http.HttpPost]
    public R CreateBudgetSelectDataNormal2(Newtonsoft.Json.Linq.JObject param)
    {

        // Any exception is returned as R.Error with its message instead of propagating. That
        // includes a missing year or selectID key, a malformed selectID or a database error.
        try
        {
            var year = param["year"].ToString();
            var selectID = param["selectID"].ToString();
            // The whole table is emptied before the refill, so it holds only the result of the
            // latest call. An error after this line leaves it empty or partly filled.
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "truncate table Rate_BudgetForwardTmp");
            // For the first named budget type, the organisation and amounts come from the resolve
            // line r; every other type takes them from the account dd. Budgets already forwarded
            // are excluded, as are those listed in Rate_BudgetForwardDetail or
            // Rate_BudgetForwardL. A null BudgetOrgID marks an account-level entry and a non-null
            // one marks a resolve-line entry.
            var sql = @"  select dd.id,r.id rid,dd.FCostsItemL_xID,dd.financeaccount_xid,dd.uporgname_xid,
case  when t.name='按部门分解' then r.OrgCode_xID when t.name='按总额控制' then dd.ComCode_xID else dd.ComCode_xID end OrgCode_xID,
 case  when t.name='按部门分解' then r.budgetamount when t.name='按总额控制' then dd.budgetamount else dd.budgetamount end budgetamount,
 case  when t.name='按部门分解' then  r.frozenamount when t.name='按总额控制' then dd.frozenamount else  dd.frozenamount end frozenamount,
 case  when t.name='按部门分解' then  r.frozenremain when t.name='按总额控制' then dd.frozenremain else  dd.frozenremain end frozenremain,
 case  when t.name='按部门分解' then  r.isusedamount when t.name='按总额控制' then dd.isusedamount else  dd.isusedamount end isusedamount,
 case  when t.name='按部门分解' then  r.isusedremain when t.name='按总额控制' then dd.isusedremain else  dd.isusedremain end isusedremain 
 from  RATE_BUDGETACCOUNT dd
 left join  RATE_BUDGETRESOLVEL r on dd.id=r.sheetpointer_xid
 left join  rate_BudgetType  t on dd.budgetype_xid= t.id
 left join D_FinanceCostsItem i on i.id=dd.FCostsItem_xid
 left join D_Parameter_Line l on dd.Annual_xID=l.id
 where  i.isusing='Y' and l.ValueName='" + SqlHelper.getSafeParam(year) + @"'  and dd.IsForward!='Y' and (r.IsForward='N' or r.IsForward is null or r.IsForward='')  
and dd.id not in(select budgetid from Rate_BudgetForwardDetail where BudgetOrgID is null) 
 and (r.id is null or r.id not in(select BudgetOrgID from Rate_BudgetForwardDetail where BudgetOrgID is not null))
 and dd.id not in(select budgetid from Rate_BudgetForwardL where BudgetOrgID is null) 
 and (r.id is null or r.id not in(select BudgetOrgID from Rate_BudgetForwardL where BudgetOrgID is not null))";
            // selectID is a comma list of budgetid|newid pairs. For example, "101|205,102|null"
            // adds "(r.id!=205 or r.id is null)" and "dd.id!=102". An item without '|' throws
            // IndexOutOfRangeException, which the catch returns as an error.
            if (selectID != "")
            {
                var arrayAll = selectID.Split(',');
                for (int i = 0; i < arrayAll.Length; i++)
                {
                    string budgetid = arrayAll[i].Split('|')[0];
                    string newid = arrayAll[i].Split('|')[1];
                    if (newid != "" && newid != "null")
                    {
                        // Excludes only that resolve line. Account rows with no resolve line still
                        // pass through "r.id is null".
                        sql = sql + " and (r.id!=" + NumericSqlValue(newid) + " or r.id is null ) ";
                    }
                    else
                    {
                        // With no resolve-line id, the whole account is excluded, together with
                        // all its resolve lines.
                        sql = sql + " and dd.id!=" + NumericSqlValue(budgetid) + " ";
                    }
                }
            }
            // Unlike the two selection methods, every row returned is copied here, with no
            // frozenremain filter and no threshold.
            var table = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            foreach (System.Data.DataRow dr in table.Rows)
            {
                System.Collections.Specialized.NameValueCollection forwardParam = new System.Collections.Specialized.NameValueCollection();
                forwardParam.Add("BudgetAmount", dr["budgetamount"].ToString());
                forwardParam.Add("BudgetFrozen", dr["frozenamount"].ToString());
                forwardParam.Add("IsUsedRemain", dr["isusedremain"].ToString());
                forwardParam.Add("FrozenRemain", dr["frozenremain"].ToString());
                forwardParam.Add("BudgetUsed", dr["isusedamount"].ToString());
                forwardParam.Add("Budget_xID", dr["id"].ToString());
                forwardParam.Add("OrgBudgetID", dr["rid"].ToString());
                forwardParam.Add("OrgName_xID", dr["OrgCode_xID"].ToString());
                forwardParam.Add("FCostsItemL_xID", dr["FCostsItemL_xID"].ToString());
                forwardParam.Add("FinanceAccount_xID", dr["FinanceAccount_xID"].ToString());
                forwardParam.Add("UpOrgName_xID", dr["UpOrgName_XID"].ToString());
     
                var dobj = RunServerFunctionObject.DBFunction.CreateSingle("Rate_BudgetForwardTmp", forwardParam, null);
            }

            return R.Success(true);



        }
        catch (Exception ex)
        {
            return R.Error(ex.Message);
        }
    }

    /// <summary>
    /// Parses each comma-separated part as a decimal with invariant culture and writes it back. For
    /// example, "12, 1e2" becomes "12,100", since Float allows whitespace, a sign, a decimal point
    /// and an exponent. An empty part, such as the one after a trailing comma, or any non-numeric
    /// text throws FormatException, so only digits reach the SQL.
    /// </summary>
    private static string NumericSqlValue(string value)
    {
        return string.Join(",", Array.ConvertAll(value.Split(','),
            v => decimal.Parse(v, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
    }
    }
}
