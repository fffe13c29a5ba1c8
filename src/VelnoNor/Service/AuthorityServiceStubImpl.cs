/*
 * Verifies a login through an injected authority DAO and turns the returned user and role tables
 * into a PanSession. The other methods pass calls straight to the same DAO, or end the web
 * session. setAuthorityDao must be called before any other member, because authorityDao is only
 * assigned there.
 */
#region

using VelnoNor.DAL;
using VelnoNor.FileManipuLation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.SessionState;

using Common.Logging;
	using AlveLix;

#endregion

namespace VelnoNor.Service
{
	public class AuthorityServiceStubImpl : IAuthorityServiceStub
	{
		/// <summary>
		/// Logger named after the class.
		/// </summary>
		private static readonly ILog LOG = LogManager.GetLogger("AuthorityServiceStubImpl");
		private DAL.IAuthorityDao authorityDao;


	    /// <summary>
		/// 登录验证，验证成功后返回PanSession对象，其中RoleCode为用户的主角色，无主角色时为第一个角色，RoleList中包括该用户拥有的所有角色
		/// </summary>
		/// <param name="usercode">用户代码</param>
		/// <param name="password">用户密码，该密码为界面用户输入密码，在方法执行中执行
		///  加密操作，作为与数据库相应的字段进行匹配的基础
		/// </param>
		/// <param name="session">返回的PanSession对象，用于系统当前用户身份的保存。</param>
		/// <returns>成功返回true，失败返回false。</returns>
        public bool Login(string usercode, string password, out PanSession session)
		{
			System.Data.DataTable UserData = null;
			System.Data.DataTable roleData = null;
			// The user code is passed through SqlHelper.getSafeParam, and the password is
			// DES-encrypted so it can be compared with the stored encrypted value.
			usercode = SqlHelper.getSafeParam(usercode);
			password = StringDesEncryptDecrypt.DesEncrypt(password);

			bool isSuccess = authorityDao.Login(usercode, password, out UserData, out roleData);
            // A session object is created even on failure, so callers always receive a non-null
            // PanSession with unset fields.
            session = new PanSession();
			if (isSuccess)
			{
				// Only the first user row is read.
				DataRow drAuthUser = UserData.Rows[0];
				session.UserID = drAuthUser["UserID"].ToString();
				session.User = drAuthUser["UserCode"].ToString();
				session.UserName = drAuthUser["UserName"].ToString();
				session.CompanyId = drAuthUser["CompanyId"].ToString();
				session.OrgId = drAuthUser["OrgId"].ToString();

				DataRow drRole = null;
				foreach (DataRow dr in roleData.Rows)
				{
					RoleClass rc = new RoleClass();
					rc.RoleId = dr["roleid"].ToString();
					rc.RoleCode = dr["rolecode"].ToString();
					rc.RoleName = dr["rolename"].ToString();
					session.RoleList.Add(rc);
					// Every role goes into RoleList; if several rows are flagged "Y", the last one
					// becomes the main role.
					if (ProcessValueType.ToString(dr["ismainrole"]) == "Y")
					{
						drRole = dr;
					}

				}
				if (drRole == null)
				{
					// Falls back to the first role; this indexing requires at least one role row.
					drRole = roleData.Rows[0];
				}
				session.RoleID = drRole["roleid"].ToString();
				session.RoleCode = drRole["rolecode"].ToString();
				session.RoleName = drRole["rolename"].ToString();
				session.LoginTime = DateTime.Now;

			}
           return isSuccess;
		}

        /// <summary>
        /// 用户会话数据获取
        /// </summary>
        /// <returns>用户会话数据</returns>
        public Dictionary<string, object> GetSessionValue(AlveLix.PanSession UserSession)
        {
            return authorityDao.GetSessionValue(UserSession);
        }


        /// <summary>
		/// 修改用户登录密码
		/// </summary>
		/// <param name="panSession">当前session对象</param>
		/// <param name="oldPwd">用户原来的安全密码</param>
		/// <param name="newPwd">用户新密码</param>
		public bool ChangePassword(AlveLix.PanSession panSession, string oldPwd, string newPwd)
		{
			return authorityDao.ChangePassword(panSession, oldPwd, newPwd);
		}

		/// <summary>
		/// 退出登录，结束当前会话
		/// </summary>
		/// <param name="session"></param>
		/// <param name="ip"></param>
		public void Logout(HttpSessionState session,string ip)
		{
			if(session["User"] != null)
			{
			}

			// Abandon ends the ASP.NET session.
			session.Abandon();
		}

		/// <summary>
		/// Injection point for the DAO every other method depends on.
		/// </summary>
		public void setAuthorityDao(DAL.IAuthorityDao authorityDao)
		{
			this.authorityDao = authorityDao;
		}
	}
}
