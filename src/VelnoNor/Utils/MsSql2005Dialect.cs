/*
 * Implements IDbDialect for SQL Server: it emits T-SQL for date comparisons, relative date periods
 * and column-type lookup, runs paged queries through Spring's AdoTemplate, and rewrites join
 * conditions marked with "*=" in the WHERE parts into LEFT OUTER JOIN text in the FROM clause.
 * ConvertJoinClause splits the query with AlveLix.SqlHelper, AdjustFromAndWhere turns the join
 * conditions into trees of SQLNode keyed by table alias, and the two AdjustJointString overloads
 * walk those trees depth first into join text. The parameterised LimitQuery puts parameter values
 * into the text and then calls the plain LimitQuery.
 */
using System;
using System.Data;
using Spring.Data.Core;
using AlveLix;
using Spring.Data.Common;

namespace VelnoNor.Utils
{
	/// <summary>
	/// MsSql2005Dialect 的摘要说明。
	///FROM    S_Table LEFT OUTER JOIN   S_PhysicalTable ON S_Table.ObjectID = S_PhysicalTable.ObjectID
	/// </summary>
	public class MsSql2005Dialect:CommonDbDialect,IDbDialect
	{
		/// <summary>
		/// Both use the same convert style; Date2String puts the result in char(10) and Time2String
		/// in char(20), so only the width tells a date comparison from a time comparison.
		/// </summary>
		private const string DATEFORMAT="120";
		private const string TIMEFORMAT="120";
		private const string SpSelectbyInName="SpSelectbyIn";
		/// <summary>
		/// Stored procedure run by LimitQueryUserParameter; the three names below are its
		/// parameters, written without the "@" prefix.
		/// </summary>
		private const string WorkFlowSPNAME="SpWorkFlowCursorPage";
		private const string SQLPARAMNAME="sqlstr";
		private const string STARTPARAMNAME="start";
		private const string LASTPARAMNAME="last";


		#region IDbDialect 成员

		public string Select
		{
			get { return "select top 100 percent "; }
		}

		public string Date2String(string field)
		{
			return "convert(char(10)," +field+","+DATEFORMAT+")";
		}

		public string Date2String(string field, string op, string value)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder(" convert(char(10),");
			sb.Append(field).Append(",").Append(DATEFORMAT).Append(") ").Append(op).Append(" '");
			// Quotes in value are doubled: ("d", ">=", "a'b") gives " convert(char(10),d,120) >=
			// 'a''b'", and a null value leaves the literal empty.
			sb.Append(value == null ? value : value.Replace("'", "''")).Append("'");
			return sb.ToString();
		}

		public string Time2String(string field, string op, string value)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder(" convert(char(20),");
			sb.Append(field).Append(",").Append(TIMEFORMAT).Append(") ").Append(op).Append(" '");
			sb.Append(value == null ? value : value.Replace("'", "''")).Append("'");
			return sb.ToString();
		}

		public AlveLix.PanDataBaseType ServiceDBType
		{
			get { return PanDataBaseType.MSSQL; }
		}

		public string GetFieldType(string TableName)
		{
			// Joins syscolumns to systypes on xtype for the named table and returns name and Type
			// columns, the same shape as the MySQL query.
			return "SELECT syscolumns.name, systypes.name AS Type FROM systypes ,syscolumns" 
				+ "  WHERE systypes.xtype=syscolumns.xtype " 
				+ " AND syscolumns.id=object_id('"+TableName+"') ";		
		}

		public string NullFromClause
		{
			get { return ""; }
		}
		public string GetDocDatePeriodSql(AlveLix.DatePeriodType datePeriod)
		{
			// Each period counts back from the start of today: the varchar(10) round trip keeps
			// only the first ten characters of getdate()'s text before converting back to
			// datetime. A period not listed gives "".
			switch (datePeriod)
			{
				case DatePeriodType.Today:
					return "convert(datetime,convert(varchar(10),getdate(),121),121)";
				case DatePeriodType.Past3Day:
					return "dateadd(\"D\",-3,convert(datetime,convert(varchar(10),getdate(),121),121))";
				case DatePeriodType.Past7Day:
					return "dateadd(\"D\",-7,convert(datetime,convert(varchar(10),getdate(),121),121))";
				case DatePeriodType.Past1Month:
					return "dateadd(\"M\",-1,convert(datetime,convert(varchar(10),getdate(),121),121))";
				case DatePeriodType.Past3Month:
					return "dateadd(\"M\",-3,convert(datetime,convert(varchar(10),getdate(),121),121))";
				case DatePeriodType.Past6Month:
					return "dateadd(\"M\",-6,convert(datetime,convert(varchar(10),getdate(),121),121))";
				case DatePeriodType.PastYear:
					return "dateadd(\"yyyy\",-1,convert(datetime,convert(varchar(10),getdate(),121),121))";
				default:
					return "";
			}
		}
		
		/// <summary>
		/// 查询指定查询SQL（sql）中，指定起始行（start）至结束行（last）的数据
		/// </summary>
		/// <param name="adoTemplate"></param>
		/// <param name="sql"></param>
		/// <param name="start"></param>
		/// <param name="last"></param>
		/// <returns></returns>
		public DataSet LimitQuery(AdoTemplate adoTemplate,string sql,decimal start,decimal last)
		{
			// start and last are 1-based and inclusive; values below 1 become 1.
			start=start<1?1:start;
			last=last<1?1:last;

			// The inner query must produce a tempRowNumber column itself; with start 11 and last
			// 20 the outer filter keeps the rows numbered 11 to 20.
			sql="select  * from ("+sql+")t where tempRowNumber >="+start.ToString()+" and  tempRowNumber <="+last.ToString();
			return adoTemplate.DataSetCreate(CommandType.Text, sql);
		}
		/// <summary>
		/// 查询指定查询SQL（sqlWithParam）中，指定起始行（start）至结束行（last）的数据
		/// </summary>
		/// <param name="adoTemplate"></param>
		/// <param name="sqlWithParam"></param>
		/// <param name="dbParameters"></param>
		/// <param name="start"></param>
		/// <param name="last"></param>
		/// <returns></returns>
		public DataSet LimitQuery(AdoTemplate adoTemplate,string sqlWithParam,IDbParameters dbParameters,decimal start,decimal last)
		{
			string sqlstr = sqlWithParam;
			// Longer names are replaced first so a short name cannot eat the front of a longer
			// one: with string parameter @id set to 5, replacing it before @id2 would turn "@id2"
			// into "'5'2".
			foreach (IDataParameter d in SortByNameLength(dbParameters.DataParameterCollection))
			{
				switch (d.DbType)
				{
					case DbType.AnsiString:
					case DbType.String:
						{
							sqlstr = sqlstr.Replace(d.ParameterName, "'" + d.Value.ToString().Replace("'", "''") + "'");
							break;
						}
					case DbType.Boolean:
						{
							// A Boolean value goes in as its ToString text, 'True' or 'False'.
							sqlstr = sqlstr.Replace(d.ParameterName, "'" + d.Value.ToString().Replace("'", "''") + "'");
							break;
						}
					case DbType.DateTime:
					case DbType.Date:
					case DbType.Time:
						{
							sqlstr = sqlstr.Replace(d.ParameterName, "'" + d.Value.ToString().Replace("'", "''") + "'");
							break;
						}
					case DbType.Decimal:
					case DbType.Int16:
					case DbType.Int32:
					case DbType.Int64:
						{
							// Numeric types go in unquoted, and a null or DBNull value becomes the
							// SQL keyword NULL.
							sqlstr = sqlstr.Replace(d.ParameterName, (d.Value == null || d.Value == DBNull.Value) ? "NULL" : d.Value.ToString());
							break;
						}
					default:
						{
							sqlstr = sqlstr.Replace(d.ParameterName, "'" + d.Value.ToString().Replace("'", "''") + "'");
							break;
						}
				}
			}
			// Calling the plain overload applies its clamping and tempRowNumber paging to the
			// expanded text.
			return LimitQuery(adoTemplate, sqlstr, start, last);
		}
		private static System.Collections.Generic.List<IDataParameter> SortByNameLength(System.Collections.IEnumerable parameters)
		{
			System.Collections.Generic.List<IDataParameter> list = new System.Collections.Generic.List<IDataParameter>();
			foreach (IDataParameter p in parameters)
			{
				list.Add(p);
			}
			// Sorts by descending name length; names of equal length keep no defined order.
			list.Sort(delegate(IDataParameter a, IDataParameter b) { return b.ParameterName.Length.CompareTo(a.ParameterName.Length); });
			return list;
		}
		public DataSet LimitQueryUserParameter(AdoTemplate adoTemplate,string sqlWithParam, IDbParameters workFlowParameters, decimal start, decimal last)
		{
			// start and last are clamped as in LimitQuery before they are passed to the procedure.
			start = start < 1 ? 1 : start;
			last = last < 1 ? 1 : last;
			IDbParameters dbparams =VelnoNor.Utils.ParamUtil.getDbParameters();
			dbparams.Add(SQLPARAMNAME, DbType.String).Value = sqlWithParam;
			dbparams.Add(STARTPARAMNAME, DbType.Int32).Value = start;
			dbparams.Add(LASTPARAMNAME, DbType.Int32).Value = last;
			
			foreach (IDataParameter d in workFlowParameters.DataParameterCollection)
			{
				
				// Each extra parameter is added under its name minus the first character, so
				// "@userId" is passed as "userId", matching the prefix-free names above.
				dbparams.Add((d.ParameterName).Substring(1,d.ParameterName.Length-1), d.DbType).Value = d.Value;
			}
			
			return adoTemplate.DataSetCreateWithParams(CommandType.StoredProcedure, WorkFlowSPNAME, dbparams);
		}
		public string ConvertJoinClause(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return string.Empty;
			}
			System.Text.StringBuilder strFrom=new System.Text.StringBuilder();
			System.Collections.Specialized.StringCollection fromTablesFullName=new System.Collections.Specialized.StringCollection();
			AlveLix.SqlHelper sqlhp=new AlveLix.SqlHelper(sql);
			System.Collections.Specialized.StringCollection Wheres=sqlhp.WhereParts;
			System.Collections.Specialized.StringCollection fromTables=sqlhp.Tables;
			string strWhere=sqlhp.Where;
			string fromClause="";
			//根据where子句处理表连接情况
			string TableFieldString=AdjustFromAndWhere(sqlhp, ref fromTablesFullName);
			// A non-empty result means join trees were built: they lead the FROM clause and every
			// table not in a tree follows after a comma; otherwise all tables are listed plainly.
			if(TableFieldString!="")
			{
				strFrom.Append(" from "+TableFieldString);
				//同时表连接时需要
				foreach(string s in fromTables)
				{
					// Membership is an exact string match between SqlHelper.Tables entries and the
					// full names gathered by AdjustFromAndWhere.
					if(!fromTablesFullName.Contains(s))
					{
						strFrom.AppendFormat(",{0}",s);
					}
				}
				fromClause=strFrom.ToString();
			}
			else
			{
				if(fromTables.Count>0)
				{
					strFrom.Append(" from ");
					foreach(String s in fromTables)
					{	
						strFrom.AppendFormat("{0},",s);
					}
					fromClause=strFrom.ToString();
					fromClause=fromClause.Substring(0,fromClause.Length-1);
				}
			}
			// The result joins the select part, the rebuilt FROM clause, the where text and
			// whatever follows it, as SqlHelper split them.
			return sqlhp.Select+fromClause+strWhere.ToString()+sqlhp.AfterWhere;
		}
		#region 实现 中的from子句
		/// <summary>
		///关联查询时中的where条件
		/// Table0.sn_=Table01.XXX LEFT OUTER JOIN Table1 ON Table0.sn_=Table1.XXX
		/// </summary>
		/// <param name="SqlHelper"></param>
		/// <param name="scFullTable"></param>
		/// <returns></returns>
		private string AdjustFromAndWhere(AlveLix.SqlHelper SqlHelper,ref System.Collections.Specialized.StringCollection scFullTable)
		{
			// Each WhereParts entry is expected in the form "a.x*=b.y". The first pass makes one
			// SQLNode per alias on either side and records its full name in scFullTable; the
			// second pass makes each right alias a child of its left alias.
			System.Collections.Specialized.StringCollection sswhere=SqlHelper.WhereParts;
			System.Collections.Hashtable ht=new System.Collections.Hashtable();
			if(sswhere.Count==0)
				return "";
			foreach(string s in sswhere)
			{	
				//Table0
				string tableFirst=s.Substring(0,s.IndexOf(".")).Trim();
				string FirstTableFullName=SqlHelper.getFullOfAlias(tableFirst);
				if( !ht.ContainsKey(tableFirst))
				{
					ht.Add(tableFirst,new SQLNode(tableFirst, FirstTableFullName));
					scFullTable.Add(FirstTableFullName);
				}
				int nJoinExpPos=s.IndexOf(this.LeftOuterJoinExp);
				//Table1.sn_=Table2.XXX
				tableFirst=s.Substring(nJoinExpPos+2,s.LastIndexOf(".")-nJoinExpPos-2).Trim();
				FirstTableFullName=SqlHelper.getFullOfAlias(tableFirst);
				if( !ht.ContainsKey(tableFirst))
				{
					ht.Add(tableFirst,new SQLNode(tableFirst, FirstTableFullName));
					scFullTable.Add(FirstTableFullName);
				}
			}
			foreach(string s in sswhere)
			{
				//查找出全关系
				int oldsnum=s.IndexOf(this.LeftOuterJoinExp);
				//	Table0.sn_=Table1.XXX
				string lefts=s.Substring(0,oldsnum).Trim();
				//	Table1.sn_=Table2.XXX
				string rights=s.Substring(oldsnum+2).Trim();

				string table0=lefts.Substring(0,lefts.IndexOf(".")).Trim();
				string table1=rights.Substring(0,rights.IndexOf(".")).Trim();

				SQLNode node0=(SQLNode)ht[table0];
				SQLNode node1=(SQLNode)ht[table1];
				// A second condition between the same pair is ANDed onto the existing ON text:
				// "t0.a*=t1.b" then "t0.c*=t1.d" give ON t0.a=t1.b AND t0.c=t1.d.
				if(node1.Parent==node0)
				{
					node1.RightField+=" AND "+lefts+"="+rights;
					continue;
				}
				node1.LeftField=lefts;
				node1.RightField=rights;
				node1.Parent=node0;
				node0.ChildNodes.Add(node1);
			}
			return AdjustJointString(ht);
		}
		/// <summary>
		/// 将Hashtable中的所有的树转化成from子句
		/// </summary>
		/// <returns></returns>
		private string AdjustJointString(System.Collections.Hashtable HashTable)
		{
			System.Text.StringBuilder JointSB=new System.Text.StringBuilder();
			// Nodes without a parent are roots; each starts a comma-separated group of its full
			// name and nested joins. Hashtable order is not defined, so groups can come out in any
			// order; the final comma is cut off.
			foreach(SQLNode sqlNode in HashTable.Values)
			{
				if(sqlNode.Parent==null)
				{
					JointSB.Append(" "+sqlNode.NodeFullName);
					AdjustJointString(sqlNode,ref JointSB);
					JointSB.Append(",");
				}
			}
			return JointSB.ToString().Substring(0,JointSB.ToString().Length-1);
		}
		/// <summary>
		/// 递归调用生成from子句
		/// </summary>
		/// <param name="sqlNode"></param>
		private void AdjustJointString(SQLNode sqlNode,ref System.Text.StringBuilder JointSB)
		{
			// Depth first: a chain t0, t1, t2 gives " T0 LEFT OUTER JOIN T1 ON ... LEFT OUTER JOIN
			// T2 ON ...", with each child followed by its own children.
			if(sqlNode.ChildNodes.Count>0)
			{
				foreach(SQLNode childNode in sqlNode.ChildNodes)
				{
					JointSB.Append(" LEFT OUTER JOIN "+childNode.NodeFullName+ " ON "+childNode.LeftField+"="+childNode.RightField);
					AdjustJointString(childNode,ref JointSB);
				}
			}
		}
		#endregion 
		public string LeftOuterJoinExp
		{
			get
			{
				// The +2 offsets in AdjustFromAndWhere depend on this marker being two characters
				// long.
				return "*=";
			}
		}
		#endregion

		#region IDbDialect 成员


		public string SetDataParamValue(object ParamValue, string ParamType,bool IsNegative)
		{
			try
			{
				string res = "";
				if (ParamValue != null && ParamValue != System.DBNull.Value)
				{
					// Matches SQL Server type names without regard to case; null or DBNull gives
					// "". Any failure, such as a non-string value under varchar or a type not
					// listed, is rethrown as an Exception naming the value and the type.
					switch (ParamType.ToLower())
					{
						case "varchar":
							res = (string)ParamValue;
							break;
						case "datetime":
							res = Convert.ToDateTime(ParamValue).ToString("yyyy-MM-dd HH:mm:ss");
							break;
						case "decimal":
							decimal d = Convert.ToDecimal(ParamValue);
							if (IsNegative)
							{
								// IsNegative affects only decimal values: 5 becomes -5.
								d = -1 * d;
							}
							res = d.ToString();
							break;
						case "int":
							res = Convert.ToInt32(ParamValue).ToString();
							break;
						default:
							res = (string)ParamValue;
							break;
					}
				}
				return res;
			}
			catch
			{
				throw new System.Exception("无法将 " + ParamValue.ToString() + " 转换成类型 " + ParamType.ToString());
			}

		}


		public string SetDataParamValue(object ParamValue, string ParamType, string DateFormat)
		{
			try
			{
				string returnStr = "";
				if (ParamValue != null && ParamValue != System.DBNull.Value)
				{
					// These are logical type names; time and date both use the caller's
					// DateFormat, and boolean gives "True" or "False".
					switch (ParamType.ToLower())
					{
						case "string":
							returnStr = (string)ParamValue;
							break;
						case "time":
						case "date":
							returnStr = Convert.ToDateTime(ParamValue).ToString(DateFormat);
							break;
						case "decimal":
							returnStr = Convert.ToDecimal(ParamValue).ToString();
							break;
						case "boolean":
							returnStr = Convert.ToBoolean(ParamValue).ToString();
							break;
						default:
							returnStr = (string)ParamValue;
							break;
					}
				}
				return returnStr;
			}
			catch
			{
				throw new System.Exception("无法将 " + ParamValue.ToString() + " 转换成类型 " + ParamType.ToString());
			}

		}

		#endregion

		public string NamedPrefix
		{
			get  {return "@"; }
		}

		public string NullFromTable
		{
			get { return null; }
		}
	}
}
