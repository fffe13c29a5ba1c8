/*
 * Builds Oracle-specific SQL text: date and time comparisons through to_char, relative date starts
 * selected from dual, rownum paging wrappers, string forms of parameter values, and a rewrite of
 * "*=" outer-join conditions. ConvertJoinClause drives the rewrite. It parses the query with
 * SqlHelper, and AdjustFromAndWhere turns each "*=" where-part into a tree of SQLNode keyed by
 * table alias. The two AdjustJointString overloads then walk each root depth-first to emit "LEFT
 * OUTER JOIN ... ON" text. Tables that appear in no condition are appended afterwards as a comma
 * list. Both LimitQuery overloads wrap the caller's query with getPageSql before AdoTemplate runs
 * it.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Text;
using Spring.Data.Common;
using Spring.Data.Core;
using AlveLix;
using Spring.Context;
using Spring.Context.Support;
using System.Collections;

namespace VelnoNor.Utils
{
    //   Oracle数据
    public class OracleDialect : CommonDbDialect, IDbDialect
    {
        #region 私有字符串-AdjustFromAndWhere(SqlHelper SqlHelper, ref StringCollection scFullTable)
        //   根据Where条件链接中的表，生成带有*=的语句All为参数
        //   Param   name="SqlHelper">SqlHelper辅助类
        //   Param   name="scFullTable">所有的表名字
        //   Returns>带有*=的语句Where一致型
        private string AdjustFromAndWhere(SqlHelper SqlHelper, ref StringCollection scFullTable)
        {
            // Each where-part must read like "a.x *= b.y", with a dot before and after "*=",
            // because the aliases are cut out by position.
            StringCollection scWhere = SqlHelper.WhereParts;
            Hashtable htbTableNodes = new Hashtable();
            // An empty result tells ConvertJoinClause to fall back to listing the tables plainly.
            if (scWhere.Count == 0)
            {
                return "";
            }
            else//有条件的情况下
            {
                //组成AAA*=BBB*=XXX
                foreach (string str in scWhere)
                {
                    //记录所有的条件表名
                    string LeftTableName = str.Substring(0, str.IndexOf("."));
                    LeftTableName = LeftTableName.Trim();
                    string LeftFullName = SqlHelper.getFullOfAlias(LeftTableName);
                    if (!htbTableNodes.ContainsKey(LeftTableName))
                    {
                        htbTableNodes.Add(LeftTableName, new SQLNode(LeftTableName, LeftFullName));
                        // Recording the full name lets ConvertJoinClause skip this table when it
                        // adds the remaining tables.
                        scFullTable.Add(LeftFullName);
                    }
                    int intPos = str.IndexOf("*=");
                    // The right alias lies between "*=" and the last dot. For "a.id *= b.aid",
                    // intPos is 5 and the last dot is at 9, so Substring(7, 2) gives " b", which
                    // trims to "b".
                    string RightTableName = str.Substring(intPos + 2, str.LastIndexOf(".") - intPos - 2);
                    RightTableName = RightTableName.Trim();
                    string RightFullName = SqlHelper.getFullOfAlias(RightTableName);
                    if (!htbTableNodes.ContainsKey(RightTableName))
                    {
                        htbTableNodes.Add(RightTableName, new SQLNode(RightTableName, RightFullName));
                        scFullTable.Add(RightFullName);
                    }
                }
                //根据条件，生成互联关系
                foreach (string str in scWhere)
                {
                    int intPos = str.IndexOf("*=");
                    string strLeft = str.Substring(0, intPos).Trim();
                    string strRight = str.Substring(intPos + 2).Trim();
                    string LefttableName = strLeft.Substring(0, strLeft.IndexOf(".")).Trim();
                    string RighttableName = strRight.Substring(0, strRight.IndexOf(".")).Trim();
                    // Both nodes exist here because the first loop registered every alias.
                    SQLNode ParentNode = (SQLNode)htbTableNodes[LefttableName];
                    SQLNode ChildNode = (SQLNode)htbTableNodes[RighttableName];
                    if (ChildNode.Parent == ParentNode)
                    {
                        ChildNode.RightField += " AND " + strLeft + "=" + strRight;
                        continue;
                    }
                    // The right-hand table becomes the outer-joined child of the left-hand table.
                    ChildNode.LeftField = strLeft;
                    ChildNode.RightField = strRight;
                    ChildNode.Parent = ParentNode;
                    ParentNode.ChildNodes.Add(ChildNode);
                }
                return AdjustJointString(htbTableNodes);
            }
        }
        #endregion

        #region 私有字符串-AdjustJointString(Hashtable HashTable)
        //   根据条件，生成互联语句
        //   Param   name="HashTable">生成互联语句
        //   Returns>互联语句
        private string AdjustJointString(Hashtable HashTable)
        {
            StringBuilder JointSB = new StringBuilder();
            // Hashtable order is undefined, so the order of the root groups in the output can vary
            // between runs.
            foreach (SQLNode tmpSQLNode in HashTable.Values)
            {
                if (tmpSQLNode.Parent == null)
                {
                    // Only nodes without a parent start a group, and each group is followed by a
                    // comma.
                    JointSB.Append(" " + tmpSQLNode.NodeFullName);
                    AdjustJointString(tmpSQLNode, ref JointSB);
                    JointSB.Append(",");
                }
            }
            // Drops the trailing comma left after the last group.
            return JointSB.ToString().Substring(0, JointSB.ToString().Length - 1);
        }
        #endregion

        #region 私有字符串-AdjustJointString(SQLNode sqlNode, ref StringBuilder JointSB)
        //  根据条件，生成互联语句
        //   Param   name="sqlNode">节点
        //   Param   name="JointSB">互联语句
        private void AdjustJointString(SQLNode sqlNode, ref StringBuilder JointSB)
        {
            if (sqlNode.ChildNodes.Count > 0)
            {
                foreach (SQLNode tmpSQLNode in sqlNode.ChildNodes)
                {
                    // Depth-first: a child's own children are joined straight after it. So "a *=
                    // b" plus "b *= c" yields " a LEFT OUTER JOIN b ON a.x=b.y LEFT OUTER JOIN c
                    // ON b.z=c.w".
                    JointSB.Append(" LEFT OUTER JOIN " + tmpSQLNode.NodeFullName + " ON " + tmpSQLNode.LeftField + "=" + tmpSQLNode.RightField);
                    AdjustJointString(tmpSQLNode, ref JointSB);
                }
            }
        }
        #endregion

        #region 转换连接子句-ConvertJoinClause(String sql)
        //   转换连接子句
        //   Param   name="sql">格式化sql
        //   Returns>转换后的sql
        public string ConvertJoinClause(string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return string.Empty;
            }
            //处理select的一些信息
            StringBuilder strReturn = new StringBuilder();
            StringCollection scFullTable = new StringCollection();
            SqlHelper SqlHelper = new SqlHelper(sql);
            StringCollection scWhere = SqlHelper.WhereParts;
            StringCollection scTables = SqlHelper.Tables;
            // The where text is reused unchanged in the result.
            string strWhere = SqlHelper.Where;
            string strFrom = "";

            //根据where条件  重新组装from

            string AdjustStr = AdjustFromAndWhere(SqlHelper, ref scFullTable);
            if (AdjustStr != "")
            {
                strReturn.Append(" from " + AdjustStr);
                foreach (string str in scTables)
                {
                    // This match depends on Tables entries having the same text that
                    // getFullOfAlias returns for the joined tables.
                    if (!scFullTable.Contains(str))
                    {
                        strReturn.AppendFormat(",{0}", str);
                    }
                }
                strFrom = strReturn.ToString();
            }
            else
            {
                //不存在的情况下
                if (scTables.Count > 0)
                {
                    strReturn.Append(" from ");
                    foreach (string str in scTables)
                    {
                        strReturn.AppendFormat("{0},", str);
                    }
                    strFrom = strReturn.ToString();
                    // Removes the comma left by the last table.
                    strFrom = strFrom.Substring(0, strFrom.Length - 1);
                }

            }
            // If there are neither join conditions nor tables, the from part is empty and the
            // query is rebuilt without one.
            return SqlHelper.Select + strFrom + strWhere + SqlHelper.AfterWhere;
        }
        #endregion


        /// <summary>
        /// The Oracle format masks include their quotes, so they are appended to SQL as ready-made
        /// literals.
        /// </summary>
        private const string DATEFORMAT = "'yyyy-mm-dd'";
        private const string TIMEFORMAT = "'yyyy-mm-dd hh24:mi:ss'";

        //   转义SQL字符串中的单引号
        private static string EscapeLiteral(string value)
        {
            // Doubling single quotes keeps the value inside the surrounding SQL string literal.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 日期格式-Date2String(string field)
        //   日期格式
        //   Param   name="field">字段
        //   Returns>日期格式
        public string Date2String(string field) {
            // The field is inserted as written, so the caller may pass any column expression.
            return "to_char(" + field + ",'yyyy-mm-dd')";
        }
        #endregion

        #region 日期字符串-Date2String(String field, String op, String value)
        //   日期字符串
        //   Param   name="field">查询字段
        //   Param   name="op">命令
        //   Param   name="value">日期
        //   Returns>日期字符串
        public string Date2String(string field, string op, string value) {
            StringBuilder sb = new StringBuilder(" to_char(");
            // The comparison is between formatted strings. The zero-padded, year-first mask makes
            // string order match date order. Field "t.d" with op ">=" gives "
            // to_char(t.d,'yyyy-mm-dd') >= '<value>'".
            sb.Append(field).Append(",").Append(DATEFORMAT).Append(") ").Append(op).Append(" '").Append(EscapeLiteral(value)).Append("'");
            return sb.ToString();
        }
        #endregion

        #region 文档之日历时期类型（数据库）-GetDocDatePeriodSql(DatePeriodType datePeriod)
        //   文档之日历时期类型（数据库）
        //   Param   name="datePeriod">文档之日历时期类型
        //   Returns>数据库融洽的SQL语句
        public string GetDocDatePeriodSql(DatePeriodType datePeriod) {
            // Each case returns a scalar subquery for the start of a period. trunc drops the time
            // part, so each period starts at midnight.
            switch (datePeriod) {
                case DatePeriodType.Today://今天
                    return "(select trunc(sysdate) from dual)";

                case DatePeriodType.Last3DaysLK://最近三天
                    return "(select trunc(sysdate)-3 from dual)";

                case DatePeriodType.Last7DaysLK://最近一周
                    return "(select trunc(sysdate)-7 from dual)";

                case DatePeriodType.Last30DaysLK://最近一月
                    // The period cases from here on go back by calendar months through ADD_MONTHS,
                    // not by the fixed day counts their names suggest.
                    return "(select trunc(ADD_MONTHS(sysdate,-1)) from dual)";

                case DatePeriodType.Last90DaysLK://最近一季
                    return "(select trunc(ADD_MONTHS(sysdate,-3)) from dual)";

                case DatePeriodType.Last180DaysLK://最近半年
                    return "(select trunc(ADD_MONTHS(sysdate,-6)) from dual)";

                case DatePeriodType.Last360DaysLK://最近一年
                    return "(select trunc(ADD_MONTHS(sysdate,-12)) from dual)";

                // Values that have no case return an empty string, which leaves the caller's
                // expression incomplete.
                default: return "";
            }
        }
        #endregion
        #region 字段类型-GetFieldType(string TableName)
        public string GetFieldType(string TableName) {
            // user_tab_columns covers only the current schema, and Oracle stores unquoted names in
            // upper case, so TableName must match the stored case.
            return "select  column_name as name, data_type as Type from user_tab_columns where table_name='" + EscapeLiteral(TableName) + "'";
        }
        #endregion
        #region 获取页面sql-以序号形式-private string getPageSql(string sql, decimal start, decimal last)
        //   获取页面sql以序号形式
        //   Param   name="sql">sql
        //   Param   name="start">开始
        //   Param   name="last">结束
        //   Returns>与上一种有差别的sql
        private string getPageSql(string sql, decimal start, decimal last)
        {
            // rownum is assigned as rows are returned, so "rownum >= start" on its own would
            // return nothing when start is above 1. The inner query therefore fixes rownum as
            // tmp_rownum, and the outer query filters on it.
            string sqlPage = "select * from (select tmp_table.*,rownum as tmp_rownum from(";
            sqlPage += sql;
            // Both bounds are one-based and inclusive: start 11 and last 20 return rows 11 to 20
            // of the caller's ordered query.
            sqlPage = sqlPage + ") tmp_table where rownum <=" + last.ToString();
            sqlPage = sqlPage + ") where tmp_rownum >=" + start.ToString();
            return sqlPage;
        }
        #endregion
        #region 分页查询-LimitQuery(AdoTemplate adoTemplate, string sql, decimal start, decimal last)
        //   分页查询
        //   Param   name="adoTemplate">ADO.net操作类
        //   Param   name="sql">sql
        //   Param   name="start">开始
        //   Param   name="last">结束
        //   Returns>DataSet集合
        public DataSet LimitQuery(AdoTemplate adoTemplate, string sql, decimal start, decimal last)
        {
            string sqlPage = getPageSql(sql, start, last);
            // The sql must be a complete select, because it becomes a subquery of the paging
            // wrapper.
            return (DataSet)adoTemplate.DataSetCreate(CommandType.Text, sqlPage);
        }
        #endregion

        #region 分页查询-LimitQuery(AdoTemplate adoTemplate, string sqlWithParam, IDbParameters dbParameters, decimal start, decimal last)
        //   分页查询
        //   Param   name="adoTemplate">ADO.net操作类
        //   Param   name="sqlWithParam">有参数的sql
        //   Param   name="dbParameters">数据参数
        //   Param   name="start">开始
        //   Param   name="last">结束
        //   Returns>DataSet集合
        public DataSet LimitQuery(AdoTemplate adoTemplate, string sqlWithParam, IDbParameters dbParameters, decimal start, decimal last)
        {
            string sqlPage = getPageSql(sqlWithParam, start, last);
            // The wrapper adds no placeholders, so the same parameters bind to the placeholders
            // inside sqlWithParam.
            return (DataSet)adoTemplate.DataSetCreateWithParams(System.Data.CommandType.Text, sqlPage, dbParameters);
        }
        #endregion

        #region 分页查询-LimitQueryUserParameter(AdoTemplate adoTemplate, string sqlWithParam, IDbParameters dbParameters, decimal start, decimal last)
        //   分页查询
        //   Param   name="adoTemplate">ADO.net操作类
        //   Param   name="sqlWithParam">有参数的sql
        //   Param   name="dbParameters">数据参数
        //   Param   name="start">开始
        //   Param   name="last">结束
        //   Returns>DataSet集合，还是返回null
        public DataSet LimitQueryUserParameter(AdoTemplate adoTemplate, string sqlWithParam, IDbParameters dbParameters, decimal start, decimal last)
        {
            return null;
        }
        #endregion
        #region 设置数据参数值-SetDataParamValue(Object ParamValue, String ParamType, Boolean IsNegative)
        //   设置数据参数值
        //   Param   name="ParamValue">参数值
        //   Param   name="ParamType">参数类型
        //   Param   name="IsNegative">是否取负
        //   Returns>自建参数值
        public string SetDataParamValue(object ParamValue, string ParamType, bool IsNegative)
        {
            try
            {
                string strReturn = "";
                // Null and DBNull both produce an empty string, whatever the type.
                if (ParamValue != null && ParamValue != DBNull.Value)
                {
                    // The type name is compared in lower case, so "NUMBER" and "number" behave
                    // alike.
                    switch (ParamType.ToLower())
                    {
                        case "varchar":
                        case "varchar2":
                            // This is a direct cast, so a value that is not a string fails here
                            // and lands in the catch below.
                            strReturn = (string)ParamValue;
                            break;
                        case "date":
                            strReturn = Convert.ToDateTime(ParamValue).ToString("yyyy-MM-dd HH:mm:ss");
                            break;
                        case "number":
                            decimal d = Convert.ToDecimal(ParamValue);
                            // Negation applies only to numbers: 5 with IsNegative becomes "-5".
                            if (IsNegative) d = decimal.MinusOne * d;
                            strReturn = d.ToString();
                            break;
                        default:
                            strReturn = (string)ParamValue;
                            break;
                    }
                }
                return strReturn;
            }
            catch
            {
                // Any failure is replaced by a new Exception naming the value and the type, and
                // the original exception is not kept as its inner exception.
                throw new Exception("无法将 " + ParamValue.ToString() + " 转换成类型 " + ParamType.ToString());
            }
        }
        #endregion
        #region 设置数据参数值-SetDataParamValue(Object ParamValue, String ParamType, String DateFormat)
        //   设置数据参数值
        //   Param   name="ParamValue">参数值
        //   Param   name="ParamType">参数类型
        //   Param   name="DateFormat">日期格式
        //   Returns>自建参数值
        public string SetDataParamValue(object ParamValue, string ParamType, string DateFormat)
        {
            try
            {
                string strReturn = "";
                if (ParamValue != null && ParamValue != DBNull.Value)
                {
                    // These type names follow .NET type names, unlike the Oracle column types in
                    // the other overload.
                    switch (ParamType.ToLower())
                    {
                        case "string":
                            strReturn = (string)ParamValue;
                            break;
                        case "time":
                        case "date":
                            // DateFormat is a .NET format string, not an Oracle mask like the
                            // constants above.
                            strReturn = Convert.ToDateTime(ParamValue).ToString(DateFormat);
                            break;
                        case "decimal":
                            strReturn = Convert.ToDecimal(ParamValue).ToString();
                            break;
                        case "boolean":
                            // Produces "True" or "False".
                            strReturn = Convert.ToBoolean(ParamValue).ToString();
                            break;
                        default:
                            strReturn = (string)ParamValue;
                            break;
                    }
                }
                return strReturn;
            }
            catch
            {
                throw new Exception("无法将 " + ParamValue.ToString() + " 转换成类型 " + ParamType.ToString());
            }
        }
        #endregion
        #region 设置时间格式-	Time2String(String field, String op, String value)
        //   设置时间格式
        //   Param   name="field">字段
        //   Param   name="op">操作符
        //   Param   name="value">中间元素
        //   Returns>参数类型
        public string Time2String(string field, string op, string value) {
            StringBuilder sb = new StringBuilder(" to_char(");
            // Same shape as Date2String, but with a 24-hour mask down to seconds.
            sb.Append(field).Append(",").Append(TIMEFORMAT).Append(") ").Append(op).Append(" '").Append(EscapeLiteral(value)).Append("'");
            return sb.ToString();
        }
        #endregion

        #region 某命名前缀-NamedPrefix
        //   某命名前缀
        //   Returns>某命名前缀
        public string NamedPrefix {
            // Oracle marks named bind variables with a colon.
            get { return ":"; }
        }
        #endregion
        #region 空值的from子句-NullFromClause
        //   空值的from子句
        //   Returns>空值的from子句
        public string NullFromClause {
            // Oracle requires a FROM clause, and dual is its built-in one-row table for selecting
            // plain expressions.
            get { return " from dual "; }
        }
        #endregion
        #region 空值的from表-NullFromTable
        //   空值的from表
        //   Returns>空值的from表
        public string NullFromTable {
            get { return "dual"; }
        }
        #endregion
        #region 选择-Select
        //   选择
        //   Returns>选择
        public string Select {
            // The trailing space lets the column list be appended directly.
            get { return "select "; }
        }
        #endregion
        #region 服务的数据库类-ServiceDBType
        //   服务的数据库类
        //   Returns>服务的数据库类
        public PanDataBaseType ServiceDBType {
            get { return PanDataBaseType.Oracle; }
        }
        #endregion
    }
}
