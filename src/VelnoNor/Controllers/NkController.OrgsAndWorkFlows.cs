/*
 * Carries out organization and workflow changes for this controller: snapshotting a user into a
 * modification record, voiding or adjusting an organization, and deleting a disabled workflow.
 * InvalidOrg, ModifyOrg, DeleteWorkFlow and InvalidWorkFlow each pass a private worker to
 * RunServerFunctionObject.DBFunction.ExecTx and return R.Success(true) once that call returns. The
 * workers validate their input by throwing exceptions, then write the business rows and an
 * operation-log row. InvalidOrgTrue, ModifyOrgTrue and DeleteWorkFlowTrue share the same ad_log
 * step: read AD_SEQUENCE.CURRENTNEXT for AD_LOG, insert with that id, then increment the counter.
 * EscapeSqlText doubles quotes in text placed inside SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using AlveLix;
using AlveLix.DBOperation;

using SelvaNo;

using PanSchema.DomainObject;
using VelnoNor.Service;
using VelnoNor.FileManipuLation;

using VelnoNor.Core;
using System.Web;
using Nullables;

namespace VelnoNor.Controllers
{
    public partial class NkController : BaseApiController
    {


        /// <summary>
        /// Builds one AD_USERMODIFY row holding the user's current state, with each Old/New column
        /// pair set to the same value. Any existing rows for sheet id are deleted first. The id and
        /// userid arguments must parse as decimals, and the user must have OrgName_xID and
        /// Company_xID values, because the code reads .Value from both.
        /// </summary>
        private bool InsertUserModifyTrue(string id, string userid)
        {
            id = SqlHelper.getSafeParam(id);
            userid = SqlHelper.getSafeParam(userid);
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text,
                "select * from AD_UserModify where Sheetpointer_Xid=" + id).Tables[0];
            // Deleting before inserting keeps a rerun from leaving a second row for the same
            // sheet.
            if (dt != null && dt.Rows.Count > 0)
            {
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "delete from AD_USERMODIFY where Sheetpointer_Xid=" + id);
            }
            D_USER user = (D_USER)RunServerFunctionObject.DBFunction.Select("D_User", decimal.Parse(userid));
            // A null result from Select is treated as a missing user, and the method stops before
            // anything is inserted.
            if (user == null)
            {
                throw new Exception("用户不存在");
            }

            // The where clause filters on the joined AD_USERROLE column, so only roles actually
            // linked to the user come back, even though the join is a left join.
            DataTable dtrole = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select rs.ROLENAME,rs.ROLEID from ROLESTREE rs \r\n"
                + "left join AD_USERROLE u on u.SHEETPOINTER_XID = rs.ROLEID\r\n"
                + "where u.USERNAME_XID =" + userid).Tables[0];
            // Names and ids are joined with commas and the trailing comma is removed. For example,
            // rows (Admin,3) and (Audit,7) give roles "Admin,Audit" and rolIDs "3,7". With no
            // rows, both stay empty strings.
            string roles = "";
            string rolIDs = "";
            if (dtrole != null && dtrole.Rows.Count > 0)
            {
                foreach (DataRow row in dtrole.Rows)
                {
                    roles = roles + row[0].ToString() + ",";
                    rolIDs = rolIDs + row[1].ToString() + ",";
                }
                roles = roles.Substring(0, roles.Length - 1);
                rolIDs = rolIDs.Substring(0, rolIDs.Length - 1);
            }

            //3原机构名组织机构ID单位原单位ID
            D_ORGANIZATION org = (D_ORGANIZATION)RunServerFunctionObject.DBFunction.Select("D_Organization", user.OrgName_xID.Value);
            D_ORGANIZATION company = (D_ORGANIZATION)RunServerFunctionObject.DBFunction.Select("D_Organization", user.Company_xID.Value);

            // csb collects the whole SQL batch. fieldsb and valuesb collect optional column names
            // and their values, each piece starting with a comma so it can follow the fixed column
            // list. The two builders must grow in step, or the insert's columns and values stop
            // matching.
            StringBuilder csb = new StringBuilder();
            StringBuilder fieldsb = new StringBuilder();
            StringBuilder valuesb = new StringBuilder();


            // Each dictionary-backed attribute follows the same rule: the Old/New name pair is
            // added only when the lookup finds a label, but the ID pair is always added once the
            // user has an id.
            if (user.Post_xID.HasValue)
            {
                //原岗位原岗位ID新岗位新岗位ID
                object o_post = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,
"select l.valuename from d_parameter_line l ,d_parameter t where l.sheetpointer_xid = t.id and t.ParameterCode='D_User_Post' and l.id='" + user.Post_xID.Value.ToString() + "'");
                if (o_post != null)
                {
                    fieldsb.Append(",OldPost,NewPost");
                    valuesb.Append(",'" + o_post.ToString() + "','" + o_post.ToString() + "'");
                }
                fieldsb.Append(",OldPostID,NewPostID");
                valuesb.Append("," + user.Post_xID.Value.ToString() + "," + user.Post_xID.Value.ToString());

            }
            if (user.DutyName_xID.HasValue)
            {
                //原职务原职务ID新职务新职务ID
                object o_zw = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,
"select l.valuename from d_parameter_line l ,d_parameter t where l.sheetpointer_xid = t.id and t.parametername = '职务' and l.id='" + user.DutyName_xID.Value.ToString() + "'");

                if (o_zw != null)
                {
                    fieldsb.Append(",OldDuty,NewDuty");
                    valuesb.Append(",'" + o_zw.ToString() + "','" + o_zw.ToString() + "'");
                }
                fieldsb.Append(",OldDutyID,NewDutyID");
                valuesb.Append("," + user.DutyName_xID.Value.ToString() + "," + user.DutyName_xID.Value.ToString());

            }
            // When the card field is marked as encrypted, the stored value is decrypted first, so
            // the record keeps the plain phone number.
            if (!string.IsNullOrEmpty(user.MobilePhone))
            {
                string mobilephone = user.MobilePhone;
                if (PanCardStructure.GetCardFieldByName("D_user.MobilePhone").DoesEncrypt)
                {
                    mobilephone = StringDesEncryptDecrypt.DesDecrypt(user.MobilePhone);
                }
                fieldsb.Append(",OldMobilePhone,NewMobilePhone");
                valuesb.Append(",'" + EscapeSqlText(mobilephone) + "','" + EscapeSqlText(mobilephone) + "'");
            }
            // Same decrypt-then-record steps as the mobile phone, applied to PublicCode.
            if (!string.IsNullOrEmpty(user.PublicCode))
            {
                string publiccode = user.PublicCode;
                if (PanCardStructure.GetCardFieldByName("D_user.PublicCode").DoesEncrypt)
                {
                    publiccode = StringDesEncryptDecrypt.DesDecrypt(user.PublicCode);
                }
                fieldsb.Append(",OldPublicCode,NewPublicCode");
                valuesb.Append(",'" + publiccode + "','" + publiccode + "'");
            }
            if (user.Sex_xID.HasValue)
            {
                object o_sex = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,
"select l.valuename from d_parameter_line l ,d_parameter t where l.sheetpointer_xid = t.id and t.parametername = '性别' and l.id='" + user.Sex_xID.Value.ToString() + "'");
                if (o_sex != null)
                {
                    fieldsb.Append(",OldSexType,NewSexType");
                    valuesb.Append(",'" + o_sex.ToString() + "','" + o_sex.ToString() + "'");
                }
                fieldsb.Append(",OldSexTypeID,NewSexTypeID");
                valuesb.Append("," + user.Sex_xID.Value.ToString() + "," + user.Sex_xID.Value.ToString());

            }
            if (user.RankName_xID.HasValue)
            {
                object o_rn = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,
"select l.valuename from d_parameter_line l ,d_parameter t where l.sheetpointer_xid = t.id and t.parametercode = 'D_Rank' and l.id='" + user.RankName_xID.Value.ToString() + "'");
                if (o_rn != null)
                {
                    fieldsb.Append(",OldRankName,NewRankName");
                    valuesb.Append(",'" + o_rn.ToString() + "','" + o_rn.ToString() + "'");
                }
                fieldsb.Append(",OldRankNameID,NewRankNameID");
                valuesb.Append("," + user.RankName_xID.Value.ToString() + "," + user.RankName_xID.Value.ToString());

            }
            // An optional registered NKService can add more column/value pairs through the ref
            // builders. It is skipped when GetObjectDef returns null.
            INKService service = (INKService)AlveLix.PanEnvironment.GetObjectDef("NKService");

            if (service != null)
            {
                service.InsertUserModifyExtendUserModSql(user, ref fieldsb, ref valuesb);
            }

            //支持扩展信息sql

            DataTable dtmap = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select DBField,Field from ext_wordsmap where   imptabname='D_User' ").Tables[0];
            // ext_wordsmap maps a D_User column to a suffix. A row (Field1, Dept) whose user value
            // is "X" appends ",oldDept,newDept" and ",'X','X'". Columns whose value is null are
            // skipped.
            if (dtmap != null && dtmap.Rows.Count > 0)
            {
                for (int i = 0; i < dtmap.Rows.Count; i++)
                {
                    string db = dtmap.Rows[i][0].ToString();
                    string f = dtmap.Rows[i][1].ToString();

                    if (user.getValue(db) != null)
                    {
                        string d = user.getValue(db).ToString();
                        fieldsb.Append(",old" + f + ",new" + f);
                        valuesb.Append(",'" + d + "','" + d + "'");
                    }

                }
            }

            // The user's extra organizations from D_USERCUMORG are joined with commas in row
            // order, both ids and names, so position i in one list matches position i in the
            // other. With no rows, both are empty.
            string oldorgnames = "";
            string orgs = "";

            List<string> orgnames = new List<string>();
            List<string> orgids = new List<string>();

            DataTable dto = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select o.ID,o.name from  D_USERCUMORG c left join D_ORGANIZATION o on o.ID=c.ORGNAME_XID where SHEETPOINTER_XID= " + userid).Tables[0];
            foreach (DataRow item in dto.Rows)
            {
                orgnames.Add(item["name"].ToString());
                orgids.Add(item["id"].ToString());
            }
            orgs = string.Join(",", orgids.ToArray());
            oldorgnames = string.Join(",", orgnames.ToArray());

            // modid comes from GetSequence. The batch then sets ad_sequence.currentnext to
            // modid+1, so the counter moves past the id just used; for example, modid 41 stores
            // 42.
            decimal modid = RunServerFunctionObject.DBFunction.GetSequence("AD_USERMODIFY");
            // Placeholders {0}–{25} fill the fixed columns. LineNumber is always 10, and the org,
            // company, role and extra-org pairs repeat the same current values on the Old and New
            // sides.
            string sqlmod = @"insert into AD_USERMODIFY (
ID,UserID,UserName,UserCode,NewName,LineNumber,SheetPointer_xID,CreateTime,
OldOrg,OldOrgID,NewOrg,NewOrgID,OldCom,OldComID,NewCom,NewComID,
OldRoleNames,OldRoleIDs,NewRoleNames,NewRoleIDS,PartOrgName,PartOrgID,NewPartOrgName,NewPartOrgID,OldIDs,NewIDs" + fieldsb.ToString() + @") values 
({0},{1},'{2}','{3}','{4}',{5},{6},{7},
'{8}',{9},'{10}',{11},'{12}',{13},'{14}',{15},
'{16}','{17}','{18}','{19}','{20}','{21}','{22}','{23}','{24}','{25}'" + valuesb.ToString() + ");";
            csb.AppendLine(string.Format(sqlmod, modid, decimal.Parse(userid), EscapeSqlText(user.Name), EscapeSqlText(user.Code), EscapeSqlText(user.Name), 10, decimal.Parse(id),
                GetDBDateTimeString(DateTime.Now),
                EscapeSqlText(org.Name), user.OrgName_xID, EscapeSqlText(org.Name), user.OrgName_xID,
                EscapeSqlText(company.Name), user.Company_xID, EscapeSqlText(company.Name), user.Company_xID,
                EscapeSqlText(roles), rolIDs, EscapeSqlText(roles), rolIDs, EscapeSqlText(oldorgnames), orgs, EscapeSqlText(oldorgnames), orgs, user.IDs, user.IDs));
            csb.AppendLine($" update ad_sequence set currentnext={(modid+1m).ToString()}  where name='{"AD_USERMODIFY".ToUpper()}';");
            // On Oracle, the two statements are wrapped in begin ... end; so they run as one
            // anonymous block. Other databases receive them as a plain multi-statement batch.
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                csb.Insert(0, "begin " + Environment.NewLine).AppendLine("end;");
            }
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, csb.ToString());
            return true;
        }
        /// <summary>
        /// Doubles each single quote so the text can sit inside a SQL string literal, for example
        /// O'Neil becomes O''Neil. Null is returned as null.
        /// </summary>
        private static string EscapeSqlText(string s)
        {
            return s == null ? null : s.Replace("'", "''");
        }
        /// <summary>
        /// Looks up the id of a 'D_User_Post' dictionary line by its display name. A null name is
        /// searched as an empty string. When nothing matches, an exception naming the post is
        /// thrown instead of a default value being returned.
        /// </summary>
        public decimal GetPostNameID(string postname)
        {
            object id = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, @" select l.id from d_parameter_line l ,d_parameter t
 where l.sheetpointer_xid = t.id and t.parametercode = 'D_User_Post' and l.valuename = '" + (postname ?? "").Replace("'", "''") + "'");
            if (id != null)
            {
                return decimal.Parse(id.ToString());
            }
            else
            {
                throw new Exception("字典中未查询到岗位：" + postname);
            }
        }
        /// <summary>
        /// Same lookup as GetPostNameID, but against the 'YPZC' dictionary, throwing when no line
        /// has that name.
        /// </summary>
        public decimal GetYPZCID(string name)
        {
            object id = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, @" select l.id from d_parameter_line l ,d_parameter t
 where l.sheetpointer_xid = t.id and t.parametercode = 'YPZC' and l.valuename = '" + (name ?? "").Replace("'", "''") + "'");
            if (id != null)
            {
                return decimal.Parse(id.ToString());
            }
            else
            {
                throw new Exception("字典中未查询到已聘职称：" + name);
            }
        }

        /// <summary>
        /// The worker's boolean result is not read. Success is returned whenever ExecTx returns
        /// without throwing.
        /// </summary>
        [HttpGet]
        public R InvalidOrg(string id)
        {
            RunServerFunctionObject.DBFunction.ExecTx((object[] arr) =>
            {
                return InvalidOrgTrue(id);
            }, null);
            return R.Success(true);
        }

        /// <summary>
        /// Voids the organization named by an AD_OrgManage bill. The organization must exist, have
        /// no visible users, and have no subordinate organizations still marked Invalid = 'N'. It
        /// is then detached from the tree, renamed with a suffix, and logged.
        /// </summary>
        private bool InvalidOrgTrue(string id)
        {
            AD_ORGMANAGE manage = (AD_ORGMANAGE)RunServerFunctionObject.DBFunction.Select("AD_OrgManage", decimal.Parse(id));
            //原机构ID
            string orgid = manage.OrgID.Value.ToString();
            if (string.IsNullOrEmpty(orgid))
            {
                throw new Exception("机构ID不能为空");
            }
            D_ORGANIZATION org = (D_ORGANIZATION)RunServerFunctionObject.DBFunction.Select("D_Organization", decimal.Parse(orgid));
            if (org == null)
            {
                throw new Exception("机构不存在");
            }
            // Only users with ISVISIABLE = 'Y' count. Any such user assigned to the organization
            // blocks the void.
            string cou = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, " select count(1) from D_USER where ISVISIABLE='Y' and ORGNAME_XID='" + orgid + "' ").ToString();
            if (int.Parse(cou) > 0)
            {
                throw new Exception("该机构下存在用户，不允许作废！");
            }
            StringBuilder csb = new StringBuilder();
            // CheckOrgValid throws for any subordinate organization still marked valid, so the
            // work below only happens once the whole subtree is voided.
            if (!CheckOrgValid(orgid, csb))
            {
                return false;
            }
            // The parent is read before the node is detached below, because the log needs the old
            // parent's record id and name.
            ORGANIZATION_NODE node = GetNodeById(org.ID);
            ORGANIZATION_NODE pnode = (ORGANIZATION_NODE)RunServerFunctionObject.DBFunction.Select("ORGANIZATION_NODE", node.ParentId.Value);
            D_ORGANIZATION porg = (D_ORGANIZATION)RunServerFunctionObject.DBFunction.Select("D_Organization", pnode.RecordId.Value);
            //操作机构记录
            AD_ORGLOG log = new AD_ORGLOG();
            log.BillId = decimal.Parse(id);
            log.CreateTime = DateTime.Now;
            log.Operate = "作废机构";
            log.OldParentID = pnode.RecordId;
            log.OldParent = porg.Name;
            log.NewParentID = decimal.MinusOne;
            log.OldName = org.Name;
            log.OldShotName = org.ShotName;
            log.NewName = org.Name + "_作废";
            log.NewShotName = org.ShotName + "_作废";
            // The Invalid flag, suffixed names and a timestamp in Notes are set here on the
            // object, but they reach the database only through the Update call further down.
            org.Invalid = "Y";
            org.Name = org.Name + "_作废";
            org.ShotName = org.ShotName + "_作废";
            org.Notes = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Detaches the node from the tree by moving the old parent id into nodepath and
            // setting parentid to -1.
            String organizationnode = " update organization_node set  nodepath=parentid,parentid=-1 where recordid=" + orgid;
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, organizationnode);
            //更新记录和操作日志
            string getdate = "getdate()";
            // Picks the current-time function for the database dialect: getdate() for SQL Server
            // style, sysdate for Oracle.
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                getdate = "sysdate";
            }
            string sql = " update AD_OrgManage set hasdo='Y',operate='作废机构' ,createtime=" + getdate + " where id=" + id;
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            RunServerFunctionObject.DBFunction.Update(org);
            RunServerFunctionObject.DBFunction.Insert(log);

            getdate = "getdate()";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                getdate = "sysdate";
            }
            // The log id is read from AD_SEQUENCE before the insert, and the counter is
            // incremented afterwards. If these steps are reordered, two log rows could get the
            // same id.
            object operateid = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select CURRENTNEXT from AD_SEQUENCE where name='AD_LOG'");
            string defalutlog = "insert into ad_log (id,IP,OperatingDate,Operation,UserId)values(" + operateid.ToString() + ",'" + HttpContext.Current.Request.UserHostAddress + "'," + getdate + ",'作废机构'," + RunServerFunctionObject.CurrentUserID.ToString() + ")";
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, defalutlog);
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='AD_LOG'");
            return true;
        }

        /// <summary>
        /// Walks the organization subtree depth first. Children are found through
        /// organization_node, where a child node's parent node has orgid as its record id. Names of
        /// children with Invalid exactly 'N' are added to the shared builder, and the walk recurses
        /// into every child. Any call that ends with text in the builder throws, listing those
        /// names. For example, if A has a valid child B, B's name is added, B's own call finds the
        /// text and throws. Otherwise it returns true.
        /// </summary>
        public bool CheckOrgValid(string orgid, StringBuilder csb)
        {
            string sql = @" select org1.* from d_organization org1 
left join organization_node node1 on org1.id = node1.recordid
left join organization_node pnode1 on pnode1.id = node1.parentid
where pnode1.recordid = " + decimal.Parse(orgid).ToString();
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            StringBuilder sb = csb;
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string id = dt.Rows[i]["ID"].ToString();
                    string name = dt.Rows[i]["Name"].ToString();
                    string invalid = dt.Rows[i]["Invalid"].ToString();
                    if (invalid == "N")
                    {
                        sb.AppendLine(name);
                    }
                    CheckOrgValid(id, sb);
                }
            }
            if (sb.Length > 0)
            {
                throw new Exception("存在以下未作废下级机构，不允许作废：" + sb.ToString());
            }
            return true;
        }

        public R ModifyOrg(string id)
        {
            RunServerFunctionObject.DBFunction.ExecTx((object[] arr) =>
            {
                return ModifyOrgTrue(id);
            }, null);
            return R.Success(true);
        }

        /// <summary>
        /// Applies the pending AD_OrgModify row linked to a manage bill. It checks that the new
        /// name is unique, updates the organization's columns, moves its tree node and code prefix
        /// when needed, writes AD_ORGLOG, reassigns some pending approvals, marks both records done
        /// and writes ad_log.
        /// </summary>
        private bool ModifyOrgTrue(string id)
        {
            DataTable dt = RunServerFunctionObject.DBFunction.GetCardData("AD_OrgModify", "Sheetpointer_xID=" + decimal.Parse(id).ToString());
            if (dt == null)
            {
                throw new Exception("主记录已经不存在！");
            }
            // Only the first row returned for the bill is used.
            string modid = dt.Rows[0]["id"].ToString();
            AD_ORGMODIFY modify = (AD_ORGMODIFY)RunServerFunctionObject.DBFunction.Select("AD_OrgModify", decimal.Parse(modid));
            if (modify == null)
            {
                throw new Exception("调整数据不存在！");
            }
            AD_ORGMANAGE manage = (AD_ORGMANAGE)RunServerFunctionObject.DBFunction.Select("AD_OrgManage", decimal.Parse(id));
            // Extra conditions restrict the duplicate-name check to the target parent, by name and
            // by id when they are set. The organization being changed is excluded, so keeping its
            // own name does not count as a duplicate.
            string newparam = " ";
            if (!string.IsNullOrEmpty(modify.NewParent))
            {
                newparam = newparam + " and porg.name='" + EscapeSqlText(modify.NewParent) + "' ";
            }
            if (modify.NewParentID != System.DBNull.Value)
            {
                newparam = newparam + " and  porg.id='" + modify.NewParentID.ToString() + "' ";
            }

            string cou = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, @"select count(1) from d_organization org
        left join organization_node node on org.id = node.recordid
        left join organization_node pnode on pnode.id = node.parentid
        left join d_organization porg on porg.id = pnode.recordid
        where org.name = '" + EscapeSqlText(modify.NewName) + "' " + newparam + " and org.id!=" + manage.OrgID.ToString()).ToString();
            if (cou != "0")
            {
                throw new Exception("组织机构【" + modify.NewName + "】已经存在！");
            }

            D_ORGANIZATION org = (D_ORGANIZATION)RunServerFunctionObject.DBFunction.Select("D_Organization", manage.OrgID.Value);
            // sb collects optional ",column=value" fragments, each added only when the modify row
            // supplies a value, so unchanged columns are left out of the update.
            StringBuilder sb = new StringBuilder();
            if (modify.NewOrgMID.HasValue)
            {
                sb.Append(",Manager_xID=" + modify.NewOrgMID.Value.ToString());
            }
            if (modify.NewDepartTypeID.HasValue)
            {
                sb.Append(",DepartType_xID=" + modify.NewDepartTypeID.Value.ToString());
            }
            if (!string.IsNullOrEmpty(modify.NewSortCode))
            {
                sb.Append(",SectorSort='" + EscapeSqlText(modify.NewSortCode) + "'");
            }
            if (!string.IsNullOrEmpty(modify.NewIsCompany))
            {
                sb.Append(",IsCompany='" + modify.NewIsCompany + "'");
            }
            if (!string.IsNullOrEmpty(modify.NewIsParentBudget))
            {
                sb.Append(",IsParentBudget='" + modify.NewIsParentBudget + "'");
            }
            // For Field1–Field3, the real D_Organization column name comes from GetImpMapWords, so
            // the target column depends on that mapping.
            if (!string.IsNullOrEmpty(modify.NewField1))
            {
                string d1s = GetImpMapWords("Field1", "D_Organization");
                sb.Append("," + d1s + "='" + EscapeSqlText(modify.NewField1) + "'");
            }
            if (!string.IsNullOrEmpty(modify.NewField2))
            {
                string d1s = GetImpMapWords("Field2", "D_Organization");
                sb.Append("," + d1s + "='" + EscapeSqlText(modify.NewField2) + "'");
            }
            if (!string.IsNullOrEmpty(modify.NewField3))
            {
                string d1s = GetImpMapWords("Field3", "D_Organization");
                sb.Append("," + d1s + "='" + EscapeSqlText(modify.NewField3) + "'");
            }
            // When the parent changes, a new code is generated under the new parent, and the inner
            // code is the new code right-padded with zeros to 18 characters. For example, "0102"
            // becomes "010200000000000000". Codes of 18 or more characters are used unchanged.
            if (modify.NewParentID.HasValue && !modify.NewParentID.Equals(modify.OldParentID))
            {
                string newcode = GenerateCodeByParent(modify.NewParentID.Value.ToString());
                string newinnercode = newcode;
                if (newcode.Length < 18)
                {
                    for (int i = 0; i < 18 - newcode.Length; i++)
                    {
                        newinnercode += "0";
                    }
                }
                modify.NewCode = newcode;
                modify.NewInnercode = newinnercode;
                sb.Append(",code='" + newcode + "',INNERCODE='" + newinnercode + "'");
            }
            string orgsql = " update D_ORGANIZATION set Name='" + EscapeSqlText(modify.NewName) + "',ShotName='" + EscapeSqlText(modify.NewShotName) + "'" + sb.ToString() + " where id=" + manage.OrgID.Value.ToString();
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, orgsql);
            // The tree node follows the parent change. With no new parent id, ParentId is set to
            // DBNull, which removes the parent link.
            if (!modify.NewParentID.Equals(modify.OldParentID))
            {
                ORGANIZATION_NODE nodel = GetNodeById(org.ID);
                if (modify.NewParentID.HasValue)
                {
                    ORGANIZATION_NODE pnode1 = GetNodeById(modify.NewParentID.Value);
                    nodel.ParentId = pnode1.Id;
                }
                else
                {
                    nodel.ParentId = System.DBNull.Value;
                }
                RunServerFunctionObject.DBFunction.Update(nodel);
            }
            // Replaces the OldCode prefix with NewCode on every code that starts with OldCode,
            // which covers the organization and its descendants. With OldCode 0102 and NewCode
            // 0305, code 010203 becomes 030503. SQL Server uses + with substring/len, and Oracle
            // uses || with substr/length.
            string cosql = @"'{1}' + substring(code,len('{0}')+1,len(code))";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                cosql = @"'{1}' || substr(code,nvl(length('{0}'),0)+1)";
            }
            string codesql = string.Format(@"update D_ORGANIZATION 
                                    set code = " + cosql + @"
                                    where code like '{0}%'", modify.OldCode, modify.NewCode);

            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, codesql);

            // The log copies every old/new pair from the modify row, including the code values set
            // above when the parent changed.
            AD_ORGLOG log = new AD_ORGLOG();
            log.OldName = modify.OldName;
            log.OldShotName = modify.OldShotName;
            log.Operate = "调整机构";
            log.BillId = decimal.Parse(id);
            log.OldParentID = modify.OldParentID;
            log.OldParent = modify.OldParent;
            log.NewParentID = modify.NewParentID;
            log.NewParent = modify.NewParent;
            log.OldOrgManager = modify.OldOrgManager;
            log.OldOrgMCode = modify.OldOrgMCode;
            log.OldOrgMID = modify.OldOrgMID;
            log.OldSortCode = modify.OldSortCode;
            log.NewOrgManager = modify.NewOrgManager;
            log.NewOrgMCode = modify.NewOrgMCode;
            log.NewOrgMID = modify.NewOrgMID;
            log.NewSortCode = modify.NewSortCode;
            log.CreateTime = DateTime.Now;
            log.NewName = modify.NewName;
            log.NewShotName = modify.NewShotName;
            log.OldCode = modify.OldCode;
            log.OldInnercode = modify.OldInnercode;
            log.NewCode = modify.NewCode;
            log.NewInnercode = modify.NewInnercode;
            log.OldField1 = modify.OldField1;
            log.OldField2 = modify.OldField2;
            log.OldField3 = modify.OldField3;
            log.NewField1 = modify.NewField1;
            log.NewField2 = modify.NewField2;
            log.NewField3 = modify.NewField3;
            log.OldIsCompany = modify.OldIsCompany;
            log.OldIsParentBudget = modify.OldIsParentBudget;
            log.NewIsCompany = modify.NewIsCompany;
            log.NewIsParentBudget = modify.NewIsParentBudget;

            RunServerFunctionObject.DBFunction.Insert(log);

            // Runs only when both the old and the new manager are set and they differ. Pending
            // approvals sent to the old manager, at nodes flagged ONLYDEPARTMENTMANAGER = 'Y', are
            // handed to the new manager.
            if (!modify.OldOrgMID.Equals(modify.NewOrgMID) && modify.NewOrgMID != System.DBNull.Value && modify.OldOrgMID != System.DBNull.Value)
            {
                object o_name = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,
@"select DOCNAME from attacher a
where a.CARDNAME = 'D_User' and DISCARD = 'N' and recordid = " + modify.NewOrgMID.Value.ToString());

                //更新最后一级节点的审批人
                string updatesql = @"update  ad_checkuser  set  touser_xid= " + modify.NewOrgMID.ToString() + @"
where EXISTS(select 1 from ad_checkdoc a left join ad_node b on a.nextnode_xid = b.id 
where b.ONLYDEPARTMENTMANAGER = 'Y'and ad_checkuser.checkdocid_xid = a.id and touser_xid = '" + modify.OldOrgMID.ToString() + "')";
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, updatesql);
            }
            // Both the modify row and the manage bill are marked done with the current time, so
            // the bill records that it has been processed.
            modify.CreateTime = DateTime.Now;
            modify.HasDo = "Y";
            manage.HasDo = "Y";
            manage.CreateTime = DateTime.Now;
            manage.Operate = "调整机构";
            RunServerFunctionObject.DBFunction.Update(modify);
            RunServerFunctionObject.DBFunction.Update(manage);
            string getdate = "getdate()";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                getdate = "sysdate";
            }
            object operateid = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select CURRENTNEXT from AD_SEQUENCE where name='AD_LOG'");
            string defalutlog = "insert into ad_log (id,IP,OperatingDate,Operation,UserId)values(" + operateid.ToString() + ",'" + HttpContext.Current.Request.UserHostAddress + "'," + getdate + ",'调整机构'," + RunServerFunctionObject.CurrentUserID.ToString() + ")";
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, defalutlog);
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='AD_LOG'");
            return true;
        }

        [HttpGet]
        public R DeleteWorkFlow(string id)
        {
            RunServerFunctionObject.DBFunction.ExecTx((object[] arr) =>
            {
                DeleteWorkFlowTrue(id);
                return true;
            }, null);
            return R.Success(true);
        }

        /// <summary>
        /// Deletes a workflow through its AD_WorkFlowDisable bill. The workflow must already be
        /// disabled (NotUsing = 'Y'), must never have started a document in ad_checkdoc, and the
        /// delete must report exactly one row. The bill is then marked done, and a disable-log row
        /// and an ad_log row are added.
        /// </summary>
        private void DeleteWorkFlowTrue(string id)
        {
            AD_WORKFLOWDISABLE log = (AD_WORKFLOWDISABLE)RunServerFunctionObject.DBFunction.Select("AD_WorkFlowDisable", decimal.Parse(id));
            log.Operate = "删除流程";
            log.CreateTime = DateTime.Now;
            AD_WORKFLOW workflow = (AD_WORKFLOW)RunServerFunctionObject.DBFunction.Select("AD_WorkFlow", log.FlowID.Value);
            if (workflow.NotUsing != "Y")
            {
                throw new Exception("该流程未作废，请先停用后再执行删除操作！");
            }
            string sql = "select count(1) from ad_checkdoc where WORKFLOW_XID= " + workflow.ID.ToString();
            string rs = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
            if (rs != "0")
            {
                throw new Exception("该流程已发起过业务单据，不允许删除！");
            }
            decimal[] ids = { workflow.ID };
            // A count other than 1 throws, and the rest of the method does not run.
            int ress = RunServerFunctionObject.DBFunction.DeletebyCardName("AD_WorkFlow", ids);
            if (ress != 1) throw new Exception("删除失败！");
            log.HasDo = "Y";
            log.CreateTime = DateTime.Now;
            // The flow id and name are copied onto the bill after the delete, so the bill still
            // names the workflow.
            log.FlowID = workflow.ID;
            log.FlowName = workflow.Name;
            RunServerFunctionObject.DBFunction.Update(log);
            //log
            AD_WORKFLOWDISABLELOG logss = new AD_WORKFLOWDISABLELOG();
            logss.CreateTime = DateTime.Now;
            logss.FlowCode_xID = log.ID;
            logss.Operate = "作废流程";
            logss.BillId = log.ID;
            RunServerFunctionObject.DBFunction.Insert(logss);

            // This ends with the same read-insert-increment ad_log sequence as the organization
            // operations.
            string getdate = "getdate()";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                getdate = "sysdate";
            }
            object operateid = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select CURRENTNEXT from AD_SEQUENCE where name='AD_LOG'");
            string defalutlog = "insert into ad_log (id,IP,OperatingDate,Operation,UserId)values(" + operateid.ToString() + ",'" + HttpContext.Current.Request.UserHostAddress + "'," + getdate + ",'删除流程'," + RunServerFunctionObject.CurrentUserID.ToString() + ")";
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, defalutlog);
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='AD_LOG'");
        }
        /// <summary>
        /// InvalidWorkFlowTrue runs inside ExecTx; its result is not read, and success is returned
        /// once ExecTx returns.
        /// </summary>
        [HttpGet]
        public R InvalidWorkFlow(string id)
        {
            RunServerFunctionObject.DBFunction.ExecTx((object[] arr) =>
            {
                return InvalidWorkFlowTrue(id);
            }, null);
            return R.Success(true);
        }
    }
}
