/*
 * Runs as a scheduled plugin task that keeps close-account periods in D_CLOSEACCOUNTS current and
 * then rebuilds the ZS_CLOSEACCOUNTCATCH lookup table from them. UpdateCloseAccounts first passes
 * Delegate_UpdateCloseAccounts to ExecTx, which disables expired periods and enables periods that
 * cover today. It then calls buildCatch. buildCatch reads the enabled periods, the company tree
 * and the linked document types, and expands each period into one row per affected organization.
 * getDocList and addChildIdByParentOrgId turn the prefetched tables into a document list and a
 * descendant list. Each SQL statement has a SQL Server form and an Oracle form, chosen by
 * SystemFunction.DBType.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using AlveLix;
using PanServerExternalFunction;
using AlveLix.DBOperation;
using AlveLix.LogHelper;

namespace govServerFunction
{
    /// <summary>
    /// 定时任务:对冻结时间做状态更新处理
    /// <creatdt>2020/2/25</creatdt>
    /// </summary>
    [PanPluginClassAttr]
    public class CloseAccountsServerFunction : SyviVo
    {
        #region 封账的定时任务
        /// <summary>
        /// Entry point for the scheduled job. It returns true when both steps finish; any failure
        /// is logged and rethrown, so the caller sees an exception rather than false.
        /// </summary>
        [PanPlugInFunctionAttr("封账的定时任务", "", PlugInFunctionType.Self, new string[] { })]
        public bool UpdateCloseAccounts()
        {
            try
            {
                // The status update is wrapped as a PanTransactionDelegate and passed to ExecTx
                // with an empty parameter array, which the delegate ignores.
                RunServerFunction.DBFunction.ExecTx(new AlveLix.DBOperation.PanTransactionDelegate(
                    delegate(object[] p_Param)
                    {
                        return Delegate_UpdateCloseAccounts();
                    }), new object[] { });
                // buildCatch runs after ExecTx returns and outside the delegate, so it reads the
                // ENABLE flags just written; if ExecTx throws, the cache is not rebuilt in this
                // run.
                buildCatch();
                
            }
            catch (Exception ex)
            {
                // The failure goes to the CloseAccounts log category before the exception is
                // rethrown, keeping only the original message text.
                TextLogger.WriteLog("CloseAccounts", "更新封账表异常(UpdateCloseAccounts)：" + ex.Message);
                throw new Exception("更新封账表异常：" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Applies two updates in order: first it expires periods whose end date has passed, then
        /// it enables periods whose range contains today. Both skip rows that have OPENMANCODE_XID
        /// set, so a row stamped by the first update, or one opened by hand, is left alone by later
        /// runs.
        /// </summary>
        private bool Delegate_UpdateCloseAccounts()
        {
            // Expired rows get ENABLE='N', OPENTIME set to now and OPENMANCODE_XID set to the
            // current user id. The SQL Server form compares ENDDATE with the current timestamp
            // rendered by convert style 20 as 'yyyy-mm-dd hh:mi:ss'.
            string sql = string.Format(@"update [D_CLOSEACCOUNTS] set [ENABLE]='N',OPENTIME=GETDATE(),OPENMANCODE_XID={0} where OPENMANCODE_XID is null and ENDDATE < convert(nvarchar,getdate(),20) "
                     , RunServerFunction.CurrentUserID);

            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                // The Oracle form compares with today truncated to midnight, so a period stays
                // unexpired for the whole of its end day.
                sql = string.Format(@"update D_CLOSEACCOUNTS set ENABLE='N',OPENTIME=sysdate,OPENMANCODE_XID={0} where OPENMANCODE_XID is null and ENDDATE < to_date(to_char(sysdate,'yyyy-mm-dd'),'yyyy-mm-dd') "
                    , RunServerFunction.CurrentUserID);
            }

            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);

            // Sets ENABLE='Y' and clears OPENTIME on rows whose BEGINDATE..ENDDATE range includes
            // the current timestamp, acting only on rows still without OPENMANCODE_XID.
            sql = @"update [D_CLOSEACCOUNTS] set [ENABLE]='Y',OPENMANCODE_XID = null,OPENTIME=null where OPENMANCODE_XID is null and BEGINDATE <= convert(nvarchar,getdate(),20) and convert(nvarchar,getdate(),20) <= ENDDATE ";

            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                // Same test against today's midnight, inclusive at both ends.
                sql = @"update D_CLOSEACCOUNTS set ENABLE='Y',OPENMANCODE_XID = null,OPENTIME=null where OPENMANCODE_XID is null 
                    and BEGINDATE <= to_date(to_char(sysdate,'yyyy-mm-dd'),'yyyy-mm-dd') 
                    and to_date(to_char(sysdate,'yyyy-mm-dd'),'yyyy-mm-dd') <= ENDDATE ";
            }

            // Neither update's row count is checked; the delegate returns true once both
            // statements succeed.
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);

 
            return true;
        }

        /// <summary>
        /// 构造ZS_CLOSEACCOUNTCATCH表数据
        /// </summary>
        /// <returns></returns>
        private bool buildCatch()
        {
            //创建执行脚本
            StringBuilder sb_doScript = new StringBuilder();

            //得到当前组织树
            string isnull = "isnull";
            // The null-default function is isnull on SQL Server and nvl on Oracle. It turns a
            // missing PARENTID into -1, so top-level companies never match a real parent id in
            // addChildIdByParentOrgId.
            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                isnull = "nvl";
            }
            // Only valid companies (ISCOMPANY='Y', INVALID='N') are loaded, joined to
            // ORGANIZATION_NODE for the parent link, so descendant expansion never reaches
            // non-company or invalid organizations.
            string sql = $@"SELECT 
                        o.ID,o.CODE,o.NAME,{isnull}(r.PARENTID,-1) PARENTID
                      FROM D_ORGANIZATION o 
                      join ORGANIZATION_NODE r on o.ID=r.RECORDID
                      where ISCOMPANY='Y' and INVALID='N'";
            DataSet ds = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,
                sql);

            DataTable dt_orgList = ds.Tables[0];


            //获取有效的封账内
            sql = @"SELECT 
	                CLOSEORGNAME_XID,ISJUNIOR,ISALLCLOSE,ISPARTCONTAIN,ISPARTDEBAR,BEGINDATE,CONVERT(varchar(100), ENDDATE, 20) as ENDDATE,BILLCODE
                FROM D_CLOSEACCOUNTS where ENABLE='Y'";

            // Only enabled periods are read, so this depends on the status update having run
            // first. The Oracle query also selects ID, which only the Oracle branches read to look
            // up D_CloseAccountsPCRY. It renders ENDDATE with a 23:59:59 time so the cached end
            // covers the whole day.
            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
            {
                sql = @"SELECT 
	                CLOSEORGNAME_XID,ISJUNIOR,ISALLCLOSE,ISPARTCONTAIN,ISPARTDEBAR,BEGINDATE,to_char(ENDDATE, 'yyyy-mm-dd') || ' 23:59:59' as ENDDATE,BILLCODE,ID
                FROM D_CLOSEACCOUNTS where ENABLE='Y'";
            }

            ds = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,sql);

            DataTable dt_closeAccount = ds.Tables[0];


            //确收数据关联的单据
            sql = @"SELECT 
	                CLOSEORGNAME_XID,doc.DOCTYPE as docId,'in' as ikey
                FROM D_CLOSEACCOUNTS ca
                join D_CLOSEACCOUNTSDOCBH pc on pc.SHEETPOINTER_XID = ca.ID
                join AD_MENUTREE doc on pc.CONTAINDOC_XID=doc.ID
                where ISPARTCONTAIN = 'Y' and ENABLE='Y'  and doc.DOCTYPE is not null  
                union all
                SELECT 
	                CLOSEORGNAME_XID,doc.DOCTYPE as docId,'out' as ikey
                FROM D_CLOSEACCOUNTS ca
                join D_CLOSEACCOUNTSDOC pc on pc.SHEETPOINTER_XID = ca.ID
                join AD_MENUTREE doc on pc.CLOSEDOC_XID=doc.ID
                where ISPARTDEBAR = 'Y' and ENABLE='Y'  and doc.DOCTYPE is not null";
            // Loads document types for the partial rules. Rows from D_CLOSEACCOUNTSDOCBH are
            // tagged 'in' when ISPARTCONTAIN='Y', and rows from D_CLOSEACCOUNTSDOC are tagged
            // 'out' when ISPARTDEBAR='Y'. Menu entries without a DOCTYPE are dropped, and
            // getDocList later filters this table by tag and organization.
            ds = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sql);

            DataTable dt_closeDoc = ds.Tables[0];

            //限制当前使用组织封禁所有单据处理(不包含下级)
            int i_maxId = 1;
            // Six passes follow, one per rule kind and scope: type 0 closes all documents, 1
            // closes the listed documents, and -1 marks the listed exempt documents, each first
            // without and then with descendants. i_maxId numbers every generated row from 1 upward
            // across all passes; this works because the table is truncated before the inserts. A
            // period whose ISJUNIOR is neither 'Y' nor 'N' matches no pass, and one with several
            // 'Y' rule flags appears in several passes.
            DataRow[] rows = dt_closeAccount.Select("ISALLCLOSE = 'Y' and ISJUNIOR='N'");
            
            foreach (DataRow row in rows)
            {
                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    string nopeoples = "";
                    // Oracle rows also carry noPeople, the comma-joined code_xID values from
                    // D_CloseAccountsPCRY for this period. For codes 4 and 9 the loop builds
                    // "4,9," and TrimEnd leaves "4,9"; with no people the value stays empty.
                    DataTable pcryList = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_CloseAccountsPCRY where sheetpointer_xid=" + row["ID"].ToString()).Tables[0];
                    for (int iPcry = 0; iPcry < pcryList.Rows.Count; iPcry++)
                    {
                        nopeoples += pcryList.Rows[iPcry]["code_xID"].ToString() + ",";
                    }
                    nopeoples = nopeoples.TrimEnd(new char[] { ',' });


                    // Inserts are not run here but appended to one script. The Oracle form writes
                    // docXid 'none' for whole-organization closure and uses to_date for both ends.
                    // BILLCODE passes through toSqlText so any embedded quotes are doubled.
                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'none',to_date('{2}','yyyy/mm/dd hh24:mi:ss'),to_date('{3}','yyyy/mm/dd hh24:mi:ss'),'{4}',{5},sysdate,'" + nopeoples + "');",
                        row["CLOSEORGNAME_XID"],
                        0,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                }
                else
                {
                    // The SQL Server form writes an empty docXid, passes both dates as quoted text
                    // and omits noPeople.
                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'','{2}','{3}','{4}',{5},GETDATE());",
                        row["CLOSEORGNAME_XID"],
                        0,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));

                }
            }

            //限制当前使用组织封禁所有单据处理(包含下级组织)
            rows = dt_closeAccount.Select("ISALLCLOSE = 'Y' and ISJUNIOR='Y'");
            foreach (DataRow row in rows)
            {
                //当前组织
                int closeOrgId = Convert.ToInt32(row["CLOSEORGNAME_XID"]);
                // nopeoples is declared outside the Oracle branch here so that the descendant rows
                // below reuse the period's own list. On SQL Server it stays empty and is not
                // written.
                string nopeoples = "";
                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    DataTable pcryList = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_CloseAccountsPCRY where sheetpointer_xid=" + row["ID"].ToString()).Tables[0];
                    for (int iPcry = 0; iPcry < pcryList.Rows.Count; iPcry++)
                    {
                        nopeoples += pcryList.Rows[iPcry]["code_xID"].ToString() + ",";
                    }
                    nopeoples = nopeoples.TrimEnd(new char[] { ',' });

                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'none',to_date('{2}','yyyy/mm/dd hh24:mi:ss'),to_date('{3}','yyyy/mm/dd hh24:mi:ss'),'{4}',{5},sysdate,'" + nopeoples + "');",
                        closeOrgId,
                        0,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                }
                else
                {
                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'','{2}','{3}','{4}',{5},GETDATE());",
                            closeOrgId,
                            0,
                            row["BEGINDATE"],
                            row["ENDDATE"].ToString(),
                            toSqlText(row["BILLCODE"]),
                            i_maxId++));
                }

                //当前下级组织
                List<int> childOrgIds = new List<int>();
                // Collects every descendant company depth-first. Each one then gets a row with the
                // same dates, bill code and, on Oracle, the same noPeople as the period's own
                // organization.
                addChildIdByParentOrgId(closeOrgId, dt_orgList, ref childOrgIds);

                foreach (int orgId in childOrgIds)
                {
                    if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                    {
                        sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'none',to_date('{2}','yyyy/mm/dd hh24:mi:ss'),to_date('{3}','yyyy/mm/dd hh24:mi:ss'),'{4}',{5},sysdate,'" + nopeoples + "');",
                        orgId,
                        0,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                    }
                    else
                    {
                        sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'','{2}','{3}','{4}',{5},GETDATE());",
                        orgId,
                        0,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                    }
                }
            }

            //限制当前使用组织封禁特定单据处理(不包含下级组织)
            rows = dt_closeAccount.Select("ISPARTCONTAIN = 'Y' and ISJUNIOR='N'");
            foreach (DataRow row in rows)
            {
                int closeOrgId = Convert.ToInt32(row["CLOSEORGNAME_XID"]);
                // Type 1 selects the 'in' list for this organization, a comma list such as
                // "12,15".
                string docList = getDocList(closeOrgId, 1, dt_closeDoc);

                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    string nopeoples = "";
                    DataTable pcryList = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_CloseAccountsPCRY where sheetpointer_xid=" + row["ID"].ToString()).Tables[0];
                    for (int iPcry = 0; iPcry < pcryList.Rows.Count; iPcry++)
                    {
                        nopeoples += pcryList.Rows[iPcry]["code_xID"].ToString() + ",";
                    }
                    nopeoples = nopeoples.TrimEnd(new char[] { ',' });

                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'{2}',to_date('{3}','yyyy/mm/dd hh24:mi:ss'),to_date('{4}','yyyy/mm/dd hh24:mi:ss'),'{5}',{6},sysdate,'" + nopeoples + "');",
                    closeOrgId,
                    1,
                    docList,
                    row["BEGINDATE"],
                    row["ENDDATE"].ToString(),
                    toSqlText(row["BILLCODE"]),
                    i_maxId++));
                }
                else
                {
                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'{2}','{3}','{4}','{5}',{6},GETDATE());",
                    closeOrgId,
                    1,
                    docList,
                    row["BEGINDATE"],
                    row["ENDDATE"].ToString(),
                    toSqlText(row["BILLCODE"]),
                    i_maxId++));
                }
            }

            //限制当前使用组织封禁特定单据处理(包含下级组织)
            rows = dt_closeAccount.Select("ISPARTCONTAIN = 'Y' and ISJUNIOR='Y'");
            foreach (DataRow row in rows)
            {
                int closeOrgId = Convert.ToInt32(row["CLOSEORGNAME_XID"]);

                //当前组织
                string docList = getDocList(closeOrgId, 1, dt_closeDoc);
                string nopeoples = "";

                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    DataTable pcryList = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_CloseAccountsPCRY where sheetpointer_xid=" + row["ID"].ToString()).Tables[0];
                    for (int iPcry = 0; iPcry < pcryList.Rows.Count; iPcry++)
                    {
                        nopeoples += pcryList.Rows[iPcry]["code_xID"].ToString() + ",";
                    }
                    nopeoples = nopeoples.TrimEnd(new char[] { ',' });

                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'{2}',to_date('{3}','yyyy/mm/dd hh24:mi:ss'),to_date('{4}','yyyy/mm/dd hh24:mi:ss'),'{5}',{6},sysdate,'" + nopeoples + "');",
                    closeOrgId,
                    1,
                    docList,
                    row["BEGINDATE"],
                    row["ENDDATE"].ToString(),
                    toSqlText(row["BILLCODE"]),
                    i_maxId++));
                }
                else
                {
                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'{2}','{3}','{4}','{5}',{6},GETDATE());",
                    closeOrgId,
                    1,
                    docList,
                    row["BEGINDATE"],
                    row["ENDDATE"].ToString(),
                    toSqlText(row["BILLCODE"]),
                    i_maxId++));
                }

                //当前下级组织
                List<int> childOrgIds = new List<int>();
                // Descendants receive the docList computed for the period's own organization, not
                // any entries of their own in dt_closeDoc.
                addChildIdByParentOrgId(closeOrgId, dt_orgList, ref childOrgIds);

                foreach (int orgId in childOrgIds)
                {
                    if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                    {
                        sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'{2}',to_date('{3}','yyyy/mm/dd hh24:mi:ss'),to_date('{4}','yyyy/mm/dd hh24:mi:ss'),'{5}',{6},sysdate,'" + nopeoples + "');",
                        orgId,
                        1,
                        docList,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                    }
                    else
                    {
                        sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'{2}','{3}','{4}','{5}',{6},GETDATE());",
                        orgId,
                        1,
                        docList,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                    }
                }
            }

            //限制当前使用组织解封特定单据处理(不包含下级组织)
            rows = dt_closeAccount.Select("ISPARTDEBAR = 'Y' and ISJUNIOR='N'");
            foreach (DataRow row in rows)
            {
                int closeOrgId = Convert.ToInt32(row["CLOSEORGNAME_XID"]);
                // Type -1 selects the 'out' list, the documents exempted from closure.
                string docList = getDocList(closeOrgId, -1, dt_closeDoc);
                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    string nopeoples = "";
                    DataTable pcryList = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_CloseAccountsPCRY where sheetpointer_xid=" + row["ID"].ToString()).Tables[0];
                    for (int iPcry = 0; iPcry < pcryList.Rows.Count; iPcry++)
                    {
                        nopeoples += pcryList.Rows[iPcry]["code_xID"].ToString() + ",";
                    }
                    nopeoples = nopeoples.TrimEnd(new char[] { ',' });

                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'{2}',to_date('{3}','yyyy/mm/dd hh24:mi:ss'),to_date('{4}','yyyy/mm/dd hh24:mi:ss'),'{5}',{6},sysdate,'" + nopeoples + "');",
                    closeOrgId,
                    -1,
                    docList,
                    row["BEGINDATE"],
                    row["ENDDATE"].ToString(),
                    toSqlText(row["BILLCODE"]),
                    i_maxId++));
                }
                else
                {
                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'{2}','{3}','{4}','{5}',{6},GETDATE());",
                        closeOrgId,
                        -1,
                        docList,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                }
            }

            //限制下级组织解封特定单据处理(包含下级组织)
            rows = dt_closeAccount.Select("ISPARTDEBAR = 'Y' and ISJUNIOR='Y'");
            foreach (DataRow row in rows)
            {
                //当前组织
                int closeOrgId = Convert.ToInt32(row["CLOSEORGNAME_XID"]);
                string docList = getDocList(closeOrgId, -1, dt_closeDoc);
                string nopeoples = "";
                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    DataTable pcryList = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_CloseAccountsPCRY where sheetpointer_xid=" + row["ID"].ToString()).Tables[0];
                    for (int iPcry = 0; iPcry < pcryList.Rows.Count; iPcry++)
                    {
                        nopeoples += pcryList.Rows[iPcry]["code_xID"].ToString() + ",";
                    }
                    nopeoples = nopeoples.TrimEnd(new char[] { ',' });
                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'{2}',to_date('{3}','yyyy/mm/dd hh24:mi:ss'),to_date('{4}','yyyy/mm/dd hh24:mi:ss'),'{5}',{6},sysdate,'" + nopeoples + "');",
                        closeOrgId,
                        -1,
                        docList,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                }
                else
                {
                    sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'{2}','{3}','{4}','{5}',{6},GETDATE());",
                        closeOrgId,
                        -1,
                        docList,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                }


                //当前下级组织
                List<int> childOrgIds = new List<int>();
                addChildIdByParentOrgId(closeOrgId, dt_orgList, ref childOrgIds);

                foreach (int orgId in childOrgIds)
                {
                    if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                    {
                        sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME,noPeople)VALUES({0},{1},'{2}',to_date('{3}','yyyy/mm/dd hh24:mi:ss'),to_date('{4}','yyyy/mm/dd hh24:mi:ss'),'{5}',{6},sysdate,'" + nopeoples + "');",
                        orgId,
                        -1,
                        docList,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                    }
                    else
                    {
                        sb_doScript.AppendLine(string.Format(@"INSERT INTO ZS_CloseAccountCatch(orgId,type,docXid,BEGINDATE,ENDDATE,BILLCODE,ID,UPDATETIME)VALUES({0},{1},'{2}','{3}','{4}','{5}',{6},GETDATE());",
                        orgId,
                        -1,
                        docList,
                        row["BEGINDATE"],
                        row["ENDDATE"].ToString(),
                        toSqlText(row["BILLCODE"]),
                        i_maxId++));
                    }
                }
            }
           
            //加载到DB
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, @"truncate table ZS_CLOSEACCOUNTCATCH");
            // The table is truncated just before this, so with no enabled periods it ends up empty
            // and no insert script runs.
            if (sb_doScript.Length > 0)
            { 
                if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.ORACLE)
                {
                    // On Oracle the semicolon-ended inserts are wrapped in begin ... end; so they
                    // run as one anonymous PL/SQL block; SQL Server takes the batch as it is.
                    sb_doScript.Insert(0, "begin ");
                    sb_doScript.Append(" end;");
                }
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sb_doScript.ToString());
            }
            return true;
        }

        /// <summary>
        /// 转义SQL文本中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string toSqlText(object value)
        {
            // Doubles single quotes for literal SQL text, so a'b becomes a''b. null becomes empty,
            // and DBNull.Value also yields empty through its ToString.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 获取单据以","分隔的字符串
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="type"></param>
        /// <param name="dt_doc"></param>
        /// <returns></returns>
        private string getDocList(int orgId, int type, DataTable dt_doc)
        {
            string docList = "";
            // Type 1 gives the 'in' tag and any other value gives 'out'. Rows are filtered by tag
            // and organization only, so two enabled periods for the same organization share the
            // merged document list.
            DataRow[] rows = dt_doc.Select(string.Format("ikey = '{0}' and CLOSEORGNAME_XID='{1}'", type == 1 ? "in" : "out", orgId));
            foreach (DataRow row in rows)
            {
                docList += string.Format("{0},", row["docId"].ToString());
            }

            if (rows.Length > 0)
            {
                // Drops the trailing comma: docIds 5 and 7 build "5,7," and end as "5,7". With no
                // matching rows the result is empty.
                docList = docList.Substring(0, docList.Length - 1);
            }

            return docList;
        }

        /// <summary>
        /// 根据组织ID,递归获取所属子集组织ID组集合
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="dt_orgList"></param>
        /// <param name="childOrgIds"></param>
        private void addChildIdByParentOrgId(int orgId,DataTable dt_orgList,ref List<int> childOrgIds)
        {
            // Appends each direct child of orgId, then that child's own descendants, before moving
            // to the next sibling; a leaf returns at once. No visited set is kept, so the walk
            // relies on the PARENTID links forming a tree.
            DataRow[] array = dt_orgList.Select(string.Format("PARENTID={0}",orgId));
            if (array.Length == 0)
                return;
            foreach(DataRow add in array)
            {
                int childOrgId = Convert.ToInt32(add["ID"]);
                childOrgIds.Add(childOrgId);
                addChildIdByParentOrgId(childOrgId, dt_orgList, ref childOrgIds);
            }            
        }
        #endregion
    }
}
