/*
 * Loads budget rows from data.xml in the project public path and bulk-inserts them into
 * jsp_budgetinfo, one INSERT statement per row. Each public entry runs its worker through
 * DBFunction.ExecTx. The worker reads Configs.xml, reserves a block of IDs by advancing the
 * JSP_BUDGETADJUST entry in ad_sequence past the row count, then builds the statements with IDs
 * counted up from the block start. GetBudgetInfoTrue then loads code-to-ID dictionaries for
 * departments and cost items of the given year through GetDicInfo, with the year quoted by
 * EscapeSqlValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using PanSchema.DomainObject;
using PanServerExternalFunction;
using AlveLix;
using PanSchemaSimpleExpression;
using System.Collections;

namespace BranoLor
{
    public class BudgetServiceExternal : SyviVo
    {
        /// <summary>
        /// 预算年度确认获取
        /// </summary>
        public bool GetAdjustInfo()
        {
            // The delegate ignores its argument array, and null is passed for it. ExecTx's object
            // result is cast back to bool, which is true whenever the worker finishes.
            bool result = (bool)RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                return GetAdjustInfoTrue();
            }, null);
            return result;
        }

        /// <summary>
        /// 调整年度具体方法
        /// </summary>
        private bool GetAdjustInfoTrue()
        {
            //读取配置文件
            XmlDocument xmlDoc = GetConfigXml();

            //获取相关配置参数
            string Url = xmlDoc.SelectSingleNode("//Host").InnerText;
            // SelectSingleNode returns null when Host or TimeOut is missing from Configs.xml, so
            // reading InnerText then throws NullReferenceException.
            string TimeOut = xmlDoc.SelectSingleNode("//TimeOut").InnerText;

            DataSet ds = new DataSet();

            //加载webService返回的虚拟数据
            string strPathAndQuery = Path.Combine(PanEnvironment.ProjectPublicPath, "data.xml");

            // ReadXml infers the schema from data.xml, and only Tables[0] is used below. Its
            // element names must therefore match the column names read in the loop, such as
            // planYear and departNm.
            ds.ReadXml(strPathAndQuery);

            //插入语句
            string datediff = "getdate()";
            // SQL Server's getdate() is the default and Oracle uses sysdate. The chosen text is
            // spliced in as the INSERTIME value, so the database server's clock stamps each row.
            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                datediff = "sysdate";
            }
            // Placeholders {0} to {12} take the reserved ID and then twelve row values in that
            // order. string.Format inserts each value as ToString renders it, with no quotes
            // added.
            string perSql = "insert into jsp_budgetinfo (ID,PLANYEAR,DEPARTNM,DEPARTNO,TOPNAME,TOPNO,CHARTITEMNO,CHARTITEMNAME,ADJUSTPLANMONEY,ADJUSTTYPE,BUDGETID,ADJUSTINFOID, AJUSTDATE,INSERTIME) values ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}," + datediff + ")";
            List<string> sqlList = new List<string>();
            int count = 0;
            //获取ID
            decimal fromID = RunServerFunction.DBFunction.GetSequence("JSP_BUDGETADJUST");

            //目标sql信息
            string seqSql = "update ad_sequence set currentnext=" + (fromID + ds.Tables[0].Rows.Count).ToString() + " where name='JSP_BUDGETADJUST'";
            // This reserves the ID block before any insert is built. With fromID 100 and 3 rows,
            // currentnext becomes 103 and the rows get IDs 100, 101 and 102. On an empty table,
            // currentnext is set to fromID itself.
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, seqSql);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {

                // count offsets fromID, so IDs follow the row order in data.xml.
                sqlList.Add(string.Format(perSql,
                     fromID + count, dr["planYear"].ToString(), dr["departNm"].ToString(), dr["departNo"].ToString(), dr["topName"].ToString(), dr["topNo"].ToString(), dr["chargeItemNo"].ToString(), dr["chargeItemName"].ToString(), dr["AdjustPlanMoney"].ToString(), dr["AdjustType"].ToString(), dr["budgetId"].ToString(), dr["AdjustInfoId"].ToString(), dr["AdjustDate"].ToString()
                    ));
                count++;
            }
            //插入数据
            RunServerFunction.DBFunction.ExecuteNonQuery(sqlList.ToArray(), true);
            return true;
        }

        /// <summary>
        /// 执行预算信息获取
        /// </summary>
        public bool GetBudgetInfo(string year)
        {
            // This is the same ExecTx wrapper as GetAdjustInfo; the year is captured by the
            // delegate and passed to the worker.
            bool result = (bool)RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                return GetBudgetInfoTrue(year);
            }, null);
            return result;
        }

        /// <summary>
        /// 执行预算信息获取具体方法
        /// </summary>
        private bool GetBudgetInfoTrue(string year)
        {
            //读取配置文件
            XmlDocument xmlDoc = GetConfigXml();
            //获取相关配置参数
            string Url = xmlDoc.SelectSingleNode("//Url").InnerText;
            // This worker reads //Url, where GetAdjustInfoTrue reads //Host; both read //TimeOut,
            // and both throw the same way when a node is missing.
            string TimeOut = xmlDoc.SelectSingleNode("//TimeOut").InnerText;

            DataSet ds = new DataSet();

            //加载webService返回的虚拟数据
            string strPathAndQuery = Path.Combine(PanEnvironment.ProjectPublicPath, "data.xml");
            ds.ReadXml(strPathAndQuery);
            //插入语句
            String colums = "ID,PLANYEAR,TOPNAME,TOPNO,CHARGEITEMNAME,CHARGEITEMNO,DEPARTNM,DEPARTNO,FOLLOWMONEY,BUDGETID";
            
            string datediff = "getdate()";
            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
            {
                datediff = "sysdate";
            }

            // The ten placeholders follow colums. {0} is the reserved ID, and {9} (BUDGETID) takes
            // the row's id value; INSERTIME again gets the database date function.
            string perSql = "insert into jsp_budgetinfo ("+ colums +",INSERTIME) values ({0},{1},{2},{3},{4},{5},{6},{7},{8},{9}," + datediff + ")";
            List<string> sqlList = new List<string>();
            int count = 0;
            //获取ID
            decimal fromID = RunServerFunction.DBFunction.GetSequence("JSP_BUDGETADJUST");

            //目标sql信息
            string seqSql = "update ad_sequence set currentnext=" + (fromID + ds.Tables[0].Rows.Count).ToString() + " where name='JSP_BUDGETADJUST'";
            // This is the same block reservation on the same JSP_BUDGETADJUST sequence, so both
            // workers draw jsp_budgetinfo IDs from one counter.
            RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, seqSql);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {

                sqlList.Add(string.Format(perSql,
                     fromID + count, dr["planYear"].ToString(), dr["topName"].ToString(), dr["topNo"].ToString(), dr["chargeItemName"].ToString(), dr["chargeItemNo"].ToString(), dr["departNm"].ToString(), dr["departNo"].ToString(), dr["followMoney"].ToString(), dr["id"].ToString()));
                count++;
            }
            //插入数据
            RunServerFunction.DBFunction.ExecuteNonQuery(sqlList.ToArray(), true);

            //模板常用数据

            //预算单位信息:代码与主键ID
            seqSql = " select departNo,orgcode_xid oid from JSP_OrgCompare r ";
            // This maps departNo to orgcode_xid from JSP_OrgCompare; when a departNo repeats, the
            // first row read wins.
            DataTable departTemp = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, seqSql).Tables[0];
            Hashtable departInfo= new Hashtable();
            foreach (DataRow dr in departTemp.Rows)
            {
                if (!departInfo.ContainsKey(dr["departNo"].ToString()))
                {
                    departInfo.Add(dr["departNo"].ToString(), dr["oid"].ToString());
                }
            }
            //部门支出科目信息:代码与主键ID
            seqSql = "select fcostsitemc code,m.id from d_financecostsitem m left join d_parameter_line l on m.annual_xid=l.id where l.valuename='" + EscapeSqlValue(year) + "'";
            // Each cost-item lookup keeps only items whose annual parameter line has valuename
            // equal to year, with the year escaped by EscapeSqlValue.
            Hashtable topInfo = GetDicInfo(year, seqSql);
            //经济科目信息:代码与主键ID
            seqSql = "select p.fcostsitemlc code,p.id from d_financecostsitem m left join d_financecostsiteml p on p.sheetpointer_xid=m.id left join d_parameter_line l on m.annual_xid=l.id where l.valuename='" + EscapeSqlValue(year) + "'";
            Hashtable chargItemNo = GetDicInfo(year, seqSql);
            seqSql = "select t.code,t.id from d_financecostsitem m left join d_financecostsiteml p on p.sheetpointer_xid = m.id left join d_financeaccount t on t.sheetpointer_xid = t.id join d_parameter_line l on m.annual_xid = l.id where l.valuename = '" + EscapeSqlValue(year) + "'";
            Hashtable supCostsitemc = GetDicInfo(year, seqSql);

            return true;
        }

        /// <summary>
        /// 获取字典信息
        /// </summary>
        /// <param name="query"></param>
        private Hashtable GetDicInfo(string year,string query)
        {
            // The query must return columns named code and id. Keys and values are stored as
            // strings, and a repeated code keeps the first id read.
            DataTable dt = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, query).Tables[0];
            Hashtable hs = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                if (!hs.ContainsKey(dr["code"].ToString()))
                {
                    hs.Add(dr["code"].ToString(), dr["id"].ToString());
                }
            }
            return hs;
        }

        /// <summary>
        /// 读取配置文件信息
        /// </summary>
        private XmlDocument GetConfigXml()
        {
            XmlDocument xmlDoc = new XmlDocument();

            // Configs.xml sits beside data.xml in the project public path. A missing file throws
            // instead of returning an empty document, so the worker stops before touching the
            // database.
            string configPath = Path.Combine(PanEnvironment.ProjectPublicPath, "Configs.xml");
            //判断文件是否存在
            if (File.Exists(configPath))
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(configPath);
            }
            else
            {
                throw new Exception("未查询到配置文件!");
            }

            return xmlDoc;
        }

        private static string EscapeSqlValue(string value)
        {
            // Each single quote is doubled so the value can sit inside a quoted SQL literal; for
            // example, a'b becomes a''b. A null value is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }

        public void GetYfzf()
        {
        }
        public void GetApply()
        {
 
        }
    }


}
