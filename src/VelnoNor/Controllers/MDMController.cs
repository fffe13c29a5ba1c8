/*
 * Lets staff review pending person and department change records held in MDM_USER_MANNUAL and
 * MDM_DEPT_MANNUAL and apply them to the D_User, D_Organization and ORGANIZATION_NODE tables. The
 * two query endpoints page those records by operation type and by staff or department name. They
 * build SQL Server ROW_NUMBER/TOP text by default and swap in rownum text when the configured
 * database is Oracle. The two operate endpoints load one record by id and branch on its type: "0"
 * adds, "1" changes, and for staff "2" transfers out. They write the target rows and then mark the
 * record handled with IsOperation "Y", a time and a note.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;
using PanSchema.DomainObject;
using VelnoNor.FileManipuLation;
using VelnoNor.Service;
using AlveLix;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Http;


namespace VelnoNor.Controllers
{
    /// <summary>
    /// The query endpoints and GetRole report failures inside their try blocks through R.Error. The
    /// two operate endpoints catch every exception and still return R.Success, with the outcome
    /// carried in a dictionary as Success true/false plus Message.
    /// </summary>
    public class MDMController : BaseApiController
    {
        /// <summary>
        /// Returns one page of staff change records of the requested type whose staff_name contains
        /// keyWord. Each record is joined to the current D_User values (name, organization, ID
        /// card, bank number) so old and proposed values sit side by side. The JSON fields type,
        /// keyWord, pageSize and currentPage are read before the try block, so a missing one throws
        /// out of the method instead of returning R.Error.
        /// </summary>
        [HttpPost]
        [DecryptoParam]
        public R MdmQueryData(JObject p)
        {
            //参数获取
            string Otype = p["type"].ToString();
            string keyWord = p["keyWord"].ToString();
            int pageSize = int.Parse(p["pageSize"].ToString());
            int currentPage = int.Parse(p["currentPage"].ToString());
            // pageIndex is the number of rows to skip. With currentPage 3 and pageSize 10 it is
            // (3-1)*10 = 20, and a currentPage of 0 or less skips nothing.
            int pageIndex = currentPage > 0 ? (currentPage - 1) * pageSize : 0;
            HybridDictionary ht = new HybridDictionary();
            try
            {

                // In the SQL Server form, ROW_NUMBER over id descending numbers the filtered rows,
                // rn > {2} drops the skipped ones and top({0}) keeps one page. With pageIndex 20
                // and pageSize 10, rows 21 to 30 come back. The placeholders are {0} page size,
                // {1} type, {2} skip count and {3} keyword.
                string strSql = "select top({0}) * from (select ROW_NUMBER() over(order by id desc) RN,* from " +
    " (select ISOPERATION,m.ID ID, m.STAFF_CODE CODE, (select name from d_user a where a.code=m.STAFF_CODE and IsVisiable='Y') NAME," +
    "(select name from D_ORGANIZATION b where id=(select orgname_xid from d_user c where c.code=m.STAFF_CODE and IsVisiable='Y') ) ORGNAME," +
    "  (select code from D_ORGANIZATION b where id=(select orgname_xid from d_user c where c.code=m.STAFF_CODE and IsVisiable='Y') ) ORGCODE," +
    "  m.STAFF_NAME NNAME, m.SUBOR_DEPT_NAME NORGNAME,(select code from D_ORGANIZATION b where b.PLATFORMCODE=m.SUBOR_DEPT_CODE and INVALID='N') NORGCODE," +
    "(select IDs from d_user a where a.code=m.STAFF_CODE and IsVisiable='Y') IDCARD,(select PublicCode from d_user a where a.code=m.STAFF_CODE and IsVisiable='Y') BANKNUMBER,m.ID_NUMBER NIDCARD,m.BankNumber NBANKNUMBER," +
    "m.OTYPE OPTYPE,m.UPDATE_DATE DODATE, m.ISOPERATION ISDO,m.notes DOINFO " +
    "from MDM_USER_MANNUAL m where OTYPE = '{1}' and staff_name like '%{3}%') as tp) as tt where tt.rn > {2}";

                // Only type and keyWord are caller strings and go through SqlEscape; the paging
                // values are already parsed ints.
                string sql = string.Format(strSql, pageSize, SqlEscape(Otype), pageIndex, SqlEscape(keyWord));
               
                // The Oracle form caps the inner query at rownum <= currentPage*pageSize, and the
                // outer rn > pageIndex drops the earlier rows. For page 3 of 10 that is rownum
                // 1..30, then rn 21..30. The rownum<=1 guards keep each scalar subquery to one row
                // when several visible users share a code. This form also returns YPZC, NYPZC and
                // the user type and status columns, which the SQL Server form lacks.
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    //外层 rownum 用于限制大于 中间 rownum 用于小于 
                    strSql = "select* from (select rownum rn" +
                    ", ISOPERATION" +
                    ", m.ID ID" +
                    ", m.STAFF_CODE CODE" +
                    ", (select name from d_user a where a.code = m.STAFF_CODE and IsVisiable = 'Y' and rownum<=1) NAME" +
                    ",(select name from D_ORGANIZATION b where id = (select orgname_xid from d_user c where c.code = m.STAFF_CODE and IsVisiable = 'Y' and rownum<=1) ) ORGNAME" +
                    ",  (select code from D_ORGANIZATION b where id = (select orgname_xid from d_user c where c.code = m.STAFF_CODE and IsVisiable = 'Y' and rownum<=1) ) ORGCODE" +
                    ",(select ValueName from D_Parameter_Line a where id=(select ypzc_xid from d_user c where c.code = m.STAFF_CODE and IsVisiable = 'Y' and rownum<=1)) YPZC" +
                    ",  m.STAFF_NAME NNAME" +
                    ", m.SUBOR_DEPT_NAME NORGNAME" +
                    ",(select code from D_ORGANIZATION b where b.PLATFORMCODE = m.SUBOR_DEPT_CODE and INVALID = 'N') NORGCODE" +
                    ", (select ValueName from D_Parameter_Line where id= (select YPZC_XID from D_EmployName where OLDEMPLOYNAME = m.MAJOR_SKILL_POST_NAME)) NYPZC" +
                    ",m.OTYPE OPTYPE" +
                    ", m.UPDATE_DATE DODATE" +
                    ", m.ISOPERATION ISDO" +
                    ", m.notes DOINFO" +
                    
                    ",m.STAFF_CATEG_NAME NUSERTYPE" +
                    ",(select staff_nature from d_user a where a.code = m.STAFF_CODE and IsVisiable = 'Y' and rownum<=1) USERTYPE" +
                    ",m.STAFF_CLASSIFY_NAME NUSERSTATUS" +
                    ",(select staff_status from d_user a where a.code = m.STAFF_CODE and IsVisiable = 'Y' and rownum<=1) USERSTATUS " +

                    "from MDM_USER_MANNUAL m where OTYPE = '{0}' and staff_name like '%{3}%' and rownum<= {1}) " +
                    "where rn> {2}";
                    // Here {1} is the upper row bound currentPage * pageSize rather than the page
                    // size, and {0} is the type, so the argument order differs from the SQL Server
                    // call.
                    sql = string.Format(strSql, SqlEscape(Otype), currentPage * pageSize, pageIndex, SqlEscape(keyWord));
                }
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];


                //总记录数
                string sqlCount = "select count(1)   from   MDM_USER_MANNUAL where otype='{0}'";
                // The total counts every record of the type; the keyWord filter is not applied to
                // it.
                string total = DBFunction.ExecuteScalar(CommandType.Text, string.Format(sqlCount, SqlEscape(Otype))).ToString();

                return R.Success().Put("list", dataTable).Put("total", total);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// Applies one staff change record, chosen by mannualID, to the user tables. roleID is read
        /// for every type but only used when a user is added. Record types other than "0", "1" and
        /// "2" change nothing and still report Success true.
        /// </summary>
        [HttpPost]
        [DecryptoParam]
        public R MdmUserOperateTrue(JObject p)
        {
            HybridDictionary ht = new HybridDictionary();
            try
            {
                //参数获取
                string mannualID = p["mannualID"].ToString();
                string roleID = p["roleID"].ToString();
                // A non-numeric mannualID makes decimal.Parse throw, which the catch turns into
                // Success false with the parse message.
                MDM_USER_MANNUAL mannual = DBFunction.Select("MDM_USER_MANNUAL", decimal.Parse(mannualID)) as MDM_USER_MANNUAL;
                if (mannual == null)
                {
                    throw new Exception("处理失败：当前记录已经不存在！");
                }

                // 1-新增人员
                if (mannual.Otype == "0")
                {
                    // In the add branch, a D_User row with the same staff code must not already
                    // exist; otherwise the add is refused before anything is written.
                    DataTable dt = (DBFunction.GetCardData("D_User", "D_User.Code='" + SqlEscape(mannual.STAFF_CODE) + "'"));
                    if (dt.Rows.Count > 0)
                    {
                        throw new Exception("新增失败：用户【" + mannual.STAFF_NAME + "," + mannual.STAFF_CODE + "】已经存在 ！");
                    }
                    // The department is matched by its exact name, not by code; if several
                    // organizations share the name, the first returned row supplies the id.
                    string sql = "select * from D_ORGANIZATION where name='" + SqlEscape(mannual.SUBOR_DEPT_NAME) + "'";
                    DataTable orgTab = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    if (orgTab.Rows.Count == 0)
                    {
                        throw new Exception("新增失败：未查寻到部门信息【" + mannual.SUBOR_DEPT_NAME + "】,请手动新增或修改该部门！");
                    }
                    //插入到用户表
                    D_USER __newUser = new D_USER();
                    __newUser.Name = mannual.STAFF_NAME;
                    __newUser.Code = mannual.STAFF_CODE;
                    __newUser.Password = StringDesEncryptDecrypt.DesEncrypt(PanEnvironment.DefaultPassword);
                    __newUser.OrgName_xID = decimal.Parse(orgTab.Rows[0]["id"].ToString());
                    __newUser.IsVisiable = "Y";

                    //绑定实体信息

                    VelnoNor.Service.IMDMService iMDMService = PanEnvironment.GetObjectDef("MDMService") as VelnoNor.Service.IMDMService;
                    // The MDMService object is optional. When it is registered, it receives the
                    // user by ref together with the record and can fill or replace fields before
                    // the insert.
                    if (iMDMService != null)
                    {
                        iMDMService.insert(ref __newUser, mannual);
                    }

                    //设置单位
                    string companyID = GetCompanyID(orgTab.Rows[0]["id"].ToString());
                    __newUser.Company_xID = decimal.Parse(companyID);

                    if (PanEnvironment.SystemName.ToLower() == "velrilia")
                        __newUser.RankName_xID = 100000021;

                    // The entity returned by Insert carries the database ID that the role row
                    // below needs, so the user must be inserted before AD_USERROLE.
                    __newUser = DBFunction.Insert(__newUser) as D_USER;

                    //更新单据中的状态  修改时间、操作类型
                    mannual.UPDATE_DATE = DateTime.Now;
                    mannual.Notes = "新增：" + mannual.STAFF_NAME + "," + orgTab.Rows[0]["name"].ToString();
                    mannual.IsOperation = "Y";
                    DBFunction.Update(mannual);

                    //插入到人员角色表
                    AD_USERROLE __newRoleUser = new AD_USERROLE();
                    // The new user gets one role, marked as main role, taken from roleID. A
                    // non-numeric roleID throws at this point, after the user and the record have
                    // already been written.
                    __newRoleUser.UserName_xID = __newUser.ID;
                    __newRoleUser.IsMainRole = "Y";
                    __newRoleUser.SheetPointer_xID = decimal.Parse(roleID);
                    DBFunction.Insert(__newRoleUser);

                }

                //2-修改
                else if (mannual.Otype == "1")
                {
                    // In the change branch, the user is found by staff code and the target
                    // department by exact name; both must exist or the change is refused.
                    DataTable dt = (DBFunction.GetCardData("D_User", "D_User.Code='" + SqlEscape(mannual.STAFF_CODE) + "'"));
                    if (dt.Rows.Count == 0)
                    {
                        throw new Exception("修改失败：未查询到用户【" + mannual.STAFF_NAME + "," + mannual.STAFF_CODE + "】！");
                    }
                    string userID = dt.Rows[0]["id"].ToString();

                    dt = (DBFunction.GetCardData("D_Organization", "D_Organization.NAME='" + SqlEscape(mannual.SUBOR_DEPT_NAME) + "'"));
                    if (dt.Rows.Count == 0)
                    {
                        throw new Exception("新增失败：未查寻到部门信息【" + mannual.SUBOR_DEPT_NAME + "】,请手动新增或修改该部门！");
                    }

                    // datalist collects one "old->new" entry per changed field. A rename from A to
                    // B plus a move from OrgX to OrgY ends as the note "修改：A->B;OrgX->OrgY" after
                    // the join with ";".
                    List<string> datalist = new List<string>(); //存放变动历史记录
                    //更新信息
                    D_USER __newUser = DBFunction.Select("D_User", decimal.Parse(userID)) as D_USER;
                    if (__newUser.Name != mannual.STAFF_NAME)
                    {
                        datalist.Add(__newUser.Name + "->" + mannual.STAFF_NAME);
                        __newUser.Name = mannual.STAFF_NAME;
                    }
                    // On a move, the old organization's name is read while OrgName_xID still holds
                    // the old id, since after the assignment only the new id remains.
                    if (__newUser.OrgName_xID != decimal.Parse(dt.Rows[0]["id"].ToString()))
                    {
                        string ogName = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select name from D_ORGANIZATION where id=" + __newUser.OrgName_xID.ToString()).ToString();
                        __newUser.OrgName_xID = decimal.Parse(dt.Rows[0]["id"].ToString());
                        datalist.Add(ogName + "->" + mannual.SUBOR_DEPT_NAME);
                    }

                    //绑定实体信息
                    VelnoNor.Service.IMDMService iMDMService = PanEnvironment.GetObjectDef("MDMService") as VelnoNor.Service.IMDMService;
                    if (iMDMService != null)
                    {
                        // The service receives the user and the change list by ref, along with the
                        // record and RunServerFunctionObject.DBFunction, so entries it adds appear
                        // in the record's note.
                        iMDMService.update(ref __newUser, ref datalist,mannual, RunServerFunctionObject.DBFunction);
                    }


                    DBFunction.Update(__newUser);

                    //更新单据中的状态
                    mannual.UPDATE_DATE = DateTime.Now;
                    mannual.Notes = "修改：" + String.Join(";", datalist.ToArray());
                    mannual.IsOperation = "Y";
                    DBFunction.Update(mannual);
                }
                else if (mannual.Otype == "2")
                {
                    // A transfer out does not delete the user; it hides the user by setting
                    // IsVisiable to "N", and only after two checks pass.
                    DataTable dt = (DBFunction.GetCardData("D_User", "D_User.Code='" + SqlEscape(mannual.STAFF_CODE) + "'"));
                    if (dt.Rows.Count == 0)
                    {
                        throw new Exception("调出失败：未查询到用户【" + mannual.STAFF_NAME + "," + mannual.STAFF_CODE + "】！");
                    }
                    string userID = dt.Rows[0]["id"].ToString();
                    D_USER user = DBFunction.SelectEntity<D_USER>(decimal.Parse(userID));
                    // Any ad_checkuser row whose TOUSER_XID is this user counts as an approval
                    // still waiting on them and blocks the transfer.
                    var amount = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,"select COUNT(1) from ad_checkuser where TOUSER_XID= "+ userID);
                    if (decimal.Parse(amount.ToString())>0)
                    {
                        throw new Exception("调出失败：该用户尚有待审批的单据，不允许调出！");
                    }
                    // The second check counts documents the user created whose next node is not of
                    // type 'End'. Because of the left join, a document without a matching node has
                    // a null nodetype, fails the != test and is not counted.
                    var documentA = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select COUNT(1) from AD_CHECKDOC d left join AD_NODE n  on n.ID=d.NEXTNODE_XID where d.CREATEBYUSERNAME_XID=" + userID+" and n.nodetype!='End'");
                    if (decimal.Parse(documentA.ToString()) > 0)
                    {
                        throw new Exception("调出失败：该用户尚有已提交未办结的单据，不允许调出！");
                    }
                    user.IsVisiable = "N";
                    DBFunction.Update(user);

                    //更新单据中的状态
                    mannual.Notes = "调出：" + mannual.STAFF_NAME + "," + mannual.SUBOR_DEPT_NAME;
                    mannual.IsOperation = "Y";
                    DBFunction.Update(mannual);

                }
                ht.Add("Success", true);

            }
            catch (Exception ex)
            {
                ht.Add("Success", false);
                ht.Add("Message", ex.Message);
            }
            return R.Success(ht);
        }

        /// <summary>
        /// Lists every role in RolesTree with RoleEnable 'Y'; it takes no request body.
        /// </summary>
        [HttpPost]
        public R GetRole()
        {
            HybridDictionary ht = new HybridDictionary();
            try
            {
                string strSql = "select * from RolesTree where RoleEnable='Y'";
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, strSql).Tables[0];

                return R.Success().Put("list", dataTable);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// Walks up the organization tree recursively until it reaches a D_ORGANIZATION row with
        /// ISCOMPANY 'Y', and returns that id as text. Each step finds the ORGANIZATION_node whose
        /// RECORDID is the current id, takes its parent node and continues with that node's
        /// RECORDID. If an id has no row, or no parent is found before a company, Rows[0] throws
        /// and the caller's catch reports it.
        /// </summary>
        private string GetCompanyID(string orgID)
        {
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from D_ORGANIZATION where id=" + orgID).Tables[0];
            if (dt.Rows[0]["ISCOMPANY"].ToString() == "Y")
            {
                return orgID;
            }
            else
            {
                dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from ORGANIZATION_node  where ID=(select PARENTID from ORGANIZATION_node where RECORDID=" + orgID + ")").Tables[0];
                string parentID = dt.Rows[0]["RECORDID"].ToString();
                return GetCompanyID(parentID);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; for example it's
        /// becomes it''s. Null comes back as null. The characters % and _ are left as they are, so
        /// inside the LIKE filters they keep their wildcard meaning.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// MDM科室
        /// </summary>
        [HttpPost]
        [DecryptoParam]
        public R MdmQueryDataDept(JObject p)
        {
            //参数获取
            string Otype = p["type"].ToString();
            string keyWord = p["keyWord"].ToString();
            int pageSize = int.Parse(p["pageSize"].ToString());
            int currentPage = int.Parse(p["currentPage"].ToString());
            int pageIndex = currentPage > 0 ? (currentPage - 1) * pageSize : 0;
            HybridDictionary ht = new HybridDictionary();
            try
            {
                // Department version of the staff query, with the same paging arithmetic and
                // placeholders. NAME is the current organization with PLATFORMCODE equal to
                // dept_code, and PNAME is that organization's parent in ORGANIZATION_node. XNAME
                // and XPNAME are the names proposed by the record.
                string strSql = "select top({0}) * from (select ROW_NUMBER() over(order by id desc) RN,* from " +
    " (select m.ID ID,(select name from D_ORGANIZATION where D_ORGANIZATION.PLATFORMCODE=m.dept_code) NAME" +
    ",(select a.name from D_ORGANIZATION a,ORGANIZATION_node b where a.id=b.RECORDID and  b.id=(select PARENTID from ORGANIZATION_node c,D_ORGANIZATION d where c.RECORDID=d.id and d.PLATFORMCODE=m.dept_code)) PNAME" +
    ",SUPERIOR_DEPT_NAME XPNAME" +
    ",DEPT_NAME XNAME" +
    ",m.ISOPERATION ISDO" +
    ",m.notes DOINFO" +
    ",m.UPDATE_DATE DODATE " +
    "from MDM_DEPT_MANNUAL m where OTYPE = '{1}' and dept_name like '%{3}%') as tp) as tt where tt.rn > {2}";

                string sql = string.Format(strSql, pageSize, SqlEscape(Otype), pageIndex, SqlEscape(keyWord));
                // Same Oracle scheme as the staff query: rownum <= currentPage*pageSize inside and
                // rn > pageIndex outside, with rownum<=1 limiting the NAME lookup and the inner
                // PNAME lookup.
                if (SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    //外层 rownum 用于限制大于 中间 rownum 用于小于 
                    strSql = "select* from" +
    "(select rownum rn, m.ID ID,(select name from D_ORGANIZATION where D_ORGANIZATION.PLATFORMCODE=m.dept_code and rownum<=1) NAME" +
    ",(select a.name from D_ORGANIZATION a,ORGANIZATION_node b where a.id=b.RECORDID and  b.id=(select PARENTID from ORGANIZATION_node c,D_ORGANIZATION d where c.RECORDID=d.id and d.PLATFORMCODE=m.dept_code and rownum<=1)) PNAME" +
    ",SUPERIOR_DEPT_NAME XPNAME" +
    ",DEPT_NAME XNAME" +
    ",m.ISOPERATION ISDO" +
    ",m.notes DOINFO" +
    ",m.UPDATE_DATE DODATE " +
    " from MDM_DEPT_MANNUAL m where OTYPE = '{0}' and dept_name like '%{3}%' and rownum<= {1}) where rn> {2}";
                    sql = string.Format(strSql, SqlEscape(Otype), currentPage * pageSize, pageIndex, SqlEscape(keyWord));
                }
                DataTable dataTable = DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

                //总记录数
                string sqlCount = "select count(1)   from   MDM_DEPT_MANNUAL where otype='{0}'";
                // As with staff, this total ignores the keyWord filter.
                string total = DBFunction.ExecuteScalar(CommandType.Text, string.Format(sqlCount, SqlEscape(Otype))).ToString();

                return R.Success().Put("list", dataTable).Put("total", total);
            }
            catch (Exception ex)
            {
                return R.Error(ex.Message);
            }
        }

        /// <summary>
        /// Applies one department change record. For every type, the superior department is
        /// resolved first: by PLATFORMCODE equal to SUPERIOR_DEPT_CODE, or, when that code is
        /// empty, by the organization named 'garratra'. A missing superior aborts before any write.
        /// Type "2" has an empty branch, so it only reports Success true.
        /// </summary>
        [HttpPost]
        [DecryptoParam]
        public R MdmDeptOperateTrue(JObject p )
        {
            HybridDictionary ht = new HybridDictionary();
            try
            {
                //参数获取
                string mannualID = p["mannualID"].ToString();
                MDM_DEPT_MANNUAL mannual = DBFunction.Select("MDM_DEPT_MANNUAL", decimal.Parse(mannualID)) as MDM_DEPT_MANNUAL;
                if (mannual == null)
                {
                    throw new Exception("处理失败：当前记录已经不存在！");
                }
                // nodeID is the superior's ORGANIZATION_NODE id; it becomes the parent both for an
                // added department and for a moved one.
                string sql0 = " select a.*,b.id as nodeID from D_ORGANIZATION a,ORGANIZATION_NODE b where a.id=b.RECORDID and a.PLATFORMCODE='" + SqlEscape(mannual.SUPERIOR_DEPT_CODE) + "'";
                if (mannual.SUPERIOR_DEPT_CODE == "")
                {
                    sql0 = " select a.*,b.id as nodeID from D_ORGANIZATION a,ORGANIZATION_NODE b where a.id=b.RECORDID and a.name='garratra' ";
                }
                DataTable fiedDataTable = DBFunction.DataSetCreate(CommandType.Text, sql0).Tables[0];
                if (fiedDataTable.Rows.Count == 0)
                    throw new Exception("上级部门【" + mannual.SUPERIOR_DEPT_NAME + "】不存在，请先操作上级部门！");
                else
                {
                    

                    //生成部门的编码
                    string newOrgCode = fiedDataTable.Rows[0]["code"]?.ToString() + "001";
                    // The new code follows the superior's existing children, found through the
                    // node of the organization whose PLATFORMCODE is the superior code (or "0"
                    // when the record has none), sorted by CODE descending. With no children, the
                    // code is the superior's code plus "001"; for example, "001002" gives
                    // "001002001".
                    string fieldCodesql = "select a.* from D_ORGANIZATION a,ORGANIZATION_NODE b where a.ID=b.RECORDID and b.PARENTID = (select c.ID from ORGANIZATION_NODE c, D_ORGANIZATION d where c.RECORDID = d.ID and d.PLATFORMCODE = '"
                        + SqlEscape(mannual.SUPERIOR_DEPT_CODE == "" ? "0" : mannual.SUPERIOR_DEPT_CODE) + "') order by a.CODE desc";
                    DataTable fiedCode = DBFunction.DataSetCreate(CommandType.Text, fieldCodesql).Tables[0];
                    if (fiedCode.Rows.Count>0)
                    {
                        // The highest child code is parsed as a number, which drops its leading
                        // zeros, and "00" puts back exactly two. For example, "001002003" becomes
                        // 1002003, plus one is 1002004, giving "001002004".
                        long code = (long.Parse(fiedCode.Rows[0]["code"].ToString()) + long.Parse(1.ToString()));

                        newOrgCode = "00" + code.ToString();

                    }
                if (mannual.OType == "0")
                {
                    //插入到部门表
                    D_ORGANIZATION __newDept = new D_ORGANIZATION();
                    __newDept.Code = newOrgCode;
                    __newDept.Name = mannual.DEPT_NAME;
                    __newDept.InnerCode = "";
                    __newDept.IsCompany = "N";
                    __newDept.IsGK = "N";
                    __newDept.PlatformCode = mannual.DEPT_CODE;
                    __newDept.ShotName = "";
                    __newDept.Invalid = "N";

                    // The department is inserted before its tree node because the node's RecordId
                    // needs the ID returned by this insert.
                    __newDept = DBFunction.Insert(__newDept) as D_ORGANIZATION;

                    ORGANIZATION_NODE __new0rg = new ORGANIZATION_NODE();
                    string parentID = fiedDataTable.Rows[0]["nodeID"].ToString();
                    __new0rg.ParentId = decimal.Parse(parentID);
                    __new0rg.CardName = "D_Organization";
                    __new0rg.RecordId = __newDept.ID;
                    DBFunction.Insert(__new0rg);

                        //更新单据中的状态  修改时间、操作类型
                        mannual.UPDATE_DATE = DateTime.Now;
                        mannual.Notes = "新增：" + mannual.DEPT_NAME;
                        mannual.IsOperation = "Y";
                        DBFunction.Update(mannual);
                    }

                //2-修改
                else if (mannual.OType == "1")
                {
                    // The department being changed is found by its own DEPT_CODE, not by name, so
                    // a rename in the same record still matches.
                    DataTable dt = (DBFunction.GetCardData("D_Organization", "D_Organization.PLATFORMCODE='" + SqlEscape(mannual.DEPT_CODE) + "'"));
                    if (dt.Rows.Count == 0)
                    {
                        throw new Exception("修改失败：未查询到科室【" + mannual.DEPT_NAME + "," + mannual.DEPT_CODE + "】！");
                    }
                    string deptID = dt.Rows[0]["id"].ToString();
                    List<string> datalist = new List<string>(); //存放变动历史记录
                    //更新信息
                    D_ORGANIZATION __newDept = DBFunction.Select("D_ORGANIZATION", decimal.Parse(deptID)) as D_ORGANIZATION;
                    if (__newDept.Name != mannual.DEPT_NAME)
                    {
                        datalist.Add(__newDept.Name + "->" + mannual.DEPT_NAME);
                        __newDept.Name = mannual.DEPT_NAME;
                    }

                    // Reads the organization that is currently the department's parent in the
                    // tree. Its PLATFORMCODE is compared with the record's superior code, with an
                    // empty code treated as "0". A department with no parent node makes Rows[0]
                    // throw.
                    string sql01 = "select a.* from D_ORGANIZATION a,ORGANIZATION_NODE b where a.id=b.RECORDID and b.id=(select PARENTID from ORGANIZATION_NODE where ORGANIZATION_NODE.RECORDID=" + __newDept.ID.ToString() + ")";
                    DataTable tableDept = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql01).Tables[0];
                    if (tableDept.Rows[0]["PLATFORMCODE"].ToString() != (mannual.SUPERIOR_DEPT_CODE == "" ? "0" : mannual.SUPERIOR_DEPT_CODE))
                    {

                        // On a move, the node is repointed to the new superior. Then every
                        // organization whose CODE starts with the old code gets the old prefix
                        // replaced by newOrgCode, keeping the rest. For example, with old "001002"
                        // and new "001005003", "001002001" keeps "001" from position 7 and becomes
                        // "001005003001".
                        RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update ORGANIZATION_NODE set PARENTID=" + fiedDataTable.Rows[0]["nodeID"].ToString() + " where RECORDID=" + __newDept.ID.ToString());

                        // Setting the entity's Code to newOrgCode keeps it equal to the recoded
                        // value when DBFunction.Update writes the entity further down.
                        string oldOrgCode = __newDept.Code;
                        __newDept.Code = newOrgCode;

                        // Oracle joins strings with || and substr(CODE, start); SQL Server uses +
                        // and substring(CODE, start, len(CODE)). In both, start is
                        // oldOrgCode.Length + 1, the first 1-based position after the old prefix.
                        string codeExpr = SystemFunction.DBType == PanDataBaseType.Oracle
                            ? "'" + newOrgCode + "'||substr(CODE," + (oldOrgCode.Length + 1) + ")"
                            : "'" + newOrgCode + "'+substring(CODE," + (oldOrgCode.Length + 1) + ",len(CODE))";
                        RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update D_ORGANIZATION set CODE=" + codeExpr + " where CODE like '" + SqlEscape(oldOrgCode) + "%' and CODE !='" + newOrgCode + "'");
                        // Both the code change and the parent change are recorded in the note, the
                        // parent as its old name followed by the record's superior name.
                        datalist.Add(oldOrgCode + "->" + newOrgCode);
                        datalist.Add(tableDept.Rows[0]["name"].ToString() + "->" + mannual.SUPERIOR_DEPT_NAME);

                    }
                    //绑定实体信息
                    DBFunction.Update(__newDept);

                    //更新单据中的状态
                    mannual.UPDATE_DATE = DateTime.Now;
                    mannual.Notes = "修改：" + String.Join(";", datalist.ToArray());
                    mannual.IsOperation = "Y";
                    DBFunction.Update(mannual);
                }
                else if (mannual.OType == "2")
                {
                }
                // Reached for every type, including "2" and unrecognized ones, once the superior
                // lookup has succeeded.
                ht.Add("Success", true);
                }
            }
            catch (Exception ex)
            {
                ht.Add("Success", false);
                ht.Add("Message", ex.Message);
            }
            return R.Success(ht);
        }
    }
}
