/*
 * Splits a simple SELECT statement into its select, from, where and trailing order-by text, and
 * maps each table alias to its table name and to its full from-list entry. Static helpers build
 * count queries, rewrite a few functions into Oracle syntax and escape parameters. The constructor
 * runs init once. init locates keywords with GetStringIndex, which skips hits inside single-quoted
 * literals, then cuts substrings between those positions. The Sql property reassembles the stored
 * parts, so assigning Where changes its output. Text after a trailing #@Join@# marker is split on
 * commas into WhereParts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace AlveLix
{
    public class SqlHelper
    {

        #region    构造，初始化
        /// <summary>
        /// _afterwhere holds the text from order by up to the join marker or the end. _alias2full
        /// maps an alias to its whole from-list entry, for example "users u".
        /// </summary>
        string _afterwhere = "";
        StringDictionary _alias2full = new StringDictionary();
        StringDictionary _alias2table = new StringDictionary();
        string _from = "";
        string _select = "";
        string _sql = "";
        StringCollection _tables = new StringCollection();
        string _where = "";
        StringCollection _wheres = new StringCollection();

        /// <summary>
        /// SQL操作工具类的构造函数
        /// </summary>
        /// <param name="sql">传入的SQL语句</param>
        public SqlHelper(string sql)
        {
            // A null or empty sql skips parsing and leaves every part empty.
            if (!string.IsNullOrEmpty(sql))
            {
                this._sql = sql;
                init();
            }
        }
        #endregion

        #region    Methods
        public static string getCountSql(string sql)
        {
            // Wraps the query as a derived table, so select * from t becomes select count(1) from
            // (select * from t) tmp_table.
            return "select count(1) from (" + sql + ") tmp_table";
        }

        public string getFullOfAlias(string alias)
        {
            // Returns null for an unknown alias. StringDictionary keys are case-insensitive.
            return (string)this._alias2full[alias];
        }


        public static String getSafeParam(String param)
        {
            if (param == null) return null;
            // Returns null when the text contains select, update or delete in all-lower or
            // all-upper case. Otherwise each single quote is doubled, so O'Neil becomes O''Neil.
            if(param.Contains("select")
                ||param.Contains("SELECT")
                ||param.Contains("update")
                ||param.Contains("UPDATE")
                ||param.Contains("delete")
                ||param.Contains("DELETE")
                )  return null;

            return param.Replace ("'","''");
        }

        public static string convertToOracleSql(string sql)
        {
            // 只转换引号外的部分，字符串常量保持原样
            string[] parts = sql.Split('\'');
            // Splitting on ' puts the text outside literals at even indexes. For example, a='x@y'
            // splits into [a=, x@y, ""], so only indexes 0 and 2 are rewritten.
            for (int i = 0; i < parts.Length; i += 2)
                parts[i] = parts[i].Replace("isnull", "nvl").Replace("@", ":").Replace("len(", "length(").Replace("getdate()", "sysdate");
            return string.Join("'", parts);
        }

        /// <summary>
        /// 在SQL中搜索字符串，位置、注释等，将首次出现字符所在的位置作为参数传出（不区分大小写）
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="findstr"></param>
        /// <param name="Index"></param>
        private void GetStringIndex(string sql, string findstr, ref int Index)
        {
            // The search starts at the incoming Index, so a first search must pass 0.
            Index = sql.IndexOf(findstr, Index, StringComparison.OrdinalIgnoreCase);
            if (Index < 0)
            {
                //-1代表没有找到字符串
                Index = -1;
            }
            else
            {
                //查找单引号
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("'");
                // An odd number of quotes before the hit means it lies inside a literal. The
                // search then resumes just past the next quote.
                if (r.Matches(sql.Substring(0, Index)).Count % 2 != 0)
                {
                    //代表最终查找到的字符串位于单引号（用于插入数据库的字符串）内，则需要再次查找
                    Index = sql.IndexOf("'", Index) + 1;
                    GetStringIndex(sql, findstr, ref Index);
                }
            }
        }

        /// <summary>
        /// 根据输入的索引，获取完整SQL中的对应表名（默认取出的是第一个表名）
        /// </summary>
        /// <param name="index">对应表名在表名集合中的索引</param>
        /// <returns></returns>
        public string getTable(int index)
        {
            // An index past the end is clamped to the last table. With no tables the index becomes
            // -1 and an empty string is returned, as it is for any negative input.
            if (index >= this._tables.Count)
            {
                index = (this._tables.Count - 1);
            }
            if (index < 0)
            {
                return "";
            }
            // Split(null) splits on whitespace, so token 0 of "users u" is the table name.
            return this._tables[index].Split(null)[0].ToString();
        }

        /// <summary>
        /// 根据输入的索引，取出表的别名
        /// </summary>
        /// <param name="index">对应表名在表名集合中的索引</param>
        /// <returns></returns>
        public string getTableAlias(int index)
        {
            // A negative index is clamped to 0 and a too-large one to the last entry.
            if (index >= this._tables.Count)
            {
                index = (this._tables.Count - 1);
            }
            else if (index < 0)
            {
                index = 0;
            }
            if (index < 0)
            {
                return "";
            }
            string[] strArray = this._tables[index].Split(null);
            // An entry with no alias returns the table name itself.
            if (strArray.Length < 2)
            {
                return strArray[0];
            }
            return strArray[1];
        }

        /// <summary>
        /// 输入别名，获取表名
        /// </summary>
        /// <param name="alias">输入的别名</param>
        /// <returns></returns>
        public string getTableOfAlias(string alias)
        {
            return (string)this._alias2table[alias];
        }

        /// <summary>
        /// 初始化sql，根据sql分解出其中的各部分内容
        /// </summary>
        private void init()
        {
            // fromIndex receives the position of "select " and selectIndex the position of " from
            // ".
            int fromIndex = 0;
            int selectIndex = 0;
            int whereIndex = 0;

            //获取select,from,where部分的索引
            GetStringIndex(this._sql, "select ", ref fromIndex);
            GetStringIndex(this._sql, " from ", ref selectIndex);
            GetStringIndex(this._sql, " where ", ref whereIndex);

            // Only a statement that has " from " after position 0 is split further. Otherwise the
            // whole text becomes Select.
            if (selectIndex > 0)
            {
                //存在from部分时，先处理拼接sql
                int sqlWhereIndex = _sql.LastIndexOf("#@Join@#");

                if (sqlWhereIndex > 0)
                {
                    //存在拼接sql
                    string[] joinWhere = _sql.Substring(sqlWhereIndex + "#@Join@#".Length).Split(',');
                    this._wheres.AddRange(joinWhere);
                }

                // For "select a from t where x=1", Select is "select a", From is " from t", Where
                // is " where x=1", and the table list is "t".
                this._select = this._sql.Substring(fromIndex, selectIndex - fromIndex);
                string item = "";
                if (whereIndex > 0)
                {
                    //代表SQL语句是select xxx from xxx where xxx
                    this._from = this._sql.Substring(selectIndex, whereIndex - selectIndex);
                    int orderIndex = 0;
                    GetStringIndex(this._sql, " order by ", ref orderIndex);

                    // An order by counts only when it comes after where. The where text stops
                    // before it, and AfterWhere runs from order by to the marker or the end.
                    if (orderIndex > 0 && orderIndex > whereIndex)
                    {
                        //SQL语句是select xxx from xxx where xxx orderby xxx（条件加上order by一个整体）
                        this._where = this._sql.Substring(whereIndex, orderIndex - whereIndex);
                        if (sqlWhereIndex > 0)
                        {
                            this._afterwhere = this._sql.Substring(orderIndex, sqlWhereIndex - orderIndex);
                        }
                        else
                        {
                            this._afterwhere = this._sql.Substring(orderIndex);
                        }
                    }
                    else if (sqlWhereIndex > 0)
                    {
                        //代表SQL语句是select xxx from xxx where xxx（无orderby，带拼接sql）
                        this._where = this._sql.Substring(whereIndex, sqlWhereIndex - whereIndex);
                    }
                    else
                    {
                        //代表SQL语句是select xxx from xxx where xxx（无orderby，无拼接sql）
                        this._where = this._sql.Substring(whereIndex);
                    }

                    // The +6 skips the six characters of " from ", leaving the table list that
                    // ends before " where ".
                    item = this._sql.Substring(selectIndex + 6, whereIndex - selectIndex - 6);
                }
                else
                {
                    int orderIndex = 0;
                    GetStringIndex(this._sql, " order by ", ref orderIndex);
                    // An order by that does not come after from is ignored. The from part then
                    // ends at order by, at the marker, or at the end of the text.
                    if (orderIndex <= selectIndex) orderIndex = -1;
                    int fromEnd = orderIndex > 0 ? orderIndex : (sqlWhereIndex > selectIndex ? sqlWhereIndex : this._sql.Length);
                    this._from = this._sql.Substring(selectIndex, fromEnd - selectIndex);
                    item = this._sql.Substring(selectIndex + 6, fromEnd - selectIndex - 6);
                    if (orderIndex > 0)
                    {
                        this._afterwhere = sqlWhereIndex > orderIndex ? this._sql.Substring(orderIndex, sqlWhereIndex - orderIndex) : this._sql.Substring(orderIndex);
                    }
                }

                // Entries are split on commas and trimmed, so "a x, b y" gives "a x" and "b y". A
                // join written with JOIN stays a single entry.
                string[] strArray = item.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < strArray.Length; i++) strArray[i] = strArray[i].Trim();
                if (strArray == null)
                {
                    throw new ArgumentNullException("SQL:" + this._sql + " syntax error!");
                }
                this._tables.AddRange(strArray);
                foreach (string str2 in this._tables)
                {
                    string str3;
                    // Token 0 is the table and token 1 the alias, or the table name again when no
                    // alias is given. Add throws ArgumentException when two entries share an
                    // alias.
                    string[] strArray2 = str2.Split(null);
                    string key = strArray2[0];
                    if (strArray2.Length < 2)
                    {
                        str3 = strArray2[0];
                    }
                    else
                    {
                        str3 = strArray2[1];
                    }
                    this._alias2table.Add(str3, key);
                    this._alias2full.Add(str3, str2);
                }
            }
            else
            {
                this._select = this._sql.Substring(fromIndex);
            }
        }
        #endregion
    

        #region    属性
        /// <summary>
        /// 整个SQL语句中orderby部分的内容
        /// </summary>
        public string AfterWhere
        {
            get { return this._afterwhere; }
        }

        /// <summary>
        /// 表别名集合
        /// </summary>
        public StringDictionary Alias2Table
        {
            get { return this._alias2table; }
        }

        /// <summary>
        /// 整个SQL语句中from部分的内容
        /// </summary>
        public string From
        {
            get { return this._from; }
        }

        /// <summary>
        /// 整个SQL语句中select部分的内容
        /// </summary>
        public string Select
        {
            get { return this._select; }
        }

        /// <summary>
        /// 将空格填补进原始SQL当中，变成完成后的字符串
        /// </summary>
        public string Sql
        {
            // The parts are joined with single spaces, and each part after Select already begins
            // with a space. The example above gives "select a  from t  where x=1 ".
            get { return this._select + " " + this._from + " " + this._where + " " + this._afterwhere; }
        }

        /// <summary>
        /// 表名集合
        /// </summary>
        public StringCollection Tables
        {
            get { return this._tables; }
        }

        /// <summary>
        /// 整个SQL语句中where部分的内容
        /// </summary>
        public string Where
        {
            get { return this._where; }
            // Setting Where replaces the condition used by Sql but leaves WhereParts unchanged.
            set { this._where = value; }
        }

        /// <summary>
        /// where条件的内容集合
        /// </summary>
        public StringCollection WhereParts
        {
            get { return this._wheres; }
        }
        #endregion
        
    }
}
