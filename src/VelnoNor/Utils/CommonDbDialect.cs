/*
 * Builds SQL predicate text for boolean, decimal, string and IN/NOT IN conditions by string
 * concatenation; MsSql2005Dialect and MySQLDialect inherit these members unchanged.
 */
namespace VelnoNor.Utils
{
	/// <summary>
	/// DbDialect 的摘要说明。
	/// </summary>
	
	public class CommonDbDialect
	{
		#region IDbDialect 成员

		/// <summary>
		/// Booleans are stored as 'Y': for field "F", true gives " F = 'Y' " and false gives "
		/// NOT(F = 'Y') ".
		/// </summary>
		public string Boolean2String(string field, string op, bool value)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder(" ");
			if(value)
			{
				sb.Append(field).Append(" = 'Y' ");
			}
			else
			{
				sb.Append("NOT(").Append(field).Append(" = 'Y') ");
			}
			return sb.ToString();
		}

		public string Decimal2String(string field, string op,decimal value)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder(" ");
	
			// For field "Amt", op ">=" and value 5 the result is " Amt >=5", with the value
			// directly after the operator.
			sb.Append(field).Append(" ").Append(op).Append(value.ToString());
			return sb.ToString();
		}

		public string InClause(string field, string selectClause)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			// selectClause goes into the parentheses as given: ("id", "select pid from t") gives
			// "id in (select pid from t)".
			sb.Append(field).Append(" in (").Append(selectClause).Append(")");
		  	return sb.ToString();
		}

		
		public string NotInClause(string field, string selectClause)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			sb.Append(field).Append(" not in (").Append(selectClause).Append(")");
            return sb.ToString();
		}

		public string String2String(string field, string op, string value)
		{
			System.Text.StringBuilder sb=new System.Text.StringBuilder(" ");
			sb.Append(field).Append(" ").Append(op).Append(" '").Append(value).Append("'");
			return sb.ToString();
		}

		#endregion
	}
}
