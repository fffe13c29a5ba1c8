/*
 * Builds SQL text for roles, menu items, function permissions, window operation permissions and
 * data permissions, runs it through a lazily fetched IDomainDao, and returns the results as XML
 * strings. Read methods build a select and serialize the DataSet either with
 * PanDataSetHelper.DataTransFormNoSchema or with one of the two local ConvertTableDataToXML
 * overloads. Where the SQL dialect matters they pick nvl for Oracle and isnull otherwise. Each
 * Save method parses client XML of Row elements into add, delete and update lists, then hands one
 * Bath... method to domainDao.exec_tx as a TransactionDelegate. Deletes and updates first stage
 * rows in a temporary table, apply them with an Oracle statement or a stored procedure that is
 * given the table name, and then drop the table. Quoted values go through EscapeSqlString and
 * numeric ids through SqlNumber.
 */
using System;
using System.Text;
using System.Data;
using System.Xml;
using VelnoNor.DAL;
using AlveLix;
using VelnoNor.Utils;
using Spring.Data.Common;
using Spring.Transaction;
using Spring.Transaction.Support;
using Spring.Objects.Factory;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using AlveLix.DBOperation;
using Spring.Data;

namespace VelnoNor.Service
{
    public class SysFuncServiceStubImpl : ISysFuncServiceStub
    {
        /// <summary>
        /// Cached DAO instance; it stays null until the domainDao property is first read.
        /// </summary>
        private IDomainDao _domainDao = null;

        /// <summary>
        /// Resolves "DomainDao" from the application context on first access and reuses it
        /// afterwards. If the lookup yields an object that is not an IDomainDao, `as` gives null,
        /// so the lookup is repeated on the next access and the caller gets null.
        /// </summary>
        private IDomainDao domainDao
        {
            get
            {
                if (_domainDao == null)
                {
                    _domainDao = ServiceObjectFactory.ApplicationContext.GetObject("DomainDao") as IDomainDao;
                }
                return _domainDao;
            }
        }

        /// <summary>
        /// 将DataTable转换为Xml字符串
        /// </summary>
        /// <param name="tbl">数据表</param>
        private string ConvertTableDataToXML(DataTable tbl)
        {
            // Turns each row into an element named after the table, with one child per column, and
            // adds no root element. The caller wraps the result. For table MenuItems and a row
            // (menuid 5, itemname "A&B") this produces
            // <MenuItems><MENUID>5</MENUID><ITEMNAME>A&amp;B</ITEMNAME>…</MenuItems>. A table with
            // no rows yields "".
            StringBuilder strRet = new StringBuilder();
            String strTableName = tbl.TableName;
            
            //insert node
            foreach (DataRow dr in tbl.Rows)
            {
                strRet.Append("<");
                strRet.Append(strTableName);
                strRet.Append(">");
                foreach (DataColumn column in tbl.Columns)
                {
                    // Upper-casing means client code sees MENUID and ITEMNAME whatever case the
                    // SQL aliases used.
                    String strColumnName = column.ColumnName.ToUpper();
                    strRet.Append("<");
                    strRet.Append(strColumnName);
                    strRet.Append(">");
                    // SecurityElement.Escape replaces & < > " ' with entities so values cannot
                    // break the markup. A DBNull value converts to "", which gives an empty
                    // element.
                    strRet.Append(SecurityElement.Escape(dr[column.ColumnName].ToString()));
                    strRet.Append("</");
                    strRet.Append(strColumnName);
                    strRet.Append(">");
                }
                strRet.Append("</");
                strRet.Append(strTableName);
                strRet.Append(">");
            }
            return strRet.ToString();
        }

        /// <summary>
        /// 获取下级角色列表xml
        /// </summary>
        /// <param name="psMenuID">菜单Id</param>
        public string GetAllRoleListXML(AlveLix.PanSession panSession, String psMenuID)
        {
            // Lists enabled roles whose father is one of the session's roles, ordered by ROLECODE.
            // When a menu code is given, each role also gets DOESVISIBLE for that menu item.
            // Without a code that column and its join are absent, so the output rows have a
            // different shape.
            StringBuilder lstr = new StringBuilder();
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {

                // A role with no father is reported with FATHERID_XID -1 instead of NULL.
                lstr.Append("select ro.ROLEID,ro.ROLENAME,nvl(ro.fatherid_xid,-1) FATHERID_XID");
               
                if (psMenuID != "")
                {
                    // Roles with no ad_rolemenu row for the item come out of the left join with
                    // NULL, which nvl/isnull turns into 'N'.
                    lstr.Append(",nvl(rm.DOESVISIBLE,'N') DOESVISIBLE");
                }
            }
            else
            {

                lstr.Append("select ro.ROLEID,ro.ROLENAME,isnull(ro.fatherid_xid,-1) as FATHERID_XID");
                if (psMenuID != "")
                {
                    lstr.Append(",isnull(rm.DOESVISIBLE,'N')  as DOESVISIBLE");
                }

            }
            lstr.Append(",ro.DESCRIPTION,ro.ROLEENABLE,ro.ROLECODE,ro.CANCREATECHILDROLE  ");
            lstr.Append(" from rolestree ro ");
            if (psMenuID != "")
            {
                // psMenuID is compared to AD_MENUITEM.ITEMCODE, not to its id. The derived table
                // pairs each role-menu row with its item code. The left join keeps roles that have
                // no mapping for this item.
                lstr.Append(" left join (select b.RoleName_XID,a.ITEMCODE,b.DOESVISIBLE from AD_MENUITEM a,ad_rolemenu b where a.id=b.MENUITEMNAME_XID) rm on rm.RoleName_XID=ro.roleid and rm.ITEMCODE = '" + EscapeSqlString(psMenuID) + "' ");
            }
            // GetUserAllRoleID returns a comma list only when the session holds more than one
            // role, otherwise "". In that case the single panSession.RoleID is used. Example:
            // session roles 3 and 7 give "fatherid_xid in (3,7)". A single role 3 gives "in (3)".
            String sqlRoleID = GetUserAllRoleID(panSession).Length > 0 ? GetUserAllRoleID(panSession) : panSession.RoleID;
            lstr.Append(" where  ro.fatherid_xid in ("+sqlRoleID+") and ro.RoleEnable='Y'");
            lstr.Append(" order by ro.ROLECODE");
            DataSet dataSet = domainDao.selectSqlExternal(panSession, lstr.ToString());
            // The DataSet name becomes the root element name in the serialized XML.
            dataSet.DataSetName = "ROLESTREE";
            return PanDataSetHelper.DataTransFormNoSchema(dataSet);
        }


        /// <summary>
        /// 获取xml菜单数据
        /// </summary>
        /// <param name="psRoleID">角色ID</param>
        public string GetMenuXML(AlveLix.PanSession panSession, string psRoleID)
        {
            // Returns the menu items that have any ad_rolemenu row for the session role, wrapped
            // in <VelnoNorMenuCollection> with one <MenuItems> element per row. When psRoleID is
            // given, each item also carries that role's doesvisible flag, 'N' where the role has
            // no row.
            StringBuilder lstr = new StringBuilder();
            StringBuilder lstrSelect = new StringBuilder();

            lstrSelect.Append("select me.id as menuid, me.itemname, me.itemcode,me.parentitemname_xid");
            // With an empty psRoleID the doesvisible column and the left join are both left out.
            if (psRoleID != "")
            {
                if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
                    lstrSelect.Append(",nvl(rome.doesvisible,'N') doesvisible");
                else
                    lstrSelect.Append(",isnull(rome.doesvisible,'N') doesvisible");
            }
            lstrSelect.Append(" from ad_menuitem me ");
            if (psRoleID != "")
            {
                lstrSelect.Append("left join ad_rolemenu rome on rome.menuitemname_xid = me.id and rome.rolename_xid=");
                // SqlNumber throws FormatException for a non-integer role id before any SQL runs.
                lstrSelect.Append(SqlNumber(psRoleID));
            }

            // This filter depends only on whether the session role has a row for the item. Its
            // DOESVISIBLE value is not checked, so items mapped with 'N' still appear.
            lstrSelect.Append(" where exists (select 1 from ad_rolemenu romeo where romeo.menuitemname_xid = me.id and  romeo.rolename_xid=");
            lstrSelect.Append(panSession.RoleID);
            lstrSelect.Append(" ) ");

             DataSet jds = domainDao.selectSqlExternal(panSession, lstrSelect.ToString());

            // A missing DataSet or table gives "". A table with no rows still gives an empty
            // <VelnoNorMenuCollection></VelnoNorMenuCollection>.
            if (jds == null || jds.Tables.Count < 1) return "";

            // The table name is used by ConvertTableDataToXML as the element name for each row.
            jds.Tables[0].TableName = "MenuItems";
            lstr.Append("<VelnoNorMenuCollection>");
            lstr.Append(ConvertTableDataToXML(jds.Tables[0]));
            lstr.Append("</VelnoNorMenuCollection>");

           
            return lstr.ToString();
        }

        /// <summary>
        /// 将DataTable转换为Xml字符串
        /// </summary>
        /// <param name="tbl">数据表</param>
        /// <param name="psKeyfield">关键字段</param>
        private string ConvertTableDataToXML(DataTable tbl, string psKeyfield)
        {
            // Unlike the one-argument overload, this version emits a root element named after the
            // table and wraps each row in <Table>. Column children are built the same way.
            // Example: FunctionPurview with two rows gives
            // <FunctionPurview><Table>…</Table><Table>…</Table></FunctionPurview>. An empty table
            // gives <FunctionPurview></FunctionPurview>.
            StringBuilder strRet = new StringBuilder();
            String strTableName = tbl.TableName;
            strRet.Append("<" + strTableName + ">");
            //insert node
            foreach (DataRow dr in tbl.Rows)
            {
                strRet.Append("<Table>");
                foreach (DataColumn column in tbl.Columns)
                {
                    String strColumnName = column.ColumnName.ToUpper();
                    strRet.Append("<");
                    strRet.Append(strColumnName);
                    strRet.Append(">");
                    strRet.Append(SecurityElement.Escape(dr[column.ColumnName].ToString()));
                    strRet.Append("</");
                    strRet.Append(strColumnName);
                    strRet.Append(">");
                }
                strRet.Append("</Table>");
            }
            strRet.Append("</" + strTableName + ">");
            return strRet.ToString();
        }

        #region 菜单管理


        private object ExecTx(AlveLix.PanSession panSession, TransactionDelegate txDelegate)
        {
            // The delegate's return value comes back as object. Each Save method casts it to
            // string, which is "" when the batch completes.
            return domainDao.exec_tx(panSession, txDelegate);
        }

        /// <summary>
        /// 菜单权限保存
        /// </summary>
        /// <param name="psXML">XML字符串</param>
        public string SaveRoleMenu(AlveLix.PanSession panSession, string psXML)
        {
            // Stays "" unless the transactional batch returns something else. Failures surface as
            // exceptions, not as a message.
            string strErrMsg = "";
            //解析
            XmlDocument doc;
            try
            {
                doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch DTDs or external entities that the
                // posted XML refers to.
                doc.XmlResolver = null;
                doc.LoadXml(psXML);

                // The lists are parallel: entry i of a menu list pairs with entry i of the
                // matching role list. The Delete and Add methods index both lists with the same i.
                List<string> lstVisibleMenuList = new List<string>();
                List<string> lstVisibleRoleList = new List<string>();

                List<string> lstUnVisibleMenuList = new List<string>();
                List<string> lstUnVisibleRoleList = new List<string>();

                // Only Row elements directly under the root are read. If a Row lacks an attribute,
                // the Attributes indexer returns null, and the .Value access throws
                // NullReferenceException.
                foreach (XmlNode xn in doc.DocumentElement.SelectNodes("Row"))
                {
                    // Only exactly "N" means hidden. Any other value, such as "Y", "y" or "", is
                    // treated as visible.
                    if (xn.Attributes["DOESVISIBLE"].Value == "N")
                    {
                        // MENUID carries a menu item code. DeleteRoleMenu and AddRoleMenu match it
                        // against AD_MENUITEM.ITEMCODE.
                        lstUnVisibleMenuList.Add(xn.Attributes["MENUID"].Value);
                        lstUnVisibleRoleList.Add(xn.Attributes["ROLEID"].Value);
                    }
                    else
                    {
                        lstVisibleMenuList.Add(xn.Attributes["MENUID"].Value);
                        lstVisibleRoleList.Add(xn.Attributes["ROLEID"].Value);
                    }
                }
                // The lambda captures the four lists so the whole delete-then-add batch runs
                // within the single exec_tx call.
                strErrMsg = (string)ExecTx(panSession, (txStatus) => BathSaveRoleMenu(panSession,lstUnVisibleMenuList, lstUnVisibleRoleList, lstVisibleMenuList, lstVisibleRoleList));
            }
            catch (Exception ex)
            {
                // Parse errors and database errors are rethrown to the caller.
                throw ex;
            }

            string func = strErrMsg;
            return func;
        }


        /// <summary>
        /// 批量保存菜单权限(增加,删除)
        /// </summary>
        private string BathSaveRoleMenu(AlveLix.PanSession panSession, List<string> lstUnVisibleMenu, List<string> lstUnVisibleRole, List<string> lstVisibleMenu, List<string> lstVisibleRole)
        {
            string func;
            try
            {
                // Deleting before adding matters when one menu/role pair appears in both lists
                // through duplicate Rows. The pair is removed first and then inserted again, so it
                // ends up visible.
                DeleteRoleMenu(panSession, lstUnVisibleMenu, lstUnVisibleRole);
                AddRoleMenu(panSession, lstVisibleMenu, lstVisibleRole);
                func = "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return func;
        }

        private void DeleteRoleMenu(AlveLix.PanSession panSession, List<string> lstMenu, List<string> lstRole)
        {
            // With no hidden rows, no temporary table is created and nothing is deleted.
            if (lstMenu.Count == 0)
                return;
            // On SQL Server a # name is a session-local temporary table. For Oracle a regular
            // table is created instead, with the current time to the second appended to its name.
            string psTmpTable = "#TempRoleMenu";

            // Slot 0 holds the CREATE and slots 1..n the inserts. Two hidden rows therefore give
            // three statements.
            string[] strSqlArray = new string[lstMenu.Count+1];

            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                psTmpTable = "Temp_RoleMenuu" + DateTime.Now.ToString("yyyyMMddHHmmss");
            }

            strSqlArray[0] = "Create table " + psTmpTable + "(MenuID int,RoleID int)";

            for (int i = 0; i < lstMenu.Count; i++)
            {
                // The menu id is taken from AD_MENUITEM by item code. A code with no matching item
                // stages nothing, and a code shared by several items stages one row per item.
                strSqlArray[i + 1] = "insert into " + psTmpTable + "(MenuID,RoleID)  " +
                    "Select id," + SqlNumber(lstRole[i]) + " From AD_MENUITEM where ITEMCODE = '" + EscapeSqlString(lstMenu[i]) + "'";
            }
            // The statements run in array order, so the table exists before the inserts reach it.
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);

            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                StringBuilder sqlBulider = new StringBuilder();
                // Oracle path: CONNECT BY starts at each staged role and walks down RolesTree
                // through FatherID_XID, keeping the staged menu id on every level. The staged menu
                // is removed from that role and all of its descendants. Example: staging (menu 10,
                // role 2) where roles 5 and 9 have father 2 deletes the ad_rolemenu rows for menu
                // 10 on roles 2, 5, 9 and on any children of 5 or 9.
                sqlBulider.Append("delete from ad_Rolemenu where exists(select 1 from (  ");
                sqlBulider.Append(" select  xx.MenuID,RolesTree.Roleid ");
                sqlBulider.Append(" from " + psTmpTable + " xx,RolesTree");
                sqlBulider.Append(" start with  xx.RoleID=RolesTree.RoleID");
                sqlBulider.Append(" connect by RolesTree.FatherID_XID=prior RolesTree.RoleID and xx.RoleID=prior xx.RoleID");
                sqlBulider.Append(" and xx.MenuID=prior xx.MenuID) a  ");
                sqlBulider.Append(" where ad_Rolemenu.Menuitemname_Xid=a.MenuID and ad_Rolemenu.RoleName_xid = a.Roleid)");

                domainDao.exec_sql(panSession, sqlBulider.ToString());
            }
            else
            {
                // For other databases the stored procedure DeleteRoleMenuItemChild receives the
                // staging table name. Its result must start with 'Y'. An empty result string makes
                // Substring throw ArgumentOutOfRangeException.
                IDbParameters parms = ParamUtil.getDbParameters();
                parms.AddWithValue("TempTableName", psTmpTable).DbType = DbType.String;
                string chrRetVal = domainDao.exec_sp(panSession, "DeleteRoleMenuItemChild", parms);
                if (chrRetVal.Substring(0, 1) != "Y")
                {
                    throw new Exception("删除菜单权限出错！");
                }
            }

            // The staging table is dropped once the delete has been applied, so the same name can
            // be created again.
            domainDao.exec_sql(panSession, "drop table " + psTmpTable);
            
        }

        private void AddRoleMenu(AlveLix.PanSession panSession, List<string> lstMenu, List<string> lstRole)
        {
            if (lstMenu.Count == 0)
                return;
            // One insert statement per visible row.
            string[] strSqlArray = new string[lstMenu.Count];

            // ln_tmp holds the first id that getNextId returns for this table and row count. The
            // loop hands out consecutive ids from it. Example: 3 rows and a start of 100 use ids
            // 100, 101 and 102.
            decimal ln_tmp = domainDao.getNextId(panSession, "AD_ROLEMENU", lstMenu.Count);
            for (int i = 0; i < lstMenu.Count; i++)
            {
                // Inserts a visible row only if the role has no visible row for this item code
                // yet. An existing 'N' row does not block the insert, so such a pair gets a second
                // row. A code with no AD_MENUITEM match inserts nothing.
                strSqlArray[i] = "insert into ad_RoleMenu(ID,RoleName_XID,MenuItemName_XID,DoesVisible) select " + ln_tmp.ToString() + "," + SqlNumber(lstRole[i]) + ",ID,'Y' from AD_MENUITEM where ITEMCODE = '" + EscapeSqlString(lstMenu[i]) + "' and not exists(select 1 from ad_RoleMenu a,AD_MENUITEM b where a.RoleName_XID= " + SqlNumber(lstRole[i]) + " and a.MenuItemName_XID=b.id and b.ITEMCODE = '" + EscapeSqlString(lstMenu[i]) + "' and a.DoesVisible='Y')";
                // The id advances even when the statement inserts nothing, which leaves gaps in
                // the ids.
                ln_tmp++;
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);

        }

        #endregion 菜单管理

        #region 功能权限

        /// <summary>
        /// 获取下级角色列表xml
        /// </summary>
        /// <param name="psRoleID">父角色Id</param>
        public string GetAllChildRole(AlveLix.PanSession panSession, String psRoleID)
        {
            // An empty role id falls back to the session's role.
            if (psRoleID == "")
            {
                psRoleID = panSession.RoleID;
            }
            // Returns only direct children, one level down. Grandchildren are not included.
            string lstr = "select ROLEID,ROLECODE,ROLENAME from rolestree  where fatherid_xid=" + SqlNumber(psRoleID) + " order by ROLECODE";
            DataSet dataSet = domainDao.selectSqlExternal(panSession, lstr);
            dataSet.DataSetName = "RolesTree";
            return PanDataSetHelper.DataTransFormNoSchema(dataSet);
        }

        /// <summary>
        /// 获取功能权限集合
        /// </summary>
        /// <param name="psRoleID">角色Id</param>
        public string GetAllFunctionPurview(AlveLix.PanSession panSession, String psRoleID)
        {
            StringBuilder lstr = new StringBuilder();
            // A real ID is returned only when a role id is passed in. For the session's own role
            // every row reports ID 0. SaveFunctionPurview never deletes rows with ID "0", so the
            // caller cannot delete these session-role rows.
            string fdSelct = "ID";
            if (psRoleID == "")
            {
                psRoleID = panSession.RoleID;
                fdSelct = "0 as ID";
            }

            StringBuilder lStr = new StringBuilder();
            // The exists clause amounts to roleid_xid = psRoleID, restricted to roles that are
            // present in rolestree.
            lStr.Append("select " + fdSelct + ",roleid_xid as ROLEID,EXECUTIVE from Ad_FunctionPurview fp  ");
            lStr.Append(" where exists(select 1 from rolestree ro where fp.roleid_xid=ro.roleID  ");
            lStr.Append(" and ro.RoleID="); lStr.Append(SqlNumber(psRoleID));
            lStr.Append(") ");
            lStr.Append(" order by executive");
            DataSet jds = domainDao.selectSqlExternal(panSession, lStr.ToString());
            // Serialized with the two-argument overload, so the output is
            // <FunctionPurview><Table>…</Table></FunctionPurview> rather than the PanDataSetHelper
            // format used elsewhere.
            jds.Tables[0].TableName = "FunctionPurview";
            lstr.Append(ConvertTableDataToXML(jds.Tables[0], ""));
            return lstr.ToString();
        }


        /// <summary>
        /// 获取下级角色对应的某一功能权限
        /// </summary>
        /// <param name="psExecutive">执行方法</param>
        public string GetFunctionPurviewByExecutive(AlveLix.PanSession panSession, String psExecutive)
        {
            // Lists function permissions held by direct children of the session role. The
            // executive filter is optional, and an empty psExecutive returns all of them.
            StringBuilder lStr = new StringBuilder();
            lStr.Append("select ID,roleid_xid as ROLEID,EXECUTIVE from Ad_FunctionPurview fp  ");
            lStr.Append(" where exists(select 1 from rolestree ro where fp.roleid_xid=ro.roleID  ");
            // The session role id is inserted into the SQL text as it stands, without going
            // through SqlNumber.
            lStr.Append(" and ro.FatherID_XID="); lStr.Append(panSession.RoleID);
            lStr.Append(") ");
            if (psExecutive != "")
            {
                lStr.Append(" and fp.executive='");
                lStr.Append(EscapeSqlString(psExecutive));
                lStr.Append("'");
            }
            DataSet dataSet = domainDao.selectSqlExternal(panSession, lStr.ToString());
            dataSet.DataSetName = "FunctionPurview";
            return PanDataSetHelper.DataTransFormNoSchema(dataSet);
        }

        /// <summary>
        /// 保存功能权限修改
        /// </summary>
        /// <param name="psXML">XML字符串</param>
        public string SaveFunctionPurview(AlveLix.PanSession panSession, String psXML)
        {
            string strErrMsg = "";
            //解析
            XmlDocument doc;
            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(psXML);

                List<string> lstAddRole = new List<string>();
                List<string> lstAddExecu = new List<string>();
                List<string> lstDelRole = new List<string>();
                List<string> lstDelExecu = new List<string>();
                // The role and executive lists are parallel, as in SaveRoleMenu.
                foreach (XmlNode xn in doc.DocumentElement.SelectNodes("Row"))
                {
                    // ADD "Y" queues an insert. Any other value queues a delete, except for rows
                    // with ID "0", which are skipped. Example: ADD="N" with ID="0" produces no
                    // action.
                    if (xn.Attributes["ADD"].Value == "Y")
                    {
                        lstAddRole.Add(xn.Attributes["ROLEID"].Value);
                        lstAddExecu.Add(xn.Attributes["EXECUTIVE"].Value);
                    }
                    else
                    {
                        if (xn.Attributes["ID"].Value != "0")
                        {
                            lstDelRole.Add(xn.Attributes["ROLEID"].Value);
                            lstDelExecu.Add(xn.Attributes["EXECUTIVE"].Value);
                        }
                    }
                }
                // Deletes run before inserts in one exec_tx call, so a pair both removed and added
                // ends up present.
                strErrMsg = (string)ExecTx(panSession, (txStatus) => BathSaveFunctionPurview(panSession, lstAddRole, lstAddExecu, lstDelRole, lstDelExecu));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            string func = strErrMsg;
            return func;
        }

        /// <summary>
        /// 批量保存功能权限(增加,删除)
        /// </summary>
        private string BathSaveFunctionPurview(AlveLix.PanSession panSession, List<string> lstAddRole, List<string> lstAddExecu, List<string> lstDelRole, List<string> lstDelExecu)
        {
            string func;
            try
            {
                DeleteFunctionPurview(panSession, lstDelRole, lstDelExecu);
                InsertFunctionPurview(panSession, lstAddRole, lstAddExecu);
                func = "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return func;
        }

        private void DeleteFunctionPurview(AlveLix.PanSession panSession, List<string> lstDelRole, List<string> lstDelExecu)
        {
            // An empty delete list skips staging completely.
            if (lstDelRole.Count == 0)
                return;
            string psTmpTable = string.Empty;
            string[] strSqlArray = new string[lstDelRole.Count + 1];
            // Executive values longer than 400 characters do not fit the staging column.
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                psTmpTable = "Temp_FuncPurview" + DateTime.Now.ToString("yyyyMMddHHmmss");
                strSqlArray[0] = "Create table " + psTmpTable + "(RoleID int,Executive varchar2(400))";
            }
            else
            {
                psTmpTable = "#TempFuncPurview";
                strSqlArray[0] = "Create table " + psTmpTable + "(RoleID int,Executive varchar(400))";
            }
            for (int i = 0; i < lstDelRole.Count; i++)
            {
                strSqlArray[i + 1] = "insert into " + psTmpTable + "(RoleID,Executive) values(" + SqlNumber(lstDelRole[i]) + ",'" + EscapeSqlString(lstDelExecu[i]) + "')";
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);

            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                StringBuilder sqlBulider = new StringBuilder();
                // Oracle path: the same CONNECT BY descent as for menus. Each staged executive is
                // removed from the staged role and from every role below it in RolesTree.
                sqlBulider.Append("delete from ad_functionpurview where exists(select 1 from (  ");
                sqlBulider.Append(" select  xx.Executive,RolesTree.Roleid ");
                sqlBulider.Append(" from " + psTmpTable + " xx,RolesTree");
                sqlBulider.Append(" start with  xx.RoleID=RolesTree.RoleID");
                sqlBulider.Append(" connect by RolesTree.FatherID_XID=prior RolesTree.RoleID and xx.RoleID=prior xx.RoleID");
                sqlBulider.Append(" and xx.Executive=prior xx.Executive) a  ");
                sqlBulider.Append(" where ad_functionpurview.EXECUTIVE=a.Executive and ad_functionpurview.ROLEID_XID = a.Roleid)");

                domainDao.exec_sql(panSession, sqlBulider.ToString());
            }
            else
            {
                // Other databases delegate the cascade to the DeleteFunctionPurview stored
                // procedure, which receives the staging table name.
                IDbParameters parms = ParamUtil.getDbParameters();
                parms.AddWithValue("TempTableName", psTmpTable).DbType = DbType.String;
                string chrRetVal = domainDao.exec_sp(panSession, "DeleteFunctionPurview", parms);
                if (chrRetVal.Substring(0, 1) != "Y")
                {
                    // The staging table is dropped before throwing, so it does not outlive a
                    // failed delete.
                    domainDao.exec_sql(panSession, "drop table " + psTmpTable);
                    throw new Exception("删除功能权限出错！");
                }
            }
            domainDao.exec_sql(panSession, "drop table " + psTmpTable);
        }

        private void InsertFunctionPurview(AlveLix.PanSession panSession, List<string> lstAddRole, List<string> lstAddExecu)
        {
            // Count < 1 is the same as an empty list here.
            if (lstAddRole.Count < 1)
                return;
            string[] strSqlArray = new string[lstAddRole.Count];

            decimal ln_tmp = domainDao.getNextId(panSession, "AD_FUNCTIONPURVIEW", lstAddRole.Count);
            for (int i = 0; i < lstAddRole.Count; i++)
            {
                // A plain VALUES insert. Unlike AddRoleMenu there is no existence check, so a
                // duplicate role/executive pair gets another row.
                strSqlArray[i] = "insert into ad_functionpurview" +
                    "(ID,ROLEID_XID,EXECUTIVE) " +
                " VALUES( " + ln_tmp + ", " + SqlNumber(lstAddRole[i]) + ",'" + EscapeSqlString(lstAddExecu[i]) + "')";
                // This advances the id by one for each statement.
                ln_tmp = ++ln_tmp;
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);
        }
        #endregion 功能权限

        #region 窗体操作权限

        /// <summary>
        /// 获取窗体操作权限集合
        /// </summary>
        /// <returns>窗体操作权限集合</returns>
        public string GetOperationPurviewList(AlveLix.PanSession panSession, String psRoleID)
        {
            // Comma-joined ids of all session roles, or the single session role. The value goes
            // into the IN lists below.
            string roleId = GetUserAllRoleID(panSession).Length > 0 ? GetUserAllRoleID(panSession) : panSession.RoleID;
            StringBuilder lStr = new StringBuilder();

            // With no target role, returns the session roles' own window rows, with Y flags mapped
            // to 1 and any other value to 0.
            if ("" == psRoleID)
            {
                lStr.Append(" select ID,ROLEID_XID,WINDOW,(case INSERTABLE when 'Y' then 1 else 0 end) as INSERTABLE,(case UPDATEABLE when 'Y' then 1 else 0 end) as UPDATEABLE,(case DELETEABLE when 'Y' then 1 else 0 end) as DELETEABLE,(case REPORTABLE when 'Y' then 1 else 0 end) as REPORTABLE,(case PRINTABLE when 'Y' then 1 else 0 end) as PRINTABLE from ad_OperationPurview fp ");
                lStr.Append(" where exists(select 1 from rolestree ro where fp.ROLEID_XID=ro.roleID   and ro.RoleID in (" + roleId + ") ) ");
                lStr.Append(" order by WINDOW ");
            }
            else
            {
                //允许操作的其他角色当前没有存在的窗体
                lStr.Append("  select 0 as ID,ROLEID_XID,WINDOW,0 as INSERTABLE,0 as UPDATEABLE,0 as DELETEABLE,0 as REPORTABLE,0 as PRINTABLE from ad_OperationPurview fp ");
                lStr.Append(" where exists(select 1 from rolestree ro where fp.ROLEID_XID=ro.roleID and ro.RoleID in (" + roleId + ") ) ");
                lStr.Append(" and WINDOW not in(select WINDOW from ad_OperationPurview fp   where exists(select 1 from rolestree ro where fp.ROLEID_XID=ro.roleID   and ro.RoleID=" + SqlNumber(psRoleID) + ") ) ");
                lStr.Append(" union ");
                lStr.Append(" select ID,ROLEID_XID,WINDOW,(case INSERTABLE when 'Y' then 1 else 0 end) as INSERTABLE,(case UPDATEABLE when 'Y' then 1 else 0 end) as UPDATEABLE,(case DELETEABLE when 'Y' then 1 else 0 end) as DELETEABLE,(case REPORTABLE when 'Y' then 1 else 0 end) as REPORTABLE,(case PRINTABLE when 'Y' then 1 else 0 end) as PRINTABLE from ad_OperationPurview fp ");
                lStr.Append(" where exists(select 1 from rolestree ro where fp.ROLEID_XID=ro.roleID   and ro.RoleID = " + SqlNumber(psRoleID) + " ) ");
                lStr.Append(" order by WINDOW ");
            }
            DataSet dataSet = domainDao.selectSqlExternal(panSession, lStr.ToString());
            dataSet.DataSetName = "OperationPurview";
            return PanDataSetHelper.DataTransFormNoSchema(dataSet);
        }

        /// <summary>
        /// 获取父级角色对应的某一窗体权限
        /// </summary>
        /// <param name="psWindow">客户端窗体name</param>
        /// <returns>窗体操作权限集合</returns>
        public string GetOperationPurviewByWindow(AlveLix.PanSession panSession, String psWindow)
        {
            // Lists the flag values held by direct children of the session role, optionally for
            // one window. WINDOW itself is not selected, so rows carry only id, role and the five
            // 1/0 flags.
            StringBuilder lStr = new StringBuilder();
            lStr.Append("select ID,ROLEID_XID,(case INSERTABLE when 'Y' then 1 else 0");
            lStr.Append(" end) as INSERTABLE,(case UPDATEABLE when 'Y' then 1 else 0");
            lStr.Append(" end) as UPDATEABLE,(case DELETEABLE when 'Y' then 1 else 0");
            lStr.Append(" end) as DELETEABLE,(case REPORTABLE when 'Y' then 1 else 0");
            lStr.Append(" end) as REPORTABLE,(case PRINTABLE when 'Y' then 1 else 0 end) as PRINTABLE");
            lStr.Append(" from ad_OperationPurview fp  ");
            lStr.Append(" where exists(select 1 from rolestree ro where fp.roleid_xid=ro.roleID  ");
            lStr.Append(" and ro.FatherID_XID="); lStr.Append(panSession.RoleID);
            lStr.Append(") ");
            if (psWindow != "")
            {
                lStr.Append(" and fp.WINDOW='");
                lStr.Append(EscapeSqlString(psWindow));
                lStr.Append("'");
            }
            DataSet dataSet = domainDao.selectSqlExternal(panSession, lStr.ToString());
            dataSet.DataSetName = "OperationPurview";
            return PanDataSetHelper.DataTransFormNoSchema(dataSet);
        }

        public string SaveOperationPurview(AlveLix.PanSession panSession, String psXML)
        {
            string strErrMsg = "";
            XmlDocument doc;
            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(psXML);

                // Array layouts: add is [role, window, ins, upd, del, rep, prt]; delete is [role,
                // window]; update is [role, window, id, ins, upd, del, rep, prt]. The insert and
                // update methods read these positions.
                List<string[]> lstAdd = new List<string[]>();
                List<string[]> lstDel = new List<string[]>();
                List<string[]> lstUpdate = new List<string[]>();
                foreach (XmlNode xn in doc.DocumentElement.SelectNodes("Row"))
                {
                    // ID "0" always queues an insert, and ADD is not read for that row.
                    if (xn.Attributes["ID"].Value == "0")
                    {
                        lstAdd.Add(new string[] { xn.Attributes["ROLEID"].Value, xn.Attributes["WINDOW"].Value, xn.Attributes["INSERTABLE"].Value, xn.Attributes["UPDATEABLE"].Value, xn.Attributes["DELETEABLE"].Value, xn.Attributes["REPORTABLE"].Value, xn.Attributes["PRINTABLE"].Value });
                    }
                    else
                    {
                        // For saved rows, ADD "N" queues a delete and "C" queues an update. Any
                        // other ADD value leaves the row unchanged.
                        if (xn.Attributes["ID"].Value != "0" && xn.Attributes["ADD"].Value == "N")
                        {
                            lstDel.Add(new string[] { xn.Attributes["ROLEID"].Value, xn.Attributes["WINDOW"].Value });
                        }
                        else if (xn.Attributes["ID"].Value != "0" && xn.Attributes["ADD"].Value == "C")
                        {
                            lstUpdate.Add(new string[] { xn.Attributes["ROLEID"].Value, xn.Attributes["WINDOW"].Value, xn.Attributes["ID"].Value, xn.Attributes["INSERTABLE"].Value, xn.Attributes["UPDATEABLE"].Value, xn.Attributes["DELETEABLE"].Value, xn.Attributes["REPORTABLE"].Value, xn.Attributes["PRINTABLE"].Value });
                        }
                    }
                }
                // The order inside the transaction call is delete, then update, then insert.
                strErrMsg = (string)ExecTx(panSession, (txStatus) => BathSaveOperationPurview(panSession, lstAdd, lstDel, lstUpdate));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            string func = strErrMsg;
            return func;
        }

        private string BathSaveOperationPurview(AlveLix.PanSession panSession, List<string[]> lstAdd, List<string[]> lstDel, List<string[]> lstUpdate)
        {
            string func;
            try
            {
                // Updates run after deletes, so a row that was just deleted by the role/window
                // cascade has nothing left to update.
                DeleteOperationPurview(panSession, lstDel);
                UpdateOperationPurview(panSession, lstUpdate);
                InsertOperationPurview(panSession, lstAdd);
                func = "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return func;
        }

        private void UpdateOperationPurview(AlveLix.PanSession panSession, List<string[]> lstUpdate)
        {
            // No update rows means no staging table is created.
            if (lstUpdate.Count == 0)
                return;

            string psTmpTable = string.Empty;
            string[] strSqlArray = new string[lstUpdate.Count+1];
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                psTmpTable = "Temp_OperPurview" + DateTime.Now.ToString("yyyyMMddHHmmss");
                strSqlArray[0] = "Create table " + psTmpTable + "(RoleID int,Window varchar2(400),ID int,INSERTABLE char(1),UPDATEABLE char(1), DELETEABLE char(1),REPORTABLE char(1),PRINTABLE char(1))";
            }
            else
            {
                psTmpTable = "#TempOperPurview";
                strSqlArray[0] = "Create table " + psTmpTable + "(RoleID int,Window varchar(400),ID int,INSERTABLE char(1),UPDATEABLE char(1), DELETEABLE char(1),REPORTABLE char(1),PRINTABLE char(1))";

            }
            for (int i = 0; i < lstUpdate.Count; i++)
            {
                string[] tmplist = lstUpdate[i];
                // A flag of "1" is stored as 'Y' and any other value as 'N'. This is the reverse
                // of the 1/0 mapping done when reading.
                strSqlArray[i + 1] = "insert into " + psTmpTable + "(RoleID,Window,ID,INSERTABLE,UPDATEABLE,DELETEABLE,REPORTABLE,PRINTABLE) " +
                    "values(" + SqlNumber(tmplist[0]) + ",'" + EscapeSqlString(tmplist[1]) + "'," + SqlNumber(tmplist[2]) + ",'" + (tmplist[3] == "1" ? "Y" : "N") + "','" + (tmplist[4] == "1" ? "Y" : "N") + "','" + (tmplist[5] == "1" ? "Y" : "N") + "','" + (tmplist[6] == "1" ? "Y" : "N") + "','" + (tmplist[7] == "1" ? "Y" : "N") + "')";
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);

            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {

                // Oracle correlated update matching on id and role. It also overwrites Window, so
                // a row can be moved to another window. The WHERE EXISTS limits the update to
                // staged rows; without it, every other row would have its columns set to NULL by
                // the empty subquery.
                string strsql = "update ad_operationPurview a set (a.Window,a.INSERTABLE,a.UPDATEABLE,a.DELETEABLE,a.REPORTABLE,a.PRINTABLE)=" +
                                       "(select b.Window,b.INSERTABLE,b.UPDATEABLE,b.DELETEABLE,b.REPORTABLE,b.PRINTABLE from " + psTmpTable + " b " +
                                     "where a.id = b.id and a.roleid_xid = b.RoleID) where exists (select 1 from  " + psTmpTable + " b where a.id = b.id and a.roleid_xid = b.RoleID)";

                domainDao.exec_sql(panSession, strsql);
            }
            else
            {
                // Other databases apply the staged rows through the UpdateOperationPurview stored
                // procedure, which must return a result starting with 'Y'.
                IDbParameters parms = ParamUtil.getDbParameters();
                parms.AddWithValue("TempTableName", psTmpTable).DbType = DbType.String;
                string chrRetVal = domainDao.exec_sp(panSession, "UpdateOperationPurview", parms);
                if (chrRetVal.Substring(0, 1) != "Y")
                {
                    domainDao.exec_sql(panSession, "drop table " + psTmpTable);
                    throw new Exception("更新操作权限出错！");
                }
            }
            domainDao.exec_sql(panSession, "drop table " + psTmpTable);
        }

        private void DeleteOperationPurview(AlveLix.PanSession panSession, List<string[]> lstDel)
        {
            // An empty delete list creates no staging table.
            if (lstDel.Count == 0)
                return;
            string psTmpTable = string.Empty;
            string[] strSqlArray = new string[lstDel.Count+1];
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                psTmpTable = "Temp_OperPurview" + DateTime.Now.ToString("yyyyMMddHHmmss");
                strSqlArray[0] = "Create table " + psTmpTable + "(RoleID int,Window varchar2(400))";
            }
            else
            {
                psTmpTable = "#TempOperPurview";
                strSqlArray[0] = "Create table " + psTmpTable + "(RoleID int,Window varchar(400))";

            }
            for (int i = 0; i < lstDel.Count; i++)
            {
                string[] tmplist = lstDel[i];
                strSqlArray[i + 1] = "insert into " + psTmpTable + "(RoleID,Window) values(" + SqlNumber(tmplist[0]) + ",'" + EscapeSqlString(tmplist[1]) + "')";
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);

            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                StringBuilder sqlBulider = new StringBuilder();
                // Oracle path: each staged window is removed from the staged role and all of its
                // descendants, walked through FatherID_XID as for menus.
                sqlBulider.Append("delete from ad_operationPurview where exists(select 1 from (  ");
                sqlBulider.Append(" select  xx.Window,RolesTree.Roleid ");
                sqlBulider.Append(" from " + psTmpTable + " xx,RolesTree");
                sqlBulider.Append(" start with  xx.RoleID=RolesTree.RoleID");
                sqlBulider.Append(" connect by RolesTree.FatherID_XID=prior RolesTree.RoleID and xx.RoleID=prior xx.RoleID");
                sqlBulider.Append(" and xx.Window=prior xx.Window) a  ");
                sqlBulider.Append(" where ad_operationPurview.WINDOW=a.Window and ad_operationPurview.ROLEID_XID = a.Roleid)");
                domainDao.exec_sql(panSession, sqlBulider.ToString());
            }
            else
            {
                // Other databases delegate the cascade to the DeleteOperationPurview stored
                // procedure.
                IDbParameters parms = ParamUtil.getDbParameters();
                parms.AddWithValue("TempTableName", psTmpTable).DbType = DbType.String;
                string chrRetVal = domainDao.exec_sp(panSession, "DeleteOperationPurview", parms);
                if (chrRetVal.Substring(0, 1) != "Y")
                {
                    domainDao.exec_sql(panSession, "drop table " + psTmpTable);
                    throw new Exception("删除操作权限出错！");
                }
            }
            domainDao.exec_sql(panSession, "drop table " + psTmpTable);
        }

        private void InsertOperationPurview(AlveLix.PanSession panSession, List<string[]> lstAdd)
        {
            if (lstAdd.Count == 0)
                return;
            string[] strSqlArray = new string[lstAdd.Count];

            // Consecutive ids starting at the value getNextId returns, one per queued row.
            decimal ln_tmp = domainDao.getNextId(panSession, "AD_OPERATIONPURVIEW", lstAdd.Count);
            for (int i = 0; i < lstAdd.Count; i++)
            {
                string[] tmplist = lstAdd[i];
                // The embedded "\r\n" and spaces are only whitespace inside the SQL text.
                strSqlArray[i] = "insert into ad_OperationPurview" +
                "(ID,ROLEID_XID,WINDOW,INSERTABLE,UPDATEABLE,DELETEABLE,REPORTABLE,PRINTABLE) " +
                " \r\n                VALUES( " + ln_tmp + ", " + SqlNumber(tmplist[0]) + ",'" + EscapeSqlString(tmplist[1]) + "','" + (tmplist[2] == "1" ? "Y" : "N") + "','" + (tmplist[3] == "1" ? "Y" : "N") + "','" + (tmplist[4] == "1" ? "Y" : "N") + "','" + (tmplist[5] == "1" ? "Y" : "N") + "','" + (tmplist[6] == "1" ? "Y" : "N") + "')";
                ln_tmp = ++ln_tmp;
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);
        }

        #endregion 窗体操作权限

        #region 数据权限

        /// <summary>
        /// 获取对应角色和栏位的数据权限集合
        /// </summary>
        /// <param name="psRoleID">角色ID</param>
        /// <param name="psFactor">栏位名</param>
        /// <returns>数据权限集合</returns>
        public string GetDataPurview(AlveLix.PanSession panSession, String psRoleID,String psFactor)
        {
            // ISENABLE is always the constant 1. "where 1=1" lets each optional filter be appended
            // with " and". With both filters empty, every row is returned.
            StringBuilder lstr = new StringBuilder();
            lstr.Append("select ID,ROLEID_XID,FEATURE,FACTOR,TYPE,CARD,VALUE,MAXVALUE,MINVALUE,1 as ISENABLE");
            lstr.Append(" from ad_datapurview");
            lstr.Append(" where 1=1 ");
            if (psRoleID != "")
            {
                lstr.Append(" and ROLEID_XID=" + SqlNumber(psRoleID));
            }

            if (psFactor != "")
            {
                lstr.Append(" and FACTOR='" + EscapeSqlString(psFactor) + "'");
            }
            // Rows are ordered by role, then factor, then value and minimum.
            lstr.Append(" order by ROLEID_XID,FACTOR,VALUE,MINVALUE");
            DataSet dataSet = domainDao.selectSqlExternal(panSession, lstr.ToString());
            dataSet.DataSetName = "DATAPURVIEW";
            return PanDataSetHelper.DataTransFormNoSchema(dataSet);
        }

        /// <summary>
        /// 保存数据权限
        /// </summary>
        /// <param name="psXML">XML字符串</param>
         public string SaveDataPurview(AlveLix.PanSession panSession, String psXML)
        {
            string strErrMsg = "";
            XmlDocument doc;
            try
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(psXML);

                List<string[]> lstAdd = new List<string[]>();
                List<string[]> lstDel = new List<string[]>();
                List<string[]> lstUpdate = new List<string[]>();
                // ID "0" queues an insert; FLAG "DEL" queues a delete and FLAG "UPDATE" an update;
                // any other FLAG is ignored. Add arrays are [role, feature, factor, type, card,
                // value, min, max]; delete arrays are [id, role, factor]; update arrays have id in
                // front of the add layout.
                foreach (XmlNode xn in doc.DocumentElement.SelectNodes("Row"))
                {
                    if (xn.Attributes["ID"].Value == "0" )
                    {
                        lstAdd.Add(new string[] { xn.Attributes["ROLEID_XID"].Value, xn.Attributes["FEATURE"].Value, xn.Attributes["FACTOR"].Value, xn.Attributes["TYPE"].Value, xn.Attributes["CARD"].Value, xn.Attributes["VALUE"].Value, xn.Attributes["MINVALUE"].Value, xn.Attributes["MAXVALUE"].Value });
                     }
                    else
                    {
                        if (xn.Attributes["ID"].Value != "0"&& xn.Attributes["FLAG"].Value == "DEL")
                        {
                            lstDel.Add(new string[] { xn.Attributes["ID"].Value, xn.Attributes["ROLEID_XID"].Value, xn.Attributes["FACTOR"].Value });
                        }
                        else if (xn.Attributes["ID"].Value != "0" && xn.Attributes["FLAG"].Value == "UPDATE")
                        {
                            lstUpdate.Add(new string[] { xn.Attributes["ID"].Value, xn.Attributes["ROLEID_XID"].Value, xn.Attributes["FEATURE"].Value, xn.Attributes["FACTOR"].Value, xn.Attributes["TYPE"].Value, xn.Attributes["CARD"].Value, xn.Attributes["VALUE"].Value, xn.Attributes["MINVALUE"].Value, xn.Attributes["MAXVALUE"].Value });
                        }
                    }
                }
                strErrMsg = (string)ExecTx(panSession, (txStatus) => BathSaveDataPurview(panSession, lstAdd, lstDel, lstUpdate));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            string func = strErrMsg;
            return func;
        }

        /// <summary>
        /// 批量保存数据权限(增加,删除,修改)
        /// </summary>
        private string BathSaveDataPurview(AlveLix.PanSession panSession, List<string[]> lstAdd, List<string[]> lstDel, List<string[]> lstUpdate)
        {
            string func;
            try
            {
                // Deletes run first, then updates, then inserts, all in one exec_tx call.
                DeleteDataPurview(panSession, lstDel);
                UpdateDataPurview(panSession, lstUpdate);
                InsertDataPurview(panSession, lstAdd);
                func = "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return func;
        }

        private void DeleteDataPurview(AlveLix.PanSession panSession, List<string[]> lstDel)
        {
            // An empty list skips staging.
            if (lstDel.Count == 0)
                return;
            string psTmpTable = string.Empty;
            string[] strSqlArray = new string[lstDel.Count + 1];
            // Factor is limited to 40 characters in the staging table.
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                psTmpTable = "Temp_DataPurview" + DateTime.Now.ToString("yyyyMMddHHmmss");
                strSqlArray[0] = "Create table " + psTmpTable + "(ID int, RoleID int,Factor varchar2(40))";
            }
            else
            {
                psTmpTable = "#TempDataPurview";
                strSqlArray[0] = "Create table " + psTmpTable + "(ID int,RoleID int,Factor varchar(40))";

            }
            for (int i = 0; i < lstDel.Count; i++)
            {
                string[] tmplist = lstDel[i];
                strSqlArray[i + 1] = "insert into " + psTmpTable + "(ID,RoleID,Factor) values(" + SqlNumber(tmplist[0]) + "," + SqlNumber(tmplist[1]) + ",'" + EscapeSqlString(tmplist[2]) + "')";
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);

            // Unlike the other delete paths, data permissions use the DeleteDataPurview stored
            // procedure for Oracle as well, passing the staging table name.
            IDbParameters parms = ParamUtil.getDbParameters();
            parms.AddWithValue("TempTableName", psTmpTable).DbType = DbType.String;
            string chrRetVal = domainDao.exec_sp(panSession, "DeleteDataPurview", parms);
            if (chrRetVal.Substring(0, 1) != "Y")
            {
                domainDao.exec_sql(panSession, "drop table " + psTmpTable);
                throw new Exception("删除数据权限出错！");
            }
            domainDao.exec_sql(panSession, "drop table " + psTmpTable);
        }

        private void InsertDataPurview(AlveLix.PanSession panSession, List<string[]> lstAdd)
        {
            if (lstAdd.Count == 0)
                return;
            string[] strSqlArray = new string[lstAdd.Count];

            // Consecutive ids start at the value getNextId returns for AD_DATAPURVIEW.
            decimal ln_tmp = domainDao.getNextId(panSession, "AD_DATAPURVIEW", lstAdd.Count);
            for (int i = 0; i < lstAdd.Count; i++)
            {
                string[] tmplist = lstAdd[i];
                // Every value, the role id included, is written as a quoted string literal. The
                // role id does not go through SqlNumber here.
                strSqlArray[i] = "insert into AD_DATAPURVIEW "+
                 "(ID,RoleID_xid,FEATURE,FACTOR,TYPE,CARD,VALUE,MINVALUE,MAXVALUE) values" +
                "(" + Convert.ToString(ln_tmp) + ", '" + EscapeSqlString(tmplist[0]) + "','" + EscapeSqlString(tmplist[1]) + "','" + EscapeSqlString(tmplist[2]) + "','" + EscapeSqlString(tmplist[3]) + "','" + EscapeSqlString(tmplist[4]) + "','" + EscapeSqlString(tmplist[5]) + "','" + EscapeSqlString(tmplist[6]) + "','" + EscapeSqlString(tmplist[7]) + "')";
                ln_tmp++;
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);
        }

        private void UpdateDataPurview(AlveLix.PanSession panSession, List<string[]> lstUpdate)
        {
            // No updates means no staging table.
            if (lstUpdate.Count == 0)
                return;

            string psTmpTable = string.Empty;
            string[] strSqlArray = new string[lstUpdate.Count + 1];
            // VALUE may be up to 200 characters. The other text columns are limited to 40.
            if (ParamUtil.getDbDialect().ServiceDBType == PanDataBaseType.Oracle)
            {
                psTmpTable = "Temp_DataPurview" + DateTime.Now.ToString("yyyyMMddHHmmss");
                strSqlArray[0] = "Create table " + psTmpTable + "(ID int,RoleID int,FEATURE varchar2(40),FACTOR varchar2(40),TYPE varchar2(40), CARD varchar2(40),VALUE varchar2(200),MINVALUE varchar2(40),MAXVALUE varchar2(40))";
            }
            else
            {
                psTmpTable = "#TempDataPurview";
                strSqlArray[0] = "Create table " + psTmpTable + "(ID int,RoleID int,FEATURE varchar(40),FACTOR varchar(40),TYPE varchar(40), CARD varchar(40),VALUE varchar(200),MINVALUE varchar(40),MAXVALUE varchar(40))";

            }
            for (int i = 0; i < lstUpdate.Count; i++)
            {
                string[] tmplist = lstUpdate[i];
                strSqlArray[i + 1] = "insert into " + psTmpTable + "(ID,RoleID,FEATURE,FACTOR,TYPE,CARD,VALUE,MINVALUE,MAXVALUE) " +
                    "values(" + SqlNumber(tmplist[0]) + "," + SqlNumber(tmplist[1]) + ",'" + EscapeSqlString(tmplist[2]) + "','" + EscapeSqlString(tmplist[3]) + "','" + EscapeSqlString(tmplist[4]) + "','" + EscapeSqlString(tmplist[5]) + "','" + EscapeSqlString(tmplist[6]) + "','" + EscapeSqlString(tmplist[7]) + "','" + EscapeSqlString(tmplist[8]) + "')";
            }
            domainDao.ExecuteNonQueryList(panSession, strSqlArray);

            // For both dialects the UpdateDataPurview stored procedure applies the staged rows.
            // Its result must start with 'Y'.
            IDbParameters parms = ParamUtil.getDbParameters();
            parms.AddWithValue("TempTableName", psTmpTable).DbType = DbType.String;
            string chrRetVal = domainDao.exec_sp(panSession, "UpdateDataPurview", parms);
            if (chrRetVal.Substring(0, 1) != "Y")
            {
                domainDao.exec_sql(panSession, "drop table " + psTmpTable);
                throw new Exception("更新操作权限出错！");
            }
            domainDao.exec_sql(panSession, "drop table " + psTmpTable);
        }
        #endregion 数据权限

        /// <summary>
        /// 获取下拉列表
        /// </summary>
        /// <param name="psTableName">数据库表名</param>
        /// <param name="psIDFieldName">列表ID栏名</param>
        /// <param name="psNameFieldName">列表名栏名</param>
        public string GetDownList(AlveLix.PanSession panSession, String psTableName, String psIDFieldName, String psNameFieldName)
        {
            // The table and column names are placed into the SQL text exactly as given, aliased as
            // ID and NAME. The result root element is ValueList.
            string lstr = "select " + psIDFieldName + " as ID," + psNameFieldName + " as NAME from " + psTableName;
            DataSet dataSet = domainDao.selectSqlExternal(panSession, lstr);
            dataSet.DataSetName = "ValueList";
            return PanDataSetHelper.DataTransFormNoSchema(dataSet);
        }

        private String GetUserAllRoleID(AlveLix.PanSession panSession)
        {
            // Returns "" when the session has zero or one role. Callers then fall back to
            // panSession.RoleID.
            String roleId = "";
            if (panSession.RoleList.Count > 1)
            {
                int i;
                // The loop stops one short of the end so that no trailing comma is written.
                // Example: roles [3, 7, 9] become "3,7,9".
                for (i = 0; i < panSession.RoleList.Count - 1; i++)
                {
                    roleId += panSession.RoleList[i].RoleId + ",";
                }
                // After the loop, i equals Count - 1, so this appends the last role id.
                roleId += panSession.RoleList[i].RoleId;
            }
            return roleId;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            // Doubles each single quote so a value stays inside its SQL string literal: it's
            // becomes it''s. Null stays null, and concatenating null in C# adds no text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 将数字字符串规范为SQL数值常量
        /// </summary>
        private static string SqlNumber(string value)
        {
            // Parses as a 64-bit integer with invariant culture. NumberStyles.Integer allows
            // surrounding whitespace and a leading sign. Example: " 42 " gives "42", "+7" gives
            // "7" and "-3" stays "-3". Input such as "1.5" or "" throws FormatException, null
            // throws ArgumentNullException, and values outside the long range throw
            // OverflowException.
            return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

    }
}
