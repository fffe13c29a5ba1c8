/*
 * Declares login and account operations: credential checks returning user and role tables,
 * recording and querying login events per session, password change, and session value lookup.
 */
using System;
using System.Data;
using AlveLix;
using System.Collections.Generic;

namespace VelnoNor.DAL
{
	public interface IAuthorityDao
	{
		bool Login(string usercode,string password,out DataTable userInfo, out DataTable roleInfo);
		void AddLoginInformationOfUser(PanSession panSession,DateTime eventTime,string eventIP,string userCode,bool isLogin);
		DataSet GetLoginInformationOfUser(PanSession panSession);
        DataSet GetLoginInformationOfUser(PanSession panSession, string startTime, string endTime);
		bool ChangePassword(PanSession session,string oldPwd,string newPwd);
       
        /// <summary>
        /// Implementations must assign every out parameter before returning, and may overwrite the
        /// ref inputs usercode, password and rolecode.
        /// </summary>
        DataTable GetCount(PanSession session, ref string usercode, ref string password, ref string rolecode, out string RoleID, out string RoleName, out string UserID, out string UserName, out string CA, out string IsAdmin, out string IsResetPassword, out string orgname_xid,out string company_xid, out string OrgCode, out string OrgName, out string ComanyCode, out string CompanyName);
		Dictionary<string,object> GetSessionValue(PanSession UserSession);
	}
}
