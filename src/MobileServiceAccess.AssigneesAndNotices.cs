/*
 * Serves mobile clients with data read by raw SQL through the shared RunServerFunctionObject: a
 * user list that can be filtered by organization, a paged list of notices addressed to the current
 * user, and two small XML replies. GetMyNoticeList builds one visibility filter from the user id,
 * the user's departments and the user's roles, reuses it in a count query and a row_number-paged
 * list query, and picks SQL Server or Oracle syntax from the configured database type.
 * GetGlobalVar and IsNeedViewAttacher each put their result as an attribute on an empty NewDataSet
 * root and return its outer XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using AlveLix;

using SelvaNo;
using System.Web.Services;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Util;



public partial class MobileServiceAccess : PanWebBase
{
    /// <summary>
    /// 获取成员单位列表数据方法
    /// </summary>
    /// <param name="depid"></param>
    /// <returns></returns>
    public List<HybridDictionary> GetAssignUsers(string depid)
    {
        // Callers get an empty list, not null, when the query finds no rows.
        List<HybridDictionary> lus = new List<HybridDictionary>();
        string sql;
        sql = " select u.ID uid, u.NAME uname,u.code ucode,o.ID orgid, o.NAME orgname, o.SHOTNAME orgshotname from D_USER u left join D_ORGANIZATION o on u.ORGNAME_XID = o.id where ISVISIABLE = 'Y' ";
        if (!string.IsNullOrEmpty(depid))
        {
            long orgId;
            // depid is parsed as a long, so only a number (for example " 42 " becomes 42) reaches
            // the SQL text; anything else throws. A null or empty depid adds no filter and returns
            // every visible user.
            if (!long.TryParse(depid.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out orgId))
            {
                throw new ArgumentException("depid");
            }
            sql = sql + " and ORGNAME_XID =" + orgId.ToString(CultureInfo.InvariantCulture);
        }
        DataSet ds = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
        if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                HybridDictionary dic = new HybridDictionary();
                // The SQL aliases are mapped to fixed lowercase keys; DBNull values become empty
                // strings through ToString.
                dic.Add("id", dr["uid"].ToString());
                dic.Add("name", dr["uname"].ToString());
                dic.Add("code", dr["ucode"].ToString());
                dic.Add("orgid", dr["orgid"].ToString());
                dic.Add("orgname", dr["orgname"].ToString());
                dic.Add("orgshotname", dr["orgshotname"].ToString());
                lus.Add(dic);
            }
        }
        return lus;

    }

    /// <summary>
    /// 获取通知通告列表
    /// </summary>
    /// <param name="catalog">通知类型(lowcombin_gw_tzlx)</param>
    /// <param name="theme">主题</param>
    /// <param name="pageIndex">当前页数</param>
    /// <param name="pageSize">每页记录数</param>
    /// <returns></returns>
    public HybridDictionary GetMyNoticeList(string catalog = "", string theme = "", int pageIndex = 1,int pageSize = 15)
    {
        // The result stays empty when the requested page has no rows, so callers then get no
        // paging keys and no dataList.
        HybridDictionary result = new HybridDictionary();
        PanDataBaseType dbtype = this.RunServerFunctionObject.DBFunction.getDbDialet();
        string dt = System.DateTime.Now.ToString("yyyy-MM-dd");

        string userId = this.RunServerFunctionObject.CurrentUserID.ToString();
        if (dbtype == PanDataBaseType.Oracle)
            dt = "to_date('" + dt + "' , 'yyyy-mm-dd hh24:mi:ss')";
        else
            dt = "'" + dt + "'";

        // The user's departments are joined with commas, for example "3" and "7" become "3,7";
        // with no departments the department clause is left out of the filter entirely.
        StringCollection srcDistinctList_ = this.RunServerFunctionObject.panserviceStub.GetOrg(this.RunServerFunctionObject.UserSession, this.RunServerFunctionObject.CurrentUserCode); // 获取用户所属部门

        StringBuilder depStr = new StringBuilder();

        for (int i = 0; i < srcDistinctList_.Count; i++)
        {
            depStr.Append(srcDistinctList_[i] + ",");
        }
        //去最后一个逗号
        if (depStr.Length > 0)
        {
            if (depStr[depStr.Length - 1] == ',')
            {
                depStr.Remove(depStr.Length - 1, 1);
            }
        }

        string departStr = depStr.ToString();
        //获取当前用户所属角色
        RoleList roleList = this.RunServerFunctionObject.UserSession.RoleList;
        StringBuilder roleStr = new StringBuilder();
        // Without a role list only the current role id is used, so the role IN clause always has
        // at least that value.
        if(roleList!=null)
        {
            foreach(RoleClass role in roleList)
            {
                roleStr.Append(role.RoleId + ",");
            }
            if (roleStr.Length > 0)
            {
                if (roleStr[roleStr.Length - 1] == ',')
                {
                    roleStr.Remove(roleStr.Length - 1, 1);
                }
            }
        }
        else
        {
            roleStr.Append(RunServerFunctionObject.CurrentRoleID);
        }


        string search = "";
        // Single quotes are doubled before embedding; catalog must match exactly, while theme
        // matches as a substring.
        if (!string.IsNullOrEmpty(catalog))
            search += string.Format(" and noticetype='{0}' ", catalog.Replace("'", "''"));
        if (!string.IsNullOrEmpty(theme))
            search += string.Format(" and theme like '%{0}%' ", theme.Replace("'", "''"));

        //列表
        string listSql = " select row_number() over(order by id desc) as number,notice,isnull(convert(varchar(100), begindate, 23),'') as begindate,isnull(convert(varchar(100), enddate, 23),'') as enddate, id,theme, eventname, eventtype, recordid, noticetype,isnull(doctype,'')as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime from ad_notice n where " +
                    " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and (np.toalluser = 'Y' or np.to_usercode_xid = " + userId + (departStr != "" ? " or np.to_departname_xid in (" + departStr + ")" : "") + " or np.to_rolename_xid in (" + roleStr.ToString() + "))) " + search;

        // The Oracle text quotes the number alias and uses nvl and to_char in place of isnull and
        // convert, so both dialects return the same column names and yyyy-mm-dd strings.
        if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
        {
            listSql = " select row_number() over(order by id desc) as \"number\",notice,nvl(to_char(begindate, 'yyyy-mm-dd'),'') begindate,nvl(to_char(enddate, 'yyyy-mm-dd'),'') enddate, id,theme, eventname, eventtype, recordid, noticetype,nvl(doctype,'') doctype,nvl(to_char(publishtime,'yyyy-mm-dd'),'') publishtime from ad_notice n where " +
                    " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and (np.toalluser = 'Y' or np.to_usercode_xid = " + userId + (departStr != "" ? " or np.to_departname_xid in (" + departStr + ")" : "") + " or np.to_rolename_xid in (" + roleStr.ToString() + "))) " + search;
        }

        //总记录数
        string countSql = " select count(1) from ad_notice n where " +
                    " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id and (np.toalluser = 'Y' or np.to_usercode_xid = " + userId + (departStr != "" ? " or np.to_departname_xid in (" + departStr + ")" : "") + " or np.to_rolename_xid in (" + roleStr.ToString() + "))) " + search;

        // Rows are numbered by id descending; page 3 with size 15 skips numbers 1 to 30 and takes
        // the next 15, numbers 31 to 45.
        string pagesql = string.Format(" select top {0} * from({1})temp where number>{2} ", pageSize, listSql, (pageIndex - 1) * pageSize);
        if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
        {
            // Oracle has no top, so the page is bounded on both sides: 30 < number <= 45 for page
            // 3 of size 15.
            pagesql = string.Format(" select * from (select * from({1}) temp where \"number\" <={0} ) where \"number\" > {2} ", pageIndex * pageSize, listSql, (pageIndex - 1) * pageSize);
        }

        //记录数
        int recordCount = Convert.ToInt32(this.RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, countSql));
        DataSet datalist = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, pagesql);

        DataTable dt_ = datalist.Tables[0];
        if (dt_.Rows != null && dt_.Rows.Count > 0)
        {
            //总页码
            int pageCount = (recordCount / pageSize) + (recordCount % pageSize > 0 ? 1 : 0);

            // pageCount rounds up: 31 records at 15 per page give 2 full pages plus 1, so 3.
            result.Add("pageIndex", pageIndex);
            result.Add("pageSize", pageSize);
            result.Add("pageCount", pageCount);
            result.Add("recordCount", recordCount);

            List<HybridDictionary> lstResult = new List<HybridDictionary>();
            foreach (DataRow dr in dt_.Rows)
            {
                HybridDictionary dic = new HybridDictionary();

                foreach (DataColumn dc in dt_.Columns)
                {
                    // Keys are the lowercased column names and values are kept as raw objects, so
                    // DBNull is not converted here.
                    dic.Add(dc.ColumnName.ToLower(), dr[dc]);
                }
                lstResult.Add(dic);
            }
            result.Add("dataList",lstResult);
        }
        return result;
    }

    #region 通用方法

    

    /// <summary>
    /// For Oracle the batch is wrapped in begin ... end; so several statements run as one anonymous
    /// block; other databases get the text unchanged. The passed builder itself is modified.
    /// </summary>
    private string GetFormatSQLByDBType(StringBuilder b)
    {
        if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
        {
            b.Insert(0, "begin \r\n");
            b.AppendLine(" end;");
        }
        return b.ToString();
    }

    /// <summary>
    /// Gives a datetime literal to the second, wrapped in to_date for Oracle and plain quoted
    /// otherwise, for direct use in SQL text.
    /// </summary>
    private string GetDateTimeFormatSQLByDBType(DateTime t)
    {
        string sqlvalue = "";
        if (this.RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
        {
            sqlvalue = "to_date('" + t.ToString("yyyy-MM-dd HH:mm:ss") + "', 'YYYY-MM-DD HH24:MI:SS')";
        }
        else 
        { 
            sqlvalue = "'" + t.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }
        return sqlvalue;
    }
    #endregion

    public string GetGlobalVar(string DocType)
    {
        try
        {
            StringBuilder dataStr = new StringBuilder();

            dataStr.Append("<Table>");

            try
            {
                // Rows are added only for one system name, compared case-insensitively, and
                // DocType "ExcludeDocType"; every other call returns an empty Table element.
                if (PanEnvironment.SystemName.ToLower() == "sdzydfy")
                {
                    if (DocType == "ExcludeDocType")
                    {
                        string sql = "select b.* from D_AttacherNDoc a,ad_menutree b where a.docname_xid=b.id ";

                        DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

                        foreach (DataRow dr in dt.Rows)
                        {
                            // Each menu tree row linked through D_AttacherNDoc becomes one Rows
                            // element carrying its doctype and id.
                            dataStr.Append("<Rows DocTypeName=\"" + dr["doctype"].ToString() + "\" DocTypeID=\"" + dr["id"].ToString() + "\"></Rows>");
                        }
                    }
                }
            }
            catch
            {
                //不做处理
            }



            dataStr.Append("</Table>");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode Ins = doc.DocumentElement;
            // The whole Table markup becomes the value of the GetGlobalVar attribute on the root,
            // not child elements.
            XmlOperateCollection.AddXmlAttribute("GetGlobalVar", dataStr.ToString(), Ins, doc);

            return Ins.OuterXml;
            
             
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    public string IsNeedViewAttacher(string usercode)
    {
        try
        {
            // The result stays "00" when the IsMan card field is not defined, or when IsMan is "Y"
            // and the user code is listed in D_AttacherNMan; every other case gives "01".
            string code = "00";
            string dsql = "select * from AD_OverallControl";
            DataTable dt = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, dsql).Tables[0];
            object ascard = PanCardStructure.GetCardFieldByName("AD_OverallControl.IsMan");

            if (ascard != null)
            {
                // Only the first row of AD_OverallControl is read, so the table is expected to
                // hold at least one row.
                string isman = dt.Rows[0]["IsMan"].ToString();

                //根据用户的名字，来进行查询

                if (isman == "Y")
                {
                    // A null user code is treated as empty and quotes are doubled before
                    // embedding.
                    DataTable dt_ = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from D_AttacherNMan where code='" + (usercode ?? "").Replace("'", "''") + "'").Tables[0];

                    if (dt_.Rows.Count == 0)
                    {
                        code = "01";
                    }
                    
                }
                else
                {
                    code = "01";
                }


            }


            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><NewDataSet />");
            XmlNode Ins = doc.DocumentElement;
            XmlOperateCollection.AddXmlAttribute("Code", code, Ins, doc);


            return Ins.OuterXml;
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }

    }
}
