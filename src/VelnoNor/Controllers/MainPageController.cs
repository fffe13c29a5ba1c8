using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Text;
using Nullables;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AlveLix;
using System.Web.Http;
using AlveLix.Encryption;
using VelnoNor.Framework;
using PanSchemaSimpleExpression;
using SelvaNo.Base;
using Common.Logging;
using BaseHelper;
using VelnoNor;
using PanSchema.DomainObject;
using VelnoNor.Models;
using ICSharpCode.SharpZipLib.Zip;
using VelnoNor.Service;
using System.Collections;
using System.Text.RegularExpressions;


namespace VelnoNor.Controllers
{
    /// <summary>
    /// 首页控制的控制器类。
    /// </summary>
    public class MainPageController : BaseApiController
    {
        //退出
        [HttpPost]
        public void LogOut(System.Web.HttpContext httpContext)
        {
            // Casts RunServerFunctionObject to RunServerFunctionClass and calls its Logout, using
            // HttpContext.Current when the caller passes no context. Any exception, including an
            // invalid cast, is caught and discarded, so the action ends normally whatever happens.
            try
            {
                ((RunServerFunctionClass)RunServerFunctionObject).Logout(httpContext ?? System.Web.HttpContext.Current);
                // Forces a full garbage collection right after the logout call, while still inside
                // the try block.
                GC.Collect();
            }
            catch (Exception)
            {
            }
        }

        //获取SessionValue
        [HttpPost]
        public R GetSessionValue()
        {
            // Returns the session value unchanged; nothing is read from the request.
            var srvSessionDemo = RunServerFunctionObject.GetSessionValue();
           
            return R.Success(srvSessionDemo);
        }
        //修改口令
        [DecryptoParam]
        [HttpPost]
        public R ModifyPassword(JObject param)
        {
            // Both keys are read with the indexer, so a missing key yields a null JToken and
            // ToString throws NullReferenceException, which leaves the action uncaught.
            string OldPassWord = param["oldPWD"].ToString();
            string NewPassWord = param["newPWD"].ToString();
            // The bool from ChangePassword is passed to R.Success as is, so a false result is
            // still delivered through the success path with false as its payload.
            bool result = RunServerFunctionObject.SystemFunction.ChangePassword(OldPassWord, NewPassWord);
            return R.Success(result);
        }
        /// <summary>
        /// Moves the session to another company and organization pair and returns a new token.
        /// ChangeOrgID has the form companyId_orgId. For example, "12_305" gives comId "12" and
        /// theOrgId "305". A value without an underscore leaves Split with one element, and index 1
        /// then throws IndexOutOfRangeException before any query runs.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R ChangeOrg(JObject param)
        {
            string orgId = param["ChangeOrgID"].ToString();
            // 取公司ID
            HybridDictionary user = new HybridDictionary();
            string comId = orgId.Split('_')[0];
            string theOrgId = orgId.Split('_')[1];
            string userId = RunServerFunctionObject.CurrentUserID.ToString();
            // Membership check. The union merges the user's primary company and org from d_user
            // with extra pairs in d_usercumorg, and the outer count is non-zero only when the
            // requested pair is among them. SqlNumber turns a non-numeric part into an
            // ArgumentException before the text reaches the database.
            string checkSql = "select count(1) from (select company_xid,orgname_xid from d_user where id=" + userId
                + " union select company_xid,orgname_xid from d_usercumorg where sheetpointer_xid=" + userId + ") t where t.company_xid=" + SqlNumber(comId) + " and t.orgname_xid=" + SqlNumber(theOrgId);
            // A zero count means the pair is not one of the user's, and the exception message
            // reaches the caller. GetUserAllOrg lists pairs from the same union, so any pair it
            // returns passes this test.
            if (Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, checkSql)) == 0)
            {
                throw new Exception("无权切换到该组织！");
            }

            // The session fields are changed before Encode runs, so the JWT returned under the
            // Token key carries the new company and org.
            RunServerFunctionObject.UserSession.CompanyId = comId;
            RunServerFunctionObject.UserSession.OrgId = theOrgId;
            string JMTW = AlveLix.Encryption.JWTMethod.Encode(RunServerFunctionObject.UserSession);
            return R.Success().Put("Token", JMTW);
        }

        /// <summary>
        /// 获取个人资料
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public R GetUserInfo() {
            // The dictionary stays empty when no d_user row matches the session id, and it is
            // still passed to R.Success.
            var user = new HybridDictionary();
            // Three left joins to d_parameter_line turn the rank, duty and sex ids into value
            // names, and two joins to d_organization turn the org and company ids into names. The
            // left joins keep the user row when any id is null; those columns then hold DBNull,
            // which ToString renders as an empty string.
            string sql = @" select a.code,a.name,c.valuename as dutyname,b.valuename as rankname,
d.valuename as sextype,d.id as sextype_id,e.name as orgname,f.name as companyname,mobilephone,email from d_user a
left join d_parameter_line b on a.rankname_xid=b.id
left join d_parameter_line c on a.dutyname_xid=c.id
left join d_parameter_line d on a.sex_xid=d.id
left join d_organization e on a.orgname_xid =e.id
left join d_organization f on a.company_xid=f.id
where a.id=" + RunServerFunctionObject.CurrentUserID.ToString();

            // Only the first row of the first table is used.
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                user.Add("code", dt.Rows[0]["code"].ToString());
                user.Add("name", dt.Rows[0]["name"].ToString());
                user.Add("dutyname", dt.Rows[0]["dutyname"].ToString());
                user.Add("rankname", dt.Rows[0]["rankname"].ToString());
                user.Add("sextype", dt.Rows[0]["sextype"].ToString());
                user.Add("sextype_id", dt.Rows[0]["sextype_id"].ToString());
                user.Add("orgname", dt.Rows[0]["orgname"].ToString());
                user.Add("companyname", dt.Rows[0]["companyname"].ToString());

                string mobilephone = "";
                // Only a stored, non-empty value goes to DesDecrypt; DBNull or an empty string
                // yields an empty phone field.
                if (DBNull.Value.Equals(dt.Rows[0]["mobilephone"]) || dt.Rows[0]["mobilephone"].ToString().Length == 0)
                {
                    mobilephone = "";
                }
                else
                {
                    // Stored phone numbers are DES-encrypted by SaveUserInfo through the same
                    // StringDesEncryptDecrypt class, so the two methods must keep matching keys
                    // for values to round-trip.
                    mobilephone = FileManipuLation.StringDesEncryptDecrypt.DesDecrypt(dt.Rows[0]["mobilephone"].ToString());
                }
                user.Add("mobilephone", mobilephone);
                user.Add("email", dt.Rows[0]["email"].ToString());
            }
            return R.Success(user);
        }

        /// <summary>
        /// Updates the current user's phone and sex. Both keys are read with the indexer, so a
        /// missing key throws NullReferenceException before any SQL is built.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R SaveUserInfo(JObject param) {
            string sextypeid = param["sextypeid"].ToString();
            string mobilephone = param["mobilephone"].ToString();
            string sql;
            // One UPDATE always sets both columns: an empty phone writes an empty string, and an
            // empty sex id writes null.
            sql = sql = " update d_user set ";
            if (mobilephone != null && mobilephone.Length > 0)
            {
                // The phone is encrypted first, then its quotes are doubled, matching the
                // DesDecrypt in GetUserInfo.
                mobilephone = FileManipuLation.StringDesEncryptDecrypt.DesEncrypt(mobilephone);
                sql = sql + " mobilephone = '" + SqlText(mobilephone) + "'";
            }
            else
                sql += " mobilephone = ''";
            // sextypeid goes through SqlNumber, so a non-numeric value throws ArgumentException
            // and no update runs.
            if (sextypeid != null && sextypeid.Length > 0)
                sql = sql + ",sex_xid = " + SqlNumber(sextypeid);
            else
                sql+=",sex_xid =null ";
            // The target row comes from the session, not from the request, so a user can only
            // change their own record.
            sql = sql + " where id = " + RunServerFunctionObject.CurrentUserID.ToString();
            int cnt = RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            // Zero affected rows, as when the session id has no d_user row, becomes an exception
            // rather than a false payload.
            if (cnt > 0) {
                return R.Success(true);
            }else{
                throw new Exception("更新用户信息失败！");
            }
        }

        /// <summary>
        /// Lists every company and org pair of the current user with display names, built from the
        /// same union that ChangeOrg checks against.
        /// </summary>
        [HttpPost]
        public R GetUserAllOrg() {
            List<Dictionary<string,string>> list=new List<Dictionary<string, string>>();
            // The union removes exact duplicates, so a d_usercumorg row equal to the primary pair
            // appears only once.
            string sql = @"select company_xid,orgname_xid from d_user where id=" + RunServerFunctionObject.CurrentUserID.ToString() + @"
                        union select company_xid,orgname_xid from d_usercumorg where sheetpointer_xid=" + RunServerFunctionObject.CurrentUserID.ToString() + "";
            DataTable userOrg = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            DataRow comInfo = null;
            DataRow orgInfo = null;
            // Each pair costs two more queries, one for the company and one for the org.
            foreach (DataRow r in userOrg.Rows) { 
                Dictionary<String,String> org=new Dictionary<string,string>();
                // DBNull ids render as "", which makes the helpers return null; that half of the
                // dictionary is then left out, and a row with both ids empty adds an empty
                // dictionary.
                comInfo = GetCompanyInfo(r["company_xid"].ToString());
                orgInfo = GetOrgInfo(r["orgname_xid"].ToString());
                if(comInfo!=null){
                org.Add("CompanyId",comInfo["CompanyId"].ToString());
                org.Add("CompanyName", comInfo["CompanyName"].ToString());
                }
                if(orgInfo!=null){
                org.Add("OrgId", orgInfo["OrgId"].ToString());
                org.Add("OrgName", orgInfo["OrgName"].ToString());
                }
                list.Add(org);               
            }
            comInfo = null;
            orgInfo = null;
            return R.Success(list);
        }
        /// <summary>
        /// Returns the d_organization row for the id, with columns aliased CompanyId, CompanyCode,
        /// CompanyInnerCode and CompanyName. Only an empty string gives null. An id with no
        /// matching row leaves the table empty, and Rows[0] then throws.
        /// </summary>
        private DataRow GetCompanyInfo(string comId) {
            if (comId == "") return null;
            string comSql = "select id as CompanyId,Code as CompanyCode,InnerCode as CompanyInnerCode,name as CompanyName from d_organization where id=" + comId;
            return RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, comSql).Tables[0].Rows[0];
        }

        /// <summary>
        /// Same lookup as GetCompanyInfo, with the columns aliased OrgId, OrgCode, OrgInnerCode and
        /// OrgName for GetUserAllOrg.
        /// </summary>
        private DataRow GetOrgInfo(string orgId) {
            if (orgId == "") return null;
            string orgSql = "select id as OrgId,Code as OrgCode,InnerCode as OrgInnerCode ,name as OrgName from d_organization where id=" + orgId;
           return RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, orgSql).Tables[0].Rows[0];      
        }

        /// <summary>
        /// Returns the calendar entries between start and end, both inclusive through BETWEEN. The
        /// default dialect relies on the server converting the quoted text. The Oracle branch
        /// parses both values with to_date and the yyyy-MM-dd mask.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R GetCaldeFine(JObject param) {
            string start = param["start"].ToString();
            string end = param["end"].ToString();
            // Keys are the holiday day formatted yyyy-MM-dd and values are the integer TYPE, so
            // the client can look up a day directly.
            HybridDictionary result = new HybridDictionary();
            string sql = string.Format(@"select TYPE,HOLIDAY from ad_caldefine where HOLIDAY between '{0}' and '{1}'", SqlText(start), SqlText(end));
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sql = string.Format(@"select TYPE,HOLIDAY from ad_caldefine where HOLIDAY between to_date('{0}','yyyy-MM-dd') and to_date('{1}','yyyy-MM-dd')", SqlText(start), SqlText(end));
                    
            }
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // HybridDictionary.Add throws on a duplicate key, so two ad_caldefine rows for the
                // same day fail the whole call. A DBNull HOLIDAY or TYPE also throws in its
                // conversion.
                result.Add(Convert.ToDateTime(dr["HOLIDAY"]).ToString("yyyy-MM-dd"), Convert.ToInt32(dr["TYPE"]));
            
            }
            return R.Success(result);
        }

        /// <summary>
        /// Replaces the calendar entries of one range. param.data is a JSON string holding start,
        /// end and list, where list maps day strings to type numbers.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R UpdateCaldeFine(JObject param)
        {
            string dataStr = param["data"].ToString();

            // This is the database-side current time written to MODIFYTIME; it switches to sysdate
            // on Oracle.
            string currentTimeExpression = "getdate()";
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                currentTimeExpression = "sysdate";
            }
            // Nested JSON values come back as Json.NET objects, so data["list"].ToString()
            // serializes the inner object back to text and it is parsed a second time into its own
            // dictionary.
            HybridDictionary data = JsonConvert.DeserializeObject<HybridDictionary>(dataStr);
            string start = data["start"].ToString();
            string end = data["end"].ToString();
            HybridDictionary insertData = JsonConvert.DeserializeObject<HybridDictionary>(data["list"].ToString());
            // Every row in the range is deleted first and the list is inserted afterwards, so a
            // day missing from list loses its entry. The delete runs as its own command, before
            // and apart from the insert batch.
            string sql = string.Format(@"delete ad_caldefine where HOLIDAY between '{0}' and '{1}'", SqlText(start), SqlText(end));
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sql = string.Format(@"delete ad_caldefine where HOLIDAY between to_date('{0}','yyyy-mm-dd') and to_date('{1}','yyyy-mm-dd')", SqlText(start), SqlText(end));
            
            }
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
            // An empty list leaves the range cleared, with no insert and no sequence update.
            if (insertData.Keys.Count > 0)
            {
                StringBuilder  insertSql = new StringBuilder();
                // Ids are handed out locally from one GetSequence value. For example, a start
                // value of 100 with three entries writes ids 100, 101 and 102, and leaves
                // curRorderId at 103 for the sequence update.
                decimal curRorderId = RunServerFunctionObject.DBFunction.GetSequence("AD_CALDEFINE");
                foreach (var k in insertData.Keys)
                {
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        // The key is the day string with its quotes doubled, and the value goes
                        // through SqlNumber. A non-numeric type therefore throws while the batch
                        // is still being built, after the delete has already run.
                        insertSql.AppendFormat(@"INSERT INTO AD_CALDEFINE(ID,TYPE,HOLIDAY,MODIFYTIME)VALUES({0},{1},to_date('{2}','yyyy-mm-dd'),{3});",
                            curRorderId++, SqlNumber(insertData[k].ToString()), SqlText(k.ToString()), currentTimeExpression);
                    }
                    else
                    {
                        insertSql.AppendFormat(@"INSERT INTO AD_CALDEFINE(ID,TYPE,HOLIDAY,MODIFYTIME)VALUES({0},{1},'{2}',{3});",
                         curRorderId++, SqlNumber(insertData[k].ToString()), SqlText(k.ToString()), currentTimeExpression);
                    }
                }
                // Stores the next free id back into ad_sequence inside the same command text as
                // the inserts.
                insertSql.AppendFormat("update ad_sequence set currentnext = {0} where name='AD_CALDEFINE';", curRorderId);
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // An Oracle command cannot hold several semicolon-separated statements, so the
                    // batch is wrapped in an anonymous begin … end block. The default dialect runs
                    // the text as it is.
                    string sqlAll = "begin " + insertSql.ToString() + "end;";
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sqlAll);
                }
                else {
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, insertSql.ToString());
                }
            }
            return R.Success(true);
        }

        /// <summary>
        /// Copies an uploaded attachment into the site's images folder as the named logo.
        /// decimal.Parse throws FormatException on a non-numeric accessoryid.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        public R SaveSysLogo(JObject param)
        {
            string accessoryid = param["accessoryid"].ToString();
            string logoName = param["logoname"].ToString();
            string extName;
            JToken extNameJt=null;
            // extName is optional: TryGetValue leaves extNameJt null when the key is absent, and
            // the extension then defaults to png.
            param.TryGetValue("extName",out extNameJt);
            extName = extNameJt == null ? "png" : extNameJt.ToString();
            string sourceFilePath=RunServerFunctionObject.AccessoryFunction.GetFilePath(decimal.Parse(accessoryid));
            if (!File.Exists(sourceFilePath))
            {
                throw new Exception("文件不存在！");
            }
            //读取站点物理地址
            string basePath = HttpContext.Current.Server.MapPath("~") + "\\WebPage\\Project\\" + PanEnvironment.SystemName + "\\images";

            // Path.GetFileName keeps only the last path segment of the combined name. For example,
            // logoname "a\\b" with extName "png" becomes b.png directly inside basePath.
            string newFilePath = basePath + "\\" + Path.GetFileName(logoName + "." + extName);
            // Creates the images folder on first use.
            if (!Directory.Exists(basePath)) {
                Directory.CreateDirectory(basePath);
            }
            // The old file is removed first because File.Copy without the overwrite flag throws
            // when the target exists.
            if (File.Exists(newFilePath))
            {
                File.Delete(newFilePath);
            }
            File.Copy(sourceFilePath, newFilePath);
            return R.Success(true);
        }

        /// <summary>
        /// Unpacks an uploaded zip of signature images and matches each .JPG name against user
        /// names. It returns one entry per image, marking which ones found exactly one user.
        /// Nothing is written to the user tables here.
        /// </summary>
        [DecryptoParam]
        [HttpPost]
        /// <summary>
        /// 批量导入用户签名图片。(通过压缩文件批量导入)
        /// </summary>
        /// <param name="param">
        ///  accessoryid-压缩文件ID
        /// </param>
        /// <returns></returns>
        public R batchImportSignUnzip(JObject param)
        {
            Hashtable ht = new Hashtable();
            List<Hashtable> lTable = new List<Hashtable>();
            string accessoryid = param["accessoryid"].ToString();
            string zipFilePath = RunServerFunctionObject.AccessoryFunction.GetFilePath(decimal.Parse(accessoryid));
            if (!File.Exists(zipFilePath))
            {
                throw new Exception("文件不存在！");
            }
            //创建解压目录
            string nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string timeString = DateTime.ParseExact(nowTime, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture).ToString("yyyyMMddHHmmss");
            string tempPath = "\\unzip\\" + timeString.Substring(0, 6) + "\\";
            string unzipPath = UploadAttacherModel.UploadPath + tempPath;
            string unzipPath_all = UploadAttacherModel.UploadPath + "\\unzip";
            // The whole unzip tree, including folders of other months, is deleted before
            // extracting, so only this archive's files remain afterwards.
            if (Directory.Exists(unzipPath_all)) {
                AlveLix.IoFileAndDirectory.DeleteDir(unzipPath_all);
            }
            // The path ends in a separator, so GetDirectoryName returns the monthly folder itself,
            // and that folder is created.
            AlveLix.IoFileAndDirectory.CreateDirectory(Path.GetDirectoryName(unzipPath), true);

            //zip解压
            ZipHelper.ZipDeCompress(zipFilePath, unzipPath);
            // Checked after extraction; the exception covers the case where ZipDeCompress leaves
            // no folder behind.
            if (!Directory.Exists(unzipPath))
            {
                throw new Exception("解压后的文件不存在！");
            }

            // All users are loaded once, with their primary org name, so each image is matched in
            // memory with DataTable.Select instead of a query per file.
            string sql = @"
                select u.ID as USERID,u.CODE as USERCODE,u.NAME as USERNAME,o.NAME as ORGNAME
                from D_USER u
                left join D_ORGANIZATION o on u.ORGNAME_XID = o.ID";
            DataTable userAll = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

            DirectoryInfo dir = new DirectoryInfo(unzipPath);
            // Only the top level of the monthly folder is scanned; directories inside the archive
            // are skipped.
            foreach (FileSystemInfo fsi in dir.GetFileSystemInfos())
            {
 
                if (fsi is FileInfo)
                {
                    // fileName is the part before the first dot, and extname is the part from the
                    // last dot, upper-cased. For example, "a.b.jpg" gives "a" and ".JPG". A name
                    // with no dot makes IndexOf return -1, and Substring then throws
                    // ArgumentOutOfRangeException.
                    string fileName = fsi.Name.Substring(0, fsi.Name.IndexOf("."));
                    if (!string.IsNullOrWhiteSpace(fsi.Name))
                    {
                        string extname = fsi.Name.Substring(fsi.Name.LastIndexOf("."), fsi.Name.Length - fsi.Name.LastIndexOf(".")).ToUpper();
                        // Only a .jpg extension, in any case, is listed; .jpeg and .png files are
                        // ignored.
                        if (extname.Equals(".JPG")) { 
                            Hashtable hTable = new Hashtable();
                            hTable.Add("fileName", fsi.Name);
                            hTable.Add("EXTNAME", extname);
                            // Matching is on exact USERNAME equality. Doubling quotes also fits
                            // DataTable.Select, whose filter literals use the same escaping.
                            DataRow[] drCheckUser = userAll.Select(string.Format("USERNAME = '{0}'", SqlText(fileName)));
                            // Only a single match is bound. Zero matches, or several users with
                            // the same name, leave the entry without HASBIND and user fields, so
                            // entries come in two shapes.
                            if (drCheckUser.Length == 1)
                            {
                                DataRow dr = drCheckUser.FirstOrDefault();
                                hTable.Add("HASBIND", true);
                                hTable.Add("USERID", dr["USERID"]);
                                hTable.Add("USERCODE", dr["USERCODE"]);
                                hTable.Add("USERNAME", dr["USERNAME"]);
                                hTable.Add("ORGNAME", dr["ORGNAME"]);
                                // BINDSTATUS starts false on every matched entry.
                                hTable.Add("BINDSTATUS", false);
                            }

                            // RelativePath is relative to UploadAttacherModel.UploadPath, so it is
                            // the monthly folder plus the file name.
                            hTable.Add("RelativePath", tempPath + fsi.Name);
                            lTable.Add(hTable);
                        }
                    }
                }
                else
                {
                }
            }
            // The success flag and the data list are nested inside the payload passed to
            // R.Success.
            ht.Add("success", true);
            ht.Add("data", lTable);
            return R.Success(ht);
        }

        /// <summary>
        /// Counts pending items for the current user: documents where an AD_CHECKUSER row targets
        /// the user, or documents the user created that ZS_EXT_DOCDATA marks as returned to start.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 获取待办
        /// </summary>
        /// <returns></returns>
        public Hashtable GetWaitingCount() {
            Hashtable result = new Hashtable();
            try
            {
                // The count runs over joined rows, so a document with several matching
                // AD_CHECKUSER rows contributes once per row.
                string sql = string.Format(@"select count(1) from AD_CHECKDOC a left join ZS_EXT_DOCDATA b
                                                    on a.ID=b.CHECKDOCID left join AD_CHECKUSER c
                                                    on c.CHECKDOCID_XID=a.ID
                                                    where c.TOUSER_XID={0} or (a.CREATEBYUSERNAME_XID={0} and b.ISRETURNEDSTART='Y')", RunServerFunctionObject.CurrentUserID);

                int count = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql));

                // Failures are returned in the table with success false and the message, instead
                // of being thrown; the other counters and lists of this kind do the same.
                result.Add("success", true);
                result.Add("count", count);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }
        /// <summary>
        /// Counts documents the current user has approved at least once.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 获取已办
        /// </summary>
        /// <returns></returns>
        public Hashtable GetDoneCount()
        {
            Hashtable result = new Hashtable();
            try
            {
                // count(distinct SheetPointer_xid) counts each document once, however many
                // ad_checkinfo entries the user has on it.
                string sql = string.Format(@"select count(distinct SheetPointer_xid) from ad_checkinfo
                    where approveduser_xid={0}", RunServerFunctionObject.CurrentUserID);

                int count = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql));

                result.Add("success", true);
                result.Add("count", count);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Counts every ad_checkdoc row created by the current user, whatever its state.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 获取单据
        /// </summary>
        /// <returns></returns>
        public HybridDictionary GetDocCount()
        {
            HybridDictionary result = new HybridDictionary();
            try
            {
                string sql = string.Format(@"select count(1) from ad_checkdoc where createbyusername_xid ={0}  ", RunServerFunctionObject.CurrentUserID);

                int count = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql));
                DateTime now = DateTime.Now;

                result.Add("success", true);
                result.Add("count", count);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Counts unconfirmed notices addressed to the user, to one of the user's orgs, or to one
        /// of the user's roles.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 首页消息——我的通知
        /// </summary>
        /// <returns></returns>
        public Hashtable GetNoticeCount()
        {
            Hashtable result = new Hashtable();
            try
            {
                string systemName = PanEnvironment.SystemName;
                RoleList roles = RunServerFunctionObject.UserSession.RoleList;
                // The day becomes SQL text, wrapped in to_date on Oracle and quoted otherwise. It
                // is used on both bounds, so only notices whose begindate to enddate span covers
                // today match.
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                string currentUser = RunServerFunctionObject.CurrentUserID.ToString();
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    currentDate = "to_date('" + currentDate + "','yyyy/mm/dd')";
                }
                else
                {
                    currentDate = "'" + currentDate + "'";
                }

                #region 根据组织角色权限查询
                // GetOrg returns the org ids for the user code, and they are joined for an IN
                // list. For example, ids 3 and 7 give "3,7" once the trailing comma added by the
                // loop is removed.
                StringCollection userOrgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
                StringBuilder orglist = new StringBuilder();
                for (int i = 0; i < userOrgList.Count; i++)
                {
                    orglist.Append(userOrgList[i] + ",");
                }

                if (orglist.Length > 0 && orglist[orglist.Length - 1] == ',')
                {
                    orglist.Remove(orglist.Length - 1, 1);
                }

                // rolelist holds the joined org ids. When it is empty, the department condition is
                // left out of the SQL entirely, so no empty IN list is produced for orgs.
                String rolelist = orglist.ToString();

                //查其他角色
                StringBuilder rolesInfolist = new StringBuilder();
                // With a RoleList, every RoleId is joined with commas. Only a null RoleList falls
                // back to the single CurrentRoleID. An empty RoleList leaves the string empty.
                if (roles != null)
                {
                    foreach (RoleClass role in roles)
                    {
                        rolesInfolist.Append(role.RoleId + ",");
                    }
                    if (rolesInfolist.Length > 0 && rolesInfolist[rolesInfolist.Length - 1] == ',')
                    {
                        rolesInfolist.Remove(rolesInfolist.Length - 1, 1);
                    }
                }
                else
                {
                    rolesInfolist.Append(RunServerFunctionObject.CurrentRoleID);
                }

                #endregion


                // Counts publish rows, not notices. An active notice (sign Y, today within its
                // dates) counts once for each unconfirmed publish row that targets the user, an
                // org or a role, so one notice sent to both the user and a role counts twice.
                string sql2 = " select count(1) from ad_noticepublish np,ad_notice n where np.sheetpointer_xid = n.id and n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate + "and np.ConfirmSign ='N' and (np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))";

                // For one specific PanEnvironment.SystemName value the ConfirmSign filter is
                // dropped, so confirmed notices are counted too.
                if (systemName == "calmevex")
                {
                    sql2 = " select count(1) from ad_noticepublish np,ad_notice n where np.sheetpointer_xid = n.id and n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate + "and   (np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))";
                }
                int count2 = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql2));

                result.Add("success", true);
                result.Add("count", count2);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Counts active notices that are not of the 系统公告 type and have at least one unconfirmed
        /// publish row for the user, an org or a role.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 首页消息——公告
        /// </summary>
        /// <returns></returns>
        public Hashtable GetNoticeCount2()
        {
            Hashtable result = new Hashtable();
            try
            {
                RoleList roles = RunServerFunctionObject.UserSession.RoleList;
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                string currentUser = RunServerFunctionObject.CurrentUserID.ToString();
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    currentDate = "to_date('" + currentDate + "','yyyy/mm/dd')";
                }
                else
                {
                    currentDate = "'" + currentDate + "'";
                }

                #region 根据组织角色权限查询

                StringCollection userOrgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
                StringBuilder orglist = new StringBuilder();
                for (int i = 0; i < userOrgList.Count; i++)
                {
                    orglist.Append(userOrgList[i] + ",");
                }

                if (orglist.Length > 0 && orglist[orglist.Length - 1] == ',')
                {
                    orglist.Remove(orglist.Length - 1, 1);
                }

                String rolelist = orglist.ToString();

                //查其他角色
                StringBuilder rolesInfolist = new StringBuilder();
                if (roles != null)
                {
                    foreach (RoleClass role in roles)
                    {
                        rolesInfolist.Append(role.RoleId + ",");
                    }
                    if (rolesInfolist.Length > 0 && rolesInfolist[rolesInfolist.Length - 1] == ',')
                    {
                        rolesInfolist.Remove(rolesInfolist.Length - 1, 1);
                    }
                }
                else
                {
                    rolesInfolist.Append(RunServerFunctionObject.CurrentRoleID);
                }
                #endregion

                // EXISTS makes each qualifying notice count once, unlike the publish-row count in
                // GetNoticeCount.
                string sql2 = " select count(1) from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate + " and noticetype<>'系统公告'"+"and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id and np.ConfirmSign ='N' and (np.to_usercode_xid = " + currentUser + (rolelist!="" ?" or np.to_departname_xid in (" + rolelist + ")":"")+ " or np.to_rolename_xid in (" + rolesInfolist.ToString() + ")))";
                int count2 = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql2));

                result.Add("success", true);
                result.Add("count", count2);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Groups the user's pending documents by type for the home page.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 首页消息——我的待办
        /// </summary>
        /// <returns></returns>
        public Hashtable GetMyWaitingGroup()
        {
            Hashtable result = new Hashtable();
            try
            {
                // Gives one row per doctype, showName and table, with totalcount. Recipients are
                // matched through ad_checkuser. The returned-to-start branch keys on
                // m.APPLYUSERID, not on the document creator.
                string sql = string.Format(@"select d.doctype doctype ,a.showName,count(1) totalcount,d.doctablename doctablename 
from ad_checkdoc d  left join AD_MENUTREE a on d.DOCTYPE=a.DOCTYPE
left join ZS_EXT_DOCDATA m on m.checkdocid=d.id 
left join ad_checkuser u on u.checkdocid_xid=d.id
where u.touser_xid ={0} or (m.isreturnedstart='Y' and m.APPLYUSERID={0})
group by d.doctype,a.showName,d.doctablename
order by doctype asc", RunServerFunctionObject.CurrentUserID);
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                foreach (DataRow r in dt.Rows)
                {
                    Hashtable htable = new Hashtable();
                    foreach (DataColumn c in dt.Columns)
                    {
                        // Column names become lower-case keys and every value is stringified, so
                        // DBNull turns into an empty string and numbers become text.
                        htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                    }
                    lTable.Add(htable);
                }
                result.Add("success", true);
                result.Add("data", lTable);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Lists the user's pending documents of one table. The payload is decrypted here by
        /// calling DecryptoParam directly.
        /// </summary>
        [HttpPost]
        public Hashtable GetMyWaiting(JObject p)
        {
            p = DecryptoParam(p);

            JToken table;
            // A missing table key leaves the token null, and ToObject then throws before the try
            // block. That error is therefore not turned into a success false result.
            p.TryGetValue("table", out table);
            string crdName = table.ToObject<string>();

            Hashtable result = new Hashtable();
            try
            {
                string sql = "";
                // The two dialect versions differ only in their date formatting: to_char on
                // Oracle, convert styles 23 and 20 otherwise.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // AND binds tighter than OR here. A row qualifies when the user is a recipient
                    // of a document of this table, or when the user created a document of this
                    // table that is marked as returned to start.
                    sql = string.Format(@"select d.doctablename, d.id as id, d.documentid,d.nextnode_xid as nodeid,
doctype,m.applyusername as doccreatename,d.createbyusername_xid as doccreateid,
to_char(d.doccreatetime,'yyyy-mm-dd') as doccreatetime,n.docstatus,
to_char(d.lastchecktime,'yyyy-mm-dd hh24:mi:ss') as lastchecktime,nodetype,
m.issubmit,m.checkstate,m.nextnodename as nodename,m.nextnodecheckusernamelist as nodeapprover,m.cause
,u.DOCFLAG,m.ApplyOrgName
from ad_checkdoc d left join ZS_EXT_DOCDATA m 
on d.id=m.checkdocid left join ad_checkuser u 
on u.checkdocid_xid=d.id left join ad_node n 
on n.id=d.nextnode_xid
where u.touser_xid={0} and d.doctablename='{1}' or (m.isreturnedstart='Y' and d.createbyusername_xid={0} and d.doctablename='{1}') 
order by lastchecktime asc", RunServerFunctionObject.CurrentUserID, SqlText(crdName));
                    
                }
                else
                { 
                        sql = string.Format(@"select d.doctablename, d.id as id, d.documentid,d.nextnode_xid as nodeid,
                        doctype,m.applyusername as doccreatename,d.createbyusername_xid as doccreateid,
                        convert(varchar(100), d.doccreatetime, 23) as doccreatetime,n.docstatus,
                        convert(varchar(100), d.lastchecktime, 20) as lastchecktime,nodetype,
                        m.issubmit,m.checkstate,m.nextnodename as nodename,m.nextnodecheckusernamelist as nodeapprover,m.cause
                        ,u.DOCFLAG,m.ApplyOrgName
                        from ad_checkdoc d 
                        left join ZS_EXT_DOCDATA m on d.id=m.checkdocid 
                        left join ad_checkuser u on u.checkdocid_xid=d.id 
                        left join ad_node n on n.id=d.nextnode_xid
                        where u.touser_xid={0} and d.doctablename='{1}' or (m.isreturnedstart='Y' and d.createbyusername_xid={0} and d.doctablename='{1}') 
                        order by lastchecktime asc", RunServerFunctionObject.CurrentUserID, SqlText(crdName));
                    
                }

                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                foreach (DataRow r in dt.Rows)
                {
                    Hashtable htable = new Hashtable();
                    foreach (DataColumn c in dt.Columns)
                    {
                        htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                    }
                    string id = r["id"].ToString();
                    string nodeid = r["nodeid"].ToString();
                    string documentid = r["documentid"].ToString();

                    bool needCheckId = false;
                    bool needRecId = false;
                    bool needApplyIncome = false;
                    // flag is true when this AD_CHECKUSER row has DOCFLAG Y. return is true when
                    // the extension data is submitted but not yet checked (issubmit Y and
                    // checkstate N).
                    htable.Add("flag", r["DOCFLAG"].ToString().Equals("Y"));
                    htable.Add("return", r["issubmit"].ToString() == "Y" && r["checkstate"].ToString() == "N" ? true : false);
                    // Only the contract approval table costs one more query per row to read the
                    // contract type code. WFY sets nullContract, SKHT sets receiveContract and any
                    // other code sets payContract; all other tables leave all three false.
                    if (crdName == "C_ContractApproval")
                    {
                        // A document with no matching contract type makes ExecuteScalar return
                        // null. ToString then throws, and the whole list ends in the catch.
                        string typeCode = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select CTYPECODE from C_ContractType a,C_ContractApproval b where b.ContractType_xid=a.id and b.id=" + documentid + " ").ToString();
                        switch (typeCode)
                        {
                            case "WFY":
                                needCheckId = true;
                                break;
                            case "SKHT":
                                needRecId = true;
                                break;
                            default:
                                needApplyIncome = true;
                                break;
                        }
                    }
                    htable.Add("nullContract", needCheckId);
                    htable.Add("receiveContract", needRecId);
                    htable.Add("payContract", needApplyIncome);
                    lTable.Add(htable);
                }
                result.Add("success", true);
                result.Add("data", lTable);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }
        /// <summary>
        /// Returns the user's current notices for the home page list, choosing among three query
        /// texts.
        /// </summary>
        [HttpPost]
        public R GetMyNotice() {
            Hashtable resultOut = new Hashtable();
            try
            {
                string systemName = PanEnvironment.SystemName;
                RoleList roles = RunServerFunctionObject.UserSession.RoleList;
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                string currentUser = RunServerFunctionObject.CurrentUserID.ToString();
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    currentDate = "to_date('" + currentDate + "','yyyy/mm/dd')";
                }
                else
                {
                    currentDate = "'" + currentDate + "'";
                }

                #region 根据组织角色权限查询
                StringCollection userOrgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
                StringBuilder orglist = new StringBuilder();
                for (int i = 0; i < userOrgList.Count; i++)
                {
                    orglist.Append(userOrgList[i] + ",");
                }

                if (orglist.Length > 0 && orglist[orglist.Length - 1] == ',')
                {
                    orglist.Remove(orglist.Length - 1, 1);
                }

                String rolelist = orglist.ToString();

                //查其他角色
                StringBuilder rolesInfolist = new StringBuilder();
                if (roles != null)
                {
                    foreach (RoleClass role in roles)
                    {
                        rolesInfolist.Append(role.RoleId + ",");
                    }
                    if (rolesInfolist.Length > 0 && rolesInfolist[rolesInfolist.Length - 1] == ',')
                    {
                        rolesInfolist.Remove(rolesInfolist.Length - 1, 1);
                    }
                }
                else
                {
                    rolesInfolist.Append(RunServerFunctionObject.CurrentRoleID);
                }

                #endregion


                // Default text: every column of both tables for unconfirmed publish rows of
                // notices within today's dates that target the user, an org or a role. It has no
                // row limit and no sign filter.
                string sql2 = "  select * from ad_notice a,ad_noticepublish b  where a.ID = b.SHEETPOINTER_XID and a.begindate <= " + currentDate + " and a.enddate >= " + currentDate + " and b.ConfirmSign = 'N'" +
                 " and(b.to_usercode_xid = " + currentUser + " " + (rolelist!="" ? "or b.to_departname_xid in (" + rolelist + ")" :"") + " or b.to_rolename_xid in (" + rolesInfolist.ToString() + "))";

                // For one specific system name, the ten newest active notices targeted at the user
                // are returned whatever their confirmation state. confirmsign comes from a scalar
                // subquery, which must find at most one matching publish row per notice or the
                // query fails.
                if (systemName == "calmevex")
                {
                    sql2 = " select top 10 id,theme, eventname, eventtype, recordid, noticetype,isnull(doctype,'') as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime,(select confirmsign from ad_noticepublish np where np.sheetpointer_xid = n.id  and  (np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) confirmsign from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate +
                        "and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and  (np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) order by id desc";
                }
                // Checked last, so on Oracle this text replaces either earlier one. It keeps the
                // ten newest active, unconfirmed notices, using rownum over an ordered inline view
                // because Oracle has no top.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql2 = @"select * from ( select id,theme, eventname, eventtype, recordid, noticetype,nvl(doctype,'') as doctype,nvl(to_char(publishtime, 'yyyy-mm-dd'),'') as publishtime from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate + " and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id and np.ConfirmSign ='N'" +
          "  and  ( np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) order by id desc ) where rownum <= 10";
                }
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                foreach (DataRow r in dt.Rows)
                {
                    Hashtable htable = new Hashtable();
                    foreach (DataColumn c in dt.Columns)
                    {
                        htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                    }
                    lTable.Add(htable);
                }
                resultOut.Add("data", lTable);
                // The list goes back under data; on error only the message is returned.
                return R.Success(resultOut);
                
            }
            catch (Exception ext)
            {
                return R.Error(ext.Message);
            }
        }

        /// <summary>
        /// Returns two lists for the home page: personal notices and system announcements.
        /// </summary>
        [HttpPost]
        public R GetMyNotice2()
        {
            Hashtable resultOut = new Hashtable();
            try
            {
                RoleList roles = RunServerFunctionObject.UserSession.RoleList;
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                string currentUser = RunServerFunctionObject.CurrentUserID.ToString();
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    currentDate = "to_date('" + currentDate + "','yyyy/mm/dd')";
                }
                else
                {
                    currentDate = "'" + currentDate + "'";
                }

                #region 根据组织角色权限查询

                StringCollection userOrgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
                StringBuilder orglist = new StringBuilder();
                for (int i = 0; i < userOrgList.Count; i++)
                {
                    orglist.Append(userOrgList[i] + ",");
                }

                if (orglist.Length > 0 && orglist[orglist.Length - 1] == ',')
                {
                    orglist.Remove(orglist.Length - 1, 1);
                }

                String rolelist = orglist.ToString();

                //查其他角色
                StringBuilder rolesInfolist = new StringBuilder();
                if (roles != null)
                {
                    foreach (RoleClass role in roles)
                    {
                        rolesInfolist.Append(role.RoleId + ",");
                    }
                    if (rolesInfolist.Length > 0 && rolesInfolist[rolesInfolist.Length - 1] == ',')
                    {
                        rolesInfolist.Remove(rolesInfolist.Length - 1, 1);
                    }
                }
                else
                {
                    rolesInfolist.Append(RunServerFunctionObject.CurrentRoleID);
                }

                #endregion


                // First list: the five newest active, unconfirmed notices that are not of the 系统公告
                // type, stored under data.
                string sql2 = " select top 5 id,theme, eventname, eventtype, recordid, noticetype,isnull(doctype,'') as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate + " and noticetype<>'系统公告'" +
                 " and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and  np.ConfirmSign ='N'  and  (np.to_usercode_xid = " + currentUser + (rolelist != "" ?" or np.to_departname_xid in (" + rolelist + ")":"")+ " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) order by id desc";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql2 = @"select * from ( select id,theme, eventname, eventtype, recordid, noticetype,nvl(doctype,'') as doctype,nvl(to_char(publishtime, 'yyyy-mm-dd'),'') as publishtime from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate + " and noticetype<>'系统公告'" + " and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id and np.ConfirmSign ='N'" +
          "  and  ( np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) order by id desc ) where rownum <= 5";
                }
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                foreach (DataRow r in dt.Rows)
                {
                    Hashtable htable = new Hashtable();
                    foreach (DataColumn c in dt.Columns)
                    {
                        htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                    }
                    lTable.Add(htable);
                }
                resultOut.Add("data", lTable);
                //------公告-------
                sql2 = " select top 5 id,theme, eventname, eventtype, recordid, noticetype,isnull(doctype,'') as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate + " and noticetype='系统公告'" +
                "and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and  (np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) order by iszd desc,sort asc,id desc";
                // Second list: up to five active announcements of the 系统公告 type targeted at the
                // user, with no ConfirmSign filter. They are ordered by iszd descending, then sort
                // ascending, then newest id, and stored under dataGG.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
              sql2 = @"select * from ( select id,theme, eventname, eventtype, recordid, noticetype,nvl(doctype,'') as doctype,nvl(to_char(publishtime, 'yyyy-mm-dd'),'') as publishtime from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate 
              + " and noticetype='系统公告'" + " and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and  ( np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) order by iszd desc,sort asc,id desc ) where rownum <= 5";
                }
                dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                lTable = new List<Hashtable>();
                foreach (DataRow r in dt.Rows)
                {
                    Hashtable htable = new Hashtable();
                    foreach (DataColumn c in dt.Columns)
                    {
                        htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                    }
                    lTable.Add(htable);
                }
                resultOut.Add("dataGG", lTable);
                return R.Success(resultOut);
           
            }
            catch (Exception ext)
            {
                return R.Error(ext.Message);
            }
        }

        [HttpPost]
        //弹窗信息源
        public Hashtable GetMyAlertNotice()
        {
            // Returns up to ten unconfirmed notices of the 系统弹窗 type for the user.
            Hashtable result = new Hashtable();
            try
            {
                RoleList roles = RunServerFunctionObject.UserSession.RoleList;
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                string currentUser = RunServerFunctionObject.CurrentUserID.ToString();
                    // The date is always quoted, and the query uses top and isnull, so only the
                    // default dialect is built here.
                    currentDate = "'" + currentDate + "'";

                #region 根据组织角色权限查询

                StringCollection userOrgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
                StringBuilder orglist = new StringBuilder();
                for (int i = 0; i < userOrgList.Count; i++)
                {
                    orglist.Append(userOrgList[i] + ",");
                }

                if (orglist.Length > 0 && orglist[orglist.Length - 1] == ',')
                {
                    orglist.Remove(orglist.Length - 1, 1);
                }

                String rolelist = orglist.ToString();

                //查其他角色
                StringBuilder rolesInfolist = new StringBuilder();
                if (roles != null)
                {
                    foreach (RoleClass role in roles)
                    {
                        rolesInfolist.Append(role.RoleId + ",");
                    }
                    if (rolesInfolist.Length > 0 && rolesInfolist[rolesInfolist.Length - 1] == ',')
                    {
                        rolesInfolist.Remove(rolesInfolist.Length - 1, 1);
                    }
                }
                else
                {
                    rolesInfolist.Append(RunServerFunctionObject.CurrentRoleID);
                }
                #endregion


                // Same targeting as the other notice queries: the user, any org from GetOrg, or
                // any role, on unconfirmed publish rows of active notices, newest first.
                string sql2 = " select top 10 id,theme,notice, eventname, eventtype, recordid, noticetype,isnull(doctype,'') as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime from ad_notice n where n.sign = 'Y' and n.NOTICETYPE='系统弹窗' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate +
                    "and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and  np.ConfirmSign ='N'  and  (np.to_usercode_xid = " + currentUser +
                    (rolelist!="" ?" or np.to_departname_xid in (" + rolelist + ")":"")+ " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) order by id desc";

                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                foreach (DataRow r in dt.Rows)
                {
                    Hashtable htable = new Hashtable();
                    foreach (DataColumn c in dt.Columns)
                    {
                        htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                    }
                    lTable.Add(htable);
                }
                result.Add("success", true);
                result.Add("data", lTable);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Builds the approval header for one document: its type, its bill code, the name of the
        /// next node and the text for that node's approvers.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 获取下一节点，标题UI
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public R GetApproveTitleInfo(JObject p)
        {
            p = DecryptoParam(p);

            JToken cdId;
            p.TryGetValue("checkdocid", out cdId);
            // A missing checkdocid leaves the token null, and ToObject throws before the try
            // block.
            string checkDocId = cdId.ToObject<string>();
           

            Hashtable result = new Hashtable();
            try
            {
                string docType = "";
                string billCode = "";
                string nodeName = "";
                string nodeApprover = "";

                // SqlNumber rejects a non-numeric id with an ArgumentException, which the outer
                // catch turns into an R.Error result.
                string sqlDocInfo = string.Format(@"select id,NEXTNODE_XID as nodeid,doctype,documentid,doctablename from ad_checkdoc where id={0}", SqlNumber(checkDocId));
                DataTable dtDocInfo = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlDocInfo).Tables[0];
                if (dtDocInfo.Rows != null && dtDocInfo.Rows.Count > 0)
                {
                    docType=dtDocInfo.Rows[0]["doctype"].ToString();


                    // The document's own table comes from ad_checkdoc.doctablename and is spliced
                    // in as a table name. Convert.ToString turns a null scalar into an empty bill
                    // code.
                    string sqlBillCode = string.Format("select billcode from {0} where id={1}", dtDocInfo.Rows[0]["doctablename"].ToString(), dtDocInfo.Rows[0]["documentid"].ToString());
                    billCode = Convert.ToString(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text,sqlBillCode));
                    

                    DataTable dtResult = null;
                    // The next-node lookup has its own try with an empty catch. A failure there
                    // leaves nextnode and nodeapprover empty while doctype and billcode are still
                    // returned.
                    try
                    {
                        dtResult = GetNextNodeInfo(docType, checkDocId, dtDocInfo.Rows[0]["nodeid"].ToString());

                        if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count > 0)
                        {

                            DataRow drCurrNode = dtResult.Rows[0];
                            nodeName = drCurrNode["NodeName"].ToString();

                            // Reads IsAssign from the next node's own row. A Y value replaces the
                            // name list with the fixed label 指定审批人.
                            if (drCurrNode["IsAssign"].ToString() == "Y")
                            {
                                nodeApprover = "指定审批人";
                            }
                            else
                            {
                                List<String> approverList = null;

                                // GetChecker gives user ids as strings. Each id is loaded as a
                                // D_USER and the names are joined with semicolons, so two users
                                // give "A;B" and ids with no user are skipped.
                                List<string> checker = RunServerFunctionObject.WorkFlowFunction.GetChecker(checkDocId, drCurrNode["id"].ToString());
                                if (checker != null && checker.Count > 0)
                                {
                                    approverList = new List<string>();

                                    checker.ForEach((f) =>
                                    {
                                        D_USER approver = (D_USER)RunServerFunctionObject.DBFunction.Select("D_User", Convert.ToDecimal(f));
                                        if (approver != null)
                                        {
                                            approverList.Add(approver.Name);
                                        }
                                    });
                                    nodeApprover = string.Join(";", approverList);
                                }
                            }
                            
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return R.Success().Put("doctype",docType).Put("billcode",billCode).Put("nextnode",nodeName).Put("nodeapprover",nodeApprover);
            }
            catch (Exception ext)
            {
                return R.Error(ext.Message);
            }

        }


        /// <summary>
        /// 获取我的待办列表（首页）M
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HttpPost]
        public Hashtable GetWaitingList()
        {
            // Lists the user's pending documents for the home page, with the next node, its
            // approvers and the cause text worked out row by row.
            Hashtable result = new Hashtable();

            try
            {
                // The rule here: the user is a recipient, or the document sits on a Start node,
                // was created by the user, and its latest ad_checkinfo entry has isapproved N.
                string sql = string.Format(@"select d.doctablename, d.id, d.documentid,d.nextnode_xid as nodeid,doctype,us.name as doccreatename,d.createbyusername_xid as doccreateid,
                                                convert(varchar(100), d.doccreatetime, 23) as doccreatetime,
                                                n.docstatus,convert(varchar(100), d.lastchecktime, 20) as lastchecktime,nodetype,
                                                d.timeoutdays,d.isurge 
                                                ,u.DOCFLAG
                                                from ad_node n left join ad_checkdoc d
                                                on n.id=d.nextnode_xid left join ad_checkuser u
                                                on u.checkdocid_xid=d.id left join d_user us
                                                on d.createbyusername_xid=us.id
                                                where u.touser_xid={0} or (
                                                n.nodetype='Start' and d.createbyusername_xid={0} and 
                                                (select top 1 isapproved from ad_checkinfo where sheetpointer_xid=d.id order by approvedtime desc)='N'
                                                ) order by d.lastchecktime desc ", RunServerFunctionObject.CurrentUserID);
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle) {
                    // Oracle takes the latest entry by ordering ad_checkinfo in an inline view,
                    // then filtering on the document and rownum <= 1 outside it.
                    sql = string.Format(@"select d.doctablename, d.id, d.documentid,d.nextnode_xid as nodeid,doctype,us.name as doccreatename,d.createbyusername_xid as doccreateid,
                                                to_char(d.doccreatetime,'yyyy-mm-dd') as doccreatetime,
                                                n.docstatus,to_char(d.lastchecktime, 'yyyy-mm-dd hh24:mi:ss') as lastchecktime,nodetype,
                                                d.timeoutdays,d.isurge
                                                ,u.DOCFLAG 
                                                from ad_node n left join ad_checkdoc d
                                                on n.id=d.nextnode_xid left join ad_checkuser u
                                                on u.checkdocid_xid=d.id left join d_user us
                                                on d.createbyusername_xid=us.id
                                                where u.touser_xid={0} or (
                                                n.nodetype='Start' and d.createbyusername_xid={0} and 
                                                (select isapproved from(select isapproved,sheetpointer_xid from ad_checkinfo order by approvedtime desc) where sheetpointer_xid=d.id and rownum <= 1)='N'
                                                ) order by d.lastchecktime desc ", RunServerFunctionObject.CurrentUserID);
                }
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        Hashtable htable = new Hashtable();
                        foreach (DataColumn c in dt.Columns)
                        {
                            // Column names keep their database case here, unlike most other list
                            // endpoints.
                            htable.Add(c.ColumnName, r[c.ColumnName].ToString());
                        }
                        string id = r["id"].ToString();
                        string nodeid = r["nodeid"].ToString();
                        string doctype = r["doctype"].ToString();
                        string documentid = r["documentid"].ToString();
                        string doctablename = r["doctablename"].ToString();
                        // flag and return are sent as text: "Y"/"N" for the flag, and "N" or ""
                        // for return, taken from GetReturn.
                        htable.Add("flag", r["DOCFLAG"].ToString().Equals("Y") ? "Y" : "N");
                        htable.Add("return", GetReturn(id) ? "N" : "");
                        // Each row runs the next-node evaluation and the cause expression, which
                        // add several queries per row.
                        Tuple<string, string> nextNodeAndApprover = GetNextNodeAndApprover(doctype, id, nodeid);
                        htable.Add("nodename", nextNodeAndApprover.Item1);
                        htable.Add("nodeapprover", nextNodeAndApprover.Item2);
                        htable.Add("expressionvalue", GetExpressionValue(doctype, doctablename, documentid));
                        lTable.Add(htable);
                    }
                }
                result.Add("success", true);
                result.Add("data", lTable);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }
        /// <summary>
        /// Returns the ten newest active, unconfirmed notices targeted at the user, with original
        /// column-name case.
        /// </summary>
        [HttpGet]
        [HttpPost]
        /// <summary>
        /// 获取通知公告列表（首页）N
        /// </summary>
        /// <returns></returns>
        public Hashtable GetNoticeList()
        {
            Hashtable result = new Hashtable();
            try
            {
                RoleList roles = RunServerFunctionObject.UserSession.RoleList;
                // The day is always quoted as a plain string, with no to_date, on both dialects.
                string currentDate = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
                string currentUser = RunServerFunctionObject.CurrentUserID.ToString();
                #region 根据组织角色权限查询
                StringCollection userOrgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
                StringBuilder orglist = new StringBuilder();
                for (int i = 0; i < userOrgList.Count; i++)
                {
                    orglist.Append(userOrgList[i] + ",");
                }

                if (orglist.Length > 0 && orglist[orglist.Length - 1] == ',')
                {
                    orglist.Remove(orglist.Length - 1, 1);
                }

                String rolelist = orglist.ToString();

                //查其他角色
                StringBuilder rolesInfolist = new StringBuilder();
                if (roles != null)
                {
                    foreach (RoleClass role in roles)
                    {
                        rolesInfolist.Append(role.RoleId + ",");
                    }
                    if (rolesInfolist.Length > 0 && rolesInfolist[rolesInfolist.Length - 1] == ',')
                    {
                        rolesInfolist.Remove(rolesInfolist.Length - 1, 1);
                    }
                }
                else
                {
                    rolesInfolist.Append(RunServerFunctionObject.CurrentRoleID);
                }
                #endregion
                string sql = " select top 10 id,theme, eventname, eventtype, recordid, noticetype,isnull(doctype,'')as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate +
                    "and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id and np.ConfirmSign ='N' and (np.to_usercode_xid = " + currentUser + (rolelist != "" ?" or np.to_departname_xid in (" + rolelist + ")":"")+ " or np.to_rolename_xid in (" + rolesInfolist.ToString() + ")))order by id desc";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // The inner select lists rownum as a column, so each Oracle result map also
                    // carries a ROWNUM key.
                    sql = "select * from(select rownum,id,theme, eventname, eventtype, recordid, noticetype,nvl(doctype,'') doctype,nvl(to_char(publishtime,'yyyy-mm-dd'),'') publishtime from ad_notice n where n.sign = 'Y' and n.begindate <= " + currentDate + " and n.enddate >= " + currentDate +
                    "and exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id and np.ConfirmSign ='N' and (np.to_usercode_xid = " + currentUser + (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + ")))order by id desc) where rownum <= 10";
                }
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                foreach (DataRow r in dt.Rows)
                {
                    Hashtable htable = new Hashtable();
                    foreach (DataColumn c in dt.Columns)
                    {
                        htable.Add(c.ColumnName, r[c.ColumnName].ToString());
                    }
                    lTable.Add(htable);
                }
                result.Add("success", true);
                result.Add("data", lTable);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// True when at least one AD_CHECKUSER row links the current user to this document and
        /// source node with DOCFLAG Y. GetDesktop calls it once per row.
        /// </summary>
        [HttpGet]
        private bool GetFlag(string checkDocId,string nodeId) {
            string sql=string.Format(@"select count(1) from ad_checkuser where TOUSER_XID ={0}
            and CHECKDOCID_XID = {1} and FROMNODEID_XID = {2} and DOCFLAG = 'Y'", RunServerFunctionObject.CurrentUserID, checkDocId, nodeId);
            int count = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql));
            return count > 0 ? true:false;
        }
        /// <summary>
        /// Sets DocFlag on the current user's AD_CHECKUSER rows for one document and source node.
        /// GetFlag and the list endpoints treat only Y as flagged.
        /// </summary>
        [HttpPost]
        [DecryptoParam]
        public R SetDocFlag(JObject p)
        {
            JToken jcd;
            p.TryGetValue("checkdocid", out jcd);
            JToken jnid;
            p.TryGetValue("nodeid", out jnid);
            JToken jflag;
            p.TryGetValue("flag", out jflag);
            // A missing key leaves its token null, and ToObject then throws.
            string checkDocId = jcd.ToObject<string>();
            string nodeId = jnid.ToObject<string>();
            string flag = jflag.ToObject<string>();
            // The ids go through SqlNumber. The flag is stored as given, with its quotes doubled,
            // so any text is accepted.
            RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, string.Format(@"update AD_CheckUser set DocFlag='{0}' where CHECKDOCID_XID={1} and FROMNODEID_XID={2} and TOUSER_XID={3}"
                , SqlText(flag), SqlNumber(checkDocId), SqlNumber(nodeId), RunServerFunctionObject.CurrentUserID));

            return R.Success(true);
        }
        /// <summary>
        /// Lists the user's shortcut entries, newest first.
        /// </summary>
        [HttpGet]
        /// <summary>
        /// 获取快捷功能列表（首页）
        /// </summary>
        /// <returns></returns>
        public Hashtable GetMenuFunList()
        {
            Hashtable result = new Hashtable();
            try
            {
                // The menu item name is joined on menucode = itemcode, so a code with no menu item
                // still appears, with an empty name.
                string sql = string.Format(@"select a.id,userid,menucode as code,menuexecutiveid as executiveid,b.itemname as name
                                            from workhelpinfo a left
                                            join ad_menuitem b
                                            on a.menucode = b.itemcode where userid={0} order by createdate desc ", RunServerFunctionObject.CurrentUserID);
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                if (dt.Rows != null && dt.Rows.Count > 0)
                {

                    foreach (DataRow r in dt.Rows)
                    {
                        Hashtable htable = new Hashtable();
                        foreach (DataColumn c in dt.Columns)
                        {
                            htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                        }
                        lTable.Add(htable);
                    }
                }
                result.Add("success", true);
                result.Add("data", lTable);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }


        /// <summary>
        /// Adds one shortcut for the current user from a menu item id, its code and its executive
        /// id.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 添加快捷功能（首页）
        /// </summary>
        /// <returns></returns>
        public Hashtable AddHelper(JObject p)
        {
            // The three keys are read before the try, so a missing one throws instead of returning
            // success false.
            p = DecryptoParam(p);
            JToken jid;
            p.TryGetValue("id", out jid);
            JToken jcode;
            p.TryGetValue("code", out jcode);
            JToken jmeid;
            p.TryGetValue("executiveid", out jmeid);
            string id = jid.ToObject<string>();
            string code = jcode.ToObject<string>();
            string meid = jmeid.ToObject<string>();

            Hashtable result = new Hashtable();
            try
            {
                // The prefix test is a substring check on this joined text, not a list lookup. An
                // item name matches when it occurs anywhere inside it; for example, 审批 matches.
                string prefixList = "制单,审批,回顾,查询,登记,起草";

                // An unknown id gives a null entity, and the ItemName access then throws into the
                // catch.
                AD_MENUITEM menu=RunServerFunctionObject.DBFunction.SelectEntity<AD_MENUITEM>(Convert.ToDecimal(id));
                if (prefixList.Contains(menu.ItemName))
                {
                    // Prefix items also return their parent menu's name. ParentItemName_xID.Value
                    // throws when the item has no parent.
                    AD_MENUITEM parentMenu = RunServerFunctionObject.DBFunction.SelectEntity<AD_MENUITEM>(menu.ParentItemName_xID.Value);
                    if (parentMenu != null)
                    {
                        result.Add("parentname", parentMenu.ItemName);
                    }
                }

                    // Any existing entry with the same code is deleted first, so adding a code
                    // twice leaves a single row carrying the newer date and ids.
                    string deleteSql = string.Format("delete workhelpinfo where userid={0} and menucode='{1}'", RunServerFunctionObject.CurrentUserID, SqlText(code));
                    RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text,deleteSql);

                    // IsPrefix is stored as Y or N so that GetHelperList can look up parent names
                    // without repeating the name test.
                    WORKHELPINFO info = new WORKHELPINFO() { CreateDate = DateTime.Now, UserId = RunServerFunctionObject.CurrentUserID, MenuCode = code, MenuExecutiveid = meid, MenuItemId = Convert.ToDecimal(id), IsPrefix = prefixList.Contains(menu.ItemName) ? "Y" : "N"};
                    RunServerFunctionObject.DBFunction.Insert(info);


                result.Add("success", true);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Adds shortcuts for several menu codes at once. The executive id and item id come from
        /// ad_menuitem instead of the request.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 添加快捷功能（首页） 按照菜单项代码进行添加,未传入EXECUTIVEID，MENUITEMID,因为当前无使用这两个字段地方
        /// </summary>
        /// <returns></returns>
        public Hashtable AddHelperBatch(JObject p)
        {
            p = DecryptoParam(p);
            JToken jcode;
            p.TryGetValue("codes", out jcode);
            // A missing codes key leaves the token null, and ToObject throws before the try block.
            string[] codes = jcode.ToObject<string[]>();

            Hashtable result = new Hashtable();
            try
            {
                string prefixList = "制单,审批,回顾,查询,登记,起草"; 

                // All codes are fetched in one IN query, each with its quotes doubled. An empty
                // array yields in(''), which matches no item code.
                string sqlStr = string.Format("select ID,ITEMCODE,EXECUTIVEID,ITEMNAME from ad_menuitem where ITEMCODE in('{0}') ", string.Join("','", codes.Select(item => SqlText(item))));
                DataTable dataMenuItem = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlStr).Tables[0];
                foreach(string code in codes){
                    // Codes with no menu item are skipped. Each code that is found replaces any
                    // existing entry, as in AddHelper.
                    DataRow menuDr = dataMenuItem.Select("ITEMCODE = '" + SqlText(code) + "'").FirstOrDefault();
                    if (menuDr != null) { 
                        sqlStr = string.Format("delete workhelpinfo where userid={0} and menucode='{1}'", RunServerFunctionObject.CurrentUserID, SqlText(menuDr["ITEMCODE"].ToString()));
                        RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sqlStr);

                        WORKHELPINFO info = new WORKHELPINFO() { CreateDate = DateTime.Now, UserId = RunServerFunctionObject.CurrentUserID, 
                            MenuCode = menuDr["ITEMCODE"].ToString(), MenuExecutiveid = menuDr["EXECUTIVEID"].ToString()
                            , MenuItemId = Convert.ToDecimal(menuDr["ID"]), IsPrefix = prefixList.Contains(menuDr["ITEMNAME"].ToString()) ? "Y" : "N"
                        };
                        RunServerFunctionObject.DBFunction.Insert(info);
                    }
                }

                result.Add("success", true);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Removes the current user's shortcut with the given code. An unknown code simply deletes
        /// nothing and still reports success.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 删除快捷功能（首页）
        /// </summary>
        /// <returns></returns>
        public Hashtable DeleteHelper(JObject p)
        {
            p = DecryptoParam(p);
            JToken jcode;
            p.TryGetValue("code", out jcode);
            string code = jcode.ToObject<string>();

            Hashtable result = new Hashtable();
            try
            {
                string sql = string.Format("delete workhelpinfo where userid={0} and menucode='{1}'", RunServerFunctionObject.CurrentUserID, SqlText(code));
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, sql);

                result.Add("success", true);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns the user's shortcut list, optionally falling back to a default set.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 获取快捷功能列表（首页）
        /// </summary>
        /// <returns></returns>
        public R GetHelperList(JObject p)
        {
            try
            {
                // Decryption runs inside the try, so a bad payload comes back as an R.Error
                // result.
                p = DecryptoParam(p);
                JToken jgetPM;
                p.TryGetValue("getDefaultMenuFromAdminUser", out jgetPM);

                bool getDefaultMenuFromAdminUser = false;
                bool isPersonalMenu = false;
                // The flag is optional and stays false when absent.
                if (jgetPM != null) { 
                    getDefaultMenuFromAdminUser=jgetPM.ToObject<bool>();
                }
                string sql;
                // With the flag set, the user's own entries are used when any exist; otherwise the
                // rows stored under userid 0 are returned. isPersonalMenu tells the caller which
                // set it received.
                if (getDefaultMenuFromAdminUser) {
                    int pmCount = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select count(0) from workhelpinfo where UserId = " + RunServerFunctionObject.CurrentUserID.ToString()));
                    isPersonalMenu = pmCount > 0;
                    sql = string.Format(@"select a.id,userid,menucode as code,menuexecutiveid as executiveid,b.itemname as name,a.menuitemid,a.isprefix,b.parentitemname_xid
                                            from workhelpinfo a left
                                            join ad_menuitem b
                                            on a.menucode = b.itemcode where userid={0} order by a.Id asc ", isPersonalMenu?RunServerFunctionObject.CurrentUserID:0);
                }
                else {
                    sql = string.Format(@"select a.id,userid,menucode as code,menuexecutiveid as executiveid,b.itemname as name,a.menuitemid,a.isprefix,b.parentitemname_xid
                                            from workhelpinfo a left
                                            join ad_menuitem b
                                            on a.menucode = b.itemcode where userid={0} order by a.Id asc ", RunServerFunctionObject.CurrentUserID);
                }
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                if (dt.Rows != null && dt.Rows.Count > 0)
                {

                    foreach (DataRow r in dt.Rows)
                    {
                        Hashtable htable = new Hashtable();
                        foreach (DataColumn c in dt.Columns)
                        {
                            htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                        }
                        // Prefix entries get their parent menu name through one entity lookup per
                        // row, skipped when parentitemname_xid is DBNull.
                        if (r["isprefix"].ToString() == "Y")
                        {
                            if (r["parentitemname_xid"] != DBNull.Value) { 
                                AD_MENUITEM parentInfo=RunServerFunctionObject.DBFunction.SelectEntity<AD_MENUITEM>(Convert.ToDecimal(r["parentitemname_xid"]));
                                if (parentInfo != null)
                                {
                                    htable.Add("parentname", parentInfo.ItemName);
                                }
                            }
                        }
                        lTable.Add(htable);
                    }
                }
                R rs = R.Success();
                rs.Put("data", lTable);
                rs.Put("isPersonalMenu", isPersonalMenu);
                return rs;
            }
            catch (Exception ext)
            {
                return R.Error(ext.Message);
            }
        }

        /// <summary>
        /// Returns every AD_RelatedLinks row, newest id first, with lower-case keys; the list is
        /// the same for every user.
        /// </summary>
        [HttpPost]
        /// <summary>
        /// 获取有用链接（首页）
        /// </summary>
        /// <returns></returns>
        public Hashtable GetLinkList()
        {
            Hashtable result = new Hashtable();
            try
            {
                string sql = string.Format(@"select * from AD_RelatedLinks order by id desc ", RunServerFunctionObject.CurrentUserID);
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                List<Hashtable> lTable = new List<Hashtable>();
                if (dt.Rows != null && dt.Rows.Count > 0)
                {

                    foreach (DataRow r in dt.Rows)
                    {
                        Hashtable htable = new Hashtable();
                        foreach (DataColumn c in dt.Columns)
                        {
                            htable.Add(c.ColumnName.ToLower(), r[c.ColumnName].ToString());
                        }
                        lTable.Add(htable);
                    }
                }
                result.Add("success", true);
                result.Add("data", lTable);
            }
            catch (Exception ext)
            {
                result.Add("success", false);
                result.Add("message", ext.Message);
            }
            return result;
        }

        /// <summary>
        /// Paged search over every notice visible to the user, filtered by type and theme, shaped
        /// as jqGridData rows.
        /// </summary>
        [HttpGet]
        [HttpPost]
        /// <summary>
        /// 获取通知公告列表（首页）N
        /// </summary>
        /// <returns></returns>
        public jqGridData GetNoticeListBySearch([System.Web.Http.FromUri] string catalog = "", [System.Web.Http.FromUri] string theme = "", [System.Web.Http.FromUri] int page = 1,
            [System.Web.Http.FromUri] int rows = 15)
        {
            Hashtable resultInfo = new Hashtable();
            jqGridData result = new jqGridData();
            try
            {
                string sql = "";
                string sqlCount = "";
                RoleList roles = RunServerFunctionObject.UserSession.RoleList;
                string currentDate = "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
                string currentUser = RunServerFunctionObject.CurrentUserID.ToString();

                #region 根据组织角色权限查询
                StringCollection userOrgList = RunServerFunctionObject.SystemFunction.GetOrg(RunServerFunctionObject.CurrentUserCode);
                StringBuilder orglist = new StringBuilder();
                for (int i = 0; i < userOrgList.Count; i++)
                {
                    orglist.Append(userOrgList[i] + ",");
                }

                if (orglist.Length > 0 && orglist[orglist.Length - 1] == ',')
                {
                    orglist.Remove(orglist.Length - 1, 1);
                }

                String rolelist = orglist.ToString();

                //查其他角色
                StringBuilder rolesInfolist = new StringBuilder();
                if (roles != null)
                {
                    foreach (RoleClass role in roles)
                    {
                        rolesInfolist.Append(role.RoleId + ",");
                    }
                    if (rolesInfolist.Length > 0 && rolesInfolist[rolesInfolist.Length - 1] == ',')
                    {
                        rolesInfolist.Remove(rolesInfolist.Length - 1, 1);
                    }
                }
                else
                {
                    rolesInfolist.Append(RunServerFunctionObject.CurrentRoleID);
                }
                #endregion
                string addSql = "";
                if (!string.IsNullOrEmpty(catalog))
                {
                    // catalog is matched exactly against noticetype. theme is a LIKE substring;
                    // only quotes are escaped, so % and _ in theme still act as wildcards.
                    addSql += string.Format(" and noticetype='{0}' ", SqlText(catalog));
                }
                if (!string.IsNullOrEmpty(theme))
                {
                    addSql += string.Format(" and theme like '%{0}%' ", SqlText(theme));
                }
                // Unlike the dashboard queries, there is no date or sign filter. Any notice with a
                // publish row for all users (toalluser Y), for the user, an org or a role is
                // included, numbered by id descending for paging.
                string sqlIn = " select row_number() over(order by id desc) as rwNum,notice,isnull(convert(varchar(100), begindate, 23),'') as begindate,isnull(convert(varchar(100), enddate, 23),'') as enddate, id,theme, eventname, eventtype, recordid, noticetype,isnull(doctype,'')as doctype,isnull(convert(varchar(100), publishtime, 23),'') as publishtime from ad_notice n where "
                    + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and (np.toalluser = 'Y' or np.to_usercode_xid = " + currentUser +
                    (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) " + addSql;
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sqlIn = " select row_number() over(order by id desc) rwNum,notice,nvl(to_char(begindate,'yyyy-mm-dd'),'') begindate,nvl(to_char(enddate,'yyyy-mm-dd'),'') enddate, id,theme, eventname, eventtype, recordid, noticetype,nvl(doctype,'') doctype,nvl(to_char(publishtime,'yyyy-mm-dd'),'')  publishtime from ad_notice n where "
                    + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id  and (np.toalluser = 'Y' or np.to_usercode_xid = " + currentUser +
                    (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) " + addSql;
                }
                // The count uses the same EXISTS test and filters, so records matches the number
                // of rows the paging can reach.
                sqlCount = " select count(1) from ad_notice n where "
                    + " exists(select 1 from ad_noticepublish np where np.sheetpointer_xid = n.id and (np.toalluser = 'Y' or np.to_usercode_xid = " + currentUser +
                    (rolelist != "" ? " or np.to_departname_xid in (" + rolelist + ")" : "") + " or np.to_rolename_xid in (" + rolesInfolist.ToString() + "))) " + addSql;
                // Keeps rows after (page - 1) * rows. For example, page 3 with 15 rows keeps rwNum
                // > 30 and takes the next 15, rows 31 to 45.
                sql = string.Format(" select top {0} * from({1})temp where rwNum>{2} order by rwNum asc", rows,sqlIn,(page - 1) * rows);
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // Oracle applies the rownum limit outside the ordered view, so it cuts the
                    // already sorted rows.
                    sql = string.Format("select * from(select rownum,temp.* from({1})temp where rwNum>{2} order by rwNum asc)where rownum <= {0}",rows,sqlIn,(page - 1) * rows);
                }
                int count = Convert.ToInt32(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sqlCount));
                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];

                    if (dt.Rows != null && dt.Rows.Count > 0)
                    {
                        // Ceiling division: 31 records at 15 per page give 2 + 1 = 3 pages.
                        int pagesCount = count / rows + (count % rows > 0 ? 1 : 0);
                        result.page = page;
                        result.total = pagesCount;
                        result.records = count;
                        List<VelnoNor.Models.rows> listRows = new List<VelnoNor.Models.rows>();
                        // id restarts at 1 on every page, so it is a position within the page, not
                        // within the whole result.
                        int id = 1;
                        foreach (DataRow r in dt.Rows)
                        {
                            // The dates were formatted in SQL, with isnull or nvl mapping nulls to
                            // an empty string. Convert.ToDateTime throws FormatException on that
                            // empty string, which ends the call with success false.
                            NoticeRows rows2 = new NoticeRows()
                            {
                                id = id,
                                recordid = Convert.ToString(r["id"]),
                                begindate = Convert.ToDateTime(r["begindate"]).ToString("yyyy-MM-dd"),//begindate
                                createdate = Convert.ToDateTime(r["publishtime"]).ToString("yyyy-MM-dd"),//createdate 已成为发布时间

                                desc = Convert.ToString(r["notice"]),//desc
                                enddate = Convert.ToDateTime(r["enddate"]).ToString("yyyy-MM-dd"),//enddate
                                eventname = Convert.ToString(r["eventname"]),//eventname
                                eventtype = Convert.ToString(r["eventtype"]),//eventtype
                                noticetype = Convert.ToString(r["noticetype"]),//noticetype
                                title = Convert.ToString(r["theme"])//title
                            };
                            listRows.Add(rows2);
                            id++;
                        }
                        result.rows = listRows;
                    }
                    // success is set even when no row came back; page, total and records then keep
                    // their defaults.
                    result.success = true;
                    result.message = "成功"; ;
            }
            catch (Exception ext)
            {
                result.success = false;
                // The full exception text, stack trace included, is sent back.
                result.message = ext.ToString();
            }
            return result;
        }

        /// <summary>
        /// Paged grid of workflow documents for four catalogs: mywaiting (pending for the user),
        /// myend (handled by the user), mydoc (created by the user) and all (every approval
        /// record). Each branch builds a numbered query, a count query and a where suffix. The same
        /// suffix is appended to both, so the count matches the filters, and the numbered query is
        /// then wrapped in a paging shell.
        /// </summary>
        [HttpGet]
        [HttpPost]
        /// <summary>
        /// 获取我的待办列表（首页）
        /// </summary>
        /// <returns></returns>
        public jqGridData GetDesktop([System.Web.Http.FromUri] string catalog = ""
            , [System.Web.Http.FromUri] string doctype = ""
            , [System.Web.Http.FromUri] string doctypeid = ""
            , [System.Web.Http.FromUri] string doccode = ""
            , [System.Web.Http.FromUri] string createuser = ""
            , [System.Web.Http.FromUri] string dtrange = ""
            , [System.Web.Http.FromUri] string wkstatus = ""
            , [System.Web.Http.FromUri] int page = 1
            , [System.Web.Http.FromUri] int rows = 15
            , [System.Web.Http.FromUri] string sord = "desc"
            , [System.Web.Http.FromUri] string sidx = ""
            , [System.Web.Http.FromUri] string qbflag = ""
            , [System.Web.Http.FromUri] string goback = ""
            , [System.Web.Http.FromUri] string amount = ""
            , [System.Web.Http.FromUri] decimal approverID = -1
            , [System.Web.Http.FromUri] string causeKey = ""
            , [System.Web.Http.FromUri] string orgNameKey = ""
            )
        {
            jqGridData result = new jqGridData();
            string sql = "";
            string sqlCount = "";

            string where = " where 1=1 ";
            int count = 0;
            // Sort parts are cut down to word characters and dots before going into ORDER BY. An
            // empty sidx falls back to doctype.
            sidx = SqlIdentifier(sidx);
            if (string.IsNullOrEmpty(sidx)) sidx = "doctype";
            sord = SqlIdentifier(sord);
            // doctype is qualified as d.doctype for branches that order inside the joined select;
            // mywaiting orders through the doc alias and switches back to the bare name.
            if (sidx == "doctype") {
                sidx = "d.doctype";
            }
            string sidxTL = sidx + " " + sord;
            List<VelnoNor.Models.rows> listRows = new List<VelnoNor.Models.rows>();
            VelnoNor.Models.rows rows2 = null;

            // The approverID from the query string is always replaced by the session user, so
            // every catalog is scoped to the caller.
            approverID = RunServerFunctionObject.CurrentUserID;
            if (catalog == "mywaiting")
            {
                if (sidx == "d.doctype")
                {
                    sidx = "doctype";
                }

                sidxTL = sidx + " " + sord;

                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // Oracle quotes "number" because NUMBER is a reserved word there. The inner
                    // select is left open after its user filter: the filters and the closing
                    // ")doc" are appended later, so the filters refer to the inner aliases d, m
                    // and u.
                    sql = string.Format(
                            @"select row_number() over(order by doc.{1}) as ""number"", doc.*
                      from (select d.doctablename,
                                   d.id as id,
                                   d.documentid,
                                   d.nextnode_xid as nodeid,
                                   n.id as nid,
                                   d.doctype,
                                   e.showname,
                                   m.applyusername as doccreatename,
                                   d.createbyusername_xid as doccreateid,
                                   to_char(d.doccreatetime, 'yyyy-mm-dd') as doccreatetime,
                                   n.docstatus,
                                   to_char(d.lastchecktime, 'yyyy-mm-dd') as lastchecktime,
                                   n.IsAssign as isassign,
                                   n.isneedca as isneedca,
                                   n.processvoucher as processvoucher,
                                   n.nodetype,
                                   d.timeoutdays,
                                   d.isurge,m.isreturnedstart,m.cause,
                                   m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,
                                   m.applyamount,m.payamount,
                                   (case when m.applyamount>m.payamount then m.applyamount else  m.payamount end ) MaxAmount,
                                   m.ApplyOrgName,
                                   u.DOCFLAG as flag
                              from ad_node n
                              left join ad_checkdoc d  on n.id = d.nextnode_xid 
                                left join ad_menutree e on d.doctype=e.doctype
                              left join zs_ext_docdata m
                                on m.checkdocid=d.id
                              left join ad_checkuser u
                                on u.checkdocid_xid = d.id
                             where (u.touser_xid = {0}
                                or (m.isreturnedstart='Y' and d.createbyusername_xid = {0}
                                   )) ", approverID, sidxTL);
                    
                }
                else
                {
                    // Default-dialect version of the same open subquery, with convert style 23 for
                    // both dates.
                    sql = string.Format(@"select row_number() over(order by doc.{1}) as number,doc.* from (select d.doctablename, d.id as id, d.documentid,d.nextnode_xid as nodeid,n.id as nid,
                        d.doctype,e.showname,m.applyusername as doccreatename,d.createbyusername_xid as doccreateid,
                        convert(varchar(20), d.doccreatetime, 23) as doccreatetime,
                        n.docstatus,convert(varchar(20), d.lastchecktime, 23) as lastchecktime,n.IsAssign as isassign,n.isneedca as isneedca, n.processvoucher as processvoucher,n.nodetype,
                        d.timeoutdays,d.isurge,m.isreturnedstart,m.cause,m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,
                        m.applyamount,m.payamount,(case when m.applyamount>m.payamount then m.applyamount else  m.payamount end ) MaxAmount,m.ApplyOrgName,
                        u.DOCFLAG as flag
                        from ad_node n left join ad_checkdoc d on n.id=d.nextnode_xid 
                        left join ad_menutree e on d.doctype=e.doctype 
                        left join zs_ext_docdata m on m.checkdocid=d.id 
                        left join ad_checkuser u on u.checkdocid_xid=d.id 
                        where (u.touser_xid={0} or (
                        m.isreturnedstart='Y' and d.createbyusername_xid={0}))", approverID, sidxTL);
                }
                // The count subquery is also left open and is closed by the same where suffix.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sqlCount = string.Format(@"select count(1) from (select d.id,d.documentid,d.doctype
                    ,u.DOCFLAG as flag
                    ,m.isreturnedstart as returnflag,
                    d.timeoutdays,d.isurge,d.createbyusername_xid as doccreateid,m.ApplyOrgName 
                    from ad_node n left join ad_checkdoc d
                    on n.id=d.nextnode_xid left join zs_ext_docdata m
                    on m.checkdocid=d.id  left join ad_checkuser u
                    on u.checkdocid_xid=d.id
                    where (u.touser_xid={0} or (
                    m.isreturnedstart='Y' and d.createbyusername_xid={0}
                    )) ", approverID);
                }
                else
                {
                    sqlCount = string.Format(@"select count(1) from (select d.id,d.documentid,d.doctype
                        ,m.isreturnedstart as returnflag,
                        d.timeoutdays,d.isurge,d.createbyusername_xid as doccreateid,m.ApplyOrgName, 
                        u.DOCFLAG as flag
                        from ad_node n 
                        left join ad_checkdoc d on n.id=d.nextnode_xid 
                        left join zs_ext_docdata m on m.checkdocid=d.id 
                        left join ad_checkuser u on u.checkdocid_xid=d.id
                        where (u.touser_xid={0} or (
                            m.isreturnedstart='Y' and d.createbyusername_xid={0}
                        )) ", approverID);
                }

                where = "";
                // The suffix starts empty because the base text already has its own where. doctype
                // must match exactly, doccode, causeKey, orgNameKey and createuser match as
                // substrings, and amount is compared with both applyamount and payamount through
                // SqlNumber.
                if (!string.IsNullOrWhiteSpace(doctype)) { 
                    where += string.Format(" and d.doctype = '{0}' ", SqlText(doctype.Trim()));
                }
                if (!string.IsNullOrEmpty(doccode))
                {
                    where += string.Format(" and m.billcode like '%{0}%' ", SqlText(doccode.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(amount))
                {
                    where += string.Format(" and (m.applyamount = {0} or m.payamount = {0}) ", SqlNumber(amount.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(causeKey))
                {
                    where += string.Format(" and m.cause like '%{0}%' ", SqlText(causeKey.Trim()));
                }
                // dtrange holds two days separated by ~, and spaces are removed before splitting.
                // A value without ~ gives one element, and dtlist[1] then throws. Both bounds
                // compare the yyyy-mm-dd text, so both ends are inclusive.
                if (!string.IsNullOrEmpty(dtrange))
                {
                    string[] dtlist = SqlText(dtrange).Replace(" ", "").ToLower().Split('~');
                    string dtwhere = " and convert(varchar(20),d.lastchecktime,23)>='" + dtlist[0] + "' and convert(varchar(20),d.lastchecktime,23) <='" + dtlist[1] + "'";

                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        dtwhere = " and to_char(d.lastchecktime,'yyyy-mm-dd')>='" + dtlist[0] + "' and to_char(d.lastchecktime,'yyyy-mm-dd') <='" + dtlist[1] + "'";
                    }
                    where += dtwhere;
                }
                if (!string.IsNullOrEmpty(createuser))
                {
                    where += string.Format(" and m.applyusername like '%{0}%' ", SqlText(createuser.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(orgNameKey))
                {
                    where += string.Format(" and m.ApplyOrgName like '%{0}%' ", SqlText(orgNameKey.Trim()));
                }
                // qbflag "0" keeps unflagged rows, including null DOCFLAG; any other non-empty
                // value keeps only flagged rows.
                if (!string.IsNullOrEmpty(qbflag))
                {
                    where += string.Format(" and {0} ", qbflag == "0" ? "(DOCFLAG != 'Y' or DOCFLAG is null)" : "DOCFLAG = 'Y'");
                }
                // goback is compared with isreturnedstart as text.
                if (!string.IsNullOrEmpty(goback))
                {
                    where += string.Format(" and m.isreturnedstart='{0}'", SqlText(goback));
                }
                where += " )doc ";
                
                // Same paging arithmetic as elsewhere: page 2 with 15 rows keeps number > 15 and
                // at most 15 rows.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = String.Format("select * from(select * from ({1} {2} )temp where \"number\">{3} order by \"number\" asc) where rownum <= {0}", rows, sql, where, (page - 1) * rows);
                 }
                else {
                    sql = String.Format("select top {0} *  from ({1} {2} )temp where number>{3} order by number asc", rows, sql, where, (page - 1) * rows);
                }
                // The count receives the identical suffix, which also closes its subquery.
                sqlCount += where;
            }
            else if (catalog == "myend")
            {
                // A sort on applydate is mapped to the latest approval time.
                if (sidx.Equals("applydate")) { 
                    sidxTL="topInfo.APPROVEDTIME "+sord;
                }
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // topInfo keeps only the user's latest ad_checkinfo row per document (rnum 1
                    // of ROW_NUMBER partitioned by SHEETPOINTER_XID, newest APPROVEDTIME first).
                    // Each document the user acted on therefore appears once, with that entry's
                    // node and time.
                    sql = string.Format(@"select row_number() over(order by {0}) as ""number"",
					topInfo.APPROVEDTIME as applydate,
                    topInfo.NODE_XID as nodeid,
                    d.doctype,e.showname,m.applyusername as createuser,to_char(d.doccreatetime, 'yyyy-mm-dd') as doccreatetime,
                    d.doctablename,
                    n.docstatus,
                    d.documentid,d.createbyusername_xid as doccreateid,d.id ,m.applyusername as doccreatename,
                    d.timeoutdays,d.isurge,m.isreturnedstart,m.cause,m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,
                    m.applyamount,m.payamount,m.MaxAmount,m.ApplyOrgName 
                    from ad_checkdoc d
					left join ad_node n on n.id=d.NEXTNODE_XID
                    left join ad_menutree e on d.doctype=e.doctype 
                    left join (select zs_ext_docdata.*,(case when applyamount>payamount then applyamount else  payamount end ) MaxAmount from zs_ext_docdata ) m on m.checkdocid=d.id
                        join (
			                select 
					                ROW_NUMBER() over(partition by SHEETPOINTER_XID order by APPROVEDTIME desc) rnum
					                ,ID,NODE_XID,APPROVEDTIME,CHECKRESULT,SHEETPOINTER_XID	
				                from Ad_CheckInfo
				                where ApprovedUser_Xid = " + approverID + @"
		                ) topInfo on topInfo.rnum=1 and topInfo.SHEETPOINTER_XID = d.ID", sidxTL);
                }
                else
                {
                    sql = string.Format(@"select row_number() over(order by {0}) as number,
						topInfo.APPROVEDTIME as applydate,
                        topInfo.NODE_XID as nodeid,
                        d.doctype,e.showname,m.applyusername as createuser,convert(varchar(20), d.doccreatetime, 23) as doccreatetime,
                        d.doctablename,
                        n.docstatus,
                        d.documentid,d.createbyusername_xid as doccreateid,d.id ,m.applyusername as doccreatename,
                        d.timeoutdays,d.isurge,m.isreturnedstart,m.cause,m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,
                        m.applyamount,m.payamount,m.MaxAmount,m.ApplyOrgName 
                        from ad_checkdoc d
						left join ad_node n on n.id=d.NEXTNODE_XID
                        left join ad_menutree e on d.doctype=e.doctype 
                        left join (select zs_ext_docdata.*,(case when applyamount>payamount then applyamount else  payamount end ) MaxAmount from zs_ext_docdata ) m on m.checkdocid=d.id
                        join (
			                select 
					                ROW_NUMBER() over(partition by SHEETPOINTER_XID order by APPROVEDTIME desc) rnum
					                ,ID,NODE_XID,APPROVEDTIME,CHECKRESULT,SHEETPOINTER_XID	
				                from Ad_CheckInfo
				                where ApprovedUser_Xid = " + approverID + @"
		                ) topInfo on topInfo.rnum=1 and topInfo.SHEETPOINTER_XID = d.ID", sidxTL);
                }
                // The count starts without topInfo; the IN subquery in where selects the same
                // documents. topInfo is joined only when a date range needs APPROVEDTIME.
                sqlCount = string.Format(@"select count(d.ID) 
                                                from ad_checkdoc d 
						                        left join ad_node n on n.id=d.NEXTNODE_XID
                                                left join zs_ext_docdata m on m.checkdocid=d.id ");
                where = string.Format(" where d.ID in(select distinct SHEETPOINTER_XID from AD_CHECKINFO where approveduser_xid={0}) ",approverID);

                //查询条件
                if (!string.IsNullOrWhiteSpace(doctype))
                {
                    where += string.Format(" and d.doctype = '{0}' ", SqlText(doctype));
                }
                if (!string.IsNullOrWhiteSpace(doccode))
                {
                    where += string.Format(" and m.billcode like '%{0}%' ", SqlText(doccode));
                }
                if (!string.IsNullOrEmpty(dtrange))
                {
                    // The join is appended before the where, so the range filter can use topInfo
                    // in the count too.
                    sqlCount += @"join (
			                select 
					                ROW_NUMBER() over(partition by SHEETPOINTER_XID order by APPROVEDTIME desc) rnum
					                ,ID,NODE_XID,APPROVEDTIME,CHECKRESULT,SHEETPOINTER_XID	
				                from Ad_CheckInfo
				                where ApprovedUser_Xid = " + approverID + @"
		                ) topInfo on topInfo.rnum=1 and topInfo.SHEETPOINTER_XID = d.ID";
                           
                    string[] dtlist = SqlText(dtrange).Replace(" ", "").ToLower().Split('~');
                    string ifpwhere = " and convert(varchar(20),topInfo.APPROVEDTIME,23)>='" + dtlist[0] + "' and convert(varchar(20),topInfo.APPROVEDTIME,23) <='" + dtlist[1] + "' ";
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        ifpwhere = " and to_char(topInfo.APPROVEDTIME,'yyyy-mm-dd')>='" + dtlist[0] + "' and to_char(topInfo.APPROVEDTIME,'yyyy-mm-dd') <='" + dtlist[1] + "' ";
                    }
                    where += ifpwhere;
                }
                if (!string.IsNullOrEmpty(createuser))
                {
                    where += string.Format(" and m.applyusername like '%{0}%' ", SqlText(createuser));
                }
                if (!string.IsNullOrWhiteSpace(orgNameKey))
                {
                    where += string.Format(" and m.ApplyOrgName like '%{0}%' ", SqlText(orgNameKey.Trim()));
                }
                // Only the status values for ended and in-approval are handled, mapped to node
                // types End and Normal; any other value adds no filter.
                if (!string.IsNullOrEmpty(wkstatus))
                {
                    if (wkstatus == "结束")
                    {
                        where += " and n.nodetype = 'End' ";
                    }
                    else if (wkstatus == "审批中")
                    {
                        where += " and n.nodetype = 'Normal' ";
                    }

                }
                if (!string.IsNullOrWhiteSpace(amount))
                {
                    where += string.Format(" and (m.applyamount = {0} or m.payamount = {0}) ", SqlNumber(amount.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(causeKey))
                {
                    where += string.Format(" and m.cause like '%{0}%' ", SqlText(causeKey.Trim()));
                }

                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = String.Format("select * from (select * from ({1} {2} )temp where \"number\">{3} order by \"number\" asc) where rownum <= {0}", rows, sql, where, (page - 1) * rows);
                }
                else
                {
                    sql = String.Format("select top {0} *  from ({1} {2} )temp where number>{3} order by number asc", rows, sql, where, (page - 1) * rows);
                }
                sqlCount += where;
            }
            else if (catalog == "mydoc")
            {
                // Documents the user created. ICanCheck counts the AD_CHECKUSER rows that let the
                // same user act on the document, and totalAmount is the larger of the apply and
                // pay amounts.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle){
                    sql = string.Format(@"select row_number() over(order by {0}) as ""number"",d.doctype,e.showname,
                            to_char(d.lastchecktime,'yyyy-mm-dd') as applydate,d.NEXTNODE_XID as nodeid,
                            n.docstatus,to_char(d.doccreatetime,'yyyy-mm-dd') as doccreatetime,d.documentid,
                            d.createbyusername_xid as doccreateid,d.doctablename,d.id,n.nodetype,
                            d.timeoutdays,d.isurge,m.isreturnedstart,m.cause,m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,m.ApplyOrgName
                            ,m.totalAmount
                            ,(select count(0) from AD_CHECKUSER ck where ck.CHECKDOCID_XID=d.ID and ck.TOUSER_XID = {1}) ICanCheck
                            from ad_checkdoc d left join ad_menutree e on d.doctype=e.doctype left join ad_node n            
                            on d.nextnode_xid = n.id  left join (select zs_ext_docdata.*,(case when applyamount>payamount then applyamount else  payamount end ) totalAmount from zs_ext_docdata ) m
                            on m.checkdocid=d.id  ", sidxTL, approverID);
                }
                else { 
                    sql=string.Format(@"select row_number() over(order by {0}) as number,d.doctype,e.showname,
                    convert(varchar(20), d.lastchecktime, 23) as applydate,d.NEXTNODE_XID as nodeid,
                    n.docstatus,convert(varchar(20), d.doccreatetime, 23) as doccreatetime,d.documentid,
                    d.createbyusername_xid as doccreateid,d.doctablename,d.id,n.nodetype,
                    d.timeoutdays,d.isurge,m.isreturnedstart,m.cause,m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,m.ApplyOrgName 
                    ,m.totalAmount
                    ,(select count(0) from AD_CHECKUSER ck where ck.CHECKDOCID_XID=d.ID and ck.TOUSER_XID = {1}) ICanCheck
                    from ad_checkdoc d left join ad_menutree e on d.doctype=e.doctype left join ad_node n 
                    on d.nextnode_xid = n.id left join (select zs_ext_docdata.*,(case when applyamount>payamount then applyamount else  payamount end ) totalAmount from zs_ext_docdata ) m
                    on m.checkdocid=d.id ", sidxTL, approverID);
                }
                // The count needs no menu-tree join; it shares the suffix built below.
                sqlCount = string.Format(@"select count(1)
from ad_checkdoc d left join ad_node n 
on d.nextnode_xid = n.id  left join zs_ext_docdata m
on m.checkdocid=d.id  ");
                where = string.Format(" where d.createbyusername_xid ={0} ", approverID);

                if(!string.IsNullOrWhiteSpace(doctype)){
                    where += string.Format(" and d.doctype = '{0}' ", SqlText(doctype));
                }
                if (!string.IsNullOrEmpty(doccode))
                {
                    where += string.Format(" and m.billcode like '%{0}%' ", SqlText(doccode));
                }
                if (!string.IsNullOrWhiteSpace(amount))
                {
                    where += string.Format(" and (m.applyamount = {0} or m.payamount = {0}) ", SqlNumber(amount.Trim()));
                }
                // The range applies to doccreatetime here, not to the last check time.
                if (!string.IsNullOrEmpty(dtrange)){
                    string[] dtlist=SqlText(dtrange).Replace(" ","").ToLower().Split('~');
                    string ddwhere = " and convert(varchar(20),d.doccreatetime,23)>='"+dtlist[0]+"' and convert(varchar(20),d.doccreatetime,23) <='"+dtlist[1]+"'";
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        ddwhere = " and to_char(d.doccreatetime,'yyyy-mm-dd')>='" + dtlist[0] + "' and to_char(d.doccreatetime,'yyyy-mm-dd') <='" + dtlist[1] + "'";
                    }
                        
                        where += ddwhere;
                }
                // Three status values map to the node types Start, End and Normal; other values
                // add no filter.
                if (!string.IsNullOrEmpty(wkstatus))
                {
                    if (wkstatus == "制单")
                    {
                        where += string.Format(" and n.nodetype = '{0}' ", "Start");
                    }
                    else if (wkstatus == "结束")
                    {
                        where += string.Format(" and n.nodetype = '{0}' ", "End");
                    }
                    else if (wkstatus == "审批中")
                    {
                        where += string.Format(" and n.nodetype = '{0}' ", "Normal");
                    }
                }
                if (!string.IsNullOrWhiteSpace(causeKey))
                {
                    where += string.Format(" and m.cause like '%{0}%' ", SqlText(causeKey.Trim()));
                }
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = String.Format("select * from(select *  from ({1} {2} )temp where \"number\">{3} order by \"number\" asc)where rownum <= {0}", rows, sql, where, (page - 1) * rows);
                }
                else
                {
                    sql = String.Format("select top {0} *  from ({1} {2} )temp where number>{3} order by number asc", rows, sql, where, (page - 1) * rows);
                }
                sqlCount +=where;
            }
            else if (catalog == "all")
            {
                // One row per ad_checkinfo entry of any user, joined to its document, so a
                // document appears once per approval record. checkresult and isapproved come from
                // that record.
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = string.Format(
                   @"select row_number() over(order by {0}) as ""number"",d.NEXTNODE_XID as nodeid,
                    n.nodename as nodename,
                    d.doctype,e.showname,info.checkresult as checkresult,m.applyusername as createuser,to_char(d.doccreatetime, 'yyyy-mm-dd') as doccreatetime,
                    d.doctablename,
                    (select docstatus from ad_node where id=d.NEXTNODE_XID) as docstatus,
                    to_char(info.approvedtime, 'yyyy-mm-dd hh24:mi:ss') as applydate,d.documentid,d.createbyusername_xid as doccreateid,d.id,info.isapproved ,m.applyusername as doccreatename,
                    d.timeoutdays,d.isurge,m.isreturnedstart,m.cause,m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,
                    m.applyamount,m.payamount,m.ApplyOrgName 
                    from ad_checkinfo info 
                    left join ad_node n on info.node_xid=n.id 
                    left join ad_checkdoc d on d.id=info.sheetpointer_xid 
                    left join ad_menutree e on d.doctype=e.doctype 
                    left join zs_ext_docdata m on m.checkdocid=d.id  ",
                    sidxTL);
                }
                else { 
                    sql=string.Format(@"select row_number() over(order by {0}) as number,d.NEXTNODE_XID as nodeid,n.nodename as nodename,
d.doctype,e.showname,info.checkresult as checkresult,m.applyusername as createuser,convert(varchar(20), d.doccreatetime, 23) as doccreatetime,
d.doctablename,
(select docstatus from ad_node where id=d.NEXTNODE_XID) as docstatus,
convert(varchar(20), info.approvedtime, 120) as applydate,d.documentid,d.createbyusername_xid as doccreateid,d.id,info.isapproved ,m.applyusername as doccreatename,
d.timeoutdays,d.isurge,m.isreturnedstart,m.cause,m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,
m.applyamount,m.payamount,m.ApplyOrgName 
from ad_checkinfo info 
left join ad_node n on info.node_xid=n.id 
left join ad_checkdoc d on d.id=info.sheetpointer_xid 
left join ad_menutree e on d.doctype=e.doctype 
left join zs_ext_docdata m on m.checkdocid=d.id ",
                    sidxTL);
                }
                sqlCount = string.Format(@"select count(1)
from ad_checkinfo info left join ad_node n 
on info.node_xid=n.id left join ad_checkdoc d
on d.id=info.sheetpointer_xid left join zs_ext_docdata m
on m.checkdocid=d.id ");
                where = string.Format(" where 1=1 ");

                //查询条件
                if (!string.IsNullOrWhiteSpace(doctype))
                {
                    where += string.Format(" and d.doctype = '{0}' ", SqlText(doctype));
                }
                if (!string.IsNullOrWhiteSpace(doccode))
                {
                    where += string.Format(" and m.billcode like '%{0}%' ", SqlText(doccode));
                }
                if (!string.IsNullOrEmpty(dtrange))
                {
                    string[] dtlist = SqlText(dtrange).Replace(" ", "").ToLower().Split('~');
                    string ifpwhere = " and convert(varchar(20),info.approvedtime,23)>='" + dtlist[0] + "' and convert(varchar(20),info.approvedtime,23) <='" + dtlist[1] + "' ";
                    if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        ifpwhere = " and to_char(info.approvedtime,'yyyy-mm-dd')>='" + dtlist[0] + "' and to_char(info.approvedtime,'yyyy-mm-dd') <='" + dtlist[1] + "' ";
                    }
                    where += ifpwhere;
                }
                if (!string.IsNullOrEmpty(createuser))
                {
                    where += string.Format(" and m.applyusername like '%{0}%' ", SqlText(createuser));
                }
                if (!string.IsNullOrWhiteSpace(orgNameKey))
                {
                    where += string.Format(" and m.ApplyOrgName like '%{0}%' ", SqlText(orgNameKey.Trim()));
                }
                // Besides the node types, the returned status filters records whose isapproved is
                // N.
                if (!string.IsNullOrEmpty(wkstatus))
                {
                    if (wkstatus == "制单")
                    {
                        where += " and n.nodetype = 'Start' ";
                    }
                    else if (wkstatus == "结束")
                    {
                        where += " and n.nodetype = 'End' ";
                    }
                    else if (wkstatus == "审批中")
                    {
                        where += " and n.nodetype = 'Normal' ";
                    }
                    else if (wkstatus == "退回")
                    {
                        where += " and info.isapproved = 'N' ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(amount))
                {
                    where += string.Format(" and (m.applyamount = {0} or m.payamount = {0}) ", SqlNumber(amount.Trim()));
                }
                if (!string.IsNullOrWhiteSpace(causeKey))
                {
                    where += string.Format(" and m.cause like '%{0}%' ", SqlText(causeKey.Trim()));
                }
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = String.Format("select * from (select * from ({1} {2} )temp where \"number\">{3} order by \"number\" asc) where rownum <= {0}", rows, sql, where, (page - 1) * rows);
                }
                else {
                    sql = String.Format("select top {0} *  from ({1} {2} )temp where number>{3} order by number asc", rows, sql, where, (page - 1) * rows);
                }
                sqlCount += where;
            }

            // Line breaks are replaced with spaces before the text runs.
            DataTable dtCount = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlCount.Replace(Environment.NewLine, " ")).Tables[0];
            // The count is the first cell of the count query's result.
            count = Convert.ToInt32(dtCount.Rows[0][0]);

            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql.Replace(Environment.NewLine, " ")).Tables[0];
            if (dt.Rows != null && dt.Rows.Count > 0)
            {
                int pagesCount = count / rows + (count % rows > 0 ? 1 : 0);
                int id = 1;
                result.page = page;
                result.total = pagesCount;
                result.records = count;
                foreach (DataRow r in dt.Rows)
                {
                    string checkDocId = Convert.ToString(r["id"]);
                    string nodeId = Convert.ToString(r["nodeid"]);
                    // The doctype parameter is reused to hold each row's own type.
                    doctype = Convert.ToString(r["doctype"]);
                    string showname = Convert.ToString(r["showname"]);
                    string doctablename = Convert.ToString(r["doctablename"]);
                    string documentid = Convert.ToString(r["documentid"]);
                    string doccreateid = Convert.ToString(r["doccreateid"]);
                    string billCode=Convert.ToString(r["billcode"]);

                    string applyOrgName = r["applyOrgName"].ToString();

                    // A non-blank cause is appended after a full-width colon.
                    string caseName = "";
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(r["cause"])))
                    {
                        caseName = "：" + Convert.ToString(r["cause"]);
                    }

                    string nextnode = Convert.ToString(r["nextnodename"]);
                    string approverList = Convert.ToString(r["nextnodecheckusernamelist"]);
                    string nod = Convert.ToString(r["docstatus"]);
                    string createtime = Convert.ToDateTime(r["doccreatetime"]).ToString("yyyy-MM-dd");
                    bool timeout = false;
                    bool urge = false;
                    bool needApprove = false;
                    bool needApplyIncome = false;
                    bool needRecIncome = false;
                    bool needCheckIncome = false;
                    // timeout is set when timeoutdays is a positive number.
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(r["timeoutdays"])) && Convert.ToInt32(r["timeoutdays"]) > 0)
                    {
                        timeout = true;
                    }
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(r["isurge"])) && Convert.ToString(r["isurge"]) == "Y")
                    {
                        urge = true;
                    }
                    // GetFlag runs one query per row and reads the flag for the current user,
                    // document and node.
                    bool flag = GetFlag(checkDocId, nodeId);
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(r["isurge"])) && Convert.ToString(r["isurge"]) == "Y")
                    {
                        urge = true;
                    }

                    // needApprove marks documents that are submitted but not yet checked; it
                    // becomes isreturn on the waiting and mydoc rows.
                    if (r["issubmit"].ToString()=="Y" && r["checkstate"].ToString()=="N")
                    {
                        needApprove = true;
                    }
                    
                    // The contract type is looked up only when the type display text matches. A
                    // null scalar leaves all three contract flags false.
                    if (doctype == "合同审批")
                    {
                        object typeCodeObj=RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select CTYPECODE from C_ContractType a,C_ContractApproval b where b.ContractType_xid=a.id and b.id=" + documentid + " ");
                        if (typeCodeObj != null) {
                            switch (typeCodeObj.ToString())
                            {
                                case "WFY":
                                    needCheckIncome = true;
                                    break;
                                case "SKHT":
                                    needRecIncome = true;
                                    break;
                                default:
                                    needApplyIncome = true;
                                    break;
                            }
                        }
                    }
                    if (catalog == "mywaiting")
                    {

                        // The service is resolved by name from PanEnvironment. When that yields
                        // null, IsNeedCheckAttach stays false.
                        ICheckAttachService checkAttachService = (ICheckAttachService)(PanEnvironment.GetObjectDef("CheckAttachService"));
                        bool isNeedCheckAttach = false;
                        if (checkAttachService != null) { 
                            isNeedCheckAttach=checkAttachService.IsNeedCheckAttach(doctype,approverID);
                        }

                        bool isassign = Convert.ToString(r["isassign"]) == "Y";//是否指定了审批人
                        bool isneedca = Convert.ToString(r["isneedca"]) == "Y";//是否需要CA验证
                        // isVoucher is true when processvoucher is neither null nor DBNull, and
                        // not blank after trimming.
                        bool isVoucher = !AlveLix.StringProecss.IsNullOrDBNull(r["processvoucher"]) && !string.IsNullOrWhiteSpace(r["processvoucher"].ToString().Trim());
                        string applyAmountString = Convert.ToString(r["applyamount"]);
                        string payAmountString = Convert.ToString(r["payamount"]);

                        // matter reads 由【org】【creator】于day发起 followed by the cause text when there
                        // is one.
                        rows2 = new VelnoNor.Models.WaitingRows()
                        {
                            flag = flag,
                            isreturn = needApprove,
                            approver = approverList,
                            nextnode = nextnode,
                            billcode = billCode,
                            doctype = doctype,
                            showname = showname,
                            checkdocid = checkDocId,
                            doccreateid = doccreateid,
                            docstatus = nod,
                            doctablename = doctablename,
                            documentid = documentid,
                            isassign = isassign,
                            isneedca = isneedca,
                            lastchecktime = Convert.ToDateTime(r["lastchecktime"]).ToString("yyyy-MM-dd"),
                            matter = "由【" + r["ApplyOrgName"].ToString() + "】【" + Convert.ToString(r["doccreatename"]) + "】于" + createtime + "发起" + caseName,
                            nodeid = nodeId,
                            nodetype = Convert.ToString(r["nodetype"]),
                            id = id,
                            timeout = timeout,
                            createuser = Convert.ToString(r["doccreatename"]),//发起人
                            urge = urge,
                            applyamount = applyAmountString,
                            payamount = payAmountString,
                            payContract = needApplyIncome,
                            receiveContract = needRecIncome,
                            nullContract = needCheckIncome,
                            isprocessvoucher=isVoucher,
                            applyOrgName = applyOrgName,
                            IsNeedCheckAttach=isNeedCheckAttach,
                        };
                    }
                    else
                    {
                        // myend rows use FinishRows with an empty checkresult and nodename;
                        // applydate is the latest approval time, with seconds.
                        if (catalog == "myend")
                        {
                            string applyAmountString = Convert.ToString(r["applyamount"]);
                            string payAmountString = Convert.ToString(r["payamount"]);
                            rows2 = new VelnoNor.Models.FinishRows()
                            {
                                flag = flag,
                                billcode = billCode,
                                doctype = doctype,
                                showname = showname,
                                checkdocid = checkDocId,
                                doccreateid = doccreateid,
                                docstatus = nod,
                                doctablename = doctablename,
                                documentid = documentid,
                                createdate = createtime,
                                matter = "由【" + r["ApplyOrgName"].ToString() + "】【" + r["doccreatename"].ToString() + "】于" + createtime + "发起" + caseName,
                                nodeid = nodeId,
                                id = id,
                                applydate = Convert.ToDateTime(r["applydate"]).ToString("yyyy-MM-dd HH:mm:ss"),
                                checkresult = "",
                                createuser = r["createuser"].ToString(),
                                timeout = timeout,
                                urge = urge,
                                nodename = "",
                                applyamount = applyAmountString,
                                payamount = payAmountString ,
                                payContract = needApplyIncome,
                                receiveContract = needRecIncome,
                                nullContract = needCheckIncome,
                                applyOrgName = applyOrgName
                            };
                        }
                        else if (catalog == "mydoc")
                        {
                            // mydoc rows take lastchecktime from the applydate alias, and their
                            // matter text omits the org and the creator.
                            rows2 = new VelnoNor.Models.MyDocRows()
                            {
                                flag = flag,
                                isreturn = needApprove,
                                billcode = billCode,
                                doctype = doctype,
                                showname = showname,
                                checkdocid = checkDocId,
                                doccreateid = doccreateid,
                                docstatus = nod,
                                doctablename = doctablename,
                                documentid = documentid,
                                lastchecktime = Convert.ToDateTime(r["applydate"]).ToString("yyyy-MM-dd"),
                                matter = "于" + createtime + "发起" + caseName,
                                nodeid = nodeId,
                                nodetype = Convert.ToString(r["nodetype"]),
                                id = id,
                                doccreatetime = createtime,
                                timeout = timeout,
                                urge = urge,
                                payContract = needApplyIncome,
                                receiveContract = needRecIncome,
                                nullContract = needCheckIncome,
                                applyOrgName = applyOrgName,

                                totalAmount=Convert.ToString(r["totalAmount"]),
                                ICanCheck=Convert.ToInt32(r["ICanCheck"])>0
                            };
                        }
                        else if (catalog == "all")
                        {
                            // all rows carry the approval record's checkresult and node name.
                            string applyAmountString = Convert.ToString(r["applyamount"]);
                            string payAmountString = Convert.ToString(r["payamount"]);
                            rows2 = new VelnoNor.Models.FinishRows()
                            {
                                flag = flag,
                                billcode = billCode,
                                doctype = doctype,
                                showname = showname,
                                checkdocid = checkDocId,
                                doccreateid = doccreateid,
                                docstatus = nod,
                                doctablename = doctablename,
                                documentid = documentid,
                                createdate = createtime,
                                matter = "由【" + r["ApplyOrgName"].ToString() + "】【" + r["doccreatename"].ToString() + "】于" + createtime + "发起" + caseName,
                                nodeid = nodeId,
                                id = id,
                                applydate = Convert.ToDateTime(r["applydate"]).ToString("yyyy-MM-dd HH:mm:ss"),
                                checkresult = r["checkresult"].ToString(),
                                createuser = r["createuser"].ToString(),
                                timeout = timeout,
                                urge = urge,
                                nodename = r["nodename"].ToString(),
                                applyamount = applyAmountString,
                                payamount = payAmountString,
                                payContract = needApplyIncome,
                                receiveContract = needRecIncome,
                                nullContract = needCheckIncome
                            };
                        }
                    }
                    // id numbers rows within the page, starting at 1.
                    listRows.Add(rows2);
                    id++;
                }
            }
            result.rows = listRows;
            result.message = "成功";
            result.success = true;
            return result;
        }

        /// <summary>
        /// Searches documents of one type by joining ad_checkdoc to that type's main card table,
        /// its node and its extension data, paged on row_number in the default dialect.
        /// </summary>
        [HttpGet]
        [HttpPost]
        public jqGridData GetDocSearch([System.Web.Http.FromUri] string doctype,
            [System.Web.Http.FromUri] string docstatus,
            [System.Web.Http.FromUri] string jbr,
            [System.Web.Http.FromUri] string billcode,
            [System.Web.Http.FromUri] string setime,
            [System.Web.Http.FromUri] int page = 1,
            [System.Web.Http.FromUri] int rows = 15, 
            [System.Web.Http.FromUri] string sord = "desc", 
            [System.Web.Http.FromUri] string sidx = "")
        {
            // The card table comes from the receipt type of doctype, through its main part sheet.
            SelvaNo.Base.PanReceiptType receiptType = RunServerFunctionObject.CardFunction.GetReceiptTypeByDocType(doctype);
            string totalName = receiptType.Sheet.GetMainPartSheet().Card.Name;
            jqGridData result = new jqGridData();
            string where = " ";
            int count = 0;
            string sidxTL = SqlIdentifier(sidx) + " " + SqlIdentifier(sord);
            List<VelnoNor.Models.rows> listRows = new List<VelnoNor.Models.rows>();
            VelnoNor.Models.rows rows2 = null;
            // b.* brings every column of the card table, so IsVoucher and VoucherNo exist only
            // when that card defines them.
            string listSql = string.Format("select row_number() over(order by " + sidxTL +") as number, a.id cid,a.doctype,a.doccreatetime,a.documentid,b.*,c.docstatus,d.ApplyUserName,d.ApplyAmount mApplyAmount,d.PayAmount,d.Cause from ad_checkdoc a," + totalName + " b,ad_node c,ZS_EXT_DOCDATA d  where a.id=d.CheckDocID and a.documentid=b.id and a.nextnode_xid=c.id and a.doctype='" + SqlText(doctype) + "'");

            //查询条件
            if (!string.IsNullOrEmpty(docstatus))
            {
                where += " and c.docstatus='" + SqlText(docstatus) + "'";
            }
            if (!string.IsNullOrEmpty(billcode))
            {
                where += " and b.billcode like '%" + SqlText(billcode) + "%'";
            }
            if (!string.IsNullOrEmpty(jbr))
            {
                where += " and d.ApplyUserName like '%" + SqlText(jbr) + "%'";
            }
            if (!string.IsNullOrEmpty(setime))
            {
                // setime holds two days separated by ~ and is compared inclusively on
                // doccreatetime's yyyy-mm-dd text.
                string[] list = SqlText(setime).Replace(" ", "").Split('~');
                where += " and convert(varchar(20),a.doccreatetime,23)>='" + list[0] + "' and convert(varchar(20),a.doccreatetime,23) <='" + list[1] + "'";
            }
            // The count shares the join, the type filter and the where suffix with the list.
            string countSql = string.Format(@"select count(1) from ad_checkdoc a," + totalName + " b,ad_node c,ZS_EXT_DOCDATA d where a.id=d.CheckDocID and a.documentid=b.id and a.nextnode_xid=c.id and a.doctype='" + SqlText(doctype) + "' " + where + " ");
            listSql = string.Format("select top {0} *  from ({1} {2} )temp where number>{3} order by number asc", rows, listSql, where, (page - 1) * rows);
            DataTable dtCount = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, countSql.Replace(Environment.NewLine, " ")).Tables[0];
            count = Convert.ToInt32(dtCount.Rows[0][0]);

            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, listSql.Replace(Environment.NewLine, " ")).Tables[0];
            if (dt.Rows != null && dt.Rows.Count > 0)
            {
                int pagesCount = count / rows + (count % rows > 0 ? 1 : 0);
                int id = 1;
                foreach (DataRow r in dt.Rows)
                {
                    result.page = page;
                    result.total = pagesCount;
                    result.records = count;
                    string doctypeString = Convert.ToString(r["doctype"]);
                    string documentId = Convert.ToString(r["documentid"]);
                    string dociCreattime = Convert.ToString(r["doccreatetime"]);
                    string dociBillCode = Convert.ToString(r["billcode"]);
                    string dociStatus = Convert.ToString(r["docstatus"]);
                    string isVoucher = "";
                    string voucherno = "";
                    // Inside a try because not every card table has these columns; a missing
                    // column leaves both values empty.
                    try
                    {
                        isVoucher = Convert.ToString(r["IsVoucher"]) == "Y" ? "是" : "否";
                        voucherno = Convert.ToString(r["VoucherNo"]);
                    }
                    catch (Exception)
                    {
                    }
                    string doccreatename = Convert.ToString(r["ApplyUserName"]);

                    string applyAmountString = Convert.ToString(r["mApplyAmount"]);
                    string payAmountString = Convert.ToString(r["PayAmount"]);
                    string cause = Convert.ToString(r["Cause"]);
                    // The row id is the ad_checkdoc id (cid), not a position counter.
                    int a = int.Parse(r["cid"].ToString());

                    rows2 = new VelnoNor.Models.WaitingRows()
                    {
                        docstatus = dociStatus,
                        billcode = dociBillCode,
                        doctype = doctypeString,
                        documentid = documentId,
                        createuser = doccreatename,
                        applyamount = applyAmountString,
                        payamount = payAmountString,
                        matter = cause,
                        id = a,
                        IsVoucher = isVoucher,
                        VoucherNo = voucherno,
                        doccreatetime = dociCreattime,
                       

                    };
                    listRows.Add(rows2);
                    id++;
                }
            }
            result.rows = listRows;
            result.message = "成功";
            result.success = true;
            return result;
        }


        /// <summary>
        /// Searches documents of every type under one menu tree node.
        /// </summary>
        [HttpGet]
        [HttpPost]
        public jqGridData GetDocSearch2([System.Web.Http.FromUri] string doctypeid,
            [System.Web.Http.FromUri] string jbr,
            [System.Web.Http.FromUri] string billcode,
            [System.Web.Http.FromUri] string setime,
            [System.Web.Http.FromUri] int page = 1,
            [System.Web.Http.FromUri] int rows = 15,
            [System.Web.Http.FromUri] string sord = "desc",
            [System.Web.Http.FromUri] string sidx = "")
        {

            // Finds the children of the tree node whose RECORDID is doctypeid and turns each
            // child's doctype into an a.doctype='x' term.
            string typeNameSql = "select * from AD_MENUTREE a,MENUTREE_node b where a.id = b.RECORDID and b.PARENTID = (select id from MENUTREE_node where RECORDID = " + SqlNumber(doctypeid) + ")";
            DataTable dtTyeName = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, typeNameSql).Tables[0];
            string[] typeNames = new string[dtTyeName.Rows.Count];
            for (int i = 0; i < dtTyeName.Rows.Count; i++)
            {
                typeNames[i] = "a.doctype='" + dtTyeName.Rows[i]["doctype"].ToString() + "'";
            }


            // The terms are OR-ed inside parentheses, so one child gives a.doctype='x' and two
            // give a.doctype='x' or a.doctype='y'.
            string s1 = string.Join(" or ", typeNames);
            jqGridData result = new jqGridData();
            string where = " ";
            int count = 0;
            string sidxTL = SqlIdentifier(sidx) + " " + SqlIdentifier(sord);
            List<VelnoNor.Models.rows> listRows = new List<VelnoNor.Models.rows>();
            VelnoNor.Models.rows rows2 = null;
            // The bill code comes from the extension data, so no card table join is needed.
            string listSql = string.Format("select row_number() over(order by " + sidxTL + ") as number, a.id cid,a.doctype,a.doccreatetime,a.documentid,d.billcode,c.docstatus,d.ApplyUserName,d.ApplyAmount mApplyAmount,d.PayAmount,d.Cause from ad_checkdoc a,ad_node c,ZS_EXT_DOCDATA d  where a.id=d.CheckDocID and a.nextnode_xid=c.id and (" + s1 + ") ");

            //查询条件
           
            if (!string.IsNullOrEmpty(billcode))
            {
                where = where + " and d.billcode like '%" + SqlText(billcode) + "%'";
            }
            if (!string.IsNullOrEmpty(jbr))
            {
                where = where + " and d.ApplyUserName like '%" + SqlText(jbr) + "%'";
            }
            if (!string.IsNullOrEmpty(setime))
            {
                string[] list = SqlText(setime).Replace(" ", "").Split('~');
                where = where + " and convert(varchar(20),a.doccreatetime,23)>='" + list[0] + "' and convert(varchar(20),a.doccreatetime,23) <='" + list[1] + "'";
            }
            string countSql = string.Format(@"select count(1) from ad_checkdoc a,ad_node c,ZS_EXT_DOCDATA d where a.id=d.CheckDocID and a.nextnode_xid=c.id and (" + s1 + ") " + where + " ");
            listSql = string.Format("select top {0} *  from ({1} {2} )temp where number>{3} order by number asc", rows, listSql, where, (page - 1) * rows);
            DataTable dtCount = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, countSql.Replace(Environment.NewLine, " ")).Tables[0];
            count = Convert.ToInt32(dtCount.Rows[0][0]);

            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, listSql.Replace(Environment.NewLine, " ")).Tables[0];
            if (dt.Rows != null && dt.Rows.Count > 0)
            {
                int id = 1;
                foreach (DataRow r in dt.Rows)
                {
                    
                    string doctypeString = Convert.ToString(r["doctype"]);
                    string documentId = Convert.ToString(r["documentid"]);
                    string dociCreattime = Convert.ToString(r["doccreatetime"]);
                    string dociBillCode = Convert.ToString(r["billcode"]);
                    string dociStatus = Convert.ToString(r["docstatus"]);
                    string isVoucher = "";
                    string voucherno = "";
                    try
                    {
                        isVoucher = Convert.ToString(r["IsVoucher"]) == "Y" ? "是" : "否";
                        voucherno = Convert.ToString(r["VoucherNo"]);
                    }
                    catch (Exception)
                    {
                    }
                    string doccreatename = Convert.ToString(r["ApplyUserName"]);

                    string applyAmountString = Convert.ToString(r["mApplyAmount"]);
                    string payAmountString = Convert.ToString(r["PayAmount"]);
                    string cause = Convert.ToString(r["Cause"]);
                    int a = int.Parse(r["cid"].ToString());

                    rows2 = new VelnoNor.Models.WaitingRows()
                    {
                        docstatus = dociStatus,
                        billcode = dociBillCode,
                        doctype = doctypeString,
                        documentid = documentId,
                        createuser = doccreatename,
                        applyamount = applyAmountString,
                        payamount = payAmountString,
                        matter = cause,
                        id = a,
                        IsVoucher = isVoucher,
                        VoucherNo = voucherno,
                        doccreatetime = dociCreattime,
                       

                    };
                    listRows.Add(rows2);
                    id++;
                }
            }
            // Paging values are set even when the page is empty, unlike GetDocSearch.
            int pagesCount = count / rows + (count % rows > 0 ? 1 : 0);
            result.page = page;
            result.total = pagesCount;
            result.records = count;
            result.rows = listRows;
            result.message = "成功";
            result.success = true;
            return result;
        }
        
        /// <summary>
        /// Lists in-flow documents without user scoping, one row per ad_checkuser recipient, with
        /// optional type, date, creator and recipient filters. Return flag, bill code, cause and
        /// next node are computed per row.
        /// </summary>
        [HttpGet]
        [HttpPost]
        public jqGridData GetFlow([System.Web.Http.FromUri] string doctype = "", [System.Web.Http.FromUri] string doctypeid = "", [System.Web.Http.FromUri] string createuser = ""
            , [System.Web.Http.FromUri] string dtrange = "", [System.Web.Http.FromUri] string nodePeo = "", [System.Web.Http.FromUri] int page = 1, [System.Web.Http.FromUri] int rows = 15, [System.Web.Http.FromUri] string sord = "desc", [System.Web.Http.FromUri] string sidx = "")
        {
            jqGridData result = new jqGridData();
            string sql = "";
            string where = " where 1=1 ";
            int count = 0;
            string docTable="";
            if (!string.IsNullOrWhiteSpace(doctype)) { 
                // A known doctype also resolves its main card table, which is joined below.
                SelvaNo.Base.PanReceiptType recepitType=SelvaNo.PanRoleStructure.GetDocType(doctype);
                if (recepitType != null) { 
                    docTable=recepitType.Sheet.GetMainPartSheet().Card.Name;
                }
            }

            string sidxTL = SqlIdentifier(sidx) + " " + SqlIdentifier(sord);
            List<VelnoNor.Models.rows> listRows = new List<VelnoNor.Models.rows>();
            VelnoNor.Models.rows rows2 = null;

            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // The doc subquery is closed here, so the extra joins and the where are appended
                // after it.
                sql = string.Format(
                          @"select row_number() over(order by doc.{0}) as ""number"",doc.* from (select d.doctablename, d.id as id, d.documentid,d.nextnode_xid as         nodeid,n.id as nid
                        ,(select isapproved from (select isapproved,SHEETPOINTER_XID from ad_checkinfo order by approvedtime desc) where SHEETPOINTER_XID=d.id and rownum <= 1) as returnflag,
                        doctype,(select name from d_user where id=d.createbyusername_xid) as doccreatename,d.createbyusername_xid as doccreateid,
                        to_char(d.doccreatetime, 'yyyy-mm-dd') as doccreatetime,
                        n.docstatus,to_char(d.lastchecktime, 'yyyy-mm-dd') as lastchecktime,n.IsAssign as isassign,n.isneedca as isneedca,n.nodetype,
                        d.timeoutdays,d.isurge,u.touser_xid touser
                        ,u.DOCFLAG
                        from ad_node n left join ad_checkdoc d
                        on n.id=d.nextnode_xid left join ad_checkuser u
                        on u.checkdocid_xid=d.id 
                         )doc", sidxTL);
            }
            else
            {
                sql = string.Format(@"select row_number() over(order by doc.{0}) as number,doc.* from (select d.doctablename, d.id as id, d.documentid,d.nextnode_xid as nodeid,n.id as nid
,(select top 1 isapproved from ad_checkinfo ci where ci.SHEETPOINTER_XID=d.id order by ci.approvedtime desc) as returnflag,
doctype,(select name from d_user where id=d.createbyusername_xid) as doccreatename,d.createbyusername_xid as doccreateid,
convert(varchar(20), d.doccreatetime, 23) as doccreatetime,
n.docstatus,convert(varchar(20), d.lastchecktime, 23) as lastchecktime,n.IsAssign as isassign,n.isneedca as isneedca,n.nodetype,
d.timeoutdays,d.isurge,u.touser_xid touser
,u.DOCFLAG
from ad_node n left join ad_checkdoc d
on n.id=d.nextnode_xid left join ad_checkuser u
on u.checkdocid_xid=d.id 
 )doc ", sidxTL);
            }
            
            if (!string.IsNullOrEmpty(docTable))
            {
                // Joins the document's card table and restricts rows to that doctype.
                sql += string.Format(" left join {0} doctable on doc.documentid=doctable.id ",docTable);
                where += " and doc.doctype='"+SqlText(doctype)+"'";
            }

            if (!string.IsNullOrEmpty(dtrange))
            {
                string[] list = SqlText(dtrange).Replace(" ", "").ToLower().Split('~');
                string txt2 = " and convert(varchar(20),doc.lastchecktime,23)>='" + list[0] + "' and convert(varchar(20),doc.lastchecktime,23) <='" + list[1] + "'"; ;
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    txt2 = " and to_char(doc.lastchecktime,'yyyy-mm-dd')>='" + list[0] + "' and to_char(doc.lastchecktime,'yyyy-mm-dd') <='" + list[1] + "'";
                }
                where += txt2;
            }

            if (!string.IsNullOrEmpty(createuser))
            {
                // These joins exist only to filter by the creator's name or by the current
                // recipient's name.
                sql += " left join d_user docuser on doc.doccreateid=docuser.id ";
                where += string.Format(" and docuser.name like '%{0}%' ",SqlText(createuser));
            }

            if (!string.IsNullOrEmpty(nodePeo))
            {
                sql += " left join d_user nodeuser on doc.touser=nodeuser.id ";
                where += string.Format(" and nodeuser.name like '%{0}%' ", SqlText(nodePeo));
            }

            // The count loads every matching row and uses Rows.Count, instead of running a count
            // query.
            string sqlCount = string.Format("select * from ({0} {1}) temp ",sql,where);
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sql = string.Format("select * from(select * from ({1} {2} ) temp where \"number\">{3} order by \"number\" asc) where rownum <= {0}", rows, sql, where, (page - 1) * rows);
            }
            else
            {
                sql = string.Format("select top {0} *  from ({1} {2} )temp where number>{3} order by number asc", rows, sql, where, (page - 1) * rows);
            }
            count = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlCount).Tables[0].Rows.Count;

            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            if (dt.Rows != null && dt.Rows.Count > 0)
            {
                int pagesCount = count / rows + (count % rows > 0 ? 1 : 0);
                int id = 1;
                result.page = page;
                result.total = pagesCount;
                result.records = count;
                foreach (DataRow r in dt.Rows)
                {
                    string checkDocId=r["id"].ToString();
                    string nodeId=r["nodeid"].ToString();
                    doctype=r["doctype"].ToString();
                    string doctable=r["doctablename"].ToString();
                    string documentid=r["documentid"].ToString();
                    string creatorId = r["doccreateid"].ToString();
                    // The flag comes from this recipient row's DOCFLAG, not from the current user.
                    bool flag = r["DOCFLAG"].ToString().Equals("Y");
                    // Each row runs further queries for the return state, the bill code, the cause
                    // and the next node.
                    bool isReturn=GetReturn(checkDocId);
                    string billcode = GetBillCode(doctable, documentid);

                    string caseName = GetExpressionValue(doctype, doctable, documentid);

                    bool timeout = false;
                    bool urge = false;
                    if (!string.IsNullOrWhiteSpace(r["timeoutdays"].ToString()) && int.Parse(r["timeoutdays"].ToString()) > 0)
                    {
                        timeout = true;
                    }
                    if (!string.IsNullOrWhiteSpace(r["isurge"].ToString()) && r["isurge"].ToString() == "Y")
                    {
                        urge = true;
                    }
                    bool isassign = r["isassign"].ToString() == "Y";//是否指定了审批人
                    bool isneedca = r["isneedca"].ToString() == "Y";//是否需要CA验证
                    Tuple<string, string> nextNodeAndApprover = GetNextNodeAndApprover(doctype, checkDocId,nodeId);
                    rows2 = new VelnoNor.Models.WaitingRows()
                    {
                        flag=flag,
                        isreturn = isReturn,
                        approver = nextNodeAndApprover.Item2,
                        nextnode = nextNodeAndApprover.Item1,
                        billcode = billcode,
                        doctype = doctype,
                        checkdocid = checkDocId,
                        doccreateid = creatorId,
                        docstatus =  r["docstatus"].ToString(),
                        doctablename = doctable,
                        documentid =  documentid,
                        isassign = isassign,
                        isneedca = isneedca,
                        lastchecktime =  Convert.ToDateTime(r["lastchecktime"]).ToString("yyyy-MM-dd"),
                        matter = "由【" +  r["doccreatename"].ToString() + "】于" +  Convert.ToDateTime(r["doccreatetime"]).ToString("yyyy-MM-dd") + "发起" + (!string.IsNullOrWhiteSpace(caseName)?"："+caseName:""),
                        nodeid = nodeId,
                        nodetype =  r["nodetype"].ToString(),
                        id = id,
                        timeout = timeout,
                        urge = urge
                    };
                    listRows.Add(rows2);
                    id++;
                }
            }
            result.rows = listRows;
            result.message = "成功";
            result.success = true;
            return result;
        }
        /// <summary>
        /// Builds the cause text from the expression configured for the doctype in RATE_BILLPREFIX.
        /// It returns an empty string when none is configured, a fixed error text when the document
        /// row is missing, and the exception message on any failure, so errors show up as the
        /// displayed value.
        /// </summary>
        private string GetExpressionValue(string docType,string tableName,string documentId) {
            string causeWord = "";
            try
            {
                string expressionSql = string.Format(@"select CustomizedExpression as expression,CUSTOMIZEDEXPRESSIONPSM as psm, CustomizedExpressionParam as para 
                                        from RATE_BILLPREFIX a left join AD_MENUTREE b on a.TYPENAME_XID=b.ID 
                                        where b.DOCTYPE='{0}'", docType);
                DataTable expTable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, expressionSql).Tables[0];
                if (expTable != null && expTable.Rows.Count > 0)
                {
                    DataRow expRow = expTable.Rows[0];
                    // Only the first configured row is used, and only when its expression is not
                    // blank.
                    if (expRow != null && expRow["expression"] != null && !string.IsNullOrWhiteSpace(expRow["expression"].ToString()))
                    {
                        // Loads the whole document row as a table for the expression evaluator.
                        DataTable expDataTable = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, string.Format("select * from {0} where id={1}",tableName,documentId)).Tables[0];
                        if (expDataTable != null && expDataTable.Rows.Count > 0)
                        {
                            try
                            {
                                // The evaluator gets the row, the psm text and the raw para value.
                                causeWord = RunServerFunctionObject.DBFunction.GetExpressionValue(expDataTable, expRow["psm"].ToString(), expRow["para"]);
                            }
                            catch (Exception ext)
                            {
                                causeWord = ext.Message;
                            }
                        }
                        else {
                            return "错误:未找到当前单据记录信息";
                        }
                    }
                }
                return causeWord;
            }
            catch (Exception ext)
            {
                causeWord = ext.Message;
            }
            return causeWord;
        }

        /// <summary>
        /// Reads billcode from the document's table. The direct string cast throws
        /// InvalidCastException when the value is DBNull or not a string.
        /// </summary>
        private string GetBillCode(string tableName,string documentId)
        {
            return (string)RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, string.Format("select billcode from {0} where id={1}", tableName,documentId));
        }
        /// <summary>
        /// True when the document's latest ad_checkinfo entry has isapproved N. No entries give an
        /// empty string and false.
        /// </summary>
        private bool GetReturn(string checkDocId) { 
            string returnSql=string.Format("select top 1 isapproved from ad_checkinfo where SHEETPOINTER_XID ={0} order by approvedtime desc", checkDocId);
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                returnSql = string.Format("select * from (select isapproved from ad_checkinfo where SHEETPOINTER_XID ={0} order by approvedtime desc) where rownum <= 1", checkDocId);
            }
            string isReturn = Convert.ToString(RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, returnSql));
            return isReturn == "N" ? true : false;
        }

        /// <summary>
        /// Returns the next node's name and the approvers' text. On an exception, the node name
        /// found so far is kept and the exception message takes the approver slot.
        /// </summary>
        private Tuple<string, string> GetNextNodeAndApprover(string docType,string checkDocId, string nodeId) {
            string currentApp = "";
            string approverlist = "";
            try
            {
                AD_NODE node = (AD_NODE)RunServerFunctionObject.DBFunction.Select("AD_NODE", Convert.ToDecimal(nodeId));
                DataTable dtNextNode = GetNextNodeInfo(docType, checkDocId,nodeId.ToString());

                if (dtNextNode != null && dtNextNode.Rows != null && dtNextNode.Rows.Count > 0)
                {
                    DataRow drCurrNode = dtNextNode.Rows[0];
                    currentApp = drCurrNode["NodeName"].ToString();
                    // IsAssign is read from the current node here, while GetApproveTitleInfo reads
                    // it from the next node's row.
                    if (node!=null && node.IsAssign == "Y")
                    {
                        approverlist = "指定审批人";
                    }
                    else
                    {
                        List<String> approverList = null;
                        // Approver ids are resolved and joined with semicolons, the same way as in
                        // GetApproveTitleInfo.
                        List<string> checker = RunServerFunctionObject.WorkFlowFunction.GetChecker(checkDocId, drCurrNode["id"].ToString());
                        if (checker != null && checker.Count > 0)
                        {
                            approverList = new List<string>();

                            checker.ForEach((f) =>
                            {
                                D_USER approver = (D_USER)RunServerFunctionObject.DBFunction.Select("D_User", Convert.ToDecimal(f));
                                if (approver != null)
                                {
                                    approverList.Add(approver.Name);
                                }
                            });
                            approverlist = string.Join(";", approverList);
                        }
                    }
                }
                return new Tuple<string, string>(currentApp, approverlist);
            }
            catch (Exception ext)
            {
                return new Tuple<string, string>(currentApp, ext.Message);
            }
        }
        /// <summary>
        /// Finds the next node from the current one. An unknown doctype returns null.
        /// </summary>
        private DataTable GetNextNodeInfo(string doctype, string checkDocId , string nodeId)
        {
            DataTable dtResult = null;
            SelvaNo.Base.PanReceiptType docType = SelvaNo.PanRoleStructure.GetDocType(doctype);
            if (docType == null)
            {
                return dtResult;
            }
            string cardName = docType.Sheet.GetMainPartSheet().Card.Name;
            // Loads the outgoing ad_condition edges of the document's workflow that start at
            // nodeId.
            string sqlSide = @"select con.id as sideid, con.conditionpim,con.conditionpsm,con.ConditionParameters,con.nodeto_xid,doc.documentid as DocumentId,doc.doctype as DocType from ad_checkdoc doc,ad_condition con where doc.workflow_xid=con.sheetpointer_xid  and doc.id="+checkDocId+" and con.nodefrom_xid ="+nodeId;

            DataTable dtResults = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlSide).Tables[0];
            // Rows[0] throws IndexOutOfRangeException when the node has no outgoing edge.
            string current_doctype = (string)dtResults.Rows[0]["DocType"];
            string documentId = dtResults.Rows[0]["DocumentId"].ToString();
            string nextnode = "";
            // An edge with a condition is taken, ending the loop, only when it evaluates true. An
            // edge without one sets nextnode but the loop continues. For edges [A plain, B false,
            // C plain] the result is C; a later true condition overrides an earlier plain edge.
            foreach (DataRow dr in dtResults.Rows)
            {
                if (dr["conditionpim"] != null && dr["conditionpim"] != DBNull.Value && dr["conditionpim"].ToString() != "")
                {
                    string sideExpression = (string)dr["conditionpim"];
                    bool exprValue = GetSideExpressionResult(sideExpression, current_doctype, cardName, checkDocId,documentId, nodeId);
                    if (exprValue)
                    {
                        nextnode = dr["nodeto_xid"].ToString();
                    break;
                    }
                }
                else
                {
                    nextnode = dr["nodeto_xid"].ToString();
                }
            }
              
            // No qualifying edge gives null, which callers treat as no next node.
            if (nextnode == "")
            {
                return dtResult;
            }
            else
            {
                // Returns the AD_Node card row of the chosen node; callers read NodeName, id and
                // IsAssign from it.
                dtResult = RunServerFunctionObject.DBFunction.GetCardData("AD_Node", decimal.Parse(nextnode));
                return dtResult;
            }
        }
        /// <summary>
        /// Evaluates one edge expression as a Sql-type expression. It passes the session user and
        /// role parameters, CurrentDocType and the document's field values. A failed run throws
        /// with the error and the expression text. The (bool) cast expects the expression to yield
        /// a boolean.
        /// </summary>
        private bool GetSideExpressionResult(string sideExpression, string docType,string cardName, string checkDocId, string documentId, string nodeId)
        {
            FieldToValueCollection _FieldToValueCollection = GetFieldToValueCollection(cardName, documentId); 
            object _Result = false;
            string _ErrorMessage = "";
            PanExpressionValueType _ResultValueType = PanExpressionValueType.BOOLEAN;
            ExpressionRunParameterCollection _RunParameterCollection = new ExpressionRunParameterCollection();
            _RunParameterCollection.InitializeCommonParametersByCnName(RunServerFunctionObject.UserSession.User, decimal.Parse(RunServerFunctionObject.UserSession.UserID), RunServerFunctionObject.UserSession.UserName, RunServerFunctionObject.UserSession.RoleCode, decimal.Parse(RunServerFunctionObject.UserSession.RoleID), RunServerFunctionObject.UserSession.RoleName, null, docType, "");
            _RunParameterCollection.Add(new ExpressionRunParameter("CurrentDocType", PanExpressionValueType.STRING, docType));
            bool _IsOK = RunServerFunctionObject.SystemFunction.RunServerExpression(sideExpression, _RunParameterCollection, _FieldToValueCollection, PanExpressionRunType.Sql, "",
                docType, cardName, decimal.Parse(documentId), decimal.Parse(checkDocId), ref _Result, ref _ResultValueType, ref _ErrorMessage);
            if (_IsOK)
                return (bool)_Result;
            else
                throw new Exception("运行边表达式错误" + _ErrorMessage + "\r\nSide Expression = " + sideExpression + ".");
        }

        /// <summary>
        /// Maps each card field to a typed value keyed by its description: Text as STRING; Number,
        /// Date, UserId, Attacher and Pixel as NUMBER; Bool as true for Y or y; Memo as TIME;
        /// Binary as BINARY. Other types are skipped. Rows[0] throws when the document row is
        /// missing.
        /// </summary>
        private FieldToValueCollection GetFieldToValueCollection(string cardName, string documentId)
        {
            decimal _Id = decimal.Parse(documentId);
            DataTable _Document = RunServerFunctionObject.DBFunction.GetCardData(cardName, _Id);
            SelvaNo.Base.PanCard _Card = SelvaNo.PanCardStructure.GetCardByName(cardName);
            FieldToValueCollection _FieldToValueCollection = new FieldToValueCollection(_Card.Description);
            DataRow _DocumentRow = _Document.Rows[0];
            foreach (SelvaNo.Base.PanCardField _CF in _Card.CardFields)
            {
                string _CFObjectCN = null;
                
                _CFObjectCN = AlveLix.TransferValue.ToString(AlveLix.TransferValueType.前台展现到DataSet, _DocumentRow[_CF.Name]);
                
                switch (_CF.Type)
                {
                    case SelvaNo.Base.PanCardFieldType.Text:
                        _FieldToValueCollection.Add(new FieldToValue(_CF.Description, PanExpressionValueType.STRING, _CFObjectCN));
                        break;
                    case SelvaNo.Base.PanCardFieldType.Number:
                    case SelvaNo.Base.PanCardFieldType.Date:
                    case SelvaNo.Base.PanCardFieldType.UserId:
                    case SelvaNo.Base.PanCardFieldType.Attacher:
                    case SelvaNo.Base.PanCardFieldType.Pixel:
                        _FieldToValueCollection.Add(new FieldToValue(_CF.Description, PanExpressionValueType.NUMBER, _CFObjectCN));
                        break;
                    case SelvaNo.Base.PanCardFieldType.Bool:
                        _FieldToValueCollection.Add(new FieldToValue(_CF.Description, PanExpressionValueType.BOOLEAN, _CFObjectCN == "Y" || _CFObjectCN == "y"));
                        break;
                    case SelvaNo.Base.PanCardFieldType.Memo:
                        _FieldToValueCollection.Add(new FieldToValue(_CF.Description, PanExpressionValueType.TIME, _CFObjectCN));
                        break;
                    case SelvaNo.Base.PanCardFieldType.Binary:
                        _FieldToValueCollection.Add(new FieldToValue(_CF.Description, PanExpressionValueType.BINARY, _CFObjectCN));
                        break;
                }

                // Fields with both a DependentField and a ValueSet also expose their _xID column
                // as a NUMBER under description plus "_xID", so expressions can test the stored
                // id.
                if (_CF.DependentField != null && _CF.ValueSet != null)
                {
                    string _CFOID = _CF.Name + "_xID";

                    string _CFObjectID = AlveLix.TransferValue.ToString(AlveLix.TransferValueType.前台展现到DataSet, _DocumentRow[_CFOID]);
                    _FieldToValueCollection.Add(new FieldToValue(_CF.Description + "_xID", PanExpressionValueType.NUMBER, _CFObjectID));
                }
            }
            return _FieldToValueCollection;
        }
        /// <summary>
        /// 获取性别列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public R GetSexEnum()
        {
            // Returns the value lines of the parameter named 性别, as value name and id pairs.
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select l.valuename,l.id from d_parameter_line l ,d_parameter t where l.sheetpointer_xid=t.id and t.parametername = '性别'").Tables[0];
            return R.Success(DataTableToClient(dt));
        }
        /// <summary>
        /// 管理员查询待办（首页）
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [HttpPost]
        public jqGridData AdminDesktop([System.Web.Http.FromUri] int page = 1,
            [System.Web.Http.FromUri] int rows = 15, [System.Web.Http.FromUri] string wkstatus = "")
        {
            // Admin view of every in-flow document regardless of recipient, one row per
            // ad_checkuser row, ordered by creator name descending and paged. wkstatus is the only
            // filter.
            jqGridData result = new jqGridData();
            string sql = "";
            string sqlCount = "";
            string where = " where 1=1 ";
            int count = 0;
            List<VelnoNor.Models.rows> listRows = new List<VelnoNor.Models.rows>();
            VelnoNor.Models.rows rows2 = null;

            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                // The inner select is left open, and the where suffix below closes it with ")doc".
                sql = @"select row_number() over(order by doc.doccreatename desc) as ""number"", doc.*
                      from (select d.doctablename,
                                   d.id as id,
                                   d.documentid,
                                   d.nextnode_xid as nodeid,
                                   n.id as nid,
                                   doctype,
                                   m.applyusername as doccreatename,
                                   d.createbyusername_xid as doccreateid,
                                   to_char(d.doccreatetime, 'yyyy-mm-dd') as doccreatetime,
                                   n.docstatus,
                                   to_char(d.lastchecktime, 'yyyy-mm-dd') as lastchecktime,
                                   n.IsAssign as isassign,
                                   n.isneedca as isneedca,
                                   n.nodetype,
                                   d.timeoutdays,
                                   d.isurge,m.isreturnedstart,m.cause,
                                   m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,
                                   m.applyamount,m.payamount 
                                   ,u.DOCFLAG,m.ApplyOrgName
                              from ad_node n
                              left join ad_checkdoc d
                                on n.id = d.nextnode_xid 
                              left join zs_ext_docdata m
                                on m.checkdocid=d.id
                              left join ad_checkuser u
                                on u.checkdocid_xid = d.id
                                 ";
            }
            else
            {
                sql = @"select row_number() over(order by doc.doccreatename desc) as number,doc.* from (select d.doctablename, d.id as id, d.documentid,d.nextnode_xid as nodeid,n.id as nid,
doctype,m.applyusername as doccreatename,d.createbyusername_xid as doccreateid,
convert(varchar(20), d.doccreatetime, 23) as doccreatetime,
n.docstatus,convert(varchar(20), d.lastchecktime, 23) as lastchecktime,n.IsAssign as isassign,n.isneedca as isneedca,n.nodetype,
d.timeoutdays,d.isurge,m.isreturnedstart,m.cause,m.nextnodename,m.nextnodecheckusernamelist,m.billcode,m.issubmit,m.checkstate,
m.applyamount,m.payamount 
,u.DOCFLAG,m.ApplyOrgName
from ad_node n left join ad_checkdoc d
on n.id=d.nextnode_xid left join zs_ext_docdata m
on m.checkdocid=d.id left join ad_checkuser u
on u.checkdocid_xid=d.id";
            }


            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sqlCount = @"select count(1) from (select d.id,d.documentid,d.doctype             
                    ,m.isreturnedstart as returnflag,
                    d.timeoutdays,d.isurge,d.createbyusername_xid as doccreateid
                    ,u.DOCFLAG as flag
                    from ad_node n left join ad_checkdoc d
                    on n.id=d.nextnode_xid left join zs_ext_docdata m
                    on m.checkdocid=d.id  left join ad_checkuser u
                    on u.checkdocid_xid=d.id";
            }
            else
            {
                sqlCount = @"select count(1) from (select d.id,d.documentid,d.doctype
,m.isreturnedstart as returnflag,
d.timeoutdays,d.isurge,d.createbyusername_xid as doccreateid
,u.DOCFLAG as flag
from ad_node n left
join ad_checkdoc d
on n.id = d.nextnode_xid left
join zs_ext_docdata m
on m.checkdocid = d.id left
join ad_checkuser u
on u.checkdocid_xid = d.id";
            }


            //查询条件
            if (!string.IsNullOrEmpty(wkstatus))
            {
                if (wkstatus == "制单")
                {
                    where += " and n.nodetype = 'Start' ";
                }
                else if (wkstatus == "结束")
                {
                    where += " and n.nodetype = 'End' ";
                }
                else if (wkstatus == "审批中")
                {
                    where += " and n.nodetype = 'Normal' ";
                }
            }


            where += " )doc ";
            // Same paging shell as GetDesktop: rows after (page - 1) * rows, at most rows rows.
            if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                sql = string.Format("select * from(select * from ({1} {2} )temp where \"number\">{3} order by \"number\" asc) where rownum <= {0}", rows, sql, where, (page - 1) * rows);
            }
            else
            {
                sql = string.Format("select top {0} *  from ({1} {2} )temp where number>{3} order by number asc", rows, sql,where, (page - 1) * rows);
            }
            sqlCount += where;
            DataTable dtCount = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sqlCount.Replace(Environment.NewLine, " ")).Tables[0];
            count = Convert.ToInt32(dtCount.Rows[0][0]);

            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql.Replace(Environment.NewLine, " ")).Tables[0];
            if (dt.Rows != null && dt.Rows.Count > 0)
            {
                int pagesCount = count / rows + (count % rows > 0 ? 1 : 0);
                int id = 1;
                foreach (DataRow r in dt.Rows)
                {

                    // Paging values are written on every row with the same numbers, so they are
                    // set only when the page has rows.
                    result.page = page;
                    result.total = pagesCount;
                    result.records = count;

                    string checkdocid = Convert.ToString(r["id"]);
                    string nodeId = Convert.ToString(r["nodeid"]);
                    string doctype = Convert.ToString(r["doctype"]);
                    string doctable = Convert.ToString(r["doctablename"]);
                    string documentid = Convert.ToString(r["documentid"]);
                    string creatorId = Convert.ToString(r["doccreateid"]);

                    string billcode = Convert.ToString(r["billcode"]);
                    string doccreatetimeObj = r["doccreatetime"].ToString();

                    string caseName = "";
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(r["cause"]))) {
                        caseName = "：" + Convert.ToString(r["cause"]);
                    }

                    string nextnode = Convert.ToString(r["nextnodename"]);
                    string nextCheckUsers = Convert.ToString(r["nextnodecheckusernamelist"]);
                    string nextDocStatus = Convert.ToString(r["docstatus"]);
                    string createtime = Convert.ToDateTime(doccreatetimeObj).ToString("yyyy-MM-dd");
                    bool timeout = false;
                    bool urge = false;
                    bool needApply = false;
                    bool needApplyIncome = false;
                    bool needRecIncome = false;
                    bool needCheckIncome = false;

                    if (!string.IsNullOrWhiteSpace(Convert.ToString(r["timeoutdays"])) && Convert.ToInt32(r["timeoutdays"]) > 0)
                    {
                        timeout = true;
                    }
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(r["isurge"])) && Convert.ToString(r["isurge"]) == "Y")
                    {
                        urge = true;
                    }
                    bool flag = r["DOCFLAG"].ToString().Equals("Y");
                    if (!string.IsNullOrWhiteSpace(Convert.ToString(r["isurge"])) && Convert.ToString(r["isurge"]) == "Y")
                    {
                        urge = true;
                    }
                    if (r["issubmit"].ToString() == "Y" && r["checkstate"].ToString() == "N")
                    {
                        needApply = true;
                    }
                    if (doctype == "合同审批")
                    {
                        // A document with no contract type makes ExecuteScalar return null and
                        // ToString throw, which leaves the action uncaught.
                        string typeCode = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select CTYPECODE from C_ContractType a,C_ContractApproval b where b.ContractType_xid=a.id and b.id=" + documentid + " ").ToString();
                        switch (typeCode)
                        {
                            case "WFY":
                                needCheckIncome = true;
                                break;
                            case "SKHT":
                                needRecIncome = true;
                                break;
                            default:
                                needApplyIncome = true;
                                break;
                        }
                    }
                    bool isassign = Convert.ToString(r["isassign"]) == "Y";
                    bool isneedca = Convert.ToString(r["isneedca"]) == "Y";
                    string applyAmountString = Convert.ToString(r["applyamount"]);
                    string payAmountString = Convert.ToString(r["payamount"]);

                    rows2 = new VelnoNor.Models.WaitingRows()
                    {
                        flag = flag,
                        isreturn = needApply,
                        approver = nextCheckUsers,
                        nextnode = nextnode,
                        billcode = billcode,
                        doctype = doctype,
                        checkdocid = checkdocid,
                        doccreateid = creatorId,
                        docstatus = nextDocStatus,
                        doctablename = doctable,
                        documentid = documentid,
                        isassign = isassign,
                        isneedca = isneedca,
                        lastchecktime = Convert.ToDateTime(r["lastchecktime"]).ToString("yyyy-MM-dd"),
                        matter = "由【" + r["ApplyOrgName"].ToString() + "】【" + Convert.ToString(r["doccreatename"]) + "】于" + createtime + "发起" + caseName,
                        nodeid = nodeId,
                        nodetype = Convert.ToString(r["nodetype"]),
                        id = id,
                        timeout = timeout,
                        createuser = Convert.ToString(r["doccreatename"]),
                        urge = urge,
                        applyamount = string.IsNullOrEmpty(applyAmountString) ? applyAmountString : Convert.ToDecimal(applyAmountString).ToString("0.00"),
                        payamount = string.IsNullOrEmpty(payAmountString) ? payAmountString : Convert.ToDecimal(payAmountString).ToString("0.00"),
                        payContract = needApplyIncome,
                        receiveContract = needRecIncome,
                        nullContract = needCheckIncome
                    };

                    listRows.Add(rows2);
                    id++;
                }
            }

            result.rows = listRows;
            result.message = "成功";
            result.success = true;
            return result;
        }

        [HttpPost]
        public HybridDictionary CanShowBDA()
        {
            // Reports whether any of the user's roles has the menu item named 大数据分析 in
            // AD_ROLEMENU.
            HybridDictionary resultOut = new HybridDictionary();
            try
            {
                // A null RoleList throws here, and the catch then reports showBDA false.
                List<string> roles = RunServerFunctionObject.UserSession.RoleList.Select(s => s.RoleId).ToList();
                string rolesList= "";
                if (roles != null && roles.Count > 0) {
                    rolesList = string.Join(",", roles);
                }
                // With no role ids the IN list is empty, the query fails, and the catch also
                // yields false.
                string sql=string.Format(@"select distinct m.ITEMNAME from AD_ROLEMENU r left join ad_menuitem m
                                        on m.id = r.MENUITEMNAME_XID
                                        where r.rolename_xid in({0}) and  ITEMNAME='大数据分析'",rolesList);

                DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                resultOut.Add("success", true);
                resultOut.Add("message", "成功");
                resultOut.Add("showBDA", dt.Rows.Count > 0);
                return resultOut;
            }
            catch (Exception ext)
            {
                resultOut.Add("success", false);
                resultOut.Add("message", ext.Message);
                resultOut.Add("showBDA", false);
                return resultOut;
            }
        }

        /// <summary>
        /// 令牌识别日志
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary showOcrLog(JObject obj)
        {
            // Paged log of recognition and verification operations from AD_LOG joined to users, 15
            // rows per page, with a zero-based pageIndex.
            HybridDictionary resultOut = new HybridDictionary();
            List<HybridDictionary> lTable = new List<HybridDictionary>();
            try
            {
                obj = DecryptoParam(obj);
                JToken name;
                obj.TryGetValue("name", out name);

                JToken operation;
                obj.TryGetValue("operation", out operation);

                JToken goalCard;
                obj.TryGetValue("goalCard", out goalCard);

                JToken beginDate;
                obj.TryGetValue("beginDate", out beginDate);

                JToken endDate;
                obj.TryGetValue("endDate", out endDate);

                JToken pageIndex;
                obj.TryGetValue("pageIndex", out pageIndex);

                // All six keys must be present, because ToObject on a missing token throws; the
                // catch then returns only an error key.
                string name1 = name.ToObject<string>();//用户名
                string operation1 = operation.ToObject<string>();//操作类型
                string goalCard1 = goalCard.ToObject<string>();//成功
                string beginDate1 = beginDate.ToObject<string>();//操作开始时间
                string endDate1 = endDate.ToObject<string>();//操作结束时间
                string pageIndex1 = pageIndex.ToObject<string>();

                bool currentPageIndex = false;
                // A null or "0" pageIndex selects the first page and sets currentPageIndex true.
                if (pageIndex1 == null || pageIndex1 == "0")
                {
                    pageIndex1 = "0";
                    currentPageIndex = true;
                }
                string sql = "";
                string sqlCount = "select count(1) from AD_LOG l join D_USER u on l.USERID=u.ID where 1=1 ";
                string where = "";
                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = @"select u.name, l.ip, l.OPERATINGDATE, l.OPERATION, l.GOALCARD, l.OPERATIONDETAIL
                            from AD_LOG l join D_USER u on l.USERID = u.ID where 1 = 1";
                    // On Oracle the begin day is parsed as a date and the end value with a time
                    // mask, so the end bound can carry a time of day.
                    if (beginDate1 != "" && endDate1 != "")
                    {
                        where = where + " and (l.operatingdate between to_date('" + SqlText(beginDate1) + "', 'yyyy-MM-dd') and to_date('" + SqlText(endDate1) + "', 'yyyy-MM-dd HH24:mi:ss'))";
                    }
                }
                else
                {
                    sql = @"select u.name, l.ip, l.OPERATINGDATE, l.OPERATION, l.GOALCARD, l.OPERATIONDETAIL,row_number() over (order by OPERATINGDATE desc ) rowNum
                            from AD_LOG l join D_USER u on l.USERID=u.ID where 1=1 ";
                    if (beginDate1 != "" && endDate1 != "")
                    {
                        where = where + " and l.OPERATINGDATE >= '" + SqlText(beginDate1) + "' and l.OPERATINGDATE <= '" + SqlText(endDate1) + "'";   
                    }
                }

                // An empty operation or 全部 limits rows to 识别 and 验真; goalCard uses 成功 and 失败 in
                // the same way.
                if (operation1 != "" && operation1 != "全部")
                {
                    where = where + " and l.operation='" + SqlText(operation1) + "'";    
                }
                else {
                    where +="  and l.operation in ('识别', '验真')";
                }
                if (goalCard1 != "" && goalCard1 != "全部")
                {
                    where = where + " and l.goalCard='" + SqlText(goalCard1) + "'";
                }
                else
                {
                    where += "  and l.goalCard in ('成功', '失败')";
                }
                if (name1 != "")
                {
                    where = where + " and u.name like '%" + SqlText(name1) + "%'";
                }

                sql += where;
                sqlCount += where;


                if (RunServerFunctionObject.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    // pageIndex 2 keeps rownum <= 45, then rowno > 30, which gives rows 31 to 45.
                    sql = string.Format("select * from (select tt.*, rownum as rowno from ( {0} order by l.operatingdate desc) tt where rownum <= {1}) table_alias where table_alias.rowno > {2}"
                        , sql, ((int.Parse(pageIndex1) + 1) * 15), (int.Parse(pageIndex1) * 15));
                }
                else
                {
                    // The default dialect pages on rowNum from row_number, which orders by
                    // OPERATINGDATE descending.
                    sql = string.Format("select top 15 *  from ( {0} ) temp where rowNum>{1} order by rowNum asc", sql, (int.Parse(pageIndex1) * 15));
                }
                string logCount = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sqlCount).ToString();
                DataSet dsLog = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
                DataTable dt = dsLog.Tables[0];
                foreach (DataRow r in dt.Rows)
                {
                    HybridDictionary result = new HybridDictionary();
                    foreach (DataColumn c in dt.Columns)
                    {
                        // Values are kept as raw objects here, not as strings.
                        result.Add(c.ColumnName.ToLower(), r[c]);
                    }
                    lTable.Add(result);
                }

                resultOut.Add("data", lTable);
                resultOut.Add("logCount", logCount);
                resultOut.Add("currentPageIndex", currentPageIndex);
                return resultOut;
            }
            catch (Exception ext)
            {
                resultOut.Add("error", ext.ToString());
                return resultOut;
            }
        }

        /// <summary>
        /// 转义拼入SQL字符串常量的文本
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal, for example
            // it's becomes it''s. null stays null and concatenates as nothing.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 校验拼入SQL的数值
        /// </summary>
        private static string SqlNumber(string value)
        {
            // Parses with Float style and invariant culture: surrounding white space, a sign, a
            // decimal point and an exponent are allowed. So "1e3" gives "1000" and " -2.50 " gives
            // "-2.50". Null, empty, thousands separators or text throw ArgumentException.
            decimal number;
            if (!decimal.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
            {
                throw new ArgumentException("参数不是有效的数字：" + value);
            }
            return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 排序字段只保留字母、数字、下划线和点
        /// </summary>
        private static string SqlIdentifier(string value)
        {
            // \w keeps letters, digits and underscore, and dots are kept too; everything else is
            // removed, spaces included. "d.doctype desc" would become "d.doctypedesc", which is
            // why callers clean the column and the direction separately.
            return value == null ? null : Regex.Replace(value, @"[^\w\.]", "");
        }
    }
}
