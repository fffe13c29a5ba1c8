/*
 * Declares the per-database SQL dialect. Implementations report the server type and syntax pieces
 * such as the constant-select table and parameter prefix. They build typed comparison strings and
 * IN clauses, convert parameter values and dates to SQL text, rewrite comma joins, and run paged
 * queries through a Spring AdoTemplate. Callers combine these strings into SQL instead of writing
 * one database's syntax directly.
 */
using System;
using System.Data;
using Spring.Data.Core;
using AlveLix;
using Spring.Data.Common;
using VelnoNor.Core;

namespace VelnoNor.Utils
{
	//为了适应不同数据类型而设计
	public interface IDbDialect
	{
		//返回服务器的类型
		PanDataBaseType ServiceDBType{get;}

		//select Constant from 数据库名(前缀)，有些数据库需要此前缀if any返回一个空字符串
		string Select{get;}

		string NullFromClause{get;}
		/// <summary>
		/// select Constant from NullFromTable 如1 from DUAL
		/// </summary>
		string NullFromTable {get;}

		string NamedPrefix{get;}

		
		String Date2String(string field);
		/// <summary>
		/// Each builder takes a field, an operator and a value of the named type and returns the
		/// resulting string.
		/// </summary>
		String Date2String(string field,string op,string value);
		string String2String(string field,string op,string value);
		string Time2String(string field,string op,string value);
		string Decimal2String(string field,string op,decimal value);
		string Boolean2String(string field,string op,bool value);
		string GetFieldType(string TableName);


		string GetDocDatePeriodSql(DatePeriodType datePeriod);
		/// <summary>
		/// sql里的逗号替换为join，为了兼容手工编辑的sql
		/// </summary>
		/// <param name="sql"></param>
		/// <returns></returns>
		string ConvertJoinClause(string sql);

		string SetDataParamValue(object ParamValue,string ParamType,string DateFormat);
        string SetDataParamValue(object ParamValue, string ParamType, Boolean IsNegative);

		string InClause(string field,string selectClause);
		string NotInClause(string field,string selectClause);

        /// <summary>
        /// Runs through the caller's AdoTemplate; the start/last window matches IAdoDao's paged
        /// select.
        /// </summary>
        DataSet LimitQuery(AdoTemplate adoTemplate, string sql, decimal start, decimal last);
        DataSet LimitQuery(AdoTemplate adoTemplate, string sqlWithParam, IDbParameters dbParameters, decimal start, decimal last);
        DataSet LimitQueryUserParameter(AdoTemplate adoTemplate, string sqlWithParam, IDbParameters dbParameters, decimal start, decimal last);
	}
}
