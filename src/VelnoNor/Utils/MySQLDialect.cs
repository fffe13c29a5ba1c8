/*
 * Implements IDbDialect for MySQL: date comparisons go through DATE_FORMAT, relative periods
 * through DATE_SUB on CURDATE(), column types come from information_schema, and paging appends
 * LIMIT. The rewrite of "*=" joins into LEFT OUTER JOIN uses the same SQLNode-tree steps as
 * MsSql2005Dialect, and parameterised queries keep their parameters bound.
 */
using System;
using System.Data;

using Spring.Data.Core;
using AlveLix;
using Spring.Data.Common;

namespace VelnoNor.Utils
{
	/// <summary>
	/// MySQLDialect 的摘要说明。
	/// </summary>
	public class MySQLDialect : CommonDbDialect,IDbDialect
	{
		/// <summary>
		/// Each constant includes its quotes because it is spliced straight into the DATE_FORMAT
		/// call; the time pattern adds hours, minutes and seconds.
		/// </summary>
		private const string DATEFORMAT="'%Y-%m-%d'";
		private const string TIMEFORMAT="'%Y-%m-%d %H:%i:%s'";

		#region IDbDialect 成员

		public string Select
		{
			get { return "select "; }
		}

		public string Date2String(string field)
		{
			// Writes the same year-month-day pattern as DATEFORMAT inline.
			return "DATE_FORMAT("+field+",'%Y-%m-%d')";
		}

		public string Date2String(string field, string op, string value)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder(" DATE_FORMAT(");
			sb.Append(field).Append(",").Append(DATEFORMAT).Append(") ").Append(op).Append(" '");
			// ("d", "=", "a'b") gives " DATE_FORMAT(d,'%Y-%m-%d') = 'a''b'".
			sb.Append(value == null ? value : value.Replace("'", "''")).Append("'");
			return sb.ToString();
		}

		public string Time2String(string field, string op, string value)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder(" DATE_FORMAT(");
			sb.Append(field).Append(",").Append(TIMEFORMAT).Append(") ").Append(op).Append(" '");
			sb.Append(value == null ? value : value.Replace("'", "''")).Append("'");
			return sb.ToString();
		}



		public AlveLix.PanDataBaseType ServiceDBType
		{
			get  { return PanDataBaseType.MYSQL; }
		}

		public string GetFieldType(string TableName)
		{
			// Limited to the current schema through database(), returning name and Type columns
			// like the SQL Server query.
			return "select  column_name as name, data_type as Type from information_schema.columns where table_schema=database() and table_name='"+TableName+"'";	
		}

		public string NullFromClause
		{
			get { return ""; }
		}

		public string GetDocDatePeriodSql(AlveLix.DatePeriodType datePeriod)
		{
			// As in the SQL Server version, each period counts back from today's date, with
			// PastYear taken as 12 months; a period not listed gives "".
			switch (datePeriod)
			{
				case DatePeriodType.Today:
					return "(select CURDATE())";
				case DatePeriodType.Past3Day:
					return "(select DATE_SUB(CURDATE(), INTERVAL 3 DAY))";
				case DatePeriodType.Past7Day:
					return "(select DATE_SUB(CURDATE(), INTERVAL 7 DAY))";
				case DatePeriodType.Past1Month:
					return "(select DATE_SUB(CURDATE(), INTERVAL 1 MONTH))";
				case DatePeriodType.Past3Month:
					return "(select DATE_SUB(CURDATE(), INTERVAL 3 MONTH))";
				case DatePeriodType.Past6Month:
					return "(select DATE_SUB(CURDATE(), INTERVAL 6 MONTH))";
				case DatePeriodType.PastYear:
					return "(select DATE_SUB(CURDATE(), INTERVAL 12 MONTH))";
				default:
					return "";
			}
		}
		private string getPageSql(string sql, decimal start, decimal last)
		{
			string strPage;
			// Maps 1-based inclusive rows to LIMIT offset, count: start 11 and last 20 give "
			// LIMIT 10, 10". start and last are used as given, with no clamping.
			strPage= sql + " LIMIT " + (start - 1).ToString() + ", " + (last - start + 1).ToString();
			return strPage;
		}
		
		public DataSet LimitQuery(AdoTemplate adoTemplate,String sql, decimal start, decimal last)
		{
			string strPage = getPageSql(sql, start, last);
			// No row-number column is needed; LIMIT is appended to the end of the query text.
			return adoTemplate.DataSetCreate(CommandType.Text, strPage);
		}


		public DataSet LimitQuery(AdoTemplate adoTemplate,String sqlWithParam, IDbParameters dbParameters, decimal start, decimal last)
		{
			
           string strPage=getPageSql(sqlWithParam,start,last);
			// Parameters stay bound and are passed with the paged text to DataSetCreateWithParams.
			return adoTemplate.DataSetCreateWithParams(CommandType.Text, strPage, dbParameters);
		}


		#endregion

		#region IDbDialect 成员

		public string ConvertJoinClause(string sql)
		{
			// A null or empty query gives an empty string; otherwise the steps match
			// MsSql2005Dialect.ConvertJoinClause.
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
			if(TableFieldString!="")
			{
				strFrom.Append(" from "+TableFieldString);
				//同时表连接时需要
				foreach(string s in fromTables)
				{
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
			System.Collections.Specialized.StringCollection sswhere=SqlHelper.WhereParts;
			System.Collections.Hashtable ht=new System.Collections.Hashtable();
			// No join conditions gives "", which makes ConvertJoinClause list the tables plainly.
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
				// A repeated pair adds to the ON text with AND rather than adding a second join.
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
			foreach(SQLNode sqlNode in HashTable.Values)
			{
				// Roots start comma-separated groups in Hashtable order, which is not defined.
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
			if(sqlNode.ChildNodes.Count>0)
			{
				foreach(SQLNode childNode in sqlNode.ChildNodes)
				{
					// Each child is written with its ON condition before its own children, depth
					// first.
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
				// The +2 offsets above depend on this two-character marker.
				return "*=";
			}
		}
		#endregion

		#region IDbDialect 成员


		public string SetDataParamValue(object ParamValue, string ParamType, bool IsNegative)
		{
			try
			{
				string res = "";
				if (ParamValue != null && ParamValue != System.DBNull.Value)
				{
					// Handles varchar, varchar2, date and number; other names such as int or
					// datetime take the default string cast, which throws for non-string values
					// and is rethrown as an Exception naming the value and the type. null or
					// DBNull gives "".
					switch (ParamType.ToLower())
					{
						case "varchar":
						case "varchar2":
							res = (string)ParamValue;
							break;
						case "date":
							res = Convert.ToDateTime(ParamValue).ToString("yyyy-MM-dd HH:mm:ss");
							break;
						case "number":
							decimal d = Convert.ToDecimal(ParamValue);
							// Only number values are negated, so 5 becomes -5.
							if (IsNegative)
							{
								d = -1 * d;
							}
							res = d.ToString();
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
					// Uses the same logical type names as the SQL Server overload; date and time
					// use the caller's DateFormat.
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
			// Named parameters use the "@" prefix here too.
			get { return "@"; }
		}

		public string NullFromTable
		{
			get { return null; }
		}

		public DataSet LimitQueryUserParameter(AdoTemplate adoTemplate, string sqlWithParam, IDbParameters dbParameters, decimal start, decimal last)
		{
			// Returns null without querying, so callers get no DataSet from this dialect.
			return null;
		}
	}
}
