/*
 * Serves a mobile client with push messages for the signed-in user, asset inventory tasks, asset
 * lookup by asset number, and user and department pick lists. Every method queries through
 * RunServerFunctionObject.DBFunction and switches SQL syntax on SystemFunction.DBType. Results
 * come back as an XML string, as a PanWrapper-wrapped ArrayList of HybridDictionary rows, or as a
 * plain list. The PlanID and CheckType columns returned by GetMyAssetCheckTask match the planID
 * and checkType arguments of the download methods and the JSON fields read by the upload methods.
 * The upload methods parse a JSON payload, build a batch of statements in one StringBuilder and
 * run it in one ExecuteNonQuery; on any exception they log through Writlog and return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class MobileServiceAccess: PanWebBase{

    #region 消息推送
    /// <summary>
    /// 根据用户查询推送消息
    /// </summary>
    /// <param name="PageIndex"></param>
    /// <param name="PageSize"></param>
    /// <returns></returns>
    public string GetMessageList(int PageIndex, int PageSize)
    {
        // Stays "0" unless the procedure's output parameter parses to a positive integer.
        string PageCount = "0";
        System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
        xmldoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><MsgRows />");
        System.Xml.XmlNode xmlNode = xmldoc.DocumentElement;

        // Parameters are added in a fixed order. The output PageCount is added last, so after the
        // call it is read back as Parameters[Parameters.Count - 1].
        AlveLix.DBOperation.IPanExternalDbParameters Parameters = base.RunServerFunctionObject.DBFunction.CreateParameters();
        Parameters.AddWithValue(@"userId", RunServerFunctionObject.CurrentUserID.ToString());
        Parameters.AddWithValue("PageIndex", PageIndex);
        Parameters.AddWithValue("PageSize", PageSize);
        Parameters.AddOut("PageCount", System.Data.DbType.Decimal, 20);
        DataSet ds = base.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.StoredProcedure, "GetMobileMessageList", Parameters);

        // int.Parse throws if the output value is empty (DBNull gives "") or not an integer. This
        // method has no catch, so that exception reaches the caller. For example, a value of "3"
        // sets PageCount to "3", and "0" leaves it at "0".
        if(int.Parse(Parameters[Parameters.Count - 1].Value.ToString())>0)
        {
            PageCount = Parameters[Parameters.Count - 1].Value.ToString();
        }
        // The pageCount attribute is added before the rows are checked, so an empty page still
        // reports a count.
        AlveLix.XmlOperateCollection.AddXmlAttribute("pageCount", PageCount, xmlNode, xmldoc);

        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) 
        {
            DataTable nt = ds.Tables[0];
            // Each row becomes one self-closing Row element. Only msgTitle and msgInfo pass
            // through SecurityElement.Escape; msgId and pushtime are inserted as they come.
            StringBuilder strXml = new StringBuilder();

            for (int i = 0; i < nt.Rows.Count; i++)
            {
                strXml.Append("<Row msgId=\"" + nt.Rows[i]["msgId"].ToString() 
                                          + "\" pushTime=\"" + nt.Rows[i]["pushtime"].ToString() 
                                          + "\" msgTitle=\"" + System.Security.SecurityElement.Escape(nt.Rows[i]["msgTitle"].ToString()) 
                                          + "\" msgInfo=\"" + System.Security.SecurityElement.Escape(nt.Rows[i]["msgInfo"].ToString())
                                         + "\" />");
            }
            
            // The Row markup is not added as child elements. It is stored as the value of a
            // content attribute on the MsgRows root, and a client has to read it back from that
            // attribute.
            AlveLix.XmlOperateCollection.AddXmlAttribute("content", strXml.ToString(), xmlNode, xmldoc);
            
        }

        // OuterXml of the document element is returned, so the XML declaration loaded above is not
        // part of the result.
        return xmlNode.OuterXml;
    }

    /// <summary>
    /// Returns a NewDataSet root. When the message exists, it gets one MsgData child carrying
    /// msgId, pushTime, msgTitle and msgInfo; otherwise the root is empty.
    /// </summary>
    public string GetMessageInfo(string msgId)
    {
        System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
        xmldoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
        System.Xml.XmlNode xmlNode = xmldoc.DocumentElement;

        // The null-replacement function is named differently per database: isnull by default, nvl
        // on Oracle.
        string isNullFun = "isnull";
        if (RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
            isNullFun = "nvl";

        // Matches only messages of the current user whose ispush is not 'Y', with a null ispush
        // counted as 'N'. msgId goes through decimal.Parse, so "42" is written as 42, and a
        // non-numeric id throws FormatException to the caller because there is no catch here.
        string sql = @"select distinct(g.id),g.pushtime,g.pushtitle,g.content,g.createtime from app_pushlog g
 where  " + isNullFun + @"(g.ispush,'N')<>'Y' and g.PUSHUSERCODE_XID=" + RunServerFunctionObject.CurrentUserID.ToString() + @" and g.id =" + decimal.Parse(msgId).ToString();
        DataSet ds = base.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);

        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {
            DataTable dt = ds.Tables[0];

            // Only the first returned row is read into the MsgData node.
            System.Xml.XmlNode xmlNodeChild = AlveLix.XmlOperateCollection.AddXmlChildNode("MsgData", xmlNode, xmldoc);

            AlveLix.XmlOperateCollection.AddXmlAttribute("msgId", dt.Rows[0]["id"].ToString(), xmlNodeChild, xmldoc);
            AlveLix.XmlOperateCollection.AddXmlAttribute("pushTime", dt.Rows[0]["pushtime"].ToString(), xmlNodeChild, xmldoc);
            AlveLix.XmlOperateCollection.AddXmlAttribute("msgTitle", dt.Rows[0]["pushtitle"].ToString(), xmlNodeChild,xmldoc);
            AlveLix.XmlOperateCollection.AddXmlAttribute("msgInfo", dt.Rows[0]["content"].ToString(), xmlNodeChild,  xmldoc);
        }
        return xmlNode.OuterXml;
    }
    #endregion

    #region 资产盘点
    /// <summary>
    /// 获取我的盘点计划
    /// </summary>
    /// <returns></returns>
    public string GetMyAssetCheckTask()
    {
        // All failures in this method, including database errors and a missing table, are returned
        // as PanWrapper.Wrapper(e) instead of being thrown.
        try
        {
            // The string concatenation operator differs by database and is used to build BillCode.
            // With BILLPREFIX "ZC" and BILLCODE "001", either form yields "ZC001".
            string joinSign = "+";
            if (this.RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                joinSign = "||";
            // Class-based plans: lines with CHECKTYPE 'AP001' joined to rate_AssetClassCheckPlan,
            // where the check range code and name come from the class plan itself. Only rows with
            // isEnd 'N' are kept, and only where the current user is the responsible person. {0}
            // is filled by string.Format below.
            string sql = @"select  
                                p.ID as MainPlanID,
                                p.BILLPREFIX " + joinSign + @" p.BILLCODE as BillCode,
                                cmpy.NAME as ComName,
                                org.NAME as OrgName,
                                u.CODE as UserCode,
                                u.NAME as UserName,
                                p.CREATEDATE as CreateDate,
                                p.APPLYREASON as ApplyReason,
                                p.NOTES as Notes,
                                a.CheckType as CheckType,
                                '按类别盘点' as CheckTypeName,
                                gc.ID as PlanID,
                                gc.STARTDATE  as StartDate,
                                gc.EndDate as EndDate,
                                gc.RANGECODE as CheckRangeCode,
                                gc.CHECKRANGE as CheckRangeName,
                                gc.CHECKNUMBER as AssetCount
                                from rate_AssetCheckPlanAcc a
                                inner join rate_AssetClassCheckPlan gc on gc.ID=a.PLANID and a.CHECKTYPE='AP001'
                                inner join rate_AssetCheckPlan p on p.ID = gc.SHEETPOINTER_XID
                                inner join D_USER u on u.ID = gc.RESPONSABLEPERSON_XID
                                left outer join D_ORGANIZATION org on org.ID = p.ORGCODE_XID
                                left outer join D_ORGANIZATION cmpy on cmpy.ID = p.COMCODE_XID
                                where isEnd ='N' and u.ID={0}";

            // Department-based plans: lines with CHECKTYPE 'AP002' joined to
            // rate_AssetOrgCheckPlan, with the check range taken from the organization org2. The
            // column aliases are the same as in the first query, so the dictionaries from both
            // queries carry the same keys.
            string sql2 = @"select  
                                p.ID as MainPlanID,
                                p.BILLPREFIX " + joinSign + @" p.BILLCODE as BillCode,
                                cmpy.NAME as ComName,
                                org.NAME as OrgName,
                                u.CODE as UserCode,
                                u.NAME as UserName,
                                p.CREATEDATE as CreateDate,
                                p.APPLYREASON as ApplyReason,
                                p.NOTES as Notes,
                                a.CHECKTYPE as CheckType,
                                '按部门盘点' as CheckTypeName,
                                gc.ID as PlanID,
                                gc.STARTDATE  as StartDate,
                                gc.EndDate as EndDate,
                                org2.CODE as CheckRangeCode,
                                org2.Name as CheckRangeName,
                                gc.CHECKNUMBER as AssetCount
                                from rate_AssetCheckPlanAcc a
                                inner join rate_AssetOrgCheckPlan gc on gc.ID=a.PLANID and a.CHECKTYPE='AP002'
                                inner join rate_AssetCheckPlan p on p.ID = gc.SHEETPOINTER_XID
                                inner join D_USER u on u.ID = gc.RESPONSABLEPERSON_XID
                                left outer join D_ORGANIZATION org on org.ID = p.ORGCODE_XID
                                left outer join D_ORGANIZATION cmpy on cmpy.ID = p.COMCODE_XID
                                left outer join D_ORGANIZATION org2 on org2.ID = gc.ORGNAME_XID
                                where isEnd ='N' and u.ID={0}";

            // The user filter uses UserSession.UserID, which is formatted into the {0} placeholder
            // of each query.
            DataSet ds1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql,RunServerFunctionObject.UserSession.UserID));
            DataSet ds2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql2, RunServerFunctionObject.UserSession.UserID));
            // Both result sets are assumed to have a first table. A null DataSet or missing table
            // throws, and the catch below wraps that exception.
            DataTable dt1 = ds1.Tables[0];
            DataTable dt2 = ds2.Tables[0];

            ArrayList array = new ArrayList();

            // Every column value is turned into a string, so DBNull becomes "" and dates become
            // their ToString text.
            foreach (DataRow dr in dt1.Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                foreach (DataColumn dc in dt1.Columns)
                {
                    dic.Add(dc.ColumnName, dr[dc].ToString());
                }
                array.Add(dic);
            }
            // Department-based rows are appended after all class-based rows in the same array.
            foreach (DataRow dr in dt2.Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                foreach (DataColumn dc in dt2.Columns)
                {
                    dic.Add(dc.ColumnName, dr[dc].ToString());
                }
                array.Add(dic);
            }
            return PanWrapper.Wrapper(array);
        }
        catch (Exception e)
        {
            return PanWrapper.Wrapper(e);
        }
    }

    /// <summary>
    /// 从底层下载一个盘点计划
    /// </summary>
    /// <returns></returns>
    public string DownloadAssetCheckTaskInventory(string planID,string checkType)
    {
        try
        {
            // On Oracle the column name goes in double quotes, which makes it an exact-case
            // identifier; other databases get it bare.
            string num = "NUM";
            if (this.RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                num = "\"NUM\"";

            // Returns one row per line of the plan in rate_AssetCheckPlanAccL for the given plan
            // and check type. The inner join drops lines whose asset is not in RATE_ASSETINFO. The
            // left joins turn reference ids into names and give null where a reference is missing.
            string sql = @"  select 
	                                    a.ID,
	                                    a.PLANID,
	                                    a.CHECKTIME,
	                                    a.NOTE,
										a.ISCHECKED,
										a.ISSUCCESSFUL,
	                                    i.ASSETNO,
	                                    i.ASSETNAME,
	                                    --i.ASSETSTATE_XID,
	                                    p2.VALUENAME as ASSETSTATE,
	                                    --i.ORGNAME,
	                                    i.BRANDMODEL,
	                                    i.ASSETVALUE,
	                                    i.RECEIVEDDATE,
	                                    --i.USEPERSON_XID,
	                                    u.CODE as USERPERSONCODE,
	                                    u.NAME as USERPERSON,
	                                    i.CREATEDATE,
	                                    --i.CREATECODE_XID,
	                                    u2.CODE as CREATEPERSONCODE,
	                                    u2.NAME as CREATEPERSON,
	                                    --i.ORGCODE_XID,
	                                    o.NAME as ORGNAME,
	                                    --i.GAINWAY_XID,
	                                    p4.VALUENAME as GAINWAY,
	                                    --i.UNIT_XID,
	                                    p7.VALUENAME as UNIT,
	                                    i.UNITPRICE,
	                                    i." + num + @",
	                                    --i.USEDIRECTION_XID,
	                                    p6.VALUENAME as USEDIRECTION,
	                                    --i.PURPOSE_XID,
	                                    p5.VALUENAME as PURPOSE,
	                                    i.USETIMES,
	                                    --i.MANAGEORG_XID,
	                                    o2.NAME as MANAGEORG,
	                                    --i.STORAGEPLACE_XID,
	                                    s.PLACENAME as STORAGEPLACE,
	                                    --i.PRODUCTFACTORY_XID,
                                        m.ManufacturerName as PRODUCTFACTORY,
	                                    --i.CREATEORG_XID,
	                                    o3.NAME as CREATEORG,
	                                    i.VEHICLEMODEL,
	                                    i.LICENSEPLATE,
	                                    i.ENGINENUMBER,
	                                    i.REGISTRATIONNO,
	                                    --i.BUILDINGSTRUCTURE_XID,
	                                    p3.VALUENAME as BUILDINGSTRUCTURE,
	                                    i.OWNERPROOF,
	                                    i.OWNERPROOFCODE,
	                                    i.HOUSEOWNER,
	                                    i.HOUSEAREA,
	                                    i.LOCATION,
	                                    i.HOUSEUSE,
	                                    i.EMISSION,
	                                    i.INSTORENO,
	                                    --i.ASSETCARDTYPE_XID,
	                                    p1.VALUENAME as ASSETCARDTYPE,
	                                    i.ASSETNAME,
	                                    i.ZJCODE,
	                                    --i.ASSETCLASSNAME_XID,
	                                    c.CLASSNAME as ASSETCLASSNAME,
	                                    i.DURABLEYEARS
                                      from rate_AssetCheckPlanAccL a
                                      inner join RATE_ASSETINFO i on i.ID=a.ASSETCODE_XID
                                      left outer join D_USER u on u.ID=i.USEPERSON_XID
                                      left outer join D_USER u2 on u2.ID=i.CREATECODE_XID
                                      left outer join D_ORGANIZATION o on o.ID=i.ORGCODE_XID
                                      left outer join D_ORGANIZATION o2 on o2.ID=i.MANAGEORG_XID
                                      left outer join D_ORGANIZATION o3 on o3.ID=i.CREATEORG_XID
                                      left outer join D_STOREDPLACE s on s.ID=i.STORAGEPLACE_XID
                                      left outer join D_ASSETCLASS c on c.ID=i.ASSETCLASSNAME_XID
                                      left outer join Rate_AssetManufacturer m on m.ID=i.PRODUCTFACTORY_XID
                                      left outer join D_PARAMETER_LINE p1 on p1.ID=i.ASSETCARDTYPE_XID
                                      left outer join D_PARAMETER_LINE p2 on p2.ID=i.ASSETSTATE_XID
                                      left outer join D_PARAMETER_LINE p3 on p3.ID=i.BUILDINGSTRUCTURE_XID
                                      left outer join D_PARAMETER_LINE p4 on p4.ID=i.GAINWAY_XID
                                      left outer join D_PARAMETER_LINE p5 on p5.ID=i.PURPOSE_XID
                                      left outer join D_PARAMETER_LINE p6 on p6.ID=i.USEDIRECTION_XID
                                      left outer join D_PARAMETER_LINE p7 on p7.ID=i.UNIT_XID
                                      where a.PLANID={0} and a.CHECKTYPE='{1}'";
            // planID must parse as a decimal; a FormatException is wrapped by the catch. checkType
            // is quoted through SqlText. For example, "15" and "AP001" produce a.PLANID=15 and
            // a.CHECKTYPE='AP001'.
            var ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, decimal.Parse(planID), SqlText(checkType)));
            var dt = ds.Tables[0];

            ArrayList array = new ArrayList();

            foreach (DataRow dr in dt.Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                foreach (DataColumn dc in dt.Columns)
                {
                    // Unlike GetMyAssetCheckTask, values are kept as raw column objects here, so
                    // DBNull and typed dates reach the wrapper unchanged.
                    dic.Add(dc.ColumnName, dr[dc]);
                }
                array.Add(dic);
            }
            return PanWrapper.Wrapper(array);
        }
        catch (Exception e)
        {
            return PanWrapper.Wrapper(e);
        }
    }

    /// <summary>
    /// 上传一个盘点计划
    /// </summary>
    /// <returns></returns>
    public bool UploadAssetCheckTaskInventory(string checkResult)
    {
        // Declared outside the try so the catch can log whatever batch was built before the
        // failure.
        string sql = "";
        try
        {
            // The SQL expression for the current database time: getdate() by default, sysdate on
            // Oracle.
            string currentTime = "getdate()";
            if (this.RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                currentTime = "sysdate";
            // Expects the keys mainPlanID, planID, checkType, isEnd and checkList. A missing key
            // or an unconvertible value throws, so the catch returns false before anything is
            // executed.
            var json = Newtonsoft.Json.Linq.JObject.Parse(checkResult);
            decimal mainPlanID = json["mainPlanID"].ToObject<decimal>();
            decimal planID = json["planID"].ToObject<decimal>();
            string checkType = SqlText(json["checkType"].ToString());
            string isEnd = json["isEnd"].ToString();
            var array = json["checkList"].ToObject<Newtonsoft.Json.Linq.JArray>();

            StringBuilder sb = new StringBuilder();
            // Each item of checkList becomes one UPDATE ending in a semicolon and a line break, so
            // the whole set runs as one batch.
            string updateSql = "update rate_AssetCheckPlanAccL set IsChecked='{0}',isSuccessful='{1}',CheckTime='{2}' where ID={3};";
            for (int i = 0; i < array.Count; i++)
            {
                var child = array[i].ToObject<Newtonsoft.Json.Linq.JObject>();
                // The id is converted to decimal, so it enters the SQL as a number. The text
                // fields are quoted through SqlText. For example, id 7, isChecked "Y" and
                // isSuccessful "N" give IsChecked='Y', isSuccessful='N' and where ID=7.
                decimal cid = child["id"].ToObject<decimal>();
                string isCheck = SqlText(child["isChecked"].ToObject<string>());
                string isSuccessful = SqlText(child["isSuccessful"].ToObject<string>());
                string checkTime = SqlText(child["checkTime"].ToObject<string>());
                sb.AppendFormat(updateSql, isCheck, isSuccessful, checkTime, cid).AppendLine();
            }
            // isEnd is compared to "Y" without regard to case. When it matches, the plan's header
            // row, keyed by planID and checkType, is marked ended and stamped with the database's
            // current time.
            if (isEnd.ToUpper() == "Y")
            {
                //完成检查后更新状态 
                sb.Append("update rate_AssetCheckPlanAcc set ISEND='Y',CHECKTIME=" + currentTime + " where PLANID=" + planID.ToString() + " and CHECKTYPE='" + checkType + "';").AppendLine();
            }
            // The builder is empty only when checkList is empty and isEnd is not "Y". In that case
            // nothing runs and the method still returns true.
            if (sb.Length > 0)
            {
                sql = sb.ToString();
                // The affected-row count is not checked, so success means only that no exception
                // was thrown.
                int aa = RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(sb));
            }
            return true;
        }
        catch (Exception e)
        {
            // The log entry holds the exception message, the raw JSON payload and the batch text,
            // one per line.
            Writlog("UploadAssetCheckTaskInventory", e.Message + "\r\n" + checkResult+"\r\n"+sql);
            return false;
        }
    }

    /// <summary>
    /// 从底层下载一个盘点多余计划
    /// </summary>
    /// <returns></returns>
    public string DownloadAssetCheckTaskAdditional(string planID, string checkType)
    {
        try
        {
            // Reads the extra assets recorded against a plan. The camelCase aliases are the same
            // keys UploadAssetCheckTaskAdditional reads from each checkList item, so downloaded
            // rows can be sent back in the same shape.
            string sql = @"select ID as id,ASSETID as assetID,ASSETNAME as assetName,ASSETCODE as assetCode,USEORG as useOrg,USEPERSON as usePerson,STOREPLACE as storePlace,NOTE as note,CHECKTIME as checkTime from Rate_AssetCheckPlanAccP where PLANID={0} and CHECKTYPE='{1}'";
            var ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, decimal.Parse(planID), SqlText(checkType)));
            var dt = ds.Tables[0];

            ArrayList array = new ArrayList();

            foreach (DataRow dr in dt.Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                foreach (DataColumn dc in dt.Columns)
                {
                    dic.Add(dc.ColumnName, dr[dc]);
                }
                array.Add(dic);
            }
            return PanWrapper.Wrapper(array);
        }
        catch (Exception e)
        {
            return PanWrapper.Wrapper(e);
        }
    }

    /// <summary>
    /// 上传一个盘点多余计划
    /// </summary>
    /// <returns></returns>
    public bool UploadAssetCheckTaskAdditional(string checkResult)
    {
        // Holds the batch text for the error log in the catch.
        string sql = "";
        try
        {
            var json = Newtonsoft.Json.Linq.JObject.Parse(checkResult);
            decimal planID = json["planID"].ToObject<decimal>();
            string checkType = SqlText(json["checkType"].ToString());
            var array = json["checkList"].ToObject<Newtonsoft.Json.Linq.JArray>();

            StringBuilder sb = new StringBuilder();

            //该表是因为底层本来没有这表数据，都是新增的，该数据是上位机新增的，所以以后不会跟上位机同步更新数据
            string insertSql = "insert into Rate_AssetCheckPlanAccP (id,AssetID,AssetName,AssetCode,UseOrg,UsePerson,StorePlace,note,CheckTime,PlanID,CheckType) values({0},{1},'{2}','{3}','{4}','{5}','{6}','{7}','{8}'," + planID.ToString() + ",'" + checkType + "');";
            // {8} is the id used in the WHERE clause. The asset id is unquoted for the same reason
            // as in the insert template.
            string updateSql = "update Rate_AssetCheckPlanAccP set AssetID={0},AssetName='{1}',AssetCode='{2}',UseOrg='{3}',UsePerson='{4}',StorePlace='{5}',Note='{6}',CheckTime='{7}',CheckType='" + checkType + "',PlanID=" + planID.ToString() + " where ID={8};";
            // seq is the first id handed to new rows; it is raised by one locally for each insert.
            decimal seq = RunServerFunctionObject.DBFunction.GetSequence("Rate_AssetCheckPlanAccP");
            for (int i = 0; i < array.Count; i++)
            {
                var child = array[i].ToObject<Newtonsoft.Json.Linq.JObject>();

                // A missing id key throws into the catch. "NULL" in any case, text that does not
                // parse, zero and negative values all become -1, which marks a new row. For
                // example, "abc" leaves ccid at 0 and gives -1, while "12" gives 12.
                string sid = child["id"].ToObject<string>();
                decimal cid = -1;
                if (sid.ToUpper() == "NULL")
                {
                    cid = -1;
                }
                else
                {
                    decimal ccid = 0;
                    decimal.TryParse(sid, out ccid);
                    if (ccid <= 0)
                        cid = -1;
                    else
                        cid = ccid;
                }

                // Follows the same rule as the id, but produces the SQL literal text NULL instead
                // of -1. For example, "0" becomes NULL and "35" becomes 35.
                string sAssetID = child["assetID"].ToObject<string>();
                string assetID = "";
                if (sAssetID.ToUpper() == "NULL")
                {
                    assetID = "NULL";
                }
                else
                {
                    decimal cassetID = 0;
                    decimal.TryParse(sAssetID, out cassetID);
                    if (cassetID <= 0)
                        assetID = "NULL";
                    else
                        assetID = cassetID.ToString();
                }

                string assetName = SqlText(child["assetName"].ToObject<string>());
                string assetCode = SqlText(child["assetCode"].ToObject<string>());
                string useOrg = SqlText(child["useOrg"].ToObject<string>());
                string usePerson = SqlText(child["usePerson"].ToObject<string>());
                string storePlace = SqlText(child["storePlace"].ToObject<string>());
                string checkTime = SqlText(child["checkTime"].ToObject<string>());
                string note = SqlText(child["note"].ToObject<string>());
                // A positive id is looked up at once with a separate query, before the batch runs.
                // A row that exists is updated in place. When it is missing, a new row is inserted
                // under the next seq value and the client's id is not used.
                if (cid > 0)
                {
                    object oo = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select id from Rate_AssetCheckPlanAccP where id=" + cid.ToString());
                    if (oo != null && oo.ToString().Length > 0)
                    {
                        sb.AppendFormat(updateSql, assetID, assetName, assetCode, useOrg, usePerson, storePlace, note, checkTime, cid).AppendLine();
                    }
                    else
                    {
                        sb.AppendFormat(insertSql, seq, assetID, assetName, assetCode, useOrg, usePerson, storePlace, note, checkTime).AppendLine();
                        seq++;
                    }
                }
                else
                {
                    // Items without a usable id are always inserted and take the next seq value.
                    sb.AppendFormat(insertSql, seq, assetID, assetName, assetCode, useOrg, usePerson, storePlace, note, checkTime).AppendLine();
                    seq++;
                }
            }
            // Moves the stored sequence counter forward by array.Count, the number of checkList
            // items, counting updates as well as inserts. With three items, of which one is an
            // update, two seq values are used and the counter grows by 3.
            sb.AppendLine("update ad_sequence set currentnext=currentnext+" + array.Count.ToString() + " where name='Rate_AssetCheckPlanAccP';");
            // Always true because of the line above, so the batch runs even for an empty
            // checkList, where it only adds 0 to the counter.
            if (sb.Length > 0)
            {
                sql = sb.ToString();
                int aa = RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, GetFormatSQLByDBType(sb));
            }
            return true;
        }
        catch (Exception e)
        {
            // Logs the message, the payload and the batch text, then reports failure as false.
            Writlog("UploadAssetCheckTaskAdditional", e.Message + "\r\n" + checkResult + "\r\n" + sql);
            return false;
        }
    }
    #endregion

    #region 资产查询
    /// <summary>
    /// 根据资产编号查询资产信息
    /// </summary>
    /// <param name="AssetNo"></param>
    /// <returns></returns>
    public string GetAssetInfo(string AssetNo)
    {
        // Errors are wrapped by PanWrapper.Wrapper(e) instead of being thrown. An unknown asset
        // number gives an empty wrapped array.
        try
        {
            string num = "NUM";
            if (this.RunServerFunctionObject.SystemFunction.DBType == AlveLix.PanDataBaseType.Oracle)
                num = "\"NUM\"";

            // The same asset columns and lookup joins as the inventory download, but read straight
            // from RATE_ASSETINFO with no plan line. The match on ASSETNO is exact.
            string sql = @"  select 
	                                    i.ID,
										i.ASSETNO,
	                                    i.ASSETNAME,
	                                    --i.ASSETSTATE_XID,
	                                    p2.VALUENAME as ASSETSTATE,
	                                    --i.ORGNAME,
	                                    i.BRANDMODEL,
	                                    i.ASSETVALUE,
	                                    i.RECEIVEDDATE,
	                                    --i.USEPERSON_XID,
	                                    u.CODE as USERPERSONCODE,
	                                    u.NAME as USERPERSON,
	                                    i.CREATEDATE,
	                                    --i.CREATECODE_XID,
	                                    u2.CODE as CREATEPERSONCODE,
	                                    u2.NAME as CREATEPERSON,
	                                    --i.ORGCODE_XID,
	                                    o.NAME as ORGNAME,
	                                    --i.GAINWAY_XID,
	                                    p4.VALUENAME as GAINWAY,
	                                    --i.UNIT_XID,
	                                    p7.VALUENAME as UNIT,
	                                    i.UNITPRICE,
	                                    i." + num + @",
	                                    --i.USEDIRECTION_XID,
	                                    p6.VALUENAME as USEDIRECTION,
	                                    --i.PURPOSE_XID,
	                                    p5.VALUENAME as PURPOSE,
	                                    i.USETIMES,
	                                    --i.MANAGEORG_XID,
	                                    o2.NAME as MANAGEORG,
	                                    --i.STORAGEPLACE_XID,
	                                    s.PLACENAME as STORAGEPLACE,
	                                    --i.PRODUCTFACTORY_XID,
                                        m.ManufacturerName as PRODUCTFACTORY,
	                                    --i.CREATEORG_XID,
	                                    o3.NAME as CREATEORG,
	                                    i.VEHICLEMODEL,
	                                    i.LICENSEPLATE,
	                                    i.ENGINENUMBER,
	                                    i.REGISTRATIONNO,
	                                    --i.BUILDINGSTRUCTURE_XID,
	                                    p3.VALUENAME as BUILDINGSTRUCTURE,
	                                    i.OWNERPROOF,
	                                    i.OWNERPROOFCODE,
	                                    i.HOUSEOWNER,
	                                    i.HOUSEAREA,
	                                    i.LOCATION,
	                                    i.HOUSEUSE,
	                                    i.EMISSION,
	                                    i.INSTORENO,
	                                    --i.ASSETCARDTYPE_XID,
	                                    p1.VALUENAME as ASSETCARDTYPE,
	                                    i.ASSETNAME,
	                                    i.ZJCODE,
	                                    --i.ASSETCLASSNAME_XID,
	                                    c.CLASSNAME as ASSETCLASSNAME,
	                                    i.DURABLEYEARS
                                      from RATE_ASSETINFO i 
                                      left outer join D_USER u on u.ID=i.USEPERSON_XID
                                      left outer join D_USER u2 on u2.ID=i.CREATECODE_XID
                                      left outer join D_ORGANIZATION o on o.ID=i.ORGCODE_XID
                                      left outer join D_ORGANIZATION o2 on o2.ID=i.MANAGEORG_XID
                                      left outer join D_ORGANIZATION o3 on o3.ID=i.CREATEORG_XID
                                      left outer join D_STOREDPLACE s on s.ID=i.STORAGEPLACE_XID
                                      left outer join D_ASSETCLASS c on c.ID=i.ASSETCLASSNAME_XID
                                      left outer join Rate_AssetManufacturer m on m.ID=i.PRODUCTFACTORY_XID
                                      left outer join D_PARAMETER_LINE p1 on p1.ID=i.ASSETCARDTYPE_XID
                                      left outer join D_PARAMETER_LINE p2 on p2.ID=i.ASSETSTATE_XID
                                      left outer join D_PARAMETER_LINE p3 on p3.ID=i.BUILDINGSTRUCTURE_XID
                                      left outer join D_PARAMETER_LINE p4 on p4.ID=i.GAINWAY_XID
                                      left outer join D_PARAMETER_LINE p5 on p5.ID=i.PURPOSE_XID
                                      left outer join D_PARAMETER_LINE p6 on p6.ID=i.USEDIRECTION_XID
                                      left outer join D_PARAMETER_LINE p7 on p7.ID=i.UNIT_XID
                                      where i.ASSETNO ='{0}'";
            // SqlText doubles quotes so the number stays inside its literal; for example, O'B is
            // written as 'O''B'.
            var ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format(sql, SqlText(AssetNo)));
            var dt = ds.Tables[0];

            ArrayList array = new ArrayList();

            foreach (DataRow dr in dt.Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                foreach (DataColumn dc in dt.Columns)
                {
                    dic.Add(dc.ColumnName, dr[dc]);
                }
                array.Add(dic);
            }
            return PanWrapper.Wrapper(array);
        }
        catch (Exception e)
        {
            return PanWrapper.Wrapper(e);
        }
    }
    #endregion

    /// <summary>
    /// 根据输入的字符模糊查询用户信息，用于盘点多余中的选择用户使用
    /// </summary>
    /// <param name="searchKey"></param>
    /// <returns></returns>
    public List<HybridDictionary> GetUserList_ByFluzzyName(string searchKey)
    {
        // Returns an empty list when nothing matches. There is no catch, so database errors reach
        // the caller.
        List<HybridDictionary> list = new List<HybridDictionary>();
        searchKey = AlveLix.SqlHelper.getSafeParam(searchKey);
        // Only users with ISVISIABLE 'Y' whose NAME contains the key are returned, ordered by
        // NAME. An empty key gives '%%', which matches every visible user.
        var ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select CODE,NAME from D_User where ISVISIABLE ='Y' and NAME like '%" + searchKey + "%' order by NAME");
        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                // The id key holds the user's CODE column, not the table's ID, and both values are
                // stored as raw column objects.
                dic.Add("id",dr["CODE"]);
                dic.Add("name", dr["NAME"]);
                list.Add(dic);
            }
        }
        return list;
    }

    /// <summary>
    /// 获取单位部门列表
    /// </summary>
    /// <returns></returns>
    public List<HybridDictionary>  GetAssignDepts()
    {
        List<HybridDictionary> list = new List<HybridDictionary>();
        // Each organization is paired with its parent record through organization_node. Under SQL
        // null rules, c.INVALID != 'Y' is not true when the parent is missing or its INVALID is
        // null, so those organizations are left out too, even though the join is a left join. The
        // same applies to o.INVALID.
        var ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, " select o.ID,o.NAME,o.shotname oshotname,c.ID pid,c.NAME pname,o.ISCOMPANY,c.shotname pshotname  from d_organization o left join organization_node n on o.id=n.recordid left join organization_node p on p.ID=n.PARENTID left join D_ORGANIZATION c on c.ID=p.RECORDID where o.INVALID != 'Y' and c.INVALID != 'Y'");
        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                // Lookups such as "id" and "iscompany" find the ID and ISCOMPANY columns because
                // DataRow column names fall back to a case-insensitive match. ToString turns nulls
                // into "".
                dic.Add("id",dr["id"].ToString());
                dic.Add("name",dr["NAME"].ToString());
                dic.Add("oshotname",dr["oshotname"].ToString());
                dic.Add("iscompany",dr["iscompany"].ToString());
                dic.Add("pid",dr["pid"].ToString());
                dic.Add("pname",dr["pname"].ToString());
                dic.Add("pshotname",dr["pshotname"].ToString());
                list.Add(dic);
            }
        }
        return list;
    }

    /// <summary>
    /// 转义SQL字符串中的单引号
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private static string SqlText(string value)
    {
        // Returns "" for null and otherwise doubles every single quote so the value stays inside a
        // '...' literal. For example, AP'1 becomes AP''1. No other character is changed.
        return value == null ? "" : value.Replace("'", "''");
    }
}
