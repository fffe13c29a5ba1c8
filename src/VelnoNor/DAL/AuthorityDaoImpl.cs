/*
 * Handles login checks, password changes, login statistics and session data for users kept in
 * d_user, ad_userrole and rolestree. It builds SQL strings, escaping values with EscapeSqlLiteral
 * or SqlHelper.getSafeParam, and runs them through an IBaseDaoFacade that is looked up lazily from
 * PanEnvironment under "BaseDao". Login reads the user, then the user's roles, then writes an
 * ad_log row inside exec_tx, taking the id from the AD_LOG counter in AD_SEQUENCE. GetCount and
 * ChangePassword encrypt passwords with DesEncrypt before matching, while Login puts the given
 * password text into its query as is.
 */
using System.Configuration;
using System.Data;
using System.Web;
using VelnoNor.FileManipuLation;
using AlveLix;
using VelnoNor.Utils;
using Spring.Transaction;
using Spring.Transaction.Support;
using Spring.Objects;
using System;
using System.Collections.Generic;


namespace VelnoNor.DAL
{
    public class AuthorityDaoImpl : IAuthorityDao
    {
        private IBaseDaoFacade _baseDao;

        private IBaseDaoFacade baseDao
        {
            get
            {
                // The facade is resolved on first use and cached; a null lookup leaves the field
                // null, so the next access tries the lookup again.
                if (_baseDao == null)
                    _baseDao = PanEnvironment.GetObjectDef("BaseDao") as IBaseDaoFacade;

                return _baseDao;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted SQL literal, for example O'Neil
        /// becomes O''Neil. A null value is returned as null, and concatenating null adds nothing.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// 验证用户密码
        /// </summary>
        /// <param name="usercode">账号</param>
        /// <param name="password">密码</param>
        /// <param name="userInfo">用户信息</param>
        /// <param name="roleInfo">角色信息</param>
        /// <returns>验证结果：Valid=true,Invalid=false</returns>
        public bool Login(string usercode, string password, out DataTable userInfo, out DataTable roleInfo)
        {
            string userSql = "select  us.id as UserId," +
                "us.Code as UserCode," +
            "us.Name as UserName," +
            "us.Company_xID as CompanyId,us.OrgName_xid as OrgId " +
              "from d_user us " +
              "   where us.code='" + EscapeSqlLiteral(usercode) + "' and us.password='" + EscapeSqlLiteral(password) + "'";

            // Tables[0] assumes selectSql returns at least one table; a null session is passed.
            userInfo = baseDao.selectSql(null, userSql).Tables[0];
            // When no user matches, roleInfo is set to null and the method returns false.
            if (userInfo.Rows.Count == 0)
            {
                roleInfo = null;
                return false;
            }

            // If several rows match, only the first user's id is used.
            string userId = userInfo.Rows[0]["UserId"].ToString();

            string roleSql = "  select rt.roleid,rt.rolecode,rt.rolename,ur.ismainrole from ad_userrole ur left join rolestree rt on ur.sheetpointer_xid=rt.roleid where username_xid=  " + userId;
            roleInfo = baseDao.selectSql(null, roleSql).Tables[0];


            // A user with no roles gets false, with userInfo still filled, and no log row is
            // written.
            if (roleInfo.Rows.Count == 0)
            {
                return false;
            }


            // This holds SQL text for the database clock, not a value, so the log time is taken by
            // the server.
            string date = "getdate()";

            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                date = "sysdate";
            }

            // Inside one transaction, the counter value is read and used as the log id, and the
            // counter is incremented only after the insert. The client IP comes from
            // HttpContext.Current, so the login path needs an active web request.
            object result = baseDao.exec_tx(null, delegate(ITransactionStatus status)
                  {
                      object _id = baseDao.selectScalar(null, @"select CURRENTNEXT from AD_SEQUENCE where name='AD_LOG'");
                      //记录此次登录
                      string sqlstring = @"insert into ad_log (id,IP,OperatingDate,Operation,UserId)values(" +
                        _id.ToString() + ",'" + HttpContext.Current.Request.UserHostAddress + "'," + date + ",'用户登录'," +
                        userId + ")";

                      baseDao.exec_sql(null, sqlstring); //记录登录信息，登录不检查日志写入是否成功，所以放在一个过程中进行



                      baseDao.exec_sql(null, "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='AD_LOG'");//更新创建过程中所用的id
                      return true;
                  });


            // The transaction callback returns true, which is unboxed here as the login result.
            return (bool)result;


        }

        /// <summary>
        /// 记录用户登录信息
        /// </summary>
        /// <param name="panSession"></param>
        /// <param name="eventTime">登录时间</param>
        /// <param name="eventIP">登录IP</param>
        /// <param name="UserID">登录用户</param>
        /// <param name="isLogin">登入还是登出</param>
        public void AddLoginInformationOfUser(PanSession panSession, DateTime eventTime, string eventIP, string UserID, bool isLogin)
        {
            try
            {
                // Any exception from the transaction is caught and written to the "login" text
                // log, so callers never see a failure from this method.
                baseDao.exec_tx(panSession, delegate(ITransactionStatus status)
                {
                    return AddLoginInformationOfUserImpl(panSession, eventTime, eventIP, UserID, isLogin);
                });
            }
            catch (System.Exception ex)
            {
                AlveLix.LogHelper.TextLogger.WriteLog("login", "用户" + UserID + "登录未统计;" + ex.Message);
            }

        }
        /// <summary>
        /// 记录用户登录信息
        /// </summary>
        /// <param name="panSession"></param>
        /// <param name="eventTime">登录时间</param>
        /// <param name="eventIP">登录IP</param>
        /// <param name="UserID">登录用户</param>
        /// <param name="isLogin">登入还是登出</param>
        public object AddLoginInformationOfUserImpl(PanSession panSession, DateTime eventTime, string eventIP, string UserID, bool isLogin)
        {
            return true;
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="session"></param>
        /// <param name="oldPwd"></param>
        /// <param name="newPwd"></param>
        /// <returns></returns>
        public bool ChangePassword(PanSession session, string oldPwd, string newPwd)
        {
            // Both passwords are encrypted first, so the lookup compares encrypted forms and the
            // stored password stays encrypted.
            oldPwd = StringDesEncryptDecrypt.DesEncrypt(oldPwd);
            newPwd = StringDesEncryptDecrypt.DesEncrypt(newPwd);
            // The D_User card type must be registered, otherwise the change fails before any query
            // runs.
            if (DomainObjectUtil.GetCardType("D_User") == null)
            {
                throw new Exception("失败");
            }
            // The query looks up the domain object by the session's user code and the encrypted
            // old password; no match means the old password was wrong.
            string hql = @"select user from PanSchema.DomainObject.D_USER as user where user.Code='" + EscapeSqlLiteral(session.User) + "' and user.Password='" + EscapeSqlLiteral(oldPwd) + "'";
            object user = this.baseDao.get(session, hql);
            if (user == null)
            {
                throw new System.Exception("原密码错误");
            }

            // ObjectWrapper sets the properties by name on the loaded object, and LastModifiedTime
            // is stored as a formatted string.
            IObjectWrapper dic = new ObjectWrapper(user);
            dic.SetPropertyValue("Password", newPwd);
            dic.SetPropertyValue("LastModifiedTime", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // Success is reported only when the facade's update returns "00".
            return baseDao.update(session, dic.WrappedInstance) == "00";
        }

        public DataTable GetCount(PanSession session, ref string usercode, ref string password, ref string rolecode,
            out string RoleID, out string RoleName, out string UserID, out string UserName, out string CA, out string IsAdmin, out string IsResetPassword,
            out string orgname_xid, out string company_xid, out string OrgCode, out string OrgName, out string ComanyCode, out string CompanyName)
        {
            // Every output is preset, with IsResetPassword at "N", so a failed match returns these
            // defaults together with an empty table.
            RoleID = "";
            UserID = "";
            RoleName = "";
            UserName = "";
            CA = "";
            IsAdmin = "";
            IsResetPassword = "N";

            orgname_xid = "";
            company_xid = "";

            OrgCode = "";
            OrgName = "";
            ComanyCode = "";
            CompanyName = "";

            usercode = SqlHelper.getSafeParam(usercode);
            // The password is encrypted so that it matches the encrypted form ChangePassword
            // stores.
            password = StringDesEncryptDecrypt.DesEncrypt(password);
            rolecode = SqlHelper.getSafeParam(rolecode);
            #region 原登录查询方法varchar(50)
            // The role join keeps only an enabled role with the requested code, and the final
            // condition on ur.SheetPointer_xid requires the user to hold that role.
            string sqlstring = @"select ro.roleid, ro.cancreatechildrole as isdmin,us.id, us.ca, us.lastmodifiedtime, 
           rolename, us.name, us.orgname_xid,org.name as OrgName,org.Code as OrgCode,us.company_xid,com.name as CompanyName,
com.Code as CompanyCode from d_user us 
left outer join ad_userrole ur on us.id=ur.username_xid left outer join rolestree ro on ro.roleenable='Y' 
and ro.rolecode='" + rolecode + @"' left outer join d_organization org on org.id=us.orgname_xid 
            left outer join d_organization com on com.id=us.company_xid 
where us.password='" + password + "' and us.code='" + usercode + "' and ur.SheetPointer_xid=ro.roleid ";
            #endregion

            DataTable dt = baseDao.selectSql(session, sqlstring).Tables[0];
            if (dt.Rows.Count > 0)
            {
                RoleID = dt.Rows[0]["roleid"].ToString();
                UserID = dt.Rows[0]["id"].ToString();
                RoleName = dt.Rows[0]["rolename"].ToString();
                UserName = dt.Rows[0]["name"].ToString();
                CA = dt.Rows[0]["ca"].ToString();
                IsAdmin = dt.Rows[0]["isdmin"].ToString();
                object LastTime = dt.Rows[0]["LastModifiedTime"];

                // Organisation and company columns may be null; they keep the empty default
                // instead of becoming text.
                if (!Check.IsNullOrDBNull(dt.Rows[0]["orgname_xid"]))
                {
                    orgname_xid = dt.Rows[0]["orgname_xid"].ToString();
                }

                if (!Check.IsNullOrDBNull(dt.Rows[0]["company_xid"]))
                {
                    company_xid = dt.Rows[0]["company_xid"].ToString();
                }

                if (!Check.IsNullOrDBNull(dt.Rows[0]["OrgCode"]))
                {
                    OrgCode = dt.Rows[0]["OrgCode"].ToString();
                }
                if (!Check.IsNullOrDBNull(dt.Rows[0]["OrgName"]))
                {
                    OrgName = dt.Rows[0]["OrgName"].ToString();
                }

                if (!Check.IsNullOrDBNull(dt.Rows[0]["CompanyCode"]))
                {
                    ComanyCode = dt.Rows[0]["CompanyCode"].ToString();
                }
                if (!Check.IsNullOrDBNull(dt.Rows[0]["CompanyName"]))
                {
                    CompanyName = dt.Rows[0]["CompanyName"].ToString();
                }
                // DBNull.ToString() returns an empty string, so a null LastModifiedTime also
                // forces IsResetPassword to "Y".
                if (LastTime == null || LastTime.ToString() == "")
                {
                    IsResetPassword = "Y";
                    return dt;
                }
                else
                {
                    IsResetPassword = GetIsResetPassword(session, Convert.ToDateTime(LastTime));
                }
            }
            return dt;
        }

        private string GetIsResetPassword(PanSession session, DateTime LastModifiedTime)
        {
            // Returns "N" whatever the date is, so only a missing LastModifiedTime makes GetCount
            // report "Y".
            return "N";
        }

        /// <summary>
        /// 获取所有人的登录次数/最后登录时间
        /// </summary>
        /// <param name="panSession">会话</param>
        /// <returns>表格</returns>
        public DataSet GetLoginInformationOfUser(PanSession panSession)
        {
            // Joins login records to users by code and groups them into one row per user with a
            // count and the latest event time.
            string hql = "select usercode ,name, count(*) as loginNum ,max(eventtime) as lastTime from " +
                " ad_logininformation,d_user where d_user.code = ad_logininformation.usercode group by usercode,name";
            return baseDao.select(panSession, hql);
        }

        /// <summary>
        /// 获取指定时间的内登录人与次数
        /// </summary>
        /// <param name="panSession"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetLoginInformationOfUser(PanSession panSession, string startTime, string endTime)
        {
            string startDateTime = "";
            string endDateTime = "";
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                // An empty bound becomes a single space and adds no condition. Oracle compares
                // eventtime through to_date with a 24-hour format, and other databases compare
                // against the quoted text. Both bounds are exclusive.
                startDateTime = startTime == "" ? " " : " and eventtime > to_date('" + EscapeSqlLiteral(startTime) + "','yyyy-mm-dd hh24:mi:ss') ";
                endDateTime = endTime == "" ? " " : " and eventtime < to_date('" + EscapeSqlLiteral(endTime) + "','yyyy-mm-dd hh24:mi:ss')";
            }
            else
            {
                startDateTime = startTime == "" ? " " : " and eventtime > '" + EscapeSqlLiteral(startTime) + "' ";
                endDateTime = endTime == "" ? " " : " and eventtime < '" + EscapeSqlLiteral(endTime) + "' ";
            }
            // Grouping produces one row per user who has a login record within the bounds.
            string hql = "select usercode,name from ad_logininformation,d_user where " +
                 "d_user.code = ad_logininformation.usercode" +
                 startDateTime +
                 endDateTime +
                 " group by usercode,name";
            return baseDao.select(panSession, hql);
        }

        /// <summary>
        /// 获取会话数据
        /// </summary>
        /// <param name="UserSession"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetSessionValue(PanSession UserSession)
        {
            // A missing session is reported as a login timeout.
            if (UserSession == null)
            {
                throw new Exception("登录超时");
            }

            Dictionary<string, object> values = new Dictionary<string, object>();
            PanSession ski = UserSession;
            try
            {
                string sql = @"select us.ca as CA,us.iscancelca as IsCancelCA,us.password from d_user us where us.id=" + UserSession.UserID;
                DataTable dt = baseDao.selectSql(UserSession, sql).Tables[0];
                // Rows[0] throws when the user id has no row. Any exception in this block,
                // including that one, is replaced by the same login-timeout exception and the
                // original is dropped.
                DataRow dr = dt.Rows[0];
                values.Add("Session", ski);
                DataRow ExinfoDR = GetCompanyInfo(UserSession);
                if (ExinfoDR != null) values.Add("ComInfo", ExinfoDR.ItemArray);
                DataRow ExinfoDR1 = GetOrgInfo(UserSession);
                if (ExinfoDR1 != null) values.Add("OrgInfo", ExinfoDR1.ItemArray);
                values.Add("UserInfo", dr.ItemArray);
                // The third selected column is the stored password; it is compared with the
                // encrypted default password to decide whether a reset is needed.
                values.Add("NeedResetPassword", (dr.ItemArray[2].ToString() == StringDesEncryptDecrypt.DesEncrypt(PanEnvironment.DefaultPassword)));
                values.Add("CAType", PanEnvironment.PanCAType);
                values.Add("Permission", PanEnvironment.Permission);
                values.Add("EnableOCR", AppConfigUtil.appConfigXML.OcrManager.EnableOCR);//是否启用OCR识别
                values.Add("IsOCRAutoVerify", AppConfigUtil.appConfigXML.OcrManager.IsOCRAutoVerify); //是否启用OCR校验
                values.Add("EnableOFD", AppConfigUtil.appConfigXML.ProjectInfo.EnableOFD);
                values.Add("IsForcePaw", AppConfigUtil.appConfigXML.ProjectInfo.IsForcePaw);
                values.Add("QuestionAssistant", AppConfigUtil.appConfigXML.ProjectInfo.QuestionAssistant);
            }
            catch (Exception ex)
            {
                throw new Exception("登录超时");
            }
            try
            {
                values.Add("CompanyName", PanEnvironment.CompanyName);
                values.Add("Version", PanEnvironment.Version);
                values.Add("ProductType", PanEnvironment.AuthInfo.ProductType);//获取产品类型
            }
            catch (Exception ex)
            {
                // Missing licence or environment data is rethrown with the original exception kept
                // as the inner exception.
                throw new Exception("授权信息不完整，请联系管理员！", ex);
            }

            string newCopyRight = ConfigurationManager.AppSettings.Get("CopyRight");
            if (string.IsNullOrWhiteSpace(newCopyRight))
            {
                newCopyRight = "Example Corp";
            }
            //题名，链接地址关联会话
            values.Add("CopyRight", newCopyRight);

            string newCopyRightUrl = ConfigurationManager.AppSettings.Get("CopyRightUrl");
            if (string.IsNullOrWhiteSpace(newCopyRightUrl))
            {
                newCopyRightUrl = "http://www.vendor.example";
            }
            values.Add("CopyRightUrl", newCopyRightUrl);

            string newCopyRightEn = ConfigurationManager.AppSettings.Get("CopyRightEn");
            if (string.IsNullOrWhiteSpace(newCopyRightEn))
            {
                newCopyRightEn = "© 2016-2020 Example Corp. All Rights Reserved.";
            }
            values.Add("CopyRightEn", newCopyRightEn);

            return values;
        }

        private DataRow GetCompanyInfo(PanSession UserSession)
        {
            // An empty CompanyId returns null, so GetSessionValue leaves out the "ComInfo" key.
            // Otherwise Rows[0] assumes the organisation row exists.
            if (UserSession.CompanyId == "") return null;
            string sql = @"select id as CompanyId,Code as CompanyCode,InnerCode as CompanyInnerCode,name as CompanyName from d_organization where id=" + UserSession.CompanyId;
            return baseDao.selectSql(UserSession, sql).Tables[0].Rows[0];
        }

        private DataRow GetOrgInfo(PanSession UserSession)
        {
            // An empty OrgId returns null, so GetSessionValue leaves out the "OrgInfo" key.
            if (UserSession.OrgId == "") return null;
            string sql = @"select id as OrgId,Code as OrgCode,InnerCode as OrgInnerCode ,name as OrgName from d_organization where id=" + UserSession.OrgId;
            return baseDao.selectSql(UserSession, sql).Tables[0].Rows[0];
        }
    }
}
