/*
 * Converts DataSet and DataTable contents to and from XML text, writing the schema inline so the
 * string overload can rebuild the columns. The other members are independent static helpers: they
 * collect ID values from rows that match a DataTable.Select filter, build an equality condition
 * for a PanCardField, turn a stored value into the type for a PanCardFieldType, and cut the last
 * word off a three-word table expression.
 */
using System;
using System.Data;
using System.IO;

namespace VelnoNor.Utils
{
	/// <summary>
	/// CommonHelper 的摘要说明。
	/// </summary>
	public static class CommonHelper
	{
		/// <summary>
		/// A null DataSet gives ""; otherwise the DataSet passed in is disposed once written, so
		/// the caller must not use it afterwards.
		/// </summary>
		public static string DataTransForm(DataSet dataSet)
		{
			if(dataSet==null)
				return "";
			else
			{
				System.Text.StringBuilder sb=new System.Text.StringBuilder();
				TextWriter tr=new StringWriter(sb);
				dataSet.WriteXml(tr,XmlWriteMode.WriteSchema);
				tr.Close();
				tr.Dispose();
				dataSet.Dispose();
				return sb.ToString();
			}	
			
		}
		public static DataSet DataTransForm(string dsXms)
		{
			// Only the exact empty string gives null, which matches the "" the writer overloads
			// return for null or empty input.
			if(dsXms=="")
				return null;
			TextReader tr=new StringReader(dsXms);
			
			DataSet ds=new DataSet();
			ds.ReadXml(tr);
			tr.Close();
			return ds;
		}
		public static string DataTransForm(DataSet dataSet,string dtName)
		{
			// A non-null DataSet needs at least one table; an empty first table gives "", and
			// otherwise that table is renamed to dtName on the caller's DataSet before writing.
			if(dataSet==null||dataSet.Tables[0].Rows.Count==0)
				return "";
			else
			{
				System.Text.StringBuilder sb=new System.Text.StringBuilder();
				TextWriter tr=new StringWriter(sb);
				dataSet.Tables[0].TableName=dtName;
				dataSet.WriteXml(tr,XmlWriteMode.WriteSchema);
				tr.Close();
				return sb.ToString();
			}	
			
		}
		public static string DataTransForm(DataTable dt,string dtName)
		{
			if(dt==null||dt.Rows.Count==0)
				return "";
			else
			{
				System.Text.StringBuilder sb=new System.Text.StringBuilder();
				TextWriter tr=new StringWriter(sb);
				// The new name stays on the caller's DataTable after the call.
				dt.TableName=dtName;
				dt.WriteXml(tr,XmlWriteMode.WriteSchema);
				tr.Close();
				return sb.ToString();
			}	
			
		}
		public const string SplitString="#@Join@#";
		/// <summary>
		/// Suffix added to a dependent group's main field name to form the column that
		/// GetQueryCondition compares.
		/// </summary>
		public const string DependentFieldEnd="_xID";
		public static string FilterData(DataTable FilterTable,string TableIdFieldName,string strFilter)
		{
			if(FilterTable!=null&&FilterTable.Rows.Count!=0)
			{
				System.Text.StringBuilder strPK=new System.Text.StringBuilder();
				// strFilter uses DataTable.Select expression syntax; if rows with IDs 3 and 7
				// match, the result is "3,7", and no match gives "".
				DataRow[] drFilters=FilterTable.Select(strFilter,"");
				foreach(DataRow dr in drFilters)
				{
					strPK.Append(dr[TableIdFieldName].ToString()+",");
				}
				if(strPK.ToString().Length>0)
					return strPK.ToString().Substring(0,strPK.ToString().Length-1);
			}
			return "";
			
		}
		public static System.Collections.ArrayList FilterDataReturnList(DataTable FilterTable,string TableIdFieldName,string strFilter)
		{
			System.Collections.ArrayList al=new System.Collections.ArrayList();
			if(FilterTable!=null&&FilterTable.Rows.Count!=0)
			{
				DataRow[] drFilters=FilterTable.Select(strFilter,"");
				foreach(DataRow dr in drFilters)
				{
					al.Add(dr[TableIdFieldName].ToString());
				}
				if(al.Count>0)
					return al;
			}
			// Returns null, not an empty list, when the table is null or empty or when no row
			// matches.
			return null;
		
		}

		public static string GetQueryCondition(SelvaNo.Base.PanCardField CardField, string CardFieldValue)
		{
			// A dependent field compares its group main field's name plus "_xID" against the raw
			// value, whatever the field's own type.
			if (CardField.DependentField != null)
			{
				return CardField.GetDependentGroupMainField().Name + CommonHelper.DependentFieldEnd + " = " + CardFieldValue;
			}
			switch (CardField.Type)
			{
				case SelvaNo.Base.PanCardFieldType.string_:
				case SelvaNo.Base.PanCardFieldType.boolean:
				case SelvaNo.Base.PanCardFieldType.text:
				case SelvaNo.Base.PanCardFieldType.memo:
					// String-like types are quoted with single quotes doubled, so O'Neil gives
					// Name = 'O''Neil' and a null value gives Name = ''; other types are inserted
					// unquoted.
					return CardField.Name + " = '" + (CardFieldValue == null ? CardFieldValue : CardFieldValue.Replace("'", "''")) + "'";
				default:
					return CardField.Name + " = " + CardFieldValue;
			}
		}
		/*
		 * 在从字符串根据不同的数据类型得到具体数据类型时
		 * 需要考虑到
		 */
		public static object GetRealValue(SelvaNo.Base.PanCardFieldType FieldType, object FieldValue)
		{
			if (FieldValue == null || FieldValue == System.DBNull.Value)
				return null;
			switch (FieldType)
			{
				case SelvaNo.Base.PanCardFieldType.string_:
				case SelvaNo.Base.PanCardFieldType.text:
				case SelvaNo.Base.PanCardFieldType.memo:
					return FieldValue.ToString();
				case SelvaNo.Base.PanCardFieldType.Byte:
					// Byte fields come back as Int32.
					return Convert.ToInt32(FieldValue);
				case SelvaNo.Base.PanCardFieldType.currency:
				case SelvaNo.Base.PanCardFieldType.number:
				case SelvaNo.Base.PanCardFieldType.percent:
				case SelvaNo.Base.PanCardFieldType.unitPrice:
					return Convert.ToDecimal(FieldValue);
				case SelvaNo.Base.PanCardFieldType.boolean:
					// An empty string gives null; "Y" gives true and any other text gives false.
					if (FieldValue.ToString() == "")
						return null;
					else
						return FieldValue.ToString() == "Y";
				default:
					return FieldValue;
			}
		}
		//表连接时有别名时，得处理字符串
		public static string MoveString(string fromTables)
		{
			// Only a three-word expression changes, losing its last word: "Orders AS o" becomes
			// "Orders AS"; any other word count is returned as given.
			string[] sTables=fromTables.Trim().Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
			if(sTables.Length==3)
				return fromTables.Substring(0,fromTables.Length-sTables[2].Length).Trim();
			else
				return fromTables;
		}
		
	}
}
