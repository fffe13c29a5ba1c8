/*
 * Holds the identity of one logged-in user: user id, code and name, a single current role,
 * organisation and company ids, a role list, the client address and the login time. Each member is
 * a plain get/set property over a private field with no checks, so any caller can change a session
 * after it is built.
 */
using System;

namespace AlveLix
{
    public class PanSession
    {
        private string _ip;
        private string _IsLogUser;
        /// <summary>
        /// Until assigned, LoginTime holds DateTime.MinValue, and _ip and _IsLogUser hold null.
        /// </summary>
        private DateTime _LoginTime;
        /// <summary>
        /// UserID and RoleID start as "-1" and the code and name fields as empty strings, so a
        /// session made with the parameterless constructor carries these values until they are set.
        /// </summary>
        private string _UserID = "-1";
        private string _UserCode = "";
        private string _UserName = "";

        private string _RoleID = "-1";
        private string _RoleCode = "";
        private string _RoleName = "";

        private string _OrgId = "";
        private string _CompanyId = "";

        /// <summary>
        /// Starts as a new RoleList, so reading RoleList gives a non-null list unless a caller
        /// assigns null.
        /// </summary>
        private RoleList _RoleList = new RoleList();

        public PanSession()
        {
        }

        /// <summary>
        /// Arguments come in code, id, name order for both user and role. OrgId, CompanyId,
        /// IsLogUser and RoleList are not set here and keep their defaults.
        /// </summary>
        public PanSession(string usercode, string userid, string username, string rolecode, string roleid, string rolename, string ip, DateTime loginTime)
        {
            this.User = usercode;
            this.UserID = userid;
            this.UserName = username;

            this.RoleID = roleid;
            this.RoleCode = rolecode;
            this.RoleName = rolename;

            this.LoginTime = loginTime;
            this.Ip = ip;
        }

        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        public string IsLogUser
        {
            get { return _IsLogUser; }
            set { _IsLogUser = value; }
        }

        public string UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        /// <summary>
        /// User reads and writes the user code field, not the id or the name.
        /// </summary>
        public string User
        {
            get
            { return _UserCode; }
            set
            { _UserCode = value; }
        }

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        public string RoleID
        {
            get { return _RoleID; }
            set { _RoleID = value; }
        }

        public string RoleCode
        {
            get { return _RoleCode; }
            set { _RoleCode = value; }
        }

        public string RoleName
        {
            get { return _RoleName; }
            set { _RoleName = value; }
        }

        public string OrgId
        {
            get { return _OrgId; }
            set { _OrgId = value; }
        }

        public string CompanyId
        {
            get { return _CompanyId; }
            set { _CompanyId = value; }
        }

        public RoleList RoleList
        {
            get { return _RoleList; }
            set { _RoleList = value; }
        }

        public DateTime LoginTime
        {
            get { return _LoginTime; }
            set { _LoginTime = value; }
        }
    }
}
