/*
 * Builds a query from separate parts (select, from, where, filter, group-by and a trailing
 * clause), keeps its parameters, and joins the parts in the Sql property. The five constructors
 * fill the parts from a parameter reader, from one table, from a table list, or from raw clause
 * bodies. Only the seven-argument constructor adds the select, where, group by and order by
 * keywords itself, so callers must pass text in the form their chosen constructor expects. After
 * construction the where, filter, group-by and trailing parts and the parameter set stay writable,
 * and AppendRowNumberClause and AddParameters extend the query. Sql is computed on each read, so
 * it reflects every change made before that read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using VelnoNor.Utils;
using Spring.Data.Common;
using System.Data;

namespace VelnoNor
{
    /// <summary>
    /// 产生查询的各部分SQL语句
    /// </summary>
    public class SimpleSqlObject
    {
        /// <summary>
        /// Subclass constructor that only sets the filter, group-by, trailing and joint parts to
        /// empty and creates the two lists; select, from, where, tables and parameters stay null
        /// until a subclass fills them. C# concatenation treats a null string as empty, so Sql
        /// still yields a string.
        /// </summary>
        protected SimpleSqlObject()
        {
            this._tablesjoint = "";
            this._DataPurviewFields = new List<string>();
            this._filterWhere = "";
            this._groupBy = "";
            this._afterWhere = "";
            this._encryptFields = new List<string>();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="paramXmlHelper"></param>
        public SimpleSqlObject(AbstractReadsParameter paramXmlHelper)
        {
            // Defaults are set first so that parts the reader does not supply are never null; the
            // reader then overwrites select, from, where, tables, trailing clause, parameters and
            // both field lists.
            this._tablesjoint = "";
            this._DataPurviewFields = new List<string>();
            this._filterWhere = "";
            this._groupBy = "";
            this._afterWhere = "";
            this._encryptFields = new List<string>();
            this._select = paramXmlHelper.getSelectClause();
            this._from = paramXmlHelper.getFromClause();
            this._where = paramXmlHelper.getWhereClause();
            this._tables = paramXmlHelper.getSqlTables();
            this._afterWhere = paramXmlHelper.getAfterWhereClause();
            this.dbParameters = paramXmlHelper.getDbParameters();
            this._encryptFields = paramXmlHelper.getEncryptFields();
            this._DataPurviewFields = paramXmlHelper.getDataPurviewFields();

            // Joint entries are joined with commas and the final comma is cut off, so entries a
            // and b give "a,b". With no entries the string stays empty and Sql appends no join
            // marker.
            foreach (string str in paramXmlHelper.getTableJoint())
            {
                this._tablesjoint = this._tablesjoint + str + ",";
            }
            if (this._tablesjoint.Length > 0)
            {
                this._tablesjoint = this._tablesjoint.Substring(0, this._tablesjoint.Length - 1);
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="SelectClause"></param>
        /// <param name="table"></param>
        /// <param name="WhereClause"></param>
        public SimpleSqlObject(string SelectClause, string table, string WhereClause)
        {
            this._tablesjoint = "";
            this._DataPurviewFields = new List<string>();
            this._filterWhere = "";
            this._groupBy = "";
            this._afterWhere = "";
            this._encryptFields = new List<string>();
            
            // Select and where are stored exactly as given, with no keyword added; only the from
            // clause gets its keyword here.
            this._select = SelectClause;

            this._tables = new StringCollection();
            this._where = WhereClause;

            // A table such as Orders gives " from Orders" and a one-item table list; a null or
            // empty table leaves the from clause empty and the list empty but not null.
            if (!string.IsNullOrEmpty(table))
            {
                this._tables.Add(table);
                this._from = " from " + table;
            }
            else
                this._from = "";

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="select"></param>
        /// <param name="tables"></param>
        /// <param name="where"></param>
        /// <param name="groupby"></param>
        public SimpleSqlObject(string select, StringCollection tables, string where, string groupby)
        {
            this._tablesjoint = "";
            this._DataPurviewFields = new List<string>();
            this._filterWhere = "";
            this._groupBy = "";
            this._afterWhere = "";
            this._encryptFields = new List<string>();
            // Select, where and group-by are stored raw, so they must already carry their
            // keywords.
            this._select = select;
            this._tables = tables;
            this._where = where;
            this._groupBy = groupby;
            // Each non-empty table is added with a trailing comma, and then the last character is
            // removed, so tables A and B give " from A,B". With no non-empty tables the removal
            // takes the trailing space, which leaves " from".
            this._from = " from ";
            if (tables != null && tables.Count > 0)
            {
                foreach (string item in tables)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        this._from = this._from + item + ",";
                    }
                }
            }
            this._from = this._from.Remove(this._from.Length - 1, 1);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="select">投影操作语句</param>
        /// <param name="from">from 视图，表的名称</param>
        /// <param name="tables">表参数</param>
        /// <param name="where">过滤条件</param>
        /// <param name="groupby">分组方式</param>
        /// <param name="orderby">排序</param>
        /// <param name="parameters">操作参数</param>
        public SimpleSqlObject(string select, string from, StringCollection tables, string where, string groupby, string orderby,IDbParameters parameters)
        {
            // Unlike the other constructors, this one adds each keyword itself and leaves a part
            // empty when its text is blank after trimming. For example, select "a, b" becomes
            // "select a, b", while an all-space where becomes "". Non-blank text is kept
            // untrimmed. Each string argument has Trim called on it, so a null one throws
            // NullReferenceException.
            _tablesjoint = "";
            _DataPurviewFields = new List<string>();
            _filterWhere = "";
            _groupBy = "";
            _afterWhere = "";
            _encryptFields = new List<string>();
            _select = select.Trim()=="" ? "" : "select " + select;
            _from = from.Trim()=="" ? "" : " from " + from;
            _tables = tables;
            _where = where.Trim()=="" ? "" : " where " + where;
            _groupBy = groupby.Trim()=="" ? "" : " group by " + groupby;
            // The order by clause goes into the trailing part, so Sql places it last.
            _afterWhere = orderby.Trim()=="" ? "" : " order by " + orderby;
            dbParameters = parameters;
        }



        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="parameters">参数</param>
        public void AddParameters(IDbParameters parameters)
        {
            // With no existing set, the incoming collection reference is stored, so this object
            // and the caller then share that same collection.
            if (dbParameters == null)
            {
                dbParameters = parameters;
                return;
            }
            // Otherwise each incoming parameter whose name is not already present is added with
            // its type and value, and names already present keep their existing value.
            for (int i = 0; i < parameters.Count; i++)
            {
                string paramname=parameters[i].ParameterName;
                if (!dbParameters.DataParameterCollection.Contains(paramname))
                {
                    // The test looks for '@' anywhere in the name, and the substring drops only
                    // the first character, so "@id" is added as "id".
                    if (paramname.IndexOf('@') >= 0)
                    {
                        dbParameters.Add(parameters[i].ParameterName.Substring(1, parameters[i].ParameterName.Length - 1), (System.Enum)parameters[i].DbType).Value = parameters[i].Value;
                    }
                    else
                    {
                        dbParameters.Add(parameters[i].ParameterName, (System.Enum)parameters[i].DbType).Value = parameters[i].Value;
                    }
                }
            }
        }

        /// <summary>
        /// 附加行号子句
        /// </summary>
        /// <param name="rowNumberClause"></param>
        public void AppendRowNumberClause(string rowNumberClause)
        {
            // The clause is appended with no separator, so any comma or space it needs has to be
            // part of rowNumberClause.
            this._select = this._select + rowNumberClause;
        }

        /// <summary>
        /// 访问、设置 后置where子句AfterWhere
        /// </summary>
        public string AfterWhereClause
        {
            get
            {
                // This is the last part of Sql; the seven-argument constructor fills it with an
                // order by clause.
                return this._afterWhere;
            }
            set
            {
                this._afterWhere = value;
            }
        }

        /// <summary>
        /// 访问、设置 数据权限字段
        /// </summary>
        public List<string> DataPurviewFields
        {
            get
            {
                // This returns the stored list itself, so a caller that edits it changes this
                // object's list.
                return this._DataPurviewFields;
            }
        }

        /// <summary>
        /// 访问、设置 参数DbParameters
        /// </summary>
        public IDbParameters DbParameters
        {
            get
            {
                return this.dbParameters;
            }
            set
            {
                this.dbParameters = value;
            }
        }

        /// <summary>
        /// 访问 加密字段
        /// </summary>
        public List<string> EncryptFields
        {
            get
            {
                return this._encryptFields;
            }
        }

        /// <summary>
        /// 访问、设置  过滤字句FilterWhere
        /// </summary>
        public string FilterWhere
        {
            get
            {
                return this._filterWhere;
            }
            set
            {
                this._filterWhere = value;
            }
        }

        /// <summary>
        /// 访问 from子句FromClause
        /// </summary>
        public string FromClause
        {
            get
            {
                return this._from;
            }
        }

        /// <summary>
        /// 访问、设置  分组信息GroupBy
        /// </summary>
        public string GroupBy
        {
            get
            {
                return this._groupBy;
            }
            set
            {
                this._groupBy = value;
            }
        }

        /// <summary>
        /// 访问 是否包含参数
        /// </summary>
        public bool IsHaveParams
        {
            get
            {
                // This is false both when no parameter set exists and when the set is empty.
                return (this.DbParameters != null) && (this.DbParameters.Count > 0);
            }
        }

        /// <summary>
        /// 访问 选择子句SelectClause
        /// </summary>
        public string SelectClause
        {
            get
            {
                return this._select;
            }
        }

        /// <summary>
        /// 访问 Sql语句
        /// </summary>
        public string Sql
        {
            get
            {
                // Parts are joined with single spaces in a fixed order: select, from, where,
                // filter, group by, then the trailing clause. Empty parts leave runs of spaces.
                // When joint entries exist, "#@Join@#" and their comma list follow the SQL text in
                // the same string.
                return (this._select + " " + this._from + " " + this._where + " " + this._filterWhere + " " + this._groupBy + " " + this._afterWhere) + ((this._tablesjoint.Length == 0) ? "" : "#@Join@#" + this._tablesjoint);
            }
        }

        /// <summary>
        /// 访问 表集合
        /// </summary>
        public StringCollection Tables
        {
            get
            {
                return this._tables;
            }
        }

        /// <summary>
        /// 访问、设置 where子句
        /// </summary>
        public string WhereClause
        {
            get
            {
                return this._where;
            }
            set
            {
                this._where = value;
            }
        }

        // Fields
        protected string _afterWhere;
        protected List<string> _DataPurviewFields;
        protected List<string> _encryptFields;
        protected string _filterWhere;
        protected string _from;
        protected string _groupBy;
        protected string _select;
        protected StringCollection _tables;
        /// <summary>
        /// Only the parameter-reader constructor fills this comma-joined list; the other
        /// constructors leave it empty.
        /// </summary>
        protected string _tablesjoint;
        protected string _where;
        /// <summary>
        /// This stays null unless a constructor, the setter or AddParameters supplies a set, and
        /// IsHaveParams checks for that case.
        /// </summary>
        protected Spring.Data.Common.IDbParameters dbParameters;
    }
}
